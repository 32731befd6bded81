/*
 * Holds the settings of one sweep segment: the requested and actual frequency span and bucket
 * counts, timing and gate delays, flatness values, preamp, tracking generator, software
 * preselection and multiplier options, plus four lists of per-segment hardware sub-segments (LO,
 * internal TG, preselector, RF preselector). Nearly every member is a plain get/set property, so
 * other code fills an instance and reads it back, and the class derives only a few values itself.
 * UserSweepType maps the software preselection state to a sweep type, or the image shift type when
 * there is no preselection, and ApplyLOModePolicy may promote a stepped LO mode for preselected
 * segments. The two LO/YTF timing methods read the first LO and preselector sub-segments, so
 * LOSegments must already hold at least one LODataAcqSegment when they are called. Clone copies a
 * segment with new sub-lists, and GetSegmentAtFrequency chooses, from a set of segments, the one a
 * frequency sits deepest inside.
 */
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using Agilent.Physics;
using Keysight.Physics;
using Keysight.Physics.SA.Logical.HardwareCompensation;
using Keysight.Physics.IVIDriverAdapter;
using Keysight.SA.Logical.RFQA;
using Keysight.Physics.RFQA;
using Keysight.Physics.PXI;
using Keysight.Physics.PXI.Hardware;
using Keysight.Utility;

namespace HADS
{
    public class SweepSegmentInfo
    {
        /// <summary>
        /// Index, SegmentCount and NBucketsSoFar are plain public fields with no checks; within
        /// this class only ToString reads Index and SegmentCount.
        /// </summary>
        public int Index;
        public int SegmentCount;
        /// <summary>
        /// IsLONullingSegment reports true whenever this is 0, so giving 0 to any other segment
        /// makes it report as the LO nulling segment too.
        /// </summary>
        public int BandBreakIndex;
        public int NBucketsSoFar;
        /// <summary>
        /// Clone does not replace this list, so after MemberwiseClone a copy and its source refer
        /// to the same HWAccListSweep instance.
        /// </summary>
        public ArrayList HWAccListSweep;

        /// <summary>
        /// The four sub-segment lists are created in the constructor and exposed by get-only
        /// properties, so callers add to them in place but cannot swap them out; only Clone gives a
        /// copy its own lists.
        /// </summary>
        private ArrayList m_LOSegments;
        private ArrayList m_InternalTGSegments;
        private ArrayList m_PreselectorSegments;
        private ArrayList m_RFPreselectorSegments;
        /// <summary>
        /// The requested start, stop and bucket count are kept apart from m_StartFreq, m_StopFreq
        /// and m_NBuckets, so a segment can record both what was asked for and what it actually
        /// covers.
        /// </summary>
        private double m_requestedStartFreq;
        private double m_requestedStopFreq;
        private int m_requestedNBuckets;
        /// <summary>
        /// The actual span is what GetSegmentAtFrequency measures against and what ToString prints.
        /// </summary>
        private double m_StartFreq;
        private double m_StopFreq;
        private double m_SweepTime;
        private int m_NBuckets;
        private int m_emiUIBuckets;
        private double m_GateLengthSecs;
        private bool m_FirstBucketOdd;
        private MixFreqBandRouteSelectEnum m_MixFreqBandRoute;
        private LOMode m_LOMode;
        private bool m_StepSweep;
        private PreAmpMode m_PreAmpModeSetting;
        private bool m_LowNoisePA;
        private bool m_RfPreselPreAmpState;
        private SignalInput m_IFSource;
        private double m_SecondLOFreq;
        /// <summary>
        /// Not set in the constructor, so it holds its enum's zero value until assigned, and
        /// UserSweepType reads it whenever software preselection is none.
        /// </summary>
        private ImageShiftFrequency m_ImageShiftType;
        private bool m_IQPairs;
        private bool m_InternalTGRFOn;
        private bool m_InternalTGState;
        private double m_InternalTGStartAmpl;
        private double m_InternalTGStopAmpl;
        private double m_InternalTGStartFreq;
        private double m_InternalTGStopFreq;
        private double m_LeadDelaySecs;
        private double m_LagDelaySecs;
        private double m_IFSettlingDelay;
        private double m_ResBw;
        private int m_SAcqBucketLengthCount; // quanta
        private double m_SAcqGateDelaySec;
        private double m_SAcqGateDurationSec;
        private double m_PostSweepCapture;
        private UInt64 m_SacqSweepLength;
        private UInt64 m_DiscardBucketsAtEndOfSweepCount;
        private double m_CompLeadDelaySecsUngated;
        private double m_MaxFlatnessLoss;
        private double m_MinFlatnessLoss;
        private double m_FlatnessTempComp;
        private double m_FlatnessPAAComp;
        private bool m_AutoFEGainEnabled;
        private double m_AutoFEGain;
        private double m_EMIDetectorStartFreq;
        private double m_EMIDetectorStopFreq;
        private bool m_EMIDetector;
        /// <summary>
        /// Together with m_ImageShiftType this decides the value UserSweepType returns.
        /// </summary>
        private SoftwarePreselectionType m_SoftwarePreselectionState;
        private SoftwarePreselectionPolicy.SoftwarePreselectionAlgorithmEnum
            m_SoftwarePreselectionAlgorithm;
        private SoftwarePreselectionPolicy.SoftwarePreselectionBandwidthEnum
            m_SoftwarePreselectionBandwidth;
        private bool m_BucketRetraceSegment; //global to local retrace segment... this is a variable because
        //below the tracking gen level you need to know that you are doing a retrace so you know where in
        //the socket to put the TG data and count
        private int m_firstLOMultiplier;
        private int m_vdubbyaMultiplier;
        private int m_VWInputAttenuatorBand;
        private int m_VWInputAttenuatorNextBand;
        private double m_VWBandStepGain;
        private VWMultiplierInputAttenData.AttenuationStateData.IFType m_IFPath;
        private bool m_widebandIFOut;
        private bool m_LODitherOn;
        private double m_AifAttenValue;

