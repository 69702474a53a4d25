namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// A die together with a piston.
    /// </summary>
    public interface IToolPair
    {
        /// <summary>
        /// Gets or sets the die.
        /// </summary>
        IToolDie ToolDie { get; set; }

        /// <summary>
        /// Gets or sets the piston.
        /// </summary>
        IToolPiston ToolPiston { get; set; }
    }
}
