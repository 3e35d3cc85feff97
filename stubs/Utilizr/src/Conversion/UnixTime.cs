// Stand-in for the maker's Unix-time conversions (Utilizr.Conversion).
using System;

namespace Utilizr.Conversion
{
    public static class UnixTime
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 UTC; kind says how to read a time whose Kind is Unspecified.
        /// </summary>
        public static int ToUnixTimestamp(this DateTime time, DateTimeKind kind)
        {
            if (time.Kind == DateTimeKind.Unspecified)
                time = DateTime.SpecifyKind(time, kind);
            return (int)(time.ToUniversalTime() - Epoch).TotalSeconds;
        }

        public static DateTime ToDateTime(this int timestamp, DateTimeKind kind)
        {
            var utc = Epoch.AddSeconds(timestamp);
            return kind == DateTimeKind.Local ? utc.ToLocalTime() : utc;
        }
    }
}
