using System.Collections.ObjectModel;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// A group of pistons, with the formulas and tool group bendings that refer to it.
    /// </summary>
    public interface IToolPistonGroup : ISheetMetalData
    {
        /// <summary>
        /// Gets or sets the name of the group; null is stored as an empty string.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets the formulas assigned to the group.
        /// </summary>
        ObservableCollection<IFormulary> Formulas { get; }

        /// <summary>
        /// Gets the pistons of the group.
        /// </summary>
        ObservableCollection<IToolPiston> ToolPistons { get; }

        /// <summary>
        /// Gets the tool group bendings that use the group.
        /// </summary>
        ObservableCollection<IToolGroupBending> ToolGroupBendings { get; }

        /// <summary>
        /// Creates a copy with the name only; pistons, bendings and formulas are not copied.
        /// </summary>
        IToolPistonGroup Copy();
    }
}
