// Stand-in for Utilizr.VPN.ConnectionType (the maker's VPN library): the VPN protocol; named in SharedDesktop's VPN contracts.
namespace Utilizr.VPN
{
    public enum ConnectionType
    {
        Ikev2,
        OpenVpn,
        IKEv2 = Ikev2,
        OpenVPN = OpenVpn,
    }
}
