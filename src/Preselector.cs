using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.Utility;
using Agilent.Physics.NativeWrapper;
using Agilent.SA.DSP;
using Agilent.Physics.Timing;
using Agilent.SA.AlignData;
using Agilent.Physics.Logging;
using Agilent.PhysicsServices.AlignDataService;

namespace HADS
{
    // Baseclass for preselectors
    // This object controls Preselector only
    public abstract class Preselector : SweptLogicalMeasHW
    {

        /// <summary>
        /// preselector routing options
        /// </summary>
        public enum PreselectorRouteSelectEnum { Presel = 0, PreselBypass = 1 }
        /// <summary>
        /// Accuracy mode options for sweep rate
        /// </summary>
        public enum PreselectorSweepAccuracyModeEnum { NormalSweepAccuracyMode = 0, AccuracySweepAccuracyMode = 1, AlignmentSweepAccuracyMode = 2 };

        // Preselector segments to comprise current wide frequency span
        protected PreselectorSegment[] m_PreselectorSegments;
        // User commanded 
        protected double m_UserStartFrequency;
        protected double m_UserStopFrequency;
        /// <summary>
        /// Default span limit in Hz (600 kHz as written); the BfcSpanLimit property can replace it.
        /// </summary>
        protected double m_BfcSpanLimit = 600000;
        // When True, External mixing is bypassed
        protected bool m_ExternalMixingBypass = false;
        // 1sr IF for current state
        protected double m_firstIfFrequency;
        // added for HTZ IF path and wideband filter path
        protected bool m_WidebandFilterRoute;
        /// <summary>
        /// Maps the key from AssembleMaximumSweepRatesHashKey to a boxed double rate.
        /// GetMaximumSweepRate reads it without checking, so each band 0..6 and mode combination it
        /// may be asked for must be stored here first.
        /// </summary>
        protected Hashtable m_SavedMaxSweepRates = new Hashtable();
        protected bool m_enableDebugOutput = false;

        public bool EnableDebugOutput
        {
          get { return m_enableDebugOutput; }

          set { m_enableDebugOutput = value; }
        }


        /// <summary>
        /// Preselector routing options
        /// </summary>
        public abstract PreselectorRouteSelectEnum PreselectorRoute { get; set; }

        /// <summary>
        /// Store the Preselector segments to comprise wide frequency span.
        /// </summary>
        public PreselectorSegment[] PreselectorSegments
        {
            get { return m_PreselectorSegments; }
            set { m_PreselectorSegments = value; }
        }


        /// <summary>
        /// User center frequency control
        /// </summary>
        public abstract double UserCenterFrequencyInHz { get; set; }

        /// <summary>
        ///  User frequency span control
        /// </summary>
        public abstract double UserSpanInHz { get; set; }

        /// <summary>
        /// User start frequency control
        /// </summary>
        public virtual double UserStartFrequency
        {
            get { return m_UserStartFrequency; }
            set { m_UserStartFrequency = value; }
        }

        /// <summary>
        /// User stop frequency control
        /// </summary>
        public virtual double UserStopFrequency
        {
            get { return m_UserStopFrequency; }
            set { m_UserStopFrequency = value; }
        }

        /// <summary>
        /// User request preselector and RF Comtrol blocks from incrementing
        /// </summary>
        public abstract bool ParkPreselector { get; set; }

        /// <summary>
        /// User accessible freq adjust
        /// </summary>
        public abstract double PreselectorAdjustInHz { get; set; }

        ///<summary>
        /// Get/Set the BFC Span Limit
        /// Input to set the span limit from UI during Align
        /// The span limit is set to default Span limit (600 MHz) during
        /// FA State machine execution
        /// </summary>
        public virtual double BfcSpanLimit
        {
            get { return m_BfcSpanLimit; }
            set { m_BfcSpanLimit = value; }
        }

        /// <summary>
        /// Preselector element temperature
        /// use property only in instruments w/ preselector.
        /// </summary>
        public abstract double PreselectorCurrentTemperatureInDegC { get; set; }

        /// <summary>
        /// True if instrument preselector bypass is present.
        /// </summary>
        public abstract bool PreselectorBypassPresent { get; }

        /// <summary>
        /// Extra bit in AUX2 latch used for setting low noise preselector only on PSA
        /// added for constructs with a wideband filter path
        /// to obtain best possible display noise floor
        /// </summary>
        public virtual bool PreselectorLowNoise
        {
            get
            {
                return false;
            }
            set
            {
                // do nothing
            }
        }
        /// <summary>
        /// VSG only feature
        /// </summary>
        public abstract PreselectorSweepAccuracyModeEnum PreselectorSweepAccuracyMode { get; set; }

        /// <summary>
        /// register value for frequency preselector/ DDS
        /// </summary>
        public abstract uint FreqReg { get; set; }

        /// <summary>
        /// Setter for the preselector frequency step
        /// </summary>
        public abstract double FreqStep
        {
            set;
        }

