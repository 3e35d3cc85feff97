using System;
using System.Windows;
using System.Windows.Controls;
using GetText;
using GUI.Win.Util;
using Utilizr.Async;
using Utilizr.Logging;
using Action = System.Action;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// The VPN's network driver is missing: installing it repairs the program (the service installs the version on
    /// offer again, the driver with it) and starts it again.
    /// </summary>
    public partial class TapDriverInstall : UserControl
    {
        private readonly Action _close;

        public TapDriverInstall(Action close)
        {
            InitializeComponent();
            _close = close;
            LayoutRoot.DataContext = this;
        }

        public ITranslatable Title { get; } = L._i("The VPN driver is missing");
        public ITranslatable Message { get; } = L._i("The VPN can't connect without its network driver. Install it now? The program is repaired and starts again.");
        public ITranslatable InstallText { get; } = L._i("Install");
        public ITranslatable CancelText { get; } = L._i("Cancel");

        private void Install_Click(object sender, RoutedEventArgs e)
        {
            // The lightbox closes first; the repair then runs through AsyncHelper, so the UI is
            // not held while it runs.
            _close?.Invoke();
            AsyncHelper.BeginExecute(() => Switches.Instance.CheckRepairBrokenUpdate(true), ar =>
            {
                try
                {
                    // Errors from the repair surface here; they are only logged, and the user is
                    // not told.
                    AsyncHelper.EndExecute(ar);
                }
                catch (Exception ex)
                {
                    Log.Exception(nameof(TapDriverInstall), ex, "Repair for the VPN driver failed");
                }
            });
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => _close?.Invoke();
    }
}
