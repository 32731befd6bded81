/*
 * Routes a shared card-cage trigger to the AIF140 using an enable latch, a select latch and an
 * FPGA mark-mux latch. Bind binds the latches and finds the FPGA by name. Init sets ValidHardware
 * only when both latches are bound and the FPGA exists, and it never clears the flag.
 */
using Agilent.Physics;

namespace HADS
{
	//-----------------------------------------------------------------------------------------//
	public class Aif140TriggerRoute : AifTriggerRoute
	{
		// AIF140 specific hardware
        private Aif140TriggerRouteFPGA m_Fpga;
		private bool m_ValidHardware;

        public Latch ml_TrigEnable;
		public Latch ml_TrigSelect;

		public override bool ValidHardware
		{
			get { return m_ValidHardware; }
		}

		//--------------------------------------------------//
		public override void Bind(HardwareManager hwMgr)
		{
            ml_TrigEnable.Bind(hwMgr);
			ml_TrigSelect.Bind(hwMgr);

            // look for AIF140 specific hardware
            m_Fpga = hwMgr.GetHardware("Aif140TriggerRouteFPGA") as Aif140TriggerRouteFPGA;
		}

		//--------------------------------------------------//
		public override void Init()
		{
			// check to make sure the AIF140 hardware exists
            if (ml_TrigEnable != null
				&& ml_TrigEnable.Bound
				&& ml_TrigSelect != null
				&& ml_TrigSelect.Bound
                && m_Fpga != null)
			{
			    m_ValidHardware = true;
			}
		}

		//--------------------------------------------------//
		protected override void SetSignal(SharedCardCageTrigger value)
		{
			switch (value)
			{
			    case SharedCardCageTrigger.Off:
	                // For Off, the FPGA mark mux is cleared and the enable latch goes to 0. The
	                // select latch keeps its last value.
	                m_Fpga.MarkMux = 0;
				    ml_TrigEnable.Set(0);
				    break;
			    case SharedCardCageTrigger.Trigger_A:
				    // The select latch is written before the enable latch, so the chosen trigger
				    // is already in place when the enable goes to 1. Trigger_B differs only in
				    // writing select 1.
				    ml_TrigSelect.Set(0);
				    ml_TrigEnable.Set(1);
	                m_Fpga.MarkMux = 1;
				    break;
			    case SharedCardCageTrigger.Trigger_B:
				    ml_TrigSelect.Set(1);
				    ml_TrigEnable.Set(1);
	                m_Fpga.MarkMux = 1;
				    break;
			    // Any other value writes nothing.
			    default:
				    break;
			}
		}
	}

    public class Aif140TriggerRouteFPGA : LogicalMeasHW
    {
        public Latch ml_LvdsMarkMux;

        public int MarkMux
        {
            get
            {
                // The latch reads straight into this int, which starts at 0.
                int muxValue = 0;
                ml_LvdsMarkMux.Get(ref muxValue);
                return muxValue;
            }

            set
            {
                ml_LvdsMarkMux.Set(value);
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            ml_LvdsMarkMux.Bind(hwMgr);
        }
    }
}
