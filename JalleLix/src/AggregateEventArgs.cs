/*
 * Defines the event payloads raised during scans and quarantine work, and the QuarantineItem type
 * that moves a detected file into the quarantine directory and back out. A QuarantineItem is built
 * with a new Id and a path check value. Commit encodes the file into a data file under the
 * quarantine directory, writes the item's JSON beside it as a header file, then deletes the
 * original. When files are locked it kills processes, closes handles and finally schedules a move
 * or delete for reboot. Restore checks the stored path, refuses junction-point paths on NTFS,
 * decodes into the original or a failover location, and records the restored file's hash in the
 * on-access cache. QuarantineLockCache keeps the JSON of items waiting for a reboot move, keyed by
 * Id; Commit, Delete and DoRestore all update it.
 */
using Dalrotia.SavapiNET;
using GetText;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilizr;
using Utilizr.Conversion;

namespace JalleLix
{
    /// <summary>
    /// Progress counters for one scanner run. Only FilesScanned is guarded against concurrent
    /// updates; the other counters are plain settable properties.
    /// </summary>
    [Serializable]
    public class OnDemandScanProgressEventArgs : EventArgs
    {
        public string LastFileScanned { get; set; }

        /// <summary>
        /// The private backing field carries JsonProperty so the count survives a JSON round-trip,
        /// even though FilesScanned has only a getter.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        private long _filesScanned = 0;
        public long FilesScanned { get { return _filesScanned; } }
        public long DirectoriesScanned { get; set; }
        public int InfectedCount { get; set; }
        public int SuspiciousCount { get; set; }
        public int TotalThreatCount
        {
            // Derived on each read, for example 2 suspicious plus 3 infected gives 5. Skipped and
            // whitelisted items are not counted.
            get { return SuspiciousCount + InfectedCount; }
        }
        public int SkippedCount { get; set; }
        public int WhitelistCount { get; set; }
        /// <summary>
        /// The unique ID for this scanner process. Note that there may be multiple of these.
        /// </summary>
        public Guid GUID { get; set; }
        /// <summary>
        /// Interlocked.Increment makes the read-add-write a single atomic step, so each call from
        /// concurrent scanner threads adds exactly one.
        /// </summary>
        internal void IncrementFilesScanned()
        {
            System.Threading.Interlocked.Increment(ref _filesScanned);
        }

        /// <summary>
        /// Scanner code creates instances through this internal constructor with the run's GUID.
        /// The private JsonConstructor lets Newtonsoft rebuild an instance, and GUID then comes
        /// from the JSON.
        /// </summary>
        internal OnDemandScanProgressEventArgs(Guid guid)
        {
            GUID = guid;
        }
        [Newtonsoft.Json.JsonConstructor]
        private OnDemandScanProgressEventArgs() { }
    }

    /// <summary>
    /// One detection result. The scanner-callback, file-status and archive constructors all pass
    /// through the private constructor, which derives FileName, RepairRequired and Category. The
    /// cookie constructor sets its fields directly.
    /// </summary>
    [Serializable]
    public class ScanItemFoundArgs : EventArgs
    {
        public string FilePath { get; set; }
        public string MalwareName { get; set; }
        public string MalwareType { get; set; }
        public string FileName { get; set; }
        public ScanStatus ScanAnswer { get; set; }
        /// <summary>
        /// Whether or not the infection can be repaired or removed
        /// </summary>
        public bool RepairRequired { get; set; }
        public ScanItemCategory Category { get; set; }
        /// <summary>
        /// This can be a human-readable unlocalised string
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Message is wrapped again on every read and nothing is cached; a null Message is passed
        /// to WrapAsTranslatable unchanged.
        /// </summary>
        public GetText.ITranslatable MessageWrapped { get => Message.WrapAsTranslatable(); }

        /// <summary>
        /// If the scan item is on object of the type CookieResult, then this contains the result data.
        /// </summary>
        public CookieResult CookieData { get; set; }

