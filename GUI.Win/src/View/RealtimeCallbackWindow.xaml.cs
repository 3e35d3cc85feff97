using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using GUI.Win.ViewModel;
using Utilzr.WPF;

namespace GUI.Win.View
{
    /// <summary>
    /// The popup of the threats realtime protection blocked (DataContext: RealtimeBlockedViewModel); its header drags it.
    /// </summary>
    public partial class RealtimeCallbackWindow : Window
    {
        public RealtimeCallbackWindow()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                if (e.OldValue is RealtimeBlockedViewModel old)
                    old.PropertyChanged -= ViewModel_PropertyChanged;
                if (e.NewValue is RealtimeBlockedViewModel vm)
                {
                    vm.PropertyChanged += ViewModel_PropertyChanged;
                    ShowMainText(vm.MainText);
                }
            };
            Closed += (s, e) => DataContext = null;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RealtimeBlockedViewModel.MainText))
                SafeInvoker.SafeInvoke(Dispatcher, () => ShowMainText(((RealtimeBlockedViewModel)sender).MainText));
        }

        /// <summary>
        /// MainText carries inline markup (&lt;LineBreak /&gt;, &lt;Bold&gt;…&lt;/Bold&gt;) and line ends: they are shown
        /// as the line breaks and bold runs they describe, the rest as plain text.
        /// </summary>
        private void ShowMainText(string text)
        {
            MainTextBlock.Inlines.Clear();
            foreach (var part in Regex.Split(text ?? "", @"(<LineBreak\s*/>|\r?\n|<Bold>.*?</Bold>)"))
            {
                var bold = Regex.Match(part, "^<Bold>(.*)</Bold>$");
                if (Regex.IsMatch(part, @"^(<LineBreak\s*/>|\r?\n)$"))
                    MainTextBlock.Inlines.Add(new LineBreak());
                else if (bold.Success)
                    MainTextBlock.Inlines.Add(new Bold(new Run(bold.Groups[1].Value)));
                else if (part.Length > 0)
                    MainTextBlock.Inlines.Add(new Run(part));
            }
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (DataContext as RealtimeBlockedViewModel)?.TrayHeaderMouseLeftDownCommand.Execute(null);
        }
    }
}
