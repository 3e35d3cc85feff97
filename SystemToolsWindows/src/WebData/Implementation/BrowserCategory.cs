namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// The kinds of browser data that are counted and cleared. History, Cache, Downloads and Logins
    /// are the GUI's names for the same kinds.
    /// </summary>
    public enum BrowserCategory
    {
        HistoryEntries,
        Cookies,
        CachedItems,
        DownloadEntries,
        SavedLogins,
        History = HistoryEntries,
        Cache = CachedItems,
        Downloads = DownloadEntries,
        Logins = SavedLogins,
    }
}
