/*
 * Controls the instrument's on-board calibration sources and tracks the levels they should reach.
 * CalSignals works through hardware latches: it picks which cal signal is routed, turns each
 * source's switches on or off, writes drive-level DACs, and reads diagnostic voltages through a
 * mux and ADC pair. Bind must run first, because it binds the latches that every later setter
 * writes. Bind also subscribes to cal-file change events, and those events update the drive-level
 * targets, amplitude targets and temperature data. CalSignalSelection and CalSignalState drive
 * enableCalSignal and disableCalSignal, whose per-signal control methods set
 * CalSwitchSettlingTimeInMilliSecs just before that value is queued with the settling service.
 * IFPathSelection pairs an analog IF signal route with one first IF frequency or a list of them,
 * plus a current index into that list.
 */
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using System.Diagnostics;

namespace HADS
{
    /// <summary>
    /// Bind calls Bind on each public latch without a null check, so all ten must be assigned
    /// before Bind runs. The protected hardware references are looked up by name and may stay null.
    /// </summary>
    public class CalSignals : LogicalMeasHW
    {
        /// <summary>
        /// cal4800MHzCwControl writes the same value, 1 or 0, to all three of these latches
        /// together.
        /// </summary>
        public Latch Cal4800AmpPwrLatch;
        public Latch Cal4800Switch0Latch;
        public Latch Cal4800Switch1Latch;
        public Latch Cal4800ALCDriveLevelLatch;
        /// <summary>
        /// DiagMuxLatch selects the node that the diagnostic ADC samples, and DiagADCChan2Latch
        /// returns the raw count; ReadDiagADC always uses the two as a pair.
        /// </summary>
        public Latch DiagMuxLatch;
        public Latch DiagADCChan2Latch;
        /// <summary>
        /// The drive-level latches are written by the drive-level properties below; a null or
        /// unbound latch makes those properties return 0 and ignore writes.
        /// </summary>
        public Latch Cal50ALCDriveLevelLatch;
        public Latch Cal322VGADriveLevelLatch;
        public Latch Cal50Or322SwitchLatch;
        public Latch CalDCDriveLevelLatch;

        protected BasicSwitch m_ECalSwitch;
        /// <summary>
        /// Optional switch: the 300 MHz and 322 MHz control methods close or open it only when Bind
        /// found it.
        /// </summary>
        protected BasicSwitch m_Cal322AmpSwitch;
        /// <summary>
        /// Optional; when present, its nominal gain is added in Cal50MHzECalAmplitudeTarget.
        /// </summary>
        protected RFIOControl m_RFIOControl;
        /// <summary>
        /// Optional route for Cal50MHzCwECal; when null, enabling or disabling that signal changes
        /// nothing.
        /// </summary>
        protected SignalRouting m_Ecal50MhzCwSignal;

        #region Constants

        /// <summary>
        /// Each scaling is applied after the common count-to-volt factor: volts = count *
        /// DiagADCCountToVoltScaling * scaling.
        /// </summary>
        private const double DiagMuxCal4800ALCVoltageScaling = 3.15;    // return from 4800MHz cal board is 0-1Volt, signal is fed back through an amplifier
        private const int DiagMuxCal4800ALCLatchValue = 0x15;          // diagnostic mux setting to read Cal 4800MHz A/P signal on Assysts-P node.

        private const double DiagMuxCal4800DetVoltageScaling = 0.05319;  // diagnostic mux setting to read Cal 4800MHz FeedBack signal on Cal4800Det node.
        private const int DiagMuxCal4800DetLatchValue = 0x14;           // diagnostic mux setting to read Cal 4800MHz FeedBack signal on Cal4800Det node.

        private const double DiagMuxCal50ALCVoltageScaling = 3.15;      // return from 50MHz cal board is 0-1Volt, signal is fed back through an amplifier
        private const int DiagMuxCal50ALCLatchValue = 0x12;            // diagnostic mux setting to read Cal 50MHz A/P signal on Assist3 node.
        private const double DiagMuxCal50DetVoltageScaling = 1.0;       // diagnostic mux setting to read Cal 50MHz FeedBack signal on Cal50Det node.
        private const int DiagMuxCal50DetLatchValue = 0x11;            // diagnostic mux setting to read Cal 50MHz FeedBack signal on Cal50Det node.

        /// <summary>
        /// The DC sense and drive nodes are read with a scaling of 1.0, and an offset and gain are
        /// then applied in the CalDC voltage properties.
        /// </summary>
        private const int DiagMuxCalDCSenseLatchValue = 0x17;
        private const int DiagMuxCalDCDriveLatchValue = 0x16;

        private const int DiagMuxCal322CombLatchValue = 0x13;            // diagnostic mux setting to read Ref Sw RefLevel A & 322MHz A/P signal on Assist1 node.
        private const double DiagMuxCal322CombScaling = 0.0061929;       // return from 322MHZ comb is 0-3.3Volts (2.2Volt Reference-1.1 Voltage divider)

