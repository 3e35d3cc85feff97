using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using PasswordManager;
using Utilizr;
using Utilizr.Crypto;
using Utilizr.Info;
using Utilizr.Logging;

namespace PWM
{
    /// <summary>
    /// The password vault, one per user: a file in the data folder holding the entries, each password encrypted with
    /// AES-256 under a key derived from the master password (PBKDF2-SHA256 with the vault's salt). Only a hash of that
    /// key is kept, to verify the master password. Titles, addresses and user names stay readable while the vault is
    /// locked; passwords need it unlocked, and otherwise throw AuthenticationException.
    /// </summary>
    public static class PwdManager
    {
        private const string LogCat = "pwd-manager";
        private const int Iterations = 100000;

        private static readonly object _lock = new object();
        private static Vault _vault;
        private static byte[] _key;

        public static event EventHandler Locked;
        public static event EventHandler Unlocked;

        /// <summary>
        /// Raised when the browser extension has added or changed entries.
        /// </summary>
        public static event EventHandler BrowserExtensionInvalidated;

        public static string VaultPath => Path.Combine(AppInfo.DataDirectory, "PasswordVault.json");

        /// <summary>
        /// Whether the vault has been read from its file, which any other use of it does.
        /// </summary>
        public static bool IsConfigured
        {
            get { lock (_lock) return _vault != null; }
        }

        public static bool IsMasterPasswordConfigured => Read(v => v.Verifier != null);

        public static bool IsLocked
        {
            get { lock (_lock) return _key == null; }
        }

        /// <summary>
        /// Sets up the vault's master password and leaves the vault unlocked.
        /// </summary>
        public static void SetMasterPassword(SecureString password)
        {
            lock (_lock)
            {
                if (Load().Verifier != null)
                    throw new InvalidOperationException("The master password is already set.");
                SetKey(password);
                Save();
            }
            PwdAutoLock.InvalidateAutoLock();
            Unlocked?.Invoke(null, EventArgs.Empty);
        }

        public static bool VerifyMasterPassword(SecureString password) => Read(v => v.Verifier != null && v.Verifier == Hash.SHA256(DeriveKey(password, v.Salt)));

        /// <summary>
        /// Encrypts every password again under the new master password; a locked vault stays locked.
        /// </summary>
        public static void ChangePassword(SecureString oldPassword, SecureString newPassword)
        {
            lock (_lock)
            {
                var vault = Load();
                var oldKey = DeriveKey(oldPassword, vault.Salt);
                if (vault.Verifier != Hash.SHA256(oldKey))
                    throw new InvalidCredentialException("The master password is wrong.");
                var passwords = vault.Entries.ToDictionary(e => e, e => Decrypt(oldKey, e.Cipher));
                var wasLocked = _key == null;
                SetKey(newPassword);
                foreach (var pair in passwords)
                    pair.Key.Cipher = Encrypt(_key, pair.Value);
                Save();
                if (wasLocked)
                    _key = null;
            }
            Log.Info(LogCat, "Master password changed");
        }

        /// <summary>
        /// autoLockMilliseconds is how long the vault then stays unlocked without use.
        /// </summary>
        public static void Unlock(SecureString password, long autoLockMilliseconds)
        {
            lock (_lock)
            {
                var vault = Load();
                var key = DeriveKey(password, vault.Salt);
                if (vault.Verifier == null || vault.Verifier != Hash.SHA256(key))
                    throw new InvalidCredentialException("The master password is wrong.");
                _key = key;
            }
            PwdAutoLock.SetAutoLock(autoLockMilliseconds);
            Unlocked?.Invoke(null, EventArgs.Empty);
        }

