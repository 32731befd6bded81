using System;
using System.Collections;

using Agilent.SAPhysics.AlignData.CalFiles;
using HADS.CALSourceEnums;

namespace HADS
{
    /// <summary>
    /// This class is for storing the CAL source information 
    /// related to safe mode parameters.
    /// </summary>
    public class CALSourceInformation
    {
        /// <summary>
        /// Safe-mode snapshot used by CALSource Save and Recall. VTGDACValue, DoublerMode,
        /// DividerMode and PLLRegister are not written by those methods.
        /// </summary>
        private Boolean m_CSRFOn;
        private Boolean m_TGRFOn;
        private Double m_OutputFreq;
        private Int32 m_VTGDACValue;
        private Int32 m_CALSourceDACValue;
        private bool m_DoublerMode;
        private DividerModeEnum m_DividerMode;
        private PllRegister m_PLLRegister;
        private AttenuatorEnum m_AttenuatorValue;

        /// <summary>
        /// Set up the default values for these parameters.
        /// </summary>
        public CALSourceInformation()
        {
            m_CSRFOn = false;
            m_TGRFOn = false;
            m_OutputFreq = 0.0;
            m_VTGDACValue = 0;
            m_CALSourceDACValue = 0;
            m_AttenuatorValue = AttenuatorEnum.InvalidValue;

            m_DividerMode = DividerModeEnum.Invalid;
            m_DoublerMode = false;
            // R2 is 0 here, which gives a zero PFD divider if this register is passed to
            // GetPFDFrequency.
            m_PLLRegister = new PllRegister(0);
        }

        /// <summary>
        /// This property indicates if CALSource RF is ON or not.
        /// </summary>
        public Boolean CSRFOn
        {
            get
            {
                return m_CSRFOn;
            }
            set
            {
                m_CSRFOn = value;
            }
        }

        /// <summary>
        /// This property indicates if the Tracking Generato RF is ON or not.
        /// </summary>
        public Boolean TGRFOn
        {
            get
            {
                return m_TGRFOn;
            }
            set
            {
                m_TGRFOn = value;
            }
        }

        /// <summary>
        /// This property returns the default CAL source output frequency.
        /// </summary>
        public Double OutputFreq
        {
            get
            {
                return m_OutputFreq;
            }
            set
            {
                m_OutputFreq = value;
            }
        }

        /// <summary>
        /// This property returns the Vtuner default value.
        /// </summary>
        public Int32 VTGDACValue
        {
            get
            {
                return m_VTGDACValue;
            }
            set
            {
                m_VTGDACValue = value;
            }
        }

        /// <summary>
        /// This property returns the default DAC value.
        /// </summary>
        public Int32 CALSourceDACValue
        {
            get
            {
                return m_CALSourceDACValue;
            }
            set
            {
                m_CALSourceDACValue = value;
            }
        }

        /// <summary>
        /// This property stores the attenuator value.
        /// </summary>
        public AttenuatorEnum AttenuatorValue
        {
            get
            {
                return m_AttenuatorValue;
            }
            set
            {
                m_AttenuatorValue = value;
            }
        }

        /// <summary>
        /// This property indicates if we're in the doubler mode. 
        /// </summary>
        public bool DoublerMode
        {
            get
            {
                return m_DoublerMode;
            }
            set
            {
                m_DoublerMode = value;
            }
        }

        /// <summary>
        /// This property indicates which divider mode to work with. 
        /// </summary>
        public DividerModeEnum DividerMode
        {
            get
            {
                return m_DividerMode;
            }
            set
            {
                m_DividerMode = value;
            }
        }

        /// <summary>
        /// This property contains all the PLL registers used to produce the desired frequencies.
        /// </summary>
        public PllRegister PLLRegister
        {
            get
            {
                return m_PLLRegister;
            }
            set
            {
                m_PLLRegister = value;
            }
        }
    }

    /// <summary>
    /// This class contains all the CAL source PLL register setting.
    /// </summary>
    public class PllRegister
    {
        /// <summary>
        /// The five PLL words are kept separately. Only R2 comes from the constructor; the others
        /// start from fixed values.
        /// </summary>
        private UInt32 m_R0;
        private UInt32 m_R1;
        private UInt32 m_R2;
        private UInt32 m_R3;
        private UInt32 m_R4;

