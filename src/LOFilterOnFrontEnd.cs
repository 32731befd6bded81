using System.Collections.Generic;
using System.Diagnostics;
using Agilent.Physics.Logging;

namespace HADS
{
	/// <summary>
	/// LO filter switch of the front end: each LO band (segment index) has one switch setting.
	/// The derived class fills m_ValueMap and the index range in Bind, sets m_ValidHardware when
	/// its latches are bound, and writes a setting in SetRouteLOFilter.
	/// </summary>
	public abstract class LOFilterOnFrontEnd : LogicalMeasHW
	{
		/// <summary>
		/// Switch setting by segment index.
		/// </summary>
		protected Dictionary<int, uint> m_ValueMap = new Dictionary<int, uint>();
		protected int m_MinSegIndex;
		protected int m_MaxSegIndex;
		protected bool m_ValidHardware;

		private int m_CurrentSegIndex = -1;

		/// <summary>
		/// The segment index last routed; -1 until a route is set.
		/// </summary>
		public int CurrentSegIndex
		{
			get { return m_CurrentSegIndex; }
		}

		/// <summary>
		/// Routes the LO filter of a segment index. Without bound hardware, or for an index that
		/// has no setting (as -1, no route yet), the route is left as it is.
		/// </summary>
		/// <param name="segIndex">Segment (LO band) index</param>
		public void RouteLOFilter(int segIndex)
		{
			if (!m_ValidHardware)
			{
				return;
			}

			uint setting;
			if (segIndex < m_MinSegIndex || segIndex > m_MaxSegIndex || !m_ValueMap.TryGetValue(segIndex, out setting))
			{
				PhysicsTrace.Trace(TraceEventType.Warning,
					string.Format("LOFilterOnFrontEnd::RouteLOFilter(): No LO filter setting for segment {0}", segIndex));
				return;
			}

			SetRouteLOFilter(setting);
			m_CurrentSegIndex = segIndex;
		}

		/// <summary>
		/// Routes the LO filter for a sweep segment: the LO band index of its first data LO
		/// segment, or its band-break index when it has no LO segment.
		/// </summary>
		/// <param name="segment">Sweep segment</param>
		public void SetupLOFilterRoute(SweepSegmentInfo segment)
		{
			int segIndex = segment.BandBreakIndex;
			foreach (LODataAcqSegment loSegment in segment.LOSegments)
			{
				if (loSegment.SegmentType == SegmentType.DataAcq)
				{
					segIndex = loSegment.LOBandIndex;
					break;
				}
			}

			RouteLOFilter(segIndex);
		}

		/// <summary>
		/// Writes one switch setting to the hardware.
		/// </summary>
		/// <param name="latchSetting">Switch setting</param>
		protected abstract void SetRouteLOFilter(uint latchSetting);
	}
}
