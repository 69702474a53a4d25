using System.Collections.ObjectModel;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// A bending machine with its tool list, machine bendings, formulas and default tool pairs.
    /// </summary>
    public interface IMachine : ISheetMetalData
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name of the machine; null is stored as an empty string.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets the bend type, derived from the tool list: Type1 when it holds a piston or a die,
        /// otherwise Type2.
        /// </summary>
        MachineBendType MachineBendType { get; }

        /// <summary>
        /// Gets or sets whether this is the default machine; setting it clears the flag on the
        /// previous default machine.
        /// </summary>
        bool IsDefaultMachine { get; set; }

        /// <summary>
        /// Gets or sets the tool list of the machine; a missing tool list is flagged as an error.
        /// </summary>
        IToolList ToolList { get; set; }

        /// <summary>
        /// Gets the machine bendings of the machine.
        /// </summary>
        ObservableCollection<IMachineBending> MachineBendings { get; }

        /// <summary>
        /// Gets the formulas assigned to the machine.
        /// </summary>
        ObservableCollection<IFormulary> Formulas { get; }

        /// <summary>
        /// Gets the default tool pairs of the machine.
        /// </summary>
        ObservableCollection<IDefaultToolPair> DefaultToolPairs { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a copy with the name and a new, empty tool list added to the repository;
        /// bendings, formulas, tool pairs and the default flag are not copied.
        /// </summary>
        IMachine Copy();

        #endregion
    }
}
