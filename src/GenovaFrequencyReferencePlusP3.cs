/*
 * Extends the P2 frequency reference with one more latch, RefPulseIsolationPathLatch, bound after
 * everything the base class binds, so a base binding failure leaves it unbound.
 */
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.Timing;
using Agilent.Physics.Logging;
using HwMgr.Attributes;
using HwMgr.Devices;
using HwMgr;
using HwMgr.HardwareSupport;


namespace HADS
{
    # region Initial Class: GenovaFrequencyReferencePlusP3

    public class GenovaFrequencyReferencePlusP3 : GenovaFrequencyReferencePlusP2
    {
        public Latch RefPulseIsolationPathLatch;

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            RefPulseIsolationPathLatch.Bind(hwMgr);
        }
    }
    
    # endregion
}
