/*
 * Holds the display data for one navigation entry: key, title, message, icons, a lazily created
 * view and background brushes chosen by category. The constructor copies its arguments and falls
 * back to the normal icon when no hover icon is given. It picks the brushes from the category and
 * subscribes to the static scan-state event and the locale event, so bindings re-read
 * MenuItemEnabled, Title and Message. Whether the entry is clickable comes from
 * UsableDuringSmartScan combined with the shared SmartScanViewModel's scanning state.
 */
using System;
using System.Diagnostics;
using System.Windows.Media;
using GetText;
using GUI.Win.ViewModel.SmartScan;
using Utilizr;
using Utilizr.Logging;
using Utilzr.WPF;
using Utilzr.WPF.Util;

namespace GUI.Win.ViewModel
{
    [DebuggerDisplay("Title={Title.Translation}")]
    public sealed class NavigationItemViewModel : ParentViewModel
    {
        private string _keyName;
        private LazyUI _view;
        private Action _preNavItemUnshown;
        private Action _preNavItemShown;
        private bool _showAddonPadlock;
        private ITranslatable _addonPadlockTooltip;

        public string KeyName
        {
            get => _keyName;
            private set
            {
                // Ordinal comparison, so only an exact character-for-character change raises a
                // notification. The setter is private and only the constructor assigns it.
                if (string.Equals(_keyName, value, StringComparison.Ordinal)) return;

                _keyName = value;
                OnPropertyChanged(nameof(KeyName));
            }
        }

        /// <summary>
        /// Only the Security and Tuneup categories assign these three brushes. Any other category
        /// leaves them null.
        /// </summary>
        public Brush MouseOverBackgroundBrush { get; }

        public Brush ExpandedBackgroundBrush { get; }

        public Brush ExpandedPanelBackgroundBrush { get; }

        public ITranslatable Title { get; }

        public ITranslatable Message { get; }

        public string Icon { get; }

        public string IconHover { get; }

        /// <summary>
        /// A group header may hold the same LazyUI instance as one of its children, because
        /// NavigationGroupViewModel copies it across.
        /// </summary>
        public LazyUI View
        {
            get => _view;
            set
            {
                if (Equals(_view, value)) return;
                _view = value;
                OnPropertyChanged(nameof(View));
            }
        }

        /// <summary>
        /// Delegate Equals compares target and method, so assigning an equivalent delegate raises
        /// no notification.
        /// </summary>
        public Action PreNavItemUnshown
        {
            get => _preNavItemUnshown;
            set
            {
                if (Equals(_preNavItemUnshown, value)) return;
                _preNavItemUnshown = value;
                OnPropertyChanged(nameof(PreNavItemUnshown));
            }
        }

        public Action PreNavItemShown
        {
            get => _preNavItemShown;
            set
            {
                if (Equals(_preNavItemShown, value)) return;
                _preNavItemShown = value;
                OnPropertyChanged(nameof(PreNavItemShown));
            }
        }

        /// <summary>
        /// Each instance creates its own pair of brushes. The constructor freezes them after they
        /// are assigned.
        /// </summary>
        public Brush TuneupBrush { get; } = new SolidColorBrush(Color.FromArgb(0xaf, 0x35, 0x28, 0));

        public Brush SecurityBrush { get; } = new SolidColorBrush(Color.FromArgb(0xaf, 0x1a, 0x1a, 0x1a));

        /// <summary>
        /// Enabled when the item is usable during a scan or when no scan is running. For example,
        /// UsableDuringSmartScan false with IsScanning true gives false. The value is computed on
        /// each read, so the constructor's ScanStateChanged handler must raise its notification.
        /// </summary>
        public bool MenuItemEnabled => UsableDuringSmartScan || !SmartScanViewModel.Instance.IsScanning;

        /// <summary>
        /// Indicates whether this navigation item should still
        /// be usable while running security unified scan
        /// when false we should disable it.
        /// </summary>
        public bool UsableDuringSmartScan { get; }

        public bool ShowAddonPadlock
        {
			get => _showAddonPadlock;
			set {
				if (_showAddonPadlock == value) return;
				_showAddonPadlock = value;
				OnPropertyChanged(nameof(ShowAddonPadlock));
			}
        }

        public ITranslatable AddonPadlockTooltip
        {
            get => _addonPadlockTooltip;
			set
			{
				if (Equals(_addonPadlockTooltip, value)) return;
				_addonPadlockTooltip = value;
				OnPropertyChanged(nameof(AddonPadlockTooltip));
			}
		}

        /// <summary>
        /// The lambda passes the current title translation as the argument each time the text is
        /// built, so it follows locale changes.
        /// </summary>
        public ITranslatable UnusableDuringSmartScanText => L._i("Scan must complete in order to access {{{0}}}.",
                                                                 () => L.args(Title.Translation));

        public NavigationItemViewModel(string keyName, ITranslatable title, ITranslatable message, NavCategory navCategory, 
                                       bool usableDuringSmartScan, string icon, string iconHover = null)
        {
            KeyName = keyName;
            Title = title;
            Message = message;
            UsableDuringSmartScan = usableDuringSmartScan;
            Icon = icon;
            // A null or empty hover icon falls back to the normal icon, so IconHover is never
            // emptier than Icon.
            IconHover = iconHover.IsNullOrEmpty() ? icon : iconHover;

            // The handler is attached to a static event, so every instance re-evaluates
            // MenuItemEnabled when any scan starts or stops.
            SmartScanViewModel.ScanStateChanged += (s, e) =>
            {
                OnPropertyChanged(nameof(MenuItemEnabled));
            };

            // A category with no matching case leaves all three background brushes null.
            switch (navCategory)
            {
                case NavCategory.Security:
                    MouseOverBackgroundBrush = SecurityBrush;
                    ExpandedBackgroundBrush = SecurityBrush;
                    ExpandedPanelBackgroundBrush = SecurityBrush;
                    break;

                case NavCategory.Tuneup:
                    MouseOverBackgroundBrush = TuneupBrush;
                    ExpandedBackgroundBrush = TuneupBrush;
                    ExpandedPanelBackgroundBrush = TuneupBrush;
                    break;
            }

            // Title and Message are translatable objects whose text depends on the locale.
            // Re-raising them makes bindings fetch the new translation.
            L.LocaleChanged += (s, e) => 
                OnPropertyChanged(new[] { nameof(Title), nameof(Message) });

            try
            {
                // Freezing makes the brushes read-only, which allows their use from other threads.
                // The CanFreeze check avoids the exception Freeze throws on unfreezable brushes,
                // and any other failure is logged without stopping construction.
                if (SecurityBrush.CanFreeze) SecurityBrush.Freeze();
                if (TuneupBrush.CanFreeze) TuneupBrush.Freeze();
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }
        }
    }
}
