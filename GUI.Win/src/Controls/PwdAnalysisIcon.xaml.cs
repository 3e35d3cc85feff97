/*
 * Six strength values in declared order, NotAnalysed = 0 to Strong = 5.
 */
namespace GUI.Win.Controls
{
    public enum PwdAnalysisStrength
    {
        NotAnalysed, Severe, Weak, Moderate, Good, Strong
    }
}
