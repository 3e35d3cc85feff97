/*
 * Names the two navigation categories; Security is 0 and Tuneup is 1.
 */
namespace GUI.Win.ViewModel
{
    public enum NavCategory
    {
        Security,
        Tuneup
    }
}
