/*
 * Holds the account's credentials and VPN secrets in one loadable, stored as Cache.dat in the app
 * data directory. Secrets are kept only in encrypted form. Each pair of same-named methods writes
 * a value through encrypt and reads it back through decrypt as a SecureString, returning null when
 * nothing is stored. Both encrypt and decrypt derive one key from _key and three characters of
 * yek_. GetHardwareId creates the device id on first use and can save it. Several setters log each
 * change together with the caller's location.
 */
using System;
using System.IO;
using System.Security;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Crypto;
using Utilizr.Hardware;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Rest;

namespace CyleRia.Api
{
    public class ApiCredentials : Loadable<ApiCredentials>
    {
        private const String LOG_CAT = "API_CREDENTIALS_LOADABLE";
        private String _key = "oc]DlXOcB.pC4.CB";
        private String yek_ = "fiJH#jNqdZEbAx$L2#~3";
        private String _encryptedToken;
        private String _passwordSecure;
        private Int32 _ssoExpiryTimestamp;
        private String _hardwareId;
        private String _encryptedSsoToken;
        /// <summary>
        /// The private field carries the "VpnToken" JSON value while the public property is
        /// JsonIgnore. Loading therefore sets the field directly, and the property setter's reset
        /// of EncryptedDalrotiaVpnTokenAuth does not run.
        /// </summary>
        [JsonProperty("VpnToken")]
        private String _encryptedDalrotiaVpnToken;
        /// <summary>
        /// Checks only that an encrypted token is stored; it says nothing about whether the token
        /// is still accepted.
        /// </summary>
        public Boolean IsLoggedIn {
            get {
                return !StringEx.IsNullOrEmpty(EncryptedToken);
            }
        }
        public Int32 SSOExpiryTimestamp {
            get {
                return _ssoExpiryTimestamp;
            }
            set {
                _ssoExpiryTimestamp = value;
                Utilizr.Logging.Log.Info("API_CREDENTIALS_LOADABLE", String.Format("{0} SSO expiry timestamp set to {1}", Utilizr.Util.Stack.CallerInfo(), value));
            }
        }
        public String PasswordSecure {
            get {
                return _passwordSecure;
            }
            set {
                _passwordSecure = value;
                Utilizr.Logging.Log.Info("API_CREDENTIALS_LOADABLE", Utilizr.Util.Stack.CallerInfo() + " Password changed");
            }
        }
        public String EncryptedToken {
            get {
                return _encryptedToken;
            }
            set {
                _encryptedToken = value;
                Utilizr.Logging.Log.Info("API_CREDENTIALS_LOADABLE", Utilizr.Util.Stack.CallerInfo() + " Encrypted Token changed");
            }
        }
        /// <summary>
        /// Stored under the JSON name "EmailAddress"; APIClient falls back to it when the user
        /// details have no address.
        /// </summary>
        [JsonProperty(PropertyName = "EmailAddress")]
        public String BackupEmailAddress { get; set; }
        public String EncryptedSharedSecret { get; set; }
        [JsonProperty("EncryptedVpnCertificate")]
        public String EncryptedWindscribeVpnCertificate { get; set; }
        [JsonProperty("EncryptedVpnPassword")]
        public String EncryptedWindscribeVpnPassword { get; set; }
        [JsonProperty("EncryptedVpnIkevPassword")]
        public String EncryptedWindscribeVpnIkevPassword { get; set; }
        [JsonIgnore]
        public String EncryptedDalrotiaVpnToken {
            get {
                return _encryptedDalrotiaVpnToken;
            }
            set {
                _encryptedDalrotiaVpnToken = value;
                EncryptedDalrotiaVpnTokenAuth = false;
            }
        }
        [JsonProperty("VpnTokenAuth")]
        public Boolean EncryptedDalrotiaVpnTokenAuth { get; set; }
        [JsonProperty("VpnTokenExpires")]
        public Int64 EncryptedDalrotiaVpnTokenExpires { get; set; }
        [JsonProperty("VpnUser")]
        public String DalrotiaVpnUser { get; set; }
        public String EncryptedSSOToken {
            get {
                return _encryptedSsoToken;
            }
            set {
                _encryptedSsoToken = value;
                Utilizr.Logging.Log.Info("API_CREDENTIALS_LOADABLE", Utilizr.Util.Stack.CallerInfo() + " Encrypted SSOToken changed");
            }
        }
        public String SSOQueryParam { get; set; }
        public String EncryptedPushToken { get; set; }
        public Int32 PushTokenExpiryTimestamp { get; set; }
        public String PushChannel { get; set; }
        /// <summary>
        /// Private but still serialized through JsonProperty; other code reaches it only through
        /// GetHardwareId.
        /// </summary>
        [JsonProperty]
        private String HardwareId {
            get {
                return _hardwareId;
            }
            set {
                _hardwareId = value;
                Utilizr.Logging.Log.Info("API_CREDENTIALS_LOADABLE", Utilizr.Util.Stack.CallerInfo() + " Hardware ID changed to " + value);
            }
        }
        /// <summary>
        /// If no id is stored, generates one with UniqueID and starts an async save unless readOnly
        /// is set. With readOnly the new id exists only in memory, so a later load without a save
        /// will generate a different one.
        /// </summary>
        public String GetHardwareId(Boolean readOnly = false) {
            if (StringEx.IsNullOrEmpty(HardwareId)) {
                HardwareId = UniqueID.GenerateUniqueHardwareID();
                if (!readOnly) {
                    SaveAsync();
                }
            }
            return HardwareId;
        }
        public String Id { get; set; }
        /// <summary>
        /// Encrypts the new password into PasswordSecure; like the other secret setters here, it
        /// does not save the loadable by itself.
        /// </summary>
        public void Pwd(String newPwd) {
            PasswordSecure = encrypt(newPwd);
        }
        public SecureString Pwd() {
            if (StringEx.IsNullOrEmpty(PasswordSecure)) {
                return null;
            }
            return SecureStringEx.ToSecureString(decrypt(PasswordSecure));
        }
        /// <summary>
        /// Stores the session token encrypted; APIClient's loading constructor reads it back
        /// through Token().
        /// </summary>
        public void Token(String token) {
            EncryptedToken = encrypt(token);
        }
        public SecureString Token() {
            if (StringEx.IsNullOrEmpty(EncryptedToken)) {
                return null;
            }
            return SecureStringEx.ToSecureString(decrypt(EncryptedToken));
        }
        public void VpnSharedSecretWindscribe(String secret) {
            EncryptedSharedSecret = encrypt(secret);
        }
        public SecureString VpnSharedSecretWindscribe() {
            if (StringEx.IsNullOrEmpty(EncryptedSharedSecret)) {
                return null;
            }
            return SecureStringEx.ToSecureString(decrypt(EncryptedSharedSecret));
        }
        public void VpnCertWindscribe(String secret) {
            EncryptedWindscribeVpnCertificate = encrypt(secret);
        }
        public SecureString VpnCertWindscribe() {
            if (StringEx.IsNullOrEmpty(EncryptedWindscribeVpnCertificate)) {
                return null;
            }
            return SecureStringEx.ToSecureString(decrypt(EncryptedWindscribeVpnCertificate));
        }
        public void VpnPasswordWindscribe(String password) {
            EncryptedWindscribeVpnPassword = encrypt(password);
        }
        public SecureString VpnPasswordWindscribe() {
            if (StringEx.IsNullOrEmpty(EncryptedWindscribeVpnPassword)) {
                return null;
            }
            return SecureStringEx.ToSecureString(decrypt(EncryptedWindscribeVpnPassword));
        }
        public void VpnIkevPasswordWindscribe(String password) {
            EncryptedWindscribeVpnIkevPassword = encrypt(password);
        }
        public SecureString VpnIkevPasswordWindscribe() {
            if (StringEx.IsNullOrEmpty(EncryptedWindscribeVpnIkevPassword)) {
                return null;
            }
            return SecureStringEx.ToSecureString(decrypt(EncryptedWindscribeVpnIkevPassword));
        }
        public void SSOToken(String ssoToken) {
            EncryptedSSOToken = encrypt(ssoToken);
        }
        public SecureString SSOToken() {
            if (StringEx.IsNullOrEmpty(EncryptedSSOToken)) {
                return null;
            }
            return SecureStringEx.ToSecureString(decrypt(EncryptedSSOToken));
        }
        public SecureString PushToken() {
            if (StringEx.IsNullOrEmpty(EncryptedPushToken)) {
                return null;
            }
            return SecureStringEx.ToSecureString(decrypt(EncryptedPushToken));
        }
        public void PushToken(String pushToken) {
            EncryptedPushToken = encrypt(pushToken);
        }
        /// <summary>
        /// The key is _key followed by the characters of yek_ at indexes 0, 3 and 2, in that order.
        /// Changing either string means stored secrets can no longer be decrypted.
        /// </summary>
        private String encrypt(String source) {
            return StringEncrypter.EncryptString(source, _key + yek_[0] + yek_[3] + yek_[2]);
        }
        private String decrypt(String source) {
            return StringEncrypter.DecryptString(source, _key + yek_[0] + yek_[3] + yek_[2]);
        }
        /// <summary>
        /// Both hooks return their input unchanged, so no extra transform is applied to the
        /// serialized text beyond the per-field encryption.
        /// </summary>
        protected override String CustomDeserializeStep(String source) {
            return source;
        }
        protected override String CustomSerializeStep(String source) {
            return source;
        }
        /// <summary>
        /// The credentials file sits in AppInfo.DataDirectory, so changing the file name here
        /// orphans existing saved credentials.
        /// </summary>
        protected override String getLoadPath() {
            return Path.Combine(AppInfo.DataDirectory, "Cache.dat");
        }
    }
}
