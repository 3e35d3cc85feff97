using System.Windows.Input;
using GetText;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// One button of a message box lightbox: its text and what it does (the colour the callers give is art, not shown).
    /// </summary>
    public class SSMessageBoxButton
    {
        public SSMessageBoxButton(ITranslatable text, ICommand command, SSMessageBoxButtonColour colour)
        {
            Text = text;
            Command = command;
        }

        public ITranslatable Text { get; }
        public ICommand Command { get; }
    }
}
