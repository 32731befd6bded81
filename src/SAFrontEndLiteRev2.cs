/*
 * Extends SAFrontEndLite with a control code revision read and a JTAG update path. Bind must run
 * first, since it binds the JTAG port and revision latch and fetches this Suffix's bus controller.
 * UpdateAssembly hands srcFile and the JTAG port to that controller when IsProgramable holds,
 * otherwise it defers to the base update.
 */
using System;

namespace HADS
{
	public class SAFrontEndLiteRev2 :  SAFrontEndLite
	{
		public SAFrontEndLiteRev2() : base()
		{
		}

        public override UInt16 ControlCodeVersion
        {
            get
            {
                // Stays 0 when the revision latch is unbound.
                UInt16 val = 0;
                if (this.SAFrontEndLiteFpgaCodeRev.Bound)
                {
                    this.SAFrontEndLiteFpgaCodeRev.Get(ref val);
                }
                return val;
            }
        }

		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);
			SAFrontEndLiteJTAGioPort.Bind(hwMgr);
            SAFrontEndLiteFpgaCodeRev.Bind(hwMgr);
			m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
		}

		public override void Init()
		{
			base.Init();
		}

        public override bool IsProgramable()
        {
            bool temp = false;
            // Without a controller, before Bind or after a failed cast, this reports false.
            if (m_BusCtrl != null)
            {
                temp = m_BusCtrl.JTAGcapable() && SAFrontEndLiteJTAGioPort.Bound;
            }
            return temp;
        }

		public override void UpdateAssembly(string srcFile)
		{
			if (IsProgramable())
			{
                m_BusCtrl.AssemblyUpdate(srcFile, SAFrontEndLiteJTAGioPort);
			}
			else
			{
				base.UpdateAssembly (srcFile);
			}
		}

		public ILBControl m_BusCtrl;
		public EepromLatch SAFrontEndLiteJTAGioPort;
        public Latch SAFrontEndLiteFpgaCodeRev;
	}
}
