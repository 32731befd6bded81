/*
 * Drives the digital bus output through three latches. The Enabled setter selects the output
 * source and pulses the messenger FIFO reset, and ResetMessengerFIFO clears the FIFO only when its
 * full flag is set. Bind must run first, since the setters check Bound before writing.
 */
namespace HADS.SigAcq
{
    public class T2DigitalBusOut : DigitalBusOut
    {
        private enum MessengerSource { Off = 0, RxModuleExtStream0, RxModuleExtStream1, DifModuleReconStream };

        public Latch DigitalBusOutSelect;
        public Latch DigitalBusMessengerFifoReset;
        public Latch DigitalBusMessengerFifoFull;

        public T2DigitalBusOut()
        {
            DigitalBusOutSelect = null;
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Cleared first, so Enabled reads false unless the select latch is bound and true
                // was requested. With no bound select latch, nothing is written.
                base.Enabled = false;
                if (DigitalBusOutSelect != null && DigitalBusOutSelect.Bound)
                {
                    if (value == true)
                    {
                        // reset the FIFO before enabling the bus
                        if (DigitalBusMessengerFifoReset != null && DigitalBusMessengerFifoReset.Bound)
                        {
                            // Writing 1 and then 0 pulses the reset.
                            DigitalBusMessengerFifoReset.Set(1);
                            DigitalBusMessengerFifoReset.Set(0);
                        }
                        DigitalBusOutSelect.Set((byte)MessengerSource.RxModuleExtStream0);
                        base.Enabled = true;
                    }
                    else
                    {
                        DigitalBusOutSelect.Set((byte)MessengerSource.Off);
                    }
                }
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            DigitalBusOutSelect.Bind(hwMgr);
            DigitalBusMessengerFifoReset.Bind(hwMgr);
            DigitalBusMessengerFifoFull.Bind(hwMgr);
        }

        public override void Init()
        {
            Enabled = false;
        }

        public override void ResetMessengerFIFO()
        {
            if (Enabled && DigitalBusMessengerFifoReset != null && DigitalBusMessengerFifoReset.Bound
                && DigitalBusMessengerFifoFull != null && DigitalBusMessengerFifoFull.Bound)
            {
                int isFull = 0;
                DigitalBusMessengerFifoFull.Get(ref isFull);
                // The reset pulse is sent only when the full flag reads 1, and only while the bus
                // is enabled.
                if (isFull == 1)
                {
                    DigitalBusMessengerFifoReset.Set(1);
                    DigitalBusMessengerFifoReset.Set(0);
                }
            }
        }

    }
}
