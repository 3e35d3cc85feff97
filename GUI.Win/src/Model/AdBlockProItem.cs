/*
 * Tracks whether one browser is installed and whether the ad-blocking extension is present in it,
 * and starts installing the extension. UpdateState queries the wrapped AbstractWebData and the app
 * config to set BrowserStatus and ExtensionStatus. The Is* properties only read those two fields,
 * so they hold meaningful values only after UpdateState has run. InstallAsync works off the
 * calling thread. For browsers other than Chrome it opens the website install page with a sign-in
 * token through OpenDownloadInBrowser and reports the outcome through its callback.
 */
using System;
using System.ComponentModel;
using Branding.Desktop;
using Engine.Win.ipc;
using Engine.Win.ipc.SSApp;
using static Engine.Win.SSApp;
using GetText;
using GUI.Win.Util;
using PropertyChanged;
using SharedDesktop.UI;
using CyleRia;
using SystemToolsWindows.WebData.Implementation;
using Utilizr;
using Utilizr.Async;
using Utilizr.Logging;
using static System.String;
using Browser = SystemToolsWindows.WebData.Implementation.Browser;


namespace GUI.Win.Model
{
    [AddINotifyPropertyChangedInterface]
    public class AdBlockProItem : INotifyPropertyChanged
    {
        private BrowserState _browserStatus;
        private ExtensionState _extensionStatus;
        
        /// <summary>
        /// Every query and open call goes through this browser wrapper, and Browser and BrowserName
        /// are read from it.
        /// </summary>
        private readonly AbstractWebData _browser;
        private readonly bool _useNameNotIDOnExtInstall;
        private readonly string _extensionID;
        private readonly string _extensionDisplayName;

        public event PropertyChangedEventHandler PropertyChanged;

        public Browser Browser => _browser.WebBrowser;
        public ITranslatable BrowserName => _browser.FriendlyName;
        public BrowserState BrowserStatus
        {
            get => _browserStatus;
            set
            {
                if (_browserStatus == value)
                    return;

                _browserStatus = value;
            }
        }
        public ExtensionState ExtensionStatus
        {
            get => _extensionStatus;
            set
            {
                if (_extensionStatus == value)
                    return;

                _extensionStatus = value;
            }
        }

        /// <summary>
        /// A default browser counts as installed, because BrowserState.Default replaces Installed
        /// rather than adding to it.
        /// </summary>
        public bool IsBrowserInstalled => BrowserStatus == BrowserState.Installed || IsDefaultBrowser;
        public bool IsDefaultBrowser => BrowserStatus == BrowserState.Default;

        /// <summary>
        /// True for every state that means the extension is present, whether or not its enabled
        /// flag could be read.
        /// </summary>
        public bool IsExtensionInstalled => ExtensionStatus == ExtensionState.Enabled || ExtensionStatus == ExtensionState.Disabled || ExtensionStatus == ExtensionState.InstalledButStateUnknown;
        public bool IsExtensionEnabled => ExtensionStatus == ExtensionState.Enabled;
        public bool IsExtensionDisabled => ExtensionStatus == ExtensionState.Disabled;
        public bool IsExtensionNotInstalled => ExtensionStatus == ExtensionState.NotInstalled;
        public bool IsExtensionInstalledButStateUnknown => ExtensionStatus == ExtensionState.InstalledButStateUnknown;


        public AdBlockProItem(AbstractWebData browser, string extensionName, string extensionID, bool useNameNotIDOnExtInstall = false)
        {
            _browser = browser;
            _extensionDisplayName = extensionName;
            _extensionID = extensionID;
            _useNameNotIDOnExtInstall = useNameNotIDOnExtInstall;
        }

