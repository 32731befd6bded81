/*
 * Holds a list sequence result: the per-acquisition results plus one TimeRecordSignal. copyFrom
 * handles the acquisitions array and the signal separately, each according to copyType.
 * SetBufferRef shares only the signal. SetDataBufferSize sizes the signal to the total number of
 * power accumulations over all configured acquisitions.
 */
namespace HADS.SigAcq
{
	using Agilent.Physics.Logging;
	using HADS.SigAcq;
	using Agilent.SAPhysics.DSPSignal;

	// List sequence result structure
	// This class has a method to copy from anoter SacqListSeqResult instance
	public class SacqListSeqResult : SacqBaseResult
	{
		private SacqListSeqAcqResult[] m_Acquisitions;
		private TimeRecordSignal m_Signal;

		public override void copyFrom(SacqBaseResult source, SacqCopyType copyType)
		{
			SacqListSeqResult src = source as SacqListSeqResult;
			if (src != null)  // verify dynamic cast
			{
			    switch (copyType)
			    {
			        case SacqCopyType.Deep:
			            {
			                // Deep builds a new array of new entries, each deep-copied from the
			                // source, so the two results share no acquisition objects.
			                Acquisitions = new SacqListSeqAcqResult[src.Acquisitions.Length];
			                for (int i = 0; i < Acquisitions.Length; i++)
			                {
			                    Acquisitions[i] = new SacqListSeqAcqResult();
			                    Acquisitions[i].copyFrom(src.Acquisitions[i], copyType);
			                }
			            }
			            break;

			        case SacqCopyType.Shallow:
			        // ShallowNoSignal also lands here, so it still shares the acquisitions array
			        // and only leaves the signal alone.
			        default:
			            {
			                Acquisitions = src.Acquisitions;
			            }
			            break;
			    }

			    if (copyType != SacqCopyType.ShallowNoSignal)
			        switch (copyType)
			        {
			            case SacqCopyType.Deep:

			                // A deep copy writes into the existing m_Signal; as in the IQ result,
			                // with no signal of its own it falls back to sharing the source signal.
			                if (m_Signal == null)
			                {
			                    m_Signal = src.m_Signal;
			                }
			                else if (!m_Signal.CopyFrom(src.m_Signal))
			                {
			                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "SacqIQResult::copyFrom IQSignal copy returned error.");
			                }
			                break;

			            case SacqCopyType.Shallow:
			            default:
			                // Shallow shares the source's TimeRecordSignal object.
			                m_Signal = src.m_Signal;
			                break;
			        }
			}
			else
			{
			    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, "Warning: SacqListSeqResult::copyFrom()source not same class.");
			}
			base.copyFrom(source, copyType);
		}

		public override void SetBufferRef(SacqBaseResult src)
		{
			// A direct cast with no base call: only the signal reference is taken from the source.
			SacqListSeqResult source = (SacqListSeqResult)src;
			m_Signal = source.m_Signal;      // completion signal returned to App side
		}

		public override void SetDataBufferSize(SacqBaseConfig config)
		{
			int totalPowerAccumulations = 0;

			SacqListSeqConfig MultipleLsaConfig = (SacqListSeqConfig)config;
			// Sums over the first NumAcquisitions entries. For example, accumulations of 10, 20
			// and 5 give a signal of 35 points.
			for (int i = 0; i < MultipleLsaConfig.NumAcquisitions; i++)
				totalPowerAccumulations += MultipleLsaConfig.Acquisitions[i].NumPowerAccumulations;

			if (MultipleLsaConfig != null) // valid new type
				if (m_Signal != null)   // valid signal structure
				{
					m_Signal.Resize(totalPowerAccumulations);
				}
		}

		public TimeRecordSignal Signal
		{
			get { return m_Signal; }
			set { m_Signal = value; }
		}

		public SacqListSeqAcqResult[] Acquisitions
		{
			get { return m_Acquisitions; }
			set { m_Acquisitions = value; }
		}
	}
}
