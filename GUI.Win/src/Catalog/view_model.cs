namespace GUI.Win
{
    /// <summary>
    /// Translation keys of the view models, grouped by page.
    /// </summary>
    public static class view_model
    {
        public static class startup_results
        {
            /// <summary>
            /// static readonly, not const, because a PluralKey is an object. {0} takes the count:
            /// "1 startup program", "3 startup programs".
            /// </summary>
            public static readonly PluralKey ExpanderHeaderText = new PluralKey("{0} startup program", "{0} startup programs");
            public const string StartupColumnHeader = "Startup program";
            public const string PublisherColumnHeader = "Publisher";
            public const string DisableColumnHeader = "Disable";
            /// <summary>
            /// A singular and plural pair kept as two plain keys, unlike ExpanderHeaderText.
            /// </summary>
            public const string StartupDataPoint = "Startup program";
            public const string StartupsDataPoint = "Startup programs";
            public const string NoResultsText = "No startup programs were found.";
            /// <summary>
            /// Shown as the info tip next to NoResultsText.
            /// </summary>
            public const string NoResultsTextInfoTip = "Startup programs start with your computer and slow its start down.";
        }

        public static class page_startup
        {
            public const string smart_scan_intro_text = "Fewer startup programs let your computer start faster.";
        }

        public static class tab_viewmodel
        {
            public const string done = "Done";
        }

        public static class core
        {
            public const string disable = "Disable";
        }

        public static class smart_scan
        {
            public const string optimizations_badge_test = "Optimizations";
        }

        /// <summary>
        /// A key with a singular and a plural form.
        /// </summary>
        public class PluralKey
        {
            private readonly string _singular;
            private readonly string _plural;

            public PluralKey(string singular, string plural)
            {
                _singular = singular;
                _plural = plural;
            }

            public string Singular() => _singular;

            public string Plural() => _plural;
        }
    }
}
