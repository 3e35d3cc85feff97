/*
 * Describes the unauthenticated GET to /v1/regions and its reply. Four static helpers build and
 * start the variants: OpenVPN or IKEv2 servers, each listed by host name or, with RegionIp set, by
 * IP address. All four take the device id from the client and the language from the current
 * locale. The returned IAsyncResult lets a caller wait, while the reply is consumed by the
 * completion hook that VpnServerManager registers for this request type.
 */
using System;
using Utilizr.Rest;

namespace CyleRia.Api.DalrotiaVpn.Requests
{
    public class RegionListRequest : AbstractVpnRequest<RegionListResponse>
    {
        /// <summary>
        /// VpnServerManager compares Type against TYPE_OPENVPN only, so a request with any other
        /// type is merged as IKEv2.
        /// </summary>
        public static string TYPE_OPENVPN = "OPENVPN";
        public static string TYPE_IKEV2 = "IKEV2";

        public override string Endpoint => @"/v1/regions";
        public override bool AuthenticationRequired => false;
        public override RequestMethod Method => RequestMethod.Get;

        [UriQueryParameter(ParameterName = "type")]
        public string Type { get; set; }

        [UriQueryParameter(ParameterName = "lang")]
        public string Lang { get; set; }

        /// <summary>
        /// Defaults to false. When true, VpnServerManager stores the reply's Host values as IP
        /// addresses rather than host names.
        /// </summary>
        [UriQueryParameter(ParameterName = "region_ip")]
        public bool RegionIp { get; set; }

        [UriQueryParameter(ParameterName = "device_id")]
        public string DeviceId { get; set; }

        protected override string ApplyRequestSpecificQueryParameters(string fullUrl)
        {
            return VpnApiClient.AddQueryParameters(this, fullUrl);
        }

        public static IAsyncResult BeginExecuteIkev2Host(VpnApiClient client)
        {
            return client.BeginExecuteRequest(new RegionListRequest
            {
                DeviceId = client.DeviceId,
                Lang = GetText.L.CurrentLanguage,
                Type = RegionListRequest.TYPE_IKEV2
            });
        }

        public static IAsyncResult BeginExecuteIkev2Ip(VpnApiClient client)
        {
            return client.BeginExecuteRequest(new RegionListRequest
            {
                DeviceId = client.DeviceId,
                Lang = GetText.L.CurrentLanguage,
                Type = RegionListRequest.TYPE_IKEV2,
                RegionIp = true
            });
        }

        public static IAsyncResult BeginExecuteOvpnHost(VpnApiClient client)
        {
            return client.BeginExecuteRequest(new RegionListRequest
            {
                DeviceId = client.DeviceId,
                Lang = GetText.L.CurrentLanguage,
                Type = RegionListRequest.TYPE_OPENVPN
            });
        }

        public static IAsyncResult BeginExecuteOvpnIp(VpnApiClient client)
        {
            return client.BeginExecuteRequest(new RegionListRequest
            {
                DeviceId = client.DeviceId,
                Lang = GetText.L.CurrentLanguage,
                Type = RegionListRequest.TYPE_OPENVPN,
                RegionIp = true
            });
        }
    }

    public class RegionListResponse
    {
        /// <summary>
        /// A null array makes VpnServerManager log a failure and discard the reply. An entry whose
        /// id is "0" marks the nearest region rather than a real one.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "regions")]
        public VpnRegion[] Regions { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "lang")]
        public string Lang { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "default")]
        public string Default { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Number of seconds the list stays current. VpnServerManager adds it to the current UTC
        /// time to set that protocol's next refresh timestamp.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "ttl")]
        public long Ttl { get; set; }
    }

    [System.Diagnostics.DebuggerDisplay("Name={Name}, Host={Host}, Protocol={Protocol}")]
    public class VpnRegion
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "host")]
        public string Host { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "port")]
        public int Port { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "protocol")]
        public string Protocol { get; set; }
    }
}