        public PllRegister(UInt32 r2)
        {
            m_R0 = 805306368;
            m_R1 = 1;
            m_R2 = r2;
            m_R3 = 3;
            m_R4 = 524292;
        }

        /// <summary>
        /// This property returns the R0 register.
        /// </summary>
        public UInt32 R0
        {
            get
            {
                return m_R0;
            }
            set
            {
                m_R0 = value;
            }
        }

        /// <summary>
        ///  This property returns the R1 register.
        /// </summary>
        public UInt32 R1
        {
            get
            {
                return m_R1;
            }
            set
            {
                m_R1 = value;
            }
        }

        /// <summary>
        /// This property returns the R2 register.
        /// </summary>
        public UInt32 R2
        {
            get
            {
                return m_R2;
            }
            set
            {
                m_R2 = value;
            }
        }

        /// <summary>
        /// This property returns the R3 register.
        /// </summary>
        public UInt32 R3
        {
            get
            {
                return m_R3;
            }
            set
            {
                m_R3 = value;
            }
        }

        /// <summary>
        /// This property returns the R4 register.
        /// </summary>
        public UInt32 R4
        {
            get
            {
                return m_R4;
            }
            set
            {
                m_R4 = value;
            }
        }
    }

    /// <summary>
    /// The calibration data storage for the 50 MHz reference. 
    /// </summary>
    public class CALSourceCalibratorLevel50MHzInformation
    {
        private Int32 m_AdjustmentTime;
        private Int32 m_DACValue;
        private double m_TargetAmplitude;
        private double m_AdjustmentTemperature;

        public CALSourceCalibratorLevel50MHzInformation()
        {
            m_AdjustmentTime = 0;
            m_DACValue = 0;
            m_TargetAmplitude = 0.0;
            m_AdjustmentTemperature = 0.0;
        }

        /// <summary>
        /// The adjustment time in the CAL file
        /// </summary>
        public Int32 AdjustmentTime
        {
            get
            {
                return m_AdjustmentTime;
            }
            set
            {
                m_AdjustmentTime = value;
            }
        }

        /// <summary>
        /// The DAC value in the CAL file
        /// </summary>
        public Int32 DACValue
        {
            get
            {
                return m_DACValue;
            }
            set
            {
                m_DACValue = value;
            }
        }

        /// <summary>
        /// The target amplitude in the CAL file
        /// </summary>
        public double TargetAmplitude
        {
            get
            {
                return m_TargetAmplitude;
            }
            set
            {
                m_TargetAmplitude = value;
            }
        }

        /// <summary>
        /// The adjustment temperature in the CAL file
        /// </summary>
        public double AdjustmentTemperature
        {
            get
            {
                return m_AdjustmentTemperature;
            }
            set
            {
                m_AdjustmentTemperature = value;
            }
        }
    }

    /// <summary>
    /// The class structure for the cal file data.
    /// </summary>
    public class AmplitudePoint
    {
        private Int32 m_AttenuatorValue;

        private double m_UpperAmplitude;
        private Int32 m_UpperDACValue;

        private double m_LowerAmplitude;
        private Int32 m_LowerDACValue;

        public AmplitudePoint()
        {
            m_AttenuatorValue = 0;

            m_UpperAmplitude = 0.0;
            m_UpperDACValue = 0;

            m_LowerAmplitude = 0.0;
            m_LowerDACValue = 0;
        }

        /// <summary>
        /// The attenuator in the CAL file
        /// </summary>
        public Int32 AttenuatorValue
        {
            get
            {
                return m_AttenuatorValue;
            }
            set
            {
                m_AttenuatorValue = value;
            }
        }

        /// <summary>
        /// The upper amplitude in the CAL file
        /// </summary>
        public double UpperAmplitude
        {
            get
            {
                return m_UpperAmplitude;
            }
            set
            {
                m_UpperAmplitude = value;
            }
        }


        /// <summary>
        /// The upper DAC value in the CAL file
        /// </summary>
        public Int32 UpperDACValue
        {
            get
            {
                return m_UpperDACValue;
            }
            set
            {
                m_UpperDACValue = value;
            }
        }

