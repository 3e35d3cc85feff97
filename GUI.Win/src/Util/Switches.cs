/*
 * Reads the command line once into static launch flags (in the static constructor) and into
 * per-instance custom-scan, webshield and installer values (in the private constructor behind the
 * Instance singleton). The Check methods then act on those flags, and several of them end the
 * process. CheckForAdmin and the uninstall worker report their result through the exit code.
 * CheckForRunningApp and CheckForWSCRenewal hand requests to an already running launch through the
 * Mutexes events and then exit. The update methods clean up or repair after an update, and data
 * that an event cannot carry is saved to stored switches before the event is set.
 */
using System;
using System.Linq;
using System.Web;
using Branding.Desktop;
using Engine.Win.ipc;
using Engine.Win.ipc.Applications;
using SharedDesktop;
using CyleRia.User;
using SystemToolsWindows.Applications;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.Geo;
using Utilizr.Logging;
using Utilizr.Util;
using Utilizr.Windows;

namespace GUI.Win.Util
{
    public class Switches : SwitchesBase
    {
        /// <summary>
        /// The lock ensures only one Switches is ever built even if first accesses race.
        /// Construction appends to the saved scan switches, so a second build would add the same
        /// paths twice.
        /// </summary>
        private static readonly object _instanceCreateLock = new object();
        private static Switches _instance;
        public static Switches Instance
        {
            get
            {
                lock (_instanceCreateLock)
                {
                    return _instance ??= new Switches();
                }
            }
        }

        /// <summary>
        /// Like the other static flags, this is assigned only in the static constructor, which runs
        /// before any instance is made, so every later read sees the value from launch.
        /// </summary>
        public static bool IsDebug { get; private set; }

        public static bool IsUninstallWorker { get; private set; }

        public static bool IsHidden { get; private set; }
        public static bool IsStartup { get; private set; }
        public static bool IsInstalled { get; private set; }
        public static bool WSCUpdate { get; private set; }
        public static bool WSCEnable { get; private set; }
        public static bool WSCDisable { get; private set; }
        public static bool WSCRenew { get; private set; }
        public static bool IsAdminCheck { get; private set; }
        public static bool IsPasswordExtension { get; private set; }
        public static bool IsPasswordExtensionVaultUnlock { get; private set; }
        public static bool IsPasswordExtensionVaultSetup { get; private set; }

        public string[] CustomScanFolders { get; private set; }
        public string[] CustomScanFiles { get; private set; }
        /// <summary>
        /// True when either the folder list or the file list was produced. Ignore lists, shallow
        /// and archive options on their own do not start a custom scan.
        /// </summary>
        public bool CustomScanRunAtStartUp { get { return CustomScanFolders != null || CustomScanFiles != null; } }
        public string[] CustomScanIgnoredFolders { get; private set; }
        public string[] CustomScanIgnoredFiles { get; private set; }
        public bool CustomScanIsShallowScan { get; private set; }
        public bool CustomScanIncludeArchives { get; private set; }

        public static bool IsUninstallConfirm { get; private set; }
        public static bool DoTrialUpgrade { get; private set; }
        public static bool IsPostUpdate { get; private set; }

        /// <summary>
        /// Set when the app is relaunched after a broken update has been repaired.
        /// </summary>
        public static bool IsPostRepairUpdate { get; private set; }

        /// <summary>
        /// When set, the broken update is repaired and the app is relaunched;
        /// no updating is performed.
        /// </summary>
        public static bool IsRepairBrokenUpdateWorker { get; private set; }

        /// <summary>
        /// Set when the app was launched through its browser protocol to add a site to the webshield whitelist.
        /// </summary>
        public bool IsBrowserProtocolWebShieldWhitelist { get; private set; }

        /// <summary>
        /// WebShield site to add to the whitelist.
        /// This info is read from the browser protocol argument, with the protocol prefix and any leading slashes removed.
        /// </summary>
        public string WebShieldWhitelisted { get; set; }

        /// <summary>
        /// Path of the installer
        /// </summary>
        public string InstallerPath { get; set; }

        /// <summary>
        /// Set when troubleshooting data should be generated.
        /// </summary>
        public static bool GenerateTroubleShootingData { get; private set; }

