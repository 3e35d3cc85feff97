// Stand-in for Utilizr.IPC.IPCException (the maker's IPC failure).
using System;
using System.Runtime.Serialization;

namespace Utilizr.IPC
{
    /// <summary>
    /// Serializable, as the remoting proxy that throws it to the caller requires.
    /// </summary>
    [Serializable]
    public class IPCException : Exception
    {
        public IPCException(string message) : base(message) { }

        public IPCException(string message, Exception inner) : base(message, inner) { }

        protected IPCException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
