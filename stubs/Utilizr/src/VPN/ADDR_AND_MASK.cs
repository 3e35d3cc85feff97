// Stand-in for Utilizr.VPN.ADDR_AND_MASK (the maker's VPN library): an address and mask for the VPN firewall rules; named in SharedDesktop's VPN contracts.
namespace Utilizr.VPN
{
    public struct ADDR_AND_MASK
    {
        public ADDR_AND_MASK(string address, string mask)
        {
            Address = address;
            Mask = mask;
        }

        public string Address { get; set; }
        public string Mask { get; set; }
    }
}
