// Stand-in for the account service's records: accounts, challenge tokens and issued tokens, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Security.Servers
{
    public sealed class Account
    {
        private readonly byte[] _salt = Accounts.NewBytes(16);
        private readonly byte[] _passwordHash;

        public Account(string email, string password, int trialDays)
        {
            Email = email;
            _passwordHash = HashPassword(password);
            TrialDays = trialDays;
            Expiry = DateTime.UtcNow.AddDays(trialDays);
        }

        public string Email { get; }
        public int TrialDays { get; private set; }
        public DateTime Expiry { get; private set; }

        /// <summary>
        /// Starts an evaluation trial of that many days from now; none (the free plan) with 0.
        /// </summary>
        public void SetTrial(int days)
        {
            TrialDays = days;
            Expiry = DateTime.UtcNow.AddDays(days);
        }

        /// <summary>
        /// The stand-in takes no payment: every account stays on the free plan or the evaluation trial it was granted.
        /// </summary>
        public string PlanCode => TrialDays > 0 ? "wtrial360" : "wtrial";
        public string PlanName => TrialDays > 0 ? "Evaluation" : "Free";
        public bool Paid => false;

        public bool CheckPassword(string password) => password != null && HashPassword(password).SequenceEqual(_passwordHash);

        private byte[] HashPassword(string password)
        {
            using (var derive = new Rfc2898DeriveBytes(password, _salt, 10000))
                return derive.GetBytes(32);
        }
    }

    public sealed class Accounts
    {
        private readonly Dictionary<string, Account> _byEmail = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _challenges = new HashSet<string>();

        /// <summary>
        /// The longest evaluation trial granted to a sign-up that asks for one: none, unless a test's own call sets it.
        /// </summary>
        public int TrialDaysOnOffer { get; set; }

        /// <summary>
        /// The account that signed in last. Signed requests reach here without the account's email (the client sends
        /// its signing headers under blank names), so they are answered for this account.
        /// </summary>
        public Account Session { get; private set; }

        public Account[] All
        {
            get { lock (_byEmail) return _byEmail.Values.ToArray(); }
        }

        public string NewChallenge()
        {
            var token = NewToken();
            lock (_challenges) _challenges.Add(token);
            return token;
        }

        /// <summary>
        /// A challenge token serves once.
        /// </summary>
        public bool UseChallenge(string token)
        {
            lock (_challenges) return token != null && _challenges.Remove(token);
        }

        /// <summary>
        /// Null when the email is taken.
        /// </summary>
        public Account Create(string email, string password, int trialDays)
        {
            lock (_byEmail)
            {
                if (_byEmail.ContainsKey(email))
                    return null;
                return _byEmail[email] = new Account(email, password, trialDays);
            }
        }

        public string SignIn(Account account)
        {
            Session = account;
            return NewToken();
        }

        public static string NewToken() => BitConverter.ToString(NewBytes(16)).Replace("-", "").ToLowerInvariant();

        internal static byte[] NewBytes(int count)
        {
            var bytes = new byte[count];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return bytes;
        }

        internal static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }
    }
}
