/*
 * Drives the baseband I/Q input front end through hardware latches, muxes and threshold DACs. It
 * keeps a cached copy of the route, the per-input configuration and impedance, and the calibrator
 * output, so unchanged settings are not rewritten. Bind must run first: it binds the fourteen
 * public latches and looks up the muxes, DACs and receiver API by name. Init then writes every
 * setting with m_sync set, which bypasses the change checks. SetupInputSignalRoute parks the muxes
 * and terminations, then sets input, differential, impedance and LED state in that order, and the
 * LED step reads the fields the earlier steps cached.
 */
using System;
using System.Threading;

using Agilent.SAPhysics;
using Agilent.SAPhysics.BBIQ;
using Agilent.Physics.Logging;
using Agilent.CommonBaseband.HWControl;
using System.Diagnostics;

namespace HADS
{
    public class BBIQSignalRoute : LogicalMeasHW, IBBIQSignalRoute 
    {
        /// <summary>
        /// The fourteen public latches are assigned from outside before Bind. Bind calls Bind on
        /// each without a null check, while every later use checks for null and for Bound, so an
        /// unbound latch just skips its step.
        /// </summary>
        public Latch PositiveTerminationControlLatch;
        public Latch NegativeTerminationControlLatch;
        public Latch IQPositive50PathControlLatch;
        public Latch IQNegative50PathControlLatch;
        public Latch IPositiveInputControlLatch;
        public Latch QPositiveInputControlLatch;
        public Latch NegativeInputControlLatch;
        public Latch IAttenuatorControlLatch;
        public Latch IAttenuatorBypassControlLatch;

        /// <summary>
        /// These are the indicator latches. All five, including CalOnLedLatch, must be bound for
        /// SetLedLatches to write any of them, and CalOnLedLatch alone also gates the calibrator
        /// setter's hardware writes.
        /// </summary>
        public Latch IOnLedLatch;
        public Latch QOnLedLatch;
        public Latch IBarOnLedLatch;
        public Latch QBarOnLedLatch;
        public Latch CalOnLedLatch;
        
        /// <summary>
        /// Looked up by name in Bind; when it is null, CalibratorOut only records the new value
        /// without touching hardware.
        /// </summary>
        protected ReceiverApiWrapper m_ReceiverApi;
        /// <summary>
        /// The cached route is written only by SetInputLatches, after its latches are set.
        /// SetupInputSignalRoute then reads it to drive the LEDs, so if the input latches are
        /// unbound the LEDs show the previous route.
        /// </summary>
        protected BBIQSignalRouteEnums.BBIQInputRouteEnum m_InputMode;
        /// <summary>
        /// These two arrays are returned directly by the InputConfiguration and InputImpedance
        /// getters, so callers see later updates and can also change the cache; Init passes them
        /// back in as arguments.
        /// </summary>
        protected InputConfigEnum[] m_InputConfiguration;
        protected InputImpedanceEnum[] m_InputImpedance;
        protected CalOutputEnum m_CalibratorOut;
        /// <summary>
        /// Set to 2 in the constructor; every per-input loop and every argument length check uses
        /// it.
        /// </summary>
        protected int m_NumberOfInputs;
        /// <summary>
        /// Found by name in Bind with an as cast, so a missing or mistyped entry leaves null, and
        /// the mux parking step runs only when all four of these are present.
        /// </summary>
        private BasicSwitch m_BBIQMuxIEnable;
        private BasicSwitch m_BBIQMuxQEnable;
        private BasicMux m_BBIQMuxI;
        private BasicMux m_BBIQMuxQ;
        /// <summary>
        /// The threshold DACs are written only in Init, each one skipped when null.
        /// </summary>
        private Dac16Bit m_BBIQVoltageThresholdPosDac;
        private Dac16Bit m_BBIQVoltageThresholdNegDac;
        /// <summary>
        /// The shared negative-input state starts as Single while the constructor fills the
        /// per-input array with Double, so the first SetDifferentialLatch sees a difference even
        /// without m_sync.
        /// </summary>
        private InputConfigEnum m_inputConfigurationState = InputConfigEnum.Single;
        /// <summary>
        /// Milliseconds the CalibratorOut setter sleeps after applying a change; zero unless set,
        /// and Thread.Sleep throws for negative values other than -1.
        /// </summary>
        private int m_CalibratorSettlingInMilliSecs;

