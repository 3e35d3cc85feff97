// Stand-in for Utilizr.Crypto.StringEncrypter (the maker's crypto helpers): text encrypted under a passphrase, as base64.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utilizr.Crypto
{
    /// <summary>
    /// AES-256-CBC with key and IV derived from the passphrase and a random salt (PBKDF2); the output is
    /// base64(salt ‖ ciphertext).
    /// </summary>
    public static class StringEncrypter
    {
        private const int SaltLength = 16;

        public static string EncryptString(string plainText, string passPhrase)
        {
            var salt = new byte[SaltLength];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            using (var aes = CreateAes(passPhrase, salt))
            using (var output = new MemoryStream())
            {
                output.Write(salt, 0, salt.Length);
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(plainText);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string DecryptString(string cipherText, string passPhrase)
        {
            var data = Convert.FromBase64String(cipherText);
            var salt = new byte[SaltLength];
            Array.Copy(data, salt, SaltLength);
            using (var aes = CreateAes(passPhrase, salt))
            using (var decryptor = aes.CreateDecryptor())
            {
                var plain = decryptor.TransformFinalBlock(data, SaltLength, data.Length - SaltLength);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static Aes CreateAes(string passPhrase, byte[] salt)
        {
            using (var derive = new Rfc2898DeriveBytes(passPhrase, salt, 10000))
            {
                var aes = Aes.Create();
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
                return aes;
            }
        }
    }
}
