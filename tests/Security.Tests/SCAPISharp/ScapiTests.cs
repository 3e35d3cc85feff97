using System.ComponentModel;
using System.Linq;
using SCAPISharp;
using Xunit;

namespace Security.Tests.SCAPISharp
{
    /// <summary>Security Center's records are kept by lib_SCAPI's stand-in under the test host's HOME.</summary>
    public class ScapiTests
    {
        [Fact]
        public void RegisteredProduct_SetOn_IsListedUntilUnregistered()
        {
            // The name has a non-ASCII letter, so it must survive the round trip through the
            // records.
            const string name = "Brand Sécurité";
            var scapi = new Scapi();
            scapi.RegisterProduct("/opt/brand/remediation.exe", name);
            // A product is registered in the off state.
            Assert.All(scapi.GetSecurityProviders(), p => Assert.Equal(SCAPI_PRODUCT_STATE.SCAPI_PROVIDER_STATE_OFF, p.State));

            scapi.UpdateProductState(SCAPI_PRODUCT_STATE.SCAPI_PROVIDER_STATE_ON, true);
            // A new Scapi reads the stored records, so this shows that the state change was
            // persisted.
            var products = new Scapi().GetSecurityProviders();
            Assert.Equal(2, products.Count(p => p.Name == name && p.State == SCAPI_PRODUCT_STATE.SCAPI_PROVIDER_STATE_ON));
            // Provider names are matched without regard to case.
            Assert.True(scapi.IsProviderRegistered(name.ToUpper()));

            scapi.UnregisterProduct();
            Assert.Empty(scapi.GetSecurityProviders());
            Assert.False(scapi.IsProviderRegistered(name));
            // Once unregistered, there is no product to update.
            Assert.Throws<Win32Exception>(() => scapi.UpdateProductState(SCAPI_PRODUCT_STATE.SCAPI_PROVIDER_STATE_ON, true));
        }
    }
}
