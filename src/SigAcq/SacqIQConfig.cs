using System.Linq;

namespace HADS.SigAcq
{
    /// <summary>
	/// Summary description for SacqIQConfig.
	/// SacqServer IQ mode specific configuration data for Tornado
	/// </summary>

    public class SacqIQConfig : SacqBaseConfig
    {
        // private member data
        int m_DecimationRatio;
        int m_AutoPeakLockRangingTime;
        Agilent.Physics.ADCAutoRangeMode m_AdcRangeMode;
        SacqAdcGainSELECT m_AdcGainSelect;
        SacqDmaPackMODE m_DmaPackMode;
        SacqAdcGainSELECT m_AutoPeakLockMaxGainRange;
        double m_RfFlatnessAtCenter;
        double m_ChannelFilterAlpha;
        double m_ChannelFilterBandwidth;
        double m_ChannelFilterDelay;
        int m_ChannelFilterTapCount;
        Agilent.Physics.ChannelFilterShapeEnum m_ChannelFilterShape;
        Agilent.CommonBaseband.HWControl.Filter.FilterModes m_ChannelFilterMode;
        double[] m_ChannelFilterTaps;
        bool m_DeepCapture;
        Agilent.Physics.CaptureBitPackingEnum m_BitPacking;
        Agilent.Physics.AccumulationModeEnum m_AccumulationMode;
        int m_AccumulationCount;
        int m_AccumulationPeriod;
        Agilent.SAPhysics.IQPairs.FeldsparHardbopControl m_HardbopControl;
        bool m_CalFilterAutoScaling;
        bool m_ExtendIfFlatness;        // true to flatten iq time series when input attenuation is extended.
        ulong m_CompLeadDelayForChirp;
        ulong m_CompLagDelayForChirp;
        bool m_disableSoftwareFilter;
        Agilent.Physics.IQStreamingState m_IQStreaming;
        bool m_SegmentedCapture;
        int m_SegmentCount;
        double m_SegmentPreTriggerTime;
        int m_SegmentPreTriggerPoints;
        double m_SegmentPostTriggerTime;
        int m_SegmentPostTriggerPoints;
        bool m_FixedSegmentLength;
        bool m_FastSegmentRearm;
        Agilent.Physics.TriggerSource m_SegmentTrigger;
        double m_SegmentLengthTime;
        int m_SegmentLengthPoints;
        double m_SegmentTimeout;

        //
        // Overridables
        //

