namespace CyleRia.Api.Constants
{
    /// <summary>
    /// Endpoints, masks and log texts shared by the account API requests.
    /// </summary>
    public static class ApiStrings
    {
        public const string CheckDeviceLicenceEndpoint = "v1/device/check-licence";
        public const string PushTokenEndpoint = "v1/device/push-token";
        /// <summary>
        /// {0}: 1 to ask for fresh credentials, else 0.
        /// </summary>
        public const string VpnAccount = "v1/vpn/account?forceFresh={0}";
        public const string VpnAccountExpiry = "v1/vpn/account-expiry";
        public const string DalrotiaVpnAccount = "v1/dalrotia/getDalrotiaVpnAccount";
        /// <summary>
        /// {0}: the app name in lower case; {1}: 1 to make a fresh code, else 0.
        /// </summary>
        public const string GetMobileDownloadQrCode = "v1/mobile/qr-code/{0}?forceFresh={1}";

        public const string MaskedValue = "[REDACTED]";
        public const string SecureToken = "[SECURE TOKEN]";
        public const string EmailAddress = "[EMAIL ADDRESS]";

        public const string ErrorInAuthenticate = "Error in authenticate";
        public const string EmptyApiToken = "The response holds no API token";
        public const string EmptyEmailAddress = "The response holds no email address";
        public const string ApiTokenArgument = "token";
        public const string EmailAddressArgument = "email";
        public const string SuccessfulAuthenticateForUser = "Successful authenticate for user ";

        /// <summary>
        /// A backslash, as JSON escapes put it before '/' in base64 text.
        /// </summary>
        public const string EscapedBackslashInEndpoint = "\\";
        public const string EmptyString = "";
        public const string PostSmartScanColour = "#FF0000";
    }
}
