/*
 * Keeps chirp-calibration correction filters for each mixing band and each IF step-attenuator
 * state, and loads the one that matches the current attenuator setting and band into the abstract
 * Calibration object. Corrections sit in a dictionary of dictionaries keyed first by band, then by
 * state index. CurrentCorrections picks the current band's table, or falls back to the table with
 * the highest band key. DoFreqRespCompensation turns the attenuator value into a state and sends a
 * filter only when the state, band, reversal or enabled flag differs from the last one it loaded.
 * CreateCorrectionContainer should run for a band before SetCorrection or SetCorrections, or those
 * writes land in the fallback table.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Agilent.Common.Compensators;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.Dsp;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.ExternalSourceDriver;

namespace HADS
{
    [CompensatorType(CompensatorAttributeType.CompensatorType.IFCompensator,
                     CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public abstract class FeldsparChirpIfFreqRespCompensator : Compensator
    {
        protected ReceiverApiWrapper m_ReceiverApiWrapper;
        /// <summary>
        /// GetState reads this attenuator's current, minimum and step values in dB, so it must be
        /// set before GetState or DoFreqRespCompensation is called.
        /// </summary>
        protected Gain m_IfStepAttenuator;

        /// <summary>
        /// The outer key is the mixing band and the inner key is the attenuator state index
        /// produced by GetState.
        /// </summary>
        private ConcurrentDictionary<MixFreqBandRouteSelectEnum, ConcurrentDictionary<int, ChirpCalResult>> m_Corrections;
        protected MixFreqBandRouteSelectEnum m_CurrentFrequencyBand;
        /// <summary>
        /// The band whose filter is currently loaded; DoFreqRespCompensation compares it with
        /// m_CurrentFrequencyBand to decide whether to reload.
        /// </summary>
        protected MixFreqBandRouteSelectEnum m_CurrentCorrectionBand;
        /// <summary>
        /// The state last loaded into Calibration; -1 means nothing is loaded and forces a reload
        /// on the next pass.
        /// </summary>
        protected int m_CurrentState;
        protected bool m_CurrentFilterIsReversed;
        /// <summary>
        /// While true, the CurrentFrequencyBand setter ignores writes, so the band stays pinned.
        /// </summary>
        private bool m_CompensatorLock;

        /// <summary>
        /// The IFCalibration object used by this compensator
        /// </summary>
        public abstract IFCalibration Calibration { get; }


        /// <summary>
        /// The number of if attenuator states compensated
        /// </summary>
        public abstract int NumberOfStates { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public FeldsparChirpIfFreqRespCompensator()
        {
            m_Corrections = new ConcurrentDictionary<MixFreqBandRouteSelectEnum, ConcurrentDictionary<int, ChirpCalResult>>();
            // InvalidBand and a state of -1 mark that no correction has been loaded yet.
            m_CurrentFrequencyBand = MixFreqBandRouteSelectEnum.InvalidBand;
            m_CurrentCorrectionBand = MixFreqBandRouteSelectEnum.InvalidBand;
            m_CurrentState = -1;
            m_CompensatorLock = false;
        }


        /// <summary>
        /// Gets the ADC sample rate of the calibration.
        /// </summary>
        public virtual double AdcSampleRate
        {
            get
            {
                return Calibration.AdcSampleRate;
            }
        }

        /// <summary>
        /// Gets whether the compensation is enabled/disabled.
        /// </summary>
        public override bool CompensationState
        {
            get
            {
                return m_CompensationState;
            }
            set
            {
                m_CompensationState = value;
                if (!m_CompensationState)
                {
                    // Turning compensation off disables the hardware correction and resets the
                    // state to -1, so the next enabled DoFreqRespCompensation call always loads a
                    // filter again.
                    Calibration.CorrectionEnabled = false;
                    m_CurrentState = -1;
                }
            }
        }

        /// <summary>
        /// Determines whether the compensation has valid corrections
        /// </summary>
        public bool ValidCorrections
        {
            get
            {
                bool valid = false;
                // Valid only when the selected table holds one entry per attenuator state; for
                // example, 7 entries with NumberOfStates of 8 gives false.
                if ((CurrentCorrections != null) && (CurrentCorrections.Count == NumberOfStates))
                    valid = true;
                return valid;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ConcurrentDictionary<int, ChirpCalResult> CurrentCorrections
        {
            get
            {
                ConcurrentDictionary<int, ChirpCalResult> currentCorrections = null;

                bool found = false;

                foreach (KeyValuePair<MixFreqBandRouteSelectEnum, ConcurrentDictionary<int, ChirpCalResult>> entry in m_Corrections)
                {
                    if (entry.Key == m_CurrentFrequencyBand)
                    {
                        currentCorrections = entry.Value;
                        found = true;
                        break;
                    }
                }

                // With no table for the current band, the highest band key is used; keys that
                // compare at or below InvalidBand are never chosen, and an empty dictionary
                // returns null.
                if (!found)
                {
                    // use the highest key - assumes that higher keys are higher frequency mixing modes
                    MixFreqBandRouteSelectEnum maxKey = MixFreqBandRouteSelectEnum.InvalidBand;
                    foreach (KeyValuePair<MixFreqBandRouteSelectEnum, ConcurrentDictionary<int, ChirpCalResult>> entry in m_Corrections)
                    {
                        if (entry.Key > maxKey)
                        {
                            maxKey = entry.Key;
                        }
                    }
                    if (maxKey != MixFreqBandRouteSelectEnum.InvalidBand)
                    {
                        currentCorrections = m_Corrections[maxKey];
                    }
                }

                return currentCorrections;
            }
        }

        /// <summary>
        /// Number of complex taps is twice the number of filter points required
        /// </summary>
        public virtual int NumberOfTaps
        {
            get
            {
                // For example, a CorrectionFilterSize of 64 gives 128 taps.
                return (m_ReceiverApiWrapper.CorrectionFilterSize * 2);
            }
        }

        /// <summary>
        /// Does this FIR reverse sideband?
        /// </summary>
        public virtual bool ReverseFrequency
        {
            get
            {
                return Calibration.ReverseFrequency;
            }
        }

        /// <summary>
        /// Does the pipeline containing this FIR contain a transformer?
        /// </summary>
        public virtual bool IsBaseband
        {
            get
            {
                return Calibration.IsBaseband;
            }
        }

        /// <summary>
        /// Gets/Sets the current attenuator state
        /// </summary>
        public int CurrentState
        {
            get
            {
                return m_CurrentState;
            }
            set
            {
                m_CurrentState = value;
            }
        }

        /// <summary>
        /// Gets/Sets the mixfreq band corresponding to the current frequency
        /// </summary>
        public MixFreqBandRouteSelectEnum CurrentFrequencyBand
        {
            get
            {
                return m_CurrentFrequencyBand;
            }
            set
            {
                if (!m_CompensatorLock)
                {
                    m_CurrentFrequencyBand = value;
                }
            }
        }

        /// <summary>
        /// Gets/Sets whether this is locked on the current MixFreqBandRouteSelectEnum
        /// </summary>
        public bool CompensatorLock
        {
            get
            {
                return m_CompensatorLock;
            }
            set
            {
                m_CompensatorLock = value;
            }
        }

        /// <summary>
        /// binding is deferred for IF compensations
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
        }

        /// <summary>
        /// returns the attenuator state corresponding to the current if step attenuator value
        /// </summary>
        public int GetState()
        {
            return GetState(m_IfStepAttenuator.CurrentValueInDB);
        }

        /// <summary>
        /// returns the attenuator state corresponding to the given attenuation value
        /// </summary>
        public int GetState(double atten)
        {
            double minValue = m_IfStepAttenuator.MinValueInDB;
            double stepSize = m_IfStepAttenuator.StepValueInDB;

            // The state index is the offset from the minimum in whole steps, truncated toward
            // zero; with a minimum of 0 and a step of 2 dB, both 6 dB and 7 dB give state 3.
            return (int)((atten - minValue) / stepSize);
        }


        #region Save and Recall
        /// <summary>
        /// Saves the state
        /// </summary>
        public override void SaveState(Hashtable stateTable)
        {
            // Only the enable flag is saved, as a one-element bool array under Name; Hashtable.Add
            // throws if Name is already present.
            bool[] flag = new bool[1] { CompensationState };

            stateTable.Add(Name, flag);
        }

        /// <summary>
        /// Recalls the state
        /// </summary>
        public override void RecallState(Hashtable stateTable)
        {
            if (stateTable.ContainsKey(Name))
            {
                bool[] flag = stateTable[Name] as bool[];
                CompensationState = flag[0];
            }
        }
        #endregion


        #region Freq Resp Compensation Methods

        public virtual void DoFreqRespCompensation(bool doReverseFilter)
        {
            if (ValidCorrections && CompensationState)
            {
                int currentState = GetState();

                ChirpCalResult corrections = CurrentCorrections[currentState];

                if (corrections != null)
                {

                    // The filter is resent only when something changed since the last load; the
                    // CorrectionEnabled check also reloads when correction was switched off
                    // elsewhere.
                    if ((currentState != m_CurrentState)
                        || (m_CurrentFrequencyBand != m_CurrentCorrectionBand)
                        || (doReverseFilter != m_CurrentFilterIsReversed)
                        || !Calibration.CorrectionEnabled)
                    {
                        StepCalComplexResult corrected = FrequencyTranslateFilter(corrections.ChirpResult, doReverseFilter);

                        Calibration.SetCorrectionFilter(corrected);
                        Calibration.CorrectionEnabled = true;

                        // Remember what was loaded so that the next call with the same inputs does
                        // nothing.
                        m_CurrentState = currentState;
                        m_CurrentCorrectionBand = m_CurrentFrequencyBand;
                        m_CurrentFilterIsReversed = doReverseFilter;
                    }
                }
                else
                {
                    // A null entry for this state disables correction and clears the state, so a
                    // later valid entry is loaded.
                    Calibration.CorrectionEnabled = false;
                    m_CurrentState = -1;
                }
            }
            else
            {
                Calibration.CorrectionEnabled = false;
                m_CurrentState = -1;
            }
        }

        protected StepCalComplexResult FrequencyTranslateFilter(StepCalComplexResult correction, bool doReverseFilter)
        {
            StepCalComplexResult correctionFilter = correction;

            // should we reverse the correction filter due to bb/aafft?
            if (doReverseFilter)
            {
                // Reversal works on a clone, so the stored correction keeps its orientation;
                // without reversal the stored object itself goes to Calibration.
                correctionFilter = correction.CloneReversed();
            }

            return correctionFilter;
        }

        public ChirpCalResult GetCorrection(int state)
        {
            ChirpCalResult chirpResults = null;

            // Returns null when no table is selected or the state has no entry.
            if ((CurrentCorrections != null) && CurrentCorrections.ContainsKey(state))
                chirpResults = CurrentCorrections[state];

            return chirpResults;
        }

        public ChirpCalResult[] GetCorrections()
        {
            ChirpCalResult[] cals = null;
            if (CurrentCorrections != null)
            {
                // Entries come out in the dictionary's enumeration order, which is not guaranteed
                // to follow the state index.
                cals = new ChirpCalResult[CurrentCorrections.Count];
                var iterator = CurrentCorrections.GetEnumerator();
                int idx=0;
                while (iterator.MoveNext())
                {
                    cals[idx++] = iterator.Current.Value;
                }
            }
            return cals;
        }

        public void SetCorrection(int state, ChirpCalResult correction)
        {
            if (CurrentCorrections != null)
            {
                if (CurrentCorrections.ContainsKey(state))
                {
                    ChirpCalResult value=null;
                    // Remove then add replaces an existing entry; the write goes to whichever
                    // table CurrentCorrections selects, which may be the fallback band's table.
                    CurrentCorrections.TryRemove(state,out value);
                }

                CurrentCorrections.TryAdd(state, correction);
            }
        }

        public void SetCorrections(ConcurrentDictionary<int, ChirpCalResult> corrections)
        {
            // The whole table is replaced only when the incoming set has exactly NumberOfStates
            // entries; any other count leaves the current table unchanged.
            if ((CurrentCorrections != null) && (corrections.Count == NumberOfStates))
            {
                CurrentCorrections.Clear();
                var iterator = corrections.GetEnumerator();
                while (iterator.MoveNext())
                {
                    CurrentCorrections.TryAdd(iterator.Current.Key, iterator.Current.Value);
                }
            }
        }


        public virtual ChirpCalResult CalculateCorrectionFilter(Complex[] frequencyResponse)
        {
            // Wraps the filter that Calibration computes from the measured frequency response so
            // it can be stored in a correction table.
            return new ChirpCalResult(Calibration.CalculateCorrectionFilter(frequencyResponse, true));
        }

        #endregion

        /// <summary>
        /// Create new correction list for current frequency band
        /// </summary>
        public void CreateCorrectionContainer()
        {
            // Adding an empty table for the current band makes CurrentCorrections select it, so
            // later Set calls fill this band instead of the fallback.
            if (!m_Corrections.ContainsKey(m_CurrentFrequencyBand))
            {
                m_Corrections.TryAdd(m_CurrentFrequencyBand, new ConcurrentDictionary<int, ChirpCalResult>());
            }
        }
    }
}
