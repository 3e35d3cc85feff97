/*
 * Scans Windows and per-user Microsoft folders for a fixed set of setup and servicing log files
 * that are older than DaysThreshold days. AddDirs seeds a shared directory queue and marks which
 * roots must not be descended into. Worker threads then take directories off that queue, queue
 * their files (and, for recursive roots, their subfolders), and test each file. A file is first
 * counted as scanned and is then flagged as found only if it passes the name filter, the age check
 * and the reparse-point check.
 */
using System;
using Utilizr.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilizr.Logging;
using Utilizr.FileSystem;
using Utilizr.Async;
using static Utilizr.Windows.Win32;
using static Utilizr.StringEx;

namespace SystemToolsWindows.DiskCleaner.Cleaners
{
    public class WindowsLogsCleaner : AbstractCleaner
    {
        private const string MicrosoftDir = "Microsoft";
        private const string MicrosoftNet = "Microsoft.NET";
        private const string Panther = "Panther";
        private const string SecurityLogs = "Security\\Logs";
        private const string Logs = "Logs";
        private const string WinInf = "INF";

        /// <summary>
        /// Both queues are shared by all worker threads. Directories feed the files queue, and for
        /// recursive roots they also feed themselves.
        /// </summary>
        private readonly ConcurrentQueue<string> _files;
        private readonly ConcurrentQueue<string> _directories;
        private readonly List<string> _nonRecursives;
        /// <summary>
        /// Set in AddDirs before the workers start. ProcessFile only accepts SETUPACT.LOG when its
        /// full path starts with this value.
        /// </summary>
        private string _windowsLogLocation;

        public override DiskCleanerType CleanerType { get { return DiskCleanerType.WINDOWS_LOGS; } }

        public WindowsLogsCleaner() : base()
        {
            _files = new ConcurrentQueue<string>();
            _directories = new ConcurrentQueue<string>();
            // Roots listed here contribute only their direct files. The lookup uses List.Contains,
            // which is an exact, case-sensitive match, so an entry only matches a path built the
            // same way.
            _nonRecursives = new List<string>();
        }

        /// <summary>
        /// AddDirs must run first, because the workers stop as soon as no worker is busy and the
        /// queues are empty.
        /// </summary>
        protected override void StartScanWork(DiskCleanerInfo info)
        {
            AddDirs(info);
            StartAndWaitOnWorkers(info, StartWorker);
        }

        private void AddDirs(DiskCleanerInfo info)
        {
            // Some paths become null when referenecing HKLM instead of HKCU
            // and we aren't able to determine the user - which will leave us
            // to queue null paths

            _windowsLogLocation = Path.Combine(info.UserWindirPath, "Logs");

            var source = new List<string>();
            source.Add(info.UserWindirPath);
            source.Add(Path.Combine(info.UserLocalAppDataPath, MicrosoftDir));
            source.Add(Path.Combine(info.UserWindirPath, MicrosoftDir));
            source.Add(Path.Combine(info.UserWindirPath, MicrosoftNet));
            source.Add(Path.Combine(info.UserWindirPath, WinInf));
            source.Add(_windowsLogLocation);
            source.Add(Path.Combine(info.UserWindirPath, SecurityLogs));

            // The Windows folder itself is not recursed, so the full Windows tree is not walked.
            // Its Microsoft, Microsoft.NET and Logs subfolders, and the local app data Microsoft
            // folder, are walked completely.
            _nonRecursives.Add(info.UserWindirPath);
            _nonRecursives.Add(Path.Combine(info.UserWindirPath, WinInf));
            _nonRecursives.Add(Path.Combine(info.UserWindirPath, SecurityLogs));

            // Duplicates are dropped ignoring case, and an empty entry is logged and skipped
            // instead of being queued.
            foreach (var item in source.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (string.IsNullOrEmpty(item))
                {
                    Log.Info(LogCat, "Item was empty for: {0}", CleanerType);
                    continue;
                }

                _directories.Enqueue(item);
            }
        }

        /// <summary>
        /// Each iteration can take one directory and one file. A worker marks itself finished and
        /// sleeps 1000 ms only when both dequeues come back empty, which lets IsAnyWorkerBusy end
        /// the loop.
        /// </summary>
        private void StartWorker(int index)
        {
            while (!StopWork && IsAnyWorkerBusy())
            {
                if (_directories.TryDequeue(out var directory))
                {
                    SetWorkerState(index, isFinished: false);

                    try
                    {
                        QueueChildren(directory);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        Log.Exception(LoggingLevel.Trace, LogCat, ex);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex);
                    }
                }

                if (_files.TryDequeue(out var file))
                {
                    SetWorkerState(index, isFinished: false);

                    try
                    {
                        ProcessFile(file);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        Log.Exception(LoggingLevel.Trace, LogCat, ex);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex);
                    }
                }

