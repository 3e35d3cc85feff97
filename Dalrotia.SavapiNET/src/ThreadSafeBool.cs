/*
 * Stores a bool as the int 0 or 1 so reads and writes go through Interlocked.
 */
using System.Threading;

namespace Dalrotia.SavapiNET
{
    public class ThreadSafeBool
    {
        private int safeValue = 0;
        public ThreadSafeBool() { }
        public ThreadSafeBool(bool initial) { SafeValue = initial; }

        public bool SafeValue
        {
            // CompareExchange with 0 and 0 is an atomic read: it writes 0 only where 0 already is.
            get { return Interlocked.CompareExchange(ref safeValue, 0, 0) == 0 ? false : true; }
            set { Interlocked.Exchange(ref safeValue, value ? 1 : 0); }
        }
    }
}
