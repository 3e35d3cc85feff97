using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using PasswordManager;
using PWM;
using Security.Tests.SystemToolsWindows;
using Utilizr;
using Xunit;

namespace Security.Tests.EngineWin
{
    /// <summary>
    /// The vault is one per process: every test works on it with the master password here.
    /// </summary>
    public class PasswordVaultTests
    {
        public const string Master = "master horse";

        /// <summary>
        /// The vault set up and unlocked.
        /// </summary>
        internal static void Open()
        {
            if (!PwdManager.IsMasterPasswordConfigured)
                PwdManager.SetMasterPassword(Master.ToSecureString());
            PwdManager.Unlock(Master.ToSecureString(), 0);
        }

        private static PwdEntry Add(string url, string password)
        {
            var entry = PwdManager.CreateNewEntry();
            entry.Url = entry.Title = url;
            PwdManager.SetPasswordForEntry(entry, password.ToSecureString());
            entry.Save();
            return entry;
        }

        [Fact]
        public void ChangeMasterPassword_KeepsEntriesReadable_AndALockedVaultRefusesReads()
        {
            Open();
            var entry = Add("change.example", "kept secret");

            PwdManager.ChangePassword(Master.ToSecureString(), "new horse".ToSecureString());
            try
            {
                Assert.False(PwdManager.VerifyMasterPassword(Master.ToSecureString()));
                PwdManager.Lock();
                Assert.Throws<AuthenticationException>(() => PwdManager.GetPasswordForEntry(entry));
                Assert.Throws<AuthenticationException>(() => PwdManager.SetPasswordForEntry(entry, "x".ToSecureString()));
                Assert.Throws<InvalidCredentialException>(() => PwdManager.Unlock(Master.ToSecureString(), 0));
                Assert.True(PwdManager.IsLocked);

                PwdManager.Unlock("new horse".ToSecureString(), 0);
                Assert.Equal("kept secret", PwdManager.GetPasswordForEntry(PwdManager.Single(entry.Id)).ToUnsecureString());
                Assert.DoesNotContain("kept secret", File.ReadAllText(PwdManager.VaultPath));
            }
            finally
            {
                PwdManager.ChangePassword("new horse".ToSecureString(), Master.ToSecureString());
            }
        }

        [Fact]
        public void AutoLock_LocksTheVaultAfterTheTimeWithoutUse()
        {
            Open();
            var locked = new System.Threading.ManualResetEventSlim();
            EventHandler onLocked = (s, e) => locked.Set();
            PwdManager.Locked += onLocked;
            try
            {
                PwdManager.Unlock(Master.ToSecureString(), 1000);
                Assert.False(PwdManager.IsLocked);
                Assert.True(locked.Wait(5000));
                Assert.True(PwdManager.IsLocked);
            }
            finally
            {
                PwdManager.Locked -= onLocked;
                PwdAutoLock.SetAutoLock(0);
            }
        }

        [Fact]
        public void Generator_HonoursItsMinimumsAndMaximums()
        {
            for (int i = 0; i < 50; i++)
            {
                var password = PwdGenerator.NewPwd(12, 2, 2, 3, 3, 3, 3).ToUnsecureString();
                Assert.Equal(12, password.Length);
                Assert.True(password.Count(char.IsLower) >= 2 && password.Count(char.IsUpper) >= 2, password);
                Assert.Equal(3, password.Count(char.IsDigit));
                Assert.Equal(3, password.Count(c => !char.IsLetterOrDigit(c)));
            }
            Assert.True(PwdGenerator.NewPwd(20, 1, 1, 0, 0, 0, 0).ToUnsecureString().All(char.IsLetter));
            Assert.Throws<ArgumentException>(() => PwdGenerator.NewPwd(5, 2, 2, 1, 1, 1, 1));
        }

