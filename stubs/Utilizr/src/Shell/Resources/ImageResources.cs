// Stand-in for the maker's image-resource extensions (Utilizr.Shell.Resources): a resource name as a URI, and its bytes.
using System;
using System.IO;

namespace Utilizr.Shell.Resources
{
    public static class ImageResources
    {
        public static Uri GetImageUri(this string resource) => new Uri(resource, UriKind.RelativeOrAbsolute);

        public static byte[] GetImageBytes(this string resource) => File.ReadAllBytes(resource);
    }
}
