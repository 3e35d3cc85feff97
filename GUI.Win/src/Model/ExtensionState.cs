/*
 * Seven extension states, numbered 0 (BrowserRequired) to 6 (ComingSoon) in order.
 */
namespace GUI.Win.Model
{
    public enum ExtensionState
    {
        BrowserRequired,
        Unknown,
        NotInstalled,
        Enabled,
        Disabled,
        InstalledButStateUnknown,
        ComingSoon
    }
}
