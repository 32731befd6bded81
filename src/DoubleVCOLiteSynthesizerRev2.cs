/*
 * Chooses a PLL loop-gain setting for one data-acquisition segment. It converts the segment's
 * start and stop frequencies to VCO frequencies and takes their midpoint. It then walks a ladder
 * of frequency breakpoints, some inherited from the base synthesizer, to pick the setting.
 */
using System;

namespace HADS
{
    public class DoubleVCOLiteSynthesizerRev2 : DoubleVCOLiteSynthesizer
    {
        //new for rev2
        protected override int LoopGain(LODataAcqSegment loSegment)
        {
            ushort LoopGainSetting = 0;
            // Each endpoint gets its own frequency-info object built from the segment, with Freq
            // set, so VCOFreq reflects that endpoint.
            DoubleVCOLiteSynthLOFreqInfo lodata = new DoubleVCOLiteSynthLOFreqInfo(loSegment) { Freq = loSegment.DataAcqStart.Freq };
            double dStartVCOin = lodata.VCOFreq;
            double dStopVCOin = new DoubleVCOLiteSynthLOFreqInfo(loSegment) { Freq = loSegment.DataAcqStop.Freq }.VCOFreq;
            // This is the plain average, e.g. 3.3e9 and 3.5e9 give 3.4e9.
            double MidLOf = (double)(((dStartVCOin + (dStopVCOin - dStartVCOin) / 2)));

            // First match wins. From just above 2.9 GHz the VCOBand test can override the
            // frequency ranges, and midpoints beyond HighEndVCOFreqH throw.
            if (MidLOf <= LowEndVCOBreakF1)
                LoopGainSetting = 6;
            else if (MidLOf > LowEndVCOBreakF1 && MidLOf <= 2300000000)
                LoopGainSetting = 7;
            else if (MidLOf > 2300000000 && MidLOf <= LowEndVCOBreakF0)
                LoopGainSetting = 4;
            else if (MidLOf > LowEndVCOBreakF0 && MidLOf <= LowEndVCOBreakF)
                LoopGainSetting = 5;
            else if (MidLOf > LowEndVCOBreakF && MidLOf <= 2900000000)//VCO<=2.9GHZ
                LoopGainSetting = 5;
            else if (MidLOf > 2900000000 && (loSegment.VCOBand == 0))
                LoopGainSetting = 2;
            else if (MidLOf <= 3200000000 && (loSegment.VCOBand == 1))// VCO<=3.2GHZ
                LoopGainSetting = 1;
            else if (MidLOf > 3200000000 && MidLOf <= 3400000000)// VCO<=3.4GHZ
                LoopGainSetting = 14;
            else if (MidLOf > 3400000000 && MidLOf <= 3600000000)
                LoopGainSetting = 14;
            else if (MidLOf > 3600000000 && MidLOf <= HighEndVCOBreakF)
                LoopGainSetting = 14;
            else if (MidLOf > HighEndVCOBreakF && MidLOf <= InitialStartFreq)//high end 
                LoopGainSetting = 13;
            else if (MidLOf > InitialStartFreq && MidLOf <= HighEndVCOFreqH)
                LoopGainSetting = 10;
            else
                throw new Exception(string.Format("LoopGain(): Invalid VCOFreq = {0}", MidLOf));
            return LoopGainSetting;
        }
    }
}
