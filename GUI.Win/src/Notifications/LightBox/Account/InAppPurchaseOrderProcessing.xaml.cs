using System;
using System.Windows.Controls;
using System.Windows.Input;
using CyleRia;
using Engine.Win;
using GetText;
using SharedDesktop.Website;
using Utilzr.WPF;

namespace GUI.Win.Notifications.LightBox.Account
{
    /// <summary>
    /// An add-on bought in the app whose order is still being processed: it comes within a day; the billing history on
    /// the website (tagged with origin) shows the order meanwhile.
    /// </summary>
    public partial class InAppPurchaseOrderProcessing : UserControl
    {
        public InAppPurchaseOrderProcessing(ITranslatable addonName, SS_URL_ORIGIN origin, Action close)
        {
            InitializeComponent();
            Title = L._i("Your {0} order is being processed", () => L.args(addonName.Translation));
            AccountCommand = new RelayCommand(o =>
            {
                SSApp.AppState.WebsiteLinks.LoginToWebsite(SS_URL.BillingHistory, origin);
                close?.Invoke();
            });
            CloseCommand = new RelayCommand(o => close?.Invoke());
            LayoutRoot.DataContext = this;
        }

        public ITranslatable Title { get; }
        public ITranslatable Message { get; } = L._i("Thank you for your purchase. It can take up to 24 hours for it to be added to your account.");
        public ITranslatable AccountButtonText { get; } = L._i("View my orders");
        public ITranslatable CloseButtonText { get; } = L._i("OK");
        public ICommand AccountCommand { get; }
        public ICommand CloseCommand { get; }
    }
}
