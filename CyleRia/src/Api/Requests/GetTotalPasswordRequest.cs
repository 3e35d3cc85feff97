/*
 * Defines a GET asking whether total password was purchased. Both fields are nullable, so a
 * missing or null value stays null and is told apart from false or an actual date.
 */
using System;
using Newtonsoft.Json;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetTotalPasswordRequest : AbstractRequest<BaseResponse<GetTotalPasswordResponse>>
    {
        public override string Endpoint
        {
            get
            {
                return "v1/total-password/purchased";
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
    
    public class GetTotalPasswordResponse
    {
        [JsonProperty("isConfigured")]
        public bool? IsConfigured { get; set; }

        [JsonProperty("purchaseDate")]
        public DateTime? Purchased { get; set; }
    }
}
