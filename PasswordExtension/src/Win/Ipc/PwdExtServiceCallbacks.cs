/*
 * Makes the service callback class a process-wide singleton, created on first access to Instance,
 * with its own Disconnected event that App subscribes to so the host ends when the service
 * connection drops.
 */
using PasswordExtension.Model;
using PasswordExtension.Native.Messages;
using System;
using System.Threading.Tasks;
using Utilizr.IPC;

namespace PasswordExtension.Win.Ipc
{
    public class PwdExtServiceCallbacks : PasswordExtension.Service.IPC.AbstractPwdExtServiceCallbacks, ICallbackContext
    {
        private static PwdExtServiceCallbacks _instance;
        public static PwdExtServiceCallbacks Instance => _instance ?? (_instance = new PwdExtServiceCallbacks());

        /// <summary>
        /// Hides the base class's Disconnected; handlers attached through this type are raised only
        /// by the RaiseDisconnectEvent below.
        /// </summary>
        public event EventHandler Disconnected;

        private PwdExtServiceCallbacks() : base() { }

        public async Task RaiseDisconnectEvent()
        {
            this.Disconnected?.Invoke(this, new EventArgs());
        }

    }
}
