namespace SystemToolsWindows
{
    /// <summary>
    /// Hidden string table: the disk cleaner's log categories and messages and the Downloads fallback path.
    /// Its data is not in the source, so the cache starts empty and the lookup gives a token made only from the slot
    /// number ("s&lt;slot&gt;"), cached like a decoded entry. A slot follows from the accessor's name: each letter counts
    /// A=0, a=1, B=2 ... z=51, and a two-letter name is first * 52 + second.
    /// </summary>
    internal static partial class Strings
    {
        private static readonly string[] cache = new string[526];

        private static string lookup(int slot) => cache[slot] = "s" + slot;

        public static string t() => cache[39] ?? lookup(39);
        public static string BW() => cache[148] ?? lookup(148);
        public static string Bw() => cache[149] ?? lookup(149);
        public static string BX() => cache[150] ?? lookup(150);
        public static string Bx() => cache[151] ?? lookup(151);
        public static string BY() => cache[152] ?? lookup(152);
        public static string cT() => cache[298] ?? lookup(298);
        public static string ex() => cache[515] ?? lookup(515);
        public static string eY() => cache[516] ?? lookup(516);
        public static string ey() => cache[517] ?? lookup(517);
        public static string eZ() => cache[518] ?? lookup(518);
        public static string ez() => cache[519] ?? lookup(519);
        public static string FA() => cache[520] ?? lookup(520);
        public static string Fa() => cache[521] ?? lookup(521);
        public static string FB() => cache[522] ?? lookup(522);
        public static string Fb() => cache[523] ?? lookup(523);
        public static string FC() => cache[524] ?? lookup(524);
        public static string Fc() => cache[525] ?? lookup(525);
    }
}
