using System;
using System.Collections.ObjectModel;
using Engine.Win;
using GetText;
using GUI.Win.Model;
using GUI.Win.View.SmartScan;
using Utilzr.WPF;
using Utilzr.WPF.Util;

namespace GUI.Win.ViewModel.SmartScan
{
    /// <summary>
    /// The smart scan's recommendations: the protection left off when the scan ended, each with a button that turns it
    /// on. Any recommendation counts as an issue the smart scan found.
    /// </summary>
    public class SmartScanRecommendationsViewModel : ParentViewModel, ISmartScanResultsViewModel
    {
        private bool _isExpanded;

        public event EventHandler IsExpandedInvalidated;

        public int Index { get; } = 1;
        public string ExpanderHeaderIcon { get; } = "icon-shield";
        /// <summary>
        /// One or many is chosen by the current count.
        /// </summary>
        public ITranslatable ExpanderHeaderText => L._ip("1 recommendation", "{0} recommendations", () => Recommendations.Count, () => L.args(Recommendations.Count));
        public string IntroText => L._("Turn on the protection that is off to keep your computer safe.");
        public LazyUI View { get; }
        /// <summary>
        /// The header turns to warning colours while any recommendation is listed.
        /// </summary>
        public ExpanderTextForeground ExpanderTextForeground => HasResults ? ExpanderTextForeground.Warning : ExpanderTextForeground.Normal;
        public bool HasSeparator { get; }

        public ObservableCollection<SmartScanRecommendationItem> Recommendations { get; }

        public bool HasResults => Recommendations.Count > 0;

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // There is no equality check, so every set raises both notifications and the
                // event, even with an unchanged value.
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
                IsExpandedInvalidated?.Invoke(this, EventArgs.Empty);
            }
        }

        public SmartScanRecommendationsViewModel()
        {
            View = new LazyUI(() => new SmartScanRecommendations());
            Recommendations = new ObservableCollection<SmartScanRecommendationItem>();

            // The list is built once from the state at construction. Turning protection on or off
            // later does not add or remove items.
            if (!ProtectionStatusViewModel.Instance.HasRealtimeEnabled)
            {
                Recommendations.Add(new SmartScanRecommendationItem("icon-shield", L._i("Real-time protection is off"),
                    L._i("Threats are caught only when you scan. Turn real-time protection on to block them as they arrive."),
                    L._i("Turn On"), item =>
                    {
                        ProtectionStatusViewModel.Instance.EnableProtectionCommand.Execute(null);
                        // The button is disabled after one press so the command isn't run twice;
                        // the item stays listed.
                        item.ButtonEnabled = false;
                    }, "RealtimeProtection"));
            }
        }

        public void InitText()
        {
            OnPropertyChanged(nameof(ExpanderHeaderText), nameof(IntroText));
            // Each item rebuilds its own texts for the new language.
            foreach (var item in Recommendations)
                item.InvalidateLocale();
        }

        public void Dispose()
        {
        }
    }
}
