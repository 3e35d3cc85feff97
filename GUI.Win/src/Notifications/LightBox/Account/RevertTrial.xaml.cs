/*
 * A two-state lightbox that first asks the user to confirm reverting a free trial, then reports
 * success. HasReverted switches the title, texts, link button label and icon all together.
 * ButtonLinkCommand sends the revert request asynchronously through the API client, and
 * IsRevertingTrial guards that request. Once the revert has succeeded, the same command only
 * closes the lightbox. On success the reversion is recorded in the persisted UIState. On failure
 * it is logged and an error lightbox shows the exception message. IsRevertingTrial also tells the
 * host, through a callback, whether to offer a close button.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyleRia.Api;
using CyleRia.Api.Requests;
using static Engine.Win.SSApp;
using GetText;
using GUI.Win.Annotations;
using PropertyChanged;
using SharedDesktop.UI;
using Utilizr;
using Utilizr.Logging;
using Utilizr.Rest;
using Utilzr.WPF;
using GUI.Win.ViewModel;

namespace GUI.Win.Notifications.LightBox.Account
{
    public partial class RevertTrial : UserControl, INotifyPropertyChanged
    {
        #region Fields
        private bool _isRevertingTrial;
        private bool _hasReverted;

        private readonly Action _closeLightbox;
        private readonly Action<bool> _hasCloseButtonCallback;
        #endregion
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties

        /// <summary>
        /// Title, Subtitle and Text are recomputed on every read from HasReverted, each passing the
        /// brand display name from the loaded branding config.
        /// </summary>
        public ITranslatable Title => HasReverted
            ? L._i("Your trial has been reverted to the {0} Free Account", () => L.args(Loadable<Branding.Desktop.Config>.Instance.BrandDisplayName))
            : L._i("Revert Free Trial to {0} Free Account", () => L.args(Loadable<Branding.Desktop.Config>.Instance.BrandDisplayName));

        public ITranslatable Subtitle => HasReverted
            ? L._i("Success", () => L.args(Loadable<Branding.Desktop.Config>.Instance.BrandDisplayName))
            : L._i("Are you sure you want to revert your license to the {0} Free Account?", () => L.args(Loadable<Branding.Desktop.Config>.Instance.BrandDisplayName));

        public ITranslatable Text => HasReverted
            ? L._i("You have successfully reverted your license to the {0} Free Account.", () => L.args(Loadable<Branding.Desktop.Config>.Instance.BrandDisplayName))
            : L._i("You will lose any special {0} Premium or {0} Platinum features you got during your trial and will be using the {0} Free Account until your next renewal date, then you will be allowed a new trial.", () => L.args(Loadable<Branding.Desktop.Config>.Instance.BrandDisplayName));

        public ITranslatable ButtonText { get; } = L._i("Cancel");
        public ITranslatable ButtonLinkText => HasReverted ? L._i("Okay") : L._i("Revert trial and go Free");

        public string Icon => HasReverted ? "icon_check_rounded" : "icon_warning";

        public bool IsRevertingTrial
        {
            get { return _isRevertingTrial; }
            set
            {
                if (_isRevertingTrial == value)
                {
                    return;
                }
                _isRevertingTrial = value;
                OnPropertyChanged(nameof(IsRevertingTrial));
                // The host receives false while the revert request runs and true once it ends.
                _hasCloseButtonCallback?.Invoke(!value);
            }
        }

        public bool HasReverted
        {
            get { return _hasReverted; }
            set
            {
                if (_hasReverted == value)
                {
                    return;
                }
                _hasReverted = value;
                // Every property derived from HasReverted is raised along with it. ButtonText is
                // left out because it never changes.
                OnPropertyChanged(nameof(HasReverted), nameof(Title), nameof(Subtitle), nameof(ButtonLinkText), nameof(Text), nameof(Icon));
            }
        }

        public ICommand ButtonCommand { get; }
        public ICommand ButtonLinkCommand { get; }
        #endregion


        public RevertTrial(Action closeLightbox, Action<bool> hasCloseButtonCallback)
        {
            _closeLightbox = closeLightbox;
            _hasCloseButtonCallback = hasCloseButtonCallback;
            InitializeComponent();
            LayoutRoot.DataContext = this;

            ButtonCommand = new RelayCommand(ButtonAction);
            ButtonLinkCommand = new RelayCommand(ButtonLinkAction);

            // Icon is not raised here because it is a resource name, not translated text.
            L.LocaleChanged += (s, e) => OnPropertyChanged(nameof(Title), nameof(Subtitle), nameof(ButtonLinkText), nameof(ButtonText), nameof(Text));
        }

        private void ButtonAction(object parameter = null)
        {
            // Opens the website's revert-trial account page and closes the lightbox, without
            // calling the API.
            AppState.WebsiteLinks.GoToWebsite(SharedDesktop.Website.SS_URL.myAccountRevertTrial);
            _closeLightbox?.Invoke();
        }

        private void ButtonLinkAction(object paramter = null)
        {
            // After a successful revert this button reads Okay and only closes the lightbox.
            if (HasReverted)
            {
                _closeLightbox?.Invoke();
                return;
            }

            SwitchToFree();
        }

        private void SwitchToFree()
        {
            // The flag is set before the request is created, so a second click during the call
            // returns here instead of sending another request.
            if (IsRevertingTrial)
            {
                return;
            }
            IsRevertingTrial = true;

            try
            {
                var request = new SendUserTrialRevertRequest();
                AppState.APIClient.BeginExecuteRequest<BaseResponse<SendUserTrialRevertResponse>>(request, ar =>
                {
                    try
                    {
                        // Request errors surface from EndExecuteRequest, so the success steps
                        // below run only if it returns normally. The finally clears the busy flag
                        // on both paths.
                        AppState.APIClient.EndExecuteRequest(ar, request);

                        HasReverted = true;
                        // The reversion is recorded in UIState and saved immediately.
                        Loadable<UIState>.Instance.TrialRevertedOnce = true;
                        Loadable<UIState>.SaveInstance();
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                        HandleError(ex);
                    }
                    finally
                    {
                        IsRevertingTrial = false;
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                IsRevertingTrial = false;
                HandleError(ex);
            }
        }

        private void HandleError(Exception ex)
        {
            // {0} receives Environment.NewLine and appears twice, and {1} receives the exception
            // message. The result is shown through the main window view model's error lightbox.
            var msg = L._i("An unexpected error occurred on the server and we were unable to revert your license back to the Free Account:{0}{0}{1}", () => L.args(Environment.NewLine, ex.Message));
            MainWindowViewModel.Instance.ShowErrorLightbox(msg);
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
