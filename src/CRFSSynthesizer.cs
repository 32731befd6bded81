using System;


namespace HADS
{
    /// <summary>
    /// This class needs to be modfied for MSR because programming the presto.RF Chain
    /// has moved down to the presto
    /// The presto now selects:
    /// VCO
    /// LoopFilter
    /// Divisor
    /// LOHarmonic Filter path
    /// LO Buffer Amp
    /// 
    /// 
    /// </summary>
    public class CRFSSynthesizer : CRFSHWComponentBase
    {
        /// <summary>
        /// Indexed by band in GetLOHarmonicFilterSetting; index 0 is below 90 MHz and index 9 is
        /// 4.5 GHz and up. Values repeat across bands, so do not treat them as unique keys.
        /// </summary>
        readonly UInt16[] FilterLookup = new UInt16[10]{
												7,     // Frequency for low band filter
												28,
												56,
												42,
												21,
												7,
												28,
												14,
												49,
												35 }; // Frequency for high band 2.4 GHz


        // ********************************
        //  public functions
        // ********************************

        // --------------------------------
        //  Virtual methods
        // --------------------------------

        public virtual void InitNewSweep(CWSourceSegmentInfo segment, CRFSCalibrationResult calResult,
                                         CRFSPrestoLatchSet latchSet)
        {
            // The whole latch setup is derived from the first requested step frequency only.
            double targetFrequency = segment.RequestedSourceStep.Frequency;

            // Figure out all the latch values
            CRFSSynthLOFreqInfo freqInfo = new CRFSSynthLOFreqInfo();
            freqInfo.Freq = targetFrequency;
            // Only the fractional-N frequency from this object is used; the break and offset must
            // be set before FracNFreq is read.
            freqInfo.HETBandBreakFrequency = 375e6;
            freqInfo.HETBandFrequencyOffset = 1.5e9;
            latchSet.FreqInfo.Freq = freqInfo.FracNFreq;



            // The three steps write separate latch fields, so their order does not matter.
            ProgramHarmonicFilterFromFrequency(targetFrequency, latchSet);
            ProgramFreqDividerFromFrequency(targetFrequency, latchSet);
            ProgramSignalPath(targetFrequency, latchSet);


        } // End Function InitNewSweep


        // --------------------------------------------
        // Private Functions
        // --------------------------------------------

        // Frequency dependent programming
        private UInt32 GetLOHarmonicFilterSetting(double targetFrequency)
        {
            // freq is in Hz. The magic numbers refer to kHz!!!

            int freqInKhz = (int)Math.Floor(targetFrequency / 1000.0);

            // Bands are half-open in kHz, e.g. 375 MHz gives 375000 kHz, which selects index 2.
            // Negative input floors into the first band, and the final return 0 is never reached.
            if (freqInKhz < 90000)
                return (FilterLookup[0]);
            else if ((freqInKhz >= 90000) && (freqInKhz < 375000))
                return (FilterLookup[1]);
            else if ((freqInKhz >= 375000) && (freqInKhz < 550000))
                return (FilterLookup[2]);
            else if ((freqInKhz >= 550000) && (freqInKhz < 750000))
                return (FilterLookup[3]);
            else if ((freqInKhz >= 750000) && (freqInKhz < 1020000))
                return (FilterLookup[4]);
            else if ((freqInKhz >= 1020000) && (freqInKhz < 1600000))
                return (FilterLookup[5]);
            else if ((freqInKhz >= 1600000) && (freqInKhz < 2400000))
                return (FilterLookup[6]);
            else if ((freqInKhz >= 2400000) && (freqInKhz < 3000000))
                return (FilterLookup[7]);
            else if ((freqInKhz >= 3000000) && (freqInKhz < 4500000))
                return (FilterLookup[8]);
            else if (freqInKhz >= 4500000)
                return (FilterLookup[9]);
            else return 0;

        } // End Function GetLOHarmonicFilterSetting

