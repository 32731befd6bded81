using Susie.ConfigRegMgmt;

namespace HADS
{
	/// <summary>
	/// Summary description for CalSignalPerf.
    /// 
    /// This is the specific Performance implementation of the CalSignals.
    /// This class uses all 5 latches within PE.
    /// 
    /// There are 3 boards that are controlled in this class.
    /// 
    /// 1) 322 MHz/300 MHz Cal & Attenuator Board - This can switch Comb LO to either 
    ///    322 MHz Comb or 300 MHz Comb.
    /// 2) 50 MHz/4.8 MHz Cal & Noise Source Board - This has two boards on it.
    ///    One board is the Comb/CW board, which consists of a 50 MHz Cal signal and a 4.8 MHz comb signal.
    ///    One board is switching of Noise source, Ecal and L.O. feed-thru signal.
    /// 3) 300 MHz Ecal Switch? - This is in the RF path, but controlled through this class.
	/// </summary>
	public class CalSignalsPerf : CalSignals
	{
		/// <summary>
		/// These latches are used directly in Bind and the control methods, so they must be
		/// assigned before Bind is called.
		/// </summary>
		public Latch Cal300CombLOSwitchLatch;
		public Latch CalNoiseSourcePowerSwitchLatch;
		public Latch Cal4800CombAmpSwitchLatch;
		public Latch Cal4800ForceALCOffLatch;
		public Latch CalEcalSrcSwitchLatch;
		public Latch CalEcalRFSwitchLatch;

		/// <summary>
		/// Cached latch states let the property setters skip redundant hardware writes; they start
		/// at their defaults, not at what the hardware holds.
		/// </summary>
		private bool m_Cal300MHzCombLo;
		private bool m_CalNoiseSourcePower;
		private bool m_Cal4800MHzCombPower;
		private bool m_Cal4800ForceALCOff;
		private EcalPathTypes m_CalEcalSrcSwitch;
		private EcalSrcSelTypes m_CalEcalRFSwitch;
		private AlignmentSequenceGenerator m_alignmentSequenceGenerator;
		private Aif140SignalRoute m_WBAIFSignalRoute;

		protected bool Cal300MHzCombLo
		{
			get { return m_Cal300MHzCombLo; }
			set
			{
				if (m_Cal300MHzCombLo != value)
				{
					m_Cal300MHzCombLo = value;
					// The latch is written only on a state change, so the first set to false after
					// construction writes nothing because the cache already reads false.
					Cal300CombLOSwitchLatch.Set(value ? 1 : 0);
				}
			}
		}

		protected bool CalNoiseSourcePower
		{
			get { return m_CalNoiseSourcePower; }
			set
			{
				if (m_CalNoiseSourcePower != value)
				{
					m_CalNoiseSourcePower = value;
					CalNoiseSourcePowerSwitchLatch.Set(value ? 1 : 0);
				}
			}
		}

		protected bool Cal4800MHzCombPower
		{
			get { return m_Cal4800MHzCombPower; }
			set
			{
				if (m_Cal4800MHzCombPower != value)
				{
					m_Cal4800MHzCombPower = value;
					Cal4800CombAmpSwitchLatch.Set(value ? 1 : 0);
				}
			}
		}
		protected bool Cal4800ForceALCOff
		{
			get { return m_Cal4800ForceALCOff; }
			set
			{
				if (m_Cal4800ForceALCOff != value)
				{
					m_Cal4800ForceALCOff = value;
					Cal4800ForceALCOffLatch.Set( value ? 1 : 0 );
				}
			}
		}

        /// <summary>
        /// On this variant the 322 comb drive level is ignored: writes do nothing and reads return
        /// -1, so the 322 comb methods only move latches.
        /// </summary>
        public override int Cal322CombDriveLevel { set { return; } get { return -1; } }
		protected EcalPathTypes CalEcalSrcSwitch
		{ get { return m_CalEcalSrcSwitch; }
			set
			{
				if (m_CalEcalSrcSwitch != value)
				{
					m_CalEcalSrcSwitch = value;
					// Latch code mapping: EcalPathOff is 0, Cal300MHzComb is 1, and any other
					// path, including Cal50MHz, is 2.
					if (value == EcalPathTypes.EcalPathOff)
						CalEcalSrcSwitchLatch.Set(0);
					else
						if (value == EcalPathTypes.Cal300MHzComb)
							CalEcalSrcSwitchLatch.Set(1);
						else
							CalEcalSrcSwitchLatch.Set(2);
				}
			}
		}
	
