using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using CyleRia;
using Engine.Win;
using GetText;
using SharedDesktop.Website;
using Utilzr.WPF;

namespace GUI.Win.Notifications.LightBox.Marketing
{
    /// <summary>
    /// After a free or trial user used a feature (keyName): what it did (its figures) and the offer to upgrade, through
    /// the upgrade page (tagged with origin and the query args "name=value") or the plans page (secondaryOrigin).
    /// </summary>
    public partial class FreeAndTrialNag : UserControl
    {
        public FreeAndTrialNag(ITranslatable title, ITranslatable heading, List<FreeAndTrialNagDataPoint> dataPoints, ITranslatable bodyText,
                               SS_URL_ORIGIN origin, SS_URL_ORIGIN secondaryOrigin, string keyName, string[] args, Action close)
        {
            InitializeComponent();
            Title = title;
            Heading = heading;
            DataPoints = dataPoints;
            BodyText = bodyText;
            UpgradeCommand = new RelayCommand(o =>
            {
                // The event name joins keyName and a fixed suffix: keyName "Junk" sends "Junk nag
                // upgrade". Plans and close send no event.
                AppCenterHelper.TrackEvent(keyName + " nag upgrade");
                // The website link opens before the lightbox closes. The plans link below carries
                // the same args.
                SSApp.AppState.WebsiteLinks.LoginToWebsite(SS_URL.UPGRADE, origin, SS_URL_ACTION.NONE, args);
                close?.Invoke();
            });
            PlansCommand = new RelayCommand(o =>
            {
                SSApp.AppState.WebsiteLinks.LoginToWebsite(SS_URL.PRODUCTS, secondaryOrigin, SS_URL_ACTION.NONE, args);
                close?.Invoke();
            });
            // Closes without opening the website and without sending an event.
            CloseCommand = new RelayCommand(o => close?.Invoke());
            LayoutRoot.DataContext = this;
        }

        public ITranslatable Title { get; }
        public ITranslatable Heading { get; }
        public List<FreeAndTrialNagDataPoint> DataPoints { get; }
        public ITranslatable BodyText { get; }
        public ITranslatable UpgradeButtonText { get; } = L._i("Upgrade now");
        public ITranslatable PlansButtonText { get; } = L._i("See the plans");
        public ITranslatable CloseButtonText { get; } = L._i("Not now");
        public ICommand UpgradeCommand { get; }
        public ICommand PlansCommand { get; }
        public ICommand CloseCommand { get; }
    }
}
