namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// Tells the data model where its database file lives.
    /// </summary>
    public interface IDatabaseConnectionProvider
    {
        /// <summary>
        /// Gets the folder that holds the database file; it is created when missing.
        /// </summary>
        string DatabaseFolderPath { get; }

        /// <summary>
        /// Gets the name of the database, without folder and extension.
        /// </summary>
        string DatabaseName { get; }
    }
}
