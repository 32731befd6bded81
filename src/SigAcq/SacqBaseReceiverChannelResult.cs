/*
 * Holds the per-channel figures an acquisition reports alongside its samples: point count, sample
 * rate, trigger interpolator time, overload and FIR over-range flags, and 32-bit packing.
 * Subclasses add a signal of their own and end their copyFrom overloads by calling copyFrom here,
 * so these six fields travel with every copy whatever happens to the signal.
 */
using System;
using System.Diagnostics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.DSPSignal;
using Agilent.Physics;
using Agilent.SAPhysics;

namespace HADS.SigAcq
{
    public class SacqBaseReceiverChannelResult
    {
        #region data
        private Int32 m_AcquiredPoints;
        private double m_SampleRate;
        private double m_TriggerInterpolatorTimeInSecs;
        private bool m_OverLoadDetected;
        private bool m_FirOverRangeDetected;
        private bool m_BitPacking32Bits;
        #endregion
        #region constructor
        public SacqBaseReceiverChannelResult()
        {
        }
        #endregion
        #region property accessors
        /// <summary>
        /// Virtual, so a subclass can supply the count in its own way instead of the stored field.
        /// </summary>
        public virtual Int32 AcquiredPoints { get { return m_AcquiredPoints; } set { m_AcquiredPoints = value; } }
        public double SampleRate { get { return m_SampleRate; } set { m_SampleRate = value; } }
        public double TriggerInterpolatorTimeInSecs { get { return m_TriggerInterpolatorTimeInSecs; } set { m_TriggerInterpolatorTimeInSecs = value; } }
        public bool OverLoadDetected { get { return m_OverLoadDetected; } set { m_OverLoadDetected = value; } }
        public bool FirOverRangeDetected { get { return m_FirOverRangeDetected; } set { m_FirOverRangeDetected = value; } }
        public bool BitPacking32Bits { get { return m_BitPacking32Bits; } set { m_BitPacking32Bits = value; } }
        #endregion

        /// <summary>
        /// Copies all six fields by value. A null source changes nothing and only writes a critical
        /// trace entry, so the caller gets no error back.
        /// </summary>
        public virtual void copyFrom(SacqBaseReceiverChannelResult source)
        {
            if (source != null)
            {
                m_AcquiredPoints = source.m_AcquiredPoints;
                m_SampleRate = source.m_SampleRate;
                m_TriggerInterpolatorTimeInSecs = source.m_TriggerInterpolatorTimeInSecs;
                m_OverLoadDetected = source.m_OverLoadDetected;
                m_FirOverRangeDetected = source.m_FirOverRangeDetected;
                m_BitPacking32Bits = source.m_BitPacking32Bits;
            }
            else
            {
                Agilent.Physics.Logging.PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Warning: SacqBaseReceiverChannelResult::copyFrom source was set to null.");
            }
        }
    }
}
