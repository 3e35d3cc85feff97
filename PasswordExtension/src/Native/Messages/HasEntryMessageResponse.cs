/*
 * Answer to a HasEntry request, tagged with the HasEntry message ID. Besides the match flag, it
 * can report entries for the same domain and user whose stored password differs, listed by their
 * IDs.
 */
using Newtonsoft.Json;
using PasswordExtension.Native.Messages;

namespace PasswordExtension.Native.Messages
{
  public class HasEntryMessageResponse : BaseMessageResponse
  {
    [JsonProperty(PropertyName = "hasEntry")]
    public bool HasEntry { get; set; }

    [JsonProperty(PropertyName = "hasEntryWithDiffPwd")]
    public bool HasEntryWithDifferentPassword { get; set; }

    [JsonProperty(PropertyName = "pwdIds")]
    public string[] PwdIds { get; set; }

    [JsonProperty(PropertyName = "pwd")]
    public string Password { get; set; }

    [JsonProperty(PropertyName = "user")]
    public string User { get; set; }

    [JsonProperty(PropertyName = "domain")]
    public string Domain { get; set; }

    public HasEntryMessageResponse() : base(MessageIDs.HasEntry)
    {

    }
  }
}
