using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branding.Desktop;
using CyleRia.Api;
using CyleRia.Api.Requests;
using SharedDesktop;
using Utilizr;
using Utilizr.Info;
using Utilizr.Logging;

namespace Engine.Win.ipc.SSApp
{
    /// <summary>
    /// Looks for newer versions of the program, when asked and on a timer. Installing one is the updater's job, which
    /// this build lacks: a client hears UpdateFound and nothing further.
    /// </summary>
    public class SSAppService : DuplexService<ISSAppServiceCallbacks>, ISSAppService
    {
        /// <summary>
        /// The browsers' native-messaging manifests of the password extension host, installed beside the program.
        /// </summary>
        public static string ChromeManifest => Path.Combine(AppInfo.AppDirectory, "chrome_manifest.json");
        public static string FirefoxManifest => Path.Combine(AppInfo.AppDirectory, "firefox_manifest.json");
        public static string EdgeManifest => Path.Combine(AppInfo.AppDirectory, "edge_manifest.json");

        private readonly Timer _updateTimer;

        public SSAppService()
        {
            _updateTimer = new Timer(state => CheckForUpdates(nameof(_updateTimer), false, false).Wait());
            InvalidateUpdateTimerInterval();
        }

        /// <summary>
        /// Takes up the check interval saved in Updates (a tester may have changed it), starting a new interval now.
        /// </summary>
        public void InvalidateUpdateTimerInterval()
        {
            Loadable<Updates>.ReloadInstance();
            var interval = TimeSpan.FromMinutes(Loadable<Updates>.Instance.CheckIntervalMinutes);
            _updateTimer.Change(interval, interval);
        }

        /// <summary>
        /// A repair asks for the version on offer even when it is not newer, and is recorded in Updates.
        /// </summary>
        public async Task CheckForUpdates(string reason, bool isUserAction, bool isRepair)
        {
            Log.Info(LogCat, $"Checking for updates ({reason}, user: {isUserAction}, repair: {isRepair})");
            try
            {
                var current = new Version(Engine.Win.SSApp.VERSION_STRING);
                var client = new APIClient(Loadable<Config>.Instance.ApiServiceUrl, current, anonymousRequestsOnly: true);
                var offered = client.ExecuteRequest(new GetVersionRequest()).Result?.versions?
                    .Select(v => new Version(v.version)).OrderByDescending(v => v).FirstOrDefault();
                if (isRepair)
                {
                    Loadable<Updates>.Instance.LastRepairUpdateUtc = DateTime.UtcNow;
                    Loadable<Updates>.Instance.Save(nameof(CheckForUpdates));
                }
                if (offered != null && (offered > current || isRepair))
                    InvokeAll(c => c.OnUpdateFound(isUserAction));
                else
                    InvokeAll(c => c.OnNoUpdateRequired(isUserAction));
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
                InvokeAll(c => c.OnUpdateFailed(isUserAction, ex.Message));
            }
        }
    }
}
