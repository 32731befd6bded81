using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.Services.Applications;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    /// <summary>
    /// Programs the modulator DACs and post-modulation filter for each sweep segment.
    /// </summary>
    public class CRFSModulator : CRFSHWComponentBase
    {
        /// <summary>
        /// List of modulation filter bandwidths in kHz.  There are two filters banks:
        /// 1) WLAN 2) GSM.  For now, we will just select the WLAN post-modulation filter bank.
        /// </summary>
        readonly ushort[] PostModulationFilterLookup = new ushort[] { 
            2050, 2854, 2628, 2580, 2950, 2050, 2854, 2304, 1799, 783 };


        /// <summary>
        /// Given a segment setting and a calibration, program the prestoLatchSet to 
        /// the appropriate paramters.
        /// </summary>
        /// <param name="segment"></param>
        /// <param name="calResult"></param>
        /// <param name="latchSet"></param>
        public virtual void InitNewSweep(
            CWSourceSegmentInfo segment,
            CRFSCalibrationResult calResult,
            CRFSPrestoLatchSet latchSet)
        {
            // A null or invalid calibration falls back to the fixed defaults below; the DAC values
            // not set there keep whatever the latch set already held.
            if (calResult != null && calResult.IsValid)
            {
                latchSet.VBLODac = (UInt16)calResult.VBLODac;
                latchSet.QUADDac = (UInt16)calResult.QuadDac;
                latchSet.LOLevelDac = (UInt16)calResult.PrelevelRefDac;

                // Convert Cal data to registers
                latchSet.IGainDac.Value = (UInt16)calResult.iqIGain;
                latchSet.QGainDac.Value = (UInt16)calResult.iqQGain;
                latchSet.IDacOffset.Value = (Int16)calResult.iqIOffset;
                latchSet.QDacOffset.Value = (Int16)calResult.iqQOffset;
                latchSet.FeldsparIGain.Value = calResult.feldsparIGain;
                latchSet.FeldsparQGain.Value = calResult.feldsparQGain;
                latchSet.IQDacRms = calResult.IQDacRms;
                latchSet.IQRmsTarget = calResult.iqRmsTarget;

                // Half the I/Q gain imbalance difference, e.g. I 10 and Q 4 give 3; integer or
                // floating division follows the field types.
                latchSet.IQImbalance = (calResult.iqIGainImb - calResult.iqQGainImb) / 2;

                // I&Q amplitude corrections... (e.g. 14240.0)
                latchSet.IPosOffsetDac = 32768;
                latchSet.INegOffsetDac = 32768;
                latchSet.QPosOffsetDac = 32768;
                latchSet.QNegOffsetDac = 32768;
            }
            else
            {
                // Initialize the registers to default values
                latchSet.VBLODac = 18350;
                latchSet.QUADDac = 35000;

                // These parameters should only depend on machine mode.
                latchSet.IPosOffsetDac = 0;
                latchSet.INegOffsetDac = 65535;
                latchSet.QPosOffsetDac = 0;
                latchSet.QNegOffsetDac = 65535;
            }

            // Filter choice depends only on frequency and is set whether or not calibration is
            // valid.
            latchSet.PostModulationFilterLatch = TargetFreqToFilterBankBits(segment.RequestedSourceStep.Frequency);


        }


        /// <summary>
        /// Return the appropriate latch bits based on post modulation filter bank selected
        /// </summary>
        /// <param name="freq"></param>
        /// <returns></returns>
        UInt16 TargetFreqToFilterBankBits(double freq)
        {
            // Frequency in Hz is floored to kHz, so each band is half-open: 90 MHz gives 90000 and
            // selects entry 1, while 89.9999 MHz selects entry 0.
            int temp = (int)Math.Floor(freq / 1e3);
            if (temp < 1000)
            {
                return PostModulationFilterLookup[0];
            }
            else if (temp >= 1000 && temp < (90 * 1000))
            {
                return PostModulationFilterLookup[0];
            }
            else if (temp >= (90 * 1000) && temp < (375 * 1000))
            {
                return PostModulationFilterLookup[1];
            }
            else if (temp >= (375 * 1000) && temp < (550 * 1000))
            {
                return PostModulationFilterLookup[2];
            }
            else if (temp >= (550 * 1000) && temp < (750 * 1000))
            {
                return PostModulationFilterLookup[3];
            }
            else if (temp >= (750 * 1000) && temp < (1060 * 1000))
            {
               return PostModulationFilterLookup[4]   ;
            }
            else if (temp >= (1060 * 1000) && temp < (1600 * 1000))
            {
                return PostModulationFilterLookup[5];
            }
            else if (temp >= (1600 * 1000) && temp < (2400 * 1000))
            {
                return PostModulationFilterLookup[6];
            }
            else if (temp >= (2400 * 1000) && temp < (3000 * 1000))
            {
                return PostModulationFilterLookup[7];
            }
            else if (temp >= (3000 * 1000) && temp < (4500 * 1000))
            {
                return PostModulationFilterLookup[8];
            }
            else
            {
                // Everything at or above 4.5 GHz, and NaN since all comparisons fail, lands on the
                // last entry.
                return PostModulationFilterLookup[9];
            }
        }
    }
}
