// Stand-in for Utilizr.Windows.User (the maker's user-account helpers), over the current Windows identity.
using System.Security.Principal;

namespace Utilizr.Windows
{
    public static class User
    {
        /// <summary>
        /// The security identifier of the user the process runs as ("S-1-5-21-...").
        /// </summary>
        public static string GetCurrentUserSIDString()
        {
            using (var identity = WindowsIdentity.GetCurrent())
                return identity.User?.Value;
        }
    }
}
