/*
 * Wraps a scheduled scan interval for binding. Its translated label comes from ToFriendlyString on
 * each read of FriendlyName.
 */
using System.ComponentModel;
using GetText;
using SharedDesktop;

namespace GUI.Win.Model
{
    public class ScheduledScanIntervalEnumWrapper: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public ScheduledScanInterval Internval { get; }
        public ITranslatable FriendlyName => Internval.ToFriendlyString();

        public ScheduledScanIntervalEnumWrapper(ScheduledScanInterval interval)
        {
            Internval = interval;
        }

        /// <summary>
        /// The interval is fixed, so this call is what makes bindings read FriendlyName again after
        /// a language switch.
        /// </summary>
        public void LocaleChange()
        {
            OnPropertyChanged(nameof(FriendlyName));
        }

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
