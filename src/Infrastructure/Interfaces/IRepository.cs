using System;
using System.Collections.Generic;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// The process-wide repository of the sheet metal data: creates, finds, adds, removes and saves
    /// the entities of the local database, and can rebuild the database.
    /// </summary>
    public interface IRepository : IDisposable
    {
        #region Settings

        /// <summary>
        /// Gets or sets whether the context detects changes of tracked entities by itself.
        /// </summary>
        bool AutoDetectChangesEnabled { get; set; }

        /// <summary>
        /// Gets or sets the unit systems whose entities the collections return.
        /// </summary>
        UnitSystemFlags AllowedUnitSystem { get; set; }

        #endregion

        #region Create

        /// <summary>
        /// Creates an attribute definition with the given name and default value for entities of
        /// the referenced type.
        /// </summary>
        IAttributeDefinition CreateAttributeDefinition(string name, object defaultValue, Type reference);

        /// <summary>
        /// Creates a default tool pair of the die and piston for the sheet.
        /// </summary>
        IDefaultToolPair CreateDefaultToolPair(IToolDie toolDie, IToolPiston toolPiston, ISheet sheet);

        /// <summary>
        /// Creates an unassigned formulary.
        /// </summary>
        IFormulary CreateFormulary();

        /// <summary>
        /// Returns the general formulary, creating it when there is none yet.
        /// </summary>
        IFormulary CreateGeneralFormulary();

        /// <summary>
        /// Creates a formulary assigned to the material and the machine.
        /// </summary>
        IFormulary CreateMachineFormulary(IMaterial material, IMachine machine);

        /// <summary>
        /// Creates a formulary assigned to the material.
        /// </summary>
        IFormulary CreateMaterialFormulary(IMaterial material);

        /// <summary>
        /// Creates a formulary assigned to the material and the tool group combination.
        /// </summary>
        IFormulary CreateToolGroupCombinationFormulary(IMaterial material, IToolPistonGroup pistonGroup, IToolDieGroup dieGroup);

        /// <summary>
        /// Creates a machine with the given name.
        /// </summary>
        IMachine CreateMachine(string name);

        /// <summary>
        /// Creates a machine bending of the sheet on the machine.
        /// </summary>
        IMachineBending CreateMachineBending(IMachine machine, ISheet sheet);

        /// <summary>
        /// Creates a production radius table row of the machine bending.
        /// </summary>
        IMachineBendingProductionRadius CreateMachineBendingProductionRadius(IMachineBending machineBending, double inclusiveAngel, double productionRadius);

        /// <summary>
        /// Creates a shortening table row of the machine bending.
        /// </summary>
        IMachineBendingShortening CreateMachineBendingShortening(IMachineBending machineBending, double inclusiveAngle, double modelRadius, double shortening);

        /// <summary>
        /// Creates a z-shortening table row of the machine bending.
        /// </summary>
        IMachineBendingZShortening CreateMachineBendingZShortening(IMachineBending machineBending, double offset, double zshortening);

        /// <summary>
        /// Creates a material with the given name.
        /// </summary>
        IMaterial CreateMaterial(string name);

        /// <summary>
        /// Creates a sheet with the given name and thickness.
        /// </summary>
        ISheet CreateSheet(string name, double thickness);

        /// <summary>
        /// Creates a die with the given name.
        /// </summary>
        IToolDie CreateToolDie(string name);

        /// <summary>
        /// Creates a die tool group with the given name.
        /// </summary>
        IToolDieGroup CreateToolDieGroup(string name);

        /// <summary>
        /// Creates a tool group bending of the sheet with the die and piston tool groups.
        /// </summary>
        IToolGroupBending CreateToolGroupBending(IToolDieGroup toolDieGroup, IToolPistonGroup toolPistonGroup, ISheet sheet);

        /// <summary>
        /// Creates a measurement of the tool group bending.
        /// </summary>
        IToolGroupBendingMeasurements CreateToolGroupBendingMeasurements(IToolGroupBending toolgroupBending, double inclusiveAngle, double productionRadius, double shortening);

        /// <summary>
        /// Creates a tool list with the given name.
        /// </summary>
        IToolList CreateToolList(string name);

        /// <summary>
        /// Creates a piston with the given name.
        /// </summary>
        IToolPiston CreateToolPiston(string name);

        /// <summary>
        /// Creates a piston tool group with the given name.
        /// </summary>
        IToolPistonGroup CreateToolPistonGroup(string name);

        #endregion

        #region Get collections

        /// <summary>
        /// Gets all attribute definitions.
        /// </summary>
        ICollection<IAttributeDefinition> GetAttributeDefinitions();

        /// <summary>
        /// Gets all default tool pairs of the allowed unit systems, sorted by sheet name.
        /// </summary>
        ICollection<IDefaultToolPair> GetDefaultToolPairs();

        /// <summary>
        /// Gets all formularies of the allowed unit systems.
        /// </summary>
        ICollection<IFormulary> GetFormularies();

        /// <summary>
        /// Gets the formularies assigned to a material and a machine.
        /// </summary>
        ICollection<IFormulary> GetMachineFormularies();

        /// <summary>
        /// Gets the formularies assigned to a material alone.
        /// </summary>
        ICollection<IFormulary> GetMaterialFormularies();

        /// <summary>
        /// Gets the formularies assigned to a material and a tool group combination.
        /// </summary>
        ICollection<IFormulary> GetToolGroupCombinationFormularies();

        /// <summary>
        /// Gets all machines.
        /// </summary>
        ICollection<IMachine> GetMachines();

        /// <summary>
        /// Gets the machines with the given name; an empty name gives all of them.
        /// </summary>
        ICollection<IMachine> GetMachines(string machineName);

        /// <summary>
        /// Gets all machine bendings of the allowed unit systems.
        /// </summary>
        ICollection<IMachineBending> GetMachineBendings();

        /// <summary>
        /// Gets all materials.
        /// </summary>
        ICollection<IMaterial> GetMaterials();

        /// <summary>
        /// Gets the materials with the given name; an empty name gives all of them.
        /// </summary>
        ICollection<IMaterial> GetMaterials(string materialName);

        /// <summary>
        /// Gets the options; throws when there is not exactly one options record.
        /// </summary>
        IOptions GetOptions();

        /// <summary>
        /// Gets all sheets of the allowed unit systems.
        /// </summary>
        ICollection<ISheet> GetSheets();

        /// <summary>
        /// Gets the sheets with the given name; an empty name gives all of them.
        /// </summary>
        ICollection<ISheet> GetSheets(string sheetName);

        /// <summary>
        /// Gets the sheets of the material that match the thickness within linearEps and the given
        /// attributes and unit systems; a null filter is not applied.
        /// </summary>
        ICollection<ISheet> GetSheets(string materialName, double? thickness, double linearEps, Coating? coating, FoilType? foilType, bool? isScratchFree, UnitSystemFlags unitSystem);

        /// <summary>
        /// Gets the tool group combinations of the material's formulas and of the measured tool
        /// group bendings of the sheets that match the given filters.
        /// </summary>
        ICollection<IToolGroupPair> GetToolGroupPairs(string materialName, double? thickness, double linearEps, Coating? coating, FoilType? foilType, bool? isScratchFree, UnitSystemFlags unitSystem);

        /// <summary>
        /// Gets all pistons and dies.
        /// </summary>
        ICollection<ITool> GetTools();

        /// <summary>
        /// Gets all dies.
        /// </summary>
        ICollection<IToolDie> GetToolDies();

        /// <summary>
        /// Gets the dies with the given name.
        /// </summary>
        ICollection<IToolDie> GetToolDies(string toolName);

        /// <summary>
        /// Gets all die tool groups.
        /// </summary>
        ICollection<IToolDieGroup> GetToolDieGroups();

        /// <summary>
        /// Gets the die tool groups with the given name; an empty name gives all of them.
        /// </summary>
        ICollection<IToolDieGroup> GetToolDieGroups(string groupName);

        /// <summary>
        /// Gets all pistons.
        /// </summary>
        ICollection<IToolPiston> GetToolPistons();

        /// <summary>
        /// Gets the pistons with the given name.
        /// </summary>
        ICollection<IToolPiston> GetToolPistons(string toolName);

        /// <summary>
        /// Gets all piston tool groups.
        /// </summary>
        ICollection<IToolPistonGroup> GetToolPistonGroups();

        /// <summary>
        /// Gets the piston tool groups with the given name; an empty name gives all of them.
        /// </summary>
        ICollection<IToolPistonGroup> GetToolPistonGroups(string groupName);

        /// <summary>
        /// Gets all tool group bendings of the allowed unit systems.
        /// </summary>
        ICollection<IToolGroupBending> GetToolGroupBendings();

        /// <summary>
        /// Gets all tool lists.
        /// </summary>
        ICollection<IToolList> GetToolLists();

        #endregion

        #region Get others

        /// <summary>
        /// Gets the built-in attribute definition of the given Melradex type, or null.
        /// </summary>
        IAttributeDefinition GetAttributeDefinition(MelradexAttributeDefinitionType melradexType);

        /// <summary>
        /// Gets the localized name of the coating.
        /// </summary>
        string GetNameForBitmaskValue(Coating coatingValue);

        /// <summary>
        /// Gets the localized name of the foil type.
        /// </summary>
        string GetNameForBitmaskValue(FoilType foilTypeValue);

        #endregion

        #region CRUD

        /// <summary>
        /// Adds the entity to the database with the next id of its type and publishes an item added
        /// event.
        /// </summary>
        void Add<TEntity>(TEntity sheetMetalObject) where TEntity : class, ISheetMetalData;

        /// <summary>
        /// Removes the entity from the database and publishes an item deleted event; the general
        /// formulary is never removed.
        /// </summary>
        /// <exception cref="InvalidOperationException">The entity is the general formulary.</exception>
        void Remove<TEntity>(TEntity sheetMetalObject) where TEntity : class, ISheetMetalData;

        /// <summary>
        /// Returns whether the entity has unsaved changes; an entity that is not tracked counts as
        /// changed.
        /// </summary>
        bool HasChanges<TEntity>(TEntity sheetMetalObject) where TEntity : class, ISheetMetalData;

        /// <summary>
        /// Discards all unsaved changes by building a new context over the same database.
        /// </summary>
        void RecreateInMemory();

        /// <summary>
        /// Deletes the database and builds a new one, keeping the option settings.
        /// </summary>
        void RecreateRepository();

        /// <summary>
        /// Returns the loaded entity of the same type and id; throws when there is none.
        /// </summary>
        TEntity LoadEntity<TEntity>(TEntity sheetMetalObject) where TEntity : class, ISheetMetalData;

        #endregion

        #region Utilities

        /// <summary>
        /// Runs the operation in a transaction and saves when it returns true; returns false when
        /// it fails or throws.
        /// </summary>
        bool DoTransaction(Func<bool> operation);

        /// <summary>
        /// Saves all changes; throws when an entity has errors.
        /// </summary>
        void SaveChanges();

        #endregion
    }
}
