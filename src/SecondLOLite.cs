/*
 * Reduced second LO that switches its PLL between two frequency bands by writing a three-word
 * command sequence to one latch. The main output is fixed off, and calibration file access does
 * nothing. SetupSecondLOFreq checks the latch's current value first, so it only writes when the
 * band changes.
 */
using Agilent.SAPhysics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class SecondLOLite : SecondLO
    {
        public Latch RFSecondLOPLLCommandLatch;

        public SecondLOLite()
            : base()
        {
        }

        public override bool SecondLOMainOutput
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // Only the PLL command latch is bound. Base latches are left unbound because no member
            // shown here reaches them.
            this.RFSecondLOPLLCommandLatch.Bind(hwMgr);
        }

        public override void Init()
        {
            m_sync = false;
        }

        public override void SetupSecondLOFreq(double secondLOFreq)
        {
            int RFSecondLOPLLCommandLatchValue = 0;

            RFSecondLOPLLCommandLatch.Get(ref RFSecondLOPLLCommandLatchValue);

            // The flag overrides the requested frequency for one call only, because it is cleared
            // here before use.
            if (FilterMarginFlag == true)
            {
                FilterMarginFlag = false;
                //this value corresponds to 20 dB preselector attn
                secondLOFreq = 3.62E9;
            }

            // The 3.621E9 threshold puts the forced 3.62E9 value in the lower band. For example,
            // 3.5E9 with a readback of 0x10 sends the sequence ending in 0x0014. A second call in
            // the same band finds 0x14 and writes nothing.
            if (secondLOFreq < 3.621E9)
            {
                if (RFSecondLOPLLCommandLatchValue != 0x14)
                {
                    this.RFSecondLOPLLCommandLatch.Set(0x0093);
                    this.RFSecondLOPLLCommandLatch.Set(0x00200131);
                    this.RFSecondLOPLLCommandLatch.Set(0x0014);
                }
            }
            else if (RFSecondLOPLLCommandLatchValue != 0x10)
            {
                this.RFSecondLOPLLCommandLatch.Set(0x0093);
                this.RFSecondLOPLLCommandLatch.Set(0x00200131);
                this.RFSecondLOPLLCommandLatch.Set(0x0010);
            }
        }

        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
        }

        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
        }
    }
}
