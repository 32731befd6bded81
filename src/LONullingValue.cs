/*
 * Describes one LO nulling calibration point: an input switch setting, IF path, attenuation in dB
 * and frequency in whole MHz. These are packed into a cal file row index, and into a smaller Key
 * that holds only the switch and IF path. The correction is held either as I/Q counts centred on
 * 2048 or as magnitude and phase, whichever setter ran last, and every getter converts from the
 * active pair.
 */
using System;
using Agilent.Physics;

namespace HADS
{
    public class LONullingValue : IComparable<LONullingValue>, IEquatable<LONullingValue>
    {
        /// <summary>
        /// Bit layout: the switch setting sits in bits 4-5 and the IF path from bit 6; the row
        /// index also holds attenuation in bits 10-15 and MHz frequency in bits 16-31.
        /// </summary>
        private const int InputSwitchSettingShift = 4;
        private const int InputSwitchSettingMask = 0x3;
        private const int IFFrequencyShift = 6;
        private const int IFFrequencyMask = 0x3;

        public enum IFFrequency
        {
            narrow = 0,
            medium = 1,
            wide = 2,
            dualWide = 3,
        }

        public enum InputSwitchSetting
        {
            eAttenBypass = 1,
            eAtten = 2,
            Preamp = 3
        };

        int m_CalFileIndex;

        /* four attributes encoded in the cal file index, and also the primary key lookup */
        InputSwitchSetting m_InputSwitchSetting;
        IFFrequency m_IFFrequency;
        int m_Attenuation;
        int m_Frequency; /* in units of MHz, not Hz */

        /* I/Q input values from the cal file, and alternatively magnitude/phase input values */
        int m_IVal, m_QVal;
        double m_Mag, m_Phase;
        bool m_MagPhaseMode;

        public LONullingValue(int calFileIndex)
        {
            m_CalFileIndex = calFileIndex;
            ComputeKeyFromIndex(calFileIndex);
        }

        public LONullingValue(double frequency, bool eAttenBypass, bool preAmp, int eAtten, IFTypes ifType)
        {
            // Truncates to whole MHz; Preamp wins over eAttenBypass when both flags are set.
            m_Frequency = (int)(frequency / 1e6);
            if (preAmp)
                m_InputSwitchSetting = InputSwitchSetting.Preamp;
            else if (eAttenBypass)
                m_InputSwitchSetting = InputSwitchSetting.eAttenBypass;
            else
                m_InputSwitchSetting = InputSwitchSetting.eAtten;
            m_Attenuation = eAtten;
            m_IFFrequency = IFPathFromType(ifType);
            ComputeCalFileIndex();
        }

        /// <summary>
        /// Copies only the switch setting and IF path; the I/Q or magnitude/phase values are left
        /// for the caller to set.
        /// </summary>
        public LONullingValue(double frequency, int attenValue, LONullingValue copy)
        {
            m_Frequency = (int)(frequency / 1e6);
            m_InputSwitchSetting = copy.m_InputSwitchSetting;
            m_IFFrequency = copy.m_IFFrequency;
            m_Attenuation = attenValue;
            ComputeCalFileIndex();
        }

        public int CalFileIndex
        {
            get { return m_CalFileIndex; }
        }

        /// <summary>
        /// Example: Preamp (3) with wide (2) gives (3 &lt;&lt; 4) | (2 &lt;&lt; 6) = 176.
        /// </summary>
        public int Key
        {
            get
            {
                return
                    (((int)m_InputSwitchSetting & InputSwitchSettingMask) << InputSwitchSettingShift)
                    |
                    (((int)this.m_IFFrequency & IFFrequencyMask) << IFFrequencyShift)
                ;
            }
        }

        public double Frequency
        {
            get
            {
                return (m_Frequency * 1e6);
            }
        }

        public int Attenuation
        {
            get
            {
                return this.m_Attenuation;
            }
        }

        public int IVal
        {
            get
            {
                if (m_MagPhaseMode)
                {
                    // Truncates toward zero before adding 2048: Mag 100 at phase 0 gives I 2148
                    // and Q 2048, and Mag and Phase read from those counts give 100 and 0.
                    return (int)(m_Mag * Math.Cos(m_Phase)) + 2048;
                }
                else
                    return m_IVal;
            }

            set
            {
                m_IVal = value;
                m_MagPhaseMode = false;
            }
        }

        public int QVal
        {
            get
            {
                if (m_MagPhaseMode) /* values were loaded from raw magnitude/phase data */
                {
                    return (int)(m_Mag * Math.Sin(m_Phase)) + 2048;
                }
                else
                    return m_QVal;
            }
            set
            {
                m_QVal = value;
                m_MagPhaseMode = false;
            }
        }

        public double Mag
        {
            get
            {
                if (m_MagPhaseMode)
                    return m_Mag; /* ignore m_IVal, m_QVal, they are dummy values */
                else
                {
                    double iVal = m_IVal - 2048;
                    double qVal = m_QVal - 2048;
                    return Math.Sqrt(iVal * iVal + qVal * qVal);
                }
            }
            set
            {
                m_Mag = value;
                m_MagPhaseMode = true;
            }
        }

        public double Phase
        {
            get
            {
                if (m_MagPhaseMode)
                    return m_Phase;
                else
                {
                    double iVal = m_IVal - 2048;
                    double qVal = m_QVal - 2048;
                    return Math.Atan2(qVal, iVal);
                }
            }
            set
            {
                m_Phase = value;
                m_MagPhaseMode = true;
            }
        }

