using System;
using Newtonsoft.Json;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    /// <summary>
    /// Buys an add-on with the account's payment details, given the purchase token that GetAddonPurchaseTokenRequest
    /// handed out for it.
    /// </summary>
    public class PurchaseAddonRequest : AbstractRequest<BaseResponse<PurchaseAddonResponse>>
    {
        public override String Endpoint {
            get {
                return "addon/purchase";
            }
        }
        public override RequestMethod Method {
            get {
                return RequestMethod.POST;
            }
        }
        [JsonProperty("plancode")]
        public String PlanCode { get; set; }
        [JsonProperty("requestPurchaseToken")]
        public String RequestPurchaseToken { get; set; }
        public PurchaseAddonRequest(String planCode, String requestPurchaseToken) {
            PlanCode = planCode;
            RequestPurchaseToken = requestPurchaseToken;
        }
    }

    /// <summary>
    /// The receipt: prices in the add-on's currency.
    /// </summary>
    public class PurchaseAddonResponse
    {
        [JsonProperty("orderId")]
        public Int64 OrderId { get; set; }
        [JsonProperty("vat")]
        public Double Vat { get; set; }
        [JsonProperty("price")]
        public Double Price { get; set; }
        [JsonProperty("totalPrice")]
        public Double TotalPrice { get; set; }
        /// <summary>
        /// The billing email the receipt goes to.
        /// </summary>
        [JsonProperty("supportMailLinkSafe")]
        public String SupportMailLinkSafe { get; set; }
    }
}
