/*
 * Reply tagged UnlockRequired that names the type of the request which needs the vault unlocked
 * first.
 */
using Newtonsoft.Json;
using PasswordExtension.Native.Messages;

namespace PasswordExtension.Native.Messages
{
  public class UnlockRequiredMessageResponse : BaseMessageResponse
  {
    [JsonProperty(PropertyName = "srcMsgType")]
    public string SourceMsgType { get; set; }

    public UnlockRequiredMessageResponse() : base(MessageIDs.UnlockRequired) { }
  }
}
