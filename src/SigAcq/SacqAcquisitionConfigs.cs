/*
 * Holds the settings for one signal acquisition as plain mutable objects. A base configuration
 * covers capture size, IF bandwidth, gain, corrections and IF routing. Three subclasses cover
 * chirp calibration, hardware FFT and IQ streaming captures, and a trigger subclass adds
 * slice-based update counts. Each of the three acquisition subclass constructors writes its
 * request type into the protected m_SacqReqType, which has no public setter. The copyFrom methods
 * chain together: a subclass copies its own fields only when the source is of the same type, and
 * otherwise takes just the inherited part. Nested trigger and gate objects are filled in place
 * rather than replaced.
 */
using System;
using System.ComponentModel;

namespace HADS.SigAcq
{
    /// <summary>
    /// Mutable bag of acquisition settings shared by every request type. Each field has a
    /// pass-through property. The exception is m_SacqReqType, which is read-only to callers and
    /// written only by derived constructors.
    /// </summary>
    public class SacqBaseConfig
    {
        #region Members

        protected DIFHwTypes m_DIFHwType;
        protected SacqReqTypes m_SacqReqType;
        private int m_AcquisitionPoints;
        private int m_PointOffset;
        private double m_IfBw;
        private double m_SampleTime;
        private bool m_IfWideMax;
        private IfBwTypeSELECT m_IfBwType;
        private bool m_IsCalCapture;
        private bool m_UseAcqThread;
        private int m_VideoDecimation;
        private Agilent.Physics.AutoManual m_VideoDecimationMode;
        private double m_FeGain;
        private double m_StartFreqRfFlatGain;
        private Agilent.Physics.ADCDitherMode m_AdcDitherMode;
        private bool m_SpectralInversion;

        private bool m_UseCorrections;
        private bool m_UsePAACorrections;
        private bool m_UsePrefilterCompensation;
        private Agilent.Physics.OffLowMedHigh m_RecycleMode;
        private Agilent.Physics.IFTypes m_IFType;
        /// <summary>
        /// The constructor creates these sub-objects and copyFrom copies into them. The
        /// TriggerConfig and GateConfig setters store whatever reference is passed, so after a set,
        /// two configs can share one instance.
        /// </summary>
        private SacqTriggerConfig m_TriggerConfig;
        private SacqGateConfig m_GateConfig;
        private Agilent.Physics.EmiBand m_emiBand;
        private bool m_ContinuousCapture;
        private bool m_IsFirstAcquisition;
        private bool m_ArbitrarySampleRate;
        private bool m_ApdMode;
        private uint m_DIFInvQ;
        private AIFSignalRouteConfig.DualIFConfiguration m_DualIFSetting;

        #endregion

        /// <summary>
        /// Every config starts from the same defaults: 1000 points at offset 0, an IF bandwidth of
        /// 1e6, a flat-top IF filter and decimation 1 in manual mode. All three correction flags
        /// and spectral inversion are on. DIF hardware and request type begin as unknown until a
        /// caller or a derived constructor sets them.
        /// </summary>
        public SacqBaseConfig()
        {
            m_DIFHwType = DIFHwTypes.UnknownHW;
            m_SacqReqType = SacqReqTypes.UnknownAcq;
            m_AcquisitionPoints = 1000;
            m_PointOffset = 0;
            m_IfBw = 1e6;
            m_SampleTime = 0;
            m_IfWideMax = false;
            m_IfBwType = IfBwTypeSELECT.ifbwFLATTOP;
            m_IsCalCapture = false;
            m_UseAcqThread = false;
            m_VideoDecimation = 1;
            m_VideoDecimationMode = Agilent.Physics.AutoManual.MANUAL;
            m_FeGain = 0;
            m_StartFreqRfFlatGain = 0;
            m_AdcDitherMode = Agilent.Physics.ADCDitherMode.DitherOff;

            m_UseCorrections = true;
            m_UsePAACorrections = true;
            m_UsePrefilterCompensation = true;
            m_RecycleMode = Agilent.Physics.OffLowMedHigh.OFF;
            m_IFType = Agilent.Physics.IFTypes.EnumIFTypes_None;
            m_emiBand = Agilent.Physics.EmiBand.EnumEmiBand_None;
            m_ContinuousCapture = false;
            m_IsFirstAcquisition = true;
            m_ArbitrarySampleRate = false;
            m_SpectralInversion = true;
            m_ApdMode = false;
            // TriggerDelaySec and copyFrom dereference these objects without a null check, so they
            // are created up front.
            m_TriggerConfig = new SacqTriggerConfig();
            m_GateConfig = new SacqGateConfig();

            m_DIFInvQ = 2;
            m_DualIFSetting = AIFSignalRouteConfig.DualIFConfiguration.Single;

        }

