using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Host
{
    /// <summary>
    /// Places the database "DataModel.sdf" in the folder given at the start.
    /// </summary>
    public class DatabaseConnectionProvider : IDatabaseConnectionProvider
    {
        public DatabaseConnectionProvider(string databaseFolderPath)
        {
            DatabaseFolderPath = databaseFolderPath;
        }

        public string DatabaseFolderPath { get; }

        public string DatabaseName => "DataModel";
    }
}
