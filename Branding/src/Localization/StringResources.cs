namespace Localization
{
    /// <summary>
    /// Hidden string table of the service host: the expected parent thumbprint, the IPC server addresses, the update
    /// check's argument, the save reason and the crash-report tag. Its data is not in the source, so the cache starts
    /// empty and the lookup gives a token made only from the slot number ("s&lt;slot&gt;"), cached like a decoded entry.
    /// </summary>
    public static class StringResources
    {
        private static readonly string[] cache = new string[152];

        private static string lookup(int slot) => cache[slot] = "s" + slot;

        public static string Text11() => cache[11] ?? lookup(11);
        public static string Text31() => cache[31] ?? lookup(31);
        public static string Text139() => cache[139] ?? lookup(139);
        public static string Text142() => cache[142] ?? lookup(142);
        public static string Text143() => cache[143] ?? lookup(143);
        public static string Text144() => cache[144] ?? lookup(144);
        public static string Text145() => cache[145] ?? lookup(145);
        public static string Text146() => cache[146] ?? lookup(146);
        public static string Text147() => cache[147] ?? lookup(147);
        public static string Text148() => cache[148] ?? lookup(148);
        public static string Text151() => cache[151] ?? lookup(151);
    }
}
