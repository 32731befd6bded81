/*
 * Drives a calibration RF source board: switch latches select between the calibrator path and the
 * tracking-generator path, a PLL is programmed from the requested output frequency, and a 16-bit
 * DAC and an attenuator set the level. Frequency-to-setting lookups come from two alignment cal
 * files whose row-change events fill shared static hashtables, which Init turns into band-edge and
 * priority arrays before it programs its first frequency. PLL lock state is watched through an SRQ
 * interrupt that re-arms itself for the opposite transition each time it fires. Calibration
 * records are also mirrored between the alignment database and on-board EEPROM latches, guarded by
 * a write flag, a stored length and an MD5-derived checksum. Bind must run before Init, since Init
 * and every setter use the latches and switches that Bind resolves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

using HADS.CALSourceEnums;
using HADS.SigAcq;

namespace HADS
{
	//
	//	Class		: HADS.CALSourceRev1
	//
	//	Description	: 
	//  This class is derived from CALSource class. It contains hardware related codes of CALSource block.
	// ---------------------- Manual Modification Section ---------------------------------------
	// ------------------------------------------------------------------------------------------
	public class CALSourceRev1 : CALSource
	{
		/// <summary>
		/// Register latches, each bound to the hardware in Bind before use. The EEPROM latches hold
		/// the calibration mirror, and the NumberOfBytes of each sets how much the matching
		/// property reads or writes.
		/// </summary>
		public Latch SafeStateLatch;
		public EepromLatch CSPAACalDataLengthLatch;
		public EepromLatch CSPAACalDataCheckSumLatch;
		public EepromLatch CSFlashWriteDataFlagLatch;
		public EepromLatch CSCalibratorLevel50MHzLatch;
		public EepromLatch CSPAACalDataLatch;
		public Latch InterruptsStatusLatch;
		public Latch SRQ_StatusLatch;
		public Latch InterruptsEnableLatch;
		public Latch SRQ_EnableLatch;
		public Latch PLLUnlock_EnableLatch;
		public Latch PLLLock_EnableLatch;
		public Latch InterruptsClearLatch;
		public Latch Status1Latch;
		public Latch Status2Latch;
		public Latch PLLADCLatch;
		public Latch AttenuatorValueLatch;
		public Latch SuperFreqLatch;
		public Latch SuperFreqPDNLatch;
		public Latch PLLDivider0Latch;
		public Latch PLLDivider1Latch;
		public Latch PLLDivider2Latch;
		public Latch PLLDivider3Latch;
		public Latch PLLDivider4Latch;

		/// <summary>
		/// Hardware objects looked up by name in Bind; the as casts leave a field null when the
		/// name is missing or refers to another type.
		/// </summary>
		public BasicMux m_SWPMuxLatch;
		public Dac16Bit m_CALSourceDACLatch;
		public BasicSwitch m_TC291VDDCalLoopSwitchLatch;
		public BasicSwitch m_TC283VDDSwitchLatch;
		public BasicSwitch m_TC285PowerSwitchLatch;
		public BasicSwitch m_TC285ModeSwitchLatch;
		public BasicSwitch m_TC284CurrentSourceSwitchLatch;
		public BasicSwitch m_TC284VEESwitchLatch;
		public BasicSwitch m_TC291VDDTgLoopSwitchLatch;
		public BasicSwitch m_TC281DisableOut2Latch;
		public BasicSwitch m_TC281DisableOut1Latch;
		public BasicSwitch m_TC281DisableInLatch;

		private ILBControl m_BusCtrl;
		/// <summary>
		/// Current PLL interrupt mask with the SRQ enable bit removed; zero makes StatusInterrupt
		/// ignore requests. It holds PLLLock or PLLUnlock to record which transition is armed.
		/// </summary>
		private ushort m_SRQnMask;
		/// <summary>
		/// Holds the delegate attached to the bus controller's SRQnInterrupt in Bind.
		/// </summary>
		private EventHandler m_EventHandler;
		/// <summary>
		/// Set only through the DoublerMode setter; the RF off paths open the mode switch without
		/// clearing this flag, so re-applying OutputFrequency later closes the switch again.
		/// </summary>
		private bool m_DoublerMode;
		/// <summary>
		/// Derived in the OutputFrequency setter: half the output in the doubler band, otherwise
		/// the output times 2 to the power of the divider mode.
		/// </summary>
		private double m_VCOFrequency;

		/// <summary>
		/// Rows of the divider break cal file keyed by row number as a string. Because it is
		/// static, all instances share it; CALSourceFrequencyBreaksRowChanged fills it.
		/// </summary>
		private static Hashtable m_CALSourceFrequencyBreaksHt;
		/// <summary>
		/// Last delegate subscribed to the divider break cal file's ItemChanged event.
		/// </summary>
		private static BasicCalFile.ItemChangedEventHandler sm_CALSourceFrequencyBreaks;
		/// <summary>
		/// Per-row divider modes built by Init; entry i applies from m_CALSourceFrequencyBreaks[i]
		/// up to but not including [i+1].
		/// </summary>
		private int[] m_CALSourceDividerBreaks;
		/// <summary>
		/// Band edges built by Init: the first row's Start followed by every row's Stop, so this
		/// array holds one more entry than the divider array.
		/// </summary>
		private double[] m_CALSourceFrequencyBreaks;

		/// <summary>
		/// Same scheme as the divider table, but for charge pump current, and looked up by VCO
		/// frequency rather than by output frequency.
		/// </summary>
		private static Hashtable m_CALSourceICPFrequencyBreaksHt;
		private static BasicCalFile.ItemChangedEventHandler sm_CALSourceICPFrequencyBreaks;
		private int[] m_CALSourceCurrentSettingBreaks;
		private double[] m_CALSourceICPFrequencyBreaks;

		private CALSourceEnums.DividerModeEnum m_DividerMode;
		private CALSourceEnums.CurrentSettingEnum m_CurrentSettingICP;

		/// <summary>
		/// Calibrator signal hardware, turned off by RecallCurrentState before the base state is
		/// restored.
		/// </summary>
		protected CalSignalsLite m_CalSignal;

		/// <summary>
		/// Enable the CALSource RF Source
		/// </summary>
		public override bool CALSourceRFOn
		{
			get
			{
				return m_CALSourceRFOn;
			}
			set
			{
				// Hardware changes only when the state changes, so assigning the current value
				// again does nothing.
				if (m_CALSourceRFOn != value)
				{
					m_CALSourceRFOn = value;

					if(m_CALSourceRFOn == true)
					{
						// The two sources exclude each other. Turning this one on shuts the
						// tracking generator path by writing its field and switches directly,
						// bypassing that setter, and zeroes the attenuator latch while
						// m_AttenuatorValue keeps its setting.
						if(m_TrackingGeneratorRFOn == true)
						{
							m_TrackingGeneratorRFOn = false;
							m_TC283VDDSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
							m_TC291VDDTgLoopSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
							AttenuatorValueLatch.Set((byte) 0);
						}

                        // Powers the calibrator loop, releases the three disable switches and
                        // opens the power switch; the off branch below sets each of these the
                        // other way.
                        m_TC284VEESwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
						m_TC284CurrentSourceSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
						m_TC291VDDCalLoopSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
						m_TC281DisableInLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						m_TC281DisableOut1Latch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						m_TC281DisableOut2Latch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						m_TC285PowerSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;

						// The self-assignments push the stored frequency and DAC level back to
						// hardware, because the off branch zeroed the DAC latch but kept
						// m_DACValue.
						OutputFrequency = OutputFrequency;
						DACValue = DACValue;
					}
					else
					{
                        // Off: cuts the calibrator supplies and closes all three disable switches.
                        m_TC284VEESwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						m_TC284CurrentSourceSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						m_TC291VDDCalLoopSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						m_TC281DisableInLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
						m_TC281DisableOut1Latch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
						m_TC281DisableOut2Latch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
						// Opens the mode switch but leaves m_DoublerMode set, so a later
						// OutputFrequency re-apply closes it again.
						if(m_DoublerMode == true)
						{
							m_TC285ModeSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						}
						m_TC285PowerSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
						// Writes zero to the DAC latch only; m_DACValue still holds the level for
						// the next turn-on.
						SetDACValueLatch(0);
					}
				}
			}
		}

		/// <summary>
		/// Enable the TrackingGenerator RF Source
		/// </summary>
		public override bool TrackingGeneratorRFOn
		{
			get
			{
				return m_TrackingGeneratorRFOn;
			}
			set
			{
				// Mirror of CALSourceRFOn for the tracking generator path; nothing happens unless
				// the value changes.
				if (m_TrackingGeneratorRFOn != value)
				{
					m_TrackingGeneratorRFOn = value;
						
					if(m_TrackingGeneratorRFOn == true)
					{
						// Turning the tracking generator on drops the calibrator path through its
						// field and three switches directly, without the other steps of its
						// setter.
						if(m_CALSourceRFOn == true)
						{
							m_CALSourceRFOn = false;
                            m_TC284VEESwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
							m_TC284CurrentSourceSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
							m_TC291VDDCalLoopSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						}
						
						m_TC283VDDSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
						m_TC291VDDTgLoopSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
						m_TC281DisableInLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						m_TC281DisableOut1Latch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						m_TC281DisableOut2Latch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						m_TC285PowerSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;

						// Re-applies frequency, DAC level and attenuator, any of which the off
						// branch or the calibrator path may have zeroed in hardware.
						OutputFrequency = OutputFrequency;
						DACValue = DACValue;
						AttenuatorValue = AttenuatorValue;
					}
					else
					{
						m_TC283VDDSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						m_TC291VDDTgLoopSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						m_TC281DisableInLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
						m_TC281DisableOut1Latch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
						m_TC281DisableOut2Latch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
						if(m_DoublerMode == true)
						{
							m_TC285ModeSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						}
						m_TC285PowerSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
						SetDACValueLatch(0);
						// The attenuator latch is zeroed while m_AttenuatorValue keeps the
						// setting, which the on branch restores.
						AttenuatorValueLatch.Set((byte) 0);
					}
				}
			}
		}

		/// <summary>
		/// Control VGA 16-bit DAC latch
		/// </summary>
		public override int DACValue
		{
			get
			{
				return m_DACValue;
			}
			set
			{
				// Values above 65535 are clamped, so 70000 becomes 65535; negative values pass
				// through unchanged. The latch is written whatever the RF state, so setting a
				// level while both sources are off still drives the DAC.
				if (value > ushort.MaxValue)
				{
					value = ushort.MaxValue;
				}

				m_DACValue = value;
				SetDACValueLatch(m_DACValue);
			}
		}

		/// <summary>
		/// Control Output Frequency
		/// </summary>
		public override double OutputFrequency
		{
			get
			{
				return m_OutputFrequency;
			}
			set
			{
				// The request is stored first, so the RF setters can re-apply it by
				// self-assignment.
				m_OutputFrequency = value;

				bool doublerMode;

				// The inclusive 20 to 26.5 GHz band runs the VCO at half the output, so 24 GHz
				// gives a 12 GHz VCO.
				if( (value >= 20000000000d) && (value <= 26500000000d) ) // 20 GHz to 26.5 GHz 
				{
					doublerMode = true;
					m_VCOFrequency = value / 2d;
				}
				else
				{
					doublerMode = false;

					// Outside that band, the divider mode n from the divider table multiplies the
					// output by 2^n, so 4 GHz with mode 1 gives an 8 GHz VCO. A frequency that
					// matches no break row gets mode 0, and the VCO then equals the output.
					uint dm = (uint)GetDividerMode(value);
					m_VCOFrequency = value * Math.Pow(2, dm);
				}

				// The charge pump current is chosen from the VCO frequency, then packed with it
				// into the PLL registers. These are written before the divider and doubler
				// switches change.
				m_CurrentSettingICP = GetCurrentSetting(m_VCOFrequency);
                PllRegister pllReg = GetPllRegisterData((uint)m_CurrentSettingICP, m_VCOFrequency);
				SetPLLRegisterLatch(pllReg);
				// Looks up the divider mode a second time to write it to SuperFreqLatch; in the
				// doubler band this lookup still uses the output frequency.
				DividerMode = GetDividerMode(value);

				DoublerMode = doublerMode;
			}
		}

		/// <summary>
		/// Control the doubler 
		/// </summary>
		public bool DoublerMode
		{
			get
			{
				return m_DoublerMode;
			}
			set
			{
				m_DoublerMode = value;

				if(value == true)
				{
					m_TC285ModeSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
				}
				else
				{
					m_TC285ModeSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
				}
			}
		}

		/// <summary>
		/// Control Divider Mode
		/// </summary>
		public CALSourceEnums.DividerModeEnum DividerMode
		{
			get
			{
				return m_DividerMode;
			}
			set
			{
				// Writes the enum's numeric value to SuperFreqLatch as a byte, with no range
				// check.
				m_DividerMode = value;
				SuperFreqLatch.Set((byte) value);
			}
		}

		/// <summary>
		/// Control Attenuator latch
		/// </summary>
		public override CALSourceEnums.AttenuatorEnum AttenuatorValue
		{
			get
			{
				return m_AttenuatorValue;
			}
			set
			{
				// The latch gets the enum's numeric value even while the tracking generator is
				// off; the RF setters later zero or restore it.
				m_AttenuatorValue = value;
				AttenuatorValueLatch.Set((byte) value);
			}
		}

		/// <summary>
		/// CurrentSettingICP status
		/// </summary>
		public CALSourceEnums.CurrentSettingEnum CurrentSettingICP
		{
			get
			{
				return m_CurrentSettingICP;
			}
		}

		/// <summary>
		/// VTuneVoltage status
		/// </summary>
		public double VTuneVoltage
		{
			get
			{
				double vTuneVoltage;
				ushort vTuneAdc = 0;
				PLLADCLatch.Get(ref vTuneAdc);

				// Scales the raw ADC count linearly as count/4096 × 36.3, so a count of 2048 reads
				// as 0.5 × 36.3 = 18.15.
				vTuneVoltage = vTuneAdc/4096.0;
				vTuneVoltage = 36.3 * vTuneVoltage;

				return vTuneVoltage;
			}
		}

		/// <summary>
		/// PAACalDataLength
		/// </summary>
		public int PAACalDataLength
		{
			get
			{
                byte[] data = new byte[CSPAACalDataLengthLatch.NumberOfBytes];
				CSPAACalDataLengthLatch.Get(data.Length, data, 0);

				// A length block made only of 0xFF bytes counts as unset and reads as 0. Otherwise
				// the first four bytes are taken as an Int32 in BitConverter's byte order.
				if( CheckData(data) )
				{
					return BitConverter.ToInt32(data, 0);
				}

				return 0;
			}
			set
			{
                // A length larger than the data latch can hold is dropped without any write, so
                // this setter never stores a length beyond the data latch capacity.
                if (value <= CSPAACalDataLatch.NumberOfBytes)
				{
					byte[] data = BitConverter.GetBytes(value);
                    CSPAACalDataLengthLatch.Set(CSPAACalDataLengthLatch.NumberOfBytes, data, 0);
				}
			}
		}

		/// <summary>
		/// PAACalData
		/// </summary>
		public byte[] PAACalData
		{
			get
			{
                byte[] data;
                // Each use of PAACalDataLength reads the length latch again. A non-zero length
                // returns only that many bytes; zero returns the whole data latch.
                if (PAACalDataLength != 0)
				{
					data = new byte[PAACalDataLength];
                    CSPAACalDataLatch.Get(data.Length, data, 0);
					return data;
				}
				else
				{
                    data = new byte[CSPAACalDataLatch.NumberOfBytes];
                    CSPAACalDataLatch.Get(data.Length, data, 0);
				}

				return data;
			}
			set
			{
                // Writes as many bytes as the stored length, so PAACalDataLength must be written
                // first; UpdateFlash keeps that order.
                CSPAACalDataLatch.Set(PAACalDataLength, value, 0);
			}
		}
		
		/// <summary>
		/// CalibratorLevel50MHz
		/// </summary>
		public byte[] CALSourceCalibratorLevel50MHz
		{
			get
			{
                // Both directions pass the full latch width, NumberOfBytes, as the byte count.
                byte[] data = new byte[CSCalibratorLevel50MHzLatch.NumberOfBytes];
				CSCalibratorLevel50MHzLatch.Get(data.Length, data, 0);

				return data;
			}
			set
			{
                CSCalibratorLevel50MHzLatch.Set(CSCalibratorLevel50MHzLatch.NumberOfBytes, value, 0);
			}
		}

		/// <summary>
		/// PAACheckSum
		/// </summary>
		public string PAACheckSum
		{
			get
			{
                byte[] data = new byte[CSPAACalDataCheckSumLatch.NumberOfBytes];
				CSPAACalDataCheckSumLatch.Get(data.Length, data, 0);
	
				// An all-0xFF block reads as an empty string. Otherwise every latch byte is
				// decoded, so the string is as long as the latch.
				if( CheckData(data) )
				{
					return Encoding.Default.GetString(data);
				}

				return "";
			}
			set
			{
				// Encodes with the system default code page; the codes that CalculateCheckSum
				// produces contain only digits and capital letters.
				byte[] data = Encoding.Default.GetBytes(value);
                CSPAACalDataCheckSumLatch.Set(CSPAACalDataCheckSumLatch.NumberOfBytes, data, 0);
				
			}
		}

		public string CALSourceHeader
		{
			get
			{
				// Get the serial number of the source board from the board information buffer.
				string serialNumber = "";
				// Takes the HeaderString of the first EEPROM header whose hardware ID starts with
				// "0149"; an empty string is returned when none matches. The result is the key
				// under which the PAA checksum is stored in the CS_PAACheckSum file.
				System.Collections.Generic.List<HwMgr.Devices.ManagedEepromHeader> allHdrs = HwMgr.HardwareManager.Instance.GetEepromHeaders();
				foreach (HwMgr.Devices.ManagedEepromHeader hdr in allHdrs)
				{
					if (hdr.HardwareIdString.StartsWith("0149")) 
					{
						serialNumber = hdr.HeaderString;
						break;
					}
				}
				return serialNumber;
			}
		}

		/// <summary>
		/// FlashWriteDataFlag
		/// </summary>
		public bool FlashWriteDataFlag
		{
			get
			{
                byte[] data = new byte[CSFlashWriteDataFlagLatch.NumberOfBytes];
				CSFlashWriteDataFlagLatch.Get(data.Length, data, 0);

				// True only when the whole latch decodes to exactly "OK"; any other content,
				// including bytes never written, reads as false.
				if( Encoding.Default.GetString(data).Equals("OK") )
				{
					return true;
				}

				return false;
			}
			set
			{
				byte[] data;

				// Writes just the two bytes of "OK" or "NO". UpdateFlash clears the flag before
				// writing data and sets it afterwards, so the readers here treat flash data as
				// present only after a complete write sequence.
				if(value == true)
				{
					data = Encoding.Default.GetBytes("OK");
                    CSFlashWriteDataFlagLatch.Set(data.Length, data, 0);
				}
				else
				{
					data = Encoding.Default.GetBytes("NO");
                    CSFlashWriteDataFlagLatch.Set(data.Length, data, 0);
				}
			}
		}

		/// <summary>
		/// Get CALSource Divider frequency break info
		/// </summary>
		public double[] CALSourceFrequencyBreaks
		{
			get
			{
				return m_CALSourceFrequencyBreaks;
			}
		}

        /// <summary>
        /// Interrupt Enable/Disable Mask.
        /// </summary>
        protected ushort InterruptEnableMask
        {
            get
            {
                return m_SRQnMask;
            }
            set
            {
                // SRQ is held off while the arming changes and is re-enabled with 0x01 at the end.
                this.SRQ_EnableLatch.Set((ushort)0);
                // Bit 0 is the SRQ enable and not a source, so it is stripped from the stored
                // mask.
                m_SRQnMask = (ushort)(value & ~CALSourceInterrupts.SRQEnable);
                // Both pending PLL status bits are cleared before a new transition is armed.
                InterruptClear = CALSourceInterrupts.PLLStatus;
                if (m_SRQnMask != 0)
                {
                    // Only one transition is armed at a time. If the mask has both bits, the
                    // unlock branch runs last and wins, leaving lock detection off. A zero mask
                    // leaves both enable latches as they were.
                    if ((m_SRQnMask & CALSourceInterrupts.PLLLock) != 0)
                    {
                        PLLLock_EnableLatch.Set(1u);
                        PLLUnlock_EnableLatch.Set(0u);
                    }
                    if ((m_SRQnMask & CALSourceInterrupts.PLLUnlock) != 0)
                    {
                        PLLLock_EnableLatch.Set(0u);
                        PLLUnlock_EnableLatch.Set(1u);
                    }
                }

                this.SRQ_EnableLatch.Set((ushort)0x01);
            }
        }

        /// <summary>
        /// SRQ Status
        /// </summary>
        protected ushort SRQStatus
        {
            get
            {
                ushort data = 0;
                this.SRQ_StatusLatch.Get(ref data);
                return data;
            }
        }

        /// <summary>
        /// Interrupt register
        /// </summary>
        protected ushort InterruptRegister
        {
            get
            {
                System.UInt16 data = 0;
                this.InterruptsStatusLatch.Get(ref data);
                return data;
            }
        }

        /// <summary>
        /// Interrupt Clear
        /// </summary>
        protected ushort InterruptClear
        {
            set
            {
                // Bit 0 is always masked off. A request that is zero after masking clears whatever
                // the status register shows, so a status of 0x0005 writes 0x0004. Nothing is
                // written when no PLL bit is pending.
                value = (ushort)(value & ~CALSourceInterrupts.SRQEnable);
                if (value == 0)
                {
                    value = (ushort)(this.InterruptRegister & ~CALSourceInterrupts.SRQEnable);
                    if (value != 0)
                    {
                        this.InterruptsClearLatch.Set(value);
                    }
                }
                else
                {
                    this.InterruptsClearLatch.Set(value);
                }
            }
        }

		/// <summary>
		/// CALSourceRev1 constructure
		/// </summary>
		public CALSourceRev1()
		{
			// The break tables are static, so only the first instance creates them; later
			// instances share the rows already received.
			if (m_CALSourceFrequencyBreaksHt == null)
			{
				m_CALSourceFrequencyBreaksHt = new Hashtable();
			}
			if (m_CALSourceICPFrequencyBreaksHt == null)
			{
				m_CALSourceICPFrequencyBreaksHt = new Hashtable();
			}
		}

        /// <summary>
        /// Bind the latches and hardware of the module
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            SafeStateLatch.Bind(hwMgr);
            CSPAACalDataLengthLatch.Bind(hwMgr);
            CSPAACalDataCheckSumLatch.Bind(hwMgr);
            CSFlashWriteDataFlagLatch.Bind(hwMgr);
            CSCalibratorLevel50MHzLatch.Bind(hwMgr);
            CSPAACalDataLatch.Bind(hwMgr);
            InterruptsStatusLatch.Bind(hwMgr);
            SRQ_StatusLatch.Bind(hwMgr);
            InterruptsEnableLatch.Bind(hwMgr);
            SRQ_EnableLatch.Bind(hwMgr);
            PLLUnlock_EnableLatch.Bind(hwMgr);
            PLLLock_EnableLatch.Bind(hwMgr);
            InterruptsClearLatch.Bind(hwMgr);
            Status1Latch.Bind(hwMgr);
            Status2Latch.Bind(hwMgr);
            PLLADCLatch.Bind(hwMgr);
            AttenuatorValueLatch.Bind(hwMgr);
            SuperFreqLatch.Bind(hwMgr);
            SuperFreqPDNLatch.Bind(hwMgr);
            PLLDivider0Latch.Bind(hwMgr);
            PLLDivider1Latch.Bind(hwMgr);
            PLLDivider2Latch.Bind(hwMgr);
            PLLDivider3Latch.Bind(hwMgr);
            PLLDivider4Latch.Bind(hwMgr);

			m_SWPMuxLatch = hwMgr.GetHardware( "SWPMuxLatch" ) as BasicMux;
			m_CALSourceDACLatch = hwMgr.GetHardware( "CALSourceDACLatch" ) as Dac16Bit;
	
			m_TC283VDDSwitchLatch = hwMgr.GetHardware( "TC283VDDSwitchLatch" ) as BasicSwitch;	
			m_TC281DisableInLatch = hwMgr.GetHardware( "TC281DisableInLatch" ) as BasicSwitch;
			m_TC284VEESwitchLatch = hwMgr.GetHardware( "TC284VEESwitchLatch" ) as BasicSwitch;
			m_TC285ModeSwitchLatch = hwMgr.GetHardware( "TC285ModeSwitchLatch" ) as BasicSwitch;
			m_TC285PowerSwitchLatch = hwMgr.GetHardware( "TC285PowerSwitchLatch" ) as BasicSwitch;
			m_TC281DisableOut2Latch = hwMgr.GetHardware( "TC281DisableOut2Latch" ) as BasicSwitch;
			m_TC281DisableOut1Latch = hwMgr.GetHardware( "TC281DisableOut1Latch" ) as BasicSwitch;
			m_TC291VDDTgLoopSwitchLatch = hwMgr.GetHardware( "TC291VDDTgLoopSwitchLatch" ) as BasicSwitch;
			m_TC291VDDCalLoopSwitchLatch = hwMgr.GetHardware( "TC291VDDCalLoopSwitchLatch" ) as BasicSwitch;
			m_TC284CurrentSourceSwitchLatch = hwMgr.GetHardware( "TC284CurrentSourceSwitchLatch" ) as BasicSwitch;
            // The ILB controller is looked up by this module's Suffix. Without one, no handler is
            // attached, and StatusInterrupt is not wired to hardware requests here.
            m_BusCtrl = hwMgr.GetIlbController(this.Suffix) as ILBControl;
            if (m_BusCtrl != null)
            {
                m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(StatusInterrupt);
            }
			BasicCalFile m_TempCalFile;
			// Subscribes to row changes of both break cal files, whose handlers fill the static
			// tables that Init reads. A missing file means no handler for that table.
			m_TempCalFile = AlignDataFactory.Instance.GetCalFile( "CALSourceFrequencyBreaks" ) as BasicCalFile;
			if( m_TempCalFile != null )
			{
				m_TempCalFile.ItemChanged += sm_CALSourceFrequencyBreaks = new BasicCalFile.ItemChangedEventHandler( CALSourceFrequencyBreaksRowChanged );
			}
			m_TempCalFile = AlignDataFactory.Instance.GetCalFile( "CALSourceICPFrequencyBreaks" ) as BasicCalFile;
			if( m_TempCalFile != null )
			{
				m_TempCalFile.ItemChanged += sm_CALSourceICPFrequencyBreaks = new BasicCalFile.ItemChangedEventHandler( CALSourceICPFrequencyBreaksRowChanged );
			}

			m_CalSignal = hwMgr.GetHardware( "CalSignals" ) as CalSignalsLite;
		}

		/// <summary>
		/// CALSource Module Initialization
		/// </summary>
		public override void Init() 
		{
			// The tables are converted to arrays first, since the OutputFrequency assignment below
			// looks them up. Rows that arrive after this call change the tables but not the arrays
			// until Init runs again.
			m_CALSourceDividerBreaks = CalculatePriority(m_CALSourceFrequencyBreaksHt);
			m_CALSourceFrequencyBreaks = CalculateCapability(m_CALSourceFrequencyBreaksHt);
			m_CALSourceCurrentSettingBreaks = CalculatePriority(m_CALSourceICPFrequencyBreaksHt);
			m_CALSourceICPFrequencyBreaks = CalculateCapability(m_CALSourceICPFrequencyBreaksHt);

			SafeStateLatch.Set((byte)0);

            // Arms the PLL interrupt for the opposite of the current lock state.
            SetupInterruptRegister();

            // Starts with both RF paths off: calibrator supplies opened and all three disable
            // switches closed. Unlike the tracking generator off path, the TG loop switch is
            // closed here, and neither RF flag is changed.
            m_TC284VEESwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
			m_TC284CurrentSourceSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
			m_TC291VDDCalLoopSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
			
			m_TC283VDDSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
			m_TC291VDDTgLoopSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
			m_TC281DisableInLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
			m_TC281DisableOut1Latch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
			m_TC281DisableOut2Latch.SwitchPosition = BasicSwitch.PositionEnum.Closed;

			// 4 GHz lies below the doubler band, so the PLL is programmed through the divider
			// table. The DAC and attenuator latches are then written directly, because their
			// setters do not check the RF state.
			OutputFrequency = 4e9;
			DACValue = 0;
			AttenuatorValue = AttenuatorEnum.Attenuator35dB;

			// The mode and power switches are set last, after OutputFrequency has already driven
			// the mode switch.
			m_TC285ModeSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;			
			m_TC285PowerSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;

			SuperFreqPDNLatch.Set((byte) 0);
        }

		/// <summary>
		/// Update the CALSource SRQ Latch during the initialization.
		/// </summary>
		public override void SetupInterruptRegister()
		{
            ushort enableMask = 0;
			// Clears pending PLL status, then reads the register: a lock bit arms unlock and an
			// unlock bit arms lock.
			InterruptClear = CALSourceInterrupts.PLLStatus;

            ushort pllStatus = this.InterruptRegister;

			if ((pllStatus & CALSourceInterrupts.PLLLock) != 0)
			{
                enableMask |= CALSourceInterrupts.PLLUnlock;
			}

			if ((pllStatus & CALSourceInterrupts.PLLUnlock) != 0)
			{
                enableMask |= CALSourceInterrupts.PLLLock;
			}

            // ORs into the current mask through the getter, so bits armed earlier stay set; the
            // setter then applies its one-transition rule.
            InterruptEnableMask |= enableMask;
		}

        /// <summary>
        /// Handle interrupts from hardware.
        /// </summary>
        public override void StatusInterrupt(object obj, EventArgs ev)
        {
            // Ignored unless a mask is armed and the SRQ status latch reports a request.
            if (m_SRQnMask != 0 && SRQStatus != 0)
            {
                ushort status = InterruptRegister;
                // Proceeds only when bit 0 of the interrupt register is set; the status is then
                // reduced to the armed sources.
                if ((status & CALSourceInterrupts.SRQEnable) != 0)
                {
                    SRQ_EnableLatch.Set((ushort)0);

                    status &= m_SRQnMask;
                    // Each transition clears its own bit and arms the opposite one, so a lock
                    // event arms unlock and the handler follows the PLL back and forth. The
                    // InterruptEnableMask setter already re-enables SRQ, and the final write
                    // repeats that.
                    if ((status & CALSourceInterrupts.PLLLock) != 0)
                    {
                        InterruptClear =  CALSourceInterrupts.PLLLock;
                        InterruptEnableMask = CALSourceInterrupts.PLLUnlock;
                    }
                    if ((status & CALSourceInterrupts.PLLUnlock) != 0)
                    {
                        InterruptClear =  CALSourceInterrupts.PLLUnlock;
                        InterruptEnableMask = CALSourceInterrupts.PLLLock;
                    }

                    SRQ_EnableLatch.Set((ushort)0x01);
                }
            }
        }

		/// <summary>
		/// CALSource interrupt bit definitions
		/// </summary>
		private class CALSourceInterrupts
		{
			/// <summary>
			/// Bit 0 gates the SRQ, bits 1 and 2 are the PLL sources, and PLLStatus is both
			/// together, 0x0006.
			/// </summary>
			public const ushort SRQEnable	= 0x0001;
			public const ushort PLLUnlock	= 0x0002;
			public const ushort PLLLock	= 0x0004;
			public const ushort PLLStatus	= PLLLock | PLLUnlock;
		}

		/// <summary>
		/// Get PLL register data
		/// </summary>
		public override PllRegister GetPllRegisterData(uint Icp, double vcoFrequency) 
		{
            // Every call starts from the same base word, so the fields ORed in by the
            // three-argument overload never pile up across frequency changes.
            PllRegister reg = new PllRegister(0x0F430002);

			return GetPllRegisterData(Icp, vcoFrequency, reg);
		}

		/// <summary>
		/// Get CALSourceRev1 divider mode value by frequency
		/// </summary>
		/// <param name="outFrequency">frequency</param>
		/// <returns>divider mode</returns>
		public override DividerModeEnum GetDividerMode(double outFrequency)
		{
			// Returns mode 0 for a frequency outside every row of the table.
			return (DividerModeEnum) GetPriority(outFrequency, m_CALSourceFrequencyBreaks, m_CALSourceDividerBreaks);
		}

		/// <summary>
		/// Set PLL Register latch
		/// </summary>
		/// <param name="register">PLL register data</param>
        public override void SetPLLRegisterLatch(PllRegister register)
		{
			// Each register value is shifted right by three before it is written, so its low three
			// bits are not sent. R4 is written first and R0 last.
			PLLDivider4Latch.Set(register.R4 >> 3);
			PLLDivider3Latch.Set(register.R3 >> 3);
			PLLDivider2Latch.Set(register.R2 >> 3);
			PLLDivider1Latch.Set(register.R1 >> 3);
			PLLDivider0Latch.Set(register.R0 >> 3);
		}
		
		/// <summary>
		/// Set DAC value to hardware module
		/// </summary>
		/// <param name="value">DAC value</param>
		public override void SetDACValueLatch(int value)
		{
			// No clamping here: DACValue clamps before calling, and the RF off paths pass 0.
			m_CALSourceDACLatch.CurrentDacValue = value;
		}

		/// <summary>
		/// Get Current setting by vco frequency.
		/// </summary>
		public override CurrentSettingEnum GetCurrentSetting(double vcoFrequency)
		{
			// Same half-open lookup as GetDividerMode, but over the charge pump table; an
			// unmatched VCO frequency yields setting 0.
			return (CurrentSettingEnum) GetPriority(vcoFrequency, m_CALSourceICPFrequencyBreaks, m_CALSourceCurrentSettingBreaks);
		}

		/// <summary>
		/// CALSourceRev1 Write CalFile.
		/// </summary>
		public override void WriteCalFile(int calFileNumber, BasicCalFile calFile)
		{
			try
			{
				// The file number argument must match the file's own number.
				if( calFileNumber != calFile.FileNumber )
				{
					throw new Exception( "Different file number - " + calFileNumber.ToString() + ": " + calFile.FileNumber.ToString() );
				}

				// An empty record list stops the write before any EEPROM latch is touched.
				ArrayList calDataList = GetCalDataFromFile( calFileNumber, calFile );
				if( calDataList.Count == 0 )
				{
					throw new Exception( "Cal data is empty in" + calFile.ToString() );
				}
				
				UpdateFlash( calFileNumber, calDataList );
			}
			catch( Exception ex )
			{
				// Any failure, including the checks above, is rethrown as a new Exception whose
				// message embeds the full inner text.
				throw new Exception( "WriteCalFile() Error: " + ex.ToString() );
			}
		}

		/// <summary>
		/// CALSourceRev1 Read CalFile
		/// </summary>
		public override void ReadCalFile(int calFileNumber, BasicCalFile calFile)
		{
			try
			{
				if( calFileNumber != calFile.FileNumber )
				{
					throw new Exception( "Different file number - " + calFileNumber.ToString() + ": " + calFile.FileNumber.ToString() );
				}

				// The 50 MHz data is copied from flash whenever the database copy fails its check;
				// UpdateDataFileFromFlash throws if the flash write flag is clear.
				if (calFileNumber == (int) CalFileNumbers.CALSourceCalibratorLevel50MHz)
				{
					if( !DoCheckDataBaseFor50MHz() )
					{
						UpdateDataFileFromFlash("CALSourceCalibratorLevel50MHz");
					}
				}
				else if (calFileNumber == (int) CalFileNumbers.PAACalibrationData)
				{
					// PAA data is copied only when the database check fails and the flash passes
					// its own length and checksum test. Both the calibration and alignment files
					// are then rewritten, and the checksum is stored under this board's header.
					if( !DoCheckDataBaseForHAA() )
					{
						if( DoCheckFlashForHAA() )
						{
							UpdateDataFileFromFlash("PAAAlignmentData");
							UpdateDataFileFromFlash("PAACalibrationData");
							UpdateSNandCheckSumFromFlash("CS_PAACheckSum", PAACheckSum);
						}
					}
				}
			}
			catch( Exception ex )
			{
				throw new Exception( "ReadCalFile() Error: " + ex.ToString() );
			}
		}

		/// <summary>
		/// CALSourceRev1 Get CalData From CalFile.
		/// </summary>
		public override ArrayList GetCalDataFromFile(int calFileNumber, BasicCalFile file)
		{
			ArrayList calDataList = null;

			try
			{
				// The 50 MHz file must have exactly 4 entries and yields a one-record list; any
				// other file number returns null.
				if (calFileNumber == (int) CalFileNumbers.CALSourceCalibratorLevel50MHz)
				{
					CALSourceCalibratorLevel50MHzInformation info = new CALSourceCalibratorLevel50MHzInformation();

					if (file.Indices.Count == 4)
					{
						calDataList = new ArrayList();
						info.AdjustmentTime = (int)file[0];
						info.DACValue = (int)file[1];
						info.TargetAmplitude = file[2];
						info.AdjustmentTemperature = file[3];
							
						calDataList.Add(info);
					}
					else
					{
						throw new Exception("GetCalDataFromFile() length check failed" + calFileNumber.ToString());
					}
				}
				else if (calFileNumber == (int) CalFileNumbers.PAACalibrationData)
				{
					// Each CALSource frequency holds 40 values in the cal file.
					if( file.Indices.Count % 40 == 0)
					{
						// A count that is not a multiple of 40 leaves the result null without
						// throwing; a count of 0 gives an empty list.
						calDataList = new ArrayList();

						for (int i = 0; i < file.Indices.Count ; i++)
						{
							// Flat index i maps to record i/40 and field i%40, so with 80 entries
							// index 45 fills field 5 of record 1.
							int ii = (i / 40);
							int jj = (i % 40);

							// This is for cal file convert from column oriented to row oriented
							SigAcq.PAACalibrationDataInformation info;

							// Initialize the PAACalibrationDataInformation object
							if (jj == PAACalibrationDataFieldNumbers.FREQUENCY)
							{
								// A record is created when the field number equals FREQUENCY, and
								// the later fields look it up by ii, so FREQUENCY has to be the
								// first field number of each group of 40.
								info = new SigAcq.PAACalibrationDataInformation();
								calDataList.Add(info);
							}
							else
							{
								info = (SigAcq.PAACalibrationDataInformation) calDataList[ii];
							}

							switch(jj)
							{
								case PAACalibrationDataFieldNumbers.FREQUENCY:
									// Fields map one to one by number; band and DAC are truncated
									// to int, and the rest are copied as doubles.
									info.Frequency = file[i];
									break;
								case PAACalibrationDataFieldNumbers.FREQUENCY_BAND:
									info.FrequencyBand = (MixFreqBandRouteSelectEnum) (int)file[i];
									break;
								case PAACalibrationDataFieldNumbers.DAC_VALUE:
									info.DACValue = (int)file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_ON_30dB:
									info.PreampOn_30dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_0dB:
									info.PreampOff_0dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_2dB:
									info.PreampOff_2dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_4dB:
									info.PreampOff_4dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_6dB:
									info.PreampOff_6dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_8dB:
									info.PreampOff_8dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_10dB:
									info.PreampOff_10dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_12dB:
									info.PreampOff_12dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_14dB:
									info.PreampOff_14dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_16dB:
									info.PreampOff_16dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_18dB:
									info.PreampOff_18dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_20dB:
									info.PreampOff_20dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_22dB:
									info.PreampOff_22dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_24dB:
									info.PreampOff_24dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_26dB:
									info.PreampOff_26dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_28dB:
									info.PreampOff_28dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_30dB:
									info.PreampOff_30dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_32dB:
									info.PreampOff_32dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_34dB:
									info.PreampOff_34dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_36dB:
									info.PreampOff_36dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_38dB:
									info.PreampOff_38dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_40dB:
									info.PreampOff_40dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_42dB:
									info.PreampOff_42dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_44dB:
									info.PreampOff_44dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_46dB:
									info.PreampOff_46dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_48dB:
									info.PreampOff_48dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_50dB:
									info.PreampOff_50dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_52dB:
									info.PreampOff_52dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_54dB:
									info.PreampOff_54dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_56dB:
									info.PreampOff_56dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_58dB:
									info.PreampOff_58dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_60dB:
									info.PreampOff_60dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_62dB:
									info.PreampOff_62dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_64dB:
									info.PreampOff_64dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_66dB:
									info.PreampOff_66dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_68dB:
									info.PreampOff_68dB = file[i];
									break;
								case PAACalibrationDataFieldNumbers.PREAMP_OFF_70dB:
									info.PreampOff_70dB = file[i];
									break;
							}
						}
					}
				}
			}
			catch( Exception ex )
			{
				throw new Exception( "GetCalDataFromFile() Error: " + ex.ToString() );
			}

			return calDataList;
		}

		/// <summary>
		/// CALSourceRev1 Update EEPROM
		/// </summary>
		public override void UpdateFlash(int calFileNumber, ArrayList calDataList)
		{
			try
			{
				if (calFileNumber == (int) CalFileNumbers.CALSourceCalibratorLevel50MHz)
				{
					// ArrayList.ToArray throws if any element cannot be cast to this record type.
					CALSourceCalibratorLevel50MHzInformation[] calData = (CALSourceCalibratorLevel50MHzInformation[]) calDataList.ToArray(typeof (CALSourceCalibratorLevel50MHzInformation));

					// Only a single record is accepted; it becomes 4 doubles, or 32 bytes.
					if (calData.Length == 1)
					{
						double[] doubleData = new double[4*calData.Length];

						for (int i=0; i < calData.Length; i++)
						{
							doubleData[(i * 4)]			= calData[i].AdjustmentTime;
							doubleData[1 + (i * 4)] 	= calData[i].DACValue;
							doubleData[2 + (i * 4)] 	= calData[i].TargetAmplitude;
							doubleData[3 + (i * 4)] 	= calData[i].AdjustmentTemperature;
						}

						// The flag brackets the write: cleared first and set after, so a write
						// that stops midway leaves the flag reading false.
						FlashWriteDataFlag = false;
						CALSourceCalibratorLevel50MHz = DoubleArrayToByteArray(doubleData, 8);
						FlashWriteDataFlag = true;
					}
					else
					{
						throw new Exception("UpdateFlash() length check failed" + calFileNumber.ToString());
					}
				}
				else if (calFileNumber == (int) CalFileNumbers.PAACalibrationData)
				{
					// PAA path: records are flattened to 40 doubles each (320 bytes per record),
					// hashed with MD5 and turned into a 16-character code.
					MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider();

					// Convert PAACalibrationDataInformation type calDataList (column type) to byte array (row type)		
					byte[] calDataByte = PAACalDataListToByteArray(calDataList);

					// Calculate checksum
					byte[] checkHash = md5Hash.ComputeHash(calDataByte);

					// Calculate and convert checksum to legal ASCII value
					string calDataCheckSum = CalculateCheckSum(checkHash);

					// Clear FlashWriteDataFlag, latch PAACalDataLength, PAACalData and PAACalDataCheckSum in sequence,
					// then set FlashWriteDataFlag again.
					FlashWriteDataFlag = false;
					// The length is written before the data because the PAACalData setter uses the
					// stored length as its byte count. A length over the data latch capacity is
					// not stored, and the read-back check below then fails.
					PAACalDataLength = calDataByte.Length;
					PAACalData = calDataByte;
					PAACheckSum = calDataCheckSum;
					FlashWriteDataFlag = true;

					// Everything is read back through the same properties and compared; the byte
					// data is compared through BitConverter's hex strings.
					bool flagReadBack = FlashWriteDataFlag;
					string checkSumReadBack = PAACheckSum;
					int lengthReadBack = PAACalDataLength;
					byte[] dataReadBack = PAACalData;

					// Value saved in Cal and read back value not the same then rise exception
					if ( (flagReadBack != true) || (!checkSumReadBack.Equals(calDataCheckSum)) ||
						(lengthReadBack != calDataByte.Length) || (!BitConverter.ToString(dataReadBack).Equals(BitConverter.ToString(calDataByte))) )
					{
						throw new Exception("UpdateFlash() recheck failed" + calFileNumber.ToString());
					}
				}
			}
			catch( Exception ex )
			{
				throw new Exception( "UpdateFlash() Error: " + ex.ToString() );
			}
		}

		/// <summary>
		/// Update data file from Flash.
		/// </summary>
		public override void UpdateDataFileFromFlash(string dataFile)
		{
			// The flash flag is read before any data; a clear flag or a missing cal file throws.
			bool isValid = FlashWriteDataFlag;
			BasicCalFile file = AlignDataFactory.Instance.GetCalFile( dataFile ) as BasicCalFile;

			try
			{
				if ( isValid == false || file == null )
				{
					throw new Exception( "No cal data in flash or database - " + dataFile );
				}

				if( (dataFile.Equals("PAAAlignmentData")) || (dataFile.Equals("PAACalibrationData")) )
				{
					// Read CalData byte array form EEPROM
					byte[] calDataByte = PAACalData;

					// Convert byte array to PAACalibrationDataInformation type list
					SigAcq.PAACalibrationDataInformation[] calData = (SigAcq.PAACalibrationDataInformation[]) ByteArrayToPAACalDataList(calDataByte).ToArray(typeof (SigAcq.PAACalibrationDataInformation));

					// The alignment file gets the same records with fields zeroed. The 30 dB
					// preamp-on value and every 10 dB preamp-off step are always zeroed; for band
					// 0 or UWBand1 every remaining preamp-off step is zeroed too, leaving only
					// frequency, band and DAC.
					if(dataFile.Equals("PAAAlignmentData"))
					{
						foreach (SigAcq.PAACalibrationDataInformation info in calData)
						{
							info.PreampOn_30dB = 0;
							info.PreampOff_0dB = 0;
							info.PreampOff_10dB = 0;
							info.PreampOff_20dB = 0;
							info.PreampOff_30dB = 0;
							info.PreampOff_40dB = 0;
							info.PreampOff_50dB = 0;
							info.PreampOff_60dB = 0;
							info.PreampOff_70dB = 0;
							
							if (((int)info.FrequencyBand == 0) ||
								(info.FrequencyBand == MixFreqBandRouteSelectEnum.UWBand1))
							{
								info.PreampOff_2dB = 0;
								info.PreampOff_4dB = 0;
								info.PreampOff_6dB = 0;
								info.PreampOff_8dB = 0;
								info.PreampOff_12dB = 0;
								info.PreampOff_14dB = 0;
								info.PreampOff_16dB = 0;
								info.PreampOff_18dB = 0;
								info.PreampOff_22dB = 0;
								info.PreampOff_24dB = 0;
								info.PreampOff_26dB = 0;
								info.PreampOff_28dB = 0;

								info.PreampOff_32dB = 0;
								info.PreampOff_34dB = 0;
								info.PreampOff_36dB = 0;
								info.PreampOff_38dB = 0;
								info.PreampOff_42dB = 0;
								info.PreampOff_44dB = 0;
								info.PreampOff_46dB = 0;
								info.PreampOff_48dB = 0;
								info.PreampOff_52dB = 0;
								info.PreampOff_54dB = 0;
								info.PreampOff_56dB = 0;
								info.PreampOff_58dB = 0;
								info.PreampOff_62dB = 0;
								info.PreampOff_64dB = 0;
								info.PreampOff_66dB = 0;
								info.PreampOff_68dB = 0;
							}

						}
					}
				
					// From now write data to database - 40 values for each CALSource frequency.
					for (int i = 0; i < 40 * calData.Length; i++)
					{
						// Writes 40 values per record at flat index i, the inverse of
						// GetCalDataFromFile's mapping, so record 1 field 5 goes to index 45.
						int ii = (i / 40);
						int jj = (i % 40);

						switch(jj)
						{
							case PAACalibrationDataFieldNumbers.FREQUENCY:
								file.SetValue(i, calData[ii].Frequency, true);		
								break;
							case PAACalibrationDataFieldNumbers.FREQUENCY_BAND:
								file.SetValue(i, (double) calData[ii].FrequencyBand, true);			
								break;
							case PAACalibrationDataFieldNumbers.DAC_VALUE:
								file.SetValue(i, (double) calData[ii].DACValue, true);			
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_ON_30dB:
								file.SetValue(i, calData[ii].PreampOn_30dB, true);			
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_0dB:
								file.SetValue(i, calData[ii].PreampOff_0dB, true);	
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_2dB:
								file.SetValue(i, calData[ii].PreampOff_2dB, true);
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_4dB:
								file.SetValue(i, calData[ii].PreampOff_4dB, true);	
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_6dB:
								file.SetValue(i, calData[ii].PreampOff_6dB, true);	
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_8dB:
								file.SetValue(i, calData[ii].PreampOff_8dB, true);	
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_10dB:
								file.SetValue(i, calData[ii].PreampOff_10dB, true);	
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_12dB:
								file.SetValue(i, calData[ii].PreampOff_12dB, true);	
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_14dB:
								file.SetValue(i, calData[ii].PreampOff_14dB, true);	
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_16dB:
								file.SetValue(i, calData[ii].PreampOff_16dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_18dB:
								file.SetValue(i, calData[ii].PreampOff_18dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_20dB:
								file.SetValue(i, calData[ii].PreampOff_20dB, true);	
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_22dB:
								file.SetValue(i, calData[ii].PreampOff_22dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_24dB:
								file.SetValue(i, calData[ii].PreampOff_24dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_26dB:
								file.SetValue(i, calData[ii].PreampOff_26dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_28dB:
								file.SetValue(i, calData[ii].PreampOff_28dB, true);	
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_30dB:
								file.SetValue(i, calData[ii].PreampOff_30dB, true);			
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_32dB:
								file.SetValue(i, calData[ii].PreampOff_32dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_34dB:
								file.SetValue(i, calData[ii].PreampOff_34dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_36dB:
								file.SetValue(i, calData[ii].PreampOff_36dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_38dB:
								file.SetValue(i, calData[ii].PreampOff_38dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_40dB:
								file.SetValue(i, calData[ii].PreampOff_40dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_42dB:
								file.SetValue(i, calData[ii].PreampOff_42dB, true);	
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_44dB:
								file.SetValue(i, calData[ii].PreampOff_44dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_46dB:
								file.SetValue(i, calData[ii].PreampOff_46dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_48dB:
								file.SetValue(i, calData[ii].PreampOff_48dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_50dB:
								file.SetValue(i, calData[ii].PreampOff_50dB, true);	
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_52dB:
								file.SetValue(i, calData[ii].PreampOff_52dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_54dB:
								file.SetValue(i, calData[ii].PreampOff_54dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_56dB:
								file.SetValue(i, calData[ii].PreampOff_56dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_58dB:
								file.SetValue(i, calData[ii].PreampOff_58dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_60dB:
								file.SetValue(i, calData[ii].PreampOff_60dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_62dB:
								file.SetValue(i, calData[ii].PreampOff_62dB, true);	
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_64dB:
								file.SetValue(i, calData[ii].PreampOff_64dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_66dB:
								file.SetValue(i, calData[ii].PreampOff_66dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_68dB:
								file.SetValue(i, calData[ii].PreampOff_68dB, true); 
								break;
							case PAACalibrationDataFieldNumbers.PREAMP_OFF_70dB:
								file.SetValue(i, calData[ii].PreampOff_70dB, true);	
								break;
						}
					}
				}
				// Tested separately from the PAA names; any other file name sets no values and
				// only calls Update.
				if (dataFile.Equals("CALSourceCalibratorLevel50MHz"))
				{
					byte[] calDataByte = CALSourceCalibratorLevel50MHz;
					// The 50 MHz block is read back as 8-byte doubles, one file entry each, so a
					// 32-byte latch fills entries 0 to 3.
					double[] calData = ByteArrayToDoubleArray(calDataByte, 8);

					for (int i = 0; i < calData.Length; i++)
					{
						file.SetValue(i, calData[i], true);
					}
				}

				file.Update();
			}
			catch( Exception ex )
			{
				throw new Exception( "UpdateDataFileFromFlash() Error: " + ex.ToString() );
			}
		}

		/// <summary>
		/// Get DoublerMode
		/// </summary>
		public override bool GetDoublerMode(double outFrequency)
		{
			bool doublerMode = false;

			// Only the lower 20 GHz limit is tested here, whereas the OutputFrequency setter uses
			// the band from 20 to 26.5 GHz.
			if(outFrequency >= 20000000000d) // 20 GHz and above
			{
				doublerMode = true;
			}
			else
			{
				doublerMode = false;
			}
			return doublerMode;
		}

		///<summary>Recalls the calibrator signal and then then calls the base implementation</summary>
		public override void RecallCurrentState() 
		{
			// Turns the calibrator signal off before the base class restores state; m_CalSignal
			// comes from Bind.
			m_CalSignal.CalSignalState = false;
			base.RecallCurrentState ();
		}

		/// <summary>
		/// CALSourceRev1 Check Flash for HAA
		/// </summary>
		public bool DoCheckFlashForHAA()
		{
			bool isCorrect = false;

			// Fails when the flag is clear. Otherwise the data must have exactly the stored
			// length, and its MD5 code must equal the stored checksum.
			if(FlashWriteDataFlag == true)
			{
				isCorrect = DoCheckCalData(PAACalData, PAACalDataLength, PAACheckSum);
			}			
			
			return isCorrect;
		}

		/// <summary>
		/// CALSourceRev1 Check Database for HAA
		/// </summary>
		public bool DoCheckDataBaseForHAA()
		{
			bool doCorrect = false, isCorrect1 = false, isCorrect2 = false;

			try
			{
				if(FlashWriteDataFlag == true)
				{
					// All three checks must pass. This board's header must map to the flash
					// checksum in CS_PAACheckSum, and both PAA files must have one entry per
					// stored double, so 640 bytes means 80 entries. A clear flag returns false.
					doCorrect = DoCheckCheckSum(PAACheckSum, CALSourceHeader, "CS_PAACheckSum");
					isCorrect1 = CheckDataFile("PAACalibrationData", (PAACalDataLength/8));
					isCorrect2 = CheckDataFile("PAAAlignmentData", (PAACalDataLength/8));
				}
			}
			catch( Exception ex )
			{
				throw new Exception( "DoCheckDataBaseForHAA() Error: " + ex.ToString() );
			}

			return (doCorrect & isCorrect1 & isCorrect2);
		}

		/// <summary>
		/// CALSourceRev1 Check data for power 50MHz
		/// </summary>
		public bool DoCheckDataFor50MHz()
		{
			// Starts true, so a clear flag or a record count other than one reports success; only
			// a field-by-field mismatch with flash returns false.
			bool isCorrect = true;

			if(FlashWriteDataFlag == true)
			{
				BasicCalFile file = AlignDataFactory.Instance.GetCalFile( "CALSourceCalibratorLevel50MHz" ) as BasicCalFile;
				CALSourceCalibratorLevel50MHzInformation[] calData = (CALSourceCalibratorLevel50MHzInformation[])GetCalDataFromFile((int) CalFileNumbers.CALSourceCalibratorLevel50MHz, file).ToArray(typeof (CALSourceCalibratorLevel50MHzInformation));

				if (calData.Length == 1)
				{
					byte[] calDataByte = CALSourceCalibratorLevel50MHz;

					double[] doubleData = ByteArrayToDoubleArray( calDataByte, 8 );

					// AdjustmentTime and DACValue are compared after the flash doubles are
					// truncated to int; the other two are compared as exact doubles.
					if( calData[0].AdjustmentTime != (int)doubleData[0]
						|| calData[0].DACValue != (int)doubleData[1]
						|| calData[0].TargetAmplitude != doubleData[2]
						|| calData[0].AdjustmentTemperature != doubleData[3] )
					{
						isCorrect = false;
					}
				}
			}

			return isCorrect;
		}

		/// <summary>
		/// CALSourceRev1 Check dtabase for power 50MHz
		/// </summary>
		/// <returns></returns>
		public bool DoCheckDataBaseFor50MHz()
		{
			bool doCorrect = false;
			bool isCorrect = false;
			
			try
			{
				if(FlashWriteDataFlag == true)
				{
                    // The file must have one entry per 8 bytes of the 50 MHz latch before any
                    // values are compared; a clear flag returns false.
                    isCorrect = CheckDataFile("CALSourceCalibratorLevel50MHz", (CSCalibratorLevel50MHzLatch.NumberOfBytes / 8));
					if(isCorrect == true)
					{
						doCorrect = DoCheckDataFor50MHz();
					}
				}
			}
			catch( Exception ex )
			{
				throw new Exception( "DoCheckDataBaseFor50MHz() Error: " + ex.ToString() );
			}

			return (isCorrect & doCorrect);
		}

		/// <summary>
		/// CALSourceRev1 Check Data
		/// </summary>
		public bool CheckData(byte[] data)
		{
			bool hasData = false;

			// True as soon as one byte differs from 0xFF; an array of only 0xFF bytes, or an empty
			// one, gives false.
			foreach (byte dataByte in data)
			{
				if (dataByte != 0xFF)
				{
					hasData = true;
					break;
				}
			}

			return hasData;
		}

		/// <summary>
		/// CALSourceRev1 Convert DoubleArray To ByteArray
		/// </summary>
		public byte[] DoubleArrayToByteArray(double[] doubleData, int Bytescnt)
		{
			int ret=0;
			ArrayList bytelist = new ArrayList();
			byte[] data = new byte[doubleData.Length * Bytescnt];

			// Each double is converted with BitConverter, and its first Bytescnt bytes are
			// appended in order. With 8, four doubles give 32 bytes.
			for(int i=0; i<doubleData.Length ; i++)
			{
				bytelist.Add(BitConverter.GetBytes(doubleData[i]));
			}

			foreach (byte[] list in bytelist)
			{
				for(int i=0 ; i < Bytescnt ; i++)
				{
					data.SetValue(list[i], ret++);
				}
			}

			return data;
		}

		/// <summary>
		/// CALSourceRev1 Calculate CheckSum, 0,...,9,A,...,Z
		/// </summary>
		public string CalculateCheckSum(byte[] CheckHash)
		{
			int[] temp = new int[16];
			for(int i=0; i < 16; i++)
			{
				// Each of the first 16 hash bytes is reduced mod 36 and mapped either to 0–9 or,
				// by adding 55, to A–Z: 200 mod 36 is 20, and 20 + 55 = 75, which is 'K', while 5
				// gives '5'. The input array is overwritten with these characters and then
				// decoded, so an MD5 hash yields 16 characters.
				temp[i] = CheckHash[i] % 36;

				if( temp[i] < 10 )
				{
					temp[i] = temp[i] + Convert.ToInt32('0');
				}
				else
				{
					temp[i] = temp[i] + 55;
				}

				CheckHash[i] = Convert.ToByte(temp[i]);
			}

			return Encoding.Default.GetString(CheckHash);
		}

		/// <summary>
		/// CALSourceRev1 Check data from Database.
		/// </summary>
		/// <returns></returns>
		public bool CheckDataFile(string calDataFile, int dataLength)
		{
			bool isRight = true;

			BasicCalFile file = AlignDataFactory.Instance.GetCalFile( calDataFile ) as BasicCalFile;

			try
			{
				// A missing file throws, wrapped with a DoCheck() prefix; a present file passes
				// only when its index count equals dataLength.
				if( file == null )
				{
					isRight = false;
					throw new Exception( "No cal data file in database - " + calDataFile );
				}

				if (file.Indices.Count != dataLength)
				{
					isRight = false;
				}
			}
			catch( Exception ex )
			{
				throw new Exception( "DoCheck() Error: " + ex.ToString() );
			}

			return isRight;
		}

		/// <summary>
		/// CALSourceRev1 Update Data from Flash.
		/// </summary>
		public void UpdateSNandCheckSumFromFlash(string dataFile, string checkSum)
		{
			StringCalFile file = AlignDataFactory.Instance.GetCalFile( dataFile ) as StringCalFile;

			try
			{
				string serialNumber = CALSourceHeader;

				// Builds a one-entry table that maps this board's header to the given checksum and
				// copies it into the string cal file before saving; DoCheckCheckSum later looks
				// for this same pair.
				System.Collections.Generic.Dictionary<string, string> SNandCheckSum = new 
					System.Collections.Generic.Dictionary<string, string>();
					SNandCheckSum.Add(serialNumber, checkSum);

				file.CopyFrom(SNandCheckSum);
				file.Update();
			}
			catch( Exception ex )
			{
				throw new Exception( "UpdateSNandCheckSumFromFlash() Error: " + ex.ToString() );
			}
		}

		/// <summary>
		/// Convert ByteArray To DoubleArray
		/// </summary>
		public double[] ByteArrayToDoubleArray(byte[] byteData, int Bytescnt)
		{
			// Only whole groups of Bytescnt bytes are converted: 20 bytes with Bytescnt 8 give 2
			// doubles, and the last 4 bytes are ignored. Each value reads 8 bytes at offset i ×
			// Bytescnt.
			int arrayLength = byteData.Length/Bytescnt;
			double[] doubleData = new double[arrayLength];

			for(int i=0; i<arrayLength; i++)
			{
				doubleData[i] = BitConverter.ToDouble(byteData, (i * Bytescnt));
			}

			return doubleData;
		}

		/// <summary>
		/// Break info row changed.
		/// </summary>
		public void BreakInfoRowChanged(CalFileChangedEventArgs e, Hashtable ht, BreakInfo info)
		{
			int index = e.Index;
			double value = e.Value;

			// Cal file entries come in groups of three per row: start, stop and priority. Index 7,
			// for example, is row "2", field 1, so it sets that row's Stop.
			int indexDevideBy3 = index / 3;
			int indexModule3 = index % 3;		
			
			string key = indexDevideBy3.ToString();

			// Rows are created on first touch and reused afterwards. The info argument is replaced
			// by the row found or created here, so the object the caller passes in is never
			// stored.
			if (!ht.ContainsKey(key))
			{
				info = new BreakInfo();
				ht.Add(key, info);
			}
			else
			{
				info = (BreakInfo) ht[key];
			}

			switch (indexModule3)
			{
				case 0:
					info.Start = value;
					break;
				case 1:
					info.Stop = value;
					break;
				case 2:
					info.Priority = (int) value;
					break;
			}
		}

		/// <summary>
		/// Calculate breaks
		/// </summary>
		public double[] CalculateCapability(Hashtable ht)
		{
			ArrayList list = new ArrayList();

			// Rows are looked up by the keys "0" to Count−1, so they must be numbered without
			// gaps. Only row 0 contributes its Start, and every row adds its Stop, so rows (1e9,
			// 3e9) and (3e9, 6e9) give [1e9, 3e9, 6e9]. This assumes adjacent rows share an edge.
			for (int i=0; i<ht.Count; i++)
			{
				BreakInfo info = (BreakInfo) ht[i.ToString()];

				if (i == 0)
				{
					list.Add(info.Start);
				}

				list.Add(info.Stop);
			}

			return (double[]) list.ToArray(typeof (double));
		}

		/// <summary>
		/// Calculate priority by frequency
		/// </summary>
		public int[] CalculatePriority(Hashtable ht)
		{
			ArrayList list = new ArrayList();

			// One priority per row, in row order, so entry i lines up with the band between edges
			// i and i+1 from CalculateCapability.
			for (int i=0; i<ht.Count; i++)
			{
				BreakInfo info = (BreakInfo) ht[i.ToString()];

				list.Add(info.Priority);
			}

			return (int[]) list.ToArray(typeof (int));
		}

		/// <summary>
		/// CALSourceRev1 CheckCalData
		/// </summary>
		public bool DoCheckCalData(byte[] calData, int calDataLenght, string calDataCheckSum)
		{
			bool isCorrect = false;

			// The lengths must match first; then the MD5 of the data, encoded by
			// CalculateCheckSum, must equal the stored string exactly.
			if (calData.Length == calDataLenght)
			{
				// MD5 hash to calcuate checksum.
				MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider();

				byte[] checkHash = md5Hash.ComputeHash(calData);

				if(CalculateCheckSum(checkHash).Equals(calDataCheckSum))
				{
					isCorrect = true;
				}
			}
			
			return isCorrect;
		}

		/// <summary>
		/// CALSourceRev1 CheckCheckSum
		/// </summary>
		public bool DoCheckCheckSum(string checkSum, string header, string fileName)
		{
			bool isCorrect = false;

			// A missing file throws. Otherwise any entry whose key equals header and whose value
			// equals checkSum makes the result true.
			StringCalFile file = AlignDataFactory.Instance.GetCalFile( fileName ) as StringCalFile;

			if( file == null )
			{
				throw new Exception( "No cal data file in database - " + fileName );
			}

			foreach (KeyValuePair<string, string> info in file.GetTable())
			{
				if (header.Equals(info.Key) && checkSum.Equals(info.Value))
				{
					isCorrect = true;
				}
			}

			return isCorrect;
		}

		/// <summary>
		/// Build the PLL register data for a VCO frequency
		/// </summary>
		/// <param name="Icp">Charge pump current setting</param>
		/// <param name="vcoFrequency">VCO frequency</param>
		/// <param name="register">Initial register data</param>
		/// <returns></returns>
		public PllRegister GetPllRegisterData(uint Icp, double vcoFrequency, PllRegister register)
		{
			// Masks that split a 25-bit fraction: the scale 2^25, its low 13 bits, and its bits 13
			// to 24.
			const uint   twentyFiveBitsMaskMsb = 33554432;  /* 0x02000000 => dec 33554432 */
			const uint   thirteenBitsMask      =     8191;  /* 0x00001FFF => dec     8191 */
			const uint   ninetBitsMask         = 33546240;  /* 0x01FFE000 => dec 33546240 */
			const double refFrequency = 100000000.0;        /* 100,000,000 Hz */

			// Calculate the PFD frequency
			double pfdFoSet = GetPFDFrequency(refFrequency);

			// Calculate the new N divider values
			double fnDiv;

            // The N divider is the VCO divided by four over the PFD frequency; with a 100 MHz PFD,
            // a 4.1 GHz VCO gives 1.025e9 / 1e8 = 10.25.
            fnDiv = (vcoFrequency / 4.0) / pfdFoSet;
                
			// Split the value in the whole number and decimal component 
			uint wholeNum;
			uint fracNum;

			// The whole part goes to wholeNum, and the remainder is scaled by 2^25 and truncated:
			// 10.25 gives 10 and 0.25 × 33554432 = 8388608 (0x800000).
			wholeNum = (uint) fnDiv;  // Only the whole multiples of the PFD
			fracNum = (uint) ((twentyFiveBitsMaskMsb) * ((fnDiv) - wholeNum));  // The remainder of the PFD

			// Build the corresponding PLL Register settings
			uint lowFracPart = fracNum & thirteenBitsMask;

			// For 0x800000 the low 13 bits are 0 and the high part is 0x800000.
			uint highFracPart = fracNum & ninetBitsMask;

			// R0 gets the high fraction shifted right by 10 (0x2000) and the whole number at bit
			// 15 (10 << 15 = 327680). R1 gets the low fraction at bit 15, and R2 has bits 24–27
			// cleared and replaced by Icp. Because R0 and R1 are ORed, the register passed in must
			// start with those fields clear.
			register.R0 = register.R0 | (highFracPart >> 10) | wholeNum << 15;
			register.R1 = register.R1 | (lowFracPart << 15);
			register.R2 = (register.R2 & 0xF0FFFFFF) | Icp << 24;

			return register;
		}

		/// <summary>
		/// Get the value from the priority table based on frequency
		/// </summary>
		/// <param name="frequency">Frequency</param>
		/// <param name="freqBreaks">Frequency breaks</param>
		/// <param name="priorityBreaks">Priority breaks</param>
		public int GetPriority(double frequency, double[] freqBreaks, int[] priorityBreaks)
		{
			int priority = 0;
			double low = 0;
			double high = 0;
			
			// Adjacent edges are scanned as half-open bands [low, high), and the first match
			// returns its priority. With edges [1e9, 3e9, 6e9] and priorities [2, 1], 4e9 gives 1,
			// while 6e9 or 5e8 match nothing and give 0. Fewer than two edges always give 0.
			for(int i = 0; i < freqBreaks.Length - 1; i++)
			{
				low = freqBreaks[i];
				high = freqBreaks[i+1];

                if (frequency >= low && frequency < high)
				{
					priority = priorityBreaks[i];
					break;
				}
			}

			return priority;
		}
		
		/// <summary>
		/// Get and calculate PFD Frequency
		/// </summary>
		/// <param name="refFrequency">refFrequency</param>
		/// <returns>PFD Frequency</returns>
		private double GetPFDFrequency(double refFrequency)
		{
			uint data = 0;
			PLLDivider2Latch.Get(ref data);

			// Divider settings are read back from PLLDivider2Latch, and PFD = ref × (1 + bit 17) /
			// (bits 12–16 × (1 + bit 18)); bit 17 = 0, a field of 1 and bit 18 = 0 give 100 MHz.
			// In OutputFrequency this read comes before SetPLLRegisterLatch, so the latch value
			// from the previous write is used.
			uint refDivider = (data & 0x20000) >> 17;   // bit 17
			uint preScaler = (data & 0x1F000) >> 12;    // bits 12:16
			uint doubler = (data & 0x40000) >> 18;      // bit 18
			double mult = (double) (1 + refDivider) / (double) (preScaler * (1 + doubler));
			return refFrequency * mult;
		}

		/// <summary>
		/// CALSourceRev1 Convert PAACalDataList To ByteArray.
		/// </summary>
		private byte[] PAACalDataListToByteArray(ArrayList calDataList)
		{
			// Each record is flattened into 40 doubles in field-number order, with band and DAC
			// cast to double, and the doubles are packed 8 bytes each. Two records give 80 doubles
			// and 640 bytes; ByteArrayToPAACalDataList reverses this.
			ArrayList newList = new ArrayList();

			// Convert calDataList(column type) to byte array (row type)
			SigAcq.PAACalibrationDataInformation[] calData = (SigAcq.PAACalibrationDataInformation[]) calDataList.ToArray(typeof (SigAcq.PAACalibrationDataInformation));

			// Advance at calDataList
			for (int i=0; i < calData.Length; i++)
			{
				// Advance each calData
				for(int j=0; j < 40; j++)
				{
					switch(j)
					{
						case PAACalibrationDataFieldNumbers.FREQUENCY:
							newList.Add(calData[i].Frequency);
							break;
						case PAACalibrationDataFieldNumbers.FREQUENCY_BAND:
							newList.Add((double) calData[i].FrequencyBand);
							break;
						case PAACalibrationDataFieldNumbers.DAC_VALUE:
							newList.Add((double) calData[i].DACValue);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_ON_30dB:
							newList.Add(calData[i].PreampOn_30dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_0dB:
							newList.Add(calData[i].PreampOff_0dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_2dB:
							newList.Add(calData[i].PreampOff_2dB);

							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_4dB:
							newList.Add(calData[i].PreampOff_4dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_6dB:
							newList.Add(calData[i].PreampOff_6dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_8dB:
							newList.Add(calData[i].PreampOff_8dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_10dB:
							newList.Add(calData[i].PreampOff_10dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_12dB:
							newList.Add(calData[i].PreampOff_12dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_14dB:
							newList.Add(calData[i].PreampOff_14dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_16dB:
							newList.Add(calData[i].PreampOff_16dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_18dB:
							newList.Add(calData[i].PreampOff_18dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_20dB:
							newList.Add(calData[i].PreampOff_20dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_22dB:
							newList.Add(calData[i].PreampOff_22dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_24dB:
							newList.Add(calData[i].PreampOff_24dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_26dB:
							newList.Add(calData[i].PreampOff_26dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_28dB:
							newList.Add(calData[i].PreampOff_28dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_30dB:
							newList.Add(calData[i].PreampOff_30dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_32dB:
							newList.Add(calData[i].PreampOff_32dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_34dB:
							newList.Add(calData[i].PreampOff_34dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_36dB:
							newList.Add(calData[i].PreampOff_36dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_38dB:
							newList.Add(calData[i].PreampOff_38dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_40dB:
							newList.Add(calData[i].PreampOff_40dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_42dB:
							newList.Add(calData[i].PreampOff_42dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_44dB:
							newList.Add(calData[i].PreampOff_44dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_46dB:
							newList.Add(calData[i].PreampOff_46dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_48dB:
							newList.Add(calData[i].PreampOff_48dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_50dB:
							newList.Add(calData[i].PreampOff_50dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_52dB:
							newList.Add(calData[i].PreampOff_52dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_54dB:
							newList.Add(calData[i].PreampOff_54dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_56dB:
							newList.Add(calData[i].PreampOff_56dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_58dB:
							newList.Add(calData[i].PreampOff_58dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_60dB:
							newList.Add(calData[i].PreampOff_60dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_62dB:
							newList.Add(calData[i].PreampOff_62dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_64dB:
							newList.Add(calData[i].PreampOff_64dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_66dB:
							newList.Add(calData[i].PreampOff_66dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_68dB:
							newList.Add(calData[i].PreampOff_68dB);
							break;
						case PAACalibrationDataFieldNumbers.PREAMP_OFF_70dB:
							newList.Add(calData[i].PreampOff_70dB);
							break;
					}
				}
			}

			// Convert calDataList(column type) to byte array (row type)
			double[] doubleData = (double[]) newList.ToArray(typeof (double));

			return DoubleArrayToByteArray(doubleData, 8);
		}

		/// <summary>
		/// CALSourceRev1 Convert ByteArray To PAACalDataList
		/// </summary>
		private ArrayList ByteArrayToPAACalDataList(byte[] calDataByte)
		{
			// Create an empty list.
			ArrayList calDataList = new ArrayList();

			// Convert byte array to double array (row type)
			double[] doubleData = ByteArrayToDoubleArray(calDataByte, 8);
			
			// Advance at doubleData
			for (int i = 0; i < doubleData.Length ; i++)
			{
				// Same i/40 and i%40 mapping as GetCalDataFromFile, but no multiple-of-40 check is
				// made, so a trailing partial group yields a record with only its leading fields
				// set.
				int ii = (i / 40);
				int jj = (i % 40);

				SigAcq.PAACalibrationDataInformation info;

				// Initialize the PAACalibrationDataInformation object
				if (jj == PAACalibrationDataFieldNumbers.FREQUENCY)
				{
					info = new SigAcq.PAACalibrationDataInformation();
					calDataList.Add(info);
				}
				else
				{
					info = (SigAcq.PAACalibrationDataInformation) calDataList[ii];
				}

				switch(jj)
				{
					case PAACalibrationDataFieldNumbers.FREQUENCY:
						info.Frequency = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.FREQUENCY_BAND:
						info.FrequencyBand = (MixFreqBandRouteSelectEnum) (int)doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.DAC_VALUE:
						info.DACValue = (int)doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_ON_30dB:
						info.PreampOn_30dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_0dB:
						info.PreampOff_0dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_2dB:
						info.PreampOff_2dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_4dB:
						info.PreampOff_4dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_6dB:
						info.PreampOff_6dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_8dB:
						info.PreampOff_8dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_10dB:
						info.PreampOff_10dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_12dB:
						info.PreampOff_12dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_14dB:
						info.PreampOff_14dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_16dB:
						info.PreampOff_16dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_18dB:
						info.PreampOff_18dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_20dB:
						info.PreampOff_20dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_22dB:
						info.PreampOff_22dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_24dB:
						info.PreampOff_24dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_26dB:
						info.PreampOff_26dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_28dB:
						info.PreampOff_28dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_30dB:
						info.PreampOff_30dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_32dB:
						info.PreampOff_32dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_34dB:
						info.PreampOff_34dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_36dB:
						info.PreampOff_36dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_38dB:
						info.PreampOff_38dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_40dB:
						info.PreampOff_40dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_42dB:
						info.PreampOff_42dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_44dB:
						info.PreampOff_44dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_46dB:
						info.PreampOff_46dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_48dB:
						info.PreampOff_48dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_50dB:
						info.PreampOff_50dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_52dB:
						info.PreampOff_52dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_54dB:
						info.PreampOff_54dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_56dB:
						info.PreampOff_56dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_58dB:
						info.PreampOff_58dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_60dB:
						info.PreampOff_60dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_62dB:
						info.PreampOff_62dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_64dB:
						info.PreampOff_64dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_66dB:
						info.PreampOff_66dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_68dB:
						info.PreampOff_68dB = doubleData[i];
						break;
					case PAACalibrationDataFieldNumbers.PREAMP_OFF_70dB:
						info.PreampOff_70dB = doubleData[i];
						break;
				}
			}
			
			return calDataList;
		}

		/// <summary>
		/// Calculate breaks for CALSource.
		/// </summary>
		private void CALSourceFrequencyBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// The new BreakInfo passed in is replaced inside BreakInfoRowChanged, and the row
			// lands in the static divider table.
			BreakInfo info = new BreakInfo();
			BreakInfoRowChanged(e, m_CALSourceFrequencyBreaksHt, info);
		}

		/// <summary>
		/// Calculate breaks for CALSource.
		/// </summary>
		private void CALSourceICPFrequencyBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Same routing as the divider handler, but into the static charge pump table.
			BreakInfo info = new BreakInfo();
			BreakInfoRowChanged(e, m_CALSourceICPFrequencyBreaksHt, info);
		}

		/// <summary>
		/// Empty; the static tables are created by the instance constructor.
		/// </summary>
		static CALSourceRev1()
		{
		}
	}
}