                if (IsNullOrEmpty(directory) && IsNullOrEmpty(file))
                {
                    SetWorkerState(index, isFinished: true);
                    Sleeper.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Subfolders and files are listed in separate try blocks, so a failure to list subfolders
        /// still lets the folder's own files be queued.
        /// </summary>
        private void QueueChildren(string directory)
        {
            if (StopWork)
            {
                Log.Info(LogCat, "Scan Disk Cleaner: {0}, StopWork: {1} aborting.", CleanerType, StopWork);
                return;
            }
            WaitUntilResumed();

            if (!_nonRecursives.Contains(directory))
            {
                try
                {
                    _directories.Enqueue(FileSystem.GetChildFolders(directory));
                }
                catch (UnauthorizedAccessException ex)
                {
                    Log.Exception(LoggingLevel.Trace, LogCat, ex);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex);
                }
            }

            try
            {
                _files.Enqueue(FileSystem.GetChildFiles(directory));
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Exception(LoggingLevel.Trace, LogCat, ex);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }
        }

        /// <summary>
        /// Names are uppercased before matching. For example, "silent_123_dismerror.log" becomes
        /// "SILENT_123_DISMERROR.LOG" and passes, while a setupact.log outside the Windows Logs
        /// folder fails.
        /// </summary>
        private void ProcessFile(string file)
        {
            if (StopWork)
            {
                Log.Info(LogCat, "Scan Disk Cleaner: {0}, {1} {2}", CleanerType, nameof(StopWork), StopWork);
                return;
            }
            WaitUntilResumed();

            IntPtr handle = new IntPtr(-1);
            try
            {
                WIN32_FIND_DATAW data = FileSystem.OpenPath(file, out handle);

                lock (ITEM_SCANNED_LOCK)
                {
                    ItemScannedCount++;
                    RunningTotals.Scanned++;
                    ItemScannedByteCount += FileSystem.GetSize(data);
                    RunningTotals.ScannedBytes += FileSystem.GetSize(data);
                    OnItemScanned(file, FileSystem.GetSize(data));
                }

                var fileName = data.cFileName.ToUpperInvariant();
                if (!((fileName.EndsWith("DPINST.LOG")) ||
                    (fileName.EndsWith("SETUPACT.LOG") && file.StartsWith(_windowsLogLocation)) ||
                    (fileName.StartsWith("MICROSOFT_.NET") && fileName.EndsWith("DISMERROR.LOG")) ||
                    (fileName.StartsWith("SILENT_") && fileName.EndsWith("DISMERROR.LOG")) ||
                    (fileName.Equals("SACLSVCSETUP.LOG")) ||
                    (fileName.Equals("SUHDLOG.LOG"))))
                {
                    Log.Debug(LogCat, "File '{0}' do not meet criteria - skipping.", file, CleanerType);
                    return;
                }

                // We do not check the file for in use here, because
                // these are log files nothing should be writing to at this point
                if (FileSystem.ToDateTime(data.ftLastWriteTime, DateTimeKind.Utc).AddDays(DaysThreshold) > DateTime.UtcNow)
                {
                    Log.Debug(LogCat, "File '{0}' do not meet range of '{1}' days, skipping for {2}.", file, DaysThreshold, CleanerType);
                    return;
                }

                // https://docs.microsoft.com/en-us/windows/win32/fileio/file-attribute-constants
                // 0x400 = FILE_ATTRIBUTE_REPARSE_POINT
                if ((data.dwFileAttributes & (uint)FileAttributes.ReparsePoint) == (uint)FileAttributes.ReparsePoint)
                {
                    Log.Debug(LogCat, $"File '{file}' marked as NOT_CONTENT_INDEXED - not flagging for cleaner cleanup ({CleanerType}).");
                    return;
                }

                // Only files that pass all three checks reach here. The found totals and event are
                // updated under their own lock, separate from the scanned lock.
                lock (ITEM_FOUND_LOCK)
                {
                    ItemsFoundCount++;
                    RunningTotals.Found++;
                    ItemsFoundByteCount += FileSystem.GetSize(data);
                    RunningTotals.FoundBytes += FileSystem.GetSize(data);
                    OnItemFound(file, FileSystem.GetSize(data));
                }

                return;
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }
            finally
            {
                FileSystem.OpenPathFinished(handle);
            }
        }
    }
}
