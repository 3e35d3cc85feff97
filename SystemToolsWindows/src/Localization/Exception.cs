namespace Localization
{
    /// <summary>
    /// Error texts of the system tools.
    /// </summary>
    internal static class Exception
    {
        public const string ERROR = "Error";
    }
}
