namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// Checks and evaluates the formula texts of a formulary (K-factor, shortening, z-shortening,
    /// production radius).
    /// </summary>
    public interface IFormularyEvalulator
    {
        /// <summary>
        /// Checks the syntax of a formula; returns false and an error message when it is invalid,
        /// otherwise an empty message.
        /// </summary>
        bool TryParse(string formula, out string error);

        /// <summary>
        /// Evaluates a formula with the given parameters; a null parameter is one the formula does
        /// not receive. Returns false when the formula cannot be evaluated.
        /// </summary>
        bool TryEvalulate(string formula, double? radius, double? inclusiveAngle, double thickness, double? offset, out double result);
    }
}
