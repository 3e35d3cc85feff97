using Branding.Desktop;
using Xunit;

namespace Security.Tests.Branding
{
    public class ConfigTests
    {
        [Fact]
        public void Instance_ReadsTheShippedBrandSettings()
        {
            var config = Config.Instance;
            Assert.Equal((BrandID.Talbelio, "Security", "http://127.0.0.1:52780/blog/feed"), (config.BrandID, config.BrandName, config.BlogUrl));
            // The auth hash is kept under the file's own key, "AHash".
            Assert.StartsWith("H0/AlA3A", config.AuthHash);
        }
    }
}
