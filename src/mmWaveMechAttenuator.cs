/*
 * Drives a mechanical step attenuator from 0 to 70 dB in 2 dB steps through a single value latch,
 * whose bit 4 is set by the RF cal/input switch position. Setting a value maps dB to a latch
 * pattern and compares it with the current pattern, with bit 4 masked out. The latch is written
 * only on a change, with bit 4 restored from the switch position, and then settling follows.
 * Afterwards each attenuator section is checked for being switched in or out, and the matching
 * statistics counter is incremented. Init starts the attenuator at 70 dB.
 */
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.RFModel;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>
    /// Step attenuator for the multi-band mechanical attenuator
    /// </summary>
    public class mmWaveMechAttenuator : Gain
    {
        /// <summary>
        /// Both are looked up with as in Bind, so each is null if the hardware manager lacks it or
        /// returns another type; SetCurrentValueInDB uses both whenever the latch changes.
        /// </summary>
        HardwareStatistics m_HardwareStatistics;
        BasicSwitch m_RFCalInputSwitch;

        /// <summary>
        /// CheckAttenCards ANDs these masks with latch values, so only the bits a mask shares with
        /// the pattern count; e.g. atten6dB 0x180 with 0x84 leaves 0x80.
        /// </summary>
        enum AttenLatchValue
        {
            atten6dB = 0x180,
            attenA2dB = 0x140,
            attenB2dB = 0x120,
            atten10dB = 0x101,
            atten30dB = 0x102,
            atten20dB = 0x104
        }

        public mmWaveMechAttenuator()
        {
            // No pattern in this map sets bit 4 (0x10), which stays free for the cal/input switch.
            InitValueMap(70.0, 0xE7, true);
            InitValueMap(68.0, 0xC7, true);
            InitValueMap(66.0, 0x87, true);
            InitValueMap(64.0, 0x67, true);
            InitValueMap(62.0, 0x27, true);
            InitValueMap(60.0, 0x07, true);
            InitValueMap(58.0, 0xC6, true);
            InitValueMap(56.0, 0x86, true);
            InitValueMap(54.0, 0x66, true);
            InitValueMap(52.0, 0x26, true);
            InitValueMap(50.0, 0x06, true);
            InitValueMap(48.0, 0xA3, true);
            InitValueMap(46.0, 0x83, true);
            InitValueMap(44.0, 0x63, true);
            InitValueMap(42.0, 0x23, true);
            InitValueMap(40.0, 0x03, true);
            InitValueMap(38.0, 0xC2, true);
            InitValueMap(36.0, 0x82, true);
            InitValueMap(34.0, 0x62, true);
            InitValueMap(32.0, 0x22, true);
            InitValueMap(30.0, 0x02, true);
            InitValueMap(28.0, 0xA4, true);
            InitValueMap(26.0, 0x84, true);
            InitValueMap(24.0, 0x64, true);
            InitValueMap(22.0, 0x44, true);
            InitValueMap(20.0, 0x04, true);
            InitValueMap(18.0, 0xC1, true);
            InitValueMap(16.0, 0x81, true);
            InitValueMap(14.0, 0x61, true);
            InitValueMap(12.0, 0x21, true);
            InitValueMap(10.0, 0x01, true);
            InitValueMap(8.0, 0xC0, true);
            InitValueMap(6.0, 0x80, true);
            InitValueMap(4.0, 0x60, true);
            InitValueMap(2.0, 0x20, true);
            InitValueMap(0.0, 0x00, true);

            //Below attenuation for specific sequences of switch states
            InitValueMap(43.0, 0x20, true);
            InitValueMap(299.0, 0x21, true);
            InitValueMap(779.0, 0x28, true);

            MinValueInDB = 0.0;
            MaxValueInDB = 70.0;		//Mechanical attenuator
            StepValueInDB = 2.0;		//Smallest step is 2dB
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            this.BindBaseLatches(hardwareManager);

            m_HardwareStatistics = hardwareManager.GetHardware("HardwareStatistics") as HardwareStatistics;
            m_RFCalInputSwitch = hardwareManager.GetHardware("RFCalInputSwitch") as BasicSwitch;
        }

        public override void Init()
        {
            Sync = true;

            // Starts at the 70 dB maximum.
            CurrentValueInDB = 70.0;

            Sync = false;
        }

        public override void SetCurrentValueInDB(double valueInDB, bool settleNow)
        {
            int latchValueBefore = GetLatchValue();
			// 0xFEF clears bit 4, so a difference only in the switch bit (e.g. 0x94 read against a
			// mapped 0x84) does not count as a change.
			latchValueBefore &= 0xFEF; //Mask out the cal/input switch bit (4)

			// The mapped pattern has bit 4 clear, so it compares directly with the masked current
			// value.
			int newLatchValue = GetLatchMapping(valueInDB);

			if (latchValueBefore != newLatchValue)
            {
				//Set the cal/input switch bit
				if (m_RFCalInputSwitch.SwitchPosition == BasicSwitch.PositionEnum.Closed)
					newLatchValue |= 0x010;	//Cal input side of switch.


				// Bit 4 is added only when the cal/input switch is Closed; otherwise it is written
				// as 0.
				ValueLatch.Set(newLatchValue);  // single latch 127

                // With a settling latch, only the buffers are flushed. Without one, settleNow
                // waits SettlingInMilliSecs/1000 at once; otherwise SettlingInMilliSecs*1000
                // microseconds are queued.
                if (this.SettlingInMilliSecs > 0.0)
                {
                    if (this.SettlingLatch == null)
                    {
                        if (settleNow)
                        {
                            FlushIoBuffers();

                            SystemTimer.Tarry(SettlingInMilliSecs / 1000.0);
                        }
                        else
                        {
                            this.m_HadsHardwareSettling.QueueSettlingTimeuSec((uint)(this.SettlingInMilliSecs * 1000.0)); // Add-In Hardware Settling
                        }
                    }
                    else
                        FlushIoBuffers();
                }

                // statistics
                if (CheckAttenCards(latchValueBefore, newLatchValue, (int)AttenLatchValue.atten6dB))
                    m_HardwareStatistics.Increment6dBAtten();

                // Each section is checked on its own; e.g. going from 26 dB (0x84) to 20 dB (0x04)
                // changes only the bits under atten6dB, so only that counter is incremented.
                if (CheckAttenCards(latchValueBefore, newLatchValue, (int)AttenLatchValue.attenA2dB))
                    m_HardwareStatistics.Increment2dBAttenA();

                if (CheckAttenCards(latchValueBefore, newLatchValue, (int)AttenLatchValue.attenB2dB))
                    m_HardwareStatistics.Increment2dBAttenB();

                if (CheckAttenCards(latchValueBefore, newLatchValue, (int)AttenLatchValue.atten10dB))
                    m_HardwareStatistics.Increment10dBAtten();

                if (CheckAttenCards(latchValueBefore, newLatchValue, (int)AttenLatchValue.atten20dB))
                    m_HardwareStatistics.Increment20dBAtten();

                if (CheckAttenCards(latchValueBefore, newLatchValue, (int)AttenLatchValue.atten30dB))
                    m_HardwareStatistics.Increment30dBAtten();
            }
        }

        /// <summary>
        /// Keeps only the attenuator bits (0-2 and 5-7) of the latch value.
        /// </summary>
        protected override int MaskOutDontCareBits(int latchValue)
        {
            // Example: 0x97 becomes 0x87, dropping bits 3 and 4.
            return (latchValue & 0xE7);
        }

        /// <summary>
        /// A section counts as moved when its masked bits go from zero to nonzero or back; a change
        /// between two nonzero values returns false. Example with atten20dB 0x104: going from 0x84
        /// to 0x80 gives 0x04 to 0, so the result is true.
        /// </summary>
        private bool CheckAttenCards(int currentLatchValue, int newLatchValue, int attenLatchValue)
        {
            int currentAttenCardValue = currentLatchValue & attenLatchValue;
            int newAttenCardValue = newLatchValue & attenLatchValue;

            if ((currentAttenCardValue != 0) && (newAttenCardValue == 0))
                return true;

            if ((currentAttenCardValue == 0) && (newAttenCardValue != 0))
                return true;

            return false;
        }
    }
}
