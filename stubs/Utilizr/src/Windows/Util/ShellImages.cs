// Stand-in for the maker's shell icon and thumbnail extensions (Utilizr.Windows.Util). The Windows shell that draws
// them is not here: a file has no icon, and asking for a thumbnail fails so callers take their fallback.
using System;

namespace Utilizr.Windows.Util
{
    public static class ShellImages
    {
        public static byte[] GetIcon(this string path, Uri fallback)
        {
            return null;
        }

        public static byte[] GetThumbnailBytes(this string path, int width, int height, ThumbnailOptions options)
        {
            throw new NotSupportedException("The Windows shell's thumbnails are not available here.");
        }
    }
}
