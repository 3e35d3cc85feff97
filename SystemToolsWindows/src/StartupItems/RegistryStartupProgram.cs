using System;
using Microsoft.Win32;
using SystemToolsWindows.StartupItems.Type;
using Utilizr.Logging;
using Utilizr.Windows;

namespace SystemToolsWindows.StartupItems
{
    /// <summary>
    /// Enables or disables a startup program registered as a registry Run value: disabling removes the value (the
    /// state file keeps its data), enabling writes it back.
    /// </summary>
    public static class RegistryStartupProgram
    {
        public static bool Enable(StartupProgramEventArgs item, StartupProgramData data, string userSID)
        {
            return Change(data, userSID, key => key.SetValue(item.Name, data.Data, data.RegType));
        }

        public static bool Disable(StartupProgramEventArgs item, StartupProgramData data, string userSID)
        {
            return Change(data, userSID, key => key.DeleteValue(item.Name));
        }

        private static bool Change(StartupProgramData data, string userSID, Action<RegistryKey> change)
        {
            try
            {
                using (var key = RegistryHelper.GetKeyFromPath(data.Location, data.RegView == RegistryViewType.x86View, userSID, true))
                {
                    if (key == null)
                        return false;
                    change(key);
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Exception(StartupProgramManagement.LogCat, e);
                return false;
            }
        }
    }
}
