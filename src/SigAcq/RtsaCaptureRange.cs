using System;
using System.Linq;

using Agilent.Physics.Interfaces;
using Agilent.Physics.Analyzers.Interfaces;

using HADS.RunTime;

namespace HADS.SigAcq {
	/// <summary>
	/// This class holds one range of available slices in a buffer
	/// The spectrogram and PvT data are saved in the same buffer and have different ranges that can be held
	/// in the ranges list parameter.
	/// </summary>
	public class RtsaCaptureRange : IComparable<RtsaCaptureRange> {
		private long m_First;
		private long m_Last;
		private long m_SpillOver;
		private bool m_IsSpectrum;


		/// <summary>
		/// Constructor that extracts values from parameters of an RtsaCaptureInfo instance
		/// </summary>
		/// <param name="info"></param>
		public RtsaCaptureRange(RtsaCaptureInfo info, bool useSpectrum) {
			m_IsSpectrum = useSpectrum;
			if ( m_IsSpectrum ) {
				m_First = info.FirstSpectrogramSlice;
				// Last is inclusive. A count of 0 gives Last = First - 1, an empty range.
				m_Last = info.FirstSpectrogramSlice + info.NumSpectrogramSlices - 1;
				m_SpillOver = info.SpectrogramSlicesSpillOver;
			} else {
				m_First = info.FirstPvTSlice;
				m_Last = info.FirstPvTSlice + info.NumPvTSlices - 1;
				m_SpillOver = info.PvTSlicesSpillOver;
			}
		}

		/// <summary>
		/// Constructor that sets range directly to argument values
		/// </summary>
		/// <param name="first"></param>
		/// <param name="last"></param>
		public RtsaCaptureRange( uint first, uint last, bool useSpectrum ) {
			m_First = first;
			m_Last = last;
			// Ranges built from explicit bounds have no spill region.
			m_SpillOver = 0;
			m_IsSpectrum = useSpectrum;
		}

		/// <summary>
		/// First valid slice (absolute buffer index) available in this range
		/// </summary>
		public long FirstSlice {
			get { return m_First; }
		}

		/// <summary>
		/// Last valid slice (absolute buffer index) available in this range, not including the spill region
		/// </summary>
		public long LastSlice {
			get { return m_Last; }
		}

		/// <summary>
		/// Last slice (absolute buffer indexing) available in this range, including the spill region
		/// </summary>
		public long EndingSlice {
			// Spill is added to the current Last, so it moves with Trim.
			get { return m_Last + m_SpillOver; }
		}

		/// <summary>
		/// Allows the range to be reduced to exclude slices outside the range in the input parameters
		/// </summary>
		/// <param name="newFirst"></param>
		/// <param name="newLast"></param>
		public void Trim( long newFirst, long newLast ) {
			// Only the bounds change; the spill-over and the kind are kept.
			m_First = newFirst;
			m_Last = newLast;
		}

		/// <summary>
		/// Indicates if this range is for the spectrum or PvT data
		/// </summary>
		public bool IsSpectrum {
			get { return m_IsSpectrum; }
		}

		/// <summary>
		/// Ranges are compared so that ranges for spectrum data come before ranges for PvT data
		/// and within either of those groups compared by starting slice index then ending value if starting index is the same.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public int CompareTo( RtsaCaptureRange other ) {
			int retVal = 0;
			// Spill-over is ignored. Ranges of the same kind with equal bounds compare equal, so a
			// SortedList keyed on them rejects the second one.
			if ( ( m_First == other.m_First ) && ( m_Last == other.m_Last ) && ( m_IsSpectrum == other.m_IsSpectrum ) ) {
				retVal = 0;
			} else if ( ( m_IsSpectrum == true ) && (other.m_IsSpectrum == false ) ) {
				retVal = -1;
			} else if ( ( m_IsSpectrum == false ) && ( other.m_IsSpectrum == true ) ) {
				retVal = 1;
			} else if ( m_First < other.m_First ) {
				retVal = -1;
			} else if ( m_First > other.m_First ) {
				retVal = 1;
			} else if ( m_Last < other.m_Last ) {
				retVal = -1;
			} else {
				// Reached only when First matches and this Last is larger.
				retVal = 1;
			}
			return retVal;
		}
	}
}
