/*
 * Collects engine module file names grouped by module type, as reported by the native library.
 * Each requested type first gets an empty list; SAVAPI_engine_modules_get, given init settings
 * copied from SavapiGlobalInitProperties, reports each module through ModuleCallback, and
 * GetModulePaths returns the list for one type.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SavapiNET
{
    internal class ModuleGetter
    {
        private Dictionary<EngineModuleType, List<string>> moduleTypeToFileList = new Dictionary<EngineModuleType, List<string>>();

        public ModuleGetter()
        {
            // With no types given, every value of EngineModuleType is requested.
            SetAvailableModules((EngineModuleType[])Enum.GetValues(typeof(EngineModuleType)));
        }

        public ModuleGetter(IEnumerable<EngineModuleType> moduleTypes)
        {
            SetAvailableModules(moduleTypes);
        }

        private int ModuleCallback(string name, EngineModuleType type, IntPtr user_data)
        {
            // A type not asked for has no list, so a callback with that type is skipped.
            List<string> fileList;
            if (moduleTypeToFileList.TryGetValue(type, out fileList))
            {
                fileList.Add(name);
            }

            return 0;
        }

        public void SetAvailableModules(IEnumerable<EngineModuleType> moduleTypes)
        {
            foreach (var moduleType in moduleTypes)
            {
                // Assigning by index replaces any list from an earlier call, so a repeated type
                // starts empty instead of throwing.
                moduleTypeToFileList[moduleType] = new List<string>();
            }

            var props = new SavapiGlobalInitProperties();
            var globalInitProperties = new GlobalInitProperties()
            {
                ApiMajorVersion = props.ApiMajorVersion,
                ApiMinorVersion = props.ApiMinorVersion,
                EngineDirectoryPath = props.EngineDirectoryPath,
                VdfDirectoryPath = props.VdfsDirectoryPath,
                KeyFileName = props.KeyFileName
            };

            var status = NativeMethods.SAVAPI_engine_modules_get(ref globalInitProperties, ModuleCallback, IntPtr.Zero);
            if (status != Status.Ok)
            {
                throw new SavapiException(status);
            }
        }

        public List<string> GetModulePaths(EngineModuleType moduleTypes)
        {
            // Throws KeyNotFoundException for a type never requested; the caller receives the
            // stored list itself, not a copy.
            return moduleTypeToFileList[moduleTypes];
        }
    }
}
