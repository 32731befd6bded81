using Agilent.Physics;

namespace HADS
{
	/// <summary>
	/// Summary description for LOSpurCtrl.
	/// </summary>
	public class LOSpurCtrl
	{
		/// <summary>
		/// Plain holder of integer spur control settings with no behavior.
		/// </summary>
		public int MLIFfilter;
		public int MLLockAngle;
		public int OLLockAngle;
		public int MLPhaseDetGainDLN;
		public int MLPhaseDetGainDLW;
	}
}
