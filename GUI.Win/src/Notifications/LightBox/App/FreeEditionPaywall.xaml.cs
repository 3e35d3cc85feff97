using System;
using System.Windows.Controls;
using System.Windows.Input;
using CyleRia;
using Engine.Win;
using GetText;
using SharedDesktop.Website;
using Utilzr.WPF;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// Tells a free user that a feature (keyName) is a paid one: its image, title, heading and text, and a button that
    /// opens the upgrade page (tagged with origin) and closes the paywall with close.
    /// </summary>
    public partial class FreeEditionPaywall : UserControl
    {
        public FreeEditionPaywall(string keyName, ITranslatable title, ITranslatable heading, ITranslatable text, ITranslatable buttonText,
                                  SS_URL_ORIGIN origin, string image, Action close)
        {
            InitializeComponent();
            Title = title;
            Heading = heading;
            Text = text;
            ButtonText = buttonText;
            Image = image;
            UpgradeCommand = new RelayCommand(o =>
            {
                AppCenterHelper.TrackEvent(keyName + " paywall upgrade");
                SSApp.AppState.WebsiteLinks.LoginToWebsite(SS_URL.UPGRADE, origin);
                close?.Invoke();
            });
            CloseCommand = new RelayCommand(o => close?.Invoke());
            LayoutRoot.DataContext = this;
        }

        public ITranslatable Title { get; }
        public ITranslatable Heading { get; }
        public ITranslatable Text { get; }
        public ITranslatable ButtonText { get; }
        public ITranslatable CloseButtonText { get; } = L._i("Not now");
        public string Image { get; }
        public ICommand UpgradeCommand { get; }
        public ICommand CloseCommand { get; }
    }
}