        static Switches()
        {
            // Each flag is true when its configured argument is found in args by In. Missing
            // arguments leave the flag false.
            string[] args = GetArgs();
            IsDebug = args.In(Config.Instance.ArgDebug);
            IsAdminCheck = args.In(Config.Instance.ArgAdminCheck);
            GenerateTroubleShootingData = args.In(Config.Instance.ArgTestLog);
            WSCEnable = args.In(Config.Instance.ArgWSC.Enable);
            WSCUpdate = args.In(Config.Instance.ArgWSC.Update);
            WSCRenew = args.In(Config.Instance.ArgWSC.Renew);
            // Since WSCDisable is fixed to false here, IsHidden below depends only on ArgHidden,
            // and CheckForRunningApp never sets the WSCDisable event.
            WSCDisable = false;
            // A vault-open argument also counts as a startup launch. That feeds the first-24-hours
            // hiding rule in CheckForRunningApp.
            IsStartup = args.In(Config.Instance.ArgStartUp) || args.In(Config.Instance.ArgPasswordExtVaultOpen);
            IsInstalled = args.In(Config.Instance.ArgInstalled);
            IsHidden = args.In(Config.Instance.ArgHidden) || WSCDisable;
            IsPostUpdate = args.In(Config.Instance.ArgPostUpdate);
            IsPostRepairUpdate = args.In(Config.Instance.ArgPostRepairUpdate);
            IsRepairBrokenUpdateWorker = args.In(Config.Instance.ArgRepairBrokenClient);
            IsUninstallWorker = args.In(Config.Instance.ArgUninstallWorker);
            IsUninstallConfirm = args.In(Config.Instance.ArgUninstallConfirm);
            DoTrialUpgrade = args.In(Config.Instance.ArgTrialUpgrade);
            IsPasswordExtension = args.In(Config.Instance.ArgPasswordExtension);
            IsPasswordExtensionVaultUnlock = args.In(Config.Instance.ArgPasswordExtVaultUnlock);
            IsPasswordExtensionVaultSetup = args.In(Config.Instance.ArgPasswordExtSetPassword);
        }

        private Switches() : base()
        {
            //read all the arguments first
            {
                // Arguments are read again here because these values are per instance rather than
                // static.
                var arguments = GetArgs();

                //a string that looks like: `smartscan:///--addwhitelist/https://www.youtube.com/%253Fappname%253Dbrowser/`
                //containing the required whitelist URL encoded to pass it through the browsers mess
                string webShieldArg = Config.Instance.BrandName.ToLowerInvariant() + Config.Instance.ArgWebShieldWhitelist;
                // Only the first argument starting with the brand-prefixed protocol switch is
                // used. When there is none, the value stays null and the flag stays false.
                var webShieldArgVal = arguments.FirstOrDefault(p => p.StartsWith(webShieldArg));
                IsBrowserProtocolWebShieldWhitelist = webShieldArgVal != null;
                // Replace removes every occurrence of the prefix, and TrimStart strips leading '/'
                // and '\'. For example, prefix followed by "//site/" becomes "site/".
                WebShieldWhitelisted = webShieldArgVal?.Replace(webShieldArg, String.Empty)?.TrimStart('/', '\\'); // replace the browser prefix and any left out `/` at the beginning

                CustomScanFolders = SplitCommanSeparatedArgValue(ExtractValueFromArg(Config.Instance.ArgCustomScanFolders, arguments));
                CustomScanIgnoredFolders = SplitCommanSeparatedArgValue(ExtractValueFromArg(Config.Instance.ArgCustomScanFoldersIgnore, arguments));
                CustomScanFiles = SplitCommanSeparatedArgValue(ExtractValueFromArg(Config.Instance.ArgCustomScanFiles, arguments));
                CustomScanIgnoredFiles = SplitCommanSeparatedArgValue(ExtractValueFromArg(Config.Instance.ArgCustomScanFilesIgnore, arguments));
                CustomScanIsShallowScan = arguments.In(Config.Instance.ArgCustomScanShallow);
                CustomScanIncludeArchives = arguments.In(Config.Instance.ArgCustomScanIncludeArchives);
                InstallerPath = ExtractValueFromArg(Config.Instance.ArgInstallerPath, arguments);
            }

            // This must run after the lists above are assigned, because it copies them into the
            // saved scan switches.
            ProcesssCustomScanSwitches();

            // IsDebug comes from the static constructor, which has already run by the time any
            // instance is constructed.
            if (IsDebug)
                Log.Level = LoggingLevel.DebugLevel;
        }

