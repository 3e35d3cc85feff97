using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using JalleLix.RealtimeExcepted;
using Utilizr;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Util;
using Utilizr.Windows;

namespace JalleLix
{
    public static class Filter
    {
        private static readonly object AV_CONFIG_MODIFY_LOCK = new object();

        public static event EventHandler<FilterPathsChangedEventArgs> DemandPathsChanged;
        public static event EventHandler<FilterPathsChangedEventArgs> AccessPathsChangeRequested;
        public static event EventHandler<FilterProcessesChangedEventArgs> AccessProcessesChangeRequested;
        public static event EventHandler<FilterFileExtensionSelectionChangedEventArgs> DemandFileExtensionSelectionChanged;
        public static event EventHandler<FilterFileExtensionSelectionChangedEventArgs> AccessFileExtensionSelectionChanged;

        static readonly Dictionary<string, bool> _safePublisherNames = new Dictionary<string, bool>
        {
            {GlobalConst.InvaliMinor, true},
            {GlobalConst.InvaliGreen, true},
            {GlobalConst.InvaliPink, true},
            {GlobalConst.InvaliRed, true},
            {GlobalConst.InvaliYellow, true},
            {GlobalConst.InvaliOrange, true},
            {GlobalConst.InvaliBurgundy, true},
            {GlobalConst.InvaliBlack, true},
            {GlobalConst.InvaliPurple.ToUpperInvariant(), true},
            {GlobalConst.InvaliPurpleSpaces.ToUpperInvariant(), true},
            {GlobalConst.InvaliDarkGreen.ToUpperInvariant(), true},
            {GlobalConst.InvaliDarkGreenSpaces.ToUpperInvariant(), true},
            {GlobalConst.InvaliAqua.ToUpperInvariant(), true},
            {GlobalConst.InvaliAquaSpaces.ToUpperInvariant(), true},
            {GlobalConst.InvaliPink1.ToUpperInvariant(), true},
            {GlobalConst.InvaliPink1Spaces.ToUpperInvariant(), true},
            {GlobalConst.InvaliBurgundy1.ToUpperInvariant(), true},
            {GlobalConst.InvaliBurgundy1Spaces.ToUpperInvariant(), true},
            {GlobalConst.InvaliBeaver.ToUpperInvariant(), true},
            {GlobalConst.InvaliBeaverSpaces.ToUpperInvariant(), true},
            {GlobalConst.InvaliBrown.ToUpperInvariant(), true},
            {GlobalConst.InvaliBrownSpaces.ToUpperInvariant(), true},
            {GlobalConst.InvaliGrass.ToUpperInvariant(), true},
            {GlobalConst.Dalrotia, true}
        };

        // Cache of on-access excluded files, stored in lower case, to speed up the frequent lookups.
        static Dictionary<string, bool> _excludedOnAcccessFileLookup = new Dictionary<string, bool>();

        static Filter()
        {
            _excludedOnAcccessFileLookup = GetOnAccessExcludedFiles()
                .Select(i => i.ToLowerInvariant())
                .Distinct()
                .ToDictionary(i => i, i => true);
        }

        internal static List<string> DefaultExcludedPaths
        {
            get
            {
                var list = new List<string> { Quarantine.QuarantineDir }; // dont scan quarantine
                list.AddRange(Quarantine.QuarantineDirLinks); // or our fake quarantine folders
                list.Add(AppInfo.AppDirectory); // dont need to scan our own build
                return list;
            }
        }

        internal static List<ExceptedEntry> DefaultExceptedPaths
        {
            get
            {
                var entries = new List<ExceptedEntry>();
                entries.Add(ExceptedEntry.AbsoluteEntry(AppInfo.AppDirectory + DalrotiaConst.All, false));
                entries.Add(ExceptedEntry.AbsoluteEntry(Quarantine.QuarantineDir + DalrotiaConst.All, false));
                
                var programDataFolder = PathHelper.Combine(StringEx.ExpandVars(DalrotiaConst.ProgramData), DalrotiaConst.WindowsApps);
                entries.Add(ExceptedEntry.AbsoluteEntry(programDataFolder + DalrotiaConst.All, false));

                foreach (var link in Quarantine.QuarantineDirLinks)
                {
                    entries.Add(ExceptedEntry.AbsoluteEntry(link + DalrotiaConst.All, false));
                }
                return entries;
            }
        }

