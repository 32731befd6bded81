/*
 * Reads sixteen power-rail, current and temperature diagnostics through one shared 8-bit ADC, and
 * sets and reads back a power-supply control value. Each reading property passes a fixed channel
 * number to ReadDiagADC. ReadDiagADC sets that channel's select latch and reads Diag8BitAdcLatch.
 * It keeps the low byte and converts the counts with ADCRefVoltage, ADCCountRange and a factor
 * chosen per channel. Bind must attach the latches to the hardware manager before any property is
 * read or written. PSControl and SetPsVoltDAC both write DiagCalSignalComb_50MLatch, and the
 * PSControl getter reads that same latch back.
 */
using System;

using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Diagnostics variant with a per-channel select latch instead of a channel number written to
    /// one multiplexer latch.
    /// </summary>
    public class SAFecDiagnosticsEconUWRev1 : SAFecDiagnostics
    {
        // 8 BIT ADC Diag Latch
        public Latch Diag8BitAdcLatch;
        //ADC SELECT bits
        public Latch DiagCS_PS_FEP3d3vLatch;
        /// <summary>
        /// Like every select latch in this list, it is written with 1 by its own case in
        /// ReadDiagADC just before the shared ADC is read.
        /// </summary>
        public Latch DiagFEP3d8vLatch;
        public Latch DiagCSN3d3vLatch;
        public Latch DiagFETemperatureLatch;
        public Latch DiagFETemperature1Latch;
        public Latch DiagRearP12vCurrentLatch;
        public Latch DiagFEN5d8vLatch;
        public Latch DiagFE_CSN10vLatch;
        public Latch DiagCSTemperatureLatch;
        public Latch DiagFEP5d8vLatch;
        public Latch DiagCS_PSP5d2vLatch;
        public Latch DiagCSP20vLatch;
        public Latch DiagRearP3d3vCurrentLatch;
        public Latch DiagCS_PSP10vLatch;
        public Latch DiagFECalCombLatch;
        public Latch DiagPSTemperatureLatch;
        public Latch DiagCalSignalComb_50MLatch;
        /// <summary>
        /// Written only by CalSignalSelect50MHz_22P5MHz.
        /// </summary>
        public Latch DiagPsControlLatch;

        /// <summary>
        /// Reference voltage in every ReadDiagADC conversion, so each reading scales linearly with
        /// it.
        /// </summary>
        public double ADCRefVoltage;
        /// <summary>
        /// Divisor in every conversion. The division is done in double, so a value of 0 yields
        /// infinity, or NaN for a zero count, instead of throwing.
        /// </summary>
        public int ADCCountRange;
        public double VoltToTempScaleFactor;

        #region Powers
        /// <summary>
        /// Channel 0. This class's ReadDiagADC ignores the scalingValue of 1 passed here and by
        /// every other property, so only the factor in the matching switch case shapes the result.
        /// </summary>
        public virtual double CS_PS_FEP3d3v
        {
            get
            {
                return ReadDiagADC(0, 1);

            }
        }

        public virtual double FEP3d8v
        {
            get
            {
                return ReadDiagADC(1, 1);

            }
        }

        /// <summary>
        /// Channel 2 has factor -2, so any nonzero count reads as a negative value.
        /// </summary>
        public virtual double CSN3d3v
        {
            get
            {
                return ReadDiagADC(2, 1);

            }
        }

        /// <summary>
        /// Channel 3 divides by 0.01 in its case, so the result is 100 times the plain
        /// count-to-volt conversion.
        /// </summary>
        public virtual double FETemperature
        {
            get
            {
                return ReadDiagADC(3, 1);
                
            }
        }

        public virtual double FETemperature1
        {
            get
            {
                return ReadDiagADC(4, 1);

            }
        }

        /// <summary>
        /// Channel 5 uses factor 1, the plain count-to-volt conversion.
        /// </summary>
        public virtual double RearP12vCurrent
        {
            get
            {
                return ReadDiagADC(5, 1);

            }
        }

        /// <summary>
        /// FEN5d8v, FE_CSN10v, FEP5d8v and CS_PSP5d2v are not virtual, unlike most readings here,
        /// so a subclass cannot override them.
        /// </summary>
        public double FEN5d8v
        {
            get
            {
                return ReadDiagADC(6, 1);

            }
        }

        public double FE_CSN10v
        {
            get
            {
                return ReadDiagADC(7, 1);

            }
        }

        public virtual double CSTemperature
        {
            get
            {
                return ReadDiagADC(8, 1);

            }
        }

        public double FEP5d8v
        {
            get
            {
                return ReadDiagADC(9, 1);

            }
        }

        public double CS_PSP5d2v
        {
            get
            {
                return ReadDiagADC(10, 1);

            }
        }

        /// <summary>
        /// Channel 11 has the largest factor in the switch: one count step here is 11 times that of
        /// a factor-1 channel.
        /// </summary>
        public virtual double CSP20v
        {
            get
            {
                return ReadDiagADC(11, 1);

            }
        }

        public virtual double RearP3d3vCurrent
        {
            get
            {
                return ReadDiagADC(12, 1);

            }
        }

        public virtual double CS_PSP10v
        {
            get
            {
                return ReadDiagADC(13, 1);

            }
        }

        public virtual double FECalComb
        {
            get
            {
                return ReadDiagADC(14, 1);

            }
        }

        /// <summary>
        /// Channel 15, the highest selection ReadDiagADC handles.
        /// </summary>
        public virtual double PSTemperature
        {
            get
            {
                return ReadDiagADC(15, 1);
            }
        }

        #region Miscellaneous
        /// <summary>
        /// Write-only. The value goes straight to DiagPsControlLatch, which no other member here
        /// reads or writes.
        /// </summary>
        public virtual int CalSignalSelect50MHz_22P5MHz
        {
            set
            {
                DiagPsControlLatch.Set(value);
            }
        }

        /// <summary>
        /// The getter reads DiagCalSignalComb_50MLatch into an unsigned 16-bit value and
        /// reinterprets it as signed, so a stored 0xFFFF reads back as -1. The setter writes the
        /// same latch through SetPsVoltDAC.
        /// </summary>
        public virtual Int16 PSControl
        {
            get
            {
                ushort psControl = 0;
                DiagCalSignalComb_50MLatch.Get(ref psControl);
                return (Int16)psControl;    
            }

            set
            {
                SetPsVoltDAC(value);
            }
        }
        #endregion

        #endregion

        #region Hardware Management
        /// <summary>
        /// Binds each of the nineteen latches declared in this class, including the shared
        /// Diag8BitAdcLatch. It does not call base.Bind.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            Diag8BitAdcLatch.Bind(hwMgr);
            DiagCS_PS_FEP3d3vLatch.Bind(hwMgr);
            DiagFEP3d8vLatch.Bind(hwMgr);
            DiagCSN3d3vLatch.Bind(hwMgr);
            DiagFETemperatureLatch.Bind(hwMgr);
            DiagFETemperature1Latch.Bind(hwMgr);
            DiagRearP12vCurrentLatch.Bind(hwMgr);
            DiagFEN5d8vLatch.Bind(hwMgr);
            DiagFE_CSN10vLatch.Bind(hwMgr);
            DiagCSTemperatureLatch.Bind(hwMgr);
            DiagFEP5d8vLatch.Bind(hwMgr);
            DiagCS_PSP5d2vLatch.Bind(hwMgr);
            DiagCSP20vLatch.Bind(hwMgr);
            DiagRearP3d3vCurrentLatch.Bind(hwMgr);
            DiagCS_PSP10vLatch.Bind(hwMgr);
            DiagFECalCombLatch.Bind(hwMgr);
            DiagPSTemperatureLatch.Bind(hwMgr);
            DiagCalSignalComb_50MLatch.Bind(hwMgr);
            DiagPsControlLatch.Bind(hwMgr);
        }

        public override void Init()
        {
        }

        #endregion
        #region Calibration support

        #region BCF Support
        public override void WriteCalFile(Int32 fileN, BasicCalFile file)
        {

        }

        public override void ReadCalFile(Int32 fileN, BasicCalFile file)
        {

        }
        #endregion

        #endregion
        /// <summary>
        /// Widens the signed value to Int32 before writing, so -1 is passed to the latch as Int32
        /// -1 and not as 65535.
        /// </summary>
        public void SetPsVoltDAC(Int16 value)
        {
            DiagCalSignalComb_50MLatch.Set((Int32)value);
        }
        #region Private Methods

        /// <summary>
        /// Every case follows the same steps: select one channel, read the shared ADC, mask to a
        /// byte, then scale by ADCRefVoltage / ADCCountRange times that channel's factor.
        /// </summary>
        protected virtual double ReadDiagADC(UInt32 diagMuxSelection, double scalingValue)
        {
            // Remains 0 for any selection outside 0 to 15, because no case matches.
            double voltage = 0;
            ushort adc_value = 0;

            switch (diagMuxSelection)
            {

                case 0:   // CS_PS_FEP3d3v
                    // Select the channel, then read the ADC twice. Each read overwrites adc_value,
                    // so only the second read's result is used.
                    DiagCS_PS_FEP3d3vLatch.Set(1);
                    Diag8BitAdcLatch.Get(ref adc_value);
                    Diag8BitAdcLatch.Get(ref adc_value);

                    // Keep the low 8 bits, giving a count from 0 to 255.
                    adc_value &= 0xff;
                    voltage = adc_value * 1.0;
                    // Example: 128 counts with a reference of 2.5 and a range of 256 give 2 * 128
                    // * 2.5 / 256 = 2.5.
                    voltage = 2 * voltage * ADCRefVoltage / ADCCountRange;
                    break;

                case 1:   // FEP3d8v
                    DiagFEP3d8vLatch.Set(1);
                    Diag8BitAdcLatch.Get(ref adc_value);
                    Diag8BitAdcLatch.Get(ref adc_value);

                    adc_value &= 0xff;
                    voltage = adc_value * 1.0;
                    voltage = 2.5 * voltage * ADCRefVoltage / ADCCountRange;
                    break;

                case 2:   // CSN3d3v
                    DiagCSN3d3vLatch.Set(1);
                    Diag8BitAdcLatch.Get(ref adc_value);
                    Diag8BitAdcLatch.Get(ref adc_value);

                    adc_value &= 0xff;
                    voltage = adc_value * 1.0;
                    // With the same inputs as channel 0, this negative factor gives -2.5.
                    voltage = (-2) * voltage * ADCRefVoltage / ADCCountRange;
                    break;

                case 3:   // FETemperature
                    DiagFETemperatureLatch.Set(1);
                    Diag8BitAdcLatch.Get(ref adc_value);
                    Diag8BitAdcLatch.Get(ref adc_value);

                    adc_value &= 0xff;
                    voltage = adc_value * 1.0;
                    // Example: 64 counts with a reference of 2.5 and a range of 256 give (64 /
                    // 0.01) * 2.5 / 256 = 62.5.
                    voltage = (voltage / 0.01) * ADCRefVoltage / ADCCountRange;
                    break;

                case 4:   // FETemperature1
                    DiagFETemperature1Latch.Set(1);
                    Diag8BitAdcLatch.Get(ref adc_value);
                    Diag8BitAdcLatch.Get(ref adc_value);

                    adc_value &= 0xff;
                    voltage = adc_value * 1.0;
                    voltage = (voltage / 0.01) * ADCRefVoltage / ADCCountRange;
                    break;

                case 5:   // RearP12vCurrent
                    DiagRearP12vCurrentLatch.Set(1);
                    Diag8BitAdcLatch.Get(ref adc_value);
                    Diag8BitAdcLatch.Get(ref adc_value);

                    adc_value &= 0xff;
                    voltage = adc_value * 1.0;
                    voltage = voltage * ADCRefVoltage / ADCCountRange;
                    break;

                case 6:   // FEN5d8v
                    DiagFEN5d8vLatch.Set(1);
                    Diag8BitAdcLatch.Get(ref adc_value);
                    Diag8BitAdcLatch.Get(ref adc_value);

                    adc_value &= 0xff;
                    voltage = adc_value * 1.0;
                    // Same conversion with a negative non-integer factor, so any nonzero count
                    // gives a negative result.
                    voltage = (-3.4394904458598727) * voltage * ADCRefVoltage / ADCCountRange;
                    break;

                case 7:   // FE_CSN10v
                    DiagFE_CSN10vLatch.Set(1);
                    Diag8BitAdcLatch.Get(ref adc_value);
                    Diag8BitAdcLatch.Get(ref adc_value);

                    adc_value &= 0xff;
                    voltage = adc_value * 1.0;
                    voltage = (-6.707898658718332 * voltage) * ADCRefVoltage / ADCCountRange;
                    break;

                case 8:   // CSTemperature
                    DiagCSTemperatureLatch.Set(1);
                    Diag8BitAdcLatch.Get(ref adc_value);
                    Diag8BitAdcLatch.Get(ref adc_value);

                    adc_value &= 0xff;
                    voltage = adc_value * 1.0;
                    voltage = (voltage / 0.01) * ADCRefVoltage / ADCCountRange;
                    break;

                case 9:   // FEP5d8v
                    DiagFEP5d8vLatch.Set(1);
                    Diag8BitAdcLatch.Get(ref adc_value);
                    Diag8BitAdcLatch.Get(ref adc_value);

                    adc_value &= 0xff;
                    voltage = adc_value * 1.0;
                    // Channels 9 and 10 differ only in their positive factors.
                    voltage = 3.49 * voltage * ADCRefVoltage / ADCCountRange;
                    break;

                case 10:   // CS_PSP5d2v
                    DiagCS_PSP5d2vLatch.Set(1);
                    Diag8BitAdcLatch.Get(ref adc_value);
                    Diag8BitAdcLatch.Get(ref adc_value);

                    adc_value &= 0xff;
                    voltage = adc_value * 1.0;
                    voltage = 3.245 * voltage * ADCRefVoltage / ADCCountRange;
                    break;

                case 11:   // CSP20v
                    DiagCSP20vLatch.Set(1);
                    Diag8BitAdcLatch.Get(ref adc_value);
                    Diag8BitAdcLatch.Get(ref adc_value);

                    adc_value &= 0xff;
                    voltage = adc_value * 1.0;
                    voltage = 11 * voltage * ADCRefVoltage / ADCCountRange;
                    break;

                case 12:   // RearP3d3vCurrent
                    DiagRearP3d3vCurrentLatch.Set(1);
                    Diag8BitAdcLatch.Get(ref adc_value);
                    Diag8BitAdcLatch.Get(ref adc_value);

                    adc_value &= 0xff;
                    voltage = adc_value * 1.0;
                    // Factor 1, the same as channel 5.
                    voltage = voltage * ADCRefVoltage / ADCCountRange;
                    break;

                case 13:   // CS_PSP10v
                    DiagCS_PSP10vLatch.Set(1);
                    Diag8BitAdcLatch.Get(ref adc_value);
                    Diag8BitAdcLatch.Get(ref adc_value);

                    adc_value &= 0xff;
                    voltage = adc_value * 1.0;
                    voltage = 6 * voltage * ADCRefVoltage / ADCCountRange;
                    break;

                case 14:   // FECalComb
                    DiagFECalCombLatch.Set(1);
                    Diag8BitAdcLatch.Get(ref adc_value);
                    Diag8BitAdcLatch.Get(ref adc_value);

                    adc_value &= 0xff;
                    voltage = adc_value * 1.0;
                    voltage = 2 * voltage * ADCRefVoltage / ADCCountRange;
                    break;

                case 15:   // PSTemperature
                    DiagPSTemperatureLatch.Set(1);
                    Diag8BitAdcLatch.Get(ref adc_value);
                    Diag8BitAdcLatch.Get(ref adc_value);

                    adc_value &= 0xff;
                    voltage = adc_value * 1.0;
                    // Same divide-by-0.01 scaling as channels 3, 4 and 8.
                    voltage = (voltage / 0.01) * ADCRefVoltage / ADCCountRange;
                    break;

            } // End switch

            // A selection with no case reaches here with voltage still 0, and no latch has been
            // touched.
            return voltage;
        }
        #endregion
    }
}
