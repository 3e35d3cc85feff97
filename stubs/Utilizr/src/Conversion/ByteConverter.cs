// Stand-in for Utilizr.Conversion.ByteConverter and the maker's number-to-text extensions: sizes and rates as people
// read them, and prices (Utilizr.Extensions, where their callers look for them).
using System;
using System.Globalization;
using System.Linq;

namespace Utilizr.Conversion
{
    public static class ByteConverter
    {
        private static readonly string[] ByteUnits = { "B", "KB", "MB", "GB", "TB", "PB" };
        private static readonly string[] BinaryUnits = { "B", "KiB", "MiB", "GiB", "TiB", "PiB" };
        private static readonly string[] BitRateUnits = { "bps", "Kbps", "Mbps", "Gbps", "Tbps" };

        /// <summary>
        /// The size in the largest unit of 1024 bytes that keeps it at 1 or more, e.g. 1536 as "1.5 KB"; binaryUnits
        /// names the units KiB, MiB ...
        /// </summary>
        public static string ToBytesString(this long bytes, int decimalPlaces = 2, bool binaryUnits = false)
        {
            return Scale(bytes, 1024, binaryUnits ? BinaryUnits : ByteUnits, decimalPlaces);
        }

        /// <summary>
        /// A rate in bits per second in the largest unit of 1000 that keeps it at 1 or more, e.g. "1.2 Mbps".
        /// </summary>
        public static string ToBandwidthString(this long bitsPerSecond, int decimalPlaces = 1)
        {
            return Scale(bitsPerSecond, 1000, BitRateUnits, decimalPlaces);
        }

        private static string Scale(long value, double step, string[] units, int decimalPlaces)
        {
            double scaled = Math.Abs(value);
            var unit = 0;
            while (scaled >= step && unit < units.Length - 1)
            {
                scaled /= step;
                unit++;
            }
            var text = (Math.Sign(value) * scaled).ToString(unit == 0 ? "0" : "0." + new string('#', Math.Max(0, decimalPlaces)), CultureInfo.CurrentCulture);
            return text + " " + units[unit];
        }
    }
}

namespace Utilizr.Extensions
{
    /// <summary>
    /// Prices as people read them.
    /// </summary>
    public static class CurrencyExtensions
    {
        /// <summary>
        /// The amount in the currency of that ISO code with the currency's symbol where a culture of this machine knows
        /// it (else after the code), with decimals places or the currency's usual; null without a currency.
        /// </summary>
        public static string ToCurrencyString(this double amount, string currency, int? decimals)
        {
            if (string.IsNullOrEmpty(currency))
                return null;
            var culture = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .FirstOrDefault(c => !c.IsNeutralCulture && SafeRegion(c)?.ISOCurrencySymbol == currency.ToUpperInvariant());
            if (culture == null)
                return amount.ToString("N" + (decimals ?? 2), CultureInfo.InvariantCulture) + " " + currency.ToUpperInvariant();
            var format = (NumberFormatInfo)culture.NumberFormat.Clone();
            if (decimals.HasValue)
                format.CurrencyDecimalDigits = decimals.Value;
            return amount.ToString("C", format);
        }

        private static RegionInfo SafeRegion(CultureInfo culture)
        {
            try
            {
                return new RegionInfo(culture.Name);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
