// Stand-in for Utilizr.IPC.ClientContainer<TSvc,TCb> (the maker's duplex IPC client).
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using UiPath.CoreIpc;

namespace Utilizr.IPC
{
    public class ClientContainer<TSvc, TCb> : IDisposable where TSvc : class where TCb : class
    {
        private static readonly System.Reflection.MethodInfo Register = typeof(IDuplexService).GetMethod(nameof(IDuplexService.RegisterForCallbacks));

        private readonly object _lock = new object();
        private readonly IpcServer _callbackServer;
        private NamedPipeClientStream _session;
        private bool _disposed;

        /// <summary>
        /// Serves the callbacks on a pipe of their own. A duplex service (IDuplexService) is told that pipe before the
        /// first call, on a connection kept open: when it closes, the callbacks get RaiseDisconnectEvent and the next
        /// call connects again.
        /// </summary>
        public ClientContainer(string address, TCb callbacks)
        {
            Address = address;
            Callbacks = callbacks;
            if (callbacks != null && typeof(IDuplexService).IsAssignableFrom(typeof(TSvc)))
            {
                _callbackServer = new IpcServer(address + "." + Guid.NewGuid().ToString("N"), typeof(TCb), callbacks);
                _callbackServer.Start();
            }
            Client = (TSvc)IpcProxy.Create(typeof(TSvc), address, Connect);
        }

        public string Address { get; }

        public TCb Callbacks { get; }

        public TSvc Client { get; }

        /// <summary>
        /// Raised when the client has registered with the service, at the first call and after each reconnection.
        /// </summary>
        public event EventHandler Connected;

        private void Connect()
        {
            if (_callbackServer == null)
                return;
            lock (_lock)
            {
                if (_session != null)
                    return;
                var pipe = IpcWire.Connect(Address);
                var reader = IpcWire.Reader(pipe);
                try
                {
                    IpcWire.Exchange(reader, IpcWire.Writer(pipe), Register, new object[] { new Message { CallbackAddress = _callbackServer.Address } }, true);
                }
                catch (Exception)
                {
                    pipe.Dispose();
                    throw;
                }
                _session = pipe;
                new Thread(() => Watch(pipe, reader)) { IsBackground = true }.Start();
            }
            Connected?.Invoke(this, EventArgs.Empty);
        }

        private void Watch(NamedPipeClientStream pipe, StreamReader reader)
        {
            try
            {
                while (reader.ReadLine() != null) { }
            }
            catch (Exception) { /* the server went away */ }
            lock (_lock)
            {
                if (_session == pipe)
                    _session = null;
            }
            pipe.Dispose();
            if (!_disposed)
                (Callbacks as ICallbackContext)?.RaiseDisconnectEvent();
        }

        public void Dispose()
        {
            _disposed = true;
            lock (_lock)
                _session?.Dispose();
            _callbackServer?.Stop();
        }
    }
}
