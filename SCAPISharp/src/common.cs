/*
 * Defines product state values and a WscProduct that holds a native product pointer and caches its
 * state and name, refreshed by Update.
 */
using System;
using System.ComponentModel;

namespace SCAPISharp
{
    /// <summary>
    /// ON is 0, OFF 1, SNOOZED 2, EXPIRED 3; SCAPI_PRODUCT_STATE_ON is an alias equal to 0.
    /// </summary>
    public enum SCAPI_PRODUCT_STATE
    {
        SCAPI_PROVIDER_STATE_ON = 0,
        SCAPI_PROVIDER_STATE_OFF,
        SCAPI_PROVIDER_STATE_SNOOZED,
        SCAPI_PROVIDER_STATE_EXPIRED,
        SCAPI_PRODUCT_STATE_ON = SCAPI_PROVIDER_STATE_ON
    }

    public class WscProduct
    {
        public IntPtr IProductPtr { get; set; }

        public string Name { get; set; }

        public SCAPI_PRODUCT_STATE State { get; set; }

        /// <summary>
        /// State is set before the name is requested, so a failed name call leaves State updated
        /// but Name unchanged; an out-of-range native value such as 7 becomes an unnamed enum
        /// value.
        /// </summary>
        public void Update()
        { 
            State = (SCAPI_PRODUCT_STATE)ScapiNative.getIProductState(IProductPtr);
            
            string name = String.Empty;
            int hr = ScapiNative.getIProductName(IProductPtr, ref name);
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }

            Name = name;
        }

        public WscProduct(IntPtr iProductPtr)
        {
            IProductPtr = iProductPtr;
            Update();
        }
    }
}
