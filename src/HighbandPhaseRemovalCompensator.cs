/*
 * Removes an artificial phase response in the digital IF by handing a phase correction vector to a
 * receiver API, which adds or removes it. Bind finds the ReceiverApiWrapper named by
 * ReceiverApiName and sizes two correction buffers at twice its correction filter size. Raw points
 * arrive through SetCorrectionPoints, which fills m_Correction and marks it valid, and a
 * frequency/phase table arrives through SetCorrectionValues, which interpolates into
 * m_Correction2. Apply, Clear and the CompensationState setter then add or remove m_Correction on
 * the receiver. SaveState and RecallState keep the on/off and applied flags, so a correction can
 * be put back without being recomputed.
 */
using System;
using Agilent.Common.MemoryManager;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics.Interfaces;
using Agilent.SAPhysics.Interfaces11;
using Agilent.SAPhysics.Interfaces12;
using Agilent.SAPhysics.Interfaces13;
using Agilent.SAPhysics.Interfaces17;
using Agilent.SAPhysics.Interfaces19;
using Agilent.SAPhysics.Interfaces30;
using HADS.CompensatorAttributeType;

namespace HADS
{
    /// <summary>
    /// Provides an interface to the highband hardware compensation which removes artifical phase
    /// response in the digital IF.
    /// </summary>
    [CompensatorTypeAttribute(CompensatorType.RFCompensator, CompensatorImplementationType.HardwareCompensation)]
    public class HighbandPhaseRemovalCompensator : Compensator
    {
        public string ReceiverName;

        private Agilent.SAPhysics.DSPSignal.DSPSignal m_CapturedSignal;

        private double m_SamplePeriod = 0.0;

        private bool m_ApplyCorrections = false;

        private double m_SweepSpeed = 0.001;
        private int m_FFTSize = 1024;
        private double m_SweepRatio = 1;
        private double m_ActualSweepSpeed = 0;
        private double m_ActualStartFreq = 0;
        private double m_ActualStopFreq = 0;
        private double m_ActualSweepTime = 0;
        private double m_ActualTrigDelay = 0;
        private double m_ExtraTriggerDelay = 0;

        private string m_ReceiverApiName;
        private int m_CorrectionTerms = 8;
        private ReceiverApiWrapper m_ReceiverApi;

        private double m_FrequencyOffset = 0;

        /// <summary>
        /// m_Correction is the vector passed to the receiver's add and remove calls; m_Correction2
        /// only receives the interpolated table and is read back through Correction2.
        /// </summary>
        private double[] m_Correction;
        private double[] m_Correction2;
        /// <summary>
        /// Set only by SetCorrectionPoints; until then Apply never adds a correction and turning
        /// compensation off sends no removal.
        /// </summary>
        private bool m_ValidCorrection = false;

        /// <summary>
        /// Whether m_Correction is currently added on the receiver; SaveState stores it so
        /// RecallState can call Apply again.
        /// </summary>
        private bool m_CorrectionApplied;
        private Int32 m_NumberOfAverages = 5;


        public HighbandPhaseRemovalCompensator()
        {
            // MODULE CONSTRUCTOR
        }

        public override bool CompensationState
        {
            get
            {
                return m_CompensationState;
            }
            set
            {
                m_CompensationState = value;
                // Turning compensation off removes the correction at once, but only after points
                // have been loaded; turning it on adds nothing until Apply is called.
                if (!m_CompensationState && m_ValidCorrection)
                {
                    m_CorrectionApplied = false;
                    m_ReceiverApi.RemovePhaseCorrection(0, m_Correction);
                }
            }
        }

        public Agilent.SAPhysics.DSPSignal.DSPSignal CapturedSignal
        {
            get
            {
                return m_CapturedSignal;
            }
            set
            {
                m_CapturedSignal = value;
            }
        }
        public double SamplePeriod
        {
            get
            {
                return m_SamplePeriod;
            }
            set
            {
                m_SamplePeriod = value;
            }
        }

        public bool ApplyCorrections
        {
            get
            {
                return m_ApplyCorrections;
            }
            set
            {
                m_ApplyCorrections = value;
            }
        }

        public double SweepSpeed
        {
            get
            {
                return m_SweepSpeed;
            }
            set
            {
                m_SweepSpeed = value;
            }
        }

        public double SweepRatio
        {
            get
            {
                return m_SweepRatio;
            }
            set
            {
                m_SweepRatio = value;
            }
        }

        public double ActualSweepSpeed
        {
            get
            {
                return m_ActualSweepSpeed;
            }

            set
            {
                m_ActualSweepSpeed = value;
            }
        }

