using System;
using Utilizr.IPC;

namespace Engine.Win.ipc
{
    /// <summary>
    /// Hosts the one implementation of a service on a pipe. The implementation is shared by every form of the helper
    /// that names the same TImpl, whatever callbacks type it names, and is made on first use.
    /// </summary>
    public static class SingletonServiceHelper<TImpl, TSvc, TCb> where TImpl : class, TSvc where TSvc : class where TCb : class
    {
        public static TImpl Instance => ServiceSingleton<TImpl>.Instance;

        /// <summary>
        /// A constructor that fails throws a TargetInvocationException wrapping its exception.
        /// </summary>
        public static void StartServer(string address)
        {
            lock (ServiceSingleton<TImpl>.Lock)
            {
                ServiceSingleton<TImpl>.Server?.Stop();
                var server = new IpcServer(address, typeof(TSvc), Instance, typeof(TCb));
                server.Start();
                ServiceSingleton<TImpl>.Server = server;
            }
        }

        public static void StopServer()
        {
            lock (ServiceSingleton<TImpl>.Lock)
            {
                ServiceSingleton<TImpl>.Server?.Stop();
                ServiceSingleton<TImpl>.Server = null;
            }
        }
    }

    internal static class ServiceSingleton<TImpl> where TImpl : class
    {
        public static readonly object Lock = new object();

        private static TImpl _instance;

        public static IpcServer Server;

        public static TImpl Instance
        {
            get
            {
                lock (Lock)
                    return _instance ?? (_instance = (TImpl)Activator.CreateInstance(typeof(TImpl), true));
            }
        }
    }
}
