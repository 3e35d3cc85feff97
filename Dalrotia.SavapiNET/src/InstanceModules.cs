using System.Collections.Generic;
using Utilizr.Logging;

namespace Dalrotia.SavapiNET
{
    internal class InstanceModules
    {
        public InstanceModules()
        {
        }

        private List<Module> modules = new List<Module>();

        ///<summary>
        /// Registers the modules on a instance bases.
        /// This must be called after #SAVAPI_init and after getting all available modules.
        /// Also the modules pointer must be valid until calling #SAVAPI_deinit.
        /// If #SAVAPI_engine_modules_get is called, then this should be called for all modules.
        ///</summary>
        public void RegisterInstanceModules()
        {
            // Every module known to the manager is counted, so each one is kept alive for this
            // instance.
            foreach (var module in ModulesManager.Manager.Modules)
            {
                module.SetInstance();
                // Kept locally so that unregistering releases only the modules this instance
                // counted.
                modules.Add(module);
            }
        }

        ///<summary>
        /// Unregisters the modules for the current instance.
        /// This must be called before #SAVAPI_deinit.
        ///</summary>
        public void UnregisterInstanceModules()
        {
            foreach (var module in modules)
            {
                // The list is not cleared, so calling this twice would decrease each count twice.
                module.UnsetInstance();
            }
        }
    }
}
