using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// The engine modules in use: one Module (a copy of the module's files, see Module) per module type the
    /// engine lists in the SDK folder. They are registered once per engine start, the engine runs from their
    /// folders, and a reload registers fresh copies, so an update can replace the files in the SDK folder;
    /// instances move to the new copies and the old ones go with their last instance.
    /// </summary>
    public class ModulesManager
    {
        private static readonly ModulesManager manager = new ModulesManager();
        private readonly object modulesLock = new object();
        private List<Module> modules;

        public static ModulesManager Manager
        {
            get { return manager; }
        }

        /// <summary>
        /// Module folders are made here, named DirTemplateName and DirTemplateLength random characters.
        /// </summary>
        public string RootDirPath
        {
            get { return Savapi.SavapiSdkBinPath; }
        }

        public string DirTemplateName
        {
            get { return "savapi_module_"; }
        }

        public int DirTemplateLength
        {
            get { return 8; }
        }

        public IEnumerable<Module> Modules
        {
            get
            {
                ModulesRegister();
                return modules;
            }
        }

        /// <summary>
        /// Folder of the engine module; the SDK folder when the engine lists none.
        /// </summary>
        public string AveDirectory
        {
            get { return ModuleDirectory(EngineModuleType.Engine); }
        }

        public string VdfDirectory
        {
            get { return ModuleDirectory(EngineModuleType.Vdf); }
        }

        /// <summary>
        /// Copies the modules the engine lists, unless they are registered already.
        /// </summary>
        public void ModulesRegister()
        {
            lock (modulesLock)
            {
                if (modules != null)
                    return;

                var getter = new ModuleGetter();
                modules = ((EngineModuleType[])Enum.GetValues(typeof(EngineModuleType)))
                    .Where(type => getter.GetModulePaths(type).Count > 0)
                    .Select(type => new Module(type, getter.GetModulePaths(type)))
                    .ToList();
            }
        }

        /// <summary>
        /// Drops the registered modules (the engine was stopped); those no instance uses are removed now.
        /// </summary>
        public void ModulesUnregister()
        {
            lock (modulesLock)
            {
                modules?.ForEach(module => module.DestroyIfUnused());
                modules = null;
            }
        }

        /// <summary>
        /// Registers fresh copies of the modules in the SDK folder and reloads the engine from them.
        /// </summary>
        public void GlobalReload()
        {
            ModulesUnregister();

            var props = Savapi.GlobalInitProperties.Clone();
            props.EngineDirectoryPath = AveDirectory;
            props.VdfsDirectoryPath = VdfDirectory;
            Savapi.CheckResult(Savapi.ReloadEngine(props));
        }

        private string ModuleDirectory(EngineModuleType type)
        {
            return Modules.FirstOrDefault(module => module.Type == type)?.DirPath ?? Savapi.SavapiSdkBinPath;
        }
    }
}
