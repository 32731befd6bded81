using System;
using System.Collections.Generic;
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
    /// Class to control the "FecHop" sweep RAM in the 8991 front end board.
    /// Supports only IQ digitization where the "digitizer" is the 653 boards that are
    /// driven by the front-end.  The 3rd data acquisition board frequency lists are supported
    /// as well (aka "acc lists")
    /// </summary>

    public class EXTCFecHopRamTx : SAFecHopRam
    {
        public EXTCFecHopRamTx()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing EXTCFecHopRamTx object");
        }

        protected int m_TxFullEnable;
        protected int m_TxOutVal;
        protected int m_GpsOutVal;
        protected int m_LoopbackVal;

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
        }

        public override void Init()
        {
            // Init must run before SetupSteps; otherwise these fields are 0 and the RAM is enabled
            // with a mask of 0.
            m_TxFullEnable = 0xF;
            m_TxOutVal = 0x7;
            m_GpsOutVal = 0x0;
            m_LoopbackVal = 0x2;
        }

        public virtual void SetupSteps(List<CWSourceSegmentInfo> segmentList)
        {
            // A single step or an empty list disables the hop RAM; a null list throws.
            if (segmentList.Count > 1)
            {
                // Not using HopRamWriteSafeSwitchControlAll as
                // SetupSteps will be used for a sweep group sweep
                // and may interfer operations in progress?
                this.HopRamIntSwpSlope.Set(0);
                this.HopRamIntSwpIgnore1stEdge.Set(0);
                this.HopRamStartAddress.Set(0);
                this.HopRamStopAddress.Set(segmentList.Count);
                this.HopRamEnableAll.Set(m_TxFullEnable);

                for (int segN = 0; segN < segmentList.Count; segN++)
                {
                    this.HopRamAddress.Set(segN);

                    int txValue = m_TxOutVal;

                    // GPS port steps write the GPS output value; every other step uses the TX
                    // output value.
                    if (segmentList[segN].RFPath == CRFSourceRFIO.GpsPort)
                    {
                        txValue = m_GpsOutVal;
                    }

                    this.HopRamWriteSafeSwitchControlAll.Set(txValue);
                    int value = 0;             //just a dummy returned value for debugging
                    // The value read back is not used.
                    this.HopRamWriteSafeSwitchControlAll.Get(ref value); //just a dummy returned value for debugging

                }
            }
            else
            {
                this.HopRamEnableAll.Set(0);
            }
        }

        public virtual void Reset()
        {
            // The reset strobe fires only while the hop RAM is enabled.
            if (HopRamEnableAll.Value != 0)
            {
                this.HopRamResetSweepStrobe.Set(1);
            }
        }

    }
}
