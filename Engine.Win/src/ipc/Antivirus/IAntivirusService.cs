using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GetText;
using JalleLix;
using Newtonsoft.Json;
using Utilizr.IPC;

namespace Engine.Win.ipc.Antivirus
{
    /// <summary>
    /// The antivirus: the engine, realtime protection and its settings, the quarantine.
    /// </summary>
    public interface IAntivirusService : IDuplexService
    {
        Task InitializeAntivirusSDK(InitAvSdkInfo info);
        /// <summary>
        /// Installs the realtime protection's driver, then initialises the SDK if it isn't.
        /// </summary>
        Task ReloadAntivirusSDKWithDriverInstall();
        /// <summary>
        /// A silent change is broadcast with HideNotification.
        /// </summary>
        Task<AvOperationResult> EnableRealtimeScanner(bool silent, bool unpause, bool showMaliciousDriverError);
        Task<AvOperationResult> PauseRealtimeScanner(bool silent, bool forUpdate, bool showMaliciousDriverError);
        Task<bool> IsRealtimeEnabled();
        Task<bool> GetAutostartRealtimeScanner();
        Task<AvOperationResult> SetAutostartRealtimeScanner(bool enabled);
        Task<AvOperationResult> SetOnAccessApcEnabled(bool enabled);
        Task<AvOperationResult> SetOnAccessScanArchives(bool enabled);
        Task<AvOperationResult> SetVerboseLoggingEnabled(bool enabled);
        Task<ScanFileExtensionSelection> GetOnAccessFileExtensionSelection();
        Task<bool> SetOnAccessFileExtensionSelection(ScanFileExtensionSelection selection);
        Task<JDIScanAction> GetOnAccessDefaultDetectedAction();
        Task<bool> SetOnAccessDefaultDetectedAction(JDIScanAction action);
        Task<List<string>> GetOnAccessExcludedFiles();
        Task<List<string>> GetOnAccessExcludedFolders();
        Task<List<string>> GetOnAccessExcludedProcesses();
        /// <summary>
        /// False when the exclusion was there already or was refused.
        /// </summary>
        Task<bool> AddFilesOnAccessExclusions(string path);
        Task<bool> AddFoldersOnAccessExclusions(string path);
        Task<bool> AddProcessesOnAccessExclusions(string path);
        Task<bool> RemovePathOnAccessExclusions(string path, bool isFile);
        Task<bool> RemoveProcessOnAccessExclusions(string path);
        Task<DefinitionUpdateInterval> GetDefinitionUpdateInterval();
        Task<bool> SetDefinitionUpdateInterval(DefinitionUpdateInterval interval);
        Task<QuarantineRestoreInfo> GetQuarantineFailoverLocation();
        /// <summary>
        /// Null or empty restores to the default folder on the desktop.
        /// </summary>
        Task<bool> SetQuarantineFailoverLocation(string directory);
        Task<DefinitionVersion> GetDefinitionVersion();
        Task<string> GetApiVersion();
        Task<List<QuarantineItem>> GetQuarantineItems();
        /// <summary>
        /// Items are taken by their Id; one that can't go back to its place goes under the failover folder.
        /// </summary>
        Task RestoreQuarantineItems(List<QuarantineItem> items, string desktopPath);
        Task DeleteQuarantineItems(List<QuarantineItem> items);
        /// <summary>
        /// Which files scanned clean on access the clients hear of: those in the folders, with the extensions.
        /// </summary>
        Task SetScanCompleteNotifyFilter(string[] folders, string[] extensions);
        /// <summary>
        /// Takes up the account's cloud-check key and limits again.
        /// </summary>
        Task RefreshApcKey();
        /// <summary>
        /// Tells Security Center (through the protected process) the realtime state and whether threats were found.
        /// </summary>
        Task RefreshWscState();
        /// <summary>
        /// More than 0 while a scan's found items have not been dealt with, or files realtime protection reported stay.
        /// </summary>
        Task<long> OnDemandItemsFound();
        /// <summary>
        /// An on-demand scan of the places the info names (its ScanFolders, ScanFiles, the running processes, the
        /// cookies), under the info's ScannerId. Each returns once the scan has started; its progress, finds and end
        /// reach the clients through the callbacks.
        /// </summary>
        Task StartQuickScan(OnDemandScanInfo info);
        /// <summary>
        /// Every fixed drive, in place of the info's ScanFolders.
        /// </summary>
        Task StartFullSystemScan(OnDemandScanInfo info);
        /// <summary>
        /// Only the info's folders and files; every file in them is scanned, whatever the global exclusions and extensions.
        /// </summary>
        Task StartCustomScan(OnDemandScanInfo info);
        Task PauseResumeScan(bool isPaused, Guid scannerId);
        /// <summary>
        /// The scan ends at once; OnScanComplete tells it was aborted.
        /// </summary>
        Task AbortScan(Guid scannerId);
        /// <summary>
        /// Deals with the files a scan found, each by the action given for its path: Quarntine (or
        /// JDIActionDeleteAndReport) moves it to the quarantine, None allows it (added to the on-demand exclusions),
        /// JDIActionJustReport leaves it. A path the scan didn't find fails. The scan's finds then count as dealt with.
        /// </summary>
        Task<OnDemandItemsProcessedResult> ProcessOnDemandItemsFound(Guid scannerId, Dictionary<string, JDIScanAction> actions);
    }

