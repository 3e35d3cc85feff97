/*
 * Describes one VPN server: identity, display name, IKEv2 hostnames and OpenVPN addresses, a sort
 * key, and flags, of which only IsFavourite is settable.
 */
using Utilizr.VPN;

namespace SharedDesktop.Vpn
{
    public interface IVpnServer
    {
        string Id { get; }
        string DisplayNameUpper { get; }

        string[] Ikev2Hostnames { get; }
        string[] OpenVpnIpAddresses { get; }

        string SortAscValue { get; }

        bool IsFavourite { get; set; }
        bool IsNearest { get; }

        void InvalidateLocale(string ieftLanguageTag);
    }
}
