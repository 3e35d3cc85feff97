/*
 * Requests the VPN account, with a ForceFresh flag put into the endpoint as 1 or 0, and masks four
 * credential fields before logging. The response maps identity, two username/password pairs,
 * throughput, location and status.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CyleRia.Api.Constants;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetVPNAccountRequest : AbstractRequest<BaseResponse<GetVPNAccountResponse>>
    {
        /// <summary>
        /// JsonIgnore keeps it out of serialization; Endpoint reads it on every access, so setting
        /// it after construction still takes effect.
        /// </summary>
        [JsonIgnore]
        public bool ForceFresh{ get; set; }
        public override string Endpoint
        {
            get
            {
                return String.Format(ApiStrings.VpnAccount, (ForceFresh ? 1 : 0));
            }
        }

        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.GET;
            }
        }

        protected override BaseResponse<GetVPNAccountResponse> GetObjectForResponseLogging( BaseResponse<GetVPNAccountResponse> response )
        {
            // Masking is applied to whatever the base method returns, covering both the Ikev pair
            // and the plain username and password.
            var obj = base.GetObjectForResponseLogging(response);
            obj.Result.IkevPassword = ApiStrings.MaskedValue;
            obj.Result.IkevUsername = ApiStrings.MaskedValue;
            obj.Result.Username = ApiStrings.MaskedValue;
            obj.Result.Password = ApiStrings.MaskedValue;
            return obj;
        }
    }
    
    public class GetVPNAccountResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
        [JsonProperty("ikevUsername")]
        public string IkevUsername { get; set; }
        [JsonProperty("ikevPassword")]
        public string IkevPassword { get; set; }
        [JsonProperty("throughput")]
        public string Throughput { get; set; }
        /// <summary>
        /// NullValueHandling.Ignore skips a JSON null rather than failing on this non-nullable
        /// bool, leaving it false.
        /// </summary>
        [JsonProperty("isSuperCharged", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsSuperCharged { get; set; }
        /// <summary>
        /// StringEnumConverter reads the status by enum name; a name with no matching AccountStatus
        /// member fails deserialization.
        /// </summary>
        [JsonProperty("status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AccountStatus Status { get; set; }
        [JsonProperty("latLong")]
        public string LatLong { get; set; }
    }
}
