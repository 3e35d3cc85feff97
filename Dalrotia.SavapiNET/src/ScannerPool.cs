/*
 * Spreads scans over several scanners, each driven by its own ScannerAgent thread pulling paths
 * from one bounded queue. ScanFile and ScanDirectory only queue paths, and results reach callers
 * through the pool's events, which each inner scanner's events forward to. One TaskDoneMonitor,
 * shared with the agents and the inner scanners, counts queued and running work so ScanDirectory
 * and AbortScan can wait for it to reach zero. Options are read from the first scanner and written
 * to all of them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Dalrotia.SavapiNET
{
    public sealed class ScannerPool : IScanner, IDisposable
    {
        /// <summary>
        /// Initialised with empty delegates so the forwarding lambdas can invoke them without a
        /// null check.
        /// </summary>
        public event EventHandler<FileStatusEventArgs> OnReportFileStatus = 
            delegate {};
        public event EventHandler<ErrorEventArgs> OnReportError = 
            delegate {};
        public event EventHandler<PreScanEventArgs> OnPreScan = 
            delegate {};
        public event EventHandler<OpenArchiveEventArgs> OnArchiveOpen = 
            delegate {};
        public event EventHandler<ReportProgressEventArgs> OnReportProgress = 
            delegate {};
        public event EventHandler<ReportContentEventArgs> OnReportContent = 
            delegate {};
        public event EventHandler<ReportScanDetailsEventArgs> OnReportScanDetails = 
            delegate {};

        private readonly BlockingCollection<string> scanJobs;
        private readonly FileSystemEnumerator fileSystemEnumerator = new FileSystemEnumerator();
        private ThreadSafeBool abortScan = new ThreadSafeBool();

        private readonly SavapiOptions options;

        private List<ScannerAgent> scanAgents = new List<ScannerAgent>();
        private TaskDoneMonitor taskDoneMonitor = new TaskDoneMonitor();

        public ScannerPool(int instanceCount) : this(instanceCount, Savapi.CreatePoolScanner) 
        { 

        }

        public ScannerPool(int instanceCount, Func<IScanner> scannerFactory)
        {
            {
                // Bounded to twice the agent count: with instanceCount 4, Add blocks while 8 paths
                // are waiting. A count of 0 or less makes the collection constructor throw.
                scanJobs = new BlockingCollection<string>(instanceCount * 2);

                for (int i = 0; i < instanceCount; i++)
                {
                    IScanner scanner = scannerFactory();
                    // Each lambda reads the pool's event when fired, so handlers added after
                    // construction are reached too; the sender stays the inner scanner.
                    scanner.OnReportFileStatus += (sender, args) => OnReportFileStatus(sender, args);
                    scanner.OnReportError += (sender, args) => OnReportError(sender, args);
                    scanner.OnPreScan += (sender, args) => OnPreScan(sender, args);
                    scanner.OnArchiveOpen += (sender, args) => OnArchiveOpen(sender, args);
                    scanner.OnReportProgress += (sender, args) => OnReportProgress(sender, args);
                    scanner.OnReportContent += (sender, args) => OnReportContent(sender, args);
                    scanner.OnReportScanDetails += (sender, args) => OnReportScanDetails(sender, args);

                    // A Scanner counts its own ScanFile calls into the shared monitor, so Join
                    // also covers scans already taken off the queue.
                    Scanner anScanner = scanner as Scanner;
                    if (anScanner != null)
                    {
                        anScanner.SetTaskDoneMonitor = taskDoneMonitor;
                    }
                        

                    ScannerAgent agent = new ScannerAgent(scanJobs, scanner, taskDoneMonitor);
                    scanAgents.Add(agent);
                }

                List<SavapiOptions> scannerOptions = new List<SavapiOptions>();
                scanAgents.ForEach((ScannerAgent scanAgent) => scannerOptions.Add(scanAgent.Scanner.Options));
                // Built once all scanners exist, and the agents start only afterwards, so no scan
                // runs before the options are assembled.
                options = new ScannerPoolOptions(scannerOptions);

                scanAgents.ForEach((ScannerAgent scanAgent) => scanAgent.Start());
            }
        }

        public SavapiOptions Options
        {
            get { return options; }
        }

        /// <summary>
        /// Returns Success as soon as the path is queued or skipped after an abort; the verdict
        /// arrives later through the events.
        /// </summary>
        public Status ScanFile(string filePath)
        {
            abortScan.SafeValue = false;
            return ScanFileWithAbort(filePath);
        }

        /// <summary>
        /// Enumeration blocks while the queue is full; Join then waits for every queued path,
        /// including paths queued before this call.
        /// </summary>
        public void ScanDirectory(string directoryPath)
        {
            abortScan.SafeValue = false;
            fileSystemEnumerator.Enumerate(directoryPath, (file) => ScanFileWithAbort(file), ReportException);

            taskDoneMonitor.Join();
        }

        /// <summary>
        /// Bypasses the abort flag; the file is counted, and its agent marks it done, so Join waits
        /// for it too.
        /// </summary>
        public void EnqueueScan(string filePath)
        {
            // Counted before queuing so the agent's TaskDone can never run before the matching
            // AddTask.
            taskDoneMonitor.AddTask();
            scanJobs.Add(filePath);
        }

        public void AbortScan()
        {
            // Order matters: stop producing paths, set the flag so nothing new is queued, signal
            // each scanner, then drop the paths still queued with one TaskDone each so the count
            // covers only scans already running.
            fileSystemEnumerator.AbortEnumerating();
            abortScan.SafeValue = true;

            foreach(var scanAgent in scanAgents)
            {
                scanAgent.Scanner.AbortScan();
            }

            string filePath;
            while (scanJobs.TryTake(out filePath))
            {
                taskDoneMonitor.TaskDone();
            }

            // Waits for the running scans; the scanners' abort flags are cleared afterwards
            // because pool scanners do not clear them themselves.
            taskDoneMonitor.Join();

            foreach (var scanAgent in scanAgents)
            {
                var scanner = scanAgent.Scanner as Scanner;
                if (scanner != null)
                {
                    scanner.ScanAborted = false;
                }
            }
        }

        internal List<ScannerAgent> ScanAgents
        {
            get { return scanAgents; }
        }

        public void Dispose()
        {
            // One stop sentinel per agent. The sentinels queue behind pending paths, so those
            // paths are still scanned before the threads end.
            for (int i=0; i<scanAgents.Count; i++)
            {
                scanJobs.Add(ScannerAgent.StopTag);
            }

            // Each agent joins its thread and then disposes its scanner.
            scanAgents.ForEach((ScannerAgent scanAgent) => scanAgent.Dispose());
        }

        private Status ScanFileWithAbort(string filePath)
        {
            if (!abortScan.SafeValue)
            {
                EnqueueScan(filePath);
            }
            
            return Status.Success;
        }

        private void ReportException(Exception ex)
        {
            ErrorEventArgs errorInfo = new ErrorEventArgs(
                new ErrorData
                {
                    Category = ErrorCategory.Generic,
                    ErrorLevel = ErrorLevel.Error
                },
                ex);
            OnReportError.SafeInvoke(this, errorInfo);
        }
    }
}
