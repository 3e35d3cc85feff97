/*
 * Holds one kind of browser data for a browser: its item count, whether it is marked for deletion,
 * and its display texts. Setting Count or IsPendingDelete first raises PropertyChanged for that
 * property and its dependent names, then invokes the matching delegate. The owning
 * BrowserManagerItem attaches to these delegates after construction to react to changes.
 * DecreaseTotal lowers the count through the same setter, so the owner sees those changes too.
 */
using System;
using System.ComponentModel;
using GetText;
using SystemToolsWindows.WebData.Implementation;

namespace SystemToolsWindows.WebData
{
    public class BrowserManagerItemCategory : INotifyPropertyChanged
    {
        /// <summary>
        /// Plain delegate fields that the owning item combines handlers into. They are null while
        /// the constructor runs.
        /// </summary>
        public BrowserManagerItem.DeleteChanged OnDeleteChanged;
        public BrowserManagerItem.CountChanged OnCountChanged;

        private long? _count;
        private bool _isPendingDelete;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Icon { get; }
        public ITranslatable CategoryText => Category.ToFriendlyName();

        public ITranslatable ErrorCountText { get; }
        public ITranslatable ErrorCountTooltipText { get; }

        public long? Count
        {
            get { return _count; }
            // Notifies even when the value is unchanged, and raises property notifications before
            // the count delegate.
            set
            {
                var oldValue = _count;
                _count = value;
                OnPropertyChanged(nameof(Count), "HasCount", nameof(IsPendingDeleteAndHasItems));
                RaiseOnCountChanged(oldValue, value);
            }
        }

        public bool IsPendingDelete
        {
            get { return _isPendingDelete; }
            set
            {
                var oldValue = _isPendingDelete;
                _isPendingDelete = value;
                OnPropertyChanged(nameof(IsPendingDelete), nameof(IsPendingDeleteAndHasItems));
                RaiseOnDeleteChanged(oldValue, value);
            }
        }

        /// <summary>
        /// A null Count makes the lifted comparison false, so an unknown count never counts as
        /// having items.
        /// </summary>
        public bool IsPendingDeleteAndHasItems => IsPendingDelete && Count > 0;
        public BrowserCategory Category { get; }
        public BrowserManagerItem BrowserManagerItem { get; }

        public BrowserManagerItemCategory(BrowserManagerItem item, BrowserCategory category, long? count, bool isPendingDelete, string icon, ITranslatable errorCountTooltipText)
        {
            BrowserManagerItem = item;    
            Category = category;
            // The assignments go through the setters, but no delegate is attached yet, so only
            // PropertyChanged listeners could see them.
            Count = count;
            IsPendingDelete = isPendingDelete;
            Icon = icon;
            // A null count is shown as 0.
            ErrorCountText = L._i("{0} items to clean", () => L.args(Count ?? 0));
            ErrorCountTooltipText = errorCountTooltipText;
        }

        public void InvalidateLocale()
        {
            OnPropertyChanged(nameof(CategoryText), nameof(ErrorCountTooltipText));
        }

        /// <summary>
        /// The result is clamped at zero, and a null count is treated as 0. For example, Count 3
        /// with delta 5 gives 0, not -2. A null count becomes 0 rather than staying null.
        /// </summary>
        public void DecreaseTotal(long delta)
        {
            Count = Math.Max(0L, (Count ?? 0) - delta);
            OnPropertyChanged("HasCount", nameof(ErrorCountTooltipText));
        }

        protected virtual void RaiseOnDeleteChanged(bool oldValue, bool newValue)
        {
            OnDeleteChanged?.Invoke(this, oldValue, newValue);
        }

        protected virtual void RaiseOnCountChanged(long? oldValue, long? newValue)
        {
            OnCountChanged?.Invoke(this, oldValue, newValue);
        }


        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
