/*
 * Presents one process-wide repository object whose data operations are all handed to a single
 * shared context obtained from LocalContext.LocalContext.Instance. The wrapper is created lazily
 * under a lock through Instance, and that creation also fetches the context into a static field.
 * Create, query, CRUD and transaction members add no logic of their own and simply forward to that
 * context. Dispose releases the context and clears the field. RecreateInMemory and
 * RecreateRepository fetch a context again, re-register it with the Unity container and carry over
 * the allowed unit system. When the database is deleted, they also carry over the stored options.
 */
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Unity;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model;
using Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.LocalContext;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel
{
    /// <summary>
    /// All state lives in static fields, so the wrapper holds no per-instance data and every member
    /// reads the same shared context.
    /// </summary>
    public class BaseDbContextWrapper : IRepository, IDisposable
    {
        #region Fields, Constructors
        /// <summary>
        /// Volatile so the unlocked first null check in Instance sees a fully constructed wrapper
        /// once another thread has published it.
        /// </summary>
        private static volatile BaseDbContextWrapper dbContextWrapperInstance;
        /// <summary>
        /// Guards both the first creation in Instance and the whole body of Recreate, so a context
        /// swap cannot interleave with first creation.
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// Every forwarding member dereferences this field without a check. While it is null, after
        /// Dispose or briefly inside Recreate, those members throw NullReferenceException.
        /// </summary>
        private static BaseDbContext baseDbContext;

        /// <summary>
        /// Private so that Instance is the only way to obtain the wrapper.
        /// </summary>
        private BaseDbContextWrapper() { }

        /// <summary>
        /// Double-checked locking. The outer check avoids taking the lock once the wrapper exists,
        /// and the inner check stops two racing threads from both creating one.
        /// </summary>
        internal static BaseDbContextWrapper Instance
        {
            get
            {
                if (dbContextWrapperInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (dbContextWrapperInstance == null)
                        {
                            dbContextWrapperInstance = new BaseDbContextWrapper();

                            // Any context still held in the static field is disposed before the
                            // field is overwritten, so the old one is not left open.
                            if (baseDbContext != null)
                            {
                                baseDbContext.Dispose();
                                baseDbContext = null;
                            }

                            // This is the same source Recreate uses to obtain the replacement
                            // context.
                            baseDbContext = LocalContext.LocalContext.Instance;
                        }
                    }
                }

                return dbContextWrapperInstance;
            }
        }
        #endregion

        #region Connection info, Version

        /// <summary>
        /// Recreate saves and restores AllowedUnitSystem around the context swap, but it does not
        /// do the same for this flag.
        /// </summary>
        public bool AutoDetectChangesEnabled
        {
            get
            {
                return baseDbContext.AutoDetectChangesEnabled;
            }
            set
            {
                baseDbContext.AutoDetectChangesEnabled = value;
            }
        }

        /// <summary>
        /// The value is stored on the context, which is why Recreate reads it before the swap and
        /// writes it back afterwards.
        /// </summary>
        public UnitSystemFlags AllowedUnitSystem
        {
            get
            {
                return baseDbContext.AllowedUnitSystem;
            }
            set
            {
                baseDbContext.AllowedUnitSystem = value;
            }
        }
        #endregion

        #region CREATE TYPES

        /// <summary>
        /// Each Create member passes its arguments through unchanged and returns the context's
        /// object. Nothing is validated here.
        /// </summary>
        public IAttributeDefinition CreateAttributeDefinition(string name, object defaultValue, Type reference)
        {
            return baseDbContext.CreateAttributeDefinition(name, defaultValue, reference);
        }

        public IDefaultToolPair CreateDefaultToolPair(IToolDie toolDie, IToolPiston toolPiston, ISheet sheet)
        {
            return baseDbContext.CreateDefaultToolPair(toolDie, toolPiston, sheet);
        }

        public IFormulary CreateFormulary()
        {
            return baseDbContext.CreateFormulary();
        }

        public IFormulary CreateGeneralFormulary()
        {
            return baseDbContext.CreateGeneralFormulary();
        }

        public IFormulary CreateMachineFormulary(IMaterial material, IMachine machine)
        {
            return baseDbContext.CreateMachineFormulary(material, machine);
        }

        public IFormulary CreateMaterialFormulary(IMaterial material)
        {
            return baseDbContext.CreateMaterialFormulary(material);
        }

        public IFormulary CreateToolGroupCombinationFormulary(IMaterial material, IToolPistonGroup pistonGroup, IToolDieGroup dieGroup)
        {
            return baseDbContext.CreateToolGroupCombinationFormulary(material, pistonGroup, dieGroup);
        }

        public IMachine CreateMachine(string name)
        {
            return baseDbContext.CreateMachine(name);
        }

        public IMachineBending CreateMachineBending(IMachine machine, ISheet sheet)
        {
            return baseDbContext.CreateMachineBending(machine, sheet);
        }

        public IMachineBendingProductionRadius CreateMachineBendingProductionRadius(IMachineBending machineBending, double inclusiveAngel, double productionRadius)
        {
            return baseDbContext.CreateMachineBendingProductionRadius(machineBending, inclusiveAngel, productionRadius);
        }

        public IMachineBendingShortening CreateMachineBendingShortening(IMachineBending machineBending, double inclusiveAngle, double modelRadius, double shortening)
        {
            return baseDbContext.CreateMachineBendingShortening(machineBending, inclusiveAngle, modelRadius, shortening);
        }

        public IMachineBendingZShortening CreateMachineBendingZShortening(IMachineBending machineBending, double offset, double zshortening)
        {
            return baseDbContext.CreateMachineBendingZShortening(machineBending, offset, zshortening);
        }

        public IMaterial CreateMaterial(string name)
        {
            return baseDbContext.CreateMaterial(name);
        }

        public ISheet CreateSheet(string name, double thickness)
        {
            return baseDbContext.CreateSheet(name, thickness);
        }

        public IToolDie CreateToolDie(string name)
        {
            return baseDbContext.CreateToolDie(name);
        }

        public IToolDieGroup CreateToolDieGroup(string name)
        {
            return baseDbContext.CreateToolDieGroup(name);
        }

        public IToolGroupBending CreateToolGroupBending(IToolDieGroup toolDieGroup, IToolPistonGroup toolPistonGroup, ISheet sheet)
        {
            return baseDbContext.CreateToolGroupBending(toolDieGroup, toolPistonGroup, sheet);
        }

        public IToolGroupBendingMeasurements CreateToolGroupBendingMeasurements(IToolGroupBending toolgroupBending, double inclusiveAngle, double productionRadius, double shortening)
        {
            return baseDbContext.CreateToolGroupBendingMeasurements(toolgroupBending, inclusiveAngle, productionRadius, shortening);
        }

        public IToolList CreateToolList(string name)
        {
            return baseDbContext.CreateToolList(name);
        }

        public IToolPiston CreateToolPiston(string name)
        {
            return baseDbContext.CreateToolPiston(name);
        }

        public IToolPistonGroup CreateToolPistonGroup(string name)
        {
            return baseDbContext.CreateToolPistonGroup(name);
        }
        #endregion

        #region GET COLLECTIONS

        /// <summary>
        /// Nothing is cached in the wrapper, so each getter reflects whatever context the static
        /// field holds at the time of the call, including one put there by Recreate.
        /// </summary>
        public ICollection<IAttributeDefinition> GetAttributeDefinitions()
        {
            return baseDbContext.GetAttributeDefinitions();
        }

        public ICollection<IDefaultToolPair> GetDefaultToolPairs()
        {
            return baseDbContext.GetDefaultToolPairs();
        }

        public ICollection<IFormulary> GetFormularies()
        {
            return baseDbContext.GetFormularies();
        }

        public ICollection<IFormulary> GetMachineFormularies()
        {
            return baseDbContext.GetMachineFormularies();
        }

        public ICollection<IFormulary> GetMaterialFormularies()
        {
            return baseDbContext.GetMaterialFormularies();
        }

        public ICollection<IFormulary> GetToolGroupCombinationFormularies()
        {
            return baseDbContext.GetToolGroupCombinationFormularies();
        }

        public ICollection<IMachine> GetMachines()
        {
            return baseDbContext.GetMachines();
        }

        public ICollection<IMachine> GetMachines(string machineName)
        {
            return baseDbContext.GetMachines(machineName);
        }

        public ICollection<IMachineBending> GetMachineBendings()
        {
            return baseDbContext.GetMachineBendings();
        }

        public ICollection<IMaterial> GetMaterials()
        {
            return baseDbContext.GetMaterials();
        }

        public ICollection<IMaterial> GetMaterials(string materialName)
        {
            return baseDbContext.GetMaterials(materialName);
        }

        public IOptions GetOptions()
        {
            return baseDbContext.GetOptions();
        }

        public ICollection<ISheet> GetSheets()
        {
            return baseDbContext.GetSheets();
        }

        public ICollection<ISheet> GetSheets(string sheetName)
        {
            return baseDbContext.GetSheets(sheetName);
        }

        public ICollection<ISheet> GetSheets(string materialName, double? thickness, double linearEps, Coating? coating, FoilType? foilType, bool? isScratchFree, UnitSystemFlags unitSystem)
        {
            return baseDbContext.GetSheets(materialName, thickness, linearEps, coating, foilType, isScratchFree, unitSystem);
        }

        public ICollection<IToolGroupPair> GetToolGroupPairs(string materialName, double? thickness, double linearEps, Coating? coating, FoilType? foilType, bool? isScratchFree, UnitSystemFlags unitSystem)
        {
            return baseDbContext.GetToolGroupPairs(materialName, thickness, linearEps, coating, foilType, isScratchFree, unitSystem);
        }

        public ICollection<ITool> GetTools()
        {
            return baseDbContext.GetTools();
        }

        public ICollection<IToolDie> GetToolDies()
        {
            return baseDbContext.GetToolDies();
        }

        public ICollection<IToolDie> GetToolDies(string toolName)
        {
            return baseDbContext.GetToolDies(toolName);
        }

        public ICollection<IToolDieGroup> GetToolDieGroups()
        {
            return baseDbContext.GetToolDieGroups();
        }

        public ICollection<IToolDieGroup> GetToolDieGroups(string groupName)
        {
            return baseDbContext.GetToolDieGroups(groupName);
        }

        public ICollection<IToolPiston> GetToolPistons()
        {
            return baseDbContext.GetToolPistons();
        }

        public ICollection<IToolPiston> GetToolPistons(string toolName)
        {
            return baseDbContext.GetToolPistons(toolName);
        }

        public ICollection<IToolPistonGroup> GetToolPistonGroups()
        {
            return baseDbContext.GetToolPistonGroups();
        }

        public ICollection<IToolPistonGroup> GetToolPistonGroups(string groupName)
        {
            return baseDbContext.GetToolPistonGroups(groupName);
        }

        public ICollection<IToolGroupBending> GetToolGroupBendings()
        {
            return baseDbContext.GetToolGroupBendings();
        }

        public ICollection<IToolList> GetToolLists()
        {
            return baseDbContext.GetToolLists();
        }
        #endregion

        #region GET OTHERS

        /// <summary>
        /// Lookups forward directly. The two GetNameForBitmaskValue overloads are chosen by the
        /// argument's enum type, Coating or FoilType.
        /// </summary>
        public IAttributeDefinition GetAttributeDefinition(MelradexAttributeDefinitionType melradexType)
        {
            return baseDbContext.GetAttributeDefinition(melradexType);
        }

        public string GetNameForBitmaskValue(Coating coatingValue)
        {
            return baseDbContext.GetNameForBitmaskValue(coatingValue);
        }

        public string GetNameForBitmaskValue(FoilType foilTypeValue)
        {
            return baseDbContext.GetNameForBitmaskValue(foilTypeValue);
        }
        #endregion

        #region CRUD
        /// <summary>
        /// The constraint limits these members to reference types implementing ISheetMetalData. The
        /// wrapper adds no tracking of its own.
        /// </summary>
        public void Add<TEntity>(TEntity sheetMetalObject) where TEntity : class, ISheetMetalData
        {
            baseDbContext.Add<TEntity>(sheetMetalObject);
        }

        public void Remove<TEntity>(TEntity sheetMetalObject) where TEntity : class, ISheetMetalData
        {
            baseDbContext.Remove<TEntity>(sheetMetalObject);
        }

        public bool HasChanges<TEntity>(TEntity sheetMetalObject) where TEntity : class, ISheetMetalData
        {
            return baseDbContext.HasChanges<TEntity>(sheetMetalObject);
        }

        /// <summary>
        /// Keeps the database and only swaps the context, restoring the allowed unit system.
        /// </summary>
        public void RecreateInMemory()
        {
            Recreate(false);
        }

        /// <summary>
        /// Deletes the database before swapping the context. Afterwards it writes the previously
        /// stored options and the allowed unit system into the new context.
        /// </summary>
        public void RecreateRepository()
        {
            Recreate(true);
        }

        public TEntity LoadEntity<TEntity>(TEntity sheetMetalObject) where TEntity : class, ISheetMetalData
        {
            return baseDbContext.LoadEntity<TEntity>(sheetMetalObject);
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Returns whatever the context's DoTransaction returns for the supplied operation.
        /// </summary>
        public bool DoTransaction(Func<bool> operation)
        {
            return baseDbContext.DoTransaction(operation);
        }

        public void SaveChanges()
        {
            baseDbContext.SaveChanges();
        }

        /// <summary>
        /// Only the context is released. The singleton stays set, so Instance keeps returning this
        /// wrapper without fetching a new context, and only Recreate fills the field again.
        /// </summary>
        public void Dispose()
        {
            baseDbContext.Dispose();
            baseDbContext = null;
        }

        /// <summary>
        /// The order matters. Settings are captured from the live context, the old context is
        /// disposed, a new one is fetched and registered, and then the captured settings are
        /// written into it.
        /// </summary>
        private void Recreate(bool disposeDb)
        {
            lock (syncRoot)
            {
                // After Dispose there is no context; a new one over the same database takes its
                // place first.
                if (baseDbContext == null)
                {
                    baseDbContext = LocalContext.LocalContext.Instance;
                }

                // Both stay null in the in-memory path, where options are neither copied nor
                // restored.
                Options currentOptions = null;
                Options savedOptions = null;

                // Captured before anything changes, so the in-memory path can write the same value
                // back at the assignment below.
                bool wasFakeDB = LocalContext.LocalContext.CanCreateDummyDatabase;
                // Read through the property after the null check above, so a context is guaranteed
                // to be present even right after Dispose.
                UnitSystemFlags allowedUnits = AllowedUnitSystem;

                if (disposeDb)
                {
                    // Options must be read from the old context before its database is deleted.
                    currentOptions = GetOptions() as Options;

                    // The copy is taken now so the values are still available after the deletion
                    // and after the context they came from is disposed.
                    savedOptions = currentOptions.CreateCopy();

                    baseDbContext.Database.Delete();

                    // After a deletion the flag is forced off. In the in-memory path it keeps the
                    // value captured earlier.
                    wasFakeDB = false;
                }

                // Written before the old context is disposed and the replacement is fetched.
                LocalContext.LocalContext.CanCreateDummyDatabase = wasFakeDB;

                baseDbContext.Dispose();

                // Cleared before the new fetch, so a failure while fetching leaves the field null
                // rather than pointing at a disposed context.
                baseDbContext = null;

                // Fetched from the same source Instance uses, under the same lock.
                baseDbContext = LocalContext.LocalContext.Instance;
                // The context registered as ISheetMetalInterface was disposed above; the new one
                // takes its place.
                ServiceLocator.Current.GetInstance<IUnityContainer>().RegisterInstance<ISheetMetalInterface>("SheetMetalInterface", baseDbContext);

                // Only in the deleting path does the new context receive the saved option values.
                if (disposeDb)
                {
                    // Returns this same wrapper, because the static instance is already set and
                    // the getter's creation block does not run. Calling it inside the lock is also
                    // harmless because C# locks are reentrant.
                    IRepository newSelf = Instance;

                    currentOptions = newSelf.GetOptions() as Options;
                    // Copies the saved values into the options object of the new context.
                    currentOptions.SetOptions(savedOptions);

                    // Persists the restored options, so they are stored in the new database.
                    newSelf.SaveChanges();
                }

                // Runs in both paths, giving the new context the unit system captured before the
                // swap.
                AllowedUnitSystem = allowedUnits;
            }
        }
        #endregion
    }
}