        /// <summary>
        /// Builds both per-input arrays with m_NumberOfInputs entries and defaults each input to
        /// Double at 50 ohms; Init later pushes these defaults to hardware.
        /// </summary>
        public BBIQSignalRoute() : base()
        {
            m_NumberOfInputs = 2;
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing BBIQSignalRoute object");
            m_InputConfiguration = (InputConfigEnum[])Array.CreateInstance(typeof(InputConfigEnum), m_NumberOfInputs);
            m_InputImpedance = (InputImpedanceEnum[])Array.CreateInstance(typeof(InputImpedanceEnum), m_NumberOfInputs);
            for (int i = 0; i < m_NumberOfInputs; i++)
            {
                m_InputConfiguration[i] = InputConfigEnum.Double;
                m_InputImpedance[i] = InputImpedanceEnum.Input50pt0Ohms;
            }           
            PhysicsTrace.Trace(TraceEventType.Information, "Exit constructing BBIQSignalRoute object");
        }

        /// <summary>
        /// InputMode
        /// </summary>
        public BBIQSignalRouteEnums.BBIQInputRouteEnum InputMode
        {
            get
            {
                return this.m_InputMode;
            }
        }

        /// <summary>
        /// InputConfiguration
        /// </summary>
        public InputConfigEnum[] InputConfiguration
        {
            get
            {
                return this.m_InputConfiguration;
            }
        }

        /// <summary>
        /// InputImpedance
        /// </summary>
        public InputImpedanceEnum[] InputImpedance
        {
            get
            {
                return this.m_InputImpedance;
            }
        }

        public int NumberOfInputs
        {
            get
            {
                return this.m_NumberOfInputs;
            }
        }

        /// <summary>
        /// Two ports per input, so 4 with the constructor's two inputs.
        /// </summary>
        public int NumberOfInputPorts
        {
            get
            {
                return (2 * this.m_NumberOfInputs);
            }
        }

