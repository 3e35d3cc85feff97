/*
 * Two window button modes, Close (0) and Minimise (1).
 */
namespace GUI.Win.Controls
{
    public enum WindowButtonMode
    {
        Close, Minimise
    }
}
