using System;
using System.IO;

using Utilizr;
using Utilizr.Collections;
using Utilizr.Logging;
using Utilizr.Async;
using Utilizr.Extensions;
using Utilizr.Windows;
using Utilizr.FileSystem;
using Microsoft.Win32.SafeHandles;
using Utilizr.Info;


namespace SystemToolsWindows.DiskCleaner.Cleaners
{
    /// <summary>
    /// Finds *.db files under Explorer's cache folder for every profile under &lt;root&gt;\Users,
    /// plus the current user's own folder.
    /// </summary>
    public class ThumbnailCleaner : AbstractCleaner
    {
        // Only really the explorer cache folder is going to contain the files we're interested in.
        private const string ThumbnailFolder = @"microsoft\windows\explorer";

        private readonly ConcurrentQueue<string> _files;
        private readonly ConcurrentQueue<string> _directories;

        public ThumbnailCleaner()
        {
            _files = new ConcurrentQueue<string>();
            _directories = new ConcurrentQueue<string>();
        }

        public override DiskCleanerType CleanerType => DiskCleanerType.THUMBNAILS;

        protected override void StartScanWork(DiskCleanerInfo info)
        {
            try
            {
                /*Win 10 thumbnail cache: add all directories (that arn't the user defined local appdata folder).*/
                foreach (var tempDir in Directory.GetDirectories(Path.GetPathRoot(info.UserLocalAppDataPath) + @"Users"))
                {
                    var dir = Path.Combine(tempDir, @"AppData\Local\Microsoft\Windows\Explorer");
                    // The current user's folder is excluded here because the finally block always
                    // adds it, which avoids scanning it twice. The paths are compared
                    // case-insensitively.
                    if (Directory.Exists(dir) && Path.Combine(info.UserLocalAppDataPath, ThumbnailFolder).ToLower() != dir.ToLower())
                    {
                        _directories.Enqueue(dir);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, Trans._p("DiskCleaner", "exception_default_msg"));
            }
            finally
            {
                // Enqueued in the finally block so the current user's cache is scanned even if
                // listing other profiles throws.
                _directories.Enqueue(Path.Combine(info.UserLocalAppDataPath, ThumbnailFolder));
            }

            StartAndWaitOnWorkers(info, StartWorker);
        }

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
                // Unlike the other cleaners, this uses Directory.GetDirectories and GetFiles
                // directly, which return full child paths.
                _directories.Enqueue(Directory.GetDirectories(directory));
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

            try
            {
                _files.Enqueue(Directory.GetFiles(directory));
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

                // Filtering by extension comes after the scan count, so non-.db files still add to
                // the scanned totals.
                if (!data.cFileName.ToUpperInvariant().EndsWith(@".DB"))
                {
                    Log.Debug(LogCat, Trans._p("Messages", "not_db_file_logging_msg"), file, CleanerType);
                    // This isnt an icon library so we're done with the file
                    return;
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
