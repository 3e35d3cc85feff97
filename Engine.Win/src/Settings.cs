namespace Engine.Win
{
    /// <summary>
    /// The engine's fixed settings.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The crash-report key, the placeholder the GUI's and the extension host's crash handlers also use.
        /// </summary>
        public const string RAYGUN_API_KEY = "YOUR_RAYGUN_API_KEY";
    }
}
