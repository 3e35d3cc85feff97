using System.Threading.Tasks;
using Utilizr.IPC;
using Utilizr.VPN;

namespace Engine.Win.ipc.VPN
{
    /// <summary>
    /// The VPN killswitch, which needs the service's rights over the firewall.
    /// </summary>
    public interface IVpnService : IDuplexService
    {
        /// <summary>
        /// persistent and forceNewConfig are passed on unchanged to Killswitch.Enable.
        /// </summary>
        Task<KillswitchResult> EnableKillswitch(HostEntry[] hosts, ADDR_AND_MASK[] remoteAllowed, ADDR_AND_MASK[] localAllowed, bool persistent, bool forceNewConfig);
        Task<KillswitchResult> DisableKillswitch();
        Task<KillswitchStateResult> IsKillswitchEnabled();
        Task DisconnectActiveConnectionsVPN();
    }

    /// <summary>
    /// The service calls nothing back; its clients serve no callbacks.
    /// </summary>
    public interface IVpnServiceCallbacks : ICallbackContext
    {
    }

    /// <summary>
    /// ErrorCode 0 is success.
    /// </summary>
    public class KillswitchResult
    {
        /// <summary>
        /// On failure this holds the HResult of the exception the service caught, and ErrorMessage
        /// its message.
        /// </summary>
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class KillswitchStateResult : KillswitchResult
    {
        /// <summary>
        /// Also false when the query failed, so read it only when ErrorCode is 0.
        /// </summary>
        public bool IsEnabled { get; set; }
    }

    /// <summary>
    /// Blocks the calling thread until each service call ends. An exception from the task comes out
    /// wrapped in an AggregateException by Result and Wait.
    /// </summary>
    public class IVpnServiceWrapper
    {
        private readonly IVpnService _svc;

        public IVpnServiceWrapper(IVpnService svc)
        {
            _svc = svc;
        }

        public KillswitchResult EnableKillswitch(HostEntry[] hosts, ADDR_AND_MASK[] remoteAllowed, ADDR_AND_MASK[] localAllowed, bool persistent, bool forceNewConfig)
            => _svc.EnableKillswitch(hosts, remoteAllowed, localAllowed, persistent, forceNewConfig).Result;

        public KillswitchResult DisableKillswitch() => _svc.DisableKillswitch().Result;

        public KillswitchStateResult IsKillswitchEnabled() => _svc.IsKillswitchEnabled().Result;

        public void DisconnectActiveConnectionsVPN() => _svc.DisconnectActiveConnectionsVPN().Wait();
    }

    public static class VpnServiceExtensions
    {
        /// <summary>
        /// Wraps the given proxy for callers that want plain blocking calls.
        /// </summary>
        public static IVpnServiceWrapper Wrapper(this IVpnService service)
        {
            return new IVpnServiceWrapper(service);
        }
    }
}
