/*
 * Request for the password of one stored entry, named by its ID.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using PasswordExtension.Native.Messages;

namespace PasswordExtension.Native.Messages
{
  [Serializable]
  [DataContract]
  public class PasswordMessage : BaseMessage
  {
    [DataMember]
    [JsonProperty(PropertyName = "id")]
    public string ID { get; set; }
  }
}
