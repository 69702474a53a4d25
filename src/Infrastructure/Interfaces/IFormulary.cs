using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// A set of formulas (K-factor, shortening, z-shortening, production radius) assigned to a
    /// material alone, to a material and a machine, to a material and a tool group combination, or
    /// general.
    /// </summary>
    public interface IFormulary : ISheetMetalData
    {
        #region Formulas

        /// <summary>
        /// Gets or sets the K-factor formula; an invalid formula is kept and flagged as an error.
        /// </summary>
        string KFactor { get; set; }

        /// <summary>
        /// Gets or sets the production radius formula; an invalid formula is kept and flagged as an
        /// error.
        /// </summary>
        string ProductionRadius { get; set; }

        /// <summary>
        /// Gets or sets the shortening formula; an invalid formula is kept and flagged as an error.
        /// </summary>
        string Shortening { get; set; }

        /// <summary>
        /// Gets or sets the z-shortening formula; an invalid formula is kept and flagged as an
        /// error.
        /// </summary>
        string ZShortening { get; set; }

        #endregion

        #region Assignment

        /// <summary>
        /// Gets the unit systems the formulary applies to.
        /// </summary>
        UnitSystemFlags AllowedUnitSystem { get; }

        /// <summary>
        /// Gets what the formulary is assigned to, derived from its references.
        /// </summary>
        FormularyAssignment Assignment { get; }

        /// <summary>
        /// Gets the machine the formulary is assigned to, or null.
        /// </summary>
        IMachine Machine { get; }

        /// <summary>
        /// Gets the piston tool group the formulary is assigned to, or null.
        /// </summary>
        IToolPistonGroup ToolPistonGroup { get; }

        /// <summary>
        /// Gets the die tool group the formulary is assigned to, or null.
        /// </summary>
        IToolDieGroup ToolDieGroup { get; }

        /// <summary>
        /// Gets the material the formulary is assigned to, or null.
        /// </summary>
        IMaterial Material { get; }

        /// <summary>
        /// Assigns the formulary to a material and a machine; fails with a message when a reference
        /// is missing, the formulary is general, or the material already has one for this machine
        /// and an overlapping unit system.
        /// </summary>
        bool TryAssignToMachine(IMaterial material, IMachine machine, UnitSystemFlags unitSystem, out string errorMessage);

        /// <summary>
        /// Assigns the formulary to a material and a tool group combination; fails with a message
        /// when a reference is missing, the formulary is general, or the material already has one
        /// for these groups and an overlapping unit system.
        /// </summary>
        bool TryAssignToToolGroupCombination(IMaterial material, IToolPistonGroup pistonGroup, IToolDieGroup dieGroup, UnitSystemFlags unitSystem, out string errorMessage);

        /// <summary>
        /// Assigns the formulary to a material alone; fails with a message when the material is
        /// missing, the formulary is general, or the material already has one for an overlapping
        /// unit system.
        /// </summary>
        bool TryAssignToMaterial(IMaterial material, UnitSystemFlags unitSystem, out string errorMessage);

        #endregion

        #region Evaluation

        /// <summary>
        /// Evaluates the K-factor formula; returns false and NaN when it is empty or cannot be
        /// evaluated.
        /// </summary>
        bool TryEvalulateKFactor(double radius, double inclusiveAngle, double thickness, out double kFactor);

        /// <summary>
        /// Evaluates the production radius formula; returns false and NaN when it is empty or
        /// cannot be evaluated.
        /// </summary>
        bool TryEvalulateProductionRadius(double inclusiveAngle, double thickness, out double productionRadius);

        /// <summary>
        /// Evaluates the shortening formula; returns false and NaN when it is empty or cannot be
        /// evaluated.
        /// </summary>
        bool TryEvalulateShortening(double radius, double inclusiveAngle, double thickness, out double shortening);

        /// <summary>
        /// Evaluates the z-shortening formula; returns false and NaN when it is empty or cannot be
        /// evaluated.
        /// </summary>
        bool TryEvalulateZShortening(double thickness, double offset, out double zShortening);

        #endregion

        #region Methods

        /// <summary>
        /// Creates a new formulary in the repository with the four formula texts; assignments, unit
        /// systems and the general flag are not copied.
        /// </summary>
        IFormulary Copy();

        #endregion
    }
}