    public interface IAntivirusServiceCallbacks : ICallbackContext
    {
        Task OnBroadcastRealtimeState(RealtimeBroadcastEventArgs e);
        Task OnQuarantineUpdated();
        Task OnQuarantineRestoreProgress(QuarantineProgressEventArgs e);
        Task OnQuarantineDeleteProgress(QuarantineProgressEventArgs e);
        Task OnQuarantineRestoreFailure(QuarantineRestoreFailureEventArgs e);
        /// <summary>
        /// Where an item from a removable drive is restored to; null leaves it to the service.
        /// </summary>
        Task<string> OnQuarantineRemovableDriveItemRestore(QuarantineRemovableDriveItemRestoreEventArgs e);
        /// <summary>
        /// A stage of a cloud check the engine made (upload started, result downloaded).
        /// </summary>
        Task OnApcAction(Dalrotia.SavapiNET.ApcScanData data);
        /// <summary>
        /// Realtime protection found the file and took the action (Quarntine, or JDIActionJustReport).
        /// </summary>
        Task OnRealtimeVirusFoundAutoHandled(ScanItemFoundArgs found, JDIScanAction action);
        /// <summary>
        /// A file in the scan-complete notify filter was scanned clean on access.
        /// </summary>
        Task OnSafeFileScanned(SafeFileNotificationArgs e);
        Task OnScannerProgress(OnDemandScanProgressEventArgs e);
        Task OnScannerFoundItem(OnDemandScanItemFoundArgs e);
        Task OnScanComplete(OnDemandScanCompleteEventArgs e);
    }

    public class InitAvSdkInfo
    {
        public bool EnableRealtime { get; set; }
        public bool HideRealtimeTrayNotification { get; set; }
    }

    [Flags]
    public enum AvOperationError
    {
        None = 0,
        AV_REALTIME_ACTIVATION_FAIL_DRIVER_BROKEN = 1,
        AV_REALTIME_ACTIVATION_FAIL_DRIVER_NOT_RUNNING = 2
    }

    public class AvOperationResult
    {
        public bool Successful { get; set; }
        public AvOperationError ErrorFlags { get; set; }

        [JsonIgnore]
        public ITranslatable ErrorFromFlags =>
            ErrorFlags.HasFlag(AvOperationError.AV_REALTIME_ACTIVATION_FAIL_DRIVER_BROKEN) ? L._i("The real-time protection driver failed to start.")
            : ErrorFlags.HasFlag(AvOperationError.AV_REALTIME_ACTIVATION_FAIL_DRIVER_NOT_RUNNING) ? L._i("The real-time protection driver is not installed.")
            : null;
    }

    /// <summary>
    /// Times are Unix seconds (UTC).
    /// </summary>
    public class DefinitionVersion
    {
        public bool Failed { get; set; }
        public long LastUpdatedUtc { get; set; }
        public long LastCheckedUtc { get; set; }
        public Version VdfVersion { get; set; }
        /// <summary>
        /// The remediation definitions'.
        /// </summary>
        public Version RdfVersion { get; set; }
    }

    public class QuarantineRestoreInfo
    {
        /// <summary>
        /// The failover folder's name on the desktop, used while no location is set.
        /// </summary>
        public string DefaultDesktopDirectoryName { get; set; }
        public string UserSpecifiedRestoreLocation { get; set; }
    }

    public class RealtimeBroadcastEventArgs : EventArgs
    {
        public bool IsRealtimeEnabled { get; set; }
        public bool HideNotification { get; set; }
    }

    public class OnDemandScanCompleteEventArgs : EventArgs
    {
        public Guid GUID { get; set; }
        public bool Aborted { get; set; }
        /// <summary>
        /// Why the scan failed; null when it ran to its end or was aborted.
        /// </summary>
        public string Error { get; set; }
    }

    public class OnDemandItemsProcessedResult
    {
        public List<string> FailedPaths { get; set; } = new List<string>();
        /// <summary>
        /// A file in use leaves its place only at the next restart.
        /// </summary>
        public bool RebootRequired { get; set; }
    }

    public class IAntivirusServiceWrapper
    {
        private readonly IAntivirusService _svc;

        public IAntivirusServiceWrapper(IAntivirusService svc)
        {
            _svc = svc;
        }

        public void InitializeAntivirusSDK(InitAvSdkInfo info) => _svc.InitializeAntivirusSDK(info).Wait();

        public void ReloadAntivirusSDKWithDriverInstall() => _svc.ReloadAntivirusSDKWithDriverInstall().Wait();

        public AvOperationResult EnableRealtimeScanner(bool silent, bool unpause, bool showMaliciousDriverError = false) => _svc.EnableRealtimeScanner(silent, unpause, showMaliciousDriverError).Result;

