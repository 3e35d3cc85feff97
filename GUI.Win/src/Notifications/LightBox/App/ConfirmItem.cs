/*
 * A display string with tip text, sortable by its display text using the default string
 * comparison.
 */
using System;

namespace GUI.Win.Notifications.LightBox.App
{
    public class ConfirmItem : IComparable
    {
        public string DisplayText { get; set; }

        public string TipText { get; set; }

        public int CompareTo(object obj)
        {
            return DisplayText.CompareTo(((ConfirmItem)obj).DisplayText);
        }
    }
}