        /// <summary>
        /// Runs the checks in order: browser presence, the default-browser flag, whether an
        /// extension ID is configured for this browser, then the extension's installed and enabled
        /// flags. Any exception is logged and swallowed, so status can be left half-updated, e.g.
        /// BrowserStatus refreshed but ExtensionStatus still from the previous run.
        /// </summary>
        public void UpdateState()
        {
            try
            {
                if (_browser.IsInstalled() == false)
                {
                    // Without the browser there is nothing to check, so the extension is marked as
                    // needing the browser and the rest is skipped.
                    BrowserStatus = BrowserState.NotInstalled;
                    ExtensionStatus = ExtensionState.BrowserRequired;
                    return;
                }


                BrowserStatus = _browser.IsDefaultBrowser() == true ? BrowserState.Default : BrowserState.Installed;


                // A browser with no configured extension ID gets ComingSoon instead of an
                // installed check.
                if (IsExtensionPublished(Browser))
                {
                    // The result has three states: null means the check could not tell, false
                    // means not installed, and true means installed with the enabled flag possibly
                    // unknown.
                    var result = _browser.HasExtensionInstalledByID(_extensionID, out var enabled);
                    if (result == null)
                        ExtensionStatus = ExtensionState.Unknown;
                    else if (result == false)
                        ExtensionStatus = ExtensionState.NotInstalled;

                    if (result == true)
                    {
                        // Enabled needs both the browser's enabled flag and a passing
                        // UserEnvironment restriction check against the ad-block view model;
                        // failing either one shows Disabled.
                        if (enabled == null)
                            ExtensionStatus = ExtensionState.InstalledButStateUnknown;
                        else if (enabled == false || !UserEnvironment.CanPreformRestrictionCheck(ViewModel.AdBlockViewModel.Instance))
                            ExtensionStatus = ExtensionState.Disabled;
                        else
                            ExtensionStatus = ExtensionState.Enabled;
                    }
                }
                else
                {
                    ExtensionStatus = ExtensionState.ComingSoon;
                }
            }
            catch (Exception e)
            {
                Log.Exception(nameof(AdBlockProItem), e);
            }
        }

        /// <summary>
        /// Decides publication from the config ID for the browser type, not from the ID passed to
        /// the constructor. Only Chrome, Firefox, Opera and Edge are mapped, so any other browser
        /// leaves the ID null and returns false, as does an empty configured ID.
        /// </summary>
        private bool IsExtensionPublished(Browser webBrowser)
        {
            string idToCheck = null;

            switch (webBrowser)
            {
                case Browser.Chrome:
                    idToCheck = Loadable<Config>.Instance.ChromeExtensionId;
                    break;
                case Browser.Firefox:
                    idToCheck = Loadable<Config>.Instance.FirefoxExtensionId;
                    break;
                case Browser.Opera:
                    idToCheck = Loadable<Config>.Instance.OperaExtensionId;
                    break;
                case Browser.Edge:
                    idToCheck = Loadable<Config>.Instance.EdgeExtensionId;
                    break;
            }

            return idToCheck.IsNotNullOrEmpty();
        }

        /// <summary>
        /// Work is queued through AsyncHelper.BeginExecute, so the method returns before the
        /// install starts. On the non-Chrome path the callback gets null on success, or the
        /// exception thrown while opening the page.
        /// </summary>
        public void InstallAsync(Action<Exception> callback)
        {
            AsyncHelper.BeginExecute(delegate
            {
                var ext = _useNameNotIDOnExtInstall ? _extensionDisplayName : _extensionID;
                if (_browser.WebBrowser == Browser.Chrome)
                {
                    IpcClients.Invoke<ISSAppService>
                    (
                        ssApp =>
                        {
                            throw new InvalidOperationException("breaking this because there is no browser helper anymore but this code will be stripped out soon/already rewritten.");
                        },
                        ar =>
                        {
                            // If completing the call or opening Chrome throws, the failure is
                            // logged and the install page is opened instead; only an exception
                            // from that fallback reaches the callback.
                            Exception err = null;
                            try
                            {
                                AsyncHelper.EndExecute(ar);
                                (_browser as ChromeData)?.Open();
                            }
                            catch (Exception e)
                            {
                                Log.Exception(nameof(AdBlockProItem), e, "Ad Block Pro Item failed to install directly; opening in browser.");
                                try
                                {
                                    OpenDownloadInBrowser();
                                }
                                catch (Exception e2)
                                {
                                    err = e2;
                                }
                            }
                            callback(err);
                        }, true, false, false
                    );
                }
                else
                {
                    Exception err = null;
                    try
                    {
                        OpenDownloadInBrowser();
                    }
                    catch (Exception e)
                    {
                        err = e;
                    }

                    callback(err);
                }
            });
        }

        /// <summary>
        /// Builds the ad-block install link, adds a sign-in token tagged with the shield-app origin
        /// and the sign-in action, and opens it in this item's browser rather than the system
        /// default.
        /// </summary>
        void OpenDownloadInBrowser()
        {
            var url = AppState.WebsiteLinks.AdBlockInstall;
            var tokenUrl = AppState.WebsiteLinks.AddLoginToken(url, SS_URL_ORIGIN.SHIELD_APP, SS_URL_ACTION.SIGN_IN_TO_SERVICE);
            _browser.Open(tokenUrl);
        }
    }
}
