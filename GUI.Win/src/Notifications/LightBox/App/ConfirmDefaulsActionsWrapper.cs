/*
 * Pairs a window-closing action with the text shown for it, as one entry in CloseConfirm's choice
 * list. Both values are set once; InvalidateLocale only raises a change notification, so the bound
 * text is read again after a language switch.
 */
using System.ComponentModel;
using GetText;
using PropertyChanged;
using SharedDesktop;
using at = aga.ati;

namespace GUI.Win.Notifications.LightBox.App
{
    public class ConfirmDefaulsActionsWrapper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region MVVM Properties
        public ClientWindowClosingAction Action { get; }

        public ITranslatable ActionText { get; }
        #endregion

        #region Constructor
        public ConfirmDefaulsActionsWrapper(ClientWindowClosingAction action, ITranslatable actionText)
        {
            Action = action;
            ActionText = actionText;
        }
        #endregion

        /// <summary>
        /// Called by the owning dialog on a locale change; this object does not listen for the
        /// change itself.
        /// </summary>
        public void InvalidateLocale()
        {
            OnPropertyChanged(at.mn());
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
