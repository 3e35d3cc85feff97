using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// The event arguments supplied to a subscribed event handler when an error condition occurs.
    /// NOTE: If ErrorData.ErrorLevel equals to 'Status.Error', the scan process will stop immediately,
    /// otherwise it will continue as usual.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Relevant information regarding an error.
        /// </summary>
        public ErrorData ErrorData { get; private set; }

        /// <summary>
        /// Exception that corresponds to the last error provided by the unmanaged API.
        /// This field can be supplied in case a managed exception has to be thrown, or when
        /// logging an error and a readded exception message is to be represented.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Only ErrorReport callback data is accepted, because Data is read as the Error pointer.
        /// </summary>
        internal ErrorEventArgs(CallbackData callbackData)
        {
            if (callbackData.Type != CallbackTypes.ErrorReport)
            {
                throw new ArgumentException();
            }

            ErrorData = (ErrorData)Marshal.PtrToStructure(callbackData.Data.Error, typeof(ErrorData));
        }

        /// <summary>
        /// Builds the arguments from managed data, so a managed exception can be reported alongside
        /// the error data.
        /// </summary>
        internal ErrorEventArgs(ErrorData errorData, Exception ex)
        {
            ErrorData = errorData;
            Exception = ex;
        }

        /// <summary>
        /// Returns the error message or a string representation of an error code as described by
        /// the ErrorLevel enumeration.
        /// </summary>
        public string ErrorCode
        {
            get
            {
                // A supplied exception takes precedence over the native error code.
                if (Exception != null)
                {
                    return Exception.Message;
                }

                // The same numeric Code is read as a different enumeration depending on
                // ErrorLevel; any other level yields an empty string.
                switch (ErrorData.ErrorLevel)
                {
                    case ErrorLevel.Error:
                        return ((Status)ErrorData.Code).ToString();
                    case ErrorLevel.Warning:
                        return ((ScanWarnings)ErrorData.Code).ToString();
                    case ErrorLevel.Info:
                        return ((ScanInfo)ErrorData.Code).ToString();
                    default:
                        return string.Empty;
                }
            }
        }
    }
}
