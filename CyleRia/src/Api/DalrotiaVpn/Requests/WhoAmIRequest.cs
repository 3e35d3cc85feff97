/*
 * Describes an unauthenticated GET to /v1/whoami with no query parameters of its own. The reply
 * gives the IP address the server sees, along with its geolocated country and state.
 */
using Utilizr.Rest;

namespace CyleRia.Api.DalrotiaVpn.Requests
{
    public class WhoAmIRequest : AbstractVpnRequest<WhoAmIReponse>
    {
        public override string Endpoint => @"/v1/whoami";
        public override RequestMethod Method => RequestMethod.Get;
        public override bool AuthenticationRequired => false;
    }

    public class WhoAmIReponse
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "ip")]
        public string IpAddress { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "geoloc_country")]
        public string Country { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "geoloc_state")]
        public string State { get; set; }
    }
}
