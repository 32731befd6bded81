using System.Xml.Serialization;

namespace HADS
{
    public class CRFSSlug : LogicalMeasHW
    {
        public Latch PrestoClockSelect;
        public EepromLatch CardInfo;

        public Latch ILBctrlVersion;
        public EepromLatch JTAGioPort;
        public ILBControl m_BusCtrl;

        /// <summary>
        /// Reads 0 when the version latch is not bound, so callers cannot tell "unbound" from a
        /// real version 0.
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

        /// <summary>
        /// Null when the card EEPROM latch is missing or not bound; callers must check.
        /// </summary>
        public HwMgr.Devices.ManagedEepromHeader SourceHeaderInfo
        {
            get
            {
                HwMgr.Devices.ManagedEepromHeader info = null;
                if (CardInfo != null && CardInfo.Bound)
                    info = CardInfo.Header;

                return info;
            }
        }

        // Interrupts
        private CRFSInterruptMonitor m_InterruptMonitor;

        // Wrapper over what we got from HWBuilder, so we can ready/release it
        // after making hardware requests.
        private HardwareManager m_HwMgr;

        // private state
        private bool SourceReady;

        public CRFSSlug()
        {
            SourceReady = false;

        }

        /// <summary>
        /// CardInfo, ILBctrlVersion and JTAGioPort must be non-null before Bind; only the bus
        /// controller and interrupt monitor lookups are cast, and the bus controller becomes null
        /// if the cast fails.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_HwMgr = hwMgr;
            m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
            CardInfo.Bind(hwMgr);
            ILBctrlVersion.Bind(hwMgr);
            JTAGioPort.Bind(hwMgr);
            m_InterruptMonitor =
                (CRFSInterruptMonitor)hwMgr.GetHardware("CRFSInterruptMonitor");
        }


        public override void Init()
        {
            // Do nothing here.
        }

        public override void Shutdown()
        {
            // Do nothing here either.
        }


        /// <summary>
        /// JTAG programming needs all three: a bus controller, JTAG support on it, and a bound JTAG
        /// port; otherwise the base update path is used.
        /// </summary>
        public override bool IsProgramable()
        {
            if (m_BusCtrl != null && m_BusCtrl.JTAGcapable() && JTAGioPort.Bound)
                return true;

            return false;
        }


        /// <summary>
        /// The interrupt thread is blocked for the whole JTAG update and released in finally, so a
        /// throwing update still frees it.
        /// </summary>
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
            // Only flips the flag once; repeated calls do nothing.
            if (!SourceReady)
            {

                // we dont' do nuffin'
                SourceReady = true;
            }
        }

        public void PowerDownSource()
        {
        }
    }
}
