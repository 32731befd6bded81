using System;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Adds heater and temperature-compensation registers, driven by the CobaltBiasBoardConfig cal
    /// file.
    /// </summary>
    public class CobaltYigFilterAssyRev1: CobaltYigFilterAssy
    {
        #region Public variables

        public Latch YtfBiasBoardSelect;
        public Latch YtfThermistor;
        public Latch YtfHeaterEnable;
        public Latch YtfHeaterPulseWidth;
        public Latch YtfHeaterDitherLevel;
        public Latch YtfHeaterOnPowerRatio;
        public Latch YtfHeaterTargetPower;
        public Latch YtfTempCompSlope;
        public Latch YtfHeaterTempCoefficient;
        
        #endregion

        #region Private variables
        private FecSpecs m_FecSpecification;
        /// <summary>
        /// Stays false until Init completes, so config edits arriving during binding do not program
        /// registers with partial data.
        /// </summary>
        private bool m_heaterConfigInitialized;

        //commmand/reading data
        private int m_biasBoardSelect;
        private int m_heaterEnable;
        private double m_heaterPulseWidthInSeconds;
        private double m_heaterDitherLevel;

        //CalData
        private double m_coilResistance;
        private double m_heaterMaxCoilCurrent; 
        private double m_heaterOnVoltage;
        private double m_heaterOnResistance;
        private double m_heaterCoilTotalTargetPower;
        private double m_heaterTempCoefficient;
        
        //Computed data
        private double m_maxCoilPowerInWatts;
        private double m_heaterOnPowerInWatts;
        private double m_ytfTempCompSlopeInMHzPerDegC;
        #endregion

        #region Constructor

        public CobaltYigFilterAssyRev1()
        {
            m_heaterConfigInitialized = false;
        }

        #endregion

        #region Public Properties
        
        public double MaxCoilPowerInWatts
        {
            get { return m_maxCoilPowerInWatts; }
        }

        public double HeaterOnPowerInWatts
        {
            get { return m_heaterOnPowerInWatts; }
        }

        //property is used to expose heater on resistance
        public double HeaterOnResistance
        {
            get { return m_heaterOnResistance; }
        }

        //property is used to expose target power is watts
        public double TargetPowerInWatts
        {
            get { return m_heaterCoilTotalTargetPower; }
        }

        //CL06: This is getter only, because setting it requires changes to eeprom representation
        public double HeaterTempCoefficient
        {
            get { return m_heaterTempCoefficient; }
        }

        //CL06: this is a read/write property, in MHz / degC
        public double YtfTempCompSlopeInMHzPerDegC
        {
            get { return m_ytfTempCompSlopeInMHzPerDegC; }
            set
            {   //only set system if it is writable and exists (non null)
                if ((YtfTempCompSlope != null) && (YtfTempCompSlope.Bound))
                {
                    //do this calculation
                    short tempCompSlopeInReg = 0x0;
                    // Scaling to the register's fixed-point form, with the sign inverted. Because
                    // it divides by m_heaterMaxCoilCurrent, the result is meaningful only after
                    // Init has loaded that current. A zero current gives infinity, and the short
                    // cast is then unspecified.
                    tempCompSlopeInReg =  (short)(-1.0*value*5.4e10/5.0e10/(m_heaterMaxCoilCurrent * 1000.0)/82.0* Math.Pow(2, 27));
                    YtfTempCompSlope.Set(tempCompSlopeInReg);

                    // The cached value changes only when the latch is present and bound.
                    m_ytfTempCompSlopeInMHzPerDegC = value;
                }
            }
        }

        #endregion

        #region Private properties

        private int BiasBoardSelect
        {
            get { return m_biasBoardSelect; }
            set
            {   //only set system if it is writable and exists (non null)
                if ((YtfBiasBoardSelect != null) && (YtfBiasBoardSelect.Bound))
                {
                    YtfBiasBoardSelect.Set(value);
                    m_biasBoardSelect = value;
                }
            }
        }        

        private int HeaterEnable
        {
            get { return m_heaterEnable; }
            set
            {   //only set system if it is writable and exists (non null)
                if ((YtfHeaterEnable != null) && (YtfHeaterEnable.Bound))
                {
                    YtfHeaterEnable.Set(value);
                    m_heaterEnable = value;
                }
            }
        }

        private double HeaterPulseWidthInSeconds
        {
            get { return m_heaterPulseWidthInSeconds; }
            set
            {   //only set system if it is writable and exists (non null)
                if ((YtfHeaterPulseWidth != null) && (YtfHeaterPulseWidth.Bound))
                {
                    m_heaterPulseWidthInSeconds = value; //CL06: record the value

                    // The register counts 100 ns ticks minus one. For example, 10 µs gives 100 - 1
                    // = 99.
                    UInt32 regValue = (UInt32)(value/100E-9 - 1.0); // calculate the UInt32 value that will be stored //CL06: seems to be minus 1 due to reading back
                    YtfHeaterPulseWidth.Set(regValue);
                }
            }
        }

        private double HeaterDitherLevel //CL06: this latch is write only
        {
            get { return m_heaterDitherLevel; }
            set
            {   //only set system if it is writable and exists (non null)
                if ((YtfHeaterDitherLevel != null) && (YtfHeaterDitherLevel.Bound))
                {
                    //compute the register value
                    m_heaterDitherLevel = (Math.Pow(2, value) - 1)  * 100e-9;
                    YtfHeaterDitherLevel.Set((UInt32) value);
                }
            }
        }
        #endregion

        #region Bindings
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // FecSpecs can be absent, in which case the coil current keeps its default.
            m_FecSpecification = hwMgr.GetHardware("FrontEndControllerSpecs") as FecSpecs;
            YtfBiasBoardSelect.Bind(hwMgr);
            YtfThermistor.Bind(hwMgr);
            YtfHeaterEnable.Bind(hwMgr);
            YtfHeaterPulseWidth.Bind(hwMgr);
            YtfHeaterDitherLevel.Bind(hwMgr);
            YtfHeaterOnPowerRatio.Bind(hwMgr);
            YtfHeaterTargetPower.Bind(hwMgr);
            YtfTempCompSlope.Bind(hwMgr);
            YtfHeaterTempCoefficient.Bind(hwMgr);

            BasicCalFile cobaltBiasBoardConfigCal = AlignDataFactory.Instance.GetCalFile("CobaltBiasBoardConfig") as BasicCalFile;
            if (cobaltBiasBoardConfigCal!= null)
            {
                // Subscribes for later per-item edits; nothing is read from the file here.
                cobaltBiasBoardConfigCal.ItemChanged += CobaltBiasBoardConfigRowChanged;
            }
        }
        #endregion

        #region Public Overrides and Methods

        public override void Init()
        {
            base.Init();

            // Used to enable the YTF bias board - set to 1 at all times
            BiasBoardSelect = 1;
            if (m_FecSpecification != null)
            {
                m_heaterMaxCoilCurrent = m_FecSpecification.MaxPreselectorCurrent;
            }
            CalculateMaxCoilPowerInWatts();
            CalculateHeaterOnPowerInWatts();
            InitializeHeaterPower();

            m_heaterConfigInitialized = true;
        }
        #endregion

        #region Private methods

        // CL02: This is the YTF heater current configuration method.  This method is called
        // whenever the heater calibration data is modified.  This method should be called
        // after the handling of calibration data is complete.
        // updated, CL06: setup YTF heater power related to always on and target registers
        private void InitializeHeaterPower()
        {
            //YTFHeaterOnPowerRegister
            if ((YtfHeaterOnPowerRatio != null) && (YtfHeaterOnPowerRatio.Bound))
            {
                // Fraction of max coil power in 16-bit fixed point (0x10000 = 1.0). For example, 2
                // W of a 4 W max gives 32768. A zero max power yields a non-finite value before
                // the cast.
                UInt32 HeaterOnPowerRatioInReg = (UInt32)(Math.Round(m_heaterOnPowerInWatts / m_maxCoilPowerInWatts * 0x10000));
                YtfHeaterOnPowerRatio.Set(HeaterOnPowerRatioInReg);
            }

            //YTFHeaterTargetPowerRegister
            if ((YtfHeaterTargetPower != null) && (YtfHeaterTargetPower.Bound))
            {
                UInt32 HeaterTargetPowerInReg = (UInt32)(Math.Round(m_heaterCoilTotalTargetPower / m_maxCoilPowerInWatts * 0x10000));
                YtfHeaterTargetPower.Set(HeaterTargetPowerInReg);
            }

            //Heater ZTC register setup
            if ((YtfHeaterTempCoefficient != null) && (YtfHeaterTempCoefficient.Bound))
            {
                // 2^17-scaled fixed point built from the conductance change over 32 units of the
                // heater tempco.
                UInt32 HeaterTempCoefficientInReg = (UInt32)(Math.Pow(2, 17) * m_heaterOnPowerInWatts / Math.Pow(m_heaterMaxCoilCurrent, 2) * (1 /  m_coilResistance - 1 / (m_coilResistance * (1 + m_heaterTempCoefficient*32))));
                YtfHeaterTempCoefficient.Set(HeaterTempCoefficientInReg);
            }

            //Write out the temperature compensation slope register
            YtfTempCompSlopeInMHzPerDegC = YtfTempCompSlopeInMHzPerDegC;
        }

        //this is called when any cal data is changed individually by user
        private void SetupHeaterPower()
        {
            // Ignores edits made before Init, because Init itself runs the full setup afterwards.
            if (m_heaterConfigInitialized)
            {
                CalculateMaxCoilPowerInWatts();
                CalculateHeaterOnPowerInWatts();
                InitializeHeaterPower();
            }
        }

        private void CalculateMaxCoilPowerInWatts()
        {
            m_maxCoilPowerInWatts = m_heaterMaxCoilCurrent * m_heaterMaxCoilCurrent * m_coilResistance;
        }

        /// <summary>
        /// P = V^2/R. A zero resistance gives infinity.
        /// </summary>
        private void CalculateHeaterOnPowerInWatts()
        {
            m_heaterOnPowerInWatts = m_heaterOnVoltage * m_heaterOnVoltage / m_heaterOnResistance;
        }
        
        #endregion

        #region EventHandler

        private void CobaltBiasBoardConfigRowChanged(object sender, CalFileChangedEventArgs e) //CL06: this gets called for each element individually modified
        {
            int index = e.Index; //this is the calibration data index in cobaltBiasBoardConfig.txt
            // Index 0 is skipped. Indices 5 and 9 fall to the default case and are ignored.
            if (index <= 0) return; // do nothing with other rows in the calibration data
            Double value = e.Value;

            //configure hardware registers one by one
            switch (index)
            {
                // Heater eanbled
                case 1:
                    HeaterEnable = (int)value;
                    break;

                // Heater pulse width
                case 2:
                    HeaterPulseWidthInSeconds = value;
                    break;

                // Heater dither level
                case 3:
                    HeaterDitherLevel = value;
                    break;

                // Heater coil resistance
                case 4:
                    m_coilResistance = value;
                    SetupHeaterPower();
                    break;

                // Heater on voltage
                case 6:
                    m_heaterOnVoltage = value;
                    SetupHeaterPower();
                    break;

                // Heater on resistance
                case 7:
                    m_heaterOnResistance = value;
                    SetupHeaterPower();
                    break;

                // Heater total target power
                case 8:
                    m_heaterCoilTotalTargetPower = value;
                    SetupHeaterPower();
                    break;

                // CL06: ytf tempco in MHz/C
                case 10:
                    YtfTempCompSlopeInMHzPerDegC = value;
                    break;
                // CL06: heater tempco in Coil resistance/C
                case 11:
                    m_heaterTempCoefficient = value;
                    SetupHeaterPower();
                    break;

                default:
                    // do nothing
                    break;
            }
        }
        #endregion
    }
}
