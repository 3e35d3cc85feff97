/*
 * Fetches the remediation licence, another JSON document carried as a string. It is parsed into an
 * object whose only key slot is the Windows one.
 */
using Newtonsoft.Json;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetAvRemediationLicenceRequest : AbstractRequest<BaseResponse<GetAvRemediationLicenceResponse>>
    {
        public override string Endpoint
        {
            get
            {
                return "v1/dalrotia/getAvRemediationLicence";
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
    
    public class GetAvRemediationLicenceResponse
    {
        /// <summary>
        /// The JSON name here is "licence", unlike "license" in the AV licence response.
        /// </summary>
        [JsonProperty("licence")]
        public string Licence { get; set; }

        public RemediationLicenceCollection Desererialise()
        {
            return JsonConvert.DeserializeObject<RemediationLicenceCollection>( Licence );
        }
    }

    public class RemediationLicenceKey
    {
        [JsonProperty("Key")]
        public byte[] Key{ get; set; }
        [JsonProperty("Expires")]
        public int Expires{ get; set; }

        /// <summary>
        /// Json.NET builds the key through this constructor, pairing key and expires with the JSON
        /// properties of the same names.
        /// </summary>
        public RemediationLicenceKey( byte[] key , int expires )
        {
            Key = key;
            Expires = expires;
        }
    }
    
    public class RemediationLicenceCollection
    {
        [JsonProperty("Windows")]
        public RemediationLicenceKey WindowsKey { get; set; }
    }
}