        // Copy a similar kind class
        /// <summary>
        /// Copy everything from source to this.
        /// NOTE: assumes &quot; source &quot; to be of SacqIQConfig type. 
        /// That is, this method does NOT reset this objet before copying.
        /// </summary>
        /// <param name="source">
        /// Data source must be SacqIQConfig object.
        /// </param>
        public override void copyFrom(SacqBaseConfig source)
        {
            // A source of any other type makes this null, and then none of the IQ fields below are
            // copied; this object keeps its own IQ values and takes only the base class fields.
            SacqIQConfig it = source as SacqIQConfig;	// assuming this is the only kind of possible derivatives
            if (it != null)
            {
                // Fields are copied one by one with no reset beforehand, so any field added to
                // this class must also be added here or it keeps its old value after a copy.
                this.m_DecimationRatio = it.m_DecimationRatio;
                m_AutoPeakLockRangingTime = it.m_AutoPeakLockRangingTime;
                this.m_AdcRangeMode = it.m_AdcRangeMode;
                this.m_AdcGainSelect = it.m_AdcGainSelect;
                this.m_DmaPackMode = it.m_DmaPackMode;
                this.m_AutoPeakLockMaxGainRange = it.m_AutoPeakLockMaxGainRange;
                this.m_RfFlatnessAtCenter = it.m_RfFlatnessAtCenter;
                this.m_ChannelFilterAlpha = it.m_ChannelFilterAlpha;
                m_ChannelFilterBandwidth = it.m_ChannelFilterBandwidth;
                m_ChannelFilterDelay = it.m_ChannelFilterDelay;
                m_ChannelFilterTapCount = it.m_ChannelFilterTapCount;
                m_ChannelFilterShape = it.m_ChannelFilterShape;
                // Only the array reference is copied, so both configs share one tap array
                // afterwards; changing an element through either one changes the other. Assign a
                // new array instead of editing one in place.
                m_ChannelFilterTaps = it.m_ChannelFilterTaps;
                m_ChannelFilterMode = it.m_ChannelFilterMode;
                m_DeepCapture = it.m_DeepCapture;
                m_AccumulationMode = it.m_AccumulationMode;
                m_AccumulationCount = it.m_AccumulationCount;
                m_AccumulationPeriod = it.m_AccumulationPeriod;
                m_BitPacking = it.m_BitPacking;
                // The Hardbop control object is shared by reference, not duplicated, so a change
                // to it through one config shows up in the other.
                m_HardbopControl = it.m_HardbopControl;
                m_CalFilterAutoScaling = it.m_CalFilterAutoScaling;
                m_ExtendIfFlatness = it.m_ExtendIfFlatness;
                m_CompLeadDelayForChirp = it.m_CompLeadDelayForChirp;
                m_CompLagDelayForChirp = it.m_CompLagDelayForChirp;
                m_disableSoftwareFilter = it.m_disableSoftwareFilter;
                m_IQStreaming = it.m_IQStreaming;
                m_SegmentedCapture = it.m_SegmentedCapture;
                m_SegmentCount = it.m_SegmentCount;
                m_SegmentPreTriggerPoints = it.m_SegmentPreTriggerPoints;
                m_SegmentPreTriggerTime = it.m_SegmentPreTriggerTime;
                m_SegmentPostTriggerPoints = it.m_SegmentPostTriggerPoints;
                m_SegmentPostTriggerTime = it.m_SegmentPostTriggerTime;
                m_FastSegmentRearm = it.m_FastSegmentRearm;
                m_FixedSegmentLength = it.m_FixedSegmentLength;
                m_SegmentTrigger = it.m_SegmentTrigger;
                m_SegmentLengthPoints = it.m_SegmentLengthPoints;
                m_SegmentLengthTime = it.m_SegmentLengthTime;
                m_SegmentTimeout = it.m_SegmentTimeout;
            }
            else
            {
                // A type mismatch is only traced at Information level and does not throw, so a
                // caller cannot tell from the return that the IQ settings were left alone.
                Agilent.Physics.Logging.PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "SacqTornadoIQConfig::copyFrom()source not same type.");
            }
            // The base fields are copied in every case, even when the type does not match, so a
            // mismatched source still overwrites the shared settings.
            base.copyFrom(source);
        }


