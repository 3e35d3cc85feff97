using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyleRia;
using CyleRia.Api;
using CyleRia.Api.DalrotiaVpn;
using CyleRia.Api.DalrotiaVpn.Requests;
using CyleRia.Api.Requests;
using CyleRia.User;
using SharedDesktop;
using SharedDesktop.Vpn;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Logging;
using Utilizr.VPN;

namespace Engine.Win.Vpn
{
    /// <summary>
    /// The VPN service for the GUI: its servers (regions) from the VPN API through CyleRia's VpnServerManager, kept in
    /// VpnRegionList and handed on to VpnLocationList, the account's VPN token and configuration from the account API,
    /// and the device's licence, checked before each connection.
    /// </summary>
    public class VpnServiceProvider : IVpnServiceProvider
    {
        private const string LogCat = "vpn-provider";
        private static readonly Lazy<Dictionary<string, string>> CountryCodes = new Lazy<Dictionary<string, string>>(ReadCountryCodes);
        private readonly object _lock = new object();
        private VpnApiClient _client;
        private VpnServerManager _servers;

        public VpnServiceProvider(string host)
        {
            UseHost(host);
        }

        public event EventHandler LocationsUpdated;

        public ServiceProvider ServiceProvider => ServiceProvider.Dalrotia;

        /// <summary>
        /// The VPN API's host, as the account API names it.
        /// </summary>
        public string Host { get; private set; }

        /// <summary>
        /// Points the provider at the VPN API on host (a base address, else a host name served over https); false when
        /// it points there already.
        /// </summary>
        public bool UseHost(string host)
        {
            lock (_lock)
            {
                if (host == Host)
                    return false;
                var client = new VpnApiClient(host.Contains("://") ? host : "https://" + host + "/", Loadable<ApiCredentials>.Instance.GetHardwareId());
                _servers = new VpnServerManager(client);
                client.AddCustomRequestCompleteHook<RegionListRequest, RegionListResponse>((request, response) => OnRegionsUpdated(response));
                _client = client;
                Host = host;
                return true;
            }
        }

        /// <summary>
        /// Runs after VpnServerManager has merged a region list into VpnRegionList.
        /// </summary>
        private void OnRegionsUpdated(RegionListResponse response)
        {
            if (response?.Regions == null)
                return;
            lock (_lock)
            {
                var locations = VpnRegionList.Instance.Regions
                    .Select(r => new VpnLocation { Id = r.Id, CountryCode = r.Name != null && CountryCodes.Value.TryGetValue(r.Name, out var code) ? code : null })
                    .ToArray();
                Loadable<VpnLocationList>.Instance.Update(locations);
            }
            LocationsUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The ISO 3166 alpha-2 code of each country by its English name, which the VPN API names its regions by.
        /// </summary>
        private static Dictionary<string, string> ReadCountryCodes()
        {
            var codes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                try
                {
                    var region = new RegionInfo(culture.Name);
                    codes[region.EnglishName] = region.TwoLetterISORegionName;
                }
                catch (ArgumentException)
                {
                    // a culture with no region of its own
                }
            }
            return codes;
        }

        public IEnumerable<IAsyncResult> PostLoginRequests()
        {
            RequestFreshVpnCredentials();
            return _servers.RequestServers(true);
        }

        public IEnumerable<IAsyncResult> FetchServersForSchedule() => _servers.RequestServers();

        public void ClearForAuthFailure()
        {
            lock (_lock)
                _client.Token = null;
            Loadable<ApiCredentials>.Instance.EncryptedDalrotiaVpnTokenExpires = 0;
            Loadable<ApiCredentials>.SaveInstance();
        }

        /// <summary>
        /// Fetches the account's VPN token, which the VPN API's licence calls carry; it is kept in memory only.
        /// </summary>
        public void RequestFreshVpnCredentials()
        {
            var account = SSApp.AppState.APIClient.ExecuteRequest(new GetDalrotiaVPNAccountRequest()).Result;
            lock (_lock)
                _client.Token = account.AccessToken;
            var credentials = Loadable<ApiCredentials>.Instance;
            credentials.DalrotiaVpnUser = account.UserName;
            credentials.EncryptedDalrotiaVpnTokenExpires = account.GetExpiryTimestamp();
            Loadable<ApiCredentials>.SaveInstance();
        }

        /// <summary>
        /// The connection is made with the VPN token in the configuration, not with a user name and password.
        /// </summary>
        public UserPass GetUserPass(ConnectionType connectionType)
        {
            throw new NotSupportedException("The VPN service takes no user name and password");
        }

