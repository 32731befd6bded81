using System;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.Logging;
using System.Diagnostics;
using System.Net;
 

namespace HADS
{
	/// <summary>
	/// This class encapsulate the generic 2nd LO calibration code.
	/// </summary>
	/// 

	public class SecondLOPerf : SecondLO 
	{

		public const double Diag2400MHzADCTuningVoltScaling = 6;
		public const int    DiagMuxNLTL300ALCLatchValue = 0;
		public const int    DiagMuxNLTL300RFLatchValue = 1;
		public const int    DiagMuxRef2400ALCLatchValue = 2;
		public const int    DiagMuxRef2400RFLatchValue = 3;
		public const int    DiagMuxLo2400ALCLatchValue = 4;
		public const int    DiagMuxLo2400RFLatchValue = 5;
		public const int    DiagMuxLo4800ALCLatchValue = 6;
		public const int    DiagMuxLo4800RFLatchValue = 7;
		public const int    NLTL300MHZALCPOTVALUE = 1;
		public const int    REF2400MHZALCPOTVALUE = 2;
		public const int    NLTL2400MHZALCPOTVALUE1 = 3;
		public const int    NLTL2400MHZALCPOTVALUE2 = 4;
		public const int    LO4800MHZALCPOTVALUE = 5;
		public const int    LO2400MHZALCPOTVALUE = 6;

		#region Subordinate Data Structure/Types

		/// <summary>
		/// EEPROM record holding the LO phase detector sensitivity: 12 bytes, with the timestamp at
		/// offset 2 and the sensitivity at offset 10. Bytes 0 and 1 are not touched by Synchronize.
		/// </summary>
		private class LoPhaseDetSenseData : EepromCalData
		{
			public UInt64 DateTime;
			public UInt16 LoPhaseDetSense;

			public LoPhaseDetSenseData(EepromLatch eepromLatch) : base(eepromLatch, LOPHASEDETSENSEBYTELEN) { }

			/// <summary>
			/// Direction decides whether the raw buffer is unpacked into the fields or the fields
			/// are packed back into it. The offsets here must match the 12-byte length given to the
			/// base constructor.
			/// </summary>
			public override void Synchronize (EepromCalData.EepromCalDataSyncOptions direction)
			{
				if(direction == EepromCalData.EepromCalDataSyncOptions.FromByteArrayToFields)
				{
					DateTime			  = BitConverter.ToUInt64(m_EepromData,DATETIMEINDEX);
					LoPhaseDetSense		  = BitConverter.ToUInt16(m_EepromData,LOPHASEDETSENSEINDEX);

				} else
				{
					// BitConverter uses host byte order, so these bytes are stored as the host
					// lays them out. The sensitivity is byte-swapped by the caller before it gets
					// here.
					Buffer.BlockCopy(BitConverter.GetBytes(DateTime)		  ,0,m_EepromData,DATETIMEINDEX,8);
					Buffer.BlockCopy(BitConverter.GetBytes(LoPhaseDetSense)	  ,0,m_EepromData,LOPHASEDETSENSEINDEX,2);
				}
			}

		}

		/// <summary>
		/// Pot indices 1 to 6 match the cal-file row numbers used by WritePotsAdjust and
		/// ReadPotsAdjust. LoPhaseDetSenseIndex is also 1, because it belongs to a different file.
		/// The file numbers select the case in ReadCalFile and WriteCalFile.
		/// </summary>
		private enum EepromCalDataEnum
		{
			NLTL300MHzALCPotIndex = 1,
			REF2400MHzALCPotIndex,
			NLTL2400MHzALCPot1Index,
			NLTL2400MHzALCPot2Index,
			LO4800MHzALCPotIndex,
			LO2400MHzALCPotIndex,
			LoPhaseDetSenseIndex = 1,
			FaultDetectiveFileNum = 614,
			LoPhaseDetSenseFileNum = 615,
			PotsAdjustFileNum = 616
		}

		/// <summary>
		/// EEPROM record for the six ALC digital pots: 16 bytes, with the timestamp at offset 2 and
		/// one byte per pot at offsets 10 to 15. These offsets are the same ones the *INDEX
		/// constants use when ReadDigitalPotEEPROM reads single bytes.
		/// </summary>
		private class PotsData : EepromCalData
		{
			public UInt64 DateTime;
			public byte Nltl300MHzAlcPot;
			public byte Ref2400MHzAlcPot;
			public byte Nltl2400MHzAlc1Pot;
			public byte Nltl2400MHzAlc2Pot;
			public byte Lo4800MHzAlcPot;  
			public byte Lo2400MHzAlcPot;

			public PotsData(EepromLatch eepromLatch) : base(eepromLatch, SECONDLOPOTSEEPROMBYTELEN) { }

			public override void Synchronize(EepromCalData.EepromCalDataSyncOptions direction)
			{
				if(direction == EepromCalData.EepromCalDataSyncOptions.FromByteArrayToFields)
				{
					DateTime			  = BitConverter.ToUInt64(m_EepromData,DATETIMEINDEX);
					Nltl300MHzAlcPot	  = m_EepromData[NLTL300MHZALCINDEX];
					Ref2400MHzAlcPot	  = m_EepromData[REF2400MHZALCINDEX];
					Nltl2400MHzAlc1Pot    = m_EepromData[NLTL2400MHZALC1INDEX];
					Nltl2400MHzAlc2Pot    = m_EepromData[NLTL2400MHZALC2INDEX];
					Lo4800MHzAlcPot       = m_EepromData[LO4800MHZALCINDEX];
					Lo2400MHzAlcPot       = m_EepromData[LO2400MHZALCINDEX];
				} else
				{
					Buffer.BlockCopy(BitConverter.GetBytes(DateTime)		  ,0,m_EepromData,DATETIMEINDEX,8);
					// Only the first byte of the 2-byte value is copied. On a little-endian host
					// that byte is the pot value itself, so a pot stays in the range 0 to 255.
					Buffer.BlockCopy(BitConverter.GetBytes((Int16)Nltl300MHzAlcPot)	  ,0,m_EepromData,NLTL300MHZALCINDEX,1);
					Buffer.BlockCopy(BitConverter.GetBytes((Int16)Ref2400MHzAlcPot)	  ,0,m_EepromData,REF2400MHZALCINDEX,1);
					Buffer.BlockCopy(BitConverter.GetBytes((Int16)Nltl2400MHzAlc1Pot),0,m_EepromData,NLTL2400MHZALC1INDEX,1);
					Buffer.BlockCopy(BitConverter.GetBytes((Int16)Nltl2400MHzAlc2Pot),0,m_EepromData,NLTL2400MHZALC2INDEX,1);
					Buffer.BlockCopy(BitConverter.GetBytes((Int16)Lo4800MHzAlcPot),0,m_EepromData,LO4800MHZALCINDEX,1);
					Buffer.BlockCopy(BitConverter.GetBytes((Int16)Lo2400MHzAlcPot),0,m_EepromData,LO2400MHZALCINDEX,1);
				}
			}

		}

