/*
 * Maps one purchasable add-on from the server's JSON onto properties. It also adds two values that
 * are computed on each read and never serialized: a currency symbol chosen from the currency code,
 * and the number of free term units implied by the discount.
 */
using Newtonsoft.Json;

namespace CyleRia.Api.Requests
{
    public class Addon
    {
        [JsonProperty("planCode")]
        public string PlanCode { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description {get; set; }

        [JsonProperty("imageLink")]
        public string ImageLink {get; set; }

        [JsonProperty("term")]
        public int Term {get; set; }

        [JsonProperty("discount")]
        public int Discount {get; set; }

        [JsonProperty("currency")]
        public string Currency {get; set; }

        [JsonProperty("price")]
        public double Price {get; set; }

        [JsonProperty("regularPrice")]
        public double RegularPrice {get; set; }

        [JsonProperty("hidden")]
        public bool Hidden {get; set; }

        [JsonProperty("userHas")]
        public bool UserHasAddon {get; set; }

        [JsonProperty("userCanBuy")]
        public bool UserCanBuy {get; set; }

        [JsonProperty("countPurchasedPast24")]
        public int PurchasedCountLast24 { get; set; }

        /// <summary>
        /// Matching ignores case because the code is lowered first. Currency must be non-null, or
        /// ToLower throws.
        /// </summary>
        [JsonIgnore]
        public char CurrencySymbol
        {
            get
            {
                switch (Currency.ToLower())
                {
                    case "gbp":
                        return '£';
                    case "eur":
                        return '€';
                    case "aud":
                    case "cad":
                    case "usd":
                        return '$';
                    // Any unrecognised code, such as "jpy", also falls back to '$'.
                    default:
                        return '$';
                }
            }
        }

        [JsonIgnore]
        public double TermFree
        {
            get
            {
                // Dividing by 100.0 keeps the percentage fractional; integer division would give 0
                // for any Discount under 100. For example, Term 12 and Discount 25 give 12 * 0.25
                // = 3.0.
                return Term * ( Discount / 100.0 );
            }
        }
    }
}
