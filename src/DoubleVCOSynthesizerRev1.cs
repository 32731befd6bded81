/*
 * Declares only an empty constructor; everything else about this synthesizer revision is inherited
 * unchanged from DoubleVCOSynthesizer.
 */
namespace HADS 
{
	using Agilent.CommonBaseband.SystemBuilding;
	using Agilent.Physics;
	using Agilent.Physics.SAManagementLayer;
	using Agilent.Physics.SAManagementLayer.AbortHandler;
	using Agilent.Physics.SAManagementLayer.Agm;
	using Agilent.PhysicsImplementation.AlignData;
	using Agilent.PhysicsImplementation.HAD.ExternalMixer;

	/// <summary>
	/// Summary description for DoubleVCOSynthesizerRev1.
	/// </summary>
	public class DoubleVCOSynthesizerRev1 : DoubleVCOSynthesizer
	{
		public DoubleVCOSynthesizerRev1()
		{
		}
	}
}
