/*
 * Wraps fourteen hardware latches as uint properties, one latch per property, each getter reading
 * the latch value and each setter calling Set. Bind attaches every latch to the hardware manager,
 * and Init then zeroes the hop RAM trigger, slope and start address. RFIOControl reads and writes
 * the switch and SDA/SCL properties through this object when the manager returns one named
 * "RFIORF", and it programs the hop RAM by writing an address and then a pattern. The hop RAM
 * properties read as 0 and ignore writes while their latch is unbound, so code built on this
 * object keeps working when those latches are missing.
 */
using System.Diagnostics;
using Agilent.Physics.Logging;

namespace HADS
{
    public class RFIORF : LogicalMeasHW
    {
      /// <summary>
      /// These six latches have no null or Bound check in their properties, so each must be
      /// assigned before any access, and bound before it reaches the hardware.
      /// </summary>
      public Latch m_RfioRfSwitchCtrlLatch;
      public Latch m_RfioRfSdaOutLatch;
      public Latch m_RfioRfSclOutLatch;
      public Latch m_RfioRfSdaInLatch;
      public Latch m_RfioRfSclInLatch;
      public Latch m_RfioRfCdcRdyLatch;
      /// <summary>
      /// The hop RAM latches are guarded in their properties, so an unbound latch reads as 0 and
      /// takes no writes.
      /// </summary>
      public Latch m_RfioHopRamEnableMaskLatch;
      public Latch m_RfioHopRamSlopeLatch;
      public Latch m_RfioHopRamTriggerSignalLatch;
      public Latch m_RfioHopRamStartAddressLatch;
      public Latch m_RfioHopRamStopAddressLatch;
      public Latch m_RfioHopRamResetStrobeLatch;
      public Latch m_RfioHopRamAddressLatch;
      public Latch m_RfioHopRamWriteSwitchControlAllLatch;

        public RFIORF()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing RFIORF object");
        }

        public uint RfioRfSwitchCtrl
        {
            get
            {
                return (uint)this.m_RfioRfSwitchCtrlLatch.Value;
            }
            set
            {
                this.m_RfioRfSwitchCtrlLatch.Set(value);
            }
        }

        public uint RfioRfSdaOut
        {
            get
            {
                return (uint)this.m_RfioRfSdaOutLatch.Value;
            }
            set
            {
                this.m_RfioRfSdaOutLatch.Set(value);
            }
        }

        public uint RfioRfSclOut
        {
            get
            {
                return (uint)this.m_RfioRfSclOutLatch.Value;
            }
            set
            {
                this.m_RfioRfSclOutLatch.Set(value);
            }
        }

        public uint RfioRfSdaIn
        {
            get
            {
                return (uint)this.m_RfioRfSdaInLatch.Value;
            }
        }

        public uint RfioRfSclIn
        {
            get
            {
                return (uint)this.m_RfioRfSclInLatch.Value;
            }
        }

        public uint RfioRfCdcRdy
        {
            get
            {
                return (uint)this.m_RfioRfCdcRdyLatch.Value;
            }
        }

        /// <summary>
        /// A mask of 0 means sequencing is off: RFIOControl.Reset strobes only when this is
        /// nonzero, and both SetRfioPath and DisableSequencing write 0 here. This property checks
        /// Bound but not null, so its latch field must be assigned.
        /// </summary>
        public uint RfioHopRamEnableMask
        {
            get
            {
                return (this.m_RfioHopRamEnableMaskLatch.Bound) ? (uint)this.m_RfioHopRamEnableMaskLatch.Value : 0;
            }
            set
            {
                if (this.m_RfioHopRamEnableMaskLatch.Bound) { this.m_RfioHopRamEnableMaskLatch.Set(value); }
            }
        }

        public uint RfioHopRamSlope
        {
            get
            {
                return (this.m_RfioHopRamSlopeLatch.Bound) ? (uint)this.m_RfioHopRamSlopeLatch.Value : 0;
            }
            set
            {
                if (this.m_RfioHopRamSlopeLatch.Bound) { this.m_RfioHopRamSlopeLatch.Set(value); }
            }
        }


        public uint RfioHopRamTriggerSignal
        {
            get
            {
                return (this.m_RfioHopRamTriggerSignalLatch.Bound) ? (uint)this.m_RfioHopRamTriggerSignalLatch.Value : 0;
            }
            set
            {
                if (this.m_RfioHopRamTriggerSignalLatch.Bound) { this.m_RfioHopRamTriggerSignalLatch.Set(value); }
            }
        }

        /// <summary>
        /// When absent or unbound this reads as 0, so sequences start at address 0. For example,
        /// RFIOControl.SetupRfioSequence with start 0 and three lines writes addresses 0, 1 and 2
        /// and sets the stop address to 3.
        /// </summary>
        public uint RfioHopRamStartAddress
        {
            get
            {
                return (this.m_RfioHopRamStartAddressLatch != null && this.m_RfioHopRamStartAddressLatch.Bound) ? (uint)this.m_RfioHopRamStartAddressLatch.Value : 0;
            }
            set
            {
                if (this.m_RfioHopRamStartAddressLatch != null && this.m_RfioHopRamStartAddressLatch.Bound) { this.m_RfioHopRamStartAddressLatch.Set(value); }
            }
        }

