using System;
using Branding.Desktop;
using Utilizr;
using Xunit;

namespace Security.Tests.Branding
{
    public class ConfigTests
    {
        [Fact]
        public void Instance_ReadsShippedBrandSettings_AndRefusesToSave()
        {
            var config = Loadable<Config>.Instance;

            Assert.Equal("Security", config.BrandName);
            Assert.Equal("Security", config.BrandDisplayName);
            Assert.StartsWith("http://127.0.0.1:", config.ApiServiceUrl);
            Assert.Throws<InvalidOperationException>(() => config.Save());
        }
    }
}
