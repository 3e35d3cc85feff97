using System;
using System.Threading.Tasks;

namespace Engine.Win.ipc.ProtectedProcess
{
    public class ProtectedProcessServiceCallbacks : IProtectedProcessServiceCallbacks
    {
        private static ProtectedProcessServiceCallbacks _instance;
        public static ProtectedProcessServiceCallbacks Instance => _instance ?? (_instance = new ProtectedProcessServiceCallbacks());

        /// <summary>
        /// The protected process asks its worker to exit.
        /// </summary>
        public event EventHandler ChildExit;
        /// <summary>
        /// Answers whether realtime protection is on; false without a handler.
        /// </summary>
        public event Func<bool> RequestRealtimeEnabledStatus;
        public event EventHandler Disconnected;

        private ProtectedProcessServiceCallbacks() { }

        public async Task OnChildExit() => ChildExit?.Invoke(this, EventArgs.Empty);

        public async Task<bool> OnRequestRealtimeEnabledStatus() => RequestRealtimeEnabledStatus?.Invoke() ?? false;

        public async Task RaiseDisconnectEvent() => Disconnected?.Invoke(this, EventArgs.Empty);
    }
}
