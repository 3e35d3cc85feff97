using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GetText;
using Utilizr.Logging;
using Utilizr.Windows;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// One browser's data for one user: what it counts (history, cookies, cache, logins, downloads), how it clears
    /// them, and the shared file, SQLite, process and shell-folder helpers the browsers use.
    /// </summary>
    public abstract class AbstractWebData
    {
        private const string ShellFoldersKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";

        protected readonly string _userSID;

        protected AbstractWebData(string userSID)
        {
            _userSID = userSID;
        }

        public string LogCat => GetType().Name;

        public ITranslatable FriendlyName => WebBrowser.ToFriendlyName();

        public abstract string ProcessName { get; }
        public abstract Browser WebBrowser { get; }
        public abstract CookieStorage CookieStorage { get; }
        public abstract bool HasExtendedSupport { get; }
        protected abstract string UserChoiceRegistryValue { get; }

        public List<HistoryInfo> History { get; protected set; }
        public List<CookieInfo> Cookies { get; protected set; }
        public List<string> CachedItems { get; protected set; }
        public List<string> DownloadedItems { get; protected set; }
        public List<WebsiteLoginInfo> Logins { get; protected set; }
        public List<Extension> InstalledExtensions { get; protected set; }

        public long? HistoryCount => History?.Count;
        public long? CookieCount => Cookies?.Count;
        public long? CachedItemsCount => CachedItems?.Count;
        public long? DownloadedItemsCount => DownloadedItems?.Count;
        public long? LoginCount => Logins?.Count;
        public long TotalItemCount => (HistoryCount ?? 0) + (CookieCount ?? 0) + (CachedItemsCount ?? 0) + (DownloadedItemsCount ?? 0) + (LoginCount ?? 0);

        public ProcessTerminationSetting ProcessTerminateRequested { get; set; }
        public bool IsCurrentlyRunning => Processes().Any();

        public abstract bool IsInstalled();
        public abstract void TryGetHistory();
        public abstract void TryGetCookies();
        public abstract void TryGetCachedItems();
        public abstract void TryGetDownloadedItems();
        public abstract void TryGetLogons();
        public abstract void ClearHistory();
        public abstract void ClearCookies();
        public abstract void ClearCachedItems();
        public abstract void ClearDownloadedItems();
        public abstract void ClearLogons();
        public abstract int RemoveCookie(CookieInfo cookie);
        public abstract string GetOriginalDownloadUrl(string downloadedFile);
        public abstract void InstallExtensionLegit(string extensionID);

        /// <summary>
        /// Reads what a browser knows of its installed extensions; a browser without such data has nothing to read.
        /// </summary>
        public virtual void TryGetCached3rdPartyExtendedData()
        {
        }

        public virtual void TryGetExtendedData()
        {
        }

        /// <summary>
        /// Looks the extension up among InstalledExtensions (read first when not read yet); null when the browser
        /// gives no extension data.
        /// </summary>
        public virtual bool? HasExtensionInstalledByName(string extensionName, out bool? isEnabled) => HasExtension(e => string.Equals(e.Name, extensionName, StringComparison.OrdinalIgnoreCase), out isEnabled);

        public virtual bool? HasExtensionInstalledByID(string extensionID, out bool? isEnabled) => HasExtension(e => string.Equals(e.ID, extensionID, StringComparison.OrdinalIgnoreCase), out isEnabled);

        private bool? HasExtension(Func<Extension, bool> match, out bool? isEnabled)
        {
            if (InstalledExtensions == null)
                TryGetCached3rdPartyExtendedData();
            var extension = InstalledExtensions?.FirstOrDefault(match);
            isEnabled = extension?.Enabled;
            return InstalledExtensions == null ? (bool?)null : extension != null;
        }

        /// <summary>
        /// The counts are read from the lists each time, so no count is held that could go stale.
        /// </summary>
        public void InvalidateCounts()
        {
        }

        /// <summary>
        /// Asks every process of the browser to close, then kills those still running after the timeout.
        /// </summary>
        public void TerminateProcess(int timeoutMs)
        {
            foreach (var process in Processes())
            {
                try
                {
                    if (!process.CloseMainWindow() || !process.WaitForExit(timeoutMs))
                        process.Kill();
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                }
            }
        }

        public void Open() => Process.Start(ProcessName);

        public void Open(string url) => Process.Start(ProcessName, url);

        /// <summary>
        /// Whether the user's choice of program for web links (the http UserChoice ProgId) is this browser's
        /// (UserChoiceRegistryValue begins it); null when no choice is recorded.
        /// </summary>
        public bool? IsDefaultBrowser()
        {
            using (var key = RegistryHelper.GetKeyFromPath(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice", _userSID))
            {
                var progId = key?.GetValue("ProgId") as string;
                return progId == null ? (bool?)null : progId.StartsWith(UserChoiceRegistryValue, StringComparison.OrdinalIgnoreCase);
            }
        }

        private Process[] Processes() => Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ProcessName));

        /// <summary>
        /// A folder of the user's Explorer "Shell Folders" (e.g. "Local AppData", "AppData"; "Common AppData" is the
        /// machine's); the current account's folder when the value is missing.
        /// </summary>
        protected string GetExplorerShellFolder(string valueName)
        {
            var common = valueName == "Common AppData";
            using (var key = RegistryHelper.GetKeyFromPath((common ? @"HKEY_LOCAL_MACHINE\" : @"HKEY_CURRENT_USER\") + ShellFoldersKey, _userSID))
            {
                return key?.GetValue(valueName) as string ?? Environment.GetFolderPath(common ? Environment.SpecialFolder.CommonApplicationData
                    : valueName == "AppData" ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.LocalApplicationData);
            }
        }

        protected string GetExplorerShellFolder(ShellFolder folder)
        {
            return GetExplorerShellFolder(folder == ShellFolder.RoamingAppData ? "AppData" : folder == ShellFolder.LocalAppData ? "Local AppData" : "Common AppData");
        }

        /// <summary>
        /// The profile folders of a Chromium user data folder: Default and "Profile N". Throws when the folder is
        /// missing, so callers fall back to Default.
        /// </summary>
        protected List<string> SetupChromiumUserProfilePaths(string userDataPath)
        {
            return Directory.GetDirectories(userDataPath)
                            .Where(d => Path.GetFileName(d) == "Default" || Path.GetFileName(d).StartsWith("Profile "))
                            .ToList();
        }

        /// <summary>
        /// Each row of the columns, joined by ", ". The option is a WHERE clause narrowing the rows, or else only
        /// names the read in the log. A missing or unreadable database gives no rows.
        /// </summary>
        protected List<string> GetColumnEntriesInSQLite3Table(string sqliteFile, string table, string[] columns, string option = null)
        {
            var entries = new List<string>();
            var where = option != null && option.TrimStart().StartsWith("where", StringComparison.OrdinalIgnoreCase) ? " " + option : string.Empty;
            try
            {
                ExecuteSQLite3(sqliteFile, connection =>
                {
                    using (var command = new SQLiteCommand("SELECT " + string.Join(", ", columns) + " FROM " + table + where, connection))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            entries.Add(string.Join(", ", columns.Select(c => reader[c]?.ToString())));
                    }
                }, true);
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, "{0}: {1} of {2}", option, table, sqliteFile);
            }
            return entries;
        }

        /// <summary>
        /// Runs the work on an open connection to the database; a missing database is left alone. Failures are thrown
        /// when asked, else logged.
        /// </summary>
        protected void ExecuteSQLite3(string sqliteFile, Action<SQLiteConnection> work, bool throwOnError)
        {
            if (!File.Exists(sqliteFile))
                return;
            try
            {
                using (var connection = new SQLiteConnection("Data Source=" + sqliteFile.Replace('\\', Path.DirectorySeparatorChar)))
                {
                    connection.Open();
                    work(connection);
                }
            }
            catch (Exception e) when (!throwOnError)
            {
                Log.Exception(LogCat, e, sqliteFile);
            }
        }

        /// <summary>
        /// The number of rows the statements changed.
        /// </summary>
        protected int ExecuteNonQuerySqlite3(string sqliteFile, string sql, bool throwOnError)
        {
            var rows = 0;
            ExecuteSQLite3(sqliteFile, connection =>
            {
                using (var command = new SQLiteCommand(sql, connection))
                    rows = command.ExecuteNonQuery();
            }, throwOnError);
            return rows;
        }

        /// <summary>
        /// Drops repeated entries: a cookie read from several profiles is one cookie here, as RemoveCookie deletes it
        /// from every profile.
        /// </summary>
        protected void RemoveSpecialCookiesFromList(List<CookieInfo> cookies)
        {
            var seen = new HashSet<CookieInfo>();
            cookies.RemoveAll(c => !seen.Add(c));
        }

        protected void RemoveCookieFromCollection(CookieInfo cookie)
        {
            Cookies?.Remove(cookie);
        }

        protected List<string> GetFilesWithSearchPattern(string directory, string searchPattern, bool recursive)
        {
            return Directory.GetFiles(directory, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).ToList();
        }

        /// <summary>
        /// A file that can't be deleted is logged and skipped.
        /// </summary>
        protected void DeleteFilesWithSearchPattern(string directory, string searchPattern, bool recursive)
        {
            foreach (var file in GetFilesWithSearchPattern(directory, searchPattern, recursive))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                }
            }
        }
    }
}
