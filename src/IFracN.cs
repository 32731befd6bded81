/*
 * Contract for a fractional-N hardware block, followed by enums for its role, JTAG control and DSP
 * output. The block is initialized for a role, then loaded with one sweep or a full set of sweep
 * segments, then stepped and strobed, and it exposes its sweeps and role.
 */
using Agilent.SAPhysics;
using Agilent.PhysicsServices;

namespace HADS
{
    /// <summary>
    /// defines the interface needed to control the FracN hardware block
    /// </summary>
    public interface IFracN
    {
        /// <summary>
        /// sets a single sweep on the FracN hardware
        /// </summary>
        SweepConfig SweepConfig { get; set; }

        FracNSweepInfo[] FracNSweeps { get; }
        FracNrole Role { get; }
        /// <summary>
        /// DitherRun, Step, PreScaler and DeltaPhase have setters only, so their values cannot be
        /// read back through this interface.
        /// </summary>
        int DitherRun { set; }
        NFInfo Step { set; }
        void DoStep();
        int PreScaler { set; }
        int DeltaPhase { set; }
        void InitForRole(FracNrole role, double InitialStartFreq, double InitialRefFreq);
        void InitializeFullSweep(FracNSweepInfo[] sweepInfo);
        int SetSegment(int segNum);
        void SetupSweep(FracNSweepInfo sweepInfo);
        void PowerUpInit(double InitialStartFreq, double InitialRefFreq);
        void StrobePhaseAccumulator();
    }

    public enum FracNrole
    {
        Uninitialized,
        SynthesizerLO,
        ReferenceLO,
    }

    public enum JTAGControl
    {
        /// <summary>
        /// TmsLo (1) and TmsHi (3) differ only in bit 1; JtagOff clears both bits.
        /// </summary>
        JtagOff = 0,
        TmsLo = 1,
        TmsHi = 3
    }

    public enum DspOutputSettings
    {
        DownsampleAndFilter,
        Downsample,
        BurstFullRate,
        Ramp,
        TwoChannels,
        ReplicateChannel0,
        SwapChannels,
        Channel1Only,
        DataLinkRamp,
        PRBS,
        SwapPRBS,
        Stage1Filter,
        Stage2Filter,
    }
}
