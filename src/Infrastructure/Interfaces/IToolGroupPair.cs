namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// A die tool group together with a piston tool group.
    /// </summary>
    public interface IToolGroupPair
    {
        /// <summary>
        /// Gets or sets the die tool group.
        /// </summary>
        IToolDieGroup ToolDieGroup { get; set; }

        /// <summary>
        /// Gets or sets the piston tool group.
        /// </summary>
        IToolPistonGroup ToolPistonGroup { get; set; }
    }
}
