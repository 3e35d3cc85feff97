// Stand-in for the maker's VPN controller (Utilizr.VPN), which makes the connection through the operating system's RAS
// or OpenVPN: there is no such connection here. It goes through the states and raises the events for the server it is
// given, and carries no traffic.
using System;
using System.Threading;
using Utilizr.Async;
using Utilizr.Logging;

namespace Utilizr.VPN
{
    public class VpnController : IVPNController
    {
        private const string LogCat = "vpn-controller";
        private readonly object _lock = new object();
        private Timer _timer;
        private IConnectionStartParams _current;
        private DateTime _connectedUtc;
        private TimeSpan _lastDuration;

        public event ConnectionEventHandler Connecting;
        public event ConnectionEventHandler Connected;
        public event ConnectionEventHandler Disconnecting;
        public event ConnectionEventHandler Disconnected;
        public event ConnectionEventHandler ConnectError;
        public event EventHandler<BandwidthUsage> BandwidthUpdated;
        public event EventHandler DurationUpdate;
        /// <summary>
        /// No driver is needed for a connection that carries no traffic: never raised here.
        /// </summary>
        public event EventHandler TapDriverInstallationRequired;

        public ConnectionState ConnectionState { get; private set; }

        public bool IsConnected => ConnectionState == ConnectionState.Connected;

        public TimeSpan ConnectedDuration => IsConnected ? DateTime.UtcNow - _connectedUtc : _lastDuration;

        public IAsyncResult ConnectAsync(IConnectionStartParams startParams, AsyncCallback callback)
        {
            return AsyncHelper.BeginExecute(() => Connect(startParams), callback);
        }

        public void EndConnectAsync(IAsyncResult result) => AsyncHelper.EndExecute(result);

        public IAsyncResult DisconnectAsync(AsyncCallback callback)
        {
            return AsyncHelper.BeginExecute(Disconnect, callback);
        }

        public string CurrentServer() => IsConnected ? _current.Host : null;

        private void Connect(IConnectionStartParams startParams)
        {
            lock (_lock)
            {
                if (ConnectionState != ConnectionState.Disconnected)
                    throw new InvalidOperationException($"The VPN is {ConnectionState}");
                ConnectionState = ConnectionState.Connecting;
                _current = startParams;
            }
            Connecting?.Invoke(this, startParams.Host, null, startParams.Context);
            if (string.IsNullOrEmpty(startParams.Host))
            {
                var error = new ArgumentException("The server has no address to connect to");
                ConnectionState = ConnectionState.Disconnected;
                ConnectError?.Invoke(this, startParams.Host, error, startParams.Context);
                throw error;
            }

            Log.Info(LogCat, $"Connected ({startParams.ConnectionType}) to {startParams.Host}: no traffic goes through it here");
            _connectedUtc = DateTime.UtcNow;
            ConnectionState = ConnectionState.Connected;
            _timer = new Timer(_ =>
            {
                DurationUpdate?.Invoke(this, EventArgs.Empty);
                BandwidthUpdated?.Invoke(this, new BandwidthUsage(0, 0));
            }, null, 1000, 1000);
            Connected?.Invoke(this, startParams.Host, null, startParams.Context);
        }

        private void Disconnect()
        {
            IConnectionStartParams current;
            lock (_lock)
            {
                if (ConnectionState != ConnectionState.Connected)
                    return;
                ConnectionState = ConnectionState.Disconnecting;
                current = _current;
            }
            Disconnecting?.Invoke(this, current.Host, null, current.Context);
            _timer.Dispose();
            _lastDuration = DateTime.UtcNow - _connectedUtc;
            ConnectionState = ConnectionState.Disconnected;
            Disconnected?.Invoke(this, current.Host, null, current.Context);
        }
    }
}
