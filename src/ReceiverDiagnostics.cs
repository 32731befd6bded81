/*
 * Provides JTAG-based assembly updates and a control code version for receiver diagnostics
 * hardware. Bind gathers the JTAG EEPROM latch, the ILB bus controller for this suffix and the
 * receiver API wrapper. IsProgramable and UpdateAssembly depend on the controller, and
 * ControlCodeVersion on the wrapper's version latch.
 */
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;



namespace HADS
{
    public class ReceiverDiagnostics : LogicalMeasHW
    {
        public EepromLatch JTAGioPort;
        protected enum ProgSupport
        {
            FirstProgramableVersion = 0,
        }

        protected ILBControl m_BusCtrl;
        private ReceiverApiWrapper m_ReceiverApi;

        public ReceiverDiagnostics()
        {
            m_BusCtrl = null;
        }

        public override ushort ControlCodeVersion
        {
            get 
            {
                // Stays 0 when the wrapper or its version latch is missing or unbound.
                ushort retVal = 0;
                if (m_ReceiverApi != null &&
                    m_ReceiverApi.VersionLatch != null && m_ReceiverApi.VersionLatch.Bound)
                {
                    m_ReceiverApi.VersionLatch.Get(ref retVal);
                }

                return retVal; 
            }
        }
        public override void Bind(HardwareManager hwMgr)
        {
            JTAGioPort.Bind(hwMgr);

            // look at platform type
            m_BusCtrl = hwMgr.GetIlbController(this.Suffix) as ILBControl;

            m_ReceiverApi = hwMgr.GetHardware("BBIQReceiverApiWrapper") as ReceiverApiWrapper;
        }

        public override void Init() 
        {
            m_sync = true;
            //  This hardware is value-based, and does not require directed initialization
            m_sync = false;
        }


        public override bool IsProgramable()
        {
            bool bProgramable = false;

            if (m_BusCtrl != null)
            {
                // All three are needed: a JTAG-capable controller, a bound JTAGioPort and a
                // non-negative ProgramableControlCode; with no controller the result is false.
                bProgramable = m_BusCtrl.JTAGcapable() && JTAGioPort.Bound && (ProgramableControlCode >= 0);
            }
            return bProgramable;
        }

        public override void UpdateAssembly(string srcFile)
        {
            if (IsProgramable())
            {
                m_BusCtrl.AssemblyUpdate(srcFile,JTAGioPort);
            }
            else
            {
                // Hardware that is not programmable falls back to the base class update.
                base.UpdateAssembly(srcFile);
            }
        }
    }
}
