/*
 * Replaces the base routing with a relay-word scheme. Each input's impedance and single or
 * differential choice selects mask values for two relay latches, and the two inputs' values are
 * merged into one word per latch. Bind binds only the two relay latches, the five LED latches, the
 * receiver API and a receiver object, and the override never calls the base routing.
 * SetupInputSignalRoute writes the relays first, then compares the request with the cached route,
 * impedances and configurations. Only on a difference does it update the LEDs, queue the route
 * settling time and store the new state. Moving between no inputs and any input shuts down or
 * restarts the receiver.
 */
using System.Diagnostics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.BBIQ;

namespace HADS
{
    /// <summary>
    /// Inherits the cached state, CalibratorOut and the InputModeEnum[] overload, which reaches
    /// this class's override through the virtual call.
    /// </summary>
    public class BBIQSignalRouteRev1 : BBIQSignalRoute
    {
        /// <summary>
        /// Masks used when merging: m_relayValueClearQ is ANDed with Input1's relay value and
        /// m_relayValueClearI with Input2's, and the SPI pair is used the same way. Each pair
        /// shares no bits, so neither input can set the other's bits in the combined word.
        /// </summary>
        private const int m_relayValueClearI = 284;
        private const int m_relayValueClearQ = 99;
        private const int m_spiRelayValueClearI = 3312;
        private const int m_spiRelayValueClearQ = 783;

        /// <summary>
        /// Assigned from outside. Bind calls Bind on both without a null check, and
        /// SetupInputSignalRoute does nothing and returns false unless both are bound.
        /// </summary>
        public Latch RelayControlLatch;
        public Latch SpiRelayControlLatch;
        /// <summary>
        /// Looked up in Bind; when it is null, route changes skip the receiver shutdown and
        /// restart.
        /// </summary>
        private  HADS.SigAcq.B2Receiver m_B2Receiver;

        /// <summary>
        /// The last words written to the two relay latches, both zero until the first write. The
        /// NoInputs route reuses them, so the relays stay where they were.
        /// </summary>
        private int m_CurrentRelayControlLatchValue;
        private int m_CurrentSpiRelayControlLatchValue;
        /// <summary>
        /// Converted to microseconds when queued, and the uint cast drops the fraction: 2.5 ms
        /// queues 2500 and 0.0004 ms queues 0.
        /// </summary>
        private double m_RouteSettlingTimeInMilliSecs;

        /// <summary>
        /// All state comes from the base constructor: two inputs, each Double at 50 ohms.
        /// </summary>
        public BBIQSignalRouteRev1() : base()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing BBIQSignalRouteRev1 object");
            PhysicsTrace.Trace(TraceEventType.Information, "Exit constructing BBIQSignalRouteRev1 object");
        }

        /// <summary>
        /// CurrentRelayControlLatchValue
        /// </summary>
        public int CurrentRelayControlLatchValue
        {
            get
            {
                return this.m_CurrentRelayControlLatchValue;
            }
        }

        /// <summary>
        /// CurrentSpiRelayControlLatchValue
        /// </summary>
        public int CurrentSpiRelayControlLatchValue
        {
            get
            {
                return this.m_CurrentSpiRelayControlLatchValue;
            }
        }

        /// <summary>
        /// RouteSettlingTimeInMilliSecs
        /// </summary>
        public double RouteSettlingTimeInMilliSecs
        {
            get
            {
                return this.m_RouteSettlingTimeInMilliSecs;
            }
            set
            {
                this.m_RouteSettlingTimeInMilliSecs = value;
            }
        }

        /// <summary>
        /// Does not call the base Bind, so the base control latches are never bound and the muxes
        /// and DACs stay null. The calibrator and LED paths still work through the receiver API and
        /// the five LED latches bound here.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            this.RelayControlLatch.Bind(hwMgr);
            this.SpiRelayControlLatch.Bind(hwMgr);
            this.IOnLedLatch.Bind(hwMgr);
            this.QOnLedLatch.Bind(hwMgr);
            this.IBarOnLedLatch.Bind(hwMgr);
            this.QBarOnLedLatch.Bind(hwMgr);
            this.CalOnLedLatch.Bind(hwMgr);