        /// <summary>
        /// The lower amplitude in the CAL file
        /// </summary>
        public double LowerAmplitude
        {
            get
            {
                return m_LowerAmplitude;
            }
            set
            {
                m_LowerAmplitude = value;
            }
        }

        /// <summary>
        /// The lower DAC in the CAL file
        /// </summary>
        public Int32 LowerDACValue
        {
            get
            {
                return m_LowerDACValue;
            }
            set
            {
                m_LowerDACValue = value;
            }
        }

    }

    /// <summary>
    /// The class structure for the cal file data.
    /// </summary>
    public class CalibrationPoint
    {
        private double m_Frequency;
        /// <summary>
        /// The list holds untyped entries, expected to be AmplitudePoint, and is never null after
        /// construction unless the setter assigns null.
        /// </summary>
        private ArrayList m_AmplitudePoints;

        public CalibrationPoint()
        {
            m_Frequency = 0.0;
            // Create the amplitude and attenuator ratio list 
            //
            if (m_AmplitudePoints == null)
            {
                m_AmplitudePoints = new ArrayList();
            }
        }

        /// <summary>
        /// Frequency in the CAL file
        /// </summary>
        public double Frequency
        {
            get
            {
                return m_Frequency;
            }
            set
            {
                m_Frequency = value;
            }
        }


        /// <summary>
        /// Amplitude and attenuator ratio list in the CAL file
        /// </summary>
        public ArrayList AmplitudePoints
        {
            get
            {
                return m_AmplitudePoints;
            }
            set
            {
                m_AmplitudePoints = value;
            }
        }
    }

    /// <summary>
    /// Calibration data to derive the register value.
    /// </summary>
    public class ConfigurationPoint
    {
        private double m_Frequency;

        private double m_VCOFrequency;
        private double m_Amplitude;

        private AttenuatorEnum m_AttenuatorValue;

        private Int32 m_DACValue;
        private Int32 m_DelayClock;
        private Int32 m_TemperatureCoefficient;

        private bool m_DoublerMode;

        private DividerModeEnum m_DividerMode;

        private PllRegister m_Register;

        /// <summary>
        /// Defaults are a 15 dB attenuator, DAC 10000, and a PLL R2 that GetPllRegisterData can
        /// build on.
        /// </summary>
        public ConfigurationPoint()
        {
            m_Frequency = 0.0;
            m_VCOFrequency = 0.0;
            m_Amplitude = 0;

            m_AttenuatorValue = AttenuatorEnum.Attenuator15dB;
            m_DACValue = 10000;
            m_DelayClock = 0;
            m_TemperatureCoefficient = 0;
            m_DoublerMode = false;
            m_Register = new PllRegister(67239938);

            m_DividerMode = DividerModeEnum.Invalid;
        }

        /// <summary>
        /// Indicates if the doubler mode is on or not for this calibration point.
        /// </summary>
        public bool DoublerMode
        {
            get
            {
                return m_DoublerMode;
            }
            set
            {
                m_DoublerMode = value;
            }
        }

        /// <summary>
        /// Frequency value in the calibration file.
        /// </summary>
        public double Frequency
        {
            get
            {
                return m_Frequency;
            }
            set
            {
                m_Frequency = value;
            }
        }

        /// <summary>
        /// VCO frequency derived, according to the divider value.
        /// </summary>
        public double VCOFrequency
        {
            get
            {
                return m_VCOFrequency;
            }
            set
            {
                m_VCOFrequency = value;
            }
        }

        /// <summary>
        /// Amplitude value in the calibration file.
        /// </summary>
        public double Amplitude
        {
            get
            {
                return m_Amplitude;
            }
            set
            {
                m_Amplitude = value;
            }
        }

        /// <summary>
        /// Divider mode to work with.
        /// </summary>
        public DividerModeEnum DividerMode
        {
            get
            {
                return m_DividerMode;
            }
            set
            {
                m_DividerMode = value;
            }
        }


        /// <summary>
        /// Amplitude attenuator value in the calibration file.
        /// </summary>
        public AttenuatorEnum AttenuatorValue
        {
            get
            {
                return m_AttenuatorValue;
            }
            set
            {
                m_AttenuatorValue = value;
            }
        }

