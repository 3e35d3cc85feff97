using System.Windows.Controls;

namespace GUI.Win.Notifications.LightBox.Account
{
    /// <summary>
    /// The purchase of an add-on in the app over InAppPurchaseViewModel (the DataContext): the offer, the payment's
    /// progress, the receipt or the failure.
    /// </summary>
    public partial class InAppPurchase : UserControl
    {
        public InAppPurchase()
        {
            InitializeComponent();
        }
    }
}
