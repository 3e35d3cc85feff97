/*
 * Holds labelled counters for display, each with a localized caption, a count and a formatted
 * count string. The base class stores a single Total, the plural variant picks singular or plural
 * wording from that count, and the antivirus variant derives Total from three per-category counts
 * it keeps itself. Each setter or update raises the affected property names plus "LocVal" so bound
 * text is re-read. Clone copies label, formatter and counts into a new instance, and the
 * ClearTotals extension resets a whole list through each item's own ClearTotal.
 */
using System;
using System.ComponentModel;
using JalleLix;
using GetText;
using PropertyChanged;
using SharedDesktop.UI;
using Utilizr;

namespace GUI.Win.Model
{
    [AddINotifyPropertyChangedInterface]
    public class DataPointInfo : INotifyPropertyChanged, ICloneable
    {
        private ITranslatable _text;
        private long _total;

        /// <summary>
        /// Optional formatter for TotalString; when it is null the plain number is shown, e.g. 1500
        /// becomes "1500".
        /// </summary>
        protected readonly Func<long, string> _customStringFormat;

        public event PropertyChangedEventHandler PropertyChanged;

        public ITranslatable Text
        {
            get => _text;
            set
            {
                if (object.Equals(_text, value))
                    return;

                _text = value;
                OnPropertyChanged("LocVal");
            }
        }

        public virtual long Total
        {
            get => _total;
            set
            {
                if (_total == value)
                    return;

                _total = value;
                // TotalString and the localized text depend on the count, so they are announced
                // together with it.
                OnPropertyChanged(nameof(Total), nameof(TotalString), "LocVal");
            }
        }

        public string TotalString => _customStringFormat?.Invoke(Total) ?? Total.ToString();

        public DataPointInfo(ITranslatable text, Func<long, string> customStringFormat = null)
        {
            Text               = text;
            _customStringFormat = customStringFormat;
        }

        public void InvalidateLocale()
        {
            OnPropertyChanged("LocVal", nameof(TotalString));
        }

        public virtual void ClearTotal()
        {
            Total = 0;
        }

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        public virtual object Clone()
        {
            // The label is rebuilt from its English text, so the copy gets its own translatable
            // rather than sharing the original's.
            return new DataPointInfo(L._i(Text.English), _customStringFormat) { Total = Total };
        }
    }

    public class DataPointInfoPlural : DataPointInfo
    {
        private readonly string _singularText;
        private readonly string _pluralText;

        /// <summary>
        /// Only the getter is overridden; assignment still goes through the base setter, which
        /// Clone relies on.
        /// </summary>
        public override long Total => base.Total;

        public DataPointInfoPlural(string singular, string plural, Func<long, string> customStringFormat = null) : base(null, customStringFormat)
        {
            _singularText = singular;
            _pluralText   = plural;
            // Passes a delegate that reads Total, so the singular or plural wording follows the
            // count each time it is evaluated.
            Text = L._ip(singular, plural, () => Total);
        }

        public override object Clone()
        {
            return new DataPointInfoPlural(_singularText, _pluralText, _customStringFormat) { Total = Total };
        }
    }

    [AddINotifyPropertyChangedInterface]
    public class AVDataPointInfo : DataPointInfo
    {
        private long _malware;
        private long _pua;
        private long _cookie;



        public long Malware
        {
            get => _malware;
            private set
            {
                if (_malware == value)
                    return;

                _malware = value;
            }
        }

        public long PUA
        {
            get => _pua;
            private set
            {
                if (_pua == value)
                    return;

                _pua = value;
            }
        }

        public long Cookie
        {
            get => _cookie;
            private set
            {
                if (_cookie == value)
                    return;

                _cookie = value;
            }
        }

        /// <summary>
        /// Computed from the three category counts, e.g. Malware 2, PUA 1 and Cookie 0 give 3, and
        /// after IncrementTotal(Cookie) they give 4.
        /// </summary>
        public override long Total => Malware + PUA + Cookie;

        public AVDataPointInfo(ITranslatable text, Func<long, string> customStringFormat = null) : base(text, customStringFormat)
        { }

        public override object Clone()
        {
            return new AVDataPointInfo(L._i(Text.English), _customStringFormat) { Malware = Malware, PUA = PUA, Cookie = Cookie };
        }

        /// <summary>
        /// A category other than Malware, PUA or Cookie changes no count but still raises the
        /// notifications.
        /// </summary>
        public void IncrementTotal(ScanItemCategory category)
        {
            switch (category)
            {
                case ScanItemCategory.Malware:
                    this.Malware++;
                    break;
                case ScanItemCategory.PUA:
                    this.PUA++;
                    break;
                case ScanItemCategory.Cookie:
                    this.Cookie++;
                    break;
            }

            TotalsChanged();
        }

        public override void ClearTotal()
        {
            Malware = 0;
            PUA = 0;
            Cookie = 0;

            TotalsChanged();
        }

        /// <summary>
        /// The private setters raise nothing themselves, so this announces the three counts, the
        /// derived Total and TotalString together.
        /// </summary>
        private void TotalsChanged()
        {
            OnPropertyChanged(nameof(Malware), nameof(PUA), nameof(Cookie), nameof(Total), nameof(TotalString));
        }
    }

    public static class DataPointInfoEx
    {
        public static void ClearTotals(this System.Collections.Generic.IList<DataPointInfo> collection)
        {
            foreach (var item in collection)
            {
                item.ClearTotal();
            }
        }
    }
}
