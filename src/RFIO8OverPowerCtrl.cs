/*
 * Controls the RFIO8 over-power detection: three read latches for the latched over-power state,
 * scan loading and the overload register, and write latches for the adjustment DACs. Bind attaches
 * all of these latches to the hardware manager and must run before DoOrderedInit. The per-channel
 * DAC latches are bound but are not written here. Initialization writes the shared reference and
 * the all-DAC default, then sets the latch-over-power control.
 */
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.Logging;

namespace HADS
{
    public class RFIO8OverPowerCtrl : LogicalMeasHW
    {
        /// <summary>
        /// Default word written to all adjustment DACs at once; the per-channel latches are left
        /// untouched.
        /// </summary>
        public const uint DEFAULT_OVER_POWER_ADJ = 0x3FAA; // 0 dBm

        #region LatchRead Members

        public Latch m_Rfio8LtchOvrPow;
        public Latch m_Rfio8LoadOvrPowScan;
        public Latch m_Rfio8ReadOvrldReg;

        #endregion LatchRead Members

        #region LatchWrite Members

        public Latch m_Rfio8OverPowerAdjInitRef;
        public Latch m_Rfio8OverPowerAdjDac0;
        public Latch m_Rfio8OverPowerAdjDac1;
        public Latch m_Rfio8OverPowerAdjDac2;
        public Latch m_Rfio8OverPowerAdjDac3;
        public Latch m_Rfio8OverPowerAdjDac4;
        public Latch m_Rfio8OverPowerAdjDac5;
        public Latch m_Rfio8OverPowerAdjDac6;
        public Latch m_Rfio8OverPowerAdjDac7;
        public Latch m_Rfio8OverPowerAdjDacAll;

        #endregion LatchWrite Members

        #region Methods

        public override void Bind(HardwareManager hwMgr)
        {
            // Initialize the LatchRead access objects.
            m_Rfio8LtchOvrPow.Bind(hwMgr);
            m_Rfio8LoadOvrPowScan.Bind(hwMgr);
            m_Rfio8ReadOvrldReg.Bind(hwMgr);

            // Initialize the LatchWrite access objects.
            m_Rfio8OverPowerAdjInitRef.Bind(hwMgr);
            m_Rfio8OverPowerAdjDac0.Bind(hwMgr);
            m_Rfio8OverPowerAdjDac1.Bind(hwMgr);
            m_Rfio8OverPowerAdjDac2.Bind(hwMgr);
            m_Rfio8OverPowerAdjDac3.Bind(hwMgr);
            m_Rfio8OverPowerAdjDac4.Bind(hwMgr);
            m_Rfio8OverPowerAdjDac5.Bind(hwMgr);
            m_Rfio8OverPowerAdjDac6.Bind(hwMgr);
            m_Rfio8OverPowerAdjDac7.Bind(hwMgr);
            m_Rfio8OverPowerAdjDacAll.Bind(hwMgr);

        }

        public void DoOrderedInit()
        {
            // Default initial calibration.
            m_Rfio8OverPowerAdjInitRef.Set(1);
            m_Rfio8OverPowerAdjDacAll.Set(DEFAULT_OVER_POWER_ADJ);
            m_Rfio8LtchOvrPow.Set(1);
        }

        #endregion Methods
    }
}
