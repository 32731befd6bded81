/*
 * Tracks probes on the I, IBar, Q and QBar baseband inputs: it senses connection through
 * resistor-ID latches, reads model and serial text from a probe EEPROM, looks up per-probe
 * settings and calibration in the "Probes" cal file, and drives coupling latches, offset DACs and
 * input routing. Bind must run first, because it binds the latches and creates the per-port arrays
 * that every other method indexes. Init then arms the SRQ interrupt and scans each port. Later
 * plug events flow from StatusInterrupt to HandleSRQ to SetupProbeConnectionState, which update
 * the shared connection arrays and notify the status reporter.
 */
namespace HADS {
	using System;
	using System.Collections;

	using System.Text;
	using System.IO;
	using System.Linq;
	using System.Data.Objects.DataClasses;

	using Agilent.Common.LogicalHardware;
	using Agilent.Common.LogicalHardware.Measurement;
	using Agilent.Common.PhysicalHardware;
	using Agilent.Common.PhysicalHardware.ReceiverAPI;
	using Agilent.Physics.Logging;
	using Agilent.Physics.Diagnostics;
	using Agilent.Physics.Timing;
	using Agilent.Physics.ProxyObject.Hardware;
	using Agilent.SA.VisLogger;


	using Agilent.CommonBaseband.HWControl;
	using Agilent.SAPhysics;
	using Agilent.SAPhysics.BBIQ;
	using Agilent.SAPhysics.AlignData;
	using Agilent.SAPhysics.AlignData.CalFiles;

	public class BBIQProbeManager : ProbeManager
	{
		/// <summary>
		/// Bit positions in the interrupt status, enable and clear registers; bit 0x01 is the
		/// SRQEnable bit of StatusBitsEnable, so the four per-path bits start at 0x02 and
		/// ProbeConnectionChange combines them into 0x1E.
		/// </summary>
		protected enum StatusBits : int { IProbeConnectionChange = 0x02,
			IBarProbeConnectionChange = 0x04,
			QProbeConnectionChange = 0x08,
			QBarProbeConnectionChange = 0x10,
			ProbeConnectionChange = IProbeConnectionChange | IBarProbeConnectionChange | QProbeConnectionChange | QBarProbeConnectionChange };
		protected enum StatusBitsEnable : int {SRQEnable = 0x01 };
		public Latch InterruptsStatusLatch;
		public Latch SRQ_StatusLatch;
		public Latch InterruptsEnableLatch;
		public Latch SRQ_EnableLatch;
		public Latch InterruptsClearLatch;
		public Latch RealTimeStatusLatch;
		public Latch IProbeResistorIdLatch;
		public Latch IBarProbeResistorIdLatch;
		public Latch QProbeResistorIdLatch;
		public Latch QBarProbeResistorIdLatch;
		public Latch ProbeEepromAddressLatch;
		public Latch IProbeEepromDataLatch;
		public Latch QProbeEepromDataLatch;
		public Latch IProbeClockLatch;
		public Latch IProbeDataLatch;
		public Latch QProbeClockLatch;
		public Latch QProbeDataLatch;
		/// <summary>
		/// Bus controller whose SRQnInterrupt event delivers status interrupts; when the hardware
		/// manager returns none for this Suffix, no handler is attached and no SRQ-driven
		/// connection updates happen.
		/// </summary>
		protected ILBControl m_BusCtrl;
		/// <summary>
		/// Interrupt sources enabled in hardware, always kept without the SRQEnable bit; while it
		/// is zero StatusInterrupt ignores every event.
		/// </summary>
		protected uint m_SRQnMask;
		protected IBBIQSignalRoute m_BBIQSignalRoute;
		protected Dac16Bit m_BBIQIProbeOffsetDac;
		protected Dac16Bit m_BBIQQProbeOffsetDac;
		protected Dac16Bit m_BBIQIVoltOffsetDac;
		protected Dac16Bit m_BBIQQVoltOffsetDac;
		protected ReceiverApiWrapper m_ReceiverApi;

/// <summary>
/// Value a resistor-ID latch reads with no probe present; CheckProbeId also returns it for a null
/// or unbound latch, and AddUnidentifiedProbe uses it as the ID of its placeholder probe.
/// </summary>
private const int m_probeDisconnectedID = 255;
/// <summary>
/// Resistor ID for which UpdateStateAndSetupHW reads model and serial from the probe EEPROM; any
/// other ID keeps model "None" and serial "0".
/// </summary>
private const int m_probeEepromID = 0x18;
/// <summary>
/// EEPROM addresses of the smart-check text and of the byte that selects a range, followed by the
/// two accepted range values and, for each, the start address of its model and serial strings.
/// </summary>
private const int m_probeEepromSmartCheckStart = 0xf3;
private const int m_probeEepromSelectedRangeStart = 0x1;
private const int m_probeEepromRange1 = 155;
private const int m_probeEepromRange1ModelStart = 0x79;
private const int m_probeEepromRange1SerialNumberStart = 0x8a;
private const int m_probeEepromRange2 = 220;
private const int m_probeEepromRange2ModelStart = 0x95;
private const int m_probeEepromRange2SerialNumberStart = 0xc9;


/// <summary>
/// Number of values stored after the filter coefficients in a calibration row: step magnitude,
/// delay and the 1153A measured offset.
/// </summary>
private const int m_extraValuesInFilterCoeffCalFiles = 3;
private const int sm_ProbeID_1153A = 0x19;
private const double sm_1153A_OffsetFactor = 0.0013;




/// <summary>
/// Kept so Shutdown can detach the same delegate that Bind attached.
/// </summary>
private EventHandler m_EventHandler = null;
private AlignDataFactory m_alignDataFactory = null;

// per instance of class
private Probe[] m_ConnectedProbesPerInputPort = null;
private int m_NumberOfInputPorts = 0;
/// <summary>
/// Per-port connected flag and changed-since-last-report flag, always passed together to the status
/// reporter; every place that updates a connected flag sets the change flag by comparing old and
/// new state.
/// </summary>
private bool[] m_probeConnectedPerInput = null;
private bool[] m_probeConnectionStateChangePerInput = null;
/// <summary>
/// Impedance per route input, sized by the route's NumberOfInputs rather than by the port count;
/// refilled from the current route before each probe setup so only one slot differs.
/// </summary>
private InputImpedanceEnum[] m_probeImpedance = null;
private HADS.BBIQSignalRouteEnums.BBIQInputEnum[]  m_inputPorts = null;
private ProbeCalFile m_ProbeCalFile = null;
/// <summary>
/// Step magnitude per route hash key, filled by StoreCableCalStepMagnitude and read by
/// GetProbeGainCompensation.
/// </summary>
private Hashtable m_stepMagnitudePerPathHT = null;

/// <summary>
/// Cal-file indices of the 1153A offset, delay and step magnitude; StoreCalibrationData sets them
/// to N+2, N+1 and N for N filter coefficients, so these starting values equal a store with 512
/// coefficients.
/// </summary>
private int m_probe_1153AMeasuredOffsetCalFileIndex = 514;
private int m_filterCoefficientDelayCalFileIndex = 513;
private int m_stepMagnitudeGainCalFileIndex = 512;



		public BBIQProbeManager()
			: base()
		{
			// With no source enabled, StatusInterrupt does nothing until SetupInterruptRegister
			// runs.
			m_SRQnMask = 0x0;
		}

		public override Probe[] ConnectedProbesPerInputPort { get {return m_ConnectedProbesPerInputPort;}}
		public override int NumberOfInputPorts { get {return m_NumberOfInputPorts;}}
		public override int ProbeID_1153A { get {return sm_ProbeID_1153A;}}

