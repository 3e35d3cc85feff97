/*
 * Contract for a VPN backend that fetches and lists servers and supplies credentials, OpenVPN
 * config and ports, hosts-file entries and WFP address lists for connecting. Request methods
 * return IAsyncResult sequences a caller can wait on, and LocationsUpdated signals new location
 * data.
 */
using System;
using System.Collections.Generic;
using Utilizr.Logging;
using Utilizr.VPN;

namespace SharedDesktop.Vpn
{
    public interface IVpnServiceProvider
    {
        event EventHandler LocationsUpdated;

        ServiceProvider ServiceProvider { get; }

        IEnumerable<IAsyncResult> PostLoginRequests();
        IEnumerable<IAsyncResult> FetchServersForSchedule();

        void ClearForAuthFailure();
        void RequestFreshVpnCredentials();

        UserPass GetUserPass(ConnectionType connectionType);
        string GetOpenVpnConfig(int daysUntilStale);
        /// <summary>
        /// forceUpdate defaults to false when omitted.
        /// </summary>
        void RequestServersCheck(bool forceUpdate = false);

        IList<IVpnServer> CurrentServers(IList<string> favouriteServers = null);

        List<HostEntry> HostFileEntries();
        List<ADDR_AND_MASK> WfpRemoteIps();
        List<ADDR_AND_MASK> WfpLocalIps();
        bool PreConnectAttempt(Action<Exception> errorCallback, bool isKillswitchActive);
        int OpenVpnPort(OpenVpnProtocol protocol);
    }

    /// <summary>
    /// The two backends the ServiceProvider property can report.
    /// </summary>
    public enum ServiceProvider
    {
        Fenrivan,
        Dalrotia,
    }
}
