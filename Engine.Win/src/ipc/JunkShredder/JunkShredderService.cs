using System.Collections.Generic;
using System.Threading.Tasks;
using SystemToolsWindows.DiskCleaner;

namespace Engine.Win.ipc.JunkShredder
{
    /// <summary>
    /// Runs SystemToolsWindows' disk cleaner for the clients and streams its items to them.
    /// </summary>
    public class JunkShredderService : DuplexService<IJunkShredderServiceCallbacks>, IJunkShredderService
    {
        private readonly DiskCleanerManagement _manager = new DiskCleanerManagement();

        public JunkShredderService()
        {
            _manager.ItemScanned += (s, e) => InvokeAll(c => c.OnDiskItemScanned(e));
            _manager.ItemFound += (s, e) => InvokeAll(c => c.OnDiskItemFound(e));
            _manager.ItemDeleted += (s, e) => InvokeAll(c => c.OnDiskItemDeleted(e));
        }

        /// <summary>
        /// The clients hear that the scan started before any of its items, and not for one the manager refuses while busy:
        /// the check and the start are one step.
        /// </summary>
        public async Task StartScan(DiskCleanerInfo info, bool includeDownloads)
        {
            lock (_manager)
            {
                if (!_manager.IsBusy)
                    InvokeAll(c => c.OnDiskScanStarted());
                _manager.StartDiskScan(info, includeDownloads, ar => InvokeAll(c => c.OnDiskScanComplete()));
            }
        }

        public async Task QueueCleanChunk(List<DiskItem> items) => _manager.QueueDiskCleanChunk(items);

        public async Task StartClean(DiskCleanerInfo info)
        {
            _manager.StartDiskClean(info, ar => InvokeAll(c => c.OnDiskCleanComplete()));
        }

        public async Task Stop() => _manager.StopWork = true;
    }
}
