/*
 * Defines a GET for the user's current plan. The reply maps the plan name, code, expiry and
 * discount, then upsell fields for each product and pre-renewal and auc flags.
 */
using System;
using Newtonsoft.Json;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetPlanRequest : AbstractRequest<BaseResponse<GetPlanResponse>>
    {
        public GetPlanRequest()
        {

        }

        public override string Endpoint
        {
            get
            {
                return "v1/stripe/get-plan";
            }
        }
        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.GET;
            }
        }
    }

    public class GetPlanResponse
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("planCode")]
        public string planCode { get; set; }
        /// <summary>
        /// Json.NET parses a date string into this non-nullable DateTime. An absent field leaves
        /// DateTime.MinValue, while a JSON null fails deserialization of the whole response.
        /// </summary>
        [JsonProperty("expiry")]
        public DateTime expiry { get; set; }
        [JsonProperty("discountPercentage")]
        public double discountPercentage { get; set; }
        [JsonProperty("totalAvUpsellActive")]
        public bool TotalAvUpsellActive { get; set; }
        [JsonProperty("totalAvUpsellExpired")]
        public bool TotalAvUpsellExpired { get; set; }
        /// <summary>
        /// Held as a plain long, unlike the DateTime expiry above, so the two expiry fields need
        /// different handling.
        /// </summary>
        [JsonProperty("totalAvUpsellExpiry")]
        public long TotalAvUpsellExpiry { get; set; }
        /// <summary>
        /// Total AV and total password carry only active and expired flags, plus an expiry for AV,
        /// with no IsUpsell or discount field.
        /// </summary>
        [JsonProperty("totalPasswordUpsellActive")]
        public bool TotalPasswordUpsellActive { get; set; }
        [JsonProperty("totalPasswordUpsellExpired")]
        public bool TotalPasswordUpsellExpired { get; set; }
        [JsonProperty("vpnIsUpsell")]
        public bool VpnIsUpsell { get; set; }
        [JsonProperty("vpnUpsellActive")]
        public bool VpnUpsellActive { get; set; }
        [JsonProperty("vpnUpsellExpired")]
        public bool VpnUpsellExpired { get; set; }
        [JsonProperty("vpnDiscount")]
        public double VpnDiscountPercentage { get; set; }
        [JsonProperty("adblockIsUpsell")]
        public bool AdblockIsUpsell { get; set; }
        [JsonProperty("adblockUpsellActive")]
        public bool AdblockUpsellActive { get; set; }
        [JsonProperty("adblockUpsellExpired")]
        public bool AdblockUpsellExpired { get; set; }
        [JsonProperty("adblockDiscount")]
        public double AdblockDiscountPercentage { get; set; }
        /// <summary>
        /// The JSON prefix passva maps to the PwdVault properties and idpro to IdPro. The idpro
        /// discount property drops the Percentage suffix the others carry.
        /// </summary>
        [JsonProperty("passvaIsUpsell")]
        public bool PwdVaultIsUpsell { get; set; }
        [JsonProperty("passvaUpsellActive")]
        public bool PwdVaultUpsellActive { get; set; }
        [JsonProperty("passvaUpsellExpired")]
        public bool PwdVaultUpsellExpired { get; set; }
        [JsonProperty("passvaDiscount")]
        public double PwdVaultDiscountPercentage { get; set; }
        [JsonProperty("idproIsUpsell")]
        public bool IdProIsUpsell { get; set; }
        [JsonProperty("idproUpsellActive")]
        public bool IdProUpsellActive { get; set; }
        [JsonProperty("idproUpsellExpired")]
        public bool IdProUpsellExpired { get; set; }
        [JsonProperty("idproDiscount")]
        public double IdProDiscount { get; set; }
        /// <summary>
        /// Missing booleans read as false and missing discounts as 0.
        /// </summary>
        [JsonProperty("preRenewalEligible")]
        public bool PreRenewalEligible { get; set; }
        [JsonProperty("preRenewalDiscount")]
        public double PreRenewalDiscount { get; set; }
        [JsonProperty("aucEnabled")]
        public bool AucEnabled { get; set; }
    }
}
