// Stand-in for the blog feed: GET /blog/feed answers the items of data/blog.json.
namespace Security.Servers
{
    public sealed class BlogFeed : IService
    {
        private readonly string _feed = StandInServer.ReadData("blog.json");

        public bool Handle(Exchange exchange)
        {
            if (exchange.Path != "/blog/feed")
                return false;
            exchange.Reply(200, Newtonsoft.Json.Linq.JObject.Parse(_feed));
            return true;
        }
    }
}