        /// <summary>
        /// When the admin-check argument is present, the process ends at once with exit code 0 if
        /// it runs elevated and 1 if not. Without the argument, this returns and startup continues.
        /// </summary>
        public static void CheckForAdmin()
        {
            if (IsAdminCheck)
            {
                if (Security.IsAdmin())
                    Environment.Exit(0);
                else
                    Environment.Exit(1);
            }
        }

        /// <summary>
        /// When the worker argument is present, this uninstalls the programs the applications
        /// service supplies over IPC. It reports the start, each item and the completion back to
        /// the service, then always exits with code 0 on success or 1 on failure.
        /// </summary>
        public static void CheckForUninstallWorker()
        {
            if (!IsUninstallWorker)
                return;

            var exitCode = 0;

            var task = IpcClients.Invoke<IApplicationsService>(apps =>
            {
                Exception uninstallError = null;
                try
                {
                    apps.Wrapper().SendUninstallWorkerStarting();

                    var uninstallHelper = new UninstallHelper(apps.Wrapper().GetProgramsToUninstall());
                    var sid = User.GetCurrentUserSIDString();
                    uninstallHelper.StartUninstalling(item => apps.Wrapper().SendItemStartingUninstall(item),
                                                      item => apps.Wrapper().SendItemUninstalled(item),
                                                      false, sid,
                                                      0);
                }
                catch (Exception ex)
                {
                    uninstallError = ex;
                    Log.Exception(ex, Log.Wrap());
                }
                finally
                {
                    //ensure the completing is sent cause we will go straight to Environment.Exit
                    apps.Wrapper().SendUninstallWorkerCompleting();

                    if (uninstallError != null)
                        throw uninstallError;
                }
            });

            //spit the error message into the client logs if there was an error.
            //in other words, we don't want to have an unhandled exception reported here
            //and we aren't really doing anything with it really
            try
            {
                task.EndExecute();
            }
            catch (Exception ex)
            {
                exitCode = 1;
                Log.Exception(UninstallHelper.LogCat, ex, Log.Wrap());
            }

            Environment.Exit(exitCode);
        }

        /// <summary>
        /// This is only for the renewal argument. An unexpired account exits at once with code 0.
        /// If another launch holds AppRunning, this asks it to show itself and renew, then exits.
        /// Otherwise this launch becomes the running one and leaves the renewal event pending for
        /// its own listener. Exceptions are logged and startup continues.
        /// </summary>
        public static void CheckForWSCRenewal()
        {
            if (!WSCRenew)
                return;
            try
            {
                if (!Account.Instance.IsExpired)
                    Environment.Exit(0);
                if (!Mutexes.AppRunning.SafeWaitOne(0))
                {
                    Mutexes.ShowApp.Set();
                    Mutexes.WSCRenew.Set();
                    Environment.Exit(0);
                }
                else
                    Mutexes.WSCRenew.Set();
            }
            catch (Exception ex)
            {
                Log.Exception(ex, Log.Wrap());
            }
        }

