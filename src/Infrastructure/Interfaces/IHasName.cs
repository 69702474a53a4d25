namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// An object with a name.
    /// </summary>
    public interface IHasName
    {
        /// <summary>
        /// Gets or sets the name; null is stored as an empty string.
        /// </summary>
        string Name { get; set; }
    }
}
