/*
 * Scans the current user's downloads folder for files older than DaysThreshold and reports them as
 * found, deleting nothing itself. StartScanWork resolves the folder, falling back to a path under
 * the user profile if the lookup throws, seeds the directory queue with it and runs StartWorker on
 * each worker thread. Workers share the two queues: each pass takes one directory, enqueueing its
 * subdirectories and files, and one file, which ProcessFile counts as scanned and, if old enough
 * and not a reparse point, as found.
 */
using System;
using System.IO;
using Utilizr;
using Utilizr.Async;
using Utilizr.Collections;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;

namespace SystemToolsWindows.DiskCleaner.Cleaners
{
    public class DownloadsCleaner : AbstractCleaner
    {
        private readonly ConcurrentQueue<string> _files;
        private readonly ConcurrentQueue<string> _directories;

        public override DiskCleanerType CleanerType => DiskCleanerType.DOWNLOADS;

        public DownloadsCleaner()
        {
            _files = new ConcurrentQueue<string>();
            _directories = new ConcurrentQueue<string>();
        }

        protected override void StartScanWork(DiskCleanerInfo info)
        {
            // Queues are cleared so entries left by an earlier scan that was stopped are not
            // processed.
            _files.Clear();
            _directories.Clear();

            string dir = string.Empty;
            try
            {
                dir = KnownFolders.GetPath(KnownFolder.UserDownloads);

            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, Strings.FB());

                dir = Platform.IsXPOrLower
                ? Path.Combine(info.UserHomeProfilePath, Path.Combine(Strings.Fb(), Strings.cT()))
                : Path.Combine(info.UserHomeProfilePath, Strings.cT());
            }


            // A missing folder ends the scan with nothing scanned or found, and no workers are
            // started.
            if (!Directory.Exists(dir))
            {
                Log.Info(LogCat, Strings.FC(), CleanerType, dir);
                return;
            }


            _directories.Enqueue(dir);
            StartAndWaitOnWorkers(info, StartWorker);
        }

        private void StartWorker(int index)
        {
            string nextPath = null;
            string nextFile = null;

            // The loop ends on StopWork or once every worker has marked itself finished. Example
            // with two workers: worker 1 finds the queues empty and marks itself finished while
            // worker 0 expands the root; on its next pass worker 1 finds the queued children and
            // marks itself busy again.
            while (!StopWork && IsAnyWorkerBusy())
            {
                // Each pass handles at most one directory and one file, so directory expansion and
                // file processing interleave.
                if (_directories.TryDequeue(out nextPath))
                {
                    SetWorkerState(index, false);

                    try
                    {
                        QueueChildren(nextPath);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        Log.Exception(LoggingLevel.Verbose, LogCat, ex, Strings.t());
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex, Strings.t());
                    }
                }

                if (_files.TryDequeue(out nextFile))
                {
                    SetWorkerState(index, false);

                    try
                    {
                        ProcessFile(new FileInfo(nextFile));
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        Log.Exception(LoggingLevel.Verbose, LogCat, ex, Strings.t());
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex, Strings.t());
                    }
                }

                // if we didn't have anything in our queues, sleep for a sec to let something else take care of the disk for a while
                if (StringEx.IsNullOrEmpty(nextPath) && StringEx.IsNullOrEmpty(nextFile))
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
                Log.Info(LogCat, Strings.Fc(), CleanerType, StopWork);
                return;
            }
            WaitUntilResumed();

            try
            {
                // Subdirectories and files are listed in separate tries so a failure listing one
                // still lets the other be queued.
                _directories.Enqueue(Directory.GetDirectories(directory));
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Exception(LoggingLevel.Verbose, LogCat, ex, Strings.t());
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, Strings.t());
            }

            try
            {
                _files.Enqueue(Directory.GetFiles(directory));
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Exception(LoggingLevel.Verbose, LogCat, ex, Strings.t());
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, Strings.t());
            }
            
        }

        private void ProcessFile(FileInfo file)
        {
            if (StopWork)
            {
                Log.Info(LogCat, Strings.Fc(), CleanerType, StopWork);
                return;
            }
            WaitUntilResumed();


            try
            {
                // scanned item is a misnomer -- doesnt mean deleted, means it was enumerated while searching for files (whether it met the file age requirement for deletion)
                lock (ITEM_SCANNED_LOCK)
                {
                    // Every file reaching this point counts as scanned, under ITEM_SCANNED_LOCK
                    // because several workers update the same counters and shared totals.
                    ItemScannedCount++;
                    RunningTotals.Scanned++;

                    ItemScannedByteCount += file.Length;
                    RunningTotals.ScannedBytes += file.Length;

                    OnItemScanned(file.FullName, file.Length);
                }

                // Files created within the last DaysThreshold days are skipped. Example: with 10
                // days, a file created 3 days ago gives a time 7 days ahead of now and returns;
                // one created 12 days ago gives 2 days back and continues.
                if (file.CreationTimeUtc.AddDays(DaysThreshold) > DateTime.UtcNow)
                    return;

                if ((file.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint) // reparse points are not counted
                    return;


                // there a number of reasons we cant delete things, but we cant figure them out all ahead of time so just count them all as found and let delete find them.

                lock (ITEM_FOUND_LOCK)
                {
                    // Found counters are guarded by ITEM_FOUND_LOCK, separate from the scanned
                    // lock.
                    ItemsFoundCount++;
                    RunningTotals.Found++;

                    ItemsFoundByteCount += file.Length;
                    RunningTotals.FoundBytes += file.Length;

                    OnItemFound(file.FullName, file.Length);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, Strings.t());
            }
        }
    }
}
