/*
 * Defines the interface the manager uses to drive a trigger output router, with virtual properties
 * and measuring hooks that do nothing unless a subclass overrides them. It also holds the mux
 * selection values that subclasses write to hardware.
 */
using Agilent.Physics;

namespace HADS
{
    public abstract class TriggerOutRouter : LogicalMeasHW
    {
        #region public virtual properties
        /// <summary>
        /// Write-only; the base setter discards the value.
        /// </summary>
        public virtual TriggerOutType Trigger1Out { set { } }
        public virtual TriggerOutType Trigger2Out { set { } }
        public virtual TriggerOutType PxiTriggerOut { set { } }

        /// <summary>
        /// The base getters return fixed defaults rather than anything set.
        /// </summary>
        public virtual TriggerOutPolarity Trigger1OutPolarity { get { return TriggerOutPolarity.Normal; } set { } }
        public virtual TriggerOutPolarity Trigger2OutPolarity { get { return TriggerOutPolarity.Normal; } set { } }
        public virtual TriggerOutPolarity PxiTriggerOutPolarity { get { return TriggerOutPolarity.Normal; } set { } }

        public virtual TriggerSource Trigger1Source { get { return TriggerSource.InternalSweep; } set { } }
        public virtual TriggerSource Trigger2Source { get { return TriggerSource.InternalSweep; } set { } }

        /// <summary>
        /// The base value 0 is returned regardless of any set.
        /// </summary>
        public virtual int PxiTriggerOutMux { get { return 0; } set { } }
        #endregion

        /// <summary>
        /// Called around a measurement; the Toronado router drives its CPU-out latches from these.
        /// </summary>
        public virtual void MeasuringStarted() { }
        public virtual void MeasuringStopped() { }

        /// <summary>
        /// The Toronado router writes these as their integer values to its mux latches, so
        /// renumbering a member changes what reaches the hardware; 16 and 19 to 22 have no member.
        /// </summary>
        public enum TrigOutputMux
        {
            SweepArm = 0,
            SweepTrigInput = 1,
            ArmQualSweepTrigPulse = 2,
            SweepOn = 3,
            IntSwp = 4,
            CountSweep = 5,
            RxBncOut = 6,
            FrameTrigPulse = 7,
            GateArm = 8,
            GateTrigInput = 9,
            ArmQualGateTrigPulse = 10,
            Gate = 11,
            AuxTrig = 12,
            MagnitudeTrig = 13,
            BucketLSB = 14,
            BucketDonePulse = 15,
            DifEnable = 17,
            CpuOut = 18,
            GateArmNotSynched = 23,
            GateTrigNotSynched =24
        };
    }
}
