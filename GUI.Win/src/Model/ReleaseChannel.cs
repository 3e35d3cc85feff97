/*
 * Pairs a release channel identifier with a translatable display name. Both are fixed at
 * construction, and change notification exists only to refresh the display name.
 */
using System.ComponentModel;
using GetText;

namespace GUI.Win.Model
{
    public class ReleaseChannel: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public string Channel
        {
            get;
        } 

        public ITranslatable HumanReadable
        {
            get;
        } 

        public ReleaseChannel(string channel, ITranslatable humanReadable)
        {
            Channel = channel;
            HumanReadable = humanReadable;
        }

        /// <summary>
        /// HumanReadable never changes here, so this call is what makes bindings re-read its text
        /// after a language switch.
        /// </summary>
        public void InvalidateLocale()
        {
            OnPropertyChanged(nameof(HumanReadable));
        }

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
