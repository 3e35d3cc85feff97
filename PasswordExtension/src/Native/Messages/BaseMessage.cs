/*
 * Common header for every browser request, mapped to the JSON fields msgType, browser, tabId and
 * showDisconnectErrorForRequest. The message processor reads the raw JSON into this type only to
 * match MsgType case-insensitively against MessageIDs, then passes the same raw text on for the
 * concrete subclass that KnownType lists.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace PasswordExtension.Native.Messages
{
    [DataContract, Serializable()]
    [KnownType(typeof(DomainListMessage))]
    [KnownType(typeof(PasswordMessage))]
    [KnownType(typeof(LockStateCheckMessage))]
    [KnownType(typeof(UnlockAttemptMessage))]
    [KnownType(typeof(CreateEntryMessage))]
    [KnownType(typeof(HasEntryMessage))]
    [KnownType(typeof(SaveDiscoveredEntryMessage))]
    [KnownType(typeof(UpdateDiscoveredEntryMessage))]
    public class BaseMessage
    {
        [DataMember, JsonProperty(PropertyName ="msgType")]
        public string MsgType { get; set; } 

        [DataMember, JsonProperty(PropertyName ="browser")]
        public string Browser { get; set; }

        /// <summary>
        /// A request without tabId leaves this at 0.
        /// </summary>
        [DataMember, JsonProperty(PropertyName = "tabId")]
        public int TabID { get; set; }

       [DataMember, JsonProperty(PropertyName = "showDisconnectErrorForRequest")]
        public bool ShowDisconnectErrorForRequest {get; set;}
    }
}
