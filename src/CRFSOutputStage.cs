using System;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.Services.Applications;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    /// <summary>
    /// Sets RF blanking and the output attenuator routing and value for each sweep segment.
    /// </summary>
    public class CRFSOutputStage : CRFSHWComponentBase
    {
        /// <summary>
        /// For Presto hardware, the Output Atten lookup is enocoded such that 
        /// the LSB of the value specifies wether the data is in Normal or
        /// Near Spurious configuration.  We need to shift the value right by 1
        /// when writing to the presto latch.
        /// </summary>
        readonly ushort[] AttenuatorLookup = new ushort[] {
            //10dB steps
            1023, 1022, 990, 1020, 988, 956, 924, 
            //1dB steps
            1016, 984, 952, 920, 888, 856, 824, 792, 
            //0.25dB steps
            1008, 976, 944, 912, 880, 848, 816, 784, 752, 720, 688, 656, 624, 592, 560,
            //0.125dB steps
            496, 464, 432, 400, 368, 336, 304, 272, 240, 208, 176, 144, 112, 80, 48,
            480, 448, 416, 384, 352, 320, 288, 256, 224, 192, 160, 128, 96, 64, 32, 0
        };

        /// <summary>
        /// Given a Segment Setting and a Cal Result, program the prestolatchSet 
        /// to appropriate parameters.
        /// </summary>
        /// <param name="segment"></param>
        /// <param name="calResult"></param>
        /// <param name="latchSet"></param>
        public virtual void InitNewSweep(CWSourceSegmentInfo segment,
            CRFSCalibrationResult calResult,
            CRFSPrestoLatchSet latchSet)
        {
            bool pulseSegment = (segment.RequestedSourceStep.WaveformType != CRFSWaveformType.CW) &&
                                (segment.RequestedSourceStep.PulseRouting != CRFSPulseRouting.Bypass);

            // Pulsed segments whose pulse is not bypassed use mux value 1, all others 3; this is
            // set even when RF is then blanked.
            latchSet.RFBlankMux = pulseSegment ? (ushort)1 : (ushort)3;
            if (!segment.EnableRf)
            {
                RFBlank(latchSet);
                return;
            }
            else if (calResult != null && calResult.IsValid)
            {
                int current_atten_idx = calResult.OutputAttenuator;
                // The low bit of the calibrated index picks the path and the rest is the latch
                // value, e.g. index 37 routes low loss and writes 18.
                if ((current_atten_idx & 0x1) != 0)
                {
                    // Route to the Low Loss Path
                    latchSet.OutputAttenRoutingLatch = (ushort)(1 << 3 | 1);
                }
                else
                {
                    // Route to the Normal Path
                    latchSet.OutputAttenRoutingLatch = (ushort)(1 << 2 | 1 << 1 | 1); // 7
                }
                latchSet.OutputAttenLatch = (ushort)(current_atten_idx >> 1);
                return;
            }
            else
            {
                // Cal data is not valid... revert to lookup table...
                // Impliment hardcoded output stage...
                if (calResult != null && calResult.CompensatedAmplitude > -10.0)
                {
                    // In this range the attenuation device is not
                    // being used... simply done above the floor attenuation
                    // using the output attenuator latches
                    latchSet.OutputAttenRoutingLatch = (ushort)(1 << 2 | 1 << 1 | 1); // 7
                    latchSet.OutputAttenLatch = AttenuatorLookup[0];
                    return;
                }
                else
                {
                    latchSet.OutputAttenRoutingLatch = (ushort)(1 << 3 | 1 << 2 | 1); //13;
                    // Target Amplitude
                    double amplitude = segment.TargetOpStageAttenuation;

                    // Calibration Offset
                    double calOffset = CalculateCalOffset(segment.RequestedSourceStep.Frequency, amplitude);
                    amplitude += calOffset;
                    // Rounds down to an even dB value, then halves it for the table index: 13.4 dB
                    // becomes 12, index 6. The index grows by one for every 2 dB of magnitude, and
                    // the table has 61 entries, so magnitudes of 122 dB or more use the last entry.
                    int ampRound = ((int)Math.Floor(amplitude / 2)) * 2;
                    latchSet.OutputAttenLatch = AttenuatorLookup[Math.Min(Math.Abs(ampRound) / 2, AttenuatorLookup.Length - 1)];
                }


            }
        }

        public void RFBlank(CRFSPrestoLatchSet latchSet)
        {
            // Route to the Low Loss Path: 1 << 3 | 1
            latchSet.OutputAttenRoutingLatch = (ushort)(1 << 3 | 1);               // 9
            // Set max attenuation
            latchSet.OutputAttenLatch = 0;
        }

        private double CalculateCalOffset(double frequency, double amplitude)
        {
            // 0.5 dB plus 2 dB per GHz, e.g. 3 GHz gives 6.5 dB; the amplitude argument does not
            // affect the result.
            return 0.5 + ((frequency / 1e9) * 2.0);
        }

        /// <summary>
        /// Estimate the low-loss attenuation... and back/cal out that value
        /// from the overall path to get as good an estimate of the attenuator
        /// as we can.
        /// </summary>
        /// <param name="frequency"></param>
        /// <returns></returns>
        private double CalculateBypassCalOffset(double frequency)
        {
            // 0.5 dB per GHz, e.g. 2 GHz gives 1.0 dB.
            return (frequency / 1.0e9) * 0.5;
        }
    }
}
