namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// The browsers the cleaner knows.
    /// </summary>
    public enum Browser
    {
        Chrome,
        Firefox,
        InternetExplorer,
        Opera,
        Safari,
        Edge,
    }
}
