using Utilizr.Geo;

namespace CyleRia
{
    /// <summary>
    /// One VPN server of the older server list (VpnLocationList).
    /// </summary>
    public class VpnLocation
    {
        /// <summary>
        /// The server's region id in the VPN API.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// ISO 3166 alpha-2, e.g. "GB".
        /// </summary>
        public string CountryCode { get; set; }

        public GeoCoordinate GeoCoordinate { get; set; }
    }
}
