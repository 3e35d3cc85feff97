/*
 * Asks the user whether closing the main window should hide it or exit the application, and stores
 * the choice in Settings. The title, message and button text switch on SelectedAction, and its
 * setter re-raises notifications so the dialog text follows the selection. The constructor builds
 * the two choices and then sets the initial values. These are fixed when prompt options are shown
 * and are otherwise read from saved settings. The main button hides or exits and saves both
 * values; cancel only runs the supplied close action.
 */
using PropertyChanged;
using SharedDesktop;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Branding.Desktop;
using GetText;
using Utilizr;
using Utilzr.WPF;
using at = aga.ati;
using GUI.Win.ViewModel;
using System.Collections.Generic;
using Utilizr.Conversion;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// Interaction logic for CloseConfirm.xaml
    /// </summary>
    public partial class CloseConfirm : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region MVVM Properties
        public ITranslatable Title
        {
            get
            {
                // Any value other than Hide, including Exit, gets the exit wording; the two
                // properties below use the same split.
                switch(SelectedAction)
                {
                    case ClientWindowClosingAction.Hide:
                        return L._i(at.mI());
                    default:
                        return L._i(at.mh());
                }
            }
        }

        public ITranslatable Message
        {
            get
            {
                switch(SelectedAction)
                {
                    case ClientWindowClosingAction.Hide:
                        return L._i(at.mJ(), () => L.args(Loadable<Config>.Instance.BrandDisplayName));
                    default:
                        return L._i(at.mi(), () => L.args(Loadable<Config>.Instance.BrandDisplayName));
                }
            }
        }

        public ITranslatable ButtonText
        {
            get
            {
                switch(SelectedAction)
                {
                    case ClientWindowClosingAction.Hide:
                        return L._i(at.aB());
                    default:
                        return L._i(at.mj());
                }
            }
        }

        /// <summary>
        /// Created once when the control is built, not on each read like the switched texts above.
        /// </summary>
        public ITranslatable CancelButtonText { get; } = L._i(at.bA());

        public ITranslatable CheckBoxText { get; } = L._i(at.mL());

        public ICommand ButtonCommand { get; }

        public ICommand CancelButtonCommand { get; }

        /// <summary>
        /// Holds the two choices shown; each entry pairs an action with its label and is told
        /// separately to refresh on a locale change.
        /// </summary>
        public List<ConfirmDefaulsActionsWrapper> Actions { get; }

        public ClientWindowClosingAction SelectedAction
        {
            get { return _selectedAction; }
            set
            {
                if(_selectedAction == value)
                {
                    return;
                }

                _selectedAction = value;
                // Notifies several names at once, so the texts derived from the selection refresh
                // together with it.
                OnPropertyChanged(at.mK(), at.aT(), at.x(), at.aD());
            }
        }

        public bool DoNotPromptAgain
        {
            get { return _doNotPromptAgain; }
            set
            {
                if(_doNotPromptAgain == value)
                {
                    return;
                }

                _doNotPromptAgain = value;
                OnPropertyChanged(at.mk());
            }
        }

        public bool ShowPromptOptions { get; }
        #endregion

        /// <summary>
        /// Holds the enum's default value until the constructor assigns one.
        /// </summary>
        private ClientWindowClosingAction _selectedAction;
        private bool _doNotPromptAgain;

        /// <summary>
        /// Supplied by the caller and may be null; it runs on Hide and on Cancel but not on Exit.
        /// </summary>
        private readonly Action _closeAction;

        #region Constructor
        public CloseConfirm(bool showPromptOptions, Action closeAction)
        {
            _closeAction = closeAction;
            ShowPromptOptions = showPromptOptions;

            InitializeComponent();

            LayoutRoot.DataContext = this;

            // The Exit label carries the brand name through a lambda argument, like the message
            // text.
            Actions = new List<ConfirmDefaulsActionsWrapper>
            {
                new ConfirmDefaulsActionsWrapper(ClientWindowClosingAction.Hide, L._i(at.ml())),
                new ConfirmDefaulsActionsWrapper(ClientWindowClosingAction.Exit, L._i(at.mM(), () => L.args(Loadable<Config>.Instance.BrandDisplayName)))
            };

            // When prompt options are shown, the defaults are fixed (Hide, do not prompt again)
            // rather than read from saved settings.
            if(showPromptOptions)
            {
                DoNotPromptAgain = true;
                SelectedAction = ClientWindowClosingAction.Hide;
            }
            else
            {
                // Otherwise the saved values are loaded, so the dialog opens with the last stored
                // choice.
                DoNotPromptAgain = Loadable<Settings>.Instance.ClientWindowClosingDoNotShowAgain;
                SelectedAction = Loadable<Settings>.Instance.ClientWindowClosingBehaviour;
            }

            ButtonCommand = new RelayCommand(HideOrExit);
            CancelButtonCommand = new RelayCommand(Cancel);

            L.LocaleChanged += (s, e) =>
            {
                OnPropertyChanged(at.aT(), at.x(), at.aD(), at.bD(), at.mN());
                // The entries are separate binding sources, so each one must raise its own label
                // notification.
                Actions.ForEach(i => i.InvalidateLocale());
            };

        }
        #endregion


        private void HideOrExit(object parameter = null)
        {
            if(SelectedAction == ClientWindowClosingAction.Hide)
            {
                // Hides the main window instead of closing it, so the application keeps running.
                Application.Current.MainWindow.Visibility = System.Windows.Visibility.Hidden;
                
                // The close action runs before saving, and this path uses the asynchronous save by
                // default.
                _closeAction?.Invoke();

                SaveOptions();
                return;
            }

            // Exit saves synchronously, so the settings are written before CloseApp runs.
            if (SelectedAction == ClientWindowClosingAction.Exit)
            {
                SaveOptions(false);
                MainWindowViewModel.Instance.TrayIcon.CloseApp();
            }
        }

        private void Cancel(object parameter = null)
        {
            // Leaves the settings and the window unchanged and only runs the close action.
            _closeAction?.Invoke();
        }


        private void SaveOptions(bool saveAsync = true)
        {
            // Copies both choices into the shared Settings instance before it is written.
            Loadable<Settings>.Instance.ClientWindowClosingDoNotShowAgain = DoNotPromptAgain;
            Loadable<Settings>.Instance.ClientWindowClosingBehaviour = SelectedAction;

            if (saveAsync)
            {
                Loadable<Settings>.SaveInstanceAsync();
            }
            else
            {
                Loadable<Settings>.SaveInstance();
            }
        }

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
