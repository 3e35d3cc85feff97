/*
 * Pairs a translatable caption with a plain string item for a confirmation list. Both are fixed at
 * construction, so the only notification is "LocVal" from InvalidateLocale, which lets bound views
 * refresh the caption after a language change.
 */
using System.ComponentModel;
using GetText;

namespace GUI.Win.Model
{
    public class ConfirmationListItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ITranslatable Text { get; }
        public string Item { get; }

        public ConfirmationListItem(ITranslatable text, string item)
        {
            Text = text;
            Item = item;
        }

        public void InvalidateLocale() 
        {
            OnPropertyChanged("LocVal");
        }

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            
            foreach (var propertyName in propertyNames)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
