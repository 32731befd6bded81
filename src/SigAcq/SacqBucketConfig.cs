using System;
using Agilent.Physics;
using System.Text;
using Agilent.Physics.Logging;
using System.Diagnostics;


namespace HADS.SigAcq
{


    /// <summary>
    /// Used to configure a bucket signal acquisition.  This is a more 
    /// traditional spectrum and signal acquisition.  It allows for the
    /// configuration of such things as video bandwidth and detector modes.
    /// </summary>
    public class SacqBucketConfig : SacqBaseConfig
    {
        /// <summary>
        /// Copy all the data from one acquisition to another then call copyFrom() in the base class.
        /// Copy everything required to construct the acquisition.
        /// </summary>
        /// <param name="source"></param>
        public override void copyFrom(SacqBaseConfig source)
        {
            // A source of another type is not rejected: only the base fields are copied, the
            // bucket fields keep their current values, and an error trace is written.
            SacqBucketConfig src = source as SacqBucketConfig;
            if (src != null)
            {
                this.m_SweepRate = src.m_SweepRate;
                this.m_SweepTime = src.m_SweepTime;
                this.m_SegSweeptime = src.m_SegSweeptime;
                this.m_BucketLengthCount = src.m_BucketLengthCount;
                this.m_sweepSlopePositive = src.m_sweepSlopePositive;
                // The end-of-sweep discard count, post-sweep capture, variable first bucket length
                // and several later fields are read through their properties rather than fields;
                // every one of these properties returns its backing field unchanged, so the copy
                // is the same either way.
                this.m_DiscardBucketsAtEndOfSweepCount = src.DiscardBucketsAtEndOfSweepCount;
                this.m_PostTrigDelay = src.m_PostTrigDelay;
                this.m_FirstBucketOdd = src.m_FirstBucketOdd;
                this.m_Interpolating = src.m_Interpolating;
                this.m_BucketSubfactor = src.m_BucketSubfactor;
                this.m_DiscardBuckets = src.m_DiscardBuckets;
                this.m_AutoDiscardBuckets = src.m_AutoDiscardBuckets;
                this.m_PieceFraction = src.m_PieceFraction;
                this.m_RosenfellNormalA = src.m_RosenfellNormalA;
                this.m_CompLeadDelay = src.m_CompLeadDelay;
                this.m_CompLagDelay = src.m_CompLagDelay;
                this.m_PostSweepCapture = src.PostSweepCapture;
                this.m_VariableFirstBucketLengthCount = src.VariableFirstBucketLengthCount;
                this.m_SweepLength = src.m_SweepLength;
                this.m_emiBand = src.m_emiBand;
                this.m_ContinuousCapture = src.m_ContinuousCapture;
                this.m_IsFirstAcquisition = src.m_IsFirstAcquisition;
                this.m_AdcRangeMode = src.m_AdcRangeMode;
                this.m_AcqTimePerBucket = src.m_AcqTimePerBucket;
                this.m_UpdateInterval = src.m_UpdateInterval;
                this.m_NumDetectors = src.m_NumDetectors;
                // The per-channel arrays are copied element by element into this object's own
                // arrays, so afterwards the two configs never share an array. This needs both
                // sides to hold at least MaxChannelCount entries; an array of another length
                // assigned through the array properties makes this loop throw or skip entries.
                for (int i = 0; i < MaxChannelCount; i++)
                {
                    this.m_DetectionModes[i] = src.m_DetectionModes[i];
                    this.m_AverageTypes[i] = src.m_AverageTypes[i];
                    this.m_VideoBandwidths[i] = src.m_VideoBandwidths[i];
                }
                // The delegate reference is shared rather than duplicated, so both configs invoke
                // the same target.
                this.UpdateIntervalMethod = src.UpdateIntervalMethod;
                this.m_MultiSegmentSweep = src.MultiSegmentSweep;
                this.m_StartSegment = src.m_StartSegment;
                this.m_EndSegment = src.m_EndSegment;
                this.m_HWAccListSweep = src.HWAccListSweep;
                this.m_PreselectorStepFreq = src.PreselectorStepFreq;
                this.m_ScreenVideo = src.ScreenVideo;
                this.m_AnalogOutType = src.AnalogOutType;
                this.m_AnalogOutZeroSpanState = src.AnalogOutZeroSpanState;
                this.m_ScaleType = src.ScaleType;
                this.m_ScalePerDiv = src.ScalePerDiv;
                this.m_RefLevel = src.RefLevel;
                this.m_AttenuationValue = src.AttenuationValue;
                // The preselection config is cloned so that later changes to it on one config do
                // not reach the other; null is copied as null.
                if (src.SoftwarePreselection != null)
                {
                    this.m_SoftwarePreselection = src.SoftwarePreselection.Clone();
                }
                else
                {
                    this.m_SoftwarePreselection = null;
                }
                this.m_CompensateZeroSpanTriggerDelay = src.CompensateZeroSpanTriggerDelay;
                this.m_UserTriggerDelay = src.UserTriggerDelay;
                this.m_ClearDetectorsFromPriorAbort = src.ClearDetectorsFromPriorAbort;
            }
            else
            {
                // Only the base part is copied in this case; the trace is emitted at Error level.
                PhysicsTrace.Trace(TraceEventType.Error, "Warning: SacqBucketConfig::copyFrom()source not same type.");
            }
            // The base copy always runs last, whether or not the source type matched.
            base.copyFrom(source);
        }


