namespace SystemToolsWindows.DiskCleaner.Cleaners
{
    /// <summary>
    /// Message ids of the recycle bin's location text, looked up through Trans.
    /// </summary>
    internal static class Messages
    {
        public const string ntcleaner_logging_msg = "ntcleaner_logging_msg";
        public const string recyclebin_64bit_logging_msg = "recyclebin_64bit_logging_msg";
    }
}