        internal static List<ExceptedEntry> DefaultExceptedProcesses
        {
            get
            {
                var entries = new List<ExceptedEntry>();

                var processFile = StringEx.ExpandVars(DalrotiaConst.LaunchEeContextmanager);
                entries.Add(ExceptedEntry.ProcessEntry(AppInfo.AppDirectory + DalrotiaConst.lec, false));
                return entries;
            }
        }

        internal static RealtimeExceptedPathBuilder RealtimeExceptedPathsBuilder
        {
            get
            {
                var builder = new RealtimeExceptedPathBuilder();
                var entries = DefaultExceptedPaths;

                // add in user-set ones
                var addedIn = new List<ExceptedEntry>();
                addedIn.AddRange(entries);
                foreach (var f in GetOnAccessExcludedFiles())
                    addedIn.Add(ExceptedEntry.AbsoluteEntry(f, true));
                foreach (var f in GetOnAccessExcludedFolders())
                    addedIn.Add(ExceptedEntry.AbsoluteEntry(f, false));

                builder.GenerateExceptedString(addedIn);

                return builder;
            }
        }

        internal static RealtimeExceptedProcessBuilder RealtimeExceptedProcessBuilder
        {
            get
            {
                var builder = new RealtimeExceptedProcessBuilder();
                var entries = DefaultExceptedProcesses;

                var addedIn = new List<ExceptedEntry>();
                addedIn.AddRange(entries);
                foreach (var f in GetOnAccessExcludedProcesses())
                    addedIn.Add(ExceptedEntry.ProcessEntry(f, true));

                builder.GenerateExceptedString(addedIn);
                return builder;
            }
        }


        /// <summary>
        /// Tries to determine if it's a safe certificate. There are some publisher names we're looking for. First though
        /// it checks that it's a digitally signed exe file.
        /// </summary>
        /// <returns><c>true</c>, if safe certificate was ised, <c>false</c> otherwise.</returns>
        /// <param name="filePath">File path.</param>
        public static bool IsSafeCertificate(string filePath)
        {
            try
            {
                var cert = CertificateHelper.GetDigitalCertificate(filePath, out var loadedFineName);
                if (cert == null) // won't work if it doesn't have the windows picked up cert per file exe since we need it to determine the issuing publisher name
                    return false;

                // If it doesn't say who the publisher is from the file properties it may be fine
                if (StringEx.IsNullOrEmpty(loadedFineName))
                    loadedFineName = CertificateUtil.GetPublisher(cert);

                // Mmm, seriously?
                if (StringEx.IsNullOrEmpty(loadedFineName))
                    return false;

                loadedFineName = loadedFineName.ToUpperInvariant();

                // Check if it's one of ours, but has been renamed
                if (_safePublisherNames.ContainsKey(loadedFineName))
                    return AuthenticodeTools.IsTrusted(filePath);
            }
            catch (Exception) {}

            return false;
        }

        #region Scan exclusions

        public static ReadOnlyCollection<string> GetOnDemandExcludedPaths()
        {
            AntivirusConfig.ReloadInstance();
            return AntivirusConfig.Instance.OnDemandExcludedPaths;
        }

        public static List<string> GetOnDemandExcludedFiles()
        {
            AntivirusConfig.ReloadInstance();
            return AntivirusConfig.Instance.GetOnDemandExcludedFiles();
        }

        public static List<string> GetOnDemandExcludedFolders()
        {
            AntivirusConfig.ReloadInstance();
            return AntivirusConfig.Instance.GetOnDemandExcludedFolders();
        }

