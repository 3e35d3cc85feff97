/*
 * Request to give several existing entries, listed by ID, one new password;
 * UpdateDiscoveredEntries writes it to each ID in order.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using PasswordExtension.Native.Messages;

namespace PasswordExtension.Native.Messages
{
  [Serializable]
  [DataContract]
  public class UpdateDiscoveredEntryMessage : BaseMessage
  {
    [DataMember]
    [JsonProperty(PropertyName = "pwd")]
    public string Password { get; set; }

    [DataMember]
    [JsonProperty(PropertyName = "pwdIds")]
    public string[] PwdIDs { get; set; }
  }
}
