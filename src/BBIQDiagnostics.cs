/*
 * Reports the FPGA control-code version read from a latch and decides whether the assembly can be
 * programmed over JTAG through the bus controller that Bind looks up by Suffix. Before Bind has
 * found a controller, IsProgramable returns false and UpdateAssembly hands the file to the base
 * class.
 */
using Agilent.Physics;

namespace HADS
{
	public class BBIQDiagnostics : LogicalMeasHW
	{
        #region Constructors
        public BBIQDiagnostics()
        {
            m_BusCtrl = null;
        }
        #endregion // Constructors

		#region Data
        public EepromLatch JTAGioPort;
		public Latch FPGAVersion;
		protected ILBControl m_BusCtrl;

		const uint ANALOG_CTRL_REV1 = 0x21;
		const int FIRST_PROGRAMABLE_VERSION = 0;

		#endregion // Data

		#region Public Members

		public override ushort ControlCodeVersion
		{
			get
			{
				ushort version = 0;
				// A missing or unbound latch reports version 0.
				if ((FPGAVersion != null) && FPGAVersion.Bound)
				{
					FPGAVersion.Get(ref version);
				}

				return version;
			}
		}

		public virtual bool IsAnalogControlRev1
		{
			get
			{
				bool rev1Code = false;

				// A version of 0x21 or higher counts as revision 1 and 0x20 does not, so an
				// unbound version latch (read as 0) gives false.
				if (ControlCodeVersion >= ANALOG_CTRL_REV1)
				{
					rev1Code = true;
				}

				return rev1Code;
			}
		}

        #endregion // Public Members

		#region Interface Methods

		public override void Bind(HardwareManager hardwareManager)
		{
			JTAGioPort.Bind(hardwareManager);
			FPGAVersion.Bind(hardwareManager);
			m_BusCtrl = hardwareManager.GetIlbController(Suffix) as ILBControl;
		}

        public override bool IsProgramable()
        {
            bool programable = false;

            if (m_BusCtrl != null)
            {
                // All three conditions must hold together, and ProgramableControlCode must not be
                // negative.
                programable = (m_BusCtrl.JTAGcapable() && JTAGioPort.Bound && (ProgramableControlCode >= 0));
            }

            return programable;
        }

        public override void UpdateAssembly(string sourceFile)
        {
            if (IsProgramable())
            {
                // The JTAG port latch is passed to the bus controller along with the source file.
                m_BusCtrl.AssemblyUpdate(sourceFile, JTAGioPort);
            }
            else
            {
                base.UpdateAssembly(sourceFile);
            }
        }
        #endregion // Interface Methods
	}
}
