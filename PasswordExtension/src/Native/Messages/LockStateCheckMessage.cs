/*
 * Request for the vault's lock state; it carries no data beyond BaseMessage.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace PasswordExtension.Native.Messages
{
  [Serializable]
  [DataContract]
  public class LockStateCheckMessage : BaseMessage
  {
    public LockStateCheckMessage()
    {

    }
  }
}
