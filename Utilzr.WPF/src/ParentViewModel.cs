using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Utilzr.WPF
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for one or several properties and gives a log category.
    /// </summary>
    public abstract class ParentViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The log category of the view model: its class name.
        /// </summary>
        protected string LogCat => GetType().Name;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
                OnPropertyChanged(name);
        }
    }
}
