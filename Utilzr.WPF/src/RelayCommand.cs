using System;
using System.Windows.Input;

namespace Utilzr.WPF
{
    /// <summary>
    /// An ICommand that runs the given action and can always execute. It touches no WPF type (ICommand lives in
    /// System.dll), so code that builds commands also runs where WPF does not.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        /// <summary>
        /// Never raised: whether the command can execute does not change.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public RelayCommand(Action<object> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }
}
