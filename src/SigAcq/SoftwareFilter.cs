using System;

using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using static Agilent.CommonBaseband.HWControl.Filter;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// Optional FIR filter over captured IQ data; taps are held as complex coefficients whether the
    /// filter is real or complex, and it times itself to predict its cost.
    /// </summary>
    public class SoftwareFilter : LogicalMeasHW
    {
        #region Data
        // For now keep either real or complex filters in a complex tap array
        bool m_enabled;
        // Max output size before filtering
        int m_maxPoints;
        // Max actual number of taps. Here there is a choice between always reserving for the largest filter size (input:output = 1:1)
        // or using a fixed maximum number of taps and reserving extra (filterSize-1) points (point splash formula).
        // Reserving the maximum filter size size will lead to a bigger memory usage but faster acquisitions,
        // since the user may use a bigger filter size than the preset one (for example, the system usually refuses going under the
        // recommended max points size if a software filter is applied)
        int m_maxFilterSize;

        Agilent.SAPhysics.DSPSignal.IQSignal m_input;
        CustomFilterSpec m_taps; // must exist
        Complex[] m_coefs;
        int m_acqSize;
        CodeTimer timer;
        double m_iterTime;
        #endregion

        public SoftwareFilter()
            : base()
        {
            timer = new CodeTimer();
            // The input buffer is sized from these limits in Init, so changing them only takes
            // effect on the next Init.
            m_maxFilterSize = 256;
            m_maxPoints = 1024;
            m_taps = new CustomFilterSpec();
            m_taps.Delay = 0;
            m_taps.TapCount = 0;
            m_taps.Mode = FilterModes.Real;
        }

        public CustomFilterSpec Filter
        {
            get
            {
                return m_taps;
            }
            set
            {
                // Init must run before this setter, since the coefficient array is created there,
                // and TapCount must not exceed MaxFilterSize.
                m_taps = value;
                // convert to complex coefs
                bool isReal = (m_taps.Mode == FilterModes.Real);
                // Taps are stored reversed so the filter loop can walk input and coefficients in
                // the same direction. Complex taps are interleaved re/im in Coef, so j and k step
                // by two; for 3 taps, tap 0 goes to slot 2.
                for (int i = 0, j = 0, k = 1, idx = m_taps.TapCount - 1; i < m_taps.TapCount; ++i, j += 2, k += 2, --idx)
                {
                    m_coefs[idx] = isReal ? new Complex(m_taps.Coef[i], 0) : new Complex(m_taps.Coef[j], m_taps.Coef[k]);
                }
            }
        }
        // Max output size before filtering
        public int MaxPoints
        {
            get
            {
                return m_maxPoints;
            }
            set
            {
                m_maxPoints = value;
            }
        }
        // Maximum number of supported taps. Actual filters should never be configured to use more taps than this,
        // otherwise bad things will happen. 
        // A filter with numTaps taps will require (numTaps - 1) extra input points to be collected.
        public int MaxFilterSize
        {
            get
            {
                return m_maxFilterSize;
            }
            set
            {
                m_maxFilterSize = value;
            }
        }
        public bool Enabled
        {
            get
            {
                return m_enabled;
            }
        }
        public IQSignal InputSignal
        {
            get
            {
                return m_input;
            }
        }
        // This points must be collected beyond the "useful" samples to fully apply the filter
        public int ExtraAcqPoints
        {
            get
            {
                return m_enabled ? CalcExtraAcqPoints() : 0;
            }
        }
        // The delay removed by the filter
        public int ExtraDelay
        {
            get
            {
                // Delay left after filtering; for example Delay 5 with 4 taps gives 5 - 4 + 1 = 2.
                return m_enabled ? (int)m_taps.Delay - m_taps.TapCount + 1 : 0;
            }
        }

        #region Public methods

        public override void Bind(HardwareManager hwMgr)
        { }
        public override void Init()
        {
            // Room for the largest output plus the extra points the largest filter needs: 1024 +
            // 256 - 1 = 1279 by default.
            m_input = new IQSignal(m_maxPoints + m_maxFilterSize - 1);
            m_coefs = new Complex[m_maxFilterSize];
        }

        public void SetEnabled(bool value, int acqSize)
        {
            // The filter stays disabled with no taps or when the capture is larger than MaxPoints,
            // so the input buffer is never overrun by the capture size.
            m_enabled = value && m_taps.TapCount > 0 && (acqSize <= m_maxPoints);
            m_acqSize = acqSize;
        }
        public double CalculateCost(int acqSize, double sampleRate)
        {
            // Cost is the per-tap-per-point time times the work, plus the time spent acquiring the
            // extra points; it is zero on the first call, before any filtering has been timed.
            return m_iterTime * acqSize * m_taps.TapCount + CalcExtraAcqPoints() / sampleRate;
        }
        // Will filter the data already present in m_input (i.e. for use with data driver styles)
        // ***Not thread safe*** because of use of internal buffers
        public void FilterData(IQSignal output)
        {
            switch (output.Data.DataType)
            {
                case DataType.double_t:
                    FilterData((double[])output.Data.Buffer, output.Data.Offset);
                    break;
                case DataType.float_t:
                    FilterData((float[])output.Data.Buffer, output.Data.Offset);
                    break;
                default:
                    {
                        // Only double and float output buffers are supported; the input buffer is
                        // always read as doubles.
                        throw new Exception("SoftwareFilter::FilterData() - Signal buffer data type is unsupported. Use double or float");
                    }
            }
        }
        #endregion

        #region Private methods

        int CalcExtraAcqPoints()
        {
            // A filter with N taps needs N - 1 extra input points; no taps means none.
            return m_taps.TapCount <= 0 ? 0 : m_taps.TapCount - 1;
        }
        // ***Not thread safe*** because of use of internal buffers
        void FilterData(double[] data, int dataOffset)
        {
            var inData = (double[])m_input.Data.Buffer;
            var inOffset = m_input.Data.Offset;
            timer.Start();
            // Output point i is the sum over the taps of input points i through i + TapCount - 1,
            // with samples stored as interleaved re/im pairs.
            for (int i = 0, j = 0, k = 1; i < m_acqSize; ++i, j += 2, k += 2)
            {
                Complex sum = new Complex(0, 0);
                for (int tapIdx = 0, dataIdx = j, dataIdxOfs = k; tapIdx < m_taps.TapCount; ++tapIdx, dataIdx += 2, dataIdxOfs += 2)
                {
                    sum += new Complex(inData[inOffset + dataIdx], inData[inOffset + dataIdxOfs]) * m_coefs[tapIdx];
                }

                data[dataOffset + j] = sum.re;
                data[dataOffset + k] = sum.im;
            }
            // The per-operation time is blended into the running estimate with 5% weight; the
            // first measurement seeds it directly.
            var iterTime = timer.Stop() / (m_acqSize * m_taps.TapCount);
            m_iterTime = (m_iterTime == 0) ? iterTime : 0.95 * m_iterTime + 0.05 * iterTime;
        }
        // ***Not thread safe*** because of use of internal buffers
        void FilterData(float[] data, int dataOffset)
        {
            var inData = (double[])m_input.Data.Buffer;
            var inOffset = m_input.Data.Offset;
            timer.Start();
            for (int i = 0, j = 0, k = 1; i < m_acqSize; ++i, j += 2, k += 2)
            {
                Complex sum = new Complex(0, 0);
                for (int tapIdx = 0, dataIdx = j, dataIdxOfs = k; tapIdx < m_taps.TapCount; ++tapIdx, dataIdx += 2, dataIdxOfs += 2)
                {
                    sum += new Complex(inData[inOffset + dataIdx], inData[inOffset + dataIdxOfs]) * m_coefs[tapIdx];
                }

                data[dataOffset + j] = (float)sum.re;
                data[dataOffset + k] = (float)sum.im;
            }
            var iterTime = timer.Stop() / (m_acqSize * m_taps.TapCount);
            m_iterTime = (m_iterTime == 0) ? iterTime : 0.95 * m_iterTime + 0.05 * iterTime;
        }

        #endregion
    }
}
