/*
 * Drives the signal route latches of an MMRX input digitizer: gain range, calibrator enable,
 * calibrator low power, calibrator connection, ADC dither and DC coupling. Each property keeps a
 * cached state and writes its latch only when the requested value differs from that cache or
 * m_sync is set, then waits a settling time. Bind binds the latches and subscribes to two cal
 * files whose item changes fill per-gain-range tables of low-power settings for the AC and DC
 * paths. The two setup methods look in those tables to choose the calibrator power for the
 * requested gain and coupling. Init sets m_sync around a default configuration so that every latch
 * is written once.
 */
using System;
using Agilent.Physics.Tracing;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using CalFiles = Agilent.SAPhysics.AlignData.CalFiles;

using System.Diagnostics;

namespace HADS 
{
	public class MMRXInputDigitizerSignalRoute : LogicalMeasHW
	{
        public Latch ml_gainControl = null;
        public Latch ml_calEnable = null;
        public Latch ml_calPowerLow = null;
        public Latch ml_calConnected = null;
        public Latch ml_ditherEnable = null;
        public Latch ml_dcCoupleEnable = null;

        /// <summary>
        /// Sets the size of both low-power tables, which are indexed by (int)gainSetting, so the
        /// cast gain value must lie from 0 to 4.
        /// </summary>
        private const int m_MMRXInput_NUM_GAIN_RANGE = 5;

        /// <summary>
        /// Cached states of the last values written. The getters return these caches and never read
        /// the hardware back.
        /// </summary>
        private MMRXInputDigitizer.GainRangeSetting m_gainControlState;
        private bool m_calibratorEnableState;
        private bool m_calPowerLowState;
        private bool m_calSignalConnectedState;
        private bool m_adcDitherState;
        private bool m_dcCoupleEnableState;

        /// <summary>
        /// Each entry is false until a cal file item change sets it.
        /// </summary>
        private bool [] m_acPathcalPowerLow;
        private bool [] m_dcPathcalPowerLow;

		public MMRXInputDigitizerSignalRoute()
		{
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing MMRXInputDigitizerSignalRoute object");

            m_acPathcalPowerLow = new bool[m_MMRXInput_NUM_GAIN_RANGE];
            m_dcPathcalPowerLow = new bool[m_MMRXInput_NUM_GAIN_RANGE];
        }

        public MMRXInputDigitizer.GainRangeSetting MMRXInputDigitizerGainSetting
        {
            get
            {
                return this.m_gainControlState;
            }
            set
            {
                    // m_sync forces a write even when the value matches the cache. When the latch
                    // is null or unbound, the cache is left unchanged as well, so the getter keeps
                    // returning the previous value.
                    if ((this.m_gainControlState != value) || (m_sync == true))
                    {
                        if ((this.ml_gainControl != null) && (this.ml_gainControl.Bound))
                        {
                            this.m_gainControlState = value;
                            this.ml_gainControl.Set((int)(this.m_gainControlState));

                            // Waits 4 ms after the gain latch is written before returning.
                            SystemTimer.Tarry(4.0e-3);
                    }
                }
            }
        }

        public bool MMRXInputDigitizerCalibratorEnable
        {
            set
            {
                if ((this.m_calibratorEnableState != value) || (m_sync == true))
                {
                    if ((this.ml_calEnable != null) && (this.ml_calEnable.Bound))
                    {
                        this.m_calibratorEnableState = value;
                        if (this.m_calibratorEnableState == true)
                        {
                            this.ml_calEnable.Set(1);
                        }
                        else
                        {
                            this.ml_calEnable.Set(0);
                        }

                        // Enabling or disabling the calibrator waits 0.7 s, which is much longer
                        // than the 4 ms used after every other latch in this class.
                        SystemTimer.Tarry(0.7);
                    }
                }
            }

            get
            {
                return this.m_calibratorEnableState;
            }
        }

        public bool MMRXInputDigitizerCalPowerLow
        {
            set
            {
                // Follows the same write-on-change-or-sync rule as the gain setting, here with a 4
                // ms wait.
                if ((this.m_calPowerLowState != value) || (m_sync == true))
                {
                    if ((this.ml_calPowerLow != null) && (this.ml_calPowerLow.Bound))
                    {
                        this.m_calPowerLowState = value;

                        if (this.m_calPowerLowState == true)
                        {
                            this.ml_calPowerLow.Set(1);
                        }
                        else
                        {
                            this.ml_calPowerLow.Set(0);
                        }

                        SystemTimer.Tarry(4.0e-3);
                    }
                }
            }

            get
            {
                return this.m_calPowerLowState;
            }
        }

