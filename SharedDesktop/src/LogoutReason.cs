/*
 * Logout causes: a user action or an API error.
 */
namespace SharedDesktop
{
    public enum LogoutReason
    {
        UserAction,
        APIError,
    }
}
