/*
 * Holds the settings of a CW source for one segment as plain get/set properties that store
 * whatever they are given, with no range checks or cross-field rules. The two per-path arrays
 * start as null and are meant to be read through the index-checked getters, which return false or
 * 0 when an entry is missing. GetNumberOfExtPaths reports a fixed count of 8, whatever the length
 * of those arrays, so a caller looping over 0..7 gets the default values for any index past the
 * end of a shorter array.
 */
using Agilent.Physics;
using Agilent.SAPhysics.CRFSPlay;

namespace HADS
{
    /// <summary>
    /// Settings of the CW source for one segment.
    /// </summary>
    public class CWSourceSegmentInfo
    {
        /// <summary>
        /// Target and actual attenuation are stored separately; nothing in this class keeps them
        /// equal or derives one from the other.
        /// </summary>
        private int m_TargetOpStageAttenuation;
        private int m_ActualOpStageAttenuation;
        private double m_TargetALCOutputPower;
        private bool m_ALCOpenLoop;
        private bool m_ALCRFOff;
        private bool m_ALCBlank;
        private bool m_EnableRf;
        private bool m_LowNoiseMode;
        private CRFSourceRFIO m_RFPath;
        private double m_IQImbalance;
        private bool m_BypassStoredIQImbalance;
        private double m_IQRmsTarget;
        private bool m_BypassStoredIQRmsTarget;
        private double m_PlatformRms;
        private bool m_BypassStoredPlatformRms;
        /// <summary>
        /// Its value is whatever the caller assigns; the constructor does not set it, so it keeps
        /// the language default for its type until then.
        /// </summary>
        private TimeStepData m_RequestedSourceStep;
        private bool m_UseExternalSwitchBox;
        private bool m_UseExternalGpsOut;
        private ExternalSignalInput m_ExternalInputHint;
        private bool[] m_ExternalTxOutOn;
        private double[] m_ExternalTxAmpCorrection;

        /// <summary>
        /// Only the array fields and the switch-box flag are set here; every other field keeps its
        /// C# default (0, false, null or the zero enum value) until a setter runs.
        /// </summary>
        public CWSourceSegmentInfo()
        {
            // Null means "not set", and GetExternalTxOutOn and GetExternalTxAmpCorrection rely on
            // that to return their defaults.
            m_ExternalTxOutOn = null;
            m_ExternalTxAmpCorrection = null;
            m_UseExternalSwitchBox = false;
        }

        public int TargetOpStageAttenuation
        {
            get
            {
                return m_TargetOpStageAttenuation;
            }
            set
            {
                m_TargetOpStageAttenuation = value;
            }
        }

        public int ActualOpStageAttenuation
        {
            get
            {
                return m_ActualOpStageAttenuation;
            }
            set
            {
                m_ActualOpStageAttenuation = value;
            }
        }

        public double TargetALCOutputPower
        {
            get
            {
                return m_TargetALCOutputPower;
            }
            set
            {
                m_TargetALCOutputPower = value;
            }
        }

        public bool ALCOpenLoop
        {
            get
            {
                return m_ALCOpenLoop;
            }
            set
            {
                m_ALCOpenLoop = value;
            }
        }

        public bool ALCRFOff
        {
            get
            {
                return m_ALCRFOff;
            }
            set
            {
                m_ALCRFOff = value;
            }
        }

        public bool ALCBlank
        {
            get
            {
                return m_ALCBlank;
            }
            set
            {
                m_ALCBlank = value;
            }
        }

        public bool EnableRf
        {
            get
            {
                return m_EnableRf;
            }
            set
            {
                m_EnableRf = value;
            }
        }

        public bool LowNoiseMode
        {
            get
            {
                return m_LowNoiseMode;
            }
            set
            {
                m_LowNoiseMode = value;
            }
        }

        public CRFSourceRFIO RFPath
        {
            get
            {
                return m_RFPath;
            }
            set
            {
                m_RFPath = value;
            }
        }

