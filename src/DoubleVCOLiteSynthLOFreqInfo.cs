/*
 * Inherits every frequency conversion from SynergySynthLOFreqInfo unchanged; the constructor only
 * hands the LO segment to the base.
 */
namespace HADS 
{
	using Agilent.Physics;
	using Agilent.Physics.SAManagementLayer.Agm;

	/// <summary>
	/// Summary description for DoubleVCOLiteSynthLOFreqInfo.
	/// </summary>
	public class DoubleVCOLiteSynthLOFreqInfo : SynergySynthLOFreqInfo 
	{
		public DoubleVCOLiteSynthLOFreqInfo(LODataAcqSegment loDataAcqSegment) : base(loDataAcqSegment) {}
	}
}
