// Stand-in for Utilizr.Rest.RestClient (the maker's REST library): JSON requests over HttpWebRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Utilizr.Logging;

namespace Utilizr.Rest
{
    /// <summary>
    /// Sends a request to its Endpoint resolved against ServiceUrl (an absolute Endpoint stands alone), with the
    /// request's JSON as the body of anything but GET. A reply outside 2xx throws ApiException.
    /// </summary>
    public class RestClient
    {
        private const string LOG_CAT = "REST";
        private readonly JsonRestSerializer _serializer;
        private readonly List<Action<object, object>> _completeHooks = new List<Action<object, object>>();

        public RestClient(JsonRestSerializer serializer)
        {
            _serializer = serializer;
        }

        public virtual string ServiceUrl { get; set; }

        public virtual void AddRequestHeaders<TResponse>(HttpWebRequest request, string postData, AbstractRequest<TResponse> requestObj) { }

        /// <summary>
        /// The hook runs after every request of type TRequest, with a null reply when the request failed.
        /// </summary>
        public void AddCustomRequestCompleteHook<TRequest, TResponse>(Action<TRequest, TResponse> hook) where TRequest : AbstractRequest<TResponse>
        {
            lock (_completeHooks)
            {
                _completeHooks.Add((request, response) =>
                {
                    if (request is TRequest typed)
                        hook(typed, response is TResponse reply ? reply : default);
                });
            }
        }

        public TResponse ExecuteRequest<TResponse>(AbstractRequest<TResponse> request)
        {
            request.RestClient = this;
            var response = default(TResponse);
            try
            {
                response = Send(request);
                request.PostProcessing(response);
                return response;
            }
            finally
            {
                Action<object, object>[] hooks;
                lock (_completeHooks)
                    hooks = _completeHooks.ToArray();
                foreach (var hook in hooks)
                    hook(request, response);
            }
        }

        public IAsyncResult BeginExecuteRequest<TResponse>(AbstractRequest<TResponse> request)
        {
            return Task.Run(() => ExecuteRequest(request));
        }

        /// <summary>
        /// Sends the request on a background thread and calls callback when the reply is in; EndExecuteRequest gives it.
        /// </summary>
        public IAsyncResult BeginExecuteRequest<TResponse>(AbstractRequest<TResponse> request, AsyncCallback callback)
        {
            return Async.AsyncHelper<TResponse>.BeginExecute(() => ExecuteRequest(request), callback);
        }

        /// <summary>
        /// The reply to a request begun with a callback; throws what sending it threw (ApiException outside 2xx).
        /// </summary>
        public TResponse EndExecuteRequest<TResponse>(IAsyncResult result, AbstractRequest<TResponse> request)
        {
            return Async.AsyncHelper<TResponse>.EndExecute(result);
        }

        private TResponse Send<TResponse>(AbstractRequest<TResponse> request)
        {
            var url = request.ApplyRequestSpecificQueryParameters(new Uri(new Uri(ServiceUrl), request.Endpoint).ToString());
            var http = (HttpWebRequest)WebRequest.Create(url);
            http.Method = request.Method.ToString().ToUpperInvariant();
            http.Timeout = request.RequestTimeout;
            var postData = request.Method == RequestMethod.GET ? "" : _serializer.Serialize(request);
            AddRequestHeaders(http, postData, request);
            request.ApplyRequestSpecificHeaders(http);
            if (request.LogRequests)
                Log.Info(LOG_CAT, "{0} {1} {2}", http.Method, url, _serializer.Serialize(request.GetObjectForRequestLogging()));

            if (postData.Length > 0)
            {
                var body = Encoding.UTF8.GetBytes(postData);
                http.ContentType = "application/json";
                using (var stream = http.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }

            string text;
            try
            {
                using (var reply = (HttpWebResponse)http.GetResponse())
                    text = Read(reply);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse failed)
            {
                using (failed)
                    throw new ApiException((int)failed.StatusCode, Read(failed), ex);
            }

            if (request.LogRequests)
                Log.Info(LOG_CAT, "{0} {1} replied {2}", http.Method, url, _serializer.Serialize(request.GetObjectForResponseLogging(_serializer.Deserialize<TResponse>(text))));
            return _serializer.Deserialize<TResponse>(text);
        }

        private static string Read(HttpWebResponse reply)
        {
            using (var reader = new StreamReader(reply.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
