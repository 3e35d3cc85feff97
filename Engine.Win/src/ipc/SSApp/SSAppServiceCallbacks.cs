using System;
using System.Threading.Tasks;
using SharedDesktop.SoftwareUpdate;

namespace Engine.Win.ipc.SSApp
{
    public class SSAppServiceCallbacks : ServiceCallbacks<SSAppServiceCallbacks>, ISSAppServiceCallbacks
    {
        public event UpdateEventHandler UpdateFound;
        public event UpdateEventHandler NoUpdateRequired;
        public event UpdateFailedHandler UpdateFailed;
        /// <summary>
        /// Never raised here: no updater installs the version found (see SSAppService).
        /// </summary>
        public event UpdateStatusHandler UpdateStatusChanged { add { } remove { } }
        /// <summary>
        /// Subscribing to this does nothing either; it is never raised.
        /// </summary>
        public event UpdateEventHandler UpdatedSuccessfullyManualReboot { add { } remove { } }

        private SSAppServiceCallbacks() { }

        /// <summary>
        /// The handler receives only isUserAction; no sender is passed.
        /// </summary>
        public async Task OnUpdateFound(bool isUserAction) => UpdateFound?.Invoke(isUserAction);

        public async Task OnNoUpdateRequired(bool isUserAction) => NoUpdateRequired?.Invoke(isUserAction);

        public async Task OnUpdateFailed(bool isUserAction, string errorMessage) => UpdateFailed?.Invoke(isUserAction, errorMessage);
    }
}
