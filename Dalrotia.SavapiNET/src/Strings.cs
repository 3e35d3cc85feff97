namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Hidden string table of the engine wrapper. Its data is not part of the sources, so each slot reads as a
    /// token made from its number (see DESIGN, "Hidden strings"), cached like a decoded value.
    /// </summary>
    internal static class Strings
    {
        private static readonly string[] cache = new string[7];

        private static string Get(int slot) => cache[slot] ?? (cache[slot] = "s" + slot);

        internal static string True => Get(0);
        internal static string False => Get(1);
        internal static string avscanusle_dat => Get(2);
        internal static string avscanvdf_dat => Get(3);
        internal static string _Wildcard__vdf => Get(4);
        internal static string Engine_version_________________________s__ => Get(5);
        internal static string Engine_file_____________________________s__ => Get(6);
    }
}
