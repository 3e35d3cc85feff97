using System.Collections.Generic;
using System.Windows.Controls;
using GetText;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// A message box in a lightbox: a title, a message and its buttons.
    /// </summary>
    public partial class SSMessageBox : UserControl
    {
        public SSMessageBox(ITranslatable title, ITranslatable message, List<SSMessageBoxButton> buttons)
        {
            InitializeComponent();
            Title = title;
            Message = message;
            Buttons = buttons;
            LayoutRoot.DataContext = this;
        }

        public ITranslatable Title { get; }
        public ITranslatable Message { get; }
        public List<SSMessageBoxButton> Buttons { get; }
    }
}
