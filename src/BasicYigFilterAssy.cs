using System;
using System.Diagnostics;
using Agilent.Physics.Logging;

namespace HADS
{
    /// <summary>
    /// The basic YIG filter assembly: its drift history register reports the filter's temperature
    /// drift readings, one 32-bit entry per read (see DriftElement for the fields). uWaveYtf reads
    /// it to track the tuning slope.
    /// </summary>
    public class BasicYigFilterAssy : LogicalMeasHW
    {
        /// <summary>
        /// Drift history register of the assembly. Bit 31 set marks an entry not yet read.
        /// </summary>
        public Latch ByfaDriftHistoryLatch;

        public BasicYigFilterAssy()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing BasicYigFilterAssy object");
        }

        /// <summary>
        /// The next drift history entry, read from the register.
        /// </summary>
        public UInt32 ByfaDriftHistory
        {
            get
            {
                uint value = 0;
                ByfaDriftHistoryLatch.Get(ref value);
                return value;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            ByfaDriftHistoryLatch.Bind(hwMgr);
        }
    }
}
