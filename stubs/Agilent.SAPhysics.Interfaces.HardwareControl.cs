// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.Interfaces.HardwareControl that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.Interfaces.HardwareControl
{
    public partial class ConStatus
    {
        public static void ClearUSBDeviceConnected() { }
        public static void SetUSBDeviceConnected() { }
        public static void SetExtMixLostLOPower() { }
        public static void ClearExtMixLostLOPower() { }
        public static void SetExtMixPLLUnlocked() { }
        public static void ClearExtMixPLLUnlocked() { }
    }
    /// <summary>Rows of the external-mixer mode table; row 0 is not a mode row (the table has 2 rows).</summary>
    public enum ExtMixModeTableRows
    {
        ExtMixMode = 1,
    }
    public partial class LODataAcqSegmentTypeEnum
    {
        public static global::HADS.SegmentType Sweep { get; set; }
    }
    /// <summary>Rows of the external-mixer temperature offset/slope table (used in case labels);
    /// row 0 holds no coefficient, the A..D coefficients of the 1x and then the 2x path follow.</summary>
    public enum TempSlopeTableRows
    {
        ExtMix1XACoefficient = 1,
        ExtMix1XBCoefficient,
        ExtMix1XCCoefficient,
        ExtMix1XDCoefficient,
        ExtMix2XACoefficient,
        ExtMix2XBCoefficient,
        ExtMix2XCCoefficient,
        ExtMix2XDCoefficient,
    }

}
