using System;
using System.Diagnostics;


using Agilent.Physics;
using Agilent.Physics.SignalControl;
using Agilent.Physics.Frontend;
using Agilent.Physics.Backend;
using Agilent.Physics.HardwareManagement;
using Agilent.Physics.Logging;
using Agilent.Physics.Utilities;

namespace HADS
{
    /// <summary>
    /// Class to control the "FecHop" sweep RAM in the 9048 Fec extender board.  This
    /// emulates the 8991 front end board's hop ram sweep digitizer when on the Makinen.
    /// 
    /// </summary>

    public class EXTCFecHopRam : SAFecHopRam
    {
        public EXTCFecHopRam()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing EXTCFecHopRam object");
        }

        /// <summary>
        /// The full enable mask is written to HopRamEnableAll for multi-step sweeps.
        /// </summary>
        protected const int mc_FullEnable = 0x1FF97FFF;
        protected GainScheduler m_GainScheduler;

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            
            m_GainScheduler = hwMgr.GetHardware("GainScheduler") as GainScheduler;
        }

        public override void SetupSweep(SweepSegmentInfo segmentInfo)
        {
            // Only a list with more than one step programs the RAM; a single step, or none,
            // disables it instead.
            if (segmentInfo.HWAccListSweep != null && segmentInfo.HWAccListSweep.Count > 1)
            {
                // Not using HopRamWriteSafeSwitchControlAll as
                // SetupSweep will be used for a sweep group sweep
                // and may interfer operations in progress?
                this.HopRamIntSwpSlope.Set(0);
                this.HopRamIntSwpIgnore1stEdge.Set(0);
                this.HopRamStartAddress.Set(0);
                // Stop address equals Count, one past the last step index written below.
                this.HopRamStopAddress.Set(segmentInfo.HWAccListSweep.Count);
                this.HopRamEnableAll.Set(mc_FullEnable);

                for (int segN = 0; segN < segmentInfo.HWAccListSweep.Count; segN++)
                {
                    // The address must be set before ProgramHopRam, so that the gain is written to
                    // that step.
                    this.HopRamAddress.Set(segN);

                    // Need class pointer since interface type is virtual
                    HWAccListIQInfoForLS accListIQInfo = segmentInfo.HWAccListSweep[segN] as HWAccListIQInfoForLS;
                    // Steps of another type keep whatever was already stored at that address.
                    if (accListIQInfo != null)
                    {
                        m_GainScheduler.ProgramHopRam(accListIQInfo.AutoFEGain);
                    }
                }
            }
            else
            {
                this.HopRamEnableAll.Set(0);
            }
        }
    }
}
