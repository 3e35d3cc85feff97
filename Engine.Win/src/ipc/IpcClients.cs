using System;
using System.Collections.Generic;
using System.Threading;
using Engine.Win.ipc.Antivirus;
using Engine.Win.ipc.Applications;
using Engine.Win.ipc.JunkShredder;
using Engine.Win.ipc.ProtectedProcess;
using Engine.Win.ipc.SSApp;
using Engine.Win.ipc.StartupPrograms;
using Engine.Win.ipc.UrlBlock;
using Engine.Win.ipc.VPN;
using Localization;
using Utilizr.Async;
using Utilizr.IPC;
using Utilizr.Logging;

namespace Engine.Win.ipc
{
    /// <summary>
    /// The clients of the services, one per service interface, each made on its first use at the address its service is
    /// started on, serving that service's callbacks singleton.
    /// </summary>
    public static class IpcClients
    {
        private const string LogCat = "ipc-clients";

        private static readonly Dictionary<Type, Func<(IDisposable Container, object Client)>> Services = new Dictionary<Type, Func<(IDisposable, object)>>
        {
            [typeof(ISSAppService)] = () => Duplex<ISSAppService, ISSAppServiceCallbacks>(StringResources.Text142(), SSAppServiceCallbacks.Instance),
            [typeof(IAntivirusService)] = () => Duplex<IAntivirusService, IAntivirusServiceCallbacks>(StringResources.Text143(), AntivirusServiceCallbacks.Instance,
                                                                                                  () => AVConnected, () => AVDisconnected),
            [typeof(IApplicationsService)] = () => Duplex<IApplicationsService, IApplicationsServiceCallbacks>(StringResources.Text144(), ApplicationsServiceCallbacks.Instance),
            [typeof(IJunkShredderService)] = () => Duplex<IJunkShredderService, IJunkShredderServiceCallbacks>(StringResources.Text145(), JunkShredderServiceCallbacks.Instance),
            [typeof(IStartupProgramService)] = () => Duplex<IStartupProgramService, IStartupProgramServiceCallbacks>(StringResources.Text146(), StartupProgramsServiceCallbacks.Instance),
            [typeof(IVpnService)] = () => Duplex<IVpnService, IVpnServiceCallbacks>(StringResources.Text147(), null),
            [typeof(IUrlBlockerService)] = () => Duplex<IUrlBlockerService, IUrlBlockerServiceCallbacks>(StringResources.Text148(), UrlBlockerServiceCallbacks.Instance,
                                                                                                        () => WebShieldConnected, () => WebShieldDisconnected),
            [typeof(IProtectedProcessService)] = () => Duplex<IProtectedProcessService, IProtectedProcessServiceCallbacks>(ProtectedProcessService.ADDRESS, ProtectedProcessServiceCallbacks.Instance),
        };

        private static readonly Dictionary<Type, (IDisposable Container, object Client)> Clients = new Dictionary<Type, (IDisposable, object)>();

        private static readonly ManualResetEvent Unlocked = new ManualResetEvent(true);

        /// <summary>
        /// Raised when the antivirus client has (re)connected to its service, and when that service went away.
        /// </summary>
        public static event EventHandler AVConnected;
        public static event EventHandler AVDisconnected;

        /// <summary>
        /// Raised when the web shield client has (re)connected to its service, and when that service went away.
        /// </summary>
        public static event EventHandler WebShieldConnected;
        public static event EventHandler WebShieldDisconnected;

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

        public static void StopJunkShredderScan() => Invoke<IJunkShredderService>(j => j.Wrapper().Stop(), logErrors: true);

        public static void StopStartupProgramsScan() => Invoke<IStartupProgramService>(s => s.Wrapper().Stop(), logErrors: true);

        private static T Client<T>() where T : class
        {
            lock (Clients)
            {
                if (!Clients.TryGetValue(typeof(T), out var client))
                {
                    if (!Services.TryGetValue(typeof(T), out var create))
                        throw new IPCException($"No service is known for {typeof(T).Name}");
                    Clients[typeof(T)] = client = create();
                }
                return (T)client.Client;
            }
        }

        /// <summary>
        /// connected and disconnected give the events to raise when the client (re)connects and when its service goes away.
        /// </summary>
        private static (IDisposable, object) Duplex<TSvc, TCb>(string address, TCb callbacks, Func<EventHandler> connected = null, Func<EventHandler> disconnected = null)
            where TSvc : class where TCb : class, ICallbackContext
        {
            var container = ClientContainer.CreateDuplex<TSvc, TCb>(address, callbacks);
            if (connected != null)
                container.Connected += (s, e) => connected()?.Invoke(s, e);
            if (disconnected != null)
                callbacks.Disconnected += (s, e) => disconnected()?.Invoke(s, e);
            return (container, container.Client);
        }
    }
}
