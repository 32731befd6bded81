/*
 * Captures the segment state that decides whether a cached calibration can be reused. That state
 * covers step frequency, amplitude, waveform ID, header RMS and scaling, target attenuation, ALC
 * and low-noise modes, platform RMS and IQ settings with their bypass flags, RF path, and external
 * switch-box data. The constructor snapshots all of it from a CWSourceSegmentInfo, and GetHashCode
 * and Equals let the key serve in a Hashtable. External data counts only with the switch box in
 * use. With GPS out on, only that flag is compared; with it off, the input hint, path count, and
 * per-path TxOut states and amplitude corrections are compared too.
 */
using System;

using Agilent.Physics;

namespace HADS
{
    // Holds a key for use in a calibration cache
    public class CRFSCalibrationResultKey
    {
        // the frequency being calibrated
        private double m_frequency;

        // the overall amplitude of the signal
        private double m_amplitude;

        // nominal attenuation setting for this tracking generator
        private int m_nominalAttenuation;

        // is the ALC open loop?
        private bool m_isAlcOpenLoop;

        // low noise mode?
        private bool m_isLowNoiseMode;

        // keep track of the waveform index so that we recalibrate if we change waveforms
        private string m_waveformID;

        // keep track of various factors in calibration
        private bool m_bypass_storedPlatformRms;
        /// <summary>
        /// Platform RMS from the segment state, paired with its bypass flag above; both take part
        /// in the key.
        /// </summary>
        private double m_platformRms;

		/// <summary>
		/// RMS and runtime scaling taken from the requested step, so a step whose header values
		/// change gets a different key even at the same frequency and amplitude.
		/// </summary>
		private double m_headerPlatformRms;
		private double m_headerPlatformScaling;

        // which path is active
        private CRFSourceRFIO m_RFPath;

        // keep track of IQ imbalance. 
        private double m_iqImbalance;
        /// <summary>
        /// IQ RMS target from the segment; like the imbalance, it is matched together with its
        /// bypass flag.
        /// </summary>
        private double m_iqRmsTarget;

        // does the IQ imbalance value come from the header or the current state
        // before being used in the calibration equations
        private bool m_bypass_storedIQimbalance;
        /// <summary>
        /// Each bypass flag is part of the key, so the same imbalance or RMS target with a
        /// different bypass choice is a cache miss.
        /// </summary>
        private bool m_bypass_storedIQrmsTarget;

        // if external switch box is being used.
        private bool m_UseExternalSwitchBox;
        /// <remarks>whether to use external GPS out</remarks>
        private bool m_UseExternalGpsOut;
        // how many externalTxPaths are being used
        private int m_ExtNumOfPaths;
        // hint used to determine actual path
        private ExternalSignalInput m_ExternalInputHint;
        // txOut on/off state
        private bool[] m_ExternalTxOutOn;

        // additional amp correction factor to be applied for the external Tx path
        private double[] m_ExternalTxAmpCorrection;

        // constructor
        public CRFSCalibrationResultKey(CWSourceSegmentInfo inputState)
        {
            // Values are copied at construction, so later changes to inputState do not alter the
            // key. The step ID must be non-null, since GetHashCode and Equals call methods on it.
            m_frequency = inputState.RequestedSourceStep.Frequency;
            m_amplitude = inputState.RequestedSourceStep.Amplitude;
            m_waveformID = inputState.RequestedSourceStep.ID;
			m_headerPlatformRms = inputState.RequestedSourceStep.RMS;
			m_headerPlatformScaling = inputState.RequestedSourceStep.RuntimeScaling;

            m_nominalAttenuation = inputState.TargetOpStageAttenuation;
            m_isAlcOpenLoop = inputState.ALCOpenLoop;
            m_isLowNoiseMode = inputState.LowNoiseMode;
            m_bypass_storedPlatformRms = inputState.BypassStoredPlatformRms;
            m_platformRms = inputState.PlatformRms;
            m_RFPath = inputState.RFPath;
            m_iqImbalance = inputState.IQImbalance;
            m_bypass_storedIQimbalance = inputState.BypassStoredIQImbalance;
            m_iqRmsTarget = inputState.IQRmsTarget;
            m_bypass_storedIQrmsTarget = inputState.BypassStoredIQRmsTarget;
            m_UseExternalSwitchBox = inputState.UseExternalSwitchBox;
            m_UseExternalGpsOut = inputState.UseExternalGpsOut;
            
            // Per-path arrays are new and filled index by index from the segment, so the key owns
            // them outright.
            m_ExtNumOfPaths = inputState.GetNumberOfExtPaths();
            m_ExternalInputHint = inputState.ExternalInputHint;
            m_ExternalTxOutOn = new bool[m_ExtNumOfPaths];
            m_ExternalTxAmpCorrection = new double[m_ExtNumOfPaths];
            for (int i = 0; i < m_ExtNumOfPaths; i++)
            {
                m_ExternalTxOutOn[i] = inputState.GetExternalTxOutOn(i);
                m_ExternalTxAmpCorrection[i] = inputState.GetExternalTxAmpCorrection(i);
            }

        }

