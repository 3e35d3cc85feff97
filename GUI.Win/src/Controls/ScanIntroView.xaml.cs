/*
 * Sets out what a scan intro view model must supply. Every property carries [NotNull], so an
 * implementation must return a value for each text, the scan command and the icon string.
 */
using System.Windows.Input;
using GetText;
using GUI.Win.Annotations;
using JetBrains.Annotations;

namespace GUI.Win.Controls
{
    public interface IScanIntroViewModel
    {
        [NotNull]
        ITranslatable ScanIntroTitle { get; }

        [NotNull]
        ITranslatable ScanIntroText { get; }

        [NotNull]
        ITranslatable ScanIntroButtonText { get; }

        [NotNull]
        ICommand ScanIntroScanCommand { get; }
        [NotNull]
        string ScanIntroGhostIcon { get; }
    }
}