		#endregion
		/// <summary>
		/// Constructor
		/// </summary>
		public SecondLOPerf() : base()
		{
			// Eight tuning-curve coefficients are filled in from the file. File rows 1 to 8 map to
			// slots 0 to 7.
			m_TuningCurveCoefficients = new double[8];
			// Sixteen gain-step values. Rows outside 0 to 15 are dropped by
			// REFDBSecondLOPllGainRangeRowChanged.
			m_rangeValues = new double[16];//Control bytes
			PhaseDetSensitivity = 0.0;

		}

		#region Public Properties
		/// <summary>
		/// DRO tune source selection
		/// </summary>
		public override DROTuneSource DROTuneSelection 
		{
			get { return m_DROTuneSelection; }
			set
			{
				// The hardware is written only when the value changes or when m_sync forces a
				// resend of the cached state. The same rule applies to the DAC setters below.
				if (m_DROTuneSelection != value || m_sync)
				{
					m_DROTuneSelection = value;
					switch (m_DROTuneSelection)
					{
						case DROTuneSource.InternalPLL:
							// forward 2nd LO DRO tuning to internal PLL settings
							REFDB_2400MPLLSteeringDisableLatch.Set(0);
							REFDB_2400MPLLDACEnableLatch.Set(0);
							break;

						case DROTuneSource.StaticTune:
							// disable 2nd LO internal PLL and LO tune to static level
							REFDB_2400MPLLSteeringDisableLatch.Set(1);
							REFDB_2400MPLLDACEnableLatch.Set(1);
							break;
					}
				}
			}
		}

		/// <summary>
		/// NLTL300MHz ALC Reference Voltage
		/// </summary>
		public virtual int NLTL300MALCRefVoltValue 
		{
			get { return m_NLTL300MALCRefVoltValue; }
			set 
			{
				if (m_NLTL300MALCRefVoltValue != value || m_sync)
				{
					m_NLTL300MALCRefVoltValue = value;
					REFDB_300MNltlAlcLevelDac.Set(value);
				}
			}
		}

		/// <summary>
		/// NLTL2400MHz Bias Voltage 1
		/// </summary>
		public virtual int NLTL2400MBiasVolt1Value 
		{
			get { return m_NLTL2400MBiasVolt1Value; }
			set 
			{
				if (m_NLTL2400MBiasVolt1Value != value || m_sync)
				{
					m_NLTL2400MBiasVolt1Value = value;
					REFDB_2400MNltlLevelDac1.Set(value);
				}
			}
		}

		/// <summary>
		/// NLTL2400MHz Bias Voltage 2
		/// </summary>
		public virtual int NLTL2400MBiasVolt2Value 
		{
			get { return m_NLTL2400MBiasVolt2Value; }
			set 
			{
				if (m_NLTL2400MBiasVolt2Value != value || m_sync)
				{
					m_NLTL2400MBiasVolt2Value = value;
					REFDB_2400MNltlLevelDac2.Set(value);
				}
			}
		}

		/// <summary>
		/// VCO 2400MHz ALC Reference Voltage
		/// </summary>
		public virtual int Vco2400MAlcRefVoltValue 
		{
			get { return m_Vco2400MAlcRefVoltValue; }
			set 
			{
				if (m_Vco2400MAlcRefVoltValue != value || m_sync)
				{
					m_Vco2400MAlcRefVoltValue = value;
					REFDB_2400MVcoLevelDac.Set(value);
				}
			}
		}

		/// <summary>
		/// 0 -> enable amplifier-doubler path for LO frequencies from 50 to 2400MHz
		/// 1 -> enable fundamental path for LO frequencies from 50 to 2400MHz
		/// </summary>
		public bool DCTo2400MHzLoOutputAmp 
		{
			get { return m_DCTo2400MHzLoOutputAmp; }
			set 
			{
				// Unlike the DAC setters, this always writes the latch, even when the value is
				// unchanged.
				m_DCTo2400MHzLoOutputAmp = value;
				REFDB_2400MLoAmpOnLatch.Set(value ? 1 : 0);
			}
		}

		/// <summary>
		/// 0 -> enable low frequency oscillator-LO path for frequencies from 50 to 2400MHz
		/// 1 -> enable oscillator-LO/output amp/2400MHz phase detector path for LO frequencies from 50 to 2400MHz
		/// </summary>
		public bool RF2400MHzLoOutputPath 
		{
			get { return m_RF2400MHzLoOutputPath; }
			set 
			{
				// Always written to hardware, with no change check.
				m_RF2400MHzLoOutputPath = value;
				REFDB_2400MLoSwOnLatch.Set(value ? 1 : 0);
			}
		}

