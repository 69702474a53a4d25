namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants
{
    /// <summary>
    /// Tolerances for comparing values.
    /// </summary>
    public static class Precisions
    {
        /// <summary>
        /// Two doubles closer than this are taken as equal.
        /// </summary>
        public const double PrecisionDoubleType = 1e-6;
    }
}
