/*
 * Requests a dalrotia VPN account and masks its token and username in response logs. It works out
 * when the token expires by reading the exp claim from the token's second dot-separated segment,
 * falling back to now plus TTL when that fails.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Utilizr.Rest;
using CyleRia.Api.Constants;
using Utilizr.Conversion;

namespace CyleRia.Api.Requests
{
    public class GetDalrotiaVPNAccountRequest : AbstractRequest<BaseResponse<GetDalrotiaVPNAccountResponse>>
    {
        public override RequestMethod Method => RequestMethod.GET;

        protected override BaseResponse<GetDalrotiaVPNAccountResponse> GetObjectForResponseLogging( BaseResponse<GetDalrotiaVPNAccountResponse> response )
        {
            var obj = base.GetObjectForResponseLogging( response );
            obj.Result.AccessToken = ApiStrings.MaskedValue;
            obj.Result.UserName = ApiStrings.MaskedValue;
            return obj;
        }

        public override string Endpoint { get; } = ApiStrings.DalrotiaVpnAccount;

        [JsonIgnore]
        public static int TTL { get; } = 3600;
    }

    public class GetDalrotiaVPNAccountResponse
    {
        [JsonProperty(PropertyName = "data")]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "username")]
        public string UserName { get; set; }

        public long GetExpiryTimestamp()
        {
            try
            {
                // Any failure here falls into the catch and the fallback: fewer than two segments,
                // characters outside standard Base64, JSON that does not parse, or a null token.
                var payload = AccessToken.Split( '.' )[1];
                int mod4 = payload.Length % 4;
                // Pads the segment to a multiple of four for Convert.FromBase64String. A
                // 10-character segment has mod4 2 and gains two '=', while a 12-character one
                // gains (4 - 0) % 4 = 0.
                payload += new string( '=', ( 4 - mod4 ) % 4 );
                var buffer = Convert.FromBase64String( payload );
                var vpnAccountPayload = JsonConvert.DeserializeObject<VpnAccountPayload>( Encoding.UTF8.GetString( buffer ) );
                // A missing exp leaves Expires at 0, so only a positive value is used.
                if( vpnAccountPayload.Expires > 0 )
                {
                    return vpnAccountPayload.Expires;
                }
            }
            catch( Exception )
            {
                // Ignore, fallback below
            }
            // The fallback is the current UTC Unix timestamp plus TTL (3600).
            return DateTime.UtcNow.ToUnixTimestamp() + GetDalrotiaVPNAccountRequest.TTL;
        }

        private class VpnAccountPayload
        {
            [JsonProperty(PropertyName = "jti")]
            public int JTI { get; set; }

            [JsonProperty( PropertyName = "data" )]
            public string Data { get; set; }

            [JsonProperty( PropertyName = "exp" )]
            public long Expires { get; set; }

            [JsonProperty( PropertyName = "iat" )]
            public long IAT { get; set; }
        }
    }
}
