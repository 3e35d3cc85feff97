/*
 * Wraps a scheduled scan type for binding and maps it to a translated label, built on each read of
 * FriendlyName. LocaleChange raises that property again so a language switch shows the new text.
 */
using System.ComponentModel;
using GetText;
using SharedDesktop;

namespace GUI.Win.Model
{
    public class ScheduledScanTypeWrapper: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public ScheduledScanType ScanType { get; }
        public ITranslatable FriendlyName
        {
            get
            {
                // QuickScan, FullScan and SmartScan have labels. Any other value gives an empty
                // translatable, so the bound entry is blank rather than an error.
                switch(ScanType)
                {
                    case ScheduledScanType.QuickScan:
                        return L._i("&Quick Scan");
                    case ScheduledScanType.FullScan:
                        return L._i("&Full Scan");
                    case ScheduledScanType.SmartScan:
                        return L._i("&Smart Scan");
                    default:
                        return string.Empty.WrapAsTranslatable();
                }
            }
        }

        public ScheduledScanTypeWrapper(ScheduledScanType scanType)
        {
            ScanType = scanType;
        }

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
