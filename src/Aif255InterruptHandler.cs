using System;
using Agilent.PhysicsServices;
using Agilent.Physics;

namespace HADS
{
    /// <summary>AIF255 status interrupt handler.</summary>
    public class Aif255InterruptHandler : LogicalMeasHW
    {
        #region Members
        /// <summary>Latch bound to SRQ status register.</summary>
        public Latch SRQ_StatusLatch;

        /// <summary>Latch bound to SRQ Enable register.</summary>
        public Latch SRQ_EnableLatch;

        /// <summary>Latch bound to SRQ Clear register.</summary>
        public Latch SRQ_ClearLatch;

        /// <summary>Latch bound to Manzanita SRQ Clear register.</summary>
        public Latch SRQ_ClearManzanitaLatch;

        /// <summary>Latch bound to FPGA SRQ Clear register.</summary>
        public Latch SRQ_ClearFPGALatch;

        /// <summary>Latch bound to Manzanita over-temperature register.</summary>
        public Latch ManzanitaOverTemp;

        /// <summary>Latch bound to FPGA over-temperature register.</summary>
        public Latch FPGAOverTemp;

        /// <summary>BusController handed back by hardware manager</summary>
        protected ILBControl m_BusCtrl;

        /// <summary>
        /// Kept so Shutdown can unsubscribe the exact delegate that Bind attached.
        /// </summary>
        private EventHandler m_EventHandler;
        #endregion Members

        #region Properties

        /// <summary>Gets the interrupt register to check</summary>
        protected uint InterruptRegister
        {
            get
            {
                // Reads as 0, meaning no interrupt, when the status latch is missing or unbound.
                uint interrupt = 0;

                if ((SRQ_StatusLatch != null) && SRQ_StatusLatch.Bound)
                {
                    SRQ_StatusLatch.Get(ref interrupt);
                }
                return interrupt;
            }
        }

        /// <summary>Status check used in regression</summary>
        public int CheckInterruptReg
        {
            get
            {
                return (int)InterruptRegister;
            }
        }
        #endregion Properties

        #region Functions

        /// <summary>Bind to hardware.</summary>
        /// <param name="hardwareManager">The hardware manager.</param>
        public override void Bind(HardwareManager hardwareManager)
        {
            SRQ_EnableLatch.Bind(hardwareManager);
            SRQ_StatusLatch.Bind(hardwareManager);
            SRQ_ClearLatch.Bind(hardwareManager);
            SRQ_ClearManzanitaLatch.Bind(hardwareManager);
            SRQ_ClearFPGALatch.Bind(hardwareManager);
            ManzanitaOverTemp.Bind(hardwareManager);
            FPGAOverTemp.Bind(hardwareManager);
            m_BusCtrl = hardwareManager.GetIlbController(this.Suffix) as ILBControl;

            if (null != m_BusCtrl)
            {
                // The handler is attached before SRQ is enabled, so the first request already has
                // a listener.
                m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(StatusInterrupt);
            }
            // SRQ is enabled even when no bus controller was found; interrupts then go unhandled.
            SRQ_EnableLatch.Set(1);
        }

        /// <summary>Shuts down this instance.</summary>
        public override void Shutdown()
        {
            if (null != SRQ_EnableLatch)
            {
                // SRQ is disabled before unsubscribing, so no request arrives with no handler
                // attached.
                SRQ_EnableLatch.Set(0);
            }

            if ((null != m_BusCtrl) && (m_EventHandler != null))
            {
                m_BusCtrl.SRQnInterrupt -= m_EventHandler;
            }
            m_EventHandler = null;
        }

        /// <summary>Handles interrupt events</summary>
        /// <param name="obj">unused object</param>
        /// <param name="args">unused event argument</param>
        public virtual void StatusInterrupt(object obj, EventArgs args)
        {

            // A zero status means the event was not this board's, and nothing is cleared.
            if (InterruptRegister != 0)
            {
                byte temp = 0;

                // The general clear comes first. Each source-specific clear is written only when
                // that over-temperature flag reads nonzero.
                SRQ_ClearLatch.Set(1);  // Assert SRQ_Clear bit

                ManzanitaOverTemp.Get(ref temp);
                m_StatusReporter.SetAif255AdcOverTemp(temp != 0);
                if (temp != 0)
                {
                    SRQ_ClearManzanitaLatch.Set(1);     // Assert Manzanita_SRQ_Clear bit
                }
                // temp is reused, so the FPGA read overwrites the Manzanita value already
                // reported.
                FPGAOverTemp.Get(ref temp);
                m_StatusReporter.SetAif255FPGAOverTemp(temp != 0);
                if (temp != 0)
                {
                    SRQ_ClearFPGALatch.Set(1);          // Assert FPGA_SRQ_Clear bit
                }

            }
        }
        #endregion Functions
    }
}
