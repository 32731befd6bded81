/*
 * Carries a bucket acquisition result: three bucket counters plus an array of BucketSignal slots
 * sized to SacqBucketConfig.MaxChannelCount, all left null by the constructor. Signals must be
 * attached through Signals, Signal or SetBufferRef before SetDataBufferSize can resize them or
 * AcquiredPoints can read slot 0. copyFrom and SetBufferRef walk this object's slot count and
 * index the source with it, so the source's array must be at least as long.
 */
namespace HADS.SigAcq
{
    using Agilent.Physics;
    using Agilent.SAPhysics.DSPSignal;
    using Agilent.Physics.Logging;

    // Bucket acquisition result structure
    // This class has a method to copy from anoter BucketResult instance
    public class SacqBucketResult : SacqBaseResult
    {
        private int m_StartPoint;   // A start point the way of number of buckets
        private int m_NewlyValid;
        private int m_TotalValid;

        // BucketSignal array
        private BucketSignal[] m_Signals;

        public override void copyFrom(SacqBaseResult source, SacqCopyType copyType)
        {
            SacqBucketResult src = source as SacqBucketResult;
            if (src != null)  // verify dynamic cast
            {
                m_StartPoint = src.m_StartPoint;
                m_NewlyValid = src.m_NewlyValid;
                m_TotalValid = src.m_TotalValid; 

                // ShallowNoSignal stops here, so only the three counters and the base fields
                // change and the signal slots stay as they are.
                if (copyType != SacqCopyType.ShallowNoSignal)
                {
                    switch (copyType)
                    {
                        case SacqCopyType.Deep:
                            for (int i = 0; i < m_Signals.Length; i++)
                            {
                                // A deep copy only fills buffers that both sides already own; a
                                // slot that is null or has no Data on either side is skipped
                                // rather than created.
                                if (m_Signals[i] != null && m_Signals[i].Data != null && src.m_Signals[i] != null && src.m_Signals[i].Data != null)
                                {
                                    m_Signals[i].CopyFrom(src.m_Signals[i]);
                                }
                            }
                        break;

                        case SacqCopyType.Shallow:
                        default:
                            // A shallow copy makes both results share the same BucketSignal
                            // objects, so later writes through either one are seen by both.
                            for (int i = 0; i < m_Signals.Length; i++)
                            {
                                m_Signals[i] = src.m_Signals[i];
                            }
                            break;
                    }
                }
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, "Warning: SacqBucketResult::copyFrom()source not same type.");
            }
            base.copyFrom(source, copyType);
        }

        public override void SetBufferRef(SacqBaseResult src)
        {
            // A direct cast: a source of another result type throws here instead of being traced
            // as in copyFrom.
            SacqBucketResult source = (SacqBucketResult)src;
            for (int i = 0; i < m_Signals.Length; i++)
            {
                m_Signals[i] = source.m_Signals[i];
            }
        }

        public override void SetDataBufferSize(SacqBaseConfig config)
        {
            SacqBucketConfig bucketConfig = config as SacqBucketConfig;
            int numOfSigs;
            
            // Example: NumDetectors 3 with enough slots resizes slots 0 to 2. NumDetectors 0, or
            // more detectors than slots, falls back to walking every slot.
            if(bucketConfig != null && bucketConfig.NumDetectors > 0 && m_Signals.Length >= bucketConfig.NumDetectors)
            {
                numOfSigs = bucketConfig.NumDetectors;
            }
            else
            {
                numOfSigs = m_Signals.Length;
            }
            
            // resize buffer
            for (int i = 0; i < numOfSigs; i++)
            {
                if(m_Signals[i] != null && bucketConfig != null)
                {
                    // bucketConfig is null for another config type, in which case the signals
                    // keep their current size.
                    m_Signals[i].Resize(bucketConfig.AcquisitionPoints);
                }
            }
        }

        public SacqBucketResult()
        {
            m_Signals = new BucketSignal[SacqBucketConfig.MaxChannelCount];
        }

        public int StartPoint
        {
            get { return m_StartPoint; }
            set { m_StartPoint = value; }
        }

        public int NewlyValid
        {
            get { return m_NewlyValid; }
            set { m_NewlyValid = value; }
        }

        public int TotalValid
        {
            get { return m_TotalValid; }
            set { m_TotalValid = value; }
        }

        // Overload base retrieved PointData field to point to Bucket Signal RBW field.
        public override int AcquiredPoints
        {
            get
            {
                // Slot 0 stands for the whole result, so it must hold a signal before this
                // property is read or set.
                return m_Signals[0].NumberOfPoints;
            }
            set
            {
                m_Signals[0].NumberOfPoints = value;
            }
        }

        public BucketSignal Signal
        {
            get { return m_Signals[0]; }
            set { m_Signals[0] = value; }
        }

        public BucketSignal[] Signals
        {
            get { return m_Signals; }
            set { m_Signals = value; }
        }
    }
}
