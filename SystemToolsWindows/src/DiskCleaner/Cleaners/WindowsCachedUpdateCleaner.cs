using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;

using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

using Utilizr;
using Utilizr.Collections;
using Utilizr.FileSystem;
using Utilizr.Logging;
using Utilizr.Async;
using Utilizr.Extensions;
using Utilizr.Windows;
using Utilizr.Info;

namespace SystemToolsWindows.DiskCleaner.Cleaners
{
    /// <summary>
    /// Scans the Windows update cache and logs. Directories created within DaysThreshold days are
    /// counted as scanned as a whole and are not descended into.
    /// </summary>
    public class WindowsCachedUpdateCleaner : AbstractCleaner
    {
        // This is used by Windows update to store files before installation. When patches
        // are installed there is a trace of these folders. For example there might be old
        // KB ID's for patches which are installed - 3080149 for example. We might want to
        // implement whitelisting at some point, but needs a little research to begin with.
        private const string CACHED_DIR = "SoftwareDistribution";

        private const string WinUpdateLogs = @"Logs\WindowsUpdate";
        private const string WinSysRestoreLogs = @"Logs\CBS";
        private const string WinDismountSysLogs = @"Logs\DISM";
        private const string WinUpdateStorage_Win10 = @"$Windows.~BT";

        private const string TempDeliveryOptimisationCache = @"ServiceProfiles\NetworkService\AppData\Local\Microsoft\Windows\DeliveryOptimization\Cache";

        // More logic is achieved if we just use the updates folder as a lifeline, we can fire and forget from there (check the
        // method QueueChildrenSoftwareDistribution.
        private readonly ConcurrentQueue<string> _files;
        private readonly ConcurrentQueue<string> _directories;

        public override DiskCleanerType CleanerType => DiskCleanerType.WINDOWS_CACHED_UPDATES;

        public WindowsCachedUpdateCleaner()
        {
            _files = new ConcurrentQueue<string>();
            _directories = new ConcurrentQueue<string>();
        }

        protected override void StartScanWork(DiskCleanerInfo info)
        {
            // These folders are always queued, even if they do not exist. A missing folder fails
            // in OpenPath and is only logged.
            var location = Path.Combine(info.UserWindirPath, CACHED_DIR);
            _directories.Enqueue(location);
            _directories.Enqueue(Path.Combine(info.UserWindirPath, WinUpdateLogs));
            _directories.Enqueue(Path.Combine(info.UserWindirPath, WinSysRestoreLogs));
            _directories.Enqueue(Path.Combine(info.UserWindirPath, WinDismountSysLogs));
            _directories.Enqueue(Path.Combine(info.UserWindirPath, TempDeliveryOptimisationCache));

            var driveWin10 = Path.Combine(info.UserHomeDrive, WinUpdateStorage_Win10);
            // The $Windows.~BT folder is checked for existence first and only queued on Win10+.
            if(Platform.IsWin10AndHigher && Directory.Exists(driveWin10))
            {
                _directories.Enqueue(driveWin10);
            }   

            StartAndWaitOnWorkers(info, StartWorkerSoftwareDistribution);
        }

        private void StartWorkerSoftwareDistribution(int index)
        {
            // The variables are declared inside the loop, and TryDequeue always assigns them, so
            // the idle check sees only this pass's results.
            while (!StopWork && IsAnyWorkerBusy())
            {
                string dequeuedDir;
                string dequeuedFile;

                if (_directories.TryDequeue(out dequeuedDir))
                {
                    SetWorkerState(index, false);

                    try
                    {
                        QueueChildrenSoftwareDistribution(dequeuedDir);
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
                        ProcessFileSoftwareDistribution(dequeuedFile);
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

                if (StringEx.IsNullOrEmpty(dequeuedDir) && StringEx.IsNullOrEmpty(dequeuedFile))
                {
                    SetWorkerState(index, true);
                    Sleeper.Sleep(1_000);
                }
            }
        }

        private void QueueChildrenSoftwareDistribution(string directory)
        {
            if (StopWork)
            {
                Log.Info(LogCat, Trans._p("Messages", "queue_children_logging_msg"), CleanerType, StopWork);
                return;
            }

            WaitUntilResumed();

            IntPtr handle = new IntPtr(-1);

            try
            {
                var data = FileSystem.OpenPath(directory, out handle);

                /*So this is where I make the assumption that all files inside a 
                    software distribution directory after 30 days have been deemed unneeded. Using
                    the update cleaner addon in Bleachbit, we can see this assumption is fair.
                */
                if (FileSystem.ToDateTime(data.ftCreationTime, DateTimeKind.Utc).AddDays(DaysThreshold) > DateTime.UtcNow)
                {
                    lock (ITEM_SCANNED_LOCK)
                    {
                        // Children are totalled while the scanned lock is held, so other workers
                        // cannot report scans during the enumeration.
                        FileSystem.CalculateChildren(directory, out var itemAmount, out var byteData);
                        ItemScannedCount += itemAmount;
                        RunningTotals.Scanned += itemAmount;
                        ItemScannedByteCount += byteData;
                        RunningTotals.ScannedBytes += byteData;
                        OnItemScanned(directory, byteData, itemAmount);
                    }
                    Log.Debug(LogCat, Trans._p("Messages", "dates_differ_dir_logging_msg"), directory, DaysThreshold, CleanerType);
                    // Returning here skips both subfolders and files, but the file-queueing try
                    // below still runs because it sits after the finally block.
                    return;
                }

                // We're Done, this is a reparse point (link or junction), so skip it.
                if ((data.dwFileAttributes & (uint)FileAttributes.ReparsePoint) == (uint)FileAttributes.ReparsePoint)
                {
                    Log.Debug(LogCat, string.Format(Trans._p("Messages", "system_file_logging_msg"), directory, CleanerType));
                    return;
                }


                // Queue directories, file gets queued into files at the end of the method anyway.
                _directories.Enqueue(FileSystem.GetChildFolders(directory, recursive:false));
            }
            catch (UnauthorizedAccessException ex)
            {
                // It's actually fairly common for folders to be created with root access that
                // we don't have. That's normal and doesn't impact us in anyway. So we're going
                // to suppress the exception error message and log it as a hint instead instead.
                Log.Exception(LoggingLevel.Hint, LogCat, ex, Trans._p("DiskCleaner", "exception_default_msg"));
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, Trans._p("DiskCleaner", "exception_default_msg"));
            }
            finally
            {
                FileSystem.OpenPathFinished(handle);
            }

            // Runs even for young or reparse-point directories. Their files are queued and then
            // filtered one by one by last write time.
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

        private void ProcessFileSoftwareDistribution(string file)
        {
            if (StopWork)
            {
                Log.Info(LogCat, Trans._p("Messages", "process_file_logging_msg"), CleanerType, Trans._p("exception", "operation_label"), StopWork);
                return;
            }

            WaitUntilResumed();

            if (file == null)
            {
                Log.Info(LogCat, Trans._p("Messages", "null_file_logging_msg"), CleanerType);
                return;
            }

            IntPtr handle = new IntPtr(-1);
            try
            {
                var data = FileSystem.OpenPath(file, out handle);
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
