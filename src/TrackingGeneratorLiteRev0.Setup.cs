/*
 * Configures a tracking generator for use and for each sweep. Init raises the ALC DAC value to
 * 65535, the largest 16-bit value, sets the power and DAC-config latches, clears the safe-state
 * latch and arms interrupt masks. SetupSweep writes band, attenuator and ALC level from the first
 * internal TG segment only. The capability methods turn the stored attenuator break table into
 * frequency edges.
 */
using System;
using Agilent.SA.HADS;
using ASLFreqRespCorrLib;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.RFModel;
using System.Collections;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.ExternalMixerUSBMonitor;

namespace HADS
{
    public partial class TrackingGeneratorLiteRev0 : TrackingGeneratorLite
    {
        public override void Init()
        {
            ALCLevelDacValue = 65535;

            TGPowerLatch.Set(1);
            DACConfigFlagLatch.Set(1);
            SafeStateLatch.Set((byte)0);
            SetupInterruptRegister();

            m_HwCapabilities.TGPresent = true;
        }

        /// <summary>
        /// Specifically sets up the interrupt masks in the TG circuit of the CPLD
        /// </summary>
        public override void SetupInterruptRegister()
        {
            ushort mask = 0;
            // Writing 6 clears status bits 2 and 4 before the register is read back.
            InterruptClear = 6;
            ushort irq = InterruptRegister;
            // Status bit 4 enables mask bit 2 and status bit 2 enables mask bit 4; for example irq
            // 6 gives mask 6.
            if ((irq & 4) != 0)
            {   
                mask |= 2;
            }
            if ((irq & 2) != 0)
            {
                mask |= 4;
            }
            // ORing keeps any mask bits that are already enabled.
            InterruptEnableMask |= mask;
        }

        public override double GetSettlingTime(double startFreq, double stopFreq)
        {
            // The same minimum sweep time is returned whatever the frequency span.
            return TGMinSweepTime;
        }

        public override double[] CalculateAttenuatorCapability()
        {
            //First calculate attenuator caps
            System.Collections.ArrayList attCapability = new System.Collections.ArrayList();
            // Entries are looked up by the string keys "0", "1", and so on, so the table must use
            // consecutive indexes. The first start frequency is followed by each stop: breaks
            // (0,3) and (3,6) give [0,3,6]. An empty table gives an empty array.
            for (int iterCounter = 0; iterCounter < m_AttenuatorBreaksHt.Count; iterCounter++)
            {
                AttenuatorBreakInfo currBreakData = (AttenuatorBreakInfo)m_AttenuatorBreaksHt[iterCounter.ToString()];

                //Insert the Start freq in first iteration
                if (iterCounter == 0)
                {
                    attCapability.Add(currBreakData.Start);
                }

                attCapability.Add(currBreakData.Stop);
            }

            return (double[])(attCapability.ToArray(typeof(Double)));

        }

        public override double[] CalculateFrequencyCapability()
        {
            // Returns a one-element array holding zero.
            return new double[1];
        }

        /// <summary>
        /// Setup SA to do a sweep for TG
        /// </summary>
        public override void SetupSweep(SweepSegmentInfo segment)
        {
            //following consider the phy only have one seg.
            bool flagTG = true;
            for (int i = 0; i < segment.InternalTGSegments.Count; i++)
            {
                InternalTGSegment tgStruct = (InternalTGSegment)segment.InternalTGSegments[i];

                //do setup for only the first segment
                if (flagTG)
                {
                    flagTG = false;
                    // If the TG or its RF output is off, nothing is written and the previous
                    // settings stay.
                    if (tgStruct.InternalTGState && tgStruct.InternalTGRFOn)
                    {
                        // A band lock of -1 means no lock; any other value overrides the segment's
                        // band.
                        if (InternalTGBandLock != -1)
                        {
                            FrequencyBand = (TrackingGeneratorEnums.FrequencyBandEnum)InternalTGBandLock;
                        }
                        else
                        {
                            FrequencyBand = tgStruct.InternalTGFrequencyBand;
                        }

                        // All three branches write the same two values. Only the order differs:
                        // the attenuator goes first when amplitude falls and the ALC goes first
                        // when it rises.
                        if (tgStruct.InternalTGAmplitudeStart > tgStruct.InternalTGAmplitudeStop)
                        {
                            //Start amplitude > Stop amplitude
                            AttenuatorValue = tgStruct.InternalTGAttenuator;
                            ALCLevelDacValue = tgStruct.InternalTGALCStart;
                        }
                        else if (tgStruct.InternalTGAmplitudeStart < tgStruct.InternalTGAmplitudeStop)
                        {
                            //Start amplitude < Stop amplitude
                            ALCLevelDacValue = tgStruct.InternalTGALCStart;
                            AttenuatorValue = tgStruct.InternalTGAttenuator;
                        }
                        else
                        {
                            //Start amplitude = Stop amplitude, so do constant power level sweep
                            AttenuatorValue = tgStruct.InternalTGAttenuator;
                            ALCLevelDacValue = tgStruct.InternalTGALCStart;
                        }
                    }
                }//for only first segement..
            }
        }   

    }
}
