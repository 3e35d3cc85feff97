/*
 * Three operation control states: Stopped (0), Started (1), Paused (2).
 */
namespace GUI.Win.Controls
{
    public enum OperationControlState
    {
        Stopped, Started, Paused
    }
}
