namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// The die and piston used by default for a sheet, optionally on one machine.
    /// </summary>
    public interface IDefaultToolPair : IToolPair, ISheetMetalData
    {
        /// <summary>
        /// Gets or sets the sheet; a missing sheet is flagged as an error.
        /// </summary>
        ISheet Sheet { get; set; }

        /// <summary>
        /// Gets or sets the machine, or null for a pair that applies to no particular machine.
        /// </summary>
        IMachine Machine { get; set; }

        /// <summary>
        /// Creates a copy with the same machine and tools and no sheet.
        /// </summary>
        IDefaultToolPair Copy();

        /// <summary>
        /// Gets the tools of the one default tool pair stored for exactly this sheet and machine,
        /// as a new tool pair; null when there is none or more than one.
        /// </summary>
        IToolPair GetToolPair(ISheet sheet, IMachine machine);
    }
}