		/// <summary>
		/// Phase Detector Sensitivity
		/// </summary>
		public virtual double PhaseDetSensitivity 
		{
			get { return m_PhaseDetSensitivity; }
			set
			{
				// No hardware is written here. The value is only read later by
				// Calculate4800MHZPllGainSetting.
				if (m_PhaseDetSensitivity != value || m_sync)
				{
					m_PhaseDetSensitivity = value;
				}
			}
		}

		#region Diags ADC Readings

		/// <summary>
		/// NLTL300MHz ALC Drive Voltages used when  calibrating the 2nd LO
		/// </summary>
		[AnalogDebugTestpoint("2ndLo300NltlALCDriveVolts")
		]
		public virtual double NLTL300ALCDriveVoltage 
		{
			get 
			{
				// The fixed 3.15 scaling is used for the ALC drive channels. The RF detector
				// channels use DiagMuxMultDetVoltageScaling instead.
				return (ReadDiagADC(DiagMuxNLTL300ALCLatchValue, 
									3.15));
			}

		}

		/// <summary>
		/// NLTL300MHz RF Detector Voltage used when  calibrating the 2nd LO
		/// </summary>
		[AnalogDebugTestpoint("2ndLo300NltlRFDetectorVolts")
		]
		public virtual double NLTL300RFDetectorVoltage 
		{
			get 
			{
				return (ReadDiagADC(DiagMuxNLTL300RFLatchValue,
									DiagMuxMultDetVoltageScaling));
			}

		}

		/// <summary>
		/// 2400MHz Ref ALC Drive Voltage used when  calibrating the 2nd LO
		/// </summary>
		[AnalogDebugTestpoint("2ndLo2400RefALCDriveVolts")
		]
		public virtual double Ref2400ALCDriveVoltage 
		{
			get 
			{
				return (ReadDiagADC(DiagMuxRef2400ALCLatchValue,
									3.15));
			}

		}

		/// <summary>
		/// 2400MHz Ref ALC RF Detector Volatge used when  calibrating the 2nd LO
		/// </summary>
		[AnalogDebugTestpoint("2ndLo2400RefDetectorVoltage")
		]
		public virtual double Ref2400RFDetectorVoltage 
		{
			get 
			{
				return (ReadDiagADC(DiagMuxRef2400RFLatchValue,
									DiagMuxMultDetVoltageScaling));
			}

		}

		/// <summary>
		/// 2400MHz Vco ALC Drive Voltage used when  calibrating the 2nd LO
		/// </summary>
		[AnalogDebugTestpoint("2ndLo2400ALCDriveVoltage")
		]
		public virtual double Lo2400ALCDriveVoltage 
		{
			get 
			{
				return (ReadDiagADC(DiagMuxLo2400ALCLatchValue,
									3.15));
			}

		}

		/// <summary>
		/// 2400MHz Vco ALC RF detector Volatge used when  calibrating the 2nd LO
		/// </summary>
		[AnalogDebugTestpoint("2ndLo2400RFDetectorVoltage")
		]
		public virtual double Lo2400RFDetectorVoltage 
		{
			get 
			{
				return (ReadDiagADC(DiagMuxLo2400RFLatchValue,
									DiagMuxMultDetVoltageScaling));
			}

		}

		/// <summary>
		/// 4800MHz DRO ALC RF Detector Volatge
		/// </summary>
		[AnalogDebugTestpoint("2ndLo4800RFDetectorVoltage")
		]
		public virtual double Lo4800RFDetectorVoltage
		{
			get 
			{
				return (ReadDiagADC(DiagMuxLo4800ALCLatchValue,
									3.15));
			}

		}

		/// <summary>
		/// 4800MHz DRO ALC Drive Voltage
		/// </summary>
		[AnalogDebugTestpoint("2ndLo4800ALCDriveVoltage")
		]
		public virtual double Lo4800ALCDriveVoltage 
		{
			get 
			{
				return (ReadDiagADC(DiagMuxLo4800RFLatchValue, 
									DiagMuxMultDetVoltageScaling));
			}

		}
		
		/// <summary>
		/// DRO 4800MHz Tune Voltage
		/// </summary>
		[AnalogDebugTestpoint("2ndLoDRO4800TuneVoltage")
		]
		public override double DRO4800TuneVoltage 
		{
			get 
			{
				// Channel 2 is read directly, with no mux select, unlike the readings that go
				// through ReadDiagADC.
				UInt32 tuneCount = 0;
				DiagADCChan2Latch.Get(ref tuneCount);
				return (tuneCount*DiagADCCountToVoltScaling*
						Diag2400MHzADCTuningVoltScaling);//6 becuase of voltage divider 
			}

		}

		#endregion Diags ADC Readings
		
		/// <summary>
		/// Control code CPLD version number reported by the firmware (arbitrary scaling)
		/// </summary>
		public virtual UInt16 DaughterBoardControlCodeVersion 
		{
			get 
			{
				UInt16 controlCodeVersion = 0;
				// When the latch is not bound, 0 is returned rather than reading the hardware.
				if( REFDB_CpldCodeRev.Bound)
				{
					REFDB_CpldCodeRev.Get(ref controlCodeVersion);
				}
				return (controlCodeVersion);
			}
		}

		#endregion
	
		#region Public Methods

		/// <summary>
		/// Binds every latch this class owns after the base has bound its own. Listeners are
		/// attached last, so handlers that write latches find them already bound.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind (hwMgr);
			REFDB_InterruptsStatusLatch.Bind(hwMgr);
			REFDB_SRQ_StatusLatch.Bind(hwMgr);
			REFDB_InterruptsEnableLatch.Bind(hwMgr);
			REFDB_SRQ_EnableLatch.Bind(hwMgr);
			REFDB_InterruptsClearLatch.Bind(hwMgr);
			REFDB_RealTimeStatusLatch.Bind(hwMgr);

			REFDB_2400MPLLSteeringDisableLatch.Bind(hwMgr);
			REFDB_2400MPLLDACEnableLatch.Bind(hwMgr);

