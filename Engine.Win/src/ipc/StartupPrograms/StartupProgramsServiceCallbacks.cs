using System;
using System.Threading.Tasks;
using SystemToolsWindows.StartupItems;

namespace Engine.Win.ipc.StartupPrograms
{
    public class StartupProgramsServiceCallbacks : ServiceCallbacks<StartupProgramsServiceCallbacks>, IStartupProgramServiceCallbacks
    {
        public event EventHandler StartupProgramsScanStarted;
        public event EventHandler<StartupProgramLocationScanningEventArgs> StartupProgramsLocationScanning;
        public event EventHandler<StartupProgramEventArgs> StartupProgramsItemFound;
        public event EventHandler StartupProgramsScanComplete;

        /// <summary>
        /// Private, so no other class can construct it with new.
        /// </summary>
        private StartupProgramsServiceCallbacks() { }

        /// <summary>
        /// Handlers run before the returned task completes. An exception from one faults that task
        /// rather than reaching the caller directly.
        /// </summary>
        public async Task OnStartupProgramsScanStarted() => StartupProgramsScanStarted?.Invoke(this, EventArgs.Empty);

        public async Task OnStartupProgramsLocationScanning(StartupProgramLocationScanningEventArgs e) => StartupProgramsLocationScanning?.Invoke(this, e);

        public async Task OnStartupProgramsItemFound(StartupProgramEventArgs e) => StartupProgramsItemFound?.Invoke(this, e);

        public async Task OnStartupProgramsScanComplete() => StartupProgramsScanComplete?.Invoke(this, EventArgs.Empty);
    }
}
