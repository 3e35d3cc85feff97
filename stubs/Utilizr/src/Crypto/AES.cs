// Stand-in for Utilizr.Crypto.AES (the maker's crypto helpers): AES encryption with a fresh random IV.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Utilizr.Crypto
{
    public static class AES
    {
        /// <summary>
        /// The key is the UTF-8 text of <paramref name="key"/>, cut or zero-padded to keyLength bytes.
        /// </summary>
        public static byte[] Encrypt(string plainText, string key, out byte[] iv, CipherMode mode, int keyLength, int blockSize)
        {
            var keyBytes = Encoding.UTF8.GetBytes(key);
            Array.Resize(ref keyBytes, keyLength);
            using (var aes = Aes.Create())
            {
                aes.Mode = mode;
                aes.BlockSize = blockSize;
                aes.Key = keyBytes;
                aes.GenerateIV();
                iv = aes.IV;
                var plain = Encoding.UTF8.GetBytes(plainText);
                using (var encryptor = aes.CreateEncryptor())
                    return encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }
        }
    }
}
