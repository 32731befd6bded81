using System;
using Agilent.PhysicsServices;
using Agilent.SAPhysics;
using Agilent.SAPhysics.Interfaces;
using Agilent.SAPhysics.Interfaces17;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

using FLOAT64 = System.Double;

namespace HADS
{
    public class SecondLO : LogicalMeasHW
    {
        #region members

        // public accessors
        public bool FilterMarginFlag;
        public Latch DiagADCChan0Latch;
        public Latch DiagADCChan1Latch;
        public Latch DiagADCChan2Latch;
        public Latch DiagADCChan3Latch;
        public Latch DiagADCChan7Latch;
        public Latch DiagMuxLatch;

        public Latch MainOutputAmp;			// latch that controls turning on 2nd LO amp
        public Latch MainOutputSwitch;	    // latch that controls turning on 2nd LO switch
        public Latch AuxOutAAmp;			// aux amp control
        public Latch AuxOutASwitch;		    // aux switch control

        // 4800 MHz LO Latches
        public Latch DRO4800LevelLatch;

        /// <summary>
        /// The tune source is written to DROTuneSelectLatch as 0 for InternalPLL and 3 for
        /// StaticTune.
        /// </summary>
        public enum DROTuneSource { InternalPLL, StaticTune };

        public Latch DROTuneSelectLatch;

        public Latch PLLGainLevelLatch;    // new PLL Gain Latch controled by digiacl potentiometer, A4516-88621 Assembly

        // 4800 MHz DRO AFC Tune Voltage
        public Latch Latch4800MHZDROALCDac;
        public EepromLatch Latch4800MHZDROALCEeprom;

        // 4800 MHz Multipler AFC Tune Voltage
        public Latch Latch4800MHZREFALCDac;
        public EepromLatch Latch4800MHZREFALCEeprom;

        /// <summary>
        /// This factor converts ADC counts to volts; for example, 1000 counts * 0.00122073 =
        /// 1.22073 V before the per-signal scaling.
        /// </summary>
        public const double DiagADCCountToVoltScaling = 0.00122073;	// each ADC count = 1.22073 mV
        public const double DiagMuxMultDetVoltageScaling = 0.1078; 	// Mult Det on Santiago
        /// <summary>
        /// The *LatchValue constants are selector codes for DiagMuxLatch. Each *Scaling constant
        /// multiplies the converted voltage for that selector.
        /// </summary>
        public const int DiagMuxMultDetLatchValue = 10;
        public const double DiagMuxMultALCVoltageScaling = 3.15; 			// ALC on Santiago
        public const int DiagMuxMultALCLatchValue = 11;
        public const double DiagMuxDRODetVoltageScaling = 0.1508; 	// DRO Det on Santiago
        public const int DiagMuxDRODetLatchValue = 13;
        public const double DiagMuxDROALCVoltageScaling = 3.15; 			// ALC on Santiago
        public const int DiagMuxDROALCLatchValue = 14;
        public const int DiagMuxMult600LatchValue = 7;						// No CAL requirements
        public const int DiagMuxMult2400LatchValue = 9;						// No CAL requirements
        public const int DiagMuxMult4800LatchValue = 12;					// No CAL requirements
        public const int DiagMuxDROTuneVoltageLatchValue = 15;				// XBAR NUMBER 15
        public const double DiagMuxDROTuneVoltageScaling = 6;

        /// <summary>
        /// These are selector arguments for ReadDigitalPotEEPROM. Any other value returns 0.
        /// </summary>
        public const int DRO4800MHZALCPOTVALUE = 1;				// act
        public const int REF4800MHZALC = 2;				// actREFALC

        #endregion

        #region instance data
        // Keep track of true nominal ALC Pot value (i.e. not in Sync or Mechanical standby states)
        protected DROTuneSource m_DROTuneSelection;			// current 4800 Tune source function is not used on Santiago
        private int m_MultALCPotValue;
        private int m_DROALCPotValue;
        private bool m_SecondLOMainOutput;					// keep track of main 2nd LO state
        private bool m_SecondLOAuxOutA;						// keep track of aux A 2nd LO state
        private int m_DRO4800StaticTuneDriveLevel;			// 4800 peak LSB drive level
        private int m_PLLGainDriveLevel;
        private double m_DROTuneVoltage;



