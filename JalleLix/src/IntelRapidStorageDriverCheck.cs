/*
 * Reports whether the registry lists a driver of one specific device class whose version starts
 * with one of a set of two-character prefixes, and returns that full version string when one is
 * found. Before Vista it always returns false. Otherwise it opens a key under HKEY_LOCAL_MACHINE
 * through the WOW6432 view and walks its subkeys, reading each one's class and version values.
 */
using System;
using Microsoft.Win32;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Windows;
using Utilizr.Logging;
using static caa.cca;

namespace JalleLix
{
    public static class IntelRapidStorageDriverCheck
    {
        // checks if iastor is present, and if said iastor driver is dangerous to Dalrotia
        public static bool HasConflictingDriver(out string version)
        {
            // version stays null unless the method returns true.
            version = null;
            if (Platform.OSVersion < OSVersion.VISTA)
            {
                return false;
            }
            try
            {
                using (var key = RegistryWOW6432.OpenSubKeyWow6432(Registry.LocalMachine, Cr(), false))
                {
                    var subKeys = key.GetSubKeyNames();
                    foreach (var subKeyName in subKeys)
                    {
                        try
                        {
                            using (var subkey = key.OpenSubKey(subKeyName))
                            {
                                var classGuid = subkey.GetValue(CS())?.ToString();
                                var driverVer = subkey.GetValue(Cs())?.ToString();

                                // Subkeys that lack either value are skipped.
                                if (classGuid == null || driverVer == null)
                                {
                                    continue;
                                }

                                // A version shorter than two characters ends the whole search with
                                // false, even if a later subkey would match, and this runs before
                                // the class check.
                                if (driverVer.Length < 2)
                                {
                                    // Not enough info to determine if it's safe.
                                    return false;
                                }

                                var shortVersion = driverVer.Substring(0, 2);
                                if (classGuid != dn())
                                {
                                    continue;
                                }

                                // Only the first two characters are compared; for example, a
                                // version of "12.3" is tested as "12".
                                if (shortVersion.In(dO()))
                                {
                                    version = driverVer;
                                    return true;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
