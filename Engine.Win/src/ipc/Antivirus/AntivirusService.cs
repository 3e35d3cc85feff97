using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyleRia.User;
using Dalrotia.SavapiNET;
using Engine.Win.ipc.ProtectedProcess;
using EvdeVik;
using JalleLix;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.Logging;

namespace Engine.Win.ipc.Antivirus
{
    /// <summary>
    /// The antivirus for the clients: JalleLix's engine host over Dalrotia.SavapiNET's engine, realtime protection through the engine's
    /// on-access part, JalleLix's settings, exclusions and quarantine. The file-system driver that brings the on-access part
    /// its files is a device: DriverState keeps whether it is installed, and its stand-in in the engine stand-in watches
    /// the user's folders while on-access scanning is started.
    /// </summary>
    public class AntivirusService : DuplexService<IAntivirusServiceCallbacks>, IAntivirusService
    {
        private readonly object _lock = new object();
        private readonly List<Scanner> _onAccessScanners = new List<Scanner>();
        private JalleLix.Antivirus _antivirus;
        private OnDemandScanManager _scans;
        /// <summary>
        /// Held while realtime protection is on, so that the engine keeps running.
        /// </summary>
        private Scanner _realtime;
        private bool _onAccessArchives = Loadable<SharedDesktop.Settings>.Instance.OnAccessScannerScanArchives;
        /// <summary>
        /// Whether realtime protection lets the engine ask the cloud about files; when off, the on-access scanners answer
        /// the engine's cloud check at once, so it carries on without cloud analysis.
        /// </summary>
        private bool _onAccessApc = Loadable<SharedDesktop.Settings>.Instance.OnAccessScanCloudFiles;
        /// <summary>
        /// Which of the realtime scanner's clean results the clients hear of.
        /// </summary>
        private NotificationFilter _scanCompleteNotifyFilter;
        /// <summary>
        /// Infected files realtime protection left in place (report only), counted for Security Center while they stay.
        /// </summary>
        private readonly HashSet<string> _realtimeThreats = new HashSet<string>();
        /// <summary>
        /// What each on-demand scan found, until the finds are dealt with.
        /// </summary>
        private readonly Dictionary<Guid, List<ScanItemFoundArgs>> _found = new Dictionary<Guid, List<ScanItemFoundArgs>>();

        public AntivirusService()
        {
            Quarantine.QuarantinePathEvent updated = path => InvokeAll(c => c.OnQuarantineUpdated());
            Quarantine.Instance.ItemAdded += updated;
            Quarantine.Instance.ItemRestored += updated;
            Quarantine.Instance.ItemDeleted += updated;
            Savapi.OnAccessScannerInitCallback += (s, e) =>
            {
                e.scanner.Options.ScanArchive = _onAccessArchives;
                e.scanner.OnAccessFileResult += OnAccessFileResult;
                e.scanner.OnApcScan += OnAccessApcScan;
                lock (_onAccessScanners)
                    _onAccessScanners.Add(e.scanner);
            };
            Savapi.OnAccessScannerUninitCallback += (s, e) =>
            {
                e.scanner.OnAccessFileResult -= OnAccessFileResult;
                e.scanner.OnApcScan -= OnAccessApcScan;
                lock (_onAccessScanners)
                    _onAccessScanners.Remove(e.scanner);
            };
            Savapi.OnLoggerMessage += (s, e) => Log.Info("engine", e.LogMessage);
            SetEngineLogLevel(Loadable<SharedDesktop.Settings>.Instance.EnableVerboseLogging);
        }

