/*
 * Builds a flatness correction from a measured power-versus-frequency table and loads it into one
 * receiver only when the IF is extended and the band is not Highband. Bind finds the receiver by
 * ReceiverApiName and sizes the correction buffer. GetFrequencies produces the symmetric grid the
 * table can be measured on. SetCorrection turns frequencies and power into negated per-bin values
 * and marks them valid. Apply then adds or removes the correction on each call. Bind must come
 * before SetCorrection and Apply, because both use the receiver and the buffer.
 */
using System;

using Agilent.Physics;                                      // CompensatorAttribute
using Agilent.CommonBaseband.HWControl;                     // CompensatorTypeAttributeType

namespace HADS
{
    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class FeldsparWBDIFExtendedHighbandSwitchedFilterRemovalCompensator : Compensator
    {
        /// <summary>
        /// Start, end and point count define the grid GetFrequencies builds.
        /// </summary>
        private double m_StartFrequency;
        private double m_EndFrequency;
        private int m_NumberOfPoints;

        // name of the ReceiverApiWrapper that we will wrap (this is the adjustment manager in effect)
        private string m_ReceiverApiName;

        // pointer to the ReceiverApiWrapper hardware that we're monitoring
        private ReceiverApiWrapper m_ReceiverApi = null;

        /// <summary>
        /// Holds twice CorrectionFilterSize values once Bind finds the receiver. It is only marked
        /// valid after SetCorrection.
        /// </summary>
        private double[] m_Correction = null;
        private bool m_ValidCorrection;
        /// <summary>
        /// When true, Apply treats the IF as extended whatever its caller passes.
        /// </summary>
        private bool m_Enabled;

        public FeldsparWBDIFExtendedHighbandSwitchedFilterRemovalCompensator()
        {
            m_ValidCorrection = false;
            m_Enabled = false;
        }

        public override bool CompensationState
        {
            get { return m_CompensationState; }
            set
            {
                m_CompensationState = value;
                // Turning the state off removes the correction at once. Turning it on adds nothing
                // until the next Apply.
                if (!m_CompensationState && m_ValidCorrection)
                {
                    // remove the correction
                    m_ReceiverApi.RemoveFlatnessCorrection(0, m_Correction);
                }
            }
        }

        public bool Enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public double StartFrequency
        {
            get { return m_StartFrequency; }
            set { m_StartFrequency = value; }
        }

        public double EndFrequency
        {
            get { return m_EndFrequency; }
            set { m_EndFrequency = value; }
        }

        public int NumberOfPoints
        {
            get { return m_NumberOfPoints; }
            set { m_NumberOfPoints = value; }
        }

        public string ReceiverApiName
        {
            get { return m_ReceiverApiName; }
            set { m_ReceiverApiName = value; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            m_ReceiverApi = hwMgr.GetHardware(m_ReceiverApiName) as ReceiverApiWrapper;
            if (m_ReceiverApi != null)
            {
                // If the lookup fails, m_Correction stays null.
                int binCount = m_ReceiverApi.CorrectionFilterSize;
                m_Correction = new double[binCount * 2];
            }
        }

        public override void Init()
        {
        }

        public double[] GetFrequencies()
        {
            // The grid has 2N+1 ascending points: N negative, a zero, then N positive. With Start
            // 10, End 40 and N 4, the step is 10, giving -40, -30, -20, -10, 0, 10, 20, 30, 40.
            double[] frequencies = new double[NumberOfPoints * 2 + 1];
            double stepSize = (EndFrequency - StartFrequency) / (NumberOfPoints - 1);
            for (int negativeIndex = 0; negativeIndex < NumberOfPoints; negativeIndex++)
            {
                frequencies[negativeIndex] = stepSize * negativeIndex - EndFrequency;
            }
            frequencies[NumberOfPoints] = 0;
            for (int positiveIndex = 0; positiveIndex < NumberOfPoints; positiveIndex++)
            {
                frequencies[NumberOfPoints + positiveIndex + 1] = StartFrequency + stepSize * positiveIndex;
            }
            return frequencies;
        }

        public void SetCorrection(double[] frequencies, double[] power)
        {
            if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
            {
#pragma warning disable 612, 618
                // Unlike the dual phase compensator, the bandwidth here is the input sample rate
                // itself.
                double bw = m_ReceiverApi.ReceiverApi.Channels[0].InputSampleRate;
#pragma warning restore 612, 618
                int binCount = m_ReceiverApi.CorrectionFilterSize * 2;
                // Bins run evenly from -bw/2 to +bw/2 inclusive in binCount-1 steps. For example,
                // bw 400e6 with 2048 bins gives a step of about 195.4 kHz.
                double binFreq = -bw / 2;
                double binFreqDelta = bw / (binCount - 1);

                // Removal happens while the buffer still holds the values last added, before the
                // loop overwrites them.
                m_ReceiverApi.RemoveFlatnessCorrection(0, m_Correction);
                for (int binIndex = 0; binIndex < binCount; binIndex++)
                {
                    // BinarySearch needs frequencies in ascending order, and power must be indexed
                    // in parallel with it.
                    int index = Array.BinarySearch(frequencies, binFreq);
                    if (index >= 0)
                    {
                        // The measured power is negated so the correction opposes it.
                        m_Correction[binIndex] = -power[index];
                    }
                    else
                    {
                        // The complement gives the insertion point. Bins beyond either end take
                        // the end value rather than being extrapolated.
                        index = ~index;
                        if (index >= frequencies.Length)
                        {
                            m_Correction[binIndex] = -power[frequencies.Length - 1];
                        }
                        else if (index == 0)
                        {
                            m_Correction[binIndex] = -power[0];
                        }
                        else
                        {
                            // interpolation
                            double fraction = (binFreq - frequencies[index - 1]) / (frequencies[index] - frequencies[index - 1]);
                            // For frequencies 10 and 20 with powers 1 and 3, a bin at 15 gives a
                            // fraction of 0.5, p = 2 and a correction of -2.
                            double p = power[index - 1] * (1 - fraction) + power[index] * fraction;
                            m_Correction[binIndex] = -p;
                        }
                    }
                    binFreq += binFreqDelta;
                }
                m_ValidCorrection = true;
            }
        }

        public void Apply(bool extendedIf, MixFreqBandRouteSelectEnum band)
        {
            // if extended IF is always enabled, treat the IF as extended
            if (Enabled)
            {
                // Enabled forces the extended-IF path for every call.
                extendedIf = true;
            }

            // skip the high address space since no switched filter has been installed
            if (CompensationState && extendedIf && band != MixFreqBandRouteSelectEnum.Highband)
            {
                // The correction is always removed first and re-added only if SetCorrection has
                // filled it.
                m_ReceiverApi.RemoveFlatnessCorrection(0, m_Correction);
                if (m_ValidCorrection)
                {
                    m_ReceiverApi.AddFlatnessCorrection(0, m_Correction);
                }
            }
            else
            {
                // Any other case, including a disabled compensation state, leaves the correction
                // removed.
                m_ReceiverApi.RemoveFlatnessCorrection(0, m_Correction);
            }
        }
    }
}
