// Stand-in for the Windows dial-up networking (RAS) connections that the VPN code hangs up: this machine has none.
namespace Utilizr.VPN
{
    public static class RasConnections
    {
        /// <summary>
        /// Hangs up the active VPN connections and gives how many there were.
        /// </summary>
        public static int HangUpAll() => 0;
    }
}