        public double IQImbalance
        {
            get
            {
                return m_IQImbalance;
            }
            set
            {
                m_IQImbalance = value;
            }
        }

        public bool BypassStoredIQImbalance
        {
            get
            {
                return m_BypassStoredIQImbalance;
            }
            set
            {
                m_BypassStoredIQImbalance = value;
            }
        }

        public double IQRmsTarget
        {
            get
            {
                return m_IQRmsTarget;
            }
            set
            {
                m_IQRmsTarget = value;
            }
        }

        public bool BypassStoredIQRmsTarget
        {
            get
            {
                return m_BypassStoredIQRmsTarget;
            }
            set
            {
                m_BypassStoredIQRmsTarget = value;
            }
        }

        public double PlatformRms
        {
            get
            {
                return m_PlatformRms;
            }
            set
            {
                m_PlatformRms = value;
            }
        }

        public bool BypassStoredPlatformRms
        {
            get
            {
                return m_BypassStoredPlatformRms;
            }
            set
            {
                m_BypassStoredPlatformRms = value;
            }
        }

        public TimeStepData RequestedSourceStep
        {
            get
            {
                return m_RequestedSourceStep;
            }
            set
            {
                m_RequestedSourceStep = value;
            }
        }

        public bool UseExternalSwitchBox
        {
            get
            {
                return m_UseExternalSwitchBox;
            }
            set
            {
                m_UseExternalSwitchBox = value;
            }
        }

        public bool UseExternalGpsOut
        {
            get
            {
                return m_UseExternalGpsOut;
            }
            set
            {
                m_UseExternalGpsOut = value;
            }
        }

        public ExternalSignalInput ExternalInputHint
        {
            get
            {
                return m_ExternalInputHint;
            }
            set
            {
                m_ExternalInputHint = value;
            }
        }

        /// <summary>
        /// The setter keeps the array reference it is given rather than a copy, so later writes to
        /// that array by the caller show up here.
        /// </summary>
        public bool[] ExternalTxOutOn
        {
            get
            {
                return m_ExternalTxOutOn;
            }
            set
            {
                m_ExternalTxOutOn = value;
            }
        }

        /// <summary>
        /// Same reference semantics as ExternalTxOutOn; entries are read back through
        /// GetExternalTxAmpCorrection.
        /// </summary>
        public double[] ExternalTxAmpCorrection
        {
            get
            {
                return m_ExternalTxAmpCorrection;
            }
            set
            {
                m_ExternalTxAmpCorrection = value;
            }
        }

        /// <summary>
        /// Returns whether the external transmit output at the index is on; false when not set.
        /// </summary>
        public bool GetExternalTxOutOn(int index)
        {
            bool outOn = false;
            // Only null and the upper bound are checked, so the index must not be negative. For
            // example, with a 3-element array, index 5 returns false, while index 2 returns the
            // stored entry.
            if (m_ExternalTxOutOn != null && index < m_ExternalTxOutOn.Length)
            {
                outOn = m_ExternalTxOutOn[index];
            }
            return outOn;
        }

        /// <summary>
        /// Returns the external transmit amplitude correction at the index; 0 when not set.
        /// </summary>
        public double GetExternalTxAmpCorrection(int index)
        {
            double correction = 0;
            // Same guard as GetExternalTxOutOn. For example, with a null array or an index equal
            // to the length, 0 is returned rather than an exception being thrown.
            if (m_ExternalTxAmpCorrection != null && index < m_ExternalTxAmpCorrection.Length)
            {
                correction = m_ExternalTxAmpCorrection[index];
            }
            return correction;
        }

        /// <summary>
        /// A fixed value that is not tied to the length of ExternalTxOutOn or
        /// ExternalTxAmpCorrection.
        /// </summary>
        public int GetNumberOfExtPaths()
        {
            return 8;
        }
    }
}
