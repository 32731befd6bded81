using System;

namespace HADS
{
    /// <summary>
    /// The automatic level control loop of the CRFS source: its loop state (open or closed, RF off,
    /// blanked), the detector bandwidth and the calibrated DACs (log offset, temperature
    /// compensation, modulator offset and bias, bulk reference, detector offset and the level
    /// reference). CRFSPresto writes them from the latch set.
    /// </summary>
    public class CRFSALCLoop : CRFSHWComponentBase
    {
        /// <summary>
        /// Trigger 3 (the ALC hold) follows the positive edge of the present point's frequency,
        /// as CRFSPresto.Init routes it.
        /// </summary>
        private const ushort sm_HoldOnPresentPointsFreq = 2;

        /// <summary>
        /// Sets the loop state (open or closed, RF off, blanked) from the segment and the DACs
        /// from the calibration result. A segment with RF off is blanked; without a valid
        /// calibration the DACs keep their values.
        /// </summary>
        public virtual void InitNewSweep(CWSourceSegmentInfo segment,
            CRFSCalibrationResult calResult,
            CRFSPrestoLatchSet latchSet)
        {
            latchSet.ALCHoldMux = sm_HoldOnPresentPointsFreq;
            if (!segment.EnableRf)
            {
                RFBlank(latchSet);
                return;
            }

            latchSet.ALCOpenLoop = (ushort)(segment.ALCOpenLoop ? 1 : 0);
            latchSet.ALCRFOff = (ushort)(segment.ALCRFOff ? 1 : 0);
            latchSet.ALCBlank = (ushort)(segment.ALCBlank ? 1 : 0);

            if (calResult == null || !calResult.IsValid)
            {
                return;
            }

            latchSet.ALCDetBWControl = (ushort)calResult.ALCDetBW;
            latchSet.ALCLogOffset = (ushort)calResult.ALCLogOffsetDac;
            latchSet.ALCTCAdjust = (ushort)calResult.ALCTempCompDac;
            latchSet.ALCModOffset = (ushort)calResult.ALCModOffsetDac;
            latchSet.ALCModBias = (ushort)calResult.ALCModBiasDac;
            latchSet.ALCBulkR = (ushort)calResult.ALCBulkRefDac;
            latchSet.ALCDetOffset = (ushort)calResult.ALCDetOffsetDac;
            latchSet.ALCRefDac = (ushort)calResult.ALCRefDac;
        }

        /// <summary>Turns the RF off and blanks the loop.</summary>
        public void RFBlank(CRFSPrestoLatchSet latchSet)
        {
            latchSet.ALCRFOff = 1;
            latchSet.ALCBlank = 1;
        }
    }
}
