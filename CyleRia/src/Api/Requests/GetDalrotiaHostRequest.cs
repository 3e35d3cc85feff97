/*
 * Defines a GET for the dalrotia host and maps the reply's "host" field onto Host as a plain,
 * unparsed string.
 */
using Newtonsoft.Json;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetDalrotiaHostRequest : AbstractRequest<BaseResponse<GetDalrotiaHostResponse>>
    {
        public override string Endpoint
        {
            get
            {
                return "v1/dalrotia/getDalrotiaHost";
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

    public class GetDalrotiaHostResponse
    {
        [JsonProperty(PropertyName = "host")]
        public string Host { get; set; }
    }
}
