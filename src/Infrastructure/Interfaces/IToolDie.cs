namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// A die (lower tool), member of a die tool group.
    /// </summary>
    public interface IToolDie : ITool
    {
        /// <summary>
        /// Gets or sets the die tool group the die belongs to.
        /// </summary>
        IToolDieGroup ToolDieGroup { get; set; }

        /// <summary>
        /// Creates a copy with name, group and tool type, which also joins the group; tool lists
        /// and default tool pairs are not copied.
        /// </summary>
        IToolDie Copy();
    }
}