        #region Properties

        public int AcquisitionPoints
        {
            get { return m_AcquisitionPoints; }
            set { m_AcquisitionPoints = value; }
        }

        public SacqReqTypes SacqReqType
        {
            get { return m_SacqReqType; }
        }

        public int PointOffset
        {
            get { return m_PointOffset; }
            set { m_PointOffset = value; }
        }

        /// <summary>
        /// Forwards to the trigger object instead of a field of this class. After TriggerConfig is
        /// replaced, this reads and writes the new object's delay.
        /// </summary>
        public double TriggerDelaySec
        {
            get { return m_TriggerConfig.TriggerDelaySec; }
            set { m_TriggerConfig.TriggerDelaySec = value; }
        }

        public SacqTriggerConfig TriggerConfig
        {
            get { return m_TriggerConfig; }
            set { m_TriggerConfig = value; }
        }

        public SacqGateConfig GateConfig
        {
            get { return m_GateConfig; }
            set { m_GateConfig = value; }
        }

        /// <summary>
        /// Virtual so derived configs can change how the bandwidth is read or set. copyFrom reads
        /// source.m_IfBw directly, so an override on the source's getter is bypassed.
        /// </summary>
        public virtual double IfBw
        {
            get { return m_IfBw; }
            set { m_IfBw = value; }
        }
        
        public double SampleTime      
        {
            get { return m_SampleTime; }
            set { m_SampleTime = value; }
        }

        public bool IfWideMax
        {
            get { return m_IfWideMax; }
            set { m_IfWideMax = value; }
        }

        public IfBwTypeSELECT IfBwType
        {
            get { return m_IfBwType; }
            set { m_IfBwType = value; }
        }     

        public int VideoDecimation
        {
            get { return m_VideoDecimation; }
            set { m_VideoDecimation = value; }
        }
        public Agilent.Physics.AutoManual VideoDecimationMode
        {
            get { return m_VideoDecimationMode; }
            set { m_VideoDecimationMode = value; }
        }

        public bool IsCalCapture
        {
            get { return m_IsCalCapture; }
            set { m_IsCalCapture = value; }
        }

        public bool UseAcqThread
        {
            get { return m_UseAcqThread; }
            set { m_UseAcqThread = value; }
        }

        public DIFHwTypes DIFHwType
        {
            get { return m_DIFHwType; }
            set { m_DIFHwType = value; }
        }

        public Agilent.Physics.ADCDitherMode AdcDitherMode
        {
            get { return m_AdcDitherMode; }
            set { m_AdcDitherMode = value; }
        }

        public double FeGain
        {
            get { return m_FeGain; }
            set { m_FeGain = value; }
        }

        public double StartFreqRfFlatGain
        {
            get { return m_StartFreqRfFlatGain; }
            set { m_StartFreqRfFlatGain = value; }
        }

        public bool SpectralInversion
        {
            get { return m_SpectralInversion; }
            set { m_SpectralInversion = value; }
        }

        public bool UseCorrections
        {
            get { return m_UseCorrections; }
            set { m_UseCorrections = value; }
        }

        public bool UsePAACorrections
        {
            get { return m_UsePAACorrections; }
            set { m_UsePAACorrections = value; }
        }

        public bool UsePrefilterCompensation
        {
            get { return m_UsePrefilterCompensation; }
            set { m_UsePrefilterCompensation = value; }
        }

        public Agilent.Physics.OffLowMedHigh RecycleMode
        {
            get { return m_RecycleMode; }
            set { m_RecycleMode = value; }
        }

        public Agilent.Physics.IFTypes IFType
        {
            get { return m_IFType; }
            set { m_IFType = value; }
        }

        public Agilent.Physics.EmiBand emiBand
        {
            get { return m_emiBand; }
            set { m_emiBand = value; }
        }

        public bool ContinuousCapture
        {
            get { return m_ContinuousCapture; }
            set { m_ContinuousCapture = value; }
        }

        public bool IsFirstAcquisition
        {
            get { return m_IsFirstAcquisition; }
            set { m_IsFirstAcquisition = value; }
        }