		/// <summary>
		/// Setting turns SRQ off, stores the value without SRQEnable, clears pending bits, then
		/// writes the mask plus SRQEnable to the enable latch; setting 0x1E stores 0x1E and writes
		/// 0x1F. A zero mask leaves SRQ disabled. Assigning the property to itself is how HandleSRQ
		/// re-arms the interrupt.
		/// </summary>
		protected uint InterruptEnableMask
		{
			get {return m_SRQnMask;}		// Board write only bit is false
			set {

				// disable interrupts during changes
				if ((this.SRQ_EnableLatch != null) && SRQ_EnableLatch.Bound) {
					SRQ_EnableLatch.Set(0x0);
				}

				// set new value
				m_SRQnMask = value & ~((uint) StatusBitsEnable.SRQEnable);			// SRQn board write only bit is false
				// Bits that are pending while the mask changes are cleared before the enable latch
				// is written.
				InterruptClear = 0x0;
				if ((m_SRQnMask != 0x0) &&
					(this.InterruptsEnableLatch != null) && InterruptsEnableLatch.Bound) {
					InterruptsEnableLatch.Set(m_SRQnMask | (uint) StatusBitsEnable.SRQEnable);
				}
			}
		}

		/// <summary>
		/// Reads the raw status; returns 0 when the latch is null or unbound, which HandleSRQ
		/// treats as SRQ not enabled.
		/// </summary>
		protected uint InterruptRegister
		{
			get
			{
				uint status = 0x0;
				if ((this.InterruptsStatusLatch != null) && InterruptsStatusLatch.Bound) {
					InterruptsStatusLatch.Get(ref status);
				}
				return status;
			}
		}

		/// <summary>
		/// Write-only: a nonzero value clears exactly those bits, while zero means clear every bit
		/// now set in the status register, writing nothing if none is set. SRQEnable is stripped
		/// first, so writing 0x01 alone behaves like writing 0.
		/// </summary>
		protected uint InterruptClear
		{
			set
			{
				value &= ~((uint) StatusBitsEnable.SRQEnable);
				if (value == 0x0) {
					value = InterruptRegister & ~((uint) StatusBitsEnable.SRQEnable);
					if ((0x0 == value) ||
						(this.InterruptsClearLatch == null) || !InterruptsClearLatch.Bound) {
// this can happen - no interrupt to clear and don't want to reenable
					} else {
						InterruptsClearLatch.Set(value);
					}
				} else {
					if ((this.InterruptsClearLatch != null) && InterruptsClearLatch.Bound) {
						InterruptsClearLatch.Set(value);
					}
				}
			}
		}

		/// <summary>
		/// Bind hardware objects
		/// </summary>
		/// <param name="hwMgr">
		/// HardwareManager reference
		/// </param>
		public override void Bind(HardwareManager hwMgr)
		{
			// setup HA access controls
			this.InterruptsStatusLatch.Bind(hwMgr);
			this.SRQ_StatusLatch.Bind(hwMgr);
			this.InterruptsEnableLatch.Bind(hwMgr);
			this.SRQ_EnableLatch.Bind(hwMgr);
			this.InterruptsClearLatch.Bind(hwMgr);
			this.RealTimeStatusLatch.Bind(hwMgr);
			this.IProbeResistorIdLatch.Bind(hwMgr);
			this.IBarProbeResistorIdLatch.Bind(hwMgr);
			this.QProbeResistorIdLatch.Bind(hwMgr);
			this.QBarProbeResistorIdLatch.Bind(hwMgr);
			this.ProbeEepromAddressLatch.Bind(hwMgr);
			this.IProbeEepromDataLatch.Bind(hwMgr);
			this.QProbeEepromDataLatch.Bind(hwMgr);
			this.IProbeClockLatch.Bind(hwMgr);
			this.IProbeDataLatch.Bind(hwMgr);
			this.QProbeClockLatch.Bind(hwMgr);
			this.QProbeDataLatch.Bind(hwMgr);

			// Each device is fetched with as, so a missing or differently typed device yields
			// null; the DAC and receiver fields are null-checked wherever they are used.
			m_BBIQSignalRoute = hwMgr.GetHardware("BBIQSignalRoute") as IBBIQSignalRoute;
			m_BBIQIProbeOffsetDac = hwMgr.GetHardware("BBIQIProbeOffsetDac") as Dac16Bit;
			m_BBIQQProbeOffsetDac = hwMgr.GetHardware("BBIQQProbeOffsetDac") as Dac16Bit;
			m_BBIQIVoltOffsetDac = hwMgr.GetHardware("BBIQVoltageOffsetIDac") as Dac16Bit;
			m_BBIQQVoltOffsetDac = hwMgr.GetHardware("BBIQVoltageOffsetQDac") as Dac16Bit;
			m_ReceiverApi = hwMgr.GetHardware("BBIQReceiverApiWrapper") as ReceiverApiWrapper;

			m_StatusReporter = StatusReporter.Instance;
			
			// setup Calibration and Alignment APIs
			m_alignDataFactory = AlignDataFactory.Instance;
			// All per-port arrays are created here, so Init and every index-based method need Bind
			// to have run first.
			m_NumberOfInputPorts = m_BBIQSignalRoute.NumberOfInputPorts;
			m_ConnectedProbesPerInputPort = new Probe[m_NumberOfInputPorts];
			m_probeConnectedPerInput = new bool[m_NumberOfInputPorts];
			m_probeConnectionStateChangePerInput = new bool[m_NumberOfInputPorts];
			m_probeImpedance = (InputImpedanceEnum[]) Array.CreateInstance(typeof(InputImpedanceEnum), m_BBIQSignalRoute.NumberOfInputs);

			// Port index to input mapping used by UpdateStateAndSetupHW follows BBIQInputEnum
			// values in ascending order, as Enum.GetValues returns them.
			m_inputPorts = (HADS.BBIQSignalRouteEnums.BBIQInputEnum[]) Enum.GetValues(typeof(HADS.BBIQSignalRouteEnums.BBIQInputEnum));

			m_stepMagnitudePerPathHT = new Hashtable();

			// setup interrupt handler
			m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
			if (m_BusCtrl != null) {
				m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(this.StatusInterrupt);
			}

			// Source of every probe setting and calibration value used below; cast with as, so
			// null if the returned cal file is of another type.
			m_ProbeCalFile = m_alignDataFactory.GetCalFile("Probes") as ProbeCalFile;
		}

		/// <summary>
		/// Card specific shutdown code
		/// </summary>
		public override void Shutdown()
		{
			// SRQ is turned off in hardware before the handler is detached.
			if (SRQ_EnableLatch != null) {
				SRQ_EnableLatch.Set(0);
			}
			if ((m_BusCtrl != null) && (m_EventHandler != null)) {
				m_BusCtrl.SRQnInterrupt -= m_EventHandler;
			}
			// Cleared so a second Shutdown skips the detach.
			m_EventHandler = null;
		}

		/// <summary>
		/// Card specific initialization code
		/// </summary>
		public override void Init()
		{
			m_sync = true;

			// Arms the probe-connection interrupt (mask 0x1E plus SRQEnable) before the initial
			// port scan.
			SetupInterruptRegister();			// enables SRQ after init complete

			// set offset probe dacs to half rail value (0x8000)
			if (m_BBIQIProbeOffsetDac != null) {
				m_BBIQIProbeOffsetDac.CurrentDacValue = 0x8000;
			}
			if (m_BBIQQProbeOffsetDac != null) {
				m_BBIQQProbeOffsetDac.CurrentDacValue = 0x8000;
			}

			// Scans every port, builds Probe objects for connected ones and reports the initial
			// state.
			InitializeConnectionStatus();

			m_sync = false;
		}

