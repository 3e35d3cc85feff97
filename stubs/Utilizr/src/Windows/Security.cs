// Stand-in for Utilizr.Windows.Security (the maker's elevation check), over the current Windows identity.
using System.Security.Principal;

namespace Utilizr.Windows
{
    public static class Security
    {
        /// <summary>
        /// Whether the process runs as an administrator.
        /// </summary>
        public static bool IsAdmin()
        {
            using (var identity = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
