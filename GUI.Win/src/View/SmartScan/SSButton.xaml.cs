/*
 * Inline view button colours: Green (0), Blue (1), Red (2).
 */
namespace GUI.Win.View.SmartScan
{
    public enum InlineViewButtonColour
    {
        Green, Blue, Red
    }
}
