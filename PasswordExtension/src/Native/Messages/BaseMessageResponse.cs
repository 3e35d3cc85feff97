/*
 * Common header for replies to the browser; each subclass passes its MessageIDs constant to the
 * constructor, so MsgType is fixed at creation, and Error carries failure text.
 */
using Newtonsoft.Json;

namespace PasswordExtension.Native.Messages
{
    public abstract class BaseMessageResponse
    {
        public BaseMessageResponse(string msgType)
        {
            this.MsgType = msgType;
        }

        [JsonProperty(PropertyName ="msgType")]
        public string MsgType { get; set; } 

        [JsonProperty(PropertyName ="browser")]
        public string Browser {get; set;}  

        [JsonProperty(PropertyName = "tabId")]
        public int TabID { get; set; }  

        [JsonProperty(PropertyName ="error")]
        public string Error { get; set; } 
    }
}
