/*
 * Maps segment indices to 32-bit LO filter control words and writes each word as two 16-bit halves
 * through two latches. Bind fills the index map, sets the valid index range and binds both
 * latches. SetRouteLOFilter then splits a chosen word by mask and shift.
 */
using Agilent.PhysicsServices;
using Agilent.Physics.NativeWrapper;

namespace HADS
{
    public class LOFilterOnMULP1 : LOFilterOnFrontEnd
    {
        /// <summary>
        /// Masks and shifts split one 32-bit control word across the two latches; the attenuator
        /// fields are zero.
        /// </summary>
        static class MULSwitchValues // These values are for a 32 bit control. 
        {
            public const uint FilterLowBits = 0x0000FFFF;
            public const uint FilterHighBits = 0xFFFF0000;
            public const uint AttCtrlBits = 0; // NA
            public const byte FilterLowShift = 0;
            public const byte FilterHighShift = 16;
            public const byte AttCtrlShift = 0; //NA
        }
        public Latch MULCtrlLowLatch;
        public Latch MULCtrlHighLatch;
        public LOFilterOnMULP1()
        {
        }
        public override void Bind(HardwareManager hwMgr)
        {
            // Keys run from 0 through 21 to match m_MinSegIndex and m_MaxSegIndex below, so a new
            // entry needs the bounds raised too.
            m_ValueMap.Add(0, 0x5165AB69);
            m_ValueMap.Add(1, 0x51659362);
            m_ValueMap.Add(2, 0x51659362);
            m_ValueMap.Add(3, 0x51658363);
            m_ValueMap.Add(4, 0x02C69192);
            m_ValueMap.Add(5, 0x025E9192);
            m_ValueMap.Add(6, 0x027E8193);
            m_ValueMap.Add(7, 0x06A45D94);
            m_ValueMap.Add(8, 0x02C7A999);
            m_ValueMap.Add(9, 0x02C79192);
            m_ValueMap.Add(10, 0x02C79192);
            m_ValueMap.Add(11, 0x02779192);
            m_ValueMap.Add(12, 0x02778193);
            m_ValueMap.Add(13, 0x02778193);
            m_ValueMap.Add(14, 0x06A0A59D);
            m_ValueMap.Add(15, 0x06A0A59D);
            m_ValueMap.Add(16, 0x06A0A59D);
            m_ValueMap.Add(17, 0x06C9BD98);
            m_ValueMap.Add(18, 0x06A0A59D);
            m_ValueMap.Add(19, 0x06A0A59D);
            m_ValueMap.Add(20, 0x06C9AD99);
            m_ValueMap.Add(21, 0x06C9AD99);
            m_MaxSegIndex = 21;
            m_MinSegIndex = 0;
            MULCtrlLowLatch.Bind(hwMgr);
            MULCtrlHighLatch.Bind(hwMgr);
            // The hardware counts as valid only when both latches are bound.
            m_ValidHardware = (MULCtrlLowLatch.Bound && MULCtrlHighLatch.Bound);
        }
        protected override void SetRouteLOFilter(uint latchSetting)
        {
            uint value = 0;
            // For a word 0x12345678, the low latch gets 0x5678 and the high latch gets 0x1234.
            value = (latchSetting & MULSwitchValues.FilterLowBits) >> MULSwitchValues.FilterLowShift;
            MULCtrlLowLatch.Set(value);
            value = (latchSetting & MULSwitchValues.FilterHighBits) >> MULSwitchValues.FilterHighShift;
            MULCtrlHighLatch.Set(value);
        }
    }
}
