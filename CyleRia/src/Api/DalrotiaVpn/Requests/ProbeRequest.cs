/*
 * Describes an unauthenticated GET to /v1/probe and reads back a result string and an error
 * string. It sends a device id, protocol, region and version as query parameters. The constructor
 * sets the first three and leaves Version for the caller.
 */
using System;
using Utilizr.Rest;

namespace CyleRia.Api.DalrotiaVpn.Requests
{
    public class ProbeRequest : AbstractVpnRequest<ProbeReponse>
    {
        public override string Endpoint => @"/v1/probe";
        public override RequestMethod Method => RequestMethod.Get;
        public override bool AuthenticationRequired => false;

        [UriQueryParameter(ParameterName = "device_id")]
        public string DeviceId { get; set; }

        /// <summary>
        /// The protocol value is sent under the query name "type", not "protocol".
        /// </summary>
        [UriQueryParameter(ParameterName = "type")]
        public string Protocol { get; set; }

        [UriQueryParameter(ParameterName = "region")]
        public string Region { get; set; }

        [UriQueryParameter(ParameterName = "ver")]
        public string Version { get; set; }

        public ProbeRequest(string deviceId, string protocol, string regionId)
        {
            DeviceId = deviceId;
            Protocol = protocol;
            Region = regionId;
        }

        protected override string ApplyRequestSpecificQueryParameters(string fullUrl)
        {
            return VpnApiClient.AddQueryParameters(this, fullUrl);
        }
    }

    public class ProbeReponse
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "result")]
        public string Result { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "error")]
        public string Error { get; set; }
    }
}