        public bool MMRXInputDigitizerCalSignalConnected
        {
            set
            {
                if ((this.m_calSignalConnectedState != value) || (m_sync == true))
                {
                    if ((this.ml_calConnected != null) && (this.ml_calConnected.Bound))
                    {
                        this.m_calSignalConnectedState = value;
                        if (this.m_calSignalConnectedState == true)
                        {
                            this.ml_calConnected.Set(1);
                        }
                        else
                        {
                            this.ml_calConnected.Set(0);
                        }

                        SystemTimer.Tarry(4.0e-3);
                    }
                }
            }

            get
            {
                return this.m_calSignalConnectedState;
            }
        }

        public bool MMRXInputDigitizerAdcDither
        {
            get
            {
                return this.m_adcDitherState;
            }
            set
            {
                if ((this.m_adcDitherState != value) || (m_sync == true))
                {
                    if ((this.ml_ditherEnable != null) && (this.ml_ditherEnable.Bound))
                    {
                        this.m_adcDitherState = value;
                        if (this.m_adcDitherState == true)
                        {
                            this.ml_ditherEnable.Set(1);
                        }
                        else
                        {
                            this.ml_ditherEnable.Set(0);
                        }

                        SystemTimer.Tarry(4.0e-3);
                    }
                }
            }
        }


