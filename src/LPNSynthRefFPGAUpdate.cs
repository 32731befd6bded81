using System;
using System.Linq;

namespace HADS
{
   public class LPNSynthRefFPGAUpdate :  FPGAUpdate
    {
        public  Latch m_RTCMSelect;

        private enum RTCMuxValues : int
        {
            RealTimeControl = 1,   // standby state
            ProgramPROM = 2,       // load FPGA bits to PROM to make configuration permanent
                                    // will load contents of PROM into FPGA following reset (powerup)
            SafeState = 3          // idle state
        };

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr); 
            m_RTCMSelect.Bind(hwMgr);
        }

        /// <summary>
        /// The mux is always restored through SafeState to RealTimeControl in the finally block,
        /// even if programming throws, so the board is not left in PROM programming mode.
        /// </summary>
        public override void UpdateAssembly(string srcFile){
            try
            {
                // align all control lines for programming the PROM
                // this state is cleared when the FPGA is reset (done at Init)
                m_RTCMSelect.Set((UInt16)RTCMuxValues.SafeState);
                // Entering ProgramPROM goes through SafeState first, matching the mux rule used
                // elsewhere on this board.
                m_RTCMSelect.Set((UInt16)RTCMuxValues.ProgramPROM); // to load PROM

                // load the file from an aggregate binary data file .bin
                base.UpdateAssembly(srcFile);
            }
            finally
            {
                m_RTCMSelect.Set((UInt16)RTCMuxValues.SafeState);
                m_RTCMSelect.Set((UInt16)RTCMuxValues.RealTimeControl); // standby state
            }
   
        }
    }
}
