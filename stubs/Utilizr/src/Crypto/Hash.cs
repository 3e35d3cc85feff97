// Stand-in for Utilizr.Crypto.Hash (the maker's hashing helpers).
using System.Security.Cryptography;
using System.Text;

namespace Utilizr.Crypto
{
    public static class Hash
    {
        /// <summary>
        /// Lower-case hex MD5 of the bytes.
        /// </summary>
        public static string MD5(byte[] data)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (var b in md5.ComputeHash(data))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
