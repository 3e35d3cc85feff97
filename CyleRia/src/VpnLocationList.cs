/*
 * Cached list of VPN locations, persisted through Loadable. Reads hand out array copies taken
 * under a lock. Update replaces the array, saves it and then raises LocationsUpdated.
 * GetNearestServer narrows the list to a country when it has matches and otherwise uses every
 * location. It then picks the location closest to the user's coordinate, or a random one when no
 * coordinate is given.
 */
using Newtonsoft.Json;
using CyleRia.Api.Requests;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilizr;
using Utilizr.Extensions;
using Utilizr.Geo;
using Utilizr.Info;

namespace CyleRia
{
    public class VpnLocationList : Loadable<VpnLocationList>
    {
        /// <summary>
        /// Guards only the reference to the _locations array, not the VpnLocation objects inside
        /// it.
        /// </summary>
        private object LOCK = new object();

        public event EventHandler LocationsUpdated;

        [JsonProperty("vpnLocations")]
        VpnLocation[] _locations
        {
            get;
            set;
        }

        [JsonIgnore]
        public IEnumerable<VpnLocation> Locations => GetShallowClone();

        /// <summary>
        /// Shallow copy: a new array that holds the same VpnLocation objects. A null list becomes
        /// an empty array, so callers never receive null.
        /// </summary>
        public VpnLocation[] GetShallowClone()
        {
            lock (LOCK)
            {
                if (_locations == null)
                {
                    return new VpnLocation[0];
                }

                return (VpnLocation[])_locations.Clone();
            }
        }

        public void Update(VpnLocation[] locations)
        {
            lock (LOCK)
            {
                // The caller's array is stored as it is, without a copy.
                _locations = locations;
            }

            // Saving and raising the event happen after the lock is released.
            SaveInstance();
            OnLocationsUpdated();
        }

        public VpnLocation GetNearestServer(GeoCoordinate userCoordinate)
        {
            return GetNearestServer(null, userCoordinate);
        }

        /// <summary>
        /// Try and find a server by the ISO 3166 Alpha2 Country, then by users location, and then at random.
        /// </summary>
        /// <param name="iso3166countryCode">An ISO 3166 alpha 2 country code</param>
        public VpnLocation GetNearestServer(string iso3166countryCode, GeoCoordinate userCoordinate)
        {
            var filteredServers = Locations;

            if (!string.IsNullOrEmpty(iso3166countryCode))
            {
                // Compared with a case-sensitive ==, so "gb" does not match "GB". When nothing
                // matches, the search falls back to all locations.
                filteredServers = Locations.Where(a => a.CountryCode == iso3166countryCode);

                if (!filteredServers.Any())
                {
                    filteredServers = Locations;
                }
            }

            VpnLocation nearest = null;

            if (userCoordinate != null && filteredServers.Any())
            {
                nearest = filteredServers.OrderBy(x => x.GeoCoordinate?.GetDistanceTo(userCoordinate)).First();
            }
            else
            {
                // Also reached when the list is empty, in which case the result depends on the
                // Random extension.
                nearest = filteredServers.Random();
            }

            return nearest;
        }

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
            return Path.Combine(AppInfo.DataDirectory, "vpnLocations.dat");
        }
    }
}
