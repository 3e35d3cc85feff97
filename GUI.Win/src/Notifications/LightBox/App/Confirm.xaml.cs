/*
 * A general confirmation dialog whose texts, button colours and actions are all fixed by its
 * constructor. Each button command wraps the supplied action and does nothing if that action is
 * null. The control is its own binding source, and a locale change re-raises notifications so the
 * translatable texts are read again.
 */
using System;
using GUI.Win.ViewModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using GetText;
using PropertyChanged;
using Utilzr.WPF;
using at = aga.ati;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// Interaction logic for Confirm.xaml
    /// </summary>
    public partial class Confirm : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region MVVM Properties
        public ITranslatable Title { get; }
        public ITranslatable Message { get; }
        public ITranslatable AffirmButtonText { get; }
        public ICommand AffirmButtonCommand { get; }

        public ITranslatable NegativeButtonText { get; }
        public ICommand NegativeButtonCommand { get; }

        public ConfirmButtonColour AffirmButtonColour { get; }

        public ConfirmButtonColour NegativeButtonColour { get; }
        #endregion

        #region Constructor
        /// <summary>
        /// When not given, the colours default to Blue for the affirm button and Green for the
        /// negative button.
        /// </summary>
        public Confirm(ITranslatable title, ITranslatable message, ITranslatable affirmButtonText,
            ITranslatable negativeButtonText, Action affirmAction, Action negativeAction,
            ConfirmButtonColour affirmButtonColour = ConfirmButtonColour.Blue,
            ConfirmButtonColour negativeButtonColour = ConfirmButtonColour.Green)
        {
            InitializeComponent();

            LayoutRoot.DataContext = this;

            Title = title;
            Message = message;
            AffirmButtonText = affirmButtonText;
            NegativeButtonText = negativeButtonText;

            // The command parameter is ignored, and a null action makes the button a no-op.
            AffirmButtonCommand = new RelayCommand(obj => affirmAction?.Invoke());
            NegativeButtonCommand = new RelayCommand(obj => negativeAction?.Invoke());

            AffirmButtonColour = affirmButtonColour;
            NegativeButtonColour = negativeButtonColour;

            // Only texts are re-raised; the commands and colours do not change after construction.
            L.LocaleChanged += (s, e) => OnPropertyChanged(at.aT(), at.x(), at.yF(), at.yf());
        }
        #endregion

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