        /// <summary>
        /// The OpenVPN configuration from the account API, fetched again once it is daysUntilStale days old.
        /// </summary>
        public string GetOpenVpnConfig(int daysUntilStale)
        {
            var secrets = Loadable<VpnSecrets>.Instance;
            var now = DateTime.UtcNow.ToUnixTimestamp();
            if (string.IsNullOrEmpty(secrets.OpenVpnConfigDalrotia) || now - secrets.SecretsUpdatedUtc > daysUntilStale * 86400L)
            {
                secrets.OpenVpnConfigDalrotia = SSApp.AppState.APIClient.ExecuteRequest(new GetDalrotiaConfigRequest()).Result.OpenVpnConfig;
                secrets.SecretsUpdatedUtc = now;
                Loadable<VpnSecrets>.SaveInstance();
            }
            return secrets.OpenVpnConfigDalrotia;
        }

        public void RequestServersCheck(bool forceUpdate = false)
        {
            _servers.RequestServers(forceUpdate);
        }

        /// <summary>
        /// The nearest server is the one the VPN API marks so, else VpnLocationList's nearest in the user's country.
        /// </summary>
        public IList<IVpnServer> CurrentServers(IList<string> favouriteServers = null)
        {
            var regions = VpnRegionList.Instance.Regions.ToArray();
            var locations = Loadable<VpnLocationList>.Instance;
            var nearest = regions.FirstOrDefault(r => r.IsNearest)?.Id
                          ?? (locations.Locations.Any() ? locations.GetNearestServer(RegionInfo.CurrentRegion.TwoLetterISORegionName, Loadable<Details>.Instance.VpnUserLocation).Id : null);
            return regions.Select(r => (IVpnServer)new VpnServer(r, r.Id == nearest, favouriteServers?.Contains(r.Id) == true)).ToList();
        }

        /// <summary>
        /// The servers' host names with their addresses, so that they resolve while the killswitch holds DNS.
        /// </summary>
        public List<HostEntry> HostFileEntries()
        {
            return VpnRegionList.Instance.Regions
                .SelectMany(r => new[] { new HostEntry(r.Ikev2Hostname, r.Ikev2IpAddress), new HostEntry(r.OpenVpnHostname, r.OpenVpnIpAddress) })
                .Where(e => !string.IsNullOrEmpty(e.Hostname) && !string.IsNullOrEmpty(e.Address))
                .ToList();
        }

        /// <summary>
        /// The servers' addresses, which the killswitch lets through.
        /// </summary>
        public List<ADDR_AND_MASK> WfpRemoteIps()
        {
            return VpnRegionList.Instance.Regions
                .SelectMany(r => new[] { r.Ikev2IpAddress, r.OpenVpnIpAddress })
                .Where(a => !string.IsNullOrEmpty(a))
                .Distinct()
                .Select(a => new ADDR_AND_MASK(a, "255.255.255.255"))
                .ToList();
        }

        /// <summary>
        /// No local network is let through beside the machine's own addresses, which the caller adds.
        /// </summary>
        public List<ADDR_AND_MASK> WfpLocalIps() => new List<ADDR_AND_MASK>();

        /// <summary>
        /// A connection needs the device's VPN licence: the token is fetched when it has expired, and the licence is asked
        /// for. A failure goes to errorCallback and stops the connection.
        /// </summary>
        public bool PreConnectAttempt(Action<Exception> errorCallback, bool isKillswitchActive)
        {
            try
            {
                if (_client.Token == null || Loadable<ApiCredentials>.Instance.EncryptedDalrotiaVpnTokenExpires <= DateTime.UtcNow.ToUnixTimestamp())
                    RequestFreshVpnCredentials();
                var licence = _client.ExecuteRequest(new LicenceRequest(_client.DeviceId, new Version(SSApp.VERSION_STRING)));
                if (!string.IsNullOrEmpty(licence.Error))
                    throw new InvalidOperationException(licence.Error);
                Log.Info(LogCat, $"Licensed: {licence.Type}, traffic limit {licence.TrafficLimit} per {licence.TrafficLimitInterval} (killswitch on: {isKillswitchActive})");
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "No VPN licence for this device");
                errorCallback?.Invoke(ex);
                return false;
            }
        }

        /// <summary>
        /// The port for the protocol: the user's choice where the VPN settings page offers one (OpenVPN on a legacy VPN
        /// account), else the port the servers offer for it; OpenVPN's own port when none does.
        /// </summary>
        public int OpenVpnPort(OpenVpnProtocol protocol)
        {
            var settings = Loadable<SharedDesktop.Settings>.Instance;
            if (settings.VpnConnectionType == ConnectionType.OpenVPN && Account.Instance.HasLegacyWindscribeVpn)
                return settings.OpenVpnPort;
            var port = VpnRegionList.Instance.Regions.FirstOrDefault(r => string.Equals(r.OpenVpnProtocol, protocol.ToString(), StringComparison.OrdinalIgnoreCase))?.OpenVpnPort;
            return port > 0 ? port.Value : 1194;
        }
    }
}