        /// <summary>
		/// The default constructor.
		/// It initializes all of data members to default values.
		/// </summary>
		public SacqIQConfig() {
			//
			// Default values
			//
			this.m_DecimationRatio = 1;
            // The ranging time starts at 1, not 0, unlike the other numeric defaults.
            m_AutoPeakLockRangingTime = 1;
			// ADC ranging starts in always-auto mode, so the manual gain chosen below has no
			// effect until ranging is switched off.
			this.m_AdcRangeMode			= Agilent.Physics.ADCAutoRangeMode.AdcAutoRangeAlways;
			this.m_AdcGainSelect		= SacqAdcGainSELECT.sacqAdcGainP0DB;
			this.m_DmaPackMode			= SacqDmaPackMODE.sacqDmaPackDEFAULT;
			// The auto peak-lock gain limit starts at the 18 dB setting, while the manual gain
			// starts at 0 dB.
			this.m_AutoPeakLockMaxGainRange= SacqAdcGainSELECT.sacqAdcGainP18DB;
			this.m_RfFlatnessAtCenter	= 0.0;
            this.m_DeepCapture          = false;
            this.m_BitPacking           = Agilent.Physics.CaptureBitPackingEnum.None;


            // Channel filter mode
            this.m_ChannelFilterMode = Agilent.CommonBaseband.HWControl.Filter.FilterModes.Default;

            // Hardbop Control
            this.m_HardbopControl = null;

            // Calibration filter AC scaling
            this.m_CalFilterAutoScaling = false;

            // Extend IF flatness
            this.m_ExtendIfFlatness = false;

            // Complementary filter delay
            this.m_CompLeadDelayForChirp = 0;
            // Both chirp compensation delays are unsigned, so they can never be negative; zero is
            // the lowest value and the default.
            this.m_CompLagDelayForChirp = 0;

            // Marks the request as an IQ acquisition; this is the only place in this class that
            // sets the request type, and it overrides whatever the base constructor set.
            this.m_SacqReqType = SacqReqTypes.IQAcq;

            // Software filtering
            this.m_disableSoftwareFilter = false;

            // Streaming
            this.m_IQStreaming = Agilent.Physics.IQStreamingState.Disabled;

            // Segmentation
            this.m_SegmentedCapture = false;
            // Segment counts, lengths and trigger offsets all start at zero with segmented capture
            // off, so they need to be set before segmentation is turned on.
            this.m_SegmentCount = 0;
            this.m_SegmentPreTriggerPoints = 0;
            this.m_SegmentPreTriggerTime = 0;
            this.m_SegmentPostTriggerPoints = 0;
            this.m_SegmentPostTriggerTime = 0;
            this.m_FastSegmentRearm = false;
            this.m_FixedSegmentLength = false;
            this.m_SegmentLengthTime = 0;
            this.m_SegmentLengthPoints = 0;
            // The segment trigger starts as the IQ streaming source even though streaming itself
            // starts disabled.
            this.m_SegmentTrigger = Agilent.Physics.TriggerSource.IqStreaming;
            // A negative timeout is the default here, while every other segment setting starts at
            // zero; code reading this value must handle the negative case.
            this.m_SegmentTimeout = -1.0;
        }
		

        //
		// Accessors and mutators
		//

		/// <summary>
		/// Accessor to CIC (decimation) filter ratio value
		/// </summary>
		public int DecimationRatio
		{
			get { return m_DecimationRatio; }
			// No range check is made on the decimation ratio; the constructor starts it at 1, and
			// zero or negative values are stored as given.
			set { m_DecimationRatio = value; }
		}

        /// <summary>
        /// Accessor to IQ Capture ADC autorange mode
        /// </summary>
        public Agilent.Physics.ADCAutoRangeMode AdcRangeMode
        {
            get { return m_AdcRangeMode; }
            set { m_AdcRangeMode = value; }
        }


		/// <summary>
		/// Accessors to ADC gain selection - AdcAutoRangeOff (manual) mode only
		/// </summary>
		public SacqAdcGainSELECT AdcGainSelect
		{
			// This value is stored whatever the range mode is; the constructor starts it at 0 dB.
			get	{ return m_AdcGainSelect; }
			set	{ m_AdcGainSelect = value; }
		}

        /// <summary>
        /// Holds the DMA packing mode for the capture; it starts as the default pack mode.
        /// </summary>
        public SacqDmaPackMODE DmaPackMode
        {
            get { return m_DmaPackMode; }
            set { m_DmaPackMode = value; }
        }

        /// <summary>
        /// Holds the highest gain range auto peak lock may choose; it starts at the 18 dB setting.
        /// </summary>
        public SacqAdcGainSELECT AutoPeakLockMaxGainRange
        {
            get { return m_AutoPeakLockMaxGainRange; }
            set { m_AutoPeakLockMaxGainRange = value; }
        }

        /// <summary>
        // Accessors to auto peaklock ranging time
        /// </summary>
        public int AutoPeakLockRangingTime
        {
            get { return m_AutoPeakLockRangingTime; }
            set { m_AutoPeakLockRangingTime = value; }
        }
		/// <summary>
		/// Accessors to RF flatness at center frequency
		/// </summary>
		public double RfFlatnessAtCenter
		{
			get	{ return m_RfFlatnessAtCenter; }
			set	{ m_RfFlatnessAtCenter = value;	}
		}


		/// <summary>
		/// Accessors to ChannelFilterAlpha
		/// </summary>
		public double ChannelFilterAlpha
		{
			get{ return this.m_ChannelFilterAlpha;	}
			set{ this.m_ChannelFilterAlpha = value;	}
		}


