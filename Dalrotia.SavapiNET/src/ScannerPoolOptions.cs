/*
 * Presents a pool's scanners as one options object: reads come from the first scanner and writes
 * go to each scanner in list order. Both throw ArgumentException when the list is null or empty.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SavapiNET
{
    public class ScannerPoolOptions : SavapiOptions
    {
        private List<SavapiOptions> scannerOptions;

        public ScannerPoolOptions(List<SavapiOptions> scannerOptions)
        {
            this.scannerOptions = scannerOptions;
        }

        internal override string SavapiGetString(Options option, uint initialBufferSize)
        {
            if (scannerOptions == null ||
                scannerOptions.Count == 0)
            {
                throw new ArgumentException();
            }

            // All options are the same. Get the value of the first one
            return scannerOptions[0].SavapiGetString(option, initialBufferSize);
        }

        internal override void SavapiSetString(Options option, string value)
        {
            if (scannerOptions == null ||
                scannerOptions.Count == 0)
            {
                throw new ArgumentException();
            }
            // With three scanners a set makes three calls; if one throws, the scanners after it
            // keep their old value.
            scannerOptions.ForEach((SavapiOptions o) => o.SavapiSetString(option, value));
        }
    }
}
