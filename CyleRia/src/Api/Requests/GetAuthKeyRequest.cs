/*
 * Defines a parameterless GET to the fixed device auth-key endpoint. The reply's key property has
 * no JsonProperty attribute and is matched by Json.NET's case-insensitive name lookup.
 */
using Newtonsoft.Json;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetAuthKeyRequest : AbstractRequest<BaseResponse<GetAuthKeyResponse>>
    {
        public override string Endpoint
        {
            get
            {
                return "v1/device/auth-key";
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
    
    public class GetAuthKeyResponse
    {
        public string key { get; set; }
    }
}
