/*
 * Fetches addons with a GET to addon/get. The reply maps each string key to an Addon under
 * "addons".
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetAddonsRequest : AbstractRequest<BaseResponse<GetAddonsResponse>>
    {
        public override String Endpoint {
            get {
                return "addon/get";
            }
        }
        public override RequestMethod Method {
            get {
                return RequestMethod.GET;
            }
        }
    }

    public class GetAddonsResponse
    {
        [JsonProperty("addons")]
        public Dictionary<String, Addon> Addons { get; set; }
    }
}
