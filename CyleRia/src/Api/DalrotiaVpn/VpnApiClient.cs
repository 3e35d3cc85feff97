using System;
using System.Linq;
using System.Net;
using System.Reflection;
using Utilizr.Rest;

namespace CyleRia.Api.DalrotiaVpn
{
    /// <summary>
    /// Client of the VPN API: region lists, licence, traffic, probe and whoami for one device.
    /// </summary>
    public class VpnApiClient : RestClient
    {
        public VpnApiClient(string serviceUrl, string deviceId) : base(new JsonRestSerializer())
        {
            ServiceUrl = serviceUrl;
            DeviceId = deviceId;
        }

        public string DeviceId { get; }

        /// <summary>
        /// The VPN access token (GetDalrotiaVPNAccountRequest), sent as a bearer token.
        /// </summary>
        public string Token { get; set; }

        public override void AddRequestHeaders<TResponse>(HttpWebRequest request, string postData, AbstractRequest<TResponse> requestObj)
        {
            request.Accept = "application/json";
            if (requestObj is AbstractVpnRequest<TResponse> vpnRequest && vpnRequest.AuthenticationRequired && !string.IsNullOrEmpty(Token))
            {
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + Token;
            }
        }

        /// <summary>
        /// Appends each [UriQueryParameter] property of the request that has a value; a bool is sent as 1 or 0.
        /// </summary>
        public static string AddQueryParameters(object request, string url)
        {
            var parameters = request.GetType().GetProperties()
                .Select(p => new { p.GetCustomAttribute<UriQueryParameterAttribute>()?.ParameterName, Value = p.GetValue(request) })
                .Where(p => p.ParameterName != null && p.Value != null)
                .Select(p => p.ParameterName + "=" + Uri.EscapeDataString(p.Value is bool b ? (b ? "1" : "0") : p.Value.ToString()));
            var query = string.Join("&", parameters);
            if (query.Length == 0)
            {
                return url;
            }
            return url + (url.Contains("?") ? "&" : "?") + query;
        }
    }
}
