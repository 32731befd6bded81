/*
 * Controls a YTF preselector through hardware latches: it turns Hz, milliseconds and MHz/ms values
 * into register counts, writes them, and caches what was written. Bind looks up the thermistor and
 * bypass switch, subscribes handlers to the calibration files, and builds the delay-comp
 * index-to-latch map, then binds latches unless the instance name contains "PredictSettings". Init
 * then writes fixed settling counts, loads the original and aligned delay-comp tables, and pushes
 * the selected one to the latches. After that, the row-change handlers keep cached fields and
 * latches in step with calibration edits. ProgramPreselector runs once per sweep segment and
 * writes band select, scan-up rate, step adjust and ramp values before handing on to the base
 * class.
 */
using System;
using System.Collections.Generic;

using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Members used here but not declared in this class, such as m_sync, ReadLatchValue, the band
    /// 1–4 delay-comp latches and m_CurrentDelayCoefficients, come from Ytf or its bases, because
    /// the class is not partial.
    /// </summary>
    public class mmWaveYtf : Ytf
    {
        /// <summary>
        ///  Name of the cal file holding the YTF delay compensation coefficients.
        /// </summary>
        public string DelayCoefficientTable;

        ////
        //   Bound latches

        /// <summary>
        ///  The YTF BFC enable latch, when written causes the CFB or BFC loop to be enabled/disabled.
        /// </summary>
        public Latch YtfBfcEnableLatch;
        /// <summary>
        ///  When written, will select the time to wait for BFC settling when in accuracy mode.
        /// </summary>
        public Latch YtfBfcSettlingAccuracyModeLatch;
        /// <summary>
        ///  When written, will select the time to wait for BFC settling when in normal mode.
        /// </summary>
        public Latch YtfBfcSettlingNormalModeLatch;
        /// <summary>
        ///  When written, will select the time to wait for BFC settling when in alignment mode.
        /// </summary>
        public Latch YtfBfcSettlingAlignmentModeLatch;
        /// <summary>
        ///  When written, will select how long the YTK should wait at a frequency before sweeping above the max
        ///  frequency when dehysteresis is on.
        /// </summary>
        public Latch YtfMaxFreqDwellTimeLatch;
        /// <summary>
        ///  The sweep rate for the up portion of dehysterisis sweep.
        /// </summary>
        public Latch YtfDehysteresisScanUpSweepRateLatch;
        /// <summary>
        ///  The sweep rate for the return portion of dehysterisis sweep.
        /// </summary>
        public Latch YtfDehysteresisScanDownSweepRateLatch;
        /// <summary>
        ///  The sweep rate for return sweeps when not in dehysteresis mode and performing yig sweeps, OR in
        ///  dehysteresis mode and performing PSA sweeps.
        /// </summary>
        public Latch YtfScanDownSweepRateNormalLatch;
        /// <summary>
        ///  The return sweep rate that goes to all bands for return sweeps when not performing yig sweeps.
        /// </summary>
        public Latch YtfScanDownSweepRateAccuracyLatch;
        /// <summary>
        ///  The return sweep rate that goes to all bands for return sweeps when performing a frequency alignment. 
        /// </summary>
        public Latch YtfScanDownSweepRateAlignmentLatch;
        /// <summary>
        ///  The mini dehysteresis backup frequency.
        /// </summary>
        public Latch YtfMiniDehysteresisBackupFrequency;
        /// <summary>
        ///  The dehysteresis backup frequency threshold.
        /// </summary>
        public Latch YtfDehysteresisBackupFreqThreshold;
        /// <summary>
        ///  The dehysteresis backup max frequency.
        /// </summary>
        public Latch YtfDehysteresisBackupMaxFrequency;
        /// <summary>
        ///  Up Sweep Rate value for accuracy mode.
        /// </summary>
        public Latch YtfScanUpSettlingTimeAccuracy;
        /// <summary>
        ///  Up Sweep Rate value for alignment mode.
        /// </summary>
        public Latch YtfScanUpSettlingTimeAlignment;


        /// <summary>
        /// Null when the hardware manager has no "YtfBypassSwitch" of this type. In that case the
        /// route is held at Presel and PreselectorBypassPresent reports false.
        /// </summary>
        protected mmWavePreselectorBypassSwitch m_YtfBypassSwitch;
        /// <summary>
        /// Holds the last argument given to setBfcEnable, and changes only when the enable latch is
        /// bound.
        /// </summary>
        private bool m_BfcEnable;
        /// <summary>
        /// Set from row 1 of CobaltYtfBfcSettleTimes. BFC is enabled only when this flag and the
        /// request passed to setupBfc are both true.
        /// </summary>
        private bool m_bfcCalFileEnabled;

        /// <summary>
        /// Keyed by delay-comp index 6 to 49 and filled from DelayCoefficientTable. These values
        /// reach the latches only while m_UseAlignedDelayCoefficients is false.
        /// </summary>
        protected Dictionary<Int32, Int32> m_OriginalDelayCoefficients;
        /// <summary>
        /// Set when row 2 of CobaltYtfAlignedDelayComp equals 2. While true, row 0 of
        /// CobaltYtfScanRates updates only the stored default and leaves the normal scan-up latch
        /// alone.
        /// </summary>
        protected bool m_UseAlignedScanRates;

        /// <summary>
        /// The dehysteresis and backup caches below change only after their latch is written, so
        /// they can lag a calibration value that arrived while the latch was unbound.
        /// </summary>
        private int m_dehysteresisPulseShape;
        private double m_dehysteresisMaxFreqInHz;
        private double m_maxFreqDwellTimeInMilliSec;

        /// <summary>
        /// Both dehysteresis rates use the same count scale as ComputeScanRate4Register: the rate
        /// in MHz/ms divided by 2.3981E-7, truncated.
        /// </summary>
        private double m_dehysteresisScanUpSweepRateInMHzPerMilliSec;
        private double m_dehysteresisScanDownSweepRateInMHzPerMilliSec;

        /// <summary>
        /// These six rate caches are in MHz per millisecond, matching the CobaltYtfScanRates rows
        /// that feed them.
        /// </summary>
        private double m_ScanDownRateNormalInMHzPerMilliSec;
        private double m_ScanDownRateAccuracyInMHzPerMilliSec;
        private double m_ScanDownRateAlignmentInMHzPerMilliSec;
        private double m_ScanUpRateNormalInMHzPerMilliSec;
        private double m_ScanUpRateAccuracyInMHzPerMilliSec;
        private double m_ScanUpRateAlignmentInMHzPerMilliSec;

        /// <summary>
        /// These three caches are held in Hz, because the pulse-width handler multiplies the GHz
        /// row values by 1e9 before they arrive here.
        /// </summary>
        private double m_ytfMiniDehysteresisBackupFrequency;
        private double m_dehysteresisBackupFrequencyThreshold;
        private double m_dehysteresisBackupMaxFreq;
        /// <summary>
        /// The ramp adjusts come from rows 0 to 4 of DelayCompRampAdjustConstants.
        /// programRampAdjustRegisters scales them by the segment's sweep rate factor, and only when
        /// the step adjust is positive.
        /// </summary>
        private double m_Ramp2Adjust;
        private double m_Ramp3Adjust;
        private double m_Ramp4Adjust;
        private double m_Ramp5Adjust;
        private double m_Ramp6Adjust;
        /// <summary>
        /// The normal scan-up rate from row 0 of CobaltYtfScanRates. It is restored whenever
        /// aligned scan rates are turned off, and it is the floor for m_AlignedNormalScanUpRate.
        /// </summary>
        protected double m_DefaultNormalScanUpRate;
        /// <summary>
        /// Row 3 of CobaltYtfAlignedDelayComp, raised to at least m_DefaultNormalScanUpRate. It is
        /// applied when row 2 switches to mode 2.
        /// </summary>
        protected double m_AlignedNormalScanUpRate;

        /// <summary>
        /// The thermistor reading captured by UpdateTwoPointCoilTemp, which YtfTempDeltaSinceAlign
        /// subtracts from. It stays 0.0 until the first capture.
        /// </summary>
        private double m_CoilTempAtLastAlign;
        /// <summary>
        /// The enable latch's Lock state saved when alignment locking starts, so that it can be put
        /// back when locking ends.
        /// </summary>
        private bool m_BfcLatchLockStatusBeforeAlign;

        public mmWaveYtf()
        {
            // Need to handle situation when Instance is requested, if SpecAnRuntimeSettings reports not to
            //  use BFC, set flag for constructor so control algorithm can choose not to use it.
            //
            // Initializing here as it is to be overridden by setupBfc in Init()
            m_BfcEnable = false;
            // BFC stays off until row 1 of the BFC settle-times file sets this flag and setupBfc
            // is called with a true request.
            m_bfcCalFileEnabled = false;
            // Thirty milliseconds feeds GetScanUpTimeForESCInSecs and the high-band branch of
            // ComputeScanUpSettlingTime until something else changes it.
            m_highBandScanUpTimeInMilliSecs = 30; // Set default

            // Starts empty. PullDelayCompCalFiles fills keys 6 to 49 during Init, so reading it by
            // index before then throws KeyNotFoundException.
            m_OriginalDelayCoefficients = new Dictionary<Int32, Int32>();
            m_UseAlignedScanRates = false;
        }

        /// <summary>
        /// The setter clamps the request to ±500 MHz, then recomputes the tuning offset count from
        /// the stored offset and slope.
        /// </summary>
        public override double PreselectorAdjustInHz
        {
            get { return m_PreselectorAdjustInHz; }
            set
            {
                if (value > 500e6)
                {
                    value = 500e6;
                }
                if (value < -500e6)
                {
                    value = -500e6;
                }
                // The write is skipped when the value is unchanged, unless m_sync forces a rewrite
                // of the hardware.
                if ((value != m_PreselectorAdjustInHz) || m_sync)
                {
                    // Both tuning latches must be bound. Otherwise the new value is dropped and
                    // the getter keeps returning the previous one.
                    if ((YtfTuningSlopeLatch != null) && (YtfTuningSlopeLatch.Bound) &&
                        (YtfTuningOffsetLatch != null) && (YtfTuningOffsetLatch.Bound))
                    {
                        m_PreselectorAdjustInHz = value;
                        // Offset count = m_TuningOffset + adjust × m_TuningSlope / 4 / 2.7e10,
                        // rounded. For example, offset 200, slope 1000 and an adjust of 100e6 Hz
                        // give 200 + 0.926, which rounds to 201.
                        Int16 PreselAdj = (Int16)System.Math.Round(m_TuningOffset + m_PreselectorAdjustInHz * m_TuningSlope / 4.0 / 2.7e10);
                        YtfTuningOffsetLatch.Set(PreselAdj);
                    }
                }
            }
        }

        public override Preselector.PreselectorRouteSelectEnum PreselectorRoute
        {
            // Reading the route refreshes the cache from the switch: Opened maps to PreselBypass
            // and Closed to Presel. Any other position leaves the cached route as it was.
            get
            {
                if (m_YtfBypassSwitch != null)
                {
                    BasicSwitch.PositionEnum switchPosition = m_YtfBypassSwitch.SwitchPosition;
                    switch (switchPosition)
                    {
                        case BasicSwitch.PositionEnum.Opened:
                            {
                                m_PreselectorRoute = Preselector.PreselectorRouteSelectEnum.PreselBypass;
                                break;
                            }
                        case BasicSwitch.PositionEnum.Closed:
                            {
                                m_PreselectorRoute = Preselector.PreselectorRouteSelectEnum.Presel;
                                break;
                            }
                    }
                }
                return m_PreselectorRoute;
            }
            set
            {
                // Each switch write, in either direction, is counted in the hardware statistics.
                // Without a switch, the route is forced to Presel whatever was requested.
                if (value != m_PreselectorRoute || m_sync)
                {
                    if (m_YtfBypassSwitch != null)
                    {
                        if (value == Preselector.PreselectorRouteSelectEnum.PreselBypass)
                        {
                            m_YtfBypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            m_hardwareStatistics.IncrementPreselectorBypassSwith();
                        }
                        else
                        {
                            m_YtfBypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            m_hardwareStatistics.IncrementPreselectorBypassSwith();
                        }
                        m_PreselectorRoute = value;
                    }
                    else
                    {
                        m_PreselectorRoute = Preselector.PreselectorRouteSelectEnum.Presel;
                    }
                }
            }
        }

        public override Boolean PreselectorBypassPresent
        {
            get
            {
                // Bypass is reported only when the switch exists and its own PreselectorBypass
                // flag is set.
                Boolean bypassPresent = false;

                if (m_YtfBypassSwitch != null)
                {
                    // When this instance is FirmwareProxy, m_YtfBypassSwitch.PreselectorBypass is false since
                    // this is where the hw is defined in LF and LB IQTypes
                    if (m_YtfBypassSwitch.PreselectorBypass)
                    {
                        bypassPresent = true;
                    }
                }

                return bypassPresent;
            }
        }

        public override double YtfTempDeltaSinceAlign
        {
            get
            {
                // Positive when the coil is warmer than at the last UpdateTwoPointCoilTemp call.
                // m_YtfTherm is looked up in Bind, so this must not be read before Bind.
                return m_YtfTherm.TemperatureReading - m_CoilTempAtLastAlign;
            }
        }


        public override Int32 BfcSettlingAccuracyMode
        {
            get
            {
                // With ReadLatchValue set, the hardware register is read back and converted, and
                // the cache is overwritten. Otherwise the last written value is returned.
                if (ReadLatchValue)
                {
                    if (YtfBfcSettlingAccuracyModeLatch != null && YtfBfcSettlingAccuracyModeLatch.Bound)
                    {
                        UInt32 readBackValue = 0;
                        YtfBfcSettlingAccuracyModeLatch.Get(ref readBackValue);
                        // Convert register value to milliseconds
                        m_YtfBfcSettlingAccuracyMode = (Int32)(System.Convert.ToInt32(readBackValue) * 25.6e-6 * 1e3);
                    }
                }
                return m_YtfBfcSettlingAccuracyMode;
            }
            set
            {
                if (value != m_YtfBfcSettlingAccuracyMode || m_sync)
                {
                    if (YtfBfcSettlingAccuracyModeLatch != null && YtfBfcSettlingAccuracyModeLatch.Bound)
                    {
                        // Calculate register value, 25.6 microseconds per LSB
                        UInt32 register = System.Convert.ToUInt32((value * 1e-3) / 25.6e-6);
                        YtfBfcSettlingAccuracyModeLatch.Set(register);
                        m_YtfBfcSettlingAccuracyMode = value;
                    }
                }
            }
        }

        public override Int32 BfcSettlingNormalMode
        {
            get
            {
                // Same read-back path and 25.6 µs-per-count scale as the accuracy-mode property,
                // but on the normal-mode latch.
                if (ReadLatchValue)
                {
                    if (YtfBfcSettlingNormalModeLatch != null && YtfBfcSettlingNormalModeLatch.Bound)
                    {
                        UInt32 readBackValue = 0;
                        YtfBfcSettlingNormalModeLatch.Get(ref readBackValue);
                        // Convert register value to milliseconds
                        m_YtfBfcSettlingNormalMode = (Int32)(System.Convert.ToInt32(readBackValue) * 25.6e-6 * 1e3);
                    }
                }
                return m_YtfBfcSettlingNormalMode;
            }
            set
            {
                // Writes happen only when the value changes or m_sync is set, and the cache moves
                // only if the latch is bound.
                if (value != m_YtfBfcSettlingNormalMode || m_sync)
                {
                    if (YtfBfcSettlingNormalModeLatch != null && YtfBfcSettlingNormalModeLatch.Bound)
                    {
                        // Calculate register value, 25.6 microseconds per LSB
                        UInt32 register = System.Convert.ToUInt32((value * 1e-3) / 25.6e-6);
                        YtfBfcSettlingNormalModeLatch.Set(register);
                        m_YtfBfcSettlingNormalMode = value;
                    }
                }
            }
        }

        public override Int32 BfcSettlingAlignmentMode
        {
            get
            {
                // Same read-back path and 25.6 µs-per-count scale as the accuracy-mode property,
                // but on the alignment-mode latch.
                if (ReadLatchValue)
                {
                    if (YtfBfcSettlingAlignmentModeLatch != null && YtfBfcSettlingAlignmentModeLatch.Bound)
                    {
                        UInt32 readBackValue = 0;
                        YtfBfcSettlingAlignmentModeLatch.Get(ref readBackValue);
                        // Convert register value to milliseconds
                        m_YtfBfcSettlingAlignmentMode = (Int32)(System.Convert.ToInt32(readBackValue) * 25.6e-6 * 1e3);
                    }
                }
                return m_YtfBfcSettlingAlignmentMode;
            }
            set
            {
                // Alignment-mode settle time is fed from row 4 of CobaltYtfBfcSettleTimes through
                // the same change-or-sync guard.
                if (value != m_YtfBfcSettlingAlignmentMode || m_sync)
                {
                    if (YtfBfcSettlingAlignmentModeLatch != null && YtfBfcSettlingAlignmentModeLatch.Bound)
                    {
                        // Calculate register value, 25.6 microseconds per LSB
                        UInt32 register = System.Convert.ToUInt32((value * 1e-3) / 25.6e-6);
                        YtfBfcSettlingAlignmentModeLatch.Set(register);
                        m_YtfBfcSettlingAlignmentMode = value;
                    }
                }
            }
        }

        public override Boolean LockBfcForAlignment
        {
            set
            {
                // Only the first true saves the current lock state. A repeated true does not
                // overwrite the saved state, because m_BfcLockOverrideForAlign is already set. A
                // false puts the saved state back.
                if (value && !m_BfcLockOverrideForAlign)
                {
                    // There is no null check here, so YtfBfcEnableLatch must be assigned before
                    // alignment locking is used.
                    m_BfcLatchLockStatusBeforeAlign = YtfBfcEnableLatch.Lock;
                    YtfBfcEnableLatch.Lock = true;
                }
                else if (!value)
                {
                    YtfBfcEnableLatch.Lock = m_BfcLatchLockStatusBeforeAlign;
                }
                m_BfcLockOverrideForAlign = value;
            }
        }

        protected virtual Int32 DehysteresisPulseShape
        {
            get { return m_dehysteresisPulseShape; }
            set
            {
                // When the latch is unbound, the write is skipped and the cached shape stays at
                // its previous value.
                if ((YtfDehysteresisPulseShapeLatch != null) && (YtfDehysteresisPulseShapeLatch.Bound))
                {
                    YtfDehysteresisPulseShapeLatch.Set(value);
                    m_dehysteresisPulseShape = value;
                }
            }
        }

        protected virtual Double ZeroFrequencyDwellTimeInMilliSec
        {
            // This class ignores the dwell value: the getter returns zero and the setter discards
            // its input, so row 7 of the pulse-width file has no effect unless an override uses
            // it.
            get { return 0.0; }
            set {}
        }

        protected virtual Double DehysteresisMaxFreqInHz
        {
            get { return m_dehysteresisMaxFreqInHz; }
            set
            {
                if ((YtfDehysteresisMaxFreqLatch != null) && (YtfDehysteresisMaxFreqLatch.Bound))
                {
                    // Frequencies use a 2^19-count scale over 54 GHz, truncated. For example, 50e9
                    // × 524288 / 54e9 = 485451.85, which gives 485451.
                    UInt32 number = (UInt32)(value * System.Math.Pow(2, 19) / 54e9);
                    YtfDehysteresisMaxFreqLatch.Set(number);
                    m_dehysteresisMaxFreqInHz = value;
                }
            }
        }

        protected virtual Double MaxFreqDwellTimeInMilliSec
        {
            get { return m_maxFreqDwellTimeInMilliSec; }
            set
            {
                if ((YtfMaxFreqDwellTimeLatch != null) && (YtfMaxFreqDwellTimeLatch.Bound))
                {
                    // One count is 1.6 µs. For example, 2 ms / 1e3 / 1.6e-6 = 1250 counts.
                    UInt32 number = (UInt32)(value / 1e3 / 1.6E-6);
                    YtfMaxFreqDwellTimeLatch.Set(number);
                    m_maxFreqDwellTimeInMilliSec = value;
                }
            }
        }

        protected virtual double DehysteresisScanUpSweepRateInMHzPerMilliSec
        {
            get { return m_dehysteresisScanUpSweepRateInMHzPerMilliSec; }
            set
            {
                if ((YtfDehysteresisScanUpSweepRateLatch != null) && (YtfDehysteresisScanUpSweepRateLatch.Bound))
                {
                    // For example, 1 MHz/ms / 2.3981E-7 is about 4,169,968 counts after
                    // truncation.
                    UInt32 number = (UInt32)(value / 2.3981E-7);
                    YtfDehysteresisScanUpSweepRateLatch.Set(number);
                    m_dehysteresisScanUpSweepRateInMHzPerMilliSec = value;
                }
            }
        }

        protected virtual double DehysteresisScanDownSweepRateInMHzPerMilliSec
        {
            get { return m_dehysteresisScanDownSweepRateInMHzPerMilliSec; }
            set
            {
                if ((YtfDehysteresisScanDownSweepRateLatch != null) && (YtfDehysteresisScanDownSweepRateLatch.Bound))
                {
                    UInt32 number = (UInt32)(value / 2.3981E-7);
                    YtfDehysteresisScanDownSweepRateLatch.Set(number);
                    m_dehysteresisScanDownSweepRateInMHzPerMilliSec = value;
                }
            }
        }

        protected virtual Double MiniDehysteresisBackupFrequency
        {
            get { return m_ytfMiniDehysteresisBackupFrequency; }
            set
            {
                if ((YtfMiniDehysteresisBackupFrequency != null) && (YtfMiniDehysteresisBackupFrequency.Bound))
                {
                    // Uses the same 54 GHz / 2^19 scale as DehysteresisMaxFreqInHz. For example,
                    // 27e9 Hz gives 262144.
                    UInt32 number = (UInt32)((value / 54E9) * System.Math.Pow(2, 19));
                    YtfMiniDehysteresisBackupFrequency.Set(number);
                    m_ytfMiniDehysteresisBackupFrequency = value;
                }
            }
        }
        protected virtual Double DehysteresisBackupFrequencyThreshold
        {
            get { return m_dehysteresisBackupFrequencyThreshold; }
            set
            {
                if ((YtfDehysteresisBackupFreqThreshold != null) && (YtfDehysteresisBackupFreqThreshold.Bound))
                {
                    // The threshold arrives in Hz after the handler scales the GHz row by 1e9, and
                    // is converted the same way as the other backup frequencies.
                    UInt32 number = (UInt32)((value / 54E9) * System.Math.Pow(2, 19));
                    YtfDehysteresisBackupFreqThreshold.Set(number);
                    m_dehysteresisBackupFrequencyThreshold = value;
                }
            }
        }
        protected virtual Double DehysteresisBackupMaxFreq
        {
            get { return m_dehysteresisBackupMaxFreq; }
            set
            {
                if ((YtfDehysteresisBackupMaxFrequency != null) && (YtfDehysteresisBackupMaxFrequency.Bound))
                {
                    // Uses the same truncating 54 GHz / 2^19 conversion. Values above 54 GHz give
                    // counts beyond 19 bits, and no clamp is applied here.
                    UInt32 number = (UInt32)((value / 54E9) * System.Math.Pow(2, 19));
                    YtfDehysteresisBackupMaxFrequency.Set(number);
                    m_dehysteresisBackupMaxFreq = value;
                }
            }
        }

        protected virtual Double ScanUpRateNormal
        {
            get { return m_ScanUpRateNormalInMHzPerMilliSec; }
            set
            {
                // This is the only rate setter with an equality guard. ProgramPreselector assigns
                // it on every segment, and repeated equal rates cause no latch write. Assigning
                // 0.0 before any write also does nothing.
                if (value != m_ScanUpRateNormalInMHzPerMilliSec)
                {
                    UInt32 number = ComputeScanRate4Register(value);
                    if ((YtfScanUpSweepRateNormalLatch != null) && (YtfScanUpSweepRateNormalLatch.Bound))
                    {
                        YtfScanUpSweepRateNormalLatch.Set(number);
                        m_ScanUpRateNormalInMHzPerMilliSec = value;
                    }
                }
            }
        }

        protected virtual Double ScanUpRateAccuracy
        {
            get { return m_ScanUpRateAccuracyInMHzPerMilliSec; }
            set
            {
                // The accuracy scan-up rate is written on every assignment, even when it equals
                // the cached value.
                UInt32 number = ComputeScanRate4Register(value);
                if ((YtfScanUpSweepRateAccuracyLatch != null) && (YtfScanUpSweepRateAccuracyLatch.Bound))
                {
                    YtfScanUpSweepRateAccuracyLatch.Set(number);
                    m_ScanUpRateAccuracyInMHzPerMilliSec = value;
                }
            }
        }

        protected virtual Double ScanUpRateAlignment
        {
            get { return m_ScanUpRateAlignmentInMHzPerMilliSec; }
            set
            {
                // Like the accuracy rate, this is rewritten on each assignment, and only a bound
                // latch updates the cache.
                UInt32 number = ComputeScanRate4Register(value);
                if ((YtfScanUpSweepRateAlignmentLatch != null) && (YtfScanUpSweepRateAlignmentLatch.Bound))
                {
                    YtfScanUpSweepRateAlignmentLatch.Set(number);
                    m_ScanUpRateAlignmentInMHzPerMilliSec = value;
                }
            }
        }

        protected virtual Double ScanDownRateNormal
        {
            get { return m_ScanDownRateNormalInMHzPerMilliSec; }
            set
            {
                // Fed from row 3 of CobaltYtfScanRates. The count scale is shared with the other
                // scan rates through ComputeScanRate4Register.
                UInt32 number = ComputeScanRate4Register(value);
                if ((YtfScanDownSweepRateNormalLatch != null) && (YtfScanDownSweepRateNormalLatch.Bound))
                {
                    YtfScanDownSweepRateNormalLatch.Set(number);
                    m_ScanDownRateNormalInMHzPerMilliSec = value;
                }
            }
        }

        protected virtual Double ScanDownRateAccuracy
        {
            get { return m_ScanDownRateAccuracyInMHzPerMilliSec; }
            set
            {
                // Fed from row 4 of CobaltYtfScanRates, with no change guard.
                UInt32 number = ComputeScanRate4Register(value);
                if ((YtfScanDownSweepRateAccuracyLatch != null) && (YtfScanDownSweepRateAccuracyLatch.Bound))
                {
                    YtfScanDownSweepRateAccuracyLatch.Set(number);
                    m_ScanDownRateAccuracyInMHzPerMilliSec = value;
                }
            }
        }

        protected virtual Double ScanDownRateAlignment
        {
            get { return m_ScanDownRateAlignmentInMHzPerMilliSec; }
            set
            {
                // Fed from row 5 of CobaltYtfScanRates, with no change guard.
                UInt32 number = ComputeScanRate4Register(value);
                if ((YtfScanDownSweepRateAlignmentLatch != null) && (YtfScanDownSweepRateAlignmentLatch.Bound))
                {
                    YtfScanDownSweepRateAlignmentLatch.Set(number);
                    m_ScanDownRateAlignmentInMHzPerMilliSec = value;
                }
            }
        }

        protected virtual Int32 Ramp5Value
        {
            // The index depends on m_BackedUpToStart, which ProgramPreselector sets per segment.
            // For example, band 5 Ramp gives index 24 when backed up and 44 when not.
            get { return m_CurrentDelayCoefficients[FindDelayCompLatchIndex(5, DelayCoefficientType.Ramp, m_BackedUpToStart)]; }
            set { SetDelayCompLatch(value, 5, DelayCoefficientType.Ramp, m_BackedUpToStart); }
        }

        protected virtual Int32 Ramp6Value
        {
            // Band 6 Ramp gives index 28 when backed up and 48 when not. Writes go through
            // SetDelayCompLatch, which clamps the value and skips unchanged ones.
            get { return m_CurrentDelayCoefficients[FindDelayCompLatchIndex(6, DelayCoefficientType.Ramp, m_BackedUpToStart)]; }
            set { SetDelayCompLatch(value, 6, DelayCoefficientType.Ramp, m_BackedUpToStart); }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // The base Bind runs first, so inherited latches and the align-data factory are ready
            // before the lookups below.
            base.Bind(hwMgr);

            // Both lookups use an as-cast, so a missing or differently typed device gives null
            // rather than an exception.
            m_YtfTherm = hwMgr.GetHardware("CobaltYtfThermistor") as Thermometer;
            m_YtfBypassSwitch = hwMgr.GetHardware("YtfBypassSwitch") as mmWavePreselectorBypassSwitch;

            // Each calibration file is subscribed only if the factory returns a BasicCalFile. Rows
            // that fire before the latches are bound update cached fields only, because the
            // setters check Bound.
            BasicCalFile baseCalFile = AlignDataFactory.Instance.GetCalFile("CobaltYtfDehysteresisPulseWidth") as BasicCalFile;
            if (baseCalFile != null)
            {
                baseCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(CobaltYtfDehysteresisPulseWidthRowChanged);
            }

            baseCalFile = AlignDataFactory.Instance.GetCalFile("CobaltYtfTuningCoefficients") as BasicCalFile;
            if (baseCalFile != null)
            {
                baseCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfTuningCoefficientsRowChanged);
            }

            baseCalFile = AlignDataFactory.Instance.GetCalFile("CobaltYtfBandwidthModel") as BasicCalFile;
            if (baseCalFile != null)
            {
                baseCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(CobaltYtfBandwidthModelRowChanged);
            }

            baseCalFile = AlignDataFactory.Instance.GetCalFile("MaximumSweepRateMMWave") as BasicCalFile;
            if (baseCalFile != null)
            {
                baseCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MaximumSweepRateMMWaveRowChanged);
            }

            baseCalFile = AlignDataFactory.Instance.GetCalFile("CobaltYtfBfcSettleTimes") as BasicCalFile;
            if (baseCalFile != null)
            {
                baseCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(mmWaveYtfBfcSettleTimesRowChanged);
            }

            baseCalFile = AlignDataFactory.Instance.GetCalFile("CobaltYtfOffFrequency") as BasicCalFile;
            if (baseCalFile != null)
            {
                baseCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(mmWaveYtfOffFrequencyRowChanged);
            }

            baseCalFile = AlignDataFactory.Instance.GetCalFile("CobaltYtfScanRates") as BasicCalFile;
            if ( baseCalFile != null )
            {
                baseCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(CobaltYtfScanRatesRowChanged);
            }

            baseCalFile = AlignDataFactory.Instance.GetCalFile ("CobaltBiasBoardConfig") as BasicCalFile;
            if ( baseCalFile != null )
            {
                baseCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler (CobaltBiasBoardConfigRowChanged);
            }

            baseCalFile = AlignDataFactory.Instance.GetCalFile("DelayCompStepScanAdjustConstants") as BasicCalFile;
            if (baseCalFile != null)
            {
                baseCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DelayCompStepScanAdjustConstantsRowChanged);
            }

            baseCalFile = AlignDataFactory.Instance.GetCalFile("DelayCompRampAdjustConstants") as BasicCalFile;
            if (baseCalFile != null)
            {
                baseCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DelayCompRampAdjustConstantsRowChanged);
            }

            baseCalFile = AlignDataFactory.Instance.GetCalFile("CobaltAdditionalStepAdjust") as BasicCalFile;
            if (baseCalFile != null)
            {
                baseCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(CobaltAdditionalStepAdjustRowChanged);
            }

            // Set up low latch to hw mapping
            SetupDelayCompLatchMapping();

            // Don't bother doing this if we're only populating hw model with prediction settings
            if (this.Name.IndexOf("PredictSettings") >= 0)
            {
                // Latches stay unbound on this path, so every Bound-guarded setter skips its
                // hardware write.
                return;
            }

            // Get latches
            YtfBfcEnableLatch.Bind(hwMgr);
            YtfBfcSettlingAccuracyModeLatch.Bind(hwMgr);
            YtfBfcSettlingNormalModeLatch.Bind(hwMgr);
            YtfBfcSettlingAlignmentModeLatch.Bind(hwMgr);
            YtfDehysteresisPulseShapeLatch.Bind(hwMgr);
            YtfDehysteresisMaxFreqLatch.Bind(hwMgr);
            YtfMaxFreqDwellTimeLatch.Bind(hwMgr);
            YtfDehysteresisScanUpSweepRateLatch.Bind(hwMgr);
            YtfDehysteresisScanDownSweepRateLatch.Bind(hwMgr);
            YtfScanDownSweepRateNormalLatch.Bind(hwMgr);
            YtfScanDownSweepRateAccuracyLatch.Bind(hwMgr);
            YtfScanDownSweepRateAlignmentLatch.Bind(hwMgr);
            YtfMiniDehysteresisBackupFrequency.Bind(hwMgr);
            YtfDehysteresisBackupFreqThreshold.Bind(hwMgr);
            YtfDehysteresisBackupMaxFrequency.Bind(hwMgr);
            YtfScanUpSettlingTimeAccuracy.Bind(hwMgr);
            YtfScanUpSettlingTimeAlignment.Bind(hwMgr);
            YtfDelayCompBand5StepLatch.Bind(hwMgr);
            YtfDelayCompBand5SlopeLatch.Bind(hwMgr);
            YtfDelayCompBand5RampLatch.Bind(hwMgr);
            YtfDelayCompBand5RampTimeLatch.Bind(hwMgr);
            YtfDelayCompBand6StepLatch.Bind(hwMgr);
            YtfDelayCompBand6SlopeLatch.Bind(hwMgr);
            YtfDelayCompBand6RampLatch.Bind(hwMgr);
            YtfDelayCompBand6RampTimeLatch.Bind(hwMgr);

            // The Scan-variant latches for bands 5 and 6 sit at map indices 42 to 49 and are
            // selected when a segment is not backed up to start.
            YtfDelayCompBand5StepScanLatch.Bind(hwMgr);
            YtfDelayCompBand5SlopeScanLatch.Bind(hwMgr);
            YtfDelayCompBand5RampScanLatch.Bind(hwMgr);
            YtfDelayCompBand5RampTimeScanLatch.Bind(hwMgr);
            YtfDelayCompBand6StepScanLatch.Bind(hwMgr);
            YtfDelayCompBand6SlopeScanLatch.Bind(hwMgr);
            YtfDelayCompBand6RampScanLatch.Bind(hwMgr);
            YtfDelayCompBand6RampTimeScanLatch.Bind(hwMgr);
        }

        public override void Init()
        {
            // The base Init runs first. Temperature compensation then starts on and can be
            // switched off by row 9 of CobaltBiasBoardConfig.
            base.Init();
            TemperatureCompensationEnable = true;

            // Passing false turns BFC off whatever the calibration flag says. If the latch
            // currently holds 1, a settling delay is queued.
            setupBfc(false);

            // Hold over from old code, was made constant for SCP
            uint value = 31250;
            if (YtfScanUpSettlingTimeAccuracy != null && YtfScanUpSettlingTimeAccuracy.Bound)
            {
                YtfScanUpSettlingTimeAccuracy.Set(value);
            }

            // A fixed count is written to the alignment-mode scan-up settling latch regardless of
            // calibration data.
            value = 43750;
            if (YtfScanUpSettlingTimeAlignment != null && YtfScanUpSettlingTimeAlignment.Bound)
            {
                YtfScanUpSettlingTimeAlignment.Set(value);
            }

            // The step-scan adjust starts at zero, and ProgramPreselector overwrites it for each
            // segment.
            if (YtfDelayCompStepScanAdjust != null && YtfDelayCompStepScanAdjust.Bound)
            {
                YtfDelayCompStepScanAdjust.Set(0);
            }

            // The tables must be pulled before the update, because UpdateDelayCompLatches iterates
            // the dictionary chosen from the flags set here.
            PullDelayCompCalFiles();
            // The cache starts at -1, so this first pass writes every bound latch whose table
            // value is not -1.
            UpdateDelayCompLatches();

            // The delay-coefficient file is subscribed here rather than in Bind, so
            // DelayCoefficientTable must be set before Init. The result is not null-checked.
            BasicCalFile ytfDelayCoeffs = AlignDataFactory.Instance.GetCalFile(DelayCoefficientTable) as BasicCalFile;
            ytfDelayCoeffs.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfDelayCoefficientsRowChanged);

            BasicCalFile ytfAlignedDelayCoeffs = AlignDataFactory.Instance.GetCalFile("CobaltYtfAlignedDelayComp") as BasicCalFile;
            ytfAlignedDelayCoeffs.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfAlignedDelayCoefficientsRowChanged);

            BasicCalFile scanRateCalFile = AlignDataFactory.Instance.GetCalFile("CobaltYtfScanRates") as BasicCalFile;
            // Row 0 holds the default normal scan-up rate. NaN leaves whatever the row handler
            // already stored.
            double defaultScanUpRate = scanRateCalFile.GetValue(0);

            if (!Double.IsNaN(defaultScanUpRate))
            {
                m_DefaultNormalScanUpRate = defaultScanUpRate;
            }
        }

        public override Double GetScanUpTimeForESCInSecs(double tgStartFreq, double tgStopFreq)
        {
            double scanUpTime = 0.0;    // How soon will ESC happen on nonsweeps?
            // A zero-span request returns 0. Any sweep returns the high-band scan-up time
            // converted to seconds, for example 30 ms gives 0.03 s.
            if (tgStartFreq != tgStopFreq)
            {
                scanUpTime = m_highBandScanUpTimeInMilliSecs;
            }

            return scanUpTime / 1000.0;    // Convert to seconds
        }

        public override void UpdateTwoPointCoilTemp()
        {
            // Records the baseline that YtfTempDeltaSinceAlign subtracts from.
            m_CoilTempAtLastAlign = m_YtfTherm.TemperatureReading;
        }

        protected override double clampPreselectorSweepRate(Double sweepRate, Boolean accyMode, Boolean gatedMode, Double stopFrequency)
        {
            double clampedSweepRate = sweepRate;
            // Above 49 GHz, when not in accuracy mode, the rate is limited to 300 GHz/s; lower
            // rates are kept.
            if (!(accyMode) && stopFrequency > 49E9)
            {
                // For example, 400e9 Hz/s with a 50e9 stop in normal mode becomes 300e9. A stop of
                // exactly 49e9 keeps the rate.
                clampedSweepRate = Math.Min(sweepRate, 300E9); // not in accy mode so limit to allowed 300GHz/sec
            }
            return clampedSweepRate;
        }

        // bfcRequested currently handled at driver level
        protected override void setupBfc(Boolean bfcRequested)
        {
            // Whatever the caller asks for, BFC stays off while the calibration flag is false.
            if (bfcRequested && m_bfcCalFileEnabled)
            {
                setBfcEnable(true);
            }
            else
            {
                setBfcEnable(false);
            }
        }

        protected override void ProgramPreselector(PreselectorSegment preselectorSegment, Int32 preselectorSegmentCount)
        {
            // Drop in best case adjust
            int delayCompBandNum = preselectorSegment.Band;
            // Backed-up segments set bit 3 of the band select, so band 5 becomes 13. The flag is
            // also kept for the Ramp5Value and Ramp6Value index lookups.
            if (preselectorSegment.BackedUpToStart)	// Backed up to start only for bands 3,4,5 and 6
            {
                delayCompBandNum |= 0x8;
                m_BackedUpToStart = true;
            }
            else
            {
                m_BackedUpToStart = false;
            }

            // The band select is written before the ramp values, and the ramp value index depends
            // on the backed-up flag set just above.
            PreselectorDelayCompBandSelect = delayCompBandNum;
            ScanUpRateNormal = preselectorSegment.ScanUpSweepRateNormal;

            if (EnableDebugOutput)
            {
                System.Text.StringBuilder ss = new System.Text.StringBuilder();
                ss.Append("Additional Step Adjust: ");
                ss.Append(preselectorSegment.AdditionalStepAdjust.ToString());
                ss.Append("\n\n");
            }

            // The step adjust and the segment's additional adjust are summed into one latch write.
            // This write has no Bound check, unlike most latches here.
            YtfDelayCompStepScanAdjust.Set(preselectorSegment.DelayCompStepAdjustScan + preselectorSegment.AdditionalStepAdjust);
            // The ramp registers are written before the base class programs the rest of the
            // segment.
            programRampAdjustRegisters(preselectorSegment.DelayCompStepAdjustScan, preselectorSegment.SweepRateFactor, preselectorSegment.BackedUpToStart);
            base.ProgramPreselector(preselectorSegment, preselectorSegmentCount);
        }

        protected override UInt32 ComputeScanUpSettlingTime(MixFreqBandRouteSelectEnum mixFreqBandRoute, Boolean stepMode)
        {
            double dwell = 0.0;

            // Step mode returns 0. Swept UW bands 1 to 6 use the high-band scan-up time, and any
            // other route uses the default time.
            if (!(stepMode))
            {
                // For mmwave scanupsettlingtime register is not changed for alignment mode.
                if (mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand6 || mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand5 ||
                    mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand4 || mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand3 ||
                    mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand2 || mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand1)
                {
                    dwell = m_highBandScanUpTimeInMilliSecs;
                }
                else
                {
                    dwell = m_defaultScanUpTimeInMilliSecs;
                }
            }

            // One count is 1.6 µs. For example, 30 ms / 1.6E-3 gives 18750.
            return (UInt32)(dwell / 1.6E-3); //Register value.
        }

        protected override void LimitFreq(ref UInt32 freq)
        {
            // Counts are clamped to 19 bits, a maximum of 524287.
            if (freq > (UInt32)((1 << 19) - 1))
            {
                freq = (UInt32)((1 << 19) - 1);
            }
            if (freq < 0)
            {
                freq = 0;
            }
        }

        public override UInt32 ComputeFreqCount4Register(Double freqInHz)
        {
            // This rounds, while the dehysteresis frequency setters truncate. For example, 27e9
            // gives 262144, and 54e9 gives 524288, one above LimitFreq's ceiling.
            return (UInt32)(System.Math.Round(freqInHz / 54e9 * System.Math.Pow(2, 19)));
        }

        protected UInt32 ComputeScanRate4Register(Double scanRateInMHzPerMilliSec)
        {
            // Truncates toward zero, shared by all six normal, accuracy and alignment rate
            // setters.
            return (UInt32)(scanRateInMHzPerMilliSec / 2.3981E-7);
        }

        protected void PullDelayCompCalFiles()
        {
            // Missing rows make the dictionary indexers below throw KeyNotFoundException. The
            // GetCalFile results are not null-checked.
            Dictionary<Int32, Double> ytfDelayComp = (m_AlignDataFactory.GetCalFile(DelayCoefficientTable) as BasicCalFile).GetTable();
            Dictionary<Int32, Double> ytfAlignDelayComp = (m_AlignDataFactory.GetCalFile("CobaltYtfAlignedDelayComp") as BasicCalFile).GetTable();

            if (YtfDelayCompSlowSweepRateLatch != null && YtfDelayCompSlowSweepRateLatch.Bound)
            {
                // Row 4 of the delay table goes straight to the slow-sweep-rate latch.
                YtfDelayCompSlowSweepRateLatch.Set((uint)ytfDelayComp[4]);
            }

            // Aligned row 2 selects the mode: 1 uses aligned coefficients only, and 2 adds aligned
            // scan rates. Any other value reverts to original coefficients and leaves
            // m_UseAlignedScanRates as it was.
            if (ytfAlignDelayComp[2] == 1)
            {
                m_UseAlignedDelayCoefficients = true;
                m_UseAlignedScanRates = false;
            }
            else if (ytfAlignDelayComp[2] == 2)
            {
                m_UseAlignedDelayCoefficients = true;
                m_UseAlignedScanRates = true;
            }
            else
            {
                m_UseAlignedDelayCoefficients = false;
            }

            // Both tables are copied for indices 6 to 49, truncating doubles to Int32, so
            // switching modes later needs no file reload.
            for (Int32 i = 6; i < 50; i++)
            {
                m_OriginalDelayCoefficients[i] = (Int32)ytfDelayComp[i];
                m_AlignedDelayCoefficients[i] = (Int32)ytfAlignDelayComp[i];
            }
        }

        protected override void SetDelayCompLatch(Int32 value, Int32 band, DelayCoefficientType type, Boolean backedUpToStart)
        {
            Int32 latchIndex = FindDelayCompLatchIndex(band, type, backedUpToStart);
            Int32 max = (1 << 15) - 1;
            // The limit depends on index mod 4: residue 1 (the RampTime slots, such as 9 and 13)
            // allows 14 bits, 16383, and the other residues allow 8 bits, 255. Every residue is
            // covered, so the 15-bit starting value is never used.
            switch (latchIndex % 4)
            {
                case 0:
                case 2:
                case 3:
                    {
                        max = (1 << 8) - 1;
                        break;
                    }
                case 1:
                    {
                        max = (1 << 14) - 1;
                        break;
                    }
            }
            // Only the upper bound is enforced. For example, a ramp of 300 at index 24 becomes
            // 255, and negative values pass through.
            value = (value > max) ? max : value;
            Latch delayCompLatch = m_DelayCoeffIndexLatchMapping[latchIndex];
            // The write is skipped when the cache already holds the value, which also keeps the
            // cache equal to the hardware after a write.
            if ((delayCompLatch != null) && (delayCompLatch.Bound) && (m_CurrentDelayCoefficients[latchIndex] != value))
            {
                m_CurrentDelayCoefficients[latchIndex] = value;
                delayCompLatch.Set(value);
                // Band 1 indices 6 to 9 are mirrored to 50 to 53, the band 1 Scan latches, which
                // FindDelayCompLatchIndex never returns directly.
                if ((latchIndex >= 6) && (latchIndex < 10))
                {
                    latchIndex += 44;
                    delayCompLatch = m_DelayCoeffIndexLatchMapping[latchIndex];
                    if ((delayCompLatch != null) && (delayCompLatch.Bound))
                    {
                        delayCompLatch.Set(value);
                    }
                }
            }
        }

        protected override Int32 FindDelayCompLatchIndex(Int32 band, DelayCoefficientType type, Boolean backedUpToStart)
        {
            // The index is 6 plus the type offset (Slope 1, Ramp 2, RampTime 3, anything else 0).
            // Bands above 1 add 4, then 20 more when not backed up, then 4 per band above 2.
            Int32 latchIndex = 6;
            switch (type)
            {
                case DelayCoefficientType.Slope:
                    {
                        latchIndex += 1;
                        break;
                    }
                case DelayCoefficientType.Ramp:
                    {
                        latchIndex += 2;
                        break;
                    }
                case DelayCoefficientType.RampTime:
                    {
                        latchIndex += 3;
                        break;
                    }
            }
            if (band > 1)
            {
                latchIndex += 4;
                if (!backedUpToStart)
                {
                    latchIndex += 20;
                }
                // For example, band 3 Ramp backed up gives 6 + 2 + 4 + 4 = 16, Band3Ramp. Not
                // backed up, it gives 36, Band3RampScan. Band 1 ignores backedUpToStart and stays
                // in 6 to 9.
                latchIndex += (band - 2) * 4;
            }
            return latchIndex;
        }

        protected void UpdateDelayCompLatches()
        {
            Dictionary<Int32, Int32> newDelayCompValues;
            // The same flag decides the table in programRampAdjustRegisters, so both paths write
            // from one source.
            if (m_UseAlignedDelayCoefficients)
            {
                newDelayCompValues = m_AlignedDelayCoefficients;
            }
            else
            {
                newDelayCompValues = m_OriginalDelayCoefficients;
            }
            Latch delayCompLatch;
            // After PullDelayCompCalFiles the keys are 6 to 49, all present in the map and the
            // cache.
            foreach (Int32 latchIndex in newDelayCompValues.Keys)
            {
                delayCompLatch = m_DelayCoeffIndexLatchMapping[latchIndex];
                // A latch is written only when the new table differs from what is cached, and the
                // cache then takes the written value, so later compares see what the latch holds.
                if ((m_CurrentDelayCoefficients[latchIndex] != newDelayCompValues[latchIndex]) && (delayCompLatch != null) && (delayCompLatch.Bound))
                {
                    m_CurrentDelayCoefficients[latchIndex] = newDelayCompValues[latchIndex];
                    delayCompLatch.Set(newDelayCompValues[latchIndex]);
                    // The mirror rule matches SetDelayCompLatch: band 1 values are copied to
                    // indices 50 to 53.
                    if ((latchIndex >= 6) && (latchIndex < 10))
                    {
                        Int32 shadowIndex = latchIndex + 44;
                        delayCompLatch = m_DelayCoeffIndexLatchMapping[shadowIndex];
                        if ((delayCompLatch != null) && (delayCompLatch.Bound))
                        {
                            delayCompLatch.Set(newDelayCompValues[latchIndex]);
                        }
                    }
                }
            }
        }

        protected override Int32 DetermineAdditionalStepAdjust(PreselectorSegment preselectorSegment)
        {
            // Math.Round rounds half to even. For example, 10 × 1.25 = 12.5 gives 12.
            return (Int32)System.Math.Round(RetrieveAdditionalStepAdjust(preselectorSegment.Band) * preselectorSegment.SweepRateFactor);
        }

        // Create map between index and latches, initialize currentDelayCoefficients map using hashtables
        private void SetupDelayCompLatchMapping()
        {
            // Indices 6 to 29 hold bands 1 to 6 in groups of four (Step, Slope, Ramp, RampTime).
            // Indices 30 to 49 hold the Scan variants of bands 2 to 6, and 50 to 53 hold band 1
            // Scan.
            m_DelayCoeffIndexLatchMapping = new Dictionary<int, Latch>(44);
            m_DelayCoeffIndexLatchMapping[6] = YtfDelayCompBand1StepLatch;
            m_DelayCoeffIndexLatchMapping[7] = YtfDelayCompBand1SlopeLatch;
            m_DelayCoeffIndexLatchMapping[8] = YtfDelayCompBand1RampLatch;
            m_DelayCoeffIndexLatchMapping[9] = YtfDelayCompBand1RampTimeLatch;
            m_DelayCoeffIndexLatchMapping[10] = YtfDelayCompBand2StepLatch;
            m_DelayCoeffIndexLatchMapping[11] = YtfDelayCompBand2SlopeLatch;
            m_DelayCoeffIndexLatchMapping[12] = YtfDelayCompBand2RampLatch;
            m_DelayCoeffIndexLatchMapping[13] = YtfDelayCompBand2RampTimeLatch;
            m_DelayCoeffIndexLatchMapping[14] = YtfDelayCompBand3StepLatch;
            m_DelayCoeffIndexLatchMapping[15] = YtfDelayCompBand3SlopeLatch;
            m_DelayCoeffIndexLatchMapping[16] = YtfDelayCompBand3RampLatch;
            m_DelayCoeffIndexLatchMapping[17] = YtfDelayCompBand3RampTimeLatch;
            m_DelayCoeffIndexLatchMapping[18] = YtfDelayCompBand4StepLatch;
            m_DelayCoeffIndexLatchMapping[19] = YtfDelayCompBand4SlopeLatch;
            m_DelayCoeffIndexLatchMapping[20] = YtfDelayCompBand4RampLatch;
            m_DelayCoeffIndexLatchMapping[21] = YtfDelayCompBand4RampTimeLatch;
            m_DelayCoeffIndexLatchMapping[22] = YtfDelayCompBand5StepLatch;
            m_DelayCoeffIndexLatchMapping[23] = YtfDelayCompBand5SlopeLatch;
            m_DelayCoeffIndexLatchMapping[24] = YtfDelayCompBand5RampLatch;
            m_DelayCoeffIndexLatchMapping[25] = YtfDelayCompBand5RampTimeLatch;
            m_DelayCoeffIndexLatchMapping[26] = YtfDelayCompBand6StepLatch;
            m_DelayCoeffIndexLatchMapping[27] = YtfDelayCompBand6SlopeLatch;
            m_DelayCoeffIndexLatchMapping[28] = YtfDelayCompBand6RampLatch;
            m_DelayCoeffIndexLatchMapping[29] = YtfDelayCompBand6RampTimeLatch;

            m_DelayCoeffIndexLatchMapping[30] = YtfDelayCompBand2StepScanLatch;
            m_DelayCoeffIndexLatchMapping[31] = YtfDelayCompBand2SlopeScanLatch;
            m_DelayCoeffIndexLatchMapping[32] = YtfDelayCompBand2RampScanLatch;
            m_DelayCoeffIndexLatchMapping[33] = YtfDelayCompBand2RampTimeScanLatch;
            m_DelayCoeffIndexLatchMapping[34] = YtfDelayCompBand3StepScanLatch;
            m_DelayCoeffIndexLatchMapping[35] = YtfDelayCompBand3SlopeScanLatch;
            m_DelayCoeffIndexLatchMapping[36] = YtfDelayCompBand3RampScanLatch;
            m_DelayCoeffIndexLatchMapping[37] = YtfDelayCompBand3RampTimeScanLatch;
            m_DelayCoeffIndexLatchMapping[38] = YtfDelayCompBand4StepScanLatch;
            m_DelayCoeffIndexLatchMapping[39] = YtfDelayCompBand4SlopeScanLatch;
            m_DelayCoeffIndexLatchMapping[40] = YtfDelayCompBand4RampScanLatch;
            m_DelayCoeffIndexLatchMapping[41] = YtfDelayCompBand4RampTimeScanLatch;
            m_DelayCoeffIndexLatchMapping[42] = YtfDelayCompBand5StepScanLatch;
            m_DelayCoeffIndexLatchMapping[43] = YtfDelayCompBand5SlopeScanLatch;
            m_DelayCoeffIndexLatchMapping[44] = YtfDelayCompBand5RampScanLatch;
            m_DelayCoeffIndexLatchMapping[45] = YtfDelayCompBand5RampTimeScanLatch;
            m_DelayCoeffIndexLatchMapping[46] = YtfDelayCompBand6StepScanLatch;
            m_DelayCoeffIndexLatchMapping[47] = YtfDelayCompBand6SlopeScanLatch;
            m_DelayCoeffIndexLatchMapping[48] = YtfDelayCompBand6RampScanLatch;
            m_DelayCoeffIndexLatchMapping[49] = YtfDelayCompBand6RampTimeScanLatch;

            m_DelayCoeffIndexLatchMapping[50] = YtfDelayCompBand1StepScanLatch;
            m_DelayCoeffIndexLatchMapping[51] = YtfDelayCompBand1SlopeScanLatch;
            m_DelayCoeffIndexLatchMapping[52] = YtfDelayCompBand1RampScanLatch;
            m_DelayCoeffIndexLatchMapping[53] = YtfDelayCompBand1RampTimeScanLatch;

            // The cache covers only 6 to 49. The -1 start makes the first compare differ for any
            // coefficient that is not -1, so Init writes them all.
            m_CurrentDelayCoefficients = new Dictionary<Int32, Int32>(44);
            for (Int32 i = 6; i < 50; i++)
            {
                m_CurrentDelayCoefficients[i] = -1;
            }
        }

        private void setBfcEnable(Boolean arg)
        {
            if (YtfBfcEnableLatch != null && YtfBfcEnableLatch.Bound)
            {
                Int32 latchSetting = 0;
                Boolean shouldQueueSettling = false;
                // Enabling writes 1 without a settling delay. Disabling queues
                // BfcDisableSettlingMSec only if the latch held 1 before, so repeated disables do
                // not stack delays.
                if (arg == true)
                {
                    latchSetting = 1;
                }
                else if (YtfBfcEnableLatch.Value == 1)
                {
                    shouldQueueSettling = true;
                }

                YtfBfcEnableLatch.Set(latchSetting);
                m_BfcEnable = arg;
                if (shouldQueueSettling == true)
                {
                    HadsHardwareSettling.Instance.QueueSettlingTimemSec(BfcDisableSettlingMSec);
                }
            }
        }

        private void programRampAdjustRegisters(Int32 stepAdjust, Double sweepRateFactor, Boolean backedUp)
        {
            // Index 12 is the Band2Ramp slot, and 32 is Band2RampScan. Adding 4 steps through
            // bands 3 to 6, so backed-up segments use 12, 16, 20, 24 and 28, and others use 32
            // through 48.
            Int32 ramp2Band = 12;
            if (!backedUp)
            {
                ramp2Band = 32;
            }

            Dictionary<Int32, Int32> delayCompTable = m_OriginalDelayCoefficients;
            if (m_UseAlignedDelayCoefficients)
            {
                delayCompTable = m_AlignedDelayCoefficients;
            }

            // For a positive step, each ramp is the table value plus its adjust times the sweep
            // factor plus the step, truncated. For example, 100 + 4 × 1.5 + 3 = 109.
            if (stepAdjust > 0)
            {
                Ramp2Value = (Int32)(delayCompTable[ramp2Band] + (m_Ramp2Adjust * sweepRateFactor) + stepAdjust);
                Ramp3Value = (Int32)(delayCompTable[ramp2Band + 4] + (m_Ramp3Adjust * sweepRateFactor) + stepAdjust);
                Ramp4Value = (Int32)(delayCompTable[ramp2Band + 8] + (m_Ramp4Adjust * sweepRateFactor) + stepAdjust);
                // Ramp 5 and 6 writes go through SetDelayCompLatch, which updates the cache. A
                // later UpdateDelayCompLatches therefore sees a difference and puts back the table
                // value.
                Ramp5Value = (Int32)(delayCompTable[ramp2Band + 12] + (m_Ramp5Adjust * sweepRateFactor) + stepAdjust);
                Ramp6Value = (Int32)(delayCompTable[ramp2Band + 16] + (m_Ramp6Adjust * sweepRateFactor) + stepAdjust);
            }
            else
            {
                // Without a positive step, the unadjusted table values are written, which undoes
                // earlier adjustments.
                Ramp2Value = delayCompTable[ramp2Band];
                Ramp3Value = delayCompTable[ramp2Band + 4];
                Ramp4Value = delayCompTable[ramp2Band + 8];
                Ramp5Value = delayCompTable[ramp2Band + 12];
                Ramp6Value = delayCompTable[ramp2Band + 16];
            }
        }

        #region "YTF specific cal file change handling."
        private void CobaltYtfDehysteresisPulseWidthRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Row 0 is skipped. Rows feeding property setters write latches, while rows feeding
            // plain fields only update values used elsewhere. Rows above 14 are ignored.
            Int32 whichRow = e.Index;

            // Skip the test set name
            if (whichRow <= 0)
            {
                return;
            }

            Double val = e.Value;

            switch (whichRow)
            {
                // pulse width
                case 1:
                    m_dehysteresisPulseWidthInMilliSecs = val;
                    break;
                // minimum starting frequency for sweeps
                case 2:
                    // MHz rows are scaled to Hz here, and the sweep-rate row is scaled from GHz/s
                    // to Hz/s.
                    m_dehysteresisPulseMinSpanInHz = val * 1e6;
                    break;
                // sweep rate for dehysteresis
                case 3:
                    m_sweepRateInHzPerSecDehysterisisThreshold = val * 1e9;
                    break;
                // frequency in MHz that the mini dehysteresis pulse sweeps away to
                case 4:
                    m_backupPresweepFrequencyInHzDehysterisisThreshold = val * 1e6;
                    break;
                // small frequency retrace extension
                case 5:
                    m_retraceFrequencyDeltaInHzDehysterisisThreshold = val * 1e6;
                    break;
                // pulse shape
                case 6:
                    DehysteresisPulseShape = (Int32)val;
                    break;
                // dehysteresis dwell time in milliSec's
                case 7:
                    ZeroFrequencyDwellTimeInMilliSec = val;
                    break;
                //dehysteresis off Frequency for dehysteresis In Hz
                case 8:
                    DehysteresisMaxFreqInHz = val * 1000000.0;
                    break;
                // max frequency dwell time in mille Secs
                case 9:
                    MaxFreqDwellTimeInMilliSec = val;
                    break;
                // dehysteresis on sweep rate for dehysteresis
                case 10:
                    DehysteresisScanUpSweepRateInMHzPerMilliSec = val;
                    break;
                // dehysteresis off sweep rate for dehysteresis
                case 11:
                    DehysteresisScanDownSweepRateInMHzPerMilliSec = val;
                    break;
                // mini dehysteresis backup frequency in Hz
                case 12:
                    // Rows 12 to 14 are in GHz and are scaled to Hz before the 54 GHz / 2^19
                    // conversion.
                    MiniDehysteresisBackupFrequency = val * 1e9;
                    break;
                // dehysteresis backup frequency threshold in Hz
                case 13:
                    DehysteresisBackupFrequencyThreshold = val * 1e9;
                    break;
                // dehysteresis backup max frequency in Hz
                case 14:
                    DehysteresisBackupMaxFreq = val * 1e9;
                    break;
            }
        }

        private void CobaltYtfScanRatesRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Row 0 is a real value here, not skipped. Rows 1 to 5 write rate latches directly,
            // and row 6 is only cached.
            Int32 whichRow = e.Index;
            Double val = e.Value;
            switch (whichRow)
            {
                case 0:
                    // only use this value if we're not using an aligned scan rate
                    if (!m_UseAlignedScanRates)
                    {
                        ScanUpRateNormal = val;
                        m_scanUpRateNormal = val;
                    }
                    // The default is stored even while aligned scan rates are active, so turning
                    // them off later restores the latest calibration value.
                    m_DefaultNormalScanUpRate = val;
                    break;
                case 1:
                    ScanUpRateAccuracy = val;
                    break;
                case 2:
                    ScanUpRateAlignment = val;
                    break;
                case 3:
                    ScanDownRateNormal = val;
                    break;
                case 4:
                    ScanDownRateAccuracy = val;
                    break;
                case 5:
                    ScanDownRateAlignment = val;
                    break;
                case 6:
                    m_scanUpRateNormalClampedRate = val;
                    break;
            }
        }

        private void YtfDelayCoefficientsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Row 4 goes to the slow-sweep-rate latch only when that latch is bound, and otherwise
            // falls through every branch and is ignored. Row 5 sets band select.
            Int32 whichRow = e.Index;
            // Skip the test set name
            if (whichRow <= 0)
            {
                return;
            }

            Int32 val = (Int32)e.Value;

            if ((whichRow == 4) && (YtfDelayCompSlowSweepRateLatch != null) && (YtfDelayCompSlowSweepRateLatch.Bound))
            {
                YtfDelayCompSlowSweepRateLatch.Set((UInt32)val);
                return;
            }
            else if (whichRow == 5)
            {
                PreselectorDelayCompBandSelect = val;
                return;
            }
            else if ((whichRow > 5) && (whichRow < 50))
            {
                // The original table is always updated, but the latch is written only while
                // original coefficients are selected.
                m_OriginalDelayCoefficients[whichRow] = val;
                if (!m_UseAlignedDelayCoefficients)
                {
                    Latch delayCompLatch = m_DelayCoeffIndexLatchMapping[whichRow];
                    if ((m_CurrentDelayCoefficients[whichRow] != val) && (delayCompLatch != null) && (delayCompLatch.Bound))
                    {
                        m_CurrentDelayCoefficients[whichRow] = val;
                        delayCompLatch.Set(val);
                        // Band 1 rows also feed their Scan mirror at row plus 44.
                        if ((whichRow >= 6) && (whichRow < 10))
                        {
                            whichRow += 44;
                            delayCompLatch = m_DelayCoeffIndexLatchMapping[whichRow];
                            if ((delayCompLatch != null) && (delayCompLatch.Bound))
                            {
                                delayCompLatch.Set(val);
                            }
                        }
                    }
                }
            }
        }

        private void YtfAlignedDelayCoefficientsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            Int32 whichRow = e.Index;
            // The value is truncated to Int32 before any row check, so a fractional scan rate on
            // row 3 loses its fraction. For example, 52.7 becomes 52.
            Int32 val = (Int32)e.Value;
            // Skip the test set name
            if (whichRow <= 0)
            {
                return;
            }

            if (whichRow == 2)
            {
                // The latches are rewritten only when the aligned flag actually flips. The scan-up
                // rate is reassigned in every branch.
                Boolean useAlignedPreviously = m_UseAlignedDelayCoefficients;
                if (val == 0) //no aligned delay comp
                {
                    m_UseAlignedDelayCoefficients = false;
                    ScanUpRateNormal = m_DefaultNormalScanUpRate;
                    m_scanUpRateNormal = m_DefaultNormalScanUpRate;
                }
                else
                {
                    m_UseAlignedDelayCoefficients = true;
                    if (val == 2) //aligned delay comp with aligned scanup rate
                    {
                        m_UseAlignedScanRates = true;
                        ScanUpRateNormal = m_AlignedNormalScanUpRate;
                        m_scanUpRateNormal = m_AlignedNormalScanUpRate;
                    }
                    else //only apply align data delay comp
                    {
                        m_UseAlignedScanRates = false;
                        ScanUpRateNormal = m_DefaultNormalScanUpRate;
                        m_scanUpRateNormal = m_DefaultNormalScanUpRate;
                    }
                }
                if (useAlignedPreviously != m_UseAlignedDelayCoefficients)
                {
                    UpdateDelayCompLatches();
                }
            }
            else if (whichRow == 3)
            {
                // For example, a default of 50 and a row of 40 store 50. That stored rate is what
                // a later switch to mode 2 applies. If aligned rates are already active, the row
                // value goes to the latch at once.
                m_AlignedNormalScanUpRate = Math.Max(m_DefaultNormalScanUpRate, (Double)val);
                if (m_UseAlignedScanRates)
                {
                    ScanUpRateNormal = (Double)val;
                    m_scanUpRateNormal = (Double)val;
                }
            }
            else if ((whichRow > 5) && (whichRow < 50))
            {
                // The aligned table is always updated, but the latch is written only while aligned
                // coefficients are selected.
                m_AlignedDelayCoefficients[whichRow] = val;
                if (m_UseAlignedDelayCoefficients)
                {
                    Latch delayCompLatch = m_DelayCoeffIndexLatchMapping[whichRow];
                    if ((m_CurrentDelayCoefficients[whichRow] != val) && (delayCompLatch != null) && (delayCompLatch.Bound))
                    {
                        m_CurrentDelayCoefficients[whichRow] = val;
                        delayCompLatch.Set(val);
                        // Rows 6 to 9 are the band 1 coefficients, and are mirrored to 50 to 53.
                        if (whichRow < 10)	// Also write the shadow version of band 1 delay coeffs
                        {
                            whichRow += 44;
                            delayCompLatch = m_DelayCoeffIndexLatchMapping[whichRow];
                            if ((delayCompLatch != null) && (delayCompLatch.Bound))
                            {
                                delayCompLatch.Set(val);
                            }
                        }
                    }
                }
            }
        }

        private void YtfTuningCoefficientsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            Int32 whichRow = e.Index;
            Double val = e.Value;

            // Row 0 is not skipped here. Rows 0 to 3 set characterization and tuning properties,
            // and every later row is an offset-table entry.
            switch (whichRow)
            {
                // Calibration temperature
                case 0:
                    TemperatureOfCharacterization = val;
                    break;

                // Calibration date/time
                case 1:
                    DateTimeOfCharacterization = val;
                    break;

                // Slope value
                case 2:
                    TuningSlope = (Int32)val;
                    break;

                case 3:
                    // Offset value
                    TuningOffset = (Int16)val;
                    break;

                default:
                    // Anything else is a location in the offset table
                    whichRow -= 4;
                    SetArrTuningOffsetLookupTableData((UInt32)whichRow, (Int32)val);
                    break;
            }
        }

        private void CobaltYtfBandwidthModelRowChanged(object sender, CalFileChangedEventArgs e)
        {
            Int32 whichRow = e.Index;

            // Skip the test set name
            if (whichRow <= 0)
            {
                return;
            }

            Double val = e.Value;
            // Only rows 1 to 3 are used. Later rows are ignored.
            switch (whichRow)
            {
                // 0th order coefficient
                case 1:
                    m_zeroOrderCoeff = val;
                    break;

                // 1st order coefficient
                case 2:
                    m_firstOrderCoeff = val;
                    break;

                // 2nd order coefficient
                case 3:
                    m_secondOrderCoeff = val;
                    break;
            }
        }

        private void MaximumSweepRateMMWaveRowChanged(object sender, CalFileChangedEventArgs e)
        {
            Int32 whichRow = e.Index;

            // Skip the test set name
            if (whichRow <= 0)
            {
                return;
            }

            Int32 key = 0;
            // Rows 1 to 32 form four groups of eight, each with its own pair of flags. For
            // example, row 11 gives index 2 with flags true and false. Rows above 32 leave the key
            // at 0.
            switch (whichRow)
            {
                // Band 1
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                    {
                        key = AssembleMaximumSweepRatesHashKey(whichRow - 1, false, false); break;
                    }

                // Band 2
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                    {
                        key = AssembleMaximumSweepRatesHashKey(whichRow - 9, true, false); break;
                    }

                // Band 3
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                case 23:
                case 24:
                    {
                        key = AssembleMaximumSweepRatesHashKey(whichRow - 17, false, true); break;
                    }

                // Band 4
                case 25:
                case 26:
                case 27:
                case 28:
                case 29:
                case 30:
                case 31:
                case 32:
                    {
                        key = AssembleMaximumSweepRatesHashKey(whichRow - 25, true, true); break;
                    }
            }

            Double val = e.Value;
            // The calibration value is in GHz/s and is stored in Hz/s.
            val *= 1E9;
            m_SavedMaxSweepRates[key] = val;
        }

        private void mmWaveYtfBfcSettleTimesRowChanged(object sender, CalFileChangedEventArgs e)
        {
            Int32 whichRow = e.Index;
            if (whichRow < 1)
            {
                return;
            }
            Double val = e.Value;
            switch (whichRow)
            {
                // bfc enabled flag
                case 1:
                    // Any nonzero value counts as true. The flag takes effect on the next setupBfc
                    // call, not immediately.
                    m_bfcCalFileEnabled = Convert.ToBoolean(val);
                    break;
                // normal mode settle time
                case 2:
                    // Convert.ToInt32 rounds half to even, so 2.5 ms becomes 2 before the 25.6 µs
                    // conversion.
                    BfcSettlingNormalMode = Convert.ToInt32(val);
                    break;
                // accuracy mode settle time
                case 3:
                    BfcSettlingAccuracyMode = Convert.ToInt32(val);
                    break;
                // align mode settle time
                case 4:
                    BfcSettlingAlignmentMode = Convert.ToInt32(val);
                    break;
            }
        }

        private void mmWaveYtfOffFrequencyRowChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index == 1)
            {
                // Only row 1 is used. It is cached without any latch write.
                m_ytfOffFrequency = e.Value;
            }
        }

        private void CobaltBiasBoardConfigRowChanged ( object sender, CalFileChangedEventArgs e )
        {
            if ( e.Index == 9 )
            {
                // The cast truncates, so only values from 1.0 up to just under 2.0 enable
                // compensation, and all other values disable it.
                if ( (System.Int32)e.Value == 1 )
                {
                    TemperatureCompensationEnable = true;
                }
                else
                {
                    TemperatureCompensationEnable = false;
                }
            }
        }
        #endregion

        #region "Cal file handlers"
        // Specific Calfile RowChange handlers for Delay Comp tables
        private void DelayCompStepScanAdjustConstantsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            Int32 whichRow = e.Index;
            Double val = e.Value;
            Int32 stepBand = 0;
            Int32 stepValue = 0;
            UInt32 hashKey = 0;

            switch (whichRow)
            {
                case 0:
                    {
                        // Row 0 sets the maximum start delta, then still reaches the hash step
                        // with band 0 and step 0, as any row above 13 does.
                        m_MaxStartDelta = val;
                        break;
                    }
                case 1:
                    {
                        // Rows 1 to 13 map to band and step pairs, with step values counting down
                        // from the band number. For example, row 8 gives band 4, step 2.
                        stepBand = 1;
                        stepValue = 1;
                        break;
                    }
                case 2:
                    {
                        stepBand = 2;
                        stepValue = 2;
                        break;
                    }
                case 3:
                    {
                        stepBand = 2;
                        stepValue = 1;
                        break;
                    }
                case 4:
                    {
                        stepBand = 3;
                        stepValue = 3;
                        break;
                    }
                case 5:
                    {
                        stepBand = 3;
                        stepValue = 2;
                        break;
                    }
                case 6:
                    {
                        stepBand = 4;
                        stepValue = 4;
                        break;
                    }
                case 7:
                    {
                        stepBand = 4;
                        stepValue = 3;
                        break;
                    }
                case 8:
                    {
                        stepBand = 4;
                        stepValue = 2;
                        break;
                    }
                case 9:
                    {
                        stepBand = 5;
                        stepValue = 5;
                        break;
                    }
                case 10:
                    {
                        stepBand = 5;
                        stepValue = 4;
                        break;
                    }
                case 11:
                    {
                        stepBand = 6;
                        stepValue = 6;
                        break;
                    }
                case 12:
                    {
                        stepBand = 6;
                        stepValue = 5;
                        break;
                    }
                case 13:
                    {
                        stepBand = 6;
                        stepValue = 4;
                        break;
                    }
                default:
                    {
                        stepBand = 0;
                        stepValue = 0;
                        break;
                    }
            }

            // The key combines the band and step chosen above.
            hashKey = ConstructHashKey(stepBand, stepValue);

            if (!m_stepFactors.ContainsKey(hashKey.ToString()))
            {
                m_stepFactors[hashKey] = val;
            }
        }

        private void DelayCompRampAdjustConstantsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            Int32 whichRow = e.Index;
            Double val = e.Value;

            switch (whichRow)
            {
                case 0:
                    {
                        // The five rows hold the ramp 2 to ramp 6 adjusts, in that order. Rows
                        // above 4 are ignored.
                        m_Ramp2Adjust = val;
                        break;
                    }
                case 1:
                    {
                        m_Ramp3Adjust = val;
                        break;
                    }
                case 2:
                    {
                        m_Ramp4Adjust = val;
                        break;
                    }
                case 3:
                    {
                        m_Ramp5Adjust = val;
                        break;
                    }
                case 4:
                    {
                        m_Ramp6Adjust = val;
                        break;
                    }
            }
        }

        private void CobaltAdditionalStepAdjustRowChanged(object sender, CalFileChangedEventArgs e)
        {
            Int32 whichRow = e.Index;
            Int32 val = (Int32)e.Value;

            // Rows 0 to 26 are stored after truncation to Int32. Higher rows are ignored.
            if (whichRow < 27)
            {
                m_AdditionalStepAdjust[whichRow] = val;
            }
        }
        #endregion
    }
}