        [Newtonsoft.Json.JsonConstructor]
        protected ScanItemFoundArgs() { }
        /// <summary>
        /// The UNC full-path prefix is removed before FileName is taken, so FileName comes from the
        /// normalised path. RepairRequired is true only when removable is exactly 1; 0, 2 or any
        /// other value gives false.
        /// </summary>
        private ScanItemFoundArgs(string filePath, string malwareName, string malwareType, ScanStatus scanAnswer, uint removable, string message)
        {
            try
            {
                MalwareName = malwareName;
                MalwareType = malwareType;
                FilePath = Utilizr.FileSystem.PathHelper.RemoveUncFullPath(filePath);
                FileName = System.IO.Path.GetFileName(FilePath);
                ScanAnswer = scanAnswer;
                RepairRequired = removable == 1;
                Message = message;

                // Category rule: a name whose lower-cased form starts with "pua/" becomes PUA, so
                // "PUA/Adware.X" gives PUA and "TR/Foo" gives MALWARE. A null or empty name gives
                // CLEAN.
                if (MalwareName.IsNotNullOrEmpty())
                {
                    if (MalwareName.ToLower().StartsWith("pua/"))
                        Category = ScanItemCategory.PUA;
                    else
                        Category = ScanItemCategory.MALWARE;
                }
                else
                    Category = ScanItemCategory.CLEAN;
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Builds the result from the scanner's callback data, field for field, in the order the
        /// private constructor expects.
        /// </summary>
        public ScanItemFoundArgs(ScannerUserData userData) : this
            (userData.filePath, userData.malwareName, userData.malwareType, userData.scanAnswer, userData.isRemovable, userData.message)
        { }

        /// <summary>
        /// For a plain file, the path comes from FileDetails.Name, and the malware fields come from
        /// MalwareInfo.
        /// </summary>
        public ScanItemFoundArgs(FileStatusData fd) : this
            (fd.FileDetails.Name, fd.MalwareInfo.Name, fd.MalwareInfo.Type, fd.ScanAnswer, fd.MalwareInfo.Removable, fd.MalwareInfo.Message)
        { }

        /// <summary>
        /// Result of the normal SAVAPI avapi_open_archive call. Archives dont have path defined and their FileStatusData.FileDetails.Name will be empty,
        /// we need to take that from the archive open results.
        /// </summary>
        public ScanItemFoundArgs(OpenArchiveData archiveInfo, FileStatusData fileStatusData) :
            this(archiveInfo.FileDetails.Name, fileStatusData.MalwareInfo.Name, fileStatusData.MalwareInfo.Type,
                  fileStatusData.ScanAnswer, fileStatusData.MalwareInfo.Removable, fileStatusData.MalwareInfo.Message)
        { }

        /// <summary>
        /// Cookie results get a fixed name and type and the infected status, but their own
        /// TRACKING_COOKIE category. FilePath falls back to the cookie's host when the cookie has
        /// no file path. Message and RepairRequired keep their defaults.
        /// </summary>
        public ScanItemFoundArgs(CookieResult cookie)
        {
            this.MalwareType = "Threat";
            this.MalwareName = "PUA/Tracking.Cookie";
            this.FilePath = cookie.Info.FilePath ?? cookie.Info.Host;
            this.FileName = cookie.Info.Name;
            this.ScanAnswer = ScanStatus.PE_INFECTED;
            this.Category = ScanItemCategory.TRACKING_COOKIE;
            this.CookieData = cookie;
        }
    }

    /// <summary>
    /// Adds the scanner run's GUID to each detection, so results can be matched with the
    /// OnDemandScanProgressEventArgs of the same run.
    /// </summary>
    public class OnDemandScanItemFoundArgs : ScanItemFoundArgs
    {
        public OnDemandScanItemFoundArgs(FileStatusData fd, Guid guid) : base(fd)
        {
            GUID = guid;
        }

        public OnDemandScanItemFoundArgs(CookieResult cookie, Guid guid) : base(cookie)
        {
            GUID = guid;
        }

        public OnDemandScanItemFoundArgs(OpenArchiveData archiveInfo, FileStatusData fileStatusData, Guid guid) : base(archiveInfo, fileStatusData)
        {
            GUID = guid;
        }
        [Newtonsoft.Json.JsonConstructor]
        private OnDemandScanItemFoundArgs() { }
        /// <summary>
        /// The unique ID for this scanner process. Note that there may be multiple of these.
        /// </summary>
        public Guid GUID { get; set; }
    }

    /// <summary>
    /// Carries an exception raised during scanning to event subscribers.
    /// </summary>
    [Serializable]
    public class ScanErrorArgs : EventArgs
    {
        public Exception Error { get; set; }

        public ScanErrorArgs(Exception ex)
        {
            Error = ex;
        }
    }

    /// <summary>
    /// Describes a request to quarantine a file. SuppressClientGuiRefresh is JsonIgnore, so it is
    /// not carried through JSON and a deserialised copy has it false.
    /// </summary>
    [Serializable]
    public class MoveQuarantineArgs
    {
        public string File { get; set; }
        public string ThreatName { get; set; }
        public string ThreatType { get; set; }
        /// <summary>
        /// Used from ScheduledScanner to prevent client GUI threat refresh. Client should take
        /// over the responsibility of refreshing.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool SuppressClientGuiRefresh { get; set; }
        public bool TriggeredViaOnAccess { get; set; }

        public MoveQuarantineArgs(string file, string threatName, string threatType, bool triggeredViaOnAcess,
            bool suppressClientGuiRefresh = false)
        {
            File = file;
            ThreatName = threatName;
            ThreatType = threatType;
            TriggeredViaOnAccess = triggeredViaOnAcess;
            SuppressClientGuiRefresh = suppressClientGuiRefresh;
        }
    }

    /// <summary>
    /// Header record for one quarantined file, stored as JSON in HeaderFile. The encoded content
    /// lives in DatFile. Both paths come from the quarantine directory and Id.
    /// </summary>
    [Serializable]
    public class QuarantineItem
    {
        public string Id { get; set; }
        public string OriginalPath { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Seconds since the Unix epoch as an int, set once in the constructor.
        /// DeleteOriginalOnReboot also uses it to build the renamed file name.
        /// </summary>
        public int QuarantineTimeUtc { get; set; }
        public string MalwareName { get; set; }
        public string MalwareType { get; set; }
        public bool SuppressClientGuiRefresh { get; set; }

        /// <summary>
        /// Verify corrospondes with the Quarantine path. This is to prevent quarantine escalation attempts
        /// </summary>
        public string Verify { get; set; }

        /// <summary>
        /// Version of the storage header .aquard file. 1 = password protected archive, otherwise inverted bytes
        /// </summary>
        public int StorageVersion { get; set; }

        /// <summary>
        /// Version of the obfuscation hashing. Verify = MD5 of OriginalPath + salt
        /// 0 = skip the hash check, we want to warn in the case of older infections having no hash,
        /// but we dont expect all users suddenly to no longer see these infections, so we need to enable
        /// fixing of these.
        /// </summary>
        public int OHVersion { get; set; }
        /// <summary>
        /// Serialised under the name "QuarantineDirectory". Load then overwrites it with the
        /// directory passed in, so the caller's directory wins over the stored value.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "QuarantineDirectory")]
        private string _quarantineDir;

        /// <summary>
        /// With directory D and Id X, DatFile is D\X followed by the quarantine extension. The
        /// extension is appended after Path.Combine, so it attaches to the Id and not to a
        /// separator.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        internal string DatFile { get { return System.IO.Path.Combine(_quarantineDir, Id) + Quarantine.QuarantineExtension; } }
        [Newtonsoft.Json.JsonIgnore]
        internal string HeaderFile { get { return System.IO.Path.Combine(_quarantineDir, Id) + Quarantine.QuarantineHeaderExtension; } }
        /// <summary>
        /// Transient value that is used to check worth of commit success result
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        internal bool WasMovedOnReboot { get; set; }

        /// <summary>
        /// Rebuilds an item from a header file. Callers must go through this method rather than
        /// plain deserialisation, so that DatFile and HeaderFile resolve against the given
        /// directory.
        /// </summary>
        internal static QuarantineItem Load(string quarantineDir, string filePath)
        {
            var retVal = Newtonsoft.Json.JsonConvert.DeserializeObject<QuarantineItem>(System.IO.File.ReadAllText(filePath));
            retVal._quarantineDir = quarantineDir;
            return retVal;
        }
        private static string _logCat = Globals.LogPrefix + "Quarantine";
        /// <summary>
        /// The same constant salts the Verify hash and is the zip password. Changing it would make
        /// existing items fail IsPathVerified and stop StorageVersion 1 items from decoding.
        /// </summary>
        const string KEY = "QUARANTINE_KEY_PLACEHOLDER";

        /// <summary>
        /// <see cref="Verify"/> is stored as MD5(OriginalPath + <see cref="KEY"/>), so that a tampered header
        /// pointing at a different path is rejected on restore.
        /// </summary>
        public QuarantineItem(string quarantineDir, string fileToQuarantine, string malwareName, string malwareType)
        {
            // Nothing is written to disk here; Commit does the writing. Each item gets a new Guid
            // Id, so its data and header file names are distinct. New items always use
            // StorageVersion 1 (password zip) and OHVersion 1 (hash checked).
            _quarantineDir = quarantineDir;
            OriginalPath = fileToQuarantine;
            Verify = Utilizr.Crypto.Hash.MD5(OriginalPath + KEY);
            FileName = System.IO.Path.GetFileName(fileToQuarantine);
            Id = Guid.NewGuid().ToString();
            QuarantineTimeUtc = DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc);
            MalwareName = malwareName;
            MalwareType = malwareType;
            StorageVersion = 1;
            OHVersion = 1;
        }

        /// <summary>
        /// Items with OHVersion 0 pass without a check. Otherwise the hash of OriginalPath plus KEY
        /// is recomputed and compared with the stored Verify, so editing OriginalPath in a header
        /// file makes this return false.
        /// </summary>
        public bool IsPathVerified()
        {
            if (OHVersion == 0)
                return true;

            return Utilizr.Crypto.Hash.MD5(OriginalPath + KEY) == Verify;
        }

        /// <summary>
        /// The source is OriginalPath, unless WasMovedOnReboot is set; then it is the file that
        /// MoveOriginalOnReboot's scheduled move placed in the quarantine directory. A missing
        /// source throws FileNotFoundException before anything is written.
        /// </summary>
        public CommitResult Commit(bool deleteOriginalPath = true, bool forceful = true)
        {
            var originalPath = WasMovedOnReboot
                ? System.IO.Path.Combine(_quarantineDir, Id + Quarantine.RebootFileExtension)
                : OriginalPath;

            if (!System.IO.File.Exists(originalPath))
                throw new System.IO.FileNotFoundException("Avguard tried commiting a quarantine for a file that no longer exists: " + originalPath + ", so I couldn't commit it. Dalrotia may have altered your computer in a way you didn't intend.");

            Utilizr.Logging.Log.Info(_logCat, "Quarantining file at path: " + originalPath + "...");
            try
            {
                // The first encode attempt may fail for any reason. With forceful set, it kills
                // the processes using the file, closes open handles, and retries once. Without
                // forceful, the exception propagates and nothing is written.
                ObfuscateFile(originalPath, DatFile);
            }
            catch (Exception)
            {
                if (forceful)
                {
                    TryKillOriginalProcess();
                    Utilizr.Windows.LockedFileHelper.CloseHandlesForFile(originalPath);
                    try
                    {
                        ObfuscateFile(originalPath, DatFile);
                    }
                    catch (System.IO.IOException)
                    {
                        // If the retry fails with an IOException, this branch schedules a reboot
                        // move and returns REBOOT_REQUIRED. In that case no header is written, the
                        // original is not deleted and ItemAdded is not raised. Other exception
                        // types from the retry propagate.
                        if (WasMovedOnReboot) //means we called MoveOriginalOnReboot recursively
                            throw;

                        Utilizr.Logging.Log.Info(_logCat, "Still couldn't quarantine after closing process handles. Trying to move out of way on reboot:" + originalPath);
                        MoveOriginalOnReboot();
                        return CommitResult.REBOOT_REQUIRED;
                    }
                }
                else
                    throw;
            }

            // The header is written only after the data file is complete, so a header implies its
            // data was encoded. The JSON includes the quarantine directory through the private
            // field's JsonProperty.
            string itemJson = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            System.IO.File.WriteAllText(HeaderFile, itemJson);
            Utilizr.Logging.Log.Info(_logCat, "Sucessfully quarantined path: " + originalPath);

            //start by deleting the original path.
            if (deleteOriginalPath)
            {
                Utilizr.Logging.Log.Info(_logCat, "Deleting original quarantined path: " + originalPath);
                try
                {
                    // File.Delete does not throw for a missing file, so FileNotFoundException here
                    // can only come from a missing directory in the path. That case is also
                    // treated as already gone.
                    System.IO.File.Delete(originalPath); //this should never fail because we were able to open it above.
                }
                catch (System.IO.FileNotFoundException)
                {
                    //might happen if another scanning thread has already quarantined it while we're in this call
                    //this is not a problem, since the file is no longer there!
                }
                catch (System.IO.IOException)
                {
                    // By this point, data and header are already written. Without forceful, the
                    // exception propagates and the original stays in place. With forceful,
                    // processes are killed, handles closed and the delete retried once. A second
                    // failure schedules a reboot delete and returns REBOOT_REQUIRED.
                    if (forceful)
                        TryKillOriginalProcess();
                    else
                        throw;

                    Utilizr.Windows.LockedFileHelper.CloseHandlesForFile(originalPath);
                    try
                    {
                        System.IO.File.Delete(originalPath); //this should never fail because we were able to open it above.
                    }
                    catch (System.IO.IOException)
                    {
                        Utilizr.Logging.Log.Info(_logCat, "Couldn't delete original quarantined path, trying to delete path on reboot: " + originalPath);
                        //Queue for deletion on reboot
                        DeleteOriginalOnReboot();
                        return CommitResult.REBOOT_REQUIRED;
                    }
                }
            }
            // Raised only on the path that returns OK. Every REBOOT_REQUIRED return skips it.
            Quarantine.Instance.ItemAdded?.Invoke(originalPath);

            return CommitResult.OK;
        }

        /// <summary>
        /// Kills every process found running from OriginalPath, even when Commit is working on the
        /// reboot-moved copy. Each failed kill is logged and the loop continues. A failed lookup is
        /// logged too, so this method does not throw.
        /// </summary>
        private void TryKillOriginalProcess()
        {
            try
            {
                var procs = Utilizr.Windows.ProcessHelper.GetRunningProcessesForFile(OriginalPath);
                foreach (var proc in procs)
                {
                    var msg = $"To delete path {OriginalPath}, Avguard is killing process with id {proc.Process.Id}" +
                        $" and command line arguments '{proc.CommandLine}'";
                    Utilizr.Logging.Log.Info(_logCat, msg);
                    try
                    {
                        proc.Process.Kill();
                    }
                    catch (Exception ex2)
                    {
                        Utilizr.Logging.Log.Exception(_logCat, ex2, "Failed to kill process");
                    }
                }
            }
            catch (Exception ex)
            {
                Utilizr.Logging.Log.Exception(_logCat, ex);
            }
        }

        /// <summary>
        /// Little bit dangerous for the case of Libraries etc. These could be loaded broadly by the system, applications, etc.
        /// </summary>
        private void DeleteOriginalOnReboot()
        {
            // First renames the file in its own folder to "<FileName>.cr_doh.<QuarantineTimeUtc>",
            // for example "a.exe.cr_doh.12345", and then schedules that name for deletion. If the
            // rename throws, the original path is scheduled instead.
            var newPath = OriginalPath;
            try
            {
                newPath = System.IO.Path.Combine(Utilizr.FileSystem.PathHelper.GetDirectoryName(OriginalPath),
                    string.Format("{0}.cr_doh.{1}", FileName, QuarantineTimeUtc));
                Utilizr.Logging.Log.Info(_logCat, "Moving original path '" + OriginalPath + "' to disguised path '" + newPath + "' before deleting on reboot");
                System.IO.File.Move(OriginalPath, newPath);
            }
            catch
            {
                //was locked!
                newPath = OriginalPath;
            }
            Utilizr.Logging.Log.Info(_logCat, "Scheduling path " + newPath + " to be deleted on reboot");

            Utilizr.Windows.Win32.DestroyOnRestart(newPath);
        }

        /// <summary>
        /// The move target is the same &lt;Id&gt;&lt;RebootFileExtension&gt; path that Commit reads
        /// when WasMovedOnReboot is true. The item's JSON is stored in QuarantineLockCache under
        /// its Id, so the item can be rebuilt after restart; Delete and DoRestore remove that
        /// entry.
        /// </summary>
        private void MoveOriginalOnReboot()
        {
            Utilizr.Logging.Log.Info(_logCat, "Scheduling path " + OriginalPath + " to be moved into quarantine folder " + Id +
                " on reboot, to allow file to be cured");

            var moveTarget = System.IO.Path.Combine(_quarantineDir, Id + Quarantine.RebootFileExtension);
            Utilizr.Windows.Win32.MoveOnRestart(OriginalPath, moveTarget);
            string itemJson = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            Utilizr.Loadable<QuarantineLockCache>.Instance.Add(Id, itemJson);
        }

        /// <summary>
        /// Deletes the quarantined .dat/oh_ files. You are not intended to restore a quarantine item after deletion.
        /// </summary>
        public void Delete()
        {
            // Steps run in order: data file, header file, lock-cache entry, then the ItemDeleted
            // event. An exception stops the remaining steps, is logged with both paths, and is
            // rethrown.
            try
            {
                System.IO.File.Delete(DatFile);
                System.IO.File.Delete(HeaderFile);
                Utilizr.Loadable<QuarantineLockCache>.Instance.Remove(Id);
                Quarantine.Instance.ItemDeleted?.Invoke(OriginalPath);
            }
            catch (Exception ex)
            {
                Utilizr.Logging.Log.Exception(_logCat, ex, "Failed to delete .dat or .oh_ file at paths " + DatFile + " or " + HeaderFile);
                throw;
            }
        }

        /// <summary>
        /// Returns without checking for UNC paths, non-NTFS drives and drives that cannot be found.
        /// Otherwise it walks each ancestor returned by GetDirectoryName, not the path itself, and
        /// throws ArgumentException at the first junction point.
        /// </summary>
        private static void AssertPathIsNotJunctionPoint(string path)
        {
            var currentPath = path;
            var root = Utilizr.FileSystem.PathHelper.GetPathRoot(path);
            if (Utilizr.FileSystem.PathHelper.IsUncPath(path))
                return;

            var drive = new System.IO.DriveInfo(root);
            try
            {
                // Reading DriveFormat can throw DriveNotFoundException when the drive is absent;
                // that case returns without checking.
                if (!"NTFS".Equals(drive?.DriveFormat, StringComparison.OrdinalIgnoreCase))
                    return;
            }
            catch (System.IO.DriveNotFoundException)
            {
                return;
            }

            while ((currentPath = Utilizr.FileSystem.PathHelper.GetDirectoryName(currentPath)).IsNotNullOrEmpty())
            {
                if (JunctionPoint.Exists(currentPath))
                    throw new ArgumentException("Path contains a junction point and cannot be used for quarantine operations");
            }
        }

        private void AssertPathIsVerified()
        {
            if (!IsPathVerified())
                throw new ArgumentException("Quarantine item failed path verification");
        }

        /// <summary>
        /// Checks run before any file work: the path hash first, then junction points on the
        /// original path. Computing the failover location also creates the failover directory, even
        /// when it ends up unused.
        /// </summary>
        public void Restore(string userDesktop, Func<string, string, string> removableDriveAction)
        {
            Utilizr.Logging.Log.Info(_logCat, "Restoring quarantined path: '" + OriginalPath + "'");
            AssertPathIsVerified();
            AssertPathIsNotJunctionPoint(OriginalPath);

            var root = Utilizr.FileSystem.PathHelper.GetPathRoot(OriginalPath);
            var restoreLocation = Utilizr.FileSystem.PathHelper.UncFullPathIfNeeded(OriginalPath);
            var failoverLocation = GetFailoverRestoreLocation(userDesktop, OriginalPath);
            bool usingFailover = false;

            // A missing root goes straight to the failover location, and a failure there is
            // rethrown rather than retried.
            if (!System.IO.Directory.Exists(root))
            {
                usingFailover = true;
                restoreLocation = failoverLocation;
                Utilizr.Logging.Log.Info(_logCat, "Restoring to failover location '" + restoreLocation + "' because root '" + root + "' no longer exists");
            }
            else if (System.IO.DriveInfo.GetDrives().Any(d => d.Name == root && d.DriveType == System.IO.DriveType.Removable) && removableDriveAction != null)
            {
                restoreLocation = removableDriveAction(restoreLocation, failoverLocation);
            }

            try
            {
                // Any exception from a non-failover restore triggers exactly one more attempt at a
                // freshly computed failover location.
                DoRestore(restoreLocation);
            }
            catch (Exception ex)
            {
                if (usingFailover)
                    throw;

                restoreLocation = GetFailoverRestoreLocation(userDesktop, OriginalPath);
                Utilizr.Logging.Log.Exception(ex, "Failed to restore to original path, restoring to failover location '" + restoreLocation + "'");
                DoRestore(restoreLocation);
            }
        }

        private void DoRestore(string restoreLocation)
        {
            // The chosen location first passes through PathHelper.DistinctlyNumberedFileName, and
            // its parent directory is created if it is missing.
            restoreLocation = Utilizr.FileSystem.PathHelper.DistinctlyNumberedFileName(restoreLocation);
            var restoreDir = Utilizr.FileSystem.PathHelper.GetDirectoryName(restoreLocation);
            if (!Utilizr.FileSystem.PathHelper.DirectoryExists(restoreDir))
                Utilizr.FileSystem.PathHelper.CreateDirectory(restoreDir);

            // The destination handle is opened before the junction check on the final path, and
            // the check runs while the handle is held.
            using (var hDestination = Utilizr.FileSystem.PathHelper.GetCreateFileForWrite(restoreLocation))
            {
                AssertPathIsNotJunctionPoint(restoreLocation);

                string hash;
                // StorageVersion 1 means a password zip; any other value is decoded by byte
                // inversion. Both return the MD5 of a 1024-byte buffer, so a 100-byte file hashes
                // its 100 bytes followed by 924 zero bytes.
                if (StorageVersion == 1)
                    hash = Unzip(DatFile, hDestination);
                else
                    hash = FlipFile(DatFile, hDestination);

                // The stored files and lock-cache entry are removed, and ItemRestored is raised,
                // before the restored file's attributes are read.
                System.IO.File.Delete(DatFile);
                System.IO.File.Delete(HeaderFile);
                Utilizr.Loadable<QuarantineLockCache>.Instance.Remove(Id);
                Quarantine.Instance.ItemRestored?.Invoke(restoreLocation);

                // If attributes cannot be read, creation time stays 0 and a warning with the Win32
                // error is logged.
                int creationTime = 0;
                if (Utilizr.Windows.Win32.GetFileAttributesEx(restoreLocation, Utilizr.Windows.Win32.GET_FILEEX_INFO_LEVELS.GetFileExInfoStandard, out Utilizr.Windows.Win32.WIN32_FILE_ATTRIBUTE_DATA attributeData))
                {
                    creationTime = Utilizr.FileSystem.FileSystem.ToUnixTimestamp(attributeData.ftCreationTime);
                }
                else
                {
                    var win32Error = new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                    Utilizr.Logging.Log.Warning(_logCat, "Couldn't read attributes of restored path " + restoreLocation + ": " + win32Error.Message);
                }

                // The on-access cache gets the path without its UNC prefix, together with the
                // first-kilobyte hash, creation time and JDIScanAction.None.
                OnAccessCache.SetCachedAction(new OnAccessCacheItem(Utilizr.FileSystem.PathHelper.RemoveUncFullPath(restoreLocation), hash, creationTime, JDIScanAction.None));
            }
        }

        /// <summary>
        /// Uses the configured QuarantineFailoverLocation when it is set. Otherwise it uses a
        /// Quarantine.DesktopRestoreDirName folder on the given desktop. It creates that directory
        /// if needed, then maps the original path beneath it with AbsolutePathToSubdirectory.
        /// </summary>
        private string GetFailoverRestoreLocation(string userDesktop, string originalPath)
        {
            var configuredLocation = Utilizr.Loadable<AntivirusConfig>.Instance.QuarantineFailoverLocation;
            var failoverDir = string.IsNullOrEmpty(configuredLocation)
                ? System.IO.Path.Combine(userDesktop, Quarantine.DesktopRestoreDirName)
                : configuredLocation;

            if (!System.IO.Directory.Exists(failoverDir))
                System.IO.Directory.CreateDirectory(failoverDir);

            return Utilizr.FileSystem.PathHelper.AbsolutePathToSubdirectory(failoverDir, originalPath);
        }

        /// <summary>
        /// Writes every byte of source inverted to destination and returns the MD5 of the first kilobyte written.
        /// </summary>
        private string FlipFile(string source, string destination)
        {
            using (var hDestination = Utilizr.FileSystem.PathHelper.GetCreateFileForWrite(destination))
            {
                return FlipFile(source, hDestination);
            }
        }
        /// <summary>
        /// Reads in 8192-byte chunks and writes each byte inverted, so 0x0F becomes 0xF0. Inverting
        /// twice gives the original byte, so the same routine both encodes and decodes. Only the
        /// first 1024 output bytes go into the hash buffer.
        /// </summary>
        private string FlipFile(string source, Microsoft.Win32.SafeHandles.SafeFileHandle hDestination)
        {
            byte[] buff = new byte[1024];
            int buffLen = 0;
            const int bufferSize = 8192;
            int bytesRead;
            var buffer = new byte[bufferSize];

            using (var sourceStream = new System.IO.FileStream(source, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                using (var destinationStream = new System.IO.FileStream(hDestination, System.IO.FileAccess.ReadWrite))
                {
                    while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < bytesRead; i++)
                        {
                            byte curr = (byte)~buffer[i];

                            destinationStream.WriteByte(curr);
                            if (buffLen < buff.Length)
                                buff[buffLen++] = curr;
                        }
                    }
                }
            }
            return Utilizr.Crypto.Hash.MD5(buff);
        }

        /// <summary>
        /// The source is opened with FileShare.ReadWrite, so a file that others hold open for
        /// writing can still be read. The archive holds one uncompressed entry named
        /// FILENAME_IN_ARCHIVE, protected with KEY, and is written on Save.
        /// </summary>
        private void Zip(string source, string destintation)
        {
            using (var sourceStream = System.IO.File.Open(source, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(destintation))
                {
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
                    zip.Password = KEY;
                    zip.AddEntry(FILENAME_IN_ARCHIVE, sourceStream);
                    zip.Save();
                }
            }
        }

        /// <summary>
        /// Finds the entry by FILENAME_IN_ARCHIVE and reads it with KEY. All chunks are written to
        /// the destination. Only the first read's bytes, up to 1024, are copied into the hash
        /// buffer.
        /// </summary>
        private string Unzip(string source, Microsoft.Win32.SafeHandles.SafeFileHandle hDestination)
        {
            byte[] buff = new byte[1024];
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(source))
            {
                var entry = zip.Entries.FirstOrDefault(i => i.FileName == FILENAME_IN_ARCHIVE);
                using (var fs = new System.IO.FileStream(hDestination, System.IO.FileAccess.ReadWrite))
                {
                    using (var str = entry.OpenReader(KEY))
                    {
                        bool first = false;
                        int readlen;
                        byte[] buffer = new byte[8192];
                        while ((readlen = str.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            fs.Write(buffer, 0, readlen);
                            if (first == false)
                            {
                                Array.Copy(buffer, buff, Math.Min(readlen, 1024));
                                first = true;
                            }
                        }
                    }
                }
            }

            return Utilizr.Crypto.Hash.MD5(buff);
        }

        /// <summary>
        /// Zip and Unzip must use the same entry name; Unzip looks up only this name.
        /// </summary>
        const string FILENAME_IN_ARCHIVE = "dat";

        /// <summary>
        /// New items always take the zip branch, since the constructor sets StorageVersion 1. The
        /// FlipFile branch discards the hash it returns.
        /// </summary>
        private void ObfuscateFile(string source, string destination)
        {
            if (StorageVersion == 1)
                Zip(source, destination);
            else
                FlipFile(source, destination);
        }
    }

