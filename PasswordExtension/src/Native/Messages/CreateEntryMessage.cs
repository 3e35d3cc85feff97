/*
 * Request to store a new credential, adding domain, pwd, displayName and user to the common
 * header. The processor routes it when msgType matches MessageIDs.CreateEntry and hands it to the
 * service's CreateEntry call.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace PasswordExtension.Native.Messages
{
    [DataContract, Serializable()]
    public class CreateEntryMessage : BaseMessage
    {
        [DataMember, JsonProperty(PropertyName ="domain")]
        public string Domain { get; set; } 

        [DataMember, JsonProperty(PropertyName ="pwd")]
        public string Password {get; set;} 

        [DataMember, JsonProperty(PropertyName ="displayName")]
        public string DisplayName {get; set;} 

        [DataMember, JsonProperty(PropertyName ="user")]
        public string Username { get; set; }
    }
 }
