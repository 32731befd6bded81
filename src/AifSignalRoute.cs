using System;
using System.Xml.Serialization;
using Agilent.CommonBaseband.HWControl;

using Agilent.Physics;
using HADS;
using Agilent.Physics.NativeWrapper;
using Agilent.SAPhysics.IQPairs;

namespace HADS
{
    /// <summary>
    /// Class implementing sample clock, IF bandwidth, IF gain, and data packing setup.
    /// </summary>
    /// Note that the Latch functionality changed in an important way:
    /// Previously, Latch.Set(v) and Latch.Get() effectively operated
    /// on wire 0 in a multi-wire latch.  Now they always operate on the entirety of
    /// a multi-wire latch.  Wire-specific operations are done with Latch.VoltageBus.Set(v,k)
    /// and Latch.VoltageBus.Get(k) where k is the wire number (a descriptive constant value). 
    public abstract class AifSignalRoute : LogicalMeasHW
    {
        /// <summary>
        /// A property to set/get the VAR ATTEN level.
        /// </summary>
        /// <value>The VAR ATTEN level (in dB).</value>
        public abstract double AifVarAttenInDB { get; set; }

        /// <summary>
        /// Get the IF gain adjustment for the current IF path.
        /// </summary>
        /// <value>A double containing the IF gain adjustment (in dB).</value>
        public abstract double IFGainAdjust { get; }

        /// <summary>
        /// Get IF gain digital offset
        /// </summary>
        /// <value>An int containing the IF digital gain offset.</value>
        public abstract int IFGainOffset { get; }

        /// <summary> Get AIF var atten value for the 0dB of IF reference.
        /// </summary>
        public virtual double ReferenceAifVarAttenInDB
        {
            // Zero unless a route overrides it.
            get
            {
                return 0;
            }
        }

        #region Routine for binding have the real or simulated hardware.
        /// <summary>  Binds the Hardware object to the logical device.  This needs
        /// to be located as close to the hardware as possible to provide 
        /// greatest flexibility in design changes (i.e. change location of
        /// the hardware).  </summary>
        public abstract override void Bind(HardwareManager hardwareManager);
        #endregion

        /// <summary>
        /// Setup the IF signal path to get ready for generating sweeps 
        /// </summary>
        /// <param name="ifPath"></param>
        /// <param name="aifConfig"></param>
        public abstract void SetupIFSignalPath(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig);

        /// <summary>
        /// Simplified device configuration, set some minimum operable state 
        /// </summary>
        public virtual void Launch()
        {
        }
    }

    /// <summary>
    /// Class describing the current configuration of an AIF.
    /// IF types, IF path, IF width, IF BW.
    /// </summary>
    [Serializable]
    public class AIFSignalRouteConfig
    {
        #region Constructor

        /// <summary>
        /// Sample period, IF BW, shape, ACP filter and dual IF start at their type defaults.
        /// </summary>
        public AIFSignalRouteConfig()
        {
            m_IFType = IFTypes.Standard;
            m_IFWide = true;
            m_PrefilterMode = PreFilterEnable.Enabled;
            m_PrefilterBW = 0;
            m_IFGain = 0;
            m_IFGainOffset = 0;
            m_DitherMode = ADCDitherMode.Disabled;
            m_TriggerSourceSetting = TriggerSource.Immediate;
            m_GateTrigSource = GateSource.GateSourceOff;
            m_PeriodTrigSyncSource = PeriodTrigSyncSource.EdgeTrigger;
            m_EMCTimeDomainMode = false;
            m_FFTWindowType = Agilent.SAPhysics.RealTimeSA.FFTWindowType.FFTWindowTypeNone; // FFTWindowNone
            m_FFTWindowLength = 0;
            m_SacqType = HADS.SigAcq.SacqReqTypes.SAAcq;
        }

        #endregion

        #region QM properties

        /// <summary>
        /// IF path type: Standard, Wide
        /// </summary>
        public IFTypes IFType
        {
            get { return m_IFType; }
            set { m_IFType = value; }
        }

        /// <summary>
        /// IF path switch to bypass the digital IF: wide vs. narrow
        /// </summary>
        public bool IFWide
        {
            get { return m_IFWide; }
            set { m_IFWide = value; }
        }

