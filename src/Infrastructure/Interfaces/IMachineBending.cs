using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// The bending data of one sheet on one machine: the shortening, z-shortening and production
    /// radius tables.
    /// </summary>
    public interface IMachineBending : ISheetMetalData
    {
        #region Properties

        /// <summary>
        /// Gets or sets the sheet; a missing sheet is flagged as an error.
        /// </summary>
        ISheet Sheet { get; set; }

        /// <summary>
        /// Gets or sets the machine; a missing machine is flagged as an error.
        /// </summary>
        IMachine Machine { get; set; }

        /// <summary>
        /// Gets or sets the parent machine bending whose data this one belongs to.
        /// </summary>
        IMachineBending MachineBendingData { get; set; }

        /// <summary>
        /// Gets the child machine bendings.
        /// </summary>
        ObservableCollection<IMachineBending> MachineBendings { get; }

        /// <summary>
        /// Gets the rows of the shortening table.
        /// </summary>
        ObservableCollection<IMachineBendingShortening> MachineBendingShortenings { get; }

        /// <summary>
        /// Gets the rows of the z-shortening table.
        /// </summary>
        ObservableCollection<IMachineBendingZShortening> MachineBendingZShortenings { get; }

        /// <summary>
        /// Gets the rows of the production radius table.
        /// </summary>
        ObservableCollection<IMachineBendingProductionRadius> MachineBendingProductionRadii { get; }

        /// <summary>
        /// Gets whether the shortening table has rows.
        /// </summary>
        bool HasShorteningTable { get; }

        /// <summary>
        /// Gets whether the z-shortening table has rows.
        /// </summary>
        bool HasZShorteningTable { get; }

        /// <summary>
        /// Gets whether the production radius table has rows.
        /// </summary>
        bool HasProductionRadiusTable { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a copy with the same machine, no sheet and copies of the three tables.
        /// </summary>
        IMachineBending Copy();

        /// <summary>
        /// Interpolates the shortening for an inclusive angle and radius from the shortening table
        /// and reports the table values used, or whether the neutral axis formula was used; null
        /// tolerances fall back to the default precision.
        /// </summary>
        bool TryGetShortening(double inclusiveAngle, double radius, double? linearEps, double? angularEps, out double shortening, out double usedRadius, out double usedLowerAngle, out double usedGreaterAngle, out double usedLowerShortening, out double usedGreaterShortening, out bool usedNeutralAxis);

        /// <summary>
        /// Gets the production radius of the row matching the inclusive angle, or else of the row
        /// with the next greater angle; a null tolerance falls back to the default precision.
        /// </summary>
        bool TryGetProductionRadius(double inclusiveAngle, double? angularEps, out double productionRadius);

        /// <summary>
        /// Gets the z-shortening for an offset from the line through the two nearest rows of the
        /// z-shortening table; fails on an empty table.
        /// </summary>
        bool TryGetZShortening(double offset, out double zShortening);

        /// <summary>
        /// Gets the distinct inclusive angles of the shortening table.
        /// </summary>
        IList<double> GetInclusiveAnglesList();

        /// <summary>
        /// Gets the distinct radii of the shortening table.
        /// </summary>
        IList<double> GetRadiiList();

        #endregion
    }
}
