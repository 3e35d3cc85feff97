// Stand-in for Utilizr.Hardware.UniqueID (the maker's hardware helpers): an id that stays the same on this machine.
using System.Linq;
using System.Net.NetworkInformation;
using Utilizr.Crypto;

namespace Utilizr.Hardware
{
    public static class UniqueID
    {
        /// <summary>
        /// A hash of the machine name, the processor count and the addresses of the network adapters.
        /// </summary>
        public static string GenerateUniqueHardwareID()
        {
            var adapters = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .OrderBy(a => a);
            return Hash.MD5(System.Environment.MachineName + "|" + System.Environment.ProcessorCount + "|" + string.Join(",", adapters));
        }
    }
}
