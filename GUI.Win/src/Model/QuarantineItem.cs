/*
 * Wraps an engine quarantine record for a list view. It adds a Selected flag and derived display
 * values: file name, threat name and type, local quarantine time and a date-only string. Every
 * derived property reads through Item, so replacing Item is what refreshes them all.
 */
using System;
using System.IO;
using JalleLix;
using Utilizr.Conversion;
using Utilzr.WPF;

namespace GUI.Win.Model
{
    public class QuarantineItem: ParentViewModel
    {
        private bool _selected;
        private JalleLix.QuarantineItem _item;

        public JalleLix.QuarantineItem Item
        {
            get => _item;
            set
            {
                // Each derived getter dereferences Item, so reading them with a null Item throws.
                // Notifying them here moves bound fields to the new record.
                if(Equals(_item, value)) return;
                _item = value;
                OnPropertyChanged(nameof(ThreatType));
                OnPropertyChanged(nameof(ThreatName));
                OnPropertyChanged(nameof(OriginalPath));
                OnPropertyChanged(nameof(FileName));
                OnPropertyChanged(nameof(QuarantineTimeLocal));
                OnPropertyChanged(nameof(QuarantineTimeFormatted));
                OnPropertyChanged(nameof(Item));
                OnPropertyChanged(nameof(Item), nameof(ThreatName), nameof(ThreatType), nameof(OriginalPath), nameof(QuarantineTimeLocal));
            }
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                if(_selected == value) return;
                _selected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }

        /// <summary>
        /// Example: an OriginalPath of C:\data\a.exe gives a FileName of a.exe.
        /// </summary>
        public string FileName => Path.GetFileName(OriginalPath);

        public string OriginalPath => Item.OriginalPath;
        /// <summary>
        /// The stored UTC value is first made a DateTime marked as UTC, so ToLocalTime shifts it by
        /// the machine's offset rather than treating it as already local.
        /// </summary>
        public DateTime QuarantineTimeLocal => DateTimeExtensions.ToDateTime(Item.QuarantineTimeUtc, System.DateTimeKind.Utc).ToLocalTime();
        public string ThreatName => Item.MalwareName;
        /// <summary>
        /// Year-month-day only; the time of day is dropped.
        /// </summary>
        public string QuarantineTimeFormatted => QuarantineTimeLocal.ToString("yyyy-MM-dd");
        public string ThreatType => Item.MalwareType;

        public QuarantineItem(JalleLix.QuarantineItem item)
        {
            Item = item;
        }
    }
}