        /// <summary>
        /// CalibratorOut
        /// </summary>
        public CalOutputEnum CalibratorOut
        {
            get
            {
                return this.m_CalibratorOut;
            }

            set
            {
                // A write is skipped when the value matches the cache, unless m_sync is set as
                // during Init, which forces the hardware to be programmed anyway.
                if ((value != this.m_CalibratorOut) || this.m_sync)
                {
                    // Hardware is touched only when the receiver API and the calibration LED latch
                    // are both available. Otherwise the new value is still cached, so a later set
                    // of the same value with m_sync clear will not reprogram it.
                    if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null && CalOnLedLatch != null && CalOnLedLatch.Bound == true)
                    {
                        // Each mode sets a calibration output period and the calibration LED.
                        // Disabled and HighDC both use a zero period and differ only in the LED. A
                        // value not listed sets neither, but the apply and the settling wait below
                        // still run.
                        switch (value)
                        {
                            case CalOutputEnum.Disabled:
                                (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).CalOutPeriod = 0x0;
                                CalOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQCalOutEnableLedValueEnum.Off);
                                break;
                            case CalOutputEnum.PeriodicDC:
                                (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).CalOutPeriod = 50000;
                                CalOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQCalOutEnableLedValueEnum.Enabled);
                                break;
                            case CalOutputEnum.Sine10MHz:
                                (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).CalOutPeriod = 901;
                                CalOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQCalOutEnableLedValueEnum.Enabled);
                                break;
                            case CalOutputEnum.Square10MHz:
                                (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).CalOutPeriod = 200;
                                CalOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQCalOutEnableLedValueEnum.Enabled);
                                break;
                            case CalOutputEnum.HighDC:
                                (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).CalOutPeriod = 0x0;
                                CalOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQCalOutEnableLedValueEnum.Enabled);
                                break;
                        }
                        // Apply pushes the new period to the receiver before the wait, and the
                        // sleep then blocks the calling thread for the full configured time on
                        // every hardware change.
                        m_ReceiverApi.ReceiverApi.Apply(true);

                        Thread.Sleep(m_CalibratorSettlingInMilliSecs);
                    }
                    // The value is cached after the hardware steps, so an exception from Apply
                    // leaves the old value cached.
                    m_CalibratorOut = value;
                }
            }
        }

        /// <summary>
        /// CalibratorSettlingInMilliSecs
        /// </summary>
        public int CalibratorSettlingInMilliSecs
        {
            get
            {
                return m_CalibratorSettlingInMilliSecs;
            }
            set
            {
                m_CalibratorSettlingInMilliSecs = value;
            }
        }

        /// <summary>
        /// The named lookups use as casts, so an entry of the wrong type yields null rather than an
        /// exception, and the methods below test each reference before using it.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            PositiveTerminationControlLatch.Bind(hwMgr);
            NegativeTerminationControlLatch.Bind(hwMgr);
            IQPositive50PathControlLatch.Bind(hwMgr);
            IQNegative50PathControlLatch.Bind(hwMgr);
            IPositiveInputControlLatch.Bind(hwMgr);
            QPositiveInputControlLatch.Bind(hwMgr);
            NegativeInputControlLatch.Bind(hwMgr);
            IAttenuatorControlLatch.Bind(hwMgr);
            IAttenuatorBypassControlLatch.Bind(hwMgr);
            IOnLedLatch.Bind(hwMgr);
            QOnLedLatch.Bind(hwMgr);
            IBarOnLedLatch.Bind(hwMgr);
            QBarOnLedLatch.Bind(hwMgr);
            CalOnLedLatch.Bind(hwMgr);

            m_BBIQMuxIEnable = hwMgr.GetHardware("BBIQMuxIEnable") as BasicSwitch;
            m_BBIQMuxQEnable = hwMgr.GetHardware("BBIQMuxQEnable") as BasicSwitch;

            m_BBIQMuxI = hwMgr.GetHardware("BBIQMuxI") as BasicMux;
            m_BBIQMuxQ = hwMgr.GetHardware("BBIQMuxQ") as BasicMux;

            m_BBIQVoltageThresholdPosDac =
                hwMgr.GetHardware("BBIQVoltageThresholdPosDac") as Dac16Bit;

            m_BBIQVoltageThresholdNegDac =
                hwMgr.GetHardware("BBIQVoltageThresholdNegDac") as Dac16Bit;

            m_ReceiverApi =
                hwMgr.GetHardware("BBIQReceiverApiWrapper") as ReceiverApiWrapper;
        }
        
        /// <summary>
        /// Runs with m_sync true, so every cached-state check below is bypassed and all hardware is
        /// rewritten. m_sync is cleared only at the end, so an exception part way through leaves it
        /// set and later calls keep forcing writes.
        /// </summary>
        public override void Init()
        {
            this.m_sync = true;

            if (m_BBIQVoltageThresholdPosDac != null)
            {
                // The threshold values are written once here and nowhere else in this class.
                m_BBIQVoltageThresholdPosDac.CurrentDacValue = 0x6F80;
            }

            if (m_BBIQVoltageThresholdNegDac != null)
            {
                m_BBIQVoltageThresholdNegDac.CurrentDacValue = 0x5480;
            }

            // Both 50-ohm path latches are set to 1 directly here, since SetImpedanceLatches only
            // updates the cached impedance array.
            if (IQPositive50PathControlLatch != null && IQPositive50PathControlLatch.Bound)
                IQPositive50PathControlLatch.Set(1);
            if (IQNegative50PathControlLatch != null && IQNegative50PathControlLatch.Bound)
                IQNegative50PathControlLatch.Set(1);

            // Routes both inputs using the cached arrays, which hold the constructor defaults on
            // the first call. Because the caches themselves are passed, SetImpedanceLatches copies
            // each entry onto itself.
            SetupInputSignalRoute(BBIQSignalRouteEnums.BBIQInputRouteEnum.BothInputs, 
                m_InputConfiguration, m_InputImpedance);
            
            // Because m_sync is still true, this reaches the setter's hardware path even if the
            // cache already holds Disabled.
            this.CalibratorOut = CalOutputEnum.Disabled;

            this.m_sync = false;
        }

        /// <summary>
        /// Setup Input Signal Route
        /// </summary>
        /// <param name="inputMode">input(s) enabled</param>
        /// <param name="inputConfiguration">input single or differential</param>
        /// <param name="inputImpedance">input 50 ohm or 1 Meg impedance</param>
        /// <returns>true if successfully setup settings</returns>
        /// <returns>false if in valid argument</returns>
        public bool SetupInputSignalRoute(InputModeEnum[] inputMode, InputConfigEnum[] inputConfiguration, InputImpedanceEnum[] inputImpedance)
        {
            // This builds a two-bit value that is cast to BBIQInputRouteEnum. OnlyInput1 ORs 2 and
            // OnlyInput2 ORs 1, so one of each gives 3. Any NoInput entry forces the NoInputs
            // value and stops the scan.
            int inputModeBitMap = 0;
            //valiate inputMode and build input constant
            if ((inputMode != null) && (inputMode.Length >= this.m_NumberOfInputs))
            {
                // Only the first m_NumberOfInputs entries are scanned. A null or shorter array
                // skips the scan, and the bitmap stays zero and is cast as is. Duplicate entries
                // do no harm: two OnlyInput1 entries still give 2.
                for (int i = 0; i < this.m_NumberOfInputs; i++)
                {
                    if (inputMode[i] == InputModeEnum.NoInput)
                    {
                        inputModeBitMap = (int)HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.NoInputs;
                        break;
                    }
                    else if (inputMode[i] == InputModeEnum.OnlyInput1)
                    {
                        inputModeBitMap |= 2;
                    }
                    else if (inputMode[i] == InputModeEnum.OnlyInput2)
                    {
                        inputModeBitMap |= 1;
                    }
                }
            }

            // Build the enum
            HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum inputRoute = 
                (HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum)inputModeBitMap;

            // The virtual overload does the hardware work, so in a derived class this call reaches
            // the override.
            return this.SetupInputSignalRoute(inputRoute, inputConfiguration, inputImpedance);
        }

        /// <summary>
        /// Setup Input Signal Route
        /// </summary>
        /// <param name="inputRoute">set up input route</param>
        /// <param name="inputConfiguration">input single or differential</param>
        /// <param name="inputImpedance">input 50 ohm or 1 Meg impedance</param>
        /// <returns>true if successfully setup settings</returns>
        /// <returns>false if in valid argument</returns>
        public virtual bool SetupInputSignalRoute(HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum inputRoute,
            InputConfigEnum[] inputConfiguration, InputImpedanceEnum[] inputImpedance)
        {
            //  First set the MUX to disconnected state
            //  This changes the states of the muxes from autoseach to disconnected
            //  The logic is backwards for the setup of the muxes for connect and disconnect
            //  Connect = Autosearch = Closed
            //  Disconnect = Disconnect = Open
            if (m_BBIQMuxIEnable != null && m_BBIQMuxQEnable != null &&
                m_BBIQMuxI != null && m_BBIQMuxQ != null)
            {
                // The muxes are parked only when all four mux parts were found in Bind; if any is
                // missing, none of them is touched.
                m_BBIQMuxIEnable.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                m_BBIQMuxI.CurrentMuxValue = 3;
                m_BBIQMuxQEnable.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                m_BBIQMuxQ.CurrentMuxValue = 3;
            }            

            // Both terminations are cleared together, followed by a 1 ms pause before the input
            // latches change. The pause is skipped when either latch is unbound.
            if (PositiveTerminationControlLatch != null && PositiveTerminationControlLatch.Bound == true
                && NegativeTerminationControlLatch != null && NegativeTerminationControlLatch.Bound == true)
            {
                PositiveTerminationControlLatch.Set(0);
                NegativeTerminationControlLatch.Set(0);
                Thread.Sleep(1);
           }

            // Set Input
            SetInputLatches(inputRoute);

            // Set Differential
            SetDifferentialLatch(inputConfiguration);

            //Set Impedance
            SetImpedanceLatches(inputImpedance);
            
            //  Set the LED state
            SetLedLatches(this.m_InputMode, m_inputConfigurationState);

            // Set attenuator to Open
            if (IAttenuatorControlLatch != null && IAttenuatorControlLatch.Bound == true 
                && IAttenuatorBypassControlLatch != null && IAttenuatorBypassControlLatch.Bound == true)
            {
                // After every route setup, the attenuator is left with control 0 and bypass 1,
                // whatever state it had before.
                IAttenuatorControlLatch.Set(0);
                IAttenuatorBypassControlLatch.Set(1);
            }

            // Always returns true, even when every latch was unbound and nothing was written.
            return true;
        }

        /// <summary>
        /// Generates a key for calibration table lookups from input, impedance and gain.
        /// </summary>
        /// <param name="input">Input of the SignalRoute (Input1, Input2)</param>
        /// <param name="impedance">Input impedance (Input50Ohms or Input1MegaOhms)</param>
        /// <param name="gain">Input gain setting in dB</param>
        /// <returns>Hash key for calibration table lookups</returns>
        public int GenerateHashKey(HADS.BBIQSignalRouteEnums.BBIQInputEnum input, InputImpedanceEnum impedance, double gain)
        {
            // Packs the input into the low bits, the impedance at bit 2 and the truncated gain
            // from bit 3 up, so keys stay distinct only while input is below 4 and impedance below
            // 2. For example, gain 10.7 with impedance cast to 1 and input cast to 2 gives 10<<3 =
            // 80 and 1<<2 = 4, so the key is 80 | 4 | 2 = 86.
            return((int)gain<<3 | (int)impedance<<2 | (int)input);
        }

        /// <summary>
        /// Sets the input latches
        /// </summary>
        /// <param name="inputRoute">set up input route</param>
        private void SetInputLatches(HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum inputRoute)
        {
            // Needs both positive-input latches bound; otherwise neither the latches nor
            // m_InputMode change.
            if (IPositiveInputControlLatch != null && IPositiveInputControlLatch.Bound == true 
                && QPositiveInputControlLatch != null && QPositiveInputControlLatch.Bound == true)
            {
                // Skipped when the route is already cached, unless m_sync forces the write.
                if (inputRoute != this.m_InputMode || this.m_sync)
                {
                    // Set Input
                    switch (inputRoute)
                    {
                        case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.BothInputs:
                            IPositiveInputControlLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQSwitchEnums.IPositiveEnable);
                            QPositiveInputControlLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQSwitchEnums.QPositiveEnable);
                            break;

                        case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.Input1:
                            IPositiveInputControlLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQSwitchEnums.IPositiveEnable);
                            QPositiveInputControlLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQSwitchEnums.QPositiveDisable);
                            break;

                        case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.Input2:
                            IPositiveInputControlLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQSwitchEnums.IPositiveDisable);
                            QPositiveInputControlLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQSwitchEnums.QPositiveEnable);
                            break;

                        case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.NoInputs:
                        default:
                            IPositiveInputControlLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQSwitchEnums.IPositiveDisable);
                            QPositiveInputControlLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQSwitchEnums.QPositiveDisable);
                            break;
                    }
                    // The route is cached only after both latches are written, and only inside the
                    // bound check.
                    this.m_InputMode = inputRoute;
                }
            }
        }

        /// <summary>
        /// Sets the differential latch.
        /// I and Q state shall always be in the synchronized state
        /// </summary>
        /// <param name="inputConfiguration">set input configuration</param>
        private void SetDifferentialLatch(InputConfigEnum[] inputConfiguration)
        {
            // With this latch unbound, neither the hardware, the shared state nor the readback
            // array is updated.
            if (NegativeInputControlLatch != null && NegativeInputControlLatch.Bound == true)
            {
                // Defaults to Single, which is also the result for a null or short array.
                InputConfigEnum inputConfigState = InputConfigEnum.Single;	
                //validate inputConfiguration
                if (inputConfiguration != null && inputConfiguration.Length >= this.m_NumberOfInputs)
                {
                    //  If any input is Double then we set it that way
                    //Validating the input configuration for all the inputs, as all are double for source testing
                    // but not for all EVM testing
                    for (int i = 0; i < this.m_NumberOfInputs; i++)
                    {
                        // One Double input is enough to make both inputs differential, because a
                        // single latch serves both; for example, {Single, Double} gives Double.
                        if (inputConfiguration[i] == InputConfigEnum.Double)
                        {
                            inputConfigState = InputConfigEnum.Double;
                            break;
                        }
                    }
                }

                // m_sync forces the write even when the shared state is unchanged.
                if (this.m_inputConfigurationState != inputConfigState || this.m_sync)
                {
                    if (inputConfigState == InputConfigEnum.Double)
                    {
                        NegativeInputControlLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQSwitchEnums.InputDifferential);
                    }
                    else
                    {
                        NegativeInputControlLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQSwitchEnums.InputSingleEnded);
                    }
                    this.m_inputConfigurationState = inputConfigState;

                    //  Set all the inputs to this configuration for the readback
                    for (int i = 0; i < this.m_NumberOfInputs; i++)
                    {
                        // Rewrites every cached entry to the shared state, so InputConfiguration
                        // reads back {Double, Double} after a request of {Single, Double}.
                        m_InputConfiguration[i] = m_inputConfigurationState;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the Impedance latches.
        /// </summary>
        /// <param name="inputImpedance">set input impedance</param>
        private void SetImpedanceLatches(InputImpedanceEnum[] inputImpedance)
        {
            // Requires both 50-ohm path latches bound and an array at least m_NumberOfInputs long;
            // otherwise the cached impedances stay as they are.
            if (IQPositive50PathControlLatch != null && IQPositive50PathControlLatch.Bound == true 
                && IQNegative50PathControlLatch != null && IQNegative50PathControlLatch.Bound == true
                && inputImpedance != null && inputImpedance.Length >= this.m_NumberOfInputs)
            {
                for (int i = 0; i < this.m_NumberOfInputs; i++)
                {
                    // The condition only decides whether to copy, so inside this block the loop
                    // always leaves each cached entry equal to the argument.
                    if (inputImpedance[i] != this.m_InputImpedance[i] || this.m_sync)
                    {
                        this.m_InputImpedance[i] = inputImpedance[i];
                    }
                }
            }
        }

        /// <summary>
        /// Sets the LED latches
        /// </summary>
        private void SetLedLatches(HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum inputMode, InputConfigEnum inputConfiguration)
        {
            // All five LED latches must be bound, including CalOnLedLatch, which is not written
            // here; otherwise no LED changes.
            if (IOnLedLatch != null && IOnLedLatch.Bound == true 
                && QOnLedLatch != null && QOnLedLatch.Bound == true 
                && IBarOnLedLatch != null && IBarOnLedLatch.Bound == true 
                && QBarOnLedLatch != null && QBarOnLedLatch.Bound == true 
                && CalOnLedLatch != null && CalOnLedLatch.Bound == true)
            {
                switch (inputMode)
                {
                    case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.BothInputs:
                        IOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputEnableLedValueEnum.Enabled);
                        QOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputEnableLedValueEnum.Enabled);
                        switch (inputConfiguration)
                        {
                            case InputConfigEnum.Double:
                                IBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Enabled);
                                QBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Enabled);
                                break;
                            case InputConfigEnum.Single:
                                IBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Disabled);
                                QBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Disabled);
                                break;
                        }
                        break;
                    case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.Input1:
                        IOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputEnableLedValueEnum.Enabled);
                        QOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputEnableLedValueEnum.Disabled);
                        switch (inputConfiguration)
                        {
                            case InputConfigEnum.Double:
                                IBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Enabled);
                                QBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Disabled);
                                break;
                            case InputConfigEnum.Single:
                                IBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Disabled);
                                QBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Disabled);
                                break;
                        }
                        break;
                    case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.Input2:
                        IOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputEnableLedValueEnum.Disabled);
                        QOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputEnableLedValueEnum.Enabled);
                        switch (inputConfiguration)
                        {
                            case InputConfigEnum.Double:
                                IBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Disabled);
                                QBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Enabled);
                                break;
                            case InputConfigEnum.Single:
                                IBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Disabled);
                                QBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Disabled);
                                break;
                        }
                        break;
                    // NoInputs and unlisted routes turn all four LEDs off, whatever the
                    // configuration.
                    case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.NoInputs:
                    default:
                        IOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputEnableLedValueEnum.Disabled);
                        QOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputEnableLedValueEnum.Disabled);
                        switch (inputConfiguration)
                        {
                            case InputConfigEnum.Double:
                                IBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Disabled);
                                QBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Disabled);
                                break;
                            case InputConfigEnum.Single:
                                IBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Disabled);
                                QBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Disabled);
                                break;
                        }
                        break;
                }
            }
        }
    }
}
