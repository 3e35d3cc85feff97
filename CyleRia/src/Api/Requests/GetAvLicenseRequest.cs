/*
 * Fetches an AV licence that arrives as a JSON string inside the JSON response. That inner string
 * is parsed in a second pass into a dictionary of licence keys indexed by KeyType.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using CyleRia.Api.Requests;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetAvLicenseRequest : AbstractRequest<BaseResponse<GetAvLicenseResponse>>
    {
        public override string Endpoint
        {
            get
            {
                return "v1/dalrotia/getAvLicense";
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
    
    public class GetAvLicenseResponse
    {
        [JsonProperty("license")]
        public string License { get; set; }

        /// <summary>
        /// Parses the License string; each entry's Key arrives as a Base64 string, which Json.NET
        /// turns into a byte array.
        /// </summary>
        public AvLicenceCollection Desererialise()
        {
            return JsonConvert.DeserializeObject<AvLicenceCollection>( License );
        }
    }

    public class AvLicenceKey
    {
        [JsonProperty("ProductId")]
        public int ProductId{ get; set; }
        [JsonProperty("Key")]
        public byte[] Key{ get; set; }
        [JsonProperty("Expires")]
        public int Expires{ get; set; }

        /// <summary>
        /// With no parameterless constructor, Json.NET builds each key through this one, matching
        /// productId, key and expires to the JSON properties by name.
        /// </summary>
        public AvLicenceKey( int productId , byte[] key , int expires )
        {
            ProductId = productId;
            Key = key;
            Expires = expires;
        }
    }
    
    public class AvLicenceCollection : Dictionary<KeyType, AvLicenceKey>
    {
        
    }
}
