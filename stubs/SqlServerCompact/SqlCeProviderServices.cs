// Stand-in for SQL Server Compact's EF6 provider (System.Data.Entity.SqlServerCompact), which no
// registry serves here: it hands the work on to SQLite's EF6 provider and adds what that lacks.
// The connections come from EF's own SqlCeConnectionFactory, which asks DbProviderFactories for
// "System.Data.SqlServerCe.4.0"; this class registers SQLite's factory under that name.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace System.Data.Entity.SqlServerCompact
{
    /// <summary>
    /// EF6 provider services registered under "System.Data.SqlServerCe.4.0". Queries and updates
    /// go to SQLite's provider; the store type "image" is a blob; creating, finding and deleting
    /// the database file is done here, since SQLite's provider does not support it.
    /// </summary>
    public sealed class SqlCeProviderServices : DbProviderServices
    {
        /// <summary>
        /// The single instance, as with the real provider.
        /// </summary>
        public static readonly SqlCeProviderServices Instance;

        private readonly DbProviderServices sqlite = (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

        private readonly ConcurrentDictionary<string, ImageManifest> manifests = new ConcurrentDictionary<string, ImageManifest>();

        static SqlCeProviderServices()
        {
            // Registers SQLite's factory under the SQL Server Compact invariant name, so EF's
            // connection factory yields SQLite connections; the real provider registers no factory
            // and needs SQL Server Compact itself installed.
            DbProviderFactories.RegisterFactory("System.Data.SqlServerCe.4.0", SQLiteFactory.Instance);
            Instance = new SqlCeProviderServices();
        }

        private SqlCeProviderServices()
        {
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var manifest = providerManifest is ImageManifest image ? image.Inner : providerManifest;
            return this.sqlite.CreateCommandDefinition(manifest, commandTree);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return this.sqlite.GetProviderManifestToken(connection);
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return this.manifests.GetOrAdd(manifestToken, token => new ImageManifest(this.sqlite.GetProviderManifest(token)));
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            var path = GetFilePath(connection);
            if (!File.Exists(path))
            {
                return false;
            }

            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                var header = new byte[16];
                // The real provider counts a database as present when its file exists; this one
                // also requires the file to start with the 16-byte SQLite header, so an empty or
                // foreign file reads as missing.
                return stream.Length >= header.Length && stream.Read(header, 0, header.Length) == header.Length
                    && Encoding.ASCII.GetString(header) == "SQLite format 3\0";
            }
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(GetFilePath(connection));
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            var wasClosed = connection.State == ConnectionState.Closed;
            if (wasClosed)
            {
                connection.Open();
            }

            try
            {
                using (var command = connection.CreateCommand())
                {
                    // Only the generated CREATE TABLE script runs; the real provider first creates
                    // the file through the SQL Server Compact engine, while here the file comes
                    // from opening the SQLite connection.
                    command.CommandText = CreateScript(storeItemCollection);
                    command.CommandTimeout = commandTimeout ?? command.CommandTimeout;
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                if (wasClosed)
                {
                    connection.Close();
                }
            }
        }

        protected override string DbCreateDatabaseScript(string providerManifestToken, StoreItemCollection storeItemCollection)
        {
            return CreateScript(storeItemCollection);
        }

        private static string GetFilePath(DbConnection connection)
        {
            return ExpandDataDirectory(new SQLiteConnectionStringBuilder(connection.ConnectionString).DataSource);
        }

        /// <summary>
        /// One CREATE TABLE per entity set, with its primary key and the foreign keys of the
        /// associations in which it is the dependent end.
        /// </summary>
        private static string CreateScript(StoreItemCollection storeItems)
        {
            var sets = storeItems.GetItems<EntityContainer>().SelectMany(c => c.BaseEntitySets).ToList();
            var script = new StringBuilder();
            foreach (var table in sets.OfType<EntitySet>())
            {
                var keys = table.ElementType.KeyProperties;
                var identity = keys.Count == 1 && keys[0].StoreGeneratedPattern == StoreGeneratedPattern.Identity;
                // An identity key becomes SQLite's integer primary key with AUTOINCREMENT and the
                // store type image is written as blob, where SQL Server Compact keeps image as a
                // column type of its own.
                var lines = table.ElementType.Properties.Select(p => identity && p == keys[0]
                    ? Quote(p.Name) + " integer PRIMARY KEY AUTOINCREMENT"
                    : Quote(p.Name) + " " + (p.TypeName == "image" ? "blob" : p.TypeName) + (p.Nullable ? string.Empty : " NOT NULL")).ToList();
                if (!identity)
                {
                    lines.Add("PRIMARY KEY (" + QuoteAll(keys) + ")");
                }

                foreach (var association in sets.OfType<AssociationSet>())
                {
                    foreach (var constraint in association.ElementType.ReferentialConstraints.Where(c => association.AssociationSetEnds[c.ToRole.Name].EntitySet == table))
                    {
                        var principal = association.AssociationSetEnds[constraint.FromRole.Name].EntitySet;
                        var cascade = ((AssociationEndMember)constraint.FromRole).DeleteBehavior == OperationAction.Cascade;
                        lines.Add("FOREIGN KEY (" + QuoteAll(constraint.ToProperties) + ") REFERENCES " + Quote(principal.Table ?? principal.Name)
                            + " (" + QuoteAll(constraint.FromProperties) + ")" + (cascade ? " ON DELETE CASCADE" : string.Empty));
                    }
                }

                script.AppendLine("CREATE TABLE " + Quote(table.Table ?? table.Name) + " (" + string.Join(", ", lines) + ");");
            }

            return script.ToString();
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static string QuoteAll(IEnumerable<EdmProperty> properties)
        {
            return string.Join(", ", properties.Select(p => Quote(p.Name)));
        }

        /// <summary>
        /// SQLite's manifest with the store type "image" added, read and written as a blob.
        /// </summary>
        private sealed class ImageManifest : DbProviderManifest
        {
            private readonly PrimitiveType blob;

            private readonly PrimitiveType image;

            private readonly ReadOnlyCollection<PrimitiveType> storeTypes;

            public ImageManifest(DbProviderManifest inner)
            {
                this.Inner = inner;
                this.blob = inner.GetStoreTypes().Single(t => t.Name == "blob");

                // PrimitiveType has no public constructor; this is the one EF uses for store types.
                var binary = PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Binary);
                this.image = (PrimitiveType)Activator.CreateInstance(typeof(PrimitiveType), BindingFlags.Instance | BindingFlags.NonPublic, null,
                    new object[] { "image", inner.NamespaceName, DataSpace.SSpace, binary, this }, null);
                this.storeTypes = inner.GetStoreTypes().Concat(new[] { this.image }).ToList().AsReadOnly();
            }

            public DbProviderManifest Inner { get; }

            public override string NamespaceName => this.Inner.NamespaceName;

            public override ReadOnlyCollection<PrimitiveType> GetStoreTypes() => this.storeTypes;

            public override ReadOnlyCollection<EdmFunction> GetStoreFunctions() => this.Inner.GetStoreFunctions();

            public override ReadOnlyCollection<FacetDescription> GetFacetDescriptions(EdmType edmType)
            {
                return this.Inner.GetFacetDescriptions(edmType == this.image ? this.blob : edmType);
            }

            public override TypeUsage GetEdmType(TypeUsage storeType)
            {
                return storeType.EdmType.Name == "image"
                    ? TypeUsage.CreateBinaryTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Binary), false)
                    : this.Inner.GetEdmType(storeType);
            }

            public override TypeUsage GetStoreType(TypeUsage edmType) => this.Inner.GetStoreType(edmType);

            protected override XmlReader GetDbInformation(string informationType) => this.Inner.GetInformation(informationType);
        }
    }
}
