/*
 * Sends the app's REST calls and attaches a common set of headers to each one. One constructor
 * takes the credentials directly. The other reads the token, email and hardware id from the
 * ApiCredentials and user-details loadables, and tries several fallbacks while the email is still
 * empty. For every request, AddRequestHeaders calls GetHeaders. GetHeaders first checks that any
 * request type outside a fixed exempt list has a token, email and hardware id, then builds the
 * headers, including a SHA-256 MAC over the token, endpoint, post data and request time. Token and
 * EmailAddress are shared state: the auth and account-creation requests write new values into this
 * client after a successful response.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security;
using Newtonsoft.Json;
using CyleRia.Api.Requests;
using Utilizr;
using Utilizr.Extensions;
using Utilizr.Hardware;
using Utilizr.Rest;
using Utilizr.Util;
using Utilizr.Logging;
using Utilizr.Crypto;
using Utilizr.Info;
using Utilizr.Conversion;

namespace CyleRia.Api
{
    public class APIClient : RestClient
    {
        private const String LOG_CAT = "API_CLIENT";
        private const String API_VERSION = "v1";
        /// <summary>
        /// Base URL as given to the constructor or setter, without the API version; ServiceUrl adds
        /// the version when read.
        /// </summary>
        private String _serviceUrl;
        private SecureString _token;
        private String _emailAddress;
        private String _hardwareId;
        /// <summary>
        /// Every assignment, including the one in the constructor, logs the new address together
        /// with the caller's location.
        /// </summary>
        public String EmailAddress {
            get {
                return _emailAddress;
            }
            set {
                _emailAddress = value;
                Utilizr.Logging.Log.Info(LOG_CAT, Utilizr.Util.Stack.CallerInfo() + " Email changed to " + value);
            }
        }
        /// <summary>
        /// Session token kept as a SecureString; GetHeaders and GenerateMac turn it back into a
        /// plain string on each request. It stays null when the client is built for anonymous
        /// requests only.
        /// </summary>
        public SecureString Token {
            get {
                return _token;
            }
            set {
                _token = value;
            }
        }
        public String HardwareId {
            get {
                return _hardwareId;
            }
            set {
                _hardwareId = value;
                Utilizr.Logging.Log.Info(LOG_CAT, Utilizr.Util.Stack.CallerInfo() + " Hardware ID changed to " + value);
            }
        }
        /// <summary>
        /// Starts from the _osVersion field initializer, the running OS version, unless a caller
        /// overrides it.
        /// </summary>
        public String OSVersion {
            get {
                return _osVersion;
            }
            set {
                _osVersion = value;
            }
        }
        /// <summary>
        /// Must not be null once requests are sent, because GetHeaders reads its Major, Minor and
        /// Build parts.
        /// </summary>
        public Version AppVersion { get; set; }
        /// <summary>
        /// The version is appended with no separator, so a base of "…/api/" gives "…/api/v1" but a
        /// base of "…/api" would give "…/apiv1".
        /// </summary>
        public override String ServiceUrl {
            get {
                return _serviceUrl + API_VERSION;
            }
            set {
                _serviceUrl = value;
            }
        }
        /// <summary>
        /// Builds the header set for one request. Credentials are checked first, so an
        /// authenticated request made without them fails before any header exists. Any exception is
        /// logged and rethrown to the caller.
        /// </summary>
        public Dictionary<String, String> GetHeaders<TResponse>(String postData, AbstractRequest<TResponse> requestObj) {
            Dictionary<String, String> headers = new Dictionary<String, String>();
            try {
                // Computed once, in Unix seconds, so the time header and the MAC input carry
                // exactly the same value.
                Int32 requestTime = DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc);
                String token = SecureStringEx.ToUnsecureString(Token);
                // The check uses the exact runtime type, so a subclass of an exempt request type
                // still needs full credentials.
                if (!_noAuthSafeRequests.Contains(requestObj.GetType())) {
                    // A missing token, email or hardware id each causes an ArgumentException here.
                    if (StringEx.IsNullOrEmpty(token) || StringEx.IsNullOrEmpty(EmailAddress) || StringEx.IsNullOrEmpty(HardwareId)) {
                        String tokenState = StringEx.IsNullOrEmpty(token) ? "" : "";
                        throw new ArgumentException("" + requestObj.Endpoint + "" + tokenState + "" + EmailAddress + "" + HardwareId + "" + Utilizr.Util.Stack.CallerInfo() + "");
                    }
                }
                // The email header is added only when an address is present; the other headers are
                // set even when their values are null.
                if (StringEx.IsNotNullOrEmpty(EmailAddress)) {
                    headers[""] = EmailAddress;
                }
                headers[""] = requestTime.ToString();
                headers[""] = PLATFORM;
                headers[""] = HardwareId;
                // For an exempt request sent without a token, the MAC is built from an empty token
                // string.
                headers[""] = GenerateMac(requestTime, postData, requestObj);
                headers[""] = DeviceType();
                headers[""] = String.Format("", AppVersion.Major, AppVersion.Minor, AppVersion.Build);
                headers[""] = OSVersion;
                // Only a SHA-256 hash of the token goes to the log, never the token itself.
                String tokenHash = !String.IsNullOrEmpty(token) ? StringEx.HashSHA256(token) : "";
                Utilizr.Logging.Log.Info("", "", new Object[] { StringEx.format("", new Object[] { requestObj.Method, requestObj.Endpoint }), tokenHash });
            } catch (Exception ex) {
                Utilizr.Logging.Log.Exception("", ex, "");
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
            return headers;
        }
        /// <summary>
        /// Copies every entry from GetHeaders onto the outgoing request and skips any entry whose
        /// key is null or empty. Credential errors from GetHeaders propagate out of this method.
        /// </summary>
        public override void AddRequestHeaders<TResponse>(HttpWebRequest request, String postData, AbstractRequest<TResponse> requestObj) {
            foreach (KeyValuePair<String, String> header in GetHeaders(postData, requestObj)) {
                if (!String.IsNullOrEmpty(header.Key)) {
                    request.Headers[header.Key] = header.Value;
                }
            }
        }
        private String _osVersion = Environment.OSVersion.Version.ToString();
        /// <summary>
        /// The checks run in order (Windows, Android, iOS, Mac), and any other platform is reported
        /// as linux.
        /// </summary>
        private static readonly String PLATFORM = Utilizr.Info.Platform.IsWindows ? "windows" : Utilizr.Info.Platform.IsAndroid ? "android" : Utilizr.Info.Platform.IsIOS ? "ios" : Utilizr.Info.Platform.IsMac ? "macos" : "linux";
        /// <summary>
        /// Request types allowed to go out without a token, email or hardware id, such as version
        /// checks, sign-in, account creation and email recovery.
        /// </summary>
        private static readonly List<Type> _noAuthSafeRequests = new List<Type>() {
            typeof(GetVersionRequest),
            typeof(GetAccountChallengeRequest),
            typeof(IncrementBuildRequest),
            typeof(GetVersionRequest),
            typeof(AuthRequest),
            typeof(GetAuthKeyRequest),
            typeof(AuthEncRequest),
            typeof(CreateAccountRequest),
            typeof(GetAvLicenseRequest),
            typeof(GetAvRemediationLicenceRequest),
            typeof(RecoverEmailRequest),
            typeof(GetAuthTokenRequest)
        };
        /// <summary>
        /// Uses the credentials exactly as passed and does not touch the stored loadables.
        /// </summary>
        public APIClient(String serviceUrl, String email, SecureString token, String hardwareId, Version appVersion) : base(new JsonRestSerializer()) {
            _serviceUrl = serviceUrl;
            Token = token;
            EmailAddress = email;
            HardwareId = hardwareId;
            AppVersion = appVersion;
        }
        /// <summary>
        /// With anonymousRequestsOnly set, nothing is loaded: Token, EmailAddress and HardwareId
        /// stay null, so only exempt request types get past GetHeaders. readOnly is passed to
        /// GetHardwareId so that a newly generated id is not saved.
        /// </summary>
        public APIClient(String serviceUrl, Version appVersion, Boolean anonymousRequestsOnly = false, Boolean readOnly = false) : base(new JsonRestSerializer()) {
            _serviceUrl = serviceUrl;
            AppVersion = appVersion;
            if (!anonymousRequestsOnly) {
                Token = Loadable<ApiCredentials>.Instance.Token();
                EmailAddress = Loadable<CyleRia.User.Details>.Instance.EmailAddress;
                Utilizr.Logging.Log.Info(LOG_CAT, "");
                // Times the hardware-id lookup, which may generate a new id on first use.
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                HardwareId = Loadable<ApiCredentials>.Instance.GetHardwareId(readOnly);
                Utilizr.Logging.Log.Info(LOG_CAT, String.Format("", stopwatch.ElapsedMilliseconds));
                // Email fallbacks, each tried only while the address is still empty: reload the
                // user details, then use the backup address in ApiCredentials, then reload
                // ApiCredentials and read its backup address again.
                if (String.IsNullOrEmpty(EmailAddress)) {
                    Loadable<CyleRia.User.Details>.ReloadInstance();
                    EmailAddress = Loadable<CyleRia.User.Details>.Instance.EmailAddress;
                    Utilizr.Logging.Log.Info(LOG_CAT, "", new Object[] { String.IsNullOrEmpty(EmailAddress) });
                }
                if (String.IsNullOrEmpty(EmailAddress)) {
                    EmailAddress = Loadable<ApiCredentials>.Instance.BackupEmailAddress;
                    Utilizr.Logging.Log.Info(LOG_CAT, "", new Object[] { String.IsNullOrEmpty(EmailAddress) });
                }
                if (String.IsNullOrEmpty(EmailAddress)) {
                    Loadable<ApiCredentials>.ReloadInstance();
                    EmailAddress = Loadable<ApiCredentials>.Instance.BackupEmailAddress;
                    Utilizr.Logging.Log.Info(LOG_CAT, "", new Object[] { String.IsNullOrEmpty(EmailAddress) });
                }
            }
        }
        /// <summary>
        /// Puts the token, endpoint, post data and request time into one formatted string and
        /// returns its SHA-256 hash. If any of these inputs differs, the hash differs.
        /// </summary>
        private String GenerateMac<TResponse>(Int32 requestTime, String postData, AbstractRequest<TResponse> request) {
            String token = SecureStringEx.ToUnsecureString(Token);
            String macSource = String.Format("", new Object[] { token, "", request.Endpoint, postData, requestTime });
            return StringEx.HashSHA256(macSource);
        }
        /// <summary>
        /// Only Android and iOS tablets count as "tablet" and other Android or iOS devices as
        /// "mobile"; every other platform is "desktop".
        /// </summary>
        private String DeviceType() {
            if (Utilizr.Info.Platform.IsIOS || Utilizr.Info.Platform.IsAndroid) {
                if (Utilizr.Info.Platform.IsAndroidTablet || Utilizr.Info.Platform.IsIOSTablet) {
                    return "tablet";
                }
                return "mobile";
            }
            return "desktop";
        }
    }
}
