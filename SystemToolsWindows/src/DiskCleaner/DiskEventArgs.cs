/*
 * Event payloads the cleaners raise, each a snapshot of the counters at one item. The base type
 * holds totals for the raising cleaner and for all cleaners sharing one
 * DiskCleanerRunningTotalsInfo, the cleaner type, and a DiskItem built from the reported path,
 * size and represents count; the delete args add failed totals and a success flag. Data contract
 * attributes let the payloads be serialized, and protected setters leave filling them to the
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace SystemToolsWindows.DiskCleaner
{

    [Serializable]
    [DataContract]
    public abstract class DiskEventArgs : EventArgs
    {
        /// <summary>
        /// Summed over every cleaner sharing the same running totals object in a run.
        /// </summary>
        [DataMember]
        public long ItemCountTotalAllCleaners { get; protected set; }
        [DataMember]
        public long ItemByteCountTotalAllCleaners { get; protected set; }

        /// <summary>
        /// Counts for the raising cleaner alone, reset when it starts a new scan or clean.
        /// </summary>
        [DataMember]
        public long ItemCountTotalPerCleaner { get; protected set; }
        [DataMember]
        public long ItemByteCountTotalPerCleaner { get; protected set; }

        [DataMember]
        public DiskCleanerType CleanerType { get; protected set; }

        [DataMember]
        public DiskItem Item { get; protected set; }

        protected DiskEventArgs()
        {
            
        }
    }

    [Serializable]
    [DataContract]
    public class DiskItemScannedEventArgs : DiskEventArgs
    {
        public DiskItemScannedEventArgs(
            long scannedCountPerCleaner,
            long scannedByteCountPerCleaner,
            long scannedCountAllCleaners,
            long scannedByteCountAllCleaners,
            string filePath,
            long fileSize,
            DiskCleanerType cleanerType,
            long represents = 1)
        {
            // Values reflect the moment the args were built, which includes the reported item when
            // the caller counted it first.
            ItemCountTotalPerCleaner = scannedCountPerCleaner;
            ItemByteCountTotalPerCleaner = scannedByteCountPerCleaner;

            ItemCountTotalAllCleaners = scannedCountAllCleaners;
            ItemByteCountTotalAllCleaners = scannedByteCountAllCleaners;

            CleanerType = cleanerType;

            // A new DiskItem is made each time, with no tip text.
            Item = new DiskItem(
                filePath,
                fileSize,
                cleanerType,
                represents);
        }
    }

    [Serializable]
    [DataContract]
    public class DiskItemFoundEventArgs : DiskEventArgs
    {
        public DiskItemFoundEventArgs(
            long foundCountPerCleaner,
            long foundByteCountPerCleaner,
            long foundCountAllCleaners,
            long foundByteCountAllCleaners,
            string filePath,
            long fileSize,
            DiskCleanerType cleanerType,
            long represents = 1)
        {
            // Same mapping as the scanned args, but fed from the found counters.
            ItemCountTotalPerCleaner = foundCountPerCleaner;
            ItemByteCountTotalPerCleaner = foundByteCountPerCleaner;

            ItemCountTotalAllCleaners = foundCountAllCleaners;
            ItemByteCountTotalAllCleaners = foundByteCountAllCleaners;

            CleanerType = cleanerType;

            Item = new DiskItem(
                filePath,
                fileSize,
                cleanerType,
                represents);
        }
    }

    [Serializable]
    [DataContract]
    public class DiskItemDeletedEventArgs : DiskEventArgs
    {
        [DataMember]
        public long ItemCountFailedTotalAllCleanerTypes { get; protected set; }
        [DataMember]
        public long ItemByteCountFailedTotalAllCleanerTypes { get; protected set; }

        [DataMember]
        public long ItemCountFailedTotalPerCleanerType { get; protected set; }
        [DataMember]
        public long ItemByteCountFailedTotalPerCleanerType { get; protected set; }

        /// <summary>
        /// True when the item was deleted, false when deletion failed; in that case the failure
        /// totals already include it.
        /// </summary>
        [DataMember]
        public bool ItemDeleted { get; protected set; }

        public DiskItemDeletedEventArgs(
            long deletedCountPerCleaner, 
            long deletedByteCountPerCleaner,
            long deletedCountAllCleaners,
            long deletedByteCountAllCleaners,
            long failedCountPerCleaner,
            long failedByteCountPerCleaner,
            long failedCountAllCleaners,
            long failedByteCountAllCleaners, 
            bool itemDeleted,
            string filePath, 
            long fileSize,
            DiskCleanerType cleanerType,
            long represents = 1)
        {
            // Deleted totals go into the base properties and failed ones into this class's own, so
            // a listener reads both after each item.
            ItemCountTotalPerCleaner = deletedCountPerCleaner;
            ItemByteCountTotalPerCleaner = deletedByteCountPerCleaner;

            ItemCountTotalAllCleaners = deletedCountAllCleaners;
            ItemByteCountTotalAllCleaners = deletedByteCountAllCleaners;
            
            ItemCountFailedTotalPerCleanerType = failedCountPerCleaner;
            ItemByteCountFailedTotalPerCleanerType = failedByteCountPerCleaner;

            ItemCountFailedTotalAllCleanerTypes = failedCountAllCleaners;
            ItemByteCountFailedTotalAllCleanerTypes = failedByteCountAllCleaners;

            ItemDeleted = itemDeleted;

            CleanerType = cleanerType;

            Item = new DiskItem(
                filePath,
                fileSize,
                cleanerType,
                represents);
        }
    }
}
