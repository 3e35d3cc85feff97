namespace SharedDesktop.Website
{
    /// <summary>
    /// Adding members at the end keeps the numeric values of existing URLs unchanged if they are
    /// stored or mapped by number.
    /// </summary>
    public enum SS_URL
    {
        HOME,
        HELP,
        HELP_NOT_LOGGED_IN,
        ACCOUNT,
        UPGRADE,
        FORGOT_PASSWORD,
        SIGNUP,
        TERMS,
        TERMS_AUTO_RENEW,
        TERMS_CANCEL_RENEW,
        PRIVACY,
        POST_SIGNUP,
        ADD_DEVICE,
        CONTACT_SUPPORT,
        VPN_UPGRADE,
        VPN_LEARN_MORE,
        VPN_ADD_DEVICE,
        ADBLOCK_UPGRADE,
        PWD_VAULT_UPGRADE,
        PWD_VAULT_DOWNLOAD,
        PWD_VAULT_INSTALL_GUIDE,
        PWD_VAULT_UNINSTALL_GUIDE,
        BILLING,
        ADBLOCK_INSTALL,
        TOTAL_ADBLOCK_INSTALL,
        ID_PROTECT_UPGRADE,
        ID_PROTECT_MANAGE,
        PRE_RENEWAL,
        RENEWAL,
        MANAGE_EMAIL,
        REVIEW,
        MANAGE_DEVICES,
        SUBMIT_MALICIOUS_URL,
        DATA_BREACH_RESULTS,
        MOBILE_DOWNLOAD,
        MOBILE_DOWNLOAD_PLAY_STORE,
        MOBILE_DOWNLOAD_APPLE_STORE,
        FRIENDS_FAMILY_SHARE,
        SSL_TLS_ERROR,
        TOTAL_PASSWORD_BUY,
        TOTAL_PASSWORD_INSTALL,
    }
}
