/*
 * Finds the programs set to start with Windows by reading a fixed set of registry keys, the
 * startup folders named in shell folder registry values, and a saved list of disabled items, and
 * reports each item through events. A scan walks those three sources in turn into one list, merges
 * entries whose names match once an executable extension is ignored, and drops items whose
 * publisher or name is on a whitelist. Turning an item on or off changes its registry value or
 * file first and then records the change in StartupProgramsState, undoing the first step if
 * recording fails. A timer can repeat silent scans and raise StartupItemAddedItself for entries
 * that appear without the user having just enabled them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Timers;
using Microsoft.Win32;
using SharedDesktop;
using SystemToolsWindows.Certificate;
using SystemToolsWindows.StartupItems.Type;
using Utilizr;
using Utilizr.Async;
using Utilizr.Extensions;
using Utilizr.FileSystem;
using Utilizr.Logging;
using Utilizr.Windows;
using Action = Utilizr.Async.Action;
using Info = Utilizr.Info;

namespace SystemToolsWindows.StartupItems
{
    public class StartupProgramManagement : IManagement
    {
        /// <summary>
        /// Category used for every log entry this class writes.
        /// </summary>
        public static string LogCat => Localization.SystemToolsModule.StartupProgramAppData_RMM;

        public event EventHandler<StartupProgramEventArgs> StartupItemFound;
        public event EventHandler<StartupProgramEventArgs> StartupItemStateChanged;
        public event EventHandler<StartupProgramEventArgs> StartupItemAddedItself;
        public event EventHandler<StartupProgramLocationScanningEventArgs> StartupItemLocationScanning;

        /// <summary>
        /// When true, ApplyStateChange leaves IsBusy alone, so several changes can be queued at
        /// once; they still run one at a time under MODIFYING_LOCK.
        /// </summary>
        public bool AllowMultipleStateChange { get; set; }
        /// <summary>
        /// Checked between locations and files to end a user-started scan early; poll-timer scans
        /// ignore it.
        /// </summary>
        public bool StopWork { get; set; }
        public bool IsPaused { get; set; }
        public bool IsBusy { get; private set; }

        /// <summary>
        /// Static, so scans from every instance run one at a time, which also protects the shared
        /// _isPollingScan flag while a scan runs.
        /// </summary>
        private static readonly object SCAN_LOCK = new object();
        /// <summary>
        /// Held by state changes and by each poll tick, so a poll never compares snapshots while an
        /// item is being switched on or off.
        /// </summary>
        private static readonly object MODIFYING_LOCK = new object();
        private readonly StartupProgramsState _state;
        private Timer _timer;
        /// <summary>
        /// True only while a poll-timer scan runs; it stops found events and makes the scan ignore
        /// StopWork.
        /// </summary>
        private bool _isPollingScan;
        private string _userPollingSid;
        /// <summary>
        /// Previous poll snapshot. It stays null until the first tick, and StopPollTimer does not
        /// reset it.
        /// </summary>
        private List<StartupProgramEventArgs> _currentStartups;
        /// <summary>
        /// Items the user is enabling, so the next poll does not report them as having added
        /// themselves.
        /// </summary>
        private List<StartupProgramEventArgs> _userJustAddedStartups;
        private List<string> _whitelistPublishersDefault;
        private List<string> _whitelistAppsDefault;

        public virtual StartupProgramsState State => _state;

        /// <summary>
        /// Built on first use from localized names and compared against a lower-cased certificate
        /// publisher in AddNewStartupEventArgs.
        /// </summary>
        private List<string> WhitelistPublishersDefault
        {
            get
            {
                if (_whitelistPublishersDefault == null)
                {
                    _whitelistPublishersDefault = new List<string>()
                    {
                        Localization.CommonModule.GARROVIA_INC,
                        Localization.SystemToolsModule.NC_SOFTWARE,
                        Localization.SystemToolsModule.TEAMVIEWER_GMBH
                    };
                }

                return _whitelistPublishersDefault;
            }
        }

        public List<string> WhitelistAppsDefault
        {
            get
            {
                if (_whitelistAppsDefault == null)
                {
                    _whitelistAppsDefault = new List<string>()
                    {
                        Localization.CommonModule.SHADOW_PROTECT,
                        Localization.CommonModule.IRON,
                        Localization.SystemToolsModule.TEAMVIEWER
                    };
                }

                return _whitelistAppsDefault;
            }
        }

        public List<string> WhitelistPublishersExtra { get; set; }
        public List<string> WhitelistAppsExtra { get; set; }

        /// <summary>
        /// When no extra list is set, the default list object itself is returned; otherwise the
        /// extras are appended to the list returned by Clone on the defaults.
        /// </summary>
        public List<string> WhitelistPublishersAll
        {
            get
            {
                if (WhitelistPublishersExtra == null)
                    return WhitelistPublishersDefault;

                var toReturn = (List<string>)WhitelistPublishersDefault.Clone();
                toReturn.AddRange(WhitelistPublishersExtra);
                return toReturn;
            }
        }

        public List<string> WhitelistAppsAll
        {
            get
            {
                if (WhitelistAppsExtra == null)
                    return WhitelistAppsDefault;

                var toReturn = (List<string>)WhitelistAppsDefault.Clone();
                toReturn.AddRange(WhitelistAppsExtra);
                return toReturn;
            }
        }

        /// <summary>
        /// Pause after each found event, letting a UI show items one by one; zero means no pause.
        /// </summary>
        public int ItemFoundDelayMs { get; set; }
        public int ItemLocationScanningDelayMs { get; set; }

        public StartupProgramManagement()
        {
            _state = new StartupProgramsState();
            _userJustAddedStartups = new List<StartupProgramEventArgs>();
        }

        protected void LogStartScan()
        {
            // Scan start and end are logged only when verbose logging is enabled.
            LogString(Localization.SystemToolsModule.STARTING_STARTUP_PROGRAM_SCAN);
        }

        protected void LogFinnishedScan()
        {
            LogString(Localization.SystemToolsModule.FINISHED_STARTUP_PROGRAM_SCAN);
        }

        private void LogString(string s)
        {
            if (Loadable<Settings>.Instance.EnableVerboseLogging)
            {
                // A null message is replaced with the generic error text.
                Log.Info(LogCat, s ?? Localization.Exception.ERROR);
            }
        }

        /// <summary>
        /// Runs a full scan on a background operation and returns at once; results arrive only
        /// through the events, since the list StartScan returns is discarded here.
        /// </summary>
        public IAsyncResult StartScanning(string userSID, AsyncCallback callback = null)
        {
            if (IsBusy)
                throw new InvalidOperationException(Localization.SystemToolsModule.STARTUP_ALREADY_SCANNING);

            // Set before the work is queued, so a second call made before the scan begins still
            // throws.
            IsBusy = true;
            StopWork = false;
            IsPaused = false;

            return AsyncHelper.BeginExecute(() =>
            {
                StartScan(userSID);
            },
            callback);
        }

        /// <summary>
        /// Shared by user scans and poll ticks; it returns the merged list, which the poll timer
        /// uses as its snapshot.
        /// </summary>
        private List<StartupProgramEventArgs> StartScan(string userSID, bool isPolling = false)
        {
            lock (SCAN_LOCK)
            {
                LogStartScan();
                _isPollingScan = isPolling;

                var found = new List<StartupProgramEventArgs>();

                try
                {
                    // Counts every location and value visited across all three sources, and is
                    // sent with each location-scanning event.
                    long scannedCount = 0;
                    CheckRegistryStartupPrograms(found, userSID, ref scannedCount);
                    CheckFolderStartupPrograms(found, userSID, ref scannedCount);
                    // Disabled entries go last so they can be checked against the live items
                    // already found.
                    GetDisabledEntries(found, ref scannedCount);
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e, Localization.Exception.ERROR);
                }
                finally
                {
                    // Runs for poll scans as well, so IsBusy is cleared whether the scan came from
                    // StartScanning or from the timer.
                    IsBusy = false;
                    _isPollingScan = false;
                }

                LogFinnishedScan();

                return found;
            }
        }

        /// <summary>
        /// Get default Registry entries.
        /// </summary>
        private void CheckRegistryStartupPrograms(List<StartupProgramEventArgs> found, string userSID, ref long scannedCount)
        {
            // The bool in each pair marks a key that gets a single read; every other key is read a
            // second time on a 64-bit OS.
            var registryKeys = new List<Tup<string, bool>>()
            {
                new Tup<string, bool>(Localization.SystemToolsModule.LOCAL_MACHINE_64, true),
                new Tup<string, bool>(Localization.SystemToolsModule.CURRENT_USER_DEFAULT, false),
                new Tup<string, bool>(Localization.SystemToolsModule.LOCAL_MACHINE_DEFAULT, false),
                new Tup<string, bool>(Localization.SystemToolsModule.LOCAL_USERS_DEFAULT, false)
            };

            foreach (var key in registryKeys)
            {
                if (StopWork && !_isPollingScan)
                    return;

                try
                {
                    // Any failure on one key is logged and the loop moves on to the next key.
                    OnStartupItemLocationScanning(key.Path, ref scannedCount);
                    using (var k = RegistryHelper.GetKeyFromPath(key.Path, true, userSID))
                    {
                        ProcessRegistryStartupPrograms(found, k, true, key.Path, ref scannedCount);
                    }

                    // On a 32-bit OS, or for a key marked shared, only the first read is made.
                    if (!Info.Platform.Is64BitOS || key.Shared)
                        continue;

                    // The reported path has its 64-bit software segment swapped for the plain one,
                    // so progress shows the second view's location.
                    var path32 = key.Path.Replace(Localization.SystemToolsModule.SOFTWARE_64, Localization.SystemToolsModule.SOFTWARE);
                    OnStartupItemLocationScanning(path32, ref scannedCount);
                    using (var k = RegistryHelper.GetKeyFromPath(key.Path, false, userSID))
                        ProcessRegistryStartupPrograms(found, k, false, key.Path, ref scannedCount);
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e, Localization.Exception.ERROR);
                }
            }
        }

        /// <summary>
        /// Each value in the key is one candidate; values whose data does not lead to an existing
        /// executable are skipped. is32BitView is recorded as x86View, otherwise as x64View, so
        /// Enable and Disable can reopen the same view later.
        /// </summary>
        private void ProcessRegistryStartupPrograms(List<StartupProgramEventArgs> found, RegistryKey key, bool is32BitView, string location, ref long scannedCount)
        {
            // A key that is missing in this view yields nothing.
            if (key == null)
                return;

            foreach (var piece in key.GetValueNames())
            {
                OnStartupItemLocationScanning(location, ref scannedCount);
                var data = key.GetDataString(piece);
                if (TargetValid(data))
                {
                    AddNewStartupEventArgs(found, piece, key.ToString(), data, StartupProgramType.Registry, true, key.GetValueKind(piece), is32BitView ? RegistryViewType.x86View : RegistryViewType.x64View);
                }
            }
        }

        private void CheckFolderStartupPrograms(List<StartupProgramEventArgs> found, string userSID, ref long scannedCount)
        {
            // These are registry keys that hold the startup folder paths, not the folders
            // themselves.
            var registryKeys = new string[]
            {
                Localization.CommonModule.STARTUP_FOLDER_CURRENT_USER,
                Localization.CommonModule.STARTUP_FOLDER_LOCAL_MACHINE
            };

            foreach (var path in registryKeys)
            {
                if (StopWork && !_isPollingScan)
                    return;

                try
                {
                    using (var k = RegistryHelper.GetKeyFromPath(path, sid: userSID))
                        ProcessRegistryFolderStartupPrograms(found, k, path, ref scannedCount);

                    // On a 64-bit OS the same key is read again through the other form of
                    // GetKeyFromPath, and repeated folders are merged later by
                    // AddNewStartupEventArgs.
                    if (!Info.Platform.Is64BitOS)
                        continue;

                    using (var k = RegistryHelper.GetKeyFromPath(path, true, userSID))
                        ProcessRegistryFolderStartupPrograms(found, k, path, ref scannedCount);
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e, Localization.Exception.ERROR);
                }
            }
        }

        /// <summary>
        /// Both shell folder values are read, and each non-empty one is scanned as a folder.
        /// </summary>
        private void ProcessRegistryFolderStartupPrograms(List<StartupProgramEventArgs> found, RegistryKey key, string location, ref long scannedCount)
        {
            if (key == null)
                return;

            string folderPath = 
                key.GetValue(Localization.SystemToolsModule.SHELL_STARTUP_FOLDER) as string;

            if (!string.IsNullOrEmpty(folderPath))
            {
                GetItemsFromFolder(found, folderPath, ref scannedCount);
            }

            folderPath =
                key.GetValue(Localization.SystemToolsModule.USER_SHELL_STARTUP_FOLDER) as string;

            if (!string.IsNullOrEmpty(folderPath))
            {
                GetItemsFromFolder(found, folderPath, ref scannedCount);
            }
        }

        /// <summary>
        /// Only files whose extension is in ExecutableExtensionRemover.FileExtensions count. For
        /// these items the location is the folder and the data is the full file path.
        /// </summary>
        private void GetItemsFromFolder(List<StartupProgramEventArgs> found, string folderPath, ref long scannedCount)
        {
            // A folder path that no longer exists is skipped without raising a progress event.
            if (Directory.Exists(folderPath))
            {
                OnStartupItemLocationScanning(folderPath, ref scannedCount);

                foreach (var piece in Directory.GetFiles(folderPath))
                {
                    if (StopWork && !_isPollingScan)
                        return;

                    var fileInfo = new FileInfo(piece);
                    OnStartupItemLocationScanning(folderPath, ref scannedCount);

                    if (ExecutableExtensionRemover.FileExtensions.Any(p => p.Equals(fileInfo.Extension, StringComparison.OrdinalIgnoreCase)))
                    {
                        // A shortcut is kept only when its target resolves to an existing
                        // executable; any other file is checked by its own path.
                        if (fileInfo.Extension.Equals(Localization.SystemToolsModule.FILE_EXTENSION_LINK, StringComparison.OrdinalIgnoreCase))
                        {
                            if (ShortcutHasValidTarget(fileInfo.FullName))
                                AddNewStartupEventArgs(found, fileInfo.Name, folderPath, piece, StartupProgramType.File, true);
                        }
                        else
                        {
                            if (TargetValid(fileInfo.FullName))
                                AddNewStartupEventArgs(found, fileInfo.Name, folderPath, piece, StartupProgramType.File, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An empty or unresolved target makes the shortcut invalid.
        /// </summary>
        private bool ShortcutHasValidTarget(string shortcutPath)
        {
            var target = ShortcutHelper.GetTargetPath(shortcutPath);
            if (string.IsNullOrEmpty(target))
                return false;

            return TargetValid(target);
        }

        private static string RemoveCommandLineArgs(string path, string ext)
        {
            var piece = path.Replace(Localization.SystemToolsModule.ARGS_IDENTIFIER, string.Empty);
            // The caller must ensure ext occurs in the path, in any case. The first occurrence is
            // used and keeps the path's own case, so "x.EXE.exe" yields "x.EXE".
            return piece.Substring(0, piece.IndexOf(ext, StringComparison.OrdinalIgnoreCase) + ext.Length);
        }

        /// <summary>
        /// Fills FriendlyName, Publisher and CertificateInfo from the file that IconDataPath points
        /// to, and returns false when no such file is found or reading it throws. A false result
        /// stops AddNewStartupEventArgs from adding the item.
        /// </summary>
        private static bool PopulateAppDescriptionAndPublisher(StartupProgramEventArgs item)
        {
            var remove = Localization.SystemToolsModule.FILE_EXTENSION_EXE;
            var lookFor = Localization.SystemToolsModule.FILE_EXTENSION_LINK;
            var iconData = item.IconDataPath;
            var td = string.Empty;

            // Shortcut data is first cut to the shortcut path and then replaced with the
            // shortcut's target, so the version data comes from the program it starts.
            if (iconData.IndexOf(lookFor, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                td = RemoveCommandLineArgs(iconData, lookFor);
                iconData = ShortcutHelper.GetTargetPath(td);
            }

            // If the resolved path names an existing executable, td becomes that path with any
            // arguments cut off.
            if (!string.IsNullOrEmpty(iconData) && iconData.IndexOf(remove, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (TargetValid(iconData))
                {
                    td = RemoveCommandLineArgs(iconData, remove);
                }
            }

            if (File.Exists(td))
            {
                try
                {
                    var appDescription = FileVersionInfo.GetVersionInfo(td).FileDescription;
                    // A blank CompanyName falls back to the publisher from the file's certificate.
                    var publisher = FileVersionInfo.GetVersionInfo(td).CompanyName;
                    item.CertificateInfo = new CertificateInfo(td);

                    item.FriendlyName = appDescription;
                    item.Publisher = string.IsNullOrWhiteSpace(publisher) ? item.CertificateInfo.Publisher : publisher;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// check and see if the target exists
        /// </summary>
        private static bool TargetValid(string target)
        {
            // Removes invalid path characters and the argument marker, then cuts the text after
            // the first executable extension found. Extensions are tried in list order, not by
            // where they appear in the text: for "C:\a\run.exe -x", if ".exe" is in the list the
            // checked path is "C:\a\run.exe".
            var startPath = Path.GetInvalidPathChars().Aggregate(target, (current, invalidChar) => current.Replace(invalidChar.ToString(), string.Empty));
            startPath = startPath.Replace(Localization.SystemToolsModule.ARGS_IDENTIFIER, string.Empty);

            var endPath = string.Empty;
            foreach (var ext in ExecutableExtensionRemover.FileExtensions)
            {
                if (startPath.ToUpper().Contains(ext.ToUpper()))
                {
                    var startIndex = startPath.IndexOf(ext, StringComparison.OrdinalIgnoreCase);
                    endPath = startPath.Substring(0, startIndex + ext.Length);
                    break;
                }
            }

            try
            {
                // If no extension is found, endPath stays empty and the result is false.
                if (!String.IsNullOrWhiteSpace(endPath))
                    return new FileInfo(endPath).Exists;
            }
            catch (Exception e)
            {
                // Errors from building the FileInfo are logged at debug level with the original
                // and trimmed paths, and count as not valid.
                Log.Exception(LoggingLevel.DEBUG, LogCat, e, Localization.SystemToolsModule.FILE_INFO_EXCEPTION, target, startPath, endPath);
            }
            return false;
        }

        /// <summary>
        /// Names that differ only by an executable extension are treated as one item, and each
        /// distinct source is added as another Data entry on it. Only new names go through the
        /// description, publisher and whitelist checks.
        /// </summary>
        private void AddNewStartupEventArgs(List<StartupProgramEventArgs> found, string name, string location, string data, StartupProgramType saveType, bool isEnabled, RegistryValueKind type = RegistryValueKind.Unknown, RegistryViewType view = RegistryViewType.Default)
        {
            if (found.Any(p => ExecutableExtensionRemover.NamesMatchWithoutExecutableExtension(p.Name, name)))
            {
                // Single is reached only after Any found a match; new names are added only when
                // nothing matches, so a second match is not created here.
                var existing = found.Single(p => ExecutableExtensionRemover.NamesMatchWithoutExecutableExtension(p.Name, name));
                var newData = new StartupProgramData()
                {
                    Data = data,
                    RegType = type,
                    RegView = view,
                    Location = location,
                    SaveType = saveType
                };

                if (!existing.Data.Any(p => p.Equals(newData))) //duplicates possible since we are checking 64 bit path then 32 below 
                {
                    // A merged source raises the found event again with IsUpdated set, so
                    // listeners can update the existing row.
                    existing.IsUpdated = true;
                    existing.Data.Add(newData);

                    OnStartupItemFound(existing);
                }
            }
            else
            {
                var newStartupItem = new StartupProgramEventArgs()
                {
                    Data = new List<StartupProgramData>()
                    {
                        new StartupProgramData()
                        {
                            Data = data,
                            RegType = type,
                            Location = location,
                            SaveType = saveType,
                            RegView = view
                        }
                    },
                    Name = name,
                    IsEnabled = isEnabled,
                    IsUpdated = false,
                    IconDataPath = data,
                    TooltipString = data
                };

                if (PopulateAppDescriptionAndPublisher(newStartupItem))
                {
                    var certificatePublisher = newStartupItem.CertificateInfo?.Publisher?.ToLower();
                    // The publisher is lower-cased before an exact, case-sensitive Contains
                    // against the whitelist.
                    if (!string.IsNullOrEmpty(certificatePublisher) &&
                        WhitelistPublishersAll.Contains(certificatePublisher))
                    {
                        return;
                    }

                    // An item is skipped when its name appears anywhere inside a whitelisted app
                    // name, ignoring case: a name "abc" is skipped if "xABCy" is on the list.
                    if (!string.IsNullOrEmpty(newStartupItem.Name) &&
                        WhitelistAppsAll.Any(p => p.ToUpperInvariant().Contains(newStartupItem.Name.ToUpperInvariant())))
                    {
                        return;
                    }

                    found.Add(newStartupItem);

                    OnStartupItemFound(newStartupItem);
                }
            }

            // Runs after every candidate, whether it was added, merged or skipped.
            Sleeper.Sleep(100);
        }

        /// <summary>
        /// Items disabled earlier are read back from the saved state file and reported. They are
        /// never added to found, so poll snapshots hold only live entries.
        /// </summary>
        private void GetDisabledEntries(List<StartupProgramEventArgs> found, ref long scannedCount)
        {
            var disabledItems = new List<StartupProgramEventArgs>();
            State.GetAllDisabled(out disabledItems);

            var disabledPath = State.JsonFilePath;

            foreach (var item in disabledItems)
            {
                if (StopWork && !_isPollingScan)
                    return;

                OnStartupItemLocationScanning(disabledPath, ref scannedCount);

                //if we already have this entry found attempt to remove the duplicate from the json
                if (found.Any(p => p.Name.Equals(item.Name)))
                {
                    try
                    {
                        State.RemoveDuplicates(item);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e, Localization.Exception.ERROR);
                    }
                    continue;
                }

                OnStartupItemFound(item);
            }
        }

        /// <summary>
        /// Throws while a scan, a duplicate removal or a single-change operation is running. The
        /// item's final state is reported through StartupItemStateChanged, not through the
        /// callback.
        /// </summary>
        public IAsyncResult ApplyStateChange(StartupProgramEventArgs toChange, bool newStateIsEnabled, string userSID, AsyncCallback callback = null)
        {
            if (IsBusy)
                throw new InvalidOperationException(Localization.SystemToolsModule.STARTUP_ALREADY_SAVING);

            if (!AllowMultipleStateChange)
                IsBusy = true;

            return AsyncHelper.BeginExecute(() =>
            {
                ApplyStateChange(toChange, newStateIsEnabled, userSID);
            },
            callback);
        }

        /// <summary>
        /// Afterwards IsEnabled holds the state the item actually ended in. StateChangeSuccessful
        /// is false only when an exception escaped; a change that returned false still reports true
        /// with the old state.
        /// </summary>
        private void ApplyStateChange(StartupProgramEventArgs toChange, bool newStateIsEnabled, string userSID)
        {
            lock (MODIFYING_LOCK)
            {
                try
                {
                    bool worked;
                    if (newStateIsEnabled)
                    {
                        // Registered before enabling, so a poll tick right after the change sees
                        // it as user-added; it is taken off the list again if enabling fails.
                        _userJustAddedStartups.Add(toChange);
                        worked = EnableItem(toChange, userSID);
                    }
                    else
                    {
                        worked = DisableItem(toChange, userSID);
                    }

                    if (worked)
                    {
                        toChange.IsEnabled = newStateIsEnabled;
                    }
                    else
                    {
                        toChange.IsEnabled = !newStateIsEnabled;

                        if (newStateIsEnabled)
                            _userJustAddedStartups.Remove(toChange);
                    }

                    toChange.IsBusy = false;
                    toChange.StateChangeSuccessful = true;
                    OnStartupItemStateChanged(toChange);
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e, Localization.Exception.ERROR);

                    try
                    {
                        toChange.IsBusy = false;
                        toChange.StateChangeSuccessful = false;
                        toChange.IsEnabled = !newStateIsEnabled;
                        OnStartupItemStateChanged(toChange);
                    }
                    catch (Exception exception)
                    {
                        Log.Exception(LogCat, exception, Localization.Exception.ERROR);
                    }
                }
                finally
                {
                    // Cleared here only in the mode where the async entry point set it.
                    if (!AllowMultipleStateChange)
                        IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Changes the registry value or file first, then records the item as enabled; if recording
        /// fails, the first step is undone by disabling the item again.
        /// </summary>
        private bool EnableItem(StartupProgramEventArgs item, string userSID)
        {
            var worked = false;
            worked = EnableItemForType(item, userSID);
            if (!worked)
                return worked;

            worked = State.Enable(item);
            if (!worked)
                worked = DisableItemForType(item, userSID);

            return worked;
        }

        /// <summary>
        /// Mirror of EnableItem: if recording the disable fails, the item is re-enabled and false
        /// is returned.
        /// </summary>
        private bool DisableItem(StartupProgramEventArgs item, string userSID)
        {
            var worked = false;
            worked = DisableItemForType(item, userSID);
            if (!worked)
                return worked;

            worked = State.Disable(item);
            if (!worked)
                EnableItemForType(item, userSID);

            return worked;
        }

        /// <summary>
        /// Every Data entry is tried even after one fails, because the call comes before the
        /// &amp;&amp; and so is never short-circuited. The result is true only if all of them
        /// succeeded, and an item with no Data entries returns true. Other save types are ignored.
        /// </summary>
        private bool EnableItemForType(StartupProgramEventArgs item, string userSID)
        {
            var toReturn = true;
            foreach (var data in item.Data)
            {
                if (data.SaveType == StartupProgramType.Registry)
                {
                    toReturn = RegistryStartupProgram.Enable(item, data, userSID) && toReturn;
                }
                else if (data.SaveType == StartupProgramType.File)
                {
                    toReturn = FileStartupProgram.Enable(item, data, State.FileOutputDirectory) && toReturn;
                }
            }

            return toReturn;
        }

        private bool DisableItemForType(StartupProgramEventArgs item, string userSID)
        {
            var toReturn = true;
            foreach (var data in item.Data)
            {
                if (data.SaveType == StartupProgramType.Registry)
                {
                    toReturn = RegistryStartupProgram.Disable(item, data, userSID) && toReturn;
                }
                else if (data.SaveType == StartupProgramType.File)
                {
                    toReturn = FileStartupProgram.Disable(item, data, State.FileOutputDirectory) && toReturn;
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Removes the saved copy of an item on a background operation, using the same IsBusy guard
        /// as scanning.
        /// </summary>
        public IAsyncResult RemoveDuplicate(StartupProgramEventArgs duplicate, AsyncCallback callback = null)
        {
            if (IsBusy)
                throw new InvalidOperationException(Localization.SystemToolsModule.STARTUP_ALREADY_SCANNING);

            IsBusy = true;

            return AsyncHelper.BeginExecute(() =>
            {
                RemoveDuplicate(duplicate);
            },
            callback);
        }

        private void RemoveDuplicate(StartupProgramEventArgs duplicate)
        {
            try
            {
                State.RemoveDuplicates(duplicate);
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, Localization.Exception.ERROR);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Any running timer is stopped first, so only one poll timer exists. Ticks run on a
        /// thread-pool thread, every 3000 ms by default.
        /// </summary>
        public void StartPollTimer(string userPollingSid, double timerInterval = 3000)
        {
            StopPollTimer();
            _userPollingSid = userPollingSid;
            _timer = new Timer(timerInterval);
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();
        }

        public void StopPollTimer()
        {
            _timer?.Stop();
            _timer = null;
        }

        /// <summary>
        /// The first tick only takes a baseline snapshot. Each later tick reports entries missing
        /// from the previous snapshot, and an entry the user just enabled is taken off the pending
        /// list instead of being reported. Matching relies on StartupProgramEventArgs.Equals.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                lock (MODIFYING_LOCK)
                {
                    if (_currentStartups == null)
                    {
                        _currentStartups = StartScan(_userPollingSid, isPolling: true);
                        return;
                    }

                    var newScan = StartScan(_userPollingSid, isPolling: true);

                    //look for new items
                    foreach (var item in newScan)
                    {
                        if (!_currentStartups.Any(p => p.Equals(item)))
                        {
                            if (!_userJustAddedStartups.Any(p => p.Equals(item)))
                                OnStartupProgramAddedItself(item);

                            else
                                _userJustAddedStartups.Remove(item);
                        }
                    }

                    // The new scan becomes the baseline, so an entry is reported as added only
                    // once.
                    _currentStartups = newScan;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, Localization.Exception.ERROR);
            }
        }

        protected virtual void OnStartupItemFound(StartupProgramEventArgs args)
        {
            // Poll scans stay silent here; their results are used only for the snapshot
            // comparison.
            if (_isPollingScan)
                return;

            StartupItemFound?.Invoke(this, args);
            Sleeper.Sleep(ItemFoundDelayMs);
        }
        protected virtual void OnStartupItemStateChanged(StartupProgramEventArgs args)
        {
            StartupItemStateChanged?.Invoke(this, args);
        }
        protected virtual void OnStartupProgramAddedItself(StartupProgramEventArgs args)
        {
            StartupItemAddedItself?.Invoke(this, args);
        }
        /// <summary>
        /// Called for each location and each value or file inside it, so Scanned counts visits, not
        /// found items.
        /// </summary>
        protected virtual void OnStartupItemLocationScanning(string searchItem, ref long scannedCount)
        {
            scannedCount++;
            StartupItemLocationScanning?.Invoke(this, new StartupProgramLocationScanningEventArgs()
            {
                Location = searchItem,
                Scanned = scannedCount
            });

            //we don't want to hang too long, but do want to report what's happening
            Sleeper.Sleep(ItemLocationScanningDelayMs);
        }
    }
}