		/// <summary>
		/// Accessors to ChannelFilterBandwidth
		/// </summary>
		public double ChannelFilterBandwidth
		{
			get { return m_ChannelFilterBandwidth; }
			set { m_ChannelFilterBandwidth = value;	}
		}


		/// <summary>
		/// Accessors to ChannelFilterDelay
		/// </summary>
		public double ChannelFilterDelay
		{
			get{ return this.m_ChannelFilterDelay;	}
			set{ this.m_ChannelFilterDelay = value;	}
		}


		/// <summary>
		/// Accessors to Channel Filter Tap Count
		/// </summary>
		public int ChannelFilterTapCount
		{
			// The tap count is stored apart from the taps array and is never checked against its
			// length, so the two can differ.
			get{ return  m_ChannelFilterTapCount; }
			set{ m_ChannelFilterTapCount = value; }
		}


        /// <summary>
        /// Accessors to Channel Filter Shape
        /// </summary>
        public Agilent.Physics.ChannelFilterShapeEnum ChannelFilterShape
        {
            get { return m_ChannelFilterShape; }
            set { m_ChannelFilterShape = value; }
        }

        /// <summary>
        /// Accessors to some Channel Filter Taps
        /// </summary>
        public double[] ChannelFilterTaps
        {
            // The caller's array is stored and returned as is, not copied; edits through the
            // returned array change this config. It stays null until it is set.
            get { return m_ChannelFilterTaps; }
            set { m_ChannelFilterTaps = value; }
        }

        /// <summary>
        /// Accessors to Channel Filter Mode
        /// </summary>
        public Agilent.CommonBaseband.HWControl.Filter.FilterModes ChannelFilterMode
        {
            get { return m_ChannelFilterMode; }
            set { m_ChannelFilterMode = value; }
        }

        /// <summary>
        /// Accessors to Deep Capture flag
        /// </summary>
        public bool DeepCapture
        {
            get { return m_DeepCapture; }
            set { m_DeepCapture = value; }
        }

        /// <summary>
        /// Accessors to Bit Packing mode
        /// </summary>
        public Agilent.Physics.CaptureBitPackingEnum BitPacking
        {
            get { return m_BitPacking; }
            set { m_BitPacking = value; }
        }

        /// <summary>
        /// Accessors to Accumulation mode
        /// </summary>
        public Agilent.Physics.AccumulationModeEnum AccumulationMode
        {
            get { return m_AccumulationMode; }
            set { m_AccumulationMode = value; }
        }

        /// <summary>
        /// Accessors to Accumulation count
        /// </summary>
        public int AccumulationCount
        {
            // Count and period start at zero because the constructor never sets them, and no check
            // is made when they are set.
            get { return m_AccumulationCount; }
            set { m_AccumulationCount = value; }
        }

        /// <summary>
        /// Accessors to Accumulation period
        /// </summary>
        public int AccumulationPeriod
        {
            get { return m_AccumulationPeriod; }
            set { m_AccumulationPeriod = value; }
        }

        /// <summary>
        /// Accessors to Feldspar Hardbop control
        /// </summary>
        public Agilent.SAPhysics.IQPairs.FeldsparHardbopControl HardbopControl
        {
            // This may be null; the constructor sets it to null and nothing here replaces it.
            get { return m_HardbopControl; }
            set { m_HardbopControl = value; }
        }

        /// <summary>
        /// Accessors to cal filter auto scaling
        /// </summary>
        public bool CalFilterAutoScaling
        {
            get { return m_CalFilterAutoScaling; }
            set { m_CalFilterAutoScaling = value; }
        }

        /// <summary>
        /// Accessors to extend IF flatness
        /// </summary>
        public bool ExtendIfFlatness
        {
            get { return m_ExtendIfFlatness; }
            set { m_ExtendIfFlatness = value; }
        }

        /// <summary>
        /// Accessors to complementary filter lead delay
        /// </summary>
        public ulong CompLeadDelayForChirp
        {
            get { return m_CompLeadDelayForChirp; }
            set { m_CompLeadDelayForChirp = value; }
        }

