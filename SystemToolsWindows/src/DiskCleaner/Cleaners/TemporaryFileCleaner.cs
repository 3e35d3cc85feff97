using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32.SafeHandles;
using Utilizr;
using Utilizr.FileSystem;
using Utilizr.Logging;
using Utilizr.Async;
using Utilizr.Extensions;
using Utilizr.Windows;
using Utilizr.Collections;
using System.Security.Principal;
using System.Linq;
using Utilizr.Info;

namespace SystemToolsWindows.DiskCleaner.Cleaners
{
    /// <summary>
    /// Scans temp folders for files last written at least DaysThreshold days ago, using the shared
    /// directory and file queues drained by parallel workers.
    /// </summary>
    public class TemporaryFileCleaner : AbstractCleaner
    {
        // These are only temp file locations and not all the temp files. This is because of permissions.
        private const string TempInternetEndpoint_Xp = @"Local Settings\Temporary Internet Files";
        private const string TempInternetEndpoint_VistaAnd7 = @"Microsoft\Windows\Temporary Internet Files";
        private const string TempInternetEndpoint_Win8Plus = @"Microsoft\Windows\INetCache";

        private const string LocalService = @"ServiceProfiles\LocalService\AppData\Local\Temp";
        private const string NetworkService = @"ServiceProfiles\NetworkService\AppData\Local\Temp";

        /// <summary>
        /// Directories and files share queues across all workers. Each directory is expanded into
        /// its children, so the tree is walked breadth-first without recursion.
        /// </summary>
        private readonly ConcurrentQueue<string> _files;
        private readonly ConcurrentQueue<string> _directories;

        public override DiskCleanerType CleanerType => DiskCleanerType.TEMPORARY_FILES;

        public TemporaryFileCleaner()
        {
            _files = new ConcurrentQueue<string>();
            _directories = new ConcurrentQueue<string>();
        }

        /// <summary>
        /// Mostly adds caches accessible to all users as they've been added for the running process. We also add
        /// IE and local/networkservice cache here, they may be empty, bulk out queue will deal with those.
        /// </summary>
        private void AddDirs(DiskCleanerInfo info)
        {
            List<string> dirs = new List<string>()
            {
                info.UserTempPath,
                Path.Combine(info.UserWindirPath, LocalService),
                Path.Combine(info.UserWindirPath, NetworkService),
                Path.Combine(info.UserWindirPath, @"Temp")
            };

            // Only one cache path is chosen, newest OS check first. Win8+ must be tested before
            // Vista+, because both are true on Win8.
            string inetEndpoint = null;
            if (Platform.IsWin8AndHigher)
            {
                inetEndpoint = Path.Combine(info.UserLocalAppDataPath, TempInternetEndpoint_Win8Plus);
            }
            else if (Platform.IsVistaAndHigher)
            {
                inetEndpoint = Path.Combine(info.UserLocalAppDataPath, TempInternetEndpoint_VistaAnd7);
            }
            else if(Platform.IsXPOrLower)
            {
                inetEndpoint = Path.Combine(info.UserHomeProfilePath, TempInternetEndpoint_Xp);
            }

            if(!String.IsNullOrEmpty(inetEndpoint))
            {
                dirs.Add(inetEndpoint);
            }


            // DistinctBy can aid out null problems if we're going to be looping through these anyway, but
            // this is more efficient.
            foreach (var dir in dirs.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (string.IsNullOrEmpty(dir))
                {
                    Log.Info(base.LogCat, Trans._p("DiskCleaner", "arg_dir_null_msg"), CleanerType);
                    continue;
                }
                _directories.Enqueue(dir);
            }
        }

        protected override void StartScanWork(DiskCleanerInfo info)
        {
            AddDirs(info);

            StartAndWaitOnWorkers(info, StartWorker);
        }

        /// <summary>
        /// The loop runs while IsAnyWorkerBusy holds. A worker marks itself idle and
        /// sleeps for a second once both queues come up empty.
        /// </summary>
        private void StartWorker(int index)
        {
            // Walk the directory tree and queue all the files.  When no more items are found
            // in the queue we've added all the files we plan to add and can stop processing the queue.

            string dequeuedDir = null;
            string dequeuedFile = null;

            while (!StopWork && IsAnyWorkerBusy())
            {
                if (_directories.TryDequeue(out dequeuedDir))
                {
                    SetWorkerState(index, false);

                    try
                    {
                        QueueChildren(dequeuedDir);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        Log.Exception(LoggingLevel.Hint, LogCat, ex, Trans._p("DiskCleaner", "exception_default_msg"));
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex, Trans._p("DiskCleaner", "exception_default_msg"));
                    }
                }

                if (_files.TryDequeue(out dequeuedFile))
                {
                    SetWorkerState(index, false);

                    try
                    {
                        ProcessFile(dequeuedFile);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        Log.Exception(LoggingLevel.Hint, LogCat, ex, Trans._p("DiskCleaner", "exception_default_msg"));
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex, Trans._p("DiskCleaner", "exception_default_msg"));
                    }
                }

