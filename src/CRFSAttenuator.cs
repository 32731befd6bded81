using System;

namespace HADS
{
    /// <summary>
    /// The post-modulation attenuators of the CRFS source: AT1, AT2 and AT3 and the two TOPS
    /// amplifier stages (each a 10 dB and a 5 dB section). The calibration result gives their
    /// settings; CRFSPresto writes them from the latch set.
    /// </summary>
    public class CRFSAttenuator : CRFSHWComponentBase
    {
        /// <summary>
        /// Copies the calibrated attenuator settings into the latch set. A segment with RF off, or
        /// one without a valid calibration, is blanked (every section at maximum attenuation).
        /// </summary>
        public virtual void InitNewSweep(CWSourceSegmentInfo segment,
            CRFSCalibrationResult calResult,
            CRFSPrestoLatchSet latchSet)
        {
            if (!segment.EnableRf || calResult == null || !calResult.IsValid)
            {
                RFBlank(latchSet);
                return;
            }

            latchSet.PostModulationAtten1Latch = (ushort)calResult.AT1Attenuator;
            latchSet.PostModulationAtten2Latch = (ushort)calResult.AT2Attenuator;
            latchSet.PostModulationAtten3Latch = (ushort)calResult.AT3Attenuator;
            // Each TOPS setting is two bits: bit 1 the 10 dB section, bit 0 the 5 dB section.
            latchSet.TOPSAmp1_10dB = (ushort)((calResult.TOPSInputAttenuator >> 1) & 0x1);
            latchSet.TOPSAmp1_5dB = (ushort)(calResult.TOPSInputAttenuator & 0x1);
            latchSet.TOPSAmp2_10dB = (ushort)((calResult.TOPSOutputAttenuator >> 1) & 0x1);
            latchSet.TOPSAmp2_5dB = (ushort)(calResult.TOPSOutputAttenuator & 0x1);
        }

        /// <summary>
        /// Sets every section to maximum attenuation: AT1 and AT2 to 7 (3 bits), AT3 to 127
        /// (7 bits) and all four TOPS sections in.
        /// </summary>
        public void RFBlank(CRFSPrestoLatchSet latchSet)
        {
            latchSet.PostModulationAtten1Latch = 7;
            latchSet.PostModulationAtten2Latch = 7;
            latchSet.PostModulationAtten3Latch = 127;
            latchSet.TOPSAmp1_10dB = 1;
            latchSet.TOPSAmp1_5dB = 1;
            latchSet.TOPSAmp2_10dB = 1;
            latchSet.TOPSAmp2_5dB = 1;
        }
    }
}
