/*
 * Adds readings from a second, directly read ADC and a hold-reset control to the Rev2 diagnostics.
 * Each reading first writes the channel to DiagMuxLatch and waits. Channels 56 to 71 are then read
 * from DiagADCChan7Latch, and lower channels are passed to BaseReadDiagADC. One ReadDiagADC
 * overload returns a scaled value and the other returns raw counts. PreInit asserts FecHoldReset
 * before initialization and Initialize releases it, and both do nothing unless that latch is
 * bound.
 */
using System;

using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics;

namespace HADS
{
    public class SAFecDiagnosticsRev3 : SAFecDiagnosticsRev2
    {
        #region Latch
        /// <summary>
        /// Read directly for mux channels 56 to 71, and also by DiagADCChannel7Read.
        /// </summary>
        public Latch DiagADCChan7Latch;
        /// <summary>
        /// Set to 1 by PreInit and back to 0 by Initialize.
        /// </summary>
        public Latch FecHoldReset;
        #endregion

        #region diagnostic properties
        [AnalogDebugTestpoint("FecPeakDetectVolts")]
        public virtual double FecPeakDetectVolts
        {
            get
            {
                // Same channel as FecPeakDetectAdc: this property scales the counts to volts, and
                // the other returns them raw.
                return ReadDiagADC(56, 1);
            }
        }
        [AnalogDebugTestpoint("FecPeakDetectAdc")]
        public virtual uint FecPeakDetectAdc
        {
            get
            {
                return ReadDiagADC(56);
            }
        }
        [AnalogDebugTestpoint("FecLogVideoVolts")]
        public override double FecLogVideoVolts
        {
            get
            {
                return ReadDiagADC(57, 1);
            }
        }
        [AnalogDebugTestpoint("SafeIEE1Amps")]
        public virtual double SafeIEE1Amps
        {
            get
            {
                // The 0.1 scale is applied after the count-to-volt conversion.
                return ReadDiagADC(58, 0.1);
            }
        }
        [AnalogDebugTestpoint("SafeIEE2Amps")]
        public virtual double SafeIEE2Amps
        {
            get
            {
                return ReadDiagADC(59, 0.1);
            }
        }
        [AnalogDebugTestpoint("SafeTWAD6Volts")]
        public virtual double SafeTWAD6Volts
        {
            get
            {
                return ReadDiagADC(60, 5);
            }
        }
        [AnalogDebugTestpoint("InputSwitchTWAD3Volts")]
        public virtual double InputSwitchTWAD3Volts
        {
            get
            {
                return ReadDiagADC(61, 5);
            }
        }
        [AnalogDebugTestpoint("InputSwitchTWAD4Volts")]
        public virtual double InputSwitchTWAD4Volts
        {
            get
            {
                return ReadDiagADC(62, 5);
            }
        }
        [AnalogDebugTestpoint("SafeTWAG6Volts")]
        public virtual double SafeTWAG6Volts
        {
            get
            {
                // Scale -2 flips the sign of the converted count, as it does for channels 65 to
                // 68.
                return ReadDiagADC(64, -2);
            }
        }
        [AnalogDebugTestpoint("InputSwitchTWAG3Volts")]
        public virtual double InputSwitchTWAG3Volts
        {
            get
            {
                return ReadDiagADC(65, -2);
            }
        }
        [AnalogDebugTestpoint("InputSwitchTWAG4Volts")]
        public virtual double InputSwitchTWAG4Volts
        {
            get
            {
                return ReadDiagADC(66, -2);
            }
        }
        [AnalogDebugTestpoint("SafeVLO1VoltageVolts")]
        public override double SafeVLO1VoltageVolts
        {
            get
            {
                // Returns whichever side has the larger magnitude. For example, 1.2 and -1.5 give
                // -1.5, while 1.5 and -1.5 give 1.5 because a tie keeps the positive reading. Each
                // read sets its own mux channel and waits, so one call costs two settling delays.
                double PositiveVoltage = ReadDiagADC(53, 3);
                double NegativeVoltage = ReadDiagADC(67, -2);
                if(-1*NegativeVoltage > PositiveVoltage)
                {
                    return NegativeVoltage;
                }
                return PositiveVoltage;
            }
        }
        [AnalogDebugTestpoint("SafeVLO2VoltageVolts")]
        public override double SafeVLO2VoltageVolts
        {
            get
            {
                double PositiveVoltage = ReadDiagADC(54, 3);
                double NegativeVoltage = ReadDiagADC(68, -2);
                if(-1*NegativeVoltage > PositiveVoltage)
                {
                    return NegativeVoltage;
                }
                return PositiveVoltage;
            }
        }
        #endregion