			REFDB_300MNltlAlcLevelDac.Bind(hwMgr);
			REFDB_2400MNltlLevelDac1.Bind(hwMgr);
			REFDB_2400MNltlLevelDac2.Bind(hwMgr);
			REFDB_2400MVcoLevelDac.Bind(hwMgr);
			REFDB_2400MLoAmpOnLatch.Bind(hwMgr);
			REFDB_2400MLoSwOnLatch.Bind(hwMgr);

			REFDB_CpldCodeRev.Bind(hwMgr);
			REFDB_RefJTAGioPort.Bind(hwMgr);
			REFDB_FaultDetLatch.Bind(hwMgr);

			REFDB_PotsAdjustLatch.Bind(hwMgr);
			REFDB_LoPhaseDetSenseLatch.Bind(hwMgr);

			AttachCalFileListeners();

		}

		public override void Init()
		{
			// The base is initialised first. The pot values are then read one byte at a time from
			// the pots EEPROM and pushed to the DACs through the setters.
			base.Init ();
			NLTL300MALCRefVoltValue  = ReadDigitalPotEEPROM(NLTL300MHZALCPOTVALUE);
			NLTL2400MBiasVolt1Value  = ReadDigitalPotEEPROM(NLTL2400MHZALCPOTVALUE1);
			NLTL2400MBiasVolt2Value  = ReadDigitalPotEEPROM(NLTL2400MHZALCPOTVALUE2);
			Vco2400MAlcRefVoltValue  = ReadDigitalPotEEPROM(LO2400MHZALCPOTVALUE);
			DROALCPotValue				 = ReadDigitalPotEEPROM(LO4800MHZALCPOTVALUE);
			MultALCPotValue			 = ReadDigitalPotEEPROM(REF2400MHZALCPOTVALUE);
			
			DCTo2400MHzLoOutputAmp   = false;
			RF2400MHzLoOutputPath	 = false;
			// The level range is 1 to 8, matching the result of Calculate4800MHZPllGainSetting.
			PLLGainDriveLevel		 = 7;//Max power setting according to spec. 
		}

		/// <summary>
		/// Attach to calibration file objects
		/// </summary>
		protected virtual void AttachCalFileListeners()
		{
			// Any cal file that cannot be found is skipped, so its handler is never attached and
			// its data keeps the constructor defaults.
			BasicCalFile f = AlignDataFactory.Instance.GetCalFile("REFDBSecondLOPhaseDetSensitivity") as BasicCalFile;
			if (f != null) f.ItemChanged += new BasicCalFile.ItemChangedEventHandler(REFDBSecondLOPhaseDetSensitivityRowChanged);
			
			f = AlignDataFactory.Instance.GetCalFile("REFDBSecondLOPllGainRange") as BasicCalFile;
			if (f != null) f.ItemChanged += new BasicCalFile.ItemChangedEventHandler(REFDBSecondLOPllGainRangeRowChanged);

			f = AlignDataFactory.Instance.GetCalFile("SecondLOLoopBandwidth") as BasicCalFile;
			if (f != null) f.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SecondLOLoopBandwidthRowChanged);

