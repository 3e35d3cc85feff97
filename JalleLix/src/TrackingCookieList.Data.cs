using System.Collections.Generic;

namespace JalleLix
{
    public partial class TrackingCookieList
    {
        /// <summary>
        /// Hosts that set tracking cookies, as the cookie scan matches them (no leading dot), with the tracker's name.
        /// </summary>
        public static Dictionary<string, string> TrackingCookies { get; } = new Dictionary<string, string>
        {
            { "doubleclick.net", "DoubleClick" },
            { "google-analytics.com", "Google Analytics" },
            { "scorecardresearch.com", "ScoreCard Research" },
            { "quantserve.com", "Quantcast" },
            { "adnxs.com", "AppNexus" },
            { "advertising.com", "Advertising.com" },
            { "atdmt.com", "Atlas" },
            { "2o7.net", "Omniture" },
            { "omtrdc.net", "Omniture" },
            { "demdex.net", "Adobe Audience Manager" },
            { "bluekai.com", "BlueKai" },
            { "criteo.com", "Criteo" },
            { "addthis.com", "AddThis" },
            { "mathtag.com", "MediaMath" },
            { "rubiconproject.com", "Rubicon Project" },
            { "casalemedia.com", "Casale Media" },
            { "pubmatic.com", "PubMatic" },
            { "openx.net", "OpenX" },
            { "taboola.com", "Taboola" },
            { "outbrain.com", "Outbrain" },
            { "exelator.com", "eXelate" },
            { "krxd.net", "Krux" },
            { "adform.net", "Adform" },
            { "tapad.com", "Tapad" },
        };
    }
}