        /// <summary>
        /// Enum to indicate if we are running with both IF enabled.
        /// </summary>
        public enum DualIFConfiguration
        {
            Single,
            Dual,
            Duplicate
        }

        /// <summary>
        /// Current status of if we are running with both IF active
        /// </summary>
        public DualIFConfiguration DualIFSetting
        {
            get { return m_DualIFSetting; }
            set { m_DualIFSetting = value; }
        }

        /// <summary>
        /// IF path sample period of IF data.  Intended to replace Sample clock frequency.
        /// </summary>
        public double SamplePeriod
        {
            get { return m_SamplePeriod; }
            set { m_SamplePeriod = value; }
        }

        #endregion

        #region ACQ properties

        /// <summary>
        /// Enable/disable the IF ACP filter, i.e. ACP filter could be turned off for tests for absolute power measurements.
        /// </summary>
        public bool IFACPFilter
        {
            get { return m_IFACPFilter; }
            set { m_IFACPFilter = value; }
        }

        /// <summary>
        /// Set pre-filter mode.
        /// (Preview Quick mode only)
        /// </summary>
        public PreFilterEnable PrefilterMode
        {
            get { return m_PrefilterMode; }
            set { m_PrefilterMode = value; }
        }

        /// <summary>
        /// Set pre-filter BW.
        /// (Preview Quick mode only)
        /// </summary>
        public double PrefilterBW
        {
            get { return m_PrefilterBW; }
            set { m_PrefilterBW = value; }
        }

        /// <summary>
        /// IF BW for ADC data acquisition.
        /// This property determines IF bandwidth (in Hz) for ADC data acquisition.
        /// </summary>
        public double IFBW
        {
            get { return m_IFBW; }
            set { m_IFBW = value; }
        }

        /// <summary>
        ///  Pre-filter shape
        /// </summary>
        public RBWType IFBWShape
        {
            get { return m_IFBWShape; }
            set { m_IFBWShape = value; }
        }

        /// <summary>
        /// IF gain applied in Front End.
        /// This property determines IF gain (in dB) applied after IF filters in Digital IF
        /// </summary>
        public double IFGain
        {
            get { return m_IFGain; }
            set { m_IFGain = value; }
        }

        /// <summary>
        /// IF gain digital offset
        /// </summary>
        public int IFGainOffset
        {
            get { return m_IFGainOffset; }
            set { m_IFGainOffset = value; }
        }
        #endregion

        #region Miscellaneous properties
        /// <summary>
        /// Auxiliary IF source
        /// </summary>
        public AuxIFOutType AuxIFOutType
        {
            get { return m_AuxIFOutType; }
            set { m_AuxIFOutType = value; }
        }

        /// <summary>
        /// A setting for the level of dithering in the ADC (applicable to AIF140 only)
        /// </summary>
        public ADCDitherMode DitherMode
        {
            get { return m_DitherMode; }
            set { m_DitherMode = value; }
        }

        /// <summary>
        /// The requested type of the trigger for IF or ADC samples. 
        /// Triggering may be immediate - IF path starts sampling as soon as the
        /// hardware is ready.
        /// Triggering could be external through Trigger In port.
        /// Triggering may be gated (synchronous with switching between primary and secondary measurements).
        ///   Use for reference detector power measurements. 
        /// Triggering may also occur on radar pulse sync (system trigger bus). 
        /// </summary>
        public TriggerSource TriggerSourceSetting
        {
            get { return m_TriggerSourceSetting; }
            set { m_TriggerSourceSetting = value; }
        }

        /// <summary> The gate source which will provide timing of the sweep.
        /// </summary>
        public GateSource GateTrigSource
        {
            get { return m_GateTrigSource; }
            set { m_GateTrigSource = value; }
        }

        /// <summary>
        /// The repetitive trigger source for aligning sweeps (at the peak if the pulse is already present)
        /// </summary>
        public PeriodTrigSyncSource PeriodTrigSyncSource
        {
            get { return m_PeriodTrigSyncSource; }
            set { m_PeriodTrigSyncSource = value; }
        }

        /// <summary>
        /// If true, oscilloscope mode is enabled
        /// </summary>
        public bool EMCTimeDomainMode
        {
            get { return m_EMCTimeDomainMode; }
            set { m_EMCTimeDomainMode = value; }
        }

