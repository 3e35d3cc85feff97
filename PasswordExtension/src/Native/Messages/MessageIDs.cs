using Utilizr;

namespace PasswordExtension.Native.Messages
{
  /// <summary>
  /// Each ID is fetched from UIStrings on every read rather than cached, so the values are only
  /// known at runtime and cannot be used as switch case labels.
  /// </summary>
  public static class MessageIDs
  {
    public static string DomainList => UIStrings.Instance().VsDvpqJsEjvdClF();

    public static string Password => UIStrings.Instance().ZeLGzWhayWuQC();

    /// <summary>
    /// Sent back when a Pwd request is made whilst the PM pwd vault is locked and needs to be unlocked first.
    /// This is the main mechanism for the user to select that the Password Vault needs to be unlocked.
    /// </summary>
    public static string UnlockRequired => UIStrings.Instance().lMgOdIxLYGbGCc();

    /// <summary>
    /// Attempt to unlock the PM pwd vault
    /// </summary>
    public static string UnlockAttempt => UIStrings.Instance().NDUAtkhhHoosVEr();

    /// <summary>
    /// Sent back when a request has been made before the Crc has been setup.
    /// This is the main mechanism for the user to select that the Password Vault needs to have a master pwd setup
    /// </summary>
    public static string CrcNeeded => UIStrings.Instance().SidovOGNFmVHfjK();

    /// <summary>
    /// Sent back when a request has been made before the extension has authenticated with the running password manager.
    /// This is the main mechanism for the user to select login or to open password manager if it is not open
    /// </summary>
    public static string LoginNeeded => UIStrings.Instance().oivldprfAzFzomp();

    public static string CriticalError => UIStrings.Instance().qeZfgjATBJEDUJz();

    public static string LockStateCheck => UIStrings.Instance().GOYCffynHglOEd();

    public static string CreateEntry => UIStrings.Instance().NVvKQhbqxxXAOsW();
    
    public static string HasEntry => UIStrings.Instance().yIHxaDSRDdMWrMp();

    public static string SaveDiscoveredEntry => UIStrings.Instance().xIWyRKCoSYFMgDn();

    /// <summary>
    /// Singular here, while the service method is UpdateDiscoveredEntries; the update response is
    /// tagged with this ID.
    /// </summary>
    public static string UpdateDiscoveredEntry => UIStrings.Instance().JaRsslgidtIwRUY();
  }
  /// <summary>
  /// Browser identifiers, resolved from UIStrings in the same way as the message IDs.
  /// </summary>
  public static class BrowserIDs
  {
    public static string All => UIStrings.Instance().QiHzjglIAbSTnRd();

    public static string Chrome => UIStrings.Instance().QBmYyyNZPOPkkgc();

    public static string Firefox => UIStrings.Instance().emeNxxFzfqVkNEg();
  }
}