        public async Task InitializeAntivirusSDK(InitAvSdkInfo info)
        {
            lock (_lock)
            {
                if (_antivirus == null)
                {
                    var account = Loadable<Account>.Instance;
                    var details = Loadable<Details>.Instance;
                    var userInfo = new ApcHelperUserInfo { ApcMax = account.ApcMax, Paid = account.IsPaid, PlanName = account.PlanName, Email = details.EmailAddress, UserId = details.Id, Version = Engine.Win.SSApp.VERSION_STRING };
                    _antivirus = new JalleLix.Antivirus(DalrotiaSDK.PRODUCT_ID, userInfo, DalrotiaSDK.RemediationKeyPath) { LimitedApcScans = !account.ApcMax, ApcAction = data => InvokeAll(c => c.OnApcAction(data)) };
                    _scans = new OnDemandScanManager(_antivirus, Engine.Win.SSApp.VERSION_STRING);
                    _scans.ScannerProgress += (s, e) => InvokeAll(c => c.OnScannerProgress(e));
                    _scans.ScannerFoundItem += OnScannerFoundItem;
                    DalrotiaSDK.IsInitialised = true;
                }
            }
            if (info.EnableRealtime)
                await EnableRealtimeScanner(info.HideRealtimeTrayNotification, true, false);
        }

        /// <summary>
        /// The driver comes with the program: installing it records that this version's is installed.
        /// </summary>
        public async Task ReloadAntivirusSDKWithDriverInstall()
        {
            var driver = Loadable<DriverState>.Instance;
            driver.OnAccessDriverInstalled = true;
            driver.DriverVersion = Engine.Win.SSApp.VERSION_STRING;
            driver.Save(nameof(ReloadAntivirusSDKWithDriverInstall));
            await InitializeAntivirusSDK(new InitAvSdkInfo());
        }

        /// <summary>
        /// Pausing and turning off are one state here, so unpause changes nothing; no driver is found malicious.
        /// </summary>
        public async Task<AvOperationResult> EnableRealtimeScanner(bool silent, bool unpause, bool showMaliciousDriverError)
        {
            if (!Loadable<DriverState>.Instance.OnAccessDriverInstalled)
                return new AvOperationResult { ErrorFlags = AvOperationError.AV_REALTIME_ACTIVATION_FAIL_DRIVER_NOT_RUNNING };
            lock (_lock)
            {
                if (_realtime == null)
                {
                    var engine = Sdk().CreateScanner();
                    try
                    {
                        try
                        {
                            Savapi.OnAccessCreateScanners();
                        }
                        catch (SavapiException ex) when (ex.Code == Status.OAInstancesCreated)
                        {
                            // still there from before a pause, while a scan kept the engine running
                        }
                        ApplyOnAccessSettings();
                        Savapi.OnAccessStartScan();
                        _realtime = engine;
                    }
                    catch (SavapiException ex)
                    {
                        Log.Exception(LogCat, ex, "Realtime protection failed to start");
                        engine.Dispose();
                        return new AvOperationResult { ErrorFlags = AvOperationError.AV_REALTIME_ACTIVATION_FAIL_DRIVER_BROKEN };
                    }
                }
            }
            Broadcast(true, silent);
            return new AvOperationResult { Successful = true };
        }

        /// <summary>
        /// Releasing the engine stops it when no scan holds it.
        /// </summary>
        public async Task<AvOperationResult> PauseRealtimeScanner(bool silent, bool forUpdate, bool showMaliciousDriverError)
        {
            lock (_lock)
            {
                if (_realtime != null)
                {
                    try
                    {
                        Savapi.OnAccessStopScan();
                    }
                    catch (SavapiException ex)
                    {
                        Log.Exception(LogCat, ex, "Realtime protection failed to stop");
                    }
                    _realtime.Dispose();
                    _realtime = null;
                }
            }
            Broadcast(false, silent);
            return new AvOperationResult { Successful = true };
        }

        public async Task<bool> IsRealtimeEnabled()
        {
            lock (_lock)
                return _realtime != null;
        }

        public async Task<bool> GetAutostartRealtimeScanner() => AntivirusConfig.Instance.OnAccessAutostart;

        public async Task<AvOperationResult> SetAutostartRealtimeScanner(bool enabled)
        {
            AntivirusConfig.Instance.OnAccessAutostart = enabled;
            AntivirusConfig.SaveInstance();
            return new AvOperationResult { Successful = true };
        }

