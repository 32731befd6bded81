using System;
using System.Collections.Generic;

using Agilent.Physics.Interfaces;
using Agilent.Physics.Analyzers.Interfaces;

using HADS.RunTime;

namespace HADS.SigAcq {
	/// <summary>
	/// This class supports iterating over sections of a block of available slices in one of potentially 
	/// multiple largely disjoint block(s) in the buffer.  It compares the range for the overall block 
	/// and the ranges held in the list.  
	/// </summary>
	public class RtsaCaptureSectionIterator : IEnumerator<RtsaCaptureSection> {
		/// <summary>
		/// Absolute buffer index of relative slice 0. Sections cover [m_Start, m_Start + m_Length).
		/// </summary>
		private long m_Start;
		private uint m_Length;
		private int m_Index;
		private long m_NextStart;
		private bool m_IsSpectrum;
		private SortedList<RtsaCaptureRange, RtsaCaptureInfo> m_List;
		private RtsaCaptureSection m_Current;

		/// <summary>
		/// Constructor that presets all member variables to the contructor argument values and 
		/// resets the iterator to the starting point of iterating.
		/// </summary>
		/// <param name="startIn"></param>
		/// <param name="lengthIn"></param>
		/// <param name="listIn"></param>
		/// <param name="isSpectrumIn"></param>
		public RtsaCaptureSectionIterator(long startIn, uint lengthIn, SortedList<RtsaCaptureRange, RtsaCaptureInfo> listIn, bool isSpectrumIn ) {
			m_Start = startIn;
			m_Length = lengthIn;
			m_List = listIn;
			m_Index = -1;
			m_NextStart = 0;
			m_Current = null;
			m_IsSpectrum = isSpectrumIn;
		}

		/// <summary>
		/// Access to object for current section in iteration
		/// </summary>
		public RtsaCaptureSection Current {
			get { return m_Current; }
		}
		
		/// <summary>
		/// Required for Enumeration interface
		/// </summary>
		object System.Collections.IEnumerator.Current {
			get { return m_Current; }
		}

		/// <summary>
		/// Required for Enumeration interface, but doesn't do anything - is automatically disposed when out of scope
		/// </summary>
		void IDisposable.Dispose() {
		}

		/// <summary>
		/// Resets the iterator to the start of the objects that will be iterated over
		/// </summary>
		public void Reset() {
			m_Index = -1;
			m_NextStart = 0;
			m_Current = null;
		}

		/// <summary>
		/// Iterates over each slices in the range found in this time record.  It moves across
		/// the values one at a time as each range found to contain slices in the record range is returned
		/// for each subset of contigous ranges.
		/// </summary>
		/// <returns>True to indicate there is more data to process, false to indicate the end of the requested range has been reached.</returns>
		public bool MoveNext() {
			// Each call searches the list again from the beginning, so the first matching range in
			// sort order wins.
			while ( m_NextStart < m_Length ) {
				m_Index = -1;
				foreach ( KeyValuePair<RtsaCaptureRange, RtsaCaptureInfo> pair in m_List ) {
					if ( (pair.Key.FirstSlice <= m_Start + m_NextStart ) && ( pair.Key.LastSlice >= m_Start + m_NextStart ) && (pair.Key.IsSpectrum == m_IsSpectrum ) ) {
						m_Index = m_List.IndexOfKey( pair.Key );
						break;
					}
				}
				if ( m_Index != -1 ) {
					// The end is exclusive and capped at the range's LastSlice + 1. Spill slices
					// are never included. Example: start 100, length 10 and range 95..104 give
					// section 0..5 at slice 100.
					long end = m_Start + m_Length;
					if ( end > m_List.Keys[m_Index].LastSlice + 1 ) {
						end = m_List.Keys[m_Index].LastSlice + 1;
					}
					long newNextStart = end - m_Start;
					if ( m_NextStart == newNextStart ) {
						m_NextStart += 1;
					} else {
						m_Current = new RtsaCaptureSection( m_NextStart, newNextStart, m_Start + m_NextStart, m_List.Values[m_Index] );
						m_NextStart = newNextStart;
						return true;
					}
				} else {
					// A slice that no range covers yields a one-slice null section. Gaps are
					// reported slice by slice.
					m_Current = new RtsaCaptureSection( m_NextStart, m_NextStart += 1, m_Start + m_NextStart, null );
					return true;
				}
			}
			return false;
		}

		public System.Collections.IEnumerator GetEnumerator() {
			// Returns this same object, so a second foreach continues where the first stopped
			// unless Reset is called.
			return this;
		}
	}
}
