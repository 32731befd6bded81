using System;
using Agilent.Physics;
using Agilent.SAPhysics;

namespace HADS
{
    /// <summary>
    /// Handles the interrupts for the I and Q  Input Overloads.
    /// </summary>
    public class BBIQInputOverloadHandler : LogicalMeasHW
    {
        // Defines
        protected const uint SRQ_ENABLE = 0x0001;
        protected const int I_OVERLOAD_ON = 0x0002;
        protected const int I_OVERLOAD_OFF = 0x0004;
        protected const int Q_OVERLOAD_ON = 0x0008;
        protected const int Q_OVERLOAD_OFF = 0x0010;
        /// <summary>
        /// These are register bit positions, and 0x1E is the OR of the four edge bits: 0x2 | 0x4 |
        /// 0x8 | 0x10.
        /// </summary>
        protected const int OVERLOAD_STATE_CHANGE = 0x1E;

        #region Data
        // Latches
        public Latch InterruptsStatusLatch;
        public Latch InterruptsEnableLatch;
        public Latch InterruptsClearLatch;
        public Latch SRQ_StatusLatch;
        public Latch SRQ_EnableLatch;
        public Latch RealTimeStatusLatch;

        protected ILBControl m_BusCtrl;
        /// <summary>
        /// Holds the armed edge bits without the SRQ enable bit; zero means no edge is armed.
        /// </summary>
        protected uint m_SRQnMask;
        private EventHandler m_EventHandler;

        private bool[] m_InputOverload;

        #endregion // Data

        #region Constructors
        public BBIQInputOverloadHandler()
        {
            m_SRQnMask = 0;
            m_EventHandler = null;
            m_InputOverload = new bool[2] { false, false };
        }
        #endregion // Constructors

        /// <summary>
        /// Returns the same array instance that the handler updates, not a copy.
        /// </summary>
        public bool[] InputOverload { get { return m_InputOverload; } }

        public override void Bind(HardwareManager hardwareManager)
        {
            // Latches
            InterruptsStatusLatch.Bind(hardwareManager);
            InterruptsEnableLatch.Bind(hardwareManager);
            InterruptsClearLatch.Bind(hardwareManager);
            SRQ_StatusLatch.Bind(hardwareManager);
            SRQ_EnableLatch.Bind(hardwareManager);
            RealTimeStatusLatch.Bind(hardwareManager);

            m_BusCtrl = hardwareManager.GetIlbController(Suffix) as ILBControl;
            if (m_BusCtrl != null)
            {
                // The delegate is kept so that Shutdown can remove exactly this handler.
                m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(this.StatusInterrupt);
            }
        }

        public override void Shutdown()
        {
            // Disable SRQ interrupts
            if (SRQ_EnableLatch != null)
            {
                SRQ_EnableLatch.Set(0);
            }

            // The handler is removed only if Bind subscribed it.
            if ((m_BusCtrl != null) && (m_EventHandler != null))
            {
                m_BusCtrl.SRQnInterrupt -= m_EventHandler;
            }
            m_EventHandler = null;
        }

        public virtual void StatusInterrupt(Object obj, EventArgs args)
        {
            if (m_SRQnMask != 0)
            {
                HandleSRQ(InterruptRegister);
            }
        }

        public virtual void SetupInterruptRegister()
        {
            // The raw register is passed with bit 0 included, so an edge that is already latched
            // sets the initial state and arms the opposite edge.
            ReportInputOverloadStatus(InterruptRegister);
        }

        public void EnableInterrupts()
        {
            // Enable SRQ interrupts
            if ((SRQ_EnableLatch != null) && SRQ_EnableLatch.Bound)
            {
                SRQ_EnableLatch.Set(0x0001);
            }
        }
        public void DisableInterrupts()
        {
            // Disable SRQ interrupts
            if ((SRQ_EnableLatch != null) && SRQ_EnableLatch.Bound)
            {
                SRQ_EnableLatch.Set(0);
            }
        }
        