        // The DAC  conversion is not included here, sined the A0D converter resistor divider circuitry is below the highest hole count it. 
        private const double DiagADCCountToVoltScaling = 0.00122073;
		#endregion

        #region Properties

        /// <summary>
        /// Each testpoint property selects its mux input and samples the ADC on every get, so
        /// reading one leaves DiagMuxLatch on that input. Example: an ADC count of 1000 on the 4800
        /// ALC node gives 1000 * 0.00122073 * 3.15 ≈ 3.845 V.
        /// </summary>
        [AnalogDebugTestpoint("Cal322CombDriveVolts")]
        public virtual double Cal322CombDriveVoltage { get { return ReadDiagADC(DiagMuxCal322CombLatchValue, DiagMuxCal322CombScaling); } }

        [AnalogDebugTestpoint("Cal4800ALCDriveVolts")]
        public virtual double Cal4800ALCDriveVoltage { get { return ReadDiagADC(DiagMuxCal4800ALCLatchValue, DiagMuxCal4800ALCVoltageScaling); } }

        [AnalogDebugTestpoint("Cal4800DetVolts")]
        public virtual double Cal4800DetVoltage { get { return ReadDiagADC(DiagMuxCal4800DetLatchValue, DiagMuxCal4800DetVoltageScaling); } }

        [AnalogDebugTestpoint("Cal50ALCDriveVolts")]
        public virtual double Cal50ALCDriveVoltage { get { return ReadDiagADC(DiagMuxCal50ALCLatchValue, DiagMuxCal50ALCVoltageScaling); } }

        [AnalogDebugTestpoint("Cal50DetVolts")]
        public virtual double Cal50DetVoltage { get { return ReadDiagADC(DiagMuxCal50DetLatchValue, DiagMuxCal50DetVoltageScaling); } }

        /// <summary>
        /// Subtracts a fixed offset from the unscaled ADC voltage and multiplies by a gain.
        /// Example: a count of 2500 gives 3.0518 V, then (3.0518 - 2.542) * 5.6529 ≈ 2.882 V;
        /// counts below about 2082 give negative results.
        /// </summary>
        [AnalogDebugTestpoint("CalDCDriveVolts")]
        public virtual double CalDCDriveVoltage { get { return (ReadDiagADC(DiagMuxCalDCDriveLatchValue, 1.0) - 2.542) * 5.6529; } }


        /// <summary>
        /// Same form as CalDCDriveVoltage but with its own offset (2.546) and gain (5.6995).
        /// </summary>
        [AnalogDebugTestpoint("CalDCSenseVolts")]
        public virtual double CalDCSenseVoltage { get { return (ReadDiagADC(DiagMuxCalDCSenseLatchValue, 1.0) - 2.546) * 5.6995; } }


        /// <summary>
        /// A null or unbound latch also reads back as 0, so 0 does not prove that the DAC is at
        /// zero.
        /// </summary>
        public virtual int Cal322CombDriveLevel
        {
            get
            {
                int level = 0;
                if(Cal322VGADriveLevelLatch != null && Cal322VGADriveLevelLatch.Bound)
                    Cal322VGADriveLevelLatch.Get(ref level);
                return level;
            }
            set
            {
                // Every write drives the latch to 0, waits 2 µs and then writes the new value,
                // even when the new value equals the current one; writes to an unbound latch are
                // dropped silently.
                if(Cal322VGADriveLevelLatch != null && Cal322VGADriveLevelLatch.Bound)
				{
					Cal322VGADriveLevelLatch.Set(0);
					SystemTimer.Tarry(0.000002);
                    Cal322VGADriveLevelLatch.Set(value);
				}
            }
        }

        public virtual int Cal4800ALCDriveLevel
        {
            get
            {
                int level = 0;
                if (Cal4800ALCDriveLevelLatch != null && Cal4800ALCDriveLevelLatch.Bound)
                    Cal4800ALCDriveLevelLatch.Get(ref level);
                return level;
            }
            set
            {
                if (Cal4800ALCDriveLevelLatch != null && Cal4800ALCDriveLevelLatch.Bound)
				{
					Cal4800ALCDriveLevelLatch.Set(0);
					SystemTimer.Tarry(0.000002);
                    Cal4800ALCDriveLevelLatch.Set(value);
				}
            }
        }

        /// <summary>
        /// Unlike the other three drive levels, this setter writes the value directly, without the
        /// step through zero.
        /// </summary>
        public virtual int Cal50ALCDriveLevel
        {
            get
            {
                int level = 0;
                if (Cal50ALCDriveLevelLatch != null && Cal50ALCDriveLevelLatch.Bound)
                    Cal50ALCDriveLevelLatch.Get(ref level);
                return level;
            }
            set
            {
                if (Cal50ALCDriveLevelLatch != null && Cal50ALCDriveLevelLatch.Bound)
                    Cal50ALCDriveLevelLatch.Set(value);
            }
        }

