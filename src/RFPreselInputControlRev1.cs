using Agilent.Physics;

namespace HADS
{
    /// <summary>
	/// Input soft-control for revision 1 of the Preselector ESU.
    /// </summary>
    public class RFPreselInputControlRev1 : RFPreselInputControl
    {
		/// <summary>
		/// Rev 1 drives the thresholds through 12-bit DAC objects looked up by name instead of the
		/// base class DAC latches.
		/// </summary>
		private Dac12Bit m_conductedOverloadDacLatch;
		private Dac12Bit m_radiatedOverloadDacLatch;


		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		public RFPreselInputControlRev1() : base()
		{

		}

		/// <summary>
		/// Gets/sets the radiated overload threshold.
		/// </summary>
		public override int RadiatedOverloadThreshold
		{
			get
			{
				return m_RadOvdDac;
			}
			// This setter writes even an unchanged value and never reads the hardware back; when
			// the DAC is absent the value is dropped and the cache is unchanged.
			set
			{
				if (m_radiatedOverloadDacLatch != null)
				{
					InterruptStatusClear();
					m_radiatedOverloadDacLatch.CurrentDacValue = value;
					m_RadOvdDac = value;
				}
			}
		}

		/// <summary>
		/// Gets/sets the conducted overload threshold.
		/// </summary>
		public override int ConductedOverloadThreshold
		{
			get
			{
				return m_CondOvdDac;
			}
			set
			{
				if (m_conductedOverloadDacLatch != null)
				{
					InterruptStatusClear();
					m_conductedOverloadDacLatch.CurrentDacValue = value;
					m_CondOvdDac = value;
				}
			}
		}

		/// <summary>
		/// Binds to the hardware.
		/// </summary>
		/// <param name="hwMgr"></param>
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

			// Looked up after base binding; a missing or non-DAC entry leaves the field null,
			// which turns threshold writes into no-ops.
			m_conductedOverloadDacLatch = hwMgr.GetHardware("ConductedOverloadDacLatch") as Dac12Bit;
			m_radiatedOverloadDacLatch = hwMgr.GetHardware("RadiatedOverloadDacLatch") as Dac12Bit;
		}

		/// <summary>
		/// Initializes the hardware.
		/// </summary>
		public override void Init()
		{
			m_InterruptErrorRegister = new bool[3];
			m_PreviousInterruptErrorRegister = new bool[3];
			m_sync = true;
			// Same as the base Init except the preamps are not reset here.
			DDSPowerOn = true;
			DDSPowerOn = false;
			DisableInterrupts();
			m_sync = false;
		}
    }
}
