/*
 * Prism module whose Initialize, when the module system calls it, logs its start and end at debug
 * level and registers the data model's shared repository and sheet-metal interface instances in
 * the Unity container under names.
 */
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Modularity;
using CommonServiceLocator;
using Unity;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel {

    /// <summary>
    /// Main class of the data model.
    /// </summary>
    [Module(ModuleName = "ModuleDataModel")]
    public class ModuleDataModel : IModule {

        /// <summary>
        ///     Constructor. Just added for completeness.
        /// </summary>
        public ModuleDataModel() {
        }

        /// <summary>
        ///     Registers the data model's services in the container.
        /// </summary>
        public void Initialize() {
            const string LOGStartupSequence = "Module DataModel initializing";
            const string LOGEndupSequence = "Module DataModel initialized";

            var logger = ServiceLocator.Current.GetInstance<ILoggerFacade>();
            logger.Log(LOGStartupSequence, Category.Debug, Priority.None);

            // Both registrations are named, so consumers must resolve IRepository as
            // "LocalContext" and ISheetMetalInterface as "SheetMetalInterface"; a resolve without
            // a name does not return these instances.
            var container = ServiceLocator.Current.GetInstance<IUnityContainer>();
            //RepositoryNamedType registration
            container.RegisterInstance<IRepository>("LocalContext", BaseDbContextWrapper.Instance);
            //ISheetMetalInterface registration
            container.RegisterInstance<ISheetMetalInterface>("SheetMetalInterface", LocalContext.LocalContext.Instance);
            logger.Log(LOGEndupSequence, Category.Debug, Priority.None);
        }

    }


}
