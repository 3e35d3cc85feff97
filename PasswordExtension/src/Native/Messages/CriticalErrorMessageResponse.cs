/*
 * Reply of type MessageIDs.CriticalError that names the failed request in failedMsgId and is sent
 * through HandleError.
 */
using Newtonsoft.Json;

namespace PasswordExtension.Native.Messages
{
    public class CriticalErrorMessageResponse : BaseMessageResponse
    {
        public CriticalErrorMessageResponse():base(MessageIDs.CriticalError) { }
     
        [JsonProperty(PropertyName="failedMsgId")]
        public string FailedMsgType {get; set;}
        
    }
}