        public AvOperationResult PauseRealtimeScanner(bool silent, bool forUpdate, bool showMaliciousDriverError) => _svc.PauseRealtimeScanner(silent, forUpdate, showMaliciousDriverError).Result;

        public bool IsRealtimeEnabled() => _svc.IsRealtimeEnabled().Result;

        public bool GetAutostartRealtimeScanner() => _svc.GetAutostartRealtimeScanner().Result;

        public AvOperationResult SetAutostartRealtimeScanner(bool enabled) => _svc.SetAutostartRealtimeScanner(enabled).Result;

        public AvOperationResult SetOnAccessApcEnabled(bool enabled) => _svc.SetOnAccessApcEnabled(enabled).Result;

        public AvOperationResult SetOnAccessScanArchives(bool enabled) => _svc.SetOnAccessScanArchives(enabled).Result;

        public AvOperationResult SetVerboseLoggingEnabled(bool enabled) => _svc.SetVerboseLoggingEnabled(enabled).Result;

        public ScanFileExtensionSelection GetOnAccessFileExtensionSelection() => _svc.GetOnAccessFileExtensionSelection().Result;

        public bool SetOnAccessFileExtensionSelection(ScanFileExtensionSelection selection) => _svc.SetOnAccessFileExtensionSelection(selection).Result;

        public JDIScanAction GetOnAccessDefaultDetectedAction() => _svc.GetOnAccessDefaultDetectedAction().Result;

        public bool SetOnAccessDefaultDetectedAction(JDIScanAction action) => _svc.SetOnAccessDefaultDetectedAction(action).Result;

        public List<string> GetOnAccessExcludedFiles() => _svc.GetOnAccessExcludedFiles().Result;

        public List<string> GetOnAccessExcludedFolders() => _svc.GetOnAccessExcludedFolders().Result;

        public List<string> GetOnAccessExcludedProcesses() => _svc.GetOnAccessExcludedProcesses().Result;

        public bool AddFilesOnAccessExclusions(string path) => _svc.AddFilesOnAccessExclusions(path).Result;

        public bool AddFoldersOnAccessExclusions(string path) => _svc.AddFoldersOnAccessExclusions(path).Result;

        public bool AddProcessesOnAccessExclusions(string path) => _svc.AddProcessesOnAccessExclusions(path).Result;

        public bool RemovePathOnAccessExclusions(string path, bool isFile) => _svc.RemovePathOnAccessExclusions(path, isFile).Result;

        public bool RemoveProcessOnAccessExclusions(string path) => _svc.RemoveProcessOnAccessExclusions(path).Result;

        public DefinitionUpdateInterval GetDefinitionUpdateInterval() => _svc.GetDefinitionUpdateInterval().Result;

        public bool SetDefinitionUpdateInterval(DefinitionUpdateInterval interval) => _svc.SetDefinitionUpdateInterval(interval).Result;

        public QuarantineRestoreInfo GetQuarantineFailoverLocation() => _svc.GetQuarantineFailoverLocation().Result;

        public bool SetQuarantineFailoverLocation(string directory) => _svc.SetQuarantineFailoverLocation(directory).Result;

        public DefinitionVersion GetDefinitionVersion() => _svc.GetDefinitionVersion().Result;

        public string GetApiVersion() => _svc.GetApiVersion().Result;

        public List<QuarantineItem> GetQuarantineItems() => _svc.GetQuarantineItems().Result;

        public void RestoreQuarantineItems(List<QuarantineItem> items, string desktopPath) => _svc.RestoreQuarantineItems(items, desktopPath).Wait();

        public void DeleteQuarantineItems(List<QuarantineItem> items) => _svc.DeleteQuarantineItems(items).Wait();

        public void SetScanCompleteNotifyFilter(string[] folders, string[] extensions) => _svc.SetScanCompleteNotifyFilter(folders, extensions).Wait();

        public void RefreshApcKey() => _svc.RefreshApcKey().Wait();

        public void RefreshWscState() => _svc.RefreshWscState().Wait();

        public long OnDemandItemsFound() => _svc.OnDemandItemsFound().Result;

        public void StartQuickScan(OnDemandScanInfo info) => _svc.StartQuickScan(info).Wait();

        public void StartFullSystemScan(OnDemandScanInfo info) => _svc.StartFullSystemScan(info).Wait();

        public void StartCustomScan(OnDemandScanInfo info) => _svc.StartCustomScan(info).Wait();

        public void PauseResumeScan(bool isPaused, Guid scannerId) => _svc.PauseResumeScan(isPaused, scannerId).Wait();

        public void AbortScan(Guid scannerId) => _svc.AbortScan(scannerId).Wait();

        public OnDemandItemsProcessedResult ProcessOnDemandItemsFound(Guid scannerId, Dictionary<string, JDIScanAction> actions) => _svc.ProcessOnDemandItemsFound(scannerId, actions).Result;
    }

    public static class AntivirusServiceExtensions
    {
        public static IAntivirusServiceWrapper Wrapper(this IAntivirusService service)
        {
            return new IAntivirusServiceWrapper(service);
        }
    }
}
