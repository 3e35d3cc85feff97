/*
 * Three browser states: NotInstalled (0), Installed (1) and Default (2).
 */
namespace GUI.Win.Model
{
    public enum BrowserState
    {
        NotInstalled,
        Installed,
        Default
    }
}
