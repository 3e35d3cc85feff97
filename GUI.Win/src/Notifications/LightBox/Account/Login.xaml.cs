/*
 * A user control that shows the login and setup flow, bound to the shared LoginViewModel instance.
 * It resizes itself and shows or hides its setup view each time the view model raises
 * SetupGuiModeInvalidated. Intro mode fades the setup view in and grows the control to
 * SetupViewWidth by SetupViewHeight, then starts the intro animation. Login mode snaps the control
 * to 455 by 460, and the two anonymous-complete modes take the setup size. When login completes,
 * the intro animation is stopped.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using GetText;
using GUI.Win.Annotations;
using GUI.Win.Controls;
using GUI.Win.ViewModel;
using PropertyChanged;
using Utilizr;
using Utilizr.Logging;
using Utilzr.WPF;

namespace GUI.Win.Notifications.LightBox.Account
{
    public partial class Login : UserControl, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties

        /// <summary>
        /// Target size for the setup view. It starts at 672 by 430 and is changed only by
        /// UpdateSetupSize. The setter returns without raising PropertyChanged when the value is
        /// unchanged.
        /// </summary>
        private double _setupViewWidth = 672d;
        public double SetupViewWidth
        {
            get { return _setupViewWidth; }
            set
            {
                if (_setupViewWidth == value)
                {
                    return;
                }
                if (value.Equals(_setupViewWidth))
                {
                    return;
                }
                _setupViewWidth = value;
                OnPropertyChanged(nameof(SetupViewWidth));
            }
        }

        private double _setupViewHeight = 430d;
        public double SetupViewHeight
        {
            get { return _setupViewHeight; }
            set
            {
                if (_setupViewHeight == value)
                {
                    return;
                }
                if (value.Equals(_setupViewHeight))
                {
                    return;
                }
                _setupViewHeight = value;
                OnPropertyChanged(nameof(SetupViewHeight));
            }
        }

        #endregion


        public Login()
        {
            InitializeComponent();

            // Every instance binds to the same singleton, and the handlers below read its
            // SetupGuiMode directly rather than through the binding.
            DataContext = LoginViewModel.Instance;

            LoginViewModel.Instance.SetupGuiModeInvalidated += (sender, args) =>
            {
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                   {
                       if (LoginViewModel.Instance.SetupGuiMode == SetupGuiMode.IntroAnimation)
                       {
                           // The setup view is made visible at opacity 0 and fades to 1 over 300
                           // ms. Meanwhile the control animates from its rendered size to the
                           // setup size, for example from 455 by 460 to 672 by 430.
                           SetupView.Opacity = 0;
                           SetupView.Visibility = Visibility.Visible;
                           var widthAnim = new DoubleAnimation(ActualWidth, SetupViewWidth, TimeSpan.FromMilliseconds(300));
                           var heightAnim = new DoubleAnimation(ActualHeight, SetupViewHeight, TimeSpan.FromMilliseconds(300));
                           BeginAnimation(WidthProperty, widthAnim);
                           BeginAnimation(HeightProperty, heightAnim);
                           var quickFade = new DoubleAnimation(1, TimeSpan.FromMilliseconds(300));
                           // The intro animation starts only after the fade ends. If starting it
                           // throws, the setup size drops to 500 by 300, which the
                           // anonymous-complete modes use on their next switch.
                           // IntroAnimationAttempted is set to true on both paths.
                           quickFade.Completed += delegate(object o, EventArgs eventArgs)
                           {
                               try
                               {
                                   introAnimation.PlayAnimation = true;
                                   UpdateSetupSize(true);
                               }
                               catch (Exception ex)
                               {
                                   Log.Exception(ex);
                                   UpdateSetupSize(false);
                               }
                               finally
                               {
                                   LoginViewModel.Instance.IntroAnimationAttempted = true;
                               }
                           };
                           SetupView.BeginAnimation(OpacityProperty, quickFade);
                       }
                       else
                       {
                           // Passing null removes the fade animation, so the fade no longer holds
                           // Opacity, and the view is then collapsed.
                           SetupView.BeginAnimation(OpacityProperty, null);
                           SetupView.Visibility = Visibility.Collapsed;
                           LoginViewModel.Instance.IntroAnimationAttempted = false;
                           if (LoginViewModel.Instance.SetupGuiMode == SetupGuiMode.Login)
                           {
                               // The size animations are removed first, because their held end
                               // values would otherwise override the fixed 455 by 460 set here.
                               BeginAnimation(WidthProperty, null);
                               BeginAnimation(HeightProperty, null);
                               Width = 455;
                               Height = 460;
                           }
                           else if (LoginViewModel.Instance.SetupGuiMode == SetupGuiMode.AnonymousCompleteLoginToPaid
                               || LoginViewModel.Instance.SetupGuiMode == SetupGuiMode.AnonymousCompleteLoginToPaidSetup)
                           {
                               // These modes reuse the setup size: 672 by 430, or 500 by 300 after
                               // an intro start that failed.
                               Width = SetupViewWidth;
                               Height = SetupViewHeight;
                           }
                       }
                   }
               );
            };

            // Complete is subscribed through the type rather than an instance. Any exception
            // raised while dispatching the stop is logged instead of propagating to whoever raised
            // Complete.
            ViewModel.LoginViewModel.Complete += delegate (object s, LoginCompleteEventArgs e)
            {
                try
                {
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                    {
                        introAnimation.PlayAnimation = false;
                    });
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            };
        }

        private void UpdateSetupSize(bool hasAnimation)
        {
            if (hasAnimation)
            {
                SetupViewWidth = 672;
                SetupViewHeight = 430;
            }
            else
            {
                SetupViewWidth = 500;
                SetupViewHeight = 300;
            }
        }

        /// <summary>
        /// The handler is read into a local once, so it cannot become null between the check and
        /// the calls. One event is raised per name, in the given order, and none for an empty list.
        /// </summary>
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