        /// <summary>
        /// The engine's on-access part has no cloud option to set: the on-access scanners answer its cloud check.
        /// </summary>
        public async Task<AvOperationResult> SetOnAccessApcEnabled(bool enabled)
        {
            _onAccessApc = enabled;
            KeepSetting(s => s.OnAccessScanCloudFiles = enabled);
            return new AvOperationResult { Successful = true };
        }

        private void OnAccessApcScan(object sender, ApcScanEventArgs e)
        {
            if (!_onAccessApc)
                e.ApcScanResult = ApcScanResult.Success;
        }

        public async Task<AvOperationResult> SetOnAccessScanArchives(bool enabled)
        {
            lock (_onAccessScanners)
            {
                _onAccessArchives = enabled;
                _onAccessScanners.ForEach(s => s.Options.ScanArchive = enabled);
            }
            KeepSetting(s => s.OnAccessScannerScanArchives = enabled);
            return new AvOperationResult { Successful = true };
        }

        public async Task<AvOperationResult> SetVerboseLoggingEnabled(bool enabled)
        {
            SetEngineLogLevel(enabled);
            KeepSetting(s => s.EnableVerboseLogging = enabled);
            return new AvOperationResult { Successful = true };
        }

        public async Task<ScanFileExtensionSelection> GetOnAccessFileExtensionSelection() => Filter.GetOnAccessFileExtensionSelection();

        public async Task<bool> SetOnAccessFileExtensionSelection(ScanFileExtensionSelection selection) => Applied(Filter.SetOnAccessFileExtensionSelection(selection));

        public async Task<JDIScanAction> GetOnAccessDefaultDetectedAction() => AntivirusConfig.Instance.OnAccessDefaultDetectedAction;

        public async Task<bool> SetOnAccessDefaultDetectedAction(JDIScanAction action)
        {
            AntivirusConfig.Instance.OnAccessDefaultDetectedAction = action;
            AntivirusConfig.SaveInstance();
            return true;
        }

        public async Task<List<string>> GetOnAccessExcludedFiles() => Filter.GetOnAccessExcludedFiles();

        public async Task<List<string>> GetOnAccessExcludedFolders() => Filter.GetOnAccessExcludedFolders();

        public async Task<List<string>> GetOnAccessExcludedProcesses() => Filter.GetOnAccessExcludedProcesses();

        public async Task<bool> AddFilesOnAccessExclusions(string path) => Applied(Filter.AddFileToOnAccessExclusions(path));

        public async Task<bool> AddFoldersOnAccessExclusions(string path) => Applied(Filter.AddFolderToOnAccessExclusions(path));

        public async Task<bool> AddProcessesOnAccessExclusions(string path) => Applied(Filter.AddProcessToOnAccessExclusions(path));

        public async Task<bool> RemovePathOnAccessExclusions(string path, bool isFile) => Applied(Filter.RemoveFromOnAccessExclusions(path, isFile));

        public async Task<bool> RemoveProcessOnAccessExclusions(string path) => Applied(Filter.RemoveProcessOnAccessExclusions(path));

        public async Task<DefinitionUpdateInterval> GetDefinitionUpdateInterval() => AntivirusConfig.Instance.DefinitionUpdateInterval;

        public async Task<bool> SetDefinitionUpdateInterval(DefinitionUpdateInterval interval)
        {
            AntivirusConfig.Instance.DefinitionUpdateInterval = interval;
            AntivirusConfig.SaveInstance();
            return true;
        }

        public async Task<QuarantineRestoreInfo> GetQuarantineFailoverLocation()
        {
            return new QuarantineRestoreInfo { DefaultDesktopDirectoryName = Quarantine.DesktopRestoreDirName, UserSpecifiedRestoreLocation = AntivirusConfig.Instance.QuarantineFailoverLocation };
        }

        public async Task<bool> SetQuarantineFailoverLocation(string directory)
        {
            AntivirusConfig.Instance.QuarantineFailoverLocation = string.IsNullOrEmpty(directory) ? null : directory;
            AntivirusConfig.SaveInstance();
            return true;
        }