            m_ReceiverApi = hwMgr.GetHardware("BBIQReceiverApiWrapper") as ReceiverApiWrapper;

            m_B2Receiver = hwMgr.GetHardware("B2Receiver") as HADS.SigAcq.B2Receiver;
        }
   
        /// <summary>
        /// Unlike the base Init, no DACs or 50-ohm path latches are touched. With m_sync set, the
        /// relay writes are forced and the receiver is neither shut down nor restarted. Because the
        /// cached arrays are passed in, only a route different from the cached one counts as a
        /// difference for the LED and settling step.
        /// </summary>
        public override void Init()
        {
            this.m_sync = true;

            SetupInputSignalRoute(BBIQSignalRouteEnums.BBIQInputRouteEnum.BothInputs, 
                m_InputConfiguration, m_InputImpedance);

            this.CalibratorOut = CalOutputEnum.Disabled;

            this.m_sync = false;
        }

        public override bool SetupInputSignalRoute(HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum inputRoute,
            InputConfigEnum[] inputConfiguration, InputImpedanceEnum[] inputImpedance)
        {
            // Stays false only when a relay latch is unbound, and in that case nothing changes,
            // the cache included.
            bool retVal = false;

            if (RelayControlLatch != null && RelayControlLatch.Bound == true 
                && SpiRelayControlLatch != null && SpiRelayControlLatch.Bound == true)
            {
                int currentInputRelayValue = 0;
                int currentInputSpiRelayValue = 0;
                int tempInputRelayValue = 0;
                int tempInputSpiRelayValue = 0;

                // Input1, Input2 and BothInputs all build the same relay words from both inputs'
                // settings; only the LEDs and the cached route tell them apart.
                switch (inputRoute)
                {
                    case BBIQSignalRouteEnums.BBIQInputRouteEnum.NoInputs:
                        // Reusing the current words makes the relay compare below find no change,
                        // so the relays keep the last route's state unless m_sync forces a rewrite
                        // of the same words.
                        tempInputRelayValue = this.m_CurrentRelayControlLatchValue;
                        tempInputSpiRelayValue = this.m_CurrentSpiRelayControlLatchValue;             
                        //Shutdown receiver when inputMode goes from 'on' to 'off'
                        if (m_B2Receiver != null && 
                            m_InputMode != BBIQSignalRouteEnums.BBIQInputRouteEnum.NoInputs && 
                            this.m_sync == false)
                        {
                            // Runs only when m_sync is clear, so Init never shuts the receiver
                            // down.
                            m_B2Receiver.ShutDownHardware();
                        }
                        break;
                    case BBIQSignalRouteEnums.BBIQInputRouteEnum.Input1:
                    case BBIQSignalRouteEnums.BBIQInputRouteEnum.Input2:
                    case BBIQSignalRouteEnums.BBIQInputRouteEnum.BothInputs:
                        //Initialize receiver when inputMode goes from 'off' to 'on'
                        if (m_B2Receiver != null &&
                            m_InputMode == BBIQSignalRouteEnums.BBIQInputRouteEnum.NoInputs &&
                            this.m_sync == false)
                        {
                            // The receiver hardware is initialised before its API, and only
                            // outside Init, since m_sync must be clear.
                            m_B2Receiver.InitHardware();
                            m_B2Receiver.InitApi();
                        }
                       
                        // Indexes 0 and 1 are read without a length check, so both arrays need at
                        // least two entries for these routes.
                        tempInputRelayValue = GetRelayValue(BBIQSignalRouteEnums.BBIQInputRouteEnum.Input1,
                            inputImpedance[0], inputConfiguration[0]);
                        // Input1's bits are kept under m_relayValueClearQ, then Input2's bits
                        // under m_relayValueClearI are ORed in. For example, with masks 0b0011 and
                        // 0b1100, values 0b0111 and 0b1010 combine to 0b0011 | 0b1000 = 0b1011.
                        tempInputRelayValue &= m_relayValueClearQ;
                        
                        tempInputRelayValue |= (GetRelayValue(BBIQSignalRouteEnums.BBIQInputRouteEnum.Input2,
                            inputImpedance[1], inputConfiguration[1]) & m_relayValueClearI);
                        
                        // The SPI relay word is built the same way from the SPI masks.
                        tempInputSpiRelayValue =
                            GetSpiRelayValue(BBIQSignalRouteEnums.BBIQInputRouteEnum.Input1, 
                            inputImpedance[0], inputConfiguration[0]);
                        tempInputSpiRelayValue &= m_spiRelayValueClearQ;
                        
                        tempInputSpiRelayValue |=
                            (GetSpiRelayValue(BBIQSignalRouteEnums.BBIQInputRouteEnum.Input2, 
                            inputImpedance[1], inputConfiguration[1]) & m_spiRelayValueClearI);
                        break;
                    default:
                        // Leave the RelayControlLatch values alone
                        break;
                }

                if (this.m_CurrentRelayControlLatchValue != tempInputRelayValue || this.m_sync == true)
                {
                    // The OR of the old and new words is written first, so bits set in both never
                    // drop, and then the new word alone. For example, old 0b0101 and new 0b0011
                    // give 0b0111 followed by 0b0011.
                    int RelayControlLatchPull = this.m_CurrentRelayControlLatchValue | tempInputRelayValue;
                    RelayControlLatch.Set(RelayControlLatchPull);
                    this.m_CurrentRelayControlLatchValue = tempInputRelayValue; // contact bounce cleared.
                    RelayControlLatch.Set(this.m_CurrentRelayControlLatchValue);
                }

                if (this.m_CurrentSpiRelayControlLatchValue != tempInputSpiRelayValue || this.m_sync == true)
                {
                    // The same two-step write is done for the SPI relays, after the main relay
                    // latch.
                    int spiRelayControlLatchPull = this.m_CurrentSpiRelayControlLatchValue | tempInputSpiRelayValue;
                    SpiRelayControlLatch.Set(spiRelayControlLatchPull);
                    this.m_CurrentSpiRelayControlLatchValue = tempInputSpiRelayValue; // contact bounce cleared.
                    SpiRelayControlLatch.Set(this.m_CurrentSpiRelayControlLatchValue);
                }

                // The relays above use their own comparison; this flag only gates the LEDs, the
                // settling time and the cache update.
                bool isDifferencePresent = false;
                
                // Compare input mode, impedance and configuration between new and stored values.
                // Any difference will set the diff flag.
                if (this.m_InputMode != inputRoute)
                {
                    isDifferencePresent = true;
                }
                else
                {
                    // Only the first m_NumberOfInputs entries are compared, and only when the
                    // route matches.
                    for (int i = 0; i < this.m_NumberOfInputs; i++)
                    {
                        if (this.m_InputImpedance[i] != inputImpedance[i])
                        {
                            isDifferencePresent = true;
                            break;
                        }
                        if (this.m_InputConfiguration[i] != inputConfiguration[i])
                        {
                            isDifferencePresent = true;
                            break;
                        }
                    }
                }

                // Check if difference between saved and new values are present.
                // Only upon difference do the rest of the members and transactions
                // below be exercised.
                if (isDifferencePresent == true)
                {
                    // Calls this class's array overload, which reads the configuration per input
                    // rather than the base's shared state.
                    this.SetLedLatches(inputRoute, inputConfiguration);
                    
                    // Route settling time
                    HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(this.m_RouteSettlingTimeInMilliSecs * 1000));
                    
                    // Save the inputMode, Impedance and InputConfiguration states
                    this.m_InputMode = inputRoute;
                    // Copies the entries rather than the arrays, so the getters keep returning the
                    // same array objects.
                    for (int i = 0; i < this.m_NumberOfInputs; i++)
                    {
                        m_InputImpedance[i] = inputImpedance[i];
                        m_InputConfiguration[i] = inputConfiguration[i];
                    }
                }
                // True once both relay latches are bound, whether or not anything changed.
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Get Relay Value
        /// </summary>
        /// <param name="inputRoute"></param>
        /// <param name="impedance"></param>
        /// <param name="inputConfiguration"></param>
        /// <returns></returns>
        private int GetRelayValue(HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum inputRoute,
            InputImpedanceEnum impedance, InputConfigEnum inputConfiguration)
        {
            // Stays zero when the impedance or configuration matches no case below.
            int relayValue = 0x0;
            // Input1 takes its value from the Q201 mask enum and Input2 from the I201 one, and the
            // caller then masks each before merging.
            switch (inputRoute)
            {
                case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.Input1:
                    switch (impedance)
                    {
                        case InputImpedanceEnum.Input1MegaOhm:
                            switch (inputConfiguration)
                            {
                                case InputConfigEnum.Single:
                                    relayValue = (int)HADS.BBIQSignalRouteEnums.BBIQRelayQ201MaskEnum.Input1Rev1Single1Meg;
                                    break;
                                case InputConfigEnum.Double:
                                    relayValue = (int)HADS.BBIQSignalRouteEnums.BBIQRelayQ201MaskEnum.Input1Rev1Diff1Meg;
                                    break;
                            }
                            break;
                        case InputImpedanceEnum.Input50pt0Ohms:
                            switch (inputConfiguration)
                            {
                                case InputConfigEnum.Single:
                                    relayValue = (int)HADS.BBIQSignalRouteEnums.BBIQRelayQ201MaskEnum.Input1Rev1Single50;
                                    break;
                                case InputConfigEnum.Double:
                                    relayValue = (int)HADS.BBIQSignalRouteEnums.BBIQRelayQ201MaskEnum.Input1Rev1Diff50;
                                    break;
                            }
                            break;
                    }
                    break;
                case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.Input2:
                    switch (impedance)
                    {
                        case InputImpedanceEnum.Input1MegaOhm:
                            switch (inputConfiguration)
                            {
                                case InputConfigEnum.Single:
                                    relayValue = (int)HADS.BBIQSignalRouteEnums.BBIQRelayI201MaskEnum.Input2Rev1Single1Meg;
                                    break;
                                case InputConfigEnum.Double:
                                    relayValue = (int)HADS.BBIQSignalRouteEnums.BBIQRelayI201MaskEnum.Input2Rev1Diff1Meg;
                                    break;
                            }
                            break;
                        case InputImpedanceEnum.Input50pt0Ohms:
                            switch (inputConfiguration)
                            {
                                case InputConfigEnum.Single:
                                    relayValue = (int)HADS.BBIQSignalRouteEnums.BBIQRelayI201MaskEnum.Input2Rev1Single50;
                                    break;
                                case InputConfigEnum.Double:
                                    relayValue = (int)HADS.BBIQSignalRouteEnums.BBIQRelayI201MaskEnum.Input2Rev1Diff50;
                                    break;
                            }
                            break;
                    }
                    break;
                case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.NoInputs:
                case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.BothInputs:
                // The caller passes only Input1 or Input2, so this zero branch is not reached from
                // SetupInputSignalRoute.
                default:
                    // Hardware settings for power up condition.
                    // Eventhough BBIQ Input1 and Input2 have no power, Input1 settings and Input2 configuration and impedance states will be used
                    // This should not be an issue as they are both disconnected from each other and are isolated by the front end.
                    relayValue = 0x00;
                    break;
            }
            return relayValue;
        }

        /// <summary>
        /// Get Spi Relay Value
        /// </summary>
        /// <param name="inputMode"></param>
        /// <param name="impedance"></param>
        /// <param name="inputConfiguration"></param>
        /// <returns></returns>
        private int GetSpiRelayValue(HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum inputMode,
            InputImpedanceEnum impedance, InputConfigEnum inputConfiguration)
        {
            // Stays zero when no case matches. Input1 uses the Q17 SPI mask enum and Input2 the
            // I17 one.
            int spiRelayValue = 0x0;
            switch (inputMode)
            {
                case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.Input1:
                    switch (impedance)
                    {
                        case InputImpedanceEnum.Input1MegaOhm:
                            switch (inputConfiguration)
                            {
                                case InputConfigEnum.Single:
                                    spiRelayValue = (int)HADS.BBIQSignalRouteEnums.BBIQSpiRelayQ17MaskEnum.Input1Rev1Single1Meg;
                                    break;
                                case InputConfigEnum.Double:
                                    spiRelayValue = (int)HADS.BBIQSignalRouteEnums.BBIQSpiRelayQ17MaskEnum.Input1Rev1Diff1Meg;
                                    break;
                            }
                            break;
                        case InputImpedanceEnum.Input50pt0Ohms:
                            switch (inputConfiguration)
                            {
                                case InputConfigEnum.Single:
                                    spiRelayValue = (int)HADS.BBIQSignalRouteEnums.BBIQSpiRelayQ17MaskEnum.Input1Rev1Single50;
                                    break;
                                case InputConfigEnum.Double:
                                    spiRelayValue = (int)HADS.BBIQSignalRouteEnums.BBIQSpiRelayQ17MaskEnum.Input1Rev1Diff50;
                                    break;
                            }
                            break;
                    }
                    break;
                case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.Input2:
                    switch (impedance)
                    {
                        case InputImpedanceEnum.Input1MegaOhm:
                            switch (inputConfiguration)
                            {
                                case InputConfigEnum.Single:
                                    spiRelayValue = (int)HADS.BBIQSignalRouteEnums.BBIQSpiRelayI17MaskEnum.Input2Rev1Single1Meg;
                                    break;
                                case InputConfigEnum.Double:
                                    spiRelayValue = (int)HADS.BBIQSignalRouteEnums.BBIQSpiRelayI17MaskEnum.Input2Rev1Diff1Meg;
                                    break;
                            }
                            break;
                        case InputImpedanceEnum.Input50pt0Ohms:
                            switch (inputConfiguration)
                            {
                                case InputConfigEnum.Single:
                                    spiRelayValue = (int)HADS.BBIQSignalRouteEnums.BBIQSpiRelayI17MaskEnum.Input2Rev1Single50;
                                    break;
                                case InputConfigEnum.Double:
                                    spiRelayValue = (int)HADS.BBIQSignalRouteEnums.BBIQSpiRelayI17MaskEnum.Input2Rev1Diff50;
                                    break;
                            }
                            break;
                    }
                    break;
                // As in GetRelayValue, SetupInputSignalRoute never passes these routes here.
                case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.NoInputs:
                case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.BothInputs:
                default:
                    // Hardware settings for power up condition.
                    // Eventhough BBIQ Input1 and Input2 have no power, Input1 settings and Input2 configuration and impedance states will be used.
                    // This should not be an issue as they are both disconnected from each other and are isolated by the front end.
                    spiRelayValue = 0x00;
                    break;
            }
            return spiRelayValue;
        }

        /// <summary>
        /// Sets the LED latches
        /// </summary>
        private void SetLedLatches(HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum inputMode,  InputConfigEnum [] inputConfiguration)
        {
            // Needs the same five bound latches as the base. This is a separate method from the
            // base's private one, selected by the per-input array parameter, which it indexes at 0
            // and 1.
            if (IOnLedLatch != null && IOnLedLatch.Bound == true && 
                QOnLedLatch != null && QOnLedLatch.Bound == true &&
                IBarOnLedLatch != null && IBarOnLedLatch.Bound == true && 
                QBarOnLedLatch != null && QBarOnLedLatch.Bound == true && 
                CalOnLedLatch != null && CalOnLedLatch.Bound == true)
            {
                switch (inputMode)
                {
                    case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.BothInputs:
                        IOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputEnableLedValueEnum.Enabled);
                        QOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputEnableLedValueEnum.Enabled);
                        switch (inputConfiguration[0])
                        {
                            case InputConfigEnum.Double:
                                IBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Enabled);
                                break;
                            case InputConfigEnum.Single:
                                IBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Disabled);
                                break;
                        }
                        switch (inputConfiguration[1])
                        {
                            case InputConfigEnum.Double:
                                QBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Enabled);
                                break;
                            case InputConfigEnum.Single:
                                QBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Disabled);
                                break;
                        }
                        break;
                    case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.Input1:
                        IOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputEnableLedValueEnum.Enabled);
                        QOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputEnableLedValueEnum.Disabled);
                        switch (inputConfiguration[0])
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
                        switch (inputConfiguration[1])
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
                    // NoInputs and unlisted routes turn all four LEDs off without reading the
                    // array.
                    case HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.NoInputs:
                    default:
                        IOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputEnableLedValueEnum.Disabled);
                        QOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputEnableLedValueEnum.Disabled);
                        IBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Disabled);
                        QBarOnLedLatch.Set((int)HADS.BBIQSignalRouteEnums.BBIQInputDifferentialEnableLedValueEnum.Disabled);
                        break;
                }
            }
        }
    }
}
