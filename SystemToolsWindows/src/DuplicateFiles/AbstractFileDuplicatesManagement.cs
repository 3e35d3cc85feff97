/*
 * Finds duplicate files by content hash across directory trees and deletes chosen duplicates,
 * reporting progress through events. A scan runs in the background: a pool of workers drains a
 * shared directory queue, queueing each directory's subdirectories and files, and hashes each
 * eligible file into a dictionary of groups keyed by hash. Subclasses supply the file and
 * directory wrappers, the group and item objects, and ReadFileBytes, which may return only part of
 * a file. Groups matched on partial bytes are taken apart after the first pass and re-hashed on
 * full contents by a second pool of workers. IsWorking, checked under one lock, keeps a scan and a
 * clean from running at once on the same instance, and Reset clears totals and results at the
 * start of each.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Utilizr;
using Utilizr.Async;
using Utilizr.Collections;
using Utilizr.Crypto;
using Utilizr.FileSystem;
using Utilizr.Logging;

namespace SystemToolsWindows.DuplicateFiles
{
    public abstract class AbstractFileDuplicatesManagement
    {
        /// <summary>
        /// Category string passed to every Log call in this class.
        /// </summary>
        public static string LogCat => "File Duplicates";
        
        public static uint BytesThreshold => 10240u;

        public event EventHandler ScanStarted, ScanCompleted, CleanStarted, CleanCompleted;
        public event EventHandler<FileDuplicateItemScannedEventArgs> ItemScanned;
        public event EventHandler<FileDuplicateItemFoundEventArgs> ItemFound;
        public event EventHandler<FileDuplicateItemDeletedEventArgs> ItemDeleted;

        /// <summary>
        /// Maps a hash string to the group of files that produced it; a key may come from partial
        /// bytes until the second pass replaces it. Read and written under ITEM_FOUND_LOCK while
        /// workers run.
        /// </summary>
        private readonly Dictionary<string, IFileDuplicateGroup> _results;
        /// <summary>
        /// Hashes that gained a second member on partial bytes; the same hash can be added many
        /// times and is deduplicated before the second pass.
        /// </summary>
        private readonly List<string> _partialHashes;

        /// <summary>
        /// True from the moment a scan or clean is accepted until its background run finishes; it
        /// is checked under STARTING_WORK_LOCK so only one runs per instance.
        /// </summary>
        public bool IsWorking { get; protected set; }
        /// <summary>
        /// Workers poll this every 500 ms in WaitUntilResumed before each directory or file, so a
        /// pause takes effect between items, not in the middle of a read.
        /// </summary>
        public bool IsPaused { get; set; }
        /// <summary>
        /// Cleared when a scan starts; once set, first-pass workers leave their loop and
        /// ProcessFile and QueueChildren return at once. A clean does not consult it.
        /// </summary>
        public bool StopWork { get; set; }
        // Include hidden and other operating system metadata.
        public bool IncludeHiddenItems { get; set; }
        /// <summary>
        /// Subclasses can override this to false so every event is raised directly instead of
        /// through the rate limiter.
        /// </summary>
        public virtual bool RateLimit { get; } = true;

        /// <summary>
        /// Prefixes matched by IsBlacklistedDirectory; a listed directory excludes itself and
        /// everything under it.
        /// </summary>
        public List<string> BlacklistedDescendantDirectories { get; protected set; }
        public List<string> BlacklistedFiles { get; protected set; }
        /// <summary>
        /// Entries are compared without a dot; an empty list lets no file through IsValidExtension.
        /// </summary>
        public List<string> WhitelistFileExtensions { get; protected set; }
        /// <summary>
        /// Built anew on each read, keeping only groups whose HasDuplicates is true, so callers get
        /// a separate list each time.
        /// </summary>
        public List<IFileDuplicateGroup> DuplicateGroups => _results.Where(p => p.Value.HasDuplicates).Select(p => p.Value).ToList();
        /// <summary>
        /// Sums AllItemsCount over those groups, recomputing DuplicateGroups on every read.
        /// </summary>
        public long DuplicateFileCount => DuplicateGroups.Sum(p => p.AllItemsCount);
        /// <summary>
        /// Number of parallel workers for both scan passes; set once by the constructor.
        /// </summary>
        public virtual int WorkerCount { get; }

        /// <summary>
        /// Counted on the first pass only, under ITEM_SCANNED_LOCK, including empty files; the
        /// full-hash pass does not add to it.
        /// </summary>
        public long TotalScannedCount { get; private set; }
        public long TotalScannedByteCount { get; private set; }
        /// <summary>
        /// Counts only the second and later full-content matches in a group; the first file of a
        /// group is never counted.
        /// </summary>
        public long TotalFoundCount { get; private set; }
        public long TotalFoundByteCount { get; private set; }
        /// <summary>
        /// Deletion totals are written only by the single clean thread, so they take no lock.
        /// </summary>
        public long TotalDeletedCount { get; private set; }
        public long TotalDeletedByteCount { get; private set; }
        public long TotalDeletedFailedCount { get; private set; }
        public long TotalDeletedFailedByteCount { get; private set; }

        /// <summary>
        /// Returns a new list on each read: the public profile folder on Windows, the Documents
        /// folder on Mac, and nothing on any other platform.
        /// </summary>
        public IList<string> DefaultSearchDirectories
        {
            get
            {
                var result = new List<string>();
                if (Utilizr.Info.Platform.IsWindows)
                {
                    result.Add(Environment.ExpandEnvironmentVariables("%publicprofile%"));
                }
                else if (Utilizr.Info.Platform.IsMac)
                {
                    var mydocs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    result.Add(mydocs);
                }
                return result;
            }
        }

        /// <summary>
        /// Folders skipped by default: the all-users profile folder on Windows, and the Library and
        /// Applications folders under Documents on Mac.
        /// </summary>
        public IList<string> DefaultBlacklistedFolders
        {
            get
            {
                var result = new List<string>();
                if (Utilizr.Info.Platform.IsWindows)
                {
                    var adminFolder = Environment.ExpandEnvironmentVariables("%allusersprofile%");
                    // Before Vista, widens the blacklist to the parent folder, the one holding all
                    // profile folders, so that whole tree is skipped.
                    if (!Utilizr.Info.Platform.IsVistaAndHigher && adminFolder.IsNotNullOrEmpty())
                        adminFolder = new DirectoryInfo(adminFolder).Parent.FullName;
                    result.Add(adminFolder);
                }
                else if (Utilizr.Info.Platform.IsMac)
                {
                    var mydocs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    result.Add(Path.Combine(mydocs, "Library"));
                    result.Add(Path.Combine(mydocs, "Applications"));
                }
                return result;
            }
        }

        /// <summary>
        /// Serialises the IsWorking check-and-set in StartScanAsync and StartCleanAsync.
        /// </summary>
        readonly object STARTING_WORK_LOCK = new object();
        /// <summary>
        /// Guards _workersComplete, which every first-pass worker reads and writes.
        /// </summary>
        readonly object WORKER_STATE_LOCK = new object();
        /// <summary>
        /// Holds each counter increment together with the snapshot read for its event, so the
        /// totals passed on match that increment; ITEM_FOUND_LOCK also guards _results and
        /// _partialHashes.
        /// </summary>
        readonly object ITEM_SCANNED_LOCK = new object();
        readonly object ITEM_FOUND_LOCK = new object();

        readonly Stopwatch _stopWatch = new Stopwatch();
        ConcurrentQueue<string> _directoriesToSearch;
        ConcurrentQueue<string> _filesToCheck;
        /// <summary>
        /// One flag per first-pass worker, true when that worker last found both queues empty.
        /// </summary>
        bool[] _workersComplete;
        RateLimiter _rateLimiter;

        public AbstractFileDuplicatesManagement(bool addDefaultWhitelistExtensions, int workerCount)
        {
            _rateLimiter = new RateLimiter(100);
            WorkerCount = workerCount;
            BlacklistedDescendantDirectories = new List<string>();
            BlacklistedFiles = new List<string>();
            WhitelistFileExtensions = new List<string>();
            // Merges the document, music, photo, video, archive and disk image extension sets,
            // then removes entries shared between them.
            if (addDefaultWhitelistExtensions)
            {
                WhitelistFileExtensions.AddRange(FileExtensions.Documents);
                WhitelistFileExtensions.AddRange(FileExtensions.Music);
                WhitelistFileExtensions.AddRange(FileExtensions.Photos);
                WhitelistFileExtensions.AddRange(FileExtensions.Videos);
                WhitelistFileExtensions.AddRange(FileExtensions.Archives);
                WhitelistFileExtensions.AddRange(FileExtensions.DiskImages);
                WhitelistFileExtensions = WhitelistFileExtensions.Distinct().ToList();
            }

            _results = new Dictionary<string, IFileDuplicateGroup>();
            _partialHashes = new List<string>();
        }

        public virtual void StartScanAsync()
        {
            StartScanAsync(DefaultSearchDirectories, null, DefaultBlacklistedFolders);
        }

        public void StartScanAsync(IEnumerable<string> directories, IEnumerable<string> files = null, IEnumerable<string> blacklistedDescendantDirectories = null, IEnumerable<string> blacklistedFiles = null)
        {
            // Throws only when there are no directories and a non-null file list has fewer than
            // two entries; with files null the lifted comparison is false and nothing is thrown.
            if (!directories.Any() && files?.Count() < 2)
                throw new ArgumentException("Must define directories, or more than one file");

            // A null argument keeps the lists from the previous call; a non-null one replaces them
            // with repeats removed.
            if (blacklistedDescendantDirectories != null)
            {
                BlacklistedDescendantDirectories.Clear();
                BlacklistedDescendantDirectories.AddRange(blacklistedDescendantDirectories);
                BlacklistedDescendantDirectories = BlacklistedDescendantDirectories.Distinct().ToList();
            }

            if (blacklistedFiles != null)
            {
                BlacklistedFiles.Clear();
                BlacklistedFiles.AddRange(blacklistedFiles);
                BlacklistedFiles = BlacklistedFiles.Distinct().ToList();
            }

            // A call while a scan or clean is running returns without starting anything.
            lock (STARTING_WORK_LOCK)
            {
                if (IsWorking)
                    return;

                // Times the whole scan, from this call until the end of StartScanImpl.
                _stopWatch.Reset();
                _stopWatch.Start();

                try
                {
                    IsWorking = true;
                    // Cleared here so a stop requested during the previous scan does not end this
                    // one at once.
                    StopWork = false;

                    // The scan runs in the background and this call does not wait; StartScanImpl
                    // catches and logs its own exceptions.
                    _ = AsyncHelper.BeginExecute(() => StartScanImpl(directories, files));
                }
                catch (Exception e)
                {
                    // Reached only if starting the background run throws; it puts IsWorking back
                    // so a later call can start.
                    IsWorking = false;
                    Log.Exception(LogCat, e);
                }
            }
        }

        /// <summary>
        /// Clears all totals, groups and pending partial hashes; both scans and cleans call it at
        /// their start.
        /// </summary>
        private void Reset()
        {
            TotalScannedCount = 0;
            TotalScannedByteCount = 0;
            TotalFoundCount = 0;
            TotalFoundByteCount = 0;
            TotalDeletedCount = 0;
            TotalDeletedByteCount = 0;
            TotalDeletedFailedCount = 0;
            TotalDeletedFailedByteCount = 0;
            _results.Clear();
            _partialHashes.Clear();
        }

        private void StartScanImpl(IEnumerable<string> directories, IEnumerable<string> files)
        {
            try
            {
                // ScanStarted fires before Reset, so its handlers still see the previous run's
                // totals.
                OnScanStarted();
                Reset();

                // Both queues are created anew for each scan. Explicit files go straight to the
                // file queue and never meet the directory blacklist, only BlacklistedFiles.
                _filesToCheck = new ConcurrentQueue<string>();
                if (files != null)
                    _filesToCheck.Enqueue(files);

                _directoriesToSearch = new ConcurrentQueue<string>();
                if (directories != null)
                    _directoriesToSearch.Enqueue(directories);

                // Both passes use the same worker count. The second pass starts only after every
                // first-pass worker has ended, because it needs _partialHashes to be final.
                var workerCount = WorkerCount;

                // START READ WORKERS
                StartAndWaitOnWorkers(workerCount);

                // Start read workers to find full file hash matches within partial hash groups.
                StartAndWaitOnPartialWorkers(workerCount);
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
            finally
            {
                // IsWorking is cleared before ScanCompleted fires, so a handler can start new
                // work; the stopwatch stops after the handlers return.
                IsWorking = false;
                OnScanCompleted();
                _stopWatch.Stop();
            }
        }

        /// <summary>
        /// Starts workerCount first-pass workers and blocks until each has ended. An error starting
        /// or ending one sets StopWork so the others wind down, then rethrows to StartScanImpl.
        /// </summary>
        private void StartAndWaitOnWorkers(int workerCount)
        {
            // Fresh flags start all false, so IsAnyWorkerBusy stays true until every worker has
            // reported idle.
            _workersComplete = new bool[workerCount];
            var asyncResults = new IAsyncResult[workerCount];
            for (var i = 0; i < workerCount; i++)
            {
                //We're using a loopLocal because loop variables hold state and is passed around by reference.
                //We don't want a new i appearing inside our delegate, we want the i concrete value at the time the delegate was made.
                try
                {
                    var loopLocal = i;
                    asyncResults[loopLocal] = AsyncHelper.BeginExecute(() => StartWorker(loopLocal));
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e, "Errored starting workers loop.");
                    // Will stop the read workers loop if there is an exception, so they won't keep processing loops with what looks like a corrupted thread..?
                    StopWork = true;
                    throw;
                }
            }

            for (var i = 0; i < workerCount; i++)
            {
                try
                {
                    AsyncHelper.EndExecute(asyncResults[i]);
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e, "Errored ending workers loop.");
                    // Will stop the read workers loop if there is an exception, so they won't keep processing loops with what looks like a corrupted thread..?
                    StopWork = true;
                    throw;
                }
            }
        }

        /// <summary>
        /// Each round dequeues at most one directory and one file. A worker leaves once StopWork is
        /// set or every flag is true at once. Example: worker A finds both queues empty, marks
        /// itself idle and sleeps while B is still expanding a large directory; B's false flag
        /// keeps A polling, and A marks itself busy again on its next dequeue. Once both find
        /// nothing, both flags are true and both exit.
        /// </summary>
        private void StartWorker(int index)
        {
            while (!StopWork && IsAnyWorkerBusy())
            {
                if (_directoriesToSearch.TryDequeue(out string dequeuedDirectory))
                {
                    // Work was found, let us know that we are definitely not finished!
                    SetWorkerState(index, false);

                    try
                    {
                        QueueChildren(dequeuedDirectory);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Log.Exception(Utilizr.Logging.LoggingLevel.Debug, LogCat, e);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e);
                    }
                }

                if (_filesToCheck.TryDequeue(out string dequeuedFile))
                {
                    // Work was found, let us know that we are definitely not finished!
                    SetWorkerState(index, false);
                    try
                    {
                        // forceFullFileHash is false on this pass, so the file is counted as
                        // scanned and may be hashed on partial bytes.
                        ProcessFile(CreateQueuedFile(dequeuedFile), false);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Log.Exception(Utilizr.Logging.LoggingLevel.Debug, LogCat, e);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e);
                    }
                }

                // No work, then let our thread sleep for a bit before checking.. in case the file reader is queuing work while we are waiting.
                if (StringEx.IsNullOrEmpty(dequeuedDirectory) && StringEx.IsNullOrEmpty(dequeuedFile))
                {
                    SetWorkerState(index, true);
                    Sleeper.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// True while at least one worker flag is false.
        /// </summary>
        private bool IsAnyWorkerBusy()
        {
            lock (WORKER_STATE_LOCK)
            {
                return _workersComplete.Any(p => !p);
            }
        }

        private void SetWorkerState(int index, bool isFinished)
        {
            lock (WORKER_STATE_LOCK)
            {
                _workersComplete[index] = isFinished;
            }
        }

        /// <summary>
        /// Expands one directory, skipping it and so its whole subtree when it is hidden or
        /// blacklisted. The subdirectory and file listings are tried separately, so a failure in
        /// one still lets the other be queued.
        /// </summary>
        private void QueueChildren(string directory)
        {
            if (StopWork)
            {
                Log.Info(LogCat, "Stopping work.", "StopWork: ", StopWork);
                return;
            }

            // Blocks here while paused, before touching the file system.
            WaitUntilResumed();

            var dir = CreateQueuedDirectory(directory);

            if (IsHiddenItem(dir.Attributes, dir.Name))
            {
                Log.Debug(LogCat, "Found hidden directory \"{0}\", not allowed to process hidden directories.", directory, "Hidden items are excluded.");
                return;
            }

            if (IsBlacklistedDirectory(directory))
            {
                Log.Debug(LogCat, "Directory is blacklisted. ", "Directory: ", directory);
                return;
            }

            try
            {
                _directoriesToSearch.Enqueue(dir.GetDirectories());
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Exception(Utilizr.Logging.LoggingLevel.Debug, LogCat, e);
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
            
            try
            {
                // There are access permissions to all directories but not the files within?
                _filesToCheck.Enqueue(dir.GetFiles());
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Exception(Utilizr.Logging.LoggingLevel.Debug, LogCat, e);
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        /// <summary>
        /// Filters, counts and hashes one file, then files it under its hash in _results. A file
        /// failing the hidden, blacklist, cloud placeholder or extension check is neither counted
        /// nor hashed. With forceFullFileHash true the second pass re-hashes a file without
        /// counting it as scanned again.
        /// </summary>
        private void ProcessFile(IQueuedFile file, bool forceFullFileHash)
        {
            if (StopWork)
            {
                Log.Info(LogCat, "Stopping work.", "StopWork: ", StopWork);
                return;
            }

            WaitUntilResumed();

            try
            {
                if (IsHiddenItem(file.Attributes, file.Name))
                {
                    Log.Debug(LogCat, "Found hidden file \"{0}\", not allowed to process hidden files.", file, "Hidden items are excluded.");
                    return;
                }

                if (IsBlacklistedFile(file.FullName))
                {
                    Log.Debug(LogCat, "File is blacklisted.", file);
                    return;
                }

                if (IsCloudPlaceholderItem(file.Attributes))
                {
                    Log.Debug(LogCat, "File is a cloud placeholder. " + file.FullName);
                    return;
                }

                if (!IsValidExtension(file.Extension))
                {
                    Log.Debug(LogCat, "File is not a valid extension.", file);
                    return;
                }

                var foundItem = CreateFileDuplicateItem(file.FullName, file.Length, file.CreationTimeUtc, file.ModifiedTimeUtc);

                if (!forceFullFileHash)
                {
                    long totalScanned, totalScannedBytes;
                    lock (ITEM_SCANNED_LOCK)
                    {
                        TotalScannedCount++;
                        totalScanned = TotalScannedCount;
                        TotalScannedByteCount += file.Length;
                        totalScannedBytes = TotalScannedByteCount;
                    }
                    
                    
                    OnItemScanned(foundItem, totalScanned, totalScannedBytes);
                }

                // Empty files are counted as scanned but never hashed, so they never join a group.
                if (file.Length < 1)
                {
                    // Exclude zero length files.
                    Log.Debug(LogCat, "File is empty.", file);
                    return;
                }

                // isPartialBytes tells the grouping below whether a hash match can be trusted yet.
                var fileBytes = ReadFileBytes(file.FullName, file.Length, forceFullFileHash, out bool isPartialBytes);
                var fileHash = Hash.MD5(fileBytes);
                if (string.IsNullOrEmpty(fileHash))
                {
                    Log.Debug(LogCat, "File failed to hash.", file.FullName);
                    return;
                }

                var fullMatchFound = false;
                IFileDuplicateGroup groupItemAdded = null;

                long totalFound = 0, totalFoundBytes = 0;
                // The lookup and the insert share one lock, so two workers with the same hash
                // cannot both create a group.
                lock (ITEM_FOUND_LOCK)
                {
                    // Has it already been added to FoundFilesList, because of a previous file with matching hash?
                    if (_results.ContainsKey(fileHash))
                    {
                        // We only want OnItemFound fired once we know it is not a hash collision.. full or partial!
                        fullMatchFound = isPartialBytes is false;

                        // The item joins the group even on a partial match; the second pass
                        // discards that group and regroups its files by full hash.
                        _results[fileHash].AddDuplicate(foundItem);
                        if (isPartialBytes)
                        {
                            _partialHashes.Add(fileHash);
                        }
                        else
                        {
                            // Example: three identical files hashed in full give one group of
                            // three, TotalFoundCount 2 and two ItemFound events, since the first
                            // file only creates the group.
                            TotalFoundCount++;
                            TotalFoundByteCount += file.Length;
                            totalFound = TotalFoundCount;
                            totalFoundBytes = TotalFoundByteCount;
                            groupItemAdded = _results[fileHash];
                        }
                    }
                    else
                    {
                        // Add full entry for first time detection.
                        _results[fileHash] = CreateFileDuplicateGroup(foundItem, fileHash);
                    }
                }

                // ItemFound is raised outside the lock so slow handlers do not hold up other
                // workers.
                if (fullMatchFound)
                {
                    OnItemFound(groupItemAdded, foundItem, fileHash, totalFound, totalFoundBytes);
                }
                
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        /// <summary>
        /// Subclasses supply the wrappers and result objects; the two Create methods for queued
        /// paths are called on worker threads.
        /// </summary>
        protected abstract IQueuedFile CreateQueuedFile(string file);
        protected abstract IQueuedDirectory CreateQueuedDirectory(string directory);
        protected abstract IFileDuplicateGroup CreateFileDuplicateGroup(IFileDuplicateItem fileDuplicateItem, string fileHash);
        protected abstract IFileDuplicateItem CreateFileDuplicateItem(string filePath, long size, DateTime creationTimeUtc, DateTime modifiedTimeUtc);

        /// <summary>
        /// Returns the bytes to hash and sets isPartialBytes when they cover only part of the file;
        /// the second pass passes forceFullBytes true.
        /// </summary>
        protected abstract byte[] ReadFileBytes(string file, long fileLength, bool forceFullBytes, out bool isPartialBytes);

        /// <summary>
        /// Collects every file from groups matched on partial bytes, drops those groups from
        /// _results, and splits the paths into contiguous slices, one per worker, so each file is
        /// re-hashed on its full content and regrouped under that hash.
        /// </summary>
        private void StartAndWaitOnPartialWorkers(int workerCount)
        {
            var partialHashes = _partialHashes.Distinct().ToList();
            if (!partialHashes.Any())
                return;

            var allPartialHashFiles = new List<string>();
            foreach (var fileHash in partialHashes)
            {
                allPartialHashFiles.AddRange(_results[fileHash].AllItems.Select(p => p.FilePath));
                _results.Remove(fileHash);
            }

            // Example: 10 files and 4 workers give 2 per worker with 2 left over. With 3 files and
            // 4 workers filesPerWorker is 0, so a single worker takes 0 + 3, all the files.
            var filesPerWorker = allPartialHashFiles.Count / workerCount;
            var extraFilesLastWorker = allPartialHashFiles.Count % workerCount;
            if (filesPerWorker < 1)
                workerCount = 1;

            var asyncResults = new IAsyncResult[workerCount];
            for (var i = 0; i < workerCount; i++)
            {
                //We're using a loopLocal because loop variables hold state and is passed around by reference.
                //We don't want a new i appearing inside our delegate, we want the i concrete value at the time the delegate was made.
                try
                {
                    var loopLocal = i;
                    var skip = i * filesPerWorker;
                    // The extra files go to the last worker. In the example the slices are 2, 2,
                    // 2 and 4.
                    var take = i == workerCount - 1 ? filesPerWorker + extraFilesLastWorker : filesPerWorker;
                    // Skip and Take are lazy, so each worker enumerates the shared list itself;
                    // the list is not changed after this point.
                    var workerFiles = allPartialHashFiles.Skip(skip).Take(take);
                    asyncResults[loopLocal] = AsyncHelper.BeginExecute(() => StartPartialWorker(loopLocal, workerFiles));
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e, "Errored starting partial workers loop.");
                    // Will stop the read workers loop if there is an exception, so they won't keep processing loops with what looks like a corrupted thread..?
                    StopWork = true;
                    throw;
                }
            }

            for (var i = 0; i < workerCount; i++)
            {
                try
                {
                    AsyncHelper.EndExecute(asyncResults[i]);
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e, "Errored ending partial workers loop.");
                    // Will stop the read workers loop if there is an exception, so they won't keep processing loops with what looks like a corrupted thread..?
                    StopWork = true;
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs its slice one file at a time; stopping and pausing are handled inside ProcessFile,
        /// not here.
        /// </summary>
        private void StartPartialWorker(int index, IEnumerable<string> files)
        {
            foreach (var file in files)
            {
                try
                {
                    // We are forcing a full file hash, so there will be no more partial hashes from this point on.
                    ProcessFile(CreateQueuedFile(file), true);
                }
                catch (UnauthorizedAccessException e)
                {
                    Log.Exception(Utilizr.Logging.LoggingLevel.Debug, LogCat, e);
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                }
            }
        }

        /// <summary>
        /// Appends a separator to both paths before the case-insensitive prefix test, so with \ as
        /// separator C:\Foo blacklists C:\Foo\Bar but not C:\Foobar.
        /// </summary>
        internal bool IsBlacklistedDirectory(string folder)
        {
            var c = Path.DirectorySeparatorChar;
            return BlacklistedDescendantDirectories.Any(p => $"{folder.TrimEnd(c)}{c}".StartsWith($"{p.TrimEnd(c)}{c}", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Exact, case-insensitive full-path match, with no wildcards or prefixes.
        /// </summary>
        internal bool IsBlacklistedFile(string file)
        {
            return BlacklistedFiles.Any(p => file.Equals(p, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The base class treats nothing as a cloud placeholder; subclasses can override this to
        /// skip such files before they are read.
        /// </summary>
        internal virtual bool IsCloudPlaceholderItem(FileAttributes attributes)
        {
            return false;
        }

        /// <summary>
        /// With IncludeHiddenItems false, any name starting with a dot counts as hidden, as does
        /// any item with the Hidden attribute; with it true nothing is hidden.
        /// </summary>
        internal bool IsHiddenItem(FileAttributes attributes, string name)
        {
            if (IncludeHiddenItems)
                return false;

            if (name.StartsWith(".", StringComparison.Ordinal))
                return true;

            return (attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
        }

        /// <summary>
        /// Strips every dot, so .JPG becomes JPG and matches a jpg entry; an entry that itself
        /// contains a dot can never match.
        /// </summary>
        internal bool IsValidExtension(string extension)
        {
            var noDot = extension.Replace(".", string.Empty);
            return WhitelistFileExtensions.Any(p=> p.Equals(noDot, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Polls every 500 ms and does not look at StopWork, so a paused scan stays blocked until
        /// it is unpaused.
        /// </summary>
        private void WaitUntilResumed()
        {
            while (IsPaused)
            {
                Sleeper.Sleep(500);
            }
        }

        /// <summary>
        /// Deletes the given items in the background; an empty list throws, and a call while a scan
        /// or clean runs is logged and ignored.
        /// </summary>
        public void StartCleanAsync(IList<IFileDuplicateItem> items)
        {
            if (items.Count < 1)
                throw new ArgumentException("Files must be specified to clean");

            lock (STARTING_WORK_LOCK)
            {
                if (IsWorking)
                {
                    Log.Info(LogCat, string.Format("Cleaning already in progress. {0}{1}", "IsWorking = ", IsWorking));
                    return;
                }

                try
                {
                    IsWorking = true;
                    _ = AsyncHelper.BeginExecute(() => StartCleanImpl(items));
                }
                catch (Exception e)
                {
                    IsWorking = false;
                    Log.Exception(LogCat, e);
                }
            }
        }

        /// <summary>
        /// Deletes items one by one in list order, counting each as deleted or failed and raising
        /// ItemDeleted for each either way.
        /// </summary>
        private void StartCleanImpl(IList<IFileDuplicateItem> items)
        {
            try
            {
                Log.Info(LogCat, $"Started cleaning. Total [{items.Count}]");
                OnCleanStarted();
                // Reset also empties the scan results, so DuplicateGroups is empty once a clean
                // starts.
                Reset();

                foreach (IFileDuplicateItem item in items)
                {
                    // Adds the item's size to the failed totals and reports it as not deleted;
                    // used both for missing files and for delete errors.
                    void onFailed()
                    {
                        TotalDeletedFailedCount++;
                        TotalDeletedFailedByteCount += item.Size;
                        OnItemDeleted(item, false);   
                    }
                    
                    try
                    {
                        // A file that is already gone counts as a failure, not a success.
                        if (!item.Exists())
                        {
                            Log.Info(LogCat, "File to delete doesn't exist " + item.FilePath);
                            onFailed();
                            continue;
                        }

                        item.Delete();

                        TotalDeletedCount++;
                        TotalDeletedByteCount += item.Size;

                        OnItemDeleted(item, true);
                    }
                    catch (Exception e)
                    {
                        // Likely permissions issues, or files hidden to this .Net versioning of File.Delete().
                        Log.Exception(LogCat, e, "Started cleaning. Exception deleting " + item.FilePath + ". ");
                        onFailed();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
            finally
            {
                Log.Info(LogCat, $"Completed cleaning. Total: [{items.Count}]");
                // IsWorking is cleared before CleanCompleted so handlers can start new work.
                IsWorking = false;
                OnCleanCompleted();
            }
        }
        
        /// <summary>
        /// The arguments are built before the rate limiter sees them, so a report that does run
        /// carries the totals captured at its own increment.
        /// </summary>
        protected virtual void OnItemScanned(IFileDuplicateItem scannedItem, long totalScanned, long totalScannedBytes)
        {
            var onScannedArgs = new FileDuplicateItemScannedEventArgs(totalScanned, totalScannedBytes, scannedItem);

            if (RateLimit)
            {
                // Rate limited, no point keeping the user interface disgustingly up to date with how many files we are processing.
                _rateLimiter.ExecuteActionDrop(() => ItemScanned?.Invoke(this, onScannedArgs));
                return;
            }
            
            // No rate limiting implemented.
            ItemScanned?.Invoke(this, onScannedArgs);
        }


        protected virtual void OnItemFound(IFileDuplicateGroup group, IFileDuplicateItem foundItem, string fileHash, long totalFound, long totalFoundBytes)
        {
            // The rate-limited path raises ItemScanned before ItemFound, reading TotalScannedCount
            // live, so the scanned figures catch up with reports the limiter may have dropped; the
            // direct path raises only ItemFound.
            if (RateLimit)
            {
                // Rate limited, no point updating on every found item.
                _rateLimiter.ExecuteActionDrop(() =>
                {
                    // We want the user to know how many files we have processed up until finding duplicates.
                    var beforeOnScannedArgs = new FileDuplicateItemScannedEventArgs(TotalScannedCount, TotalScannedByteCount, foundItem);
                    ItemScanned?.Invoke(this, beforeOnScannedArgs);

                    var onFoundArgs = new FileDuplicateItemFoundEventArgs(totalFound, totalFoundBytes, fileHash, foundItem, group);
                    ItemFound?.Invoke(this, onFoundArgs);
                    
                });
                return;
            }
            
            // No rate limiting implemented.
            var foundArgs = new FileDuplicateItemFoundEventArgs(totalFound, totalFoundBytes, fileHash, foundItem, group);
            ItemFound?.Invoke(this, foundArgs);
        }

        protected virtual void OnItemDeleted(IFileDuplicateItem item, bool successfullyDeleted)
        {
            // Uses ExecuteActionWait rather than the Drop variant used for scanning and finding,
            // and builds the arguments inside the delegate, so the totals are read when it runs,
            // not when this item was handled.
            if (RateLimit)
            {
                // We are using a rate limiter with a default interval value of 100ms - this means this delegate is a wasted record call, except for the last call after the delegates are waited..!
                _rateLimiter.ExecuteActionWait(delegate
                {
                    // No disgusting up to date numbers, but we still want the final count to be updated to in the user interface after some of the list items are removed.
                    var onDeletedArgs = new FileDuplicateItemDeletedEventArgs(TotalDeletedCount, TotalDeletedByteCount, TotalDeletedFailedCount, TotalDeletedFailedByteCount, item, successfullyDeleted);
                    ItemDeleted?.Invoke(this, onDeletedArgs);
                });
                return;
            }
            
            // No rate limiting implemented.
            var args = new FileDuplicateItemDeletedEventArgs(TotalDeletedCount, TotalDeletedByteCount, TotalDeletedFailedCount, TotalDeletedFailedByteCount, item, successfullyDeleted);
            ItemDeleted?.Invoke(this, args);
        }

        protected virtual void OnScanStarted()
        {
            ScanStarted?.Invoke(this, new EventArgs());
        }

        protected virtual void OnScanCompleted()
        {
            ScanCompleted?.Invoke(this, new EventArgs());
        }

        protected virtual void OnCleanStarted()
        {
            CleanStarted?.Invoke(this, new EventArgs());
        }

        protected virtual void OnCleanCompleted()
        {
            CleanCompleted?.Invoke(this, new EventArgs());
        }
    }
}
