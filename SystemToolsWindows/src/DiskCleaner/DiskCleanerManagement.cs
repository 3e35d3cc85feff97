/*
 * Runs the cleaners one after another on a background task, first to scan and later to delete, and
 * forwards their events to callers through the ItemScanned, ItemFound and ItemDeleted delegates.
 * IsBusy, guarded by BUSY_LOCK, allows one scan or clean at a time; StartDiskScan and
 * StartDiskClean throw while it is set and the background run clears it when done. Between runs,
 * QueueDiskCleanChunk collects the items to delete, and DiskClean hands each cleaner only items of
 * its own type, then empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Utilizr.Async;
using Utilizr.Collections;
using Utilizr.FileSystem;
using Utilizr.Logging;
using SystemToolsWindows.DiskCleaner.Cleaners;
using Utilizr.Info;
using Utilizr.Windows;

namespace SystemToolsWindows.DiskCleaner
{
    public class DiskCleanerManagement : IManagement
    {
        private bool _isPaused;
        /// <summary>
        /// Setting this copies the value into every cleaner, which poll their own flags while
        /// working.
        /// </summary>
        public bool IsPaused
        {
            get => _isPaused;
            set
            {
                _isPaused = value;

                foreach (var c in Cleaners)
                    c.IsPaused = value;
            }
        }


        private bool _stopWork;
        /// <summary>
        /// Like IsPaused, the value is copied into every cleaner; setting it true asks running
        /// workers and delete loops to stop.
        /// </summary>
        public bool StopWork
        {
            get => _stopWork;
            set
            {
                _stopWork = value;

                foreach (var c in Cleaners)
                    c.StopWork = value;
            }
        }

        private AbstractCleaner[] _cleaners;
        /// <summary>
        /// Created on first use and reused afterwards, so cleaner counters and Last* args persist
        /// between runs; the array order is the order in which scans and cleans run.
        /// </summary>
        private AbstractCleaner[] Cleaners
        {
            get => _cleaners ?? (_cleaners = new AbstractCleaner[]
            {
                new WindowsCachedUpdateCleaner(), 
                new DownloadsCleaner(),
                new TemporaryFileCleaner(),
                new WindowsErrorReportingFilesCleaner(),
                new ThumbnailCleaner(),
                new WindowsLogsCleaner()
            });
        }

        /// <summary>
        /// Public delegate fields rather than events, so callers assign or combine handlers
        /// directly.
        /// </summary>
        public EventHandler<DiskItemScannedEventArgs> ItemScanned;
        public EventHandler<DiskItemFoundEventArgs> ItemFound;
        public EventHandler<DiskItemDeletedEventArgs> ItemDeleted;


        private readonly object BUSY_LOCK = new object();
        public bool IsBusy
        {
            get;
            private set;
        }

        public DiskCleanerInfo CleanerInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Items waiting to be deleted; filled only while not busy and emptied at the end of each
        /// clean.
        /// </summary>
        private readonly List<DiskItem> _toClean;

        public static string LogCat
        {
            get;
        } = Strings.Fa();


        public DiskCleanerManagement()
        {
            _toClean = new List<DiskItem>();
        }

        public IAsyncResult StartDiskScan(
            DiskCleanerInfo info,
            bool includeDownloads,
            AsyncCallback callback = null)
        {
            lock (BUSY_LOCK)
            {
                if (IsBusy)
                    throw new InvalidOperationException(
                        string.Format(Strings.ex(), typeof(DiskCleanerManagement)));

                // The flags are set inside the lock so a second caller already sees IsBusy when it
                // checks.
                IsBusy = true;
                StopWork = false;
                IsPaused = false;
            }


            return AsyncHelper.BeginExecute(() =>
                    {
                        DiskScan(info, includeDownloads);
                    },
                    ar =>
                    {
                        // Logs any exception from the work and always invokes the caller's
                        // callback, so failures are not rethrown to the caller.
                        try { AsyncHelper.EndExecute(ar); }
                        catch (Exception ex) { Log.Exception(LogCat, ex, Strings.t()); }
                        finally { callback?.Invoke(ar); }
                    });
        }

        private void DiskScan(
            DiskCleanerInfo info,
            bool includeDownloads)
        {
            void onItemScanned(object s, DiskItemScannedEventArgs i) => OnItemScanned(i);

            try
            {
                var totalsInfo = new DiskCleanerRunningTotalsInfo();

                AbstractCleaner currentCleaner = null;
                // Before forwarding a found item, the current cleaner's latest scanned args are
                // re-raised so listeners get fresh scan progress alongside the find.
                void foundItem(object s, DiskItemFoundEventArgs e)
                {
                    OnItemScanned(currentCleaner.LastScannedEventArgs, true);
                    OnItemFound(e);
                }

                foreach (var cleaner in Cleaners)
                {
                    currentCleaner = cleaner;

                    // With includeDownloads false the downloads cleaner is skipped and adds
                    // nothing to this run's totals.
                    if (!includeDownloads && cleaner.CleanerType == DiskCleanerType.DOWNLOADS)
                        continue;

                    try
                    {
                        // One new totals object per run is shared by every cleaner, so the
                        // all-cleaner counts in events add up across cleaners.
                        cleaner.RunningTotals = totalsInfo;

                        cleaner.ItemScanned += onItemScanned;
                        cleaner.ItemFound += foundItem;

                        var start = DateTime.UtcNow;

                        cleaner.StartScan(info);

                        Log.Debug(LogCat, Strings.eY(), cleaner.CleanerType, (DateTime.UtcNow - start).TotalSeconds,
                        cleaner.ItemScannedCount, cleaner.ItemScannedByteCount, cleaner.ItemsFoundCount, cleaner.ItemsFoundByteCount,
                        cleaner.RunningTotals.Scanned, cleaner.RunningTotals.ScannedBytes, cleaner.RunningTotals.Found, cleaner.RunningTotals.FoundBytes);

                        // Re-raises the cleaner's last scanned snapshot after it finishes so
                        // listeners end on its final counts.
                        if (cleaner.LastScannedEventArgs != null)
                            OnItemScanned(cleaner.LastScannedEventArgs, true);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex, Strings.t());
                    }
                    finally
                    {
                        // Handlers are removed in finally so a later scan does not attach them
                        // twice, even if the cleaner threw.
                        cleaner.ItemScanned -= onItemScanned;
                        cleaner.ItemFound -= foundItem;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, Strings.t());
            }
            finally
            {
                lock (BUSY_LOCK)
                    IsBusy = false;
            }
        }

        public void QueueDiskCleanChunk(IEnumerable<DiskItem> pathsToDelete)
        {
            lock (BUSY_LOCK)
            {
                if (IsBusy)
                    throw new InvalidOperationException(
                        string.Format(Strings.ey(), typeof(DiskCleanerManagement)));

                // Chunks are appended, so several calls before StartDiskClean build one combined
                // list.
                _toClean.AddRange(pathsToDelete);
            }
        }

        public IAsyncResult StartDiskClean(
            DiskCleanerInfo info,
            AsyncCallback callback = null)
        {
            lock (BUSY_LOCK)
            {
                if (IsBusy)
                    throw new InvalidOperationException(
                        string.Format(Strings.eZ(), typeof(DiskCleanerManagement)));
                if (_toClean == null)
                    throw new InvalidOperationException(
                        string.Format(Strings.ez(), typeof(DiskCleanerManagement), Strings.FA()));

                IsBusy = true;
                StopWork = false;
                IsPaused = false;
            }

            return AsyncHelper.BeginExecute(() =>
                    {
                        DiskClean(info);
                    },
                    ar =>
                    {
                        try { AsyncHelper.EndExecute(ar); }
                        catch (Exception ex) { Log.Exception(LogCat, ex, Strings.t()); }
                        finally { callback?.Invoke(ar); }
                    });
        }

        private void DiskClean(DiskCleanerInfo info)
        {
            void onItemDeleted(object s, DiskItemDeletedEventArgs d) => OnItemDeleted(d);

            try
            {
                var totalsInfo = new DiskCleanerRunningTotalsInfo();

                foreach (var c in Cleaners)
                {
                    try
                    {
                        c.RunningTotals = totalsInfo;

                        c.ItemDeleted += onItemDeleted;

                        // The Where filter runs lazily while the cleaner deletes; _toClean cannot
                        // change meanwhile because QueueDiskCleanChunk throws while IsBusy is set.
                        c.StartClean(info, _toClean.Where(p => p.CleanerType == c.CleanerType));
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex, Strings.t());
                    }
                    finally
                    {
                        c.ItemDeleted -= onItemDeleted;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, Strings.t());
            }
            finally
            {
                lock (BUSY_LOCK)
                {
                    IsBusy = false;

                    // Clearing under the lock means the next clean starts from newly queued items
                    // only.
                    _toClean.Clear();
                }
            }
        }

        protected virtual void OnItemScanned(DiskItemScannedEventArgs args, bool overrideRateLimiter = false)
            => ItemScanned?.Invoke(this, args);

        protected virtual void OnItemFound(DiskItemFoundEventArgs args, bool overrideRateLimiter = false)
            => ItemFound?.Invoke(this, args);

        protected virtual void OnItemDeleted(DiskItemDeletedEventArgs args, bool overrideRateLimiter = false)
            => ItemDeleted?.Invoke(this, args);
    }
}