        public virtual int CalDCDriveLevel
        {
            get
            {
                int level = 0;
                if (CalDCDriveLevelLatch != null && CalDCDriveLevelLatch.Bound)
                    CalDCDriveLevelLatch.Get(ref level);
                return level;
            }
            set
            {
                if (CalDCDriveLevelLatch != null && CalDCDriveLevelLatch.Bound)
				{
					CalDCDriveLevelLatch.Set(0);
					SystemTimer.Tarry(0.000002);
                    CalDCDriveLevelLatch.Set(value);
				}
            }
        }

        /// <summary>
        /// These targets hold the last values loaded from cal-file rows and are 0 until an event
        /// arrives. Init applies three of them, but it sets the 322 comb level to 0 rather than to
        /// its target.
        /// </summary>
        public virtual int Cal322CombDriveLevelTarget { get { return m_Cal322CombDriveLevelTarget; } }
        public virtual int Cal4800ALCDriveLevelTarget { get { return m_Cal4800ALCDriveLevelTarget; } }
        public virtual int Cal50ALCDriveLevelTarget { get { return m_Cal50ALCDriveLevelTarget; } }
        public virtual int CalDCDriveLevelTarget { get { return m_CalDCDriveLevelTarget; } }

        /// <summary>
        /// 45 is the default until row 2 of the 50 MHz or 4800 MHz calibrator-level file arrives.
        /// </summary>
        private double m_Cal4800MHzAmplitudeTarget = 45;	// dBm

        private double m_Cal50MHzAmplitudeTarget = 45;	// dBm

        private double m_Cal4800TempDrift = 0.0;	// dB/DegC

        private double m_Cal4800TempAtTimeOfCal = 0.0;	// DegC

        private double m_Cal50MHzTempAtTimeOfCal = 0.0;	// DegC

        private double m_Cal50MHzTempDrift = 0.0;	// dB/DegC

        /// <summary>
        /// Set from row 1 of the SystemTemperature cal file, and used only by the 4800 MHz
        /// compensation.
        /// </summary>
        private double m_CurrentTemperature = 0.0;	// DegC

        public virtual double CurrentTemperature 
        {
            get {return m_CurrentTemperature;}
            set 
            {
                if(m_CurrentTemperature != value)
                {
                    m_CurrentTemperature = value;
                }
            }
        }

        public virtual double Cal4800DriftDBperDegC
        {
            get {return m_Cal4800TempDrift;}
            set 
            {
                if (m_Cal4800TempDrift != value)
                {
                    m_Cal4800TempDrift = value;
                }
            }
        }

        public virtual double Cal4800Temperature
        {
            get { return m_Cal4800TempAtTimeOfCal; }
        }
        /// <summary>
        /// Example: the current temperature is 35, the cal temperature is 25 and the drift is 0.02
        /// dB/°C. Then (35 - 25) * -0.02 = -0.2 dB, so Cal4800MHzAmplitudeTarget reads 44.8 against
        /// a stored 45.
        /// </summary>
        public virtual double Cal4800TempCompensation { get { return (CurrentTemperature - m_Cal4800TempAtTimeOfCal) * (-1.0 * Cal4800DriftDBperDegC); } }    // dB

        /// <summary>
        /// The getter returns the compensated value but the setter stores the raw one, so writing
        /// back a value that was read folds the current compensation into the stored target.
        /// </summary>
        public virtual double Cal4800MHzAmplitudeTarget 
        {
            get {return m_Cal4800MHzAmplitudeTarget + Cal4800TempCompensation;}
            set
            {
                if (m_Cal4800MHzAmplitudeTarget != value)
                {
                    m_Cal4800MHzAmplitudeTarget = value;
                }
            }
        }

        /// <summary>
        /// Returned without any temperature compensation; the 50 MHz drift and cal temperature are
        /// stored and exposed separately.
        /// </summary>
        public virtual double Cal50MHzAmplitudeTarget
        {
            get {return m_Cal50MHzAmplitudeTarget;}
            set
            {
                if (m_Cal50MHzAmplitudeTarget != value)
                {
                    m_Cal50MHzAmplitudeTarget = value;
                }
            }
        }

		/// <summary>
		/// Example: with a target of 45 and a nominal RFIO gain of 10 dB, this returns 55; without
		/// an RFIOControl it returns 45.
		/// </summary>
		public double Cal50MHzECalAmplitudeTarget
		{
			get
			{
				double ret = Cal50MHzAmplitudeTarget;
				if(m_RFIOControl != null)
				{
					ret += m_RFIOControl.NominalRfioGainIndB;
				}
				return ret;
			}
		}

