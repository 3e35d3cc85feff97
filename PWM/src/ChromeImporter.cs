using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using SystemToolsWindows.WebData.Implementation;
using Utilizr.Logging;

namespace PWM
{
    /// <summary>
    /// The passwords Chrome keeps for this user, in its Default profile's "Login Data" (SQLite, table logins). A
    /// password is "v10" + a 12-byte nonce + AES-256-GCM ciphertext and tag, under the key in "Local State"
    /// (os_crypt.encrypted_key: base64 of "DPAPI" + the key protected for the user), or, from older versions, the whole
    /// password protected for the user. The profile is found where the browser cleaner (SystemToolsWindows) finds it.
    /// </summary>
    public static class ChromeImporter
    {
        private const string LogCat = "chrome-importer";

        public static bool HasEncyptionKeyOnDisk() => new Profile().EncryptedKey() != null;

        /// <summary>
        /// The saved passwords, not counting the sites the user chose never to save one for.
        /// </summary>
        public static int GetChromePasswordCount() => new Profile().Read("COUNT(*) AS n", r => Convert.ToInt32(r["n"])).Sum();

        /// <summary>
        /// The address, user name and password of each saved password that can be decrypted here.
        /// </summary>
        internal static List<(string Url, string Username, string Password)> ReadLogins()
        {
            var profile = new Profile();
            var key = profile.EncryptedKey();
            if (key != null)
                key = ProtectedData.Unprotect(key.Skip(5).ToArray(), null, DataProtectionScope.CurrentUser);
            var logins = new List<(string, string, string)>();
            foreach (var (url, username, password) in profile.Read("origin_url, username_value, password_value", r => ((string)r["origin_url"], (string)r["username_value"], (byte[])r["password_value"])))
            {
                try
                {
                    logins.Add((url, username, Decrypt(password, key)));
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, "Can't decrypt the password for " + url);
                }
            }
            return logins;
        }

        private static string Decrypt(byte[] password, byte[] key)
        {
            if (Encoding.ASCII.GetString(password, 0, Math.Min(3, password.Length)) != "v10")
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(password, null, DataProtectionScope.CurrentUser));
            if (key == null)
                throw new CryptographicException("Chrome's key is missing");
            var gcm = new GcmBlockCipher(new AesEngine());
            gcm.Init(false, new AeadParameters(new KeyParameter(key), 128, password.Skip(3).Take(12).ToArray()));
            var plain = new byte[gcm.GetOutputSize(password.Length - 15)];
            var length = gcm.ProcessBytes(password, 15, password.Length - 15, plain, 0);
            length += gcm.DoFinal(plain, length);
            return Encoding.UTF8.GetString(plain, 0, length);
        }

        /// <summary>
        /// Chrome's data as the browser cleaner finds it, for the user this process runs as.
        /// </summary>
        private class Profile : ChromeData
        {
            public Profile() : base(null) { }

            private string LocalState => Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(LogonsSQLiteFile)), "Local State");

            /// <summary>
            /// The key as Local State keeps it ("DPAPI" + the protected key), or null when there is none.
            /// </summary>
            public byte[] EncryptedKey()
            {
                if (!File.Exists(LocalState))
                    return null;
                var key = (string)JObject.Parse(File.ReadAllText(LocalState)).SelectToken("os_crypt.encrypted_key");
                return key == null ? null : Convert.FromBase64String(key);
            }

            public List<T> Read<T>(string columns, Func<SQLiteDataReader, T> row)
            {
                var rows = new List<T>();
                ExecuteSQLite3(LogonsSQLiteFile, connection =>
                {
                    using (var command = new SQLiteCommand("SELECT " + columns + " FROM logins WHERE blacklisted_by_user = 0", connection))
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            rows.Add(row(reader));
                }, true);
                return rows;
            }
        }
    }
}
