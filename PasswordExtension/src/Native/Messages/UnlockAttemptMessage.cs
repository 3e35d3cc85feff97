/*
 * Request to unlock the vault with the master password. When PasswordID is set, the unlocked
 * entry's password and user are returned with the result.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using PasswordExtension.Native.Messages;

namespace PasswordExtension.Native.Messages
{
  [Serializable]
  [DataContract]
  public class UnlockAttemptMessage : BaseMessage
  {
    [DataMember]
    [JsonProperty(PropertyName = "masterPwd")]
    public string MasterPassword { get; set; }

    [DataMember]
    [JsonProperty(PropertyName = "srcMsgType")]
    public string SourceMsgType { get; set; }

    [DataMember]
    [JsonProperty(PropertyName = "pwdId")]
    public string PasswordID { get; set; }
  }
}
