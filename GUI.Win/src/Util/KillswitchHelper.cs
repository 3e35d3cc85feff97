using Engine.Win.ipc.VPN;
using System;
using Utilizr.IPC;

namespace GUI.Win.Util
{
    public static class KillswitchHelper
    {
        /// <summary>
        /// Enables the killswitch and waits for the operation to complete.
        /// Please note that it may throw exceptions, but most should have been handled.
        /// This is meant to be used a fire and forget style.
        /// </summary>
        /// <param name="forceNewConfig">If true it will delete and recreate the killswitch filters from scratch instead of just using THE config.</param>
        /// <param name="callback">Optional. Use if you do need to know when it is done.</param>
        public static IAsyncResult EnableKillswitch(bool forceNewConfig, AsyncCallback callback = null)
        {
            var provider = Engine.Win.SSApp.AppState.VpnServiceProvider;

            // The address lists are read here on the calling thread, so the action sends what the
            // provider held at this point.
            var hostEntries = provider.HostFileEntries();
            var remoteIpsWfp = provider.WfpRemoteIps();
            // Local IPv4 addresses are added to the remote list given to the service.
            remoteIpsWfp.AddRange(Utilizr.VPN.Killswitch.GetLocalIPv4Addrs());
            var localIpsWfp = provider.WfpLocalIps();

            void action(IVpnService vpnService)
            {
                var res = vpnService.Wrapper().EnableKillswitch(hostEntries.ToArray(), remoteIpsWfp.ToArray(), localIpsWfp.ToArray(), true, forceNewConfig);
                // A non-zero error code becomes an IPCException thrown from the action, so a
                // failure in the service is raised as an error.
                if(res.ErrorCode != 0)
                {
                    throw new IPCException(res.ErrorMessage);
                }
            }

            return Engine.Win.ipc.IpcClients.Invoke<IVpnService>(action, callback, true, false, false);
        }

        public static void EndEnableKillswitch(IAsyncResult result)
        {
            Engine.Win.ipc.IpcClients.EndInvoke(result);
        }
    }
}
