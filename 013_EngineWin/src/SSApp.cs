using CyleRia.Api;
using GetText;
using Utilizr;
using Utilizr.Logging;

namespace Engine.Win
{
    /// <summary>
    /// The application: its version and its state.
    /// </summary>
    public class SSApp
    {
        public static readonly string VERSION_STRING = typeof(SSApp).Assembly.GetName().Version.ToString();

        public static class AppState
        {
            private const string LogCat = "app-state";

            /// <summary>
            /// Whether the user is signed in to the account.
            /// </summary>
            public static bool IsLoggedIn => Loadable<ApiCredentials>.Instance.IsLoggedIn;

            /// <summary>
            /// Takes up the user's language. No translation catalogues ship, so the texts stay in English.
            /// </summary>
            public static void SetLanguage()
            {
                Log.Info(LogCat, "Language: " + L.CurrentLanguage);
            }
        }
    }
}
