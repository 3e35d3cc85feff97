/*
 * Done is another name for Complete, with value 2.
 */
namespace GUI.Win.View.SmartScan
{
    public enum InlineView
    {
        Results, Working, Complete, Error,
        Done = Complete, Manage, RescanRequired
    }
}
