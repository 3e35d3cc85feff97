using GetText;
using System.Windows.Input;
using GUI.Win.Annotations;
using JetBrains.Annotations;

namespace GUI.Win.View.PasswordManager.LightboxContent
{
    /// <summary>
    /// Footer contract for lightbox content, with one main button and an optional secondary button.
    /// </summary>
    public interface ILightBoxFooterViewModel
    {
        /// <summary>
        /// Set this to true when the button will perform a destructive action, e.g. deleting.
        /// </summary>
        bool IsDestructiveLightBoxButton { get; }

        /// <summary>
        /// The properties specific to the main button on the lightbox footer
        /// </summary>
        [NotNull]
        ITranslatable LightBoxButtonText { get; }

        /// <summary>
        /// Must never be null, since the main button binds to it.
        /// </summary>
        [NotNull]
        ICommand LightBoxButtonCommand { get; }

        /// <summary>
        /// A single flag shared by the main and secondary buttons, so both are enabled or disabled
        /// together.
        /// </summary>
        bool LightBoxButtonsEnabled { get; }

        /// <summary>
        /// When this is false the secondary text and command must still be non-null, because they
        /// are marked NotNull.
        /// </summary>
        bool ShowLightBoxSecondaryButton { get; }

        /// <summary>
        /// Non-null even when the secondary button is hidden.
        /// </summary>
        [NotNull]
        ITranslatable LightBoxSecondaryButtonText { get; }

        /// <summary>
        /// Non-null even when the secondary button is hidden.
        /// </summary>
        [NotNull]
        ICommand LightBoxSecondaryButtonCommand { get; }
    }
}
