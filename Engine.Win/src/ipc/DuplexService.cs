using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UiPath.CoreIpc;
using Utilizr.IPC;
using Utilizr.Logging;

namespace Engine.Win.ipc
{
    /// <summary>
    /// The server side of a duplex service: every client that registered for callbacks hears each one.
    /// </summary>
    public abstract class DuplexService<TCb> : IDuplexService where TCb : class
    {
        private readonly Dictionary<string, TCb> _clients = new Dictionary<string, TCb>();

        protected virtual string LogCat => GetType().Name;

        public async Task Ping() { }

        /// <summary>
        /// A client registers again after each reconnection, under the same callback address.
        /// </summary>
        public async Task RegisterForCallbacks(Message message)
        {
            var callbacks = message.GetCallback<TCb>();
            if (callbacks == null)
                return;
            lock (_clients)
                _clients[message.CallbackAddress] = callbacks;
        }

        /// <summary>
        /// Calls each client in turn and waits for it. A client that can no longer be reached (the failure carries the
        /// transport's cause) is dropped; one whose handler failed stays.
        /// </summary>
        protected void InvokeAll(Func<TCb, Task> callback)
        {
            KeyValuePair<string, TCb>[] clients;
            lock (_clients)
                clients = _clients.ToArray();
            foreach (var client in clients)
            {
                try
                {
                    callback(client.Value).Wait();
                }
                catch (AggregateException ex)
                {
                    Log.Exception(LogCat, ex.InnerException, client.Key);
                    if (ex.InnerException?.InnerException != null)
                    {
                        lock (_clients)
                            _clients.Remove(client.Key);
                    }
                }
            }
        }
    }
}