        #endregion

        #region constructors

        public SecondLO()
        {

        }

        #endregion

        #region Measurement Results and Data Access
        [AnalogDebugTestpoint("2ndLoDRO4800TuneVolt")]
        public virtual FLOAT64 DRO4800TuneVoltage
        {
            get
            {
                // Tune voltage is ADC volts times 6; for example, 500 counts gives 500 *
                // 0.00122073 * 6 ≈ 3.66 V.
                return ReadDiagADC(DiagMuxDROTuneVoltageLatchValue, DiagMuxDROTuneVoltageScaling);
            }
        }

        [AnalogDebugTestpoint("2ndLoMult2400DCVoltage")]
        public FLOAT64 Mult2400DCVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxMult2400LatchValue, 1);
            }
        }
        
        [AnalogDebugTestpointAttribute("2ndLoMult4800DCVoltage")]
        public FLOAT64 Mult4800DCVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxMult4800LatchValue, 1);
            }
        }

        [AnalogDebugTestpoint("2ndLoMult600DCVoltage")]
        public FLOAT64 Mult600DCVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxMult600LatchValue, 1);
            }
        }

        [AnalogDebugTestpoint("2ndLoMultDetectorVoltage")]
        public FLOAT64 MultDetectorVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxMultDetLatchValue, DiagMuxMultDetVoltageScaling);
            }
        }

        [AnalogDebugTestpoint("2ndLoMultALCDriveVoltage")]
        public FLOAT64 MultALCDriveVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxMultALCLatchValue, DiagMuxMultALCVoltageScaling);
            }
        }

        [AnalogDebugTestpoint("2ndLoDRODetectorVoltage")]
        public FLOAT64 DRODetectorVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxDRODetLatchValue, DiagMuxDRODetVoltageScaling);
            }
        }

        [AnalogDebugTestpoint("2ndLoDROALCDriveVoltage")]
        public FLOAT64 DROALCDriveVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxDROALCLatchValue, DiagMuxDROALCVoltageScaling);
            }
        }

        /// <summary>
        /// sets and returns the 4800 MHz static tuning DAC voltage.
        /// sets or returns a DAC value between 0 and 4095.
        /// Firmware maps this value to a 0v to 4v range "dacVoltage_4800MHZ_static_tune".
        /// Static tuning values are DAC counts.  Firmware converts DAC counts to a voltage to tune the oscillator.
        /// Acts upon the desired value for static 4800MHz tuning DAC count.
        /// </summary>
        public int DRO4800StaticTuneDriveLevel
        {
            get { return m_DRO4800StaticTuneDriveLevel; }
            set
            {
                // Each setter writes only on a change, unless m_sync is set. Init sets m_sync to
                // force every latch to be written once, even when the value equals the cached one.
                if (m_DRO4800StaticTuneDriveLevel != value || m_sync)
                {
                    m_DRO4800StaticTuneDriveLevel = value;
                    // No range check is made here. The range is stated as 0–4095 DAC counts.
                    DRO4800LevelLatch.Set(value);
                }
            }
        }

        #endregion

        #region properties
        public int MultALCPotValue
        {
            get { return m_MultALCPotValue; }
            set
            {
                if (m_MultALCPotValue != value || m_sync)
                {
                    m_MultALCPotValue = value;
                    // The multiplier ALC value goes to the REF ALC DAC latch, not to the EEPROM
                    // latch, so the stored guardband is left unchanged.
                    Latch4800MHZREFALCDac.Set(value);
                }
            }
        }

        public virtual DROTuneSource DROTuneSelection
        {
            get { return m_DROTuneSelection; }
            set
            {
                if (m_DROTuneSelection != value || m_sync)
                {
                    m_DROTuneSelection = value;

                    switch (m_DROTuneSelection)
                    {
                        case DROTuneSource.InternalPLL:
                            DROTuneSelectLatch.Set(0);
                            break;
                        case DROTuneSource.StaticTune:
                            DROTuneSelectLatch.Set(3);
                            break;
                    }
                }
            }
        }

        public int DROALCPotValue
        {
            get { return m_DROALCPotValue; }
            set
            {
                if (m_DROALCPotValue != value || m_sync)
                {
                    m_DROALCPotValue = value;
                    Latch4800MHZDROALCDac.Set(value);
                }
            }
        }

        /// <summary>
        /// set & get method used to set & return the current status of the main output of the 2ndLO
        /// </summary>
        public virtual bool SecondLOMainOutput
        {
            get { return m_SecondLOMainOutput; }
            set
            {
                if (m_SecondLOMainOutput != value || m_sync)
                {
                    m_SecondLOMainOutput = value;
                    // The amplifier and the switch always move together, and both are driven by
                    // one bool.
                    MainOutputAmp.Set(value ? 1 : 0);
                    MainOutputSwitch.Set(value ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// set & get method used to set & return the current status of the Aux Out A output of the 2ndLO
        /// </summary>
        public virtual bool SecondLOAuxOutA
        {
            get { return m_SecondLOAuxOutA; }
            set
            {
                if (m_SecondLOAuxOutA != value || m_sync)
                {
                    m_SecondLOAuxOutA = value;
                    AuxOutAAmp.Set(value ? 1 : 0);
                    AuxOutASwitch.Set(value ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// Returns/sets the PLL Gain Level which controls the level of the output of the PLL LO chain. 
        /// The value is written to the PLL gain latch.
        /// </summary>
        public virtual int PLLGainDriveLevel
        {
            get { return m_PLLGainDriveLevel; }
            set
            {
                if (m_PLLGainDriveLevel != value || m_sync)
                {
                    m_PLLGainDriveLevel = value;
                    PLLGainLevelLatch.Set(value);
                }
            }
        }

        /// <summary>
        /// property which returns & sets the stored Tune voltage.
        /// Typically not used after initial adjustments.
        /// </summary>
        public double DROTuneVoltage
        {
            get { return m_DROTuneVoltage; }
            set
            {
                if (m_DROTuneVoltage != value || m_sync)
                {
                    // The value is only stored and no hardware is written, so m_sync has no effect
                    // beyond reassigning the field.
                    m_DROTuneVoltage = value;
                }
            }
        }

        /// <summary>
        /// gets the DROTuning eeprom file
        /// </summary>
        public virtual BasicCalFile TuningCurveEepromCalFile
        {
            get 
            {
                return null;
            }
        }

        public virtual bool TuningCurveCoefficientsValid
        {
            get 
            {
                return false; 
            }
        }        

        #endregion

        #region public methods

        public override void Bind(HardwareManager hwMgr)
        {
            // Digital Control
            DiagADCChan0Latch.Bind(hwMgr);
            DiagADCChan1Latch.Bind(hwMgr);
            DiagADCChan2Latch.Bind(hwMgr);
            DiagADCChan3Latch.Bind(hwMgr);
            DiagADCChan7Latch.Bind(hwMgr);
            DiagMuxLatch.Bind(hwMgr);

            MainOutputAmp.Bind(hwMgr);		// bind the 2nd LO amp control latch
            MainOutputSwitch.Bind(hwMgr);	// bind the 2nd LO switch control latch
            AuxOutAAmp.Bind(hwMgr);
            AuxOutASwitch.Bind(hwMgr);

            // Bind firmware defined Latches
            DRO4800LevelLatch.Bind(hwMgr);			      // 2LO 4800 present
            DROTuneSelectLatch.Bind(hwMgr);			      // 2LO 4800 tune source
            PLLGainLevelLatch.Bind(hwMgr);			      // PLL Gain DAC value latch

            // Digital potentiometers
            Latch4800MHZDROALCDac.Bind(hwMgr);
            Latch4800MHZDROALCEeprom.Bind(hwMgr);

            Latch4800MHZREFALCDac.Bind(hwMgr);
            Latch4800MHZREFALCEeprom.Bind(hwMgr);
        }

        public override void Init()
        {
            // turn off second LO output power and Aux outs
            m_sync = true;

            // Turn off both outputs to the 2nd LO.  These will be turned on when they
            // are required to tune a set frequency
            SecondLOMainOutput = false;
            SecondLOAuxOutA = false;

            // Set Second LO Tune source to be the internal PLL
            DROTuneSelection = DROTuneSource.InternalPLL;

            // Set defaults for 4800 Tuning PD values and read new static voltage curve
            DRO4800StaticTuneDriveLevel = 2000;

            // read the static tune voltage and store it in the calfile
            double dTuneVoltage = DRO4800TuneVoltage;
            // The reading goes to index 1 of the SecondLOLoopBandwidth cal file. Nothing is stored
            // when that file does not exist.
            Store4800MHzTuneVoltage(dTuneVoltage);

            // Set PLL gain Digital Pot
            PLLGainDriveLevel = 4;
            // In this class the calculation sets the PLL gain back to 4. Since m_sync is still
            // true, the latch is written a second time.
            Calculate4800MHZPllGainSetting();

            // load and update Guardband values associated with AMB as aging occurs
            MultALCPotValue = ReadDigitalPotEEPROM(REF4800MHZALC);
            DROALCPotValue = ReadDigitalPotEEPROM(DRO4800MHZALCPOTVALUE);

            m_sync = false;
        }

        /// <summary>
        /// overrides the calfile write from the LogicalMeasHW class.
        /// since this calfile is the EEprom file - this doesnt need writing
        /// </summary>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            return;
        }

        /// <summary>
        /// overrides the read cal file function in LogicalMeasHW Hardware Manager
        /// </summary>
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            // Do Nothing - Read Values from Eeprom
        }

        /// <summary>
        /// routine to setup the second LO value
        /// </summary>
        /// <param name="secondLOFreq">frequency for the second LO</param>
        public virtual void SetupSecondLOFreq(double secondLOFreq)
        {
        }

        #endregion

        #region private/protected functions

        /// <summary>
        /// calculate the PLL Gain Level setting
        /// </summary>
        protected virtual void Calculate4800MHZPllGainSetting()
        {
            PLLGainDriveLevel = 4;
            return;
        }

        /// <summary>
        /// private  function updates the secondLOLoopBandwidth Calfile with a new entry 
        /// </summary>
        private void Store4800MHzTuneVoltage(double arg)
        {
            BasicCalFile pCalFile = AlignDataFactory.Instance.GetCalFile("SecondLOLoopBandwidth") as BasicCalFile;
            if (pCalFile != null)
            {
                // save the tune voltage
                pCalFile.SetValue(1, arg, true);
            }
            return;
        }

        /// <summary>
        /// handles a row change of the reference potentiometers cal file
        /// </summary>
        private void ReferencePotentiometersRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double val = e.Value;

            // Range check
            switch (index)
            {
                case REF4800MHZALC:
                    break;
            }
        }

        /// <summary>
        /// function that selects a diagnostic mux selection and returns the A/D counterpart.
        /// </summary>
        private double ReadDiagADC(int diagMuxSelection, double scalingValue)
        {
            UInt32 tempReadValue = 0;

            // The mux must be switched before the ADC is read, so that the count belongs to the
            // selected signal.
            DiagMuxLatch.Set(diagMuxSelection);

            // ADC 7 uses channel 0
            if (diagMuxSelection == DiagMuxMult600LatchValue)
            {
                // ADC 7 uses channel 0
                DiagADCChan0Latch.Get(ref tempReadValue);
            }
            else
            {
                DiagADCChan1Latch.Get(ref tempReadValue);
            }

            // Read in ADC counts and convert
            // DAC ADC counts to voltages.  each ADC count = 1.22073mV
            return (tempReadValue * DiagADCCountToVoltScaling * scalingValue);
        }

        private int ReadDigitalPotEEPROM(int digPotSelection)
        {
            byte[] ALCPotVal = new byte[1];
            // An unknown selector reads no EEPROM and returns 0. The return status of Get is
            // ignored, so a failed read also returns 0.
            switch (digPotSelection)
            {
                case DRO4800MHZALCPOTVALUE:
                    Latch4800MHZDROALCEeprom.Get(1, ALCPotVal, 0);
                    break;
                case REF4800MHZALC:
                    Latch4800MHZREFALCEeprom.Get(1, ALCPotVal, 0);
                    break;
            }

            return ALCPotVal[0];
        }

        #endregion
    }
}
