/*
 * Names the CRFS hardware blocks, and defines the call each hardware component receives at a new
 * sweep with its segment, calibration result and latch set.
 */
using Agilent.SAPhysics;
using Agilent.PhysicsServices;

namespace HADS
{
    public interface CRFSHWComponentBase
    {
        void InitNewSweep(CWSourceSegmentInfo segment, CRFSCalibrationResult calResult, CRFSPrestoLatchSet latchSet);
    }

    /// <summary>
    /// All blocks but OutputAttenuators (0) are distinct powers of two from 1 to 1024, so they can
    /// be combined as bits.
    /// </summary>
    public enum CRFSHardwareBlocks
    {
        OutputAttenuators = 0,
        OutputAttenRouting = 1,
        PostModulationFilter = 2,
        ALCBlock = 4,
        PostModulationAttenuators = 8,
        LORouting = 16,
        HarmonicFilter = 32,
        Modulator = 64,
        PLL = 128,
        Downconverter = 256,
        NFracF = 512,
        IQ = 1024,
    }
}
