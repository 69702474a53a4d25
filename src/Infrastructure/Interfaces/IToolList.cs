using System.Collections.ObjectModel;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// A list of dies and pistons that one or more machines use.
    /// </summary>
    public interface IToolList : ISheetMetalData
    {
        /// <summary>
        /// Gets or sets the name of the tool list; null is stored as an empty string.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the description of the tool list.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets the dies of the tool list.
        /// </summary>
        ObservableCollection<IToolDie> ToolDies { get; }

        /// <summary>
        /// Gets the pistons of the tool list.
        /// </summary>
        ObservableCollection<IToolPiston> ToolPistons { get; }

        /// <summary>
        /// Gets the machines that use the tool list.
        /// </summary>
        ObservableCollection<IMachine> Machines { get; }
    }
}
