namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// Where a browser keeps its cookies.
    /// </summary>
    public enum CookieStorage
    {
        SQLite,
        Folders,
        WinINET,
        LocalXml,
        PersitentXml,
    }
}
