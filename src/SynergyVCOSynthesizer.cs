using System;

namespace HADS
{
	/// <summary>
	/// The synthesizer of the Synergy segment family (SynergySynthLODataAcqSegment,
	/// SynergySynthLOFreqInfo): a VCO LO on VCOLiteBaseSynthesizer whose derived class recalls
	/// the state that SaveSynthesizerState keeps.
	/// </summary>
	public abstract class SynergyVCOSynthesizer : VCOLiteBaseSynthesizer
	{
		/// <summary>
		/// Puts back the band locks, the moving second LO choice and the sweep segments that
		/// SaveSynthesizerState kept.
		/// </summary>
		public abstract void RecallSynthesizerState();
	}
}
