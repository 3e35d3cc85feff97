using System;
using System.Collections.Generic;
using System.Data.SQLite;
using GetText;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// One browser's data for one user: what it counts (history, cookies, cache, logins, downloads), how it clears
    /// them, and the shared file, SQLite, process and shell-folder helpers the browsers use.
    /// </summary>
    public abstract class AbstractWebData
    {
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
        public bool IsCurrentlyRunning => throw new NotImplementedException();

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

        public virtual bool? HasExtensionInstalledByName(string extensionName, out bool? isEnabled) => throw new NotImplementedException();

        public virtual bool? HasExtensionInstalledByID(string extensionID, out bool? isEnabled) => throw new NotImplementedException();

        public void InvalidateCounts() => throw new NotImplementedException();

        public void TerminateProcess(int timeoutMs) => throw new NotImplementedException();

        public void Open() => throw new NotImplementedException();

        public void Open(string url) => throw new NotImplementedException();

        protected string GetExplorerShellFolder(string valueName) => throw new NotImplementedException();

        protected string GetExplorerShellFolder(ShellFolder folder) => throw new NotImplementedException();

        protected List<string> SetupChromiumUserProfilePaths(string userDataPath) => throw new NotImplementedException();

        protected List<string> GetColumnEntriesInSQLite3Table(string sqliteFile, string table, string[] columns, string option = null) => throw new NotImplementedException();

        protected void ExecuteSQLite3(string sqliteFile, Action<SQLiteConnection> work, bool option) => throw new NotImplementedException();

        protected int ExecuteNonQuerySqlite3(string sqliteFile, string sql, bool option) => throw new NotImplementedException();

        protected void RemoveSpecialCookiesFromList(List<CookieInfo> cookies) => throw new NotImplementedException();

        protected void RemoveCookieFromCollection(CookieInfo cookie) => throw new NotImplementedException();

        protected List<string> GetFilesWithSearchPattern(string directory, string searchPattern, bool recursive) => throw new NotImplementedException();

        protected void DeleteFilesWithSearchPattern(string directory, string searchPattern, bool recursive) => throw new NotImplementedException();
    }
}
