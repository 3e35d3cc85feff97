// Stand-in for the account API (sign-up, sign-in, plan, add-ons and their purchase, password product, trial, device licence,
// VPN host, account and OpenVPN configuration) under /api/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Security.Servers
{
    /// <summary>
    /// Answers /api/&lt;endpoint&gt; and /api/v1/&lt;endpoint&gt; alike, in the envelope
    /// {"meta":{statusCode,statusMessage},"messages":[{text,type}],"data":{"user":{email},"response":…}}.
    /// </summary>
    public sealed class AccountApi : IService
    {
        private const string Prefix = "/api/";
        private readonly Accounts _accounts;
        private readonly Dictionary<string, string> _authHashes;
        private readonly JObject _addons;
        private readonly VpnApi _vpn;

        public AccountApi(Accounts accounts, VpnApi vpn)
        {
            _accounts = accounts;
            _vpn = vpn;
            var data = JObject.Parse(StandInServer.ReadData("account.json"));
            _authHashes = data["authHashes"].ToObject<Dictionary<string, string>>();
            _addons = (JObject)data["addons"];
        }

        public bool Handle(Exchange exchange)
        {
            if (!exchange.Path.StartsWith(Prefix))
                return false;

            var endpoint = exchange.Path.Substring(Prefix.Length);
            if (endpoint.StartsWith("v1/"))
                endpoint = endpoint.Substring(3);

            switch (exchange.Method + " " + endpoint)
            {
                case "GET account/challenge":
                    Reply(exchange, null, new { challengeToken = _accounts.NewChallenge() });
                    break;
                case "POST account":
                    CreateAccount(exchange);
                    break;
                case "POST auth":
                    SignIn(exchange);
                    break;
                default:
                    Signed(exchange, exchange.Method + " " + endpoint);
                    break;
            }
            return true;
        }

        private void CreateAccount(Exchange exchange)
        {
            var body = exchange.Body;
            var email = (string)body["email"];
            var password = (string)body["password"];
            if (!_accounts.UseChallenge((string)body["challengeToken"]))
            {
                Error(exchange, 403, "Invalid challenge token");
                return;
            }
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                Error(exchange, 400, "Email and password are required");
                return;
            }

            var trialDays = (bool?)body["requestTrial"] == true ? Math.Min((int?)body["requestTrialLength"] ?? 0, _accounts.TrialDaysOnOffer) : 0;
            var account = _accounts.Create(email, password, trialDays);
            if (account == null)
            {
                Error(exchange, 409, "An account with this email exists");
                return;
            }
            Reply(exchange, account, new { result = "success", username = account.Email, authToken = _accounts.SignIn(account) });
        }

        /// <summary>
        /// The body holds the password and "verify" = key + the first 12 hex digits of
        /// MD5(email + authHashes[key] + password + time) + the time (AuthRequest.GenerateVerify); the account is the one
        /// whose email gives that digest.
        /// </summary>
        private void SignIn(Exchange exchange)
        {
            var password = (string)exchange.Body["password"];
            var verify = (string)exchange.Body["verify"] ?? "";
            foreach (var hash in _authHashes.Where(h => verify.StartsWith(h.Key) && verify.Length > h.Key.Length + 12))
            {
                var digest = verify.Substring(hash.Key.Length, 12);
                if (!DateTime.TryParseExact(verify.Substring(hash.Key.Length + 12), "d/M/yyyy HH:mm:ss", CultureInfo.CurrentCulture, DateTimeStyles.None, out var time))
                    continue;
                // The client hashes the time written twice in the current culture's default form.
                var hashedTime = string.Format("{0}{0}", time);
                var account = _accounts.All.FirstOrDefault(a => Accounts.Md5(a.Email + hash.Value + password + hashedTime).StartsWith(digest, StringComparison.OrdinalIgnoreCase));
                if (account != null && account.CheckPassword(password))
                {
                    Reply(exchange, account, new { token = _accounts.SignIn(account) });
                    return;
                }
            }
            Error(exchange, 401, "Wrong email or password");
        }

        private void Signed(Exchange exchange, string route)
        {
            var account = _accounts.Session;
            if (account == null)
            {
                Error(exchange, 401, "Not signed in");
                return;
            }

            switch (route)
            {
                case "GET stripe/get-plan":
                    Reply(exchange, account, new { name = account.PlanName, planCode = account.PlanCode, expiry = account.Expiry });
                    break;
                case "GET addon/get":
                    // Billing answers unpaid: no add-on is ever bought.
                    var addons = (JObject)_addons.DeepClone();
                    foreach (var addon in addons.PropertyValues())
                    {
                        addon["userHas"] = false;
                        addon["userCanBuy"] = true;
                    }
                    Reply(exchange, account, new { addons });
                    break;
                case "POST addon/getpurchasetoken":
                    Reply(exchange, account, new { result = true, requestPurchaseToken = Accounts.NewToken() });
                    break;
                case "POST addon/purchase":
                    Error(exchange, 402, "Payment declined: the stand-in's billing takes no payment");
                    break;
                case "GET total-password/purchased":
                    Reply(exchange, account, new { isConfigured = false, purchaseDate = (DateTime?)null });
                    break;
                case "GET dalrotia/getDalrotiaHost":
                    // The VPN API is served beside this one.
                    Reply(exchange, account, new { host = exchange.Request.Url.GetLeftPart(UriPartial.Authority) + "/" });
                    break;
                case "GET user/get-trial":
                    Reply(exchange, account, new { days = account.TrialDays });
                    break;
                case "POST user/send-trial":
                    // Only a free account is offered the trial, and only when a test's own call put one on offer.
                    var granted = account.TrialDays == 0 && _accounts.TrialDaysOnOffer > 0;
                    if (granted)
                        account.SetTrial(_accounts.TrialDaysOnOffer);
                    Reply(exchange, account, new { result = granted });
                    break;
                case "POST user/revert-trial":
                    account.SetTrial(0);
                    Reply(exchange, account, new { result = true });
                    break;
                case "GET device/check-licence":
                    Reply(exchange, account, new { status = account.Paid });
                    break;
                case "GET dalrotia/getDalrotiaVpnAccount":
                    Reply(exchange, account, new { data = NewVpnToken(account), username = account.Email });
                    break;
                case "GET dalrotia/getDalrotiaConfig":
                    Reply(exchange, account, new { config = _vpn.OpenVpnConfig() });
                    break;
                default:
                    Error(exchange, 404, "No such endpoint");
                    break;
            }
        }

        /// <summary>
        /// A JWT-shaped token (header.payload.signature, base64url) whose payload holds its expiry ("exp").
        /// </summary>
        private string NewVpnToken(Account account)
        {
            string Part(object value) => Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return Part(new { alg = "none", typ = "JWT" }) + "." + Part(new { jti = 1, data = account.Email, iat = now, exp = now + 3600 }) + "." + Accounts.NewToken();
        }

        internal static void Reply(Exchange exchange, Account account, object response)
        {
            exchange.Reply(200, new
            {
                meta = new { statusCode = 200, statusMessage = "OK" },
                messages = new object[0],
                data = new { user = account == null ? null : new { email = account.Email }, response },
            });
        }

        private static void Error(Exchange exchange, int status, string text)
        {
            exchange.Reply(status, new
            {
                meta = new { statusCode = status, statusMessage = text },
                messages = new[] { new { text, type = "error" } },
                data = (object)null,
            });
        }
    }
}
