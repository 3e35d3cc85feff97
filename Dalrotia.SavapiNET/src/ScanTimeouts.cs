/*
 * Immutable set of three timeouts (cloud connection, cloud scan and scan) that can be built from
 * values or a string array and is written back space-separated.
 */
using System;

namespace Dalrotia.SavapiNET
{
    public class ScanTimeouts
    {
        public int APCConnectionTimeout { get; }
        public int APCScanTimeout { get; }
        public int ScanTimeout { get; }
        public ScanTimeouts(int connTimeout, int apcScanTimeout, int scanTimeout)
        {
            APCConnectionTimeout = connTimeout;
            APCScanTimeout = apcScanTimeout;
            ScanTimeout = scanTimeout;
        }

        public ScanTimeouts(string[] timeouts)
            : this(Int32.Parse(timeouts[0]), Int32.Parse(timeouts[1]), Int32.Parse(timeouts[2]))
        { }

        public override string ToString()
        {
            // Example: 5, 10 and 30 give "5 10 30", the layout the engine reads back.
            return $"{APCConnectionTimeout} {APCScanTimeout} {ScanTimeout}";
        }
        
    }
}
