namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// Base of every persisted sheet metal entity; the repository's generic Add, Remove, HasChanges
    /// and LoadEntity accept only types that implement it.
    /// </summary>
    public interface ISheetMetalData
    {
        /// <summary>
        /// Gets or sets the primary key of the entity in the database.
        /// </summary>
        int Id { get; set; }
    }
}
