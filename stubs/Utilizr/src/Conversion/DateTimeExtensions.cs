// Stand-in for Utilizr.Conversion (the maker's conversion helpers): Unix timestamps in seconds.
using System;

namespace Utilizr.Conversion
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A value of unspecified kind is taken to be of <paramref name="kind"/>.
        /// </summary>
        public static int ToUnixTimestamp(this DateTime value, DateTimeKind kind = DateTimeKind.Utc)
        {
            if (value.Kind == DateTimeKind.Unspecified)
                value = DateTime.SpecifyKind(value, kind);
            return (int)(value.ToUniversalTime() - Epoch).TotalSeconds;
        }

        public static DateTime ToDateTime(this long timestamp, DateTimeKind kind = DateTimeKind.Utc)
        {
            var utc = Epoch.AddSeconds(timestamp);
            return kind == DateTimeKind.Local ? utc.ToLocalTime() : utc;
        }

        public static DateTime ToDateTime(this int timestamp, DateTimeKind kind) => ((long)timestamp).ToDateTime(kind);
    }
}
