namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel
{
    #region uses

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Linq;

    using Infrastructure.Constants;
    using Infrastructure.Events;
    using Infrastructure.Interfaces;

    using Microsoft.Practices.Prism.PubSubEvents;
    using CommonServiceLocator;

    using Model;

    #endregion

    public abstract class BaseDbContext : DbContext, ISheetMetalInterface
    {
        #region fields

        private ILocalization localization; 

        /// <summary>
        /// Per entity type: whether the set has been loaded and its cached local collection. Only
        /// the listed types can be read through GetCollection or LoadEntity.
        /// </summary>
        private Dictionary<Type, Tuple<bool, ICollection>> dbSetsStatusCache = new Dictionary<Type, Tuple<bool, ICollection>>
        {
            { typeof(AttributeDefinition), new Tuple<bool, ICollection>(false, null) },
            { typeof(AttributeValue), new Tuple<bool, ICollection>(false, null) },
            { typeof(DefaultToolPair), new Tuple<bool, ICollection>(false, null) },
            { typeof(Formulary), new Tuple<bool, ICollection>(false, null) },
            { typeof(IDCounter), new Tuple<bool, ICollection>(false, null) },
            { typeof(Machine), new Tuple<bool, ICollection>(false, null) },
            { typeof(MachineBending), new Tuple<bool, ICollection>(false, null) },
            { typeof(MachineBendingShortening), new Tuple<bool, ICollection>(false, null) },
            { typeof(MachineBendingZShortening), new Tuple<bool, ICollection>(false, null) },
            { typeof(MachineBendingProductionRadius), new Tuple<bool, ICollection>(false, null) },
            { typeof(Material), new Tuple<bool, ICollection>(false, null) },
            { typeof(Options), new Tuple<bool, ICollection>(false, null) },
            { typeof(Sheet), new Tuple<bool, ICollection>(false, null) },
            { typeof(ToolDie), new Tuple<bool, ICollection>(false, null) },
            { typeof(ToolDieGroup), new Tuple<bool, ICollection>(false, null) },
            { typeof(ToolDieToolListCombination), new Tuple<bool, ICollection>(false, null) },
            { typeof(ToolGroupBending), new Tuple<bool, ICollection>(false, null) },
            { typeof(ToolGroupBendingMeasurements), new Tuple<bool, ICollection>(false, null) },
            { typeof(ToolList), new Tuple<bool, ICollection>(false, null) },
            { typeof(ToolPiston), new Tuple<bool, ICollection>(false, null) },
            { typeof(ToolPistonGroup), new Tuple<bool, ICollection>(false, null) },
            { typeof(ToolPistonToolListCombination), new Tuple<bool, ICollection>(false, null) }
        };

        private string noSingleOptionsObjectError = string.Empty;

        private string noSingleGeneralFormularyError = string.Empty;

        protected Dictionary<MelradexAttributeDefinitionType, IAttributeDefinition> melradexAttributeDefinitions = new Dictionary<MelradexAttributeDefinitionType, IAttributeDefinition>();

        #endregion

        #region construtors

        internal BaseDbContext(string databaseName)
            : base(databaseName)
        {
            this.SetConfiguration();
        }

        #endregion

        #region properties

        public bool AutoDetectChangesEnabled
        {
            get
            {
                return this.Configuration.AutoDetectChangesEnabled;
            }

            set
            {
                this.Configuration.AutoDetectChangesEnabled = value;
            }
        }

        public UnitSystemFlags AllowedUnitSystem { get; set; }

        #endregion

        #region internals

        /// <summary>
        /// Returns the tracked local view for T, loading the set from the database on first use and
        /// caching both the loaded flag and the local collection. Throws for types not listed in
        /// the cache, so every new entity type must be added there.
        /// </summary>
        internal ICollection<T> GetCollection<T>()
            where T : class
        {
            Type t = typeof(T);

            Tuple<bool, ICollection> status;
            if (this.dbSetsStatusCache.TryGetValue(t, out status))
            {
                var dbSet = this.Set<T>();

                if (!status.Item1)
                {
                    // Load runs once per type; later reads use only the local collection, so rows
                    // written to the database by another context are not seen.
                    dbSet.Load();
                    status = new Tuple<bool, ICollection>(true, null);
                    this.dbSetsStatusCache[t] = status;
                }

                if (status.Item2 == null)
                {
                    var localCollection = dbSet.Local;
                    status = new Tuple<bool, ICollection>(true, localCollection);
                    this.dbSetsStatusCache[t] = status;
                }

                // The local collection is live, so entities added to the set later appear in it
                // without reloading.
                return status.Item2 as ICollection<T>;
            }
            else
            {
                throw new NotSupportedException($"Unsupported type {t}");
            }
        }

        #endregion

        #region IDataErrorInfo

        /// <inheritdoc cref="IDataErrorInfo" />
        public string Error
        {
            get
            {
                var error = string.Empty;
                // Collects both error texts, each followed by a line break; empty when neither
                // error is set.
                if (!string.IsNullOrEmpty(this["NoSingleOptionsObject"]))
                {
                    error += this["NoSingleOptionsObject"] + Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(this["NoSingleGeneralFormularyError"]))
                {
                    error += this["NoSingleGeneralFormularyError"] + Environment.NewLine; 
                }

                return error;
            }
        }

        /// <summary>
        /// Wird für die lokalisierung der Fehler meldungen benutzt
        /// </summary>
        protected ILocalization Localization
        {
            get
            {
                // Resolved lazily from the service locator on first use and then kept.
                return this.localization ?? (this.localization = ServiceLocator.Current.GetInstance<ILocalization>());
            }
        }

        /// <inheritdoc cref="IDataErrorInfo" />
        public string this[string columnName]
        {
            get
            {
                var error = string.Empty;

                switch (columnName)
                {
                    case "NoSingleOptionsObject":
                        error = this.noSingleOptionsObjectError;
                        break;
                    case "NoSingleGeneralFormularyError":
                        error = this.noSingleGeneralFormularyError;
                        break;
                }

                return error;
            }
        } 

        #endregion

        #region building sheetmetal objects

        /// <summary>
        /// Creates the attribute definition.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="reference">The reference.</param>
        /// <returns>IAttributeDefinition.</returns>
        /// <exception cref="System.InvalidOperationException">Selected reference is not allowed.</exception>
        public IAttributeDefinition CreateAttributeDefinition(string name, object defaultValue, Type reference)
        {
            var definition = new AttributeDefinition
                                 {
                                     Name = name,
                                     MelradexAttributeDefinitionType = MelradexAttributeDefinitionType.None
                                 };
            definition.SetDefaultValue(defaultValue);
            if (definition.TrySetAttributeDefinitionReference(reference))
            {
                return definition;
            }

            // Thrown when the reference type is rejected by the definition.
            throw new InvalidOperationException();
        }

        /// <summary>
        ///     Creates the default tool pair.
        /// </summary>
        /// <param name="toolDie">Das WZ-Unterteil.</param>
        /// <param name="toolPiston">Der WZ-Stempel.</param>
        /// <param name="sheet">Das Blech-Material.</param>
        /// <returns>
        ///     Standard-WZ.
        /// </returns>
        public IDefaultToolPair CreateDefaultToolPair(IToolDie toolDie, IToolPiston toolPiston, ISheet sheet)
        {
            IDefaultToolPair defaultToolPair = new DefaultToolPair();
            defaultToolPair.ToolDie = toolDie;
            defaultToolPair.ToolPiston = toolPiston;
            defaultToolPair.Sheet = sheet;

            return defaultToolPair;
        }

        /// <summary>
        /// Sorts the input in place and drops values within eps of the last kept value. Example:
        /// eps 0.1, input 1.0, 1.05, 1.2, 1.25 gives 1.0, 1.2.
        /// </summary>
        internal static IList<double> SortAndFilterList(List<double> input, double linearEps)
        {
            var results = new List<double>();

            if (input.Count > 0)
            {
                input.Sort();
                results.Add(input.First());

                // The first value is compared with itself and skipped; chains of close values
                // collapse to the first of the chain.
                foreach (var value in input)
                {
                    if (Math.Abs(results.Last() - value) > linearEps)
                    {
                        results.Add(value);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Creates the formulary.
        /// </summary>
        /// <returns>IFormulary.</returns>
        public IFormulary CreateFormulary()
        {
            return new Formulary();
        }

        /// <summary>
        /// Creates the general formulary.
        /// Es wird vorher immer geprüft, ob eine allgemeiene Formel schon vorhanden ist.
        /// Falls ja, wird diese zurückgegeben. Falls nein, wird eine neue Formel zurückgegeben.
        /// </summary>
        /// <returns>IFormulary.</returns>
        public IFormulary CreateGeneralFormulary()
        {
            // A general formula is one with no material, machine, tool die group or tool piston
            // group and the general flag set.
            var generalFormularies =
                this.GetCollection<Formulary>().Where(set => set.Material == null && set.Machine == null && set.ToolDieGroup == null && set.ToolPistonGroup == null && set.IsGeneralFormulary);
            if (generalFormularies != null)
            {
                var count = generalFormularies.Count();
                // More than one general formula is an error state recorded for the error text; the
                // first one is still returned.
                if (count > 1)
                {
                    this.noSingleGeneralFormularyError = this.Localization.GetLocalizedMelradexMessage(60527, "Es existieren {0} allgemeine Formeln. Es darf nur eine allgemeine Formel geben.", count);

                    return generalFormularies.First();
                }

                this.noSingleGeneralFormularyError = string.Empty;
                if (count == 1)
                {
                    return generalFormularies.First();
                }

                // The new formula is not added to the context here.
                return new Formulary { IsGeneralFormulary = true };
            }

            return new Formulary { IsGeneralFormulary = true };
        }

        /// <summary>
        /// Creates the machine formulary.
        /// </summary>
        /// <param name="material">The material.</param>
        /// <param name="machine">The machine.</param>
        /// <returns>IFormulary.</returns>
        /// <exception cref="System.InvalidOperationException">seltsamer Formel!</exception>
        public IFormulary CreateMachineFormulary(IMaterial material, IMachine machine)
        {
            IFormulary formulary = new Formulary();
            var message = string.Empty;
            // The returned flag is ignored; only a non-empty message makes the creation fail.
            formulary.TryAssignToMachine(material, machine, this.AllowedUnitSystem, out message);
            if (string.IsNullOrEmpty(message))
            {
                return formulary;
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Creates the material formulary.
        /// </summary>
        /// <param name="material">The material.</param>
        /// <returns>IFormulary.</returns>
        /// <exception cref="System.InvalidOperationException">seltsamer Formel!</exception>
        public IFormulary CreateMaterialFormulary(IMaterial material)
        {
            IFormulary formulary = new Formulary();
            var message = string.Empty;
            formulary.TryAssignToMaterial(material, this.AllowedUnitSystem, out message);
            if (string.IsNullOrEmpty(message))
            {
                return formulary;
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Creates the tool group combination formulary.
        /// </summary>
        /// <param name="material">The material.</param>
        /// <param name="pistonGroup">The piston group.</param>
        /// <param name="dieGroup">The die group.</param>
        /// <returns>IFormulary.</returns>
        public IFormulary CreateToolGroupCombinationFormulary(IMaterial material, IToolPistonGroup pistonGroup, IToolDieGroup dieGroup)
        {
            IFormulary formulary = new Formulary();
            var message = string.Empty;
            formulary.TryAssignToToolGroupCombination(material, pistonGroup, dieGroup, this.AllowedUnitSystem, out message);
            if (string.IsNullOrEmpty(message))
            {
                return formulary;
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Creates the machine.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>IMachine.</returns>
        public IMachine CreateMachine(string name)
        {
            IMachine machine = new Machine { Name = name };
            // The machine gets its own tool list, named after it, and the list is added to the
            // context at once even though the machine itself is not.
            var toolList = this.CreateToolList(string.Format("{0}{1}", this.Localization.GetLocalizedMelradexMessage(60528, "Werkzeugliste von "), name));
            this.Add(toolList);
            machine.ToolList = toolList;

            return machine;
        }

        /// <summary>
        /// Creates the machine bending.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <param name="sheet">The sheet.</param>
        /// <returns>IMachineBending.</returns>
        public IMachineBending CreateMachineBending(IMachine machine, ISheet sheet)
        {
            IMachineBending machineBending = new MachineBending();

            machineBending.Machine = machine;
            machineBending.Sheet = sheet;

            return machineBending;
        }

        /// <summary>
        /// Creates the machine bending production radius.
        /// </summary>
        /// <param name="machineBending">The machine bending.</param>
        /// <param name="inclusiveAngel">The angle.</param>
        /// <param name="productionRadius">The production radius.</param>
        /// <returns>IMachineBendingProductionRadius.</returns>
        public IMachineBendingProductionRadius CreateMachineBendingProductionRadius(IMachineBending machineBending, double inclusiveAngel, double productionRadius)
        {
            IMachineBendingProductionRadius machineBendingProductionRadius = new MachineBendingProductionRadius();
            machineBendingProductionRadius.InclusiveAngle = inclusiveAngel;
            machineBendingProductionRadius.ProductionRadius = productionRadius;
            machineBendingProductionRadius.MachineBending = machineBending;

            return machineBendingProductionRadius;
        }

        /// <summary>
        /// Creates the machine bending shortening.
        /// </summary>
        /// <param name="machineBending">The machine bending.</param>
        /// <param name="inclusiveAngle">The factor.</param>
        /// <param name="modelRadius">The model radius.</param>
        /// <param name="shortening">The shortening.</param>
        /// <returns>IMachineBendingShortening.</returns>
        public IMachineBendingShortening CreateMachineBendingShortening(IMachineBending machineBending, double inclusiveAngle, double modelRadius, double shortening)
        {
            IMachineBendingShortening machineBendingShortening = new MachineBendingShortening();
            machineBendingShortening.InclusiveAngle = inclusiveAngle;
            machineBendingShortening.Radius = modelRadius;
            machineBendingShortening.Shortening = shortening;
            machineBendingShortening.MachineBending = machineBending;

            return machineBendingShortening;
        }

        /// <summary>
        /// Creates the machine bending z shortening.
        /// </summary>
        /// <param name="machineBending">The machine bending.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="zshortening">The zshortening.</param>
        /// <returns>IMachineBendingZShortening.</returns>
        public IMachineBendingZShortening CreateMachineBendingZShortening(IMachineBending machineBending, double offset, double zshortening)
        {
            IMachineBendingZShortening machineBendingZShortening = new MachineBendingZShortening();
            machineBendingZShortening.Offset = offset;
            machineBendingZShortening.ZShortening = zshortening;
            machineBendingZShortening.MachineBending = machineBending;

            return machineBendingZShortening;
        }

        /// <summary>
        /// Creates the material.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>IMaterial.</returns>
        public IMaterial CreateMaterial(string name)
        {
            return new Material { Name = name };
        }

        /// <summary>
        /// Creates the sheet.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="thickness">The thickness.</param>
        /// <returns>ISheet.</returns>
        public ISheet CreateSheet(string name, double thickness)
        {
            return new Sheet
                       {
                           Name = name,
                           Thickness = thickness,
                           AllowedUnitSystem = this.AllowedUnitSystem
                       };
        }

        /// <summary>
        /// Creates the tool die.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>IToolDie.</returns>
        public IToolDie CreateToolDie(string name)
        {
            return new ToolDie() { Name = name };
        }

        /// <summary>
        /// Creates the tool die group.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>IToolDieGroup.</returns>
        public IToolDieGroup CreateToolDieGroup(string name)
        {
            return new ToolDieGroup() { Name = name };
        }

        /// <summary>
        /// Creates the tool group bending.
        /// </summary>
        /// <param name="toolDieGroup">The tool die group.</param>
        /// <param name="toolPistonGroup">The tool piston group.</param>
        /// <param name="sheet">The sheet.</param>
        /// <returns>IToolGroupBending.</returns>
        public IToolGroupBending CreateToolGroupBending(IToolDieGroup toolDieGroup, IToolPistonGroup toolPistonGroup, ISheet sheet)
        {
            IToolGroupBending toolGroupBending = new ToolGroupBending();

            toolGroupBending.Sheet = sheet;
            toolGroupBending.ToolDieGroup = toolDieGroup;
            toolGroupBending.ToolPistonGroup = toolPistonGroup;

            return toolGroupBending;
        }

        /// <summary>
        /// Creates the tool group bending measurements.
        /// </summary>
        /// <param name="toolgroupBending">The toolgroup bending.</param>
        /// <param name="inclusiveAngle">The angle.</param>
        /// <param name="productionRadius">The production radius.</param>
        /// <param name="shortening">The shortening.</param>
        /// <returns>IToolGroupBendingMeasurements.</returns>
        public IToolGroupBendingMeasurements CreateToolGroupBendingMeasurements(IToolGroupBending toolgroupBending, double inclusiveAngle, double productionRadius, double shortening)
        {
            IToolGroupBendingMeasurements toolGroupBendingMeasurements = new ToolGroupBendingMeasurements();

            toolGroupBendingMeasurements.ToolGroupBending = toolgroupBending;
            toolGroupBendingMeasurements.InclusiveAngle = inclusiveAngle;
            toolGroupBendingMeasurements.ProductionRadius = productionRadius;
            toolGroupBendingMeasurements.Shortening = shortening;

            return toolGroupBendingMeasurements;
        }

        /// <summary>
        /// Creates the tool list.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>IToolList.</returns>
        public IToolList CreateToolList(string name)
        {
            return new ToolList { Name = name };
        }

        /// <summary>
        /// Creates the tool piston.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>IToolPiston.</returns>
        public IToolPiston CreateToolPiston(string name)
        {
            return new ToolPiston() { Name = name };
        }

        /// <summary>
        /// Creates the tool piston group.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>IToolPistonGroup.</returns>
        public IToolPistonGroup CreateToolPistonGroup(string name)
        {
            return new ToolPistonGroup() { Name = name };
        }

        #endregion

        #region get object collections

        /// <summary>
        /// Gets all attribute definitions.
        /// </summary>
        /// <returns>
        /// Attributdefinitionen.
        /// </returns>
        public ICollection<IAttributeDefinition> GetAttributeDefinitions()
        {
            return this.GetCollection<AttributeDefinition>().ToList<IAttributeDefinition>();
        }

        /// <summary>
        /// Gets all default tool pairs.
        /// </summary>
        /// <returns>
        /// Liste der Standard-WZ.
        /// </returns>
        public ICollection<IDefaultToolPair> GetDefaultToolPairs()
        {
            var toolPairs =
            this.GetCollection<DefaultToolPair>()
                .Where(
                    item => item.Sheet == null || this.IsUnitSystemAllowed(item.Sheet.AllowedUnitSystem))
                .ToList<IDefaultToolPair>();

            // Pairs without a sheet sort as an empty name, so they come first in ordinal order.
            toolPairs.Sort((first, second) => string.CompareOrdinal(first.Sheet == null ? string.Empty : first.Sheet.Name, second.Sheet == null ? string.Empty : second.Sheet.Name));

            return toolPairs;
        }

        /// <summary>
        /// Gets all formularies.
        /// </summary>
        /// <returns>Formeln.</returns>
        public virtual ICollection<IFormulary> GetFormularies()
        {
            return this.GetCollection<Formulary>().Where(item => this.IsUnitSystemAllowed(item.AllowedUnitSystem)).ToList<IFormulary>();
        }

        /// <summary>
        /// Gets all machine formularies.
        /// </summary>
        /// <returns>Maschinenformeln.</returns>
        public virtual ICollection<IFormulary> GetMachineFormularies()
        {
            var formulary = this.GetCollection<Formulary>().Where(set => set.Material != null && set.Machine != null && this.IsUnitSystemAllowed(set.AllowedUnitSystem));

            return formulary.ToList<IFormulary>();
        }

        /// <summary>
        /// Gets all material formularies.
        /// </summary>
        /// <returns>Materialformeln.</returns>
        public virtual ICollection<IFormulary> GetMaterialFormularies()
        {
            var formulary = this.GetCollection<Formulary>().Where(set => set.Material != null && set.Machine == null && set.ToolDieGroup == null && set.ToolPistonGroup == null && this.IsUnitSystemAllowed(set.AllowedUnitSystem));

            return formulary.ToList<IFormulary>();
        }

        /// <summary>
        /// Gets all tool group combination formularies.
        /// </summary>
        /// <returns>Kombinationsformeln für Werkzeuggruppen.</returns>
        public virtual ICollection<IFormulary> GetToolGroupCombinationFormularies()
        {
            var formulary = this.GetCollection<Formulary>().Where(set => set.Material != null && set.ToolDieGroup != null && set.ToolPistonGroup != null && this.IsUnitSystemAllowed(set.AllowedUnitSystem));

            return formulary.ToList<IFormulary>();
        }

        /// <summary>
        /// Gets all machines.
        /// </summary>
        /// <returns>Maschinen.</returns>
        public virtual ICollection<IMachine> GetMachines()
        {
            return this.GetCollection<Machine>().ToList<IMachine>();
        }

        /// <summary>
        /// Gets all machine bendings.
        /// </summary>
        /// <returns>Maschinenabkantung.</returns>
        public virtual ICollection<IMachineBending> GetMachineBendings()
        {
            return this.GetCollection<MachineBending>().Where(item => item.Sheet == null || this.IsUnitSystemAllowed(item.Sheet.AllowedUnitSystem)).ToList<IMachineBending>();
        }

        /// <summary>
        /// Gets all materials.
        /// </summary>
        /// <returns>
        /// Liste der Werkstoffe.
        /// </returns>
        public virtual ICollection<IMaterial> GetMaterials()
        {
            return this.GetCollection<Material>().ToList<IMaterial>();
        }

        /// <summary>
        /// Gets the options.
        /// </summary>
        /// <returns>
        /// Programoptionen.
        /// </returns>
        /// <exception cref="System.ApplicationException">It doesn't exist exact one Options object. It is chosen the first one.</exception>
        public virtual IOptions GetOptions()
        {
            var optionsCollection = this.GetCollection<Options>();

            // Exactly one options record must exist; none or several throw.
            if (optionsCollection.Count() == 1)
            {
                return optionsCollection.First();
            }
            else
            {
                throw new ApplicationException("It doesn't exist exact one Options object. It is chosen the first one.");
            }
        }

        /// <summary>
        /// Gets all sheets.
        /// </summary>
        /// <returns>
        /// Liste der Bleche.
        /// </returns>
        public virtual ICollection<ISheet> GetSheets()
        {
            return this.GetCollection<Sheet>().Where(item => this.IsUnitSystemAllowed(item.AllowedUnitSystem)).ToList<ISheet>();
        }

        /// <summary>
        /// Gets a collection of all sheetmetaltools, including sheets, pistons and dies.
        /// </summary>
        /// <returns>
        /// Liste aller Werkzeuge.
        /// </returns>
        public virtual ICollection<ITool> GetTools()
        {
            var toolDies = this.GetCollection<ToolDie>().ToList<IToolDie>();
            var toolPistons = this.GetCollection<ToolPiston>().ToList<IToolPiston>();

            List<ITool> tools = new List<ITool>();
            tools.AddRange(toolPistons);
            tools.AddRange(toolDies);

            return tools;
        }

        /// <summary>
        /// Gets all tool dies.
        /// </summary>
        /// <returns>
        /// Liste der WZ-Unterteile.
        /// </returns>
        public virtual ICollection<IToolDie> GetToolDies()
        {
            return this.GetCollection<ToolDie>().ToList<IToolDie>();
        }

        /// <summary>
        /// Gets all tool die groups.
        /// </summary>
        /// <returns>
        /// Liste der WZ-Schilder.
        /// </returns>
        public virtual ICollection<IToolDieGroup> GetToolDieGroups()
        {
            return this.GetCollection<ToolDieGroup>().ToList<IToolDieGroup>();
        }

        /// <summary>
        /// Gets all tool pistons.
        /// </summary>
        /// <returns>
        /// Liste der WZ-Stempel.
        /// </returns>
        public virtual ICollection<IToolPiston> GetToolPistons()
        {
            return this.GetCollection<ToolPiston>().ToList<IToolPiston>();
        }

        /// <summary>
        /// Gets all tool piston groups.
        /// </summary>
        /// <returns>
        /// Liste der WZ-Schilder.
        /// </returns>
        public virtual ICollection<IToolPistonGroup> GetToolPistonGroups()
        {
            return this.GetCollection<ToolPistonGroup>().ToList<IToolPistonGroup>();
        }

        /// <summary>
        /// Gets all tool group bendings.
        /// </summary>
        /// <returns>Werkzeuggruppen-Abkantung.</returns>
        public virtual ICollection<IToolGroupBending> GetToolGroupBendings()
        {
            return this.GetCollection<ToolGroupBending>().Where(item => item.Sheet == null || this.IsUnitSystemAllowed(item.Sheet.AllowedUnitSystem)).ToList<IToolGroupBending>();
        }

        /// <summary>
        /// Gets all tool lists.
        /// </summary>
        /// <returns>
        /// Liste der Werkzeuglisten.
        /// </returns>
        public virtual ICollection<IToolList> GetToolLists()
        {
            return this.GetCollection<ToolList>().ToList<IToolList>();
        }

        /// <summary>
        /// Gets an attribut definition by its melradex type.
        /// </summary>
        /// <param name="melradexType">Typ des Melradex-Attributes.</param>
        /// <returns>Attributdefinitionen.</returns>
        public IAttributeDefinition GetAttributeDefinition(MelradexAttributeDefinitionType melradexType)
        {
            // Filled by derived classes; null when the type was not registered.
            if (this.melradexAttributeDefinitions.ContainsKey(melradexType))
            {
                return this.melradexAttributeDefinitions[melradexType];
            }

            return null;
        }

        /// <summary>
        /// Gets the name of the coating.
        /// </summary>
        /// <param name="coatingValue">The coating value.</param>
        /// <returns>The localized name. <see cref="T:System.String" />.</returns>
        public string GetNameForBitmaskValue(Coating coatingValue)
        {
            var value = string.Empty;

            switch (coatingValue)
            {
                case Coating.None:
                    value = this.Localization.GetLocalizedMelradexMessage(3495, "Keine");
                    break;
                case Coating.ZE:
                    value = this.Localization.GetLocalizedMelradexMessage(3496, "Elektrolytisch Verzinkt");
                    break;
                case Coating.ZF:
                    value = this.Localization.GetLocalizedMelradexMessage(3497, "Feuerverzinkt");
                    break;
                case Coating.ZI:
                    value = this.Localization.GetLocalizedMelradexMessage(3498, "Verzinkt");
                    break;
                case Coating.GP:
                    value = this.Localization.GetLocalizedMelradexMessage(3499, "Geprimert");
                    break;
                case Coating.VE:
                    value = this.Localization.GetLocalizedMelradexMessage(3500, "Verzundert");
                    break;
                default:
                    value = this.Localization.GetLocalizedMelradexMessage(60810, "Unbekannter Wert '{0}' für die '{1}'", coatingValue.ToString(), this.Localization.GetLocalizedMelradexMessage(60542, "Oberflächenvergütung"));
                    break;
            }

            return value;
        }

        /// <summary>
        /// Gets the name of the foil_ type.
        /// </summary>
        /// <param name="foilTypeValue">The foil type value.</param>
        /// <returns>The localized name. <see cref="T:System.String" />.</returns>
        public string GetNameForBitmaskValue(FoilType foilTypeValue)
        {
            var value = string.Empty;

            switch (foilTypeValue)
            {
                case FoilType.None:
                    value = this.Localization.GetLocalizedMelradexMessage(3501, "Keine");
                    break;
                case FoilType.OneSided:
                    value = this.Localization.GetLocalizedMelradexMessage(3502, "Einseitig, Laserbar");
                    break;
                case FoilType.BothSided:
                    value = this.Localization.GetLocalizedMelradexMessage(3503, "Beidseitig, Laserbar");
                    break;
                case FoilType.EjectionOneSided:
                    value = this.Localization.GetLocalizedMelradexMessage(3504, "Einseitig, Abdampfen");
                    break;
                case FoilType.EjectionBothSided:
                    value = this.Localization.GetLocalizedMelradexMessage(3505, "Beidseitig, Abdampfen");
                    break;
                case FoilType.PunchingOneSided:
                    value = this.Localization.GetLocalizedMelradexMessage(3506, "Einseitig, Punkten");
                    break;
                case FoilType.PunchingBothSided:
                    value = this.Localization.GetLocalizedMelradexMessage(3507, "Beidseitig, Punkten");
                    break;
                default:
                    value = this.Localization.GetLocalizedMelradexMessage(60810, "Unbekannter Wert '{0}' für die '{1}'", foilTypeValue.ToString(), this.Localization.GetLocalizedMelradexMessage(60543, "Folienart"));
                    break;
            }

            return value;
        }

        #endregion

        #region general interface implementation

        /// <summary>
        /// Adds an SheetMetal object to the database.
        /// </summary>
        /// <typeparam name="TEntity">A type that inherits from ISheetMetalData.</typeparam>
        /// <param name="sheetMetalObject">Objekt, das hinzugefügt wird.</param>
        /// <exception cref="System.ApplicationException">This data does not exist in the database. </exception>
        public virtual void Add<TEntity>(TEntity sheetMetalObject)
            where TEntity : class, ISheetMetalData
        {
            // Throws before anything is changed if the object is not a SheetMetalData with an
            // entity id.
            var melradexData = CheckSheetMetalObject(sheetMetalObject);

            var objectName = sheetMetalObject.GetType().Name;

            // ID angeben und IDCounter Table updaten
            var counter = this.GetCollection<IDCounter>().FirstOrDefault(c => c.TypeName == objectName);
            var id = 1;
            if (counter != null)
            {
                // The counter is incremented in memory and only persisted with the next save,
                // together with the new entity.
                id = ++counter.Counter;
            }
            else
            {
                counter = new IDCounter();
                counter.TypeName = sheetMetalObject.GetType().Name;
                counter.Counter = id;
                this.Set<IDCounter>().Add(counter);
            }

            melradexData.Id = id;
            // The set is chosen by the runtime type, so a derived or interface-typed argument
            // lands in its own table.
            this.Set(sheetMetalObject.GetType()).Add(sheetMetalObject);

            // Callback
            var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // The event is published by the static type TEntity, so subscribers to the runtime
            // type are not notified when the call is made through an interface.
            eventAggregator.GetEvent<ItemAddedEvent<TEntity>>().Publish(sheetMetalObject);
        }

        /// <summary>
        /// Checks whether data has changes.
        /// </summary>
        /// <typeparam name="TEntity">A type that inherits from ISheetMetalData.</typeparam>
        /// <param name="sheetMetalObject">Objekt, das geprüft wird.</param>
        /// <returns><c>true</c> if changes exist. <c>false</c> informer.</returns>
        public virtual bool HasChanges<TEntity>(TEntity sheetMetalObject) where TEntity : class, ISheetMetalData
        {
            // An entity not tracked by the context counts as changed.
            var entry = this.Entry(sheetMetalObject);

            var state = EntityState.Detached;
            if (entry != null)
            {
                state = entry.State;
            }

            return state != EntityState.Unchanged;
        }

        /// <summary>
        /// Removes the specified SheetMetal data.
        /// </summary>
        /// <typeparam name="TEntity">A type that inherits from ISheetMetalData.</typeparam>
        /// <param name="sheetMetalObject">Objekt, das gelöscht wird.</param>
        /// <exception cref="System.InvalidOperationException">The general formulary cannot be removed.</exception>
        public virtual void Remove<TEntity>(TEntity sheetMetalObject)
            where TEntity : class, ISheetMetalData
        {
            // The general formula is never removed; the call throws without removing it or
            // raising an event.
            if (sheetMetalObject is Formulary)
            {
                var item = sheetMetalObject as Formulary;
                if (item.Assignment == FormularyAssignment.General)
                {
                    throw new InvalidOperationException(this.Localization.GetLocalizedMelradexMessage(60541, "The general formula cannot be removed!"));
                }
            }

            this.Set(sheetMetalObject.GetType()).Remove(sheetMetalObject);
            var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

            // The event fires only when the entity is marked deleted or detached; an entity that
            // was only added becomes detached on Remove.
            var state = this.Entry(sheetMetalObject).State;
            if (state == EntityState.Deleted || state == EntityState.Detached)
            {
                eventAggregator.GetEvent<ItemDeletedEvent<TEntity>>().Publish(sheetMetalObject);
            }
        }

        /// <summary>
        /// Reverts changes only for the entry belonging to the given entity.
        /// </summary>
        /// <typeparam name="TEntity">A type that inherits from ISheetMetalData.</typeparam>
        /// <param name="sheetMetalObject">Objekt, das entfernt wird.</param>
        [System.Obsolete("MelradexSheetMetalDataEditor: Obsolete: Bitte statt dieser Methode die Methode IRepository.RecreateInMemory() benutzen. ", true)]
        protected virtual void Revert<TEntity>(TEntity sheetMetalObject)
            where TEntity : class, ISheetMetalData
        {
            try
            {
                DbEntityEntry entry = this.Entry(sheetMetalObject);
                bool oldAutoDetectChange = this.Configuration.AutoDetectChangesEnabled;
                this.Configuration.AutoDetectChangesEnabled = false;
                this.Revert(entry);
                this.Configuration.AutoDetectChangesEnabled = oldAutoDetectChange;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reverts changes for all entries in the data model.
        /// </summary>
        [System.Obsolete("MelradexSheetMetalDataEditor: Obsolete: Bitte statt dieser Methode die Methode IRepository.RecreateInMemory() benutzen. ", true)]
        public virtual void RevertAll()
        {
            IEnumerable<DbEntityEntry> entities = this.ChangeTracker.Entries();
            bool oldAutoDetectChange = this.Configuration.AutoDetectChangesEnabled;
            this.Configuration.AutoDetectChangesEnabled = false;
            foreach (DbEntityEntry entity in entities)
            {
                this.Revert(entity);
            }

            this.Configuration.AutoDetectChangesEnabled = oldAutoDetectChange;
        }

        /// <summary>
        /// Loads a sheetmetal object.
        /// </summary>
        /// <typeparam name="TEntity">A type that inherits from ISheetMetalData.</typeparam>
        /// <param name="sheetMetalObject">Objekt, das geladen wird.</param>
        /// <returns>Geladenes Objekt.</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        /// <exception cref="System.ApplicationException">This entity does not exist in memory or in the database. </exception>
        public TEntity LoadEntity<TEntity>(TEntity sheetMetalObject)
            where TEntity : class, ISheetMetalData
        {
            var melradexData = CheckSheetMetalObject(sheetMetalObject);

            var entityDbSet = this.Set(melradexData.GetType());

            Tuple<bool, ICollection> status;
            if (this.dbSetsStatusCache.TryGetValue(entityDbSet.ElementType, out status))
            {
                if (!status.Item1)
                {
                    entityDbSet.Load();
                    status = new Tuple<bool, ICollection>(true, null);
                    this.dbSetsStatusCache[entityDbSet.ElementType] = status;
                }
            }
            else
            {
                throw new NotSupportedException($"Unsupported type {sheetMetalObject.GetType()}");
            }

            // Reached for known types only; the unknown-type branch above throws first.
            if (status.Item2 == null)
            {
                IList localCollection = entityDbSet.Local;
                status = new Tuple<bool, ICollection>(true, localCollection);
                this.dbSetsStatusCache[entityDbSet.ElementType] = status;
            }

            ICollection collection = status.Item2;

            if (collection != null)
            {
                // Matches by Id only, within the set of the object's runtime type; the cast
                // assumes every element of that set is a TEntity.
                foreach (TEntity value in collection)
                {
                    var item = CheckSheetMetalObject(value);
                    if (item.Id == melradexData.Id)
                    {
                        return value;
                    }
                }
            }

            throw new ApplicationException("This entity does not exist in memory or in the database. ");
        }

        /// <summary>
        /// Saves all changes in the data model.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Elements with errors! Saving aborted.</exception>
        public void SaveChanges()
        {
            // Refuses the save when any material, sheet, tool, group or machine reports an error;
            // other entity types are not checked.
            if (this.CanSaveChanges())
            {
                // The data-model-changed event is published only after the base save succeeded.
                base.SaveChanges();
                var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
                eventAggregator.GetEvent<DataModelChangedEvent>().Publish(new EventArgs());
            }
            else
            {
                throw new InvalidOperationException("Elements with errors! Saving aborted.");
            }
        }

        /// <summary>
        /// Do a save transaction.
        /// </summary>
        /// <returns><c>true</c> if operation was sucessfull, <c>false</c> otherwise.</returns>
        public bool DoTransaction(Func<bool> operation)
        {
            var result = false;
            // The save runs inside the transaction, which is committed after it; an exception in
            // the operation or the save rolls back and yields false.
            using (DbContextTransaction transaction = this.Database.BeginTransaction())
            {
                try
                {
                    if (operation == null)
                    {
                        // A null operation counts as success and simply saves.
                        result = true;
                        this.SaveChanges();
                        transaction.Commit();
                    }
                    else
                    {
                        result = operation();
                        if (result)
                        {
                            this.SaveChanges();
                            transaction.Commit();
                        }
                        else
                        {
                            transaction.Rollback();
                        }
                    }
                }
                catch (Exception)
                {
                    result = false;
                    transaction.Rollback();
                }
            }

            return result;
        }

        #endregion

        #region get a list of objects with specific parameters

        /// <summary>
        /// Gets the materials for specific name.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <returns>
        /// Werkstoffe.
        /// </returns>
        public ICollection<IMaterial> GetMaterials(string materialName)
        {
            // An empty or null name returns all materials.
            return
                this.GetCollection<Material>()
                    .Where(material => string.IsNullOrEmpty(materialName) || string.Equals(material.Name, materialName, StringComparison.CurrentCulture))
                    .ToList<IMaterial>();
        }

        /// <summary>
        /// Gets the default material.
        /// </summary>
        /// <returns>Standard-Werkstoff.</returns>
        public IMaterial GetDefaultMaterial()
        {
            return this.GetCollection<Material>().FirstOrDefault(material => material.IsDefaultMaterial);
        }

        /// <summary>
        /// Gets all sheets for specific name.
        /// </summary>
        /// <param name="sheetName">Name of the sheet.</param>
        /// <returns>Bleche.</returns>
        public ICollection<ISheet> GetSheets(string sheetName)
        {
            return
                this.GetCollection<Sheet>()
                    .Where(sheet => string.IsNullOrEmpty(sheetName) || string.Equals(sheet.Name, sheetName, StringComparison.CurrentCulture))
                    .ToList<ISheet>();
        }

        /// <summary>
        /// Gets all sheets for specific name.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <param name="thickness">The thickness.</param>
        /// <param name="linearEps">The linear eps.</param>
        /// <param name="coating">The coating.</param>
        /// <param name="foilType">Type of the foil.</param>
        /// <param name="isScratchFree">Is graphical surface scratchfree.</param>
        /// <param name="unitSystem">Only sheets that fit to given unit systems.</param>
        /// <returns>Bleche.</returns>
        public ICollection<ISheet> GetSheets(string materialName, double? thickness, double? linearEps, Coating? coating, FoilType? foilType, bool? isScratchFree, UnitSystemFlags unitSystem)
        {
            return this.GetSheets(materialName, thickness, linearEps, coating, foilType, isScratchFree, unitSystem, sheet => true);
        }

        /// <summary>
        /// As GetSheets, with the sheet filter applied before the closest thickness is chosen.
        /// </summary>
        private ICollection<ISheet> GetSheets(string materialName, double? thickness, double? linearEps, Coating? coating, FoilType? foilType, bool? isScratchFree, UnitSystemFlags unitSystem, Func<Sheet, bool> sheetFilter)
        {
            IEnumerable<Sheet> filteredCollection;

            var coatingDefinition = this.GetAttributeDefinition(MelradexAttributeDefinitionType.Coating);
            var foilDefinition = this.GetAttributeDefinition(MelradexAttributeDefinitionType.FoilType);
            var scratchFreeDefinition = this.GetAttributeDefinition(MelradexAttributeDefinitionType.IsGraphicalSurfaceScratchfree);

            if (!linearEps.HasValue)
            {
                linearEps = Precisions.PrecisionDoubleType;
            }

            filteredCollection =
                this.GetCollection<Sheet>()
                    .Where(
                        sheet =>
                        {

                            if (sheetFilter(sheet) && (string.IsNullOrEmpty(materialName) || (sheet.Material != null && string.Equals(sheet.Material.Name, materialName, StringComparison.CurrentCulture))))
                            {
                                if (thickness != null)
                                {
                                    var diff = Math.Abs(sheet.Thickness - thickness.Value);
                                    // Written as !(diff < eps) so that a NaN difference also
                                    // rejects the sheet; a difference exactly equal to eps is
                                    // rejected too.
                                    if (!(diff < linearEps))
                                    {
                                        return false;
                                    }
                                }

                                // The casts assume the attribute definitions exist and return a
                                // value of the matching type; the definition is only read when the
                                // filter argument is given.
                                if (coating == null || (Coating)coatingDefinition.GetValue(sheet) == coating)
                                {
                                    if (foilType == null || (FoilType)foilDefinition.GetValue(sheet) == foilType)
                                    {
                                        if (isScratchFree == null || (bool)scratchFreeDefinition.GetValue(sheet) == isScratchFree)
                                        {
                                            return IsUnitSystemAllowed(unitSystem, sheet.AllowedUnitSystem);
                                        }
                                    }
                                }
                            }

                            return false;
                        });

            // Use only sheets with smaller or bigger thickness if exact size has not been found.
            if (thickness != null && filteredCollection.Count() > 1)
            {
                var closestDifference = filteredCollection.Min(sheet => Math.Abs(sheet.Thickness - thickness.Value));
                // Keeps only sheets whose distance to the requested thickness is within the
                // smallest distance plus precision and which are not thicker than requested
                // (beyond precision). Example: request 2.0, sheets 1.5, 2.5: both differ by 0.5,
                // only 1.5 is kept.
                var collection =
                    filteredCollection.Where(
                        sheet => Math.Abs(thickness.Value - sheet.Thickness) < closestDifference + Precisions.PrecisionDoubleType && thickness.Value - sheet.Thickness > -Precisions.PrecisionDoubleType);
                if (collection.Count() > 0)
                {
                    return collection.ToList<ISheet>();
                }
                else
                {
                    // No equally close thinner sheet exists, so the equally close sheets on either
                    // side are returned instead.
                    return filteredCollection.Where(sheet => Math.Abs(thickness.Value - sheet.Thickness) < closestDifference + Precisions.PrecisionDoubleType).ToList<ISheet>();
                }
            }
            else
            {
                return filteredCollection.ToList<ISheet>();
            }
        }

        /// <summary>
        /// Gets all sheets which fit to an imported material name. This method exists for compability with older MELRADEX-Versions.
        /// </summary>
        /// <param name="importedOldMelradexMaterialName">The imported old melradex material name.</param>
        /// <param name="thickness">The thickness.</param>
        /// <param name="linearEps">The linear eps.</param>
        /// <param name="unitSystem">Only sheets that fit to the unit systems are accepted.</param>
        /// <returns>Collection of ISheets.</returns>
        public ICollection<ISheet> GetSheetsByImportedOldMelradexMaterialName(string importedOldMelradexMaterialName, double? thickness, double? linearEps, UnitSystemFlags unitSystem)
        {
            return
                this.GetSheets(null, thickness, linearEps, null, null, null, unitSystem,
                        sheet =>
                        {
                            return string.IsNullOrEmpty(importedOldMelradexMaterialName) || string.Equals(sheet.ImportedOldMelradexMaterialName, importedOldMelradexMaterialName, StringComparison.CurrentCulture);
                        });
        }

        /// <summary>
        /// Gets all sheets which fit to an CAM material name.
        /// </summary>
        /// <param name="cadMaterialName">Name of the cad material.</param>
        /// <param name="thickness">The thickness.</param>
        /// <param name="linearEps">The linear eps.</param>
        /// <param name="unitSystem">Only sheets that fit to the unit systems are accepted.</param>
        /// <returns>Collection of ISheets.</returns>
        public ICollection<ISheet> GetSheetsByCadMaterialName(string cadMaterialName, double? thickness, double? linearEps, UnitSystemFlags unitSystem)
        {
            // Sheets found through several materials are returned once.
            HashSet<ISheet> sheetHashSet = new HashSet<ISheet>();

            var materials =
                this.GetCollection<Material>()
                    .Where(material => string.IsNullOrEmpty(cadMaterialName) || (material.CadMaterialNames != null && material.CadMaterialNames.Contains(cadMaterialName)));

            foreach (var material in materials)
            {
                sheetHashSet.UnionWith(this.GetSheets(material.Name, thickness, linearEps, null, null, null, unitSystem));
            }

            return sheetHashSet;
        }

        /// <summary>
        /// Gets all machines.
        /// </summary>
        /// <param name="machineName">Name of the machine.</param>
        /// <returns>
        /// Maschinen.
        /// </returns>
        public ICollection<IMachine> GetMachines(string machineName)
        {
            return
                this.GetCollection<Machine>()
                    .Where(machine => string.IsNullOrEmpty(machineName) || string.Equals(machine.Name, machineName, StringComparison.CurrentCulture))
                    .ToList<IMachine>();
        }

        /// <summary>
        /// Gets the machines whose thickness is matching so that a model can to be produced.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <param name="thickness">The thickness.</param>
        /// <param name="linearEps">The linear eps.</param>
        /// <param name="coating">The coating.</param>
        /// <param name="foilType">Type of the foil.</param>
        /// <param name="isScratchFree">Is graphical surface scratchfree.</param>
        /// <param name="unitSystem">Only machines that fit to given unit systems.</param>
        /// <returns>
        /// Liste der Maschinen.
        /// </returns>
        public ICollection<IMachine> GetMachines(string materialName, double? thickness, double? linearEps, Coating? coating, FoilType? foilType, bool? isScratchFree, UnitSystemFlags unitSystem)
        {
            var machineList = new HashSet<IMachine>();

            // Da in die Formeln keine Kombinationen sein können, gilt die hier die Maschine als passend.
            machineList.UnionWith(this.GetFormulas(materialName, string.Empty, unitSystem, formula => formula.Machine != null).Select(formula => formula.Machine));

            foreach (var sheet in this.GetSheets(materialName, thickness, linearEps, coating, foilType, isScratchFree, unitSystem))
            {
                // Machines found through sheets are those with machine bendings for the matching
                // sheets.
                machineList.UnionWith(sheet.GetMachineBendings(string.Empty).Select(bending => bending.Machine));
            }

            return machineList;
        }

        /// <summary>
        /// Gets the default machine.
        /// </summary>
        /// <returns>Standard-Maschine.</returns>
        public IMachine GetDefaultMachine()
        {
            return this.GetCollection<Machine>().FirstOrDefault(machine => machine.IsDefaultMachine);
        }

        /// <summary>
        /// Gets all tool group combinations for the specified parameters.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <param name="thickness">The thickness.</param>
        /// <param name="linearEps">The linear eps.</param>
        /// <param name="coating">The coating.</param>
        /// <param name="foilType">Type of the foil.</param>
        /// <param name="isScratchFree">Is graphical surface scratchfree.</param>
        /// <param name="unitSystem">Only tool pairs that fit to given unit systems.</param>
        /// <returns>Werkzeugkomis</returns>
        public ICollection<IToolGroupPair> GetToolGroupPairs(string materialName, double? thickness, double? linearEps, Coating? coating, FoilType? foilType, bool? isScratchFree, UnitSystemFlags unitSystem)
        {
            var combinations = new HashSet<IToolGroupPair>();

            // Die Berechnung soll nach einer der folgenden Möglichkeiten erfolgen:
            // 1. Richtung (generell) Material->WZ1->WZ2.
            combinations.UnionWith(this.GetFormulas(materialName, string.Empty, string.Empty, true, unitSystem, formula => formula.ToolPistonGroup != null && formula.ToolDieGroup != null).Select(
                formula => new ToolGroupPair { ToolDieGroup = formula.ToolDieGroup, ToolPistonGroup = formula.ToolPistonGroup }));

            // 2. Richtung (Bleche) Werkzeug kombiniert
            foreach (var sheet in this.GetSheets(materialName, thickness, linearEps, coating, foilType, isScratchFree, unitSystem))
            {
                // Only tool group bendings that have measurements contribute pairs; duplicates
                // collapse only if the pair type defines equality.
                combinations.UnionWith(sheet.ToolGroupBendings.Where(bending => bending.HasMeasurements).Select(bending => new ToolGroupPair { ToolDieGroup = bending.ToolDieGroup, ToolPistonGroup = bending.ToolPistonGroup }));
            }

            return combinations;
        }

        /// <summary>
        /// Gets all tool groups with the specified name. If name is empty, no filtering is done.
        /// </summary>
        /// <param name="groupName">Name of the tool group.</param>
        /// <returns>WZ-Schilder.</returns>
        public ICollection<IToolPistonGroup> GetToolPistonGroups(string groupName)
        {
            return this.GetToolPistonGroups(groupName, true);
        }

        /// <summary>
        /// Gets the complete tied up tool piston group which would fit to a tools qualifier.
        /// </summary>
        /// <param name="toolName">The qualifier name of the tools.</param>
        /// <param name="searchGroupsOnly">if set to <c>true</c> it only filters for tool groups and not for the tool.</param>
        /// <returns>
        /// Die komplette Stempelgruppe, deren Name auf den gesuchten Werkzeugqualifier entspricht.
        /// </returns>
        public ICollection<IToolPistonGroup> GetToolPistonGroups(string toolName, bool searchGroupsOnly)
        {
            var groups =
                this.GetCollection<ToolPistonGroup>()
                    .Where(group => string.IsNullOrEmpty(toolName) || string.Equals(group.Name, toolName, StringComparison.CurrentCulture)).ToList<IToolPistonGroup>();

            if (!searchGroupsOnly && !string.IsNullOrEmpty(toolName))
            {
                var tools = this.GetCollection<ToolPiston>();
                var foundTools = tools.Where(tool => string.Equals(tool.Name, toolName, StringComparison.CurrentCulture)).ToList<IToolPiston>();
                foreach (var tool in foundTools)
                {
                    if (tool.ToolPistonGroup != null && !groups.Contains(tool.ToolPistonGroup))
                    {
                        groups.Add(tool.ToolPistonGroup);
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// Gets all tool groups with the specified name. If name is empty, no filtering is done.
        /// </summary>
        /// <param name="groupName">Name of the tool group.</param>
        /// <returns>WZ-Schilder.</returns>
        public ICollection<IToolDieGroup> GetToolDieGroups(string groupName)
        {
            return this.GetToolDieGroups(groupName, true);
        }

        /// <summary>
        /// Gets the tied up tool die group hich would fit to a tools qualifier.
        /// </summary>
        /// <param name="toolName">The qualifier name of the tools.</param>
        /// <param name="searchGroupsOnly">if set to <c>true</c> it only filters for tool groups and not for the tool.</param>
        /// <returns>
        /// Das komplette WZ-Unterteil, deren Name auf den gesuchten Werkzeugqualifier entspricht.
        /// </returns>
        public ICollection<IToolDieGroup> GetToolDieGroups(string toolName, bool searchGroupsOnly)
        {
            var groups =
                this.GetCollection<ToolDieGroup>()
                    .Where(group => string.IsNullOrEmpty(toolName) || string.Equals(group.Name, toolName, StringComparison.CurrentCulture)).ToList<IToolDieGroup>();

            if (!searchGroupsOnly && !string.IsNullOrEmpty(toolName))
            {
                var tools = this.GetCollection<ToolDie>();
                var foundTools = tools.Where(tool => string.Equals(tool.Name, toolName, StringComparison.CurrentCulture)).ToList<IToolDie>();
                foreach (var tool in foundTools)
                {
                    if (tool.ToolDieGroup != null && !groups.Contains(tool.ToolDieGroup))
                    {
                        groups.Add(tool.ToolDieGroup);
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// Gets all tool pistons with the specified name.
        /// </summary>
        /// <param name="toolName">Name of the tool.</param>
        /// <returns>WZ-Stempel.</returns>
        public virtual ICollection<IToolPiston> GetToolPistons(string toolName)
        {
            // No empty-name shortcut here: null or empty matches only tools with that exact name.
            return this.GetCollection<ToolPiston>().Where(tool => string.Equals(tool.Name, toolName, StringComparison.CurrentCulture)).ToList<IToolPiston>();
        }

        /// <summary>
        /// Gets all tool dies with the specified name.
        /// </summary>
        /// <param name="toolName">Name of the tool.</param>
        /// <returns>WZ-Unterteile.</returns>
        public virtual ICollection<IToolDie> GetToolDies(string toolName)
        {
            return this.GetCollection<ToolDie>().Where(tool => string.Equals(tool.Name, toolName, StringComparison.CurrentCulture)).ToList<IToolDie>();
        }

        /// <summary>
        /// Gets all k factor relevant formulas of the specified material and the specified machine.
        /// If material or machine is empty, no filtering is done.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <param name="machineName">Name of the machine.</param>
        /// <param name="unitSystem">Only formulas that fit to given unit systems.</param>
        /// <returns>K-Faktor Formeln.</returns>
        public ICollection<IFormulary> GetKFormulas(string materialName, string machineName, UnitSystemFlags unitSystem)
        {
            return this.GetFormulas(materialName, machineName, unitSystem, formulary => !string.IsNullOrEmpty(formulary.KFactor));
        }

        /// <summary>
        /// Gets all k factor relevant specified base height material and of the specified tools.
        /// If material or tool is empty, no filtering is done.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <param name="toolPistonGroupName">Name of the piston tool group.</param>
        /// <param name="toolDieGroupName">Name of the die tool group.</param>
        /// <param name="searchGroupsOnly">if set to <c>true</c> it only filters for tool groups and not for tools.</param>
        /// <param name="unitSystem">Nur die Formeln, die für dieses Einheitensystem gelten sind erlaubt.</param>
        /// <returns>K-Faktor Formeln.</returns>
        public ICollection<IFormulary> GetKFormulas(string materialName, string toolPistonGroupName, string toolDieGroupName, bool searchGroupsOnly, UnitSystemFlags unitSystem)
        {
            return this.GetFormulas(materialName, toolPistonGroupName, toolDieGroupName, searchGroupsOnly, unitSystem, formulary => !string.IsNullOrEmpty(formulary.KFactor));
        }

        /// <summary>
        /// Gets all shortening relevant formulas of the specified material and the specified machine.
        /// If material or machine is empty, no filtering is done.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <param name="machineName">Name of the machine.</param>
        /// <param name="unitSystem">Only formulas that fit to given unit systems.</param>
        /// <returns>Stauchungsformeln.</returns>
        public ICollection<IFormulary> GetShorteningFormulas(string materialName, string machineName, UnitSystemFlags unitSystem)
        {
            return this.GetFormulas(materialName, machineName, unitSystem, formulary => !string.IsNullOrEmpty(formulary.Shortening));
        }

        /// <summary>
        /// Gets all shortening relevant formulas of the specified material and the specified tools.
        /// If material or tool is empty, no filtering is done.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <param name="toolPistonGroupName">Name of the piston tool group.</param>
        /// <param name="toolDieGroupName">Name of the die tool group.</param>
        /// <param name="searchGroupsOnly">if set to <c>true</c> it only filters for tool groups and not for tools.</param>
        /// <param name="unitSystem">Nur die Formeln, die für dieses Einheitensystem gelten sind erlaubt.</param>
        /// <returns>Stauchungsformeln.</returns>
        public ICollection<IFormulary> GetShorteningFormulas(string materialName, string toolPistonGroupName, string toolDieGroupName, bool searchGroupsOnly, UnitSystemFlags unitSystem)
        {
            return this.GetFormulas(materialName, toolPistonGroupName, toolDieGroupName, searchGroupsOnly, unitSystem, formulary => !string.IsNullOrEmpty(formulary.Shortening));
        }

        /// <summary>
        /// Gets all z shortening relevant formulas of the specified material and the specified machine.
        /// If material or machine is empty, no filtering is done.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <param name="machineName">Name of the machine.</param>
        /// <param name="unitSystem">Only formulas that fit to given unit systems.</param>
        /// <returns>Stauchungsformeln.</returns>
        public ICollection<IFormulary> GetZShorteningFormulas(string materialName, string machineName, UnitSystemFlags unitSystem)
        {
            return this.GetFormulas(materialName, machineName, unitSystem, formulary => !string.IsNullOrEmpty(formulary.ZShortening));
        }

        /// <summary>
        /// Gets all z shortening relevant formulas of the specified material and the specified tools.
        /// If material or tool is empty, no filtering is done.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <param name="toolPistonGroupName">Name of the piston tool group.</param>
        /// <param name="toolDieGroupName">Name of the die tool group.</param>
        /// <param name="searchGroupsOnly">if set to <c>true</c> it only filters for tool groups and not for tools.</param>
        /// <param name="unitSystem">Nur die Formeln, die für dieses Einheitensystem gelten sind erlaubt.</param>
        /// <returns>Stauchungsformeln.</returns>
        public ICollection<IFormulary> GetZShorteningFormulas(string materialName, string toolPistonGroupName, string toolDieGroupName, bool searchGroupsOnly, UnitSystemFlags unitSystem)
        {
            return this.GetFormulas(materialName, toolPistonGroupName, toolDieGroupName, searchGroupsOnly, unitSystem, formulary => !string.IsNullOrEmpty(formulary.ZShortening));
        }

        /// <summary>
        /// Gets all production radius relevant formulas of the specified material and the specified machine.
        /// If material or machine is empty, no filtering is done.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <param name="machineName">Name of the machine.</param>
        /// <param name="unitSystem">Only formulas that fit to given unit systems.</param>
        /// <returns>Stauchungsformeln.</returns>
        public ICollection<IFormulary> GetProductionRadiusFormulas(string materialName, string machineName, UnitSystemFlags unitSystem)
        {
            return this.GetFormulas(materialName, machineName, unitSystem, formulary => !string.IsNullOrEmpty(formulary.ProductionRadius));
        }

        /// <summary>
        /// Gets all production radius relevant formulas of the specified material and the specified tools.
        /// If material or tool is empty, no filtering is done.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <param name="toolPistonGroupName">Name of the piston tool group.</param>
        /// <param name="toolDieGroupName">Name of the die tool group.</param>
        /// <param name="searchGroupsOnly">if set to <c>true</c> it only filters for tool groups and not for tools.</param>
        /// <param name="unitSystem">Nur die Formeln, die für dieses Einheitensystem gelten sind erlaubt.</param>
        /// <returns>Stauchungsformeln.</returns>
        public ICollection<IFormulary> GetProductionRadiusFormulas(string materialName, string toolPistonGroupName, string toolDieGroupName, bool searchGroupsOnly, UnitSystemFlags unitSystem)
        {
            return this.GetFormulas(materialName, toolPistonGroupName, toolDieGroupName, searchGroupsOnly, unitSystem, formulary => !string.IsNullOrEmpty(formulary.ProductionRadius));
        }

        /// <summary>
        /// Gets a sorted list of all available sheet thicknesses for the specified parameters.
        /// The allowed thickness deviation has to be defined because mathematically there are too many possible combinations to return it as a list.
        /// </summary>
        /// <param name="materialName">Der Material was vorgegeben ist.</param>
        /// <param name="allowedThicknessDeviation">Die erlaubte Dickenabweichung.</param>
        /// <param name="coating">Die Oberflächenvergütung.</param>
        /// <param name="foilType">Der Folientyp.</param>
        /// <param name="isScratchFree">Graphikoberfläche ist kratzfrei.</param>
        /// <param name="unitSystem">Nur die Blechdicken, die für dieses Einheitensystem gelten sind erlaubt.</param>
        /// <returns>Sortierte Liste.</returns>
        public IList<double> GetThicknessList(string materialName, double? allowedThicknessDeviation, Coating? coating, FoilType? foilType, bool? isScratchFree, UnitSystemFlags unitSystem)
        {
            if (!allowedThicknessDeviation.HasValue)
            {
                allowedThicknessDeviation = Precisions.PrecisionDoubleType;
            }

            // Thickness is not filtered, so all sheets matching the other criteria are used; the
            // deviation only merges nearby values.
            var values = this.GetSheets(materialName, null, allowedThicknessDeviation, coating, foilType, isScratchFree, unitSystem).Select(sheet => sheet.Thickness).ToList();

            return SortAndFilterList(values, allowedThicknessDeviation.Value);
        }

        /// <summary>
        /// Gets the possible radiuses for a given inclusive angle and thickness and obeying the in the formulas defined allowed deviation.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <param name="thickness">Die Dicke.</param>
        /// <param name="inclusiveAngle">The inclusive angle.</param>
        /// <param name="targetRadius">The target radius.</param>
        /// <param name="linearEps">The linear eps.</param>
        /// <param name="unitSystem">Only formulas that fit to given unit systems.</param>
        /// <param name="minRadiusDeviation">Minimum der Blechradienabweichung.</param>
        /// <returns>Eine Liste von allen möglichen Formulare.</returns>
        public ICollection<IFormulary> GetBestProductionRadiusFormulas(string materialName, double thickness, double inclusiveAngle, double targetRadius, double? linearEps, UnitSystemFlags unitSystem, out double minRadiusDeviation)
        {
            // Only formulas assigned to machine and material or to a tool group combination are
            // considered; the material-only fallback of GetFormulas is filtered out again here.
            var generalFormulae = this.GetProductionRadiusFormulas(materialName, null, unitSystem).Where(formulary => formulary.Assignment == FormularyAssignment.MachineMaterial).ToList();
            generalFormulae.AddRange(this.GetProductionRadiusFormulas(materialName, null, null, true, unitSystem).Where(formulary => formulary.Assignment == FormularyAssignment.ToolGroupCombination).ToList());

            minRadiusDeviation = double.MaxValue;
            ICollection<IFormulary> results = new List<IFormulary>();

            if (!linearEps.HasValue)
            {
                linearEps = Precisions.PrecisionDoubleType;
            }

            foreach (var formulary in generalFormulae)
            {
                // Formulas that cannot be evaluated for this angle and thickness are skipped
                // silently.
                if (formulary.TryEvalulateProductionRadius(inclusiveAngle, thickness, out var radius))
                {
                    var radiusDeviation = Math.Abs(radius - targetRadius);
                    // A clearly better deviation (smaller by more than eps) replaces all results;
                    // one within eps of the best is added as an equal candidate, and lowers the
                    // best when it is closer. Example: eps 0.01, best 0.50, new 0.505 is added,
                    // new 0.48 replaces.
                    if (radiusDeviation < minRadiusDeviation - linearEps)
                    {
                        results.Clear();
                        results.Add(formulary);
                        minRadiusDeviation = radiusDeviation;
                    }
                    else if (radiusDeviation < minRadiusDeviation + linearEps)
                    {
                        results.Add(formulary);
                        minRadiusDeviation = Math.Min(minRadiusDeviation, radiusDeviation);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Tries to get the z shortening for a specific thickness, machine and offset.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <param name="machineName">Name of the machine.</param>
        /// <param name="thickness">The thickness.</param>
        /// <param name="allowedThicknessDeviation">The allowed thickness deviation.</param>
        /// <param name="coating">The coating.</param>
        /// <param name="foilType">Type of the foil.</param>
        /// <param name="isScratchFree">Is graphical surface scratchfree.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="unitSystem">Only z shorteninges that fit to given unit systems.</param>
        /// <param name="zShortening">The z shortening.</param>
        /// <param name="usedSheetName">Name of the used sheet.</param>
        /// <returns>
        ///   <c>true</c> if succeeded, <c>false</c> otherwise.
        /// </returns>
        public bool TryGetZShortening(string materialName, string machineName, double thickness, double allowedThicknessDeviation, Coating? coating, FoilType? foilType, bool? isScratchFree, double offset, UnitSystemFlags unitSystem, out double zShortening, out string usedSheetName)
        {
            zShortening = double.NaN;
            usedSheetName = string.Empty;

            // An eps of zero is passed with no thickness, so every sheet of the material is
            // collected and thickness is chosen afterwards by distance.
            var matchingSheets = this.GetSheets(materialName, null, 0, coating, foilType, isScratchFree, unitSystem);

            var machineBendings = new Dictionary<double, IMachineBending>();
            foreach (var sheet in matchingSheets)
            {
                var bendings = sheet.GetMachineZShorteningTables(machineName);
                // A sheet with more than one z-shortening table for the machine, or two sheets
                // with the same thickness, makes the choice ambiguous and the method gives up.
                if (bendings.Count == 1)
                {
                    if (machineBendings.ContainsKey(sheet.Thickness))
                    {
                        return false;
                    }
                    else
                    {
                        machineBendings.Add(sheet.Thickness, bendings.First());
                    }
                }
                else if (bendings.Count > 1)
                {
                    return false;
                }
            }

            if (machineBendings.Count > 0)
            {
                // Picks the entry with the smallest thickness distance; on ties the later entry
                // wins because the comparison is strict.
                var closestThickness = machineBendings.Aggregate((current, next) => Math.Abs(current.Key - thickness) < Math.Abs(next.Key - thickness) ? current : next);

                // The sheet name is reported only when the closest thickness lies outside the
                // allowed deviation, so an empty name means an exact enough match was used.
                if (Math.Abs(thickness - closestThickness.Key) > allowedThicknessDeviation)
                {
                    usedSheetName = closestThickness.Value.Sheet.Name;
                }

                return closestThickness.Value.TryGetZShortening(offset, out zShortening);
            }

            return false;
        }

        #endregion

        #region database creation

        /// <summary>
        /// Creates a new database with the necessary data.
        /// </summary>
        protected void CreateInitialDatabase()
        {
            // Any existing database is deleted before it is recreated.
            if (this.Database.Exists())
            {
                this.Database.Delete();
            }

            this.Database.Create();
            // Adds the options record and the three attribute definitions for coating, foil type
            // and scratch-free surface that the sheet queries rely on.
            AddNecessaryDataToEmptyDatabase(this);
            this.SaveChanges();
        }

        /// <summary>
        /// Creates a new database filled with dummy data.
        /// </summary>
        protected void CreateDummyDataBase()
        {
            if (this.Database.Exists())
            {
                this.Database.Delete();
            }

            this.Database.Create();
            AddDummyDataToEmptyDataBase(this);
            this.SaveChanges();
        }

        /// <summary>
        /// Loads all known data sets.
        /// </summary>
        protected virtual void Initialize()
        {
            foreach (var type in this.dbSetsStatusCache.Keys.ToList())
            {
                this.Set(type).Load();
                // Resets the collection slot to null; the next GetCollection call fetches the
                // local view again.
                this.dbSetsStatusCache[type] = new Tuple<bool, ICollection>(true, null);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Checks whether the object is a database entity.
        /// </summary>
        /// <typeparam name="TEntity">A type that inherits from ISheetMetalData.</typeparam>
        /// <param name="sheetMetalObject">Das geprüfte Objekt.</param>
        /// <returns>Das Objekt als SheetMetalData.</returns>
        /// <exception cref="System.ApplicationException">This data does not exist in the database. </exception>
        private static SheetMetalData CheckSheetMetalObject<TEntity>(TEntity sheetMetalObject)
            where TEntity : class, ISheetMetalData
        {
            // The object must both derive from SheetMetalData and carry an entity id.
            var data = sheetMetalObject as SheetMetalData;
            if (data == null || !(sheetMetalObject is IEntityID))
            {
                throw new ApplicationException("This data does not exist in the database. ");
            }

            return data;
        }

        /// <summary>
        /// Adds the options and the attribute definitions to an empty database.
        /// </summary>
        /// <param name="repository">Die Datenbank.</param>
        /// <param name="options">Vorhandene Optionen oder null.</param>
        private static void AddNecessaryDataToEmptyDatabase(BaseDbContext repository, Options options = null)
        {
            var localization = ServiceLocator.Current.GetInstance<ILocalization>();

            if (options == null)
            {
                IOptions newOptions = new Options();
                // New options start with the password switched off and an empty password.
                newOptions.TryAssignPasswordOptions(false, string.Empty);
                repository.Add(newOptions);
            }
            else
            {
                repository.Add(options);
            }

            // Each definition gets its fixed type after creation, which CreateAttributeDefinition
            // always sets to None.
            var definition = repository.CreateAttributeDefinition(localization.GetLocalizedMelradexMessage(60542, "Oberflächenvergütung"), Coating.None, typeof(Sheet));
            ((AttributeDefinition)definition).MelradexAttributeDefinitionType = MelradexAttributeDefinitionType.Coating;
            repository.Add(definition);

            definition = repository.CreateAttributeDefinition(localization.GetLocalizedMelradexMessage(60543, "Folienart"), FoilType.None, typeof(Sheet));
            ((AttributeDefinition)definition).MelradexAttributeDefinitionType = MelradexAttributeDefinitionType.FoilType;
            repository.Add(definition);

            definition = repository.CreateAttributeDefinition(localization.GetLocalizedMelradexMessage(60544, "Hohe Oberflächenqualität"), false, typeof(Sheet));
            ((AttributeDefinition)definition).MelradexAttributeDefinitionType = MelradexAttributeDefinitionType.IsGraphicalSurfaceScratchfree;
            repository.Add(definition);
        }

        /// <summary>
        /// Fills an empty database with dummy data.
        /// </summary>
        /// <param name="repository">Die Datenbank.</param>
        private static void AddDummyDataToEmptyDataBase(BaseDbContext repository)
        {
            // Saves before the dummy data is generated, then adds the required options and
            // attribute definitions last.
            repository.SaveChanges();

            DbTestClass.CreateDebugDummyMaterialData(ref repository);
            DbTestClass.CreateDebugDummySheetData(ref repository);
            DbTestClass.CreateDebugDummyToolData(ref repository);
            DbTestClass.CreateDebugDummyMachineData(ref repository);
            DbTestClass.CreateDebugDummyFormularyData(ref repository);
            DbTestClass.CreateDebugDummyMachineBendingData(ref repository);
            DbTestClass.CreateDebugDummyEntityData(ref repository, DbTestClass.CreateDebugDummyToolGroupBendingData);
            DbTestClass.CreateDebugDummyAttributeData(ref repository);
            DbTestClass.CreateDebugDummyDataForSorting(ref repository);

            AddNecessaryDataToEmptyDatabase(repository);
        }

        /// <summary>
        /// Checks whether all changes in the data model can be saved.
        /// </summary>
        private bool CanSaveChanges()
        {
            // Change detection is forced first so validation sees current property values even
            // when auto detection is switched off.
            this.ChangeTracker.DetectChanges();

            if (this.GetCollection<Material>().FirstOrDefault(material => !string.IsNullOrEmpty(material.Error)) != null)
            {
                return false;
            }

            if (this.GetCollection<Sheet>().FirstOrDefault(sheet => !string.IsNullOrEmpty(sheet.Error)) != null)
            {
                return false;
            }

            if (this.GetCollection<ToolPiston>().FirstOrDefault(toolPiston => !string.IsNullOrEmpty(toolPiston.Error)) != null)
            {
                return false;
            }

            if (this.GetCollection<ToolDie>().FirstOrDefault(toolDie => !string.IsNullOrEmpty(toolDie.Error)) != null)
            {
                return false;
            }

            if (this.GetCollection<ToolPistonGroup>().FirstOrDefault(toolPistonGroup => !string.IsNullOrEmpty(toolPistonGroup.Error)) != null)
            {
                return false;
            }

            if (this.GetCollection<ToolDieGroup>().FirstOrDefault(toolDieGroup => !string.IsNullOrEmpty(toolDieGroup.Error)) != null)
            {
                return false;
            }

            if (this.GetCollection<Machine>().FirstOrDefault(machine => !string.IsNullOrEmpty(machine.Error)) != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reverts changes for the entry belonging to the given entity.
        /// </summary>
        /// <param name="entry">Eintrag.</param>
        private void Revert(DbEntityEntry entry)
        {
            if (entry != null)
            {
                var state = entry.State;

                switch (state)
                {
                    // Reverting a detached entry re-adds it, and an added one is detached; deleted
                    // and modified entries are reloaded from the database.
                    case EntityState.Added:
                        entry.State = EntityState.Detached;
                        break;
                    case EntityState.Deleted:
                        entry.State = EntityState.Unchanged;
                        entry.Reload();
                        break;
                    case EntityState.Detached:
                        entry.State = EntityState.Added;
                        break;
                    case EntityState.Modified:
                        entry.Reload();
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the configuration.
        /// </summary>
        private void SetConfiguration()
        {
            // Set some flags on the DbContext
            this.Configuration.LazyLoadingEnabled = true;
            this.Configuration.AutoDetectChangesEnabled = true;
        }

        /// <summary>
        /// Checks, whether the unitsystem fits to the allowed unit system of this basedatabase.
        /// </summary> 
        /// <param name="unitSystem">The unit system.</param>
        /// <returns><c>true</c> if [is unit system allowed] [the specified unit system]; otherwise, <c>false</c>.</returns>
        private bool IsUnitSystemAllowed(UnitSystemFlags unitSystem)
        {
            // Compares against the unit system of this context.
            return IsUnitSystemAllowed(unitSystem, this.AllowedUnitSystem);
        }

        private static bool IsUnitSystemAllowed(UnitSystemFlags unitSystem, UnitSystemFlags allowedUnitSystem)
        {
            bool allowed = true;
            // None on either side, or Both on either side, counts as matching every
            // unit system; only two specific systems are compared by flag.
            if (unitSystem != UnitSystemFlags.None && allowedUnitSystem != UnitSystemFlags.None && allowedUnitSystem != UnitSystemFlags.Both && unitSystem != UnitSystemFlags.Both)
            {
                // HasFlag is true when all bits of the requested system are in the allowed one.
                allowed = allowedUnitSystem.HasFlag(unitSystem);
            }

            return allowed;
        }

        /// <summary>
        /// Gets all formulas for the specified criteria.
        /// If all criteria are empty, every formula is returned.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <param name="machineName">Name of the machine.</param>
        /// <param name="unitSystem">Only formulas that fit to given unit systems.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>Eine Liste von allen passenden Formel.</returns>
        private ICollection<IFormulary> GetFormulas(string materialName, string machineName, UnitSystemFlags unitSystem, Func<IFormulary, bool> filter)
        {
            bool FilterFormula(Formulary formulary)
            {
                if (filter(formulary))
                {
                    if (string.IsNullOrEmpty(materialName) || formulary.Material != null && string.Equals(formulary.Material.Name, materialName, StringComparison.CurrentCulture))
                    {
                        if (string.IsNullOrEmpty(machineName) || formulary.Machine != null && string.Equals(formulary.Machine.Name, machineName, StringComparison.CurrentCulture))
                        {
                            // Only machine-material formulas match in the first pass, so
                            // material-only formulas never appear alongside them.
                            if (formulary.Assignment == FormularyAssignment.MachineMaterial)
                            {
                                return IsUnitSystemAllowed(unitSystem, formulary.AllowedUnitSystem);
                            }
                        }
                    }
                }

                return false;
            }

            // Where is lazy; the filter runs again on each enumeration, here once for Count and
            // once for ToList.
            var matchingFormulaeInThisContext = this.GetCollection<Formulary>().Where(FilterFormula);

            // Exact combination not found, try with material only.
            if (matchingFormulaeInThisContext.Count() == 0 && !string.IsNullOrEmpty(machineName))
            {
                bool FilterFormulaForMachineOnly(Formulary formulary)
                {
                    if (filter(formulary))
                    {
                        if (string.IsNullOrEmpty(materialName) || formulary.Material != null && string.Equals(formulary.Material.Name, materialName, StringComparison.CurrentCulture))
                        {
                            if (formulary.Assignment == FormularyAssignment.Material)
                            {
                                return IsUnitSystemAllowed(unitSystem, formulary.AllowedUnitSystem);
                            }
                        }
                    }

                    return false;
                }

                matchingFormulaeInThisContext = this.GetCollection<Formulary>().Where(FilterFormulaForMachineOnly);
            }

            return matchingFormulaeInThisContext.ToList<IFormulary>();
        }

        /// <summary>
        /// Gets all formulas for the specified criteria.
        /// If all criteria are empty, every formula is returned.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <param name="toolPistonGroupName">Name of the piston tool group.</param>
        /// <param name="toolDieGroupName">Name of the die tool group.</param>
        /// <param name="searchGroupsOnly">if set to <c>true</c> it only filters for tool groups and not for tools.</param>
        /// <param name="unitSystem">Nur die Formeln, die für dieses Einheitensystem gelten sind erlaubt.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>Eine Liste von allen passenden Formel.</returns>
        private ICollection<IFormulary> GetFormulas(string materialName, string toolPistonGroupName, string toolDieGroupName, bool searchGroupsOnly, UnitSystemFlags unitSystem, Func<IFormulary, bool> filter)
        {
            var formulas = new List<IFormulary>();

            // A missing piston or die name, or group-only search, matches formulas directly by
            // group name; otherwise each group found by group or tool name is paired with each die
            // group.
            if (string.IsNullOrEmpty(toolPistonGroupName) || string.IsNullOrEmpty(toolDieGroupName) || searchGroupsOnly)
            {
                bool FilterFormulaForToolGroups(Formulary formulary)
                {
                    if (filter(formulary))
                    {
                        if (string.IsNullOrEmpty(materialName) || formulary.Material != null && string.Equals(formulary.Material.Name, materialName, StringComparison.CurrentCulture))
                        {
                            if (string.IsNullOrEmpty(toolPistonGroupName) || formulary.ToolPistonGroup != null && string.Equals(formulary.ToolPistonGroup.Name, toolPistonGroupName, StringComparison.CurrentCulture))
                            {
                                if (string.IsNullOrEmpty(toolDieGroupName) || formulary.ToolDieGroup != null && string.Equals(formulary.ToolDieGroup.Name, toolDieGroupName, StringComparison.CurrentCulture))
                                {
                                    if (formulary.Assignment == FormularyAssignment.ToolGroupCombination)
                                    {
                                        return IsUnitSystemAllowed(unitSystem, formulary.AllowedUnitSystem);
                                    }
                                }
                            }
                        }
                    }

                    return false;
                }

                formulas.AddRange(this.GetCollection<Formulary>().Where(FilterFormulaForToolGroups));
            }
            else
            {
                // A piston or die group can be added once per tool with that name; duplicates are
                // avoided by Contains, which uses the group's own equality.
                foreach (var pistonGroup in GetToolPistonGroups(toolPistonGroupName, false))
                {
                    foreach (var dieGroup in GetToolDieGroups(toolDieGroupName, false))
                    {
                        bool FilterFormulaForToolGroupsOnly(Formulary formulary)
                        {
                            if (filter(formulary))
                            {
                                if (string.IsNullOrEmpty(materialName) || (formulary.Material != null && string.Equals(formulary.Material.Name, materialName, StringComparison.CurrentCulture)))
                                {
                                    // Groups are compared by reference, so the groups must be the
                                    // tracked instances from this context.
                                    if (formulary.Assignment == FormularyAssignment.ToolGroupCombination && formulary.ToolPistonGroup == pistonGroup && formulary.ToolDieGroup == dieGroup)
                                    {
                                        return IsUnitSystemAllowed(unitSystem, formulary.AllowedUnitSystem);
                                    }
                                }
                            }

                            return false;
                        }

                        formulas.AddRange(this.GetCollection<Formulary>().Where(FilterFormulaForToolGroupsOnly));
                    }
                }

                // Exact combination not found, try with only material.
                if (formulas.Count() == 0)
                {
                    bool FilterForMaterialOnly(Formulary formulary)
                    {
                        if (filter(formulary))
                        {
                            if (string.IsNullOrEmpty(materialName) || (formulary.Material != null && string.Equals(formulary.Material.Name, materialName, StringComparison.CurrentCulture)))
                            {
                                if (formulary.Assignment == FormularyAssignment.Material)
                                {
                                    return IsUnitSystemAllowed(unitSystem, formulary.AllowedUnitSystem);
                                }
                            }
                        }

                        return false;
                    }

                    formulas.AddRange(this.GetCollection<Formulary>().Where(FilterForMaterialOnly));
                }
            }

            return formulas;
        }

        #endregion
    }
}
