using System;
using Agilent.Physics;

namespace HADS
{
	/// <summary>
	/// LO data-acquisition segment of the DoubleVCOSynthesizer. Its frequencies are
	/// DoubleVCOSynthLOFreqInfo, which can offset the LO to make up for a moved second LO.
	/// </summary>
	public class DoubleVCOSynthLODataAcqSegment : SynergySynthLODataAcqSegment, ICloneable
	{
		private bool m_LOFreqOffset;

		/// <summary>
		/// The offset is fixed here because the frequency objects take it when they are made.
		/// </summary>
		public DoubleVCOSynthLODataAcqSegment(int nBuckets, double ifFreq, int loHarmonic, int vcoHarmonic, LOMode loMode, bool loFreqOffset)
			: base(nBuckets, ifFreq, loHarmonic, vcoHarmonic, loMode)
		{
			m_LOFreqOffset = loFreqOffset;

			m_DataAcqStart = new DoubleVCOSynthLOFreqInfo(this);
			m_DataAcqStop = new DoubleVCOSynthLOFreqInfo(this);

			m_Start = new DoubleVCOSynthLOFreqInfo(this);
			m_Stop = new DoubleVCOSynthLOFreqInfo(this);
		}

		/// <summary>
		/// True when the LO frequencies of this segment are offset for a moved second LO.
		/// </summary>
		public bool LOFreqOffset
		{
			get { return m_LOFreqOffset; }
		}
	}
}
