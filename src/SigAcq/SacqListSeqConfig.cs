using System;
using Agilent.Physics;
using Agilent.Physics.Logging;
using System.Diagnostics;

namespace HADS.SigAcq
{
    /// <summary>
    /// Used to configure a list or sequence signal acquisition.
    /// </summary>
    public class SacqListSeqConfig : SacqBaseConfig
    {
        public DataAvailableDelegate DataAvailableMethod;
        public AcquisitionCompleteDelegate AcquisitionCompleteMethod;
        public System.EventHandler SequencePreparedMethod;

        /// <summary>
        /// Copy all the data from one acquisition to another then call copyFrom() in the base class.
        /// </summary>
        /// <param name="source"></param>
        public override void copyFrom(SacqBaseConfig source)
        {
            // Any other source type copies only the base part and writes an informational trace.
            SacqListSeqConfig src = source as SacqListSeqConfig;
            if (src != null)
            {
                // The array is reallocated only when it is too small, so an existing larger array
                // is reused. Entries beyond the new count keep their old objects untouched.
                if (m_NumAcquisitions < src.m_NumAcquisitions)
                {
                    m_Acquisitions = new SacqListSeqAcqConfig[src.m_NumAcquisitions];
                }
                m_NumAcquisitions = src.m_NumAcquisitions;
                for (int i = 0; i < m_NumAcquisitions; i++)
                {
                    // Slots left empty by a fresh allocation are filled before copying, so each
                    // entry is a separate object from the source's entry.
                    if (m_Acquisitions[i] == null)
                    {
                        m_Acquisitions[i] = new SacqListSeqAcqConfig();
                    }
                    // This requires the source array to hold at least NumAcquisitions non-null
                    // entries, or the copy fails.
                    m_Acquisitions[i].copyFrom(src.m_Acquisitions[i]);
                }
                this.m_InternalTriggerOutput = src.m_InternalTriggerOutput;
                // The callbacks are shared by reference, not duplicated.
                this.DataAvailableMethod = src.DataAvailableMethod;
                this.AcquisitionCompleteMethod = src.AcquisitionCompleteMethod;
                this.SequencePreparedMethod = src.SequencePreparedMethod;
            }
            else
            {
                PhysicsTrace.Trace(TraceEventType.Information, "SacqListSeqConfig::copyFrom()source not same type.");
            }
            base.copyFrom(source);
        }
        /// <summary>
        /// Constructor.  Sets m_SacqReqType.
        /// </summary>
        public SacqListSeqConfig()
        {
            // Defaults for a list or sequence acquisition: continuous capture and an arbitrary
            // sample rate are on, gating is off, and the trigger route is FeldsparReceiver.
            m_NumAcquisitions = 0;
            m_SacqReqType = SacqReqTypes.ListSeqAcq;
            this.PointOffset = 0;
            this.IfWideMax = false;
            this.IfBwType = IfBwTypeSELECT.ifbwFLATTOP;
            this.IsCalCapture = false;
            this.UseAcqThread = false;
            this.VideoDecimation = 1;
            this.VideoDecimationMode = AutoManual.Auto;
            this.FeGain = 0;
            this.StartFreqRfFlatGain = 0;
            this.AdcDitherMode = ADCDitherMode.Off;
            this.SpectralInversion = true;
            this.UseCorrections = true;
            this.UsePrefilterCompensation = true;
            this.RecycleMode = OffLowMedHigh.Off;
            this.emiBand = Agilent.Physics.EmiBand.None;
            this.ContinuousCapture = true;
            this.IsFirstAcquisition = true;
            this.ArbitrarySampleRate = true;
            // These assignments go through the base GateConfig and TriggerConfig, so those objects
            // must already exist when the base constructor finishes.
            this.GateConfig.GateSource = Agilent.Physics.GateSource.None;
            this.TriggerConfig.AutoTrigger = 0;
            this.TriggerConfig.FramePeriod = 0;
            this.TriggerConfig.FrameTrigOffset = 0;
            this.TriggerConfig.VideoScale = 1;
            this.TriggerConfig.VideoOffset =0;
            this.TriggerConfig.FrameSyncMode = Agilent.Physics.PeriodTrigSyncSource.None;
            this.TriggerConfig.ForceFrameTrigSync = false;
            this.TriggerConfig.TrigData = SacqTriggerConfig.TrigDataType.LogMag;
            this.TriggerConfig.UseSettled = true;
            this.TriggerConfig.VbwActive = false;
            this.TriggerConfig.RelativeWBBurstTrigger = false;
            this.TriggerConfig.RelativeWBBurstTriggerPeakHoldTime = 0.1;
            this.TriggerConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
            
        }
        /// <summary>
        /// The number of list or sequence acquisitions used in this configuration.
        /// </summary>
        public int NumAcquisitions
        {
            get { return m_NumAcquisitions; }
            set { m_NumAcquisitions = value; }
        }
        /// <summary>
        /// The list of list or sequence acquisitions used in this configuration.
        /// </summary>
        public SacqListSeqAcqConfig[] Acquisitions
        {
            get { return m_Acquisitions; }
            set { m_Acquisitions = value; }
        }
        /// <summary>
        /// (Unused)TRUE to trigger output internal - put here as this is a
        /// pseudo completely defined data acquisition for all the settings
        /// </summary>
        public bool InternalTriggerOutput
        {
            get { return m_InternalTriggerOutput; }
            set { m_InternalTriggerOutput = value; }
        }
        /// <summary>
        /// Copy this acquisition's configuration parameters into the 
        /// SacqBaseConfig class (to allow VSAApp to see these settings too)
        /// </summary>
        /// <param name="acqIndex">Zero based acquistion index</param>
        public void SetBaseFromAcquisition(int acqIndex)
        {
            this.AcquisitionPoints = Acquisitions[acqIndex].AcquisitionPoints;
            this.IfBw = this.Acquisitions[acqIndex].IFBW;
            // The sample time is the reciprocal of the sample rate, for example 1.0 / 50e6 gives
            // 2e-8 s. A rate of 0 yields infinity and does not throw.
            this.SampleTime = 1.0 / this.Acquisitions[acqIndex].SampleRate;
            // Only index 0 is flagged as the first acquisition; the index must be within the
            // Acquisitions array.
            IsFirstAcquisition = (acqIndex == 0);
            this.TriggerConfig.copyFrom(this.Acquisitions[acqIndex].TriggerConfig);
        }

        private int m_NumAcquisitions;
        private SacqListSeqAcqConfig[] m_Acquisitions;
        private bool m_InternalTriggerOutput;
    }
}
