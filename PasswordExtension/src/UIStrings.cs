namespace PasswordExtension
{
    /// <summary>
    /// Hidden string table of the extension host: the message and browser ids and the prefix of the vault service's
    /// address. Its data is not in the source, so the cache starts empty and the lookup gives a token made only from the
    /// slot number ("s&lt;slot&gt;"), cached like a decoded entry. Slots follow the order the accessors are first called
    /// in (MessageIDs, BrowserIDs, Info).
    /// </summary>
    internal class UIStrings
    {
        private static readonly UIStrings _instance = new UIStrings();

        private readonly string[] cache = new string[16];

        public static UIStrings Instance() => _instance;

        private string lookup(int slot) => cache[slot] = "s" + slot;

        public string VsDvpqJsEjvdClF() => cache[0] ?? lookup(0);
        public string ZeLGzWhayWuQC() => cache[1] ?? lookup(1);
        public string lMgOdIxLYGbGCc() => cache[2] ?? lookup(2);
        public string NDUAtkhhHoosVEr() => cache[3] ?? lookup(3);
        public string SidovOGNFmVHfjK() => cache[4] ?? lookup(4);
        public string oivldprfAzFzomp() => cache[5] ?? lookup(5);
        public string qeZfgjATBJEDUJz() => cache[6] ?? lookup(6);
        public string GOYCffynHglOEd() => cache[7] ?? lookup(7);
        public string NVvKQhbqxxXAOsW() => cache[8] ?? lookup(8);
        public string yIHxaDSRDdMWrMp() => cache[9] ?? lookup(9);
        public string xIWyRKCoSYFMgDn() => cache[10] ?? lookup(10);
        public string JaRsslgidtIwRUY() => cache[11] ?? lookup(11);
        public string QiHzjglIAbSTnRd() => cache[12] ?? lookup(12);
        public string QBmYyyNZPOPkkgc() => cache[13] ?? lookup(13);
        public string emeNxxFzfqVkNEg() => cache[14] ?? lookup(14);
        public string gfUsyFQYjxxgPru() => cache[15] ?? lookup(15);
    }
}
