using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Unity;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Host
{
    /// <summary>
    /// Puts the Unity container behind the common service locator, as a Prism shell does.
    /// </summary>
    public class UnityServiceLocator : ServiceLocatorImplBase
    {
        private readonly IUnityContainer container;

        public UnityServiceLocator(IUnityContainer container)
        {
            this.container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return this.container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return this.container.ResolveAll(serviceType);
        }
    }
}
