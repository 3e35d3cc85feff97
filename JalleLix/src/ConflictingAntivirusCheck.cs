/*
 * Detects other antivirus products by reading uninstall entries under HKLM. A fixed table maps
 * each product to an uninstall subkey name and a text fragment expected in that entry's display
 * name. HasDalrotiaInstall probes two specific entries. The two public list methods enumerate
 * every subkey in the 32-bit registry view, plus the 64-bit view on 64-bit Windows, and fill one
 * dictionary keyed by product, so a product found in both views is counted once. Failures are
 * logged and returned as false, null or the exception message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;
using Utilizr.Logging;

namespace JalleLix
{
    [DebuggerDisplay("Subkey={Subkey}, PartialDisplayName={PartialDisplayName}")]
    public struct KnownAvRegInfo
    {
        /// <summary>
        /// Subkey is compared with uninstall subkey names ignoring case. PartialDisplayName must
        /// occur, ignoring case, within the entry's display name.
        /// </summary>
        public string Subkey { get; }
        public string PartialDisplayName { get; }

        public KnownAvRegInfo(string uninstallSubkey, string partialDisplayName)
        {
            this.Subkey = uninstallSubkey;
            this.PartialDisplayName = partialDisplayName;
        }
    }

    public static class ConflictingAntivirusCheck
    {
        private const string UninstallKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

        /// <summary>
        /// Some products share a name fragment (the three GData entries and the three K7 entries),
        /// so only their subkeys tell them apart. No entry may use the enum's zero value, because
        /// the scan treats zero as "no match".
        /// </summary>
        private static readonly Dictionary<ConflictingAntivirus, KnownAvRegInfo> KnownAvKeys = new Dictionary
            <ConflictingAntivirus, KnownAvRegInfo>
        {
            { ConflictingAntivirus.Avast, new KnownAvRegInfo(caa.cca.Cv(), caa.cca.CW()) },
            { ConflictingAntivirus.Dalrotia, new KnownAvRegInfo(caa.cca.Cw(), caa.cca.CX()) },
            { ConflictingAntivirus.DalrotiaSecurity, new KnownAvRegInfo(caa.cca.Cx(), caa.cca.CY()) },
            { ConflictingAntivirus.Avg, new KnownAvRegInfo(caa.cca.Cy(), caa.cca.CZ()) },
            { ConflictingAntivirus.BitDefender, new KnownAvRegInfo(caa.cca.Cz(), caa.cca.cA()) },
            { ConflictingAntivirus.BullGuard, new KnownAvRegInfo(caa.cca.ca(), caa.cca.cB()) },
            { ConflictingAntivirus.Eset, new KnownAvRegInfo(caa.cca.cb(), caa.cca.cC()) },
            { ConflictingAntivirus.FSecure, new KnownAvRegInfo(caa.cca.cc(), caa.cca.cD()) },
            { ConflictingAntivirus.GDataAntivirus, new KnownAvRegInfo(caa.cca.cd(), caa.cca.cE()) },
            { ConflictingAntivirus.GDataInternetSecurity, new KnownAvRegInfo(caa.cca.ce(), caa.cca.cE()) },
            { ConflictingAntivirus.GDataTotalSecurity, new KnownAvRegInfo(caa.cca.cF(), caa.cca.cE()) },
            { ConflictingAntivirus.K7Antivirus, new KnownAvRegInfo(caa.cca.cf(), caa.cca.cG()) },
            { ConflictingAntivirus.K7Total, new KnownAvRegInfo(caa.cca.cg(), caa.cca.cG()) },
            { ConflictingAntivirus.K7Ultimate, new KnownAvRegInfo(caa.cca.cH(), caa.cca.cG()) },
            { ConflictingAntivirus.Kaspersky, new KnownAvRegInfo(caa.cca.ch(), caa.cca.cI()) },
            { ConflictingAntivirus.Mcafee, new KnownAvRegInfo(caa.cca.ci(), caa.cca.cJ()) },
            { ConflictingAntivirus.MalwareBytes, new KnownAvRegInfo(caa.cca.cj(), caa.cca.cK()) },
            { ConflictingAntivirus.NortonSecurity, new KnownAvRegInfo(caa.cca.ck(), caa.cca.cL()) },
            { ConflictingAntivirus.Panda, new KnownAvRegInfo(caa.cca.cl(), caa.cca.cM()) },
            { ConflictingAntivirus.Sophos, new KnownAvRegInfo(caa.cca.cm(), caa.cca.cN()) },
            { ConflictingAntivirus.TrendMicro, new KnownAvRegInfo(caa.cca.cn(), caa.cca.cO()) },
            { ConflictingAntivirus.Vipre, new KnownAvRegInfo(caa.cca.co(), caa.cca.cP()) },
            { ConflictingAntivirus.TotalDefense, new KnownAvRegInfo(caa.cca.cp(), caa.cca.cQ()) },
            { ConflictingAntivirus.Webroot, new KnownAvRegInfo(caa.cca.cq(), caa.cca.cR()) },
        };

        /// <summary>
        /// Checks the 32-bit view for both products, then the 64-bit view only on a 64-bit OS. The
        /// first match returns true and sets version; whenever the result is false, version is
        /// null.
        /// </summary>
        public static bool HasDalrotiaInstall(out string version)
        {
            version = null;

            try
            {
                //32-bit
                if(HasInstall(true, ConflictingAntivirus.Dalrotia, out version))
                    return true;

                //32-bit
                if (HasInstall(true, ConflictingAntivirus.DalrotiaSecurity, out version))
                    return true;

                //64-bit
                if(!Utilizr.Info.Platform.Is64BitOS)
                    return false;

                //64-bit
                if(HasInstall(false, ConflictingAntivirus.Dalrotia, out version))
                    return true;

                return HasInstall(false, ConflictingAntivirus.DalrotiaSecurity, out version);
            }
            catch(Exception ex)
            {
                Log.Exception(ex);
            }

            return false;
        }

        /// <summary>
        /// Opens HKLM in the requested view and reads two values from the product's uninstall
        /// subkey. Both values must exist and the display name must contain the fragment. Throws
        /// from a missing uninstall key or a product not in the table are caught and logged, giving
        /// false.
        /// </summary>
        private static bool HasInstall(bool is32BitView, ConflictingAntivirus av, out string version)
        {
            version = null;

            try
            {
                var view = is32BitView ? RegistryView.Registry32 : RegistryView.Registry64;

                using(var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using(var uninstallKey = baseKey.OpenSubKey(caa.cca.Cr()))
                {
                    var pair = KnownAvKeys[av];
                    var subkey = uninstallKey.OpenSubKey(pair.Subkey);
                    string displayName = subkey?.GetValue(caa.cca.CS())?.ToString();
                    string ver = subkey?.GetValue(caa.cca.Cs())?.ToString();

                    if(displayName == null || ver == null)
                        return false;

                    if(!displayName.Contains(pair.PartialDisplayName, StringComparison.OrdinalIgnoreCase))
                        return false;

                    Log.Info(caa.cca.CT(), string.Format(caa.cca.Ct(), av, displayName, ver));
                    version = ver;
                    return true;
                }
            }
            catch(Exception ex)
            {
                Log.Exception(ex);
            }

            return false;
        }


        /// <summary>
        /// Returns null if the registry scan throws, not an empty list, so callers must check for
        /// null.
        /// </summary>
        public static List<ConflictingAntivirus> GetInstalledKnownAvList()
        {
            try
            {
                var results = new Dictionary<ConflictingAntivirus, string>();
                GetInstalledKnownAVs(true, results);

                if(Utilizr.Info.Platform.Is64BitOS)
                    GetInstalledKnownAVs(false, results);

                return results.Keys.ToList();

            }
            catch(Exception ex)
            {
                Log.Exception(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the joined product descriptions, a fixed fallback string when none are found, or
        /// the exception message on failure. All three are plain strings.
        /// </summary>
        public static string GetInstalledKnownAVs()
        {
            var results = new Dictionary<ConflictingAntivirus, string>();

            try
            {
                GetInstalledKnownAVs(true, results);
                if(Utilizr.Info.Platform.Is64BitOS)
                    GetInstalledKnownAVs(false, results);
            }
            catch(Exception ex)
            {
                Log.Exception(ex);
                return ex.Message;
            }

            if(results.Any())
                return string.Join(caa.cca.CU(), results.Select(p => p.Value));

            return caa.cca.Cu();
        }

        private static void GetInstalledKnownAVs(bool is32BitView, Dictionary<ConflictingAntivirus, string> results)
        {
            var view = is32BitView ? RegistryView.Registry32 : RegistryView.Registry64;

            using(var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            using(var uninstallKey = baseKey.OpenSubKey(caa.cca.Cr()))
            {
                foreach(string subKey in uninstallKey.GetSubKeyNames())
                {
                    // FirstOrDefault yields a default pair when nothing matches, and its Key is
                    // the enum's zero value; the check on the next line relies on that to skip
                    // unknown subkeys.
                    var matchingAv = KnownAvKeys.FirstOrDefault(p => p.Value.Subkey.Equals(subKey, StringComparison.OrdinalIgnoreCase));

                    if(matchingAv.Key == 0)
                        continue;

                    // Opens the subkey using the table's spelling, which works because registry
                    // key names are case-insensitive.
                    var subkey = uninstallKey.OpenSubKey(matchingAv.Value.Subkey);
                    string displayName = subkey?.GetValue(caa.cca.CS())?.ToString();
                    string ver = subkey?.GetValue(caa.cca.Cs())?.ToString();

                    if(displayName == null || ver == null)
                        continue;

                    if(!displayName.Contains(matchingAv.Value.PartialDisplayName, StringComparison.OrdinalIgnoreCase))
                        continue;

                    // The indexer overwrites, so when a product appears in both views the 64-bit
                    // entry replaces the 32-bit one.
                    results[matchingAv.Key] = string.Format(caa.cca.CV(), matchingAv.Key, ver, displayName);
                }
            }
        }
    }
}
