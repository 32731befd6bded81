/*
 * An abstract detector turns a positive and a negative peak ADC code into one level in decibels
 * relative to full scale, and a subclass reads those two codes from a receiver's driver adapter.
 * Bind has to run before the peaks report anything, because until the receiver is found both peak
 * properties return 0. The subclass constructor sets the 16-bit full-scale limits that DBFS
 * divides by. DBFS reports whichever peak is closer to full scale.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using HADS;
using HADS.SigAcq;

namespace HADS
{
    public class AuxWBDIFDBFSDetector : DBFSDetector
    {
        protected AuxWBDIFReceiver m_AuxWBDIFReceiver;

        /// <summary>
        /// The full-scale values are the signed 16-bit extremes, so a negative peak of -32768 or a
        /// positive peak of 32767 reads as 0 dB.
        /// </summary>
        public AuxWBDIFDBFSDetector()
            : base()
        {
            AdcNumBits = 16;
            AdcPosFullScale = 32767;
            AdcNegFullScale = -32768;
        }
        public override uint PeakPositiveAdcCode
        {
            get
            {
                uint peakCodePosADC = 0;
                if (m_AuxWBDIFReceiver != null)
                    peakCodePosADC = m_AuxWBDIFReceiver.DriverAdapter.MaxDbfsDetector;
                return (peakCodePosADC);
            }
        }
        public override uint PeakNegativeAdcCode
        {
            get
            {
                uint peakCodeNegADC = 0;
                if (m_AuxWBDIFReceiver != null)
                    peakCodeNegADC = m_AuxWBDIFReceiver.DriverAdapter.MinDbfsDetector;
                return (peakCodeNegADC);
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // The "as" cast gives null when the named hardware is not this receiver type, and both
            // peaks then stay 0.
            m_AuxWBDIFReceiver = hwMgr.GetHardware("AuxWBDIFReceiver") as AuxWBDIFReceiver;
        }

    }

    public abstract class DBFSDetector : LogicalMeasHW
    {
        public int AdcNumBits;
        public int AdcPosFullScale;
        public int AdcNegFullScale;

        public abstract uint PeakPositiveAdcCode { get; }
        public abstract uint PeakNegativeAdcCode { get; }

        public DBFSDetector()
            : base()
        {
        }

        public virtual double DBFS
        {
            get
            {
                double retDBFS = 0;

                // The negative peak comes back as an unsigned code, so 2^AdcNumBits is subtracted from
                // codes at or above half scale to recover the signed value. Example with 16 bits: 49152 becomes -16384.
                int iPeakCodePosADC = (int)PeakPositiveAdcCode;
                int iPeakCodeNegADC = (int)PeakNegativeAdcCode;
                if (iPeakCodeNegADC >= (int)Math.Pow(2, AdcNumBits - 1))
                    iPeakCodeNegADC -= (int)Math.Pow(2, AdcNumBits);

                //pos retDBFS
                double posRatioDBFS = 20 * Math.Log10(Math.Abs((double)iPeakCodePosADC / (double)AdcPosFullScale));
                // A negative code divided by the negative full scale gives a positive ratio. For
                // example, -16384 / -32768 = 0.5, which is about -6.02 dB.
                double negRatioDBFS = 20 * Math.Log10(Math.Abs((double)iPeakCodeNegADC / (double)AdcNegFullScale));

                // The larger (less negative) level wins, and a tie takes the negative side.
                if (posRatioDBFS > negRatioDBFS)
                    retDBFS = posRatioDBFS;
                else
                    retDBFS = negRatioDBFS;
                return retDBFS;
            }
        }
    }
}
