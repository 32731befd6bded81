using System;

using Agilent.SAPhysics.AlignCommon;
using Agilent.SAPhysics.AlignCommon.Interfaces;
using Agilent.SAPhysics;
using HwMgr;

namespace HADS
{
    /// <summary>
    /// Encapsulates the Tracking Generator Frequency Rev3 Physics time based Logical Hardware element
    /// </summary>
    /// <version date ="14-Sep-2009" name="gVcFileB.17.23">
    /// <govdoc>None</govdoc>
    /// <momel>
    /// <legacy>PSA_4.0.0017</legacy>
    /// <created on="14-Sep-2009">14-Sep-2009</created>
    /// <real>
    /// <function> init </function>
    /// <function> bind </function>
    /// <function> set FrequencyBand </function>
    /// <real>
    /// </momel>
    /// <cpp file="none"></cpp>
    /// </version>
    public class TrackingGeneratorFrequencyRev3 : TrackingGeneratorFrequency
    {
        #region Public members

        /// <summary>
        /// Controls the second LO frequency
        /// </summary>
        public Latch PLLDividerFourLatch;

        #endregion

        #region Public methods

        /// <summary>
        /// Initialize PLL
        /// </summary>
        /// <param name="frequency">Frequency from which the integer and fractional PLL values are computed.</param>
        public override void InitPLL(double frequency)
        {
            // Splits frequency/10 MHz into an integer part and a 25-bit fraction, scaled by 2^25 =
            // 33554432. For 1.025 GHz, the integer part is 102 and the fraction is 0.5×2^25 =
            // 0x1000000.
            double RoundedFrequency = 10000000.0;
            double PowerTwentyFive = 33554432;
            UInt32[] PLLSettings = { 0x00000000, 0X00000008, 0X1F01000, 0X00000001, 0X6000000};
            UInt32 IntValue = (UInt32)(frequency / RoundedFrequency);
            UInt32 fractionalValue = (UInt32)(PowerTwentyFive * ((double)(frequency / RoundedFrequency) - (double)(IntValue)));

            // The low 13 bits of the fraction go into word 3 at bit 12, and the
            // upper 12 bits go into the low bits of word 4 with the integer part at bit 12 and
            // above. An integer part above the word's upper field overflows into the base bits.
            uint FracPart_LSB_13bits = fractionalValue & 0x01FFF;
            uint FracPart_MSB_12bits = fractionalValue & 0x01FFE000;
            PLLSettings[3] |= (FracPart_LSB_13bits << 12);
            PLLSettings[4] |= ((FracPart_MSB_12bits >> 13) | (IntValue << 12));

            // Written in descending order, from divider four down to divider zero, with word 4
            // last.
            this.PLLDividerFourLatch.Set(PLLSettings[0]);
            this.PLLDividerThreeLatch.Set(PLLSettings[1]);
            this.PLLDividerTwoLatch.Set(PLLSettings[2]);
            this.PLLDividerOneLatch.Set(PLLSettings[3]);
            this.PLLDividerZeroLatch.Set(PLLSettings[4]);
        }

        /// <summary>
        /// Perform the binding of all LogicalHardware objects that are used in this class.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // The extra divider latch is bound before the base class binds its latches and
            // switches.
            this.PLLDividerFourLatch.Bind(hwMgr);
            base.Bind(hwMgr);
        }
        #endregion
    }
}
