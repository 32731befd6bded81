namespace HADS
{
    /// <summary>
    /// LCSAFecDiagnostics class performs diagnostic operations on the latest Control Code
    ///  which is called IS3/IS9 LC Control Code 
    /// </summary>
    public class LCSAFecDiagnostics : LogicalMeasHW
    {
        /// <summary>
        /// Controls the FPGA version number in the control code.
        /// </summary>
        public Latch LCFecFPGAVersion;

        /// <summary>
        /// Controls the JTAG port value in the control code.
        /// </summary>
        public EepromLatch LCFecJTAGioPort;

        /// <summary>
        /// Injected resource for accessing ILB interface.
        /// </summary>
        protected ILBControl m_BusCtrl;

        #region Constructors & Destructors

        /// <summary>
        /// Initializes a new instance of the LCSAFecDiagnostics class. 
        /// Default Constructor;
        /// </summary>
        public LCSAFecDiagnostics()
        {
        }
        #endregion

        /// <summary>
        /// Gets the control code version.
        /// </summary>
        public override ushort ControlCodeVersion
        {
            get
            {
                // Returns 0 when the latch is missing or unbound, so 0 means the version is
                // unknown.
                ushort value = 0;

                // Check pointer and bind status before accessing register read value
                if (this.LCFecFPGAVersion != null && this.LCFecFPGAVersion.Bound)
                {
                    this.LCFecFPGAVersion.Get(ref value);
                }

                return value;
            }
        }

        #region Hardware Interface methods
        /// <summary>
        /// Binds the specified HardwareManager.
        /// </summary>
        /// <param name="hdwMgr">The HardwareManager.</param>
        public override void Bind(HardwareManager hdwMgr)
        {
            this.LCFecFPGAVersion.Bind(hdwMgr);
            this.LCFecJTAGioPort.Bind(hdwMgr);
            // The ILB controller is looked up by this object's suffix; IsProgramable requires it
            // to be non-null.
            this.m_BusCtrl = hdwMgr.GetIlbController(this.Suffix) as ILBControl;
        }

        /// <summary>
        /// Initializes the FEC Diagnostics.
        /// </summary>
        public override void Init()
        {
        }

        #endregion

        #region FPGA control IF
        /// <summary>
        /// Gets a value indicating whether this instance is programmable.
        /// </summary>
        /// <returns>Is Programmable flag</returns>
        public override bool IsProgramable()
        {
            // Programming over JTAG needs both a JTAG-capable bus and a bound JTAG port latch;
            // otherwise the base update is used.
            return this.m_BusCtrl.JTAGcapable() && this.LCFecJTAGioPort.Bound;
        }

        /// <summary>
        /// Updates the Fpga assembly in an instance independent way.
        /// </summary>
        /// <param name="srcFile">Source file path string</param>
        public override void UpdateAssembly(string srcFile)
        {

            if (this.IsProgramable())
            {
                this.m_BusCtrl.AssemblyUpdate(srcFile, this.LCFecJTAGioPort);
            }
            else
            {
                base.UpdateAssembly(srcFile);
            }
        }
        #endregion
    }
}