    /// <summary>
    /// Carries the same location pair that Restore passes to its removable-drive callback.
    /// </summary>
    [Serializable, System.Runtime.Serialization.DataContract]
    public class QuarantineRemovableDriveItemRestoreEventArgs : EventArgs
    {
        [System.Runtime.Serialization.DataMember]
        public string RestoreLocation { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string FailoverLocation { get; set; }
        public QuarantineRemovableDriveItemRestoreEventArgs(string restoreLocation, string failoverLocation)
        {
            RestoreLocation = restoreLocation;
            FailoverLocation = failoverLocation;
        }
    }

    /// <summary>
    /// Reports one quarantine operation: its mode, the item, whether it succeeded, and progress as
    /// a percentage.
    /// </summary>
    [Serializable, System.Runtime.Serialization.DataContract]
    public class QuarantineProgressEventArgs : EventArgs
    {
        [System.Runtime.Serialization.DataMember]
        public QuarantineProgressMode Mode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool OperationSuccessful { get; set; }

        [System.Runtime.Serialization.DataMember]
        public QuarantineItem Item { get; set; }

        [System.Runtime.Serialization.DataMember]
        public double Progress { get; set; }

        public QuarantineProgressEventArgs(QuarantineItem item, QuarantineProgressMode mode, double progressPercent, bool operationSuccessful)
        {
            Item = item;
            Mode = mode;
            Progress = progressPercent;
            OperationSuccessful = operationSuccessful;
        }
    }

