using Agilent.Physics;

namespace HADS.SigAcq
{

    /// <summary>
    /// New trigger system using custom DAC for tigger levels.
    /// </summary>
    public class AuxWBDIFTriggerGen2 : AuxWBDIFTrigger
    {
        protected Dac12Bit m_Aif1GHzExternalTriggerLevelDac;

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // get the DAC resource used for the external trigger level
            m_Aif1GHzExternalTriggerLevelDac =
                hwMgr.GetHardware("Aif1GHzExternalTriggerLevelDac") as Dac12Bit;
        }

        public override void Init()
        {
            // Finish the init of the base then overlay any custom requirements
            base.Init();

            // This keeps the base result unless the DAC is missing; a missing DAC clears m_ValidHardware.
            if (m_Aif1GHzExternalTriggerLevelDac == null)
            {
                m_ValidHardware = false;
            }
        }

        public override bool SetupTrigger(SacqTriggerConfig trigConfig, AbortHandler abortHandle)
        {
            bool setupStatus = true;

            if (ValidHardware)
            {
                // Only EXTERNAL1 uses the DAC path; every other source goes to the base class.
                if (trigConfig.TriggerType != TriggerSource.EXTERNAL1)
                {
                    return base.SetupTrigger(trigConfig, abortHandle);
                }
                else
                {
                    SetupExternalTriggerLevelDac(trigConfig);
                    trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.AuxWBDIF;
                    ConfigureExternalTriggerToExternalTriggerPort(trigConfig, true);
                }
            }
            else
            {
                setupStatus = false;
            }

            return setupStatus;
        }

        private void SetupExternalTriggerLevelDac(SacqTriggerConfig trigConfig)
        {
            // This maps a level of plus or minus 5 onto the DAC span, with 0 at half of
            // MaxDacValue. The span is divided by 10. For a 0..4095 DAC, a level of 1 gives
            // floor(409.5 + 2047.5) = 2457. Levels outside that range are not clamped here.
            double dacValRange = (m_Aif1GHzExternalTriggerLevelDac.MaxDacValue -
                                  m_Aif1GHzExternalTriggerLevelDac.MinDacValue) / 10.0;
            double dacValOffset = m_Aif1GHzExternalTriggerLevelDac.MaxDacValue / 2.0;
            int dacVal = (int)System.Math.Floor(trigConfig.TriggerLevel * dacValRange + dacValOffset);
            m_Aif1GHzExternalTriggerLevelDac.CurrentDacValue = dacVal;

        }
    }
}
