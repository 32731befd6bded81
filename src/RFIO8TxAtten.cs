/*
 * Sets RFIO8 transmit attenuation for eight paths through two 32-bit latches, each holding four
 * paths one byte apiece. Bind attaches both latches. DoOrderedInit writes the maximum code to
 * every path. SetPathTxAtten packs the caller's eight values into the two latch words.
 */
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.Logging;

namespace HADS
{
    public class RFIO8TxAtten : LogicalMeasHW
    {
        public Latch m_Rfio8TxAtt0123Latch;
        public Latch m_Rfio8TxAtt4567Latch;

        //control codes
        private const uint MAXTXATTEN_ALL = 0x7F7F7F7F;

        #region Methods

        public override void Bind(HardwareManager hwMgr)
        {
            // Initialize the LatchWrite access objects.
            m_Rfio8TxAtt0123Latch.Bind(hwMgr);
            m_Rfio8TxAtt4567Latch.Bind(hwMgr);
        }

        public void DoOrderedInit()
        {
            // Initial default configuration.
            m_Rfio8TxAtt0123Latch.Set(MAXTXATTEN_ALL);
            m_Rfio8TxAtt4567Latch.Set(MAXTXATTEN_ALL);
        }

        /// <summary>
        /// attenValue needs at least 8 elements; each value keeps only its low 8 bits (300 becomes
        /// 44), and path i lands in byte i, e.g. {1,2,3,4,...} packs to 0x04030201.
        /// </summary>
        public void SetPathTxAtten(int[] attenValue)
        {
            uint baseVal1 = 0, baseVal2 = 0;

            for (int i = 0; i < 4; i++)
            {
                baseVal1 |= (uint)((attenValue[i] & 0xFF) << (i * 8));
                baseVal2 |= (uint)((attenValue[i + 4] & 0xFF) << (i * 8));
            }

            m_Rfio8TxAtt0123Latch.Set(baseVal1);
            m_Rfio8TxAtt4567Latch.Set(baseVal2);
        }

        /// <summary>
        /// Writes the value every time, with no check against the current latch contents.
        /// </summary>
        public void LazySet(Latch latch, uint value)
        {
            latch.Set(value);
        }

        #endregion Methods
    }
}