        /// <summary>
        /// Constructor.  Sets m_SacqReqType.
        /// </summary>
        public SacqBucketConfig()
        {
            // Defaults: 0.1 s sweep time and segment sweep time, one discard bucket, a bucket
            // subfactor of 1, a piece fraction of 1.0 (the segment covers the whole sweep) and a
            // single detector.
            m_SweepRate = 0;
            m_SweepTime = 0.1;
            m_SegSweeptime = 0.1;
            m_BucketLengthCount = 0;
            m_sweepSlopePositive = false;
            m_DiscardBucketsAtEndOfSweepCount = 0;
            m_VariableFirstBucketLengthCount = 0;
            m_PostTrigDelay = 0;
            m_FirstBucketOdd = false;
            m_Interpolating = false;
            m_BucketSubfactor = 1;
            m_DiscardBuckets = 1;
            m_AutoDiscardBuckets = 0;
            m_UpdateInterval = 0;
            m_PieceFraction = 1.0;
            m_RosenfellNormalA = true;
            m_CompLeadDelay = 0;
            m_CompLagDelay = 0;
            m_PostSweepCapture = 0;
            m_AdcRangeMode = 0;
            m_AcqTimePerBucket = 0;
            m_SweepLength = 0;
            m_NumDetectors = 1;
            m_HWAccListSweep = false;
            m_PreselectorStepFreq = 0.0;
            m_emiBand = EmiBand.None;
            m_ContinuousCapture = false;
            m_IsFirstAcquisition = true;
            m_ScreenVideo = false;
            m_AnalogOutType = AnalogOutType.Off;
            m_AnalogOutZeroSpanState = AnalogOutZeroSpanState.Off;
            m_ScaleType = Agilent.Physics.ScaleType.LOG;
            m_ScalePerDiv = 1.0;
            m_RefLevel = 0.0;
            m_AttenuationValue = 0.0;
            m_MultiSegmentSweep = false;
            m_CompensateZeroSpanTriggerDelay = false;
            // Marks this request as a swept bucket acquisition.
            m_SacqReqType = SacqReqTypes.SAAcq;
            // The per-channel arrays are sized to MaxChannelCount (4). Every channel starts with
            // the Normal detector, Log averaging and a 10000000 Hz (10 MHz) video bandwidth.
            m_DetectionModes = new DetectorMode[MaxChannelCount];
            m_AverageTypes = new VBWAverageType[MaxChannelCount];
            m_ClearDetectorsFromPriorAbort = false;
            m_VideoBandwidths = new double[MaxChannelCount];
            for (int i = 0; i < MaxChannelCount; i++)
            {
                m_DetectionModes[i] = DetectorMode.Normal;
                m_AverageTypes[i] = VBWAverageType.Log;
                m_VideoBandwidths[i] = 10000000;
            }
            m_SoftwarePreselection = null;
        }
        /// <summary>
        /// Sweep rate in seconds
        /// </summary>
        public double SweepRate
        {
            get { return m_SweepRate; }
            set { m_SweepRate = value; }
        }
        /// <summary>
        /// total sweep time in seconds
        /// </summary>
        public double SweepTime
        {
            get { return m_SweepTime; }
            set { m_SweepTime = value; }
        }
        /// <summary>
        /// Sweep length in samples.
        /// </summary>
        public ulong SweepLength
        {
            get { return m_SweepLength; }
            set { m_SweepLength = value; }
        }
        /// <summary>
        /// True if sweep is slopping positive in frequency.
        /// </summary>
        public bool SweepSlopePositive
        {
            get { return m_sweepSlopePositive; }
            set { m_sweepSlopePositive = value; }
        }
        /// <summary>
        /// Segment sweep time, in seconds, including all buckets and 
        /// discards, used to calculate PFBW eliminating start time effects.
        /// </summary>
        public double SegSweeptime
        {
            get { return m_SegSweeptime; }
            set { m_SegSweeptime = value; }
        }
        /// <summary>
        /// Total Number of Buckets in sweep.
        /// </summary>
        public uint BucketLengthCount
        {
            get { return m_BucketLengthCount; }
            set { m_BucketLengthCount = value; }
        }
        /// <summary>
        /// Number of Buckets to discard at end of sweep.
        /// </summary>
        public ulong  DiscardBucketsAtEndOfSweepCount
        {
            get { return m_DiscardBucketsAtEndOfSweepCount; }
            set { m_DiscardBucketsAtEndOfSweepCount = value; }
        }
        /// <summary>
        /// Total Number of Points in sweep where the first bucket length is different from
        /// the others. 0 means all buckets are the same length.
        /// </summary>
        public uint VariableFirstBucketLengthCount
        {
            get { return m_VariableFirstBucketLengthCount; }
            set { m_VariableFirstBucketLengthCount = value; }
        }
        /// <summary>
        /// Post trigger delay from trigger to start of sweep in seconds.
        /// </summary>
        public double PostTrigDelay
        {
            get { return m_PostTrigDelay; }
            set { m_PostTrigDelay = value; }
        }
        /// <summary>
        /// Describes Delay Line Harmonic Mixing
        /// </summary>
        public bool FirstBucketOdd
        {
            get { return m_FirstBucketOdd; }
            set { m_FirstBucketOdd = value; }
        }
        /// <summary>
        /// When true, the acquisition is interpolating.
        /// </summary>
        public bool Interpolating
        {
            get { return m_Interpolating; }
            set { m_Interpolating = value; }
        }
        public bool RosenfellNormalA
        {
            get { return m_RosenfellNormalA; }
            set { m_RosenfellNormalA = value; }
        }
        /// <summary>
        /// Describes the current segment's fraction of the sweep.  
        /// Used in hwUpdateIntervalInfo.setPieceFraction();
        /// </summary>
        public double PieceFraction
        {
            get { return m_PieceFraction; }
            set { m_PieceFraction = value; }
        }
        /// <summary>
        /// Bucket subfactor compensates for the loss in DIF hwSweepControl.cs 
        /// due to auto discard and bucket decimation.
        /// </summary>
        public int BucketSubfactor
        {
            get { return m_BucketSubfactor; }
            set { m_BucketSubfactor = value; }
        }
        /// <summary>
        /// The number of Auto Buckets to discard at the beginning
        /// of each sweep.
        /// </summary>
        public int DiscardBuckets
        {
            get { return m_DiscardBuckets; }
            set { m_DiscardBuckets = value; }
        }
        /// <summary>
        /// Holds the number of buckets automatically discarded
        /// to wait for the RBW filters to settle with new k value.
        /// </summary>
        public int AutoDiscardBuckets
        {
            get { return m_AutoDiscardBuckets; }
            set { m_AutoDiscardBuckets = value; }
        }
        /// <summary>
        /// The update interval for the sweep.  Will be the default for
        /// most, but can be adjusted to speed of sweep rate.
        /// </summary>
        public double UpdateInterval
        {
            get { return m_UpdateInterval; }
            set { m_UpdateInterval = value; }
        }
        /// <summary>
        /// Compensation for lead frequencies sent to HW
        /// </summary>
        public int CompLeadDelay
        {
            get { return m_CompLeadDelay; }
            set { m_CompLeadDelay = value; }
        }
        /// <summary>
        /// Compensation for lag frequencies sent to HW
        /// </summary>
        public int CompLagDelay
        {
            get { return m_CompLagDelay; }
            set { m_CompLagDelay = value; }
        }
        /// <summary>
        /// Indicates if after capture a sweep needs to take a second sweep to 
        /// complete the capture of the beginning of the next sweep, especially
        /// in Realtime.  -1 == before, 0 == none, 1 == after.
        /// </summary>
        public  int PostSweepCapture
        {
            get { return m_PostSweepCapture; }
            set { m_PostSweepCapture = value; }
        }
        /// <summary>
        /// Holds the time value for the acqisition.
        /// </summary>
        public double AcqTimePerBucket
        {
            get { return m_AcqTimePerBucket; }
            set { m_AcqTimePerBucket = value; }
        }
        /// <summary>
        /// The min external video bandwidth setting in Hz for the acquisition
        /// </summary>
        public double VideoBandwidth 
        {
            // The single-channel properties read and write channel 0 of the per-channel arrays.
            get { return m_VideoBandwidths[0]; }
            set { m_VideoBandwidths[0] = value; }
        }
        /// <summary>
        /// The detectors mode for the detection engine
        /// </summary>
        public DetectorMode DetectionMode
        {
            get { return this.m_DetectionModes[0]; }
            set { this.m_DetectionModes[0] = value; }
        }
        /// <summary>
        /// The average type to be used for the acquisition
        /// </summary>
        public VBWAverageType AverageType
        {
            get { return this.m_AverageTypes[0]; }
            set { this.m_AverageTypes[0] = value; }
        }
        /// <summary>
        /// The number of measurements that are taken at each point.
        /// </summary>
        public int NumDetectors
        {
            get { return m_NumDetectors; }
            set { m_NumDetectors = value; }
        }
        /// <summary>
        /// The array properties return the live arrays, not copies. Writes through them change this
        /// config, and assigning a new array replaces the storage used by the channel-0 properties
        /// and by copyFrom.
        /// </summary>
        public double[] VideoBandwidths
        {
            get { return m_VideoBandwidths; }
            set { m_VideoBandwidths = value; }
        }
        public DetectorMode[] DetectionModes
        {
            get { return m_DetectionModes; }
            set { m_DetectionModes = value; }
        }
        public VBWAverageType[] AverageTypes
        {
            get { return m_AverageTypes; }
            set { m_AverageTypes = value; }
        }
        /// <summary>
        /// Bucket acquisition allows multiple detectors.  This is the maximum number of 
        /// channels that will be managed.
        /// </summary>
        static public int MaxChannelCount
        {
            get { return sm_MaxChannelCount; }
        }
        /// <summary>
        /// Fixes the per-channel array length at 4, shared by every instance.
        /// </summary>
        private const int sm_MaxChannelCount = 4;
        /// <summary>
        /// ADC Full Scale Range Mode.  Default at OFF for no measurement based
        /// automatic ADC gain setting.
        /// </summary>
        public Agilent.Physics.ADCAutoRangeMode AdcRangeMode { get { return m_AdcRangeMode; } set { m_AdcRangeMode = value; } }
        /// <summary>
        /// True if this sweep is the start of a new multisegment sweep.
        /// </summary>
        public bool StartSegment { get { return m_StartSegment; } set { m_StartSegment = value; } }
        /// <summary>
        /// True if this sweep is the end of a new multisegment sweep.
        /// </summary>
        public bool EndSegment { get { return m_EndSegment; } set { m_EndSegment = value; } }
        /// <summary>
        /// True if this sweep uses Hardware Accelerated List Sweep, false otherwise
        /// </summary>
        public bool HWAccListSweep { get { return m_HWAccListSweep; } set { m_HWAccListSweep = value; } }
        /// <summary>
        /// Step like for a stepped sweep.
        /// </summary>
        public double PreselectorStepFreq { get { return m_PreselectorStepFreq; } set { m_PreselectorStepFreq = value; } }        
        /// <summary>
        /// Set to the emi band we are currently in or None.
        /// </summary>
        public EmiBand emiBand { get { return this.m_emiBand; } set { this.m_emiBand = value; } }
        /// <summary>
        /// True if this is a continuous capture sweep as opposed to a series of
        /// single gated trigger sweeps.
        /// </summary>
        public bool ContinuousCapture { get { return this.m_ContinuousCapture; } set {this.m_ContinuousCapture = value; } }
        /// <summary>
        /// True if this is the first acquisition after starting aquisitions                                                              
        /// </summary>
        public bool IsFirstAcquisition { get { return this.m_IsFirstAcquisition; } set { this.m_IsFirstAcquisition = value; } }
        /// <summary>
        /// When true, turns on video output to screen. Default is off.                                                              
        /// </summary>
        public bool ScreenVideo { get { return this.m_ScreenVideo; } set { this.m_ScreenVideo = value; } }
        /// <summary>
        /// Type of the analog output.
        /// </summary>
        public Agilent.Physics.AnalogOutType AnalogOutType { get { return this.m_AnalogOutType; } set { this.m_AnalogOutType = value; } }
        /// <summary>
        /// Analog output state in zero span.
        /// </summary>
        public Agilent.Physics.AnalogOutZeroSpanState AnalogOutZeroSpanState { get { return this.m_AnalogOutZeroSpanState; } set { this.m_AnalogOutZeroSpanState = value; } }
        /// <summary>
        /// Display scale type.
        /// </summary>
        public Agilent.Physics.ScaleType ScaleType { get { return this.m_ScaleType; } set { this.m_ScaleType = value; } }
        /// <summary>
        /// Display scale per division.
        /// </summary>
        public double ScalePerDiv { get { return this.m_ScalePerDiv; } set { this.m_ScalePerDiv = value; } }
        /// <summary>
        /// Reference level.
        /// </summary>
        public double RefLevel { get { return this.m_RefLevel; } set { this.m_RefLevel = value; } }
        /// <summary>
        /// Attenuation value.
        /// </summary>
        public double AttenuationValue { get { return this.m_AttenuationValue; } set { this.m_AttenuationValue = value; } }
        /// <summary>
        /// True if the acquisition uses multisegment sweep mode.
        /// </summary>
        public bool MultiSegmentSweep { get { return this.m_MultiSegmentSweep; } set { this.m_MultiSegmentSweep = value; } }
        /// <summary>
        /// True to compensate for trigger delay.
        /// </summary>
        public bool CompensateZeroSpanTriggerDelay { get { return this.m_CompensateZeroSpanTriggerDelay; } set { this.m_CompensateZeroSpanTriggerDelay = value; } }
        /// <summary>
        /// User trigger delay used when capturing time.
        /// </summary>
        public double UserTriggerDelay { get { return this.m_UserTriggerDelay; } set { this.m_UserTriggerDelay = value; } }

