/*
 * Defines a GET for the dalrotia configuration. The reply's "config" string is exposed as
 * OpenVpnConfig without any parsing or checking of its contents.
 */
using Newtonsoft.Json;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetDalrotiaConfigRequest : AbstractRequest<BaseResponse<GetDalrotiaConfigResponse>>
    {
        public override string Endpoint
        {
            get
            {
                return "v1/dalrotia/getDalrotiaConfig";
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

    public class GetDalrotiaConfigResponse
    {
        [JsonProperty(PropertyName = "config")]
        public string OpenVpnConfig { get; set; }
    }
}
