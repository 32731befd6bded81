/*
 * Holds gated-sweep, gate-frame and tracking-generator settings in a mutable object that each
 * acquisition config holds one of. The constructor routes most defaults through the public
 * setters. copyFrom overwrites every field from another instance. It clones the two per-gate
 * arrays so the copy does not share them with its source. The TypeConverter attribute lets
 * property-grid editors expand the object in place.
 */
using System.ComponentModel;

namespace HADS.SigAcq
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SacqGateConfig
    {
        //--- Gated sweep specific additions
        private Agilent.Physics.GateType m_gateType;
        private Agilent.Physics.GateSlope m_gateSlope;
        private double m_gateLevel;
        private double m_gateDelay;
        private double m_gateDuration;
        /// <summary>
        /// Per-gate arrays that start null, because the constructor never sets them. The setters
        /// store the caller's array itself, while copyFrom stores a clone.
        /// </summary>
        private double[] m_GateDurationsSec;
        private bool m_ExactNumberOfGates;
        private uint[] m_GateDurationsCount;
        private Agilent.Physics.GateMethod m_gateMethod;
        private Agilent.Physics.GateSource m_gateSource;
        /// <summary>
        /// GateGlitchMaskHigh, GateGlitchMaskLow, ExactNumberOfGates, ClearDetectorsBetweenGates
        /// and NBuckets are not set in the constructor, so a new instance has the CLR defaults of 0
        /// or false for them.
        /// </summary>
        private double m_GateGlitchMaskHigh;
        private double m_GateGlitchMaskLow;
        private Agilent.Physics.GateSource m_GateSource2;
        /// <summary>
        /// Typed with the trigger config's data-type enum. It is exposed as the TrigData property
        /// and defaults to LogMag.
        /// </summary>
        private SacqTriggerConfig.TrigDataType m_GateTrigDataType;
        private Agilent.Physics.PeriodTrigSyncSource m_GateFrameSyncMode;
        private bool m_SoftwareGateControl;
        private double m_GateFramePeriod;
        private double m_GateFrameTrigOffset;
        private double m_FrameGlitchMaskHigh;
        private double m_FrameGlitchMaskLow;
        /// <summary>
        /// Default to 1 and 0 in the constructor. Any other zero-initialised double here would
        /// start VideoScale at 0 instead.
        /// </summary>
        private double m_VideoScale;
        private double m_VideoOffset;
        /// <summary>
        /// These inline initialisers are repeated in the constructor with the same values. The
        /// constructor body runs after them, so its values are what a new instance ends up with.
        /// </summary>
        private double m_GateHoldoff = 0;
        private int m_AvgDetectorChannels = 0;
        private double m_GateRecovery = 0; 
        private double m_GateRecovery2 = 0;
        private bool m_TGState;
        private Agilent.Physics.SourceTriggerSource m_TGTriggerType;
        private bool m_AlternatingGateSource = false;
        private int m_GateAltTrigStretch = 0;
        private int m_GateRecoveryStretch = 0;
        private bool m_ClearDetectorsBetweenGates = false;
        /// <summary>
        /// Independent of SacqBaseConfig.ContinuousCapture. Both flags exist, the base copy
        /// transfers each one separately, and nothing here keeps them equal.
        /// </summary>
        private bool m_ContinuousCapture=false;
        private bool m_RFPreselStepMode = false;
        private int m_NBuckets;

        /// <summary>
        /// Sets defaults through the public setters: standard gate type, positive slope, log-amp
        /// method, RF source for both gate sources, and frame sync mode. Level, delay, duration,
        /// frame, holdoff, recovery and stretch values are 0, with the TG off on its built-in
        /// trigger. The setters only store values, so their order here has no effect.
        /// </summary>
        public SacqGateConfig()
        {
            GateType = Agilent.Physics.GateType.GTStandard;
            GateSlope = Agilent.Physics.GateSlope.GSPositive;
            GateMethod = Agilent.Physics.GateMethod.GMLogAmp;
            GateSource = Agilent.Physics.GateSource.GSRF;
            TrigData = SacqTriggerConfig.TrigDataType.LogMag;
            FrameSyncMode = Agilent.Physics.PeriodTrigSyncSource.PSFrame;
            SoftwareGateControl = false;

            GateLevel = 0;
            GateDelay = 0;
            GateDuration = 0;
            FramePeriod = 0;
            FrameTrigOffset = 0;
            FrameGlitchMaskHigh = 0;
            FrameGlitchMaskLow = 0;

            VideoScale = 1;
            VideoOffset = 0;

            GateHoldoff = 0;
            AvgDetectorChannels = 0;

            GateRecovery = 0;
            GateRecovery2 = 0;

            GateSource2 = Agilent.Physics.GateSource.GSRF;
            AlternatingGateSource = false;

            TGState = false;
            TGTriggerType = Agilent.Physics.SourceTriggerSource.SSBuiltIn;

            GateAltTrigStretch = 0;
            GateRecoveryStretch = 0;

            ContinuousCapture = false;

            RFPreselStepMode = false;
        }
        public Agilent.Physics.GateType GateType
        {
            get { return m_gateType; }
            set { m_gateType = value; }
        }
        public Agilent.Physics.GateSlope GateSlope
        {
            get { return m_gateSlope; }
            set { m_gateSlope = value; }
        }

        public double GateLevel
        {
            get { return m_gateLevel; }
            set { m_gateLevel = value; }
        }
        public double GateDelay
        {
            get { return m_gateDelay; }
            set { m_gateDelay = value; }
        }
        public double GateDuration
        {
            get { return m_gateDuration; }
            set { m_gateDuration = value; }
        }
        /// <summary>
        /// The getter returns the stored array, not a copy, so a caller that edits its elements
        /// changes this config directly. Only copyFrom produces an independent array.
        /// </summary>
        public double[] GateDurationsSec
        {
            get { return m_GateDurationsSec; }
            set { m_GateDurationsSec = value; }
        }
        public bool ExactNumberOfGates 
        {
            get { return m_ExactNumberOfGates; }
            set { m_ExactNumberOfGates = value; }
        }
        /// <summary>
        /// Shares the rules of GateDurationsSec: it starts null, the getter and setter expose the
        /// stored array, and copyFrom clones it.
        /// </summary>
        public uint[] GateDurationsCount
        {
            get { return m_GateDurationsCount; }
            set { m_GateDurationsCount = value; }
        }
        public Agilent.Physics.GateMethod GateMethod
        {
            get { return m_gateMethod; }
            set { m_gateMethod = value; }
        }
        public Agilent.Physics.GateSource GateSource
        {
            get { return m_gateSource; }
            set { m_gateSource = value; }
        }

        public double GateGlitchMaskHigh
        {
            get { return m_GateGlitchMaskHigh; }
            set { m_GateGlitchMaskHigh = value; }
        }
        public double GateGlitchMaskLow
        {
            get { return m_GateGlitchMaskLow; }
            set { m_GateGlitchMaskLow = value; }
        }
                
        public Agilent.Physics.GateSource GateSource2
        {
            get { return m_GateSource2; }
            set { m_GateSource2 = value; }
        }

        public SacqTriggerConfig.TrigDataType TrigData
        {
            get { return m_GateTrigDataType; }
            set { m_GateTrigDataType = value; }
        }
        public double FramePeriod
        {
            get { return m_GateFramePeriod; }
            set { m_GateFramePeriod = value; }
        }

        public Agilent.Physics.PeriodTrigSyncSource FrameSyncMode
        {
            get { return m_GateFrameSyncMode; }
            set { m_GateFrameSyncMode = value; }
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
        public bool SoftwareGateControl
        {
            get { return m_SoftwareGateControl; }
            set { m_SoftwareGateControl = value; }
        }

        public double FrameTrigOffset
        {
            get { return m_GateFrameTrigOffset; }
            set { m_GateFrameTrigOffset = value; }
        }

        public double VideoScale
        {
            get { return m_VideoScale; }
            set { m_VideoScale = value; }
        }
        public double VideoOffset
        {
            get { return m_VideoOffset; }
            set { m_VideoOffset = value; }
        }
        
        public double GateHoldoff
        {
            get { return m_GateHoldoff; }
            set { m_GateHoldoff = value; }
        }
        public int AvgDetectorChannels
        {
            get { return m_AvgDetectorChannels; }
            set { m_AvgDetectorChannels = value; }
        }
        public double GateRecovery
        {
            get { return m_GateRecovery; }
            set { m_GateRecovery = value; }
        }
        public double GateRecovery2
        {
            get { return m_GateRecovery2; }
            set { m_GateRecovery2 = value; }
        }

        public bool AlternatingGateSource
        {
            get { return m_AlternatingGateSource; }
            set { m_AlternatingGateSource = value; }
        }

        public int GateAltTrigStretch
        {
            get { return m_GateAltTrigStretch; }
            set { m_GateAltTrigStretch = value; }
        }

        public int GateRecoveryStretch
        {
            get { return m_GateRecoveryStretch; }
            set { m_GateRecoveryStretch = value; }
        }

        public bool ClearDetectorsBetweenGates
        {
            get { return m_ClearDetectorsBetweenGates; }
            set { m_ClearDetectorsBetweenGates = value; }
        }
        public bool TGState
        {
            get { return m_TGState; }
            set { m_TGState = value; }
        }
        public Agilent.Physics.SourceTriggerSource TGTriggerType
        {
            get { return m_TGTriggerType; }
            set { m_TGTriggerType = value; }
        }
        public bool RFPreselStepMode
        {
            get { return m_RFPreselStepMode; }
            set { m_RFPreselStepMode = value; }
        }
        /// <summary>
        /// Copied by copyFrom along with everything else.
        /// </summary>
        public bool ContinuousCapture
        {
            get { return m_ContinuousCapture; }
            set { m_ContinuousCapture = value; }
        }
        public int NBuckets
        {
            get { return m_NBuckets; }
            set { m_NBuckets = value; }
        }
        #region others
        /// <summary>
        /// Method to copy GateConfig using input GateConfig.
        /// </summary>
        /// <param name="source"> Source GateConfig which we want to copy</param>
        public void copyFrom(SacqGateConfig source)
        {
            // source must be non-null, since there is no check and the first read would throw
            // NullReferenceException. Values are read through a mix of fields and properties.
            // Every property in this class is a plain pass-through, so both routes give the same
            // value.
            this.m_NBuckets = source.NBuckets;
            this.m_gateType = source.m_gateType;
            this.m_gateSlope = source.m_gateSlope;
            this.m_gateMethod = source.m_gateMethod;
            this.m_gateSource = source.m_gateSource;
            this.m_GateGlitchMaskHigh = source.GateGlitchMaskHigh;
            this.m_GateGlitchMaskLow = source.GateGlitchMaskLow;
            this.m_GateTrigDataType = source.m_GateTrigDataType;
            this.m_GateFrameSyncMode = source.m_GateFrameSyncMode;
            this.m_SoftwareGateControl = source.m_SoftwareGateControl;
            this.m_gateLevel = source.m_gateLevel;
            this.m_gateDelay = source.m_gateDelay;
            this.m_gateDuration = source.m_gateDuration;
            this.m_GateFramePeriod = source.m_GateFramePeriod;
            this.m_GateFrameTrigOffset = source.m_GateFrameTrigOffset;
            this.m_FrameGlitchMaskHigh = source.m_FrameGlitchMaskHigh;
            this.m_FrameGlitchMaskLow = source.m_FrameGlitchMaskLow;
            this.m_VideoScale = source.m_VideoScale;
            this.m_VideoOffset = source.m_VideoOffset;
            this.m_GateHoldoff = source.m_GateHoldoff;
            this.m_AvgDetectorChannels = source.AvgDetectorChannels;
            this.m_GateRecovery = source.m_GateRecovery;
            this.m_GateRecovery2 = source.m_GateRecovery2;
            this.m_TGState = source.m_TGState;
            this.m_TGTriggerType = source.m_TGTriggerType;
            this.m_AlternatingGateSource = source.AlternatingGateSource;
            this.m_GateAltTrigStretch = source.GateAltTrigStretch;
            this.m_GateRecoveryStretch = source.GateRecoveryStretch;
            this.m_ClearDetectorsBetweenGates = source.ClearDetectorsBetweenGates;
            this.m_GateSource2 = source.GateSource2;
            this.m_ContinuousCapture = source.ContinuousCapture;
            this.m_RFPreselStepMode = source.RFPreselStepMode;
            this.m_ExactNumberOfGates = source.ExactNumberOfGates;
            // Array.Clone makes a new array with the same elements. Because double is a value
            // type, later edits to either array do not reach the other. For example, a source of
            // {0.001, 0.002} gives a separate {0.001, 0.002}. A null source array stays null
            // rather than becoming an empty array.
            if (source.m_GateDurationsSec != null)
                this.m_GateDurationsSec = (double[])source.m_GateDurationsSec.Clone();
            else
                this.m_GateDurationsSec = null;

            // Same rule for the uint counts: a clone when present, otherwise null, so the copied
            // gate count matches the source's.
            if (source.m_GateDurationsCount != null)
                this.m_GateDurationsCount = (uint[])source.m_GateDurationsCount.Clone();
            else
                this.m_GateDurationsCount = null;
        }
        #endregion
    }
}
