using System;
using System.Threading.Tasks;

namespace Engine.Win.ipc.UrlBlock
{
    public class UrlBlockerServiceCallbacks : IUrlBlockerServiceCallbacks
    {
        private static UrlBlockerServiceCallbacks _instance;
        public static UrlBlockerServiceCallbacks Instance => _instance ?? (_instance = new UrlBlockerServiceCallbacks());

        public event EventHandler Enabled;
        public event EventHandler Disabled;
        /// <summary>
        /// Never raised here: the stand-in filter sees no traffic.
        /// </summary>
        public event EventHandler<UrlEventArgs> UrlBlocked { add { } remove { } }
        public event EventHandler<UrlEventArgs> UrlWarning { add { } remove { } }
        public event EventHandler Disconnected;

        private UrlBlockerServiceCallbacks() { }

        public async Task OnEnabled() => Enabled?.Invoke(this, EventArgs.Empty);

        public async Task OnDisabled() => Disabled?.Invoke(this, EventArgs.Empty);

        public async Task RaiseDisconnectEvent() => Disconnected?.Invoke(this, EventArgs.Empty);
    }
}
