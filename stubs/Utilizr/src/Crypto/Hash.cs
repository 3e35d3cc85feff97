// Stand-in for Utilizr.Crypto.Hash (the maker's crypto helpers): digests of text, bytes and streams as lower-case hex.
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utilizr.Crypto
{
    public static class Hash
    {
        public static string MD5(string text)
        {
            return MD5(Encoding.UTF8.GetBytes(text));
        }

        public static string MD5(byte[] data)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return ToHex(md5.ComputeHash(data));
        }

        public static string SHA256(byte[] data)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
                return ToHex(sha.ComputeHash(data));
        }

        public static string SHA256(Stream stream)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
                return ToHex(sha.ComputeHash(stream));
        }

        internal static string ToHex(byte[] bytes)
        {
            var hex = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
                hex.Append(b.ToString("x2"));
            return hex.ToString();
        }
    }
}