        public SweepSegmentInfo()
        {
            // Creating all four lists here means the getters never return null for a new instance,
            // and the null checks in Clone succeed on every normally built object.
            m_LOSegments = new ArrayList();
            m_InternalTGSegments = new ArrayList();
            m_PreselectorSegments = new ArrayList();
            m_RFPreselectorSegments = new ArrayList();

            // Minimum starts at double.MaxValue and maximum at double.MinValue, so until both are
            // assigned the minimum is above the maximum; ToString prints the MaxValue sentinel in
            // that state.
            m_MinFlatnessLoss = double.MaxValue;
            m_MaxFlatnessLoss = double.MinValue;
            m_FlatnessTempComp = 0;
            m_FlatnessPAAComp = 0;
            m_StepSweep = false;
            m_RfPreselPreAmpState = false;
            m_AutoFEGainEnabled = false;
            m_AutoFEGain = 0.0;
            m_EMIDetector = false;
            // With no software preselection set, UserSweepType depends only on the image shift
            // type.
            m_SoftwarePreselectionState = SoftwarePreselectionType.none;
            m_BucketRetraceSegment = false;
            // Bandwidth defaults to wide, while the preselection algorithm is left at its enum's
            // zero value.
            m_SoftwarePreselectionBandwidth =
                SoftwarePreselectionPolicy.SoftwarePreselectionBandwidthEnum.WideBW;
            // Both multipliers start at 1, and both VW input attenuator bands start at -1 until
            // something assigns them.
            m_firstLOMultiplier = 1;
            m_vdubbyaMultiplier = 1;
            m_VWInputAttenuatorBand = -1;
            m_VWInputAttenuatorNextBand = -1;
            // IFPath defaults to swept, and ToString prints it with the enum "f" format.
            m_IFPath = VWMultiplierInputAttenData.AttenuationStateData.IFType.Swept;
            m_VWBandStepGain = 0.0;
            m_LODitherOn = false;
            // AifAttenValue holds double.MinValue until some caller sets it.
            m_AifAttenValue = double.MinValue;
        }

        /// <summary>
        /// The EMI detector span is stored on its own and is independent of StartFreq and StopFreq.
        /// </summary>
        public double EMIDetectorStart
        {
            set { m_EMIDetectorStartFreq = value; }
            get { return m_EMIDetectorStartFreq; }
        }

        public double EMIDetectorStop
        {
            set { m_EMIDetectorStopFreq = value; }
            get { return m_EMIDetectorStopFreq; }
        }

