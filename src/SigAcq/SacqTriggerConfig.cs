/*
 * Holds the trigger, sync, routing and capture settings for a signal acquisition as a bag of
 * settable properties. The constructor supplies the defaults, and copyFrom copies one
 * configuration into another. It also tracks three trigger states (waiting to arm, wait for
 * trigger, triggered) and reports their changes through delegate callbacks. A state whose lock is
 * set is ignored entirely. When DelayTriggerEvents is set, wait-for-trigger and triggered
 * callbacks are recorded as pending instead of fired, and SignalDelayedTriggerEvents fires them
 * later.
 */
using System;
using System.ComponentModel;

using Agilent.Physics;
using Agilent.SAPhysics.FrequencyMaskTrigger;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    #region Delegate passthroughs
        /// <summary>
        /// Callback signature used by SignalWaitForTriggerState and SignalDelayedTriggerEvents; the
        /// event args carry the wait-for-trigger state being reported, which can be true or false.
        /// </summary>
        public delegate void FireWaitForTriggerDelegate(SacqTriggerConfig trigConfig, WaitForTriggerEventArgs eventArgs); // replacement for childsweepobject delegate
        /// <summary>
        /// Callback signature used for the triggered state; it is only raised on a change to true,
        /// and the event args carry no data.
        /// </summary>
        public delegate void FireTriggerDelegate(SacqTriggerConfig trigConfig, EventArgs eventArgs); // replacement for childsweepobject delegate

    #endregion

    /// <summary>
    /// ExpandableObjectConverter lets a property grid show this object's public properties as an
    /// expandable node rather than a single text value.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
	public class SacqTriggerConfig
    {
        #region Public Subsystem Enums
        /// <summary>
        /// Selected through TrigData; a new configuration starts at LogMag.
        /// </summary>
        public enum TrigDataType
            {
            ADC,
            LogMag,
            Phase,
            Freq,
            Video
            }

        /// <summary>
        /// Selected through IntSweepSource; a new configuration starts at T2IntSweep.
        /// </summary>
        public enum IntSweepSourceSelect
            {
            T2IntSweep,
            ExtSync,
            IntSync
            }

        /// <summary>
        /// Selected through TriggerControlRoute; a new configuration starts at ToronadoTrigger.
        /// </summary>
        public enum TriggerControlRouteType
            {
            ToronadoTrigger,
            ToronadoTriggerNoSync,
            ToFeldsparRxTrig,
            FeldsparReceiver,
            ToCardCageTrigger1,
            AuxWBDIF,
            ExternalWBDIF, // tactic card trigger loopback
            None
            }

        /// <summary>
        /// The constructor never assigns SyncScope, so a new configuration holds the zero value of
        /// this enum, which is Local, the first member.
        /// </summary>
        public enum SyncScopeType
            {
            Local, // this instrument acts independently for sync purposes
            LocalMultiChannel, // this instrument acts independently for sync purposes, but there are multiple channels that must be sync together
            Instrument, // this instrument and attached slaves must sync together
            Global  // this instrument (and attached slaves) are synced with any other part of the system they happen to be sync-connected with as well--e.g., the fringe external mixer spectrometer in the M98
            }

        /// <summary>
        /// The integer value of each member indexes m_TriggerStateLocks, so the member order
        /// decides which lock slot a state uses: WaitingToArmTrigger is 0, WaitForTrigger is 1 and
        /// Triggered is 2. The lock array has four slots, so any new member must stay below index
        /// 4.
        /// </summary>
        public enum TriggerStateType
            {
            WaitingToArmTrigger,
            WaitForTrigger,
            Triggered // AKA ArmTrigger
            }

        #endregion
        /// <summary>
        /// Fields not assigned here keep their C# defaults: zero for the numeric fields (for
        /// example BucketLength, the level compensations, UserCenterFrequency, AmplitudeScale and
        /// InputImpedance), false for the booleans, the first member for the enums, and null for
        /// FrequencyMaskTriggerSpecification.
        /// </summary>
        public SacqTriggerConfig()
        {
            // Freerun is also what FeldsparMarkType reports while its own field still holds
            // DisplayLine.
            triggerType = TriggerSource.Freerun;
            triggerSlopeInvert = false;
            triggerLevel = 0.5;
            userTriggerLevel = 0.5;

            // AutoTrigger starts at 1, while the holdoff and the frame timing values below start
            // at 0.
            autoTrigger = 1;
            triggerHoldoff = 0;

            m_SwpFramePeriod = 0;
            m_SwpFrameTrigOffset = 0;
            
            m_FrameGlitchMaskHigh = 0;
            m_FrameGlitchMaskLow = 0;

            videoScale = 1;
            videoOffset = 0;

            m_SwpFrameSyncMode = PeriodTrigSyncSource.FreeRun;
            m_ForceFrameTrigSync = false;
            m_SwpTrigDataType = TrigDataType.LogMag;
            useSettled = true;
            vbwActive = false;
            m_ContinuousCapture = false;
            m_IsFirstAcquisition = true;
            m_StripChartMode = false;
            m_ClickMode = false;
            m_rfpreselStepMode = false;
            m_TGState = false;
            m_CalSourceTGState = false;
            m_StripChartUISweepTime = 0;

            m_TriggerDelaySec = 0.0;

            m_RelativeWBBurstTrigger = false;
            // The peak hold time starts at 100e-3, that is 0.1.
            m_RelativeWBBurstTriggerPeakHoldTime = 100e-3;
            m_TriggerControlRoute = TriggerControlRouteType.ToronadoTrigger;
            // Both stored states start false, and so does m_WaitingToArmTriggerState by default.
            // The first Signal call with true, made while a callback is set, therefore counts as a
            // change and fires.
            m_WaitForTriggerState = false;
            m_TriggeredState = false;

            m_CurrentCardCageTrigger = SharedCardCageTrigger.None;

            m_TriggerLatencyAdjust = 0.0;
            m_TriggerFilterDelayAdjust = 0;

            m_TvTrigLine = 0.0;
            m_TvTrigSource = TVTriggerSource.NTSC;
            m_TvTrigStandard = TVTriggerStandard.RGB;
            m_TvTrigField = TVTriggerField.All;

            m_RxDrivesIntSwp = false;
            m_WaitForLOSettled = true;

            m_SyncConfig = SyncConfig.LostOfWorld;
            m_RxExtTrigSel = ReceiverExternalTrigger.None;
            m_IntSweepSourceSelect = IntSweepSourceSelect.T2IntSweep;


            m_PredictedTriggerDelay = 0;
            m_ApplyPredictedTriggerDelay = false;
            m_ApplyReceiverOnly = false;

            // One flag per TriggerStateType value, all starting false (unlocked).
            m_TriggerStateLocks = new bool[4];

            m_PairedSync = false;

            // Each new configuration gets its own pair of mark objects, both with source
            // Immediate. HasStreamingMark(TriggerSource.Immediate) is therefore true for a fresh
            // instance.
            m_StreamingMark1Setup = new StreamingMarkSetup();
            m_StreamingMark2Setup = new StreamingMarkSetup();
            // DisplayLine acts as the "follow TriggerType" value that the FeldsparMarkType getter
            // checks for.
            m_FeldsparMarkType = TriggerSource.DisplayLine;

            m_SegmentedCapture = false;
            m_SegmentTrigger = TriggerSource.Immediate;
            // Segment triggering defaults to a level of -40 on a negative slope with an Immediate
            // source, and segmented capture off.
            m_SegmentTriggerLevel = -40;
            m_SegmentTriggerSlope = TriggerSlope.Negative;

        }
        #region Trigger members

        /// <summary>
        /// When true, the wait-for-trigger and triggered Signal methods set the pending flags below
        /// instead of calling their delegates.
        /// </summary>
        private bool m_DelayTriggerEvents;
        /// <summary>
        /// Pending flags for deferred callbacks. A Signal method sets a flag when it defers a
        /// callback, and clears it only when it fires that callback immediately.
        /// SignalDelayedTriggerEvents reads the flags but does not reset them.
        /// </summary>
        private bool m_DelayFireTriggeredState;
        private bool m_DelayFireWaitForTriggerState;
        private TriggerSource  triggerType;
        private bool triggerSlopeInvert;
        private double triggerLevel;
        private double userTriggerLevel;
        private double autoTrigger;
        private double triggerHoldoff;
        private double m_SwpFramePeriod;
        private double m_SwpFrameTrigOffset;
        private double m_FrameGlitchMaskHigh;
        private double m_FrameGlitchMaskLow;
        private double videoScale;
        private double videoOffset;
        private PeriodTrigSyncSource m_SwpFrameSyncMode;
        private bool m_ForceFrameTrigSync;
        private TrigDataType m_SwpTrigDataType;
        private bool useSettled;
        private bool vbwActive;
        /// <summary>
        /// Separate from the frame glitch masks; the constructor leaves these at zero.
        /// </summary>
        private double glitchMaskHigh;
        private double glitchMaskLow;
        private SourceTriggerSource tGTriggerType;
        private uint m_BucketLength;
        private double m_PredictedTriggerDelay;
        private bool m_ApplyPredictedTriggerDelay;
        private bool m_ApplyReceiverOnly;

        private TriggerModeEnum m_TriggerMode;
        private ReceiverExternalTrigger m_RxExtTrigSel;
        private double m_ReceiverALevelComp;
        private double m_ReceiverBLevelComp;
        private double m_Input1LevelComp;
        private double m_Input2LevelComp;

        private bool m_EnableAuxTriggerDelay ;
            

        private bool m_RxDrivesIntSwp;
        private bool m_InternalFreeRun;

        private bool m_IsFirstAcquisition;
        private bool m_ContinuousCapture;
        private bool m_StripChartMode;
        private bool m_ClickMode;
        private bool m_rfpreselStepMode;
        private bool m_TGState;
        private bool m_CalSourceTGState;
        private double m_StripChartUISweepTime;
        /// <summary>
        /// A null delegate disables the matching Signal method completely: with no callback, that
        /// method neither fires nor updates its stored state.
        /// </summary>
        private FireWaitForTriggerDelegate fireWaitForTriggerMethod;
        private FireTriggerDelegate fireTriggerMethod;
        private FireWaitingToArmTriggerDelegate fireWaitingToArmTriggerMethod;
        /// <summary>
        /// The last state each Signal method accepted; a new value equal to the stored one is
        /// dropped, so repeated identical signals fire only once.
        /// </summary>
        private bool m_WaitForTriggerState;
        private bool m_TriggeredState;
        private bool m_WaitingToArmTriggerState;
        private double m_TriggerDelaySec;
        private double m_TriggerLatencyAdjust;
        private int m_TriggerFilterDelayAdjust;
        private bool m_RelativeWBBurstTrigger;
        private double m_RelativeWBBurstTriggerPeakHoldTime;
        private double m_TvTrigLine;
        private TVTriggerField m_TvTrigField;
        private TVTriggerSource m_TvTrigSource;
        private TVTriggerStandard m_TvTrigStandard;
        private TriggerControlRouteType m_TriggerControlRoute;
        private SharedCardCageTrigger m_CurrentCardCageTrigger;
        private bool m_WaitForLOSettled;
        private SyncScopeType m_SyncScope;
        private bool m_ForceTriggerArm;
        private SyncConfig m_SyncConfig;
        private IntSweepSourceSelect m_IntSweepSourceSelect;
        private bool m_PairedSync;
        private FrequencyMaskTriggerSetup m_FrequencyMaskTriggerSpecification;

        private double m_UserCenterFrequency;
        private double m_UserAmplitudeOffset;
        private double m_AmplitudeScale;
        private double m_InputImpedance;
        private bool m_LinearMode;

        private TriggerTimeQualificationCriteria m_TimeQualifyCriterion;
        private double m_TimeQualifyDuration1;
        private double m_TimeQualifyDuration2;

        #region ExtAmpCorBurstTriggerAdjust
        /// <summary>
        /// Plain auto-property, zero by default, carried across by copyFrom.
        /// </summary>
        public double ExtAmpCorBurstTriggerAdjust { get; set; }
        #endregion

        private StreamingMarkSetup m_StreamingMark1Setup;
        private StreamingMarkSetup m_StreamingMark2Setup;
        private TriggerSource m_FeldsparMarkType;

        private bool m_SegmentedCapture;
        private TriggerSource m_SegmentTrigger;
        private TriggerSlope m_SegmentTriggerSlope;
        private double m_SegmentTriggerLevel;

        /// <summary>
        /// Indexed by (int)TriggerStateType; a true entry makes the matching Signal method return
        /// immediately.
        /// </summary>
        private bool[] m_TriggerStateLocks;
        #endregion

        #region Segmented Capture

        public bool SegmentedCapture
            {
            get { return m_SegmentedCapture; }
            set { m_SegmentedCapture = value; }
            }

        public TriggerSource SegmentTrigger
            {
            get { return m_SegmentTrigger; }
            set { m_SegmentTrigger = value; }
            }

        public TriggerSlope SegmentTriggerSlope
            {
            get { return m_SegmentTriggerSlope; }
            set { m_SegmentTriggerSlope = value; }
            }

        public double SegmentTriggerLevel
            {
            get { return m_SegmentTriggerLevel; }
            set { m_SegmentTriggerLevel = value; }
            }

        #endregion

        #region Streaming trigger members

        /// <summary>
        /// Source, slope and level for one streaming mark; the constructor sets Immediate, Positive
        /// and 0.
        /// </summary>
        public class StreamingMarkSetup
            {
            public StreamingMarkSetup()
                {
                Source = TriggerSource.Immediate;
                Slope = TriggerSlope.Positive;
                Level = 0;
                }
            public TriggerSource Source { get; set; }
            public TriggerSlope Slope { get; set; }
            public double Level  { get; set; }
            }

        /// <summary>
        /// The getter returns the stored instance itself, so changing its members changes this
        /// configuration. Setting null makes HasStreamingMark skip this mark.
        /// </summary>
        public StreamingMarkSetup StreamingMark1Setup
            {
            get { return m_StreamingMark1Setup; }
            set { m_StreamingMark1Setup = value; }
            }
        public StreamingMarkSetup StreamingMark2Setup
            {
            get { return m_StreamingMark2Setup; }
            set { m_StreamingMark2Setup = value; }
            }

        //This OverRides the basic trigger setup, because we don't think we'll ever use a Feldspar trigger as a basic trigger (but we might
        //want to use it as a streaming mark.)
        public TriggerSource FeldsparMarkType
            {
            // DisplayLine in the field means "not set separately": the getter then returns
            // TriggerType. For example, with the defaults (field DisplayLine, TriggerType Freerun)
            // the result is Freerun. Any other stored value is returned as is.
            get
                {
                if (m_FeldsparMarkType == TriggerSource.DisplayLine)
                    return TriggerType;
                return m_FeldsparMarkType;
                }
            set { m_FeldsparMarkType = value; }
            }

        #endregion
        #region Public Properties

        /// <summary>
        /// Also the value FeldsparMarkType falls back to.
        /// </summary>
        public TriggerSource TriggerType
        {
            get { return triggerType; }
            set { triggerType = value; }
        }

        public bool TriggerSlopeInvert
        {
            get { return triggerSlopeInvert; }
            set { triggerSlopeInvert = value; }
        }

        /// <summary>
        /// TriggerLevel and UserTriggerLevel are independent fields, both starting at 0.5; setting
        /// one does not change the other.
        /// </summary>
        public double TriggerLevel
        {
            get { return triggerLevel; }
            set {   triggerLevel = value; }
        }

        public double UserTriggerLevel
        {
            get { return userTriggerLevel; }
            set {    userTriggerLevel = value; }
        }

        /// <summary>
        /// Stored as a double; starts at 1.
        /// </summary>
        public double AutoTrigger
        {
            get { return autoTrigger; }
            set { autoTrigger = value; }
        }

        public double TriggerHoldoff
        {
            get { return triggerHoldoff; }
            set { triggerHoldoff = value; }
        }

        public double FramePeriod
        {
            get { return m_SwpFramePeriod; }
            set { m_SwpFramePeriod = value; }
        }

        public PeriodTrigSyncSource FrameSyncMode
        {
            get { return m_SwpFrameSyncMode; }
            set { m_SwpFrameSyncMode = value; }
        }

        public bool ForceFrameTrigSync
        {
            get { return m_ForceFrameTrigSync; }
            set { m_ForceFrameTrigSync = value; }
        }

        public double FrameTrigOffset
        {
            get { return m_SwpFrameTrigOffset; }
            set { m_SwpFrameTrigOffset = value; }
        }

        public double FrameGlitchMaskHigh
        {
            get { return m_FrameGlitchMaskHigh; }
            set { m_FrameGlitchMaskHigh = value; }
        }

        public double FrameGlitchMaskLow
        {
            get { return m_FrameGlitchMaskLow; }
            set { m_FrameGlitchMaskLow = value; }
        }

        public bool UseSettled
        {
            get { return useSettled; }
            set { useSettled = value; }
        }

        public TrigDataType TrigData
        {
            get { return m_SwpTrigDataType; }
            set { m_SwpTrigDataType = value; }
        }

        public bool VbwActive
        {
            get { return vbwActive; }
            set { vbwActive = value; }
        }

        public double VideoScale
        {
            get { return videoScale; }
            set { videoScale = value; }
        }

        public double VideoOffset
        {
            get { return videoOffset; }
            set { videoOffset = value; }
        }

        /// <summary>
        /// Independent of FrameGlitchMaskHigh and FrameGlitchMaskLow; each pair has its own storage
        /// and is copied separately.
        /// </summary>
        public double GlitchMaskHigh
        {
            get { return glitchMaskHigh; }
            set { glitchMaskHigh = value; }
        }

        public double GlitchMaskLow
        {
            get { return glitchMaskLow; }
            set { glitchMaskLow = value; }
        }

        public SourceTriggerSource TGTriggerType
        {
            get { return tGTriggerType; }
            set { tGTriggerType = value; }
        }

        public uint BucketLength
        {
            get { return m_BucketLength; }
            set { m_BucketLength = value; }
        }




        public TriggerModeEnum TriggerMode
            {
            get { return m_TriggerMode; }
            set { m_TriggerMode = value; }
            }
        
        public ReceiverExternalTrigger RxExtTrigSelect
            {
            get { return m_RxExtTrigSel; }
            set { m_RxExtTrigSel = value; }
            }


        public double ReceiverALevelCompensation
            {
            get { return m_ReceiverALevelComp; }
            set { m_ReceiverALevelComp = value; }
            }

        public double ReceiverBLevelCompensation
            {
            get { return m_ReceiverBLevelComp; }
            set { m_ReceiverBLevelComp = value; }
            }

        public double Input1LevelCompensation
            {
            get { return m_Input1LevelComp; }
            set { m_Input1LevelComp = value; }
            }

        public double Input2LevelCompensation
            {
            get { return m_Input2LevelComp; }
            set { m_Input2LevelComp = value; }
            }

        /// <summary>
        /// Defaults to Local because the constructor leaves it at the enum's zero value.
        /// </summary>
        public SyncScopeType SyncScope
            {
            get { return m_SyncScope; }
            set { m_SyncScope = value; }
            }

        /// <summary>
        /// A plain store with no side effects; nothing in this class reads the value except
        /// copyFrom.
        /// </summary>
        public bool ForceTriggerArm
            {
            get { return m_ForceTriggerArm; }
            set 
                { 
                m_ForceTriggerArm = value; 
                }
            }

        public bool InternalFreeRun
            {
            get { return m_InternalFreeRun; }
            set { m_InternalFreeRun = value; }
            }

        public bool EnableAuxTriggerDelay
            {
            get { return m_EnableAuxTriggerDelay; }
            set { m_EnableAuxTriggerDelay = value; }
            }


        public double TriggerDelaySec
            {
            get { return m_TriggerDelaySec; }
            set { m_TriggerDelaySec = value; }
            }

        public double TriggerLatencyAdjust
            {
            get { return m_TriggerLatencyAdjust; }
            set
                {
                    m_TriggerLatencyAdjust = value; 
                }
            }

        public int TriggerFilterDelayAdjust
            {
            get { return m_TriggerFilterDelayAdjust; }
            set
                {
                m_TriggerFilterDelayAdjust = value;
                    
                }
            }


        public double PredictedTriggerDelay
            {
            get { return m_PredictedTriggerDelay; }
            set { m_PredictedTriggerDelay = value; }
            }

        public bool ApplyPredictedTriggerDelay
            {
            get { return m_ApplyPredictedTriggerDelay; }
            set { m_ApplyPredictedTriggerDelay = value; }
            }

        public bool ApplyReceiverOnly
            {
            get { return m_ApplyReceiverOnly; }
            set { m_ApplyReceiverOnly = value; }
            }

        /// <summary>
        /// These three callbacks are what the Signal methods invoke. copyFrom copies the delegate
        /// references, so after a copy both configurations call the same targets.
        /// </summary>
        public FireWaitForTriggerDelegate FireWaitForTriggerMethod
            {
            get { return fireWaitForTriggerMethod; }
            set { fireWaitForTriggerMethod = value; }
            }

        public FireTriggerDelegate FireTriggerMethod
            {
            get { return fireTriggerMethod; }
            set { fireTriggerMethod = value; }
            }

        public FireWaitingToArmTriggerDelegate FireWaitingToArmTriggerMethod
            {
            get { return fireWaitingToArmTriggerMethod; }
            set { fireWaitingToArmTriggerMethod = value; }
            }


        public bool ContinuousCapture
            {
            get { return m_ContinuousCapture; }
            set { m_ContinuousCapture = value; }
            }

        /// <summary>
        /// Starts true in a new configuration, and copyFrom overwrites it with the source's value.
        /// </summary>
        public bool IsFirstAcquisition
            {
            get { return m_IsFirstAcquisition; }
            set { m_IsFirstAcquisition = value; }
            }

        public bool StripChartMode
            {
            get { return m_StripChartMode; }
            set { m_StripChartMode = value; }
            }

        public bool ClickMode
            {
            get { return m_ClickMode; }
            set { m_ClickMode = value; }
            }

        public double StripChartUISweepTime
            {
            get { return m_StripChartUISweepTime; }
            set { m_StripChartUISweepTime = value; }
            }


        public bool RFPreselStepMode
            {
            get { return m_rfpreselStepMode; }
            set { m_rfpreselStepMode = value; }
            }

        public bool TGState
            {
            get { return m_TGState; }
            set { m_TGState = value; }
            }

        public bool CalSourceTGState
            {
            get { return m_CalSourceTGState; }
            set { m_CalSourceTGState = value; }
            }

        public bool RelativeWBBurstTrigger
            {
            get
                {
                return m_RelativeWBBurstTrigger;
                }
            set
                {
                m_RelativeWBBurstTrigger = value;
                }
            }

        public double RelativeWBBurstTriggerPeakHoldTime
            {
            get
                {
                return m_RelativeWBBurstTriggerPeakHoldTime;
                }
            set
                {
                m_RelativeWBBurstTriggerPeakHoldTime = value;
                }
            }

        public double TvTrigLine
            {
            get { return m_TvTrigLine; }
            set { m_TvTrigLine = value; }
            }

        public TVTriggerSource TvTrigSource
            {
            get { return m_TvTrigSource; }
            set { m_TvTrigSource = value; }
            }

        public TVTriggerStandard TvTrigStandard
            {
            get { return m_TvTrigStandard; }
            set { m_TvTrigStandard = value; }
            }

        public TVTriggerField TvTrigField
            {
            get { return m_TvTrigField; }
            set { m_TvTrigField = value; }
            }

        public TriggerControlRouteType TriggerControlRoute
            {
            get { return m_TriggerControlRoute; }
            set { m_TriggerControlRoute = value; }
            }

        public SharedCardCageTrigger CurrentCardCageTrigger
            {
            get { return m_CurrentCardCageTrigger; }
            set { m_CurrentCardCageTrigger = value; }
            }

        public bool RxDrivesIntSwp
            {
            get { return m_RxDrivesIntSwp; }
            set { m_RxDrivesIntSwp = value; }
            }

        public bool WaitForLOSettled
            {
            get { return m_WaitForLOSettled; }
            set { m_WaitForLOSettled = value; }
            }

        /// <summary>
        /// Turning this off does not fire anything already pending. SignalDelayedTriggerEvents
        /// fires pending callbacks only while this is true, so they must be flushed before it is
        /// cleared.
        /// </summary>
        public bool DelayTriggerEvents
            {
            get { return m_DelayTriggerEvents; }
            set { m_DelayTriggerEvents = value; }
            }

        public SyncConfig CurrentSyncRoute
            {
            get { return m_SyncConfig; }
            set { m_SyncConfig = value; }
            }

        public IntSweepSourceSelect IntSweepSource
            {
            get { return m_IntSweepSourceSelect; }
            set { m_IntSweepSourceSelect = value; }
            }

        /// <summary>
        /// This is used to configure the efficient frequency mask trigger (EFMT).  There is some internal
        /// processing that takes place to convert the data in these tables and object to a form useable
        /// by the main measurement thread.  For that reason, when the frequency mask is modified, 
        /// this is the only way to tell the measurement that something is different, by using 
        /// the copyFrom function.  This property can be NULL indicating that the features associated 
        /// with the frequency mask trigger is not needed.
        /// </summary>
        public FrequencyMaskTriggerSetup FrequencyMaskTriggerSpecification
            {
            // Starts null, because the constructor does not assign it.
            get { return m_FrequencyMaskTriggerSpecification; }
            set { m_FrequencyMaskTriggerSpecification = value; }
            }

        public double UserCenterFrequency
            {
            get { return m_UserCenterFrequency; }
            set { m_UserCenterFrequency = value; }
            }

        public double UserAmplitudeOffset
            {
            get { return m_UserAmplitudeOffset; }
            set
            {   m_UserAmplitudeOffset = value; }
            }

        public double AmplitudeScale
            {
            get { return m_AmplitudeScale; }
            set
            {
                m_AmplitudeScale = value;
                }
            }

        public double InputImpedance
            {
            get { return m_InputImpedance; }
            set { m_InputImpedance = value; }
            }

        /// <summary>
        /// When LinearMode is true, the linear equivalents of UserAmplitudeOffset and AmplitudeScale
        /// (UserAmplitudeRatio and RatioScale) is used for the display.  The actual values of 
        /// UserAmplitudeOffset and AmplitudeScale are rarely used, however, when aquiring the trigger
        /// delay for loss of world modes.
        /// </summary>
        public bool LinearMode
            {
            // A plain store: setting it converts neither UserAmplitudeOffset nor AmplitudeScale.
            get { return m_LinearMode; }
            set { m_LinearMode = value;  }
            }

        public TriggerTimeQualificationCriteria TimeQualifyCriterion
        {
            get { return m_TimeQualifyCriterion; }
            set { m_TimeQualifyCriterion = value; }
        }
        public double TimeQualifyDuration1
        {
            get { return m_TimeQualifyDuration1; }
            set { m_TimeQualifyDuration1 = value; }
        }
        public double TimeQualifyDuration2
        {
            get { return m_TimeQualifyDuration2; }
            set { m_TimeQualifyDuration2 = value; }
        }

        public bool PairedSync
            {
            get { return m_PairedSync; }
            set { m_PairedSync = value; }
            }

        #endregion


        /// <summary>
        /// Does nothing unless DelayTriggerEvents is true. The wait-for-trigger callback receives
        /// the stored state, which the deferring Signal call already updated. For example,
        /// deferring SignalWaitForTriggerState(true) followed by this call fires with true. The
        /// pending flags are not reset here, so each further call repeats the callbacks until an
        /// immediate fire clears the flags.
        /// </summary>
        public virtual void SignalDelayedTriggerEvents()
            {
            if (m_DelayTriggerEvents)
                {
                if (fireWaitForTriggerMethod != null )
                    if(m_DelayFireWaitForTriggerState)
                        fireWaitForTriggerMethod(this, new WaitForTriggerEventArgs(m_WaitForTriggerState));
                if (fireTriggerMethod != null)
                    if (m_DelayFireTriggeredState)
                        fireTriggerMethod(this, new EventArgs());
                }

            }


        /// <summary>
        /// Locks are a single flag rather than a count: locking twice and unlocking once leaves the
        /// state unlocked.
        /// </summary>
        public virtual  void LockTriggerState(TriggerStateType which)
            {
            m_TriggerStateLocks[(int)which] = true;
            }

        /// <summary>
        /// While a state was locked, every Signal call for it was discarded without updating the
        /// stored state. After unlocking, the next signal is therefore compared against the value
        /// stored before the lock.
        /// </summary>
        public virtual void UnlockTriggerState(TriggerStateType which)
            {
            m_TriggerStateLocks[(int)which] = false;
            }
        /// <summary>
        /// Fires on changes in either direction. Example: stored false, callback set, no delay,
        /// newState true: the callback fires with true, the pending flag clears and the stored
        /// state becomes true. A second call with true does nothing. With delay on, the stored
        /// state still becomes true but only the pending flag is set.
        /// </summary>
        public virtual void SignalWaitForTriggerState(bool newState)
        {
            if(m_TriggerStateLocks[(int) TriggerStateType.WaitForTrigger])
                return ;
            if (fireWaitForTriggerMethod != null)
                if (newState != m_WaitForTriggerState)
                    {
                    if (!m_DelayTriggerEvents)
                        {
                        fireWaitForTriggerMethod(this, new WaitForTriggerEventArgs(newState));
                        m_DelayFireWaitForTriggerState = false;
                        }
                    else
                        m_DelayFireWaitForTriggerState = true;
                    m_WaitForTriggerState = newState;
                    }

        }
        /// <summary>
        /// Only a change to true raises the callback, immediately or as pending. A change to false
        /// just records false, so the next true counts as a change and fires again. A false signal
        /// leaves any pending flag set.
        /// </summary>
        public virtual void SignalTriggeredState(bool newState)
        {
            if (m_TriggerStateLocks[(int)TriggerStateType.Triggered])
                return;
            if (fireTriggerMethod != null)
                if (newState != m_TriggeredState)
                    {
                    if (newState)
                        {
                        if (!m_DelayTriggerEvents)
                            {
                            fireTriggerMethod(this, new EventArgs());
                            m_DelayFireTriggeredState = false;
                            }
                        else
                            m_DelayFireTriggeredState = true;
                        }

            
                    m_TriggeredState = newState;
                    }

        }

        /// <summary>
        /// Always fires immediately when the state changes; DelayTriggerEvents has no effect on
        /// this state, and it has no pending flag.
        /// </summary>
        public virtual void SignalWaitingToArmTriggerState(bool newState)
        {
            if (m_TriggerStateLocks[(int)TriggerStateType.WaitingToArmTrigger])
                return;
            if (fireWaitingToArmTriggerMethod != null)
                    if (newState != m_WaitingToArmTriggerState)
                        {
                        fireWaitingToArmTriggerMethod(this, new WaitingToArmTriggerEventArgs(newState));
                        m_WaitingToArmTriggerState = newState;
                        }

        }
        /// <summary>
        /// True if either mark's source equals the argument; a null mark setup is skipped rather
        /// than dereferenced.
        /// </summary>
        public bool HasStreamingMark(TriggerSource mark)
            {
            return ((StreamingMark1Setup != null && StreamingMark1Setup.Source == mark) || (StreamingMark2Setup != null && StreamingMark2Setup.Source == mark));
            }

        /// <summary>
        /// copyFrom()
        /// used to copy those paramters that can be changed from the UI level from one SacqConfiguration to another
        /// well... we will let one SacqConfiguration copy ALL items but, we will also make this function "virtual"
        /// so the semi-permanent configuration items will not be modified.
        /// </summary>
        /// <param name="source"></param>
        public virtual void copyFrom(SacqTriggerConfig source)
        {

            // Copies every field except the lock array and the two pending-fire flags, so locks
            // and deferred callbacks stay with this instance. A null source throws
            // NullReferenceException at the first access.
            triggerType = source.triggerType;
            triggerSlopeInvert = source.triggerSlopeInvert;
            triggerLevel = source.triggerLevel;
            userTriggerLevel = source.userTriggerLevel;
            autoTrigger = source.autoTrigger;
            triggerHoldoff = source.triggerHoldoff;

            m_SwpFramePeriod = source.m_SwpFramePeriod;
            m_SwpFrameTrigOffset = source.m_SwpFrameTrigOffset;

            videoScale = source.videoScale;
            videoOffset = source.videoOffset;

            m_SwpFrameSyncMode = source.m_SwpFrameSyncMode;
            m_ForceFrameTrigSync = source.ForceFrameTrigSync;

            m_FrameGlitchMaskHigh = source.m_FrameGlitchMaskHigh;
            m_FrameGlitchMaskLow = source.m_FrameGlitchMaskLow;
            m_SwpTrigDataType = source.m_SwpTrigDataType;
            useSettled = source.useSettled;
            vbwActive = source.vbwActive;

            // Assigned through the properties, so this instance will invoke exactly the callbacks
            // the source uses.
            FireWaitForTriggerMethod = source.FireWaitForTriggerMethod;
            FireTriggerMethod = source.FireTriggerMethod;
            FireWaitingToArmTriggerMethod = source.FireWaitingToArmTriggerMethod;


            glitchMaskHigh = source.glitchMaskHigh;
            glitchMaskLow = source.glitchMaskLow;
            tGTriggerType = source.tGTriggerType;
            BucketLength = source.BucketLength;

            m_TriggerMode = source.m_TriggerMode;
            m_RxExtTrigSel = source.RxExtTrigSelect;
            m_ReceiverALevelComp = source.m_ReceiverALevelComp;
            m_ReceiverBLevelComp = source.m_ReceiverBLevelComp;
            m_Input1LevelComp = source.m_Input1LevelComp;
            m_Input2LevelComp = source.m_Input2LevelComp;


            m_EnableAuxTriggerDelay = source.m_EnableAuxTriggerDelay;
            m_InternalFreeRun = source.m_InternalFreeRun;


            m_IsFirstAcquisition = source.m_IsFirstAcquisition;
            m_ContinuousCapture = source.m_ContinuousCapture;
            m_StripChartMode = source.m_StripChartMode;
            m_ClickMode = source.m_ClickMode;
            m_rfpreselStepMode = source.m_rfpreselStepMode;
            m_TGState = source.m_TGState;
            m_CalSourceTGState = source.m_CalSourceTGState;
            m_StripChartUISweepTime = source.m_StripChartUISweepTime;
            m_TriggerDelaySec = source.TriggerDelaySec;

            m_RelativeWBBurstTrigger = source.RelativeWBBurstTrigger;
            m_RelativeWBBurstTriggerPeakHoldTime = source.RelativeWBBurstTriggerPeakHoldTime;

            
            m_TvTrigLine = source.TvTrigLine;
            m_TvTrigField = source.TvTrigField;
            m_TvTrigSource = source.TvTrigSource;
            m_TvTrigStandard = source.TvTrigStandard;

            m_TriggerControlRoute = source.m_TriggerControlRoute;
            // Copying the stored states means later Signal calls on this instance detect changes
            // relative to the source's last states, not this instance's own.
            m_WaitForTriggerState = source.m_WaitForTriggerState;
            m_TriggeredState = source.m_TriggeredState;
            m_WaitingToArmTriggerState = source.m_WaitingToArmTriggerState;

            m_CurrentCardCageTrigger = source.m_CurrentCardCageTrigger;
            m_TriggerLatencyAdjust = source.m_TriggerLatencyAdjust;
            m_TriggerFilterDelayAdjust = source.m_TriggerFilterDelayAdjust;

            m_RxDrivesIntSwp = source.RxDrivesIntSwp;
            m_WaitForLOSettled = source.m_WaitForLOSettled;

            m_SyncScope = source.m_SyncScope;
            m_ForceTriggerArm = source.m_ForceTriggerArm;
            // DelayTriggerEvents is copied but the pending flags are not, so a copy made while
            // deferring has nothing pending to flush.
            m_DelayTriggerEvents = source.DelayTriggerEvents;
            m_SyncConfig = source.CurrentSyncRoute;
            m_IntSweepSourceSelect = source.IntSweepSource;


            m_PredictedTriggerDelay = source.PredictedTriggerDelay;
            m_ApplyPredictedTriggerDelay = source.ApplyPredictedTriggerDelay;


            m_FrequencyMaskTriggerSpecification = source.FrequencyMaskTriggerSpecification;


            m_UserCenterFrequency =source.UserCenterFrequency;
            m_UserAmplitudeOffset = source.UserAmplitudeOffset;
            m_AmplitudeScale = source.AmplitudeScale;
            m_InputImpedance = source.InputImpedance;
            m_LinearMode = source.LinearMode;

            m_ApplyReceiverOnly = source.ApplyReceiverOnly;

            m_TimeQualifyCriterion = source.TimeQualifyCriterion;
            m_TimeQualifyDuration1 = source.TimeQualifyDuration1;
            m_TimeQualifyDuration2 = source.TimeQualifyDuration2;
            
            m_PairedSync = source.m_PairedSync;

            ExtAmpCorBurstTriggerAdjust = source.ExtAmpCorBurstTriggerAdjust;

            // StreamingMarkSetup is a class, so these assignments share the source's mark objects.
            // Editing a mark through either configuration afterwards is seen by both.
            m_StreamingMark1Setup = source.m_StreamingMark1Setup;
            m_StreamingMark2Setup = source.m_StreamingMark2Setup;
            m_FeldsparMarkType = source.m_FeldsparMarkType;

            // Segmented capture settings are copied last; the order of these assignments has no
            // effect because each field is independent.
            m_SegmentedCapture = source.m_SegmentedCapture;
            m_SegmentTrigger = source.m_SegmentTrigger;
            m_SegmentTriggerLevel = source.m_SegmentTriggerLevel;
            m_SegmentTriggerSlope = source.m_SegmentTriggerSlope;
            }

    }
}
