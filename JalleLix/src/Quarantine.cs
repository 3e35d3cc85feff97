/*
 * Keeps a quarantine folder on the system drive and moves or copies suspect files into it. The
 * static constructor works out and creates the folder. The singleton, built on first use, moves an
 * older quarantine folder into place if one exists and starts a background worker that drains a
 * queue of move requests. Each file is quarantined by building a QuarantineItem and committing it,
 * and a reboot-required commit is reported to the caller. Files moved at reboot are found by
 * extension and committed from JSON kept in a lock cache.
 */
#region Using Directives

using Branding.Desktop;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using Utilizr;
using Utilizr.Async;
using Utilizr.Collections;
using Utilizr.FileSystem;
using Utilizr.Logging;

#endregion Using Directives

namespace JalleLix
{
    public class Quarantine
    {
        #region Private Properties

        /// <summary>
        /// Set on the first read of Instance and reused afterwards.
        /// </summary>
        private static Quarantine _instance;
        private static readonly string _logCat;
        private static readonly string _sysDrive;
        private BlockingQueue<MoveQuarantineArgs> _asyncQuarantineQueue;

        #endregion Private Properties

        #region Constructors

        static Quarantine()
        {
            _logCat = "Quarantine";
            // TrimEnd followed by appending a backslash gives exactly one trailing separator, e.g.
            // "C:" or "C:\" both become "C:\".
            _sysDrive = Environment.ExpandEnvironmentVariables("%SystemDrive%").TrimEnd('\\') + @"\";
            var quarantineFolder = Path.Combine("Quarantine", "Data");
            // With a system drive of "C:\" this gives C:\ProgramData\Quarantine\Data.
            QuarantineDir = PathHelper.Combine(_sysDrive, "ProgramData", quarantineFolder);
            QuarantineDirLinks = new[] { PathHelper.Combine(_sysDrive, "Documents and Settings", "All Users", quarantineFolder) };
            // Created during type initialization, so every member can assume the folder exists.
            if (!Directory.Exists(QuarantineDir))
                Directory.CreateDirectory(QuarantineDir);
        }

        private Quarantine()
        {
            var oldQuarDir = Path.Combine(_sysDrive, @"Dalrotia\AntiVir Desktop");
            var oldQuarantineData = Path.Combine(oldQuarDir, @"Quarant");
            if (Directory.Exists(oldQuarantineData))
            {
                try
                {
                    // If this delete throws because the folder holds files, the move below is
                    // skipped and the existing quarantine data stays untouched.
                    if (Directory.Exists(QuarantineDir))
                        Directory.Delete(QuarantineDir); // only succeeds while still empty
                    // Directory.Move needs the destination to be absent, which is why the empty
                    // folder is removed first.
                    Directory.Move(oldQuarantineData, QuarantineDir);
                    Directory.Delete(oldQuarDir); // make sure only to delete if empty
                }
                catch (Exception ex)
                {
                    Log.Exception(_logCat, ex, "Quarantine.ctor");
                }

                // A failure after the delete at the previous step can leave no quarantine folder,
                // so it is recreated here.
                if (!Directory.Exists(QuarantineDir))
                    Directory.CreateDirectory(QuarantineDir);
            }

            // The queue is assigned before the worker starts because the worker dequeues from it
            // straight away.
            _asyncQuarantineQueue = new BlockingQueue<MoveQuarantineArgs>();

            AsyncHelper.BeginExecute(ProcessAsyncQuarantineQueue, keepThread: false);
        }

        #endregion Constructors

        #region Properties

        public static Quarantine Instance
        {
            get
            {
                // The first read runs the private constructor, which may move directories and
                // starts the queue worker.
                return _instance ?? (_instance = new Quarantine());
            }
        }

        /// <summary>
        /// Files moved at reboot carry this extension, and their name without it is the lock cache
        /// key.
        /// </summary>
        internal static string RebootFileExtension { get; } = ".atr";
        internal static string QuarantineExtension { get; } = ".dat";
        internal static string QuarantineHeaderExtension { get; } = Common.Constants.QuarantineExtension;
        /// <summary>
        /// With a brand display name of "Acme" this is "Acme_restore".
        /// </summary>
        public static string DesktopRestoreDirName { get; } = Loadable<Config>.Instance.BrandDisplayName + "_restore";

        public static string QuarantineDir { get; private set; }
        public static string[] QuarantineDirLinks { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Checks if there are quarantined files for restoration after reboot removal
        /// </summary>
        /// <returns>whether or not files have been quarantined on reboot removal</returns>
        public bool QuarantineMovedRebootFiles()
        {
            // Stays true when reboot files exist even if committing some of them fails, because
            // the per-file helper logs its own errors.
            bool rebootFilesFound = false;
            try
            {
                // Only the top level of the quarantine folder is searched.
                var files = Directory.GetFiles(QuarantineDir, $"*{RebootFileExtension}");
                rebootFilesFound = files.Any();
                foreach (var file in files)
                {
                    QuarantineRebootMovedFile(file);
                }
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e, $"{nameof(QuarantineMovedRebootFiles)}");
            }

            return rebootFilesFound;
        }

        internal void QuarantineRebootMovedFile(string file)
        {
            // For "...\Data\abc.atr" the cache key is "abc".
            string cacheKey = Path.GetFileNameWithoutExtension(file);
            string itemJson = Loadable<QuarantineLockCache>.Instance.Get(cacheKey);

            QuarantineRebootMovedFile(file, itemJson);
        }