        public static void Lock()
        {
            lock (_lock)
            {
                if (_key == null)
                    return;
                Array.Clear(_key, 0, _key.Length);
                _key = null;
            }
            Log.Info(LogCat, "Vault locked");
            Locked?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// A new entry, kept in the vault once it is saved.
        /// </summary>
        public static PwdEntry CreateNewEntry() => new PwdEntry { Id = Guid.NewGuid().ToString("N") };

        public static List<PwdEntry> All() => Read(v => v.Entries.ToList());

        public static PwdEntry Single(string id) => Read(v => v.Entries.Single(e => e.Id == id));

        /// <summary>
        /// The entries for a site: those whose address has the domain's host, or with includeSubdomains, one of its
        /// subdomains or parent domains ("www." aside).
        /// </summary>
        public static IEnumerable<PwdEntry> SearchDomain(string domain, bool includeSubdomains)
        {
            var host = Host(domain);
            return All().Where(e =>
            {
                var other = Host(e.Url);
                return other == host || includeSubdomains && host.Length > 0 && other.Length > 0 && (other.EndsWith("." + host) || host.EndsWith("." + other));
            }).ToList();
        }

        public static SecureString GetPasswordForEntry(PwdEntry entry)
        {
            lock (_lock)
            {
                var text = Decrypt(Key(), entry.Cipher);
                PwdAutoLock.InvalidateAutoLock();
                return text.ToSecureString();
            }
        }

        /// <summary>
        /// Kept in the vault when the entry is saved.
        /// </summary>
        public static void SetPasswordForEntry(PwdEntry entry, SecureString password)
        {
            lock (_lock)
            {
                entry.Cipher = Encrypt(Key(), password.ToUnsecureString());
                PwdAutoLock.InvalidateAutoLock();
            }
        }

        public static void OnBrowserExtensionInvalidated() => BrowserExtensionInvalidated?.Invoke(null, EventArgs.Empty);

        /// <summary>
        /// Adds an entry for each password Chrome keeps, reporting (imported, total) after each.
        /// </summary>
        public static void ImportFromChrome(Action<int, int> progress)
        {
            Key();
            var logins = ChromeImporter.ReadLogins();
            for (int i = 0; i < logins.Count; i++)
            {
                var entry = CreateNewEntry();
                entry.Title = Host(logins[i].Url);
                entry.Url = logins[i].Url;
                entry.Username = logins[i].Username;
                SetPasswordForEntry(entry, logins[i].Password.ToSecureString());
                entry.Save();
                progress?.Invoke(i + 1, logins.Count);
            }
            Log.Info(LogCat, $"Imported {logins.Count} passwords from Chrome");
        }

        internal static void Save(PwdEntry entry)
        {
            lock (_lock)
            {
                var vault = Load();
                if (!vault.Entries.Contains(entry))
                    vault.Entries.Add(entry);
                Save();
            }
        }

        internal static void Delete(PwdEntry entry)
        {
            lock (_lock)
            {
                Load().Entries.Remove(entry);
                Save();
            }
        }

        private static T Read<T>(Func<Vault, T> read)
        {
            lock (_lock)
                return read(Load());
        }

        private static Vault Load()
        {
            if (_vault == null)
                _vault = File.Exists(VaultPath) ? JsonConvert.DeserializeObject<Vault>(File.ReadAllText(VaultPath)) : new Vault();
            return _vault;
        }

        private static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(VaultPath));
            File.WriteAllText(VaultPath, JsonConvert.SerializeObject(_vault, Formatting.Indented));
        }

        private static byte[] Key() => _key ?? throw new AuthenticationException("The password vault is locked.");

        /// <summary>
        /// A new salt and the key derived from the password under it; the vault is then unlocked with that key.
        /// </summary>
        private static void SetKey(SecureString password)
        {
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            _vault.Salt = Convert.ToBase64String(salt);
            _key = DeriveKey(password, _vault.Salt);
            _vault.Verifier = Hash.SHA256(_key);
        }

        private static byte[] DeriveKey(SecureString password, string salt)
        {
            if (salt == null)
                return new byte[0];
            using (var derive = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(password.ToUnsecureString() ?? ""), Convert.FromBase64String(salt), Iterations, HashAlgorithmName.SHA256))
                return derive.GetBytes(32);
        }

        /// <summary>
        /// base64(IV ‖ AES-256-CBC ciphertext).
        /// </summary>
        private static string Encrypt(byte[] key, string text)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                var plain = Encoding.UTF8.GetBytes(text ?? "");
                using (var encryptor = aes.CreateEncryptor())
                    return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(plain, 0, plain.Length)).ToArray());
            }
        }

        private static string Decrypt(byte[] key, string cipher)
        {
            if (cipher == null)
                return string.Empty;
            var data = Convert.FromBase64String(cipher);
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = data.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

        /// <summary>
        /// The host of an address or a bare domain, lower case, without "www.".
        /// </summary>
        private static string Host(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return string.Empty;
            var host = Uri.TryCreate(url.Contains("://") ? url : "http://" + url, UriKind.Absolute, out var uri) ? uri.Host : url;
            host = host.ToLowerInvariant();
            return host.StartsWith("www.") ? host.Substring(4) : host;
        }

        private class Vault
        {
            public string Salt { get; set; }
            public string Verifier { get; set; }
            public List<PwdEntry> Entries { get; set; } = new List<PwdEntry>();
        }
    }
}
