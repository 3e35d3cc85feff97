/*
 * Asks account/getlastupdate for the account's last update time and a recheck interval, both as
 * Int32 values. LogRequests has no initializer, so it returns false, the default.
 */
using System;
using Newtonsoft.Json;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetAccountLastUpdateRequest : AbstractRequest<BaseResponse<GetAccountLastUpdateResponse>>
    {
        public override String Endpoint {
            get {
                return "account/getlastupdate";
            }
        }
        public override RequestMethod Method {
            get {
                return RequestMethod.GET;
            }
        }
        /// <summary>
        /// A getter-only auto-property with no initializer, so it always returns false.
        /// </summary>
        protected override Boolean LogRequests { get; }
    }

    public class GetAccountLastUpdateResponse
    {
        [JsonProperty("lastUpdateTime")]
        public Int32 LastUpdateTime { get; set; }
        [JsonProperty("recheckInterval")]
        public Int32 RecheckInterval { get; set; }
    }
}
