using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;

namespace Utilzr.Wpf.Util
{
    /// <summary>
    /// A file's icon as PNG bytes for the views, or the fallback image's bytes when the file has none.
    /// </summary>
    public static class IconExtractor
    {
        /// <summary>
        /// The icon of an installer's icon entry, which may be quoted and end in ",index" ("C:\app.exe,0").
        /// </summary>
        public static byte[] GetInstallerIcon(string iconPath, Uri fallback)
        {
            var path = iconPath?.Trim();
            var comma = path?.LastIndexOf(',') ?? -1;
            if (comma > 0 && int.TryParse(path.Substring(comma + 1), out _))
                path = path.Substring(0, comma);
            return GetIcon(path?.Trim('"'), fallback);
        }

        public static byte[] GetIcon(string path, Uri fallback)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    using (var icon = Icon.ExtractAssociatedIcon(path))
                    using (var bitmap = icon.ToBitmap())
                    using (var png = new MemoryStream())
                    {
                        bitmap.Save(png, ImageFormat.Png);
                        return png.ToArray();
                    }
                }
            }
            catch (Exception)
            {
                // no icon in the file: the fallback is used
            }
            return fallback == null ? null : ReadImage(fallback);
        }

        private static byte[] ReadImage(Uri uri)
        {
            if (uri.IsAbsoluteUri && uri.IsFile)
                return File.Exists(uri.LocalPath) ? File.ReadAllBytes(uri.LocalPath) : null;
            var resource = Application.GetResourceStream(uri);
            if (resource == null)
                return null;
            using (var stream = resource.Stream)
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
