using System;
using System.Threading.Tasks;

namespace Engine.Win.ipc.ProtectedProcess
{
    public class ProtectedProcessServiceCallbacks : ServiceCallbacks<ProtectedProcessServiceCallbacks>, IProtectedProcessServiceCallbacks
    {
        /// <summary>
        /// The protected process asks its worker to exit.
        /// </summary>
        public event EventHandler ChildExit;
        /// <summary>
        /// Answers whether realtime protection is on; false without a handler.
        /// </summary>
        public event Func<bool> RequestRealtimeEnabledStatus;

        private ProtectedProcessServiceCallbacks() { }

        public async Task OnChildExit() => ChildExit?.Invoke(this, EventArgs.Empty);

        public async Task<bool> OnRequestRealtimeEnabledStatus() => RequestRealtimeEnabledStatus?.Invoke() ?? false;
    }
}
