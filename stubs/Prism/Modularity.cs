// Stand-in for Prism 5's Microsoft.Practices.Prism.Modularity (Prism is not served by any registry
// here). Only the members the module uses.
using System;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// A module that a host loads and initializes.
    /// </summary>
    public interface IModule
    {
        /// <summary>
        /// Registers the module's services.
        /// </summary>
        void Initialize();
    }

    /// <summary>
    /// Names a module class for the host's module catalog.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleAttribute : Attribute
    {
        /// <summary>
        /// The module's name.
        /// </summary>
        public string ModuleName { get; set; }
    }
}
