/*
 * Applies calibration data to a baseband IQ input. Cal-file row events do one of two things: they
 * write clamped codes straight to the current-offset and overload-threshold DACs, or they fill
 * three hashtables of voltage-offset DAC codes and path gains, keyed through the signal route's
 * GenerateHashKey. Bind must run first to subscribe to the cal files and fetch hardware by name,
 * and Init must run next to size the per-input arrays and reset the receiver calibration.
 * CompensateCurrentPaths then reads the tables for the current impedance, configuration and I/Q
 * gains, writes offset DACs and receiver gain corrections, and leaves a per-input factor for
 * GetGainCompForInput.
 */
using System;
using System.Collections;
using Agilent.Physics.HardwareManager;
using HADS;
using Agilent.SAPhysics.BBIQ;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.CommonBaseband.RFModel;
using Agilent.CommonBaseband.ExternalCalibration;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.Logging;
using System.Diagnostics;

namespace HADS
{
	/// <summary>
	/// Every use of a hardware reference below checks it for null, but the per-input arrays exist
	/// only after Init has run with a signal route.
	/// </summary>
	[CompensatorType(CompensatorAttributeType.CompensatorType.IFCompensator,
				CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
	public class BBIQGainCompensator : Compensator
	{
		/// <summary>
		/// Referene to a ReceiverApiWrapper hardware object resource
		/// </summary>
		private ReceiverApiWrapper m_ReceiverApi = null;
		private Dac16Bit m_BBIQInputCurrentOffsetIPosDac = null;
		private Dac16Bit m_BBIQInputCurrentOffsetINegDac = null;
		private Dac16Bit m_BBIQInputCurrentOffsetQPosDac = null;
		private Dac16Bit m_BBIQInputCurrentOffsetQNegDac = null;
		private Dac16Bit m_BBIQIVoltOffsetDac = null;
		private Dac16Bit m_BBIQQVoltOffsetDac = null;
		/// <summary>
		/// Overload threshold DACs, written from row 2 (positive) and row 1 (negative) of the
		/// threshold cal file.
		/// </summary>
		private Dac16Bit m_BBIQVoltageThresholdPosDac = null;
		private Dac16Bit m_BBIQVoltageThresholdNegDac = null;
		private GainRatio m_BBIQGainI = null;
		private GainRatio m_BBIQGainQ = null;
		private BBIQInputOverloadHandler m_BBIQInputOverloadHandler = null;
		private IBBIQSignalRoute m_BBIQSignalRoute = null;
		private ProbeManager m_BBIQProbeManager = null;

		double[] m_gainCompForInput;
		/// <summary>
		/// Linear external attenuation per input, 1.0 after Init until SetupExternalAttenuation
		/// converts dB values into it.
		/// </summary>
		double[] m_extAttForInput;
		/// <summary>
		/// Path gain per receiver port, two ports per input: i*2 for the plain leg and i*2+1 for
		/// the bar leg.
		/// </summary>
		double[] m_gainCompForReceiver;

		/// <summary>
		/// Voltage-offset DAC codes keyed by GenerateHashKey(input, impedance, gain). The first
		/// table holds single-ended rows at both impedances, the second holds differential 1 Mohm
		/// rows.
		/// </summary>
		System.Collections.Hashtable m_dcOffsetVoltageDacSEHT;
		System.Collections.Hashtable m_dcOffsetVoltageDacDiffHT;
		/// <summary>
		/// Measured path gains, keyed the same way, for I, IBar, Q and QBar at both impedances.
		/// </summary>
		System.Collections.Hashtable m_pathGainHT;

		/// <summary>
		/// Every BBIQInputEnum value, in the order Enum.GetValues returns them.
		/// </summary>
		private BBIQSignalRouteEnums.BBIQInputEnum[] m_inputEnumSelections;
		/// <summary>
		/// Pulbic constructor for derived classes use
		/// </summary>
		public BBIQGainCompensator()
			: base()
		{
			PhysicsTrace.Trace(TraceEventType.Information, "Constructing BBIQGainCompensator object");
			// The tables exist from construction, so row events that arrive before Init can still
			// be stored.
			m_dcOffsetVoltageDacSEHT = new Hashtable();
			m_dcOffsetVoltageDacDiffHT = new Hashtable();
			m_pathGainHT = new Hashtable();
			m_inputEnumSelections = (BBIQSignalRouteEnums.BBIQInputEnum[])Enum.GetValues(typeof(BBIQSignalRouteEnums.BBIQInputEnum));
		}

		/// <summary>
		/// Compensation state property
		/// </summary>
		public override bool CompensationState
		{
			// A plain pass-through; the flag takes effect only at the next CompensateCurrentPaths
			// call, where it gates the gain correction.
			get
			{
				return m_CompensationState;
			}
			set
			{
				m_CompensationState = value;
			}
		}

		/// <summary>
		/// Every call adds another subscription to each cal file, so calling Bind twice makes each
		/// handler run twice per row change.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			BasicCalFile calFile;

			// A cal file that is missing or not a BasicCalFile is skipped, and its lookups later
			// fall back to the defaults: a 32768 offset code and a 1.0 gain.
			calFile = AlignDataFactory.Instance.GetCalFile("BBIQ_DCOffsetCurrentDAC50OhmImpedance") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DCOffsetCurrentDAC50OhmImpedanceRowChanged);
			}
			calFile = AlignDataFactory.Instance.GetCalFile("BBIQ_DCOffsetDAC50OhmImpedance") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DCOffsetDAC50OhmImpedanceRowChanged);
			}
			calFile = AlignDataFactory.Instance.GetCalFile("BBIQ_DCOffsetDAC1MOhmImpedanceSE") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DCOffsetDAC1MOhmImpedanceSERowChanged);
			}
			calFile = AlignDataFactory.Instance.GetCalFile("BBIQ_DCOffsetDAC1MOhmImpedanceDiff") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DCOffsetDAC1MOhmImpedanceDiffRowChanged);
			}
			calFile = AlignDataFactory.Instance.GetCalFile("BBIQ_PathGain50OhmImpedance") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(PathGain50OhmImpedanceRowChanged);
			}
			calFile = AlignDataFactory.Instance.GetCalFile("BBIQ_PathGain1MOhmImpedance") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(PathGain1MOhmImpedanceRowChanged);
			}
			calFile = AlignDataFactory.Instance.GetCalFile("BBIQ_InputOverloadThresholdDAC") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(InputOverloadThresholdDACRowChanged);
			}

			// Each lookup uses 'as', so a missing or differently typed resource leaves the field
			// null. Rows handled before m_BBIQSignalRoute is assigned get key 0 from
			// GenerateHashKey.
			m_ReceiverApi = hwMgr.GetHardware("BBIQReceiverApiWrapper") as ReceiverApiWrapper;

			m_BBIQInputCurrentOffsetIPosDac = hwMgr.GetHardware("BBIQInputCurrentOffsetIPosDac") as Dac16Bit;
			m_BBIQInputCurrentOffsetINegDac = hwMgr.GetHardware("BBIQInputCurrentOffsetINegDac") as Dac16Bit;
			m_BBIQInputCurrentOffsetQPosDac = hwMgr.GetHardware("BBIQInputCurrentOffsetQPosDac") as Dac16Bit;
			m_BBIQInputCurrentOffsetQNegDac = hwMgr.GetHardware("BBIQInputCurrentOffsetQNegDac") as Dac16Bit;
			m_BBIQIVoltOffsetDac = hwMgr.GetHardware("BBIQVoltageOffsetIDac") as Dac16Bit;
			m_BBIQQVoltOffsetDac = hwMgr.GetHardware("BBIQVoltageOffsetQDac") as Dac16Bit;
			m_BBIQVoltageThresholdPosDac = hwMgr.GetHardware("BBIQVoltageThresholdPosDac") as Dac16Bit;
			m_BBIQVoltageThresholdNegDac = hwMgr.GetHardware("BBIQVoltageThresholdNegDac") as Dac16Bit;
			m_BBIQGainI = hwMgr.GetHardware("BBIQGainI") as GainRatio;
			m_BBIQGainQ = hwMgr.GetHardware("BBIQGainQ") as GainRatio;
			m_BBIQSignalRoute = hwMgr.GetHardware("BBIQSignalRoute") as IBBIQSignalRoute;
			m_BBIQInputOverloadHandler = hwMgr.GetHardware("BBIQInputOverloadHandler") as BBIQInputOverloadHandler;
			m_BBIQProbeManager = hwMgr.GetHardware("ProbeManager") as ProbeManager;
		}

		public override void Init()
		{
			// m_sync stays true for the whole reset and is cleared only at the end.
			m_sync = true;

			if (m_BBIQSignalRoute != null)
			{
				// Both per-input arrays restart at 1.0, which also discards attenuation set
				// earlier through SetupExternalAttenuation.
				m_extAttForInput = new double[m_BBIQSignalRoute.NumberOfInputs];
				m_gainCompForInput = new double[m_BBIQSignalRoute.NumberOfInputs];
				for (int i = 0; i < m_BBIQSignalRoute.NumberOfInputs; i++)
				{
					m_extAttForInput[i] = 1.0;
					m_gainCompForInput[i] = 1.0;
				}
				// This array is left at 0.0 here; CompensateCurrentPaths sets every entry to 1.0
				// before using it. Without a signal route none of the arrays is created.
				m_gainCompForReceiver = new double[m_BBIQSignalRoute.NumberOfInputPorts];
			}

			// Zero DC offsets and unity gains put the receiver calibration in a neutral state
			// until CompensateCurrentPaths runs.
			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).DCOffsetI = 0.0;
				(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).DCOffsetQ = 0.0;
				(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).GainIp = 1.0;
				(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).GainIn = 1.0;
				(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).GainQp = 1.0;
				(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).GainQn = 1.0;
			}

			if (m_BBIQIVoltOffsetDac != null)
			{
				m_BBIQIVoltOffsetDac.CurrentDacValue = 32768;
			}
			if (m_BBIQQVoltOffsetDac != null)
			{
				m_BBIQQVoltOffsetDac.CurrentDacValue = 32768;
			}

			// Delay 10ms to make sure the ReceiverApi Set commands are processed
			System.Threading.Thread.Sleep(10);

			if (m_BBIQInputOverloadHandler != null)
			{
				// Runs after the 10 ms delay, so it follows the receiver settings written above.
				m_BBIQInputOverloadHandler.SetupInterruptRegister();
			}

			m_sync = false;
		}

		/// <summary>
		/// Does nothing unless the signal route and both gain objects exist. Offsets are applied
		/// whatever the compensation state; gains are applied only with compensation on and
		/// adcDirect false, and otherwise left at 1.0.
		/// </summary>
		public virtual void CompensateCurrentPaths(bool adcDirect, bool lowFreqScaling)
		{
			if (m_BBIQSignalRoute != null && m_BBIQGainI != null && m_BBIQGainQ != null)
			{

				double previousReceiverAChannelGain = 1.0;
				for (int i = 0; i < m_BBIQSignalRoute.NumberOfInputPorts; i++)
				{
					m_gainCompForReceiver[i] = 1.0;
				}
				for (int i = 0; i < m_BBIQSignalRoute.NumberOfInputs; i++)
				{
					m_gainCompForInput[i] = 1.0;
				}
				// Example: GainI 1 and GainQ 2 give a ratio of 2, which doubles the Q receiver
				// corrections below.
				double gainRatio = m_BBIQGainQ.CurrentValue / m_BBIQGainI.CurrentValue;

				// Disable Receiver offset DAC
				if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
				{
					(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).DCOffsetI = 0.0;
					(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).DCOffsetQ = 0.0;
				}

				for (int i = 0; i < m_BBIQSignalRoute.NumberOfInputs; i++)
				{
					double tempGainSelection = m_BBIQGainI.CurrentValue;
					BBIQSignalRouteEnums.BBIQInputEnum tempInput = BBIQSignalRouteEnums.BBIQInputEnum.I_Input;
					BBIQSignalRouteEnums.BBIQInputEnum tempSEInput = BBIQSignalRouteEnums.BBIQInputEnum.IBar_Input;
					if (i != 0)
					{
						tempGainSelection = m_BBIQGainQ.CurrentValue;
						tempInput = BBIQSignalRouteEnums.BBIQInputEnum.Q_Input;
						tempSEInput = BBIQSignalRouteEnums.BBIQInputEnum.QBar_Input;
					}
					InputConfigEnum tempConfig = m_BBIQSignalRoute.InputConfiguration[i];
					Agilent.SAPhysics.BBIQ.InputImpedanceEnum tempImpedance = m_BBIQSignalRoute.InputImpedance[i];
					// Numeric impedance passed to the probe manager: 50 ohms, or 1e6 when the
					// input is set to 1 Mohm.
					double tempImpedanceVal = 50.0;
					if (tempImpedance == InputImpedanceEnum.Ohm1M)
						tempImpedanceVal = 1.0E6;

					// I & Q voltage DAC To compensate internal DC offset
					int tempKey = GenerateHashKey(tempInput, tempImpedance, tempGainSelection);
					// The differential table is used only for a 1 Mohm input in Diff
					// configuration; 50 ohm inputs always use the single-ended table.
					Hashtable dcOffsetVoltDac = m_dcOffsetVoltageDacSEHT;
					if (tempImpedance == InputImpedanceEnum.Ohm1M &&
						tempConfig == InputConfigEnum.Diff)
					{
						dcOffsetVoltDac = m_dcOffsetVoltageDacDiffHT;
					}
					double voltOffsetVal = 32768.0;
					// With no calibration entry the DAC is written with the 32768 midpoint, the
					// same value set in Init.
					if (dcOffsetVoltDac.ContainsKey(tempKey))
					{
						voltOffsetVal = (double)dcOffsetVoltDac[tempKey];
					}
					if (tempInput == BBIQSignalRouteEnums.BBIQInputEnum.I_Input)
					{
						if (m_BBIQIVoltOffsetDac != null)
						{
							m_BBIQIVoltOffsetDac.CurrentDacValue = (int)voltOffsetVal;
						}
					}
					else
					{
						if (m_BBIQQVoltOffsetDac != null)
						{
							m_BBIQQVoltOffsetDac.CurrentDacValue = (int)voltOffsetVal;
						}
					}

					if (m_BBIQProbeManager != null)
						m_BBIQProbeManager.OffsetSetup(i * 2 , tempGainSelection, tempImpedanceVal);

					// Path gains are looked up for the plain leg and the bar leg of this input at
					// the current impedance and gain; a missing key counts as 1.0.
					if (m_CompensationState && (! adcDirect))
					{
						// GainI compensate for receiver
						int tempGainIKey = GenerateHashKey(tempInput, tempImpedance, tempGainSelection);
						double GainIcurrentPathGain = 1.0;
						if (m_pathGainHT.ContainsKey(tempGainIKey))
						{
							GainIcurrentPathGain = (double)m_pathGainHT[tempGainIKey];
						}
						int tempGainQKey = GenerateHashKey(tempSEInput, tempImpedance, tempGainSelection);
						double GainQcurrentPathGain = 1.0;
						if (m_pathGainHT.ContainsKey(tempGainQKey))
						{
							GainQcurrentPathGain = (double)m_pathGainHT[tempGainQKey];
						}
						if (i == 0)
							previousReceiverAChannelGain = GainIcurrentPathGain;
						else
							previousReceiverAChannelGain = previousReceiverAChannelGain * gainRatio;


						// With two inputs this fills ports 0 to 3, which the receiver gain block
						// below reads.
						m_gainCompForReceiver[i * 2] = GainIcurrentPathGain;
						m_gainCompForReceiver[i * 2 + 1] = GainQcurrentPathGain;

						// When IQGain is changed to 2 or 4, I or Q is routed to two receiver input port, the same compensation has to apply to oteher channel
						double tempProbeGainCompI = 1.0;
						if (m_BBIQProbeManager != null)
							tempProbeGainCompI = m_BBIQProbeManager.GetProbeGainCompensation((int)tempInput, tempImpedanceVal, tempGainSelection, tempGainIKey);
						double tempProbeGainCompQ = 1.0;
						if (m_BBIQProbeManager != null)
							tempProbeGainCompQ = m_BBIQProbeManager.GetProbeGainCompensation((int)tempSEInput, tempImpedanceVal, tempGainSelection, tempGainQKey);
						// The probe factor combines the two legs. If both differ from 1.0 it is
						// their mean (1.2 and 0.8 give 1.0); if only one differs, that one is used
						// (1.0 and 0.8 give 0.8).
						double probeGainComp = tempProbeGainCompI;
						if (probeGainComp != 1.0 && tempProbeGainCompQ != 1.0)
						{
							probeGainComp += tempProbeGainCompQ;
							probeGainComp /= 2.0;
						}
						else if (probeGainComp == 1.0 && tempProbeGainCompQ != 1.0)
						{
							probeGainComp = tempProbeGainCompQ;
						}

						// Example: 3 dB of attenuation (about 1.995 linear), a probe factor of 1.0
						// and a chain gain of 2.0 give about 0.998, which is halved to about 0.499
						// when lowFreqScaling is false.
						m_gainCompForInput[i] = m_extAttForInput[i] * probeGainComp / previousReceiverAChannelGain;

						if (!lowFreqScaling)
						{
							m_gainCompForInput[i] *= 0.5;
						}
					}
				}

				if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
				{
					if (m_CompensationState && (!adcDirect) && m_BBIQSignalRoute.InputMode != BBIQSignalRouteEnums.BBIQInputRouteEnum.NoInputs)
					{
						(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).GainIp = 1.0;
						(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).GainIn = m_gainCompForReceiver[0] / m_gainCompForReceiver[1];
						(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).GainQp = (m_gainCompForReceiver[0] / m_gainCompForReceiver[2]) * gainRatio;
						(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).GainQn = (m_gainCompForReceiver[0] / m_gainCompForReceiver[3]) * gainRatio;
					}
					else
					{
						(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).GainIp = 1.0;
						(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).GainIn = 1.0;
						(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).GainQp = 1.0;
						(m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).GainQn = 1.0;
					}
				}
			}
		}

		/// <summary>
		/// Save the compensation state and the IQ gains
		/// </summary>
		public override void SaveState(Hashtable stateTable)
		{
			// Hashtable.Add throws on an existing key, so stateTable must not already hold Name,
			// "BBIQGainI" or "BBIQGainQ".
			stateTable.Add(Name, CompensationState);
			if (m_BBIQGainI != null)
			{
				stateTable.Add("BBIQGainI", m_BBIQGainI.CurrentValue);
			}
			if (m_BBIQGainQ != null)
			{
				stateTable.Add("BBIQGainQ", m_BBIQGainQ.CurrentValue);
			}
		}

		/// <summary>
		/// Recall the compensation state and the IQ gains
		/// </summary>
		public override void RecallState(Hashtable stateTable)
		{
			// Only keys that are present are restored. The new gains reach the hardware objects
			// but not the compensation, which changes only when CompensateCurrentPaths runs again.
			if (stateTable.ContainsKey(Name))
			{
				CompensationState = (bool)stateTable[Name];
			}
			if (m_BBIQGainI != null && stateTable.ContainsKey("BBIQGainI"))
			{
				m_BBIQGainI.CurrentValue = (double)stateTable["BBIQGainI"];
			}
			if (m_BBIQGainQ != null && stateTable.ContainsKey("BBIQGainQ"))
			{
				m_BBIQGainQ.CurrentValue = (double)stateTable["BBIQGainQ"];
			}
		}

		/// <summary>
		/// Requires Init to have created the array. An index past its end returns 1.0, the neutral
		/// factor.
		/// </summary>
		public	double GetGainCompForInput(int input)
		{
			double retVal = 1.0;
			if (input < m_gainCompForInput.Length)
			{
				retVal = m_gainCompForInput[input];
			}
			return retVal;
		}

		/// <summary>
		/// Sets the gain objects only; the offsets and corrections follow at the next
		/// CompensateCurrentPaths call.
		/// </summary>
		public void SetIQGains(double gainI, double gainQ)
		{
			if (m_BBIQGainI != null)
			{
				m_BBIQGainI.CurrentValue = gainI;
			}
			if (m_BBIQGainQ != null)
			{
				m_BBIQGainQ.CurrentValue = gainQ;
			}
		}

		/// <summary>
		/// The array is reallocated only when the length changes. Its length should equal
		/// NumberOfInputs, because CompensateCurrentPaths reads one entry per input.
		/// </summary>
		public void SetupExternalAttenuation(double[] arg)
		{
			if (m_extAttForInput == null || m_extAttForInput.Length != arg.Length)
			{
				m_extAttForInput = new double[arg.Length];
			}
			for (int i = 0; i < arg.Length; i++)
			{
				// Converts dB to a linear power ratio: 3 dB gives about 1.995, and -10 dB gives
				// 0.1.
				m_extAttForInput[i] = Math.Pow(10.0, (arg[i] / 10.0));
			}
		}

		/// <summary>
		/// Maps path-gain rows 1 to 16 onto I, IBar, Q and QBar in blocks of four, each block
		/// stepping the gain through 1, 2, 4 and 8. Example: row 10 gives Q_Input at gain 2. Any
		/// other row yields key 0.
		/// </summary>
		protected int GenerateInputPortCalFileHashKey(int index, InputImpedanceEnum impedance)
		{
			int tempRetHash = 0;
			switch (index)
			{
				case 1:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.I_Input, impedance, 1);
					break;
				case 2:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.I_Input, impedance, 2);
					break;
				case 3:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.I_Input, impedance, 4);
					break;
				case 4:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.I_Input, impedance, 8);
					break;
				case 5:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.IBar_Input, impedance, 1);
					break;
				case 6:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.IBar_Input, impedance, 2);
					break;
				case 7:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.IBar_Input, impedance, 4);
					break;
				case 8:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.IBar_Input, impedance, 8);
					break;
				case 9:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.Q_Input, impedance, 1);
					break;
				case 10:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.Q_Input, impedance, 2);
					break;
				case 11:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.Q_Input, impedance, 4);
					break;
				case 12:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.Q_Input, impedance, 8);
					break;
				case 13:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.QBar_Input, impedance, 1);
					break;
				case 14:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.QBar_Input, impedance, 2);
					break;
				case 15:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.QBar_Input, impedance, 4);
					break;
				case 16:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.QBar_Input, impedance, 8);
					break;
			}


			return tempRetHash;
		}
		/// <summary>
		/// Maps voltage-offset rows 1 to 8 onto I, then Q, each with gains 1, 2, 4 and 8. Example:
		/// row 6 gives Q_Input at gain 2. Any other row yields key 0, which the callers store like
		/// any other key.
		/// </summary>
		protected int GenerateInputCalFileHashKey(int index, InputImpedanceEnum impedance)
		{
			int tempRetHash = 0;
			switch (index)
			{
				case 1:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.I_Input, impedance, 1);
					break;
				case 2:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.I_Input, impedance, 2);
					break;
				case 3:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.I_Input, impedance, 4);
					break;
				case 4:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.I_Input, impedance, 8);
					break;
				case 5:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.Q_Input, impedance, 1);
					break;
				case 6:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.Q_Input, impedance, 2);
					break;
				case 7:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.Q_Input, impedance, 4);
					break;
				case 8:
					tempRetHash = GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum.Q_Input, impedance, 8);
					break;
			}
			return tempRetHash;
		}

		/// <summary>
		/// Delegates to the signal route so that table keys and lookup keys come from the same
		/// scheme; returns 0 when no route was bound.
		/// </summary>
		protected int GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum input, InputImpedanceEnum impedance, double gain)
		{
			Int32 retVal = 0;

			if (m_BBIQSignalRoute != null)
			{
				retVal = m_BBIQSignalRoute.GenerateHashKey(input, impedance, gain);
			}
			return retVal;
		}

		private void DCOffsetCurrentDAC50OhmImpedanceRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int tempIndex = e.Index;
			// Rows at index 0 or below are ignored by this handler and by all the handlers that
			// follow.
			if (tempIndex > 0)
			{
				Int32 tempDataPosVal = (int)e.Value;
				switch (tempIndex)
				{
					// Only rows 1, 5, 9 and 13 are used, driving the IPos, INeg, QPos and QNeg
					// DACs in turn. Each value is clamped to its DAC's MinDacValue..MaxDacValue
					// before it is written.
					case 1:
						if (m_BBIQInputCurrentOffsetIPosDac != null)
						{
							if (tempDataPosVal < m_BBIQInputCurrentOffsetIPosDac.MinDacValue)
							{
								tempDataPosVal = m_BBIQInputCurrentOffsetIPosDac.MinDacValue;
							}
							if (tempDataPosVal > m_BBIQInputCurrentOffsetIPosDac.MaxDacValue)
							{
								tempDataPosVal = m_BBIQInputCurrentOffsetIPosDac.MaxDacValue;
							}
							m_BBIQInputCurrentOffsetIPosDac.CurrentDacValue = tempDataPosVal;
						}
						break;
					case 5:
						if (m_BBIQInputCurrentOffsetINegDac != null)
						{
							if (tempDataPosVal < m_BBIQInputCurrentOffsetINegDac.MinDacValue)
							{
								tempDataPosVal = m_BBIQInputCurrentOffsetINegDac.MinDacValue;
							}
							if (tempDataPosVal > m_BBIQInputCurrentOffsetINegDac.MaxDacValue)
							{
								tempDataPosVal = m_BBIQInputCurrentOffsetINegDac.MaxDacValue;
							}
							m_BBIQInputCurrentOffsetINegDac.CurrentDacValue = tempDataPosVal;
						}
						break;
					case 9:
						if (m_BBIQInputCurrentOffsetQPosDac != null)
						{
							if (tempDataPosVal < m_BBIQInputCurrentOffsetQPosDac.MinDacValue)
							{
								tempDataPosVal = m_BBIQInputCurrentOffsetQPosDac.MinDacValue;
							}
							if (tempDataPosVal > m_BBIQInputCurrentOffsetQPosDac.MaxDacValue)
							{
								tempDataPosVal = m_BBIQInputCurrentOffsetQPosDac.MaxDacValue;
							}
							m_BBIQInputCurrentOffsetQPosDac.CurrentDacValue = tempDataPosVal;
						}
						break;
					case 13:
						if (m_BBIQInputCurrentOffsetQNegDac != null)
						{
							if (tempDataPosVal < m_BBIQInputCurrentOffsetQNegDac.MinDacValue)
							{
								tempDataPosVal = m_BBIQInputCurrentOffsetQNegDac.MinDacValue;
							}
							if (tempDataPosVal > m_BBIQInputCurrentOffsetQNegDac.MaxDacValue)
							{
								tempDataPosVal = m_BBIQInputCurrentOffsetQNegDac.MaxDacValue;
							}
							m_BBIQInputCurrentOffsetQNegDac.CurrentDacValue = tempDataPosVal;
						}
						break;
				}
			}
		}
		/// <summary>
		/// Stores the 50 ohm row in the single-ended table, replacing any earlier value under the
		/// same key; the DAC itself changes only at the next CompensateCurrentPaths call.
		/// </summary>
		private void DCOffsetDAC50OhmImpedanceRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int tempIndex = e.Index;
			if (tempIndex > 0)
			{
				double tempVoltOffsetVal = (double)e.Value;
				int tempKey = GenerateInputCalFileHashKey(tempIndex, InputImpedanceEnum.Ohm50);
				if (m_dcOffsetVoltageDacSEHT.ContainsKey(tempKey))
				{
					m_dcOffsetVoltageDacSEHT[tempKey] = tempVoltOffsetVal;
				}
				else
				{
					m_dcOffsetVoltageDacSEHT.Add(tempKey, tempVoltOffsetVal);
				}
			}
		}
		/// <summary>
		/// Stores single-ended 1 Mohm rows in the same table as the 50 ohm rows; the impedance in
		/// the key keeps the two apart.
		/// </summary>
		private void DCOffsetDAC1MOhmImpedanceSERowChanged(object sender, CalFileChangedEventArgs e)
		{
			int tempIndex = e.Index;
			if (tempIndex > 0)
			{
				double tempVoltOffsetVal = (double)e.Value;
				int tempKey = GenerateInputCalFileHashKey(tempIndex, InputImpedanceEnum.Ohm1M);
				if (m_dcOffsetVoltageDacSEHT.ContainsKey(tempKey))
				{
					m_dcOffsetVoltageDacSEHT[tempKey] = tempVoltOffsetVal;
				}
				else
				{
					m_dcOffsetVoltageDacSEHT.Add(tempKey, tempVoltOffsetVal);
				}
			}
		}
		/// <summary>
		/// Stores differential 1 Mohm rows in their own table, which CompensateCurrentPaths reads
		/// only for a differential 1 Mohm input.
		/// </summary>
		private void DCOffsetDAC1MOhmImpedanceDiffRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int tempIndex = e.Index;
			if (tempIndex > 0)
			{
				double tempVoltOffsetVal = (double)e.Value;
				int tempKey = GenerateInputCalFileHashKey(tempIndex, InputImpedanceEnum.Ohm1M);
				if (m_dcOffsetVoltageDacDiffHT.ContainsKey(tempKey))
				{
					m_dcOffsetVoltageDacDiffHT[tempKey] = tempVoltOffsetVal;
				}
				else
				{
					m_dcOffsetVoltageDacDiffHT.Add(tempKey, tempVoltOffsetVal);
				}
			}
		}
		/// <summary>
		/// Stores path gains for all four legs at 50 ohms. They affect the receiver and input
		/// factors only while compensation is on.
		/// </summary>
		private void PathGain50OhmImpedanceRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int tempIndex = e.Index;
			if (tempIndex > 0)
			{
				double tempGainVal = (double)e.Value;
				int tempKey = GenerateInputPortCalFileHashKey(tempIndex, InputImpedanceEnum.Ohm50);
				if (m_pathGainHT.ContainsKey(tempKey))
				{
					m_pathGainHT[tempKey] = tempGainVal;
				}
				else
				{
					m_pathGainHT.Add(tempKey, tempGainVal);
				}
			}
		}

		/// <summary>
		/// Stores path gains at 1 Mohm in the same table, separated from the 50 ohm rows by the
		/// impedance in the key.
		/// </summary>
		private void PathGain1MOhmImpedanceRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int tempIndex = e.Index;
			if (tempIndex > 0)
			{
				double tempGainVal = (double)e.Value;
				int tempKey = GenerateInputPortCalFileHashKey(tempIndex, InputImpedanceEnum.Ohm1M);
				if (m_pathGainHT.ContainsKey(tempKey))
				{
					m_pathGainHT[tempKey] = tempGainVal;
				}
				else
				{
					m_pathGainHT.Add(tempKey, tempGainVal);
				}
			}
		}
		/// <summary>
		/// Row 1 drives the negative threshold DAC and row 2 the positive one, each clamped to its
		/// DAC's range; other rows are ignored.
		/// </summary>
		private void InputOverloadThresholdDACRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int tempIndex = e.Index;
			if (tempIndex > 0)
			{
				Int32 tempDataVal = (int)e.Value;
				switch (tempIndex)
				{
					case 1:
						if (m_BBIQVoltageThresholdNegDac != null)
						{
							if (tempDataVal < m_BBIQVoltageThresholdNegDac.MinDacValue)
							{
								tempDataVal = m_BBIQVoltageThresholdNegDac.MinDacValue;
							}
							if (tempDataVal > m_BBIQVoltageThresholdNegDac.MaxDacValue)
							{
								tempDataVal = m_BBIQVoltageThresholdNegDac.MaxDacValue;
							}
							m_BBIQVoltageThresholdNegDac.CurrentDacValue = tempDataVal;
						}
						break;
					case 2:
						if (m_BBIQVoltageThresholdPosDac != null)
						{
							if (tempDataVal < m_BBIQVoltageThresholdPosDac.MinDacValue)
							{
								tempDataVal = m_BBIQVoltageThresholdPosDac.MinDacValue;
							}
							if (tempDataVal > m_BBIQVoltageThresholdPosDac.MaxDacValue)
							{
								tempDataVal = m_BBIQVoltageThresholdPosDac.MaxDacValue;
							}
							m_BBIQVoltageThresholdPosDac.CurrentDacValue = tempDataVal;
						}
						break;
				}
			}
		}
	}
}