        public bool EMIDetector
        {
            set { m_EMIDetector = value; }
            get { return m_EMIDetector; }
        }

        public MixFreqBandRouteSelectEnum MixFreqBandRoute
        {
            set { m_MixFreqBandRoute = value; }
            get { return m_MixFreqBandRoute; }
        }

        public bool FirstBucketOdd
        {
            set { m_FirstBucketOdd = value; }
            get { return m_FirstBucketOdd; }
        }

        public double SweepTime
        {
            set { m_SweepTime = value; }
            get { return m_SweepTime; }
        }

        /// <summary>
        /// Actual segment start, not the requested one; GetSegmentAtFrequency uses this and
        /// StopFreq to measure how far inside a frequency lies.
        /// </summary>
        public double StartFreq
        {
            set { m_StartFreq = value; }
            get { return m_StartFreq; }
        }

        public double StopFreq
        {
            set { m_StopFreq = value; }
            get { return m_StopFreq; }
        }

        public double VariableSecondLOFreq
        {
            set { m_SecondLOFreq = value; }
            get { return m_SecondLOFreq; }
        }

        /// <summary>
        /// Actual bucket count, kept separate from RequestedNBuckets and emiUIBuckets.
        /// </summary>
        public int NBuckets
        {
            set { m_NBuckets = value; }
            get { return m_NBuckets; }
        }

        public double RequestedStartFreq
        {
            set { m_requestedStartFreq = value; }
            get { return m_requestedStartFreq; }
        }

        public double RequestedStopFreq
        {
            set { m_requestedStopFreq = value; }
            get { return m_requestedStopFreq; }
        }

        public int RequestedNBuckets
        {
            set { m_requestedNBuckets = value; }
            get { return m_requestedNBuckets; }
        }

        public int emiUIBuckets
        {
            set { m_emiUIBuckets = value; }
            get { return m_emiUIBuckets; }
        }


        public bool LowNoisePreAmpState
        {
            set { m_LowNoisePA = value; }
            get { return m_LowNoisePA; }
        }

        public PreAmpMode PreAmpModeSetting
        {
            set { m_PreAmpModeSetting = value; }
            get { return m_PreAmpModeSetting; }
        }

        public bool RfPreselPreAmpState
        {
            get { return m_RfPreselPreAmpState; }
            set { m_RfPreselPreAmpState = value; }
        }

        public bool IQPairs
        {
            set { m_IQPairs = value; }
            get { return m_IQPairs; }
        }

        /// <summary>
        /// ApplyLOModePolicy may change this from Stepped to StepStep, so code that reads it after
        /// that call can see a different mode from the one it set.
        /// </summary>
        public LOMode LOMode
        {
            set { m_LOMode = value; }
            get { return m_LOMode; }
        }

        public double ResBw
        {
            set { m_ResBw = value; }
            get { return m_ResBw; }
        }

