namespace aga
{
  /// <summary>
  /// Storage and lookup of the hidden string table, and the accessors the compiled files call that ati.cs lacks. The
  /// table's data is not in the source, so the cache starts empty and the lookup gives a token made only from the slot
  /// number ("s&lt;slot&gt;"), cached like a decoded entry. A slot follows from the accessor's name (A=0, a=1, B=2 ...
  /// z=51, one base-52 digit per letter), as in ati.cs.
  /// </summary>
  internal partial class ati
  {
    internal static readonly string[] ezy = new string[3343];

    internal static string ezz(int slot, int start = 0, int length = 0) => ezy[slot] = "s" + slot;

    public static string bD() => ati.ezy[162] ?? ati.ezz(162);
    public static string ir() => ati.ezy[919] ?? ati.ezz(919);
  }
}