        // hash function required to work with hashtable
        public override int GetHashCode()
        {
            // Folds each field's hash in with XOR, starting from 0. Keys that Equals treats as
            // equal must hash alike, so GpsOut and the per-path data are hashed only under the
            // same switch-box conditions Equals uses. The path count is not hashed, which still
            // keeps equal keys hashing alike.
            int key = 0;

            key ^= m_frequency.GetHashCode();
            key ^= m_amplitude.GetHashCode();
            key ^= m_nominalAttenuation.GetHashCode();
            key ^= m_isAlcOpenLoop.GetHashCode();
            key ^= m_isLowNoiseMode.GetHashCode();
            // Throws NullReferenceException if the waveform ID is null.
            key ^= m_waveformID.GetHashCode();
            key ^= m_bypass_storedPlatformRms.GetHashCode();
            key ^= m_platformRms.GetHashCode();

            key ^= m_headerPlatformRms.GetHashCode();
            key ^= m_headerPlatformScaling.GetHashCode();

            key ^= m_RFPath.GetHashCode();
            key ^= m_iqImbalance.GetHashCode();
            key ^= m_bypass_storedIQimbalance.GetHashCode();
            key ^= m_iqRmsTarget.GetHashCode();
            key ^= m_bypass_storedIQrmsTarget.GetHashCode();
            key ^= m_UseExternalSwitchBox.GetHashCode();
            // GpsOut counts only with the switch box in use, matching Equals.
            if (m_UseExternalSwitchBox)
                key ^= m_UseExternalGpsOut.GetHashCode();

            // Hint, TxOut states and amplitude corrections join the hash only in the switch-box,
            // no-GPS-out case, the one case where Equals compares them.
            if (m_UseExternalSwitchBox && !m_UseExternalGpsOut)		// for external GpsRfOut cal, Xbox switches are ignored
            {
                key ^= m_ExternalInputHint.GetHashCode();
                // The loop reads m_ExtNumOfPaths entries from both arrays; the constructor sized
                // them to that count.
                for (int i = 0; i < m_ExtNumOfPaths; i++)
                {
                    key ^= m_ExternalTxOutOn[i].GetHashCode();
                    key ^= m_ExternalTxAmpCorrection[i].GetHashCode();
                }
            }

            return key;
        }

        // equals function required to work with hashtable
        public override bool Equals(object peerIn)
        {
            // The "as" cast yields null for null or for any other type, which makes eq false
            // without throwing.
            CRFSCalibrationResultKey lhs = peerIn as CRFSCalibrationResultKey;

            // Doubles are compared exactly, so a frequency of 1.0e9 and one of 1.0e9 + 1 give
            // different keys and no cache hit.
            bool eq = (lhs != null) &&
                (m_frequency == lhs.m_frequency) &&
                (m_amplitude == lhs.m_amplitude) &&
                (m_nominalAttenuation == lhs.m_nominalAttenuation) &&
                (m_isAlcOpenLoop == lhs.m_isAlcOpenLoop) &&
                (m_isLowNoiseMode == lhs.m_isLowNoiseMode) &&
                (m_waveformID.Equals(lhs.m_waveformID)) &&
                (m_bypass_storedPlatformRms == lhs.m_bypass_storedPlatformRms) &&
                (m_platformRms == lhs.m_platformRms) &&
                (m_headerPlatformRms == lhs.m_headerPlatformRms) &&
                (m_headerPlatformScaling == lhs.m_headerPlatformScaling) &&
                (m_RFPath == lhs.m_RFPath) &&
                (m_iqImbalance == lhs.m_iqImbalance) &&
                (m_bypass_storedIQimbalance == lhs.m_bypass_storedIQimbalance) &&
                (m_iqRmsTarget == lhs.m_iqRmsTarget) &&
                (m_bypass_storedIQrmsTarget == lhs.m_bypass_storedIQrmsTarget) &&
                (m_UseExternalSwitchBox == lhs.m_UseExternalSwitchBox);

            // The external fields are checked only after every common field matched and only when
            // this key uses the switch box. Since the switch-box flags already matched, both keys
            // are in the same mode.
            if (eq && m_UseExternalSwitchBox )
            {
                if (!m_UseExternalGpsOut)		// for external GpsRfOut cal, Xbox switches are ignored
                {
                    // Path counts are compared before the loop. Because eq && ... short-circuits,
                    // a count mismatch stops any read of lhs's arrays, so a shorter array is never
                    // indexed out of range.
                    eq = (m_UseExternalGpsOut == lhs.m_UseExternalGpsOut) &&
                        (m_ExtNumOfPaths == lhs.m_ExtNumOfPaths) &&
                        (m_ExternalInputHint == lhs.m_ExternalInputHint);

                    for (int i = 0; i < m_ExtNumOfPaths; i++)
                    {
                        eq = eq && (m_ExternalTxOutOn[i] == lhs.m_ExternalTxOutOn[i]) &&
                                   (m_ExternalTxAmpCorrection[i] == lhs.m_ExternalTxAmpCorrection[i]);

                    }

                }
                else
                {
                    // In GPS-out mode only the GpsOut flag is compared. Hints, path counts and
                    // per-path data may differ and still count as equal.
                    eq = (m_UseExternalGpsOut == lhs.m_UseExternalGpsOut);
                }
            }

            return eq;
        }

