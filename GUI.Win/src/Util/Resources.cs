using System;

namespace GUI.Win.Util
{
    /// <summary>
    /// Names of the icons of the GUI's icon font that the pages show.
    /// </summary>
    public static class IconGlyphs
    {
        public const string Applications = "icon-applications";
        public const string ApplicationsSelected = "icon-applications-selected";
        public const string ApplicationsGhost = "icon-applications-ghost";
        public const string ProgressCircle = "icon-progress-circle";
        public const string Upgrade = "icon-upgrade";
    }

    /// <summary>
    /// Paths of the images the pages show, within the program's resources (see ResourceHelper).
    /// </summary>
    public static class ImageResources
    {
        public const string DefaultApplicationIcon = "/iss/images/fpo/app-default.png";
        public const string AppUninstallerPaywallHeader = "/iss/images/paywall/app-uninstaller-header.png";
        public const string AppUninstallerPaywallImage = "/iss/images/paywall/app-uninstaller.png";
    }

    /// <summary>
    /// The key names of the brand's feature areas, as the navigation and the paywalls name them.
    /// </summary>
    public static class BrandingTokenNames
    {
        public const string SystemTuneup = "SystemTuneup";
        public const string StartupPrograms = "StartupPrograms";
    }

    /// <summary>
    /// The key names of the pages that analytics and the navigation know them by.
    /// </summary>
    public static class SiteInfoConstants
    {
        public const string QuarantineUrl = "Quarantine";
    }

    public static class ResourceHelper
    {
        /// <summary>
        /// The pack URI of an image resource of this program, from its path within the program ("/images/x.png").
        /// </summary>
        public static Uri GetImageUri(string path)
        {
            return new Uri("pack://application:,,,/" + typeof(ResourceHelper).Assembly.GetName().Name + ";component/" + path.TrimStart('/'), UriKind.Absolute);
        }
    }
}
