using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;

namespace PWM
{
    /// <summary>
    /// Random passwords from a cryptographic source.
    /// </summary>
    public static class PwdGenerator
    {
        public const int DefaultLength = 16;
        public const int DefaultMinLower = 2;
        public const int DefaultMinUpper = 2;
        public const int DefaultMinPunctuation = 1;
        public const int DefaultMinNumeric = 2;
        public const int DefaultMaxPunctuation = 4;
        public const int DefaultMaxNumeric = 6;

        private const string Lower = "abcdefghijklmnopqrstuvwxyz";
        private const string Upper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string Punctuation = "!#$%&*+-.:;=?@_~";
        private const string Numeric = "0123456789";

        /// <summary>
        /// length characters: at least the minimum of each kind, at most the maximum of punctuation and of digits, the
        /// rest letters, in random order.
        /// </summary>
        public static SecureString NewPwd(int length, int minLower, int minUpper, int minPunctuation, int minNumeric, int maxPunctuation, int maxNumeric)
        {
            // With the defaults, the minimums take 2+2+1+2 = 7 of 16 characters. A minimum above
            // its maximum can never be met either.
            if (length < minLower + minUpper + minPunctuation + minNumeric || minPunctuation > maxPunctuation || minNumeric > maxNumeric)
                throw new ArgumentException("The password can't meet its minimums.");
            using (var random = RandomNumberGenerator.Create())
            {
                int Next(int count)
                {
                    var bytes = new byte[4];
                    // Draws at or above the largest multiple of count are redrawn, so every
                    // remainder is equally likely. For count 10, %10 is 5 and limit is 4294967290.
                    // count must be above zero.
                    uint value, limit = uint.MaxValue - uint.MaxValue % (uint)count;
                    do
                    {
                        random.GetBytes(bytes);
                        value = BitConverter.ToUInt32(bytes, 0);
                    } while (value >= limit);
                    return (int)(value % (uint)count);
                }

                var chars = new List<char>();
                // Keyed by the character sets themselves. Counts start at the minimums, so the
                // maximum checks below include them.
                var counts = new Dictionary<string, int> { [Lower] = minLower, [Upper] = minUpper, [Punctuation] = minPunctuation, [Numeric] = minNumeric };
                foreach (var kind in counts)
                    for (int i = 0; i < kind.Value; i++)
                        chars.Add(kind.Key[Next(kind.Key.Length)]);
                // Letters are always eligible. Punctuation and digits stay eligible only while
                // below their maximums.
                while (chars.Count < length)
                {
                    var kinds = new List<string> { Lower, Upper };
                    if (counts[Punctuation] < maxPunctuation)
                        kinds.Add(Punctuation);
                    if (counts[Numeric] < maxNumeric)
                        kinds.Add(Numeric);
                    var pick = kinds[Next(kinds.Count)];
                    counts[pick]++;
                    chars.Add(pick[Next(pick.Length)]);
                }
                var password = new SecureString();
                // Fisher–Yates shuffle that writes straight into the SecureString: emit a random
                // slot from 0..i, then move chars[i] into it.
                for (int i = chars.Count - 1; i >= 0; i--)
                {
                    int j = Next(i + 1);
                    password.AppendChar(chars[j]);
                    chars[j] = chars[i];
                }
                // Read-only so callers can't append to the generated password.
                password.MakeReadOnly();
                return password;
            }
        }
    }
}
