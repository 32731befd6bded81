/*
 * Base logical measurement hardware holding an internal-sweep-enable latch and a segmented pool of
 * double buffers. Bind binds only the latch. Nested BandwidthInfo caches a gain delta with an
 * expiry interval and treats the default DateTime as never stamped.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;
using Keysight.SAPhysics.CaptureObject;

namespace HADS.SigAcq
{
	public class SnapshotAlignment : LogicalMeasHW
	{
		/// <summary>
		/// Not created here; Bind dereferences it, so it must be assigned before Bind is called.
		/// </summary>
		public Latch ml_IntSwpEnable;

		protected SegmentedMemoryPool<double> m_SegmentedMemoryPool;

		public class BandwidthInfo
		{
			double m_Delta;
			DateTime m_TimeStamp;
			readonly TimeSpan m_Interval;

			/// <summary>
			/// Uses the same ten-minute interval as the one ResBwSwitchingGainLite passes
			/// explicitly.
			/// </summary>
			public BandwidthInfo()
			{
				m_Delta = 0.0;
				m_TimeStamp = new DateTime();  // setting TimeStamp to zero causes Expired to return true;
				m_Interval = new TimeSpan(0, 10, 0);
			}

			public BandwidthInfo(TimeSpan interval)
			{
				m_Delta = 0.0;
				m_TimeStamp = new DateTime();  // setting TimeStamp to zero causes Expired to return true;
				m_Interval = interval;
			}

			public double Delta
			{
				get { return m_Delta; }
				set { m_Delta = value; }
			}

			public bool Expired
			{
				get
				{
					if (m_TimeStamp == new DateTime())
						return true;
					// Uses local time; for example, stamped at 12:00:00 with a 10-minute interval,
					// Expired becomes true at 12:10:00 or later.
					TimeSpan expired = System.DateTime.Now - m_TimeStamp;
					return (expired >= m_Interval);
				}
			}

			public void StampTime()
			{
				m_TimeStamp = System.DateTime.Now;
			}

			public void ResetTime()
			{
				// Returns the entry to the unstamped state so Expired is true again.
				m_TimeStamp = new DateTime();
			}
		}

		public SnapshotAlignment()
		{
			m_SegmentedMemoryPool = new SegmentedMemoryPool<double>(MemoryManager.ArrayManagerDouble);
		}

		public override void Bind(HardwareManager hardwareManager)
		{
			ml_IntSwpEnable.Bind(hardwareManager);
		}

	}
}
