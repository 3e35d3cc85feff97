using System;
using System.Threading.Tasks;
using SharedDesktop.SoftwareUpdate;

namespace Engine.Win.ipc.SSApp
{
    public class SSAppServiceCallbacks : ISSAppServiceCallbacks
    {
        private static SSAppServiceCallbacks _instance;
        public static SSAppServiceCallbacks Instance => _instance ?? (_instance = new SSAppServiceCallbacks());

        public event UpdateEventHandler UpdateFound;
        public event UpdateEventHandler NoUpdateRequired;
        public event UpdateFailedHandler UpdateFailed;
        /// <summary>
        /// Never raised here: no updater installs the version found (see SSAppService).
        /// </summary>
        public event UpdateStatusHandler UpdateStatusChanged { add { } remove { } }
        public event UpdateEventHandler UpdatedSuccessfullyManualReboot { add { } remove { } }
        public event EventHandler Disconnected;

        private SSAppServiceCallbacks() { }

        public async Task OnUpdateFound(bool isUserAction) => UpdateFound?.Invoke(isUserAction);

        public async Task OnNoUpdateRequired(bool isUserAction) => NoUpdateRequired?.Invoke(isUserAction);

        public async Task OnUpdateFailed(bool isUserAction, string errorMessage) => UpdateFailed?.Invoke(isUserAction, errorMessage);

        public async Task RaiseDisconnectEvent() => Disconnected?.Invoke(this, EventArgs.Empty);
    }
}
