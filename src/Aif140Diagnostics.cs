using System.Runtime.CompilerServices;
using System;
using System.Linq;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics;

namespace HADS
{
    /// <summary>
    /// Reads the Aif140 diagnostic ADC channels and converts them to dBm, volts or degrees Celsius;
    /// it also sets the RF detector enables and two DAC levels. All latches must be bound before
    /// use.
    /// </summary>
    public class Aif140Diagnostics : LogicalMeasHW
    {
        
        // Latches
        public Latch DiagAdcPort1ReadRFDet1Latch;
        public Latch DiagAdcPort2ReadRFDet2Latch;
        public Latch DiagAdcPort3ReadRefDetLatch;
        public Latch DiagAdcPort4ReadClkDetLatch;
        public Latch DiagAdcPort5ReadADCLSBLatch;
        public Latch DiagAdcPort6ReadPlus10VRefLatch;
        public Latch DiagAdcPort7ReadMinus5VLatch;
        public Latch DiagAdcPort8ReadTemperatureLatch;

        public Latch RFDet1EnableLatch;
        public Latch RFDet2EnableLatch;

        public Latch DACPort6WriteBCTLevelLatch;
        public Latch DACPort7WriteVarGainLevelLatch;

        private bool m_RFDet1Enabled;
        private bool m_RFDet2Enabled;

        /// <summary>
        /// One ADC count in volts before channel scaling: 10 V over 16384 counts, about 0.61 mV per
        /// count.
        /// </summary>
        private readonly Double m_diagADCCountToVoltScaling;

        const uint MUXSELECTION_RFDET1 = 0;
        const uint MUXSELECTION_RFDET2 = 1;
        const uint MUXSELECTION_REFDET = 2;
        const uint MUXSELECTION_CLKDET = 3;
        const uint MUXSELECTION_ADCLSB = 4;
        const uint MUXSELECTION_P10VREGULATOR = 5;
        const uint MUXSELECTION_N5VREGULATOR = 6;
        const uint MUXSELECTION_TEMPREGULATOR = 7;

        #region Constructors

        public Aif140Diagnostics()
        {
            // Example: 8192 counts × 10/16384 = 5.0 V before the channel's own scaling factor.
            m_diagADCCountToVoltScaling = (10.0 / 16384.0);
        }

        #endregion

        #region Setters and getters

        #region getters
        /// <summary>
        /// Returns the RF detector input level, in dBm.  
        /// </summary>
        [AnalogDebugTestpoint("Aif140RFDetectorDBM")]
        public double Aif140RFDet1DBM
        {
            get
            {
                double detVoltage = ReadDiagADC(MUXSELECTION_RFDET1, 1);
                // Linear detector fit: 0.98 V gives 0.98/0.0196 − 77.4 = −27.4 dBm.
                return detVoltage / 0.0196 + -77.4;      // mVdc / 19.6 dBm + -77.4 dBm
            }
        }

