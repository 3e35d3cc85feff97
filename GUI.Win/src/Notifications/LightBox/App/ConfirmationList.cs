/*
 * Base for list-style confirmation dialogs. It holds the title, subtitle and button texts, an item
 * list and the current selection, and raises change notifications for them. Subclasses can
 * reassign the texts through the protected setters and fill Items; the list reference itself never
 * changes. On a locale change the texts are re-raised and each item is asked to invalidate its own
 * texts.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using GUI.Win.Model;
using GetText;
using PropertyChanged;
using at = aga.ati;

namespace GUI.Win.Notifications.LightBox.App
{
    public abstract class ConfirmationList : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region MVVM Properties
        public ITranslatable TitleText { get; protected set; }

        public ITranslatable SubtitleText { get; protected set; }

        public ITranslatable SaveButtonText { get; protected set; }

        public ITranslatable CancelButtonText { get; protected set; }

        public List<ConfirmationListItem> Items { get; }

        public ConfirmationListItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Uses object.Equals, so two nulls count as equal and items that override Equals
                // are compared by value.
                if(Equals(_selectedItem, value))
                {
                    return;
                }

                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }
        #endregion

        private ConfirmationListItem _selectedItem;

        #region Constructors
        public ConfirmationList(ITranslatable titleText, ITranslatable subTitleText,
            ITranslatable saveButtonText, ITranslatable cancelButtonText)
        {
            // Created before the locale handler is attached, so the handler's ForEach always has a
            // list to iterate.
            Items = new List<ConfirmationListItem>();

            TitleText = titleText;
            SubtitleText = subTitleText;
            SaveButtonText = saveButtonText;
            CancelButtonText = cancelButtonText;

            L.LocaleChanged += (s, e) =>
            {
                OnPropertyChanged(at.ir(), at.mP(), at.mp(), at.bD());
                Items.ForEach(p => p.InvalidateLocale());
            };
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