        public bool MagPhaseMode
        {
            get { return this.m_MagPhaseMode; }
        }

        /// <summary>
        /// Orders by attenuation, then frequency, ignoring switch and IF, so it can return 0 for
        /// points that Equals treats as different.
        /// </summary>
        public int CompareTo(LONullingValue other)
        {
            if (this.m_Attenuation < other.m_Attenuation)
                return -1;
            else if (this.m_Attenuation > other.m_Attenuation)
                return 1;
            else
            {
                if (this.m_Frequency < other.m_Frequency)
                    return -1;
                else if (this.m_Frequency > other.m_Frequency)
                    return 1;
                else
                    return 0;
            }
        }

        public bool Equals(LONullingValue other)
        {
            return
                   this.m_Attenuation == other.m_Attenuation 
                && this.m_Frequency == other.m_Frequency
                && this.m_InputSwitchSetting == other.m_InputSwitchSetting
                && this.m_IFFrequency == other.m_IFFrequency
            ;
        }

        /// <summary>
        /// Rows below 19 form a fixed table at 10 dB and 0 MHz. Row 9 gives (8/2) % 3 = 1, medium,
        /// and (8/6) % 3 = 1, eAtten, and row 10 decodes the same way. Larger rows are unpacked
        /// from bit fields with bits 0-3 ignored, so a row with those bits clear shares its point
        /// with the next row.
        /// </summary>
        void ComputeKeyFromIndex(int index)
        {
            if (index < 19)
            {
                this.m_Attenuation = 10;
                this.m_Frequency = 0;
                int i0 = (index - 1) / 2 % 3;
                switch (i0)
                {
                    case 0: this.m_IFFrequency = IFFrequency.narrow; break;
                    case 1: this.m_IFFrequency = IFFrequency.medium; break;
                    case 2: this.m_IFFrequency = IFFrequency.wide; break;
                    default: break;
                }
                int i1 = (index - 1) / 6 % 3;

                switch (i1)
                {
                    case 0: this.m_InputSwitchSetting = LONullingValue.InputSwitchSetting.eAttenBypass; break;
                    case 1: this.m_InputSwitchSetting = LONullingValue.InputSwitchSetting.eAtten; break;
                    case 2: this.m_InputSwitchSetting = LONullingValue.InputSwitchSetting.Preamp; break;
                    default: break;
                }
            }
            else
            {
                this.m_InputSwitchSetting = (LONullingValue.InputSwitchSetting)((index >> InputSwitchSettingShift) & InputSwitchSettingMask);
                // Four IF bits are read here, while Key and IFPathFromKey keep two.
                this.m_IFFrequency = (LONullingValue.IFFrequency)((index >> IFFrequencyShift) & 0xf);
                this.m_Attenuation = (index >> 10) & 0x3f;
                this.m_Frequency = (index >> 16) & 0xffff;
            }
        }

        /// <summary>
        /// Example: 1500 MHz, 10 dB, wide, Preamp gives 98304000 + 10240 + 128 + 48 = 98314416. A
        /// frequency of 32768 MHz or more reaches bit 31 and makes the index negative, and
        /// attenuation above 63 is masked off.
        /// </summary>
        private void ComputeCalFileIndex()
        {
            this.m_CalFileIndex = 0;
            this.m_CalFileIndex |= (this.m_Frequency & 0xffff) << 16;
            this.m_CalFileIndex |= (this.m_Attenuation & 0x3f) << 10;
            this.m_CalFileIndex |= ((int)this.m_IFFrequency & 0xf) << IFFrequencyShift;
            this.m_CalFileIndex |= ((int)this.m_InputSwitchSetting & InputSwitchSettingMask) << InputSwitchSettingShift;
        }

        public static IFFrequency IFPathFromKey(int key)
        {
            return (IFFrequency)((key >> IFFrequencyShift) & IFFrequencyMask);
        }

        public static InputSwitchSetting InputFromKey(int key)
        {
            return (InputSwitchSetting)((key >> InputSwitchSettingShift) & InputSwitchSettingMask);
        }

        /// <summary>
        /// Several IF types share one path, so the mapping cannot be reversed; dualWide is never
        /// produced, and unmapped types throw ArgumentException.
        /// </summary>
        public static IFFrequency IFPathFromType(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.BYPASS:
                case IFTypes.NARROW:
                case IFTypes.SHORT:
                case IFTypes.DUAL_HALF_BW:

                    return IFFrequency.narrow;

                case IFTypes.MED:

                    return IFFrequency.medium;

                case IFTypes.WIDE:
                case IFTypes.TRIWIDE:

                    return IFFrequency.wide;

                default:
                    throw new ArgumentException("Unsupported IFTypes value: " + ifType, "ifType");
            }
        }   // IFPathFromType

        public void Normalize()
        {
            // If a value lies outside the 12-bit count range, its magnitude is shrunk so the
            // larger of |I|, |Q| reaches 2047 at the same phase. At phase 0 this gives Mag 2047.
            // The entry is switched to magnitude/phase mode as a side effect.
            if (this.IVal >= 4096 || this.IVal < 0 || this.QVal >= 4096 || this.QVal < 0)
            {
                Func<double, double> inversecos = x => 1 / Math.Cos(x);
                Func<double, double> inversesin = x => 1 / Math.Sin(x);
                Func<double, double> abs = Math.Abs;
                var phase = this.Phase;
                var normalized = Math.Min(abs(inversecos(phase)), abs(inversesin(phase))) * 2047;
                this.Mag = normalized;
                this.Phase = phase;
            }
        }
    }
}
