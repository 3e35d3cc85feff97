using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Raised before the engine scans a file; Cancel makes it skip the file.
    /// </summary>
    public class PreScanEventArgs : EventArgs
    {
        public bool Cancel { get; set; }

        internal PreScanEventArgs(CallbackData callbackData)
        {
        }
    }

    /// <summary>
    /// Raised when the engine opens an archive; Cancel makes it skip the archive.
    /// </summary>
    public class OpenArchiveEventArgs : EventArgs
    {
        public bool Cancel { get; set; }

        public OpenArchiveData OpenArchiveData { get; private set; }

        internal OpenArchiveEventArgs(CallbackData callbackData)
        {
            if (callbackData.Type != CallbackTypes.ArchiveOpen)
            {
                throw new ArgumentException();
            }

            OpenArchiveData = (OpenArchiveData)Marshal.PtrToStructure(callbackData.Data.ArchiveOpen, typeof(OpenArchiveData));
        }
    }

    public class ReportProgressEventArgs : EventArgs
    {
        internal ReportProgressEventArgs(CallbackData callbackData)
        {
        }
    }

    public class ReportContentEventArgs : EventArgs
    {
        internal ReportContentEventArgs(CallbackData callbackData)
        {
        }
    }

    public class ReportScanDetailsEventArgs : EventArgs
    {
        internal ReportScanDetailsEventArgs(CallbackData callbackData)
        {
        }
    }

    /// <summary>
    /// Raised for a file the on-access scanner checked, with its status; the action chosen is returned to the engine.
    /// </summary>
    public class OnAccessFileResultEventArgs : EventArgs
    {
        public OnAccessScanAction OnAccessScanAction { get; set; }

        public FileStatusData FileStatusData { get; private set; }

        internal OnAccessFileResultEventArgs(CallbackData callbackData)
        {
            if (callbackData.Type != CallbackTypes.OnAccessFileResult)
            {
                throw new ArgumentException();
            }

            FileStatusData = (FileStatusData)Marshal.PtrToStructure(callbackData.Data.OnAccessFileResult, typeof(FileStatusData));
        }
    }

    public class ReloadEngineEventArgs : EventArgs
    {
        public ReloadEvent ReloadEvent { get; private set; }

        public ReloadEngineEventArgs(ReloadEvent reloadEvent)
        {
            ReloadEvent = reloadEvent;
        }
    }
}
