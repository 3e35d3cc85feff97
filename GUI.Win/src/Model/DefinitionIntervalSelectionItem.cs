/*
 * Wraps one definition-update interval for a selection list and maps it to a localized label. The
 * interval is fixed at construction, so LocaleChange only raises "LocVal" to make bound views
 * re-read the label in the new language.
 */
using System.ComponentModel;
using JalleLix;
using GetText;
using static GetText.L;


namespace GUI.Win.Model
{
    public class DefinitionIntervalSelectionItem : INotifyPropertyChanged
    {
        public DefinitionUpdateInterval Selection { get; }


        /// <summary>
        /// The label is built on each read, so it reflects the current language; any interval not
        /// listed shows "Unknown".
        /// </summary>
        public ITranslatable DisplayValue => Selection switch
        {
            DefinitionUpdateInterval.Hourly => _i("Every hour"),
            DefinitionUpdateInterval.Every2Hours => _i("Every 2 hours"),
            DefinitionUpdateInterval.Every4Hours => _i("Every 4 hours"),
            DefinitionUpdateInterval.Every8Hours => _i("Every 8 hours"),
            DefinitionUpdateInterval.Every12Hours => _i("Every 12 hours"),
            DefinitionUpdateInterval.Daily => _i("Daily"),
            DefinitionUpdateInterval.Weekly => _i("Weekly"),
            DefinitionUpdateInterval.Manual => _i("Manually only"),
            _ => _i("Unknown")
        };


        public DefinitionIntervalSelectionItem(DefinitionUpdateInterval selection)
        {
            Selection = selection;
        }


        public void LocaleChange()
        {
            OnPropertyChanged("LocVal");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {

            foreach (var propertyName in propertyNames)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
