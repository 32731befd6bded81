/*
 * Collects the switches and settings that pick a flatness signal path into one FlatnessParameters
 * object. Each property reads or writes the matching member of that object, and FlatnessParams
 * hands out the object itself, not a copy.
 */
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Keysight.Physics;

namespace HADS
{
    public class FlatnessMajorPath
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so every setter changes the same
        /// object.
        /// </summary>
        protected FlatnessParameters m_CompParams;

        public FlatnessMajorPath()
        {
            m_CompParams = new FlatnessParameters();    // new the parameters struct here
        }

        public bool EAtten
        {
            set
            {
                m_CompParams.EAtten = value;
            }
            get
            {
                return m_CompParams.EAtten;
            }
        }

        public bool Preselector
        {
            set
            {
                m_CompParams.Preselector = value;
            }
            get
            {
                return m_CompParams.Preselector;
            }
        }

        public bool Preamp
        {
            set
            {
                m_CompParams.Preamp = value;
            }
            get
            {
                return m_CompParams.Preamp;
            }
        }

        public bool LowNoisePA
        {
            set
            {
                m_CompParams.LowNoisePA = value;
            }
            get
            {
                return m_CompParams.LowNoisePA;
            }
        }

        public bool LowBandSwitchOff
        {
            set
            {
                m_CompParams.LowBandSwitchOff = value;
            }
            get
            {
                return m_CompParams.LowBandSwitchOff;
            }
        }

        public bool PreselectorAbsent
        {
            set
            {
                m_CompParams.PreselectorAbsent = value;
            }
            get
            {
                return m_CompParams.PreselectorAbsent;
            }
        }

        public bool MechAttenBypass
        {
            set
            {
                m_CompParams.MechAttenBypass = value;
            }
            get
            {
                return m_CompParams.MechAttenBypass;
            }
        }

        public bool FpSecondaryRf
        {
            set
            {
                m_CompParams.FpSecondaryRf = value;
            }
            get
            {
                return m_CompParams.FpSecondaryRf;
            }
        }

        public bool SecondRFInput
        {
            set
            {
                m_CompParams.SecondRFInput = value;
            }
            get
            {
                return m_CompParams.SecondRFInput;
            }
        }

        public bool RFPreselected
        {
            set
            {
                m_CompParams.RFPreselected = value;
            }
            get
            {
                return m_CompParams.RFPreselected;
            }
        }

        public int FilterPath
        {
            set
            {
                m_CompParams.FilterPath = value;
            }
            get
            {
                return m_CompParams.FilterPath;
            }
        }

        public bool AutoFeGainMode
        {
            set
            {
                m_CompParams.AutoFeGainMode = value;
            }
            get
            {
                return m_CompParams.AutoFeGainMode;
            }
        }

        public bool SAtten
        {
            set
            {
                m_CompParams.SAtten = value;
            }
            get
            {
                return m_CompParams.SAtten;
            }
        }

        /// <summary>
        /// The int is cast straight to UserSweepTypeEnum with no range check, so values outside the
        /// enum are stored as they are and come back unchanged from the getter.
        /// </summary>
        public int SMixingMode
        {
            set
            {
                m_CompParams.SMixingMode = (UserSweepTypeEnum)value;
            }
            get
            {
                return (int)m_CompParams.SMixingMode;
            }
        }

        public int SIFFrequency
        {
            set
            {
                m_CompParams.SIFFrequency = value;
            }
            get
            {
                return m_CompParams.SIFFrequency;
            }
        }

        /// <summary>
        /// Returns the shared object, so later setter calls also change what earlier callers
        /// received.
        /// </summary>
        public FlatnessParameters FlatnessParams
        {
            get
            {
                return (m_CompParams);
            }
        }
    }
}
