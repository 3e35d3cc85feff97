/*
 * Two button colour enums; Red is 1 in the first and 2 in the second.
 */
namespace GUI.Win.Notifications.LightBox.App
{
    public enum ConfirmButtonColour
    {
        Green,
        Red,
        Blue
    }

    public enum SSMessageBoxButtonColour
    {
        Green, Blue, Red
    }
}
