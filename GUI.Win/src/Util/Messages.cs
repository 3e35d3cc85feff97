/*
 * Message type numbers: NotSpecified is 0 and FirewallNotification is 1.
 */
namespace GUI.Win.Util
{
    public static class Messages
    {
        public const uint NotSpecified = 0;
        public const uint FirewallNotification = 1;
    }
}
