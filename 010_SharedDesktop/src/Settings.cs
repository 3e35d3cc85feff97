using System;
using System.IO;
using Utilizr;
using Utilizr.Info;

namespace SharedDesktop
{
    /// <summary>
    /// The desktop program's own settings, shared by the GUI and the service and kept as JSON in the data folder.
    /// </summary>
    public class Settings : Loadable<Settings>
    {
        public bool EnableVerboseLogging { get; set; }

        /// <summary>
        /// Whether on-demand scans ask the cloud for a second opinion on files.
        /// </summary>
        public bool OnDemandScanCloudFiles { get; set; }

        public WebshieldUserMode WebshieldUserMode { get; set; }

        /// <summary>
        /// Whether realtime protection looks into archives.
        /// </summary>
        public bool OnAccessScannerScanArchives { get; set; }

        /// <summary>
        /// How long the password vault stays unlocked without use; zero or less keeps it unlocked.
        /// </summary>
        public long PwdVaultAutoLockMilliseconds { get; set; } = 15 * 60 * 1000;

        /// <summary>
        /// Silent mode holds back every notification; the others switch one kind of notification on or off.
        /// </summary>
        public bool EnableSilentMode { get; set; }
        public bool ShowMarketingMessages { get; set; } = true;
        public bool ShowAntivirusMessages { get; set; } = true;
        public bool ShowVpnMessages { get; set; } = true;
        public bool ShowWebShieldAlerts { get; set; } = true;
        public bool ShowGamingModeNotifications { get; set; } = true;
        public bool ShowUsbDriveScanRequestNotifications { get; set; } = true;

        /// <summary>
        /// The scheduled scan: how often it comes due, which scan it is, and when it last came due (UTC), which the
        /// schedule counts from.
        /// </summary>
        public ScheduledScanInterval ScheduledScanInterval { get; set; } = ScheduledScanInterval.Never;
        public ScheduledScanType ScheduledScanType { get; set; }
        public DateTime ScheduledScanLastDueUtc { get; set; }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "Settings.json");
        }
    }
}
