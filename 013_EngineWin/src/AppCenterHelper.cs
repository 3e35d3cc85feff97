using Utilizr.Logging;

namespace Engine.Win
{
    /// <summary>
    /// Usage analytics through App Center, whose SDK is not part of this build: nothing is sent.
    /// </summary>
    public static class AppCenterHelper
    {
        public static void Initialise()
        {
            Log.Info("app-center", "Analytics are off: App Center is not part of this build");
        }
    }
}
