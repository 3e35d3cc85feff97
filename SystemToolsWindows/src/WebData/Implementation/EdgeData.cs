/*
 * Finds Microsoft Edge's per-profile data on disk for one Windows user and reads or erases it:
 * browsing history, downloads, cookies, saved logins, cache files and extension state. The
 * constructor resolves the profile folders once into _profiles. Every path property rebuilds its
 * list from those folders on each access, and falls back to the default profile folder if building
 * fails. The TryGet methods fill the base class's History, Cookies, CachedItems, DownloadedItems
 * and Logins lists by querying the profile SQLite databases or listing files. The Clear methods
 * act on those same databases or lists, so ClearCookies and ClearCachedItems need the matching
 * TryGet call to have run first.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Utilizr;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// Edge-specific AbstractWebData built for one user SID. The SID goes to the base class, and
    /// the profile list is built before any path property can be read.
    /// </summary>
    public class EdgeData : AbstractWebData
    {
        /// <summary>
        /// Absolute profile folder paths under the Edge user data folder. Only SetUserProfilePaths
        /// assigns it, and every per-profile path builder below reads it.
        /// </summary>
        private List<string> _profiles;
        public override string ProcessName => GlobalConstants.MicrosoftEdgeExecutable;
        public override Browser WebBrowser => Browser.Edge;
        /// <summary>
        /// The browser-wide cookie store is SQLite, but RemoveCookie also handles individual
        /// cookies whose own type is Folders.
        /// </summary>
        public override CookieStorage CookieStorage => CookieStorage.SQLite;
        protected override string UserChoiceRegistryValue => GlobalConstants.MicrosoftEdgeRegistryKeyPath;
        public override bool HasExtendedSupport => true;

        /// <summary>
        /// Paths to Default (Profile 1) History sqlite files
        /// </summary>
        protected List<string> HistorySQLiteFiles => GetEdgeUserHistoryPaths();

        /// <summary>
        /// Paths to Default (Profile 1) Cookies sqlite files
        /// </summary>
        protected List<string> CookieSQLiteFiles => GetEdgeUserCookiesPaths();

        /// <summary>
        /// Paths to Default (Profile 1) Cache_Data directories
        /// </summary>
        protected List<string> ChacheDataPaths => GetCacheDataPath();

        /// <summary>
        /// Paths to Default (Profile 1) login data files
        /// </summary>
        protected List<string> LoginDataPaths => GetLoginData();

        /// <summary>
        /// Paths to Default (Profile 1) GPU Cache directories
        /// </summary>
        protected List<string> GpuPaths => GetGPUPaths();

        /// <summary>
        /// Path to Default (Profile 1) Logons sqlite file
        /// </summary>
        protected string LogonsSQLiteFile => PathHelper.Combine(GetEdgeUserDataLocalPath(), GlobalConstants.MicrosoftEdgeEditorialProfileFolderName, new[] { GlobalConstants.MicrosoftEdgeLoginsDBFileName });

        public EdgeData(string userSID) : base(userSID)
        {
            // This has to run here because the path properties enumerate _profiles, which stays
            // null until this call.
            SetUserProfilePaths();
        }

        /// <summary>
        /// Set User profile Path values
        /// </summary>
        public void SetUserProfilePaths()
        {
            List<string> userProfilesList = new List<string>();
            string userDataLocalPath = GetEdgeUserDataLocalPath();

            try
            {
                // The base-class helper returns the profile folders for this user data path. If it
                // throws, the error is logged and the list holds just the default profile folder.
                userProfilesList = SetupChromiumUserProfilePaths(userDataLocalPath);
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, GlobalConstants.ErrorPathCheckLogMessage);
                userProfilesList.Add(PathHelper.Combine(GetEdgeUserDataLocalPath(), GlobalConstants.MicrosoftEdgeEditorialProfileFolderName));
            }

            _profiles = userProfilesList;
        }

        /// <summary>
        /// Each path builder below maps every profile folder, in order, to one item inside it, so
        /// two profiles give two entries. An exception part way keeps the entries already added and
        /// appends one default-profile location.
        /// </summary>
        private List<string> GetGPUPaths()
        {
            List<string> userProfilesGPUPathsList = new List<string>();

            try
            {
                foreach (string userProfile in _profiles)
                {
                    userProfilesGPUPathsList.Add(Path.Combine(userProfile, GlobalConstants.MicrosoftEdgeGPUFolderName));
                }
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, GlobalConstants.ErrorPathCheckLogMessage);
                // The GPU fallback joins a single combined relative path to the user data folder
                // instead of a profile-relative folder name.
                userProfilesGPUPathsList.Add(Path.Combine(GetEdgeUserDataLocalPath(), GlobalConstants.MicrosoftEdgeEditorialGPUPath));
            }
            return userProfilesGPUPathsList;
        }

        private List<string> GetCacheDataPath()
        {
            List<string> cacheDataList = new List<string>();
            try
            {
                foreach (string userProfile in _profiles)
                {
                    cacheDataList.Add(Path.Combine(userProfile, GlobalConstants.MicrosoftEdgeCacheDataFolderName));
                }
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, GlobalConstants.ErrorPathCheckLogMessage);
                cacheDataList.Add(Path.Combine(GetEdgeUserDataLocalPath(), GlobalConstants.MicrosoftEdgeEditorialCachePath));
            }
            return cacheDataList;
        }

        private List<string> GetEdgeUserCookiesPaths()
        {
            List<string> userProfilesCookiesList = new List<string>();
            try
            {
                foreach (string userProfile in _profiles)
                {
                    // Cookie databases sit in a subfolder of each profile, so two segments follow
                    // the profile folder here.
                    userProfilesCookiesList.Add(PathHelper.Combine(userProfile, GlobalConstants.MicrosoftEdgeEditorialCookieFolderName, GlobalConstants.MicrosoftEdgeCookieDBFileName));
                }
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, GlobalConstants.ErrorPathCheckLogMessage);
                userProfilesCookiesList.Add(PathHelper.Combine(GetEdgeUserDataLocalPath(), GlobalConstants.MicrosoftEdgeEditorialProfileFolderName, GlobalConstants.MicrosoftEdgeCookieDBFileName));
            }
            return userProfilesCookiesList;
        }

        private List<string> GetLoginData()
        {
            List<string> userProfilesLoginsList = new List<string>();
            try
            {
                foreach (string userProfile in _profiles)
                {
                    // The login database file sits directly inside each profile folder, as the
                    // history file does below.
                    userProfilesLoginsList.Add(PathHelper.Combine(userProfile, GlobalConstants.MicrosoftEdgeLoginsDBFileName));
                }
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, GlobalConstants.ErrorPathCheckLogMessage);
                userProfilesLoginsList.Add(PathHelper.Combine(GetEdgeUserDataLocalPath(), GlobalConstants.MicrosoftEdgeEditorialProfileFolderName, GlobalConstants.MicrosoftEdgeLoginsDBFileName));
            }

            return userProfilesLoginsList;
        }

        private List<string> GetEdgeUserHistoryPaths()
        {
            List<string> userProfilesHistoryList = new List<string>();

            try
            {
                foreach (string userProfile in _profiles)
                {
                    userProfilesHistoryList.Add(PathHelper.Combine(userProfile, GlobalConstants.MicrosoftEdgeHistoryDBFileName));
                }
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, GlobalConstants.ErrorPathCheckLogMessage);
                userProfilesHistoryList.Add(PathHelper.Combine(GetEdgeUserDataLocalPath(), GlobalConstants.MicrosoftEdgeEditorialProfileFolderName, GlobalConstants.MicrosoftEdgeHistoryDBFileName));
            }

            return userProfilesHistoryList;
        }

        /// <summary>
        /// Every Edge path starts here. The base class's shell-folder lookup for the given registry
        /// value is joined with the relative Edge user data path, and this is recomputed on each
        /// call.
        /// </summary>
        private string GetEdgeUserDataLocalPath() => Path.Combine(GetExplorerShellFolder(GlobalConstants.WindowsRegistryFileExplorerShellFolder), GlobalConstants.MicrosoftEdgeResourceUserDataFolderPath);

        /// <summary>
        /// Detects where Edge is installed on PC
        /// </summary>
        /// <returns>Edge installed</returns>
        public override bool IsInstalled()
        {
            // The partial path is checked under Program Files first and, only on 64-bit Windows,
            // under Program Files (x86) too. Either directory existing counts as installed.
            string edgeFolderPartial = Path.Combine(GlobalConstants.MicrosoftEdgeRegistryValue, GlobalConstants.MicrosoftEdgeResourcePath);

            if (Directory.Exists(Path.Combine(KnownFolders.GetProgramFiles(), edgeFolderPartial)))
            {

                return true;
            }
            else if (Platform.Is64BitOS && Directory.Exists(Path.Combine(KnownFolders.GetProgramFilesx86(), edgeFolderPartial)))
            {
                return true;
            }

            return false;
        }

        public override void TryGetHistory()
        {
            History = new List<HistoryInfo>();
            // Reading HistorySQLiteFiles rebuilds the path list. Results from each profile's
            // database are appended to one shared list in profile order.
            foreach (string sqlFile in HistorySQLiteFiles)
            {
                List<string> sqlData = GetColumnEntriesInSQLite3Table(sqlFile, GlobalConstants.MicrosoftEdgeSQLTableUrls, new string[] { GlobalConstants.MicrosoftEdgeSQLColumnURL, GlobalConstants.MicrosoftEdgeSQLColumnVisitCount }, GlobalConstants.MicrosoftEdgeSQLColumnLastVisitTime);
                History.AddRange(HistoryInfo.FromSqlString(sqlData));
            }
        }

        public override void TryGetCookies()
        {
            // Cookies from all profile databases are gathered first, then
            // RemoveSpecialCookiesFromList filters the combined list once.
            Cookies = new List<CookieInfo>();
            foreach (string sqlFile in CookieSQLiteFiles)
            {
                List<string> sqlData = GetColumnEntriesInSQLite3Table(sqlFile, GlobalConstants.MicrosoftEdgeSQLTableCookies, new string[] { GlobalConstants.MicrosoftEdgeSQLColumnHostKey, GlobalConstants.MicrosoftEdgeSQLColumnName, GlobalConstants.MicrosoftEdgeSQLColumnLastAccessUtc }, GlobalConstants.ErrorPathCheckLogMessage);
                Cookies.AddRange(CookieInfo.FromSqlString(WebBrowser, PathHelper.Combine(GetEdgeUserDataLocalPath(), GlobalConstants.MicrosoftEdgeEditorialProfileFolderName, GlobalConstants.MicrosoftEdgeCookieDBFileName), sqlData));
            }

            RemoveSpecialCookiesFromList(Cookies);

        }

        public override void TryGetCachedItems()
        {
            // Only files directly inside each cache folder are listed; subfolders are not entered.
            // An exception from any folder, such as a missing Cache_Data folder, ends the
            // collection but keeps the files already added.
            CachedItems = new List<string>();
            try
            {
                // grab data out of Cache_Data
                foreach (string cachePath in ChacheDataPaths)
                {
                    foreach (string cachedFile in Directory.EnumerateFiles(cachePath))
                    {
                        CachedItems.Add(cachedFile);
                    }
                }

                // grab data out of GPU_Cache
                foreach (string gpuPath in GpuPaths)
                {
                    // GPU folders are checked for existence before listing. A missing one is
                    // logged at info level and the method returns at that point instead of
                    // throwing.
                    if (!Directory.Exists(gpuPath))
                    {
                        Log.Info(LogCat, GlobalConstants.MicrosoftEdgeLoggerGoogleCacheMissingPart + gpuPath + GlobalConstants.MicrosoftEdgeLoggerCacheMissing);
                        return;
                    }

                    foreach (string cachedFile in Directory.EnumerateFiles(gpuPath))
                    {
                        CachedItems.Add(cachedFile);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, GlobalConstants.ErrorPathCheckLogMessage);
            }
        }

        public override void TryGetDownloadedItems()
        {
            DownloadedItems = new List<string>();
            foreach (string sqlFile in HistorySQLiteFiles)
            {
                // Downloads come from the same per-profile history database, using only the target
                // path column, so each entry is a local file path string.
                List<string> sqlData = GetColumnEntriesInSQLite3Table(sqlFile, GlobalConstants.MicrosoftEdgeSQLTableDownloads, new string[] { GlobalConstants.MicrosoftEdgeSQLColumnTargetPath }, GlobalConstants.ErrorPathCheckLogMessage);
                DownloadedItems.AddRange(sqlData);
            }
        }

        public override void TryGetLogons()
        {
            Logins = new List<WebsiteLoginInfo>();
            foreach (string sqlFile in LoginDataPaths)
            {
                // Only the origin URL and username columns are requested from each profile's login
                // database, and they become WebsiteLoginInfo objects.
                List<string> sqlData = GetColumnEntriesInSQLite3Table(sqlFile, GlobalConstants.MicrosoftEdgeSQLTableLogins, new string[] { GlobalConstants.MicrosoftEdgeSQLColumnOriginURL, GlobalConstants.MicrosoftEdgeSQLColumnUsernameValue }, string.Empty);
                Logins.AddRange(WebsiteLoginInfo.FromSqlString(sqlData));
            }
        }

        public override void ClearHistory()
        {
            string deleteCommand = GlobalConstants.MicrosoftEdgeSQLDeleteHistory;

            // The same delete statement runs against each profile's history database. The first
            // failure is logged and ends this loop, but the web storage cleanup below still runs.
            foreach (string dataSource in HistorySQLiteFiles)
            {
                try
                {
                    ExecuteNonQuerySqlite3(dataSource, deleteCommand, true);
                }
                catch
                {
                    Log.Error(GlobalConstants.MicrosoftEdgeSQLDataBaseClearFailed);
                    break;
                }
            }

            // Web storage is cleared only in the default profile folder, and only its top-level
            // files. A blank or missing path skips this step, and a file that cannot be deleted is
            // logged and skipped.
            string path = PathHelper.Combine(GetEdgeUserDataLocalPath(), GlobalConstants.MicrosoftEdgeEditorialProfileFolderName, GlobalConstants.MicrosoftEdgeWebStoragePath);
            if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            {
                return;
            }

            foreach (string fullFileName in Directory.EnumerateFiles(path))
            {
                try
                {
                    File.Delete(fullFileName);
                }
                catch
                {
                    Log.Warning(GlobalConstants.WebDataLogerFailedWebStoragePathClear + fullFileName);
                }
            }
        }

        public override void ClearCookies()
        {
            // clear all cookies
            for (int i = Cookies.Count - 1; i >= 0; i--)
            {
                // The loop runs from the last index down, so if RemoveCookie takes an entry out of
                // Cookies, the entries still to visit keep their indexes. Cookies must already
                // have been filled by TryGetCookies.
                RemoveCookie(Cookies[i]);
            }
        }

        public override void ClearCachedItems()
        {
            // Deletes exactly the files gathered by the last TryGetCachedItems call. Each failed
            // delete is logged and the rest still go ahead, and the list itself is not emptied.
            foreach (string currentFile in CachedItems)
            {
                try
                {
                    File.Delete(currentFile);
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e, GlobalConstants.ErrorPathCheckLogMessage);
                }
            }
        }

        public override void ClearDownloadedItems()
        {
            string deleteStatement = GlobalConstants.MicrosoftEdgeSQLDeleteDownloadHistory;

            // A failure here returns at once, so databases after the failing one are left
            // untouched.
            foreach (string datasource in HistorySQLiteFiles)
            {
                try
                {
                    ExecuteNonQuerySqlite3(datasource, deleteStatement, true);
                }
                catch
                {
                    Log.Error(GlobalConstants.MicrosoftEdgeSQLDownloadsClearFailed);
                    return;
                }
            }
        }

        public override void ClearLogons()
        {
            string deleteStatement = GlobalConstants.MicrosoftEdgeSQLDeleteLogins;

            // Saved logins follow the same pattern: one delete statement per profile login
            // database, stopping at the first database that throws.
            foreach (string datasource in LoginDataPaths)
            {
                try
                {
                    ExecuteNonQuerySqlite3(datasource, deleteStatement, true);
                }
                catch
                {
                    Log.Error(GlobalConstants.ErrorWriteToDataBase);
                    return;
                }
            }
        }

        public override int RemoveCookie(CookieInfo cookie)
        {
            // For SQLite cookies, the cookie builds a delete statement from the table and its host
            // key, name and last-access column names, and it runs against every profile database.
            // The row counts are summed, so one deleted row in the second of three databases
            // returns 1. The in-memory entry is removed only when some row was deleted.
            if (cookie.CookieType == CookieStorage.SQLite)
            {
                string deleteStatement = cookie.GenerateRemoveSql(GlobalConstants.MicrosoftEdgeSQLTableCookies, GlobalConstants.MicrosoftEdgeSQLColumnHostKey, GlobalConstants.MicrosoftEdgeSQLColumnName, GlobalConstants.MicrosoftEdgeSQLColumnLastAccessUtc);
                int rowsAffected = 0;
                foreach (string dataSource in CookieSQLiteFiles)
                {
                    rowsAffected += ExecuteNonQuerySqlite3(dataSource, deleteStatement, true);
                }

                if (rowsAffected != 0)
                {
                    RemoveCookieFromCollection(cookie);
                    return rowsAffected;
                }

                return 0;
            }
            else if (cookie.CookieType == CookieStorage.Folders)
            {
                // Folder-type cookies are removed from disk: a directory is deleted recursively, a
                // file with File.Delete. The method returns 1 once the attributes were read
                // without error, and any exception is logged, leading to the final return of 0.
                try
                {
                    FileAttributes attr = System.IO.File.GetAttributes(cookie.FilePath);
                    if ((attr & FileAttributes.Directory) > 0)
                    {
                        Directory.Delete(cookie.FilePath, true);
                        RemoveCookieFromCollection(cookie);
                    }
                    else if ((attr & FileAttributes.Normal) > 0)
                    {
                        System.IO.File.Delete(cookie.FilePath);
                        RemoveCookieFromCollection(cookie);
                    }
                    return 1;
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e, GlobalConstants.ErrorPathCheckLogMessage);
                }
            }
            return 0;
        }

        public override string GetOriginalDownloadUrl(string downloadedFile)
        {
            // Queries each profile's history database with the downloaded file path as a bound
            // parameter and keeps the URL column of the first returned row. The loop stops at the
            // first database giving a non-empty URL, and an empty string means nothing matched.
            string response = string.Empty;
            foreach (string dataSource in HistorySQLiteFiles)
            {
                ExecuteSQLite3(dataSource, connection => {
                    using (SQLiteCommand command = new SQLiteCommand(connection))
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = GlobalConstants.MicrosoftEdgeSQLDownloadedFileGetURL;
                        command.Parameters.Add(new SQLiteParameter(GlobalConstants.CommonSQLParameterName, downloadedFile));

                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                response = reader[GlobalConstants.MicrosoftEdgeSQLColumnURL].ToString();
                            }
                        }
                    }
                }, true);

                if (!response.IsNullOrEmpty())
                {
                    break;
                }
            }
            return response;
        }

        /// <summary>
        /// Checks if extension is installed in Edge by searching for extension's name
        /// </summary>
        /// <param name="extensionName">The name of the extension. Extension must show up as "Add-on Updates" inside the Edge extensions dashboard when in developer mode</param>
        /// <param name="isEnabled">if not null it is then extension installed</param>
        /// <returns>true extension is installed, false extension is not installed, null we do not know if it is installed or not</returns>
        public override bool? HasExtensionInstalledByName(string extensionName, out bool? isEnabled)
        {
            isEnabled = null;
            try
            {
                JObject settings = GetSettingsRootFromJsonFile();
                if (settings == null)
                {
                    return null;
                }

                // Returns null if the settings object is missing or anything throws outside the
                // state read. For each extension entry, the name property is found among its
                // children, then an inner property whose first value is compared
                // case-insensitively with extensionName.
                foreach (JToken jToken in settings.Children())
                {
                    var properties = jToken.Values();

                    JToken name = properties.FirstOrDefault(p => GlobalConstants.MicrosoftEdgeNamePath.Equals((p as JProperty)?.Name, StringComparison.OrdinalIgnoreCase));
                    if (name != null)
                    {
                        JToken key = name.Values().FirstOrDefault(p => GlobalConstants.MicrosoftEdgeVariableNamePath.Equals((p as JProperty)?.Name, StringComparison.OrdinalIgnoreCase));

                        if (key != null)
                        {
                            if (key.Values().First()?.Value<string>().Equals(extensionName, StringComparison.OrdinalIgnoreCase) == true)
                            {
                                try
                                {
                                    JToken state = properties.FirstOrDefault(p => GlobalConstants.MicrosoftEdgeStatePath.Equals((p as JProperty)?.Name, StringComparison.OrdinalIgnoreCase));
                                    if (state != null)
                                    {
                                        var v = state.Values()?.First()?.Value<int>();
                                        // isEnabled becomes false for either disabled-state value
                                        // and true for any other. Only the non-Chrome disabled
                                        // value also reports the extension as not installed, so an
                                        // entry in the ordinary disabled state returns true with
                                        // isEnabled false.
                                        isEnabled = v != GlobalConstants.MicrosoftEdgeExtensionDisabledState && v != GlobalConstants.MicrosoftEdgeNonChromeExtensionDisabledState;
                                        if (v == GlobalConstants.MicrosoftEdgeNonChromeExtensionDisabledState)
                                        {
                                            return false;
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.Exception(LogCat, e, GlobalConstants.MicrosoftEdgeLoggerCouldNotGetExtensionState, extensionName);
                                }

                                // A match returns true even if the state is absent or could not be
                                // read, and in that case isEnabled stays null.
                                return true;
                            }
                        }
                    }
                }

                // The settings were read but no entry carried the requested name.
                return false;
            }
            catch(Exception e)
            {
                Log.Exception(LogCat, e, GlobalConstants.ErrorPathCheckLogMessage);
            }

            return null;
        }

        /// <summary>
        /// Checks if extension is installed in Edge by searching for extension's id
        /// </summary>
        /// <param name="extensionID">The extension id</param>
        /// <param name="isEnabled">if not null it is then extension installed</param>
        /// <returns>true extension is installed, false extension is not installed, null we do not know if it is installed or not</returns>
        public override bool? HasExtensionInstalledByID(string extensionID, out bool? isEnabled)
        {
            isEnabled = null;
            try
            {
                JObject settings = GetSettingsRootFromJsonFile();
                if (settings == null)
                {
                    return null;
                }


                foreach (JToken jToken in settings.Children())
                {
                    string name = (jToken as JProperty)?.Name;

                    // Here the extension ID is the entry's own property name in the settings
                    // object, compared case-insensitively, so no lookup inside the entry is needed
                    // to find the match.
                    if (extensionID.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            JToken state = jToken.Values().FirstOrDefault(p => GlobalConstants.MicrosoftEdgeStatePath.Equals((p as JProperty)?.Name, StringComparison.OrdinalIgnoreCase));
                            if (state != null)
                            {
                                var v = state.Values()?.First()?.Value<int>();
                                // The state rules match the name lookup: either disabled value
                                // gives isEnabled false, and only the non-Chrome one returns
                                // false.
                                isEnabled = v != GlobalConstants.MicrosoftEdgeExtensionDisabledState && v != GlobalConstants.MicrosoftEdgeNonChromeExtensionDisabledState;
                                if (v == GlobalConstants.MicrosoftEdgeNonChromeExtensionDisabledState)
                                {
                                    return false;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Exception(LogCat, e, GlobalConstants.MicrosoftEdgeLoggerCouldNotGetExtensionState, extensionID);
                        }

                        return true;
                    }
                }
                return false;

            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, GlobalConstants.ErrorPathCheckLogMessage);
            }
            return null;
        }
        private JObject GetSettingsRootFromJsonFile()
        {
            // The log line below joins every entry of this array, so adding a file name here also
            // adds it to that message.
            string[] relativeFilePaths = new string[] { GlobalConstants.MicrosoftEdgeJSONSettingsFile };

            foreach (var path in relativeFilePaths)
            {
                // read preferences into a JSON object
                JObject o = JObject.Parse(File.ReadAllText(PathHelper.Combine(GetEdgeUserDataLocalPath(), GlobalConstants.MicrosoftEdgeEditorialProfileFolderName, path)));
                // The root property is looked up, then the meta property inside it. A missing root
                // makes the second indexer throw, and a missing or unreadable file throws from
                // File.ReadAllText, both reaching the caller's catch. A non-object value gives
                // null and falls through to the log line and the null return.
                JObject settings = o[GlobalConstants.ExtensionSearchRootProperty][GlobalConstants.ExtensionSearchMetaProperty] as JObject;

                if (settings != null)
                {
                    return settings;
                }
            }

            Log.Info(LogCat, GlobalConstants.ErrorNoExtensionSettingsFile + string.Join(GlobalConstants.MicrosoftEdgeLoggerMissingJSONFilesSeperator, relativeFilePaths));
            return null;
        }

        public override void InstallExtensionLegit(string extensionID)
        {
            // Appends the ID unchanged to the store base path constant and passes the result to
            // the inherited Open method.
            Open(GlobalConstants.MicrosoftEdgeAddonsGooglePath + extensionID);
        }
    }
}
