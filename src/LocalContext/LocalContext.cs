/*
 * Provides the program's single Entity Framework context for a local database of sheet-metal data:
 * materials, sheets, machines, tools, tool lists, bending tables, attribute definitions and
 * values, ID counters and options. The static Instance property builds the context lazily under a
 * lock. It first resolves a logger and a connection provider from the service locator, creates the
 * database folder if needed and installs a LocalDbConfiguration for that folder. The private
 * constructor then creates the database when it is missing or no longer matches the model, calls
 * Initialize, and loads the definitions flagged as Melradex ones into a map keyed by their type,
 * failing if any type other than None is absent. OnModelCreating declares keys, required columns
 * and relationships, and Dispose clears the cached instance so the next access builds a new one.
 */
namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.LocalContext
{
    #region Using Directives

    using System.Data.Entity;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Microsoft.Practices.Prism.Logging;
    using CommonServiceLocator;
    using Model;
    using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
    using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

    #endregion

    /// <summary>
    /// The attribute tells Entity Framework to use LocalDbConfiguration for this context type, and
    /// Instance also installs an instance of it bound to the database folder before the first
    /// context is constructed.
    /// </summary>
    [DbConfigurationType(typeof(LocalDbConfiguration))]
    public class LocalContext : BaseDbContext
    {
        #region Fields

        /// <summary>
        /// Cached shared context. It is volatile so that a thread reading it outside the lock in
        /// Instance sees either null or a reference to a fully constructed context.
        /// </summary>
        private static volatile LocalContext instance;

        /// <summary>
        /// Lock object guarding creation of the cached context; only the Instance getter takes it.
        /// </summary>
        private static object syncRoot = new object();

        /// <summary>
        /// Picks between the two creation paths in the constructor and is read only there. It must
        /// therefore be set through CanCreateDummyDatabase before the first access to Instance, or
        /// after Dispose, to have any effect.
        /// </summary>
        private static bool createDummyDatabase = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Private so that contexts are built only through Instance, which has already installed
        /// the database configuration. An exception thrown here leaves the cached instance null, so
        /// the next access to Instance starts again from the beginning.
        /// </summary>
        private LocalContext(string databaseName)
            : base(databaseName)
        {
            // Creation runs when the database does not exist or its stored model differs from the
            // one built in OnModelCreating. Passing true makes CompatibleWithModel throw instead
            // of answering when the database holds no model metadata, so such a database stops
            // construction here.
            if (!Database.Exists() || !Database.CompatibleWithModel(true))
            {
                // Which creation helper runs depends only on the flag's value at the moment this
                // context is constructed.
                if (createDummyDatabase)
                {
                    this.CreateDummyDataBase();
                }
                else
                {
                    this.CreateInitialDatabase();
                }
            }

            // Runs after the existence check and any creation step, and before the attribute
            // definitions are read below; keep this order when moving code.
            this.Initialize();

            // Cleared first so that the map holds exactly the definitions found by the query
            // below.
            this.melradexAttributeDefinitions.Clear();

            // Only definitions flagged IsMelradexAttributeDefinition go into the map; any others
            // returned by GetAttributeDefinitions are ignored.
            var query = from item in GetAttributeDefinitions() where item.IsMelradexAttributeDefinition select item;
            foreach (var item in query)
            {
                // Items that are not AttributeDefinition instances give null from the as-cast and
                // are skipped, so they never reach the map.
                var definition = item as AttributeDefinition;
                if (definition != null)
                {
                    // Dictionary.Add throws on a duplicate key, so two stored definitions with the
                    // same MelradexAttributeDefinitionType make construction fail here, before the
                    // completeness check runs.
                    this.melradexAttributeDefinitions.Add(definition.MelradexAttributeDefinitionType, definition);
                }
            }

            // The query yields every enum value other than None that has no entry in the map, and
            // the body throws on the first one, so this works as an any-missing check. Example: if
            // the enum holds None plus three types and the database stores definitions for only
            // two of them, the third is yielded and construction fails.
            foreach (var definitionType in
                from object definitionType in
                    System.Enum.GetValues(typeof(MelradexAttributeDefinitionType)) where !this.melradexAttributeDefinitions.ContainsKey((MelradexAttributeDefinitionType)definitionType) && (MelradexAttributeDefinitionType)definitionType != MelradexAttributeDefinitionType.None select definitionType)
            {
                // The exception escapes through Instance, so no context is cached and the caller
                // sees the failure on that access.
                throw new System.ApplicationException(Localization.GetLocalizedMelradexMessage(60545, "Die Auflistung aller MelradexAttributdefinitionsnamen ist nicht vollständig."));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Static switch for the constructor's creation path. It only affects contexts constructed
        /// after it is set, because Instance returns an existing context unchanged.
        /// </summary>
        internal static bool CanCreateDummyDatabase
        {
            get
            {
                return createDummyDatabase;
            }

            set
            {
                createDummyDatabase = value;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Builds the shared context with double-checked locking. The outer null test skips the
        /// lock once a context exists, and the inner test stops a thread that waited on the lock
        /// from building a second one.
        /// </summary>
        internal static LocalContext Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            // Both services are resolved on first access, so they must be
                            // registered before any code touches Instance. A missing registration
                            // makes GetInstance throw, and nothing is cached.
                            var logger = ServiceLocator.Current.GetInstance<ILoggerFacade>();
                            var databaseConnectionProvider = ServiceLocator.Current.GetInstance<IDatabaseConnectionProvider>();

                            // The configuration below is built from this folder path, so the
                            // folder is created first when it is missing.
                            if (!Directory.Exists(databaseConnectionProvider.DatabaseFolderPath))
                            {
                                logger.Log(
                                    string.Format(CultureInfo.InvariantCulture, 
                                    "Folder '{0}' for data source does not exist. Try to create it.",
                                    databaseConnectionProvider.DatabaseFolderPath), Category.Info, Priority.None);

                                // Only I/O and access errors are caught. They are logged at high
                                // priority and construction still goes ahead, while any other
                                // exception type propagates out of the getter.
                                try
                                {
                                    Directory.CreateDirectory(databaseConnectionProvider.DatabaseFolderPath);
                                }
                                catch (IOException e)
                                {
                                    logger.Log(e.Message, Category.Exception, Priority.High);
                                }
                                catch (System.UnauthorizedAccessException e)
                                {
                                    logger.Log(e.Message, Category.Exception, Priority.High);
                                }
                            }

                            // The logged path is the folder and name joined by Path.Combine plus
                            // '.sdf'; for folder 'db' and name 'local' it reads 'db\local.sdf' on
                            // Windows.
                            logger.Log(
                                    string.Format(CultureInfo.InvariantCulture,
                                        "Connecting Database '{0}.sdf'",
                                        Path.Combine(
                                            databaseConnectionProvider.DatabaseFolderPath,
                                            databaseConnectionProvider.DatabaseName)), Category.Debug, Priority.None);

                            // Make sure the provider is always set.
                            var config = new LocalDbConfiguration(databaseConnectionProvider.DatabaseFolderPath);
                            // Entity Framework accepts a configuration only before it is first
                            // used, so this call has to come before the context below is
                            // constructed.
                            DbConfiguration.SetConfiguration(config);

                            // The field is assigned only after the constructor returns, so it
                            // never holds a context whose checks failed.
                            instance = new LocalContext(databaseConnectionProvider.DatabaseName);
                        }
                    }
                }

                // After the first successful build, every call returns the same object until
                // Dispose clears it.
                return instance;
            }
        }

        #endregion

        #region Member methods

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Adds nothing to the base result.
            return base.ToString();
        }

        /// <summary>
        /// This method is called when the model for a derived context has been initialized, but
        /// before the model has been locked down and used to initialize the context. The default
        /// implementation of this method does nothing, but it can be overridden in a derived class
        /// such that the model can be further configured before it is locked down.
        /// </summary>
        /// <param name="modelBuilder">
        /// The builder that defines the model for the context being created.
        /// </param>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The base configuration is applied first, and the mappings below are added to it.
            base.OnModelCreating(modelBuilder);

            // Material
            modelBuilder.Entity<Material>().HasKey(m => m.Id);
            // Keys use DatabaseGeneratedOption.None, here and in every entity below, so the
            // database never generates them. Code must assign each Id before saving, and two new
            // rows with the same Id conflict on save.
            modelBuilder.Entity<Material>().Property(m => m.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<Material>().Property(m => m.Name).IsRequired();
            modelBuilder.Entity<Material>().Property(m => m.Density).IsOptional();
            modelBuilder.Entity<Material>().Property(m => m.IsDefaultMaterial).IsRequired();
            // Byte data here and in the attribute tables is stored in 'image' columns. IsRequired
            // rejects null, so a value must be present before saving even when it encodes nothing.
            modelBuilder.Entity<Material>().Property(m => m.CadMaterialNamesSerializedByteStream).HasColumnType("image").IsRequired();

            // Sheet
            modelBuilder.Entity<Sheet>().HasKey(s => s.Id);
            modelBuilder.Entity<Sheet>().Property(s => s.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<Sheet>().Property(s => s.Name).IsRequired();
            modelBuilder.Entity<Sheet>().Property(s => s.Thickness).IsRequired();
            modelBuilder.Entity<Sheet>().Property(s => s.MaterialId);
            modelBuilder.Entity<Sheet>().Property(s => s.ImportedOldMelradexMaterialName);
            modelBuilder.Entity<Sheet>().Property(s => s.AllowedUnitSystem);
            // Parameterless WillCascadeOnDelete means true, so deleting a material deletes its
            // sheets in the database. HasOptional keeps MaterialId nullable, so a sheet may have
            // no material.
            modelBuilder.Entity<Sheet>()
                .HasOptional(s => s.Material)
                .WithMany(m => m.Sheets)
                .HasForeignKey(s => s.MaterialId)
                .WillCascadeOnDelete();

            // Machine
            modelBuilder.Entity<Machine>().HasKey(m => m.Id);
            modelBuilder.Entity<Machine>().Property(m => m.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<Machine>().Property(m => m.Name).IsRequired();
            modelBuilder.Entity<Machine>().Property(m => m.IsDefaultMachine).IsRequired();
            modelBuilder.Entity<Machine>().Property(m => m.ToolListId);
            // Cascading is turned off here, so the database does not delete machines along with
            // their tool list. Rows still pointing at the list make its delete fail unless their
            // ToolListId is cleared, which Entity Framework does for dependents it has loaded.
            modelBuilder.Entity<Machine>()
                .HasOptional(m => m.ToolList)
                .WithMany(t => t.Machines)
                .HasForeignKey(m => m.ToolListId)
                .WillCascadeOnDelete(false);

            // ToolPiston
            modelBuilder.Entity<ToolPiston>().HasKey(t => t.Id);
            modelBuilder.Entity<ToolPiston>().Property(t => t.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<ToolPiston>().Property(t => t.Name).IsRequired();
            modelBuilder.Entity<ToolPiston>().Property(t => t.ToolType);
            modelBuilder.Entity<ToolPiston>().Property(t => t.ToolPistonGroupId);
            // Pistons and, in the next block, dies do not cascade from their groups, unlike the
            // formularies and bending rows that refer to the same groups.
            modelBuilder.Entity<ToolPiston>()
                .HasOptional(t => t.ToolPistonGroup)
                .WithMany(g => g.ToolPistons)
                .HasForeignKey(t => t.ToolPistonGroupId)
                .WillCascadeOnDelete(false);

            // ToolDie
            modelBuilder.Entity<ToolDie>().HasKey(t => t.Id);
            modelBuilder.Entity<ToolDie>().Property(t => t.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<ToolDie>().Property(t => t.Name).IsRequired();
            modelBuilder.Entity<ToolDie>().Property(t => t.ToolType);
            modelBuilder.Entity<ToolDie>().Property(t => t.ToolDieGroupId);
            modelBuilder.Entity<ToolDie>()
                .HasOptional(t => t.ToolDieGroup)
                .WithMany(g => g.ToolDies)
                .HasForeignKey(t => t.ToolDieGroupId)
                .WillCascadeOnDelete(false);

            // ToolPistonGroup
            modelBuilder.Entity<ToolPistonGroup>().HasKey(t => t.Id);
            modelBuilder.Entity<ToolPistonGroup>().Property(t => t.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<ToolPistonGroup>().Property(t => t.Name).IsRequired();

            // ToolDieGroup
            modelBuilder.Entity<ToolDieGroup>().HasKey(t => t.Id);
            modelBuilder.Entity<ToolDieGroup>().Property(t => t.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<ToolDieGroup>().Property(t => t.Name).IsRequired();

            // Formulary
            modelBuilder.Entity<Formulary>().HasKey(f => f.Id);
            modelBuilder.Entity<Formulary>().Property(f => f.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<Formulary>().Property(f => f.KFactor).IsOptional();
            modelBuilder.Entity<Formulary>().Property(f => f.ProductionRadius).IsOptional();
            modelBuilder.Entity<Formulary>().Property(f => f.Shortening).IsOptional();
            modelBuilder.Entity<Formulary>().Property(f => f.ZShortening).IsOptional();
            modelBuilder.Entity<Formulary>().Property(f => f.AllowedUnitSystem).IsRequired();
            modelBuilder.Entity<Formulary>().Property(f => f.IsGeneralFormulary).IsRequired();
            modelBuilder.Entity<Formulary>().Property(f => f.MaterialId);
            // A formulary can be tied to a material, a machine, a piston group and a die group.
            // Each link is optional and cascading, so deleting any one of those removes the
            // formularies that refer to it.
            modelBuilder.Entity<Formulary>()
                .HasOptional(f => f.Material)
                .WithMany(m => m.Formulas)
                .HasForeignKey(f => f.MaterialId)
                .WillCascadeOnDelete();
            modelBuilder.Entity<Formulary>().Property(f => f.MachineId);
            modelBuilder.Entity<Formulary>()
                .HasOptional(f => f.Machine)
                .WithMany(m => m.Formulas)
                .HasForeignKey(f => f.MachineId)
                .WillCascadeOnDelete();
            modelBuilder.Entity<Formulary>().Property(f => f.ToolPistonGroupId);
            modelBuilder.Entity<Formulary>()
                .HasOptional(f => f.ToolPistonGroup)
                .WithMany(m => m.Formulas)
                .HasForeignKey(f => f.ToolPistonGroupId)
                .WillCascadeOnDelete();
            modelBuilder.Entity<Formulary>().Property(f => f.ToolDieGroupId);
            modelBuilder.Entity<Formulary>()
                .HasOptional(f => f.ToolDieGroup)
                .WithMany(m => m.Formulas)
                .HasForeignKey(f => f.ToolDieGroupId)
                .WillCascadeOnDelete();

            // DefaultToolPair
            modelBuilder.Entity<DefaultToolPair>().HasKey(d => d.Id);
            modelBuilder.Entity<DefaultToolPair>().Property(d => d.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<DefaultToolPair>().Property(d => d.SheetId);
            modelBuilder.Entity<DefaultToolPair>().Property(d => d.ToolPistonId);
            modelBuilder.Entity<DefaultToolPair>().Property(d => d.ToolDieId);
            modelBuilder.Entity<DefaultToolPair>().Property(d => d.MachineId);
            // A default tool pair references a sheet, a piston, a die and a machine, all optional
            // and cascading, so deleting any of them removes the pairs that use it.
            modelBuilder.Entity<DefaultToolPair>()
                .HasOptional(c => c.Sheet)
                .WithMany(t => t.DefaultToolPairs)
                .HasForeignKey(c => c.SheetId)
                .WillCascadeOnDelete();
            modelBuilder.Entity<DefaultToolPair>()
                .HasOptional(c => c.ToolPiston)
                .WithMany(t => t.DefaultToolPairs)
                .HasForeignKey(c => c.ToolPistonId)
                .WillCascadeOnDelete();
            modelBuilder.Entity<DefaultToolPair>()
                .HasOptional(c => c.ToolDie)
                .WithMany(t => t.DefaultToolPairs)
                .HasForeignKey(c => c.ToolDieId)
                .WillCascadeOnDelete();
            modelBuilder.Entity<DefaultToolPair>()
                .HasOptional(c => c.Machine)
                .WithMany(t => t.DefaultToolPairs)
                .HasForeignKey(c => c.MachineId)
                .WillCascadeOnDelete();

            // ToolGroupBending
            modelBuilder.Entity<ToolGroupBending>().HasKey(c => c.Id);
            modelBuilder.Entity<ToolGroupBending>().Property(c => c.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<ToolGroupBending>().Property(c => c.SheetId);
            modelBuilder.Entity<ToolGroupBending>().Property(c => c.ToolGroupBendingId);
            modelBuilder.Entity<ToolGroupBending>().Property(c => c.ToolPistonGroupId);
            modelBuilder.Entity<ToolGroupBending>().Property(c => c.ToolDieGroupId);

            // The link to the bending data row does not cascade, while the sheet, piston-group and
            // die-group links below do.
            modelBuilder.Entity<ToolGroupBending>()
                .HasOptional(c => c.ToolGroupBendingData)
                .WithMany(d => d.ToolGroupBendings)
                .HasForeignKey(c => c.ToolGroupBendingId)
                .WillCascadeOnDelete(false);
            modelBuilder.Entity<ToolGroupBending>()
                .HasOptional(c => c.Sheet)
                .WithMany(s => s.ToolGroupBendings)
                .HasForeignKey(f => f.SheetId)
                .WillCascadeOnDelete();

            modelBuilder.Entity<ToolGroupBending>()
                .HasOptional(c => c.ToolPistonGroup)
                .WithMany(t => t.ToolGroupBendings)
                .HasForeignKey(c => c.ToolPistonGroupId)
                .WillCascadeOnDelete();

            modelBuilder.Entity<ToolGroupBending>()
                .HasOptional(c => c.ToolDieGroup)
                .WithMany(t => t.ToolGroupBendings)
                .HasForeignKey(c => c.ToolDieGroupId)
                .WillCascadeOnDelete();

            // ToolGroupBendingMeasurements
            modelBuilder.Entity<ToolGroupBendingMeasurements>().HasKey(c => c.Id);
            // Angle, production radius and shortening are all required, so each measurement row
            // must carry all three; the parent link below is optional and cascading.
            modelBuilder.Entity<ToolGroupBendingMeasurements>().Property(c => c.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<ToolGroupBendingMeasurements>().Property(c => c.InclusiveAngle).IsRequired();
            modelBuilder.Entity<ToolGroupBendingMeasurements>().Property(c => c.ProductionRadius).IsRequired();
            modelBuilder.Entity<ToolGroupBendingMeasurements>().Property(c => c.Shortening).IsRequired();
            modelBuilder.Entity<ToolGroupBendingMeasurements>().Property(c => c.ToolGroupBendingId);
            modelBuilder.Entity<ToolGroupBendingMeasurements>()
                .HasOptional(c => c.ToolGroupBending)
                .WithMany(v => v.ToolGroupBendingMeasurements)
                .HasForeignKey(c => c.ToolGroupBendingId)
                .WillCascadeOnDelete();

            // ToolList
            modelBuilder.Entity<ToolList>().HasKey(t => t.Id);
            modelBuilder.Entity<ToolList>().Property(t => t.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<ToolList>().Property(t => t.Name).IsRequired();
            // Description is required as well as Name, so a tool list must be saved with a
            // non-null description.
            modelBuilder.Entity<ToolList>().Property(t => t.Description).IsRequired();

            // ToolPistonToolListCombination
            modelBuilder.Entity<ToolPistonToolListCombination>().HasKey(t => t.Id);
            // Combination rows link pistons to tool lists, and deleting either side removes the
            // combination rows through the cascades below; the die combinations follow the same
            // pattern.
            modelBuilder.Entity<ToolPistonToolListCombination>().Property(t => t.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<ToolPistonToolListCombination>().Property(t => t.ToolPistonId);
            modelBuilder.Entity<ToolPistonToolListCombination>().Property(t => t.ToolListId);

            modelBuilder.Entity<ToolPistonToolListCombination>()
                .HasOptional(t => t.ToolPiston)
                .WithMany(v => v.ToolPistonToolListCombinations)
                .HasForeignKey(t => t.ToolPistonId)
                .WillCascadeOnDelete();

            modelBuilder.Entity<ToolPistonToolListCombination>()
                .HasOptional(t => t.ToolList)
                .WithMany(v => v.ToolPistonToolListCombinations)
                .HasForeignKey(t => t.ToolListId)
                .WillCascadeOnDelete();

            // ToolDieToolListCombination
            modelBuilder.Entity<ToolDieToolListCombination>().HasKey(t => t.Id);
            modelBuilder.Entity<ToolDieToolListCombination>().Property(t => t.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<ToolDieToolListCombination>().Property(t => t.ToolDieId);
            modelBuilder.Entity<ToolDieToolListCombination>().Property(t => t.ToolListId);

            modelBuilder.Entity<ToolDieToolListCombination>()
                .HasOptional(t => t.ToolDie)
                .WithMany(v => v.ToolDieToolListCombinations)
                .HasForeignKey(t => t.ToolDieId)
                .WillCascadeOnDelete();

            modelBuilder.Entity<ToolDieToolListCombination>()
                .HasOptional(t => t.ToolList)
                .WithMany(v => v.ToolDieToolListCombinations)
                .HasForeignKey(t => t.ToolListId)
                .WillCascadeOnDelete();

            // MachineBending
            modelBuilder.Entity<MachineBending>().HasKey(c => c.Id);
            modelBuilder.Entity<MachineBending>().Property(c => c.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<MachineBending>().Property(c => c.SheetId);
            modelBuilder.Entity<MachineBending>().Property(c => c.MachineBendingId);
            modelBuilder.Entity<MachineBending>().Property(c => c.MachineId);

            // As with tool-group bendings, the link to the bending data does not cascade, while
            // the sheet and machine links do.
            modelBuilder.Entity<MachineBending>()
                .HasOptional(c => c.MachineBendingData)
                .WithMany(d => d.MachineBendings)
                .HasForeignKey(c => c.MachineBendingId)
                .WillCascadeOnDelete(false);
            modelBuilder.Entity<MachineBending>()
                .HasOptional(c => c.Sheet)
                .WithMany(s => s.MachineBendings)
                .HasForeignKey(f => f.SheetId)
                .WillCascadeOnDelete();

            modelBuilder.Entity<MachineBending>()
                .HasOptional(c => c.Machine)
                .WithMany(s => s.MachineBendings)
                .HasForeignKey(f => f.MachineId)
                .WillCascadeOnDelete();

            // MachineBendingShortening 
            modelBuilder.Entity<MachineBendingShortening>().HasKey(c => c.Id);
            modelBuilder.Entity<MachineBendingShortening>().Property(c => c.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<MachineBendingShortening>().Property(c => c.InclusiveAngle).IsRequired();
            modelBuilder.Entity<MachineBendingShortening>().Property(c => c.Radius).IsRequired();
            // Shortening is the only optional value in this table; angle and radius must be
            // present.
            modelBuilder.Entity<MachineBendingShortening>().Property(c => c.Shortening).IsOptional();
            modelBuilder.Entity<MachineBendingShortening>().Property(c => c.MachineBendingId);
            modelBuilder.Entity<MachineBendingShortening>()
                .HasOptional(c => c.MachineBending)
                .WithMany(v => v.MachineBendingShortenings)
                .HasForeignKey(c => c.MachineBendingId)
                .WillCascadeOnDelete();

            // MachineBendingZShortening
            modelBuilder.Entity<MachineBendingZShortening>().HasKey(c => c.Id);
            modelBuilder.Entity<MachineBendingZShortening>().Property(c => c.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);

            // The Offset property is stored in a column named Displacement, so SQL written
            // directly against the database must use that column name.
            modelBuilder.Entity<MachineBendingZShortening>().Property(c => c.Offset).HasColumnName("Displacement").IsRequired();
            modelBuilder.Entity<MachineBendingZShortening>().Property(c => c.ZShortening).IsRequired();
            modelBuilder.Entity<MachineBendingZShortening>().Property(c => c.MachineBendingId);
            modelBuilder.Entity<MachineBendingZShortening>()
                .HasOptional(c => c.MachineBending)
                .WithMany(v => v.MachineBendingZShortenings)
                .HasForeignKey(c => c.MachineBendingId)
                .WillCascadeOnDelete();

            // MachineBendingProductionRadius
            modelBuilder.Entity<MachineBendingProductionRadius>().HasKey(c => c.Id);
            modelBuilder.Entity<MachineBendingProductionRadius>().Property(c => c.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<MachineBendingProductionRadius>().Property(c => c.InclusiveAngle).IsRequired();
            modelBuilder.Entity<MachineBendingProductionRadius>().Property(c => c.ProductionRadius).IsRequired();
            modelBuilder.Entity<MachineBendingProductionRadius>().Property(c => c.MachineBendingId);
            modelBuilder.Entity<MachineBendingProductionRadius>()
                .HasOptional(c => c.MachineBending)
                .WithMany(v => v.MachineBendingProductionRadii)
                .HasForeignKey(c => c.MachineBendingId)
                .WillCascadeOnDelete();

            // AttributeDefinition
            modelBuilder.Entity<AttributeDefinition>().HasKey(a => a.Id);
            modelBuilder.Entity<AttributeDefinition>().Property(a => a.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<AttributeDefinition>().Property(a => a.Name).IsRequired();
            modelBuilder.Entity<AttributeDefinition>().Property(a => a.SerializedByteStream).HasColumnType("image").IsRequired();
            // This required column is the key the constructor uses for its map, so each Melradex
            // definition needs a distinct type value.
            modelBuilder.Entity<AttributeDefinition>().Property(a => a.MelradexAttributeDefinitionType).IsRequired();
            modelBuilder.Entity<AttributeDefinition>().Property(a => a.IsAttachedToSheet).IsRequired();

            // AttributeValue

            modelBuilder.Entity<AttributeValue>().HasKey(a => a.Id);
            modelBuilder.Entity<AttributeValue>().Property(a => a.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<AttributeValue>().Property(a => a.SerializedByteStream).HasColumnType("image").IsRequired();
            modelBuilder.Entity<AttributeValue>().Property(a => a.AttributeDefinitionId);
            modelBuilder.Entity<AttributeValue>().Property(a => a.SheetId);
            // Deleting an attribute definition or a sheet removes its attribute values through
            // these cascades.
            modelBuilder.Entity<AttributeValue>()
                .HasOptional(a => a.AttributeDefinition)
                .WithMany(d => d.AttributeValues)
                .HasForeignKey(v => v.AttributeDefinitionId)
                .WillCascadeOnDelete();

            modelBuilder.Entity<AttributeValue>()
                .HasOptional(a => a.Sheet)
                .WithMany(m => m.AttributeValues)
                .HasForeignKey(v => v.SheetId)
                .WillCascadeOnDelete();

            // IDCounter
            modelBuilder.Entity<IDCounter>().HasKey(c => c.TypeName);
            // ID counters are keyed by their TypeName string rather than a numeric Id, with no
            // database generation, so each type name can appear in only one row.
            modelBuilder.Entity<IDCounter>().Property(c => c.TypeName).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            modelBuilder.Entity<IDCounter>().Property(c => c.Counter);
            modelBuilder.Entity<IDCounter>().Property(c => c.TypeName);

            // Options
            modelBuilder.Entity<Options>().HasKey(c => c.Id);
            modelBuilder.Entity<Options>().Property(c => c.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);

            // Both option fields are required; Password cannot be null even when UsingPassword is
            // false.
            modelBuilder.Entity<Options>().Property(c => c.Password).IsRequired();
            modelBuilder.Entity<Options>().Property(c => c.UsingPassword).IsRequired();
        }

        /// <summary>
        /// Besides disposing the context, clears the cached instance. The next access to Instance
        /// then repeats the whole setup, including the existence, compatibility and
        /// attribute-definition checks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Cleared after the base disposal, so later calls to Instance build a new context
            // instead of returning this disposed one.
            instance = null;
        }

        #endregion
    }
}
