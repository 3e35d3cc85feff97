using System;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// The event arguments supplied to a subscribed event handler when a filesystem status notification is to be sent.
    /// </summary>
    public class FileStatusEventArgs : EventArgs
    {
        /// <summary>
        /// File status data to be reported.
        /// </summary>
        public FileStatusData FileStatusData { get; private set; }

        /// <summary>
        /// Only FileStatusReport callback data is accepted, because Data is read as the FileStatus
        /// pointer.
        /// </summary>
        internal FileStatusEventArgs(CallbackData callbackData)
        {
            if (callbackData.Type != CallbackTypes.FileStatusReport)
            {
                throw new ArgumentException();
            }

            var data = callbackData.Data;
            // Copies the native structure into managed memory at construction time.
            FileStatusData = (FileStatusData)System.Runtime.InteropServices.Marshal.PtrToStructure(data.FileStatus, typeof(FileStatusData));
        }

        /// <summary>
        /// Builds the arguments from data that is already managed, with no callback type check.
        /// </summary>
        internal FileStatusEventArgs(FileStatusData fileStatus)
        {
            FileStatusData = fileStatus;
        }
    }
}
