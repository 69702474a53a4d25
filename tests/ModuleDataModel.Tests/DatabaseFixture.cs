using System;
using System.Data.SQLite;
using System.IO;
using Melradex.Software.Cad.SheetMetal.DataEditor.Host;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Microsoft.Practices.Prism.PubSubEvents;
using Unity;
using Xunit;

namespace ModuleDataModel.Tests
{
    /// <summary>
    /// The module started once per test run through the host's bootstrap, on a database in a new
    /// temporary folder that does not exist yet.
    /// </summary>
    public sealed class DatabaseFixture : IDisposable
    {
        public DatabaseFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "ModuleDataModel.Tests", Guid.NewGuid().ToString("N"));
            Container = HostBootstrapper.Start(Folder);
            Repository = Container.Resolve<IRepository>("LocalContext");
        }

        public string Folder { get; }

        public string DatabaseFile => Path.Combine(Folder, "DataModel.sdf");

        public IUnityContainer Container { get; }

        public IRepository Repository { get; }

        /// <summary>
        /// The service registered by the module, resolved anew since a Recreate* replaces it.
        /// </summary>
        public ISheetMetalInterface SheetMetalInterface => Container.Resolve<ISheetMetalInterface>("SheetMetalInterface");

        /// <summary>
        /// The first column of the first row of the SQL run on the database file, as long (or the
        /// text as stored); the values are bound to @p0, @p1, ...
        /// </summary>
        public object Scalar(string sql, params object[] values)
        {
            using (var connection = new SQLiteConnection("Data Source=" + DatabaseFile))
            using (var command = new SQLiteCommand(sql, connection))
            {
                for (var i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }

                connection.Open();
                var value = command.ExecuteScalar();
                return value is string ? value : Convert.ToInt64(value);
            }
        }

        public long Count(string sql, params object[] values) => (long)Scalar(sql, values);

        public IEventAggregator Events => Container.Resolve<IEventAggregator>();

        public void Dispose()
        {
            Repository.Dispose();
            SQLiteConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