        /// <summary>
        ///     Determines whether the on-demand scanner paths whitelisted.
        ///     This is different to whether the tray will force a full scan as excluded dirs will also be added here
        ///     when adding to exclusion list. This is how that separation is enforced.
        ///     An exclusion subfolder can also be set to this method if second param 'false' is a folder property rather than an exact filename.
        /// </summary>
        /// <returns><c>true</c> if this path is whitelisted through onDemand file or folder exclusions, <c>false</c> otherwise.</returns>
        /// <param name="path">Path to check is on the exclusion list.</param>
        /// <param name="optionalExtraWhitelistedPaths">
        ///     Allows a caller to provide temporary, extra, exception paths to
        ///     self exempt rather than a user setting sin config
        /// </param>
        public static bool IsWhitelistedOnDemandPath(string path, string[] optionalExtraWhitelistedPaths = null)
        {
            if (AntivirusConfig.Instance.GetOnDemandExcludedFiles().Any(p => p.Equals(path, StringComparison.OrdinalIgnoreCase)))
                return true;

            if (IsSafeCertificate(path))
                return true;

            // Now compare against the excluded folders
            var lastSeparatorIndex = path.LastIndexOf(Path.DirectorySeparatorChar);
            if (lastSeparatorIndex > 0)
            {
                // don't include the filename in the comparison, which could legitimately be a 'sub-path'
                var dChar = Path.DirectorySeparatorChar;
                var longSafeDirName = path.Substring(0, lastSeparatorIndex);

                // are we excluded?
                var allValidPaths = new List<string>();
                allValidPaths.AddRange(DefaultExcludedPaths);
                allValidPaths.AddRange(AntivirusConfig.Instance.GetOnDemandExcludedFolders());

                if (optionalExtraWhitelistedPaths != null)
                    allValidPaths.AddRange(optionalExtraWhitelistedPaths);

                if (allValidPaths.Any(p => $"{longSafeDirName}{dChar}".StartsWith($"{p}{dChar}", StringComparison.OrdinalIgnoreCase)))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the file to on-demand scanner whitelist.
        /// </summary>
        /// <returns><c>true</c> if the ondemand whitelist is modified, <c>false</c> otherwise.</returns>
        /// <param name="file">Full path of the file to add the exclusion list. Must be an existing file.</param>
        public static bool AddFileToOnDemandExclusions(string file)
        {
            try
            {
                lock (AV_CONFIG_MODIFY_LOCK)
                {
                    if (AntivirusConfig.Instance.GetOnDemandExcludedFiles().Any(p => p.Equals(file)))
                        return false;

                    AntivirusConfig.Instance.AddOnDemandExcludedFiles(new[] { file });
                    AntivirusConfig.SaveInstance();
                    OnDemandPathsChanged(file, true, true);
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, Log.Error());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the folder to on-demand scanner whitelist.
        /// </summary>
        /// <returns><c>true</c> if the ondemand whitelist is modified, <c>false</c> otherwise.</returns>
        /// <param name="folder">The folder path to add the exclusion list. Must be an existing folder.</param>
        public static bool AddFolderToOnDemandExclusions(string folder)
        {
            try
            {
                lock (AV_CONFIG_MODIFY_LOCK)
                {
                    if (AntivirusConfig.Instance.GetOnDemandExcludedFolders().Any(p => p.Equals(folder)))
                        return false;

                    AntivirusConfig.Instance.AddOnDemandExcludedFolders(new[] { folder });
                    AntivirusConfig.SaveInstance();
                    OnDemandPathsChanged(folder, false, true);
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, Log.Error());
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Removes the file from the on-demand scanner whitelist, including both files and folders (from the folder case,
        ///     only if they exist)
        /// </summary>
        /// <returns><c>true</c> if the file is removed, <c>false</c> otherwise.</returns>
        /// <param name="path">Path.</param>
        /// <param name="isFile">If set to <c>true</c> is file.</param>
        public static bool RemoveFromOnDemandExclusions(string path, bool isFile)
        {
            try
            {
                lock (AV_CONFIG_MODIFY_LOCK)
                {
                    if (isFile)
                        AntivirusConfig.Instance.RemoveOnDemandExcludedFile(path);
                    else
                        AntivirusConfig.Instance.RemoveOnDemandExcludedFolder(path);

                    AntivirusConfig.SaveInstance();

                    OnDemandPathsChanged(path, isFile, false);
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, Log.Error());
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Get the list of file extension used to scan on demand.
        /// </summary>
        /// <param name="extType">
        ///     If not null, will return the related file extension list depends of the ScanExExtType. If null is
        ///     used, use the current user's choice of file extension selection
        /// </param>
        /// <returns>The on demand ending.</returns>
        public static string[] GetOnDemandFileExtensions(ScanFileExtensionSelection? extType = null)
        {
            if (extType is null)
                extType = GetOnDemandFileExtensionSelection();

            if (extType == ScanFileExtensionSelection.Smart)
                return GetOnDemandFileExtensionsSmart();
            if (extType == ScanFileExtensionSelection.Custom)
                return GetOnDemandFileExtensionsCustom();

            return null;
        }

        /// <summary>
        /// Gets the list of file extensions used in 'smart' file extension setting for on demand scanning.
        /// </summary>
        /// <returns>The related string array</returns>
        public static string[] GetOnDemandFileExtensionsSmart()
        {
            AntivirusConfig.ReloadInstance();
            return AntivirusConfig.Instance.GetOnDemandFileExtensionsSmart();
        }

        /// <summary>
        /// Gets the list of file extensions used in 'custom' file extension setting for on demand scanning
        /// </summary>
        /// <returns>The related string array.</returns>
        public static string[] GetOnDemandFileExtensionsCustom()
        {
            AntivirusConfig.ReloadInstance();
            return AntivirusConfig.Instance.GetOnDemandFileExtensionsCustom() ?? AntivirusConfig.Instance.GetOnDemandFileExtensionsSmart();
        }

        /// <summary>
        /// Set the on demand custom's file extension to the input.
        /// </summary>
        /// <param name="extensions">New value of custom file extensions.</param>
        /// <returns>
        /// <c>True</c> if the AV product file extensions are modified, <c>false</c> otherwise
        /// </returns>
        public static bool SetOnDemandFileExtensionsCustom(string[] extensions)
        {
            try
            {
                lock (AV_CONFIG_MODIFY_LOCK)
                {
                    AntivirusConfig.Instance.SetOnDemandFileExtensionsCustom(extensions);
                    AntivirusConfig.SaveInstance();
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, Log.Error());
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Gets the on demand scanning option on our file extensions.
        /// </summary>
        /// <returns>The on demand file extension selection.</returns>
        public static ScanFileExtensionSelection GetOnDemandFileExtensionSelection()
        {
            // no need to reload instance here as Enum type not included in serialized file
            return AntivirusConfig.Instance.OnDemandFileExtensionSelection;
        }

        /// <summary>
        ///     Sets the on demand scanning option on our file extensions.
        /// </summary>
        /// <returns><c>true</c>, if our file extensions was set, <c>false</c> otherwise.</returns>
        public static bool SetOnDemandFileExtensionSelection(ScanFileExtensionSelection selection)
        {
            try
            {
                lock (AV_CONFIG_MODIFY_LOCK)
                {
                    AntivirusConfig.Instance.OnDemandFileExtensionSelection = selection;
                    AntivirusConfig.SaveInstance();
                    OnDemandFileExtensionSelectionChanged(selection);
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, Log.Error());
                return false;
            }

            return true;
        }

        #endregion

        #region Realtime Filter support

        /// <summary>
        ///     Returns a list of files that are universally excepted by realtime scanning of realtime files, through Utilities
        ///     Appsec.
        /// </summary>
        /// <returns>The list.</returns>
        public static ReadOnlyCollection<string> GetOnAccessExcludedPaths()
        {
            AntivirusConfig.ReloadInstance();
            return AntivirusConfig.Instance.OnAccessExcludedPaths;
        }

        public static List<string> GetOnAccessExcludedFiles(bool reloadFromDisk = true)
        {
            if (reloadFromDisk) 
                AntivirusConfig.ReloadInstance();

            return AntivirusConfig.Instance.GetOnAccessExcludedFiles();
        }

        public static List<string> GetOnAccessExcludedFolders(bool reloadFromDisk = true)
        {
            if (reloadFromDisk) 
                AntivirusConfig.ReloadInstance();

            return AntivirusConfig.Instance.GetOnAccessExcludedFolders();
        }

        /// <summary>
        ///     Determines whether this this path is safe. This could be the file path, a folder path or a partial folder path.
        ///     False doesn't always mean it's malicious.
        /// </summary>
        /// <returns><c>true</c> if this this path is whitelisted, <c>false</c> otherwise.</returns>
        /// <param name="path">Path.</param>
        /// <param name="checkCertificate">
        ///     Set to false if you don't want to do a digital certificate check (the online check
        ///     can sometimes take 40ms)
        /// </param>
        /// <param name="optionalExtraWhitelistedPaths">optionals extra paths, like email attachments path in quarantine</param>
        public static bool IsWhitelistedOnAccessPath(string path, bool checkCertificate = true, string[] optionalExtraWhitelistedPaths = null)
        {
            // first check the cache
            if (_excludedOnAcccessFileLookup.ContainsKey(path.ToLowerInvariant()))
            {
                Log.Info(EnvConst.SPAV, EnvConst.AddFilePath + path);
                return true;
            }

            // Now check the folders
            var lastSeparatorIndex = path.LastIndexOf(Path.DirectorySeparatorChar);
            if (lastSeparatorIndex > 0)
            {
                // don't include the filename in the comparison, which could legitimately be a 'sub-path'
                var longSafeDirName = path.Substring(0, lastSeparatorIndex + 1);

                // are we excluded?
                var allValidPaths = new List<string>();
                allValidPaths.AddRange(DefaultExcludedPaths);
                allValidPaths.AddRange(GetOnAccessExcludedFolders(false));

                if (optionalExtraWhitelistedPaths != null)
                    allValidPaths.AddRange(optionalExtraWhitelistedPaths);

                if (allValidPaths.Any(p => longSafeDirName.StartsWith($"{p}{Path.DirectorySeparatorChar}", StringComparison.OrdinalIgnoreCase)))
                {
                    Log.Info(EnvConst.SPAV, EnvConst.AddFolderPath + path);
                    return true;
                }
            }

            // If we don't yet know who this publisher is, check if it's digitally signed first
            if (checkCertificate && IsSafeCertificate(path))
                return true;

            return false;
        }

        /// <summary>
        /// Adds the file to onaccess whitelist. This checks for duplicates and returns false if it already exists in the list.
        /// </summary>
        /// <returns><c>true</c> if it has been added, <c>false</c> otherwise.</returns>
        /// <param name="file">Full path of the file to add</param>
        public static bool AddFileToOnAccessExclusions(string file)
        {
            try
            {
                lock (AV_CONFIG_MODIFY_LOCK)
                {
                    // try loading realtime exceptions, check for duplicates
                    if (AntivirusConfig.Instance.GetOnAccessExcludedFiles().Any(p => p.Equals(file)))
                        return false;

                    if (!IsNewOnAccessPathEntryValid(file, true))
                        return false;

                    if (OnAccessPathChangeRequested(file, true, true).FailedToUpdate)
                        return false;

                    AntivirusConfig.Instance.AddOnAccessExcludedFiles(new[] { file });
                    AntivirusConfig.SaveInstance();

                    UpdateOnAccessFileDictionaryCache();

                    Log.Info(EnvConst.SPAV, EnvConst.SuccessAddFile + file + EnvConst.ToWL);
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, Log.Error());
                return false;
            }

            return true;
        }

        private static void UpdateOnAccessFileDictionaryCache()
        {
            // repopulate file cache
            _excludedOnAcccessFileLookup.Clear();
            foreach (var fullPath in GetOnAccessExcludedFiles(false))
                _excludedOnAcccessFileLookup[fullPath.ToLowerInvariant()] = true;
        }

        private static bool IsNewOnAccessPathEntryValid(string path, bool isFile)
        {
            var entryBuilder = RealtimeExceptedPathsBuilder;
            var currentEntries = entryBuilder.CurrentEntries;

            currentEntries.Add(ExceptedEntry.AbsoluteEntry(path, isFile));

            try
            {
                entryBuilder.GenerateExceptedString(currentEntries);
                return true;
            }
            catch (Exception e)
            {
                // Can be a too many exceptions exception
                Log.Exception(e, Log.Error());
                return false;
            }
        }

        /// <summary>
        /// Adds the folder to onaccess whitelist
        /// </summary>
        /// <returns><c>true</c> if it has been added, <c>false</c> otherwise.</returns>
        /// <param name="folder">The folder path to add</param>
        public static bool AddFolderToOnAccessExclusions(string folder)
        {
            try
            {
                lock (AV_CONFIG_MODIFY_LOCK)
                {
                    // check duplicates
                    if (AntivirusConfig.Instance.GetOnAccessExcludedFolders().Any(p => p.Equals(folder)))
                        return false;

                    if (!IsNewOnAccessPathEntryValid(folder, false))
                        return false;

                    if (OnAccessPathChangeRequested(folder, false, true).FailedToUpdate)
                        return false;

                    AntivirusConfig.Instance.AddOnAccessExcludedFolders(new[] { folder });
                    AntivirusConfig.SaveInstance();
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, Log.Error());
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Removes the file from the onAccess whitelist, including both files and folders (from the folder case, only if
        ///     they exist)
        /// </summary>
        /// <returns><c>true</c> if the file is removed, <c>false</c> otherwise.</returns>
        /// <param name="path">Path.</param>
        /// <param name="isFile">If set to <c>true</c> is file.</param>
        public static bool RemoveFromOnAccessExclusions(string path, bool isFile)
        {
            try
            {
                lock (AV_CONFIG_MODIFY_LOCK)
                {
                    if (OnAccessPathChangeRequested(path, isFile, false).FailedToUpdate)
                        return false;

                    if (isFile)
                        AntivirusConfig.Instance.RemoveOnAccessExcludedFile(path);
                    else
                        AntivirusConfig.Instance.RemoveOnAccessExcludedFolder(path);

                    AntivirusConfig.SaveInstance();
                    if (isFile)
                        UpdateOnAccessFileDictionaryCache();

                    Log.Info(EnvConst.SPAV,
                        string.Format(EnvConst.RemovedFromWl, EnvConst.AboutFile, isFile, path));
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, Log.Error());
                return false;
            }

            return true;
        }

        #endregion

        #region OnAccess Process Exclusions

        /// <summary>
        /// Gets the list of excluded onaccess utilities processes.
        /// </summary>
        /// <returns>The excluded processes.</returns>
        public static List<string> GetOnAccessExcludedProcesses()
        {
            AntivirusConfig.ReloadInstance();
            return AntivirusConfig.Instance.GetOnAccessExcludedProcesses();
        }

        /// <summary>
        /// Adds the process to be excluded from onaccess scanning
        /// </summary>
        /// <returns><c>true</c> if it has been added, <c>false</c> otherwise.</returns>
        /// <param name="process">The process to add.</param>
        public static bool AddProcessToOnAccessExclusions(string process)
        {
            try
            {
                lock (AV_CONFIG_MODIFY_LOCK)
                {
                    // try loading realtime exceptions, check for duplicates
                    if (AntivirusConfig.Instance.GetOnAccessExcludedProcesses().Any(p => p.Equals(process)))
                        return false;

                    if (!IsNewOnAccessProcessEntryValid(process))
                        return false;

                    if (OnAccessProcessesChangeRequested(process, true).FailedToUpdate)
                        return false;

                    AntivirusConfig.Instance.AddOnAccessExcludedProcesses(new[] { process });
                    AntivirusConfig.SaveInstance();
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, Log.Error());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes the process from the onaccess excluded process list
        /// </summary>
        /// <returns><c>true</c> if the file is removed, <c>false</c> otherwise.</returns>
        /// <param name="process">the process to remove.</param>
        public static bool RemoveProcessOnAccessExclusions(string process)
        {
            try
            {
                lock (AV_CONFIG_MODIFY_LOCK)
                {
                    if (OnAccessProcessesChangeRequested(process, false).FailedToUpdate)
                        return false;

                    AntivirusConfig.Instance.RemoveOnAccessExcludedProcess(process);
                    AntivirusConfig.SaveInstance();
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, Log.Error());
                return false;
            }

            return true;
        }

        private static bool IsNewOnAccessProcessEntryValid(string process)
        {
            var entryBuilder = RealtimeExceptedProcessBuilder;
            var currentEntries = entryBuilder.CurrentEntries;

            currentEntries.Add(ExceptedEntry.ProcessEntry(process, true));

            try
            {
                entryBuilder.GenerateExceptedString(currentEntries);
                return true;
            }
            catch (Exception e)
            {
                // Can be a too many exceptions exception
                Log.Exception(e, Log.Error());
                return false;
            }
        }

        #endregion

        #region OnAccess file extentions

        /// <summary>
        ///     Get the list of file extension used to scan on access.
        /// </summary>
        /// <param name="extType">
        ///     The file extension selection whose related file extension list is returned
        /// </param>
        /// <returns>The on access file extension list.</returns>
        public static string[] GetOnAccessFileExtensions(ScanFileExtensionSelection extType)
        {
            if (extType == ScanFileExtensionSelection.Smart)
                return GetOnAccessFileExtensionsSmart();
            if (extType == ScanFileExtensionSelection.Custom)
                return GetOnAccessFileExtensionsCustom();

            return null;
        }

        /// <summary>
        ///     Gets the list of file extensions used in 'smart' file extension setting for onaccess scanning.
        /// </summary>
        /// <returns>The related string array</returns>
        public static string[] GetOnAccessFileExtensionsSmart()
        {
            AntivirusConfig.ReloadInstance();
            return AntivirusConfig.Instance.GetOnAccessFileExtensionsSmart();
        }

        /// <summary>
        ///     Gets the list of file extensions used in 'custom' file extension setting for onaccess scanning
        /// </summary>
        /// <returns>The related string array.</returns>
        public static string[] GetOnAccessFileExtensionsCustom()
        {
            AntivirusConfig.ReloadInstance();
            return AntivirusConfig.Instance.GetOnAccessFileExtensionsCustom() ?? AntivirusConfig.Instance.GetOnAccessFileExtensionsSmart();
        }

        /// <summary>
        /// Set custom's file extenssion.This callback is used to know which extensions to add or delete
        /// </summary>
        /// <param name="extensions">File extension of files that must be scanned when in custom mode in OnAccess</param>
        /// <param name="refreshScannerSelection">Whether we're updating the filter driver with this setting</param>
        /// <returns></returns>
        public static bool SetOnAccessFileExtensionsCustom(string[] extensions, bool refreshScannerSelection = false)
        {
            try
            {
                lock (AV_CONFIG_MODIFY_LOCK)
                {
                    var originalFileExts = AntivirusConfig.Instance.GetOnAccessFileExtensionsCustom();
                    
                    AntivirusConfig.Instance.SetOnAccessFileExtensionsCustom(extensions);
                    AntivirusConfig.SaveInstance();

                    // only really used from filter drive startup
                    if (refreshScannerSelection && OnAccessFileExtensionSelectionChanged(
                        AntivirusConfig.Instance.OnAccessFileExtensionSelection).FailedToUpdate)
                    {
                        AntivirusConfig.Instance.SetOnAccessFileExtensionsCustom(originalFileExts);
                        AntivirusConfig.SaveInstance();
                        
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, Log.Error());
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Gets the onaccess scanning option on file extensions
        /// </summary>
        /// <returns>The on access file extension selection.</returns>
        public static ScanFileExtensionSelection GetOnAccessFileExtensionSelection()
        {
            // no need to reload instance here as Enum type not included in serialized file
            return AntivirusConfig.Instance.OnAccessFileExtensionSelection;
        }

        /// <summary>
        /// Set onaccess scanning option on file extensions
        /// </summary>
        /// <returns><c>true</c>, if file extension was set, <c>false</c> otherwise.</returns>
        public static bool SetOnAccessFileExtensionSelection(ScanFileExtensionSelection selection)
        {
            try
            {
                lock (AV_CONFIG_MODIFY_LOCK)
                {
                    AntivirusConfig.Instance.OnAccessFileExtensionSelection = selection;
                    AntivirusConfig.SaveInstance();

                    if (OnAccessFileExtensionSelectionChanged(selection).FailedToUpdate)
                        return false;
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, Log.Error());
                return false;
            }

            return true;
        }

        #endregion

        #region Events

        //
        // Ondemand handling
        //
        private static void OnDemandPathsChanged(string path, bool isFile, bool isAddNotRemove)
        {
            // Nothing acts on this currently, the file is already updates.... This can be used by an exterior library
            // if one is implemented in the future though - incase someone else is using the API to modify the same exclusion xml file
            // which is, uh, a bit silly.
            DemandPathsChanged?.Invoke(null, new FilterPathsChangedEventArgs(GetOnDemandExcludedFiles()?.ToArray() ?? new string[0],
                GetOnDemandExcludedFolders()?.ToArray() ?? new string[0], path, isFile, isAddNotRemove));
        }

        //
        // Onaccess handling 
        //
        private static FilterPathsChangedEventArgs OnAccessPathChangeRequested(string path, bool isFile, bool isAddNotRemove)
        {
            Log.Info(EnvConst.SPAV, string.Format(EnvConst.PathChReq, EnvConst.ExceptPath, AppDomain.CurrentDomain.GetHashCode()));

            // These args can be used to update an exterior process during runtime, eg. filter driver.
            // If it fails then the problem occured in an exterior process and the relevant code should handle this case.
            var args = new FilterPathsChangedEventArgs(GetOnAccessExcludedFiles(false)?.ToArray() ?? new string[0],
                GetOnAccessExcludedFolders(false)?.ToArray() ?? new string[0], path, isFile, isAddNotRemove);

            AccessPathsChangeRequested?.Invoke(null, args);

            return args;
        }

        private static FilterProcessesChangedEventArgs OnAccessProcessesChangeRequested(string process, bool isAddNotRemove)
        {
            var args = new FilterProcessesChangedEventArgs(GetOnAccessExcludedProcesses()?.ToArray() ?? new string[0], process, isAddNotRemove);
            AccessProcessesChangeRequested?.Invoke(null, args);
            return args;
        }

        private static void OnDemandFileExtensionSelectionChanged(ScanFileExtensionSelection selection)
        {
            DemandFileExtensionSelectionChanged?.Invoke(null, new FilterFileExtensionSelectionChangedEventArgs(selection));
        }

        private static FilterFileExtensionSelectionChangedEventArgs OnAccessFileExtensionSelectionChanged(ScanFileExtensionSelection selection)
        {
            var args = new FilterFileExtensionSelectionChangedEventArgs(selection);
            AccessFileExtensionSelectionChanged?.Invoke(null, args);
            return args;
        }

        #endregion

        #region EventHandlers

        public abstract class FilterChangedEventArgs : EventArgs
        {
            public bool IsAddNotRemove { get; protected set; }

            public bool FailedToUpdate { get; set; }
        }

        public class FilterPathsChangedEventArgs : FilterChangedEventArgs
        {
            public string[] Files { get; }
            public string[] Folders { get; }
            public string Path { get; }
            public bool PathIsFile { get; }

            public FilterPathsChangedEventArgs(string[] files, string[] folders, string path, bool isFile, bool isAddNotRemove)
            {
                Files = files;
                Folders = folders;
                Path = path;
                PathIsFile = isFile;
                IsAddNotRemove = isAddNotRemove;
            }
        }

        public class FilterProcessesChangedEventArgs : FilterChangedEventArgs
        {
            public string[] Processes { get; }
            public string Process { get; }

            public FilterProcessesChangedEventArgs(string[] processes, string process, bool isAddNotRemove)
            {
                Processes = processes;
                Process = process;
                IsAddNotRemove = isAddNotRemove;
            }
        }

        public class FilterFileExtensionSelectionChangedEventArgs : EventArgs
        {
            public ScanFileExtensionSelection Selection { get; }

            public bool FailedToUpdate { get; set; }

            public FilterFileExtensionSelectionChangedEventArgs(ScanFileExtensionSelection selection)
            {
                Selection = selection;
            }
        }

        #endregion
    }
}
