using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using CyleRia;
using Engine.Win;
using GetText;
using GUI.Win.Model;
using SharedDesktop.Website;
using Utilzr.WPF;

namespace GUI.Win.Notifications.LightBox.Marketing
{
    /// <summary>
    /// After a free or trial user's smart scan: what each part of it found (items) and the offer to upgrade to deal with
    /// it, through the upgrade page tagged as the post-smart-scan lightbox of a free or a trial user.
    /// </summary>
    public partial class SmartScanCompleteLightbox : UserControl
    {
        public SmartScanCompleteLightbox(bool free, List<PostSmartScanItem> items, long malwareFound, Action close)
        {
            InitializeComponent();
            Items = items;
            Title = L._i("Your smart scan is complete: {0} potential threats found", () => L.args(malwareFound));
            var origin = free ? SS_URL_ORIGIN.WIN_GUIV2_FREE_EDITION_POST_SMART_SCAN_LIGHTBOX : SS_URL_ORIGIN.WIN_GUIV2_TRIAL_EDITION_POST_SMART_SCAN_LIGHTBOX;
            UpgradeCommand = new RelayCommand(o =>
            {
                AppCenterHelper.TrackEvent("post smart scan lightbox upgrade");
                SSApp.AppState.WebsiteLinks.LoginToWebsite(SS_URL.UPGRADE, origin);
                close?.Invoke();
            });
            CloseCommand = new RelayCommand(o => close?.Invoke());
            LayoutRoot.DataContext = this;
        }

        public ITranslatable Title { get; }
        public List<PostSmartScanItem> Items { get; }
        public ITranslatable UpgradeButtonText { get; } = L._i("Upgrade now");
        public ITranslatable CloseButtonText { get; } = L._i("Not now");
        public ICommand UpgradeCommand { get; }
        public ICommand CloseCommand { get; }
    }
}
