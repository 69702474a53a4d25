using CommonServiceLocator;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Melradex.Software.Shared.Cad.Common.Localization;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.PubSubEvents;
using Unity;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Host
{
    /// <summary>
    /// Does the host's part: the container behind the service locator, the host services the
    /// module resolves, then the module's Initialize.
    /// </summary>
    public static class HostBootstrapper
    {
        /// <summary>
        /// Starts the module on the database in the folder and returns the container.
        /// </summary>
        public static IUnityContainer Start(string databaseFolderPath)
        {
            var container = new UnityContainer();
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));

            container.RegisterInstance<IUnityContainer>(container);
            container.RegisterInstance<ILoggerFacade>(new ConsoleLogger());
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IDatabaseConnectionProvider>(new DatabaseConnectionProvider(databaseFolderPath));
            container.RegisterInstance<ILocalization>(LocalizationProvider.Current);
            container.RegisterInstance<IFormularyEvalulator>(new NCalcFormularyEvaluator());

            new ModuleDataModel.ModuleDataModel().Initialize();
            return container;
        }
    }
}
