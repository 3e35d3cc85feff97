using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Engine.Win.ipc;
using Engine.Win.ipc.UrlBlock;
using GetText;
using Utilizr.Logging;
using Utilzr.WPF;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// Asks whether the site handed on (a browser's "allow this site" link) goes on the web shield's whitelist, and puts
    /// it there through the service.
    /// </summary>
    public partial class WebShieldConfirm : UserControl, INotifyPropertyChanged
    {
        private readonly string _domain;
        private readonly Action _close;
        private bool _isIdle = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public WebShieldConfirm(string domain, Action close)
        {
            InitializeComponent();
            _domain = domain;
            _close = close;
            Message = L._i("WebShield will no longer block {0}. Only allow sites you trust.", () => L.args(domain));
            LayoutRoot.DataContext = this;
        }

        public ITranslatable Title { get; } = L._i("Allow this site?");
        public ITranslatable Message { get; private set; }
        public ITranslatable AllowText { get; } = L._i("Allow");
        public ITranslatable CancelText { get; } = L._i("Cancel");

        public bool IsIdle
        {
            get => _isIdle;
            private set
            {
                _isIdle = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsIdle)));
            }
        }

        private void Allow_Click(object sender, RoutedEventArgs e)
        {
            // False while the request is out. It is set back to true on the dispatcher when the
            // request ends, whether it succeeded or failed.
            IsIdle = false;
            UserDomainsModificationResult result = null;
            // result is set only if the call returned. It is read below only when EndInvoke threw
            // nothing.
            IpcClients.Invoke<IUrlBlockerService>(u => result = u.Wrapper().WhitelistUrl(_domain), ar =>
            {
                Exception error = null;
                try
                {
                    // Rethrows any failure of the call, so an error is caught here.
                    IpcClients.EndInvoke(ar);
                }
                catch (Exception ex)
                {
                    Log.Exception(nameof(WebShieldConfirm), ex, _domain);
                    // The inner exception, when there is one, gives the message shown to the user.
                    error = ex.InnerException ?? ex;
                }
                // The callback can run off the UI thread, so the bound properties change on the
                // dispatcher.
                SafeInvoker.SafeInvoke(Dispatcher, () =>
                {
                    IsIdle = true;
                    if (error == null)
                    {
                        Log.Info(nameof(WebShieldConfirm), result.AlreadyExists ? $"{result.ModifiedDomain} was whitelisted already" : $"{result.ModifiedDomain} whitelisted");
                        _close?.Invoke();
                        return;
                    }
                    // On failure the lightbox stays open and shows the error in place of the
                    // question, so Allow can be tried again.
                    Message = L._i("{0} could not be allowed.{1}{2}", () => L.args(_domain, Environment.NewLine, error.Message));
                    // Message's setter is private and does not notify, so the change is announced
                    // here.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message)));
                });
            });
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => _close?.Invoke();
    }
}
