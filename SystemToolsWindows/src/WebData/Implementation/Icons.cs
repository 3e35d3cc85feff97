namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// Names of the icons the GUI shows for browsers and data categories.
    /// </summary>
    public static class Icons
    {
        public const string Chrome = "Chrome";
        public const string Firefox = "Firefox";
        public const string InternetExplorer = "InternetExplorer";
        public const string Opera = "Opera";
        public const string Safari = "Safari";
        public const string Edge = "Edge";
        public const string History = "History";
        public const string Cookie = "Cookie";
        public const string Cache = "Cache";
        public const string Download = "Download";
        public const string Login = "Login";
    }
}
