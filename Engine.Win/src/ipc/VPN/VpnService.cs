using System;
using System.Threading.Tasks;
using Utilizr.Logging;
using Utilizr.VPN;

namespace Engine.Win.ipc.VPN
{
    /// <summary>
    /// Sets the killswitch on the firewall; a failure comes back as its error code and message.
    /// </summary>
    public class VpnService : DuplexService<IVpnServiceCallbacks>, IVpnService
    {
        public async Task<KillswitchResult> EnableKillswitch(HostEntry[] hosts, ADDR_AND_MASK[] remoteAllowed, ADDR_AND_MASK[] localAllowed, bool persistent, bool forceNewConfig)
        {
            // Run catches any failure, so this always returns a result and never a faulted task.
            return Run(() => Killswitch.Enable(hosts, remoteAllowed, localAllowed, persistent, forceNewConfig), new KillswitchResult());
        }

        public async Task<KillswitchResult> DisableKillswitch() => Run(Killswitch.Disable, new KillswitchResult());

        public async Task<KillswitchStateResult> IsKillswitchEnabled()
        {
            var result = new KillswitchStateResult();
            // The lambda writes into result, and Run returns that same object, so IsEnabled
            // arrives filled in.
            return Run(() => result.IsEnabled = Killswitch.IsEnabled, result);
        }

        public async Task DisconnectActiveConnectionsVPN()
        {
            // Logs what HangUpAll returns.
            Log.Info(LogCat, $"Hung up {RasConnections.HangUpAll()} VPN connections");
        }

        /// <summary>
        /// Never throws from action. ErrorCode stays 0 on success; on failure it holds ex.HResult
        /// and ErrorMessage holds ex.Message.
        /// </summary>
        private T Run<T>(Action action, T result) where T : KillswitchResult
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
                result.ErrorCode = ex.HResult;
                result.ErrorMessage = ex.Message;
            }
            return result;
        }
    }
}
