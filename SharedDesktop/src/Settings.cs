using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharedDesktop.Model;
using Utilizr;
using Utilizr.Info;
using Utilizr.VPN;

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
        public bool ShowFeatureReminders { get; set; } = true;
        public bool OnDemandScanStartedFinishedNotifcation { get; set; } = true;
        public bool PwdVaultAutoLockNotifcation { get; set; } = true;
        public bool VpnUnsecureWifiConnectionNotifcation { get; set; } = true;

        /// <summary>
        /// Game mode holds back popups while a program runs full screen.
        /// </summary>
        public bool EnableGameMode { get; set; } = true;

        /// <summary>
        /// What closing the main window does, and whether it is done without asking.
        /// </summary>
        public ClientWindowClosingAction ClientWindowClosingBehaviour { get; set; } = ClientWindowClosingAction.Hide;
        public bool ClientWindowClosingDoNotShowAgain { get; set; }

        /// <summary>
        /// Whether realtime protection asks the cloud about files (the APC check); that turning realtime on was counted
        /// once with the account API.
        /// </summary>
        public bool OnAccessScanCloudFiles { get; set; } = true;
        public bool RealtimeEnabledStatSent { get; set; }

        /// <summary>
        /// The auto-lock times the vault settings offer, and what the browser extension does with unsaved changes when
        /// the vault locks.
        /// </summary>
        public List<long> PwdVaultAutoLockOptionsMilliseconds { get; set; } = new List<long> { 60 * 1000, 5 * 60 * 1000, 15 * 60 * 1000, 60 * 60 * 1000, 4 * 60 * 60 * 1000 };
        public AutoLockUnsavedAction PwdVaultAutoLockUnsavedChangesAction { get; set; } = AutoLockUnsavedAction.Autoclick;

        /// <summary>
        /// The VPN: the connection kind and OpenVPN's protocol and port, the killswitch's mode, the servers marked as
        /// favourites (their ids) and whether it connects by itself on an unsecured wireless network.
        /// </summary>
        public ConnectionType VpnConnectionType { get; set; } = ConnectionType.Ikev2;
        public OpenVpnProtocol OpenVpnProtocol { get; set; } = OpenVpnProtocol.Udp;
        public int OpenVpnPort { get; set; } = 1194;
        public KillswitchMode KillswitchMode { get; set; } = KillswitchMode.Manual;
        public List<string> FavouriteServers { get; set; } = new List<string>();
        public bool EnableVpnAutoConnectOnUnsecuredWifi { get; set; }

        /// <summary>
        /// The web shield's blocking of low-trust and crypto-mining sites, and how often (in milliseconds) its offline
        /// definitions are updated, with the choices offered.
        /// </summary>
        public bool WebshieldBlockLowTrust { get; set; } = true;
        public bool WebshieldBlockCrypto { get; set; } = true;
        public long WebshieldDefintionsUpdateFrequency { get; set; } = 4 * 60 * 60 * 1000;
        public List<long> WebshieldDefintionsUpdateFrequencies { get; set; } = new List<long> { 60 * 60 * 1000, 4 * 60 * 60 * 1000, 12 * 60 * 60 * 1000, 24 * 60 * 60 * 1000 };

        /// <summary>
        /// The update channel the program takes its updates from.
        /// </summary>
        public string ReleaseStream { get; set; } = "stable";

        /// <summary>
        /// The files and folders the duplicate finder leaves out.
        /// </summary>
        public List<string> ExcludedDuplicateFiles { get; set; } = new List<string>();
        public List<string> ExcludedDuplicateFolders { get; set; } = new List<string>();

        public IEnumerable<string> GetExcludedDuplicateFiles() => ExcludedDuplicateFiles.ToList();

        public IEnumerable<string> GetExcludedDuplicateFolders() => ExcludedDuplicateFolders.ToList();

        public void SetExcludedDuplicateFiles(IEnumerable<string> files) => ExcludedDuplicateFiles = files.Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        public void SetExcludedDuplicateFolders(IEnumerable<string> folders) => ExcludedDuplicateFolders = folders.Distinct(StringComparer.OrdinalIgnoreCase).ToList();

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
