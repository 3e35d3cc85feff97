// Stand-in for Utilizr.VPN.Killswitch (the maker's VPN killswitch over the Windows firewall): there is no firewall here,
// so no filter is set; it keeps whether it is on and answers from that.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Utilizr.VPN
{
    public static class Killswitch
    {
        public static bool IsEnabled { get; private set; }

        public static void Enable(HostEntry[] hosts, ADDR_AND_MASK[] remoteAllowed, ADDR_AND_MASK[] localAllowed, bool persistent, bool forceNewConfig)
        {
            IsEnabled = true;
        }

        /// <summary>
        /// The IPv4 addresses of this machine's network interfaces that are up, each with its subnet mask.
        /// </summary>
        public static List<ADDR_AND_MASK> GetLocalIPv4Addrs()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .SelectMany(nic => nic.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => new ADDR_AND_MASK(a.Address.ToString(), a.IPv4Mask?.ToString() ?? "255.255.255.255"))
                .ToList();
        }

        public static void Disable()
        {
            IsEnabled = false;
        }
    }
}
