using System.Collections.ObjectModel;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// A group of dies, with the formulas and tool group bendings that refer to it.
    /// </summary>
    public interface IToolDieGroup : ISheetMetalData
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
        /// Gets the dies of the group.
        /// </summary>
        ObservableCollection<IToolDie> ToolDies { get; }

        /// <summary>
        /// Gets the tool group bendings that use the group.
        /// </summary>
        ObservableCollection<IToolGroupBending> ToolGroupBendings { get; }

        /// <summary>
        /// Creates a copy with the name only; dies, bendings and formulas are not copied.
        /// </summary>
        IToolDieGroup Copy();
    }
}
