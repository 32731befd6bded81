namespace HADS 
{
	using Agilent.Physics;
	using Agilent.Physics.SAManagementLayer.Agm;
	using Agilent.PhysicsImplementation.HAD.ExternalMixer;

	/// <summary>
	/// VCO LO Harmonic conversion utility
	/// </summary>
	public class CrusherVCOSynthLOFreqInfo : VCOSynthLOFreqInfo
	{	
		/// <summary>
		/// Adds nothing over VCOSynthLOFreqInfo.
		/// </summary>
		public CrusherVCOSynthLOFreqInfo(LODataAcqSegment loDataAcqSegment) : base(loDataAcqSegment) {}
	}
}
