using System;
using System.Threading.Tasks;
using SystemToolsWindows.DiskCleaner;

namespace Engine.Win.ipc.JunkShredder
{
    /// <summary>
    /// The client's callbacks: each service callback raises its event on the thread that delivered it.
    /// </summary>
    public class JunkShredderServiceCallbacks : IJunkShredderServiceCallbacks
    {
        private static JunkShredderServiceCallbacks _instance;
        public static JunkShredderServiceCallbacks Instance => _instance ?? (_instance = new JunkShredderServiceCallbacks());

        public event EventHandler DiskScanStarted;
        public event EventHandler<DiskItemScannedEventArgs> DiskItemScanned;
        public event EventHandler<DiskItemFoundEventArgs> DiskItemFound;
        public event EventHandler DiskScanComplete;
        public event EventHandler<DiskItemDeletedEventArgs> DiskItemDeleted;
        public event EventHandler DiskCleanComplete;
        public event EventHandler Disconnected;

        private JunkShredderServiceCallbacks() { }

        public async Task OnDiskScanStarted() => DiskScanStarted?.Invoke(this, EventArgs.Empty);

        public async Task OnDiskItemScanned(DiskItemScannedEventArgs e) => DiskItemScanned?.Invoke(this, e);

        public async Task OnDiskItemFound(DiskItemFoundEventArgs e) => DiskItemFound?.Invoke(this, e);

        public async Task OnDiskScanComplete() => DiskScanComplete?.Invoke(this, EventArgs.Empty);

        public async Task OnDiskItemDeleted(DiskItemDeletedEventArgs e) => DiskItemDeleted?.Invoke(this, e);

        public async Task OnDiskCleanComplete() => DiskCleanComplete?.Invoke(this, EventArgs.Empty);

        public async Task RaiseDisconnectEvent() => Disconnected?.Invoke(this, EventArgs.Empty);
    }
}
