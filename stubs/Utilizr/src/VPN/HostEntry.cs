// Stand-in for Utilizr.VPN.HostEntry (the maker's VPN library): a hosts-file entry; named in SharedDesktop's VPN contracts.
namespace Utilizr.VPN
{
    public class HostEntry
    {
        public HostEntry(string hostname, string address)
        {
            Hostname = hostname;
            Address = address;
        }

        public string Hostname { get; }
        public string Address { get; }
    }
}
