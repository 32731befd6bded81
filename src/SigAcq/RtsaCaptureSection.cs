using System.Linq;

namespace HADS.SigAcq {
	/// <summary>
	/// This class contains one subset of slices from a capture buffer exist and corresponding metadata 
	/// about the capture conditions at that time.  It also notes the range of relative slice numbers in 
	/// the overall time record range.
	/// </summary>
	public class RtsaCaptureSection {
		/// <summary>
		/// Start is inclusive and End is exclusive. The iterator sets End to the next section's
		/// Start.
		/// </summary>
		private long m_Start;	// starting index relative to start slice of overall block of slices
		private long m_End;		// ending index relative to start slice
		private long m_Slice;	// starting slice index in buffer that Start is aligned with
		private RtsaCaptureInfo m_Info;	// metadata about the capture conditions for this subset of slices

		/// <summary>
		/// Constructor to preset member values
		/// </summary>
		/// <param name="startIn"></param>
		/// <param name="endIn"></param>
		/// <param name="sliceIn"></param>
		/// <param name="infoIn"></param>
		public RtsaCaptureSection(long startIn, long endIn, long sliceIn, RtsaCaptureInfo infoIn) {
			m_Start = startIn;
			m_End = endIn;
			m_Slice = sliceIn;
			m_Info = infoIn;
		}

		public long Start {
			get { return m_Start; }
		}

		public long End {
			get { return m_End; }
		}

		public long Slice {
			get { return m_Slice; }
		}

		public RtsaCaptureInfo Info {
			get { return m_Info; }
		}

		/// <summary>
		/// Allows detection of no data being collected for this subset of slices
		/// </summary>
		public bool IsNull {
			// A null section marks relative slices that no listed range covers.
			get { return m_Info == null; }
		}
	}
}