        /// <summary>
        /// Setter for the RF Preselector frequency step
        /// </summary>
        public abstract double RFPreselFreqStep { set; }

        /// <summary>
        /// This time duration can vary based on band and frequency
        /// This time duration = sweep settling + preselector settling + band switch time
        /// for 3 models - only 8594EC has a sweep settling needed
        /// </summary>
        public virtual double SystemDelay
        {
            get 
            { 
                return 0.0; 
            }
        }


        /// <summary>
        /// Preview the Preselector / RF Control blocks for a full sweep.
        /// </summary>
        /// <param name="segments"></param>
        public abstract void PreviewFullSweep(IList<SweepSegmentInfo> segments);

        /// <summary>
        /// Initialize the object for a sweep. This method is called once. SetupSweep is then called
        /// for each segment.
        /// </summary>
        /// <param name="segments"></param>
        public abstract void InitializeFullSweep(IList<SweepSegmentInfo> segments);

        /// <summary>
        /// Configure the object for a particular sweep segment.
        /// </summary>
        /// <param name="segment"></param>
        public abstract void SetupSweep(SweepSegmentInfo segment);

        /// <summary>
        /// Change the state of this object to disabled; this prevents all further hardware
        /// accesses.
        /// </summary>
        public abstract void DisableStateMachine();

        /// <summary>
        /// Estimate the Preselector tuning time required to support an external source.  This
        /// method is non-destructive in terms of the hardware state (i.e. doesn't change the
        /// state of the Preselector).
        /// </summary>
        /// <param name="tgStartFreq"></param>
        /// <param name="tgStopFreq"></param>
        /// <returns></returns>
        public abstract double GetScanUpTimeForESCInSecs(double tgStartFreq, double tgStopFreq);

        /// <summary>
        /// Get the maximum capable sweep rate for the preselector for current segments.
        /// If no scan optimization then just return the fastest rate for prselector.
        /// </summary>
        /// <param name="segments"></param>
        /// <returns></returns>
        public abstract double MaximumSweepRate(SweepSegmentInfo[] segments);

        /// <summary>
        /// Limit the preselector frequency value.
        /// </summary>
        /// <param name="freq"></param>
        protected abstract void LimitFreq(ref uint freq);

        /// <summary>
        /// Compute the preselector frequency count (programming value) for the given frequency
        /// </summary>
        /// <param name="freqInHz"></param>
        /// <returns></returns>
        public abstract uint ComputeFreqCount4Register(double freqInHz);
	

        /// <summary>
        /// Control external mixing bypass.
        /// </summary>
        public bool ExternalMixingBypass
        {
            get { return m_ExternalMixingBypass; }
            set { m_ExternalMixingBypass = value; } 
        }
        /// <summary>
        /// 1st IF Setter / Getter
        /// </summary>
        public double FirstIfFrequency
        {
            get { return m_firstIfFrequency; }
            set { m_firstIfFrequency = value; }
        }

        /// <summary>
        /// Returns the stored maximum rate for the band and mode, passed through
        /// clampPreselectorSweepRate. Returns double.MaxValue, meaning no preselector limit, when
        /// the path is not routed through the preselector or bandLock is above 6.
        /// </summary>
        public double GetMaximumSweepRate( 
            int bandLock,
            bool    accyMode, 
            bool    gatedMode,
            double  stopFrequency,
            bool    preselectorRouted)
        {
            double returnRate = 0.0;
            double unclampedRate = double.MaxValue;

            // Only bands up to 6 have stored rates. Any other band, or an unrouted path, skips the
            // table and the clamp.
            if (preselectorRouted && bandLock<=6)
            {
                int rateHashKey = AssembleMaximumSweepRatesHashKey(bandLock, accyMode, gatedMode);
                // A missing key gives null from the Hashtable, and the cast to double then throws
                // NullReferenceException instead of returning a default.
                unclampedRate = (double)m_SavedMaxSweepRates[rateHashKey];
                returnRate = clampPreselectorSweepRate(unclampedRate, accyMode, gatedMode, stopFrequency);
            }
            else
            {
                returnRate = unclampedRate;
            }
            return returnRate;
        }
        /// <summary>
        /// Hook for subclasses to limit a stored rate by mode or stop frequency; the base returns
        /// the rate unchanged.
        /// </summary>
        protected virtual double clampPreselectorSweepRate(double sweepRate, bool accyMode, bool gatedMode, double stopFrequency)
        {
            return sweepRate;
        }
        /// <summary>
        /// Packs band and modes into one int: band + 100 for accuracy mode + 1000 for gated mode.
        /// For example, band 3 with both modes gives 1103. The key stays unique only while the band
        /// stays below 100.
        /// </summary>
        protected int AssembleMaximumSweepRatesHashKey(int mixingBand, bool accuracyMode, bool gatedMode)
        {
            int hashKey = mixingBand;
            if (accuracyMode)
            {
                hashKey += 100;
            }
            if (gatedMode)
            {
                hashKey += 1000;
            }
            return hashKey;
        }
    }
}