        public virtual double Cal50MHzDriftDBperDegC
        {
            get {return m_Cal50MHzTempDrift;}
            set {m_Cal50MHzTempDrift = value;}
        }

        public virtual double Cal50MHzTemperature
        {
            get {return m_Cal50MHzTempAtTimeOfCal;}
        }

        /// <summary>
        /// Each control method overwrites this value just before the selection or state setter
        /// queues it, so the time queued is the one set by the last control step that ran.
        /// </summary>
        public virtual uint CalSwitchSettlingTimeInMilliSecs
        {
            get { return m_CalSwitchSettlingTimeInMilliSecs; }
            set { m_CalSwitchSettlingTimeInMilliSecs = value; }
        }
        private uint m_CalSwitchSettlingTimeInMilliSecs = 8;
		#endregion


        /// <summary>
        /// Values are numbered from 0 in declaration order. CalDC, both wideband noise sources,
        /// Cal4800Comb, Cal22pt5MHzComb and BBCLoopThru have no case in enableCalSignal or
        /// disableCalSignal. Selecting them changes no hardware and leaves the settling time as it
        /// was.
        /// </summary>
        public enum CalSignalTypes
        {
            CalNoSignal = 0,
            CalDC,
            Cal50MHzCw,
            Cal322MHzComb,
            Cal4800MHzCw,
            Cal50MHzCwECal,
            Cal322MHzCombECal,
            Cal322MHzCombForAlign,
            CalWideBandNoiseSource,
            CalWideBandNoiseSourceECal,
            Cal4800Comb,
            CalWideBandStepCal,
            Cal300MHzCw,				//used to be referred to as, Cal322pt5MHzCw
            Cal22pt5MHzComb,
            CalToronado2StepCal,
            CalWideBandCw,
            Cal300MHzCwEcal,
            /// <summary>
            /// Base band converter loop through; the cable is permanently connected, so there is
            /// nothing to switch.
            /// </summary>
            BBCLoopThru,
        }

        /// <summary>
        /// disableCalSignal reads this field before CalSignalSelection overwrites it, so the source
        /// that is switched off is the one that was switched on.
        /// </summary>
        private CalSignalTypes m_CalSignalSelection = CalSignalTypes.CalNoSignal;

        // All set and get properties are done through these functions.  
        // A strong preference exists for keeping library actions at the lowest library and function level possible.  
        // Therefore these functions are maintained under separate structure from the Instrument structure.
        // CalSignalState indicates whether a cal signal is defined and that signal will be used as the calibration
        // signal.  If CalActiveState is not CalNoSource then CalSignalState might be false.
        //
        // A cal signal maybe active as well as being defined in the case of auto cal.
        private bool m_CalSignalState = false;

        /// <summary>
        /// Drive-level targets loaded from cal-file rows; each event handler also writes its target
        /// to the hardware at once.
        /// </summary>
        private int m_Cal4800ALCDriveLevelTarget = 0;
        private int m_Cal50ALCDriveLevelTarget = 0;
        private int m_Cal322CombDriveLevelTarget = 0;
        private int m_CalDCDriveLevelTarget = 0;

        /// <summary>
        /// Sets the same defaults that the field initializers give.
        /// </summary>
        public CalSignals()
        {
            m_Cal4800TempDrift = 0.0;    // dB/DegC

            m_Cal4800TempAtTimeOfCal = 0.0;    // DegC

            m_Cal50MHzTempAtTimeOfCal = 0.0;    // DegC

            m_Cal50MHzTempDrift = 0.0;    // dB/DegC
        }

        #region LogicalHW Implementation
        /// <summary>
        /// The ten required latches are bound first. The optional hardware is fetched with as, so a
        /// missing name or a different type leaves the reference null.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            Cal4800AmpPwrLatch.Bind(hwMgr);
            Cal4800Switch0Latch.Bind(hwMgr);
            Cal4800Switch1Latch.Bind(hwMgr);
            Cal4800ALCDriveLevelLatch.Bind(hwMgr);
            DiagMuxLatch.Bind(hwMgr);
            DiagADCChan2Latch.Bind(hwMgr);
            Cal50ALCDriveLevelLatch.Bind(hwMgr);
            Cal322VGADriveLevelLatch.Bind(hwMgr);
            Cal50Or322SwitchLatch.Bind(hwMgr);
            CalDCDriveLevelLatch.Bind(hwMgr);

            // Non required latches
            m_ECalSwitch = hwMgr.GetHardware("ECalSwitch") as BasicSwitch;
            m_Cal322AmpSwitch = hwMgr.GetHardware("Cal322AmpSwitch") as BasicSwitch;
            m_RFIOControl = hwMgr.GetHardware("RFIOControl") as RFIOControl;
            m_Ecal50MhzCwSignal = hwMgr.GetHardware("ECal50MHzCwSignal") as SignalRouting;

