/*
 * Reply to an unlock attempt, tagged UnlockAttempt. It reports whether the vault is still locked,
 * an entry's password and user name, and the type of the request it answers.
 */
using Newtonsoft.Json;
using PasswordExtension.Native.Messages;

namespace PasswordExtension.Native.Messages
{
  public class UnlockAttemptMessageResponse : BaseMessageResponse
  {
    [JsonProperty(PropertyName = "pwd")]
    public string Password { get; set; }

    [JsonProperty(PropertyName = "user")]
    public string Username { get; set; }

    [JsonProperty(PropertyName = "srcMsgType")]
    public string SourceMsgType { get; set; }

    [JsonProperty(PropertyName = "vaultLocked")]
    public bool IsVaultLocked { get; set; }

    public UnlockAttemptMessageResponse() : base(MessageIDs.UnlockAttempt)
    {
    }
  }
}
