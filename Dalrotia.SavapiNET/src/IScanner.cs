using System;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// What ScannerPool and its agents use of a scanner.
    /// </summary>
    public interface IScanner
    {
        event EventHandler<FileStatusEventArgs> OnReportFileStatus;
        event EventHandler<ErrorEventArgs> OnReportError;
        event EventHandler<PreScanEventArgs> OnPreScan;
        event EventHandler<OpenArchiveEventArgs> OnArchiveOpen;
        event EventHandler<ReportProgressEventArgs> OnReportProgress;
        event EventHandler<ReportContentEventArgs> OnReportContent;
        event EventHandler<ReportScanDetailsEventArgs> OnReportScanDetails;

        SavapiOptions Options { get; }

        /// <summary>
        /// Handles one file per call. Details arrive through the events, and the returned Status is
        /// the result.
        /// </summary>
        Status ScanFile(string filePath);

        void AbortScan();
    }
}
