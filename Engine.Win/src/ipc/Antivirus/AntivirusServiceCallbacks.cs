using System;
using System.Threading.Tasks;
using Dalrotia.SavapiNET;
using JalleLix;
using JalleLix.RemediationSDK;

namespace Engine.Win.ipc.Antivirus
{
    public class AntivirusServiceCallbacks : ServiceCallbacks<AntivirusServiceCallbacks>, IAntivirusServiceCallbacks
    {
        public event EventHandler<RealtimeBroadcastEventArgs> BroadcastRealtimeState;
        public event EventHandler QuarantineUpdated;
        public event EventHandler<QuarantineProgressEventArgs> QuarantineRestoreProgress;
        public event EventHandler<QuarantineProgressEventArgs> QuarantineDeleteProgress;
        public event EventHandler<QuarantineRestoreFailureEventArgs> QuarantineRestoreFailure;
        /// <summary>
        /// Answers where an item from a removable drive is restored to: its own place or the failover location.
        /// </summary>
        public Func<object, QuarantineRemovableDriveItemRestoreEventArgs, string> QuarantineRemovableDriveItemRestore { get; set; }

        /// <summary>
        /// Told what realtime protection found and the action it took.
        /// </summary>
        public Action<ScanItemFoundArgs, JDIScanAction> RealtimeVirusFoundAutoHandled { get; set; }
        /// <summary>
        /// Told of a file in the scan-complete notify filter that realtime protection scanned clean.
        /// </summary>
        public Action<SafeFileNotificationArgs> SafeFileScannedHandler { get; set; }

        /// <summary>
        /// Never called or raised here: the remediation SDK refuses every remediation (no licence), so it quarantines
        /// no further file; no test mode or reboot request arises either.
        /// </summary>
        public Action<RemediationQuarantinedArgs> RemediationQuarantinedHandled { get; set; }
        public event EventHandler TestModeDidActivate { add { } remove { } }
        public event EventHandler RebootRequested { add { } remove { } }

        /// <summary>
        /// Told each later stage of a cloud check the engine makes during a scan.
        /// </summary>
        public Action<ApcScanData> ApcActionHandler { get; set; }

        /// <summary>
        /// An on-demand scan's progress, finds and end; each carries the scan's GUID.
        /// </summary>
        public event EventHandler<OnDemandScanProgressEventArgs> ScannerProgress;
        public event EventHandler<OnDemandScanItemFoundArgs> ScannerFoundItem;
        public event EventHandler<OnDemandScanCompleteEventArgs> ScanComplete;

        private AntivirusServiceCallbacks() { }

        public async Task OnBroadcastRealtimeState(RealtimeBroadcastEventArgs e) => BroadcastRealtimeState?.Invoke(this, e);

        public async Task OnQuarantineUpdated() => QuarantineUpdated?.Invoke(this, EventArgs.Empty);

        public async Task OnQuarantineRestoreProgress(QuarantineProgressEventArgs e) => QuarantineRestoreProgress?.Invoke(this, e);

        public async Task OnQuarantineDeleteProgress(QuarantineProgressEventArgs e) => QuarantineDeleteProgress?.Invoke(this, e);

        public async Task OnQuarantineRestoreFailure(QuarantineRestoreFailureEventArgs e) => QuarantineRestoreFailure?.Invoke(this, e);

        public async Task OnApcAction(ApcScanData data) => ApcActionHandler?.Invoke(data);

        public async Task OnRealtimeVirusFoundAutoHandled(ScanItemFoundArgs found, JDIScanAction action) => RealtimeVirusFoundAutoHandled?.Invoke(found, action);

        public async Task OnSafeFileScanned(SafeFileNotificationArgs e) => SafeFileScannedHandler?.Invoke(e);

        public async Task OnScannerProgress(OnDemandScanProgressEventArgs e) => ScannerProgress?.Invoke(this, e);

        public async Task OnScannerFoundItem(OnDemandScanItemFoundArgs e) => ScannerFoundItem?.Invoke(this, e);

        public async Task OnScanComplete(OnDemandScanCompleteEventArgs e) => ScanComplete?.Invoke(this, e);

        public async Task<string> OnQuarantineRemovableDriveItemRestore(QuarantineRemovableDriveItemRestoreEventArgs e) => QuarantineRemovableDriveItemRestore?.Invoke(this, e);
    }
}
