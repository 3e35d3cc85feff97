using System;
using System.Threading.Tasks;

namespace Engine.Win.ipc.UrlBlock
{
    public class UrlBlockerServiceCallbacks : ServiceCallbacks<UrlBlockerServiceCallbacks>, IUrlBlockerServiceCallbacks
    {
        public event EventHandler Enabled;
        public event EventHandler Disabled;
        /// <summary>
        /// Never raised here: the stand-in filter sees no traffic.
        /// </summary>
        public event EventHandler<UrlEventArgs> UrlBlocked { add { } remove { } }
        public event EventHandler<UrlEventArgs> UrlWarning { add { } remove { } }

        private UrlBlockerServiceCallbacks() { }

        public async Task OnEnabled() => Enabled?.Invoke(this, EventArgs.Empty);

        public async Task OnDisabled() => Disabled?.Invoke(this, EventArgs.Empty);
    }
}
