/*
 * Request asking whether the vault already holds an entry for a domain, optionally narrowed by
 * user name and compared against the given password.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using PasswordExtension.Native.Messages;

namespace PasswordExtension.Native.Messages
{
  [Serializable]
  [DataContract]
  public class HasEntryMessage : BaseMessage
  {
    [DataMember]
    [JsonProperty(PropertyName = "pwd")]
    public string Password { get; set; }

    [DataMember]
    [JsonProperty(PropertyName = "user")]
    public string User { get; set; }

    [DataMember]
    [JsonProperty(PropertyName = "domain")]
    public string Domain { get; set; }
  }
}
