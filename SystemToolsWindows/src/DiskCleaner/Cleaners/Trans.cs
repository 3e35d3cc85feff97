namespace SystemToolsWindows.DiskCleaner.Cleaners
{
    /// <summary>
    /// Gettext-style lookup of the cleaners' log texts by context and message id. No catalogue ships, so the text of
    /// an id is the id itself, as gettext gives when it has no translation.
    /// </summary>
    internal static class Trans
    {
        public static string _p(string context, string messageId) => messageId;
    }
}
