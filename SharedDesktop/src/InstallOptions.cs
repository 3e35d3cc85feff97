using System.IO;
using Utilizr;
using Utilizr.Info;

namespace SharedDesktop
{
    /// <summary>
    /// How the installer set the program up, kept as JSON in the data folder: the first view, an anonymous account, an
    /// OEM install, and the evaluation trial to ask for when the account is made.
    /// </summary>
    public class InstallOptions : Loadable<InstallOptions>
    {
        public bool LoginIsInitialView { get; set; }

        /// <summary>
        /// Whether the account is made without the user's details; cleared when that fails.
        /// </summary>
        public bool AnonymousLogin { get; set; }

        public bool ShowAnonymousLogin => AnonymousLogin;

        public bool OEM { get; set; }

        /// <summary>
        /// Set for test installs: the realtime-protection notifications are not shown.
        /// </summary>
        public bool NotifyTestMode { get; set; }

        /// <summary>
        /// Days of evaluation trial to ask for with a new account; 0 asks for none.
        /// </summary>
        public int RequestTrialLength { get; set; }

        public TrialUpgradeOptions TrialOptions { get; set; } = new TrialUpgradeOptions();

        public bool ShouldRequestTrial() => RequestTrialLength > 0;

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "InstallOptions.json");
        }

        /// <summary>
        /// When the offer to upgrade to the trial automatically may be shown.
        /// </summary>
        public class TrialUpgradeOptions
        {
            public bool DisableAutoTrialUpgrade { get; set; }
            public bool NoAutoDelay { get; set; }
            public bool NoDelay { get; set; }
        }
    }
}
