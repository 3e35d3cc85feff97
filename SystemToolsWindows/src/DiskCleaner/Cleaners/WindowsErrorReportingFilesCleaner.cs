/*
 * Finds crash dump files and Windows Error Reporting archive files and reports them through the
 * scanned and found counters and events. The scan runs in two passes over the same two shared
 * concurrent queues, which every worker thread drains. The first pass seeds the queues with
 * MEMORY.DMP and the dump folders (fixed locations plus DumpFolder registry values). It looks only
 * at files directly inside those folders and flags only `.dmp` files. The queues are then cleared
 * and reseeded with the subfolders of the per-user and ProgramData ReportArchive folders. The
 * second pass walks those trees fully and flags every file that is not a reparse point.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilizr.Async;
using Utilizr.Collections;
using Utilizr.FileSystem;
using Utilizr.Logging;
using Utilizr.Windows;
using static Utilizr.Windows.Win32;
using Utilizr.Config;
using static Utilizr.StringEx;

namespace SystemToolsWindows.DiskCleaner.Cleaners
{
    public class WindowsErrorReportingFilesCleaner : AbstractCleaner
    {
        /// <summary>
        /// Relative path that is combined both with the user's local app data folder and with the
        /// home drive plus ProgramData.
        /// </summary>
        private const string WER_DIRECTORY = @"Microsoft\Windows\WER\ReportArchive";
        private const string PROGRAM_DATA_DIRECTORY = "ProgramData";

        /// <summary>
        /// These are expanded once, when the type is first used, and shared by all instances.
        /// </summary>
        private static readonly string _envVarWinDir = Environment.ExpandEnvironmentVariables("%WINDIR%");
        private static readonly string _envVarSystemRoot = Environment.ExpandEnvironmentVariables("%SystemRoot%");
        private static readonly string _envVarAllUsersProfile = Environment.ExpandEnvironmentVariables("%AllUsersProfile%");

        /// <summary>
        /// Both queues are shared by every worker thread, and the same instances are reused for
        /// both scan passes.
        /// </summary>
        private readonly ConcurrentQueue<string> _files;
        private readonly ConcurrentQueue<string> _directories;

        public override DiskCleanerType CleanerType
            => DiskCleanerType.WINDOWS_ERROR_REPORTING_FILES;

        /// <summary>
        /// Returns at most one path: MEMORY.DMP under %WINDIR%, and only if it exists when the
        /// property is read. Otherwise it returns an empty list.
        /// </summary>
        private IEnumerable<string> ExplicitDumpFiles
        {
            get
            {
                var list = new List<string>();
                var info = new FileInfo(Path.Combine(_envVarWinDir, "MEMORY.DMP"));
                if (info.Exists)
                    list.Add(info.FullName);
                return list;
            }
        }

        public WindowsErrorReportingFilesCleaner()
        {
            _files = new ConcurrentQueue<string>();
            _directories = new ConcurrentQueue<string>();
        }

        /// <summary>
        /// Builds the dump folder list in this order: the system minidump folder, the user's
        /// CrashDumps folder, then the registry locations. On XP or lower it returns straight after
        /// adding the Dr Watson folder, without reading the registry. If any step throws, the
        /// exception is logged and the entries gathered so far are still returned.
        /// </summary>
        private static IList<string> GetDumpFolders(DiskCleanerInfo info)
        {
            var list = new List<string>();
            try
            {
                list.Add(Path.Combine(_envVarSystemRoot, "minidump"));
                list.Add(Path.Combine(info.UserLocalAppDataPath, "CrashDumps"));

                if (Utilizr.Info.Platform.IsXPOrLower)
                {
                    list.Add(Path.Combine(_envVarAllUsersProfile, "Application Data\\Microsoft\\Dr Watson"));
                    return list;
                }

                // DumpFolder values are taken from the registry as written, so they can repeat
                // between views or keys (repeats are dropped below) and may contain unexpanded
                // variables.
                list.AddRange(ApplicationSpecificLocations(info.UserSID));
            }
            catch (Exception ex)
            {
                Log.Exception(string.Format(en_US.DiskCleanerWindowsErrorReportingScanningFailed, DiskCleanerManagement.LogCat, DiskCleanerType.WINDOWS_ERROR_REPORTING_FILES), ex);
            }

            // Comparison ignores case, so "C:\Dumps" and "c:\dumps" from two keys become one
            // entry.
            return list.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// On a 64-bit OS the 64-bit view (regView32Bit false) is read first and then the 32-bit
        /// view. On a 32-bit OS only the call with true is made.
        /// </summary>
        private static IList<string> ApplicationSpecificLocations(string userSID)
        {
            var list = new List<string>();
            if (Utilizr.Info.Platform.Is64BitOS)
            {
                list.AddRange(ApplicationSpecificLocations(userSID, false));
            }

            list.AddRange(ApplicationSpecificLocations(userSID, true));
            return list;
        }

        /// <summary>
        /// Each of the three Error Reporting keys is opened for the given user. Every subkey's
        /// DumpFolder value is collected, and missing keys, missing subkeys, non-string values and
        /// empty strings are all skipped.
        /// </summary>
        private static IList<string> ApplicationSpecificLocations(string userSID, bool regView32Bit)
        {
            var list = new List<string>();
            var source = new List<string>();
            source.Add(@"Software\Microsoft\Windows\Windows Error Reporting\LocalDumps");
            source.Add(@"Software\Microsoft\Windows\Windows Error Reporting\HangDumps");
            source.Add(@"Software\Microsoft\Windows\Windows Error Reporting\LiveKernelReports");

            foreach (var key in source)
            {
                using (var baseKey = RegistryHelper.GetKeyFromPath(key, regView32Bit, userSID))
                {
                    if (baseKey is null)
                        continue;

                    string[] names = baseKey.GetSubKeyNames();
                    foreach (string subKey in names)
                    {
                        // The subkey is opened read-only, in the same registry view as its parent.
                        // The null-conditional below covers a subkey that cannot be opened.
                        using (RegistryKey registryKey = RegistryWOW6432.OpenSubKeyWow6432(baseKey, subKey, false, regView32Bit))
                        {
                            var value = registryKey?.GetValue("DumpFolder") as string;
                            if (!string.IsNullOrEmpty(value))
                                list.Add(value);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// The queues must be filled before the workers start, because an empty queue lets the
        /// workers finish at once. StartAndWaitOnWorkers blocks until the first pass ends, and
        /// Clear then drops anything left over, for example after a stop. This keeps dump-pass
        /// paths from being judged by the report-pass rules.
        /// </summary>
        protected override void StartScanWork(DiskCleanerInfo info)
        {
            _files.Enqueue(ExplicitDumpFiles);
            _directories.Enqueue(GetDumpFolders(info));
            StartAndWaitOnWorkers(info, StartWorkerDumps);
            _files.Clear();
            _directories.Clear();

            var path = Path.Combine(info.UserLocalAppDataPath, WER_DIRECTORY);
            // Only the child folders of ReportArchive are queued, so files lying directly in
            // ReportArchive itself are not scanned in this pass.
            if (Directory.Exists(path))
                _directories.Enqueue(FileSystem.GetChildFolders(path));

            path = Path.Combine(info.UserHomeDrive, PROGRAM_DATA_DIRECTORY, WER_DIRECTORY);
            if (Directory.Exists(path))
                _directories.Enqueue(FileSystem.GetChildFolders(path));

            // If neither archive folder exists, nothing is queued and the second pass is skipped
            // without starting workers.
            if (_directories.Count == 0)
            {
                Log.Info(LogCat, "No directories found in: {0}", path);
                return;
            }

            StartAndWaitOnWorkers(info, StartWorkerReports);
        }

        /// <summary>
        /// StopWork is checked before WaitUntilResumed, so a stopped scan does not block on a
        /// pause. A folder that no longer exists is ignored silently. Access denials are logged at
        /// Trace level, and other exceptions at the default level.
        /// </summary>
        private void QueueChildFolders(string directory)
        {
            if (StopWork)
            {
                Log.Info(LogCat, "Scan Disk Cleaner: {0}, StopWork: {1} aborting.", CleanerType, StopWork);
                return;
            }
            WaitUntilResumed();

            try
            {
                var dir = new DirectoryInfo(directory);
                if (!dir.Exists)
                    return;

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

        /// <summary>
        /// Same checks as QueueChildFolders, but it queues the folder's direct files for the file
        /// step of the worker loop.
        /// </summary>
        private void QueueChildFiles(string directory)
        {
            if (StopWork)
            {
                Log.Info(LogCat, "Scan Disk Cleaner: {0}, StopWork: {1} aborting.", CleanerType, StopWork);
                return;
            }
            WaitUntilResumed();

            try
            {
                var dir = new DirectoryInfo(directory);
                if (!dir.Exists)
                    return;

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
        /// The dump pass does not recurse: listed folders give up only their direct files. The loop
        /// keeps running only while IsAnyWorkerBusy holds, and a worker marks itself
        /// busy before taking on work. An idle worker sleeps 1 s so it does not spin.
        /// </summary>
        private void StartWorkerDumps(int index)
        {
            // In one iteration a worker can handle one directory and one file, in that order.
            while (!StopWork && IsAnyWorkerBusy())
            {
                if (_directories.TryDequeue(out var directory))
                {
                    SetWorkerState(index, isFinished: false);
                    try
                    {
                        QueueChildFiles(directory);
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
                        ProcessDumps(file);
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

                // Both variables are null when their TryDequeue failed. The worker marks itself
                // finished only when it found neither, and this is what lets IsAnyWorkerBusy
                // eventually end every loop.
                if (IsNullOrEmpty(directory) && IsNullOrEmpty(file))
                {
                    SetWorkerState(index, isFinished: true);
                    Sleeper.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Every file is counted as scanned, whatever its type. Only non-reparse `.dmp` files are
        /// counted as found. Example: a folder holding crash.dmp (2 MB) and report.txt (1 KB) adds
        /// 2 items and about 2 MB + 1 KB to the scanned totals, but 1 item and 2 MB to the found
        /// totals.
        /// </summary>
        private void ProcessDumps(string file)
        {
            if (StopWork)
            {
                Log.Info(LogCat, "Scan Disk Cleaner: {0}, {1} {2}", CleanerType, nameof(StopWork), StopWork);
                return;
            }

            WaitUntilResumed();
            if (file is null)
            {
                Log.Info(LogCat, "Cannot process path no path provided to: {0}", CleanerType);
                return;
            }

            // The handle starts at -1, so the finally block has a defined value even if OpenPath
            // throws before setting it.
            IntPtr handle = new IntPtr(-1);
            try
            {
                WIN32_FIND_DATAW data = FileSystem.OpenPath(file, out handle);
                // The counters, running totals and event are updated under one lock, so concurrent
                // workers cannot interleave partial updates.
                lock (ITEM_SCANNED_LOCK)
                {
                    ItemScannedCount++;
                    RunningTotals.Scanned++;
                    ItemScannedByteCount += FileSystem.GetSize(data);
                    RunningTotals.ScannedBytes += FileSystem.GetSize(data);
                    OnItemScanned(file, FileSystem.GetSize(data));
                }

                // The extension compare ignores case, so "CRASH.DMP" also matches.
                if (!".dmp".Equals(FileSystem.GetExtension(data), StringComparison.OrdinalIgnoreCase))
                    return;

                // https://docs.microsoft.com/en-us/windows/win32/fileio/file-attribute-constants
                // 0x400 = FILE_ATTRIBUTE_REPARSE_POINT
                if ((data.dwFileAttributes & (uint)FileAttributes.ReparsePoint) == (uint)FileAttributes.ReparsePoint)
                    return;

                lock (ITEM_FOUND_LOCK)
                {
                    ItemsFoundCount++;
                    RunningTotals.Found++;
                    ItemsFoundByteCount += FileSystem.GetSize(data);
                    RunningTotals.FoundBytes += FileSystem.GetSize(data);
                    OnItemFound(file, FileSystem.GetSize(data));

                    return;
                }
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

        /// <summary>
        /// Unlike the dump pass, each dequeued directory queues both its subfolders and its files.
        /// Subfolders come back through _directories, so the whole tree under each archive
        /// subfolder is walked.
        /// </summary>
        private void StartWorkerReports(int index)
        {
            while (!StopWork && IsAnyWorkerBusy())
            {
                if (_directories.TryDequeue(out var directory))
                {
                    SetWorkerState(index, isFinished: false);
                    try
                    {
                        QueueChildFolders(directory);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        Log.Exception(LoggingLevel.Trace, LogCat, ex);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex);
                    }

                    try
                    {
                        // This runs in its own try block, so the files are still listed when
                        // listing the subfolders fails.
                        QueueChildFiles(directory);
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
                        ProcessReportFile(file);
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
        /// There is no name or extension filter here. Every file reached in the report tree is
        /// flagged as found unless it is a reparse point.
        /// </summary>
        private void ProcessReportFile(string file)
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
                var data = FileSystem.OpenPath(file, out handle);
                lock (ITEM_SCANNED_LOCK)
                {
                    ItemScannedCount++;
                    RunningTotals.Scanned++;
                    ItemScannedByteCount += FileSystem.GetSize(data);
                    RunningTotals.ScannedBytes += FileSystem.GetSize(data);
                    OnItemScanned(file, FileSystem.GetSize(data));
                }

                // https://docs.microsoft.com/en-us/windows/win32/fileio/file-attribute-constants
                // 0x400 = FILE_ATTRIBUTE_REPARSE_POINT
                if ((data.dwFileAttributes & (uint)FileAttributes.ReparsePoint) == (uint)FileAttributes.ReparsePoint)
                    return;

                lock (ITEM_FOUND_LOCK)
                {
                    ItemsFoundCount++;
                    RunningTotals.Found++;
                    ItemsFoundByteCount += FileSystem.GetSize(data);
                    RunningTotals.FoundBytes += FileSystem.GetSize(data);
                    OnItemFound(file, FileSystem.GetSize(data));
                    return;
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Exception(LoggingLevel.Trace, LogCat, ex);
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
