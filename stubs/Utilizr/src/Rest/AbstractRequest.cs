// Stand-in for Utilizr.Rest.AbstractRequest<T> (the maker's REST library): one web request; its public properties are the JSON body.
using System.Net;
using Newtonsoft.Json;

namespace Utilizr.Rest
{
    public abstract class AbstractRequest<TResponse>
    {
        [JsonIgnore]
        public abstract string Endpoint { get; }

        [JsonIgnore]
        public abstract RequestMethod Method { get; }

        /// <summary>
        /// The client that runs the request; set just before it is sent.
        /// </summary>
        [JsonIgnore]
        public RestClient RestClient { get; internal set; }

        protected internal virtual bool LogRequests => true;

        /// <summary>
        /// Milliseconds before the request gives up; HttpWebRequest's own default unless a request names one.
        /// </summary>
        protected internal virtual int RequestTimeout => 100000;

        protected internal virtual void ApplyRequestSpecificHeaders(HttpWebRequest request) { }

        /// <summary>
        /// Runs on the reply before the client's request-complete hooks.
        /// </summary>
        protected internal virtual void PostProcessing(TResponse response) { }

        protected internal virtual object GetObjectForRequestLogging() => this;

        /// <summary>
        /// Gets a copy of the reply, so masking values here leaves the caller's reply intact.
        /// </summary>
        protected internal virtual TResponse GetObjectForResponseLogging(TResponse response) => response;

        protected internal virtual string ApplyRequestSpecificQueryParameters(string fullUrl) => fullUrl;
    }
}
