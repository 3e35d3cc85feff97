/*
 * REST client for the blog feed that uses JSON serialization and a caller-supplied service URL,
 * and asks for JSON on every request.
 */
using System.Net;
using Utilizr.Rest;

namespace CyleRia.Blog
{
    public class BlogApiClient : RestClient
    {
        public BlogApiClient(string serviceUrl) : base(new JsonRestSerializer())
        {
            ServiceUrl = serviceUrl;
        }

        public override void AddRequestHeaders<TResponse>(HttpWebRequest request, string postData, AbstractRequest<TResponse> requestObj)
        {
            request.Accept = "application/json";
        }
    }
}