        /// <summary>
        /// Holds the address one past the last programmed line, as RFIOControl.SetupRfioSequence
        /// writes it.
        /// </summary>
        public uint RfioHopRamStopAddress
        {
            get
            {
                return (this.m_RfioHopRamStopAddressLatch != null && this.m_RfioHopRamStopAddressLatch.Bound) ? (uint)this.m_RfioHopRamStopAddressLatch.Value : 0;
            }
            set
            {
                if (this.m_RfioHopRamStopAddressLatch != null && this.m_RfioHopRamStopAddressLatch.Bound) { this.m_RfioHopRamStopAddressLatch.Set(value); }
            }
        }

        /// <summary>
        /// RFIOControl.Reset writes 1 here to reset the RFIO memory buffer pointers.
        /// </summary>
        public uint RfioHopRamResetStrobe
        {
            get
            {
                return (this.m_RfioHopRamResetStrobeLatch != null && this.m_RfioHopRamResetStrobeLatch.Bound) ? (uint)this.m_RfioHopRamResetStrobeLatch.Value : 0;
            }
            set
            {
                if (this.m_RfioHopRamResetStrobeLatch != null && this.m_RfioHopRamResetStrobeLatch.Bound) { this.m_RfioHopRamResetStrobeLatch.Set(value); }
            }
        }

        /// <summary>
        /// The address has to be written before the pattern goes to
        /// RfioHopRamWriteSwitchControlAll, which is the order RFIOControl.WriteToHopRam uses.
        /// </summary>
        public uint RfioHopRamAddress
        {
            get
            {
                return (this.m_RfioHopRamAddressLatch != null && this.m_RfioHopRamAddressLatch.Bound) ? (uint)this.m_RfioHopRamAddressLatch.Value : 0;
            }
            set
            {
                if (this.m_RfioHopRamAddressLatch != null && this.m_RfioHopRamAddressLatch.Bound) { this.m_RfioHopRamAddressLatch.Set(value); }
            }
        }

        /// <summary>
        /// Each write stores a full switch pattern at the address last written to
        /// RfioHopRamAddress.
        /// </summary>
        public uint RfioHopRamWriteSwitchControlAll
        {
            get
            {
                return (this.m_RfioHopRamWriteSwitchControlAllLatch != null && this.m_RfioHopRamWriteSwitchControlAllLatch.Bound) ? (uint)this.m_RfioHopRamWriteSwitchControlAllLatch.Value : 0;
            }
            set
            {
                if (this.m_RfioHopRamWriteSwitchControlAllLatch != null && this.m_RfioHopRamWriteSwitchControlAllLatch.Bound) { this.m_RfioHopRamWriteSwitchControlAllLatch.Set(value); }
            }
        }

        /// <summary>
        /// Bind this object with hardware manager
        /// </summary>
        /// <param name="hwMgr">reference to hardware manager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // If any of these first six latches is null, Bind throws here, before the hop RAM
            // latches are bound.
            this.m_RfioRfSwitchCtrlLatch.Bind(hwMgr);
            this.m_RfioRfSdaOutLatch.Bind(hwMgr);
            this.m_RfioRfSclOutLatch.Bind(hwMgr);
            this.m_RfioRfSdaInLatch.Bind(hwMgr);
            this.m_RfioRfSclInLatch.Bind(hwMgr);
            this.m_RfioRfCdcRdyLatch.Bind(hwMgr);
            this.m_RfioHopRamEnableMaskLatch.Bind(hwMgr);
            this.m_RfioHopRamSlopeLatch.Bind(hwMgr);
            this.m_RfioHopRamTriggerSignalLatch.Bind(hwMgr);
            this.m_RfioHopRamStartAddressLatch.Bind(hwMgr);
            this.m_RfioHopRamStopAddressLatch.Bind(hwMgr);
            this.m_RfioHopRamResetStrobeLatch.Bind(hwMgr);
            this.m_RfioHopRamAddressLatch.Bind(hwMgr);
            this.m_RfioHopRamWriteSwitchControlAllLatch.Bind(hwMgr);
        }

        /// <summary>
        /// Initialize this object.
        /// This function overrides the virtual function in "LogicalMeasHW" class.  
        /// If you want to initialize some member variable, you can do it here.
        /// </summary>
        public override void Init()
        {
            // Writes to an unbound latch are skipped, so these resets have no effect on such a
            // latch. The enable mask and stop address keep whatever value they had.
            this.RfioHopRamTriggerSignal = 0x00;
            this.RfioHopRamSlope = 0x00;

            this.RfioHopRamStartAddress = 0x00000000;
        }

    }

  

}
