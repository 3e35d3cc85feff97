/*
 * Base class for cleaners that scan for removable files and later delete them, keeping per-cleaner
 * counters alongside a DiskCleanerRunningTotalsInfo shared with other cleaners. StartScan and
 * StartClean zero the relevant counters and require RunningTotals to be assigned first, then hand
 * off to StartScanWork or StartCleanWork. Subclasses can spread a scan over several workers with
 * StartAndWaitOnWorkers and must poll IsPaused and StopWork, which callers may change from another
 * thread. Each counted item goes through OnItemScanned, OnItemFound or OnItemDeleted, which copy
 * the current counters into event args and keep the latest args in the Last* properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using Utilizr.Async;
using Utilizr.Logging;
using Utilizr.Windows;
using Win32 = Utilizr.Windows.Win32;
using Utilizr.FileSystem;

namespace SystemToolsWindows.DiskCleaner.Cleaners
{
    public abstract class AbstractCleaner
    {
        /// <summary>
        /// One flag per worker, true once that worker found no work on its last pass; replaced by
        /// StartAndWaitOnWorkers and read or written only under WORKER_STATE_LOCK.
        /// </summary>
        protected bool[] _workersComplete;

        public abstract DiskCleanerType CleanerType { get; }
        /// <summary>
        /// Latest args passed to ItemScanned, so a caller can re-raise the final snapshot after the
        /// scan ends; null until the first item is scanned.
        /// </summary>
        public DiskItemScannedEventArgs LastScannedEventArgs { get; private set; }
        public DiskItemFoundEventArgs LastFoundEventArgs { get; private set; }
        public DiskItemDeletedEventArgs LastDeletedEventArgs { get; private set; }

        protected string LogCat => string.Format(Strings.BW(), DiskCleanerManagement.LogCat, CleanerType);

        public bool IsPaused { get; set; }
        public bool StopWork { get; set; }

        public long ItemsFoundCount { get; protected set; }
        public long ItemsFoundByteCount { get; protected set; }

        public long ItemScannedCount { get; protected set; }
        public long ItemScannedByteCount { get; protected set; }

        public long ItemsDeletedCount { get; protected set; }
        public long ItemsDeletedByteCount { get; protected set; }

        public long ItemsDeletedFailedCount { get; protected set; }
        public long ItemsDeletedFailedByteCount { get; protected set; }

        /// <summary>
        /// Must be set before StartScan or StartClean, which throw InvalidOperationException
        /// otherwise; several cleaners may share one instance so its totals span all of them.
        /// </summary>
        public DiskCleanerRunningTotalsInfo RunningTotals { get; set; }

        /// <summary>
        /// Age in days a file must exceed before a subclass counts it as found; DownloadsCleaner
        /// compares it with the file's creation time.
        /// </summary>
        public virtual int DaysThreshold { get; protected set; } = 10;

        protected readonly object WORKER_STATE_LOCK = new object();
        protected readonly object ITEM_SCANNED_LOCK = new object();
        protected readonly object ITEM_FOUND_LOCK = new object();

        public event EventHandler<DiskItemScannedEventArgs> ItemScanned;
        public event EventHandler<DiskItemFoundEventArgs> ItemFound;
        public event EventHandler<DiskItemDeletedEventArgs> ItemDeleted;

        public void StartScan(DiskCleanerInfo info)
        {
            ItemScannedCount = ItemScannedByteCount = ItemsFoundCount =
                ItemsFoundByteCount = ItemsDeletedCount =
                    ItemsDeletedByteCount = ItemsDeletedFailedCount =
                        ItemsDeletedFailedByteCount = 0;

            if (RunningTotals == null)
                throw new InvalidOperationException(Strings.Bw());

            StartScanWork(info);
        }

        protected abstract void StartScanWork(DiskCleanerInfo info);

        /// <summary>
        /// Returns true while at least one worker has not yet marked itself finished, and the
        /// worker loops keep running while it is true.
        /// </summary>
        protected bool IsAnyWorkerBusy()
        {
            lock (WORKER_STATE_LOCK)
                return _workersComplete.Any(p => !p);
        }

        /// <summary>
        /// Workers pass true when they found both queues empty and false as soon as they pick up
        /// work again, so an idle worker can rejoin.
        /// </summary>
        protected void SetWorkerState(int index, bool isFinished)
        {
            lock (WORKER_STATE_LOCK)
                _workersComplete[index] = isFinished;
        }

        protected void StartAndWaitOnWorkers(DiskCleanerInfo info, Action<int> threadedWork)
        {
            // A fresh all-false array makes every worker count as busy at first, so no worker loop
            // exits before the others have looked for work. A ThreadCount of zero starts nothing
            // and returns at once.
            _workersComplete = new bool[info.ThreadCount];
            var starters = new IAsyncResult[info.ThreadCount];

            for (var i = 0; i < info.ThreadCount; i++)
            {
                try
                {
                    // Copying i gives each closure its own index; capturing i itself would let a
                    // worker read the loop variable after it moved on.
                    var loopLocal = i;
                    starters[loopLocal] = AsyncHelper.BeginExecute(
                        () => { threadedWork(loopLocal); }, null);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, Strings.BX());
                    // Setting StopWork makes workers already started leave their loops before the
                    // exception propagates.
                    StopWork = true;
                    throw;
                }
            }

            for (var i = 0; i < info.ThreadCount; i++)
            {
                try
                {
                    // Waits on the workers in index order, so the method returns only after every
                    // started worker has ended.
                    AsyncHelper.EndExecute(starters[i]);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, Strings.Bx());

                    StopWork = true;
                    throw;
                }
            }
        }

        public void StartClean(DiskCleanerInfo info, IEnumerable<DiskItem> itemsToDelete)
        {
            // Only the delete counters are reset, leaving the scanned and found counts from the
            // scan intact.
            ItemsDeletedCount = ItemsDeletedByteCount =
                ItemsDeletedFailedCount = ItemsDeletedFailedByteCount = 0;

            if (RunningTotals == null)
                throw new InvalidOperationException(Strings.Bw());

            StartCleanWork(info, itemsToDelete);
        }

        protected virtual void StartCleanWork(DiskCleanerInfo info, IEnumerable<DiskItem> itemsToDelete)
        {
            try
            {
                // Deletes one item at a time; a failure on one item is counted and reported but
                // does not stop the rest.
                foreach (var item in itemsToDelete)
                {
                    try
                    {
                        if (StopWork)
                            break;

                        // Pausing is a 500 ms polling wait, so a resume can take up to half a
                        // second to be noticed.
                        while (IsPaused)
                            Sleeper.Sleep(500);

                        var path = item.FilePath.UncFullPath();
                        // DeleteFileW returns zero on failure; throwing a Win32Exception with the
                        // last Win32 error sends the item into the failure branch below.
                        if (Win32.DeleteFileW(path) == 0)
                            throw new Win32Exception(Marshal.GetLastWin32Error(), Strings.BY() + path);
                        
                        // Counters are updated before OnItemDeleted so the event args already
                        // include this item.
                        ItemsDeletedCount++;
                        RunningTotals.Deleted++;

                        ItemsDeletedByteCount += item.Bytes;
                        RunningTotals.DeletedBytes += item.Bytes;
                        
                        OnItemDeleted(item.FilePath, item.Bytes, true);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex, Strings.t());

                        ItemsDeletedFailedCount++;
                        RunningTotals.DeleteFailed++;

                        ItemsDeletedFailedByteCount += item.Bytes;
                        RunningTotals.DeleteFailedBytes += item.Bytes;
                        
                        OnItemDeleted(item.FilePath, item.Bytes, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside a single item, such as the item sequence itself
                // throwing while being enumerated.
                Log.Exception(LogCat, ex, Strings.t());
            }
        }

        protected void WaitUntilResumed()
        {
            while (IsPaused)
                Sleeper.Sleep(500);
        }

        protected virtual void OnItemScanned(string fullPath, long fileSize, long represents = 1)
        {
            // The args copy the counters as they stand, so callers update counters before raising.
            // Example: after a third file of 100 bytes each, the args carry 3 and 300 for this
            // cleaner.
            var args = new DiskItemScannedEventArgs(
                ItemScannedCount,
                ItemScannedByteCount,
                RunningTotals.Scanned,
                RunningTotals.ScannedBytes,
                fullPath,
                fileSize,
                CleanerType,
                represents);

            LastScannedEventArgs = args;
            ItemScanned?.Invoke(this, args);
        }

        protected virtual void OnItemFound(string fullPath, long fileSize, long represents = 1)
        {
            var args = new DiskItemFoundEventArgs(
                ItemsFoundCount,
                ItemsFoundByteCount,
                RunningTotals.Found,
                RunningTotals.FoundBytes,
                fullPath,
                fileSize,
                CleanerType,
                represents);

            LastFoundEventArgs = args;
            ItemFound?.Invoke(this, args);
        }

        /// <summary>
        /// itemDeleted tells listeners whether this call follows a success or a failure; deleted
        /// and failed totals are both passed each time.
        /// </summary>
        protected virtual void OnItemDeleted(string filePath, long fileSize, bool itemDeleted, long represents = 1)
        {
            var args = new DiskItemDeletedEventArgs(
                ItemsDeletedCount, ItemsDeletedByteCount,
                RunningTotals.Deleted, RunningTotals.DeletedBytes,
                ItemsDeletedFailedCount, ItemsDeletedFailedByteCount,
                RunningTotals.DeleteFailed, RunningTotals.DeleteFailedBytes, itemDeleted,
                filePath, fileSize, CleanerType, represents);

            LastDeletedEventArgs = args;
            ItemDeleted?.Invoke(this, args);
        }
    }
}