        public bool ArbitrarySampleRate
        {
            get { return m_ArbitrarySampleRate; }
            set { m_ArbitrarySampleRate = value; }
        }

        public bool ApdMode
        {
            get { return m_ApdMode; }
            set { m_ApdMode = value; }
        }

        public uint DIFInvQ
        {
            get { return m_DIFInvQ; }
            set { m_DIFInvQ = value; }
        }

        public AIFSignalRouteConfig.DualIFConfiguration DualIFSetting
        {
            get { return m_DualIFSetting; }
            set { m_DualIFSetting = value; }
        }
        #endregion

        #region utilities

        /// <summary>
        /// Copies settings from source field by field, and source must be non-null. m_SacqReqType
        /// is not copied, so the target keeps the request type its own constructor set. For
        /// example, copying a stream config into a chirp-cal config leaves it a
        /// ChirpCalAlignmentAcq.
        /// </summary>
        public virtual void copyFrom(SacqBaseConfig source)
        {
            m_DIFHwType = source.DIFHwType;
            m_AcquisitionPoints = source.m_AcquisitionPoints;
            m_PointOffset = source.PointOffset;
            m_IfBw = source.m_IfBw;
            m_SampleTime = source.SampleTime;
            m_IfWideMax = source.IfWideMax;
            m_IfBwType = source.IfBwType;
            m_IsCalCapture = source.IsCalCapture;
            m_UseAcqThread = source.UseAcqThread;
            m_VideoDecimation = source.VideoDecimation;
            this.m_VideoDecimationMode = source.m_VideoDecimationMode;
            m_FeGain = source.FeGain;
            m_StartFreqRfFlatGain = source.StartFreqRfFlatGain;
            m_AdcDitherMode = source.AdcDitherMode;
            m_SpectralInversion = source.SpectralInversion;
            m_UseCorrections = source.UseCorrections;
            m_UsePAACorrections = source.m_UsePAACorrections;
            m_UsePrefilterCompensation = source.m_UsePrefilterCompensation;
            m_RecycleMode = source.m_RecycleMode;
            m_IFType = source.m_IFType;
            m_ContinuousCapture = source.ContinuousCapture;
            m_IsFirstAcquisition = source.IsFirstAcquisition;
            m_ArbitrarySampleRate = source.ArbitrarySampleRate;
            m_ApdMode = source.ApdMode;

            m_DIFInvQ = source.DIFInvQ;
            m_DualIFSetting = source.DualIFSetting;

            // Done last and in place through each object's own copyFrom, so this config keeps its
            // own trigger and gate instances. If the held trigger is a
            // SacqRealTimeSATriggerConfig, that override runs here.
            this.m_TriggerConfig.copyFrom(source.m_TriggerConfig);
            this.m_GateConfig.copyFrom(source.m_GateConfig);
        }

        #endregion
    }

    /// <summary>
    /// Chirp-calibration capture settings: the IQ settings plus an aligned IF bandwidth.
    /// </summary>
    public class SacqChirpCalConfig : SacqIQConfig
    {
        #region Properties

        public double AlignedIFBW { get; set; }

        #endregion

        #region Utilities
        /// <summary>
        /// AlignedIFBW is copied only when source is also a chirp-cal config. For any other
        /// SacqBaseConfig it keeps its current value, and the base part is still copied.
        /// </summary>
        public override void copyFrom(SacqBaseConfig source)
        {
            SacqChirpCalConfig sourceConfig = source as SacqChirpCalConfig;
            if (sourceConfig != null)
            {
                this.AlignedIFBW = sourceConfig.AlignedIFBW;
            }
            base.copyFrom(source);
        }
        #endregion

        #region Construction
        /// <summary>
        /// base() runs first, so this assignment replaces any request type the base constructors
        /// left.
        /// </summary>
        public SacqChirpCalConfig() : base()
        {
            this.m_SacqReqType = SacqReqTypes.ChirpCalAlignmentAcq;
        }
        #endregion

    }