        internal void QuarantineRebootMovedFile(string file, string quarantineItemJson)
        {
            try
            {
                if (string.IsNullOrEmpty(quarantineItemJson))
                {
                    Log.Error(_logCat, $"No saved quarantine item found for {file}");
                    var writeTime = File.GetLastWriteTimeUtc(file);
                    // A file last written ten days ago is deleted, while one written three days
                    // ago is kept for a later run.
                    if (writeTime.AddDays(7) < DateTime.UtcNow)
                        File.Delete(file); // dont keep orphaned quarantine items more than 7 days
                    return;
                }

                var item = JsonConvert.DeserializeObject<QuarantineItem>(quarantineItemJson);
                // The item is marked as moved on reboot and committed forcefully, with the
                // original path deleted.
                item.WasMovedOnReboot = true;
                item.Commit(deleteOriginalPath: true, forceful: true);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e, $"{nameof(QuarantineMovedRebootFiles)}");
            }
        }

        /// <summary>
        /// Attempts to perform a plain move of the file to the quarantine tree
        /// Will throw if all plain/REBOOT_MOVE_REPLACE & force deletion attempts fail
        /// </summary>
        /// <param name="file">full path of item to quarantine</param>
        /// <param name="malwareName">saved just to restore name if needed</param>
        /// <param name="malwareType">saved just to restore type if needed</param>
        /// <returns>Quarantine result with reboot flag and quarantine item</returns>
        public QuarantineResult MoveFileToQuarantine(string file, string malwareName, string malwareType, bool forceful = true, bool suppressClientGuiRefresh = false)
        {
            try
            {
                Console.WriteLine($"[Quarantine component logging] {file}");
                var item = new QuarantineItem(QuarantineDir, file, malwareName, malwareType);
                var commitResult = item.Commit(deleteOriginalPath: true, forceful: forceful);
                // The reboot flag is true only when the commit returns REBOOT_REQUIRED.
                return new QuarantineResult(commitResult == CommitResult.REBOOT_REQUIRED, item, suppressClientGuiRefresh);
            }
            catch (FileNotFoundException)
            {
                Log.Info(_logCat, $"Unable to move {file} to quarantine folder as it does not exist");
                // Both catch blocks rethrow after logging, so callers still see the failure.
                throw;
            }
            catch (Exception ex)
            {
                Log.Exception(_logCat, ex, $"Quarantine failed > {file}");
                throw;
            }
        }

        /// <summary>
        /// forceHandles is passed to Commit as forceful. The commit result is discarded, so no
        /// reboot information is returned.
        /// </summary>
        public QuarantineItem CopyFileToQuarantine(string file, string malwareName, string malwareType, bool forceHandles = true)
        {
            try
            {
                var item = new QuarantineItem(QuarantineDir, file, malwareName, malwareType);
                // Unlike a move, a copy leaves the original file in place.
                item.Commit(deleteOriginalPath: false, forceful: forceHandles);
                return item;
            }
            catch (Exception ex)
            {
                Log.Exception(_logCat, ex, $"Quarantine failed > {file}");
                throw;
            }
        }

        private void ProcessAsyncQuarantineQueue()
        {
            // This loop has no exit, so the worker runs for the life of the process, and null
            // entries are skipped.
            while (true)
            {
                var item = _asyncQuarantineQueue.Dequeue();
                if (item == null)
                    continue;

                try
                {
                    // Queued moves are not forceful and do not suppress the client GUI refresh. A
                    // failure here does not stop the worker.
                    MoveFileToQuarantine(item.File, item.ThreatName, item.ThreatType, false, false);
                }
                catch (Exception)
                {
                    // Error logged in called method, so just consume this exception
                }
            }
        }

        /// <summary>
        /// This is a lazy iterator, so the folder is listed only when enumeration starts. Files
        /// that fail to load are logged and skipped.
        /// </summary>
        public System.Collections.Generic.IEnumerable<QuarantineItem> GetQuarantimeItems()
        {
            var items = Directory.GetFiles(QuarantineDir);
            foreach (var file in items)
            {
                QuarantineItem item = null;
                try
                {
                    // Only header files with the quarantine extension are loaded, and all other
                    // files in the folder are ignored.
                    if (!file.EndsWith(Common.Constants.QuarantineExtension))
                        continue;

                    item = QuarantineItem.Load(QuarantineDir, file);
                }
                catch (Exception e)
                {
                    Log.Exception(_logCat, e, $"Issue occured while reading quarantine attribute for {file}");
                }

                // A null item, from a failed load, makes File.Exists return false, and so do items
                // whose data file is gone.
                if (File.Exists(item?.DatFile))
                    yield return item;
            }
        }

        #endregion Methods

        #region Events

        /// <summary>
        /// These are public delegate fields rather than event declarations, so outside code can
        /// replace or invoke them directly.
        /// </summary>
        public QuarantinePathEvent ItemAdded;

        public QuarantinePathEvent ItemRestored;

        public QuarantinePathEvent ItemDeleted;

        #endregion Events

        #region Delegates

        /// <summary>
        /// Handlers receive the path of the affected item.
        /// </summary>
        public delegate void QuarantinePathEvent(string path);

        #endregion Delegates
    }
}
