namespace SystemToolsWindows.DiskCleaner
{
    /// <summary>
    /// The cleaner an item belongs to. None and RecycleBin are the GUI's names (None: no cleaner; RecycleBin is
    /// RECYCLE_BIN).
    /// </summary>
    public enum DiskCleanerType
    {
        None,
        DOWNLOADS,
        TEMPORARY_FILES,
        RECYCLE_BIN,
        THUMBNAILS,
        WINDOWS_CACHED_UPDATES,
        WINDOWS_ERROR_REPORTING_FILES,
        WINDOWS_LOGS,
        RecycleBin = RECYCLE_BIN,
    }
}
