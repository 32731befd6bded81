namespace HADS
{
    using Agilent.Physics;
    
    /// <summary>
    /// Front end input switch. The route and preamp settings drive SwitchLatch, PreampAttenControl
    /// and the external ultra-low noise preamp switch box.
    /// </summary>
    public class LowNoiseInputSwitch : LogicalMeasHW
    {

        //
        // Enumerations
        //
       

        public enum LowNoisePreampRoute
        {
            /// <summary>
            /// Enum values are the raw codes written to SwitchLatch by the SwitchPosition setter.
            /// </summary>
            Rf = 14,
            HiBandThru = 9,
            HiBandPreamp = 5,
            /// <summary>
            /// Shares the value 5 with HiBandPreamp, so the two compare equal and a switch on the
            /// route cannot tell them apart.
            /// </summary>
            MaxSensitivity = 5, // attempts to get maximum sensitivity, not the actual measured route
        }

        public enum LowNoisePreampOnOff
        {
            /// <summary>
            /// Each value is the code SetupUlnpEMSwitchRoute writes to PreampAttenControl, except
            /// On, which writes 30 like Off.
            /// </summary>
            Off = 30,
            OffHighBandPreampOn = 0,
            OnMaxGain = 10,
            OnMaxGainHighAtten = 26,
            On = 27,
        }

        private LowNoisePreampRoute m_switchPosition = LowNoisePreampRoute.Rf;
        private LowNoisePreampOnOff m_lowNoisePreamp = LowNoisePreampOnOff.Off;
        /// <summary>
        /// Starting figure for PreampRouteGain; the switched attenuation is subtracted from it.
        /// </summary>
        private double m_hiBandPreampNominalGain = 25.0;  // dB

        // Public latch references
        public Latch SwitchLatch;
        public Latch PreampAttenControl;
        public Latch InterruptStatusLatch;
        public Latch InterruptEnableLatch;
        public Latch SRQEnableLatch;
        public Latch InterruptClearLatch;
        
        /// <summary>
        /// Additional PXIe ultra-low noise preamp switch box
        /// </summary>
        protected BasicSwitch m_ulnpSwitch = null;

        /// <summary>
        /// Binds the latches and the ultra-low noise preamp switch box
        /// </summary>
        /// <param name="hardwareManager"></param>
        public override void Bind(HardwareManager hardwareManager)
        {
            SwitchLatch.Bind(hardwareManager);
            PreampAttenControl.Bind(hardwareManager);
            InterruptStatusLatch.Bind(hardwareManager);
            InterruptEnableLatch.Bind(hardwareManager);
            SRQEnableLatch.Bind(hardwareManager);
            InterruptClearLatch.Bind(hardwareManager);

            // The "as" cast yields null if the hardware is absent or of another type, and
            // SetupUlnpEMSwitchRoute dereferences it without a check.
            m_ulnpSwitch = hardwareManager.GetHardware("UltraLowNoisePreampSwitch") as BasicSwitch;
        }

		// Init
		public override void Init()
		{
            base.Init();
            
            // SwitchPosition is set before LowNoisePreamp. The setter configures the switch box
            // using whatever preamp setting is current at that moment, so the explicit call below
            // is still needed.
            m_sync = true;
            this.SwitchPosition = LowNoisePreampRoute.Rf;
            m_sync = false;
            this.LowNoisePreamp = LowNoisePreampOnOff.Off;

            // setup the ULNP switch box
            this.SetupUlnpEMSwitchRoute();
		}

        /// <summary>
        /// Route 25 volts to the alternate switch
        /// </summary>
        public void Route25VToAlternateSwitch()
        {
            // Read-modify-write keeps the other attenuator bits and sets only bit 0. Nothing
            // happens if the latch is not bound.
            uint preampRoute = 0u;
            if (this.PreampAttenControl != null)
            {
                this.PreampAttenControl.Get(ref preampRoute);
                preampRoute = preampRoute | 1u;
                this.PreampAttenControl.Set(preampRoute);
            }
        }

        /// <summary>
        /// Gets and sets the ultra-low noise preamp setting.
        /// </summary>
        public LowNoisePreampOnOff LowNoisePreamp
        {
            get {return m_lowNoisePreamp;}
            set {m_lowNoisePreamp = value;}
        }

        /// <summary>
        /// Gets the gain of the preamp route - does not include any cable loss or pre-
        /// selector route gain
        /// </summary>
        public double PreampRouteGain
        {
 	        get
 	        {
                // Every route other than the high band preamp reports 0 dB.
                double preampRouteGain = 0;
                if (this.SwitchPosition == LowNoiseInputSwitch.LowNoisePreampRoute.HiBandPreamp ||
                    this.SwitchPosition == LowNoiseInputSwitch.LowNoisePreampRoute.HiBandPreamp)
                {                

                    // Bits 1 to 4 of PreampAttenControl each add one attenuator step. For example,
                    // 0x1A (bits 16, 8 and 2) gives 10 + 5 + 5 = 20 dB, so the gain is 25 - 20 = 5
                    // dB.
                    uint midBandAtten = 0u;
                    PreampAttenControl.Get(ref midBandAtten);

                    double atten = 0.0;
                    if ((midBandAtten & 16u) > 0)
                    {
                        atten += 10.0;	// first uwave 10dB step attenuator - series two atten							
                    }
                    if ((midBandAtten & 8u) > 0)
                    {
                        atten += (5.0);	// 5 dB attenuator
                    }
                    if ((midBandAtten & 4u) > 0)
                    {
                        atten += 10.0;  // second uwave 10dB step attenuator - series two atten
                    }
                    if ((midBandAtten & 2u) > 0)
                    {
                        atten += (5.0);	// second 5 dB attenuator
                    }

                    // Hi band preamp nominal gain - to get overall nominal gain, cable gain must
                    // be included
                    preampRouteGain = m_hiBandPreampNominalGain - atten;
                }
                return preampRouteGain;
 	        }
        }

        public double LowNoisePreampRouteGain
        {
            get
            {
                double gain = 0;
                // Every setting other than Off and OffHighBandPreampOn counts as a fixed
                // 15 dB.
                if (this.LowNoisePreamp != LowNoiseInputSwitch.LowNoisePreampOnOff.Off &&
                    this.LowNoisePreamp != LowNoiseInputSwitch.LowNoisePreampOnOff.OffHighBandPreampOn)
                    gain = 15;
                return gain;
            }
        }

        /// <summary>
        /// Gets and sets the low noise input switch position
        /// </summary>
        public LowNoisePreampRoute SwitchPosition
        {
            get 
            {
                return m_switchPosition;
            }
            // The switch box is set up on every assignment, even when the position does not
            // change; only the latch write is skipped for an unchanged value, unless m_sync
            // forces it.
            set 
            {
                // setup the ULNP switch box
                SetupUlnpEMSwitchRoute();

                if (m_sync || value != m_switchPosition)
                {
                    m_switchPosition = value;
                    // A route with no case, such as an unlisted integer, is stored but never
                    // written to the latch.
                    switch (m_switchPosition)
                    {
                        case LowNoisePreampRoute.HiBandThru:
                            SwitchLatch.Set(9);
                            break;
                        case LowNoisePreampRoute.HiBandPreamp:
                            SwitchLatch.Set(5);
                            break;
                        case LowNoisePreampRoute.Rf:
                            SwitchLatch.Set(14);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Set up external ultra-low noise preamp switch box to enable preamp routing
        /// </summary>
        private void SetupUlnpEMSwitchRoute()
        {
            // This overwrites the whole PreampAttenControl register, including bit 0 set by
            // Route25VToAlternateSwitch. The switch box is only driven when its reported position
            // differs.
            switch (this.LowNoisePreamp)
            {
                case LowNoisePreampOnOff.Off:
                    this.PreampAttenControl.Set(30);
                    if (this.m_ulnpSwitch.SwitchPosition != BasicSwitch.PositionEnum.Closed)
                        this.m_ulnpSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    break;
                case LowNoisePreampOnOff.On:
                    this.PreampAttenControl.Set(30);
                    if (this.m_ulnpSwitch.SwitchPosition != BasicSwitch.PositionEnum.Opened)
                        this.m_ulnpSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    break;
                case LowNoisePreampOnOff.OffHighBandPreampOn:
                    this.PreampAttenControl.Set(0);
                    if (this.m_ulnpSwitch.SwitchPosition != BasicSwitch.PositionEnum.Closed)
                        this.m_ulnpSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    break;
                case LowNoisePreampOnOff.OnMaxGain:
                    this.PreampAttenControl.Set(10);
                    if (this.m_ulnpSwitch.SwitchPosition != BasicSwitch.PositionEnum.Opened)
                        this.m_ulnpSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    break;
                case LowNoisePreampOnOff.OnMaxGainHighAtten:
                    this.PreampAttenControl.Set(26);
                    if (this.m_ulnpSwitch.SwitchPosition != BasicSwitch.PositionEnum.Opened)
                        this.m_ulnpSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    break;
                default:
                    this.PreampAttenControl.Set(30);
                    if (this.m_ulnpSwitch.SwitchPosition != BasicSwitch.PositionEnum.Closed)
                        this.m_ulnpSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    break;
            }
        }

        /// <summary>
        /// Select between a preamp or wire thru for the high band preamp mux / switch
        /// </summary>
        /// <returns></returns>
        protected FESignalRoute.PreampRouteSelectEnum GetHBPreampRoute()
        {
            // Always returns PreampBypass, whatever the current route.
            FESignalRoute.PreampRouteSelectEnum route = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
            return route;
        }
    }
}
