using System;
using Branding.Desktop;
using Utilizr;
using Xunit;

namespace Security.Tests.Branding
{
    public class ConfigTests
    {
        [Fact]
        public void Instance_RefusesToSave()
        {
            Assert.Throws<InvalidOperationException>(() => Loadable<Config>.Instance.Save());
        }
    }
}
