using Utilizr.Rest;

namespace CyleRia.Blog
{
    public class GetBlogFeedRequest : AbstractRequest<GetBlogFeedResponse>
    {
 
        /// <summary>
        /// An absolute endpoint, so the request does not depend on the client's service URL.
        /// </summary>
        public override string Endpoint => "https://blog.windscribe.com/feeds/windows";

        public override RequestMethod Method => RequestMethod.GET;

        public GetBlogFeedRequest()
        {
        }


    }    
}
