/*
 * Describes one file a cleaner reported: its path, size in bytes, the cleaner type that reported
 * it, an optional tip text and how many items it stands for, one by default.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SystemToolsWindows.DiskCleaner
{
    [Serializable]
    [DataContract]
    [DebuggerDisplay("CleanerType={" + nameof(CleanerType) + "}, FilePath={" + nameof(FilePath) + "}")]
    public class DiskItem
    {
        [DataMember]
        public long Bytes { get; private set; }

        [DataMember]
        public string FilePath { get; private set; }

        [DataMember]
        public DiskCleanerType CleanerType { get; private set; }

        [DataMember]
        public string TipText { get; private set; }

        /// <summary>
        /// The only property settable after construction.
        /// </summary>
        [DataMember]
        public long Represents { get; set; }

        public DiskItem(string filePath, long bytes, DiskCleanerType cleanerType, long represents = 1, string tipText = null)
        {
            FilePath = filePath;
            Bytes = bytes;
            CleanerType = cleanerType;
            Represents = represents;
            TipText = tipText;

        }
    }
}
