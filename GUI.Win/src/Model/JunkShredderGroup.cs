using System.Collections.Generic;
using GetText;
using PropertyChanged;
using SystemToolsWindows.DiskCleaner;
using Utilizr.Conversion;

namespace GUI.Win.Model
{
    /// <summary>
    /// The junk cleaner's results for one cleaner type: the running totals the service reports while it scans and
    /// cleans, the files found, and whether the user keeps the group selected for cleaning.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class JunkShredderGroup
    {
        public DiskCleanerType Group { get; }

        public ITranslatable FriendlyName { get; }

        /// <summary>
        /// Every group starts selected; the results list lets the user leave it out of the clean.
        /// </summary>
        public bool WillBeCleaned { get; set; } = true;

        public long ScannedCount { get; set; }
        public long ScannedBytes { get; set; }
        public long FoundCount { get; set; }
        public long FoundBytes { get; set; }
        public long DeletedCount { get; set; }
        public long DeletedBytes { get; set; }
        public long DeleteFailedCount { get; set; }
        public long DeletedFailedBytes { get; set; }

        [DependsOn(nameof(FoundBytes))]
        public string FoundBytesString => FoundBytes.ToBytesString(2, false);

        public List<DiskItem> Files { get; set; } = new List<DiskItem>();

        public JunkShredderGroup(DiskCleanerType group, long foundCount, long foundBytes)
        {
            Group = group;
            FoundCount = foundCount;
            FoundBytes = foundBytes;
            FriendlyName = GetFriendlyName(group);
        }

        private static ITranslatable GetFriendlyName(DiskCleanerType group)
        {
            switch (group)
            {
                case DiskCleanerType.DOWNLOADS: return L._i("Downloads");
                case DiskCleanerType.TEMPORARY_FILES: return L._i("Temporary Files");
                case DiskCleanerType.RECYCLE_BIN: return L._i("Recycle Bin");
                case DiskCleanerType.THUMBNAILS: return L._i("Thumbnails");
                case DiskCleanerType.WINDOWS_CACHED_UPDATES: return L._i("Windows Update Cache");
                case DiskCleanerType.WINDOWS_ERROR_REPORTING_FILES: return L._i("Windows Error Reports");
                case DiskCleanerType.WINDOWS_LOGS: return L._i("Windows Logs");
                default: return group.ToString().WrapAsTranslatable();
            }
        }
    }
}