        /// <summary>
        /// The table values fit in 16 bits, so the narrowing cast loses nothing.
        /// </summary>
        private void ProgramHarmonicFilterFromFrequency(double freq, CRFSPrestoLatchSet latchSet)
        {
            UInt32 temp = 0;

            temp = GetLOHarmonicFilterSetting(freq);
            latchSet.LOHarmonicFilter = (UInt16)temp;
        }

        // The A123 counter (prescaler) will be used to divide down the VCO output
        // frequency for presample, alignments, and spur search.

        private double ProgramFreqDividerFromFrequency(double freq, CRFSPrestoLatchSet latchSet)
        {
            // Returns the divide ratio, but InitNewSweep ignores it; only the latch writes take
            // effect.
            double divisor = 0;
            int freqInKhz = (int)Math.Floor(freq / 1000.0);

            latchSet.DIV_DisableControl = 1;

            // The DIVA2/DIVA3 pair maps to the divisor: 1/0 is 2, 0/0 is 8, 0/1 is 4, 1/1 is 1.
            // The band edges are 375 MHz, 750 MHz, 1.5 GHz and 3 GHz.
            if (freqInKhz < 375000)
            {
                latchSet.DIVA2Control = 1;
                latchSet.DIVA3Control = 0;
                divisor = 2;
            }
            else if (freqInKhz < 750000)
            {
                latchSet.DIVA2Control = 0;
                latchSet.DIVA3Control = 0;
                divisor = 8;
            }
            else if (freqInKhz < 1500000)
            {
                latchSet.DIVA2Control = 0;
                latchSet.DIVA3Control = 1;
                divisor = 4;
            }
            else if (freqInKhz < 3000000)
            {
                latchSet.DIVA2Control = 1;
                latchSet.DIVA3Control = 0;
                divisor = 2;
            }
            else
            {
                latchSet.DIVA2Control = 1;
                latchSet.DIVA3Control = 1;
                divisor = 1;
            }
            return divisor;
        } // End Function ProgramFreqDividerFromFrequency


        // ************************************
        // Frequency Range Dependent Functions
        // ************************************
        private void ProgramSignalPath(double freq, CRFSPrestoLatchSet latchSet)
        {
            // The 375 MHz edge here matches the HET band break in InitNewSweep and the filter and
            // divider edges; keep them in step.
            int freqInKhz = (int)Math.Floor(freq / 1000.0);

            // Below 375 MHz, switch 1 is set and switch 2, the low-band LO and the mixer are
            // cleared; at 375 MHz and up it is the reverse.
            if (freqInKhz < 375000)
                latchSet.LowBandSwitch1Latch = 1;
            else
                latchSet.LowBandSwitch1Latch = 0;


            if (freqInKhz < 375000)
                latchSet.LowBandSwitch2Latch = 0;
            else
                latchSet.LowBandSwitch2Latch = 1;


            latchSet.ModToExternalMixerLatch = 0;

            if (freqInKhz < 375000)
                latchSet.LowBandLOEnabledLatch = 0;
            else
                latchSet.LowBandLOEnabledLatch = 1;


            if (freqInKhz < 375000)
                latchSet.LowBandMixerEnableLatch = 0;
            else
                latchSet.LowBandMixerEnableLatch = 1;


            // From here on the latches are the same for every frequency.
            latchSet.HETBandLOInputLatch = 1;
            latchSet.LOOutputEnabledLatch = 0;
            latchSet.LOInputEnabledLatch = 1;

            latchSet.VCOEnabledLatch = 1;  // For RFChain. 1 on, 0 is off
            latchSet.LOEnabledLatch = 0;

            // MSR - with the new downstream architecture, we need to make sure the output
            // amp is on to guarantee proper output power across the full range starting
            // at 2.4 GHz
            latchSet.LoopGainG1Latch = 1;
            latchSet.LoopGainG2Latch = 0;
            latchSet.LoopGainG3Latch = 1;
            latchSet.LoopGainG4Latch = 0;

            latchSet.PD_Up_Off = 0;
            return;

        } // End Function ProgramSignalPath


    } // End class CRFSSynthesizer
} // End namespace HADS
