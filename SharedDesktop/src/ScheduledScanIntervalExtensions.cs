using GetText;

namespace SharedDesktop
{
    public static class ScheduledScanIntervalExtensions
    {
        /// <summary>
        /// How often the scheduled scan runs, as the user reads it.
        /// </summary>
        public static ITranslatable ToFriendlyString(this ScheduledScanInterval interval)
        {
            // Any value not listed here, including an out-of-range one, reads "Never".
            switch (interval)
            {
                case ScheduledScanInterval.Daily: return L._i("Daily");
                case ScheduledScanInterval.Weekly: return L._i("Weekly");
                case ScheduledScanInterval.BiWeekly: return L._i("Every two weeks");
                case ScheduledScanInterval.Monthly: return L._i("Monthly");
                default: return L._i("Never");
            }
        }
    }
}
