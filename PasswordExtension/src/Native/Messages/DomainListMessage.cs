/*
 * Request for matched domains, carrying the domain to look up, which is routed to
 * GetMatchedDomains.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace PasswordExtension.Native.Messages
{
    [DataContract,Serializable()]
    public class DomainListMessage : BaseMessage
    {
        [DataMember, JsonProperty(PropertyName ="domain")]
        public string Domain  { get; set; }
    }
}
