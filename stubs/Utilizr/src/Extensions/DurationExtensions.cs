// Stand-in for the maker's duration formatting (Utilizr.Extensions): a length of time in words ("1 hour 30 minutes").
using System.Collections.Generic;
using GetText;

namespace Utilizr.Extensions
{
    /// <summary>
    /// The largest unit a duration is told in; a longer time is told in more of it ("48 hours" with Hours).
    /// </summary>
    public enum MaxDurationUnit
    {
        Seconds,
        Minutes,
        Hours,
        Days
    }

    public static class DurationExtensions
    {
        public static string ToDurationFromMilliseconds(this long milliseconds, MaxDurationUnit maxUnit = MaxDurationUnit.Days)
        {
            long days = 0, hours = 0, minutes = 0, seconds = milliseconds / 1000;
            if (maxUnit >= MaxDurationUnit.Minutes) { minutes = seconds / 60; seconds %= 60; }
            if (maxUnit >= MaxDurationUnit.Hours) { hours = minutes / 60; minutes %= 60; }
            if (maxUnit >= MaxDurationUnit.Days) { days = hours / 24; hours %= 24; }
            var parts = new List<string>();
            if (days > 0) parts.Add(L._p("{0} day", "{0} days", days, days));
            if (hours > 0) parts.Add(L._p("{0} hour", "{0} hours", hours, hours));
            if (minutes > 0) parts.Add(L._p("{0} minute", "{0} minutes", minutes, minutes));
            if (seconds > 0 || parts.Count == 0) parts.Add(L._p("{0} second", "{0} seconds", seconds, seconds));
            return string.Join(" ", parts);
        }
    }
}
