using System.ComponentModel;
using Utilizr.Extensions;

namespace GUI.Win.Model
{
    /// <summary>
    /// One choice of how often the web shield's offline definitions are updated, held in milliseconds, for a list.
    /// </summary>
    public class WebshieldUpdateFrequency : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public long Frequency { get; }

        public string FrequencyText => Frequency.ToDurationFromMilliseconds(maxUnit: MaxDurationUnit.Hours);

        public WebshieldUpdateFrequency(long frequency)
        {
            Frequency = frequency;
        }

        /// <summary>
        /// Raised so the text is read again in the current language.
        /// </summary>
        public void LocaleChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FrequencyText)));
        }
    }
}
