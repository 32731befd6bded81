/*
 * Extends the base FEC diagnostics with more scaled ADC readings, mixer-bias current readings
 * corrected by the bias DAC setting, and JTAG programming of the assembly where the hardware
 * allows it. Readings go through the base class's BaseReadDiagADC, which takes a channel number
 * and a scale factor. Bind binds the JTAG port and looks up the bus controller and the mixer bias
 * DAC; either lookup can leave its field null. UpdateAssembly asks IsProgramable whether to
 * program over JTAG or to fall back to the base update.
 */
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics;

namespace HADS
{
    public class SAFecDiagnosticsRev2 : SAFecDiagnostics
    {
        #region Constants
        /// <summary>
        /// Lowest ProgramableControlCode that IsProgramable accepts; any lower code falls back to
        /// the base update.
        /// </summary>
        protected const int FIRST_PROGRAMMABLE_VERSION = 3;
        #endregion

        #region Latch

        /// <summary>
        /// Port handed to the bus controller for programming. IsProgramable also requires it to be
        /// bound.
        /// </summary>
        public EepromLatch FecJTAGioPort;

        #endregion

        #region Protected Members
        /// <summary>
        /// Stays null until Bind finds an ILBControl for this Suffix, and while it is null
        /// IsProgramable returns false.
        /// </summary>
        protected ILBControl m_BusCtrl;
        /// <summary>
        /// Bias DAC whose current setting corrects both IBIAS readings. If it is null, the raw
        /// readings are returned.
        /// </summary>
        private Dac8Bit m_MixerBiasDac;
        #endregion


        public SAFecDiagnosticsRev2()
        {
            m_BusCtrl = null;
        }

        #region Fec Diagnostic Values
        [AnalogDebugTestpoint("FecMinus10VVoltageRegulatorVolts")]
        public virtual double FecMinus10VVoltageRegulatorVolts
        {
            get
            {
                return BaseReadDiagADC(31, -4.87);

            }
        }

        [AnalogDebugTestpoint("SafeVLO1VoltageVolts")]
        public virtual double SafeVLO1VoltageVolts
        {
            get
            {
                return BaseReadDiagADC(53, 3);

            }
        }

        [AnalogDebugTestpoint("SafeVLO2VoltageVolts")]
        public virtual double SafeVLO2VoltageVolts
        {
            get
            {
                return BaseReadDiagADC(54, 3);

            }
        }

        [AnalogDebugTestpoint("SweepRampOutputVolts")]
        public virtual double SweepRampOutputVolts
        {
            get
            {
                return BaseReadDiagADC(55, 5);

            }
        }


        // Ibias functions override functions in sa_fec_diagnostics.cs
        public override double SafeIBIASPlusAmps
        {
            get
            {
                // A raw result of exactly 0 is returned unchanged, without the fixed offset being
                // added.
                double voltage = BaseReadDiagADC(34, 1);
                if(voltage != 0 && m_MixerBiasDac != null)
                {
                    // 102.2 is the scaling value that converts voltage to Amps,  0.00102
                    // is a fixed  voltage delta,  0.00330 is voltage delta due to dac
                    double dac = m_MixerBiasDac.CurrentDacValue;
                    // At DAC 0 nothing is subtracted. At DAC 255 the whole 0.00330 is subtracted,
                    // so the net correction is 0.00102 - 0.00330 = -0.00228.
                    voltage = voltage * 2.5 /4096/102.2 + 0.00102 - 0.00330*dac/255;
                }
                return voltage;
            }
        }
        public override double SafeIBIASMinusAmps
        {
            get
            {
                double voltage = BaseReadDiagADC(35, 1);
                if(voltage != 0 && m_MixerBiasDac != null)
                {
                    // 102.2 is the scaling value that converts voltage to Amps,  0.00051
                    // is a fixed  voltage delta,  0.00177 is voltage delta due to dac
                    double dac = m_MixerBiasDac.CurrentDacValue;
                    // Same form as the plus reading. At DAC 255 the net correction is 0.00051 -
                    // 0.00177 = -0.00126.
                    voltage = voltage * 2.5 /4096/102.2 + 0.00051 - 0.00177*dac/255;
                }
                return voltage;
            }
        }
        #endregion

        public override double FecYtfCoilVoltageVolts
        {
            get
            {
                return BaseReadDiagADC(44, 15);
            }
        }

        public override double FecYtfSupplyVoltageVolts
        {
            get
            {
                return BaseReadDiagADC(45, 21.05);
            }
        }

        #region Hardware Management
        public override void Bind(HardwareManager hardwareManager)
        {
            // Base binding runs first, then the port and the two lookups.
            base.Bind(hardwareManager);

            FecJTAGioPort.Bind(hardwareManager);

            // If the controller is not an ILBControl, `as` yields null and JTAG programming is
            // turned off instead of throwing.
            m_BusCtrl = hardwareManager.GetIlbController(Suffix) as ILBControl;

            // Get the bias dac for current measurements
            m_MixerBiasDac = hardwareManager.GetHardware("MixerBiasDac") as Dac8Bit;

        }

        #endregion
        #region REVISION 3 SUPPORT METHODS
        public override bool IsProgramable()
        {
            bool result = false;

            if (m_BusCtrl != null)
            {
                // Short-circuit order: JTAGcapable is called only when a controller exists, and
                // the control code is checked only once the port is bound.
                result = m_BusCtrl.JTAGcapable() && FecJTAGioPort.Bound && ProgramableControlCode >= FIRST_PROGRAMMABLE_VERSION;
            }
            return result;
        }

        public override void UpdateAssembly(string sourceFile)
        {
            if (IsProgramable())
            {
                m_BusCtrl.AssemblyUpdate(sourceFile, FecJTAGioPort);
            }
            else
            {
                // Used whenever any condition in IsProgramable fails, including before Bind.
                base.UpdateAssembly(sourceFile);
            }
        }

        #endregion
    }
}
