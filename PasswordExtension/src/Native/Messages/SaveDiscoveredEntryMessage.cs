/*
 * Request to store credentials found by the extension as a new entry. AddNewPwdEntry uses
 * DisplayName as the title, or the domain when it is empty, and stores a null user name as empty.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using PasswordExtension.Native.Messages;

namespace PasswordExtension.Native.Messages
{
  [Serializable]
  [DataContract]
  public class SaveDiscoveredEntryMessage : BaseMessage
  {
    [DataMember]
    [JsonProperty(PropertyName = "pwd")]
    public string Password { get; set; }

    [DataMember]
    [JsonProperty(PropertyName = "user")]
    public string Username { get; set; }

    [DataMember]
    [JsonProperty(PropertyName = "domain")]
    public string Domain { get; set; }

    [DataMember]
    [JsonProperty(PropertyName = "displayName")]
    public string DisplayName { get; set; }
  }
}
