/*
 * Serializable holder pairing raw license bytes with a numeric product id.
 */
using System;

namespace JalleLix
{
    [Serializable]
    public class LicenseData
    {
        public byte[] Data { get; set; }
        public uint ProductId { get; set; }
    }
}
