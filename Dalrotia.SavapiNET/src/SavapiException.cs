using System;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// SAVAPI call failure exception
    /// </summary>
    public class SavapiException : Exception
    {
        private string message;
        /// <summary>
        /// SavapiException constructor
        /// </summary>
        /// <param name="status">The error code</param>
        public SavapiException(Status status)
        {
            this.Code = status;
            // Without a message the text starts with ", Status: ", e.g. ", Status: Success" style
            // output.
            this.message = ", Status: " + status.ToString();
        }

        /// <summary>
        /// SavapiException constructor
        /// </summary>
        /// <param name="message"> The error message</param>
        /// <param name="status">The error code</param>
        public SavapiException(string message, Status status)
        {
            this.Code = status;
            // Example: message "Load failed" gives "Load failed, Status: " followed by the status
            // name.
            this.message = message + ", Status: " + status.ToString();
        }

        /// <summary>
        /// The error message
        /// </summary>
        public override string Message
        {
            get { return message; }
        }

        /// <summary>
        /// The error code
        /// </summary>
        public Status Code { get; set; }
    }
}
