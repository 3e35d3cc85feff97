using System.Collections.Generic;
using System.IO;
using Utilizr;
using Utilizr.Info;
using Utilizr.Threading;

namespace SharedDesktop
{
    /// <summary>
    /// A custom scan asked for on the command line, kept as JSON in the data folder so that the running copy of the
    /// GUI can take up what a second copy was started with. Copies change it only while holding GlobalMutex.
    /// </summary>
    public class ScanStoredSwitches : Loadable<ScanStoredSwitches>
    {
        public static GlobalMutex GlobalMutex { get; } = GlobalMutex.New(false, "Global$" + AppInfo.AppName + "$scan.switches");

        public List<string> CustomScanFolders { get; set; } = new List<string>();
        public List<string> CustomScanFiles { get; set; } = new List<string>();
        public List<string> CustomScanIgnoredFolders { get; set; } = new List<string>();
        public List<string> CustomScanIgnoredFiles { get; set; } = new List<string>();
        public bool CustomScanIsShallowScan { get; set; }
        public bool CustomScanIncludeArchives { get; set; }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "ScanStoredSwitches.json");
        }
    }
}
