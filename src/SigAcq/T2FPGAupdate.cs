/*
 * Reports the control code version from the ToronadoDigitalIf found during Bind, or 0 when none
 * was found.
 */
using System;
using Agilent.Physics;

namespace HADS.SigAcq 
{
    public class T2FPGAUpdate: FPGAUpdate
    {
        override public ushort ControlCodeVersion
        {
            get
            {
                ushort result = 0;
                if (m_DigitalIf != null)
                    result = m_DigitalIf.ControlCodeVersion;
                return result;
            }
        }


        public override void Bind(HardwareManager hwMgr)
        {
            try
            {
                base.Bind(hwMgr);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs in finally, so the lookup happens even when base.Bind throws; that
                // exception is discarded.
                m_DigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
            }
        }

        private ToronadoDigitalIf m_DigitalIf;

    }

}
