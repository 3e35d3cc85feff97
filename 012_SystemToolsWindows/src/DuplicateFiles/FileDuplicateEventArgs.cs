using System;

namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// Total and TotalBytes hold running totals at the time of the event, not values for Item
    /// alone.
    /// </summary>
    public class FileDuplicateEventArgs : EventArgs
    {
        public long Total { get; protected set; }
        public long TotalBytes { get; protected set; }
        public IFileDuplicateItem Item { get; protected set; }
    }

    public class FileDuplicateItemScannedEventArgs : FileDuplicateEventArgs
    {
        public FileDuplicateItemScannedEventArgs(long scannedCount, long scannedByteCount, IFileDuplicateItem scannedItem)
        {
            Total = scannedCount;
            TotalBytes = scannedByteCount;
            Item = scannedItem;
        }
    }
}