		protected EcalSrcSelTypes CalEcalRFSwitch
		{ get { return m_CalEcalRFSwitch; }
			set
			{
				if (m_CalEcalRFSwitch != value)
				{
					m_CalEcalRFSwitch = value;
					// Latch code mapping: PathDisconnected is 0, ExtECalInput is 1, and
					// SrcSelByRFSwitch is 2.
					if (value == EcalSrcSelTypes.PathDisconnected)
						CalEcalRFSwitchLatch.Set(0);
					else
						if (value == EcalSrcSelTypes.ExtECalInput)
							CalEcalRFSwitchLatch.Set(1);
						else
							CalEcalRFSwitchLatch.Set(2);
				}
			}
		}

        /// <summary>
        /// Perform the hardware binding using the hardware mgr.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
		    // Each latch binds itself; a latch left unassigned throws here before the rest are
		    // bound.
		    Cal300CombLOSwitchLatch.Bind(hwMgr);
		    CalNoiseSourcePowerSwitchLatch.Bind(hwMgr);
		    Cal4800CombAmpSwitchLatch.Bind(hwMgr);
		    Cal4800ForceALCOffLatch.Bind(hwMgr);	// Comb, CW gen
		    CalEcalSrcSwitchLatch.Bind(hwMgr);	// cal synth selection
		    CalEcalRFSwitchLatch.Bind(hwMgr);	// RF output selection
            m_alignmentSequenceGenerator = hwMgr.GetHardware("SequenceGenerator") as AlignmentSequenceGenerator;
            m_WBAIFSignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as Aif140SignalRoute;
        }

