/*
 * Defines a GET for VPN account expiry. Expiry is a nullable long, so an absent or null value
 * stays null rather than becoming 0.
 */
using Newtonsoft.Json;
using CyleRia.Api.Constants;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetVpnAccountExpiryRequest : AbstractRequest<BaseResponse<GetVPNAccountExpiryResponse>>
    {
        public override string Endpoint { get; } = ApiStrings.VpnAccountExpiry;
        public override RequestMethod Method => RequestMethod.GET;
    }

    public class GetVPNAccountExpiryResponse
    {
        [JsonProperty("expiry")]
        public long? Expiry { get; set; }
    }
}
