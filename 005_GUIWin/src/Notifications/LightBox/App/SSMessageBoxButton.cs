using System.Windows.Input;
using GetText;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// One button of a message box lightbox: its text, what it does and its colour.
    /// </summary>
    public class SSMessageBoxButton
    {
        public SSMessageBoxButton(ITranslatable text, ICommand command, SSMessageBoxButtonColour colour)
        {
            Text = text;
            Command = command;
            Colour = colour;
        }

        public ITranslatable Text { get; }
        public ICommand Command { get; }
        public SSMessageBoxButtonColour Colour { get; }
    }
}
