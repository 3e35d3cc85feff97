/*
 * Enumerates setup screen modes.
 */
namespace GUI.Win.ViewModel
{
    public enum SetupGuiMode
    {
        LoginSignup,
        IntroAnimation,
        AnonymousComplete,
        AnonymousCompleteLoginToPaid,
        AnonymousCompleteLoginToPaidSetup,
        /// <summary>
        /// Alias of LoginSignup, so both equal 0.
        /// </summary>
        Login = LoginSignup
    }
}
