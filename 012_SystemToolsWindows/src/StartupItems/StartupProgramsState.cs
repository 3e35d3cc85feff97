using System;
using System.Collections.Generic;

namespace SystemToolsWindows.StartupItems
{
    /// <summary>
    /// The startup programs the user disabled, kept in a JSON file so they can be listed and enabled again.
    /// </summary>
    public class StartupProgramsState
    {
        public string JsonFilePath => throw new NotImplementedException();

        public string FileOutputDirectory => throw new NotImplementedException();

        public void GetAllDisabled(out List<StartupProgramEventArgs> disabled) => throw new NotImplementedException();

        public void RemoveDuplicates(StartupProgramEventArgs item) => throw new NotImplementedException();

        public bool Enable(StartupProgramEventArgs item) => throw new NotImplementedException();

        public bool Disable(StartupProgramEventArgs item) => throw new NotImplementedException();
    }
}
