namespace GUI.Win
{
    /// <summary>
    /// Translation keys of the smart scan's junk and duplicates results, and the analytics events they send.
    /// </summary>
    public static class S
    {
        /// <summary>
        /// {0} takes the count; P.String_MQueryHuman holds the plural form.
        /// </summary>
        public const string String_Duplicates = "{0} duplicate file";
        public const string String_Done = "Done";
        public const string String_Clean__d_ = "Clean";
        /// <summary>
        /// These values are analytics event names, not text shown to the user, so they stay out of
        /// translation.
        /// </summary>
        public const string String_Duplicates_Expanded = "SmartScanDuplicatesExpanded";
        public const string String_Duplicates_Manage = "SmartScanDuplicatesManage";
        public const string Duplicates_SmartScanIntro = "Duplicate files take up space on your computer.";
        public const string Duplicates_SmartScanNone = "No duplicate files were found.";
        /// <summary>
        /// {0} takes the amount of junk found.
        /// </summary>
        public const string String_JunkToRemove = "{0} of junk to remove";
        public const string String_RemoveJunk = "Remove junk";
        public const string String_Junk_Expanded = "SmartScanJunkExpanded";
        /// <summary>
        /// An analytics event name, like the other SmartScan values.
        /// </summary>
        public const string String_Junk_Clear = "SmartScanJunkClear";
        public const string Common_Category = "Category";
        public const string Common_Files = "Files";
        public const string Common_Space = "Space";
        public const string Common_CategoryHeaderRemove = "Remove";
        public const string JunkCleaner_Intro = "Junk files take up space and slow your computer down.";
        public const string JunkCleaner_NoOptions = "No junk files were found.";
    }

    /// <summary>
    /// Plural forms of the keys in S.
    /// </summary>
    public static class P
    {
        /// <summary>
        /// The plural of S.String_Duplicates; {0} takes the count.
        /// </summary>
        public const string String_MQueryHuman = "{0} duplicate files";
    }
}
