// Stand-in for Utilizr.Windows.User (the maker's user-account helpers), over the current Windows identity.
using System;
using System.Security.Principal;

namespace Utilizr.Windows
{
    public static class User
    {
        /// <summary>
        /// The security identifier of the user the process runs as ("S-1-5-21-..."). Mono has none for a Unix user: there
        /// it is the identifier a Unix user is given on Windows networks, "S-1-22-1-" and the user id (Mono's token).
        /// </summary>
        public static string GetCurrentUserSIDString()
        {
            using (var identity = WindowsIdentity.GetCurrent())
                return Environment.OSVersion.Platform == PlatformID.Unix ? "S-1-22-1-" + identity.Token.ToInt64() : identity.User?.Value;
        }
    }
}
