using Agilent.Physics;
using System;

/// <summary>Namepace for the Hardware Abstraction and Driver Service Layer (HADS)</summary>
namespace HADS
{
    /// <summary>
    /// Misc platform and EEPROM constants
    /// </summary>
    public class CRFSConstants
    {
        /// <summary>External reference frequency in Hz that it comes into the CRFS PLL and Demod board</summary>
        public const double CRFS_PRESTO_REF_CLOCK = 50e6;
        /// <summary>Frequency (Hz) to which the device boots</summary>
        public const double CRFS_PRESTO_BOOT_FREQ = 3e6;
        /// <summary>In Double precision. No single precision conversion required to check hardware limits. </summary>
        public const double CRFS_SOURCE_LOW_BAND_BREAK = 375e6;
        /// <summary>In Double precision. No single precision conversion required to check hardware limits.</summary>
        public const double CRFS_SOURCE_LOW_BAND_OFFSET = 1.5e9;
    }
}
