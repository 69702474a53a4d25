using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// The bending data of one sheet with one combination of piston and die tool groups: the
    /// measured angles, production radii and shortenings.
    /// </summary>
    public interface IToolGroupBending : ISheetMetalData
    {
        #region Properties

        /// <summary>
        /// Gets or sets the sheet.
        /// </summary>
        ISheet Sheet { get; set; }

        /// <summary>
        /// Gets or sets the die tool group.
        /// </summary>
        IToolDieGroup ToolDieGroup { get; set; }

        /// <summary>
        /// Gets or sets the piston tool group.
        /// </summary>
        IToolPistonGroup ToolPistonGroup { get; set; }

        /// <summary>
        /// Gets or sets the parent tool group bending whose data this one belongs to.
        /// </summary>
        IToolGroupBending ToolGroupBendingData { get; set; }

        /// <summary>
        /// Gets the child tool group bendings.
        /// </summary>
        ObservableCollection<IToolGroupBending> ToolGroupBendings { get; }

        /// <summary>
        /// Gets the measurements.
        /// </summary>
        ObservableCollection<IToolGroupBendingMeasurements> ToolGroupBendingMeasurements { get; }

        /// <summary>
        /// Gets whether there is at least one measurement that is not a hem measurement.
        /// </summary>
        bool HasMeasurements { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a copy with the same tool groups, no sheet and copies of the measurements.
        /// </summary>
        IToolGroupBending Copy();

        /// <summary>
        /// Interpolates the shortening for an inclusive angle and target radius between the
        /// neighbouring measurements; a null tolerance falls back to the default precision.
        /// </summary>
        bool TryGetShortening(double inclusiveAngle, double targetRadius, double? angularEps, out double shortening);

        /// <summary>
        /// Calculates the shortening and the production radius for an inclusive angle and target
        /// radius, for hems too, and reports the angles used and whether the DIN formula was used.
        /// </summary>
        bool TryGetShorteningAndProductionRadius(double inclusiveAngle, double targetRadius, double minRadiusForHem, double preBendAngleForHem, double? angularEps, out double shortening, out double productionRadius, out double usedLowerAngle, out double usedGreaterAngle, out bool usedDinFormulary);

        /// <summary>
        /// Interpolates the production radius for an inclusive angle between the neighbouring
        /// measurements; a null tolerance falls back to the default precision.
        /// </summary>
        bool TryGetProductionRadius(double inclusiveAngle, double? angularEps, out double productionRadius);

        /// <summary>
        /// Gets the production radius of the hem measurement that best fits the target radius;
        /// fails when there is none.
        /// </summary>
        bool TryGetBestProductionRadiusForHem(double targetRadius, out double productionRadius);

        /// <summary>
        /// Gets the distinct inclusive angles of the measurements.
        /// </summary>
        IList<double> GetInclusiveAnglesList();

        /// <summary>
        /// Gets the distinct production radii of the measurements.
        /// </summary>
        IList<double> GetRadiiList();

        #endregion
    }
}