                // The out variables are reset by each TryDequeue, so only a pass that got nothing
                // from both queues reaches the idle state.
                if (StringEx.IsNullOrEmpty(dequeuedDir) && StringEx.IsNullOrEmpty(dequeuedFile))
                {
                    SetWorkerState(index, true);
                    Sleeper.Sleep(1000);
                }
            }
        }

        private void QueueChildren(string directory)
        {
            if (StopWork)
            {
                Log.Info(LogCat, Trans._p("Messages", "queue_children_logging_msg"), CleanerType, StopWork);
                return;
            }

            WaitUntilResumed();

            try
            {
                // Only immediate children are listed. Deeper levels are reached when these folders
                // are dequeued in turn.
                _directories.Enqueue(FileSystem.GetChildFolders(directory, recursive:false));
            }
            catch (UnauthorizedAccessException ex)
            {
                // It's actually fairly common for folders to be created with root access that
                // we don't have. That's normal and doesn't impact us in anyway. So we're going
                // to suppress the exception error message and log a debug instead.
                Log.Exception(LoggingLevel.Hint, LogCat, ex, Trans._p("DiskCleaner", "exception_default_msg"));
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, Trans._p("DiskCleaner", "exception_default_msg"));
            }

            // Files are listed in a separate try, so an access failure on subfolders still lets
            // this folder's files be queued.
            try
            {
                _files.Enqueue(FileSystem.GetChildFiles(directory, recursive:false));
            }
            catch (UnauthorizedAccessException ex)
            {
                // See comment above
                Log.Exception(LoggingLevel.Hint, LogCat, ex, Trans._p("DiskCleaner", "exception_default_msg"));
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, Trans._p("DiskCleaner", "exception_default_msg"));
            }
        }

        private void ProcessFile(string file)
        {
            if (StopWork)
            {
                Log.Info(LogCat, Trans._p("Messages", "process_file_logging_msg"), CleanerType, Trans._p("exception", "operation_label"), StopWork);
                return;
            }

            WaitUntilResumed();

            // A value of -1 marks "no handle opened", so the finally block has something to pass
            // if OpenPath throws first.
            IntPtr handle = new IntPtr(-1);
            try
            {
                var data = FileSystem.OpenPath(file, out handle);
                // Counts every opened file as scanned before any filter. The lock keeps the paired
                // count and byte updates consistent across workers.
                lock (ITEM_SCANNED_LOCK)
                {
                    ItemScannedCount++;
                    RunningTotals.Scanned++;
                    ItemScannedByteCount += FileSystem.GetSize(data);
                    RunningTotals.ScannedBytes += FileSystem.GetSize(data);
                    OnItemScanned(file, FileSystem.GetSize(data), 1);
                }

                // Lets keep domain logic out of the base, things like recycle bins return 0 days
                // so dont have to dig up the actual modify dates.
                if (FileSystem.ToDateTime(data.ftLastWriteTime, DateTimeKind.Utc).AddDays(DaysThreshold) > DateTime.UtcNow)
                {
                    // We're Done, file is dated later than what we specified. 
                    // This should be a debug log.
                    Log.Debug(LogCat, Trans._p("Messages", "dates_differ_file_logging_msg"), file, DaysThreshold, CleanerType);
                    return;
                }

                // We're Done, this is a reparse point (link or junction), so skip it.
                if ((data.dwFileAttributes & (uint)FileAttributes.ReparsePoint) == (uint)FileAttributes.ReparsePoint)
                {
                    Log.Debug(LogCat, string.Format(Trans._p("Messages", "system_file_logging_msg"), file, CleanerType));
                    return;
                }

                lock (ITEM_FOUND_LOCK)
                {
                    ItemsFoundCount++;
                    RunningTotals.Found++;
                    ItemsFoundByteCount += FileSystem.GetSize(data);
                    RunningTotals.FoundBytes += FileSystem.GetSize(data);
                    OnItemFound(file, FileSystem.GetSize(data), 1);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, Trans._p("DiskCleaner", "exception_default_msg"));
            }
            finally
            {
                FileSystem.OpenPathFinished(handle);
            }
        }
    }
}
