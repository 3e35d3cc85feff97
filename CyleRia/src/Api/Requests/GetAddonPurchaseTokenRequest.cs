/*
 * Requests a purchase token for an addon plan with a POST to addon/getpurchasetoken. The plan code
 * goes out as "plancode". The reply has a boolean result and the token string.
 */
using System;
using Newtonsoft.Json;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetAddonPurchaseTokenRequest : AbstractRequest<BaseResponse<GetAddonPurchaseTokenResponse>>
    {
        public override String Endpoint {
            get {
                return "addon/getpurchasetoken";
            }
        }
        public override RequestMethod Method {
            get {
                return RequestMethod.POST;
            }
        }
        [JsonProperty("plancode")]
        public String PlanCode { get; set; }
        /// <summary>
        /// The plan code is sent exactly as passed, with no checking here.
        /// </summary>
        public GetAddonPurchaseTokenRequest(String planCode) {
            PlanCode = planCode;
        }
    }

    public class GetAddonPurchaseTokenResponse
    {
        [JsonProperty("result")]
        public Boolean Result { get; set; }
        [JsonProperty("requestPurchaseToken")]
        public String RequestPurchaseToken { get; set; }
    }
}