        public void ReportInputOverloadStatus(uint SRQstatus)
        {
            // This working copy starts from the previous state, so a channel with no edge bit
            // keeps its state.
            bool[] overload = { m_InputOverload[0], m_InputOverload[1] };
            uint temp = 0;

            if ((SRQ_EnableLatch != null) && SRQ_EnableLatch.Bound)       //Disable SRQ
            {
                SRQ_EnableLatch.Set(0);
            }

            if ((SRQstatus & I_OVERLOAD_ON) != 0)
            {
                overload[0] = true;
                temp |= I_OVERLOAD_OFF;     // Unmask I overload
            }
            else if ((SRQstatus & I_OVERLOAD_OFF) != 0)
            {
                overload[0] = false;
                temp |= I_OVERLOAD_ON;      // Mask I overload
            }
            else
            {
                temp |= m_SRQnMask & (I_OVERLOAD_ON | I_OVERLOAD_OFF);     // Keep armed I edge
            }

            if ((SRQstatus & Q_OVERLOAD_ON) != 0)
            {

                overload[1] = true;
                temp |= Q_OVERLOAD_OFF;     // Unmask Q overload
            }
            else if ((SRQstatus & Q_OVERLOAD_OFF) != 0)
            {
                overload[1] = false;
                temp |= Q_OVERLOAD_ON;      // Mask Q overload
            }
            else
            {
                temp |= m_SRQnMask & (Q_OVERLOAD_ON | Q_OVERLOAD_OFF);     // Keep armed Q edge
            }

            // Process the I and Q input overloads.
            for (int bbiq = 0; bbiq < 2; ++bbiq)
            {
                // Only transitions are reported, so a repeated ON edge does not call
                // SetBBIQInputOverload a second time.
                if (overload[bbiq])
                {
                    if (m_InputOverload[bbiq] == false)
                    {
                        m_StatusReporter.SetBBIQInputOverload(bbiq);
                        m_InputOverload[bbiq] = true;
                    }
                }
                else
                {
                    if (m_InputOverload[bbiq])
                    {
                        m_StatusReporter.ClearBBIQInputOverload(bbiq);
                        m_InputOverload[bbiq] = false;
                    }
                }
            }

            // A zero value clears whatever status bits are pending before the new mask is written.
            InterruptClear = 0;
            // If neither channel showed a bit and none was armed, temp is 0, the mask becomes 0
            // and later SRQs are ignored.
            InterruptEnableMask = temp;
            if ((SRQ_EnableLatch != null) && SRQ_EnableLatch.Bound)
            {
                SRQ_EnableLatch.Set(0x0001);       //Re-enable SRQ
            }
        }

        private void HandleSRQ(uint SRQstatus)
        {
            uint Status;
            if ((SRQstatus & SRQ_ENABLE) != 0)
            {
                Status = SRQstatus & m_SRQnMask;

                if ((Status & OVERLOAD_STATE_CHANGE) != 0)
                {
                    ReportInputOverloadStatus(Status);
                }
            }
        }

        /// <summary>
        /// The setter disables SRQ, stores the mask without bit 0, clears pending bits, then writes
        /// the mask with bit 0 to the enable latch only when it is nonzero, so a zero mask leaves
        /// that latch unwritten. The SRQ enable latch is left at 0.
        /// </summary>
        protected uint InterruptEnableMask
        {
            get
            {
                return m_SRQnMask;
            }
            set
            {
                if ((SRQ_EnableLatch != null) && SRQ_EnableLatch.Bound)       //Disable SRQ
                {
                    SRQ_EnableLatch.Set(0);
                }
                m_SRQnMask = value & ~SRQ_ENABLE;
                InterruptClear = 0;
                if ((m_SRQnMask != 0) && (InterruptsEnableLatch != null) && InterruptsEnableLatch.Bound)        // if any interrupts are enabled, enable the SRQ
                {
                    InterruptsEnableLatch.Set(m_SRQnMask | SRQ_ENABLE);
                }
            }
        }

        /// <summary>
        /// Returns 0 when the status latch is missing or unbound.
        /// </summary>
        protected uint InterruptRegister
        {
            get
            {
                uint uiReadInterruptStatuses = 0;
                if ((InterruptsStatusLatch != null) && InterruptsStatusLatch.Bound)
                {
                    InterruptsStatusLatch.Get(ref uiReadInterruptStatuses);
                }
                return uiReadInterruptStatuses;
            }
        }

        /// <summary>
        /// Write-only. A zero value clears every bit currently pending, while a nonzero value
        /// clears only the given bits; bit 0 is stripped in both cases, so 0x03 writes 0x02.
        /// </summary>
        protected uint InterruptClear
        {
            set
            {
                value &= ~(SRQ_ENABLE);
                if (value == 0)
                {
                    value = InterruptRegister & ~(SRQ_ENABLE);
                    if ((value != 0) && (InterruptsClearLatch != null) && InterruptsClearLatch.Bound)        // if interrupt, clear it
                    {
                        InterruptsClearLatch.Set(value);
                    }
                }
                else if ((InterruptsClearLatch != null) && InterruptsClearLatch.Bound)
                {
                    InterruptsClearLatch.Set(value);
                }
            }
        }
    }
}
