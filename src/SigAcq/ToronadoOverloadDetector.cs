/*
 * Exposes the overload mask and remask delays as properties that read and write two hardware
 * latches directly, with no cached copy; Bind binds the base first, then each latch that is
 * present.
 */
using System;

using Agilent.Physics;

namespace HADS.SigAcq
{
    public class ToronadoOverloadDetector : OverloadDetector
    {
		public Latch ml_OverloadMaskDelay;
		public Latch ml_OverloadRemaskDelay;

		public override int OverloadMaskDelay
		{
			get
			{
				int nDelay = 0;
				ml_OverloadMaskDelay.Get(ref nDelay);
				return nDelay;
			}
			set
			{
				ml_OverloadMaskDelay.Set(value);
			}
		}
		public override UInt64 OverloadRemaskDelay
		{
			get
			{
				uint nDelay = 0;
				ml_OverloadRemaskDelay.Get(ref nDelay);
				// The latch is read into a uint, so this 64-bit property never returns more than
				// the uint range.
				return nDelay; 
			}
			set
			{
				ml_OverloadRemaskDelay.Set(value); 
			}
		}

		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

			if (ml_OverloadMaskDelay != null)
			{
				ml_OverloadMaskDelay.Bind(hwMgr);
			}
			if (ml_OverloadRemaskDelay != null)
			{
				ml_OverloadRemaskDelay.Bind(hwMgr);
			}
		}
    }
}
