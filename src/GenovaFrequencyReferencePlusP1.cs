/*
 * Sets the 100 MHz VCXO PLL's loop bandwidth by writing matching codes to a zero latch and the
 * inherited pole latch, and then derives the PLL loop-gain range and gain code for the chosen
 * bandwidth. The mode setter writes both latches and sets m_NeedPllGainCalc.
 * Calculate100MHZPllGainSetting reads the mode back from the zero latch, sets the gain range
 * latch, and stores the integer code in RefVcxo100MHzPLLLoopGainAlign. Bind and Init extend the
 * base class so the zero latch is bound and preset along with the inherited hardware.
 */
using System;

using Agilent.Physics.Logging;
using Agilent.Physics.Instrument;
using Agilent.Physics.Instrument.Chip;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>
    /// Models the Genova Ref Board series with the phase noise improvement for lower resolution bandwiths based
    /// on using a wider loop bandwidth reference PLL
    /// </summary>
    public class GenovaFrequencyReferencePlusP1 : GenovaFrequencyReferencePlus
    {
        private const int PllGainPoleNarrowValue = 0;
        private const int PllGainPoleWideValue = 1;
        private const int PllGainPoleXWideValue = 2;

        /// <summary>
        /// Latch to control zero placement of the Vcxo 100MHz PLL
        /// </summary>
        public Latch Ref100MHZPLLZeroLatch;

        /// <summary>
        /// handles the abstraction of hardwarespecific low resolution BW optimization
        /// </summary>
        public override GenovaFrequencyReference.Vcxo100MHzPLLMode Ref100MHZPLLAmpMode
        {
            get
            {
                // A starting value of -1 matches none of the codes, so if the latch read leaves it
                // unchanged the default case reports NarrowLoopBW.
                int pllMode = -1;
                Ref100MHZPLLZeroLatch.Get(ref pllMode);
                // The mode is decoded from the zero latch alone; the pole latch and the cached
                // m_Ref100MHZPLLAmpMode are not consulted.
                switch (pllMode)
                {
                    case PllGainPoleNarrowValue:
                        return GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW;
                    case PllGainPoleWideValue:
                        return GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW;
                    case 2:
                        return GenovaFrequencyReference.Vcxo100MHzPLLMode.XWideLoopBW;
                    default:
                        return GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW;
                }
            }
            set
            {
                // The check uses the cached field rather than the latch, so setting the mode it
                // already holds writes nothing and does not set the recalculation flag.
                if (m_Ref100MHZPLLAmpMode != value)
                {
                    m_Ref100MHZPLLAmpMode = value;
                    switch (value)
                    {
                        case GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW:
                            Ref100MHZPLLZeroLatch.Set(PllGainPoleNarrowValue);
                            Ref100MHZPLLPoleLatch.Set(PllGainPoleNarrowValue);
                            break;
                        case GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW:
                            Ref100MHZPLLZeroLatch.Set(PllGainPoleWideValue);
                            Ref100MHZPLLPoleLatch.Set(PllGainPoleWideValue);
                            break;
                        case GenovaFrequencyReference.Vcxo100MHzPLLMode.XWideLoopBW:
                            Ref100MHZPLLZeroLatch.Set(PllGainPoleXWideValue);
                            Ref100MHZPLLPoleLatch.Set(PllGainPoleXWideValue);
                            break;
                        // Any other enum value still updates the cached field and sets the flag,
                        // but writes no latch.
                        default:
                            break;
                    }
                     m_NeedPllGainCalc = true;
                }
            }

        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            Ref100MHZPLLZeroLatch.Bind(hwMgr);
        }

        public override void Init()
        {
            // The zero latch is preset to the narrow code before base initialization runs.
            Ref100MHZPLLZeroLatch.Set(PllGainPoleNarrowValue);
            base.Init();
        }

        protected override void Calculate100MHZPllGainSetting(double phaseDetectorFreq, bool setToNominalValue)
        {
            const double divider = 6.0;
            const double R3 = 0.51;
            const double RampTuneVoltage = 6.682;
            // The loop gain scales inversely with the phase detector frequency; for example, a
            // 100e6 detector frequency gives 6.0 * 100e6 / 100e6 = 6.
            double targetPllLoopGain = 6.0 * 100e6 / phaseDetectorFreq;
            double targetFilterGain, TargetRamp100MHzRefAmpGain;
            switch (Ref100MHZPLLAmpMode)
            {
                case GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW:
                    targetFilterGain = 15;
                    TargetRamp100MHzRefAmpGain = 1.0168;
                    break;
                case GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW:
                    targetFilterGain = 60;
                    TargetRamp100MHzRefAmpGain = 1.073;
                    break;
                case GenovaFrequencyReference.Vcxo100MHzPLLMode.XWideLoopBW:
                default:
                    targetFilterGain = 120;
                    TargetRamp100MHzRefAmpGain = 1.1556;
                    break;
            }


            // The target filter gain times the loop gain is divided by R3, the tuning slope and
            // the divider of 6. The result is then divided by the ramp tune voltage and the mode's
            // amplifier gain, giving the gain the adjustable stage must supply.
            double TargetFilterPllLoopGain = (targetFilterGain * targetPllLoopGain) /
                (R3 * (DetermineSlopeAtTuneVoltage(setToNominalValue) * divider));
            double FilterGainAmpGain = TargetFilterPllLoopGain /
                (RampTuneVoltage * TargetRamp100MHzRefAmpGain);
            // Gains above 10 select the high range, whose amplifier gain is 18.753 times larger,
            // and the required stage gain is recomputed with it.
            if (FilterGainAmpGain > 10)
            {
                Ref100MHZPLLGainRangeLatch.Set(1);
                TargetRamp100MHzRefAmpGain *= 18.753;
                FilterGainAmpGain = TargetFilterPllLoopGain /
                    (RampTuneVoltage * TargetRamp100MHzRefAmpGain);
            }
            else
                Ref100MHZPLLGainRangeLatch.Set(0);


            // This maps a gain G onto a code 256G/(G+1), which is always below 256 for positive G;
            // for example, G = 1 gives 128 and G = 3 gives 192.
            double settingAsNumber = (256 * FilterGainAmpGain) / (FilterGainAmpGain + 1);
            // if the result is exactly an integer then just do it and avoid the additional error calc
            if (Math.Round(settingAsNumber) == settingAsNumber)
            {
                RefVcxo100MHzPLLLoopGainAlign = (int)settingAsNumber;
                return;
            }

            // Not an exact integer, so need to examine which is closer, floor or ceiling
            double upper = Math.Ceiling(settingAsNumber);
            double lower = Math.Floor(settingAsNumber);
            // The expression -n/(n-256) equals n/(256-n), the inverse of the mapping above. It
            // recovers the gain that each neighbouring integer code would actually produce.
            double UpperFilterPllLoopGain = RampTuneVoltage * (-upper / (upper - 256)) * TargetRamp100MHzRefAmpGain;
            double LowerFilterPllLoopGain = RampTuneVoltage * (-lower / (lower - 256)) * TargetRamp100MHzRefAmpGain;
            // The gains from both candidate codes are converted back into filter gains, so that
            // each can be compared with the mode's target.
            double UpperTargetFilterGain = (R3 * UpperFilterPllLoopGain * DetermineSlopeAtTuneVoltage(setToNominalValue) * divider) / targetPllLoopGain;
            double LowerTargetFilterGain = (R3 * LowerFilterPllLoopGain * DetermineSlopeAtTuneVoltage(setToNominalValue) * divider) / targetPllLoopGain;
            double UpperFilterGainError = Math.Abs(UpperTargetFilterGain - targetFilterGain) / targetFilterGain;
            double LowerFilterGainError = Math.Abs(LowerTargetFilterGain - targetFilterGain) / targetFilterGain;
            // The code with the smaller relative filter-gain error is kept, and a tie selects the
            // lower code.
            if (UpperFilterGainError < LowerFilterGainError)
            {
                RefVcxo100MHzPLLLoopGainAlign = (int)upper;
                return;
            }
            else
            {
                RefVcxo100MHzPLLLoopGainAlign = (int)lower;
                return;
            }

        }
    }
}
