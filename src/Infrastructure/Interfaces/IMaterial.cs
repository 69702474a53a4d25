using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// A material with its density, the CAD names it is known by, and the sheets and formulas that
    /// belong to it.
    /// </summary>
    public interface IMaterial : ISheetMetalData, IFormattable
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name of the material; null is stored as an empty string.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the density; null is allowed, a value not above the precision is flagged as
        /// an error.
        /// </summary>
        double? Density { get; set; }

        /// <summary>
        /// Gets or sets whether this is the default material; setting it clears the flag on the
        /// previous default material.
        /// </summary>
        bool IsDefaultMaterial { get; set; }

        /// <summary>
        /// Gets or sets the alternative CAD names of the material; duplicates collapse into one.
        /// </summary>
        IEnumerable<string> CadMaterialNames { get; set; }

        /// <summary>
        /// Gets the sheets made of this material.
        /// </summary>
        ObservableCollection<ISheet> Sheets { get; }

        /// <summary>
        /// Gets the formulas assigned to this material.
        /// </summary>
        ObservableCollection<IFormulary> Formulas { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a copy with name, density and CAD names; Id, default flag, sheets and formulas
        /// are not copied.
        /// </summary>
        IMaterial Copy();

        #endregion
    }
}
