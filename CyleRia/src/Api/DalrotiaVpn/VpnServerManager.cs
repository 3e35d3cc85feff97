/*
 * Keeps one merged VPN region list built from four region-list replies: OpenVPN and IKEv2, each by
 * host name and by IP address. RequestServers starts these requests when a refresh is due or
 * forced, and a locale change forces one. Each reply reaches the constructor's hook, which under a
 * lock records that protocol's ids, merges each region into a dictionary keyed by id and prunes
 * ids neither protocol listed. The hook then hands the dictionary's values to VpnRegionList, which
 * saves them and raises LocationsUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.Logging;
using Utilizr.Rest;
using CyleRia.Api.DalrotiaVpn.Requests;

namespace CyleRia.Api.DalrotiaVpn
{
    public class VpnServerManager
    {
        private readonly VpnApiClient _apiClient;
        /// <summary>
        /// Holds the ids from the latest reply of each protocol. A protocol's host and IP replies
        /// share one list and each clears it first, so the list holds whichever reply arrived last.
        /// </summary>
        private readonly List<string> _currentOvpnIDs;
        private readonly List<string> _currentIkev2IDs;
        /// <summary>
        /// Holds one entry per region id, combining both protocols and both address forms. Only
        /// Prune removes entries.
        /// </summary>
        private readonly Dictionary<string, MergedVpnRegion> _mergedRegions;
        /// <summary>
        /// Serializes the hook so that two replies never change the lists or the dictionary at
        /// once.
        /// </summary>
        private readonly object REGION_RESPONSE_LOCK = new object();


        public VpnServerManager(VpnApiClient apiClient)
        {
            _apiClient = apiClient;
            _currentOvpnIDs = new List<string>();
            _currentIkev2IDs = new List<string>();
            _mergedRegions = new Dictionary<string, MergedVpnRegion>();

            // Region names depend on the request language, so a locale change forces all four
            // lists to refresh in the background.
            GetText.L.LocaleChanged += (s, e) =>
            {
                AsyncHelper.BeginExecute(() =>
                {
                    RequestServers(true);
                });
            };

            _apiClient.AddCustomRequestCompleteHook<RegionListRequest, RegionListResponse>
            (
                (request, response) =>
                {
                    lock (REGION_RESPONSE_LOCK)
                    {
                        // A failed reply changes no state and leaves the refresh timestamp
                        // unchanged.
                        if (response?.Regions == null)
                        {
                            Log.Warning("VpnServerManager", "Region list response failed.");
                            return;
                        }

                        if (request.Type == RegionListRequest.TYPE_OPENVPN)
                        {
                            ProcessRegionResponse(_currentOvpnIDs, response.Regions, request.RegionIp, true);
                            // Stores the next refresh as a Unix timestamp. With a ttl of 7200, the
                            // list is due two hours from now, and RequestServers asks again an
                            // hour before that.
                            VpnRegionList.Instance.OpenVpnRefreshUtc = DateTime.UtcNow.AddSeconds(response.Ttl).ToUnixTimestamp();
                        }
                        else
                        {
                            ProcessRegionResponse(_currentIkev2IDs, response.Regions, request.RegionIp, false);
                            VpnRegionList.Instance.Ikev2RefreshUtc = DateTime.UtcNow.AddSeconds(response.Ttl).ToUnixTimestamp();
                        }

                        Prune(_currentOvpnIDs, _currentIkev2IDs);
                        VpnRegionList.Instance.Update(_mergedRegions.Select(p => p.Value).ToArray());
                        VpnRegionList.SaveInstance();
                    }
                }
            );
        }

        /// <summary>
        /// Rebuilds one protocol's id list from a reply. The entry with id "0" is skipped, and
        /// every other region on the same Host is flagged as nearest. For example, with "0" and "5"
        /// on host a and "7" on host b, the list becomes 5 and 7, and only 5 is flagged. A region
        /// that throws is logged and skipped, but its id was already added.
        /// </summary>
        private void ProcessRegionResponse(List<string> ids, VpnRegion[] regions, bool isIpAddress, bool isOvpn)
        {
            ids.Clear();
            var nearestRegion = regions.FirstOrDefault(p => p.Id?.Equals("0", StringComparison.OrdinalIgnoreCase) ?? false);

            foreach (var region in regions)
            {
                if (nearestRegion != null && region.Id == nearestRegion.Id)
                {
                    continue;
                }

                try
                {
                    ids.Add(region.Id);
                    AddRegion
                    (
                        region,
                        isIpAddress,
                        isOvpn,
                        nearestRegion != null && region.Host == nearestRegion.Host
                    );
                }
                catch (Exception ex)
                {
                    Log.Exception("VpnServerManager", ex, $"Exception occurred while processing region {region?.Id}.");
                }
            }
        }

        /// <summary>
        /// Creates the entry on first sight and overwrites its id, name and nearest flag on every
        /// reply, so the last reply processed decides them. Only OpenVPN replies also set port and
        /// protocol.
        /// </summary>
        private void AddRegion(VpnRegion region, bool isIpAddress, bool isOvpn, bool isNearest)
        {
            if (!_mergedRegions.ContainsKey(region.Id))
            {
                _mergedRegions.Add(region.Id, new MergedVpnRegion());
            }

            _mergedRegions[region.Id].Id = region.Id;
            _mergedRegions[region.Id].Name = region.Name;
            _mergedRegions[region.Id].IsNearest = isNearest;

            if (isOvpn)
            {
                _mergedRegions[region.Id].OpenVpnPort = region.Port;
                _mergedRegions[region.Id].OpenVpnProtocol = region.Protocol;

                if (isIpAddress)
                {
                    _mergedRegions[region.Id].OpenVpnIpAddress = region.Host;
                }
                else
                {
                    _mergedRegions[region.Id].OpenVpnHostname = region.Host;
                }
            }
            else
            {
                if (isIpAddress)
                {
                    _mergedRegions[region.Id].Ikev2IpAddress = region.Host;
                }
                else
                {
                    _mergedRegions[region.Id].Ikev2Hostname = region.Host;
                }
            }
        }

        /// <summary>
        /// Removes entries whose id appears in neither protocol's latest list. It returns early
        /// while either list is empty, so no region is dropped before both protocols have replied.
        /// </summary>
        private void Prune(List<string> ovpnIDs, List<string> ikev2IDs)
        {
            if (ovpnIDs == null || ikev2IDs == null)
            {
                return;
            }

            if (!ovpnIDs.Any() || !ikev2IDs.Any())
            {
                return;
            }

            try
            {
                var ids = new List<string>();
                ids.AddRange(ovpnIDs);
                ids.AddRange(ikev2IDs);
                var distinctIds = ids.Distinct();

                var unusedKeys = _mergedRegions.Keys
                    .Where(p => !distinctIds.Contains(p))
                    .ToArray();

                if (!unusedKeys.Any())
                {
                    return;
                }

                Log.Info("VpnServerManager", $"Pruning unused IDs: {string.Join(", ", unusedKeys)}");
                foreach (var key in unusedKeys)
                {
                    _mergedRegions.Remove(key);
                }
            }
            catch (Exception ex)
            {
                Log.Exception("VpnServerManager", ex, "Exception occurred while pruning regions.");
            }
        }

        /// <summary>
        /// Requests both forms of a protocol when the call is forced, when no regions are saved, or
        /// when the protocol is within 3600 seconds of its refresh timestamp or past it. For
        /// example, with refresh 10000 and now 6500, 6400 is less than 6500, so the protocol is
        /// requested. Returns the started handles, which is an empty list when nothing is due.
        /// </summary>
        public List<IAsyncResult> RequestServers(bool forceUpdate = false)
        {
            var ars = new List<IAsyncResult>();
            var list = VpnRegionList.Instance;
            var now = DateTime.UtcNow.ToUnixTimestamp();

            if (forceUpdate || list.Ikev2RefreshUtc - 3600 < now || !list.Regions.Any())
            {
                ars.Add(RegionListRequest.BeginExecuteIkev2Host(_apiClient));
                ars.Add(RegionListRequest.BeginExecuteIkev2Ip(_apiClient));
            }

            if (forceUpdate || list.OpenVpnRefreshUtc - 3600 < now || !list.Regions.Any())
            {
                ars.Add(RegionListRequest.BeginExecuteOvpnHost(_apiClient));
                ars.Add(RegionListRequest.BeginExecuteOvpnIp(_apiClient));
            }

            return ars;
        }
    }

    /// <summary>
    /// Holds the persisted merged regions, stored under "vpnRegions", together with each protocol's
    /// refresh timestamp.
    /// </summary>
    public class VpnRegionList : Loadable<VpnRegionList>
    {
        public long Ikev2RefreshUtc { get; set; }
        public long OpenVpnRefreshUtc { get; set; }

        private object LOCK = new object();

        [Newtonsoft.Json.JsonProperty("vpnRegions")]
        MergedVpnRegion[] _regions { get; set; }

        /// <summary>
        /// Each read returns a copy of the array, but the region objects in it are shared.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public IEnumerable<MergedVpnRegion> Regions => GetShallowClone();

        public MergedVpnRegion[] GetShallowClone()
        {
            lock (LOCK)
            {
                if (_regions == null)
                {
                    return new MergedVpnRegion[] { };
                }
                return (MergedVpnRegion[])_regions.Clone();
            }
        }

        /// <summary>
        /// Swaps the array under the lock, then saves and raises LocationsUpdated outside the lock.
        /// </summary>
        public void Update(MergedVpnRegion[] regions)
        {
            lock (LOCK)
            {
                _regions = regions;
            }
            VpnRegionList.SaveInstance();
            OnLocationsUpdated();
        }

        public event EventHandler LocationsUpdated;
        protected virtual void OnLocationsUpdated()
        {
            LocationsUpdated?.Invoke(this, new EventArgs());
        }
    
        protected override string CustomDeserializeStep(string source)
        {
            return source;
        }

        protected override string CustomSerializeStep(string source)
        {
            return source;
        }

        protected override string getLoadPath()
        {
            return System.IO.Path.Combine(Utilizr.Info.AppInfo.DataDirectory, "location_list.dat");
        }
    }
}
