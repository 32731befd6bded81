/*
 * Selects one of three input routes by writing the enum code to a switch latch, reports the preamp
 * gain for the current route, and publishes the preamp gain limits to a front-end capability
 * container. Bind subscribes StatusInterrupt to the bus controller's SRQ event, binds the latches
 * and captures the container's AddFrontEndCapability delegate. Init then disables SRQ, forces the
 * switch to RF and publishes the maximum, minimum and step gain. Interrupt handling clears the
 * over-power-protection status bit, but StatusInterrupt does nothing while m_SRQnMask is zero.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;

namespace HADS
{
	public class mmWaveInputSwitch : LogicalMeasHW
	{
		#region Data
		public Latch SwitchLatch;
        public Latch InterruptStatusLatch;
        public Latch InterruptEnableLatch;
        public Latch SRQEnableLatch;
        public Latch InterruptClearLatch;

        private FECapabilitiesContainer m_FECapabilitiesContainer;
        private FrontEndCapabilityHandler m_FrontEndCapabilityDelegate;
        private ILBControl m_BusCtrl;
        private EventHandler m_EventHandler;
        private uint m_SRQnMask;
        #endregion // Data

        #region Constructors
        public mmWaveInputSwitch()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// The enum values are the raw codes written to SwitchLatch.
        /// </summary>
        public enum HiLowBandSwitchEnum : int
        {
            RF = 14,
            mmWaveThru = 9,
            mmWavePreamp = 5,
        }

        /// <summary>
        /// SwitchPosition
        /// </summary>
        private HiLowBandSwitchEnum m_switchPosition;
        public HiLowBandSwitchEnum SwitchPosition
        {
            get
            {
                return m_switchPosition;
            }

            set
            {
                // A write happens only on change unless m_sync is set; Init sets m_sync so the
                // hardware is written even when the cached value already matches.
                if (m_sync || value != m_switchPosition)
                {
                    SwitchLatch.Set((int)value);
                    m_switchPosition = value;
                }
            }
        }

        /// <summary>
        /// PreampRouteGain
        /// </summary>
        public double PreampRouteGain
        {
            get
            {
                double gain = 0;
                // This reads the latch's Value rather than the cached position, and only the
                // preamp code 5 yields the maximum gain; any other route gives 0.
                if (SwitchLatch.Value == (uint)HiLowBandSwitchEnum.mmWavePreamp)
                {
                    gain = PreampMaxGain;
                }

                return gain;
            }
        }

        /// <summary>
        /// PreampMaxGain
        /// </summary>
        public double PreampMaxGain
        {
            get
            {
                return 35.0;
            }
        }

        /// <summary>
        /// Returns 0 when the status latch is missing or unbound.
        /// </summary>
        private uint InterruptRegister
        {
            get
            {
                uint uiReadInterruptStatuses = 0;
                if ((InterruptStatusLatch != null) && InterruptStatusLatch.Bound)
                {
                    InterruptStatusLatch.Get(ref uiReadInterruptStatuses);
                }
                return uiReadInterruptStatuses;
            }
        }

        private uint InterruptEnableMask
        {
            get
            {
                return m_SRQnMask;
            }
            // The setter disables SRQ, stores the mask without bit 0, clears pending bits, and
            // writes the mask plus bit 0 to the enable latch only when the mask is nonzero. The
            // SRQ enable latch is left at 0.
            set
            {
                if ((SRQEnableLatch != null) && SRQEnableLatch.Bound)       //Disable SRQ
                {
                    SRQEnableLatch.Set(0);
                }
                m_SRQnMask = value & ~((uint)StatusBitsEnable.SRQEnable);
                InterruptClear = 0;
                if ((m_SRQnMask != 0) && (InterruptEnableLatch != null) && InterruptEnableLatch.Bound)        // if any interrupts are enabled, enable the SRQ
                {
                    InterruptEnableLatch.Set(m_SRQnMask | (uint)StatusBitsEnable.SRQEnable);
                }
            }
        }

        private uint InterruptClear
        {
            // Write-only. Zero clears every pending bit and a nonzero value clears only the given
            // bits; bit 0 is always stripped first.
            set
            {
                value &= ~(uint)StatusBitsEnable.SRQEnable;
                if (value == 0)
                {
                    value = InterruptRegister & ~(uint)StatusBitsEnable.SRQEnable;
                    if ((value != 0) && (InterruptClearLatch != null) && InterruptClearLatch.Bound)        // if interrupt, clear it
                    {
                        InterruptClearLatch.Set(value);
                    }
                }
                else if ((InterruptClearLatch != null) && InterruptClearLatch.Bound)
                {
                    InterruptClearLatch.Set(value);
                }
            }
        }
        #endregion // Properties

        #region Interface Methods
		public override void Bind(HardwareManager hwMgr)
        {
            m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
            if(m_BusCtrl != null)
            {
                m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(StatusInterrupt);
            }

            SwitchLatch.Bind(hwMgr);
            InterruptStatusLatch.Bind(hwMgr);
            InterruptEnableLatch.Bind(hwMgr);
            SRQEnableLatch.Bind(hwMgr);
            InterruptClearLatch.Bind(hwMgr);

            // bind to frontend container implementation
            m_FECapabilitiesContainer = (FECapabilitiesContainer)hwMgr.GetHardware("FECapabilitiesContainer");
            if (m_FECapabilitiesContainer != null)
            {
                m_FrontEndCapabilityDelegate = m_FECapabilitiesContainer.AddFrontEndCapability;
            }
        }

        private enum StatusBitsEnable : int
        {
            SRQEnable = 0x00000001,
        }

        /// <summary>
        /// Bit 1 is the over-power-protection flag; HandleSRQ tests the literals 1 and 2, which
        /// match these two enum values.
        /// </summary>
        private enum InterruptStatusBits : int
        {
            OverPowerProtectionTripped  = 0x00000002,
        };

        public override void Init()
        {
            // SRQ is disabled before the switch is forced to its starting route.
            DisableInterrupts();
            m_sync = true;

            SwitchPosition = HiLowBandSwitchEnum.RF;
            m_sync = false;

            if (m_FrontEndCapabilityDelegate != null)
            {
                // With a minimum of 0.0 and a step equal to the 35.0 maximum, the published range
                // has two settings: 0 and 35.
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampMaxGain, PreampMaxGain);
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampMinGain, 0.0);
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampStepInDB, PreampMaxGain);
            }
        }
        #endregion // Interface Methods

        public virtual void StatusInterrupt(Object obj, EventArgs ev)
        {
            if (m_SRQnMask != 0)
            {
                uint SRQstatus = InterruptRegister;
                HandleSRQ(SRQstatus);
            }
        }

        private void EnableInterrupts()
        {
            if ((SRQEnableLatch != null) && SRQEnableLatch.Bound)
            {
                SRQEnableLatch.Set(1);
            }
        }

        /// <summary>
        /// Both SRQ helpers do nothing when SRQEnableLatch is missing or unbound.
        /// </summary>
        private void DisableInterrupts()
        {
            if ((SRQEnableLatch != null) && SRQEnableLatch.Bound)
            {
                SRQEnableLatch.Set(0);
            }
        }

        private void HandleSRQ(uint SRQstatus)
        {
            uint Status;

            // Status 0x03 with mask 0x02 disables SRQ and clears bit 0x2; status 0x02 has no SRQ
            // bit and is ignored.
            if ((SRQstatus & 1) != 0)
            {
                SRQEnableLatch.Set(0);

                Status = SRQstatus & m_SRQnMask;
                if ((Status & 2) != 0)
                {
                    InterruptClear = 2;
                }
            }
        }
    }
}
