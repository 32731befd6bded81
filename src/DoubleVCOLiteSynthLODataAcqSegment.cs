/*
 * Builds an LO segment whose four frequency slots, data-acquisition start and stop and segment
 * start and stop, each hold a new object that refers back to this segment.
 */
using System;
using Agilent.Physics;

namespace HADS
{
	/// <summary>
	/// LO data-acquisition segment of the DoubleVCOLiteSynthesizer; its frequencies are
	/// DoubleVCOLiteSynthLOFreqInfo.
	/// </summary>
	public class DoubleVCOLiteSynthLODataAcqSegment : SynergySynthLODataAcqSegment, ICloneable
	{
		public DoubleVCOLiteSynthLODataAcqSegment(int nBuckets, double ifFreq, int loHarmonic, int vcoHarmonic, LOMode loMode)
			: base(nBuckets, ifFreq, loHarmonic, vcoHarmonic, loMode)
		{
			// These run after the base constructor, so these objects are the ones left in the
			// slots.
			m_DataAcqStart = new DoubleVCOLiteSynthLOFreqInfo(this);
			m_DataAcqStop = new DoubleVCOLiteSynthLOFreqInfo(this);

			m_Start = new DoubleVCOLiteSynthLOFreqInfo(this);
			m_Stop = new DoubleVCOLiteSynthLOFreqInfo(this);
		}
	}
}
