/*
 * Programs a second LO PLL by writing one of two fixed 17-word command lists to a command latch,
 * chosen by whether the requested frequency is 4000 MHz or 3995 MHz. The last frequency written is
 * cached so that repeat requests are skipped. Any other frequency is ignored and leaves the cache
 * unchanged. While FilterMarginFlag is set, the next request is replaced by 3995 MHz.
 */
using System;
using Agilent.Physics;

namespace HADS
{
    public class SecondLOPLLController : SecondLOLite
    {
        private const int m_CommandListLength = 17;
        private double m_SecondLOFreqInHz;

        private readonly uint[] VcoCommandListFor3995M =
             new uint[m_CommandListLength]{ 0x2000004, 0x4000002, 0x9E66666, 0xC0016F4, 
                                            0x600004E, 0xA00000A, 0xE00009A, 0x10037DFE, 
                                            0x137FFFFE, 0x1400C78C, 0x160F00EA, 0x18000000, 
                                            0x1E000102, 0x20000020, 0x220FFFFE, 0x24000004, 
                                            0x260024B2 };

        private readonly uint[] VcoCommandListFor4000M = 
            new uint[m_CommandListLength]{ 0x2000004, 0x4000002, 0x6000050, 0x8000000, 
                                           0xA00000A, 0xC000794, 0xE00009A, 0x10037DFE, 0x133FFFFE, 
                                           0x1400C78C, 0x160F00EA, 0x18000000, 0x1E000102, 
                                           0x20000020, 0x220FFFFE, 0x24000004, 0x260024B2 };

        public SecondLOPLLController()
            : base()
        {
        }

        public double SecondLOFreqInHz
        {
            get { return m_SecondLOFreqInHz; }
            set { m_SecondLOFreqInHz = value; }
        }

        public override void Init()
        {
            m_sync = true;
            // Zeroing the cache stops the equality check in SetupSecondLOFreq from skipping the
            // write.
            m_SecondLOFreqInHz = 0;
            SetupSecondLOFreq(4.0E9);
            m_sync = false;
        }

        // nominal second LO frequency is 4e9

        public override void SetupSecondLOFreq(double secondLOFreq)
        {
            if (FilterMarginFlag)
            {
                // The flag is cleared first, so the override applies to one call only.
                FilterMarginFlag = false;
                secondLOFreq = 3995E6;
            }
            // A request such as 4000E6 while 4000E6 is cached writes nothing to the latch.
            if (Math.Abs(secondLOFreq - m_SecondLOFreqInHz) < 1e-6)
                return;  // Attempt to set to current value, so blow off the request

            if (Math.Abs(secondLOFreq - 4000E6) < 1e-6)
            {
                // The words go to the latch in array order, and the cache is updated only after
                // the whole list has been sent.
                for (int i = 0; i < m_CommandListLength; i++)
                    RFSecondLOPLLCommandLatch.Set(VcoCommandListFor4000M[i]);
                m_SecondLOFreqInHz = secondLOFreq;
            }
            else if (Math.Abs(secondLOFreq - 3995.0E6) < 1e-6)
            {
                for (int i = 0; i < m_CommandListLength; i++)
                    RFSecondLOPLLCommandLatch.Set(VcoCommandListFor3995M[i]);
                m_SecondLOFreqInHz = secondLOFreq;
            }
            else
                // Unexpected second LO frequency requested
                return;
        }
    }
}
