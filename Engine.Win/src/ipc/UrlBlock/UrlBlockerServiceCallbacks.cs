using System;
using System.Threading.Tasks;
using webshield.client.RestApi;

namespace Engine.Win.ipc.UrlBlock
{
    /// <summary>
    /// The client side: each call from the service raises the matching event here.
    /// </summary>
    public class UrlBlockerServiceCallbacks : ServiceCallbacks<UrlBlockerServiceCallbacks>, IUrlBlockerServiceCallbacks
    {
        public event EventHandler Enabled;
        public event EventHandler Disabled;
        public event EventHandler<UrlEventArgs> UrlBlocked;
        public event EventHandler<UrlEventArgs> UrlWarning;

        /// <summary>
        /// Private, so no code outside this class can create an instance with new.
        /// </summary>
        private UrlBlockerServiceCallbacks() { }

        /// <summary>
        /// With no subscriber the call does nothing.
        /// </summary>
        public async Task OnEnabled() => Enabled?.Invoke(this, EventArgs.Empty);

        public async Task OnDisabled() => Disabled?.Invoke(this, EventArgs.Empty);

        public async Task OnUrlBlocked(UrlEventArgs e) => UrlBlocked?.Invoke(this, e);

        public async Task OnUrlWarning(UrlEventArgs e) => UrlWarning?.Invoke(this, e);
    }
}
