// Stand-in for Utilizr.Windows.RegistryWOW6432 (the maker's WOW64-view subkey helpers); the two views are one store
// here, so the view flag changes nothing.
using Microsoft.Win32;

namespace Utilizr.Windows
{
    public static class RegistryWOW6432
    {
        public static RegistryKey OpenSubKeyWow6432(this RegistryKey key, string name, bool writable, bool is32BitRegistryView)
        {
            return key.OpenSubKey(name, writable);
        }

        public static RegistryKey OpenSubKeyWow6432(this RegistryKey key, string name, bool writable)
        {
            return key.OpenSubKey(name, writable);
        }

        public static RegistryKey CreateSubKeyWow6432(this RegistryKey key, string name, bool writable, bool is32BitRegistryView)
        {
            return key.CreateSubKey(name, writable);
        }
    }
}