			f = AlignDataFactory.Instance.GetCalFile("SecondLOTuningCurve") as BasicCalFile;
			if (f != null) f.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SecondLOTuningCurveRowChanged);
		}

		/// <summary>
		/// Works out the PLL gain in dB and picks the nearest calibrated step. Example: sensitivity
		/// 0.5 and slope 10000 give 100000/5000 = 20, then 20/5.53392 ≈ 3.614, and 20·log10(3.614)
		/// ≈ 11.16 dB. That dB value is then matched against m_rangeValues.
		/// </summary>
		protected override void Calculate4800MHZPllGainSetting()
		{
			double gain;
			//This formula converts voltages to Ratios 
			gain = (100000.0/
					(PhaseDetSensitivity*DetermineSlopeAtTuneVoltage()));
			
			// A fixed divisor is applied to the ratio before it is converted to dB.
			gain = gain/5.53392;
			
			//This formule converts Ratios to decibels.
			gain = 20.0*Math.Log10(gain);
			// If PhaseDetSensitivity is still 0, the gain works out to infinity. Every difference
			// is then infinite, so index 0 is kept.
			RatioIndex val = this.FindBestRatio(gain);
			//Adding 1 because the indexes are 0-7.
			PLLGainDriveLevel = (val.Index + 1);
		}
		/// <summary>
		/// Returns the derivative of the tuning-curve polynomial at DROTuneVoltage: the sum over i
		/// of c[i]·i·V^(i-1). c[0] is left out because it is the constant term. Example: c1 = 2, c2
		/// = 0.5 and V = 4 give 2 + 0.5·2·4 = 6.
		/// </summary>
		private double DetermineSlopeAtTuneVoltage()
		{
			double theSlope = 0.0;
			double theVoltage = this.DROTuneVoltage;
			int theCount = 1;
			for(int i = 1 ; i < m_TuningCurveCoefficients.Length; i++)
			
			{
				theSlope += (m_TuningCurveCoefficients[i]*theCount*
							Math.Pow(theVoltage, (theCount - 1.0)));
				theCount++;
			}
			// A zero slope or a zero tune voltage gives 100000. With that fallback, the ratio step
			// reduces to 1/PhaseDetSensitivity.
			if( (theSlope == 0) || (theVoltage == 0))
			{
				// tuning curve cal file not loaded; fall back to a default slope
				return 100000.0;
			}
			return theSlope;
		}
		protected void REFDBSecondLOPhaseDetSensitivityRowChanged(object sender, CalFileChangedEventArgs e)
		{
			double readVal = e.Value;
			// Row 0 is ignored. Only rows above 0 set the sensitivity.
			if(e.Index > 0)
			{
				PhaseDetSensitivity = readVal;
			}
		}
		protected void REFDBSecondLOPllGainRangeRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double gainValue = e.Value;

			if( (m_rangeValues != null) && (index >= 0) && (index < m_rangeValues.Length))
			{
				m_rangeValues[index] = gainValue;
			}
			// no else, ignore changes extending outside the limits of the array
			// since it has been dimensioned to match the number of gain steps
						

		}
		protected virtual void SecondLOTuningCurveRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double Value = e.Value;
			// Row 0 is ignored. Row n goes into slot n-1, so a row above 8 would fall outside the
			// 8-element array.
			if (index > 0)
			{
				m_TuningCurveCoefficients[index-1] = Value;
			}
		}
		protected void SecondLOLoopBandwidthRowChanged(object sender, CalFileChangedEventArgs e)
		{
			double readVal = e.Value;
			// Setting the tune voltage immediately recomputes the gain step. The coefficients,
			// sensitivity and ranges must already be loaded for the result to be meaningful.
			if(e.Index > 0)
			{
				DROTuneVoltage = readVal;
				Calculate4800MHZPllGainSetting();
			}
		}

		/// <summary>
		/// Nearest match by absolute difference. Because the comparison is strict, ties keep the
		/// lower index. An empty array returns a default RatioIndex.
		/// </summary>
		protected RatioIndex FindBestRatio(double gainValue)
		{
			RatioIndex ratioIndex = new RatioIndex();
			for (int i = 0; i < m_rangeValues.Length; i++)
			{
				if(i == 0)
				{
					ratioIndex.Index = i;
					ratioIndex.Ratio = (Math.Abs(gainValue - m_rangeValues[i]));
				}
				else
				{
					double NewRatio = (Math.Abs(gainValue - m_rangeValues[i]));
					if( ratioIndex.Ratio > NewRatio)
					{
						ratioIndex.Ratio = NewRatio;
						ratioIndex.Index = i;
					}
				}

			}
			return ratioIndex;
		}

		protected virtual double ReadDiagADC(int diagMuxSelection, double scalingValue)
		{
			UInt32 diagADCCount = 0;
			// The mux must be selected before channel 0 is read. Swapping these two lines would
			// read whichever source was selected before.
			DiagMuxLatch.Set(diagMuxSelection);
			DiagADCChan0Latch.Get(ref diagADCCount);
			return (diagADCCount*DiagADCCountToVoltScaling*scalingValue);					
		}

		/// <summary>
		/// Reads a single pot byte straight from the EEPROM at its record offset, with no checksum
		/// check. An unknown selection returns 0.
		/// </summary>
		private int ReadDigitalPotEEPROM(int digPotSelection)
		{
			byte[] potVal = {0};
			switch(digPotSelection)
			{
				case NLTL300MHZALCPOTVALUE:
					REFDB_PotsAdjustLatch.Get(1, potVal, NLTL300MHZALCINDEX);
					break;
				case REF2400MHZALCPOTVALUE:
					REFDB_PotsAdjustLatch.Get(1, potVal, REF2400MHZALCINDEX);
					break;
				case NLTL2400MHZALCPOTVALUE1:
					REFDB_PotsAdjustLatch.Get(1, potVal, NLTL2400MHZALC1INDEX);
					break;
				case NLTL2400MHZALCPOTVALUE2:
					REFDB_PotsAdjustLatch.Get(1, potVal, NLTL2400MHZALC2INDEX);
					break;
				case LO4800MHZALCPOTVALUE:
					REFDB_PotsAdjustLatch.Get(1, potVal, LO4800MHZALCINDEX);
					break;
				case LO2400MHZALCPOTVALUE:
					REFDB_PotsAdjustLatch.Get(1, potVal, LO2400MHZALCINDEX);
					break;
			}
			return (int)potVal[0];
		}


		public override void WriteCalFile(int fileN, BasicCalFile file)
		{
			switch(fileN)
			{
				case(int)EepromCalDataEnum.PotsAdjustFileNum:
					WritePotsAdjust(file);
					break;
				case(int)EepromCalDataEnum.FaultDetectiveFileNum:
					WriteFaultDetectiveData(file, REFDB_FaultDetLatch);
					break;
				case (int)EepromCalDataEnum.LoPhaseDetSenseFileNum:
					WriteLoPhaseDetSenseAdjust(file);
					break;
				default:
					PhysicsTrace.Trace(TraceEventType.Information, String.Format("GenovaFrequencyReference::WriteCalFile: File number {0} not supported",fileN));
					break;
			}

		}

		public override void ReadCalFile(int fileN, BasicCalFile file)
		{
			switch(fileN)
			{
				case(int)EepromCalDataEnum.PotsAdjustFileNum:
					ReadPotsAdjust(file);
					break;
				case(int)EepromCalDataEnum.FaultDetectiveFileNum:
					ReadFaultDetectiveData(file, REFDB_FaultDetLatch);
					break;
				case (int)EepromCalDataEnum.LoPhaseDetSenseFileNum:
					ReadLoPhaseDetSenseAdjust(file);
					break;
				default:
					PhysicsTrace.Trace(TraceEventType.Information, String.Format("GenovaFrequencyReference::ReadCalFile: File number {0} not supported",fileN));
					break;
			}
		}

		private void WritePotsAdjust(BasicCalFile file)
		{
			//Now we'll check length (index count)
			if ((file.Indices == null) || (file.Indices.Count != 7))
				throw new Exception(String.Format("GenovaFrequencyReference::WritePotsAdjust: {0}; DataTable count error", file.FileName));

			PotsData data = new PotsData(REFDB_PotsAdjustLatch);

			//Now we'll iterate over the indices, adding data per the file order
			foreach (int x in file.Indices)
			{
				// Pot values are truncated to a byte, so fractions are dropped and values above
				// 255 wrap.
				double v = file[x];

				switch (x)
				{   
					case 0: data.DateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(v, EepromConverter.EepromDataType.UInt64); break;
					case (int)EepromCalDataEnum.NLTL300MHzALCPotIndex: data.Nltl300MHzAlcPot = (byte)v; break;
					case (int)EepromCalDataEnum.REF2400MHzALCPotIndex: data.Ref2400MHzAlcPot = (byte)v; break;
					case (int)EepromCalDataEnum.NLTL2400MHzALCPot1Index: data.Nltl2400MHzAlc1Pot = (byte)v; break;
					case (int)EepromCalDataEnum.NLTL2400MHzALCPot2Index: data.Nltl2400MHzAlc2Pot = (byte)v; break;
					case (int)EepromCalDataEnum.LO4800MHzALCPotIndex: data.Lo4800MHzAlcPot = (byte)v; break;
					case (int)EepromCalDataEnum.LO2400MHzALCPotIndex: data.Lo2400MHzAlcPot = (byte)v; break;
					default: 
						throw new Exception(String.Format("GenovaFrequencyReference::WritePotsAdjust: {0}; DataTable overflow", file.FileName));
				}
			}
			// Compute the checksum, based on the actual flash latch value as the default
			data.CheckSum = (IPAddress.HostToNetworkOrder(data.ComputeCheckSum()));
			data.Write();
		}

		private void ReadPotsAdjust(BasicCalFile file)
		{
			//Now we'll check length (index count)
			if ((file.Indices == null) || (file.Indices.Count != 7))
				throw new Exception(String.Format("GenovaFrequencyReference::ReadPotsAdjust: {0}; DataTable count error", file.FileName));

			PotsData data = new PotsData(REFDB_PotsAdjustLatch);
			data.Read();
			// Validate the checksum
			if(IPAddress.NetworkToHostOrder(data.CheckSum) != data.ComputeCheckSum())
				throw new Exception(String.Format("GenovaFrequencyReference::ReadPotsAdjust: {0} Checksum failure", REFDB_PotsAdjustLatch.Name));
			
			//Now we'll iterate over the indices, reading data per the file order
			foreach (int x in file.Indices)
			{
				switch (x)
				{
					case 0: file[x] = EepromConverter.ConvertEepromDataToCalData(data.DateTime); break;
					case (int)EepromCalDataEnum.NLTL300MHzALCPotIndex: file[x] = (double)data.Nltl300MHzAlcPot; break;
					case (int)EepromCalDataEnum.REF2400MHzALCPotIndex: file[x] = (double)data.Ref2400MHzAlcPot; break;
					case (int)EepromCalDataEnum.NLTL2400MHzALCPot1Index: file[x] = (double)data.Nltl2400MHzAlc1Pot; break;
					case (int)EepromCalDataEnum.NLTL2400MHzALCPot2Index: file[x] = (double)data.Nltl2400MHzAlc2Pot; break;
					case (int)EepromCalDataEnum.LO4800MHzALCPotIndex: file[x] = (double)data.Lo4800MHzAlcPot; break;
					case (int)EepromCalDataEnum.LO2400MHzALCPotIndex: file[x] = (double)data.Lo2400MHzAlcPot; break;
					default: 
						throw new Exception(String.Format("GenovaFrequencyReference::ReadPotsAdjust: {0}; DataTable overflow", file.FileName));
				}
			}

		}

		/// <summary>
		/// Write LO phase detector sensitivity value for linearity correction
		/// </summary>
		/// <param name="file">Cal File class</param>
		protected void WriteLoPhaseDetSenseAdjust( BasicCalFile file )
		{
			// Validate count
			if( (file.Indices == null) || (file.Indices.Count != 2) )
				throw new Exception( String.Format( "GenovaFrequencyReference::WriteLoPhaseDetSenseAdjust: {0}; DataTable count error", file.FileName ) );

			LoPhaseDetSenseData eepromData = new LoPhaseDetSenseData( REFDB_LoPhaseDetSenseLatch );

			// iterate over indices; add data
			foreach( int index in file.Indices )
			{
				double val = file[index];

				if( index == 0 )
				{
					eepromData.DateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData( val, EepromConverter.EepromDataType.UInt64 );
				} else if( index == (int)EepromCalDataEnum.LoPhaseDetSenseIndex )
				{
					LogicalMeasHW.Int16ToUInt16 u = new LogicalMeasHW.Int16ToUInt16();
					// The sensitivity is stored as a fixed-point value in units of 0.0001, rounded
					// half up. Example: 0.8765 becomes 8765.5, which is stored as 8765. Only
					// values from 0 to about 6.5535 fit.
					u.UInt16Field = (UInt16)( ( val * 10000.0 ) + 0.5 );
					// The value is swapped to network byte order through the Int16 view of the
					// union. ReadLoPhaseDetSenseAdjust reverses the swap.
					u.Int16Field = IPAddress.HostToNetworkOrder( u.Int16Field );
					eepromData.LoPhaseDetSense = u.UInt16Field;
				} else 
				{
					throw new Exception( String.Format( "GenovaFrequencyReference::WriteLoPhaseDetSenseAdjust: {0}; DataTable overflow", file.FileName ) );
				}
			}

			// Compute the checksum, based on the actual flash latch value as the default

			eepromData.CheckSum = ( IPAddress.HostToNetworkOrder( eepromData.ComputeCheckSum() ) );
			eepromData.Write();
		}

		/// <summary>
		/// Read LO phase detector sensitivity value for linearity correction
		/// </summary>
		/// <param name="file">Cal File class</param>
		protected void ReadLoPhaseDetSenseAdjust( BasicCalFile file )
		{
			//Now we'll check length (index count)
			if( ( file.Indices == null ) || ( file.Indices.Count != 2 ) )
				throw new Exception( String.Format( "GenovaFrequencyReference::ReadLoPhaseDetSenseAdjust: {0}; DataTable count error", file.FileName ) );

			LoPhaseDetSenseData eepromData = new LoPhaseDetSenseData( REFDB_LoPhaseDetSenseLatch );

			eepromData.Read();

			// Validate the checksum
			if( IPAddress.NetworkToHostOrder( eepromData.CheckSum ) != eepromData.ComputeCheckSum() )
				throw new Exception(String.Format("GenovaFrequencyReference::ReadLoPhaseDetSenseAdjust: {0} Checksum failure", REFDB_LoPhaseDetSenseLatch.Name ) );

			foreach( int index in file.Indices )
			{
				if( index == 0 )
				{
					file[index] = EepromConverter.ConvertEepromDataToCalData( eepromData.DateTime );
				} else if( index == (int)EepromCalDataEnum.LoPhaseDetSenseIndex )
				{
					LogicalMeasHW.Int16ToUInt16 u = new LogicalMeasHW.Int16ToUInt16();
					u.UInt16Field = eepromData.LoPhaseDetSense;
					u.Int16Field = IPAddress.NetworkToHostOrder( u.Int16Field );
					// Undoes the ×10000 scaling. Example: 8765 gives 0.8765.
					file[index] = u.UInt16Field / 10000.0;
				} else
				{
					throw new Exception( String.Format( "GenovaFrequencyReference::ReadLoPhaseDetSenseAdjust: {0}; DataTable overflow", file.FileName ) );
				}
			}
		}

		#endregion

		#region	Internal Data Members

		protected double[] m_TuningCurveCoefficients;
		/// <summary>
		/// Each cached value starts at 0, so a first set to 0 writes no hardware unless m_sync is
		/// set.
		/// </summary>
		private int m_NLTL300MALCRefVoltValue;		// Keep all of these set in dirver by overriding since they are normally set at boot time
		private int m_NLTL2400MBiasVolt1Value;
		private int m_NLTL2400MBiasVolt2Value;
		private int m_Vco2400MAlcRefVoltValue;
		private bool m_DCTo2400MHzLoOutputAmp;
		private bool m_RF2400MHzLoOutputPath;
		private double m_PhaseDetSensitivity;
		private double[] m_rangeValues;
		
		
		#endregion

		#region EEPROM Latch Objects

		// REF PCB board status indicator latch flags
		// These are listed in the PCD as loop bandwidth tune latches.  
		// In the LO2 they are accessed in the SecondLOPerf driver and not in the LeveledPower driver (where it is pertinent)
		// An example of this use is to enable the high loop bandwidth path when sweeping 
		// frequencies (or more likely when sweep time less than some amount) above some 
		// frequency to reduce sweep time. 

		// If REFDCB PCB is included in design, use as written in PCD
		//
		public Latch REFDB_InterruptsStatusLatch      = new Latch((LatchKey.ADR_REFDB_INTERRUPT_PENDING_STATUS),
			0, Latch.LatchType.ByteQueueType);
		public Latch REFDB_SRQ_StatusLatch            = new Latch((LatchKey.ADR_REFDB_SRQ_STATUS),
			0, Latch.LatchType.ByteQueueType);
		public Latch REFDB_InterruptsEnableLatch      = new Latch((LatchKey.ADR_REFDB_INTERRUPT_ENABLE_MASK),
			0, Latch.LatchType.ByteQueueType);
		public Latch REFDB_SRQ_EnableLatch            = new Latch((LatchKey.ADR_REFDB_SRQ_ENABLE_MASK),
			0, Latch.LatchType.ByteQueueType);
		public Latch REFDB_InterruptsClearLatch       = new Latch((LatchKey.ADR_REFDB_INTERRUPT_PENDING_MASK),
			0, Latch.LatchType.ByteQueueType);
		public Latch REFDB_RealTimeStatusLatch        = new Latch((LatchKey.ADR_REFDB_REAL_TIME_STATUS),
			0, Latch.LatchType.ByteQueueType);

		public Latch REFDB_2400MPLLSteeringDisableLatch = new Latch(
			(LatchKey.ADR_REFDB_2400MPLL_DISABLE_LATCH),LatchKey.DISABLE_LATCH_VALUE,Latch.LatchType.ByteQueueType );
		public Latch REFDB_2400MPLLDACEnableLatch		= new Latch(
			(LatchKey.ADR_REFDB_DAC53204_LATCH_CTRL), LatchKey.LO_2400MHZ_PLL_DAC_CONTROL_DISABLE_PLL_STEERING, 
			Latch.LatchType.ByteQueueType    );
		//IMPORTANT:boards do not have 2400MHz Lo Gain in spite of what schematics say. (2400MHz Loleveled power cannot be adjust.)
		//NLTL300MHZ is Vc, used to control the 300 MHz amplitude
		public Latch REFDB_300MNltlAlcLevelDac            = new Latch((LatchKey.ADR_REFDB_DACLTC1665_LATCH_117_112_300_MHZ_NLTL_ALC),0, Latch.LatchType.ByteQueueType);
 		//NLTL2400MHz is Vb, used to to help turn off the NLTL
		public Latch REFDB_2400MNltlLevelDac1             = new Latch((LatchKey.ADR_REFDB_DACLTC1665_LATCH_117_112_2400_MHZ_NLTL_LEVEL), 0, Latch.LatchType.ByteQueueType);
		//NLTL2400MHz is Va, used to to help trun on the NLTL
		public Latch REFDB_2400MNltlLevelDac2             = new Latch((LatchKey.ADR_REFDB_DACLTC1665_LATCH_117_112_2400_MHZ_NLTL_LEVEL), 1, Latch.LatchType.ByteQueueType);
		//VCO level voltage, used to adjust the oscillator power.
		public Latch REFDB_2400MVcoLevelDac                = new Latch((LatchKey.ADR_REFDB_DACLTC1665_LATCH_117_112_2400_MHZ_VCO_CONTROL), 0, Latch.LatchType.ByteQueueType);
		public Latch REFDB_2400MLoAmpOnLatch              = new Latch(LatchKey.ADR_REFDB_2400MLOAMPONLATCH, 0, Latch.LatchType.ByteQueueType);
		public Latch REFDB_2400MLoSwOnLatch               = new Latch(LatchKey.ADR_REFDB_2400MLOPUTONSWLATCH, 0, Latch.LatchType.ByteQueueType);

		/// CPLD version (split up byte into SYNTH6219 revision and CPLD revision)
		public Latch REFDB_CpldCodeRev 	                  = new Latch((LatchKey.ADR_486621937_RAM_STATUS_REG_127_120_CPLD_REV),
			LatchKey.CPLD_REF_CODE_VERSION_REF, Latch.LatchType.ByteQueueType);

		public EepromLatch REFDB_RefJTAGioPort            = new EepromLatch( (LatchKey.ADR_REFDB_2400MVQ), 0, Latch.LatchType.ByteQueueType); 
		public EepromLatch REFDB_FaultDetLatch            = new EepromLatch(LatchKey.ADR_REFDB_EEPROM_PERFORMANCE_FAULT_DETECTIVE, 0, Latch.LatchType.ByteQueueType);
		public EepromLatch REFDB_PotsAdjustLatch          = new EepromLatch(LatchKey.ADR_REFDB_EEPROM_POTS_ADJUST, 0, Latch.LatchType.ByteQueueType);
		public EepromLatch REFDB_LoPhaseDetSenseLatch     = new EepromLatch(LatchKey.ADR_REFDB_EEPROM_LO_PHASE_DET_SENSE, 0, Latch.LatchType.ByteQueueType);
		
		#endregion

		#region Constants
		//EEPROM Constants
		private const int LOPHASEDETSENSEBYTELEN = 12;
		/// <summary>
		/// The sensitivity sits at byte 10 of the 12-byte record.
		/// </summary>
		private const int LOPHASEDETSENSEINDEX = 10;
		private const int SECONDLOPOTSEEPROMBYTELEN = 16;
		/// <summary>
		/// Pot byte offsets within the 16-byte pots record. They must stay equal to the offsets in
		/// PotsData.Synchronize.
		/// </summary>
		private const int NLTL300MHZALCINDEX = 10;
		private const int REF2400MHZALCINDEX = 11;
		private const int NLTL2400MHZALC1INDEX = 12;
		private const int NLTL2400MHZALC2INDEX = 13;
		private const int LO4800MHZALCINDEX = 14;
		private const int LO2400MHZALCINDEX = 15;
		#endregion
	}

	/// <summary>
	/// This class encapsulate the generic 2nd LO calibration code.
	/// </summary>
	/// 

	public class SecondLOPerfP2 : SecondLOPerf
	{

		/// <summary>
		/// The 8.2V supply is read through a divider scaled by 2, and the 26V supply through one
		/// scaled by 6.
		/// </summary>
		public const double Diag8pt2VoltLowNoiseSupplyScaling = 2;
		public const double Diag26VoltLowNoiseSupplyScaling = 6;

		#region Public Properties Diags ADC Reading

		/// <summary>
		/// The `new` keyword hides the base members of the same names. Code that reaches this
		/// object through a SecondLOPerf reference gets the base latches instead.
		/// </summary>
		new public Latch  DiagADCChan4Latch = new Latch(LatchKey.ADR_DIAG_ADC_STATUS_CHANNEL_3, 0, Latch.LatchType.IndirectType); //New for P2
		new public Latch  DiagADCChan5Latch = new Latch(LatchKey.ADR_DIAG_ADC_STATUS_CHANNEL_4, 0, Latch.LatchType.IndirectType); //New for P2
		new public Latch  DiagADCChan6Latch = new Latch(LatchKey.ADR_DIAG_ADC_STATUS_CHANNEL_5, 0, Latch.LatchType.IndirectType); //New for P2

		#endregion Public Properties Diags ADC Reading

		public SecondLOPerfP2() : base()
		{
		}

		#region Diags ADC Readings

		/// <summary>
		/// 4.7V Low Noise Supply Voltage 
		/// </summary>
		[AnalogDebugTestpoint("LowNoise4.7VoltageReading")
		]
		public double LowNoise4Pt7Voltage 
		{
			get 
			{
				UInt32 countReading = 0;
				DiagADCChan4Latch.Get(ref countReading);
				// No extra scaling is applied: the count is converted straight to volts.
				return countReading*DiagADCCountToVoltScaling;
			}
		}

		/// <summary>
		/// 8.2V Low Noise Supply Voltage 
		/// </summary>
		[AnalogDebugTestpoint("LowNoise8.2VoltageReading")
		]
		public double LowNoise8Pt2Voltage 
		{
			get 
			{
				UInt32 countReading = 0;
				DiagADCChan5Latch.Get(ref countReading);
				return countReading*DiagADCCountToVoltScaling*
										Diag8pt2VoltLowNoiseSupplyScaling;
			}
		}

		/// <summary>
		/// 26V Low Noise Supply Voltage
		/// </summary>
		[AnalogDebugTestpoint("LowNoise26VoltageReading")
		]
		public double LowNoise26Voltage 
		{
			
			get 
			{
				UInt32 countReading = 0;
				DiagADCChan7Latch.Get(ref countReading);
				return countReading*DiagADCCountToVoltScaling*
					Diag26VoltLowNoiseSupplyScaling;
			}
		}

		/// <summary>
		/// 2400MHz Phase Detector Peak Output Voltage
		/// </summary>
		[AnalogDebugTestpoint("2400MHzPhaseDetectorPeakVoltageReading")
		]
		public double PhaseDetector2400MHzPeakVoltage 
		{
			
			get 
			{
				UInt32 countReading = 0;
				DiagADCChan6Latch.Get(ref countReading);
				return countReading*DiagADCCountToVoltScaling;
			}
		}



		#endregion Diags ADC Readings

		/// <summary>
		/// Only the three latches declared here are bound in addition to those bound by the base.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind (hwMgr);
			DiagADCChan4Latch.Bind(hwMgr);
			DiagADCChan5Latch.Bind(hwMgr);
			DiagADCChan6Latch.Bind(hwMgr);
		}
	}
}
