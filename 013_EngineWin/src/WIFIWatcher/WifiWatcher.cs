using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Utilizr.Logging;

namespace Engine.Win.WIFIWatcher
{
    /// <summary>
    /// Raises ConnectionDetected when a wireless network connection comes up, from the machine's network interfaces.
    /// Whether the network is secured is told by the Windows WLAN service, which .NET does not reach: under Mono it is
    /// unknown (null).
    /// </summary>
    public class WifiWatcher : IDisposable
    {
        private const string LogCat = "wifi-watcher";
        private readonly object _lock = new object();
        private HashSet<string> _connected;

        public WifiWatcher()
        {
            _connected = ConnectedWireless();
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
        }

        public event EventHandler<WifiConnectionEventArgs> ConnectionDetected;

        public void Dispose()
        {
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
        }

        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            string[] added;
            lock (_lock)
            {
                var now = ConnectedWireless();
                added = now.Except(_connected).ToArray();
                _connected = now;
            }
            foreach (var name in added)
            {
                Log.Info(LogCat, "Wireless connection on " + name);
                ConnectionDetected?.Invoke(this, new WifiConnectionEventArgs(null));
            }
        }

        private static HashSet<string> ConnectedWireless()
        {
            return new HashSet<string>(NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && n.OperationalStatus == OperationalStatus.Up)
                .Select(n => n.Name));
        }
    }

    public class WifiConnectionEventArgs : EventArgs
    {
        public WifiConnectionEventArgs(bool? secureConnection)
        {
            SecureConnection = secureConnection;
        }

        /// <summary>
        /// Whether the network is encrypted; null when that can't be told.
        /// </summary>
        public bool? SecureConnection { get; }
    }
}