        #region Hardware Management
        public override void Bind(HardwareManager hardwareManager)
        {
            // Rev2 binding runs first, then the two latches this class adds. While either is
            // unbound, the code that uses it skips the hardware access.
            base.Bind(hardwareManager);
            FecHoldReset.Bind(hardwareManager);
            DiagADCChan7Latch.Bind(hardwareManager);
        }

        public override void PreInit()
        {
            // We need to set the FecReset to one before Init() to prevent the
            // yig coil from ramping up.
            if((FecHoldReset != null) && (FecHoldReset.Bound))
            {
                // Skipped when the latch is missing or unbound, so calling this before Bind has no
                // effect.
                FecHoldReset.Set(1);
            }
        }
        /// <summary>
        /// Releases the hold set by PreInit; the latch stays at 1 until this runs.
        /// </summary>
        public void Initialize()
        {
            if((FecHoldReset != null) && (FecHoldReset.Bound))
            {
                FecHoldReset.Set(0);
            }
        }
        #endregion

        public void DiagADCChannel7Read()
        {
            // Reading the 8bitAdc chan 7 clears the EOC flag.
            if((DiagADCChan7Latch != null) && (DiagADCChan7Latch.Bound))
            {
                UInt32 Adc = 0;
                // The value read is discarded.
                DiagADCChan7Latch.Get(ref Adc);
            }
        }


        #region Private Methods
        /// <summary>
        /// Returns 0 without touching the hardware when DiagMuxLatch is missing or unbound.
        /// </summary>
        protected virtual double ReadDiagADC(UInt32 diagMuxSelection, double scalingValue)
        {
            double voltage = 0;
            UInt32 adc_value=0;

            if((DiagMuxLatch != null) && (DiagMuxLatch.Bound))
            {
                DiagMuxLatch.Set(diagMuxSelection);
                // Settling wait after the mux changes, paid on every reading.
                Agilent.Physics.Timing.SystemTimer.Tarry(0.010);
                try
                {
                    // This is the onboard 12bitAdc.  For fY132 and later
                    if((diagMuxSelection >= 56) && (diagMuxSelection <= 71))
                    {
                        if((DiagADCChan7Latch != null) && (DiagADCChan7Latch.Bound))
                        {
                            DiagADCChan7Latch.Get(ref adc_value);
                            // Counts times the inherited count-to-volt factor, then times the
                            // caller's scale. If the channel latch is unbound, the result stays 0.
                            voltage = adc_value * this.m_diagADCCountToVoltScaling;
                            voltage *= scalingValue;
                        }
                    }
                    else // This is the fecmini 8bitAdc.  For fY130
                    {
                        // Lower channels use the base conversion, which also receives the scale.
                        voltage = this.BaseReadDiagADC(diagMuxSelection, scalingValue);
                    }

                }
                catch
                {
                    // Any failure inside the try, whatever its cause, is reported as this single
                    // exception with a fixed message.
                    throw new Exception("SAFecDiagnosticsRev3.ReadDiagADC() - Requested DiagAdc mux selection does not exist");
                }
            }
            return voltage;
        }
        /// <summary>
        /// Raw-count overload: the same mux write, wait and channel split, with no scaling. It
        /// returns 0 when the mux latch is unusable.
        /// </summary>
        protected UInt32 ReadDiagADC(UInt32 diagMuxSelection)
        {
            UInt32 adc_value=0;

            if((DiagMuxLatch != null) && (DiagMuxLatch.Bound))
            {
                DiagMuxLatch.Set(diagMuxSelection);
                Agilent.Physics.Timing.SystemTimer.Tarry(0.010);
                try
                {
                    // This is the onboard 12bitAdc.  For fY132 and later
                    if((diagMuxSelection >= 56) && (diagMuxSelection <= 71))
                    {
                        if((DiagADCChan7Latch != null) && (DiagADCChan7Latch.Bound))
                        {
                            DiagADCChan7Latch.Get(ref adc_value);
                        }
                    }
                    else // This is the fecmini 8bitAdc.  For fY130
                    {
                        // The base raw read handles channels below 56 and above 71.
                        adc_value = this.BaseReadDiagADC(diagMuxSelection);
                    }
                }
                catch
                {
                    throw new Exception("SAFecDiagnosticsRev3.ReadDiagADC() - Requested DiagAdc mux selection does not exist");
                }
            }
            // For channels 56 to 71 with an unbound channel latch, this is still the initial 0.
            return adc_value;
        }
        #endregion
    }


}
