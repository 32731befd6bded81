/*
 * Describes a swept-mode digital IF for callers that plan measurements. Fixed RBW and VBW limits
 * are written at construction into the base class's keyed value store. Most queries forward to a
 * ToronadoDigitalIf or ToronadoTrigger that callers inject through write-only properties. RBW type
 * names and enums are translated to the driver's IfBwTypeSELECT before each driver call. Most
 * queries return 0 or null while the needed object is unset, but getRBWPDSFDelay and
 * PreviewTriggerDelayDueToChirpInSec need ToronadoDif set before they are called.
 */
using System;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;
using HADS.SigAcq;

namespace HADS
{
    public class SweptDifCapabilitiesContainer : DifCapabilitiesContainer
    {
        protected ToronadoDigitalIf m_ToronadoDif;
        protected ToronadoTrigger m_ToronadoTrigger;

        public SweptDifCapabilitiesContainer(HWCapabilitiesContainer hwCapabilities)
            : base(hwCapabilities)
        {
            // These assignments go through the properties below, so the values land in the base
            // class store under the property names.
            this.MinRbw = 1.0;                  //HWX2 BBP table
            this.MaxRbw = 8e+06;                //HWX2 BBP table
            this.MinVbw = 1.0;                  //HWX2 BBP table
            this.MaxVbw = 5.0e+07;              //HWX2 BBP table
            this.FastCaptureSize = 0;
                  
            // The capability is stored as the enum member's name string, not as the enum value.
            this.DeviceCapability = FpgaCapability.EspH.ToString();
          
        }

        #region Properties

        /// <summary>
        /// Each limit property reads and writes the base class's named store rather than a field,
        /// so the getter and setter key strings must stay identical.
        /// </summary>
        public double MinRbw
        {
            get { return GetDoubleValue("MinRbw"); }
            set { SetValue("MinRbw", value); }
        }

        public double MaxRbw
        {
            get { return GetDoubleValue("MaxRbw"); }
            set { SetValue("MaxRbw", value); }
        }

        public double MinVbw
        {
            get { return GetDoubleValue("MinVbw"); }
            set { SetValue("MinVbw", value); }
        }


        public double MaxVbw
        {
            get { return GetDoubleValue("MaxVbw"); }
            set { SetValue("MaxVbw", value); }
        }

        /// <summary>
        /// Write-only, and set after construction; until then the driver-backed queries fall back
        /// to their defaults.
        /// </summary>
        public ToronadoDigitalIf ToronadoDif
        {
            set { m_ToronadoDif = value; }
        }

        public ToronadoTrigger ToronadoTrigger
        {
            set { m_ToronadoTrigger = value; }
        }

        /// <summary>
        /// Answers from the DMA driver's static value and works even before any object is injected.
        /// </summary>
        public int getMinPtsForSlowSweeps()
        {
            return ToronadoDmaDriver.MinDMABurst;
        }

        #endregion

        /// To get the type of RBW filter to set
        public virtual RBWType mapRBWTypeNameToEnum(string rbwTypeName)
        {
            // Matching is exact and case-sensitive. Any other text, including null or "flattop" in
            // lower case, falls through to Gaussian.
            if (string.Equals(rbwTypeName, "Gaussian"))
            {
                return RBWType.Gaussian;
            }
            else if (string.Equals(rbwTypeName, "Flattop"))
            {
                return RBWType.Flattop;
            }
            else if (string.Equals(rbwTypeName, "Custom"))
            {
                return RBWType.Custom;
            }
            else
            {
                return RBWType.Gaussian;
            }
        }

        public virtual double[] getRbwValues(RBWType rbwType)
        {
            // Stays null when no digital IF has been injected.
            double[] bwValues = null;

            if (m_ToronadoDif != null)
            {
                bwValues = this.m_ToronadoDif.GetIfBandwidths(getInternalBWType(rbwType));
            }

            return bwValues;
        }

        public virtual double getRbwNoiseFactor(RBWType rbwType, double rbwValue)
        {
            // 0 is returned when no digital IF has been injected.
            double nsf = 0;

            if (m_ToronadoDif != null)
            {
                nsf = this.m_ToronadoDif.PreviewIfBwNoiseFactor(rbwValue, getInternalBWType(rbwType));
            }

            return nsf;
        }