        /// <summary>
        /// Public field holding the update-interval routine; it may be null, and copyFrom shares
        /// the reference.
        /// </summary>
        public UpdateIntervalDelegate UpdateIntervalMethod;
        private double m_SweepRate;
        private double m_SweepTime;
        private double m_SegSweeptime;
        private uint m_BucketLengthCount;
        private bool m_sweepSlopePositive;
        private ulong m_DiscardBucketsAtEndOfSweepCount;
        private uint m_VariableFirstBucketLengthCount;
        private double m_PostTrigDelay;
        private bool m_FirstBucketOdd;
        private bool m_Interpolating;
        private int m_BucketSubfactor;
        private int m_DiscardBuckets;
        private int m_AutoDiscardBuckets;
        private double m_PieceFraction;
        private bool m_RosenfellNormalA;
        private int m_CompLeadDelay;
        private int m_CompLagDelay;
        private int m_PostSweepCapture;
        /// <summary>
        /// The length of this sweep in samples.
        /// </summary>
        private ulong m_SweepLength;
        private Agilent.Physics.ADCAutoRangeMode m_AdcRangeMode;
        private double m_AcqTimePerBucket;
        private double m_UpdateInterval;
        private bool m_StartSegment;
        private bool m_EndSegment;
        private bool m_HWAccListSweep;
        private double m_PreselectorStepFreq;
        private int m_NumDetectors;
        private double[] m_VideoBandwidths;
        private Agilent.Physics.DetectorMode[] m_DetectionModes;
        private Agilent.Physics.VBWAverageType[] m_AverageTypes;
        private Agilent.Physics.EmiBand m_emiBand;
        private bool m_ContinuousCapture;
        private bool m_IsFirstAcquisition;
        private bool m_ScreenVideo;
        private Agilent.Physics.AnalogOutType m_AnalogOutType;
        private Agilent.Physics.ScaleType m_ScaleType;
        private Agilent.Physics.AnalogOutZeroSpanState m_AnalogOutZeroSpanState;
        private double m_ScalePerDiv;
        private double m_RefLevel;
        private double m_AttenuationValue;
        /// <summary>
        /// At some times we cant use multisegment sweep mode even thought the acquisiiton is composed of
        /// more than on sweep.
        /// </summary>
        private bool m_MultiSegmentSweep;
        /// <summary>
        /// True to compensate for trigger delay, Used in ZoomOnTime Center &lt;&gt; Updated functions.
        /// </summary>
        private bool m_CompensateZeroSpanTriggerDelay;
        /// <summary>
        /// Required when capturing time due to cumulative delay of videotrigdelay, posttrigdelay, and yTF_post_setup_delay
        /// </summary>
        private double m_UserTriggerDelay;
        private SoftwarePreselectionConfig m_SoftwarePreselection;
        /// <summary>
        /// When true, all detectors will be initialized to Normal for every acquisition. When false, the 
        /// detectors are free to remain with their detection states active between the current and previous 
        /// acquisitions. This feature is used during beginning of sweep capture. 
        /// This setting is used when the current acquisition may have overlap with the previous acquisition that may be 
        /// aborted mid way. This setting is true when there are greater than one acquisition in the current Abort group 
        /// and false if there is only one acquisition in the current Abort group. 
        /// </summary>
        private bool m_ClearDetectorsFromPriorAbort;


