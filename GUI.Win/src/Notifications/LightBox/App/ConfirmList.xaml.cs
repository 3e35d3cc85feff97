using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GetText;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// A list of items (e.g. files) with a header, texts and a confirm and a cancel button; the confirm button is hidden
    /// while it has no text. One view is reused: its texts, commands and items are set for each use.
    /// </summary>
    public partial class ConfirmList : UserControl, INotifyPropertyChanged
    {
        private ITranslatable _headerText;
        private ITranslatable _subheaderText;
        private ITranslatable _messageText;
        private ITranslatable _confirmButtonText;
        private ITranslatable _cancelButtonText;
        private ICommand _confirmCommand;
        private ICommand _cancelCommand;
        private List<ConfirmItem> _confirmItems;

        public event PropertyChangedEventHandler PropertyChanged;

        public ConfirmList()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
            L.LocaleChanged += (s, e) => InvalidateLocale();
        }

        public ITranslatable HeaderText { get => _headerText; set => Set(ref _headerText, value, nameof(HeaderText)); }
        public ITranslatable SubheaderText { get => _subheaderText; set => Set(ref _subheaderText, value, nameof(SubheaderText)); }
        public ITranslatable MessageText { get => _messageText; set => Set(ref _messageText, value, nameof(MessageText)); }
        public ICommand ConfirmCommand { get => _confirmCommand; set => Set(ref _confirmCommand, value, nameof(ConfirmCommand)); }
        public ICommand CancelCommand { get => _cancelCommand; set => Set(ref _cancelCommand, value, nameof(CancelCommand)); }
        public List<ConfirmItem> ConfirmItems { get => _confirmItems; set => Set(ref _confirmItems, value, nameof(ConfirmItems)); }
        public ITranslatable CancelButtonText { get => _cancelButtonText; set => Set(ref _cancelButtonText, value, nameof(CancelButtonText)); }

        public ITranslatable ConfirmButtonText
        {
            get => _confirmButtonText;
            set
            {
                Set(ref _confirmButtonText, value, nameof(ConfirmButtonText));
                ConfirmButton.Visibility = value == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Set to scroll the list back to its top (for a new list).
        /// </summary>
        public bool ResetScrollViewer
        {
            get => false;
            set
            {
                if (value)
                    ItemsScrollViewer.ScrollToTop();
            }
        }

        public void InvalidateLocale()
        {
            foreach (var name in new[] { nameof(HeaderText), nameof(SubheaderText), nameof(MessageText), nameof(ConfirmButtonText), nameof(CancelButtonText) })
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void Set<T>(ref T field, T value, string name)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
