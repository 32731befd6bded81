/*
 * Gives one assembly's FPGA a version read-back and an in-system programming path. Bind attaches
 * the JTAG and version latches when they are configured and fetches the bus controller for this
 * Suffix. Init then marks the assembly programmable only when that controller reports JTAG
 * capability and the JTAG latch is bound. UpdateAssembly programs through the controller when the
 * assembly is programmable and defers to the base class otherwise.
 */
using Agilent.Physics;

namespace HADS
{
    public class FPGAUpdate : LogicalMeasHW
    {
        public EepromLatch m_JTAGPort;
        public Latch m_FPGAVersion;
        public string AssemblyName;
        public string AssemblyIdentifier;
        public string HardwareId;

        protected bool m_IsProgramable;
        protected ILBControl m_BusCtrl;

        // Constructor
        public FPGAUpdate()
        {
            m_BusCtrl = null;
            m_IsProgramable  = false;
        }

        public override ushort ControlCodeVersion
        {
            get 
            {
                // Returns 0 when no version latch is configured or it is not bound, so 0 also
                // means the version is unknown.
                ushort version = 0;
                if ((m_FPGAVersion != null) && (m_FPGAVersion.Bound))
                {
                    m_FPGAVersion.Get(ref version);
                }
                return (version);
            }
        }

        /// <summary>
        /// Bind the latches
        /// </summary>
        /// <param name="hardwareManager"></param>
        public override void Bind(HardwareManager hardwareManager)
        {
            if (m_JTAGPort != null)
            {
                m_JTAGPort.Bind(hardwareManager);
            }

            if (m_FPGAVersion != null)
            {
                m_FPGAVersion.Bind(hardwareManager);
            }

            m_BusCtrl = hardwareManager.GetIlbController(Suffix) as ILBControl;
        }

        /// <summary>
        /// Initialization 
        /// </summary>
        public override void Init()
        {

            // Until Bind has found both objects, the flag stays false and UpdateAssembly goes to
            // the base class.
            if(m_BusCtrl != null && m_JTAGPort != null)
            {
                m_IsProgramable = m_BusCtrl.JTAGcapable() && m_JTAGPort.Bound;
            }
        } // Init

        /// <summary>
        /// Retrieves the m_IsProgramable field.
        /// </summary>
        public override bool IsProgramable()
        {
            return (m_IsProgramable);
        }

        /// <summary>
        /// Updates the Assembly.
        /// </summary>
        public override void UpdateAssembly(string sourceFile)
        {
            if (m_IsProgramable)
            {
                m_BusCtrl.AssemblyUpdate(sourceFile, m_JTAGPort);
            }
            else
            {
                base.UpdateAssembly(sourceFile);
            }
        }
    }
}