        /// <summary>
        /// Returns the 2nd RF detector input level, in dBm.  
        /// </summary>
        [AnalogDebugTestpoint("Aif140RFDetector2DBM")]
        public double Aif140RFDet2DBM
        {
            get
            {
                double detVoltage = ReadDiagADC(MUXSELECTION_RFDET2, 1);
                // Same slope as detector 1 with a different offset: 0.98 V gives −16.9 dBm.
                return detVoltage / 0.0196 + -66.9;      // mVdc / 19.6 dBm + -66.9 dBm
            }
        }
        /// <summary>
        /// Returns the BCT switch level, in dBm. The switch is triggered 
        /// at a level of 27.38 dBm. 
        /// Note reversed logic here.
        /// </summary>
        [AnalogDebugTestpoint("Aif140ReferenceDetectorDBM")]
        public double Aif140RefDetDBM
        {
            get
            {
                double retVoltage = ReadDiagADC(MUXSELECTION_REFDET, 1);
                // The slope is negative, so a higher voltage means less power: 0.178 V gives 34 −
                // 10 = 24 dBm.
                return 34 - (retVoltage / 0.0178);       // 34 - (mVdc / 17.8) = dBm
            }
        }
        /// <summary>
        /// Returns the sample clock detector input level, in dBm.  
        /// </summary>
        [AnalogDebugTestpoint("Aif140SampleClockDetectorDBM")]
        public double Aif140ClkDetDBM
        {
            get
            {
                double retVoltage = ReadDiagADC(MUXSELECTION_CLKDET, 1);
                // Negative slope too: 0.2 V gives 43.5 − 10 = 33.5 dBm.
                return 43.5 - (retVoltage / 0.02);    // 43.5 - (mVdc / 20) = dBm
            }
        }
        /// <summary>
        /// Returns the ADC least significant bit (LSB), in volts.  
        /// </summary>
        [AnalogDebugTestpoint("Aif140ADCLSB")]
        public double Aif140ADCLSB
        {
            get
            {
                double numCounts = ReadDiagADC(MUXSELECTION_ADCLSB, 1);
                // Example: a reading of 0.7 V gives (0.7 − 0.5) × 5 = 1.0.
                return (numCounts - 0.5) * 5.0;                 // Special to this diag path.
            }
        }
        /// <summary>
        /// Returns the +10 VDC reference regulator output, in volts.  
        /// </summary>
        [AnalogDebugTestpoint("Aif140Plus10VReferenceRegulatorVolts")]
        public double Aif140Plus10VRefRegulatorVolts
        {
            get
            {
                // Divider compensation: 2.222 V read gives about 10.0 V.
                return ReadDiagADC(MUXSELECTION_P10VREGULATOR, 4.5);
            }
        }
        /// <summary>
        /// Returns the -5 VDC regulator output, in volts.  
        /// </summary>
        [AnalogDebugTestpoint("Aif140Minus5VRegulatorVolts")]
        public double Aif140Minus5VRegulatorVolts
        {
            get
            {
                // Scaled and shifted by −10 V: a reading of 1.205 V gives 1.205 × 4.1489 − 10 ≈
                // −5.0 V.
                return (ReadDiagADC(MUXSELECTION_N5VREGULATOR, 4.14889845530514)) - 10;            // Signal is negative in sense.
            }
        }
        /// <summary>
        /// Returns the temperature sensor level, in degrees Celsius.  
        /// </summary>
        [AnalogDebugTestpoint("Aif140TemperatureCelsius")]
        public double Aif140TemperatureCelsius
        {
            get
            {
                // 100.0244 is 4096/4095 × 100, so 0.25 V read gives about 25.0 °C.
                return ReadDiagADC(MUXSELECTION_TEMPREGULATOR, 100.02442002442002);  
            }
        }
        /// <summary>
        /// Sets or gets the RF detector input (Out1) state.. true, enables 
        /// the path; false, disables the path.
        /// </summary>
        public bool Aif140RFDet1Enabled
        {
            get
            {
                byte enState = 0;
                RFDet1EnableLatch.Get(ref enState);
                // Only the value 1 counts as enabled; any other latch value reads as disabled.
                if (1 == enState)
                    m_RFDet1Enabled = true;
                else
                    m_RFDet1Enabled = false;

                return m_RFDet1Enabled;
            }
            set
            {
                // The latch is written only on a change, unless m_sync forces the write, so the
                // cache must follow the hardware; the getter refreshes it from the latch.
                if ((value != m_RFDet1Enabled) || m_sync)  
                {
                    if (value) 
                        RFDet1EnableLatch.Set((uint)1);
                    else 
                        RFDet1EnableLatch.Set((uint)0);

                    m_RFDet1Enabled = value;
                }
            }
        }
        /// <summary>
        /// Sets or gets the RF detector input 2 (Out2) state. true, enables 
        /// the path; false, disables the path.
        /// </summary>
        public bool Aif140RFDet2Enabled
        {
            get
            {
                byte enState = 0;
                RFDet2EnableLatch.Get(ref enState);
                if (1 == enState)
                    m_RFDet2Enabled = true;
                else
                    m_RFDet2Enabled = false;

                return m_RFDet2Enabled;
            }
            set
            {
                // Same write-on-change rule as detector 1.
                if ((value != m_RFDet2Enabled) || m_sync) 
                {
                    if (value) 
                        RFDet2EnableLatch.Set((uint)1);
                    else 
                        RFDet2EnableLatch.Set((uint)0);

                    m_RFDet2Enabled = value;
                }
            }
        }

