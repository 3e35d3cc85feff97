/*
 * Runs one worker thread that takes file paths from a shared blocking queue and scans each one
 * with its scanner until it takes the stop sentinel. Dispose joins that thread, so the sentinel
 * must already be queued, and then disposes the scanner when it is a Scanner.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Dalrotia.SavapiNET
{
    public class ScannerAgent : IDisposable
    {
        /// <summary>
        /// Compared by value; an agent stops at the first one it takes, so one sentinel per agent
        /// stops them all.
        /// </summary>
        public const string StopTag = "STOP#1EC6500B-1D3C-49C1-A5CF-4ED62C4BF78E";

        private readonly BlockingCollection<string> source;
        private readonly IScanner scanner;
        private readonly TaskDoneMonitor taskDoneMonitor;
        private Thread thread;

        public ScannerAgent(BlockingCollection<string> source, IScanner scanner, TaskDoneMonitor taskDoneMonitor = null)
        {
            this.scanner = scanner;
            this.source = source;
            this.taskDoneMonitor = taskDoneMonitor;
        }

        public void Start()
        {
            thread = new Thread(() =>
            {
                while (true)
                {
                    string filePath = source.Take();
                    if (filePath == StopTag)
                        break;
                    scanner.ScanFile(filePath);
                    // Ends the task the pool counted when it queued the path.
                    taskDoneMonitor?.TaskDone();
                }
            });
            thread.Start();
        }

        public IScanner Scanner
        {
            get { return scanner; }
        }

        public void Dispose()
        {
            thread.Join();

            if (scanner is Scanner)
            {
                (scanner as Scanner).Dispose();
            }
        }
    }
}
