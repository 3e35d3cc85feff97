/*
 * Header title colours: Default (0) or Green (1).
 */
namespace GUI.Win.Notifications.LightBox
{
    public enum StandardHeaderTitleColour
    {
        Default, Green
    }
}