        public virtual double getRbwNoiseFactorForTDS(int binsPerRBW, double rbw,
            int numOfDetectors, DetectorMode det1, DetectorMode det2,
            DetectorMode det3)
        {
            double nsf = 0;

            if (m_ToronadoDif != null)
            {
                nsf = this.m_ToronadoDif.PreviewIfBwNoiseFactorForTDS(binsPerRBW, rbw,
                    numOfDetectors, det1, det2, det3);
            }

            return nsf;
        }

        public virtual double get3dBRbwFactorForTDS(int binsPerRBW, double rbw,
            int numOfDetectors, DetectorMode det1, DetectorMode det2,
            DetectorMode det3)
        {
            double factor = 0;

            if (m_ToronadoDif != null)
            {
                factor = this.m_ToronadoDif.Preview3dBIfBwFactorForTDS(binsPerRBW, rbw,
                    numOfDetectors, det1, det2, det3);
            }

            return factor;
        }

        public virtual int getRBWPDSFDelay(RBWType rbwType, double requestedRBW,
            double sweepRate_Hz_per_s)
        {
            int delay;

            // Unlike its neighbours this calls the digital IF without a null check. The capture
            // mode is fixed to bucket capture.
            delay = m_ToronadoDif.PreviewIfBwDelay(requestedRBW,
                getInternalBWType(rbwType), SacqCaptureSELECT.sacqBUCKETcapture,
                sweepRate_Hz_per_s);

            return delay;
        }

        public virtual int getMinDelayIF()
        {
            int delay = 0;

            if (m_ToronadoDif != null)
            {
                delay = m_ToronadoDif.PreviewMinDelayIF();
            }

            return delay;
        }

        public virtual double PreviewTriggerDelayDueToChirpInSec(double requestBw,
            RBWType rbwType, double sweepRate_Hz_per_s)
        {
            // Also needs ToronadoDif set and fixes the capture mode to bucket capture, so it
            // matches getRBWPDSFDelay for the same bandwidth and sweep rate.
            return this.m_ToronadoDif.PreviewTriggerDelayDueToChirpInSec(requestBw,
                getInternalBWType(rbwType), SacqCaptureSELECT.sacqBUCKETcapture,
                sweepRate_Hz_per_s);
        }

        public virtual double getSweptTrigLatency(TriggerSource trig, PeriodTrigSyncSource syncSrc)
        {
            double delay = 0;

            if (m_ToronadoTrigger != null)
            {
                delay = m_ToronadoTrigger.GetSweptTriggerLatency(trig, syncSrc);
            }

            return delay;
        }

        public virtual double getSweptTrigLatency(GateSource gate, PeriodTrigSyncSource syncSrc)
        {
            double delay = 0;
            // default(TriggerSource) marks "no mapping". Gate sources outside the five listed keep
            // it, and the check below then skips the driver and returns 0.
            TriggerSource trig = default(TriggerSource);

            switch (gate)
            {
                case GateSource.Ext1:
                    trig = TriggerSource.External1;
                    break;
                case GateSource.Ext2:
                    trig = TriggerSource.External2;
                    break;
                case GateSource.ExtRF:
                    trig = TriggerSource.RFWBBurst;
                    break;
                case GateSource.LO:
                    trig = TriggerSource.Lo;
                    break;
                case GateSource.Periodic:
                    trig = TriggerSource.Periodic;
                    break;
                default:
                    break;
            }

            if ((m_ToronadoTrigger != null) && (trig != default(TriggerSource)))
            {
                delay = m_ToronadoTrigger.GetSweptTriggerLatency(trig, syncSrc);
            }

            return delay;
        }

        /// <summary>
        /// Gaussian and any unlisted value both give ifbwGAUSSIAN, consistent with the Gaussian
        /// fallback in mapRBWTypeNameToEnum.
        /// </summary>
        protected virtual IfBwTypeSELECT getInternalBWType(RBWType rbwType)
        {
            IfBwTypeSELECT retVal = IfBwTypeSELECT.ifbwGAUSSIAN;

            switch (rbwType)
            {
                case RBWType.Flattop:
                    retVal = IfBwTypeSELECT.ifbwFLATTOP;
                    break;
                case RBWType.Custom:
                    retVal = IfBwTypeSELECT.ifbwCUSTOM;
                    break;
                case RBWType.Gaussian:
                default:
                    retVal = IfBwTypeSELECT.ifbwGAUSSIAN;
                    break;
            }

            return retVal;
        }
    }
}
