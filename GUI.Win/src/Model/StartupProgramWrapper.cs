/*
 * Wraps a startup program entry for binding and ties a caller-supplied check to it. Code holding
 * the wrapper can then run the check without passing the entry.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using SystemToolsWindows.StartupItems;

namespace GUI.Win.Model
{
    [DebuggerDisplay("Name = {StartupProgram.Name}")]
    public class StartupProgramWrapper: INotifyPropertyChanged
    {
        /// <inheritdoc/>
        public event PropertyChangedEventHandler? PropertyChanged;

        public StartupProgramEventArgs StartupProgram { get; }
        public Func<bool> PreToggledCheck { get; }

        public StartupProgramWrapper(StartupProgramEventArgs startupProgram, Func<StartupProgramEventArgs, bool> preToggledCheck)
        {
            StartupProgram = startupProgram;
            // The lambda reads StartupProgram when invoked. Since that property is get-only, each
            // call checks the same entry.
            PreToggledCheck = () => preToggledCheck(StartupProgram);
        }

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
