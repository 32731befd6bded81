/*
 * Adds no state of its own; its copyFrom override only calls the inherited copyFrom with the same
 * arguments.
 */
using Agilent.Physics;
using BlockMemoryManager;

namespace HADS.SigAcq
{
	public class SacqHardwareFFTResult : SacqIQResult
	{
		public override void copyFrom(SacqBaseResult source, SacqCopyType copyType)
		{


			base.copyFrom(source, copyType);

		}
	}
}
