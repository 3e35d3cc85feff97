/*
 * Bindable row for the post-smart-scan summary, holding a translatable category and message, an
 * icon string and a red-ellipse flag. Each setter ignores an equal value and otherwise raises
 * PropertyChanged for its own name. InvalidateLocale lets the owner refresh translated text
 * without replacing the objects.
 */
using System.ComponentModel;
using GetText;

namespace GUI.Win.Model
{
    public class PostSmartScanItem: INotifyPropertyChanged
    {
        private ITranslatable _category;
        private ITranslatable _message;
        private string _icon;
        private bool _isRedEllipse;

        /// <inheritdoc/>
        public event PropertyChangedEventHandler? PropertyChanged;

        public ITranslatable Category
        {
            get => _category;
            set
            {
                // Static object.Equals treats two nulls as equal and otherwise uses the instance's
                // Equals, so an equal value raises no event.
                if(Equals(_category, value)) return;
                _category = value;
                OnPropertyChanged(nameof(Category));
            }
        }

        public ITranslatable Message
        {
            get => _message;
            set
            {
                if(Equals(_message, value)) return;
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public string Icon
        {        
            get => _icon;
            set
            {
                // Ordinal comparison, so icon strings that differ only by case count as a change.
                if(string.Equals(_icon, value, System.StringComparison.Ordinal)) return;
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public bool IsRedEllipse
        {
            get => _isRedEllipse;
            set
            {
                if(_isRedEllipse == value) return;
                _isRedEllipse = value;
                OnPropertyChanged(nameof(IsRedEllipse));
            }
        }

        /// <summary>
        /// Category and Message keep the same objects. Re-raising their names makes bindings read
        /// them again in the current language.
        /// </summary>
        internal void InvalidateLocale()
        {
            OnPropertyChanged(nameof(Category), nameof(Message));
        }

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
