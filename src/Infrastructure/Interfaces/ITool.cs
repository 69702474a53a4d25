using System.Collections.ObjectModel;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// A bending tool, die or piston, with the tool lists and default tool pairs it takes part in.
    /// </summary>
    public interface ITool : ISheetMetalData
    {
        /// <summary>
        /// Gets or sets the name of the tool; null is stored as an empty string.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the tool type.
        /// </summary>
        BendToolType ToolType { get; set; }

        /// <summary>
        /// Gets the tool lists that contain the tool.
        /// </summary>
        ObservableCollection<IToolList> ToolLists { get; }

        /// <summary>
        /// Gets the default tool pairs that use the tool.
        /// </summary>
        ObservableCollection<IDefaultToolPair> DefaultToolPairs { get; }
    }
}
