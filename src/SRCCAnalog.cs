using System.Threading;

using System.Xml.Serialization;

namespace HADS
{
    public class SRCCAnalog : LogicalMeasHW
    {
        public Latch InterruptsStatusLatch;
        public Latch InterruptsEnableLatch;
        public Latch InterruptsClearLatch;

        public Latch ILBctrlVersion;
        public EepromLatch JTAGioPort;
        public ILBControl m_BusCtrl;


        /// <summary>
        /// Reads 0 when the version latch is not bound.
        /// </summary>
        public override ushort ControlCodeVersion
        {
            get
            {
                ushort version = 0;
                if (ILBctrlVersion.Bound)
                    ILBctrlVersion.Get(ref version);
                return version;
            }
        }




        // Presto Clocks (these are put into Analog NFPGA, because the config of these isn't controlled by
        // the Presto
        public Latch ClockReset100MHz;  // CRFS200MHzPLLReset
        /// <summary>
        /// The trailing names are swapped relative to the field names (100 MHz and 200 MHz); go by
        /// the field names.
        /// </summary>
        public Latch ClockReset200MHz;  // CRFS100MHzPLLReset
        public Latch ClockResetAll; // CRFSClockSourceOverrideReset

        // Presto IQDac control (SPI coming from Analog)
        public Latch IQDACSPI; // CRFSFeldsparSPICommand
        public Latch IQDACDigitalMUX; // CRFSFeldsparCalMode

        // PXIe Triggering (these are put into Analog NFPGA, because Presto doesn't have direct
        // access to the PXIe trigger bus
        public Latch SrccTrig1OutMux;
        public Latch SrccTrig2OutMux;

        // Frequency Reference controls on the BrainPOD
        public GenovaFrequencyReference FreqReference;

        public Latch PrestoReset;

        // private state
        private bool SourceReady;

        private CRFSInterruptMonitor m_InterruptMonitor;

        public SRCCAnalog()
        {
            SourceReady = false;
        }

        /// <summary>
        /// FreqReference and the interrupt monitor are cast directly, so a missing or wrong-type
        /// entry throws here.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
            InterruptsStatusLatch.Bind(hwMgr);
            InterruptsEnableLatch.Bind(hwMgr);
            InterruptsClearLatch.Bind(hwMgr);

            ILBctrlVersion.Bind(hwMgr);
            JTAGioPort.Bind(hwMgr);

            ClockReset100MHz.Bind(hwMgr);
            ClockReset200MHz.Bind(hwMgr);
            ClockResetAll.Bind(hwMgr);

            IQDACSPI.Bind(hwMgr);
            IQDACDigitalMUX.Bind(hwMgr);
            PrestoReset.Bind(hwMgr);

            // Frequency Reference controls on the BrainPOD
            FreqReference = (GenovaFrequencyReference)hwMgr.GetHardware("FrequencyReference");

            // Trigger stuffs
            SrccTrig1OutMux.Bind(hwMgr);
            SrccTrig2OutMux.Bind(hwMgr);

            m_InterruptMonitor = (CRFSInterruptMonitor)hwMgr.GetHardware("CRFSInterruptMonitor");
        }

        /// <summary>
        /// The order matters: PLLs are held in reset, the DAC is set to defaults and 12-bit mode,
        /// the PLLs are reset again and released, the presto is pulsed, and only then is
        /// measurement mode written.
        /// </summary>
        public override void Init()
        {
            // Reset SlugPlls
            ClockReset100MHz.Set(1);
            ClockReset200MHz.Set(1);
            Thread.Sleep(10);

            // Enable 100MHz ref on AuxOutA
            FreqReference.Ref100MHZAuxOutA = true;

            // Feldspar 
            IQDACSPI.Set((0x00 << 8) | 0x20);   // Reset to all defaults, all outputs zero.
            IQDACSPI.Set((0x00 << 8) | 0x00);
            IQDACSPI.Set((0x01 << 8) | 0x80);   // Set to 12-bit mode

            // The 200MHz and 400MHz digital PLLs sitting on top of the 100MHz reference
            // can put the SPI clock out of alignment at the Feldspar level, creating
            // unexpected writes. The PLLs have to be reset explicitly after new clock
            // sources are added; resetting them again here takes care of that.
            ClockReset200MHz.Set(1);
            // The 10 ms and 50 ms waits let the PLLs settle before the presto reset. Shortening
            // them risks the misaligned SPI writes described above.
            Thread.Sleep(10);
            ClockReset100MHz.Set(0);
            ClockReset200MHz.Set(0);
            ClockResetAll.Set(0);
            Thread.Sleep(50);

            // Reset Analog Presto
            PrestoReset.Set(1);
            Thread.Sleep(50);
            PrestoReset.Set(0);
            Thread.Sleep(10);

            // Set I and Q Feldspar outputs to measurement mode, e.g.
            // natural values
            IQDACSPI.Set((0x00 << 8) | 0x00);
            IQDACSPI.Set((0x0B << 8) | 0xF9);
            IQDACSPI.Set((0x0C << 8) | 0x01);
            IQDACSPI.Set((0x0F << 8) | 0xF9);
            IQDACSPI.Set((0x10 << 8) | 0x01);
            IQDACSPI.Set((0x0D << 8) | 0x00);
            IQDACSPI.Set((0x0E << 8) | 0x80);
            IQDACSPI.Set((0x11 << 8) | 0x00);
            IQDACSPI.Set((0x12 << 8) | 0x80);

            // Repeats the 12-bit mode write, because the earlier one came before the PLL and
            // presto resets.
            IQDACSPI.Set((0x01 << 8) | 0x80);
            IQDACSPI.Set((0x03 << 8) | 0x40);

            // Reroute the output from Feldspar back into Presto
            IQDACDigitalMUX.Set((0x01));
        }

        public override void Shutdown()
        {
            // nothing to do
        }


        public override bool IsProgramable()
        {
            if (m_BusCtrl != null && m_BusCtrl.JTAGcapable() && JTAGioPort.Bound)
                return true;

            return false;
        }


        public override void UpdateAssembly(string srcFile)
        {
            if (IsProgramable())
            {
                // Make sure we allow interrupts again even if this fails
                // so we don't hang the box.
                try
                {
                    m_InterruptMonitor.BlockInterruptThread();
                    m_BusCtrl.AssemblyUpdate(srcFile, JTAGioPort);
                }
                finally
                {
                    m_InterruptMonitor.ReleaseInterruptThread();
                }

            }
            else
            {
                base.UpdateAssembly(srcFile);
            }
        }



        //----------------
        // Public methods
        // These methods are not marked override, because they aren't part of the plugin interface.
        // They are directly called by our plugin and we don't want to introduce overhead if we
        // are ever unable to override the methods at some future point.
        //----------------

        public void PowerUpSource()
        {
            if (!SourceReady)
            {

                // we dont' do nuffin'
                SourceReady = true;
            }
        }

        public void PowerDownSource()
        {
        }

        /// <summary>
        /// Same pulse as in Init, but with a longer 100 ms wait after release.
        /// </summary>
        public void ResetSlug()   // ApplyResetToPresto
        {
            PrestoReset.Set(1);
            Thread.Sleep(50);
            PrestoReset.Set(0);
            Thread.Sleep(100);
        }


        /// <summary>
        /// Both arguments are masked to 8 bits, e.g. address 0x10B becomes 0x0B, and any higher
        /// bits are silently dropped.
        /// </summary>
        public void SetIQDACSPI(int address, int value)
        {
            // Address is byte1, value is byte2
            IQDACSPI.Set(((address & 0xFF) << 8) | (value & 0xFF));
        }
    }
}
