/*
 * Carries the outcome of quarantining one item: the item itself, whether a reboot is required, and
 * whether a client GUI refresh should be suppressed, which defaults to false.
 */
using System;
using Utilizr;

namespace JalleLix
{
    [Serializable]
    public class QuarantineResult
    {
        public bool RebootRequired { get; set; }
        public QuarantineItem QuarantineItem { get; set; }
        public bool SuppressClientGuiRefresh { get; set; }

        public QuarantineResult(bool rebootRequired, QuarantineItem quarantineItem, bool suppressClientGuiRefresh = false)
        {
            RebootRequired = rebootRequired;
            QuarantineItem = quarantineItem;
            SuppressClientGuiRefresh = suppressClientGuiRefresh;
        }
    }
}