            // Managed setup - initialize from CalCalFile
            BasicCalFile CalFile = AlignDataFactory.Instance.GetCalFile("CalibratorLevel50MHz") as BasicCalFile;
            // CalFile is reused for each lookup. A missing cal file skips only its own
            // subscription, and the values that file feeds keep their defaults.
            if (CalFile != null)
                CalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(CalibratorLevel50MHzRowChanged);

            CalFile = AlignDataFactory.Instance.GetCalFile("CalibratorLevel4800MHz") as BasicCalFile;
            if (CalFile != null)
                CalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(CalibratorLevel4800MHzRowChanged);

            CalFile = AlignDataFactory.Instance.GetCalFile("ReferenceMiscellaneous") as BasicCalFile;
            if (CalFile != null)
                CalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ReferenceMiscellaneousRowChanged);

            CalFile = AlignDataFactory.Instance.GetCalFile("CalibratorTempDrift4800MHz") as BasicCalFile;
            if (CalFile != null)
                CalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(CalibratorTempDrift4800MHzRowChanged);

            CalFile = AlignDataFactory.Instance.GetCalFile("CalibratorTempDrift50MHz") as BasicCalFile;
            if (CalFile != null)
                CalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(CalibratorTempDrift50MHzRowChanged);

            CalFile = AlignDataFactory.Instance.GetCalFile("SystemTemperature") as BasicCalFile;
            if (CalFile != null)
                CalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SystemTemperatureRowChanged);
        }

        /// <summary>
        /// Setting m_sync makes the selection, state and drive-level setters act even when a value
        /// is unchanged, so the hardware is put into a known state. It is cleared at the end so
        /// later writes skip unchanged values again.
        /// </summary>
        public override void Init()
        {
            m_sync = true;
            // If CalSignalState is already true, this disables the previous selection, enables
            // CalNoSignal (settling time 0) and queues 0 ms. If CalSignalState is false, only the
            // field changes.
            CalSignalSelection = CalSignalTypes.CalNoSignal;
            Cal322CombDriveLevel = 0;
            // Drive levels go to their loaded targets, or to 0 if no cal-file row has arrived yet.
            Cal50ALCDriveLevel = Cal50ALCDriveLevelTarget;
            Cal4800ALCDriveLevel = Cal4800ALCDriveLevelTarget;
            CalDCDriveLevel = CalDCDriveLevelTarget;
            m_sync = false;
        }
        #endregion
        public CalSignalTypes CalSignalSelection
        {
            get { return m_CalSignalSelection; }
            set
            {
                // When the state is on, the old source is disabled before the field changes and
                // the new one enabled after it. Example: going from Cal50MHzCw to Cal4800MHzCw
                // sets the settling time to 8 and then 100, and 100 ms is queued. When the state
                // is off, only the selection is stored, and the hardware follows when
                // CalSignalState is set true.
                if (m_CalSignalSelection != value || m_sync == true) // don't set unchanged values
                {
                    if (CalSignalState)
                    {
                        disableCalSignal(m_CalSignalSelection);
                        m_CalSignalSelection = value;
                        enableCalSignal(m_CalSignalSelection);

                        HadsHardwareSettling.Instance.QueueSettlingTimemSec(CalSwitchSettlingTimeInMilliSecs);
                    }
                    else
                    {
                        m_CalSignalSelection = value;
                    }
                }
            }
        }

        public virtual bool CalSignalState
        {
            get
            {
                return m_CalSignalState;
            }
            set
            {
                // Turning the state on enables the current selection and turning it off disables
                // it; either way the settling time set by that control step is queued.
                if ((m_CalSignalState != value) || (m_sync == true)) // don't set unchanged values
                {
                    m_CalSignalState = value;

					if(value)
					{
						{
							enableCalSignal(CalSignalSelection);
                            HadsHardwareSettling.Instance.QueueSettlingTimemSec(CalSwitchSettlingTimeInMilliSecs);
						}
					}
					else
					{
						{
							disableCalSignal(CalSignalSelection);
                            HadsHardwareSettling.Instance.QueueSettlingTimemSec(CalSwitchSettlingTimeInMilliSecs);
						}
					}
                }
            }
        }

        #region Protected Functions
        /// <summary>
        /// Writes 1 to Cal50Or322SwitchLatch to enable the 50 MHz CW path and 0 to disable it; the
        /// settling time is 8 ms.
        /// </summary>
        protected virtual void cal50MHzCwControl(bool state)
        {
            if (state)
            {
                Cal50Or322SwitchLatch.Set(0x01);	// special direction switch open
            }
            else
            {
                Cal50Or322SwitchLatch.Set(0x00);	// special direction switch closed
            }
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Same steps as cal322MHzCombControl. It writes a fixed level of 2048, not
        /// Cal322CombDriveLevelTarget, through the setter that steps through zero, and it writes 0
        /// on disable.
        /// </summary>
        protected virtual void cal300MHzCwControl(bool state)
        {
            if (state)
            {
                if (m_Cal322AmpSwitch != null)
                    m_Cal322AmpSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                Cal322CombDriveLevel = 2048;  // amplitude value of 2048 is 1.1 Volts
            }
            else
            {
                if (m_Cal322AmpSwitch != null)
                    m_Cal322AmpSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                Cal322CombDriveLevel = 0;
            }
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Unsupported paths only log a critical trace. They change neither the hardware nor the
        /// settling time, so the time queued afterwards is whatever the previous step left. Being
        /// virtual, they can be replaced by a derived class.
        /// </summary>
        protected virtual void cal300MHzCwEcalControl(bool state)
        {
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "CalSignals::cal300MHzCwEcalControl: Please upgrade your Reference board");
        }

        protected virtual void cal322MHzCombControl(bool state)
        {
            if (state)
            {
                if (m_Cal322AmpSwitch != null)
                    m_Cal322AmpSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                Cal322CombDriveLevel = 2048;  // amplitude value of 2048 is 1.1 Volts
            }
            else
            {
                if (m_Cal322AmpSwitch != null)
                    m_Cal322AmpSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                Cal322CombDriveLevel = 0;
            }
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Sets all three 4800 MHz latches together and asks for 100 ms of settling, the longest
        /// time set in this class.
        /// </summary>
        protected virtual void cal4800MHzCwControl(bool state)
        {
            if (state)
            {
                Cal4800AmpPwrLatch.Set(0x00000001);
                Cal4800Switch0Latch.Set(0x00000001);
                Cal4800Switch1Latch.Set(0x00000001);
            }
            else
            {
                Cal4800AmpPwrLatch.Set(0x00000000);
                Cal4800Switch0Latch.Set(0x00000000);
                Cal4800Switch1Latch.Set(0x00000000);
            }
            CalSwitchSettlingTimeInMilliSecs = 100;
        }

        protected virtual void cal322MHzCombECalControl(bool state)
        {
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "CalSignals::cal322MHzCombECalControl: FreqRef P1 does not support routing 322.5 MHz Comb to ECal port");
        }

        protected virtual void cal322MHzCombForAlignControl(bool state)
        {
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "CalSignals::cal322MHzCombForAlignControl: FreqRef P1 does not support routing 322.5 MHz Comb to ECal port");
        }

        protected virtual void calWideBandStepCalControl(bool state)
        {
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "CalSignals::calWideBandStepCalControl: Please upgrade your Reference board");
        }

        protected virtual void calToronado2StepCalControl(bool state)
        {
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "CalSignals::calToronado2StepCalControl: Please upgrade your Reference board");
        }

        protected virtual void calWideBandCwControl(bool state)
        {
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "CalSignals::calWideBandCwControl: Please upgrade your Reference board");
        }

        /// <summary>
        /// Dispatches to the control method for each supported signal. CalNoSignal only sets the
        /// settling time to 0, and unlisted signal types do nothing.
        /// </summary>
        protected virtual void enableCalSignal(CalSignalTypes whichCalSignal)
        {
            switch (whichCalSignal)
            {
                case CalSignalTypes.CalNoSignal:
                    {
                        CalSwitchSettlingTimeInMilliSecs = 0;
                        break;
                    }
                    case CalSignalTypes.Cal50MHzCw:
                    {
                        cal50MHzCwControl(true);
                        break;
                    }
				case CalSignalTypes.Cal300MHzCw:
					{
						cal300MHzCwControl(true);
						break;
					}
					case CalSignalTypes.Cal322MHzComb:
                    {
                        cal322MHzCombControl(true);
                        break;
                    }
                    case CalSignalTypes.Cal4800MHzCw:
                    {
                        cal4800MHzCwControl(true);
                        break;
                    }

                case CalSignalTypes.Cal322MHzCombECal:
                    {
                        cal322MHzCombECalControl(true);
                        break;
                    }
				case CalSignalTypes.Cal50MHzCwECal:
					{
						// The route is optional; when Bind did not find "ECal50MHzCwSignal" no
						// hardware changes and the settling time keeps its last value.
						if (m_Ecal50MhzCwSignal != null)
						{
							m_Ecal50MhzCwSignal.EnableRoute(true);
							CalSwitchSettlingTimeInMilliSecs = (uint)m_Ecal50MhzCwSignal.SettlingInMillisecs;
						}
						break;
					}
                    case CalSignalTypes.Cal322MHzCombForAlign:
                    {
                        cal322MHzCombForAlignControl(true);
                        break;
                    }

                    case CalSignalTypes.CalWideBandStepCal:
                    {
                        calWideBandStepCalControl(true);
                        break;
                    }

                    case CalSignalTypes.CalToronado2StepCal:
                    {
                        calToronado2StepCalControl(true);
                        break;
                    }

                    case CalSignalTypes.CalWideBandCw:
                    {
                        calWideBandCwControl(true);
                        break;
                    }
                    case CalSignalTypes.Cal300MHzCwEcal:
                    {
                        cal300MHzCwEcalControl(true);
                        break;
                        }
                    default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Mirrors enableCalSignal with false, so each supported source is turned off by the same
        /// method that turned it on.
        /// </summary>
        protected virtual void disableCalSignal(CalSignalTypes whichCalSignal)
        {
            switch (whichCalSignal)
            {
                case CalSignalTypes.CalNoSignal:
                    {
                        CalSwitchSettlingTimeInMilliSecs = 0;
                        break;
                    }
                    case CalSignalTypes.Cal50MHzCw:
                    {
                        cal50MHzCwControl(false);
                        break;
                    }
				case CalSignalTypes.Cal300MHzCw:
					cal300MHzCwControl(false);
					break;
					case CalSignalTypes.Cal322MHzComb:
                        cal322MHzCombControl(false);
                        break;
                    case CalSignalTypes.Cal4800MHzCw:
                        cal4800MHzCwControl(false);
                        break;
                    case CalSignalTypes.Cal322MHzCombECal:
                        cal322MHzCombECalControl(false);
                        break;
					case CalSignalTypes.Cal50MHzCwECal:
						{
							if (m_Ecal50MhzCwSignal != null)
							{
								m_Ecal50MhzCwSignal.EnableRoute(false);
								CalSwitchSettlingTimeInMilliSecs = (uint)m_Ecal50MhzCwSignal.SettlingInMillisecs;
							}
							break;
						}
                    case CalSignalTypes.Cal322MHzCombForAlign:
                        cal322MHzCombForAlignControl(false);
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
                    case CalSignalTypes.Cal300MHzCwEcal:
                        cal300MHzCwEcalControl(false);
                        break;
                    default:
                        break;
            }
        }
		#endregion

		#region private functions
		/// <summary>
		/// Selects the mux input and then reads the ADC at once, with no wait between the two
		/// steps. Example: a count of 2048 on the 322 comb node gives 2048 * 0.00122073 * 0.0061929
		/// ≈ 0.0155.
		/// </summary>
		private double ReadDiagADC(int diagMuxSelection, double scalingValue)
		{
			uint adcValue = 0;
			DiagMuxLatch.Set(diagMuxSelection);
			DiagADCChan2Latch.Get(ref adcValue);
			return (double)adcValue * DiagADCCountToVoltScaling * scalingValue;
		}
		#endregion

        #region calfile event handling
        /// <summary>
        /// Row 1 is the ALC drive target, cast to int so that the fraction is dropped (1234.7
        /// becomes 1234), and is written to the hardware at once. Row 2 is the amplitude target and
        /// row 3 the cal temperature; other rows are ignored.
        /// </summary>
        private void CalibratorLevel50MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int idx = e.Index;
            double val = e.Value;
            switch (idx)
            {
                case 1:
                    m_Cal50ALCDriveLevelTarget = (int)val;
                    Cal50ALCDriveLevel = m_Cal50ALCDriveLevelTarget;
                    break;

                case 2:
                    Cal50MHzAmplitudeTarget = val;
                    break;

                case 3:
                    m_Cal50MHzTempAtTimeOfCal = val;
                    break;

                default:
					break;
			}
        }

        /// <summary>
        /// Same row layout as the 50 MHz file. The row 2 value becomes the stored base target, and
        /// temperature compensation is added to it when read.
        /// </summary>
        private void CalibratorLevel4800MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int idx = e.Index;
            double val = e.Value;
            switch (idx)
            {
                case 1:
                    m_Cal4800ALCDriveLevelTarget = (int)val;
                    Cal4800ALCDriveLevel = m_Cal4800ALCDriveLevelTarget;
                    break;

                case 2:
                    Cal4800MHzAmplitudeTarget = val;
                    break;

                case 3:
                    m_Cal4800TempAtTimeOfCal = val;
                    break;

                default:
					break;
			}
        }

        /// <summary>
        /// The value is cast to int before the switch. Row 1 sets and applies the DC drive level,
        /// and row 2 sets and writes the 322 comb level, even when no 322 signal is enabled.
        /// </summary>
        private void ReferenceMiscellaneousRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int idx = e.Index;
            int val = (int)e.Value;
            switch (idx)
            {
                case 1:
                    m_CalDCDriveLevelTarget = val;
                    CalDCDriveLevel = m_CalDCDriveLevelTarget;
                    break;

                case 2:
                    m_Cal322CombDriveLevelTarget = val;
                    Cal322CombDriveLevel = m_Cal322CombDriveLevelTarget;
                    break;
            }
        }

        /// <summary>
        /// Only row 1 is used; it sets the 4800 MHz drift that Cal4800TempCompensation multiplies.
        /// </summary>
        private void CalibratorTempDrift4800MHzRowChanged(object send, CalFileChangedEventArgs e)
        {
            if (e.Index == 1)
                Cal4800DriftDBperDegC = e.Value;
        }

        /// <summary>
        /// Only row 1 is used; the 50 MHz drift is stored but no property in this class applies it.
        /// </summary>
        private void CalibratorTempDrift50MHzRowChanged(object send, CalFileChangedEventArgs e)
        {
            if (e.Index == 1)
                Cal50MHzDriftDBperDegC = e.Value;
        }

        /// <summary>
        /// Only row 1 is used; it updates CurrentTemperature, which changes
        /// Cal4800MHzAmplitudeTarget on its next read.
        /// </summary>
        private void SystemTemperatureRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int rowIdx = e.Index;
            double curValue = e.Value;
            if (rowIdx == 1)
                CurrentTemperature = curValue;
        }
        #endregion
    }

    /// <summary>
    /// IFPath selections requires some hardware calisthenics and needs support from
    /// both firmware and the PhysicsLayer.  IFPath selections is part of the LogicalMeasHW
    /// so that there must be one separate object for each receiver.
    /// </summary>
    public class IFPathSelection
    {
        /// <summary>
        /// Route returned as given by AnalogIFSignalRoute; this class does not switch it.
        /// </summary>
        private AifSignalRoute m_AifSignalRoute;

        /// <summary>
        /// First LO number for this path
        /// </summary>
        private double m_FirstIFFrequency;
        /// <summary>
        /// When non-null, this list replaces m_FirstIFFrequency in FirstIFFrequency, and
        /// m_FirstIFFrequency is then ignored everywhere.
        /// </summary>
        private double[] m_FirstIFFrequencyList;
        /// <summary>
        /// Index into m_FirstIFFrequencyList. It starts at 0 and is changed only through
        /// SetCurrentIfFrequency, which checks its range.
        /// </summary>
        private uint m_CurrentIFFrequency;

        /// <summary>
        /// Constructor for a path that has only one IF frequency
        /// </summary>
        /// <param name="aifSignalRoute"></param>
        /// <param name="firstIfFrequency"></param>
        public IFPathSelection(AifSignalRoute aifSignalRoute, double firstIfFrequency, double[] firstIfFrequencyList)
        {
            // The list is stored without a check. With an empty non-null list, FirstIFFrequency
            // throws on index 0 and SetCurrentIfFrequency rejects every index.
            m_AifSignalRoute = aifSignalRoute;
            m_FirstIFFrequency = firstIfFrequency;
            m_FirstIFFrequencyList = firstIfFrequencyList;
            m_CurrentIFFrequency = 0;
        }

        /// <summary>
        /// Returns the highest first if frequency found in either m_FirstIFFrequency or m_FirstIFFrequencyList
        /// </summary>
        public double HighestFirstIFFrequency
        {
            get
            {
                // A non-null list returns its largest entry, and an empty list returns 0.0; only a
                // null list returns m_FirstIFFrequency. Example: {1.5e9, 5.1e9, 3.2e9} gives
                // 5.1e9.
                double highestFirstIfFreq = 0.0;
                if (m_FirstIFFrequencyList != null)
                {
                    if (m_FirstIFFrequencyList.Length > 0)
                    {
                        highestFirstIfFreq = m_FirstIFFrequencyList[0];
                        foreach (double d in m_FirstIFFrequencyList)
                        {
                            if (d > highestFirstIfFreq)
                                highestFirstIfFreq = d;
                        }
                    }
                }
                else
                {
                    highestFirstIfFreq = m_FirstIFFrequency;
                }
                return highestFirstIfFreq;
            }
        }
        /// <summary>
        /// This object controls both an input and output switch 
        /// tied to the AIF input signal.
        /// </summary>
        public AifSignalRoute AnalogIFSignalRoute { get { return m_AifSignalRoute; } }

        /// <summary>
        /// 1st LO number for this path in use based on what has been passed to Set First IF Frequency
        /// </summary>
        public double FirstIFFrequency
        {
            get
            {
                // A null list always returns the single frequency; otherwise the entry at the
                // current index is returned.
                if (m_FirstIFFrequencyList == null)
                    return m_FirstIFFrequency;
                return m_FirstIFFrequencyList[m_CurrentIFFrequency];
            }
        }

        public void SetCurrentIfFrequency(uint which)
        {
            // The && tests bind before the ||. With no list, only index 0 is accepted; with a list
            // of length 3, indexes 0 to 2 pass and 3 throws ArgumentException, leaving the current
            // index unchanged.
            if (m_FirstIFFrequencyList == null && which > 0 ||
                m_FirstIFFrequencyList != null && which >= m_FirstIFFrequencyList.Length)
                throw new System.ArgumentException("Current IF out of range");
            m_CurrentIFFrequency = which;
        }
    }

}