        // printable string version of contents
        public override String ToString()
        {
            // Multi-line diagnostic text of the key's fields; it changes no state.
            System.Text.StringBuilder asString = new System.Text.StringBuilder();

            asString.Append("CRFSCalibrationResultKey string\n");

            asString.Append(String.Format("Frequency = {0},\n", m_frequency));
            asString.Append(String.Format("Amplitude = {0},\n", m_amplitude));
            asString.Append(String.Format("waveformID = {0},\n", m_waveformID));
			  asString.Append(String.Format("headerPlatformRms = {0},\n", m_headerPlatformRms));
			  asString.Append(String.Format("headerPlatformScaling = {0},\n", m_headerPlatformScaling));
            asString.Append(String.Format("m_nominalAttenuation = {0},\n", m_nominalAttenuation));
            asString.Append(String.Format("m_isAlcOpenLoop = {0},\n", m_isAlcOpenLoop));
            asString.Append(String.Format("m_isLowNoiseMode = {0},\n", m_isLowNoiseMode));
            asString.Append(String.Format("m_bypass_storedPlatformRms = {0},\n", m_bypass_storedPlatformRms));
            asString.Append(String.Format("m_platformRms = {0},\n", m_platformRms));
            asString.Append(String.Format("m_RFPath = {0},\n", m_RFPath));
            asString.Append(String.Format("m_iqImbalance = {0},\n", m_iqImbalance));
            asString.Append(String.Format("m_bypass_storedIQimbalance = {0},\n", m_bypass_storedIQimbalance));
            asString.Append(String.Format("m_iqRmsTarget = {0},\n", m_iqRmsTarget));
            asString.Append(String.Format("m_bypass_storedIQrmsTarget = {0},\n", m_bypass_storedIQrmsTarget));
            asString.Append(String.Format("m_UseExternalSwitchBox = {0},\n", m_UseExternalSwitchBox));
            asString.Append(String.Format("m_UseExternalGpsOut = {0},\n", m_UseExternalGpsOut));
            asString.Append(String.Format("m_ExternalInputHint = {0},\n", m_ExternalInputHint));


            // Per-path lines are printed under the same condition in which they count for hashing
            // and equality.
            if (m_UseExternalSwitchBox && !m_UseExternalGpsOut)		// for external GpsRfOut cal, Xbox switches are ignored
            {
                int numOfPaths = m_ExtNumOfPaths;
                asString.Append(String.Format("m_ExtNumOfPaths = {0},\n", numOfPaths));
                for (int i = 0; i < numOfPaths; i++)
                {
                    asString.Append(String.Format("m_ExternalTxOutOn[{0}] = {1},\n", i, m_ExternalTxOutOn[i]));
                }
                for (int i = 0; i < numOfPaths; i++)
                {
                    asString.Append(String.Format("m_ExternalTxAmpCorrection[{0}] = {1},\n", i, m_ExternalTxAmpCorrection[i]));
                }

            }

            // Returns the text; nothing is cached between calls.
            return asString.ToString();
        }

    }
}
