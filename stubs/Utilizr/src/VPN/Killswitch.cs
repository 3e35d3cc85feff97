// Stand-in for Utilizr.VPN.Killswitch (the maker's VPN killswitch over the Windows firewall): there is no firewall here,
// so it keeps the filters it was given and answers from them.
namespace Utilizr.VPN
{
    public static class Killswitch
    {
        private static readonly object _lock = new object();

        public static bool IsEnabled { get; private set; }

        public static HostEntry[] Hosts { get; private set; }

        public static ADDR_AND_MASK[] RemoteAllowed { get; private set; }

        public static ADDR_AND_MASK[] LocalAllowed { get; private set; }

        public static bool Persistent { get; private set; }

        /// <summary>
        /// Blocks all traffic but the allowed addresses. The filters already set stay unless forceNewConfig asks for
        /// them to be made again from what is given.
        /// </summary>
        public static void Enable(HostEntry[] hosts, ADDR_AND_MASK[] remoteAllowed, ADDR_AND_MASK[] localAllowed, bool persistent, bool forceNewConfig)
        {
            lock (_lock)
            {
                if (forceNewConfig || Hosts == null)
                {
                    Hosts = hosts;
                    RemoteAllowed = remoteAllowed;
                    LocalAllowed = localAllowed;
                    Persistent = persistent;
                }
                IsEnabled = true;
            }
        }

        public static void Disable()
        {
            lock (_lock)
                IsEnabled = false;
        }
    }
}
