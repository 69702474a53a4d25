using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// A sheet: a material in one thickness, with its machine bendings, tool group bendings and
    /// default tool pairs.
    /// </summary>
    public interface ISheet : ISheetMetalData, IHasAttributes
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name of the sheet; null is stored as an empty string.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the thickness; a value that is not positive is flagged as an error.
        /// </summary>
        double Thickness { get; set; }

        /// <summary>
        /// Gets or sets the material of the sheet; a missing material is flagged as an error.
        /// </summary>
        IMaterial Material { get; set; }

        /// <summary>
        /// Gets or sets the name of the old Melradex material the sheet was imported with.
        /// </summary>
        string ImportedOldMelradexMaterialName { get; set; }

        /// <summary>
        /// Gets or sets the unit systems the sheet may be used in.
        /// </summary>
        UnitSystemFlags AllowedUnitSystem { get; set; }

        /// <summary>
        /// Gets the tool group bendings of the sheet.
        /// </summary>
        ObservableCollection<IToolGroupBending> ToolGroupBendings { get; }

        /// <summary>
        /// Gets the machine bendings of the sheet.
        /// </summary>
        ObservableCollection<IMachineBending> MachineBendings { get; }

        /// <summary>
        /// Gets the default tool pairs of the sheet.
        /// </summary>
        ObservableCollection<IDefaultToolPair> DefaultToolPairs { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a copy with name, thickness, material, imported material name and unit systems;
        /// Id, attribute values, bendings and default tool pairs are not copied.
        /// </summary>
        ISheet Copy();

        /// <summary>
        /// Gets the machine bendings of the named machine; a null or empty name gives all of them.
        /// </summary>
        ICollection<IMachineBending> GetMachineBendings(string machineName);

        /// <summary>
        /// Gets the tool group bendings with measurements for the named tool groups, or, unless
        /// searchGroupsOnly is set, for groups holding tools of these names; an empty name gives
        /// all of them.
        /// </summary>
        ICollection<IToolGroupBending> GetToolGroupBendings(string toolPistonGroupName, string toolDieGroupName, bool searchGroupsOnly);

        /// <summary>
        /// Gets the tool group bendings whose production radius comes closest to the target radius,
        /// within linearEps of the best deviation, which is returned in minRadiusDeviation.
        /// </summary>
        ICollection<IToolGroupBending> GetBestToolGroupBendings(double inclusiveAngle, double targetRadius, double linearEps, out double minRadiusDeviation);

        /// <summary>
        /// Gets the machine bendings whose production radius table comes closest to the target
        /// radius, within linearEps of the best deviation, which is returned in minRadiusDeviation.
        /// </summary>
        ICollection<IMachineBending> GetBestMachineBendings(double inclusiveAngle, double targetRadius, double linearEps, out double minRadiusDeviation);

        /// <summary>
        /// Gets the machine bendings of the named machine that hold a shortening table.
        /// </summary>
        ICollection<IMachineBending> GetMachineShorteningTables(string machineName);

        /// <summary>
        /// Gets the machine bendings of the named machine that hold a z-shortening table.
        /// </summary>
        ICollection<IMachineBending> GetMachineZShorteningTables(string machineName);

        /// <summary>
        /// Gets the machine bendings of the named machine that hold a production radius table.
        /// </summary>
        ICollection<IMachineBending> GetMachineProductionRadiusTables(string machineName);

        /// <summary>
        /// Gets the default tool pairs for the named machine; a null or empty name gives all of
        /// them.
        /// </summary>
        ICollection<IToolPair> GetDefaultTools(string machineName);

        #endregion
    }
}