        /// <summary>
        /// When true, all detectors will be initialized to Normal for every acquisition. When false, the detectors are free to remain with their detection states _
        /// active between the current and previous acquisitions.
        /// This feature is used during beginning of sweep capture.
        /// This setting is used when the current acquisition may have overlap with the previous acquisition that may be aborted mid way. 
        /// This setting is true when there are greater than one acquisition in the current \Abort group and false if there is only one acquisition in the current Abort group.
        /// </summary>
        public bool ClearDetectorsFromPriorAbort { get { return this.m_ClearDetectorsFromPriorAbort; } set { this.m_ClearDetectorsFromPriorAbort = value; } }
        /// <summary>
        /// Yig dependent software tracking filter configuration.  Created when MQT is on or when 
        /// in preselector bandwidth mode. Null otherwise.
        /// </summary>
        public SoftwarePreselectionConfig SoftwarePreselection { get { return m_SoftwarePreselection; } set { m_SoftwarePreselection = value; } }

        /// <summary>
        ///  Returns a string containing all of the Acquisition settings.  
        ///  For debug use.
        /// </summary>
        /// <returns>string containing all of the Acquisition settings.  
        ///  For debug use.  </returns>
        public override string ToString()
        {
            // Debug dump of the settings, one "name value" pair per line ending in CRLF.
            // Base-class settings are included, and only channel 0 of the detector, averaging and
            // video bandwidth arrays is printed. UserTriggerDelay is not listed.
            StringBuilder sGetString = new StringBuilder();
            sGetString.AppendFormat(" AcqTimePerBucket {0} \r\n", AcqTimePerBucket.ToString());
            sGetString.AppendFormat(" AcquisitionPoints {0} \r\n", AcquisitionPoints.ToString());
            sGetString.AppendFormat(" AdcDitherMode {0} \r\n", AdcDitherMode);
            sGetString.AppendFormat(" AdcRangeMode {0} \r\n", AdcRangeMode);
            sGetString.AppendFormat(" ArbitrarySampleRate {0} \r\n", ArbitrarySampleRate.ToString());
            sGetString.AppendFormat(" AutoDiscardBuckets {0} \r\n", AutoDiscardBuckets.ToString());
            sGetString.AppendFormat(" AverageType {0} \r\n", AverageType);
            sGetString.AppendFormat(" BucketLengthCount {0} \r\n", BucketLengthCount.ToString());
            sGetString.AppendFormat(" DiscardBucketsAtEndOfSweepCount {0} \r\n", DiscardBucketsAtEndOfSweepCount.ToString());
            sGetString.AppendFormat(" CompLagDelay {0} \r\n", CompLagDelay.ToString());
            sGetString.AppendFormat(" CompLeadDelay {0} \r\n", CompLeadDelay.ToString());
            sGetString.AppendFormat(" DetectionMode {0} \r\n", DetectionMode);
            sGetString.AppendFormat(" DIFHwType {0} \r\n", DIFHwType);
            sGetString.AppendFormat(" DiscardBuckets {0} \r\n", DiscardBuckets.ToString());
            sGetString.AppendFormat(" EndSegment {0} \r\n", EndSegment.ToString());
            sGetString.AppendFormat(" FeGain {0} \r\n", FeGain.ToString());
            sGetString.AppendFormat(" FirstBucketOdd {0} \r\n", FirstBucketOdd.ToString());
            sGetString.AppendFormat(" HWAccListSweep {0} \r\n", HWAccListSweep.ToString());
            sGetString.AppendFormat(" IfBw {0} \r\n", IfBw.ToString());
            sGetString.AppendFormat(" IfBwType {0} \r\n", IfBwType);
            sGetString.AppendFormat(" IFType {0} \r\n", IFType);
            sGetString.AppendFormat(" IfWideMax {0} \r\n", IfWideMax.ToString());
            sGetString.AppendFormat(" IsCalCapture {0} \r\n", IsCalCapture.ToString());
            sGetString.AppendFormat(" MaxChannelCount {0} \r\n", MaxChannelCount.ToString());
            sGetString.AppendFormat(" NumDetectors {0} \r\n", NumDetectors.ToString());
            sGetString.AppendFormat(" PieceFraction {0} \r\n", PieceFraction.ToString());
            sGetString.AppendFormat(" PointOffset {0} \r\n", PointOffset.ToString());
            sGetString.AppendFormat(" PostSweepCapture {0} \r\n", PostSweepCapture.ToString());
            sGetString.AppendFormat(" PostTrigDelay {0} \r\n", PostTrigDelay.ToString());
            sGetString.AppendFormat(" PreselectorStepFreq {0} \r\n", PreselectorStepFreq.ToString());
            sGetString.AppendFormat(" RecycleMode {0} \r\n", RecycleMode);
            sGetString.AppendFormat(" RosenfellNormalA {0} \r\n", RosenfellNormalA.ToString());
            sGetString.AppendFormat(" SacqReqType {0} \r\n", SacqReqType);
            sGetString.AppendFormat(" SampleTime {0} \r\n", SampleTime.ToString());
            sGetString.AppendFormat(" SegSweeptime {0} \r\n", SegSweeptime.ToString());
            sGetString.AppendFormat(" SpectralInversion {0} \r\n", SpectralInversion.ToString());
            sGetString.AppendFormat(" StartFreqRfFlatGain {0} \r\n", StartFreqRfFlatGain.ToString());
            sGetString.AppendFormat(" StartSegment {0} \r\n", StartSegment.ToString());
            sGetString.AppendFormat(" SweepLength {0} \r\n", SweepLength.ToString());
            sGetString.AppendFormat(" SweepRate {0} \r\n", SweepRate.ToString());
            sGetString.AppendFormat(" SweepTime {0} \r\n", SweepTime.ToString());
            sGetString.AppendFormat(" TriggerDelaySec {0} \r\n", TriggerDelaySec.ToString());
            sGetString.AppendFormat(" UpdateInterval {0} \r\n", UpdateInterval.ToString());
            sGetString.AppendFormat(" UseAcqThread {0} \r\n", UseAcqThread.ToString());
            sGetString.AppendFormat(" UseCorrections {0} \r\n", UseCorrections.ToString());
            sGetString.AppendFormat(" UsePrefilterCompensation {0} \r\n", UsePrefilterCompensation.ToString());
            sGetString.AppendFormat(" VariableFirstBucketLengthCount {0} \r\n", VariableFirstBucketLengthCount.ToString());
            sGetString.AppendFormat(" VideoBandwidth {0} \r\n", VideoBandwidth.ToString());
            sGetString.AppendFormat(" VideoDecimation {0} \r\n", VideoDecimation.ToString());
            sGetString.AppendFormat(" VideoDecimationMode {0} \r\n", VideoDecimationMode);
            sGetString.AppendFormat(" EmiBand {0} \r\n", emiBand);
            sGetString.AppendFormat(" ContinuousCapture {0} \r\n", ContinuousCapture);
            sGetString.AppendFormat(" IsFirstAcquisition {0} \r\n", IsFirstAcquisition);
            sGetString.AppendFormat(" ScreenVideo {0} \r\n", ScreenVideo);
            sGetString.AppendFormat(" AnalogOutType {0} \r\n", AnalogOutType);
            sGetString.AppendFormat(" AnalogOutZeroSpanState {0} \r\n", AnalogOutZeroSpanState);
            sGetString.AppendFormat(" ScaleType {0} \r\n", ScaleType);
            sGetString.AppendFormat(" ScalePerDiv {0} \r\n", ScalePerDiv.ToString());
            sGetString.AppendFormat(" RefLevel {0} \r\n", RefLevel);
            sGetString.AppendFormat(" AttenuationValue {0} \r\n", AttenuationValue);
            sGetString.AppendFormat(" MultiSegmentSweep {0} \r\n", MultiSegmentSweep);
            sGetString.AppendFormat(" CompensateZeroSpanTriggerDelay {0} \r\n", CompensateZeroSpanTriggerDelay);
            sGetString.AppendFormat(" ClearDetectorsFromPriorAbort {0} \r\n", ClearDetectorsFromPriorAbort);
            // The preselection entry is printed only when a preselection config is set.
            if (SoftwarePreselection != null)
            {
                sGetString.AppendFormat(" SoftwarePreselection {0} \r\n", SoftwarePreselection.ToString());
            }

            return sGetString.ToString();
         } 

    }
    
}
