/*
 * Stores a key/value pair with a POST to datastore, together with a fortifi flag. The JSON
 * property names are lowercase. This type is not exempt, so full credentials are needed. The reply
 * has a boolean result and a message.
 */
using System;
using Newtonsoft.Json;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class DatastoreRequest : AbstractRequest<BaseResponse<DataStoreReponse>>
    {
        public override String Endpoint {
            get {
                return "datastore";
            }
        }
        public override RequestMethod Method {
            get {
                return RequestMethod.POST;
            }
        }
        [JsonProperty("key")]
        public String Key { get; set; }
        [JsonProperty("value")]
        public String Value { get; set; }
        [JsonProperty("fortifi")]
        public Boolean Fortifi { get; set; }
        /// <summary>
        /// All three fields are serialized exactly as passed; a null key or value is sent
        /// unchanged.
        /// </summary>
        public DatastoreRequest(String key, String value, Boolean fortifi) {
            Key = key;
            Value = value;
            Fortifi = fortifi;
        }
    }

    public class DataStoreReponse
    {
        [JsonProperty("result")]
        public Boolean Result { get; set; }
        [JsonProperty("message")]
        public String Message { get; set; }
    }
}