        /// <summary>
        /// Chrome's Default profile as Chrome on Windows keeps it: the AES key protected for the user in Local State, a
        /// "v10" AES-GCM password, an older one protected for the user as a whole, and a site never to save for.
        /// </summary>
        [Fact]
        public void ImportFromChrome_AddsEachSavedPasswordOfTheLoginData()
        {
            TestEnvironment.CleanSlate();
            var local = TestEnvironment.NewFolder("chrome");
            using (var key = Registry.CurrentUser.CreateSubKey(StartupProgramsTests.ShellFolders))
                key.SetValue("Local AppData", local);
            var userData = Path.Combine(local, "Google", "Chrome", "User Data");
            var aesKey = Enumerable.Range(1, 32).Select(b => (byte)b).ToArray();
            var protectedKey = Encoding.ASCII.GetBytes("DPAPI").Concat(ProtectedData.Protect(aesKey, null, DataProtectionScope.CurrentUser)).ToArray();
            Directory.CreateDirectory(Path.Combine(userData, "Default"));
            File.WriteAllText(Path.Combine(userData, "Local State"), "{\"os_crypt\":{\"encrypted_key\":\"" + Convert.ToBase64String(protectedKey) + "\"}}");

            var nonce = Enumerable.Range(100, 12).Select(b => (byte)b).ToArray();
            var gcm = new GcmBlockCipher(new AesEngine());
            gcm.Init(true, new AeadParameters(new KeyParameter(aesKey), 128, nonce));
            var plain = Encoding.UTF8.GetBytes("gcm secret");
            var sealedText = new byte[gcm.GetOutputSize(plain.Length)];
            gcm.DoFinal(sealedText, gcm.ProcessBytes(plain, 0, plain.Length, sealedText, 0));
            var rows = new[]
            {
                ("https://mail.chrome.example/login", "ann", Encoding.ASCII.GetBytes("v10").Concat(nonce).Concat(sealedText).ToArray(), 0),
                ("https://old.chrome.example/", "bob", ProtectedData.Protect(Encoding.UTF8.GetBytes("dpapi secret"), null, DataProtectionScope.CurrentUser), 0),
                ("https://never.chrome.example/", "", new byte[0], 1),
            };
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(userData, "Default", "Login Data")))
            {
                connection.Open();
                using (var create = new SQLiteCommand("CREATE TABLE logins(origin_url, username_value, password_value BLOB, blacklisted_by_user INTEGER)", connection))
                    create.ExecuteNonQuery();
                foreach (var (url, user, password, never) in rows)
                    using (var insert = new SQLiteCommand("INSERT INTO logins VALUES (@url, @user, @password, @never)", connection))
                    {
                        insert.Parameters.Add(new SQLiteParameter("@url", url));
                        insert.Parameters.Add(new SQLiteParameter("@user", user));
                        insert.Parameters.Add(new SQLiteParameter("@password", password));
                        insert.Parameters.Add(new SQLiteParameter("@never", never));
                        insert.ExecuteNonQuery();
                    }
            }

            Assert.True(ChromeImporter.HasEncyptionKeyOnDisk());
            Assert.Equal(2, ChromeImporter.GetChromePasswordCount());
            PwdManager.Lock();
            Assert.Throws<AuthenticationException>(() => PwdManager.ImportFromChrome(null));

            Open();
            var progress = new List<(int, int)>();
            PwdManager.ImportFromChrome((done, total) => progress.Add((done, total)));

            Assert.Equal(new[] { (1, 2), (2, 2) }, progress);
            string Password(string domain, string user) =>
                PwdManager.GetPasswordForEntry(PwdManager.SearchDomain(domain, false).Single(e => e.Username == user)).ToUnsecureString();
            Assert.Equal("gcm secret", Password("mail.chrome.example", "ann"));
            Assert.Equal("dpapi secret", Password("old.chrome.example", "bob"));
            Assert.Empty(PwdManager.SearchDomain("never.chrome.example", true));
        }
    }
}
