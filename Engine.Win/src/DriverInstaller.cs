using Utilizr;

namespace Engine.Win
{
    public static class DriverInstaller
    {
        /// <summary>
        /// Whether the installed driver came with another version of the program.
        /// </summary>
        public static bool RequiresDriverUpgrade()
        {
            var driver = Loadable<DriverState>.Instance;
            return driver.OnAccessDriverInstalled && driver.DriverVersion != SSApp.VERSION_STRING;
        }
    }
}
