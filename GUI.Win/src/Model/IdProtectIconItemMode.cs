/*
 * Three icon item modes: Normal (0), Highlighted (1), ReducedOpacity (2).
 */
namespace GUI.Win.Model
{
    public enum IdProtectIconItemMode
    {
        Normal,
        Highlighted,
        ReducedOpacity
    }
}
