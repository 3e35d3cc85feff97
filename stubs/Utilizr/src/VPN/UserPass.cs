// Stand-in for Utilizr.VPN.UserPass (the maker's VPN library): credentials for a VPN connection; named in SharedDesktop's VPN contracts.
namespace Utilizr.VPN
{
    public class UserPass
    {
    }
}