        public void CheckForRunningApp()
        {
            try
            {
                // These three requests are sent before the running-app test, so they are signalled
                // even when this launch turns out to be the first. A pending AutoReset event is
                // then picked up once this process listens.
                if (WSCUpdate) Mutexes.WSCUpdate.Set();
                if (WSCEnable) Mutexes.WSCEnable.Set();
                if (WSCDisable && Security.IsAdmin()) Mutexes.WSCDisable.Set();
            }
            catch (Exception ex)
            {
                Log.Exception(ex, Log.Wrap());
            }

            try
            {
                //only kill thread if another instance of gui is running
                if (!Mutexes.AppRunning.SafeWaitOne(0))
                {
                    if (CustomScanRunAtStartUp)
                    {
                        try { Mutexes.CustomScan.Set(); }
                        catch (Exception ex) { Log.Exception(ex, Log.Wrap()); }
                    }
                    if (IsPasswordExtension)
                    {
                        try
                        {
                            Mutexes.PwdVaultServer.Set();
                        }
                        catch (Exception ex) { Log.Exception(ex, Log.Wrap()); }
                    }
                    if (IsPasswordExtensionVaultUnlock || IsPasswordExtensionVaultSetup)
                    {
                        try
                        {
                            Mutexes.PwdVaultView.Set();
                        }
                        catch (Exception ex) { Log.Exception(ex, Log.Wrap()); }
                    }

                    if (IsBrowserProtocolWebShieldWhitelist)
                    {
                        // The event cannot carry the URL, so it is saved to the webshield stored
                        // switches before the event is set. The running launch can then find it
                        // when it reacts.
                        WebshieldStoredSwitches.Instance.WebShieldWhitelisted = WebShieldWhitelisted;
                        try
                        {
                            WebshieldStoredSwitches.SaveInstance();
                            Mutexes.WebShieldWhitelist.Set();
                        }
                        catch (Exception ex) { Log.Exception(ex, Log.Wrap()); }
                    }

                    if (GenerateTroubleShootingData)
                    {
                        try
                        {
                            Mutexes.GenerateTroubleshootingData.Set();
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(ex, Log.Wrap());
                        }
                    }

                    // Example: IsHidden with no vault or scan arguments makes residencyHidden true
                    // and extendedVaultOrScanResidency false, so showMainView is false and no
                    // ShowApp is sent. Vault unlock or setup forces showMainView to true even on a
                    // hidden launch.
                    bool freeScanEvaluationDuringFirst24hours = IsStartup && Account.Instance.IsFreeScanEvaluationOrTrialEvaluationFirst24Hours;
                    bool residencyHidden = IsHidden || freeScanEvaluationDuringFirst24hours;
                    bool extendedVaultOrScanResidency = IsPasswordExtensionVaultUnlock || IsPasswordExtensionVaultSetup || CustomScanRunAtStartUp;
                    bool showMainView = !residencyHidden || extendedVaultOrScanResidency;

                    if (showMainView)
                    {
                        try
                        { 
                            if (!CustomScanRunAtStartUp) //no need to open the app, resident will open when the scan has finished
                                Mutexes.ShowApp.Set();
                        }
                        catch (Exception ex) { Log.Exception(ex, Log.Wrap()); }
                    }

                    // The process is ended only when another launch holds AppRunning. Otherwise
                    // the method returns and this launch keeps running as the primary one.
                    Log.Info("Quiting instance");
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, Log.Wrap());
            }
        }

        /// <summary>
        /// Appends the launch's custom-scan paths to the stored scan switches while holding their
        /// global mutex, reloading first and saving last. Launches that run together therefore do
        /// not overwrite each other's entries. Paths accumulate, while the archive and shallow
        /// options are replaced by this launch's values.
        /// </summary>
        private void ProcesssCustomScanSwitches()
        {
            if (CustomScanRunAtStartUp)
            {
                //Make sure no Scan Switches are coming via StoredSwitches.
                ScanStoredSwitches.GlobalMutex.ExecuteSynchronized(new System.Action(() =>
                {
                    //Load instance in case any other components of the app or another instance is accessing it.
                    ScanStoredSwitches.ReloadInstance();

                    if (CustomScanFiles != null)
                        ScanStoredSwitches.Instance.CustomScanFiles.AddRange(CustomScanFiles);

                    if (CustomScanFolders != null)
                        ScanStoredSwitches.Instance.CustomScanFolders.AddRange(CustomScanFolders);

                    if (CustomScanIgnoredFiles != null)
                        ScanStoredSwitches.Instance.CustomScanIgnoredFiles.AddRange(CustomScanIgnoredFiles);

                    if (CustomScanIgnoredFolders != null)
                        ScanStoredSwitches.Instance.CustomScanIgnoredFolders.AddRange(CustomScanIgnoredFolders);

                    ScanStoredSwitches.Instance.CustomScanIncludeArchives = CustomScanIncludeArchives;
                    ScanStoredSwitches.Instance.CustomScanIsShallowScan = CustomScanIsShallowScan;

                    ScanStoredSwitches.SaveInstance();
                }));
            }
        }

        /// <summary>
        /// Removes downloaded update files from the update working directory, but only on a launch
        /// that follows an update or a repaired update.
        /// </summary>
        public void CheckDeletePostUpdateFiles()
        {
            if (!(IsPostUpdate || IsPostRepairUpdate))
                return;
            Engine.Win.Update.WinUpdateHandler.RemoveUpdateFiles(Updates.Instance.WorkingDirectory);
        }

        /// <summary>
        /// After repairing, this relaunches with the post-repair argument. The next run therefore
        /// has IsPostRepairUpdate set and CheckDeletePostUpdateFiles removes the update files.
        /// forceRepair lets a caller repair without the worker argument.
        /// </summary>
        public void CheckRepairBrokenUpdate(bool forceRepair = false)
        {
            if (!IsRepairBrokenUpdateWorker && !forceRepair)
                return;
            Engine.Win.Update.WinUpdateHandler.Repair();
            ProcessHelper.Relaunch(args: new string[] { Config.Instance.ArgPostRepairUpdate });
        }
    }
}
