using System.Globalization;
using CyleRia.Api.DalrotiaVpn;
using SharedDesktop.Vpn;

namespace Engine.Win.Vpn
{
    /// <summary>
    /// A VPN API region as the GUI lists it.
    /// </summary>
    public class VpnServer : IVpnServer
    {
        private readonly MergedVpnRegion _region;
        private CultureInfo _culture = CultureInfo.CurrentUICulture;

        public VpnServer(MergedVpnRegion region, bool isNearest, bool isFavourite)
        {
            _region = region;
            IsNearest = isNearest;
            IsFavourite = isFavourite;
        }

        public string Id => _region.Id;

        /// <summary>
        /// The region's name, which the VPN API gives in the language asked for, in capitals.
        /// </summary>
        public string DisplayNameUpper => _region.Name?.ToUpper(_culture);

        public string[] Ikev2Hostnames => Addresses(_region.Ikev2Hostname);

        public string[] OpenVpnIpAddresses => Addresses(_region.OpenVpnIpAddress);

        /// <summary>
        /// The nearest first, then the favourites, then by name.
        /// </summary>
        public string SortAscValue => (IsNearest ? "0" : IsFavourite ? "1" : "2") + DisplayNameUpper;

        public bool IsFavourite { get; set; }

        public bool IsNearest { get; }

        public void InvalidateLocale(string ieftLanguageTag)
        {
            try
            {
                _culture = CultureInfo.GetCultureInfo(ieftLanguageTag);
            }
            catch (CultureNotFoundException)
            {
                _culture = CultureInfo.InvariantCulture;
            }
        }

        private static string[] Addresses(string address) => string.IsNullOrEmpty(address) ? new string[0] : new[] { address };
    }
}
