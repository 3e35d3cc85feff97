/*
 * Two icon types for list items, Close (0) and Edit (1).
 */
namespace GUI.Win.Controls
{
    public enum ListItemIconType
    {
        Close, Edit
    }
}
