/*
 * Holds a single password value, serialized to JSON under the name password.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace PasswordExtension.Model
{
  [Serializable]
  [DataContract]
  public class PasswordItem
  {
    [DataMember]
    [JsonProperty(PropertyName = "password")]
    public string Password { get; set; }
  }
}
