/*
 * Bit flags over uint; for example, 0x2 | 0x8 = 0xA means RestartRequired and InvalidateQuarantine
 * together.
 */
using System;

namespace GUI.Win.Model
{
    [Flags]
    public enum VirusScanResultProcessedActions : uint
    {
        None = 0x0,
        RestartRequired = 0x2,
        InvalidateExclusions = 0x4,
        InvalidateQuarantine = 0x8
    }
}