        public double ActualStartFreq
        {
            get
            {
                return m_ActualStartFreq;
            }

            set
            {
                m_ActualStartFreq = value;
            }
        }

        public double ActualStopFreq
        {
            get
            {
                return m_ActualStopFreq;
            }

            set
            {
                m_ActualStopFreq = value;
            }
        }

        public double ActualSweepTime
        {
            get
            {
                return m_ActualSweepTime;
            }

            set
            {
                m_ActualSweepTime = value;
            }
        }

        public double ActualTrigDelay
        {
            get
            {
                return m_ActualTrigDelay;
            }

            set
            {
                m_ActualTrigDelay = value;
            }
        }

        public int FFTSize
        {
            get
            {
                return m_FFTSize;
            }
            set
            {
                m_FFTSize = value;
            }
        }

        public double ExtraTriggerDelay
        {
            get
            {
                return m_ExtraTriggerDelay;
            }
            set
            {
                m_ExtraTriggerDelay = value;
            }
        }

        public string ReceiverApiName
        {
            get
            {
                return m_ReceiverApiName;
            }
            set
            {
                m_ReceiverApiName = value;
            }
        }

        public double FrequencyOffset
        {
            get
            {
                return m_FrequencyOffset;
            }
            set
            {
                m_FrequencyOffset = value;
            }
        }

        public int CorrectionTerms
        {
            get
            {
                return m_CorrectionTerms;
            }
            set
            {
                m_CorrectionTerms = value;
            }
        }

        public Int32 NumberOfAverages
        {
            get
            {
                return m_NumberOfAverages;
            }
            set
            {
                m_NumberOfAverages = value;
            }
        }


        public double[] Correction
        {
            get
            {
                return m_Correction;
            }
        }

        public double[] Correction2
        {
            get
            {
                return m_Correction2;
            }
        }

        /// <summary>
        /// The first receiver channel's input sample rate, or 10.0 when no receiver API is bound.
        /// </summary>
        public double BW
        {
            get
            {
                double fc = 10.0;
                if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
                {
                    fc = ((ReceiverSettings)m_ReceiverApi.ReceiverApi).Channels[0].InputSampleRate;
                }
                return fc;
            }
        }

        /// <summary>
        /// Twice the correction filter size, matching the correction buffer length; 1024 when no
        /// receiver API is bound.
        /// </summary>
        public int NumberOfTaps
        {
            get
            {
                int m = 1024;
                if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
                {
                    m = m_ReceiverApi.CorrectionFilterSize * 2;
                }

                return m;
            }
        }

        public double FlatBW
        {
            get
            {
                double bw = 10;
                if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
                {
                    bw = m_ReceiverApi.FlatBandwidth;
                }
                return bw;
            }
        }