        /// <summary>
        /// Gets/sets the FFT Window Type (FFTWindowNone, FFTWindowFlatTop, FFTWindowGaussian, FFTWindowHanning, FFTWindowKaiserBesselFrom10Db to 90Db). 
        /// </summary>
        public Agilent.SAPhysics.RealTimeSA.FFTWindowType FFTWindowType
        {
            get { return m_FFTWindowType; }
            set { m_FFTWindowType = value; }
        }

        /// <summary>
        /// Set FFT window length. 
        /// </summary>
        public int FFTWindowLength
        {
            get { return m_FFTWindowLength; }
            set { m_FFTWindowLength = value; }
        }
        /// <summary>
        /// Set SA or Demod application for SA path
        /// </summary>
        public HADS.SigAcq.SacqReqTypes SacqType
        {
            get { return m_SacqType; }
            set { m_SacqType = value; }
        }

        #endregion

        /// <summary>
        /// Copy (i.e. clone) settings from another instance.
        /// </summary>
        /// <param name="sourceConfig"></param>
        public void CopyFrom(AIFSignalRouteConfig sourceConfig)
        {
            if (sourceConfig == null)
            {
                return;
            }
            this.m_IFType = sourceConfig.m_IFType;
            this.m_IFWide = sourceConfig.m_IFWide;
            this.m_IFACPFilter = sourceConfig.m_IFACPFilter;
            this.m_PrefilterMode = sourceConfig.m_PrefilterMode;
            this.m_PrefilterBW = sourceConfig.m_PrefilterBW;
            this.m_IFBW = sourceConfig.m_IFBW;
            this.m_IFBWShape = sourceConfig.m_IFBWShape;
            this.m_IFGain = sourceConfig.m_IFGain;
            // Read through the property, which returns the same field.
            this.m_IFGainOffset = sourceConfig.IFGainOffset;
            this.m_DualIFSetting = sourceConfig.m_DualIFSetting;
            this.m_SamplePeriod = sourceConfig.m_SamplePeriod;
            this.m_DitherMode = sourceConfig.m_DitherMode;
            this.m_TriggerSourceSetting = sourceConfig.m_TriggerSourceSetting;
            this.m_GateTrigSource = sourceConfig.m_GateTrigSource;
            this.m_PeriodTrigSyncSource = sourceConfig.m_PeriodTrigSyncSource;
            this.m_EMCTimeDomainMode = sourceConfig.m_EMCTimeDomainMode;
            this.m_FFTWindowType = sourceConfig.m_FFTWindowType;
            this.m_FFTWindowLength = sourceConfig.m_FFTWindowLength;
            // AuxIFOutType is not copied, so the target keeps its own value.
            this.m_SacqType = sourceConfig.m_SacqType;
        }

        #region Private Business
        IFTypes m_IFType;
        bool m_IFWide;
        bool m_IFACPFilter;
        PreFilterEnable m_PrefilterMode;
        double m_PrefilterBW;
        double m_IFBW;
        RBWType m_IFBWShape;
        double m_IFGain;
        int m_IFGainOffset;
        AuxIFOutType m_AuxIFOutType;
        ADCDitherMode m_DitherMode;
        TriggerSource m_TriggerSourceSetting;
        GateSource m_GateTrigSource;
        PeriodTrigSyncSource m_PeriodTrigSyncSource;
        bool m_EMCTimeDomainMode;
        DualIFConfiguration m_DualIFSetting;
        double m_SamplePeriod;                          // Combines samplerate & decimation.
        Agilent.SAPhysics.RealTimeSA.FFTWindowType m_FFTWindowType;
        int m_FFTWindowLength;
        HADS.SigAcq.SacqReqTypes m_SacqType;
        #endregion

    }

    /// <summary>
    /// Routes the IF through the DIF40 thru path, taking the wideband routes out of the signal
    /// path.
    /// </summary>
    public class Dif40SignalRoute : AifSignalRoute
    {
        private Gain m_Dif40VariableAttenuator;
        private BasicMux m_Dif40IfPathMux;
        private BasicSwitch m_Aif140IfPathSwitch;
        private Aif255SignalRoute m_Aif255SignalRoute;
        private Aif1GHzSignalRoute m_Aif1GHzSignalRoute;

