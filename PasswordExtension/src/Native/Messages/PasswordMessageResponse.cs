/*
 * Reply to a password request, tagged with the Password message ID, holding the entry's password
 * and user name in plain text.
 */
using Newtonsoft.Json;
using PasswordExtension.Native.Messages;

namespace PasswordExtension.Native.Messages
{
  public class PasswordMessageResponse: BaseMessageResponse
  {
    [JsonProperty(PropertyName = "pwd")]
    public string Password { get; set; }

    [JsonProperty(PropertyName = "user")]
    public string Username { get; set; }

    public PasswordMessageResponse() : base(MessageIDs.Password)
    {
    }
  }
}
