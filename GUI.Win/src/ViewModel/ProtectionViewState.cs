/*
 * Enumerates four protection view states, numbered 0 to 3 in order.
 */
namespace GUI.Win.ViewModel
{
    public enum ProtectionViewState
    {
        PROTECTED,
        DISABLED_FREE,
        DISABLED,
        BUSY
    }
}
