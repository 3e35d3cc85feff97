// Stand-in for Utilizr.Windows.WinCatalog (the maker's reader of Windows security catalogs): this host has no catalog
// store, so no catalog lists a hash; a file's hash is its SHA-1, the form catalogs list.
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Utilizr.Crypto;

namespace Utilizr.Windows
{
    public static class WinCatalog
    {
        public static IEnumerable<string> GetHashesFromCatalog(string catalogPath) => new string[0];

        public static string CalculateFileHash(string path)
        {
            using (var sha = SHA1.Create())
            using (var stream = File.OpenRead(path))
                return Hash.ToHex(sha.ComputeHash(stream));
        }
    }
}