        public async Task<DefinitionVersion> GetDefinitionVersion()
        {
            try
            {
                var config = AntivirusConfig.Instance;
                using (var scanner = Sdk().CreateScanner())
                    return new DefinitionVersion { LastUpdatedUtc = config.DefinitionsUpdatedUtc, LastCheckedUtc = config.DefinitionsCheckedUtc, VdfVersion = scanner.Options.VdfVersion, RdfVersion = _antivirus.RemediationDefinitionsVersion };
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
                return new DefinitionVersion { Failed = true };
            }
        }

        public async Task<string> GetApiVersion() => Savapi.Version.ToString();

        public async Task<List<QuarantineItem>> GetQuarantineItems() => Quarantine.Instance.GetQuarantimeItems().ToList();

        public async Task RestoreQuarantineItems(List<QuarantineItem> items, string desktopPath)
        {
            var failed = ForEachStored(items, item => item.Restore(desktopPath, AskRemovableDriveLocation), (c, e) => c.OnQuarantineRestoreProgress(e));
            if (failed > 0)
                InvokeAll(c => c.OnQuarantineRestoreFailure(new QuarantineRestoreFailureEventArgs(failed)));
        }

        public async Task DeleteQuarantineItems(List<QuarantineItem> items)
        {
            ForEachStored(items, item => item.Delete(), (c, e) => c.OnQuarantineDeleteProgress(e));
        }

        public async Task SetScanCompleteNotifyFilter(string[] folders, string[] extensions)
        {
            _scanCompleteNotifyFilter = new NotificationFilter(folders, extensions);
        }

        public async Task RefreshApcKey()
        {
            DalrotiaSDK.UpdateDalrotiaLicenceFile(false, true);
            Loadable<Account>.ReloadInstance();
            lock (_lock)
            {
                if (_antivirus != null)
                    _antivirus.LimitedApcScans = !Loadable<Account>.Instance.ApcMax;
            }
        }

        public async Task RefreshWscState()
        {
            var enabled = await IsRealtimeEnabled();
            var itemsFound = await OnDemandItemsFound();
            IpcClients.Invoke<IProtectedProcessService>(pp => pp.Wrapper().UpdateWscState(enabled, itemsFound), logErrors: true);
        }

        public async Task<long> OnDemandItemsFound()
        {
            long realtime;
            lock (_realtimeThreats)
                realtime = _realtimeThreats.Count(File.Exists);
            lock (_lock)
                return (_scans?.HasAnyItemsFound() == true ? 1 : 0) + realtime;
        }

        public async Task StartQuickScan(OnDemandScanInfo info) => StartScan(info, Scans().BeginQuickScan);

        public async Task StartFullSystemScan(OnDemandScanInfo info) => StartScan(info, Scans().BeginFullSystemScan);

        public async Task StartCustomScan(OnDemandScanInfo info) => StartScan(info, Scans().BeginCustomScan);

        public async Task PauseResumeScan(bool isPaused, Guid scannerId) => Scans().PauseResumeScan(isPaused, scannerId);

        public async Task AbortScan(Guid scannerId) => Scans().AbortScan(scannerId);

        public async Task<OnDemandItemsProcessedResult> ProcessOnDemandItemsFound(Guid scannerId, Dictionary<string, JDIScanAction> actions)
        {
            var scans = Scans();
            List<ScanItemFoundArgs> found;
            lock (_found)
            {
                if (_found.TryGetValue(scannerId, out found))
                    _found.Remove(scannerId);
            }
            var result = new OnDemandItemsProcessedResult();
            foreach (var action in actions)
            {
                try
                {
                    var item = (found ?? new List<ScanItemFoundArgs>()).First(f => f.FilePath == action.Key);
                    if (action.Value == JDIScanAction.Quarntine || action.Value == JDIScanAction.JDIActionDeleteAndReport)
                        result.RebootRequired |= Quarantine.Instance.MoveFileToQuarantine(item.FilePath, item.MalwareName, item.MalwareType).RebootRequired;
                    else if (action.Value == JDIScanAction.None)
                        Filter.AddFileToOnDemandExclusions(item.FilePath);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, action.Key);
                    result.FailedPaths.Add(action.Key);
                }
            }
            scans.ClearOnDemandItemsFound(scannerId);
            return result;
        }

