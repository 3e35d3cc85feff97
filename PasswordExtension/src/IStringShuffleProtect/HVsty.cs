namespace IStringShuffleProtect
{
    /// <summary>
    /// Hidden string table of the vault service: its log category and log texts. Its data is not in the source, so the
    /// cache starts empty and the lookup gives a token made only from the slot number ("s&lt;slot&gt;"), cached like a
    /// decoded entry. Slots follow the order the accessors are first called in (AbstractPwdExtService).
    /// </summary>
    internal static class HVsty
    {
        private static readonly string[] cache = new string[6];

        private static string lookup(int slot) => cache[slot] = "s" + slot;

        public static string OhlIWY() => cache[0] ?? lookup(0);
        public static string OkzAVZcTSPWnHooV() => cache[1] ?? lookup(1);
        public static string EfmEHhwToBR() => cache[2] ?? lookup(2);
        public static string EEPSNIdajA() => cache[3] ?? lookup(3);
        public static string VbWic() => cache[4] ?? lookup(4);
        public static string YLsvFmnlsZJt() => cache[5] ?? lookup(5);
    }
}
