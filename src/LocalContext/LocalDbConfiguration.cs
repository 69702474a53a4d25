/*
 * Sets up Entity Framework for SQL Server Compact 4.0. A SqlCe connection factory rooted at the
 * given database folder becomes the default connection factory, and the same provider name is
 * registered with SqlCeProviderServices, so connections and provider services both resolve to that
 * engine.
 */
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServerCompact;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.LocalContext
{
    public class LocalDbConfiguration : DbConfiguration
    {
        #region Private Properties

        private const string providerInvariantName = "System.Data.SqlServerCe.4.0";

        #endregion // Private Properties

        #region Public Methods

        public LocalDbConfiguration(string databaseFolderPath)
        {
            // set connection factory
            var connectionFactory = new SqlCeConnectionFactory(providerInvariantName, databaseFolderPath, string.Empty);
            SetDefaultConnectionFactory(connectionFactory);
            SetProviderServices(providerInvariantName, SqlCeProviderServices.Instance);
        }

        #endregion // Public Methods
    }
}
