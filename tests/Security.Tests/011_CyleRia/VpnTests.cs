using System;
using System.Linq;
using CyleRia;
using CyleRia.Api.DalrotiaVpn;
using CyleRia.Api.DalrotiaVpn.Requests;
using CyleRia.Api.Requests;
using CyleRia.Blog;
using Utilizr.Geo;
using Utilizr.Rest;
using Xunit;

namespace Security.Tests.CyleRia
{
    public class VpnTests
    {
        [Fact]
        public void RequestServers_MergesRegionsPerId_RaisesLocationsUpdated_AndCaches()
        {
            var manager = new VpnServerManager(new VpnApiClient(StandIn.Url, "device-1"));
            var updates = 0;
            VpnRegionList.Instance.LocationsUpdated += (s, e) => updates++;

            foreach (var request in manager.RequestServers(true))
                Assert.True(request.AsyncWaitHandle.WaitOne(20000));

            Assert.Equal(4, updates);
            VpnRegionList.ReloadInstance();
            var regions = VpnRegionList.Instance.Regions.ToDictionary(r => r.Id);
            Assert.Equal(new[] { "10", "20", "30" }, regions.Keys.OrderBy(id => id));
            var uk = regions["10"];
            Assert.Equal(("gb-lon.vpn.test", "192.0.2.10", "gb-lon.vpn.test", "192.0.2.10", 1194, "udp"),
                (uk.Ikev2Hostname, uk.Ikev2IpAddress, uk.OpenVpnHostname, uk.OpenVpnIpAddress, uk.OpenVpnPort, uk.OpenVpnProtocol));
            Assert.True(uk.IsNearest && !regions["20"].IsNearest);
            Assert.Empty(manager.RequestServers());
        }

        [Fact]
        public void GetNearestServer_PicksClosestInTheCountry_ElseClosestOverall()
        {
            var london = new VpnLocation { CountryCode = "GB", GeoCoordinate = new GeoCoordinate(51.51, -0.13) };
            var edinburgh = new VpnLocation { CountryCode = "GB", GeoCoordinate = new GeoCoordinate(55.95, -3.19) };
            var paris = new VpnLocation { CountryCode = "FR", GeoCoordinate = new GeoCoordinate(48.86, 2.35) };
            VpnLocationList.Instance.Update(new[] { edinburgh, london, paris });
            var lille = new GeoCoordinate(50.63, 3.06);

            Assert.Same(paris, VpnLocationList.Instance.GetNearestServer(lille));
            Assert.Same(london, VpnLocationList.Instance.GetNearestServer("GB", lille));
            Assert.Same(paris, VpnLocationList.Instance.GetNearestServer("DE", lille));
        }

        [Fact]
        public void BlogFeed_ComesFromTheFeedSetting_NewestFirst()
        {
            GetBlogFeedRequest.FeedUrl = StandIn.Url + "blog/feed";

            var feed = new BlogApiClient(StandIn.Url).ExecuteRequest(new GetBlogFeedRequest()).FeedAsList();

            Assert.Equal(new[] { "What a VPN does", "Keep your passwords safe" }, feed.Select(i => i.Title));
        }
    }
}
