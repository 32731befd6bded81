/*
 * Controls the clock generator through a control-word latch and a reset latch, and tracks whether
 * the calibration signal clock is running. Init writes a short control sequence. Initialize runs a
 * longer one under reset, waits two seconds, and marks the clock on and the object initialized.
 * TurnOnCalSigClk and TurnOffCalSigClk change the clock only when the tracked state calls for it,
 * so repeated calls make no latch writes. Every sequence ends with the same final control word.
 */
using System;
using Agilent.Physics.Timing;
using Agilent.Physics;

namespace HADS
{
    public class Aif140ClockDistribution : LogicalMeasHW
    {
        public Latch Aif140ClkGenCtrlLatch;
        public Latch Aif140DCMResetLatch;

        /// <summary>
        /// Wait after the clock is turned on, in the unit SystemTimer.Tarry takes; Initialize uses
        /// a fixed 2.0 instead.
        /// </summary>
        public double CalSigClkSettleTime;
        /// <summary>
        /// Starts false, so the first TurnOnCalSigClk before Initialize runs the full turn-on
        /// sequence.
        /// </summary>
        private bool m_ClockIsOn;
        private bool m_Initialized;

        public Aif140ClockDistribution()
        {
            m_Initialized = false;
        }

        public Boolean Initialized
        {
            get
            {
                return m_Initialized;
            }
        }

        //HAL
        #region HardwareObject Members

        public override void Bind(HardwareManager hardwareManager)
        {
            Aif140ClkGenCtrlLatch.Bind(hardwareManager);
            Aif140DCMResetLatch.Bind(hardwareManager);
        }

        public override void Init()
        {
            UInt32 Aif140ClkGenCtrlLatch_Val = 0x99;
            Aif140ClkGenCtrlLatch.Set(Aif140ClkGenCtrlLatch_Val);
            Aif140ClkGenCtrlLatch_Val = 0x23201;
            Aif140ClkGenCtrlLatch.Set(Aif140ClkGenCtrlLatch_Val);
        }
        #endregion

        public void Initialize()
        {
            // The control words are written while the reset latch is held at 1, and it is released
            // only after the last one.
            Aif140DCMResetLatch.Set(1);

            UInt32 Aif140ClkGenCtrlLatch_Val = 0x1E004;
            Aif140ClkGenCtrlLatch.Set(Aif140ClkGenCtrlLatch_Val);
            Aif140ClkGenCtrlLatch_Val = 0x19180;
            Aif140ClkGenCtrlLatch.Set(Aif140ClkGenCtrlLatch_Val);
            Aif140ClkGenCtrlLatch_Val = 0xF008;
            Aif140ClkGenCtrlLatch.Set(Aif140ClkGenCtrlLatch_Val);
            Aif140ClkGenCtrlLatch_Val = 0xF10A;
            Aif140ClkGenCtrlLatch.Set(Aif140ClkGenCtrlLatch_Val);
            Aif140ClkGenCtrlLatch_Val = 0x19300;
            Aif140ClkGenCtrlLatch.Set(Aif140ClkGenCtrlLatch_Val);
            Aif140ClkGenCtrlLatch_Val = 0x19460;
            Aif140ClkGenCtrlLatch.Set(Aif140ClkGenCtrlLatch_Val);
            Aif140ClkGenCtrlLatch_Val = 0xF208;
            Aif140ClkGenCtrlLatch.Set(Aif140ClkGenCtrlLatch_Val);
            Aif140ClkGenCtrlLatch_Val = 0xF308;
            Aif140ClkGenCtrlLatch.Set(Aif140ClkGenCtrlLatch_Val);
            Aif140ClkGenCtrlLatch_Val = 0x19400;
            Aif140ClkGenCtrlLatch.Set(Aif140ClkGenCtrlLatch_Val);
            Aif140ClkGenCtrlLatch_Val = 0x23201;
            Aif140ClkGenCtrlLatch.Set(Aif140ClkGenCtrlLatch_Val);

            Aif140DCMResetLatch.Set(0);
            SystemTimer.Tarry(2.0);
            
            m_ClockIsOn = true;
            m_Initialized = true;
        }

        //Turn On Cal Sig Clock
        //Only change clock if it's currently off
        public void TurnOnCalSigClk()
        {
            // This flag is updated only by this class's methods and is never read back from the
            // hardware.
            if (!m_ClockIsOn)
            {
                Aif140DCMResetLatch.Set(1);

                UInt32 Aif140ClkGenCtrlLatch_Val = 0xF208;
                Aif140ClkGenCtrlLatch.Set(Aif140ClkGenCtrlLatch_Val);
                Aif140ClkGenCtrlLatch_Val = 0x23201;
                Aif140ClkGenCtrlLatch.Set(Aif140ClkGenCtrlLatch_Val);

                Aif140DCMResetLatch.Set(0);
                SystemTimer.Tarry(CalSigClkSettleTime);
                
                m_ClockIsOn = true;
            }
        }

        //Turn Off Cal Sig Clock
        //Only change clock if it's currently on
        public void TurnOffCalSigClk()
        {
            // Unlike turning on, turning off neither toggles the reset latch nor waits.
            if (m_ClockIsOn)
            {
                UInt32 Aif140ClkGenCtrlLatch_Val = 0xF20A;
                Aif140ClkGenCtrlLatch.Set(Aif140ClkGenCtrlLatch_Val);
                Aif140ClkGenCtrlLatch_Val = 0x23201;
                Aif140ClkGenCtrlLatch.Set(Aif140ClkGenCtrlLatch_Val);

                m_ClockIsOn = false;
            }
        }
    }
}
