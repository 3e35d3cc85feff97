using System;
using System.Threading.Tasks;
using SystemToolsWindows.DiskCleaner;

namespace Engine.Win.ipc.JunkShredder
{
    public class JunkShredderServiceCallbacks : ServiceCallbacks<JunkShredderServiceCallbacks>, IJunkShredderServiceCallbacks
    {
        public event EventHandler DiskScanStarted;
        public event EventHandler<DiskItemScannedEventArgs> DiskItemScanned;
        public event EventHandler<DiskItemFoundEventArgs> DiskItemFound;
        public event EventHandler DiskScanComplete;
        public event EventHandler<DiskItemDeletedEventArgs> DiskItemDeleted;
        public event EventHandler DiskCleanComplete;

        /// <summary>
        /// Private, so no other class can construct it with new.
        /// </summary>
        private JunkShredderServiceCallbacks() { }

        /// <summary>
        /// Each On method raises its event synchronously and does nothing when there are no
        /// subscribers. An exception from a handler faults the returned task.
        /// </summary>
        public async Task OnDiskScanStarted() => DiskScanStarted?.Invoke(this, EventArgs.Empty);

        public async Task OnDiskItemScanned(DiskItemScannedEventArgs e) => DiskItemScanned?.Invoke(this, e);

        public async Task OnDiskItemFound(DiskItemFoundEventArgs e) => DiskItemFound?.Invoke(this, e);

        public async Task OnDiskScanComplete() => DiskScanComplete?.Invoke(this, EventArgs.Empty);

        public async Task OnDiskItemDeleted(DiskItemDeletedEventArgs e) => DiskItemDeleted?.Invoke(this, e);

        public async Task OnDiskCleanComplete() => DiskCleanComplete?.Invoke(this, EventArgs.Empty);
    }
}
