using Agilent.Physics;
using Agilent.Physics.Logging;

namespace HADS
{
	/// <summary>
	/// Summary description for YTOBias.
	/// </summary>
	public class YTOBias : LogicalMeasHW
	{
		#region IPhysicsBindable Members

		/// <summary>
		/// Binds nothing, not even the base class.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
		}

		#endregion
	}
}
