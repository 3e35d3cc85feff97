using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SCAPISharp
{
    public partial class Scapi
    {
        /// <summary>
        /// Size of the product pointer buffer handed to the native side; Security Center lists far fewer.
        /// </summary>
        private const int MaxSecurityProviders = 64;

        // lists every security product registered with Windows Security Center, with its name and state
        public List<WscProduct> GetSecurityProviders()
        {
            IntPtr productArray = Marshal.AllocHGlobal(IntPtr.Size * MaxSecurityProviders);
            try
            {
                int count = 0;
                int hr = ScapiNative.getSecurityProviders(productArray, MaxSecurityProviders, ref count);
                if (hr != 0)
                {
                    throw new Win32Exception(hr);
                }

                var products = new List<WscProduct>();
                for (int i = 0; i < count; i++)
                {
                    products.Add(new WscProduct(Marshal.ReadIntPtr(productArray, i * IntPtr.Size)));
                }
                return products;
            }
            finally
            {
                Marshal.FreeHGlobal(productArray);
            }
        }
    }
}
