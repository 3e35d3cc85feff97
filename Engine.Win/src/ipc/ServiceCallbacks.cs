using System;
using System.Threading.Tasks;
using Utilizr.IPC;

namespace Engine.Win.ipc
{
    /// <summary>
    /// A service's callbacks on the client side, one object per process: each callback raises its event on the thread
    /// that delivered it.
    /// </summary>
    public abstract class ServiceCallbacks<T> : ICallbackContext where T : ServiceCallbacks<T>
    {
        private static T _instance;
        public static T Instance => _instance ?? (_instance = (T)Activator.CreateInstance(typeof(T), true));

        public event EventHandler Disconnected;

        public async Task RaiseDisconnectEvent() => Disconnected?.Invoke(this, EventArgs.Empty);
    }
}