		/// <summary>
		/// Card specific hardware setup per input port based upon impedance, coupling, etc. if applicable
		/// </summary>
		/// <param name="portIndex">
		/// HA input Port index (I, IBar, Q, or QBar)
		/// </param>
		/// <returns>
		/// true if input hardware configuration and state is valid
		/// </returns>
		public override bool UpdateStateAndSetupHW(int portIndex)
		{
			// Returns true at once for a port that already has a Probe, without rereading
			// hardware; otherwise true only when a probe is sensed on the port's resistor-ID
			// latch, even if the cal file returns no key and no Probe is created.
			bool ok = false;

			// portIndex goes through m_inputPorts, while the Probe array is then indexed by the
			// enum's int value.
			HADS.BBIQSignalRouteEnums.BBIQInputEnum input = m_inputPorts[portIndex];
		   	if (m_ConnectedProbesPerInputPort[(int)input] != null) {
				return true;
			}

			int probeID = 0;
			Latch probeResistorIdLatch = null;
			Latch probeDataLatch = null;

			switch (input)
			{
				case HADS.BBIQSignalRouteEnums.BBIQInputEnum.I_Input:		// configure probe input for I path
					probeID = 0;
					probeResistorIdLatch = this.IProbeResistorIdLatch;
					probeDataLatch = this.IProbeEepromDataLatch;
					break;
				case HADS.BBIQSignalRouteEnums.BBIQInputEnum.IBar_Input:	// configure probe input for IBar path
					probeID = 0;
					probeResistorIdLatch = this.IBarProbeResistorIdLatch;
					probeDataLatch = this.IProbeEepromDataLatch;
					break;
				case HADS.BBIQSignalRouteEnums.BBIQInputEnum.Q_Input:		// configure probe input for Q path
					probeID = 1;
					probeResistorIdLatch = this.QProbeResistorIdLatch;
					probeDataLatch = this.QProbeEepromDataLatch;
					break;
				case HADS.BBIQSignalRouteEnums.BBIQInputEnum.QBar_Input:	// configure probe input for QBar path
					probeID = 1;
					probeResistorIdLatch = this.QBarProbeResistorIdLatch;
					probeDataLatch = this.QProbeEepromDataLatch;
					break;
			}

			// get connected Probe information and update hardware
			if (CheckForProbeConnection(probeResistorIdLatch)) {

				string model = "None";
				string serial = "0";

				// A second, separately settled ID read decides whether the EEPROM holds model and
				// serial text.
				int detectedProbeID = CheckProbeId(probeResistorIdLatch);
				if (m_probeEepromID == detectedProbeID) {
					GetProbeModelAndSerialNumberFromEeprom(probeDataLatch, ref model, ref serial);
				}

				// Looks up user settings by ID, model, serial and port; without an EEPROM read the
				// lookup uses model "None" and serial "0".
				ProbeParameters key = m_ProbeCalFile.GetUserProbeInfo(detectedProbeID, model, serial, (int)input);
				if (key != null) {
					// setup fixed HW based upon probe type without changing the cal
					for (int i = 0; i < m_probeImpedance.Length; i++)
					{
						// Copies the current route impedances so only this probe's slot differs
						// when the route is set up again.
						m_probeImpedance[i] = m_BBIQSignalRoute.InputImpedance[i];
					}
					m_probeImpedance[probeID] = MapDoubleToImpedance(m_ProbeCalFile.GetUserProbeImpedance(key));
					// Reapplies the route with its existing mode and configuration, changing only
					// impedance.
					m_BBIQSignalRoute.SetupInputSignalRoute(m_BBIQSignalRoute.InputMode, m_BBIQSignalRoute.InputConfiguration, m_probeImpedance);

					// OffsetEnabled is true unless the cal file's measured offset DAC equals
					// -99999999, the value the store methods write when offset is disabled; the
					// offset itself starts at 0.0.
					m_ConnectedProbesPerInputPort[(int)input] =	new Probe(
						key,
						detectedProbeID, 
						model, 
						serial, 
						m_ProbeCalFile.GetNominalProbeAttenuation(detectedProbeID, model), 
						m_ProbeCalFile.GetUserProbeAttenuation(key),
						m_ProbeCalFile.GetUserProbeCoupling(key),
						m_ProbeCalFile.GetUserProbeDifferential(key),
						m_ProbeCalFile.GetUserProbeImpedance(key),
						(m_ProbeCalFile.GetMeasuredProbeOffsetDac(key) != -99999999),
						0.0,
						m_ProbeCalFile.GetUserProbeCalibrated(key),
						m_ProbeCalFile.GetUserProbeDescription(key));
				}
				ok = true;
			}
			return ok;
		}

		/// <summary>
		/// Sets up passed in Attenuation value per index - maps to input port enum
		/// </summary>
		/// <param name="index">
		/// input port 0,1,2,3 index
		/// </param>
		/// <param name="attenuation">
		/// Attenuation setting
		/// </param>
		public override void AttenuationSetup(int index, double attenuation)
		{
			// Ports with no probe are ignored; the cal file is written only when the value
			// differs, so repeating the same attenuation leaves it untouched.
			if (m_ConnectedProbesPerInputPort[index] != null) {
				if (m_ConnectedProbesPerInputPort[index].Attenuation != attenuation)
				{
					m_ConnectedProbesPerInputPort[index].Attenuation = attenuation;
					m_ProbeCalFile.SetUserProbeAttenuation(m_ConnectedProbesPerInputPort[index].Key, attenuation);
				}
			}
		}

