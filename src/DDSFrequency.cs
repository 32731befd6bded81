/*
 * Turns a requested frequency into a latch word proportional to freq / RefFreq scaled by
 * FullDecimalValue, splits that word into low, mid and high digits in base LatchFullValue, and
 * writes them to three latches. Bind must run first because it parses both string fields, and
 * RefFreq must be nonzero before any conversion, since decimal division by zero throws. Set caches
 * the last frequency and skips the writes when neither it nor RefFreq has changed.
 */
using Agilent.Physics.Utility;
using Agilent.Physics;
using Agilent.SA.Physics.RunAction;

namespace HADS {
    public class DDSFrequency : LogicalMeasHW {
        public string FullDecimalValue;
        public string LatchFullValue;
        public Latch ml_FreqLow;
        public Latch ml_FreqMid;
        public Latch ml_FreqHigh;
        private double m_RefFreq;
        private decimal m_Freq;
        private decimal m_FullValueD;
        private decimal m_LatchFullValueD;
        /// <summary>
        /// Forces the next Set to write even when the frequency equals the cached one; it is
        /// cleared after each write.
        /// </summary>
        private bool m_RefFreqChanged;

        public DDSFrequency() {

            m_RefFreq = 0;
        }
        public double RefFreq {
            set {
                if (value != m_RefFreq) {
                    m_RefFreq = value;
                    m_RefFreqChanged = true;
                }
            }
        }
        public override void Bind(HardwareManager hwMgr) {
            m_FullValueD = decimal.Parse(FullDecimalValue);
            m_LatchFullValueD = decimal.Parse(LatchFullValue);
            ml_FreqHigh.Bind(hwMgr);
            ml_FreqMid.Bind(hwMgr);
            ml_FreqLow.Bind(hwMgr);
        }
        public virtual void Set(decimal freq, bool rawFreqValue = false) {
            uint freqLow;
            uint freqMid;
            uint freqHigh;



            bool bfreqSet = (freq != m_Freq || m_RefFreqChanged) && !rawFreqValue;
            decimal vlatch = 0;

            // In raw mode freq is already a latch word, so it is turned back into a frequency to
            // compare with the cache. Because m_Freq starts at 0, a first Set(0) writes nothing
            // unless RefFreq has changed.
            if (!bfreqSet && rawFreqValue) {
                vlatch = ConvertLatchValueToFreq(freq);
                bfreqSet = vlatch != m_Freq || m_RefFreqChanged;
            }
            if (bfreqSet) {
                GetLatchValues(freq, out freqLow, out freqMid, out freqHigh, rawFreqValue);
                ml_FreqLow.Set(freqLow);
                ml_FreqMid.Set(freqMid);
                ml_FreqHigh.Set(freqHigh);
                m_RefFreqChanged = false;
                if (!rawFreqValue) {
                    m_Freq = freq;
                }
                else {
                    m_Freq = vlatch;
                }
            }
        }
        public void GetLatchValues(decimal freq, out uint freqLow, out uint freqMid, out uint freqHigh, bool rawValue = false) {

            decimal latchValue;
            if (!rawValue) {
                latchValue = ConvertFreqToLatchValue(freq);
            }
            else {
                latchValue = freq;
            }
            // Casting decimal to uint truncates, so together with the 0.5 added during conversion
            // the word is rounded. For example, with base 256 the word 70000.5 gives low 112, mid
            // 17 and high 1. A high digit beyond uint range throws OverflowException.
            freqLow = (uint)(latchValue % m_LatchFullValueD);
            latchValue /= m_LatchFullValueD;
            freqMid = (uint)(latchValue % m_LatchFullValueD);
            freqHigh = (uint)(latchValue / m_LatchFullValueD);            
        }
        
        public decimal ConvertFreqToLatchValue(decimal freq) {
            // For example, FullValue 1000, RefFreq 100 and freq 25 give 250.5, while freq -25
            // gives -249.5 + 2000 = 1750.5.
            decimal latchValue = m_FullValueD * (freq / (decimal)m_RefFreq) + 0.5m;
            if (freq < 0)
                latchValue += 2 * m_FullValueD;
            return latchValue;
        }

        public decimal ConvertLatchValueToFreq(decimal latch) {
            // Removing the 0.5 offset makes ConvertFreqToLatchValue of the result return the
            // original word, so the frequency cached by the raw path matches the normal path.
            return (latch - 0.5m) / m_FullValueD * (decimal)m_RefFreq;
        }

        public decimal GetMinFreqIncrement() {
            return (decimal)m_RefFreq / (m_FullValueD);
        }
    }

}
