/*
 * Event data carrying one response message of a BaseMessageResponse subtype, marked for both
 * binary and data-contract serialization.
 */
using PasswordExtension.Native.Messages;
using System;
using System.Runtime.Serialization;

namespace PasswordExtension.IPC
{
  [Serializable]
  [DataContract]
  public class ServiceResultEventArgs<T> : EventArgs where T : BaseMessageResponse
  {

    [DataMember]
    public T Result { get; set; }
  }
}
