/*
 * Wraps a scan file-extension selection so a list can show a translated label for it. The label is
 * rebuilt on every read, and LocaleChange prompts bindings to read it again.
 */
using System.ComponentModel;
using JalleLix;
using GetText;

namespace GUI.Win.Model
{
    public class ScanFileExtensionSelectionWrapper: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public ScanFileExtensionSelection Selection { get; }
        public ITranslatable FriendlyName
        {
            get
            {
                // Three values map to fixed labels. Any other value yields an empty translatable
                // instead of throwing, so the list shows a blank entry.
                switch(Selection)
                {
                    case ScanFileExtensionSelection.All:
                        return L._i("Scan all file types");
                    case ScanFileExtensionSelection.Optimized:
                        return L._i("Optimized");
                    case ScanFileExtensionSelection.OwnExtensions:
                        return L._i("Scan specific file types");
                    default:
                        return string.Empty.WrapAsTranslatable();
                }
            }
        }

        public ScanFileExtensionSelectionWrapper(ScanFileExtensionSelection selection)
        {
            Selection = selection;
        }

        /// <summary>
        /// Selection never changes, so this is how the label gets refreshed.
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
