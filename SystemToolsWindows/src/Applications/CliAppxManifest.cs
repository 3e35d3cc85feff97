/*
 * Holds the Store app display data that PowerShell reads from the MrtCache registry values,
 * deserialized from JSON. SafeDisplayName gives the plain DisplayName, or DisplayNameFallback when
 * DisplayName is an indirect "@{...}" reference. In that case it also fills
 * IndirectStringDisplayName with the raw value found under the package's MrtCache key, trying the
 * machine path and then the per-user path, each in the 64-bit view and then in the 32-bit view.
 * GetIndirectString resolves such a reference through SHLoadIndirectString and falls back to the
 * given name when that fails.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Utilizr;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;
using static Utilizr.Windows.Win32;

namespace SystemToolsWindows.Applications
{
    [DebuggerDisplay("PackageFullName={PackageFullName}, IsValid={IsValid}")]
    public class CliAppxManifest
    {
        private const string msResource = "ms-resource";

        public string PackageFullName { get; set; }

        public string PublisherDisplayName { get; set; }

        public string DisplayName { get; set; }
        public string DisplayNameFallback { get; set; }

        [JsonIgnore]
        public bool HasIndirectStringDisplayName => DisplayName?.StartsWith("@{", StringComparison.OrdinalIgnoreCase) ?? false;
        public string IndirectStringDisplayName { get; set; }

        public string Logo { get; set; }

        public string Version { get; set; }

        //required for opening app key from registry
        //https://docs.microsoft.com/en-us/windows/win32/api/shlwapi/nf-shlwapi-shloadindirectstring
        //must include package full name e.g. @{PackageFullName? ms-resource://Microsoft.FreshPaint/resources/tileLogoSmall.scale-125's|scale=125'
        public string SafeDisplayName(string userSid)
        {
            // The lookup is cached only when it returns a non-empty value, so a package with no
            // MrtCache entry is looked up again on every call.
            if (HasIndirectStringDisplayName && string.IsNullOrEmpty(IndirectStringDisplayName))
            {
                IndirectStringDisplayName = ExtractIndirectStringDisplayName(userSid);
            }

            if (!HasIndirectStringDisplayName) { return DisplayName; }
            return DisplayNameFallback;
        }

        /// <summary>
        /// Returns the DisplayName value of the first subkey named after PackageFullName, or null
        /// when none of the four locations has one or an error is logged.
        /// </summary>
        private string ExtractIndirectStringDisplayName(string userSid)
        {
            try
            {
                bool isIndirect;

                string path = Path.Combine(@"SOFTWARE", "Classes", "Local Settings", "MrtCache");
                RegistryKey key64 = RegistryHelper.GetKeyFromPath(path, true)?.OpenSubKeyWow6432(PackageFullName, false, true);

                if (key64 != null)
                {
                    return ReadDisplayName(key64, out isIndirect);
                }

                if (Platform.Is64BitOS)
                {
                    RegistryKey key32bit = RegistryHelper.GetKeyFromPath(path, false)?.OpenSubKeyWow6432(PackageFullName, false, false);
                    if (key32bit != null)
                    {
                        return ReadDisplayName(key32bit, out isIndirect);
                    }
                }

                string sidPath = Path.Combine("SOFTWARE", "Classes", $"HKEY_USERS\\{userSid}", "Local Settings", "MrtCache");
                RegistryKey sidkey64 = RegistryHelper.GetKeyFromPath(sidPath, true, userSid)?.OpenSubKeyWow6432(PackageFullName, false, true);

                if (sidkey64 != null)
                {
                    return ReadDisplayName(sidkey64, out isIndirect);
                }

                if (Platform.Is64BitOS)
                {
                    RegistryKey sidKey32Bit = RegistryHelper.GetKeyFromPath(sidPath, false, userSid)?.OpenSubKeyWow6432(PackageFullName, false, false);
                    if (sidKey32Bit != null)
                    {
                        return ReadDisplayName(sidKey32Bit, out isIndirect);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception("CliAppxManifest", e);
            }
            return null;
        }

        public static string GetIndirectString(string displayName, string displayNameFallback)
        {
            try
            {
                // The buffer holds up to 4096 characters; a non-zero HRESULT from
                // SHLoadIndirectString throws, is logged, and returns the fallback.
                StringBuilder sb = new StringBuilder(4096);
                if (Utilizr.Windows.Win32.SHLoadIndirectString(displayName, sb, (uint)sb.Capacity, IntPtr.Zero) != 0)
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }

                var name = sb.ToString();
                return string.IsNullOrEmpty(name) ? displayNameFallback : name;
            }
            catch (Exception e)
            {
                Log.Exception("CliAppxManifest", e, "GetAppStoreApplicationDisplayName Info failed for displayName: " + displayName);
            }

            return displayNameFallback;
        }

        /// <summary>
        /// A null PublisherDisplayName makes StartsWith throw, and GetPackageManifest logs that
        /// manifest and skips it.
        /// </summary>
        public bool IsValid(string userSid)
        {
            if (string.IsNullOrEmpty(SafeDisplayName(userSid))) { return false; }
            if (PublisherDisplayName.StartsWith("@{")) { return false; }

            return true;

        }

        /// <summary>
        /// Reads the raw DisplayName value; isIndirect is true only for a value that starts with
        /// "ms-resource" and contains "@{".
        /// </summary>
        internal static string ReadDisplayName(RegistryKey appKey, out bool isIndirect)
        {
            string unsafeDisplayName = (string)appKey.GetValue(nameof(DisplayName));
            isIndirect = unsafeDisplayName?.StartsWith(msResource) == true && unsafeDisplayName.Contains("@{");
            return unsafeDisplayName;
        }
    }
}