        /// <summary>
        /// Initialize modules.
        /// The MCU is booting, set the FPGA on Cal Enable and start the signal chain.
        /// The Tasks are copmleted as part of the RFMB physical driver Init function.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // All Cal signals off
            Cal300MHzCombLo = false;
            Cal50Or322SwitchLatch.Set(0);
            Cal4800ALCDriveLevel = 0;
            Cal4800MHzCombPower = false;
            // The ALC is forced off while the drive level is zero, so the 4.8 GHz path stays quiet
            // until a control method releases it.
            Cal4800ForceALCOff = true;
            Cal4800Switch0Latch.Set(0);
            CalNoiseSourcePower = false;
            // The enum default is Cal50MHz, so this setter sees a change and writes latch code 0.
            CalEcalSrcSwitch = EcalPathTypes.EcalPathOff;
            // This matches the enum default, so no write happens and the latch keeps its power-on
            // state.
            CalEcalRFSwitch = EcalSrcSelTypes.PathDisconnected;
        }

        //*************CAL SIGNAL CONTROL METHODS**************
        /// <summary>
        /// Turns 50 MHz CW Cal Off/On.
        /// </summary>
        /// <param name="state"></param>
        protected override void cal50MHzCwControl(bool state)
        {
            if (state)
                Cal50Or322SwitchLatch.Set(1);
            else
                Cal50Or322SwitchLatch.Set(0);
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Turns 300 MHz CW Cal Off/On.
        /// </summary>
        /// <param name="state"></param>
        protected override void cal300MHzCwControl(bool state)
        {
            // Cal322CombDriveLevel ignores writes on this variant, so this line has no effect on
            // the hardware here.
            Cal322CombDriveLevel = 0;        // Force OFF the 322 MHz Cal OCXO drive level

            if (state)
                Cal300CombLOSwitchLatch.Set(1);
            else
                Cal300CombLOSwitchLatch.Set(0);
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Turns 322 MHz Comb Cal Off/On.
        /// </summary>
        /// <param name="state"></param>
        protected override void cal322MHzCombControl(bool state)
        {
            if (state)
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.DefaultAlignmentSeq;
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = true;
                }
                // The control methods below write latches directly and bypass the cached
                // properties, so the cached values can drift from the hardware after these calls.
                Cal300CombLOSwitchLatch.Set(1);
                Cal322CombDriveLevel = 2048;
            }
            else
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = false;
                }
                Cal300CombLOSwitchLatch.Set(0);
                Cal322CombDriveLevel = 0;
            }
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Turns 300 MHz Cal Ecal Off/On.
        /// </summary>
        /// <param name="state"></param>
        protected override void cal300MHzCwEcalControl(bool state)
        {
            if (state)
            {
                Cal300CombLOSwitchLatch.Set(1);
                Cal322CombDriveLevel = 2048;
                // Codes 1 and 2 select the 300 MHz comb source and the RF switch source, matching
                // the enum mappings in the properties above.
                CalEcalSrcSwitchLatch.Set(1);
                CalEcalRFSwitchLatch.Set(2);
                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalPassThrough;
                }
            }
            else
            {
                Cal300CombLOSwitchLatch.Set(0);
                Cal322CombDriveLevel = 0;
                CalEcalSrcSwitchLatch.Set(0);
                CalEcalRFSwitchLatch.Set(0);
                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalOff;
                }
            }
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Turns 4.8 GHz Cal Off/On.
        /// </summary>
        /// <param name="state"></param>
        protected override void cal4800MHzCwControl(bool state)
        {
            if (state)
            {
                // On, the path is switched before amp power and ALC release, and the drive level
                // comes last; off runs the same steps in reverse, so the amp never drives an
                // unrouted path.
                Cal4800Switch0Latch.Set(1);
                Cal4800AmpPwrLatch.Set(1);
                Cal4800ForceALCOffLatch.Set(0);	// These turn on the 4.8 GHz CW output
                Cal4800ALCDriveLevel = Cal4800ALCDriveLevelTarget;
            }
            else
            {
                Cal4800ALCDriveLevel = 0;
                Cal4800ForceALCOffLatch.Set(1);	// These turn off the 4.8 GHz CW output
                Cal4800AmpPwrLatch.Set(0);
                Cal4800Switch0Latch.Set(0);
            }
            // The 4.8 GHz CW needs 100 ms to settle, longer than the 8 ms used for the other
            // sources.
            CalSwitchSettlingTimeInMilliSecs = 100;
        }

        /// <summary>
        /// Turn 4.8 GHz Comb Cal Off/On.
        /// </summary>
        /// <param name="state"></param>
        protected virtual void cal4800MHzCombControl(bool state)
        {
            if (state)
            {
                Cal4800CombAmpSwitchLatch.Set(1);
                Cal4800AmpPwrLatch.Set(1);	// HS CAL 4800 MHz COMB AMP - Turn on Pwr
                Cal4800ForceALCOffLatch.Set(0);
                // 4095 is the full-scale drive for the comb, against the configurable target used
                // for the CW.
                Cal4800ALCDriveLevel = 4095;
            }
            else
            {
                Cal4800ALCDriveLevel = 0;
                Cal4800ForceALCOffLatch.Set(1);
                Cal4800AmpPwrLatch.Set(0);
                Cal4800CombAmpSwitchLatch.Set(0);
            }
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Turn 322 Comb ECal Off/On.
        /// </summary>
        /// <param name="state"></param>
        protected override void cal322MHzCombECalControl(bool state)
        {
            if (state)
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.DefaultAlignmentSeq;
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = true;
                }
                Cal300CombLOSwitchLatch.Set(1);
                Cal322CombDriveLevel = 2048;
                CalEcalSrcSwitchLatch.Set(1);
                CalEcalRFSwitchLatch.Set(2);
                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalPassThrough;
                }
            }
            else
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = false;
                }
                Cal300CombLOSwitchLatch.Set(0);
                Cal322CombDriveLevel = 0;
                CalEcalSrcSwitchLatch.Set(0);
                CalEcalRFSwitchLatch.Set(0);
                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalOff;
                }
            }
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Turn 322 Comb for Align Off/On
        /// </summary>
        /// <param name="state"></param>
        protected override void cal322MHzCombForAlignControl(bool state)
        {
            // The noise source is always disconnected first so it cannot share the cal path with
            // the 322 comb, whichever state is requested.
            CalNoiseSourcePowerSwitchLatch.Set(0);

            if (state)
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = true;
                }
                Cal300CombLOSwitchLatch.Set(1);
                Cal322CombDriveLevel = 2048;
                CalEcalSrcSwitchLatch.Set(1);
                CalEcalRFSwitchLatch.Set(2);
                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalPassThrough;
                }
            }
            else
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = false;
                }
                Cal300CombLOSwitchLatch.Set(0);
                Cal322CombDriveLevel = 0;
                CalEcalSrcSwitchLatch.Set(0);
                CalEcalRFSwitchLatch.Set(0);
                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalOff;
                }
            }
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Turn wide band step calibrator Off/On.
        /// </summary>
        /// <param name="state"></param>
        protected override void calWideBandStepCalControl(bool state)
        {
            if (state)
            {
                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalIFStepCal;
                }
            }
            else
            {
                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalOff;
                }
            }
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        ///<summary>
        /// Ported from VxWorks PE, converted to .Net coding standards
        ///</summary>
        ///<param name="state"></param>
        protected virtual void calWidebandNoiseSourceControl(bool state)
        {
            if (state)
            {
                CalNoiseSourcePowerSwitchLatch.Set(1);	// Connect Noise Source Output to CAL signal path
            }
            else
            {
                CalNoiseSourcePowerSwitchLatch.Set(0);	// Disconnect Noise Source Ouput from CAL signal path
            }
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        ///<summary>
        /// Ported from VxWorks PE, converted to .Net coding standards
        ///</summary>
        ///<param name="state"></param>
        protected virtual void calWidebandNoiseSourceECalControl(bool state)
        {
            if (state)
            {
                CalNoiseSourcePowerSwitchLatch.Set(1);	// Connect Noise Source Output to CAL signal path
                // 300 MHz comb cal and Ecal shared ports
                CalEcalSrcSwitchLatch.Set(1);
                CalEcalRFSwitchLatch.Set(2);
                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalPassThrough;
                }
            }
            else
            {
                CalNoiseSourcePowerSwitchLatch.Set(0);	// Disconnect Noise Source Ouput from CAL signal path
                // 300 MHz comb cal and Ecal shared ports
                CalEcalSrcSwitchLatch.Set(0);
                CalEcalRFSwitchLatch.Set(0);
                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalOff;
                }
            }
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        //*****************CAL ENABLE/DISABLE METHODS***************

        /// <summary>
        /// Enable the specified cal signal within the hardware. All signals
        /// are turned off at init time so this does not have to be called
        /// for signals that have no other condition that would turn them
        /// off beside a soft key press.
        /// </summary>
        /// <param name="whichCalSignal">Cal Signal to turn on</param>
        protected override void enableCalSignal(CalSignalTypes whichCalSignal)
        {
            switch (whichCalSignal)
            {
                case CalSignalTypes.CalNoSignal:
                    // No signal needs no wait, so a caller switching to nothing does not stall.
                    CalSwitchSettlingTimeInMilliSecs = 0;
                    break;

                case CalSignalTypes.Cal50MHzCw:
                    cal50MHzCwControl(true);
                    break;

                case CalSignalTypes.Cal300MHzCw:
                    cal300MHzCwControl(true);
                    break;

                case CalSignalTypes.Cal322MHzComb:
                    cal322MHzCombControl(true);
                    break;

                case CalSignalTypes.Cal4800MHzCw:
                    cal4800MHzCwControl(true);
                    break;

                case CalSignalTypes.Cal300MHzCwEcal:
                    cal300MHzCwEcalControl(true);
                    break;

                case CalSignalTypes.Cal322MHzCombECal:
                    cal322MHzCombECalControl(true);
                    break;

                case CalSignalTypes.Cal50MHzCwECal:
                    if (m_Ecal50MhzCwSignal != null)
                    {
                        m_Ecal50MhzCwSignal.EnableRoute(true);
                        // The 50 MHz ECal route is handled by a route object whose own settling time
                        // replaces the fixed values; an unknown signal type leaves the settling time
                        // unchanged.
                        CalSwitchSettlingTimeInMilliSecs = (uint)m_Ecal50MhzCwSignal.SettlingInMillisecs;
                    }
					break;
                
                case CalSignalTypes.Cal322MHzCombForAlign:
                    cal322MHzCombForAlignControl(true);
                    break;

                case CalSignalTypes.Cal4800Comb:
                    cal4800MHzCombControl(true);
                    break;

                case CalSignalTypes.CalWideBandNoiseSource:
                    calWidebandNoiseSourceControl(true);
                    break;

                case CalSignalTypes.CalWideBandNoiseSourceECal:
                    calWidebandNoiseSourceECalControl(true);
                    break;

                case CalSignalTypes.CalWideBandStepCal:
                    calWideBandStepCalControl(true);
                    break;

                case CalSignalTypes.CalToronado2StepCal:
                    calToronado2StepCalControl(true);
                    break;

                case CalSignalTypes.CalWideBandCw:
                    calWideBandCwControl(true);
                    break;
            }
        }

        /// <summary>
        /// Disable the specified cal signal
        /// </summary>
        /// <param name="whichCalSignal">Cal Signal to turn off</param>
        protected override void disableCalSignal(CalSignalTypes whichCalSignal)
        {
            switch (whichCalSignal)
            {
                case CalSignalTypes.CalNoSignal:
                    CalSwitchSettlingTimeInMilliSecs = 0;
                    break;

                case CalSignalTypes.Cal50MHzCw:
                    cal50MHzCwControl(false);
                    break;

                case CalSignalTypes.Cal300MHzCw:
                    cal300MHzCwControl(false);
                    break;

                case CalSignalTypes.Cal322MHzComb:
                    cal322MHzCombControl(false);
                    break;

                case CalSignalTypes.Cal4800MHzCw:
                    cal4800MHzCwControl(false);
                    break;

                case CalSignalTypes.Cal300MHzCwEcal:
                    cal300MHzCwEcalControl(false);
                    break;

                case CalSignalTypes.Cal322MHzCombECal:
                    cal322MHzCombECalControl(false);
                    break;

                case CalSignalTypes.Cal50MHzCwECal:
                    if (m_Ecal50MhzCwSignal != null)
                    {
                        m_Ecal50MhzCwSignal.EnableRoute(false);
                        CalSwitchSettlingTimeInMilliSecs = (uint)m_Ecal50MhzCwSignal.SettlingInMillisecs;
                    }
					break;

                case CalSignalTypes.Cal322MHzCombForAlign:
                    cal322MHzCombForAlignControl(false);
                    break;

                case CalSignalTypes.Cal4800Comb:
                    cal4800MHzCombControl(false);
                    break;

                case CalSignalTypes.CalWideBandNoiseSource:
                    calWidebandNoiseSourceControl(false);
                    break;

                case CalSignalTypes.CalWideBandNoiseSourceECal:
                    calWidebandNoiseSourceECalControl(false);
                    break;

                case CalSignalTypes.CalWideBandStepCal:
                    calWideBandStepCalControl(false);
                    break;

                case CalSignalTypes.CalToronado2StepCal:
                    calToronado2StepCalControl(false);
                    break;
                    
                case CalSignalTypes.CalWideBandCw:
                    calWideBandCwControl(false);
                    break;
            }
        }

        /// <summary>
        /// Enum order differs from the latch codes; the property setters translate values, so
        /// reordering the enums does not change what is written.
        /// </summary>
        public enum EcalPathTypes { Cal50MHz, Cal300MHzComb, EcalPathOff }
        public enum EcalSrcSelTypes { PathDisconnected, ExtECalInput, SrcSelByRFSwitch }
	}
}
