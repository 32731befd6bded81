namespace HADS
{
    /// <summary>
    /// Only binds and reprograms this card; power up and down do nothing.
    /// </summary>
    public class SRCCDigital : LogicalMeasHW
    {
        public Latch ILBctrlVersion;
        public EepromLatch JTAGioPort;
        public ILBControl m_BusCtrl;

        public SourceApiWrapper m_SourceApi;

        private CRFSInterruptMonitor m_InterruptMonitor;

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

        public override void Bind(HardwareManager hwMgr)
        {
            m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
            ILBctrlVersion.Bind(hwMgr);
            JTAGioPort.Bind(hwMgr);

            // Both lookups are direct casts, so a missing or wrong-type entry throws during Bind.
            m_SourceApi = (SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper");
            m_InterruptMonitor = (CRFSInterruptMonitor)hwMgr.GetHardware("CRFSInterruptMonitor");
        }

        /// <summary>
        /// JTAG updates need a bus controller with JTAG support and a bound JTAG port; otherwise
        /// the base class update is used.
        /// </summary>
        public override bool IsProgramable()
        {
            if (m_BusCtrl != null && m_BusCtrl.JTAGcapable() && JTAGioPort.Bound)
                return true;

            return false;
        }


        /// <summary>
        /// Interrupts are blocked only around the JTAG update and released in finally even if it
        /// throws.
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
            // nothing to do here, yet
        }

        public void PowerDownSource()
        {
            // nothing to do here, yet
        }
    }
}