        private double m_IFGainAdjustment;
        private int m_IFGainOffset;

        public Dif40SignalRoute()
        {
            m_IFGainAdjustment = 0;
            m_IFGainOffset = 0;
        }

        #region Property

        /// <summary>
        /// Get/set variable attenuator in the IF front end.
        /// </summary>
        public override double AifVarAttenInDB
        {
            get
            {
                double varAtten = 0;

                if (m_Dif40VariableAttenuator != null)
                {
                    varAtten = m_Dif40VariableAttenuator.CurrentValueInDB;
                }
                return varAtten;

            }
            set
            {
                if (m_Dif40VariableAttenuator != null)
                {
                    m_Dif40VariableAttenuator.CurrentValueInDB = value;
                }
            }

        }

        /// <summary>
        /// Get IF gain adjustment for sweep acquisition
        /// </summary>
        public override double IFGainAdjust
        {
            get { return m_IFGainAdjustment; }
        }

        /// <summary>
        /// Get IF gain digital offset
        /// </summary>
        public override int IFGainOffset
        {
            get { return m_IFGainOffset; }
        }

        #endregion

        /// <summary>
        /// Looks up the attenuator, mux, switch and wideband routes used by this route.
        /// </summary>
        /// <param name="hardwareManager"></param>
        public override void Bind(HardwareManager hardwareManager)
        {
            // Each part is looked up with the suffix of this route, and any part that is missing
            // or of the wrong type ends up null; the methods below check each one before use.
            m_Dif40VariableAttenuator = hardwareManager.GetHardware("Dif40VarAttenuator") as Gain;
            m_Dif40IfPathMux = hardwareManager.GetHardware("Dif40IfPathMux") as BasicMux;
            m_Aif140IfPathSwitch = hardwareManager.GetHardware("Aif140IFPathSwitch") as BasicSwitch;
            m_Aif255SignalRoute = hardwareManager.GetHardware("WideBandAifSignalRoute") as Aif255SignalRoute;
            m_Aif1GHzSignalRoute = hardwareManager.GetHardware("AuxWideBandAifSignalRoute") as Aif1GHzSignalRoute;
        }

        /// <summary>
        /// Restores IF signal path back to the main one (ie not through any immediate IF trigger path probes)
        /// </summary>
        /// <param name="ifPath"></param>
        /// <param name="aifConfig"></param>
        public override void SetupIFSignalPath(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig)
        {
            // Open immediate IF routing switch.
            if (m_Aif140IfPathSwitch != null)
            {
                // The switch is set to Closed although the comment above says open; keep whichever
                // position the hardware expects.
                m_Aif140IfPathSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
            }

            // Set IF data path to the wide bandwidth IF.  
            // Tune it for zero band, i.e.bypass the IF_out for zero band 
            if (m_Aif255SignalRoute != null)
            {
                 // The 20 ms settling time is queued only when the wideband route exists and has
                 // been switched.
                 m_Aif255SignalRoute.IfSignalRoute = Aif255IfSignalRoutes.IfInputToIfBypassOutput;
                 HadsHardwareSettling.Instance.QueueSettlingTimemSec(20);
            }

            if (m_Aif1GHzSignalRoute != null)
            {
                m_Aif1GHzSignalRoute.IfInputEnabled = false;
            }

            // We check IFPathSelect to see which path was chosen, e.g. when using the second IF
            // the scenario would be: IFDistribution -> Cmd2Mux -> DIF40 -> IFPathMux -> GAIN_THRU -> IF_A or IF_B
            if (m_Dif40IfPathMux != null)
            {
                // Mux input 2 is the thru path; other values send the IF elsewhere.
                m_Dif40IfPathMux.CurrentMuxValue = 2; // Thru path
            }
            else
            {
                // A missing mux is reported as an alert, but the gain adjustment below is still
                // updated.
                insertError(ReportEnumType.Alert, "Dif40SignalRoute::SetupIFSignalPath() - DIF40 IF mux hardware is unavailable");
            }


            // The IF gain offset is left unchanged; only the gain adjustment follows the config.
            m_IFGainAdjustment = aifConfig.IFGain;
        }

    }
}
