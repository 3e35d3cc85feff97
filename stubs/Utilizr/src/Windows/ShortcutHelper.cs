// Stand-in for Utilizr.Windows.ShortcutHelper (the maker's .lnk shortcut reader), reading the Shell Link file format.
using System;
using System.IO;
using System.Text;

namespace Utilizr.Windows
{
    public static class ShortcutHelper
    {
        /// <summary>
        /// The local path a .lnk file points at (its LinkInfo's base path and path suffix); null when the file is no
        /// shortcut, can't be read or points at a network share only.
        /// </summary>
        public static string GetTargetPath(string shortcutPath)
        {
            try
            {
                var b = File.ReadAllBytes(shortcutPath);
                if (BitConverter.ToInt32(b, 0) != 0x4C)
                    return null;
                var flags = BitConverter.ToInt32(b, 0x14);
                var info = 0x4C;
                if ((flags & 0x1) != 0) // HasLinkTargetIDList: skipped
                    info += 2 + BitConverter.ToUInt16(b, info);
                if ((flags & 0x2) == 0 || (BitConverter.ToInt32(b, info + 8) & 0x1) == 0) // HasLinkInfo, VolumeIDAndLocalBasePath
                    return null;
                return Text(b, info + BitConverter.ToInt32(b, info + 16)) + Text(b, info + BitConverter.ToInt32(b, info + 24));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                return null;
            }
        }

        private static string Text(byte[] b, int start) => Encoding.Default.GetString(b, start, Array.IndexOf(b, (byte)0, start) - start);
    }
}