        /// <summary>
        /// Unlike the properties above, this has no fallback value and needs Bind to have found the
        /// receiver API.
        /// </summary>
        public double[] Window
        {
            get
            {
                return m_ReceiverApi.Window;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // ReceiverApiName must be set before Bind; if the lookup does not give a
            // ReceiverApiWrapper, both correction buffers stay null.
            m_ReceiverApi = hwMgr.GetHardware(m_ReceiverApiName) as ReceiverApiWrapper;

            if (m_ReceiverApi != null)
            {
                int m = m_ReceiverApi.CorrectionFilterSize;

                // For example, a correction filter size of 256 gives two buffers of 512 elements.
                m_Correction  = new double[m * 2];
                m_Correction2 = new double[m * 2];
            }
        }

        public override void Init()
        {

        }

        public override void SaveState(System.Collections.Hashtable stateTable)
        {
            // state[0] is the compensation on/off state and state[1] whether the correction was
            // applied; Hashtable.Add throws if Name is already a key.
            bool[] state = new bool[2];

            state[0] = CompensationState;
            state[1] = m_CorrectionApplied;

            stateTable.Add(Name, state);
        }

        public override void RecallState(System.Collections.Hashtable stateTable)
        {
            if (stateTable.ContainsKey(Name))
            {
                bool[] state = stateTable[Name] as bool[];

                // This goes through the property setter, so restoring an off state also removes
                // the correction from the receiver.
                CompensationState = state[0];

                if (state[1])
                {
                    //Reapply corrections so that we don't have the overhead of iterating through the
                    //frequency and phase lists
                    Apply(MixFreqBandRouteSelectEnum.UWBand1);
                }
            }
        }

        /// <summary>
        /// Resamples a frequency/phase table onto evenly spaced bins from -fs/2 to +fs/2 and stores
        /// the negated phase in m_Correction2. frequencies must be non-empty and ascending, and
        /// phase must be at least as long. Below the first table frequency the first phase is held,
        /// above the last the last phase is held, and in between it interpolates linearly. It
        /// removes the current m_Correction from the receiver but does not add m_Correction2, and
        /// it does nothing when no receiver API is bound.
        /// </summary>
        public void SetCorrectionValues(ArraySegmentEx<double> frequencies, ArraySegmentEx<double> phase)
        {
            if ((m_ReceiverApi != null) && (m_ReceiverApi.ReceiverApi != null))
            {
                double fs = ((ReceiverSettings)m_ReceiverApi.ReceiverApi).Channels[0].InputSampleRate;
                int m = m_ReceiverApi.CorrectionFilterSize * 2;

                double fskip = -fs / 2.0;
                // The bin spacing puts bin 0 at -fs/2 and bin m-1 at +fs/2; for example fs = 100
                // and m = 5 give bins at -50, -25, 0, 25 and 50.
                double d = fs / (m - 1);
                // The search starts at the lowest frequency and only moves up as fskip rises
                // past entries.
                int freqIndex = 0;

                m_CorrectionApplied = false;

                // clear old phase correction
                m_ReceiverApi.RemovePhaseCorrection(0, m_Correction);

                for (int i = 0; i < m; i++)
                {
                    double freq = frequencies[freqIndex];
                    // Steps up while the next entry is at or below the bin frequency, until the
                    // last entry is reached.
                    while (freqIndex != frequencies.Length - 1 && fskip >= frequencies[freqIndex + 1])
                    {
                        ++freqIndex;
                        freq = frequencies[freqIndex];
                    }

                    if (fskip >= freq)
                    {
                        if (freqIndex == frequencies.Length - 1)
                        {
                            // The bin is at or beyond the last table frequency, so the last phase
                            // is held.
                            m_Correction2[i] = -phase[freqIndex];
                        }
                        else
                        {
                            // interpolate
                            double interp = (fskip - frequencies[freqIndex]) / (frequencies[freqIndex + 1] - frequencies[freqIndex]);
                            // For example, entries at 0 and 10 with phases 2 and 4 and fskip = 2.5
                            // give interp = 0.25 and a stored value of -(2*0.75 + 4*0.25) = -2.5.
                            m_Correction2[i] = -(phase[freqIndex] * (1.0 - interp) + phase[freqIndex + 1] * interp);
                        }
                    }
                    else
                    {
                        // freqIndex can only still be 0 here, so a bin below the first table
                        // frequency takes the first phase.
                        m_Correction2[i] = -phase[0];
                    }

                    fskip += d;
                }
            }
        }

        /// <summary>
        /// Removes the old correction from the receiver, then copies the points into m_Correction
        /// and marks it valid. points must be no longer than m_Correction, and the new values reach
        /// the receiver only when Apply runs.
        /// </summary>
        public void SetCorrectionPoints(ArraySegmentEx<double> points)
        {
            // clear old phase correction
            m_CorrectionApplied = false;
            m_ReceiverApi.RemovePhaseCorrection(0, m_Correction);

            for (Int32 x = 0; x < points.Length; x++)
            {
                m_Correction[x] = points[x];
            }

            // setup the phase correction
            m_ValidCorrection = true;
        }
        /// <summary>
        /// Adds m_Correction only when compensation is on, band is not the enum's default value and
        /// points have been loaded; in every case the current correction is removed before any add.
        /// </summary>
        public void Apply(MixFreqBandRouteSelectEnum band)
        {
            m_CorrectionApplied = false;

            if (CompensationState && band != default(MixFreqBandRouteSelectEnum))
            {
                m_ReceiverApi.RemovePhaseCorrection(0, m_Correction);

                if (m_ValidCorrection)
                {
                    m_CorrectionApplied = true;
                    m_ReceiverApi.AddPhaseCorrection(0, m_Correction);
                }
            }
            else
            {
                m_ReceiverApi.RemovePhaseCorrection(0, m_Correction);
            }
        }

        /// <summary>
        /// Sends the removal only after Bind has allocated buffers, and leaves m_ValidCorrection
        /// set so a later Apply can add the same correction again.
        /// </summary>
        public void Clear()
        {
            if (m_Correction != null)
            {
                m_CorrectionApplied = false;
                m_ReceiverApi.RemovePhaseCorrection(0, m_Correction);
            }
        }
    }
}
