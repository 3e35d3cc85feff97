// Stand-in for Utilizr.Windows.RegistryHelper (the maker's registry path helpers), over Microsoft.Win32.Registry.
using System;
using Microsoft.Win32;

namespace Utilizr.Windows
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Opens a key from a path that may start with a hive name. A path without a hive is under HKEY_USERS\sid when a
        /// user SID is given, else under HKEY_LOCAL_MACHINE; HKEY_CURRENT_USER with a SID is that user's hive (the
        /// service runs as another account); a path under HKEY_USERS names its hive itself. Null when the key does not
        /// exist. The view flag picks the WOW64 view, which is one store here.
        /// </summary>
        public static RegistryKey GetKeyFromPath(string path, bool is32BitRegistryView, string sid = null, bool writable = false)
        {
            var view = is32BitRegistryView ? RegistryView.Registry32 : RegistryView.Registry64;
            var hive = string.IsNullOrEmpty(sid) ? RegistryHive.LocalMachine : RegistryHive.Users;
            var rest = path;
            var slash = path.IndexOf('\\');
            var first = slash < 0 ? path : path.Substring(0, slash);
            if (TryParseHive(first, out var named))
            {
                hive = named;
                rest = slash < 0 ? string.Empty : path.Substring(slash + 1);
            }
            if (hive == RegistryHive.CurrentUser && !string.IsNullOrEmpty(sid))
                hive = RegistryHive.Users;
            if (hive == RegistryHive.Users && named != RegistryHive.Users && !string.IsNullOrEmpty(sid) && !rest.StartsWith(sid + "\\", StringComparison.OrdinalIgnoreCase))
                rest = sid + "\\" + rest;

            var baseKey = RegistryKey.OpenBaseKey(hive, view);
            return rest.Length == 0 ? baseKey : baseKey.OpenSubKey(rest, writable);
        }

        public static RegistryKey GetKeyFromPath(string path, string sid = null, bool writable = false)
        {
            return GetKeyFromPath(path, false, sid, writable);
        }

        /// <summary>
        /// The value as text: strings as they are, string lists joined by spaces, anything else by ToString.
        /// </summary>
        public static string GetDataString(this RegistryKey key, string name)
        {
            var value = key.GetValue(name);
            return value is string[] list ? string.Join(" ", list) : value?.ToString();
        }

        private static bool TryParseHive(string name, out RegistryHive hive)
        {
            switch (name.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE": case "HKLM": hive = RegistryHive.LocalMachine; return true;
                case "HKEY_CURRENT_USER": case "HKCU": hive = RegistryHive.CurrentUser; return true;
                case "HKEY_USERS": case "HKU": hive = RegistryHive.Users; return true;
                case "HKEY_CLASSES_ROOT": case "HKCR": hive = RegistryHive.ClassesRoot; return true;
                default: hive = default; return false;
            }
        }
    }
}
