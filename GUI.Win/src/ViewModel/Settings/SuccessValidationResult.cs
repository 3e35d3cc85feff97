/*
 * Carries a single settable Success flag and nothing else.
 */
namespace GUI.Win.ViewModel.Settings
{
    internal class SuccessValidationResult
    {
        public bool Success { get; set; }
    }
}
