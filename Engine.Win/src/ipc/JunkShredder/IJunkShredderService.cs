using System.Collections.Generic;
using System.Threading.Tasks;
using SystemToolsWindows.DiskCleaner;
using Utilizr.IPC;

namespace Engine.Win.ipc.JunkShredder
{
    /// <summary>
    /// The junk cleaner. A scan and a clean return once started; their items and their end arrive through the callbacks.
    /// </summary>
    public interface IJunkShredderService : IDuplexService
    {
        Task StartScan(DiskCleanerInfo info, bool includeDownloads);
        /// <summary>
        /// Adds to the items the next StartClean deletes.
        /// </summary>
        Task QueueCleanChunk(List<DiskItem> items);
        Task StartClean(DiskCleanerInfo info);
        /// <summary>
        /// Stops a scan or clean at its next item.
        /// </summary>
        Task Stop();
    }

    public interface IJunkShredderServiceCallbacks : ICallbackContext
    {
        Task OnDiskScanStarted();
        Task OnDiskItemScanned(DiskItemScannedEventArgs e);
        Task OnDiskItemFound(DiskItemFoundEventArgs e);
        Task OnDiskScanComplete();
        Task OnDiskItemDeleted(DiskItemDeletedEventArgs e);
        Task OnDiskCleanComplete();
    }

    public class IJunkShredderServiceWrapper
    {
        private readonly IJunkShredderService _svc;

        public IJunkShredderServiceWrapper(IJunkShredderService svc)
        {
            _svc = svc;
        }

        public void StartScan(DiskCleanerInfo info, bool includeDownloads) => _svc.StartScan(info, includeDownloads).Wait();

        public void QueueCleanChunk(List<DiskItem> items) => _svc.QueueCleanChunk(items).Wait();

        public void StartClean(DiskCleanerInfo info) => _svc.StartClean(info).Wait();

        public void Stop() => _svc.Stop().Wait();
    }

    public static class JunkShredderServiceExtensions
    {
        public static IJunkShredderServiceWrapper Wrapper(this IJunkShredderService service)
        {
            return new IJunkShredderServiceWrapper(service);
        }
    }
}
