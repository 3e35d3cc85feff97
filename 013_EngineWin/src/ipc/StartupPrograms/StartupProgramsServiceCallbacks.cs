using System;
using System.Threading.Tasks;
using SystemToolsWindows.StartupItems;

namespace Engine.Win.ipc.StartupPrograms
{
    public class StartupProgramsServiceCallbacks : IStartupProgramServiceCallbacks
    {
        private static StartupProgramsServiceCallbacks _instance;
        public static StartupProgramsServiceCallbacks Instance => _instance ?? (_instance = new StartupProgramsServiceCallbacks());

        public event EventHandler StartupProgramsScanStarted;
        public event EventHandler<StartupProgramLocationScanningEventArgs> StartupProgramsLocationScanning;
        public event EventHandler<StartupProgramEventArgs> StartupProgramsItemFound;
        public event EventHandler StartupProgramsScanComplete;
        public event EventHandler Disconnected;

        private StartupProgramsServiceCallbacks() { }

        public async Task OnStartupProgramsScanStarted() => StartupProgramsScanStarted?.Invoke(this, EventArgs.Empty);

        public async Task OnStartupProgramsLocationScanning(StartupProgramLocationScanningEventArgs e) => StartupProgramsLocationScanning?.Invoke(this, e);

        public async Task OnStartupProgramsItemFound(StartupProgramEventArgs e) => StartupProgramsItemFound?.Invoke(this, e);

        public async Task OnStartupProgramsScanComplete() => StartupProgramsScanComplete?.Invoke(this, EventArgs.Empty);

        public async Task RaiseDisconnectEvent() => Disconnected?.Invoke(this, EventArgs.Empty);
    }
}
