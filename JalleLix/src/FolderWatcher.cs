/*
 * Watches a folder tree for file creations, renames and changes, and passes each affected path to
 * a background thread that scans it. VirusFound is raised for infected or suspicious results. The
 * watcher handlers only add paths to a blocking queue, so file-system callbacks return at once
 * while ScanThread drains the queue one path at a time. Scan results come back through the
 * scanner's OnReportFileStatus event and are filtered before VirusFound is raised. The constructor
 * starts the scan thread but leaves the watcher disabled, so callers must set Enabled to true
 * before any path is queued; Stop ends the loop and disposes the scanner.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Dalrotia.SavapiNET;
using Utilizr.Async;
using Utilizr.Logging;

namespace JalleLix
{
    public class FolderWatcher
    {
        private FileSystemWatcher _watcher = null;
        private Antivirus _av;
        private Scanner _scanner;
        private bool _stop = false;
        public event EventHandler<ScanItemFoundArgs> VirusFound;
        /// <summary>
        /// Mirrors the watcher's EnableRaisingEvents; while the watcher is null, reads return false
        /// and writes are ignored.
        /// </summary>
        public bool Enabled
        {
            get { return _watcher?.EnableRaisingEvents ?? false; }
            set
            {
                if (_watcher == null) return;
                _watcher.EnableRaisingEvents = value;
            }
        }

        /// <summary>
        /// Unbounded queue fed by the watcher callbacks and drained by ScanThread; one file can be
        /// queued several times if it raises several events.
        /// </summary>
        private BlockingCollection<string> _scanQueue = new BlockingCollection<string>();
        
        public FolderWatcher(Antivirus antivirus, string folderToWatch)
        {
            _av = antivirus;
            _scanner = antivirus.CreateScanner();
            _scanner.OnReportFileStatus += _scanner_OnReportFileStatus;
            // The thread starts before the watcher exists, which is harmless because it blocks in
            // Take until a path arrives.
            StartScanThread();
            _watcher = new FileSystemWatcher();
            _watcher.Path = folderToWatch;
            _watcher.IncludeSubdirectories = true;
            _watcher.Filter = "*.*";
            _watcher.EnableRaisingEvents = false;
            _watcher.Created += (sender, args) =>
            {
                _scanQueue.Add(args.FullPath);
            };
            _watcher.Renamed += (sender, args) =>
            {
                _scanQueue.Add(args.FullPath);
            };
            _watcher.Changed += (sender, args) =>
            {
                _scanQueue.Add(args.FullPath);
            };
            // With this many change kinds, one file edit can raise several Changed events, and
            // each one queues the path again.
            _watcher.NotifyFilter = 
                NotifyFilters.FileName | NotifyFilters.Attributes | NotifyFilters.Size |
                NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime |
                NotifyFilters.Security;
        }

        private void _scanner_OnReportFileStatus(object sender, FileStatusEventArgs e)
        {
            if (e.FileStatusData.ScanAnswer == ScanStatus.Infected || e.FileStatusData.ScanAnswer == ScanStatus.Suspicious)
            {
                // Flagged files whose name passes Filter.IsSafeCertificate are dropped without
                // raising VirusFound.
                if (Filter.IsSafeCertificate(e.FileStatusData.FileDetails.Name)) return; 
                OnVirusFound(new ScanItemFoundArgs(e.FileStatusData));
            }
        }
        
        public void Stop()
        {
            _stop = true;
            _scanner.OnReportFileStatus -= _scanner_OnReportFileStatus;
            _scanner.Dispose();
        }

        private void StartScanThread()
        {
            _stop = false;
            AsyncHelper.BeginExecute(ScanThread);
        }

        private void ScanThread()
        {
            while (!_stop)
            {
                try
                {
                    var file = _scanQueue.Take();
                    // If Stop ran while Take was blocked, the path is put back unscanned and the
                    // loop condition then exits.
                    if (_stop)
                    {
                        _scanQueue.Add(file);
                        continue;
                    }
                    _scanner.ScanFile(file); 
                }
                catch (Exception)
                {
                    // A failure in Take or ScanFile pauses the loop for 5 seconds; the path that
                    // failed is not queued again.
                    Sleeper.Sleep(5000);
                }
            }
        }

        protected virtual void OnVirusFound(ScanItemFoundArgs args)
        {
            VirusFound?.Invoke(this, args);
        }
    }
}
