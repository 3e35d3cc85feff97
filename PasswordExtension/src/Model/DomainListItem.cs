/*
 * Describes one stored password entry matched to a domain, using the JSON names the extension
 * reads.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace PasswordExtension.Model
{
  [Serializable]
  [DataContract]
  public class DomainListItem
  {
    [DataMember]
    [JsonProperty(PropertyName = "id")]
    public string ID { get; set; }
    
    [DataMember]
    [JsonProperty(PropertyName = "title")]
    public string Title { get; set; }

    [DataMember]
    [JsonProperty(PropertyName = "username")]
    public string Username { get; set; }
    
    [DataMember]
    [JsonProperty(PropertyName = "url")]
    public string URL { get; set; }

    /// <summary>
    /// Base64 icon bytes: empty when no icon fits the cap, and null when the list's icons together
    /// exceed it.
    /// </summary>
    [DataMember]
    [JsonProperty(PropertyName = "favicon")]
    public string FavIcon { get; set; }
  }
}