        /// <summary>
        /// DAC value in the calibration file.
        /// </summary>
        public Int32 DACValue
        {
            get
            {
                return m_DACValue;
            }
            set
            {
                m_DACValue = value;
            }
        }

        /// <summary>
        /// Delay clock value in the calibration file.
        /// </summary>
        public Int32 DelayClock
        {
            get
            {
                return m_DelayClock;
            }
            set
            {
                m_DelayClock = value;
            }
        }

        /// <summary>
        /// Temperature coefficient value in the calibration file.
        /// </summary>
        public Int32 TemperatureCoefficient
        {
            get
            {
                return m_TemperatureCoefficient;
            }
            set
            {
                m_TemperatureCoefficient = value;
            }
        }

        /// <summary>
        /// The corresponding Voltage Control Oscilator Register value.
        /// </summary>
        public PllRegister VCORegister
        {
            get
            {
                return m_Register;
            }
            set
            {
                m_Register = value;
            }
        }

        /// <summary>
        /// This function returns the PLL register data, using the synthetizer Vco frequency.
        /// </summary>
        public PllRegister GetPllRegisterData(UInt32 Icp, UInt32 R2, double vcoFrequency)
        {
            const int _2pow25 = 33554432;

            PllRegister PLLRegister = new PllRegister(R2);
            // The PFD comes from a fixed 100 MHz reference and the R2 divider bits.
            double PFD = GetPFDFrequency(100000000, PLLRegister.R2); // Phase Frequency Detector
            // The synthesizer is fed a quarter of the VCO frequency.
            double outDivFreq = vcoFrequency / 4;

            // The N ratio is split into intN plus a 25-bit fraction. For example, a ratio of 40.5
            // gives intN 40 and res 16777216.
            UInt32 intN = (UInt32)(outDivFreq / PFD);
            UInt32 res = (UInt32)(_2pow25 * (outDivFreq / PFD - intN));

            // The low 13 fraction bits go to R1 at bit 15. The high 12 bits, 13..24, go to R0
            // starting at bit 3 (>>10), and intN goes in at bit 15.
            UInt32 frac1 = res & 0x1FFF;
            UInt32 frac2 = res & 0x01FFE000;

            // The values are ORed onto the constructor defaults, so bits already set in R0 and R1
            // stay set.
            PLLRegister.R0 = PLLRegister.R0 | (frac2 >> 10) | (intN << 15);
            PLLRegister.R1 = PLLRegister.R1 | (frac1 << 15);

            // Icp replaces R2 bits 24..27. An Icp wider than 4 bits spills into the bits above.
            PLLRegister.R2 = (PLLRegister.R2 & 0xF0FFFFFF) | (Icp << 24);

            return PLLRegister;
        }

        /// <summary>
        /// This function returns the VCO synthetizer frequency.
        /// </summary>
        public double GetVCOFrequency(double frequency, DividerModeEnum dividerMode, bool doublerMode)
        {
            // Calculate the correct frequency to set on the VCO.
            //
            double vcoFrequency = 0.0;

            // Doubler mode halves the frequency. Otherwise the frequency is multiplied by
            // 2^(int)dividerMode; for example, a divider value of 2 gives 4×frequency.
            if (doublerMode)
            {
                vcoFrequency = frequency / 2;
            }
            else
            {
                vcoFrequency = frequency * Math.Pow(2, (int)dividerMode);
            }
            return vcoFrequency;
        }

        /// <summary>
        /// This function returns the Frequency value of the PDF, 
        /// using refFrequency and the divider that depends the R2 value.
        /// </summary>
        private double GetPFDFrequency(double refFrequency, UInt32 R2)
        {
            // Bit 21 doubles the reference, bits 15..19 divide it, and bit 22 halves it. If bits
            // 15..19 are 0, the division is by zero and returns infinity.
            UInt32 divider1 = (R2 & 0x00200000) >> 21;
            UInt32 divider2 = (R2 & 0x000F8000) >> 15;
            UInt32 divider3 = (R2 & 0x00400000) >> 22;

            double ftemp = (1 + divider1) / (double)(divider2 * (1 + divider3));

            return refFrequency * ftemp;
        }
    }
}