        /// <summary>
        /// Accessors to complementary filter lag delay
        /// </summary>
        public ulong CompLagDelayForChirp
        {
            get { return m_CompLagDelayForChirp; }
            set { m_CompLagDelayForChirp = value; }
        }

        /// <summary>
        /// Accessors to software filtering enable 
        /// </summary>
        public bool DisableSoftwareFilter
        {
            // The flag is inverted: true turns software filtering off. The default false leaves it
            // on.
            get { return m_disableSoftwareFilter; }
            set { m_disableSoftwareFilter = value; }
        }


        /// <summary>
        /// Accessors to IQStreaming 
        /// </summary>
        public Agilent.Physics.IQStreamingState IQStreaming
        {
            get { return m_IQStreaming; }
            set { m_IQStreaming = value; }
        }


        /// <summary>
        /// Accessors to SegmentedCapture 
        /// </summary>
        public bool SegmentedCapture
        {
            get { return m_SegmentedCapture; }
            set { m_SegmentedCapture = value; }
        }

        /// <summary>
        /// Accessors to SegmentCount 
        /// </summary>
        public int SegmentCount
        {
            // Stored without checks; zero is the default even though a segmented capture would
            // need at least one segment.
            get { return m_SegmentCount; }
            set { m_SegmentCount = value; }
        }

        /// <summary>
        /// Accessors to SegmentPreTriggerPoints 
        /// </summary>
        public int SegmentPreTriggerPoints
        {
            // The points and time forms of each segment length are kept separately and never
            // derived from each other, so callers must keep the pair consistent.
            get { return m_SegmentPreTriggerPoints; }
            set { m_SegmentPreTriggerPoints = value; }
        }

        /// <summary>
        /// Accessors to SegmentPreTriggerTime 
        /// </summary>
        public double SegmentPreTriggerTime
        {
            get { return m_SegmentPreTriggerTime; }
            set { m_SegmentPreTriggerTime = value; }
        }

        /// <summary>
        /// Accessors to SegmentPostTriggerPoints 
        /// </summary>
        public int SegmentPostTriggerPoints
        {
            get { return m_SegmentPostTriggerPoints; }
            set { m_SegmentPostTriggerPoints = value; }
        }

        /// <summary>
        /// Accessors to SegmentPostTriggerTime 
        /// </summary>
        public double SegmentPostTriggerTime
        {
            get { return m_SegmentPostTriggerTime; }
            set { m_SegmentPostTriggerTime = value; }
        }

        /// <summary>
        /// Accessors to FastSegmentRearm 
        /// </summary>
        public bool FastSegmentRearm
        {
            get { return m_FastSegmentRearm; }
            set { m_FastSegmentRearm = value; }
        }

        /// <summary>
        /// Accessors to FixedSegmentLength 
        /// </summary>
        public bool FixedSegmentLength
        {
            get { return m_FixedSegmentLength; }
            set { m_FixedSegmentLength = value; }
        }


        /// <summary>
        /// Accessors to SegmentTrigger 
        /// </summary>
        public Agilent.Physics.TriggerSource SegmentTrigger
        {
            get { return m_SegmentTrigger; }
            set { m_SegmentTrigger = value; }
        }


        /// <summary>
        /// Accessors to SegmentLengthTime 
        /// </summary>
        public double SegmentLengthTime
        {
            get { return m_SegmentLengthTime; }
            set { m_SegmentLengthTime = value; }
        }


        /// <summary>
        /// Accessors to SegmentLengthPoints 
        /// </summary>
        public int SegmentLengthPoints
        {
            get { return m_SegmentLengthPoints; }
            set { m_SegmentLengthPoints = value; }
        }


        /// <summary>
        /// Accessors to SegmentTimeout
        /// </summary>
        public double SegmentTimeout
        {
            // Returns the raw stored value, which is -1.0 unless it has been set.
            get { return m_SegmentTimeout; }
            set { m_SegmentTimeout = value; }
        }

    }
}
