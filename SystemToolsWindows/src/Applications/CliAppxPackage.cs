/*
 * Holds one package record from Get-AppxPackage as JSON: its full name, its install folder, and
 * the user information from which the owning user's SID is taken. IsValid decides which packages
 * go on to the per-user manifest lookup.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Linq;
using Utilizr;

namespace SystemToolsWindows.Applications
{
    [DebuggerDisplay("PackageFullName={PackageFullName}, IsValid={IsValid}")]
    public class CliAppxPackage
    {
        public string PackageFullName { get; set; }

        public string InstallLocation { get; set; }

        public string[] PackageUserInformation { get; set; }

        [JsonIgnore]
        public string UserSID
        {
            get
            {
                // Only the first user entry is used; text from the first '[' onward is cut off, so
                // "S-1-5-21-1 [Installed]" becomes "S-1-5-21-1", and a bracket at position 0
                // leaves the text whole.
                var fromPackageUser = PackageUserInformation?.FirstOrDefault();
                if (string.IsNullOrEmpty(fromPackageUser))
                {
                    return null;
                }
                try
                {
                    var bracket = fromPackageUser.IndexOf('[');
                    if (bracket > 0)
                    {
                        fromPackageUser = fromPackageUser.Substring(0, bracket);
                    }

                    return fromPackageUser.Trim();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        //package is valid if it has a package name, install location and sid
        [JsonIgnore]
        public bool IsValid => StringEx.IsNotNullOrEmpty(PackageFullName) && StringEx.IsNotNullOrEmpty(InstallLocation) && StringEx.IsNotNullOrEmpty(UserSID) && InstallLocation.Contains(':');
    }
}