        public bool StepSweep
        {
            set { m_StepSweep = value; }
            get { return m_StepSweep; }
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made through it alter this segment;
        /// CalcLOYtfPreSweepTime, CalcLOYtfSweepDelay and IsLOStepMode cast its elements to
        /// LODataAcqSegment.
        /// </summary>
        public ArrayList LOSegments
        {
            get { return m_LOSegments; }
        }

        public ArrayList InternalTGSegments
        {
            get { return m_InternalTGSegments; }
        }

        /// <summary>
        /// Elements are cast to PreselectorSegment by the two LO/YTF timing methods, which read
        /// only element 0.
        /// </summary>
        public ArrayList PreselectorSegments
        {
            get { return m_PreselectorSegments; }
        }

        public ArrayList RFPreselectorSegments
        {
            get { return m_RFPreselectorSegments; }
        }

        public double LeadDelaySecs
        {
            get { return m_LeadDelaySecs; }
            set { m_LeadDelaySecs = value; }
        }

        public double IFSettlingDelay
        {
            get { return m_IFSettlingDelay; }
            set { m_IFSettlingDelay = value; }
        }

        public double LagDelaySecs
        {
            get { return m_LagDelaySecs; }
            set { m_LagDelaySecs = value; }
        }

        public double GateLengthSecs
        {
            get { return m_GateLengthSecs; }
            set { m_GateLengthSecs = value; }
        }

        public int SAcqBucketLengthCount
        {
            get { return m_SAcqBucketLengthCount; }
            set { m_SAcqBucketLengthCount = value; }
        }

        /// <summary>
        /// Starts at double.MaxValue from the constructor until assigned.
        /// </summary>
        public double MinFlatnessLoss
        {
            get { return m_MinFlatnessLoss; }
            set { m_MinFlatnessLoss = value; }
        }

        /// <summary>
        /// Starts at double.MinValue from the constructor until assigned.
        /// </summary>
        public double MaxFlatnessLoss
        {
            get { return m_MaxFlatnessLoss; }
            set { m_MaxFlatnessLoss = value; }
        }

        public double FlatnessTempComp
        {
            get { return m_FlatnessTempComp; }
            set { m_FlatnessTempComp = value; }
        }

        public double FlatnessPAAComp
        {
            get { return m_FlatnessPAAComp; }
            set { m_FlatnessPAAComp = value; }
        }

        public double SAcqGateDelaySec
        {
            set { m_SAcqGateDelaySec = value; }
            get { return m_SAcqGateDelaySec; }
        }

        public double SAcqGateDurationSec
        {
            set { m_SAcqGateDurationSec = value; }
            get { return m_SAcqGateDurationSec; }
        }

        public double PostSweepCapture
        {
            set { m_PostSweepCapture = value; }
            get { return m_PostSweepCapture; }
        }

        /// <summary>
        /// Legacy sweep time value used in Gestalt's legacy SA-APP Level sweep sequence
        /// </summary>
        public UInt64 SacqSweepLength
        {
            set { m_SacqSweepLength = value; }
            get { return m_SacqSweepLength; }
        }

        public UInt64 DiscardBucketsAtEndOfSweepCount
        {
            set { m_DiscardBucketsAtEndOfSweepCount = value; }
            get { return m_DiscardBucketsAtEndOfSweepCount; }
        }

        public double CompLeadDelaySecsUngated
        {
            set { m_CompLeadDelaySecsUngated = value; }
            get { return m_CompLeadDelaySecsUngated; }
        }

        public bool InternalTGRFOn
        {
            get { return m_InternalTGRFOn; }
            set { m_InternalTGRFOn = value; }
        }

        public bool InternalTGState
        {
            set { m_InternalTGState = value; }
            get { return m_InternalTGState; }
        }

        public double InternalTGStartAmpl
        {
            set { m_InternalTGStartAmpl = value; }
            get { return m_InternalTGStartAmpl; }
        }

        public double InternalTGStopAmpl
        {
            set { m_InternalTGStopAmpl = value; }
            get { return m_InternalTGStopAmpl; }
        }

        public double InternalTGStartFreq
        {
            set { m_InternalTGStartFreq = value; }
            get { return m_InternalTGStartFreq; }
        }

        public double InternalTGStopFreq
        {
            set { m_InternalTGStopFreq = value; }
            get { return m_InternalTGStopFreq; }
        }

        public SignalInput IFSource
        {
            get { return m_IFSource; }
            set { m_IFSource = value; }
        }

        public bool AutoFEGainEnabled
        {
            set
            {
                m_AutoFEGainEnabled = value;
            }
            get
            {
                return m_AutoFEGainEnabled;
            }
        }

        public double AutoFEGain
        {
            set { m_AutoFEGain = value; }
            get { return m_AutoFEGain; }
        }

        /// <summary>
        /// Derived only from the public BandBreakIndex field; nothing else about the segment is
        /// checked.
        /// </summary>
        public Boolean IsLONullingSegment
        {
            get
            {
                //by sweep sequence creation policy the LO nulling segment will be the first segment with a band break index of 0.
                return (BandBreakIndex == 0);
            }
        }


        public SoftwarePreselectionType SoftwarePreselectionState
        {
            set { m_SoftwarePreselectionState = value; }
            get { return m_SoftwarePreselectionState; }
        }

        public SoftwarePreselectionPolicy.SoftwarePreselectionAlgorithmEnum
            SoftwarePreselectionAlgorithm
        {
            set { m_SoftwarePreselectionAlgorithm = value; }
            get { return m_SoftwarePreselectionAlgorithm; }
        }


        public SoftwarePreselectionPolicy.SoftwarePreselectionBandwidthEnum
            SoftwarePreselectionBandwidth
        {
            set { m_SoftwarePreselectionBandwidth = value; }
            get { return m_SoftwarePreselectionBandwidth; }
        }

        /// <summary>
        /// The flag is only stored here; it is set to false in the constructor and copied as-is by
        /// Clone.
        /// </summary>
        public Boolean BucketRetraceSegment
        {
            set { m_BucketRetraceSegment = value; }
            get { return m_BucketRetraceSegment; }
        }

        /// <summary>
        /// Both multipliers default to 1 from the constructor rather than 0.
        /// </summary>
        public int FirstLOMultiplier
        {
            set { m_firstLOMultiplier = value; }
            get { return m_firstLOMultiplier; }
        }
        public int VDubbyMultiplier
        {
            set { m_vdubbyaMultiplier = value; }
            get { return m_vdubbyaMultiplier; }
        }

        public bool WidebandIFOut
        {
            set { m_widebandIFOut = value; }
            get { return m_widebandIFOut; }
        }
        public int VWInputAttenuatorBand
        {
            set { m_VWInputAttenuatorBand = value; }
            get { return m_VWInputAttenuatorBand; }
        }
        public int VWInputAttenuatorNextBand
        {
            set { m_VWInputAttenuatorNextBand = value; }
            get { return m_VWInputAttenuatorNextBand; }
        }
        public double VWBandStepGain
        {
            set { m_VWBandStepGain = value; }
            get { return m_VWBandStepGain; }
        }
        public VWMultiplierInputAttenData.AttenuationStateData.IFType IFPath
        {
            set { m_IFPath = value; }
            get { return m_IFPath; }
        }
        public ImageShiftFrequency ImageShiftType
        {
            set { m_ImageShiftType = value; }
            get { return m_ImageShiftType; }
        }
        public bool LODitherOn
        {
            set { m_LODitherOn = value; }
            get { return m_LODitherOn; }
        }
        /// <summary>
        /// User sweep types used by the Digital IF and Gestalt HAD Sweep Driver
        /// to manage any software preselection operations
        /// </summary>
        public UserSweepTypeEnum UserSweepType
        {
            get
            {
                // FULLBW is the fallback, returned both for states this switch does not name and
                // for image shift types the inner switch does not name.
                UserSweepTypeEnum retVal = UserSweepTypeEnum.USERSWEEPTYPE_FULLBW;
                switch (m_SoftwarePreselectionState)
                {
                    case SoftwarePreselectionType.none:
                        // Only when there is no software preselection does the image shift type
                        // decide, for example ImageShiftFreqHigh yields
                        // USERSWEEPTYPE_ALTERNATEMIX.
                        switch (m_ImageShiftType)
                        {
                            case ImageShiftFrequency.ImageShiftFreqLow:
                                {
                                    retVal = UserSweepTypeEnum.USERSWEEPTYPE_FULLBW;
                                    break;
                                }
                            case ImageShiftFrequency.ImageShiftFreqHigh:
                                {
                                    retVal = UserSweepTypeEnum.USERSWEEPTYPE_ALTERNATEMIX;
                                    break;
                                }
                            case ImageShiftFrequency.ImageShiftFreqYIG:
                                {
                                    retVal = UserSweepTypeEnum.USERSWEEPTYPE_ALTERNATE32_5;
                                    break;
                                }
                            case ImageShiftFrequency.ImageShiftFreqYig9925:
                                {
                                    retVal = UserSweepTypeEnum.USERSWEEPTYPE_ALTERNATE99_25;
                                    break;
                                }
                        }
                        break;
                    // The accumulation and alternate image shift segments both map to full
                    // bandwidth, whatever the image shift type is.
                    case SoftwarePreselectionType.AccumulationSegment:
                        {
                            retVal = UserSweepTypeEnum.USERSWEEPTYPE_FULLBW;
                            break;
                        }
                    case SoftwarePreselectionType.AlternateImageShiftSegment:
                        {
                            retVal = UserSweepTypeEnum.USERSWEEPTYPE_FULLBW;
                            break;
                        }
                    // The alternate segment states map to the same sweep types that the matching
                    // image shift types give in the none case.
                    case SoftwarePreselectionType.AlternateMixerSegment:
                        {
                            retVal = UserSweepTypeEnum.USERSWEEPTYPE_ALTERNATEMIX;
                            break;
                        }
                    case SoftwarePreselectionType.Alternate3225Segment:
                        {
                            retVal = UserSweepTypeEnum.USERSWEEPTYPE_ALTERNATE32_5;
                            break;
                        }
                    case SoftwarePreselectionType.Alternate99225Segment:
                        {
                            retVal = UserSweepTypeEnum.USERSWEEPTYPE_ALTERNATE99_25;
                            break;

                        }

                }
                return retVal;
            }

        }

        public double AifAttenValue
        {
            get { return m_AifAttenValue; }
            set { m_AifAttenValue = value; }
        }

        /// <summary>
        /// The policy decides whether this segment is software preselected; it is only asked when
        /// LOMode is Stepped, because the &amp;&amp; stops first, so a null policy only throws for
        /// a stepped segment.
        /// </summary>
        public void ApplyLOModePolicy(SigAcq.SoftwarePreselectionConfig policy)
        {

            // Check if in 0 span, LO mode is stepped and if this segment is a SWP segment 
            // Change LO mode to Step-Stepped mode. Source state is in Step mode.
            if ((LOMode == LOMode.Stepped) && (policy.SoftwarePreselectedSegment(this)))
            {
                // All other LO modes, and stepped segments the policy does not preselect, are left
                // unchanged.
                LOMode = LOMode.StepStep;
            }
        }

        /// <summary>
        /// Clone the object for structure sweep preselect segment swapping
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // MemberwiseClone copies every field, so value fields are copied and reference fields
            // such as HWAccListSweep point at the same objects as the source.
            SweepSegmentInfo obj = this.MemberwiseClone() as SweepSegmentInfo;

            // Clone subcollections
            if (m_InternalTGSegments != null)
            {
                obj.m_InternalTGSegments = new ArrayList();
                // ArrayList.Clone is shallow: the new list holds the same element objects, so
                // adding, removing or reordering is independent of the source, but changing a
                // sub-segment object changes it for both.
                obj.m_InternalTGSegments = m_InternalTGSegments.Clone() as System.Collections.ArrayList;
            }

            if (m_InternalTGSegments != null)
            {
                obj.m_LOSegments = new ArrayList();
                obj.m_LOSegments = m_LOSegments.Clone() as System.Collections.ArrayList;
            }

            if (m_PreselectorSegments != null)
            {
                obj.m_PreselectorSegments = new ArrayList();
                // After these steps the copy's preselector lists can be reordered or replaced for
                // preselect segment swapping without touching the source's lists.
                obj.m_PreselectorSegments = m_PreselectorSegments.Clone() as System.Collections.ArrayList;
            }
            if (m_RFPreselectorSegments != null)
            {
                obj.m_RFPreselectorSegments = new ArrayList();
                obj.m_RFPreselectorSegments = m_RFPreselectorSegments.Clone() as System.Collections.ArrayList;
            }

            return obj;
        }

        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString()
        {
            // Writes one " Name value" line per property, each ended by \r\n; several members,
            // including MaxFlatnessLoss, FlatnessPAAComp and the sub-segment lists, are not
            // printed.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(" BandBreakIndex {0} \r\n", BandBreakIndex.ToString());
            sb.AppendFormat(" StartFreq {0} \r\n", StartFreq.ToString());
            sb.AppendFormat(" StopFreq {0} \r\n", StopFreq.ToString());
            sb.AppendFormat(" SweepTime {0} \r\n", SweepTime.ToString());
            sb.AppendFormat(" NBuckets {0} \r\n", NBuckets.ToString());
            sb.AppendFormat(" CompLeadDelaySecsUngated {0} \r\n", CompLeadDelaySecsUngated.ToString());
            sb.AppendFormat(" FirstBucketOdd {0} \r\n", FirstBucketOdd.ToString());
            sb.AppendFormat(" FlatnessTempComp {0} \r\n", FlatnessTempComp.ToString());
            sb.AppendFormat(" GateLengthSecs {0} \r\n", GateLengthSecs.ToString());
            sb.AppendFormat(" IFSettlingDelay {0} \r\n", IFSettlingDelay.ToString());
            sb.AppendFormat(" Index {0} \r\n", Index.ToString());
            sb.AppendFormat(" LagDelaySecs {0} \r\n", LagDelaySecs.ToString());
            sb.AppendFormat(" LeadDelaySecs {0} \r\n", LeadDelaySecs.ToString());
            // Enum properties are passed directly, so AppendFormat prints their member names.
            sb.AppendFormat(" LOMode {0} \r\n", LOMode);
            sb.AppendFormat(" MinFlatnessLoss {0} \r\n", MinFlatnessLoss.ToString());
            sb.AppendFormat(" MixFreqBandRoute {0} \r\n", MixFreqBandRoute);
            sb.AppendFormat(" PostSweepCapture {0} \r\n", PostSweepCapture.ToString());
            sb.AppendFormat(" PreAmpModeSetting {0} \r\n", PreAmpModeSetting);
            sb.AppendFormat(" ResBw {0} \r\n", ResBw.ToString());
            sb.AppendFormat(" SAcqBucketLengthCount {0} \r\n", SAcqBucketLengthCount.ToString());
            sb.AppendFormat(" SAcqGateDelaySec {0} \r\n", SAcqGateDelaySec.ToString());
            sb.AppendFormat(" SAcqGateDurationSec {0} \r\n", SAcqGateDurationSec.ToString());
            sb.AppendFormat(" SacqSweepLength {0} \r\n", SacqSweepLength.ToString());
            sb.AppendFormat(" DiscardBucketsAtEndOfSweepCount {0} \r\n", DiscardBucketsAtEndOfSweepCount.ToString());
            sb.AppendFormat(" SegmentCount {0} \r\n", SegmentCount.ToString());
            sb.AppendFormat(" StepSweep {0} \r\n", StepSweep.ToString());
            // The "f" enum format prints the name, or a comma-separated list of flag names when
            // the value is a combination.
            sb.AppendFormat(" IFPath {0:f} \r\n", IFPath);
            sb.AppendFormat(" IQPairs {0} \r\n", IQPairs.ToString());
            sb.AppendFormat(" InternalTGState {0} \r\n", InternalTGState);
            sb.AppendFormat(" InternalTGStartAmpl {0} \r\n", InternalTGStartAmpl.ToString());
            sb.AppendFormat(" InternalTGStopAmpl {0} \r\n", InternalTGStopAmpl.ToString());
            sb.AppendFormat(" InternalTGStartFreq {0} \r\n", InternalTGStartFreq.ToString());
            sb.AppendFormat(" InternalTGStopFreq {0} \r\n", InternalTGStopFreq.ToString());
            sb.AppendFormat(" AutoFEGain {0} \r\n", AutoFEGain.ToString());
            sb.AppendFormat(" AutoFEGainEnabled {0} \r\n", AutoFEGainEnabled.ToString());
            sb.AppendFormat(" SoftwarePreselect {0} \r\n", SoftwarePreselectionState.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// Returns the longer of the first LO sub-segment's pre-sweep time and the first
        /// preselector sub-segment's pre-sweep time, counting the preselector only when it is
        /// active; CalcLOYtfSweepDelay makes up the difference.
        /// </summary>
        public double CalcLOYtfPreSweepTime()
        {
            double yrfPreSweepTime = 0.0;
            // Indexing element 0 throws when LOSegments is empty, and the cast throws when that
            // element is not an LODataAcqSegment.
            LODataAcqSegment firstLoSegment = (LODataAcqSegment)LOSegments[0];
            if (this.PreselectorSegments.Count > 0)
            {
                PreselectorSegment preselectSegment =
                    (PreselectorSegment)this.PreselectorSegments[0];
                if (!preselectSegment.PreselectorActive)
                {
                    // An inactive preselector does not stretch the pre-sweep, so the LO's own time
                    // is used.
                    yrfPreSweepTime = firstLoSegment.PreSweepTime;
                }
                else
                {
                    // For example LO 2e-3 s against preselector 5e-3 s gives 5e-3 s; when the two
                    // times are equal the else branch returns that same value.
                    if (firstLoSegment.PreSweepTime > preselectSegment.PreSweepTime)
                    {
                        yrfPreSweepTime = firstLoSegment.PreSweepTime;
                    }
                    else
                    {
                        yrfPreSweepTime = preselectSegment.PreSweepTime;
                    }
                }
            }
            else
            {
                // With no preselector sub-segments the LO pre-sweep time is the answer.
                yrfPreSweepTime = firstLoSegment.PreSweepTime;
            }
            return yrfPreSweepTime;
        }
        /// <summary>
        /// Returns how long the LO start must be delayed so that it lines up with a longer active
        /// preselector pre-sweep; it is 0 in every case where CalcLOYtfPreSweepTime picks the LO's
        /// own time.
        /// </summary>
        public double CalcLOYtfSweepDelay()
        {
            double yrfSweepDelay = 0.0;
            // Same precondition as CalcLOYtfPreSweepTime: LOSegments must hold at least one
            // LODataAcqSegment.
            LODataAcqSegment firstLoSegment = (LODataAcqSegment)LOSegments[0];
            if (this.PreselectorSegments.Count > 0)
            {
                PreselectorSegment preselectSegment =
                    (PreselectorSegment)this.PreselectorSegments[0];
                if (!preselectSegment.PreselectorActive)
                {
                    // An inactive preselector imposes no delay.
                    yrfSweepDelay = 0.0;
                }
                else
                {
                    if (firstLoSegment.PreSweepTime > preselectSegment.PreSweepTime)
                    {
                        yrfSweepDelay = 0.0;
                    }
                    else
                    {
                        // Using the earlier example, 5e-3 s minus 2e-3 s gives a 3e-3 s delay, so
                        // the LO pre-sweep of 2e-3 s ends with the preselector's 5e-3 s; equal
                        // times give 0.
                        yrfSweepDelay = preselectSegment.PreSweepTime - firstLoSegment.PreSweepTime;

                    }
                }
            }
            else
            {
                yrfSweepDelay = 0.0;
            }
            return yrfSweepDelay;
        }

        /// <summary>
        /// Checks if the current segment is a LO stepped sweepsegment
        /// </summary>
        public bool IsLOStepMode()
        {
            //go through all segments for a match
            for (int i = 0; i < this.LOSegments.Count; ++i)
            {
                // Each element is cast, so a list entry of any other type throws
                // InvalidCastException.
                LODataAcqSegment loSegment = (LODataAcqSegment)this.LOSegments[i];
                // Compares for exact equality with Stepped, so one stepped LO sub-segment is
                // enough to make the whole segment count as stepped.
                if (HADS.LOSweepMode.Stepped == loSegment.SweepMode)
                {
                    return true;
                }
            }

            // An empty LOSegments list also gives false.
            return false;
        }

        //the actual sweep segment found at the center frequency should not have a small overscan value
        public static SweepSegmentInfo GetSegmentAtFrequency(IEnumerable<SweepSegmentInfo> sweepSegments,
            double frequency)
        {
            // Picks the segment whose nearer edge is farthest from the frequency, meaning the
            // segment the frequency sits deepest inside, which keeps small edge overscans from
            // winning.
            SweepSegmentInfo retval = null;
            // Starting at negative infinity lets a segment win even when the frequency lies
            // outside every segment; then the one with the least negative margin, the nearest
            // edge, is returned.
            double currentBestBandwidth = double.NegativeInfinity;
            foreach (SweepSegmentInfo iteratedSegment in sweepSegments)
            {
                // Null entries are skipped, so the result is null only when the sequence is empty
                // or holds only nulls.
                if (iteratedSegment != null)
                {
                    // Margin is the distance to the closer edge: for a segment from 1 to 3 GHz and
                    // frequency 2.8 GHz it is min(1.8, 0.2) = 0.2 GHz, and for 2.5 to 6 GHz it is
                    // min(0.3, 3.2) = 0.3 GHz, so the second segment wins.
                    double iteratedBandwidth = Math.Min(frequency
                        - iteratedSegment.StartFreq,
                        iteratedSegment.StopFreq
                        - frequency);
                    // The comparison is strict, so when two segments have equal margins the
                    // earlier one in the sequence is kept.
                    if (iteratedBandwidth > currentBestBandwidth)
                    {
                        retval = iteratedSegment;
                        currentBestBandwidth = iteratedBandwidth;
                    }
                }
            }
            // The segment comes back as the same instance found in the input sequence, not as a
            // clone.
            return retval;
        }
    }
}
