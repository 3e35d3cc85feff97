// Stand-in for Utilizr.VPN.Killswitch (the maker's VPN killswitch over the Windows firewall): there is no firewall here,
// so no filter is set; it keeps whether it is on and answers from that.
namespace Utilizr.VPN
{
    public static class Killswitch
    {
        public static bool IsEnabled { get; private set; }

        public static void Enable(HostEntry[] hosts, ADDR_AND_MASK[] remoteAllowed, ADDR_AND_MASK[] localAllowed, bool persistent, bool forceNewConfig)
        {
            IsEnabled = true;
        }

        public static void Disable()
        {
            IsEnabled = false;
        }
    }
}
