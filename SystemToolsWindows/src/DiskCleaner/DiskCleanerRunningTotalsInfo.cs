/*
 * Counts and byte totals for scanned, found, deleted and failed items, shared by every cleaner in
 * one manager run so they add up across cleaners.
 */
namespace SystemToolsWindows.DiskCleaner
{
    public class DiskCleanerRunningTotalsInfo
    {
        public long Scanned { get; set; }
        public long ScannedBytes { get; set; }

        public long Found { get; set; }
        public long FoundBytes { get; set; }

        public long Deleted { get; set; }
        public long DeletedBytes { get; set; }

        public long DeleteFailed { get; set; }
        public long DeleteFailedBytes { get; set; }
    }
}