        public bool MMRXInputDigitizerDCCoupleEnable
        {
            get
            {
                return this.m_dcCoupleEnableState;
            }
            set
            {
                if ((this.m_dcCoupleEnableState != value) || (m_sync == true))
                {
                    if ((this.ml_dcCoupleEnable != null) && (this.ml_dcCoupleEnable.Bound))
                    {
                        this.m_dcCoupleEnableState = value;
                        if (this.m_dcCoupleEnableState == true)
                        {
                            this.ml_dcCoupleEnable.Set(1);
                        }
                        else
                        {
                            this.ml_dcCoupleEnable.Set(0);
                        }

                        SystemTimer.Tarry(4.0e-3);
                    }
                }
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            this.ml_calEnable.Bind(hwMgr);
            this.ml_calPowerLow.Bind(hwMgr);
            this.ml_calConnected.Bind(hwMgr);
            this.ml_gainControl.Bind(hwMgr);
            this.ml_ditherEnable.Bind(hwMgr);
            this.ml_dcCoupleEnable.Bind(hwMgr);

            // If a cal file is absent or is not a BasicCalFile, no handler is attached and its
            // table stays all false, so CheckCalPowerLow returns false for that path.
            CalFiles.BasicCalFile records = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_ACPathExtCalPowerLowSetting") as CalFiles.BasicCalFile;
            if (records != null)
            {
                records.ItemChanged += new CalFiles.BasicCalFile.ItemChangedEventHandler(MMRXInputDigitizerACPathExtCalPowerLowSetting);
            }

            records = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_DCPathExtCalPowerLowSetting") as CalFiles.BasicCalFile;
            if (records != null)
            {
                records.ItemChanged += new CalFiles.BasicCalFile.ItemChangedEventHandler(MMRXInputDigitizerDCPathExtCalPowerLowSetting);
            }
        }


        public override void Init() 
        {
            // The caches start out false or at the default enum value, so m_sync is needed to push
            // every default to the hardware. It is cleared afterward so later sets skip writes
            // that would not change anything.
            this.m_sync = true;

            this.MMRXInputDigitizerCalibratorEnable = true;
            this.MMRXInputDigitizerCalPowerLow = true;
            this.MMRXInputDigitizerCalSignalConnected = false;
            this.MMRXInputDigitizerGainSetting = MMRXInputDigitizer.GainRangeSetting.X1atten15dB;
            this.MMRXInputDigitizerAdcDither = false;
            this.MMRXInputDigitizerDCCoupleEnable = false;

            this.m_sync = false;
        }


        /// <summary>
        /// In calibration mode the calibrator is enabled, its power level is taken from the table
        /// for the requested gain and coupling, and the calibrator signal is connected. In any
        /// other mode all three are switched off. The gain, dither and coupling latches are written
        /// after that, and the method always returns true.
        /// </summary>
        public bool SetupMMRXInputAcqSignalRoute(MMRXInputDigitizer.MMRXInputMode MMRXInput, MMRXInputDigitizer.GainRangeSetting gainSetting, bool adcDither, bool dcCoupleEnable)
        {
            if (MMRXInput == MMRXInputDigitizer.MMRXInputMode.MMRXInput_Calibration)
            {
                MMRXInputDigitizerCalibratorEnable = true;
                // The table lookup uses the requested gain and coupling, not the cached ones,
                // because those latches have not been written yet at this point.
                MMRXInputDigitizerCalPowerLow = this.CheckCalPowerLow(gainSetting, dcCoupleEnable);
                MMRXInputDigitizerCalSignalConnected = true;
            }
            else
            {
                MMRXInputDigitizerCalibratorEnable = false;
                MMRXInputDigitizerCalPowerLow = false;
                MMRXInputDigitizerCalSignalConnected = false;
            }

            MMRXInputDigitizerGainSetting = gainSetting;
            MMRXInputDigitizerAdcDither = adcDither;
            MMRXInputDigitizerDCCoupleEnable = dcCoupleEnable;

            return true;
        }


        /// <summary>
        /// Unlike SetupMMRXInputAcqSignalRoute, this looks up the calibrator low-power setting even
        /// when calibratorEnable is false. It also always returns true.
        /// </summary>
        public bool SetupSignalRoute(bool calSignalConnected, bool calibratorEnable, MMRXInputDigitizer.GainRangeSetting gainSetting, bool adcDither, bool dcCoupleEnable)
        {
            MMRXInputDigitizerCalibratorEnable = calibratorEnable;
            MMRXInputDigitizerCalPowerLow = this.CheckCalPowerLow(gainSetting, dcCoupleEnable);
            MMRXInputDigitizerCalSignalConnected = calSignalConnected;
            MMRXInputDigitizerGainSetting = gainSetting;
            MMRXInputDigitizerAdcDither = adcDither;
            MMRXInputDigitizerDCCoupleEnable = dcCoupleEnable;

            return true;
        }

        /// <summary>
        /// Check if the caibPowerLow should be setting to high or low.
        /// Return true if the calPowerLow should be applied
        /// </summary>
        private bool CheckCalPowerLow(MMRXInputDigitizer.GainRangeSetting gainSetting, bool dcCoupled)
        {
            // DC coupling selects the DC-path table; otherwise the AC-path table is used.
            if (dcCoupled == true)
            {
                return m_dcPathcalPowerLow[(int)gainSetting];
            }
            else
            {
                return m_acPathcalPowerLow[(int)gainSetting];
            }
        }

        void MMRXInputDigitizerACPathExtCalPowerLowSetting(object sender, CalFiles.CalFileChangedEventArgs e)
        {
            // Cal rows are numbered from 1. Index 0 or below is ignored, and row n is stored in
            // slot n-1; for example, index 3 sets the entry for the gain value 2.
            int index = e.Index;

            if (index <= 0)
            {   // invalid index so leave
                return;
            }

            // Any value other than exactly 0.0 or 1.0 is stored as false.
            bool setting = false;

            // as per the VR.01 spec the cal values are stored as an enum where:
            // 0 : Low range limit
            // 1 : High Range Limit
                if (e.Value == 0.0)
                {
                setting = false;
                }
            else if (e.Value == 1.0)
                {
                setting = true;
                }

            // cals are from 1-5 which match the enum
            index--;
            m_acPathcalPowerLow[index] = setting;
        }

        void MMRXInputDigitizerDCPathExtCalPowerLowSetting(object sender, CalFiles.CalFileChangedEventArgs e)
        {
            // Same rules as the AC handler (1-based rows, 0.0 or 1.0 values), but the result goes
            // into the DC-path table used when DC coupling is requested.
            int index = e.Index;

            if (index <= 0)
            {   // invalid index so leave
                return;
            }

            bool setting = false;

            // as per the VR.01 spec the cal values are stored as an enum where:
            // 0 : Low range limit
            // 1 : High Range Limit
            if (e.Value == 0.0)
                {
                setting = false;
                }
            else if (e.Value == 1.0)
                {
                setting = true;
                }

            // cals are from 1-5 which match the enum
            index--;
            m_dcPathcalPowerLow[index] = setting;
        }

	}
}
