using GetText;

namespace SharedDesktop.Notifications
{
    /// <summary>
    /// The web shield's site categories as the user reads them.
    /// </summary>
    public static class UrlCategoryHelper
    {
        /// <summary>
        /// Matching ignores case, and two spellings are accepted for low trust and crypto mining.
        /// Null and empty give "Unknown". Any other category is shown as received rather than
        /// translated.
        /// </summary>
        public static ITranslatable ToFriendly(string category)
        {
            switch (category?.ToLowerInvariant())
            {
                case "malware":
                    return L._i("Malware");
                case "phishing":
                    return L._i("Phishing");
                case "lowtrust":
                case "low-trust":
                    return L._i("Low trust");
                case "crypto":
                case "cryptomining":
                    return L._i("Crypto mining");
                case null:
                case "":
                    return L._i("Unknown");
                default:
                    return category.WrapAsTranslatable();
            }
        }
    }
}