    /// <summary>
    /// Carries how many quarantine restores failed.
    /// </summary>
    [Serializable, System.Runtime.Serialization.DataContract]
    public class QuarantineRestoreFailureEventArgs : EventArgs
    {
        [System.Runtime.Serialization.DataMember]
        public int FailureCount { get; set; }

        public QuarantineRestoreFailureEventArgs(int failureCount)
        {
            FailureCount = failureCount;
        }
    }

    /// <summary>
    /// Loadable singleton stored as lockcache.dat in Quarantine.QuarantineDir. All dictionary
    /// access holds the static LOCK. Add and Remove save while still holding it, and Remove saves
    /// only when the Id is present. Get returns null for an unknown Id.
    /// </summary>
    public class QuarantineLockCache : Utilizr.Loadable<QuarantineLockCache>
    {
        static readonly object LOCK = new object();
        /// <summary>
        /// Serialised as "MovedPaths", but it maps item Id to that item's full JSON, as written by
        /// MoveOriginalOnReboot.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "MovedPaths")]
        private Dictionary<string, string> _itemJsonById = new Dictionary<string, string>();
        internal void Add(string id, string quarantineItemJson)
        {
            lock (LOCK)
            {
                _itemJsonById[id] = quarantineItemJson;
                SaveInstance();
            }
        }
        internal void Remove(string id)
        {
            lock (LOCK)
            {
                if (_itemJsonById.ContainsKey(id))
                {
                    _itemJsonById.Remove(id);
                    SaveInstance();
                }
            }
        }
        internal string Get(string id)
        {
            lock (LOCK)
            {
                if (_itemJsonById.ContainsKey(id))
                {
                    return _itemJsonById[id];
                }
            }
            return null;
        }

        /// <summary>
        /// Both custom steps return their input unchanged, adding no transformation on top of the
        /// base Loadable serialisation.
        /// </summary>
        protected override string CustomDeserializeStep(string source)
        {
            return source;
        }

        protected override string CustomSerializeStep(string source)
        {
            return source;
        }

        protected override string getLoadPath()
        {
            return System.IO.Path.Combine(Quarantine.QuarantineDir, "lockcache.dat");
        }
    }
}
