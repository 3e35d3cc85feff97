using System;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// The on-access (real-time) part of the engine; Savapi starts it through OnAccessCreateScanners and
    /// OnAccessStartScan.
    /// </summary>
    public class OnAccess
    {
    }

    /// <summary>
    /// An on-access engine instance and the scanner that wraps it.
    /// </summary>
    internal struct OnAccessPtrScanners
    {
        public IntPtr savapi_fd;
        public Scanner scanner;
    }

    /// <summary>
    /// Raised when the engine creates or drops an on-access instance. For a new instance the args wrap it in a
    /// scanner, so subscribers can handle its OnAccessFileResult; Savapi disposes that scanner when the instance goes.
    /// </summary>
    public class OnAccessInstanceEventArgs : EventArgs
    {
        public Scanner scanner;

        internal OnAccessInstanceEventArgs(ref IntPtr savapi_fd)
        {
            scanner = new Scanner(ref savapi_fd);
        }

        internal OnAccessInstanceEventArgs(ref Scanner scanner)
        {
            this.scanner = scanner;
        }
    }
}
