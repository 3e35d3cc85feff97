/*
 * Reply tagged LoginNeeded, carrying a text message and the type of the request that could not be
 * served.
 */
using Newtonsoft.Json;
using PasswordExtension.Native.Messages;

namespace PasswordExtension.Native.Messages
{
  public class LoginMessageResponse : BaseMessageResponse
  {
    [JsonProperty(PropertyName = "msg")]
    public string Message { get; set; }

    [JsonProperty(PropertyName = "failedMsgId")]
    public string FailedMsgType { get; set; }

    public LoginMessageResponse() : base(MessageIDs.LoginNeeded) { }
  }
}
