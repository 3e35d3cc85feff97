using System;
using System.Linq;
using CyleRia;
using CyleRia.Blog;
using Utilizr.Geo;
using Xunit;

namespace Security.Tests.CyleRia
{
    public class VpnTests
    {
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
