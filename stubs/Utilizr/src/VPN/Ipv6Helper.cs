// Stand-in for Utilizr.VPN.Ipv6Helper (the maker's IPv6 leak protection, which turns IPv6 off on the network adapters
// while the VPN is up): the stand-in VPN carries no traffic, so no adapter is changed; it logs the change.
using Utilizr.Logging;

namespace Utilizr.VPN
{
    public class Ipv6Helper
    {
        public static Ipv6Helper Instance { get; } = new Ipv6Helper();

        public void StartIpv6LeakProtection()
        {
            Log.Info("ipv6-helper", "IPv6 leak protection on");
        }

        public void StopIpv6LeakProtection()
        {
            Log.Info("ipv6-helper", "IPv6 leak protection off");
        }
    }
}