		/// <summary>
		/// Sets up passed in Coupling value per index - maps to input port enum
		/// </summary>
		/// <param name="index">
		/// input port 0,1,2,3 index
		/// </param>
		/// <param name="coupling">
		/// Coupling setting High Z, 50 ohm, 1MOhm
		/// </param>
		public override void CouplingSetup(int index, Agilent.SAPhysics.ProbeSetup.ProbeCouplingEnum coupling)
		{
			// Nothing changes while the probe's coupling text is the UnknownCoupling name or
			// already equals the requested coupling; otherwise the Probe and cal file are updated
			// before the latches are driven.
			string unknownCouplingState = Agilent.SAPhysics.ProbeSetup.ProbeCouplingEnum.UnknownCoupling.ToString();
			if (m_ConnectedProbesPerInputPort[index] != null) {

				if (!m_ConnectedProbesPerInputPort[index].Coupling.Equals(unknownCouplingState))
				{
					if (coupling.ToString().Equals(m_ConnectedProbesPerInputPort[index].Coupling))
					{
						return;
					}

					string couplingString = coupling.ToString();
					m_ConnectedProbesPerInputPort[index].Coupling = couplingString;
					m_ProbeCalFile.SetUserProbeCoupling(m_ConnectedProbesPerInputPort[index].Key, couplingString);

					// Latch levels per coupling: 50 ohm gives data 0 clock 1, 1 MOhm gives data 0
					// clock 0, any other value keeps data 1 clock 1.
					int data = 0x1;
					int clk = 0x1;
					switch (coupling)
					{
						case Agilent.SAPhysics.ProbeSetup.ProbeCouplingEnum.Coupling50Ohm:
							data = 0x0;
							clk = 0x1;
							break;
						case Agilent.SAPhysics.ProbeSetup.ProbeCouplingEnum.Coupling1MOhm:
							data = 0x0;
							clk = 0x0;
							break;
					}

					switch (index)
					{
						case (int) BBIQSignalRouteEnums.BBIQInputEnum.I_Input:
						case (int) BBIQSignalRouteEnums.BBIQInputEnum.IBar_Input:
							if ((this.IProbeClockLatch != null) && this.IProbeClockLatch.Bound &&
								(this.IProbeDataLatch != null) && this.IProbeDataLatch.Bound)
							{
								this.IProbeClockLatch.Set(0x0);
								this.IProbeDataLatch.Set(data);
								this.IProbeClockLatch.Set(clk);
							}
							break;
						case (int) BBIQSignalRouteEnums.BBIQInputEnum.Q_Input:
						case (int) BBIQSignalRouteEnums.BBIQInputEnum.QBar_Input:
							if ((this.QProbeClockLatch != null) && this.QProbeClockLatch.Bound &&
								(this.QProbeDataLatch != null) && this.QProbeDataLatch.Bound)
							{
								this.QProbeClockLatch.Set(0x0);
								this.QProbeDataLatch.Set(data);
								this.QProbeClockLatch.Set(clk);
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Sets up passed in Offset value per index - maps to input port enum
		/// </summary>
		/// <param name="index">
		/// input port 0,1,2,3 index
		/// </param>
		/// <param name="offset">
		/// Offset setting
		/// </param>
		public override void OffsetSetup(int index, double offset)
		{		
			// Only the Probe's stored offset changes; the gain/impedance overload later reads
			// Probe.Offset to program the DAC.
			if ((this.m_ConnectedProbesPerInputPort[index] != null) &&
				(this.m_ConnectedProbesPerInputPort[index].OffsetEnabled))
			{
				this.m_ConnectedProbesPerInputPort[index].Offset = offset;	// set offset.
			}

			return;
		}

		/// <summary>
		/// Builds a key including impedance and gain so the measured offset DAC comes from the
		/// matching calibration row, then SetupProbeOffsetHW combines it with the stored offset and
		/// slope.
		/// </summary>
		public override void OffsetSetup(int index, double gain, double impedance)
		{		
			if ((this.m_ConnectedProbesPerInputPort[index] != null) &&
				(this.m_ConnectedProbesPerInputPort[index].OffsetEnabled))
			{
				// perform offset based upon measured offsets: order is gain, impedance.
				ProbeParameters key =
					ProbeCalFile.BuildCalProbeKeyParameters(
					this.m_ConnectedProbesPerInputPort[index].Id,
					this.m_ConnectedProbesPerInputPort[index].Model,
					this.m_ConnectedProbesPerInputPort[index].SerialNumber,
					index,
					impedance,
					gain);

				// perform the offset correction
				this.SetupProbeOffsetHW(index, this.m_ConnectedProbesPerInputPort[index].Offset, m_ProbeCalFile.GetMeasuredProbeOffsetDac(key));

				// For the 1153A the path's voltage offset DAC is set to 0 and the receiver DC
				// offset becomes the negated measured offset plus 0.0013; a measured 0.002 gives
				// -0.0007. An uncalibrated probe reads 0.0, giving 0.0013.
				if (this.m_ConnectedProbesPerInputPort[index].Id == sm_ProbeID_1153A)
				{
					// perform additional 1153A offset correction
					double measuredOffset = GetProbeMeasuredOffset_1153A(index, impedance, gain);
					switch (index)
					{
						case (int) BBIQSignalRouteEnums.BBIQInputEnum.I_Input:
						case (int) BBIQSignalRouteEnums.BBIQInputEnum.IBar_Input:
							if ((this.m_BBIQIVoltOffsetDac != null) && (m_ReceiverApi != null) && (m_ReceiverApi.ReceiverApi != null))
							{
								this.m_BBIQIVoltOffsetDac.CurrentDacValue = 0x0;
								(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).DCOffsetI = -1.0 * measuredOffset + sm_1153A_OffsetFactor;
							}
							break;
						case (int) BBIQSignalRouteEnums.BBIQInputEnum.Q_Input:
						case (int) BBIQSignalRouteEnums.BBIQInputEnum.QBar_Input:
							if ((this.m_BBIQQVoltOffsetDac != null) && (m_ReceiverApi != null) && (m_ReceiverApi.ReceiverApi != null))
							{
								this.m_BBIQQVoltOffsetDac.CurrentDacValue = 0x0;
								(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).DCOffsetQ = -1.0 * measuredOffset + sm_1153A_OffsetFactor;
							}
							break;
					}
				}
			}

			return;
		}

		public override void MeasuredOffsetSetup(int index, double gain, double impedance, int measuredOffsetDac)
		{		
			// Records a measured DAC for this gain/impedance row; 1153A probes are skipped here,
			// their measured offset being stored by StoreCalibrationData as an extra value.
			if ((this.m_ConnectedProbesPerInputPort[index] != null) &&
				(this.m_ConnectedProbesPerInputPort[index].OffsetEnabled))
			{
				// perform offset based upon measured offsets: order is gain, impedance.
				ProbeParameters key =
					ProbeCalFile.BuildCalProbeKeyParameters(
					this.m_ConnectedProbesPerInputPort[index].Id,
					this.m_ConnectedProbesPerInputPort[index].Model,
					this.m_ConnectedProbesPerInputPort[index].SerialNumber,
					index,
					impedance,
					gain);

				// update measured value
				if (this.m_ConnectedProbesPerInputPort[index].Id != sm_ProbeID_1153A) {
					m_ProbeCalFile.SetMeasuredProbeOffsetDac(key, measuredOffsetDac);
				}
			}

			return;
		}

		/// <summary>
		/// Gets the offset slope of the probe at the passed in index - maps to input port enum
		/// </summary>
		/// <param name="index">
		/// input port 0,1,2,3 index
		/// </param>
		public override double GetOffsetSlope(int index)
		{	
			// Uses the basic key without gain and impedance, so one slope serves every calibration
			// row of the probe; returns 0.0 with no probe or offset disabled.
			double slope = 0.0;
			if ((this.m_ConnectedProbesPerInputPort[index] != null) &&
				(this.m_ConnectedProbesPerInputPort[index].OffsetEnabled))	// probe attached and I offset is enabled
			{
				ProbeParameters key =
					ProbeCalFile.BuildProbeKeyParameters(
					this.m_ConnectedProbesPerInputPort[index].Id,
					this.m_ConnectedProbesPerInputPort[index].Model,
					this.m_ConnectedProbesPerInputPort[index].SerialNumber,
					index);

				slope = m_ProbeCalFile.GetUserProbeOffsetSlope(key);
			}

			return slope;
		}

		/// <summary>
		/// Sets up passed in Unidentified Probe
		/// </summary>
		/// <param name="index">
		/// input port 0,1,2,3 index
		/// </param>
		public override void AddUnidentifiedProbe(int index)
		{
			// Builds a placeholder Probe with the disconnected ID from cal-file defaults for model
			// "None" and serial "0", offset disabled, and marks the port connected; nothing
			// happens if the cal file returns no key.
			ProbeParameters key = m_ProbeCalFile.GetUserProbeInfo(m_probeDisconnectedID, "None", "0", index);
			if (key != null) {
				m_ConnectedProbesPerInputPort[index] =
					new Probe(
					key,
					m_probeDisconnectedID,						
					m_ProbeCalFile.GetUserProbeModel(key),
					m_ProbeCalFile.GetUserProbeSerialNumber(key),
					m_ProbeCalFile.GetNominalProbeAttenuation(m_probeDisconnectedID, "None"), 		
					m_ProbeCalFile.GetUserProbeAttenuation(key),
					m_ProbeCalFile.GetUserProbeCoupling(key),
					m_ProbeCalFile.GetUserProbeDifferential(key),
					m_ProbeCalFile.GetUserProbeImpedance(key),
					false,
					0.0,
					m_ProbeCalFile.GetUserProbeCalibrated(key),
					m_ProbeCalFile.GetUserProbeDescription(key));

				// update probe connection state
				bool old = m_probeConnectedPerInput[index];
				m_probeConnectedPerInput[index] = true;			// probe is connected at this input
				// A report is sent only when the port was previously not connected.
				m_probeConnectionStateChangePerInput[index] = !(old == m_probeConnectedPerInput[index]);
				if (m_probeConnectionStateChangePerInput[index])
				{
					if (m_StatusReporter != null)
					{
						m_StatusReporter.SetProbeConnectionsChange(m_probeConnectedPerInput, m_probeConnectionStateChangePerInput);
					}
				}
			}
		}

		public override void StoreBasicProbeData(int index)
		{		
			if (m_ConnectedProbesPerInputPort[index] != null) {
				// Any exception while reading or writing rows is caught and dropped, so the caller
				// sees no failure.
				try
				{
					ProbeParameters key =
						ProbeCalFile.BuildProbeKeyParameters(
						m_ConnectedProbesPerInputPort[index].Id,
						m_ConnectedProbesPerInputPort[index].Model,
						m_ConnectedProbesPerInputPort[index].SerialNumber,
						index);

					ProbeRow[] rows = m_ProbeCalFile.GetProbeRows(key);
					if (rows != null)
					{
						// A single row whose ProbeID is -1 is taken as a blank row for a new probe
						// and filled from the Probe with gain 1.0; any other result writes the
						// existing rows back unchanged.
						if ((rows.Length == 1) && (rows[0].ProbeID == -1))
						{
							// need to create new row, so do it here
							ProbeRow row = rows[0];
							row.Attenuation = m_ConnectedProbesPerInputPort[index].Attenuation;
							row.Calibrated = m_ConnectedProbesPerInputPort[index].Calibrated;
							row.Coupling = m_ConnectedProbesPerInputPort[index].Coupling;
							row.Description = m_ConnectedProbesPerInputPort[index].Description;
							row.Differential = m_ConnectedProbesPerInputPort[index].Differential;
							row.Gain = 1.0;
							row.Impedance = m_ConnectedProbesPerInputPort[index].Impedance;
							row.InputPort = index;
							row.ProbeID = m_ConnectedProbesPerInputPort[index].Id;
							row.ProbeModel = m_ConnectedProbesPerInputPort[index].Model;
							row.ProbeSerialNumber = m_ConnectedProbesPerInputPort[index].SerialNumber;
							// Mid-scale 0x8000 matches the start value Init writes to the probe
							// offset DACs; -99999999 makes the next Probe built from this row
							// report offset disabled.
							if (m_ConnectedProbesPerInputPort[index].OffsetEnabled) {		// set dac midpoint when not default 1153A
								row.MeasuredOffsetDac = 0x8000;
							} else {
								row.MeasuredOffsetDac = -99999999;
							}
							this.m_ProbeCalFile.writeBasicProbesDataToDisk(row);
						}
						else
						{
							// fill in rows that exist for this index
							for (int x = 0; x < rows.Length; x++)
							{
								this.m_ProbeCalFile.writeBasicProbesDataToDisk(rows[x]);
							}
						}
					}
				}
				catch
				{
				}
			}

			return;
		}

		public override void StoreCalibrationData(int index, double impedance, double gain,
			StepCalResult calResults, int measuredOffsetDac, double calibrationDate, double probeMeasOffset_1153A)
		{		
			// A key with impedance and gain gives each combination its own row. A blank row is
			// filled from the Probe, the given gain, impedance and date, and the probe's offset
			// slope; a single existing row only gets a new date and measured DAC; more rows leave
			// row null and write no coefficients.
			if (m_ConnectedProbesPerInputPort[index] != null) {
				ProbeRow row= null;	// row to use for writing info
				try
				{
					// perform offset based upon measured offsets: order is gain, impedance.
					ProbeParameters key =
						ProbeCalFile.BuildCalProbeKeyParameters(
						m_ConnectedProbesPerInputPort[index].Id,
						m_ConnectedProbesPerInputPort[index].Model,
						m_ConnectedProbesPerInputPort[index].SerialNumber,
						index,
						impedance,
						gain);

					// determine to create new row or not
					ProbeRow[] rows = m_ProbeCalFile.GetProbeRows(key);
					if (rows != null)
					{
						if ((rows.Length == 1) && (rows[0].ProbeID == -1))
						{
							// need to create new row, so do it here
							row = rows[0];
							row.Attenuation = m_ConnectedProbesPerInputPort[index].Attenuation;
							row.Calibrated = calibrationDate;
							row.Coupling = m_ConnectedProbesPerInputPort[index].Coupling;
							row.Description = m_ConnectedProbesPerInputPort[index].Description;
							row.Differential = m_ConnectedProbesPerInputPort[index].Differential;
							row.Gain = gain;
							row.Impedance = impedance;
							row.InputPort = index;
							row.ProbeID = m_ConnectedProbesPerInputPort[index].Id;
							row.ProbeModel = m_ConnectedProbesPerInputPort[index].Model;
							row.ProbeSerialNumber = m_ConnectedProbesPerInputPort[index].SerialNumber;
							row.OffsetSlope = m_ProbeCalFile.GetUserProbeOffsetSlope(
								ProbeCalFile.BuildProbeKeyParameters(
								m_ConnectedProbesPerInputPort[index].Id,
								m_ConnectedProbesPerInputPort[index].Model,
								m_ConnectedProbesPerInputPort[index].SerialNumber,
								index));
							if (m_ConnectedProbesPerInputPort[index].OffsetEnabled) {
								row.MeasuredOffsetDac = measuredOffsetDac;
							} else {
								row.MeasuredOffsetDac = -99999999;
							}
						}
						else if (rows.Length == 1)
						{
							// fill in rows that exist for this index
							row = rows[0];
							m_ProbeCalFile.SetUserProbeCalibrated(key, calibrationDate);
							if (m_ConnectedProbesPerInputPort[index].OffsetEnabled) {
								m_ProbeCalFile.SetMeasuredProbeOffsetDac(key, measuredOffsetDac);
							} else {
								m_ProbeCalFile.SetMeasuredProbeOffsetDac(key, -99999999);
							}
						}
					}

					// write cal values
					if (row != null)
					{
						m_ConnectedProbesPerInputPort[index].Calibrated = calibrationDate;
						// Writes N coefficients then three extras: step magnitude at N, delay at
						// N+1 and 1153A offset at N+2, recording those indices in the shared
						// fields; with 256 coefficients they become 256, 257 and 258.
						for (int x = 0; x < calResults.Coefficients.Length + m_extraValuesInFilterCoeffCalFiles; x++)
						{
							double coefficient = 0.0;
							if (x == calResults.Coefficients.Length)
							{
								coefficient = calResults.StepMagnitude;
								m_stepMagnitudeGainCalFileIndex = x;
							}
							else if (x == (calResults.Coefficients.Length + 1))
							{
								coefficient = calResults.Delay;
								m_filterCoefficientDelayCalFileIndex = x;
							}
							else if (x == (calResults.Coefficients.Length + 2))
							{
								coefficient = probeMeasOffset_1153A;
								m_probe_1153AMeasuredOffsetCalFileIndex = x;
							}
							else
							{
								coefficient = calResults.Coefficients[x];
							}
							m_ProbeCalFile[key, x] = coefficient;
						}

						// For the placeholder probe the values are set in the cal file but the row
						// is not written to disk.
						if (m_ConnectedProbesPerInputPort[index].Id != m_probeDisconnectedID)
						{
							m_ProbeCalFile.writeProbesDataToDisk(row);
						}
					}
				}
				catch
				{
					throw;
				}
			}

			return;
		}

		public override void ClearCalibrationData(int index)
		{		
			ProbeParameters key = null;
			ProbeRow[] rows = null;
			// With a probe present the calibration date is zeroed and only its rows are cleared;
			// with none, every row for the port is cleared.
			if (m_ConnectedProbesPerInputPort[index] != null) {
				m_ProbeCalFile.SetUserProbeCalibrated(m_ConnectedProbesPerInputPort[index].Key, 0.0);
				m_ConnectedProbesPerInputPort[index].Calibrated = 0.0;

				key = ProbeCalFile.BuildProbeKeyParameters(
					m_ConnectedProbesPerInputPort[index].Id,
					m_ConnectedProbesPerInputPort[index].Model,
					m_ConnectedProbesPerInputPort[index].SerialNumber,
					index);

				rows = m_ProbeCalFile.GetProbeRows(key);
			} else {
				rows = m_ProbeCalFile.GetProbeRowsForPort(index);
			}

			// clear coefficients if they exist
			if ((rows != null) && (rows.Length > 0))
			{
				for (int i = 0; i < rows.Length; i++)
				{
					// reset each row if they exist
					ProbeRow row = rows[i];
					if (row != null)
					{
						// remove all entries
						EntityCollection<ProbeCorrectionFilterCoeffsValue> coeffs = row.ProbeCorrectionFilterCoeffsValues;
						if (coeffs != null)
						{
							// Removes from a snapshot array because a collection cannot be
							// modified while it is being enumerated.
							ProbeCorrectionFilterCoeffsValue[] coeffsArray = coeffs.ToArray<ProbeCorrectionFilterCoeffsValue>();
							for (int j = 0; j < coeffsArray.Length; j++)
							{
								coeffs.Remove(coeffsArray[j]);
							}
						}
					}

					// Rows are written back unless the port holds the placeholder probe.
					if ((m_ConnectedProbesPerInputPort[index] == null) ||
						((m_ConnectedProbesPerInputPort[index] != null) && (m_ConnectedProbesPerInputPort[index].Id != m_probeDisconnectedID)))
					{
						m_ProbeCalFile.writeProbesDataToDisk(row);
					}
				}

				// remove probe from the connected state
				if ((m_ConnectedProbesPerInputPort[index] != null) && (m_ConnectedProbesPerInputPort[index].Id == m_probeDisconnectedID))
				{
					m_ConnectedProbesPerInputPort[index] = null;

					// update probe connection state
					bool old = m_probeConnectedPerInput[index];
					m_probeConnectedPerInput[index] = false;			// probe is NOT connected at this input
					m_probeConnectionStateChangePerInput[index] = !(old == m_probeConnectedPerInput[index]);
					if (m_probeConnectionStateChangePerInput[index])
					{
						if (m_StatusReporter != null)
						{
							m_StatusReporter.SetProbeConnectionsChange(m_probeConnectedPerInput, m_probeConnectionStateChangePerInput);
						}
					}
				}
			}
		}

		public override double[] GetCalibrationData(int index, double impedance, double gain)
		{		
			double[] returnValue = null;
			// Returns null with no probe, no calibration or no indices. The array holds index
			// count minus three entries and only indices below that length are copied, dropping
			// the three extras; for indices 0 to 514 it returns 512 coefficients.
			if ((m_ConnectedProbesPerInputPort[index] != null) &&
				(m_ConnectedProbesPerInputPort[index].Calibrated != 0.0)) {
					ProbeParameters key =
						ProbeCalFile.BuildCalProbeKeyParameters(
						m_ConnectedProbesPerInputPort[index].Id,
						m_ConnectedProbesPerInputPort[index].Model,
						m_ConnectedProbesPerInputPort[index].SerialNumber,
						index,
						impedance,
						gain);

					System.Collections.Generic.List<int> indicies = m_ProbeCalFile.GetCoefficientIndices(key);
					if (indicies != null)
					{
						returnValue = new double[indicies.Count - m_extraValuesInFilterCoeffCalFiles];
						for (int i = 0; i < indicies.Count; i++)
						{
							int index2 = indicies[i];
							// skip step mag
							if ((index2 >= 0) && (index2 < returnValue.Length))
							{
								returnValue[index2] = m_ProbeCalFile[key, index2];
							}
						}
					}
			}
			return returnValue;
		}

		public override void StoreCableCalStepMagnitude(int hashKey, double stepMagnitude)
		{
			// Insert or overwrite, so the last value stored per hash key wins.
			if (m_stepMagnitudePerPathHT.Contains(hashKey))
			{
				m_stepMagnitudePerPathHT[hashKey] = stepMagnitude;
			}
			else
			{
				m_stepMagnitudePerPathHT.Add(hashKey, stepMagnitude);
			}
		}

		public override double GetProbeGainCompensation(int index, double impedance, double gain, int hashKey)
		{		
			// Starts at 1.0 with no probe, otherwise at the probe's attenuation, then scales by
			// current over calibrated step magnitude over nominal attenuation when both are known:
			// attenuation 10, current 0.5, calibrated 0.25, nominal 10 gives 10*0.5/0.25/10 = 2.0.
			double returnValue = 1.0;
			double dGain = gain;
			int iHashKey = hashKey;
			if (m_ConnectedProbesPerInputPort[index] != null) {
				returnValue = m_ConnectedProbesPerInputPort[index].Attenuation;
				// At exactly 1 MOhm the row is looked up with gain 4.0 and the hash key is
				// regenerated for the 1M path, replacing the caller's gain and key.
				if (impedance == 1.0e6)
				{
					dGain = 4.0;

					// need to use the 1 Meg hash rather than passed in value from RF (50 is passed in always).
					if (m_BBIQSignalRoute != null)
					{
						iHashKey = m_BBIQSignalRoute.GenerateHashKey((BBIQSignalRouteEnums.BBIQInputEnum) index, InputImpedanceEnum.Impedance1M, dGain);
					}
				}

				ProbeParameters key =
					ProbeCalFile.BuildCalProbeKeyParameters(
					m_ConnectedProbesPerInputPort[index].Id,
					m_ConnectedProbesPerInputPort[index].Model,
					m_ConnectedProbesPerInputPort[index].SerialNumber,
					index,
					impedance,
					dGain);

				System.Collections.Generic.List<int> indicies = m_ProbeCalFile.GetCoefficientIndices(key);
				// Without a calibrated step magnitude, or without a stored cable step magnitude
				// for the key, the result stays the plain attenuation.
				if ((indicies != null) && (indicies.Contains(m_stepMagnitudeGainCalFileIndex)))
				{
					double stepMagCal = m_ProbeCalFile[key, m_stepMagnitudeGainCalFileIndex];
					if (m_stepMagnitudePerPathHT.Contains(iHashKey))
					{
						double currentstepMag = (double) m_stepMagnitudePerPathHT[iHashKey];
						returnValue *= currentstepMag / stepMagCal / m_ConnectedProbesPerInputPort[index].NominalAttenuation;
					}
				}
			}

			return returnValue;
		}

		public override double GetProbeCorrectionFilterDelay(int index, double impedance, double gain)
		{
			// 128.0 is returned when there is no probe, no calibration or no stored delay value.
			double returnValue = 128.0;
			if ((m_ConnectedProbesPerInputPort[index] != null) &&
				(m_ConnectedProbesPerInputPort[index].Calibrated != 0.0)){
				ProbeParameters key =
					ProbeCalFile.BuildCalProbeKeyParameters(
					m_ConnectedProbesPerInputPort[index].Id,
					m_ConnectedProbesPerInputPort[index].Model,
					m_ConnectedProbesPerInputPort[index].SerialNumber,
					index,
					impedance,
					gain);

				System.Collections.Generic.List<int> indicies = m_ProbeCalFile.GetCoefficientIndices(key);
				if ((indicies != null) && (indicies.Contains(m_filterCoefficientDelayCalFileIndex)))
				{
					returnValue = m_ProbeCalFile[key, m_filterCoefficientDelayCalFileIndex];
				}
			}

			return returnValue;
		}

		public override void ResetProbeMeasuredOffset_1153A(int index, double impedance, double gain)
		{
			// Acts only on a calibrated 1153A, setting its stored measured offset to 0.0 so
			// GetProbeMeasuredOffset_1153A returns 0.0 until the next calibration store.
			if ((m_ConnectedProbesPerInputPort[index] != null) &&
				(m_ConnectedProbesPerInputPort[index].Calibrated != 0.0) &&
				(m_ConnectedProbesPerInputPort[index].Id == sm_ProbeID_1153A)) {
					ProbeParameters key =
						ProbeCalFile.BuildCalProbeKeyParameters(
						m_ConnectedProbesPerInputPort[index].Id,
						m_ConnectedProbesPerInputPort[index].Model,
						m_ConnectedProbesPerInputPort[index].SerialNumber,
						index,
						impedance,
						gain);

					// measured offset is stored in last ProbeRow delay element
					System.Collections.Generic.List<int> indicies = m_ProbeCalFile.GetCoefficientIndices(key);
					if ((indicies != null) && (indicies.Contains(m_probe_1153AMeasuredOffsetCalFileIndex)))
					{
						m_ProbeCalFile[key, m_probe_1153AMeasuredOffsetCalFileIndex] = 0.0;
					}
			}

			return;
		}

		public override double GetProbeMeasuredOffset_1153A(int index, double impedance, double gain)
		{
			double returnValue = 0.0;
			// Returns 0.0 unless a calibrated 1153A has a value at the recorded offset index;
			// OffsetSetup negates this value for the receiver DC offset.
			if ((m_ConnectedProbesPerInputPort[index] != null) &&
				(m_ConnectedProbesPerInputPort[index].Calibrated != 0.0) &&
				(m_ConnectedProbesPerInputPort[index].Id == sm_ProbeID_1153A)) {
					ProbeParameters key =
						ProbeCalFile.BuildCalProbeKeyParameters(
						m_ConnectedProbesPerInputPort[index].Id,
						m_ConnectedProbesPerInputPort[index].Model,
						m_ConnectedProbesPerInputPort[index].SerialNumber,
						index,
						impedance,
						gain);

					// measured offset is stored in last ProbeRow delay element
					System.Collections.Generic.List<int> indicies = m_ProbeCalFile.GetCoefficientIndices(key);
					if ((indicies != null) && (indicies.Contains(m_probe_1153AMeasuredOffsetCalFileIndex)))
					{
						returnValue = m_ProbeCalFile[key, m_probe_1153AMeasuredOffsetCalFileIndex];
					}
			}

			return returnValue;
		}

		// SRQ Interrupt event handler (may be shared across multiple cards)
		public virtual void StatusInterrupt(System.Object obj, EventArgs ev)
		{
			// With a zero mask the event is ignored; otherwise the status register is read once
			// and handed to HandleSRQ.
			if (m_SRQnMask != 0x0) {
				HandleSRQ(InterruptRegister);
			}
		}

		/// <summary>
		/// Enables interrupts in HA layer
		/// </summary>
		public void EnableInterrupts()
		{
			// Writes only the SRQ enable latch; the per-source mask in InterruptsEnableLatch is
			// left as it is.
			if ((this.SRQ_EnableLatch != null) && SRQ_EnableLatch.Bound) {
				SRQ_EnableLatch.Set(0x1);
			}
		}

		/// <summary>
		/// Disables interrupts in HA layer
		/// </summary>
		public void DisableInterrupts()
		{
			if ((this.SRQ_EnableLatch != null) && SRQ_EnableLatch.Bound) {
				SRQ_EnableLatch.Set(0x0);
			}
		}
		
		/// <summary>
		/// Setup interrupt SRQ register
		/// </summary>
		public virtual void SetupInterruptRegister()
		{
			// Clears pending status, then adds the four connection bits to the mask; from a zero
			// mask the setter writes 0x1F to the enable latch.
			InterruptClear = 0x0;
			InterruptEnableMask |= (uint) StatusBits.ProbeConnectionChange;
		}

		private void InitializeConnectionStatus()
		{
			// get probe identification first
			bool connected = false;
			Array.Clear(m_probeConnectionStateChangePerInput, 0, m_probeConnectionStateChangePerInput.Length);		// never any change when setting it first time
			// Port indices 0 to 3 map to the I, IBar, Q and QBar latches; any other index keeps
			// false but still passes through UpdateStateAndSetupHW.
			for (int i = 0; i < m_probeConnectedPerInput.Length; i++)
			{
				switch (i)
				{
					case 0:		// I Path
						m_probeConnectedPerInput[i] = CheckForProbeConnection(this.IProbeResistorIdLatch);
						break;
					case 1:		// IBar Path
						m_probeConnectedPerInput[i] = CheckForProbeConnection(this.IBarProbeResistorIdLatch);
						break;
					case 2:		// Q Path
						m_probeConnectedPerInput[i] = CheckForProbeConnection(this.QProbeResistorIdLatch);
						break;
					case 3:		// QBar Path
						m_probeConnectedPerInput[i] = CheckForProbeConnection(this.QBarProbeResistorIdLatch);
						break;
				}
				connected |= m_probeConnectedPerInput[i];

				// setup our hardware
				this.UpdateStateAndSetupHW(i);
			}

			// update non-null probes in hardware as required
			if (connected)
			{
				if (m_StatusReporter != null)
				{
					m_StatusReporter.SetProbeConnectionsChange(m_probeConnectedPerInput, m_probeConnectionStateChangePerInput);
				}
			}
		}

		/// <summary>
		/// Handles setup and handling of interrupts
		/// </summary>
		/// <param name="SRQstatus">
		/// SRQ status register read
		/// </param>
		private void HandleSRQ(uint SRQstatus)
		{
			// check if SRQ enabled (or was enabled when interrupt called)
			if ((SRQstatus & (int) StatusBitsEnable.SRQEnable) != 0x0)
			{
				// disable SRQ while we handle and update
				if (this.SRQ_EnableLatch != null && SRQ_EnableLatch.Bound) {
					// SRQ stays off until InterruptEnableMask is reassigned below, which clears
					// handled bits and re-arms.
					SRQ_EnableLatch.Set(0x0);
				}

				// set reason for SRQ interrupt
				SRQstatus &= m_SRQnMask;											// status/mask & ~SRQEnable taken care of - means and is done above
				if ((SRQstatus & (uint) StatusBits.ProbeConnectionChange) != 0x0)
				{
					// setup based upon probe connection status (which path changed?)
					bool change = false;
					// Change flags are reset so the report describes only paths handled in this
					// interrupt.
					Array.Clear(m_probeConnectionStateChangePerInput, 0, m_probeConnectionStateChangePerInput.Length);
					// Each path is checked in turn rather than stopping at the first hit, so
					// several simultaneous plug events are handled in one pass.
					change |= SetupProbeConnectionState(SRQstatus, IProbeResistorIdLatch, StatusBits.IProbeConnectionChange, 0);
					change |= SetupProbeConnectionState(SRQstatus, IBarProbeResistorIdLatch, StatusBits.IBarProbeConnectionChange, 1);
					change |= SetupProbeConnectionState(SRQstatus, QProbeResistorIdLatch, StatusBits.QProbeConnectionChange, 2);
					change |= SetupProbeConnectionState(SRQstatus, QBarProbeResistorIdLatch, StatusBits.QBarProbeConnectionChange, 3);
					if (change)
					{
						if (m_StatusReporter != null)
						{
							m_StatusReporter.SetProbeConnectionsChange(m_probeConnectedPerInput, m_probeConnectionStateChangePerInput);
						}
					}

					// setup up for next interrupt
					InterruptEnableMask = this.InterruptEnableMask;		// forces logic to work for re-enabling of interrupt
				}
			}
		}

		private bool CheckForProbeConnection(Latch probeResistorIdLatch)
		{
			bool connected = false;
			// A null or unbound latch yields the disconnected ID, so such a port always reads as
			// empty.
			if (CheckProbeId(probeResistorIdLatch) != m_probeDisconnectedID)
			{
				connected = true;
			}

			return connected;
		}

		private int CheckProbeId(Latch probeResistorIdLatch)
		{
			// The disconnected ID is returned unchanged for a null or unbound latch; otherwise
			// only the second read is kept.
			int id = m_probeDisconnectedID;
			if ((probeResistorIdLatch != null) && probeResistorIdLatch.Bound)
			{
				probeResistorIdLatch.Get(ref id);

				// account for settling since this is asynchronously done
				SystemTimer.Tarry(0.1);
				probeResistorIdLatch.Get(ref id);
			}

			return id;
		}
	
		private bool SetupProbeConnectionState(uint SRQstatus, Latch probeResistorIdLatch, StatusBits bitMask, int index)
		{
			bool change = false;

			// Only paths whose bit is set are re-read; for those it returns true even if the
			// connected state is unchanged, while the per-port change flag records whether it
			// actually changed.
			if ((SRQstatus & (uint) bitMask) != 0x0) {
				// remember old state
				bool old = m_probeConnectedPerInput[index];
		
				// update current state
				m_probeConnectedPerInput[index] = CheckForProbeConnection(probeResistorIdLatch);
				// A disconnected port loses its Probe, so the next UpdateStateAndSetupHW call
				// rebuilds it from EEPROM and cal file instead of returning early.
				if (m_probeConnectedPerInput[index] == false)
				{
					// remove probe from the connected state
					m_ConnectedProbesPerInputPort[index] = null;
				}

				// indicate change
				m_probeConnectionStateChangePerInput[index] = !(old == m_probeConnectedPerInput[index]);
				change = true;
			}

			return change;
		}

		private bool GetProbeModelAndSerialNumberFromEeprom(Latch probeDataLatch, ref string model, ref string serial)
		{
			bool success = false;
			// Proceeds only when the text at the smart-check address matches exactly; otherwise
			// model and serial keep the caller's values and false is returned.
			if (GetProbeEepromString(probeDataLatch, m_probeEepromSmartCheckStart).Equals("Smart Probe"))
			{
				int selectedRangeNumber = 0x0;
				int rangeModelStart = 0x0;
				int rangeSerialStart = 0x0;
				// The range byte is fetched with one address-then-data access; only the two known
				// range values choose where the model and serial strings start.
				this.ProbeEepromAddressLatch.Set(m_probeEepromSelectedRangeStart);
				probeDataLatch.Get(ref selectedRangeNumber);
				if ((selectedRangeNumber == m_probeEepromRange1) ||
					(selectedRangeNumber == m_probeEepromRange2)) {
					switch (selectedRangeNumber)
					{
						case m_probeEepromRange1:
							rangeModelStart = m_probeEepromRange1ModelStart;
							rangeSerialStart = m_probeEepromRange1SerialNumberStart;
							break;
						case m_probeEepromRange2:
							rangeModelStart = m_probeEepromRange2ModelStart;
							rangeSerialStart = m_probeEepromRange2SerialNumberStart;
							break;
					}
					model = GetProbeEepromString(probeDataLatch, rangeModelStart);
					serial = GetProbeEepromString(probeDataLatch, rangeSerialStart);
					success = true;
				}
			}

			return success;
		}

		private string GetProbeEepromString(Latch probeDataLatch, int startIndex)
		{
			const int probeEepromSize = 0x800;

			// Each byte is fetched by writing its address then reading the data latch, so that
			// order must hold. Reading stops at a zero byte or past address 0x800 and each byte
			// becomes one char, so a zero first byte gives an empty string.
			int index = startIndex;
			byte data = 0x0;
			StringBuilder sb = new StringBuilder();
			do
			{
				this.ProbeEepromAddressLatch.Set(index);
				probeDataLatch.Get(ref data);
				if (data == 0x0) {
					break;
				}
				char temp = (char) data;
				sb.Append(temp);
				index = index + 1;
			}while(index <= probeEepromSize);

			return sb.ToString();
		}

		private InputImpedanceEnum MapDoubleToImpedance(double arg)
		{
			// Exactly 1.0e6 maps to 1 MOhm; any other value, 50 included, maps to high impedance.
			InputImpedanceEnum returnValue = InputImpedanceEnum.ImpedanceHI_Z;
			if (arg == 1.0e6)
			{
				returnValue = InputImpedanceEnum.Impedance1M;
			}

			return returnValue;
		}

		private void SetupProbeOffsetHW(int index, double offset, int measuredOffsetDac)
		{
			if ((this.m_ConnectedProbesPerInputPort[index] != null) &&
				(this.m_ConnectedProbesPerInputPort[index].OffsetEnabled))
			{
				// perform the offset correction
				double slope = m_ProbeCalFile.GetUserProbeOffsetSlope(this.m_ConnectedProbesPerInputPort[index].Key);
				// Subtracts the offset times the slope, truncated toward zero, from the measured
				// DAC: measured 0x8000 (32768), offset 0.5 and slope 1000 give 32268.
				int DACValue = measuredOffsetDac - (int)(offset * slope);

				switch (index)
				{
					case (int) BBIQSignalRouteEnums.BBIQInputEnum.I_Input:
					case (int) BBIQSignalRouteEnums.BBIQInputEnum.IBar_Input:	// configure probe input for IBar path
						if (this.m_BBIQIProbeOffsetDac != null)
						{
							this.m_BBIQIProbeOffsetDac.CurrentDacValue = DACValue;
						}
						break;
					case (int) BBIQSignalRouteEnums.BBIQInputEnum.Q_Input:
					case (int) BBIQSignalRouteEnums.BBIQInputEnum.QBar_Input:	// configure probe input for QBar path
						if (this.m_BBIQQProbeOffsetDac != null)
						{
							this.m_BBIQQProbeOffsetDac.CurrentDacValue = DACValue;
						}
						break;
				}
			}

			return;
		}
	}
}
