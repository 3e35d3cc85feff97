/*
 * Describes the bindable title, text, main and dismiss buttons with their commands, and upgrade
 * flag and icon of a clean-finished screen, plus IRestrictedViewModel's plan members.
 */
using GetText;
using System.Windows.Input;

namespace GUI.Win.ViewModel
{
    public interface ICleanDoneViewModel : IRestrictedViewModel
    {
        ITranslatable CleanDoneTitle { get; }
        ITranslatable CleanDoneButtonText { get; }
        ITranslatable CleanDoneDismissButtonText { get; }
        ITranslatable CleanDoneText { get; }
        ICommand CleanDoneButtonCommand { get; }
        ICommand CleanDoneDismissButtonCommand { get; }
        bool CleanDoneShowingUpgrade { get; }
        string CleanDoneUpgradeIcon { get; }
    }
}
