/*
 * Drives the AIF140 IF input and calibration routing through latches, switches, muxes, an
 * attenuator and a gain DAC. Each setting is cached, so the hardware is written only when a value
 * changes. Bind must run first: it binds the five public latches, looks up the other hardware by
 * name and subscribes to the gain-DAC calibration file. Init then selects the user input route,
 * turns the ECal output off, enables the 2400 MHz reference output, initializes clock distribution
 * and zeroes the dither mux. SetupIFSignalPath opens the AIF140 IF path switch and applies the DAC
 * value last taken from the calibration file, unless the gain lock is set.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class Aif140SignalRoute : AifSignalRoute
    {
        /// <summary>
        /// These public latches must be assigned before Bind runs, because Bind calls Bind on each
        /// one without a null check.
        /// </summary>
        public Latch Aif140ClampLatch;
        public Latch Aif140InputLatch;
        public Latch Aif140CalAttenLatch;
        public Latch Aif140CalSourceLatch;
        public Latch Aif140Cal300MHzEnableLatch;

        /// <summary>
        /// Each of these is found by name in Bind through an "as" cast, so it is null if the
        /// hardware is missing or has a different type.
        /// </summary>
        private BasicSwitch m_Aif140ECal50MHzSwitch;
        private BasicSwitch m_Aif140ECalIFCombSwitch;
        private BasicSwitch m_Aif140IfPathSwitch;
        private BasicMux m_Aif140DitherMux;
        private BasicMux m_Dif40IfPathMux;
        private Gain m_Aif140VarAtten;
        private Dac8Bit m_Aif140VarGain;

        private CalSignalGenerator m_CalSignalGenerator;
        private Aif140ClockDistribution m_ClockDistribution;
        private GenovaFrequencyReferencePerf m_FrequencyReference;

        /// <summary>
        /// These three fields cache the last routes and mode that were applied. The route setters
        /// compare against them, so the hardware is written only when a value changes.
        /// </summary>
        private WBAIFInputEnum m_Aif140InputRoute;
        private WBAIFECalOutputEnum m_Aif140ECalOutputRoute;
        private ADCDitherMode m_Aif140DitherMode;
        private double m_IFGainAdjust;
        private double m_Aif140RouteSettlingTimeInMilliSecs;
        /// <summary>
        /// This is the gain-DAC value taken from index 1 of the calibration file. It waits here
        /// until SetupIFSignalPath writes it through AifVarGainDacValue.
        /// </summary>
        private int m_AifVarGainDacValue;
        private bool m_Aif140CalAttenState;
        /// <summary>
        /// While this is true, the attenuator and gain-DAC setters ignore writes. That includes the
        /// write made by SetupIFSignalPath.
        /// </summary>
        private bool m_AifGainLock;
        /// <summary>
        /// Nothing in this class changes this field after the constructor, so IFGainOffset always
        /// returns 0 here.
        /// </summary>
        private int m_IFGainOffset;

        public Aif140SignalRoute() :
            base()
        {
            // The settling time defaults to 3 ms. This class only stores it for callers and never
            // waits on it.
            m_Aif140RouteSettlingTimeInMilliSecs = 3.0;
			m_Aif140CalAttenState = false;
            m_AifGainLock = false;
            m_IFGainAdjust = 0;
            m_IFGainOffset = 0;
            m_Aif140DitherMode = ADCDitherMode.Off;
        }

        public override double AifVarAttenInDB
        {
            get
            {
                return m_Aif140VarAtten.CurrentValueInDB;
            }
            set
            {
                // The write is skipped when the gain lock is set or the value already matches the
                // attenuator, so repeated setups do not touch the hardware.
                if (!m_AifGainLock && value != m_Aif140VarAtten.CurrentValueInDB)
                {
                    m_Aif140VarAtten.CurrentValueInDB = value;
                }
            }
        }

        public override double IFGainAdjust
        {
            get
            {
                return m_IFGainAdjust;
            }
        }

        public override int IFGainOffset
        {
            get
            {
                return m_IFGainOffset;
            }
        }

        public WBAIFInputEnum AifInputRoute
        {
            get
            {
                return m_Aif140InputRoute;
            }
            set
            {
                // Nothing is written when the route is unchanged. A value that matches none of the
                // three cases writes no latches but is still recorded as the current route.
                if (value != m_Aif140InputRoute)
                {
                    switch (value)
                    {
                        // The user input route clears all four input latches and turns the
                        // calibration step generator off.
                        case WBAIFInputEnum.UserInput:
                            Aif140ClampLatch.Set(0);
                            Aif140InputLatch.Set(0);
                            Aif140CalSourceLatch.Set(0);
                            Aif140Cal300MHzEnableLatch.Set(0);
                            m_CalSignalGenerator.EnableStepGeneratorOutput(false);
                            value = WBAIFInputEnum.UserInput;
                            break;
                        // The 300 MHz CW route sets the clamp, input and 300 MHz enable latches.
                        // The cal source latch stays at 0 and the step generator stays off.
                        case WBAIFInputEnum.IF300MHzCW:
                            Aif140ClampLatch.Set(1);
                            Aif140InputLatch.Set(1);
                            Aif140CalSourceLatch.Set(0);
                            Aif140Cal300MHzEnableLatch.Set(1);
                            m_CalSignalGenerator.EnableStepGeneratorOutput(false);
                            break;
                        // The IF comb route sets the clamp, input and cal source latches, clears
                        // the 300 MHz enable latch and turns the step generator on.
                        case WBAIFInputEnum.IFCalComb:
            				Aif140ClampLatch.Set(1);
                            Aif140InputLatch.Set(1);
                            Aif140CalSourceLatch.Set(1);
                            Aif140Cal300MHzEnableLatch.Set(0);
                            m_CalSignalGenerator.EnableStepGeneratorOutput(true);
                            break;
                        default:
                            break;
                    }
                    m_Aif140InputRoute = value;
                }
            }
        }

        public WBAIFECalOutputEnum AifECalOutputRoute
        {
            get
            {
                return m_Aif140ECalOutputRoute;
            }
            set
            {
                // Only the two ECal switches are used here. ECalOff opens both, pass-through
                // closes only the 50 MHz switch, and IF step cal closes only the comb switch.
                if (value != m_Aif140ECalOutputRoute)
                {
                    switch (value)
                    {
                        case WBAIFECalOutputEnum.ECalOff:
                            m_Aif140ECal50MHzSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            m_Aif140ECalIFCombSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            value = WBAIFECalOutputEnum.ECalOff;
                            break;
                        case WBAIFECalOutputEnum.ECalPassThrough:
                            m_Aif140ECal50MHzSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            m_Aif140ECalIFCombSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            break;
                        case WBAIFECalOutputEnum.ECalIFStepCal:
                            m_Aif140ECal50MHzSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            m_Aif140ECalIFCombSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            break;
                        default:
                            break;
                    }
                    m_Aif140ECalOutputRoute = value;
                }
            }
        }

        public int AifVarGainDacValue
        {
            get
            {
                return m_Aif140VarGain.CurrentDacValue;
            }
            set
            {
                // This has the same lock and no-change guard as the attenuator. For example, with
                // the lock clear and the DAC at 100, setting 100 does nothing, while setting 120
                // writes the DAC.
                if (!m_AifGainLock && value != m_Aif140VarGain.CurrentDacValue)
                {
                    m_Aif140VarGain.CurrentDacValue = value;
                }
            }
        }

        public bool AifCalAttenState
        {
            get
            {
                return m_Aif140CalAttenState;
            }
            set
            {
                if (value != m_Aif140CalAttenState)
                {
                    // The bool maps directly to the latch: true writes 1 and false writes 0.
                    if (value)
                    {
                        Aif140CalAttenLatch.Set(1);
                    }
                    else
                    {
                        Aif140CalAttenLatch.Set(0);
                    }
                    m_Aif140CalAttenState = value;
                }
            }
        }

        public double AifRouteSettlingTimeInMilliSecs
        {
            get
            {
                return m_Aif140RouteSettlingTimeInMilliSecs;
            }
            set
            {
                if (m_Aif140RouteSettlingTimeInMilliSecs != value)
                {
                    m_Aif140RouteSettlingTimeInMilliSecs = value;
                }
            }
        }

        public bool AifGainLock
        {
            get
            {
                return m_AifGainLock;
            }
            set
            {
                // The lock is stored without touching the hardware. It takes effect on the next
                // attenuator or gain-DAC write.
                m_AifGainLock = value;
            }
        }

        public ADCDitherMode AifDitherMode
        {
            get
            {
                return m_Aif140DitherMode;
            }
            set
            {
            }
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            Aif140ClampLatch.Bind(hardwareManager);
            Aif140InputLatch.Bind(hardwareManager);
            Aif140CalAttenLatch.Bind(hardwareManager);
            Aif140CalSourceLatch.Bind(hardwareManager);
            Aif140Cal300MHzEnableLatch.Bind(hardwareManager);

            // GetHardware is looked up by name and cast with "as", so a missing part leaves its
            // field null. Unlike the IF path switch, these fields are used later without null
            // checks.
            m_Aif140ECal50MHzSwitch = hardwareManager.GetHardware("Aif140ECal50MHzSwitch") as BasicSwitch;
            m_Aif140ECalIFCombSwitch = hardwareManager.GetHardware("Aif140ECalIFCombSwitch") as BasicSwitch;
            m_Aif140IfPathSwitch = hardwareManager.GetHardware("Aif140IFPathSwitch") as BasicSwitch;
            m_Aif140DitherMux = hardwareManager.GetHardware("Aif140DitherMux") as BasicMux;
            m_Dif40IfPathMux = hardwareManager.GetHardware("Dif40IfPathMux") as BasicMux;
            m_ClockDistribution = hardwareManager.GetHardware("Aif140ClockDistribution") as Aif140ClockDistribution;
            m_CalSignalGenerator = hardwareManager.GetHardware("Aif140CalSignalGenerator") as CalSignalGenerator;

            m_Aif140VarAtten = hardwareManager.GetHardware("WideBandAifVarAttenuator") as Gain;
            m_Aif140VarGain = hardwareManager.GetHardware("Aif140VarGain") as Dac8Bit;

            m_FrequencyReference = hardwareManager.GetHardware("FrequencyReference") as GenovaFrequencyReferencePerf;

            // If the calibration file exists, each change to one of its items calls
            // WBAIFVarGainAdjustDACRowChanged. That handler updates the cached DAC value, which
            // SetupIFSignalPath applies later.
            BasicCalFile WBAIFVarGainAdjustDACCalFile = m_AlignDataFactory.GetCalFile("WBAIFVarGainAdjustDAC") as BasicCalFile;
            if (WBAIFVarGainAdjustDACCalFile != null)
            {
                WBAIFVarGainAdjustDACCalFile.ItemChanged += 
                    new BasicCalFile.ItemChangedEventHandler(WBAIFVarGainAdjustDACRowChanged);
            }
		}

        public override void Init()
        {
            // Both routes are assigned through their setters, which write hardware only when the
            // value differs from the cached field.
            AifInputRoute = WBAIFInputEnum.UserInput;
            AifECalOutputRoute = WBAIFECalOutputEnum.ECalOff;
            m_FrequencyReference.Ref2400MHzOutput = true;
            m_ClockDistribution.Initialize();
            m_Aif140DitherMux.CurrentMuxValue = 0;
        }

        public override void SetupIFSignalPath(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig)
        {
            // The DIF40 IF path mux is set to position 1 when it is present.
            if (m_Dif40IfPathMux != null)
            {
                m_Dif40IfPathMux.CurrentMuxValue = 1;
            }
            //turn off the Aif140Path  		
            if(m_Aif140IfPathSwitch!=null)
            {
                // This opens the same switch that Aif1GHzSignalRoute.SetupIFSignalPath closes, so
                // the most recent setup decides which of the two paths is connected.
                m_Aif140IfPathSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
            }
            else
            {
                insertError(ReportEnumType.LogicError, "Aif140SignalRoute.SetupIFSignalPath() - AIF140 IF " + 
                    "switch hardware is unavailable");
            }
			// The IF gain is taken from the configuration, so IFGainAdjust reports the value of
			// the last setup.
			m_IFGainAdjust = aifConfig.IFGain;
            // Writing through the property keeps the gain-lock and no-change guards. If the lock
            // is set, the calibrated DAC value is not applied.
            AifVarGainDacValue = m_AifVarGainDacValue;
        }

        private void WBAIFVarGainAdjustDACRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Only the item at index 1 is used, and the cast truncates it. For example, 127.9
            // becomes 127 and -3.7 becomes -3.
            if (e.Index == 1)
            {
                double CalCJ;
                CalCJ = e.Value;
                m_AifVarGainDacValue = (int)CalCJ;
            }
        }
    }
}