    /// <summary>
    /// ExpandableObjectConverter lets a PropertyGrid show this object's properties as an expandable
    /// nested node.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SacqRealTimeSATriggerConfig : SacqTriggerConfig
    {
        #region Members

        /// <summary>
        /// The plain and User update-per-trigger counts are separate fields. Nothing in this class
        /// links them, so each has to be set on its own.
        /// </summary>
        private uint m_UpdatesPerTrigger;

        private uint m_UserUpdatesPerTrigger;
        private int m_TriggerDelaySlices;
        private uint m_PreTriggerSlicesOffset;
        private bool m_AlignPvTSpectrogramTrigger;
        #endregion

        #region Utilities

        /// <summary>
        /// Runs the base trigger copy first, then copies the five slice and update fields only if
        /// source is of this type. Copying from a plain SacqTriggerConfig leaves those five fields
        /// as they were.
        /// </summary>
        public override void copyFrom(SacqTriggerConfig source)
        {
            base.copyFrom(source);
            SacqRealTimeSATriggerConfig sourceConfig = source as SacqRealTimeSATriggerConfig;
            if (sourceConfig != null)
            {
                this.m_UpdatesPerTrigger = sourceConfig.UpdatesPerTrigger;
                this.m_UserUpdatesPerTrigger = sourceConfig.UserUpdatesPerTrigger;
                this.m_TriggerDelaySlices = sourceConfig.TriggerDelaySlices;
                this.m_PreTriggerSlicesOffset = sourceConfig.PreTriggerSlicesOffset;
                this.m_AlignPvTSpectrogramTrigger = sourceConfig.m_AlignPvTSpectrogramTrigger;
            }
        }
        #endregion

        #region Properties
        public uint UserUpdatesPerTrigger
        {
            get { return m_UserUpdatesPerTrigger; }
            set { m_UserUpdatesPerTrigger = value; }
        }

        public uint UpdatesPerTrigger
        {
            get { return m_UpdatesPerTrigger; }
            set { m_UpdatesPerTrigger = value; }
        }
        public int TriggerDelaySlices
        {
            get { return m_TriggerDelaySlices; }
            set { m_TriggerDelaySlices = value; }
        }

        public uint PreTriggerSlicesOffset
        {
            get { return m_PreTriggerSlicesOffset; }
            set { m_PreTriggerSlicesOffset = value; }
        }

        public bool AlignPvTSpectrogramTrigger
        {
            get { return m_AlignPvTSpectrogramTrigger; }
            set { m_AlignPvTSpectrogramTrigger = value; }
        }

        #endregion
    }

    /// <summary>
    /// Hardware FFT capture settings. The class adds no fields, so its copy is just the inherited
    /// one and only the request type differs.
    /// </summary>
    public class SacqHardwareFFTConfig : SacqIQConfig
    {
        public override void copyFrom(SacqBaseConfig source)
        {
            base.copyFrom(source);
        }

        public SacqHardwareFFTConfig()
            : base()
        {
            this.m_SacqReqType = SacqReqTypes.HardwareFFTAcq;
        }
    }

    /// <summary>
    /// IQ streaming settings: an update rate, an overload-status polling rate, and a stream length
    /// that starts at 0.
    /// </summary>
    public class SacqIQStreamConfig : SacqIQConfig
    {
        #region members
        private double m_UpdateRate;
        private double m_OverloadStatusPollingRate;
        private long m_StreamLength = 0;
        #endregion
        #region Utilities
        /// <summary>
        /// Base copy first, then the three stream fields, but only when source is a stream config.
        /// With any other source they keep their current values.
        /// </summary>
        public override void copyFrom(SacqBaseConfig source)
        {
            base.copyFrom(source);

            SacqIQStreamConfig iqSource = source as SacqIQStreamConfig;
            if (iqSource != null)
            {
                this.m_UpdateRate = iqSource.m_UpdateRate;
                this.m_OverloadStatusPollingRate = iqSource.m_OverloadStatusPollingRate;
                this.m_StreamLength = iqSource.m_StreamLength;
            }
        }

        #endregion

        #region Construction
        /// <summary>
        /// Set after base() so IQStreamAcq is the request type a new instance reports.
        /// </summary>
        public SacqIQStreamConfig()
            : base()
        {
            this.m_SacqReqType = SacqReqTypes.IQStreamAcq;
        }
        #endregion

        public double UpdateRate
        {
            get { return m_UpdateRate; }
            set { m_UpdateRate = value; }
        }
        public double OverloadStatusPollingRate
        {
            get { return m_OverloadStatusPollingRate; }
            set { m_OverloadStatusPollingRate = value; }
        }
        public long StreamLength
        {
            get { return m_StreamLength; }
            set { m_StreamLength = value; }
        }
    }
}
