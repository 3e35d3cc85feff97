/*
 * Defines a GET for the user's trial. It reads back days through Json.NET's case-insensitive name
 * lookup, since days has no JsonProperty; it is 0 when absent.
 */
using Newtonsoft.Json;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetUserTrialRequest : AbstractRequest<BaseResponse<GetUserTrialResponse>>
    {
        public override string Endpoint
        {
            get
            {
                return "v1/user/get-trial";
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

    public class GetUserTrialResponse
    {
        public int days { get; set; }
    }
}
