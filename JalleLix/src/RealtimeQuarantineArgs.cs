/*
 * Event data holding a single QuarantineItem, which is null until assigned.
 */
using System;

namespace JalleLix
{
    public class RealtimeQuarantineArgs : EventArgs
    {
        public QuarantineItem Item { get; set; }
    }
}