        /// <summary>
        /// The on-access scanners' result for each file the driver brings. Excluded files and files the user allowed
        /// (restored ones) pass. An infected file is denied and gets the action the user chose for it, else the on-access
        /// detected action (quarantine, or report only); the clients hear the find and the action taken. A clean
        /// file in the scan-complete notify filter is announced to them.
        /// </summary>
        private void OnAccessFileResult(object sender, OnAccessFileResultEventArgs e)
        {
            var status = e.FileStatusData;
            var path = status.FileDetails.Name;
            try
            {
                if (Filter.IsWhitelistedOnAccessPath(path) || OnAccessCache.IsWhitelisted(path))
                    return;
                if (status.ScanAnswer != ScanStatus.Infected && status.ScanAnswer != ScanStatus.Suspicious)
                {
                    lock (_realtimeThreats)
                        _realtimeThreats.Remove(path);
                    if (_scanCompleteNotifyFilter?.IsMatch(path) == true)
                        InvokeAll(c => c.OnSafeFileScanned(new SafeFileNotificationArgs(Path.GetFileName(path), File.GetCreationTimeUtc(path).ToUnixTimestamp(), File.GetLastWriteTimeUtc(path).ToUnixTimestamp())));
                    return;
                }

                e.OnAccessScanAction = OnAccessScanAction.Deny;
                var found = new ScanItemFoundArgs(status);
                var action = OnAccessCache.TryGetCachedAction(path, out var cached) && cached.ActionToTake != JDIScanAction.None ? cached.ActionToTake : AntivirusConfig.Instance.OnAccessDefaultDetectedAction;

                var taken = JDIScanAction.JDIActionJustReport;
                if (action == JDIScanAction.Quarntine || action == JDIScanAction.JDIActionDeleteAndReport)
                {
                    try
                    {
                        Quarantine.Instance.MoveFileToQuarantine(path, found.MalwareName, found.MalwareType);
                        taken = JDIScanAction.Quarntine;
                    }
                    catch (Exception)
                    {
                        // logged by the quarantine; the file stays and is reported
                    }
                }
                lock (_realtimeThreats)
                {
                    if (taken == JDIScanAction.Quarntine)
                        _realtimeThreats.Remove(path);
                    else
                        _realtimeThreats.Add(path);
                }
                _antivirus?.ThreatLogger.Info($"Realtime detection: {path}, {found.MalwareName}, {taken}");
                InvokeAll(c => c.OnRealtimeVirusFoundAutoHandled(found, taken));
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, path);
            }
        }

        /// <summary>
        /// A find is kept (the service acts only on files a scan found) before the clients hear of it.
        /// </summary>
        private void OnScannerFoundItem(object sender, OnDemandScanItemFoundArgs e)
        {
            lock (_found)
            {
                if (!_found.TryGetValue(e.GUID, out var found))
                    _found[e.GUID] = found = new List<ScanItemFoundArgs>();
                found.Add(e);
            }
            InvokeAll(c => c.OnScannerFoundItem(e));
        }

        /// <summary>
        /// At the scan's end the clients hear whether it was aborted or failed; a scan that found nothing has nothing
        /// left to deal with, so its scanner goes.
        /// </summary>
        private void StartScan(OnDemandScanInfo info, Func<OnDemandScanInfo, AsyncCallback, IAsyncResult> begin)
        {
            var scans = Scans();
            begin(info, ar =>
            {
                var e = new OnDemandScanCompleteEventArgs { GUID = info.ScannerId, Aborted = scans.IsScanAborted(info.ScannerId) };
                try
                {
                    AsyncHelper.EndExecute(ar);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, "On-demand scan failed");
                    e.Error = ex.Message;
                }
                bool found;
                lock (_found)
                    found = _found.ContainsKey(info.ScannerId);
                if (!found)
                    scans.ClearOnDemandItemsFound(info.ScannerId);
                InvokeAll(c => c.OnScanComplete(e));
            });
        }

        private OnDemandScanManager Scans()
        {
            lock (_lock)
                return _scans ?? throw new InvalidOperationException("The antivirus SDK is not initialised");
        }

        private JalleLix.Antivirus Sdk()
        {
            lock (_lock)
                return _antivirus ?? throw new InvalidOperationException("The antivirus SDK is not initialised");
        }

        private void Broadcast(bool enabled, bool silent)
        {
            InvokeAll(c => c.OnBroadcastRealtimeState(new RealtimeBroadcastEventArgs { IsRealtimeEnabled = enabled, HideNotification = silent }));
        }

        /// <summary>
        /// Keeps a realtime setting in the settings a new service reads at start; they are read again first, as the GUI
        /// saves the same file.
        /// </summary>
        private static void KeepSetting(Action<SharedDesktop.Settings> set)
        {
            Loadable<SharedDesktop.Settings>.ReloadInstance();
            set(Loadable<SharedDesktop.Settings>.Instance);
            Loadable<SharedDesktop.Settings>.SaveInstance();
        }

        private static void SetEngineLogLevel(bool verbose)
        {
            Savapi.LogLevel = verbose ? Dalrotia.SavapiNET.LoggingLevel.Debug : Dalrotia.SavapiNET.LoggingLevel.Warning;
        }

        /// <summary>
        /// After a change of the realtime settings, hands them to the engine.
        /// </summary>
        private static bool Applied(bool changed)
        {
            if (changed)
                ApplyOnAccessSettings();
            return changed;
        }

        /// <summary>
        /// The exclusions and the extensions scanned on access, as the engine takes them.
        /// </summary>
        private static void ApplyOnAccessSettings()
        {
            var extensions = Filter.GetOnAccessFileExtensions(Filter.GetOnAccessFileExtensionSelection());
            var options = new SavapiGlobalOptions();
            options.OnAccessExceptedFiles = Filter.RealtimeExceptedPathsBuilder.ExceptedString;
            options.OnAccessExceptedProcesses = Filter.RealtimeExceptedProcessBuilder.ExceptedString;
            options.OnAccessExtensionsList = extensions == null ? "*" : string.Join(";", extensions);
        }

        /// <summary>
        /// Runs the action on the stored item of each one given (found by its Id, so that a client can't point one
        /// elsewhere), telling the clients the progress after each; gives how many failed.
        /// </summary>
        private int ForEachStored(List<QuarantineItem> items, Action<QuarantineItem> action, Func<IAntivirusServiceCallbacks, QuarantineProgressEventArgs, Task> progress)
        {
            var stored = Quarantine.Instance.GetQuarantimeItems().ToDictionary(i => i.Id);
            var failed = 0;
            for (var i = 0; i < items.Count; i++)
            {
                var ok = true;
                try
                {
                    action(stored[items[i].Id]);
                }
                catch (Exception ex)
                {
                    ok = false;
                    failed++;
                    Log.Exception(LogCat, ex, items[i].OriginalPath);
                }
                var e = new QuarantineProgressEventArgs(stored.TryGetValue(items[i].Id, out var item) ? item : items[i], default, (i + 1.0) / items.Count, ok);
                InvokeAll(c => progress(c, e));
            }
            return failed;
        }

        /// <summary>
        /// A client picks where an item from a removable drive is restored to; without an answer it goes to its place.
        /// </summary>
        private string AskRemovableDriveLocation(string restoreLocation, string failoverLocation)
        {
            string chosen = null;
            var e = new QuarantineRemovableDriveItemRestoreEventArgs(restoreLocation, failoverLocation);
            InvokeAll(c =>
            {
                var answer = c.OnQuarantineRemovableDriveItemRestore(e);
                chosen = chosen ?? answer.Result;
                return answer;
            });
            return chosen ?? restoreLocation;
        }
    }
}
