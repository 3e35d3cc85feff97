/*
 * A lightbox for an account whose purchased device slots are full, bound to itself through
 * LayoutRoot. ManageCommand opens the website's device-revoke page, invokes the close callback,
 * and tracks the click. The four text properties are raised again on every locale change.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SharedDesktop.Website;
using CyleRia;
using static Engine.Win.SSApp;
using GetText;
using GUI.Win.Annotations;
using PropertyChanged;
using Utilzr.WPF;
using Engine.Win;

namespace GUI.Win.Notifications.LightBox.Account
{
    public partial class OutOfDevices : UserControl, INotifyPropertyChanged
    {
        #region Fields
        private readonly Action _closeAction;
        #endregion
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties

        public ITranslatable Title { get; } = L._i("Purchased devices are full");

        public ITranslatable Subtitle { get; } = L._i("You can:");

        public ITranslatable ButtonText { get; } = L._i("Revoke another device");

        /// <summary>
        /// Message is rebuilt on every read, with a lambda that reads ButtonText.Translation, so it
        /// always embeds the current button text.
        /// </summary>
        public ITranslatable Message { get { return
            L._i("Sign in at {0} to manage your devices", () => L.args(ButtonText.Translation));
        } }

        public ICommand ManageCommand { get; }

        #endregion


        [Obsolete("Use constructor with parameter. This is only here for WPF designer support.")]
        public OutOfDevices() : this(null)
        {

        }

        public OutOfDevices(Action closeAction)
        {
            _closeAction = closeAction;
            InitializeComponent();
            LayoutRoot.DataContext = this;

            ManageCommand = new RelayCommand(Manage);

            // Re-raises all four text properties so that bindings read them again.
            L.LocaleChanged += (s, e) => InitText();

        }
        
        private void InitText()
        {
            OnPropertyChanged(nameof(Title), nameof(Subtitle), nameof(Message), nameof(ButtonText));
        }

        private void Manage(object parameter = null)
        {
            AppState.WebsiteLinks.LoginToWebsite(SS_URL.overviewOutOfDevices_revoke, origin: SS_URL_ORIGIN.SMARTDEFENSE_WIN);
            // The callback is null when the designer-only constructor was used, hence the
            // conditional call. The page opens before the lightbox closes, and the click is
            // tracked last.
            _closeAction?.Invoke();
            AppCenterHelper.TrackEvent("YouCanLightBoxClicked", mask: AccountTypeFilter.AnonymousWithNoSubscriptions);
        }


        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            var propertyChanged = PropertyChanged;
            if (propertyChanged == null)
                return;

            foreach (var propertyName in propertyNames)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
