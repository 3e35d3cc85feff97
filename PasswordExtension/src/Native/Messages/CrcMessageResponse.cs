/*
 * Reply of type MessageIDs.CrcNeeded with text in msg and the failing request's type in
 * failedMsgId, sent through HandleError.
 */
using Newtonsoft.Json;

namespace PasswordExtension.Native.Messages
{
    public class CrcMessageResponse : BaseMessageResponse
    {
        public CrcMessageResponse():base(MessageIDs.CrcNeeded) { }

        [JsonProperty(PropertyName="msg")]
        public string Message { get; set; }
        
        [JsonProperty(PropertyName = "failedMsgId")]
        public string FailedMsgType {get; set;} 
    }
}
