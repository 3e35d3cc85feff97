/*
 * Exception types for the native messaging channel. NativeMessagingException is the base, so
 * catching it also catches ProtocolErrorException and EndOfInputStreamException, and each
 * parameterless constructor supplies a fixed default message. All three types are marked
 * serializable and keep the protected SerializationInfo constructor, which the runtime calls to
 * rebuild an exception from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace PasswordExtension.Native
{
    [Serializable]
    public class NativeMessagingException : Exception
    {
        public NativeMessagingException()
            :base("Native messaging error.")
        {
        }

        public NativeMessagingException(string message) : base(message) { }

        public NativeMessagingException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Serializable exceptions need this constructor; without it, deserializing one fails for
        /// lack of a matching constructor.
        /// </summary>
        protected NativeMessagingException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }

    //Thrown when the encoding JSON is not UTF8
    [Serializable]
    public class ProtocolErrorException : NativeMessagingException
    {
        public ProtocolErrorException()
            :base("Encoding not supported."){
         }

        public ProtocolErrorException(string message) : base(message) { }

        public ProtocolErrorException(string message, Exception innerException) : base(message, innerException) { }

        protected ProtocolErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }

    [Serializable]
    public class EndOfInputStreamException : NativeMessagingException
    {
        public EndOfInputStreamException()
            :base("End of input stream reached."){
         
        }

        public EndOfInputStreamException(string message) : base(message) { }

        public EndOfInputStreamException(string message, Exception innerException) : base(message, innerException) { }

        protected EndOfInputStreamException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
