using System;
using System.Collections.Generic;
using System.Threading;
using Utilizr.Async;
using Utilizr.IPC;
using Utilizr.Logging;

namespace Engine.Win.ipc
{
    /// <summary>
    /// The clients of the services, one per service interface, each at the address and with the callbacks its service
    /// registers.
    /// </summary>
    public static class IpcClients
    {
        private const string LogCat = "ipc-clients";

        private static readonly Dictionary<Type, (IDisposable Container, object Client)> Clients = new Dictionary<Type, (IDisposable, object)>();

        private static readonly ManualResetEvent Unlocked = new ManualResetEvent(true);

        /// <summary>
        /// Makes T's client, which serves callbacks to its service; Invoke&lt;T&gt; calls go through it.
        /// </summary>
        public static ClientContainer<T, TCb> Register<T, TCb>(string address, TCb callbacks) where T : class where TCb : class
        {
            var container = ClientContainer.CreateDuplex<T, TCb>(address, callbacks);
            lock (Clients)
            {
                if (Clients.TryGetValue(typeof(T), out var old))
                    old.Container.Dispose();
                Clients[typeof(T)] = (container, container.Client);
            }
            return container;
        }

        /// <summary>
        /// Runs the action on a background thread with T's client; EndInvoke throws what it threw. With waitForUnlock
        /// the action waits while the clients are locked.
        /// </summary>
        public static IAsyncResult Invoke<T>(Action<T> action, AsyncCallback cb = null, bool asyncComplete = true, bool waitForUnlock = false, bool logErrors = false) where T : class
        {
            return AsyncHelper.BeginExecute(() =>
            {
                if (waitForUnlock)
                    Unlocked.WaitOne();
                try
                {
                    action(Client<T>());
                }
                catch (Exception ex)
                {
                    if (logErrors)
                        Log.Exception(LogCat, ex, typeof(T).Name);
                    throw;
                }
            }, cb, asyncComplete);
        }

        public static void EndInvoke(IAsyncResult result)
        {
            AsyncHelper.EndExecute(result);
        }

        public static void Lock() => Unlocked.Reset();

        public static void Unlock() => Unlocked.Set();

        private static T Client<T>() where T : class
        {
            lock (Clients)
            {
                if (Clients.TryGetValue(typeof(T), out var registered))
                    return (T)registered.Client;
            }
            throw new IPCException($"No service is registered for {typeof(T).Name}");
        }
    }
}
