/*
 * Wraps one auto-lock unsaved-document choice with a localized label for display in a list.
 * "LocVal" is the change name raised so bindings re-read translated text after the action or the
 * language changes.
 */
using System.ComponentModel;
using GetText;
using SharedDesktop.Model;
using static GetText.L;


namespace GUI.Win.Model
{
    public class AutoLockUnsavedActionItem : INotifyPropertyChanged
    {
        private AutoLockUnsavedAction _action;

        public event PropertyChangedEventHandler PropertyChanged;

        public AutoLockUnsavedAction Action
        {
            get => _action;
            set
            {
                if (_action != value)
                {
                    _action = value;
                    OnPropertyChanged(nameof(Action), "LocVal");
                }
            }
        }
        /// <summary>
        /// Values other than Cancel and Ignore get an empty label rather than an error.
        /// </summary>
        public ITranslatable ActionText => Action switch
        {
            AutoLockUnsavedAction.Cancel => _i("Cancel PC shutdown"),
            AutoLockUnsavedAction.Ignore => _i("Ignore, lock with unsaved documents"),
            _ => "".WrapAsTranslatable()
        };


        public AutoLockUnsavedActionItem(AutoLockUnsavedAction action)
        {
            Action = action;
        }


        public void LocaleChanged()
        {
            OnPropertyChanged("LocVal");
        }

        /// <summary>
        /// Raises one event per name, in the order given; with no subscribers nothing happens.
        /// </summary>
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
