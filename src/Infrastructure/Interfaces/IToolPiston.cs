namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// A piston (upper tool, punch), member of a piston tool group.
    /// </summary>
    public interface IToolPiston : ITool
    {
        /// <summary>
        /// Gets or sets the piston tool group the piston belongs to.
        /// </summary>
        IToolPistonGroup ToolPistonGroup { get; set; }

        /// <summary>
        /// Creates a copy with name, group and tool type, which also joins the group; tool lists
        /// and default tool pairs are not copied.
        /// </summary>
        IToolPiston Copy();
    }
}
