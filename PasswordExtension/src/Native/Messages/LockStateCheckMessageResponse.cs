/*
 * Reply to a lock check, tagged with the LockStateCheck message ID, stating whether the password
 * vault is currently locked.
 */
using Newtonsoft.Json;
using PasswordExtension.Native.Messages;

namespace PasswordExtension.Native.Messages
{
  public class LockStateCheckMessageResponse : BaseMessageResponse
  {
    [JsonProperty(PropertyName = "vaultLocked")]
    public bool IsVaultLocked { get; set; }

    public LockStateCheckMessageResponse() : base(MessageIDs.LockStateCheck)
    {
    }
  }
}
