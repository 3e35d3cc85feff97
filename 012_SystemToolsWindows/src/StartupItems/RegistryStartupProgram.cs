using System;

namespace SystemToolsWindows.StartupItems
{
    /// <summary>
    /// Enables or disables a startup program registered as a registry Run value.
    /// </summary>
    public static class RegistryStartupProgram
    {
        public static bool Enable(StartupProgramEventArgs item, StartupProgramData data, string userSID) => throw new NotImplementedException();

        public static bool Disable(StartupProgramEventArgs item, StartupProgramData data, string userSID) => throw new NotImplementedException();
    }
}
