// Stand-in for Utilizr.VPN's controller contract (the maker's VPN library): a VPN connection's states and events, as the GUI drives it.
using System;

namespace Utilizr.VPN
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
    }

    /// <summary>
    /// A connection event for host; error is set for ConnectError, context is the start parameters' context (the server).
    /// </summary>
    public delegate void ConnectionEventHandler(object sender, string host, Exception error, object context);

    public interface IVPNController
    {
        event ConnectionEventHandler Connecting;
        event ConnectionEventHandler Connected;
        event ConnectionEventHandler Disconnecting;
        event ConnectionEventHandler Disconnected;
        event ConnectionEventHandler ConnectError;
        event EventHandler<BandwidthUsage> BandwidthUpdated;
        /// <summary>
        /// Raised as ConnectedDuration grows.
        /// </summary>
        event EventHandler DurationUpdate;
        event EventHandler TapDriverInstallationRequired;

        ConnectionState ConnectionState { get; }
        /// <summary>
        /// How long the current connection, or else the last one, was up.
        /// </summary>
        TimeSpan ConnectedDuration { get; }
        bool IsConnected { get; }

        IAsyncResult ConnectAsync(IConnectionStartParams startParams, AsyncCallback callback);
        void EndConnectAsync(IAsyncResult result);
        IAsyncResult DisconnectAsync(AsyncCallback callback);
        /// <summary>
        /// The host connected to; null when not connected.
        /// </summary>
        string CurrentServer();
    }

    public class BandwidthUsage : EventArgs
    {
        public BandwidthUsage(long txBytesPerSecond, long rxBytesPerSecond)
        {
            TxBytesPerSecond = txBytesPerSecond;
            RxBytesPerSecond = rxBytesPerSecond;
        }

        public long TxBytesPerSecond { get; }
        public long RxBytesPerSecond { get; }
    }

    public interface IConnectionStartParams
    {
        string Host { get; }
        ConnectionType ConnectionType { get; }
        /// <summary>
        /// Handed back with the connection's events.
        /// </summary>
        object Context { get; }
    }

    /// <summary>
    /// A connection through Windows' dial-up networking (RAS), e.g. IKEv2.
    /// </summary>
    public class RasConnectionStartParams : IConnectionStartParams
    {
        public RasConnectionStartParams(string host, ConnectionType connectionType, object context)
        {
            Host = host;
            ConnectionType = connectionType;
            Context = context;
        }

        public string Host { get; }
        public ConnectionType ConnectionType { get; }
        public object Context { get; }
    }

    public class OpenVpnConnectionStartParams : IConnectionStartParams
    {
        public OpenVpnConnectionStartParams(string host, object context)
        {
            Host = host;
            Context = context;
        }

        public string Host { get; }
        public ConnectionType ConnectionType => ConnectionType.OpenVpn;
        public object Context { get; }
        public int OpenVpnPort { get; set; }
        /// <summary>
        /// "udp" or "tcp".
        /// </summary>
        public string Protocol { get; set; }
    }

    /// <summary>
    /// Whether the killswitch is set by the user's toggle alone, or also while a connection is made.
    /// </summary>
    public enum KillswitchMode
    {
        Manual,
        OnConnect,
    }
}
