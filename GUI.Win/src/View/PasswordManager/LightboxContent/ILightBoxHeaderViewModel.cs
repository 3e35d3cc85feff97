/*
 * Sets out what a light box header needs: header and subheader texts, and whether the light box is
 * nested.
 */
using GetText;

namespace GUI.Win.View.PasswordManager.LightboxContent
{
    public interface ILightBoxHeaderViewModel
    {
        ITranslatable LightBoxHeaderText { get; }

        ITranslatable LightBoxSubheaderText { get; }

        bool IsNestedLightBox { get; }
    }
}
