/*
 * Describes a GET to /v1/traffic that sends the constructor's device id as its only query
 * parameter. It reads back the used amount and the limit, both long values that stay 0 when
 * missing from the JSON.
 */
using Utilizr.Rest;

namespace CyleRia.Api.DalrotiaVpn.Requests
{
    public class TrafficRequest : AbstractVpnRequest<TrafficResponse>
    {
        public override string Endpoint => @"/v1/traffic";
        public override RequestMethod Method => RequestMethod.Get;

        [UriQueryParameter(ParameterName = "device_id")]
        public string DeviceId { get; set; }

        public TrafficRequest(string device_id)
        {
            DeviceId = device_id;
        }

        protected override string ApplyRequestSpecificQueryParameters(string fullUrl)
        {
            return VpnApiClient.AddQueryParameters(this, fullUrl);
        }
    }

    public class TrafficResponse
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "used")]
        public long Used { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "limit")]
        public long Limit { get; set; }
    }
}