        /// <summary>
        /// Sets the DAC level bit of the BCT monitor level, 
        /// ranges from 0 (DAC_mV=0) to 16384 (DAC_mV=2350).
        /// </summary>
        public ushort Aif140BCTLevel
        {
            set
            {
                DACPort6WriteBCTLevelLatch.Set(value);
            }
        }

        /// <summary>
        /// Writes the raw DAC code straight to the latch without range checks.
        /// </summary>
        public ushort Aif140VarGainLevel
        {
            set
            {
                DACPort7WriteVarGainLevelLatch.Set(value);
            }
        }
        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Binds/rebinds all latches for the Aif140 Diagnostic.
        /// </summary>
        /// <param name="hardwareManager"></param>
        public override void Bind(HardwareManager hardwareManager)
        {
            DiagAdcPort1ReadRFDet1Latch.Bind(hardwareManager);
            DiagAdcPort2ReadRFDet2Latch.Bind(hardwareManager);
            DiagAdcPort3ReadRefDetLatch.Bind(hardwareManager);
            DiagAdcPort4ReadClkDetLatch.Bind(hardwareManager);
            DiagAdcPort5ReadADCLSBLatch.Bind(hardwareManager);
            DiagAdcPort6ReadPlus10VRefLatch.Bind(hardwareManager);
            DiagAdcPort7ReadMinus5VLatch.Bind(hardwareManager);
            DiagAdcPort8ReadTemperatureLatch.Bind(hardwareManager);

            RFDet1EnableLatch.Bind(hardwareManager);
            RFDet2EnableLatch.Bind(hardwareManager);

            DACPort6WriteBCTLevelLatch.Bind(hardwareManager);
            DACPort7WriteVarGainLevelLatch.Bind(hardwareManager);
        }

        /// <summary>
        /// Private interface to read the diagnostic ADC.   Returns the 
        /// diagnostic level in volts.
        /// </summary>
        /// <param name="diagMuxSelection"></param>
        /// <returns></returns>
        private double ReadDiagADC(uint diagMuxSelection, double scalingValue)
        {
            uint latchValue = 0;
            // Unknown selections fall through with zero counts, so they return 0.0 instead of
            // throwing.
            switch (diagMuxSelection)
            {
                case MUXSELECTION_RFDET1:   // z = 17.1 MHz, VariableAtten(dB) = -53.3 dB, Coupler116 = 0.8 dB
                    DiagAdcPort1ReadRFDet1Latch.Get(ref latchValue);
                    break;
                case MUXSELECTION_RFDET2:
                    DiagAdcPort2ReadRFDet2Latch.Get(ref latchValue);
                    break;
                case MUXSELECTION_REFDET:
                    DiagAdcPort3ReadRefDetLatch.Get(ref latchValue);
                    break;
                case MUXSELECTION_CLKDET:
                    DiagAdcPort4ReadClkDetLatch.Get(ref latchValue);
                    break;
                case MUXSELECTION_ADCLSB:
                    DiagAdcPort5ReadADCLSBLatch.Get(ref latchValue);
                    break;
                case MUXSELECTION_P10VREGULATOR:
                    DiagAdcPort6ReadPlus10VRefLatch.Get(ref latchValue);
                    break;
                case MUXSELECTION_N5VREGULATOR:
                    DiagAdcPort7ReadMinus5VLatch.Get(ref latchValue);
                    break;
                case MUXSELECTION_TEMPREGULATOR:
                    DiagAdcPort8ReadTemperatureLatch.Get(ref latchValue);
                    break;
            }
            // Result is counts × 10/16384 V × channel factor.
            return (latchValue * m_diagADCCountToVoltScaling * scalingValue);
        }

        #endregion


    }
}
