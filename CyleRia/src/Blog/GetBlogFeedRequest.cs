using Utilizr.Rest;

namespace CyleRia.Blog
{
    public class GetBlogFeedRequest : AbstractRequest<GetBlogFeedResponse>
    {
 
        /// <summary>
        /// An absolute endpoint, so the request does not depend on the client's service URL.
        /// A run points it elsewhere (e.g. at Config.BlogUrl) by setting FeedUrl.
        /// </summary>
        public override string Endpoint => FeedUrl;

        public static string FeedUrl { get; set; } = "https://blog.windscribe.com/feeds/windows";

        public override RequestMethod Method => RequestMethod.GET;

        public GetBlogFeedRequest()
        {
        }


    }    
}
