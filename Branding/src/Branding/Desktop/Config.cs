/*
 * Holds one brand's desktop settings, read from a file in the application directory through the
 * Loadable<Config> base class. The base class gets the resource name, load path and deserialize
 * hook from the overrides here; saving is refused, because the serialize hook always throws.
 * Defaults, the file name and text pieces come from StringTable. Derived properties are marked
 * JsonIgnore and are computed from loaded values on each read.
 */
using System;
using System.IO;
using Localization;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Info;

namespace Branding.Desktop
{
    public partial class Config : Loadable<Config>
    {
        /// <summary>
        /// The base class gets this name from StringTable, which decodes it on first use and caches
        /// it.
        /// </summary>
        public override string EmbeddedResourceName => StringTable.GetEmbeddedResourceName();
        public override bool ReadOnly => true;

        public BrandID BrandID { get; set; }
        public string BrandName { get; set; }
        public string BrandDisplayName { get; set; }
        public string BrandUrl { get; set; }
        public string ApiServiceUrl { get; set; }
        public string Guid { get; set; }
        /// <summary>
        /// Each initializer runs when a Config is built, so this colour stands unless the loaded
        /// data assigns the property.
        /// </summary>
        public string SideMenuBackground { get; set; } = StringTable.GetSideMenuBackgroundColor();
        public string BlogUrl { get; set; }
        /// <summary>
        /// The JSON key for this property is "AHash", not the property name.
        /// </summary>
        [JsonProperty(PropertyName = "AHash")]
        public string AuthHash { get; set; }
        public string ListHighlightColor { get; set; } = StringTable.GetListHighlightColor();
        public bool AntivirusCanBeAddon { get; set; }
        public string IntroAnimationColor { get; set; } = StringTable.GetIntroAnimationColor();
        public bool SupportsPasswordExtension { get; set; }
        public string PasswordExtensionBrandName { get; set; }
        public string PasswordExtensionBrandUrl { get; set; }

        /// <summary>
        /// JsonIgnore keeps this flag out of the JSON; it is true only when BrandID is ZensaRel.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsPriviVanBrand => BrandID == BrandID.ZensaRel;

        /// <summary>
        /// Set in the brand's settings for the brand that is the ad blocker's own.
        /// </summary>
        public bool IsTotalAdblockBrand { get; set; }

        /// <summary>
        /// Built as prefix + lower-cased BrandDisplayName + suffix; for example, a display name of
        /// "Talbelio" contributes "talbelio" between the two StringTable pieces.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string BrandCancelEmail => StringTable.GetCancelEmailPrefix() + BrandDisplayName.ToLowerInvariant() + StringTable.GetCancelEmailSuffix();
        /// <summary>
        /// Appends a fixed suffix to the display name as it is, without changing case.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string BrandCompleteSetupTaskName => BrandDisplayName + StringTable.GetCompleteSetupTaskSuffix();

        public string ChromeExtensionId { get; set; }
        public string ChromeExtensionName { get; set; }
        public string OperaExtensionId { get; set; }
        public string OperaExtensionName { get; set; }
        public string FirefoxExtensionId { get; set; }
        public string FirefoxExtensionName { get; set; }
        public string EdgeExtensionId { get; set; }
        public string EdgeExtensionName { get; set; }
        public string SafariExtensionId { get; set; }
        public string SafariExtensionName { get; set; }
        public string PvaChromeExtension { get; set; }
        public string PvaFirefoxExtension { get; set; }
        public string PvaFirefoxExtensionName { get; set; }
        public string PvaEdgeExtension { get; set; }
        public string WebShieldChromeExtensionId { get; set; }
        public string WebShieldFirefoxExtensionId { get; set; }
        public string WebShieldFirefoxExtensionName { get; set; }
        public string WebShieldEdgeExtensionId { get; set; }
        public string WebShieldOperaExtensionId { get; set; }
        public string UrlBlockedLogoBase64 { get; set; }

        /// <summary>
        /// Set once, when the class is first used.
        /// </summary>
        public static string FileName { get; } = StringTable.GetFileName();
        /// <summary>
        /// Recomputed on every read, so it follows the current AppInfo.AppDirectory.
        /// </summary>
        public static string FilePath { get { return Path.Combine(AppInfo.AppDirectory, FileName); } }
        /// <summary>
        /// Returns the loaded text unchanged before it is deserialized.
        /// </summary>
        protected override string CustomDeserializeStep(string source) { return source; }
        /// <summary>
        /// Always throws, so a Config can be loaded but never written back through the base class.
        /// </summary>
        protected override string CustomSerializeStep(string source) { throw new InvalidOperationException(StringTable.GetSerializeNotSupportedMessage()); }
        /// <summary>
        /// The base class loads from FilePath.
        /// </summary>
        protected override string getLoadPath() { return FilePath; }
    }
}
