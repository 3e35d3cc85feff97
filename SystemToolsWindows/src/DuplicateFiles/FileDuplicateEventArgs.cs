/*
 * Carry running totals and the affected item from the duplicate manager to event handlers: a
 * shared base holds a count, a byte count and the item, and three subclasses fill them for
 * scanned, found and deleted items, adding the hash and group for finds and the failure totals and
 * outcome for deletions.
 */
using System;

namespace SystemToolsWindows.DuplicateFiles
{
    public class FileDuplicateEventArgs : EventArgs
    {
        /// <summary>
        /// Means files scanned, duplicates found or files deleted, depending on the subclass.
        /// </summary>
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

	public class FileDuplicateItemFoundEventArgs : FileDuplicateEventArgs
    {
		public IFileDuplicateGroup DuplicateGroup { get; protected set; }
		public string Hash { get; protected set; }
    
		public FileDuplicateItemFoundEventArgs(long foundCount, long foundByteCount, string hash, IFileDuplicateItem newItem, IFileDuplicateGroup duplicateGroup)
		{
			Total = foundCount;
			TotalBytes = foundByteCount;
			Hash = hash;
			Item = newItem;
			DuplicateGroup = duplicateGroup;
		}
	}

	public class FileDuplicateItemDeletedEventArgs : FileDuplicateEventArgs
	{
		public bool SuccessfullyDeleted { get; protected set; }
		/// <summary>
		/// Running count of failed deletions, reported alongside the successful Total.
		/// </summary>
		public long TotalFailed { get; protected set; }
		public long TotalBytesFailed { get; protected set; }

		public FileDuplicateItemDeletedEventArgs(long deletedCount, long deletedByteCount, long deletedCountFailed, long deletedByteCountFailed, IFileDuplicateItem deletedItem, bool successfullyDeleted)
		{
			Total = deletedCount;
			TotalBytes = deletedByteCount;
			TotalFailed = deletedCountFailed;
			TotalBytesFailed = deletedByteCountFailed;
			Item = deletedItem;
			SuccessfullyDeleted = successfullyDeleted;
		}
	}
}
