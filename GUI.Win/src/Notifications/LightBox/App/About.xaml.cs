/*
 * Shows the brand, the app version and antivirus definition details in a user control that binds
 * to itself. The constructor sets the data context, hooks locale changes to re-raise the text
 * notifications, and starts GetLatestInformation. That method asks the antivirus service over IPC
 * for definition dates and versions and caches them in translatable fields. The Definitions
 * properties format those fields into localized lines. IsLoadingVersion is true while the request
 * runs and is cleared in the completion callback, even if the request threw.
 */
using PropertyChanged;
using System;
using System.ComponentModel;
using System.Windows.Controls;
using Utilizr;
using Utilizr.Async;
using at = aga.ati;
using GUI.Win.ViewModel;
using System.Windows;
using Branding.Desktop;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using Engine.Win;
using GetText;
using Utilizr.Conversion;
using Utilizr.Logging;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : UserControl, INotifyPropertyChanged
    {
        private bool _isLoadingVersion = false;

        // Keep the raw dates so we can retranslate them.
        private ITranslatable _lastUpdate;
        private ITranslatable _lastChecked;
        /// <summary>
        /// The version fields are filled from the same IPC result as the dates; on failure all four
        /// fields share one translatable message.
        /// </summary>
        private ITranslatable _lastVdfVersion;
        private ITranslatable _lastRdfVersion;

        public event PropertyChangedEventHandler PropertyChanged;

        #region Xaml Mapped Properties
        public ITranslatable Title
        {
            // Built fresh on every read, with the brand name passed through a lambda rather than
            // as a fixed value.
            get { return L._i(at.Mz(), () => L.args(Loadable<Config>.Instance.BrandDisplayName)); }
        }

        public string BrandText
        {
            get { return Loadable<Config>.Instance.BrandDisplayName; }
        }

        public ITranslatable VersionText
        {
            get { return L._i(at.mA(), () => L.args(SSApp.VERSION_STRING)); }
        }

        public ITranslatable DefinitionsUpdated
        {
            // Until the IPC result arrives, _lastUpdate is null, so the ?. passes a null argument;
            // the three properties below follow the same pattern.
            get { return L._i(at.ma(), () => L.args(_lastUpdate?.Translation)); }
        }

        public ITranslatable DefinitionsChecked
        {
            get { return L._i(at.mB(), () => L.args(_lastChecked?.Translation)); }
        }

        public ITranslatable VdfDefinitionsVersion
        {
            get { return L._i(at.mb(), () => L.args(_lastVdfVersion?.Translation)); }
        }

        public ITranslatable RdfDefinitionsVersion
        {
            get { return L._i(at.mC(), () => L.args(_lastRdfVersion?.Translation)); }
        }

        public bool IsLoadingVersion
        {
            get { return _isLoadingVersion; }
            set
            {
                // Skips the notification when the value is unchanged, so setting true twice raises
                // only one event.
                if (_isLoadingVersion == value)
                {
                    return;
                }

                _isLoadingVersion = value;
                OnPropertyChanged(at.mc());
            }
        }
        #endregion

        #region Constructor
        public About()
        {
            InitializeComponent();

            // Bindings under LayoutRoot resolve against this control, which is why the class
            // raises its own PropertyChanged.
            LayoutRoot.DataContext = this;

            // On a language switch, bound texts are notified again so they are read in the new
            // locale.
            L.LocaleChanged += (s, e) => InitText();
            GetLatestInformation();
        }
        #endregion

        public void GetLatestInformation()
        {
            // Set before the request is sent; the completion callback resets it in finally,
            // including when EndInvoke throws.
            IsLoadingVersion = true;

            IpcClients.Invoke<IAntivirusService>(av =>
            {
                var definitionVersion = av.Wrapper().GetDefinitionVersion();

                if(definitionVersion.Failed)
                {
                    // On failure all four fields point to the same message, so every definition
                    // line shows it.
                    _lastUpdate = _lastChecked = _lastVdfVersion = _lastRdfVersion = L._i(at.mG());
                }
                else
                {
                    // The service timestamps are tagged as UTC before conversion, so ToLocalTime
                    // shifts them into the machine's time zone.
                    var lastUpdated = definitionVersion.LastUpdatedUtc.ToDateTime(DateTimeKind.Utc).ToLocalTime();
                    var lastChecked = definitionVersion.LastCheckedUtc.ToDateTime(DateTimeKind.Utc).ToLocalTime();
                
                    // The date is formatted with the same pattern for both timestamps and then
                    // wrapped, so it can be passed where an ITranslatable is expected.
                    _lastUpdate = string.Format(at.mg(), lastUpdated).WrapAsTranslatable();
                    _lastChecked = string.Format(at.mg(), lastChecked).WrapAsTranslatable();
                    _lastVdfVersion = definitionVersion.VdfVersion.ToString().WrapAsTranslatable();
                    _lastRdfVersion = definitionVersion.RdfVersion.ToString().WrapAsTranslatable();
                }
                
                // Raised only after all four fields are assigned, so bindings never read a
                // half-updated set.
                OnPropertyChanged(at.md(), at.mE(), at.me(), at.mF());
            },
            ar =>
            {
                // EndInvoke surfaces any exception from the request; it is logged rather than
                // rethrown, and the loading flag is cleared either way.
                try { IpcClients.EndInvoke(ar); }
                catch(Exception e) { Log.Exception(at.mH(), e, at.i()); }
                finally { IsLoadingVersion = false; }
            }, true, false, false);
        }

        private void InitText()
        {
            OnPropertyChanged(at.mD(), at.md(), at.mE(), at.me(), at.mF());
        }

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            // Raises one event per name, in the order given; with no subscribers nothing happens.
            foreach (var propertyName in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
