/*
 * Holds the requested low-noise signal route, switch route and max-sensitivity attenuation choice,
 * and SetupSignalRoute pushes them to the LowNoiseInputSwitch hardware object obtained in Bind.
 * The property setters only store values, so Bind and then SetupSignalRoute must run before the
 * hardware changes.
 */
namespace HADS
{
    public class LowNoiseSignalRoute : LogicalMeasHW
    {
        public enum LowNoiseSwitchRoute
        {
            RF = 0,
            HiBandThru,
            HiBandPreamp
        }

        public enum MaxSensitivityAtten
        {
            HighAtten = 0,
            LowAtten
        }

        public enum CurrentSignalRoute
        {
            RF = 0,
            HiBandThru,
            HiBandPreamp,
            LowNoisePreamp,
            MaxSensitivity
        }

        protected LowNoiseInputSwitch m_lowNoiseInputSwitch;
        private LowNoiseSwitchRoute m_switchRoute;
        private CurrentSignalRoute m_currentSignalRoute;
        /// <summary>
        /// Not set in the constructor, so it starts as HighAtten, the enum's zero value.
        /// </summary>
        private MaxSensitivityAtten m_maxSensitivityAttenSetting;

        public LowNoiseSignalRoute()
        {
            m_currentSignalRoute = CurrentSignalRoute.RF;
            m_switchRoute = LowNoiseSwitchRoute.RF;
        }

        public MaxSensitivityAtten MaxSensitivityAttenSetting
        {
            get { return m_maxSensitivityAttenSetting; }
            set { m_maxSensitivityAttenSetting = value; }
        }

        public CurrentSignalRoute SignalRoute
        {
            get { return m_currentSignalRoute; }
            set { m_currentSignalRoute = value; }
        }

        public LowNoiseSwitchRoute SwitchRoute
        {
            get { return m_switchRoute; }
            set { m_switchRoute = value; }
        }

        /// <summary>
        /// RF and HiBandThru both turn the low-noise preamp Off; MaxSensitivityAttenSetting only
        /// matters for the MaxSensitivity route, where it picks OnMaxGainHighAtten or OnMaxGain.
        /// </summary>
        private void SetLowNoisePaAtten()
        {
            if (SignalRoute == CurrentSignalRoute.LowNoisePreamp)
                m_lowNoiseInputSwitch.LowNoisePreamp = LowNoiseInputSwitch.LowNoisePreampOnOff.On;
            else if (SignalRoute == CurrentSignalRoute.MaxSensitivity)
                if (MaxSensitivityAttenSetting == MaxSensitivityAtten.HighAtten)
                    m_lowNoiseInputSwitch.LowNoisePreamp = LowNoiseInputSwitch.LowNoisePreampOnOff.OnMaxGainHighAtten;
                else
                    m_lowNoiseInputSwitch.LowNoisePreamp = LowNoiseInputSwitch.LowNoisePreampOnOff.OnMaxGain;
            else if (SignalRoute == CurrentSignalRoute.HiBandPreamp)
                m_lowNoiseInputSwitch.LowNoisePreamp = LowNoiseInputSwitch.LowNoisePreampOnOff.OffHighBandPreampOn;
            else
                m_lowNoiseInputSwitch.LowNoisePreamp = LowNoiseInputSwitch.LowNoisePreampOnOff.Off;
        }

        public void SetupSignalRoute()
        {
            // The preamp state is written before the switch position.
            SetLowNoisePaAtten();

            // Only RF and HiBandPreamp are tested; any other SwitchRoute value, including
            // HiBandThru, selects HiBandThru.
            if (SwitchRoute == LowNoiseSwitchRoute.RF)
                m_lowNoiseInputSwitch.SwitchPosition = LowNoiseInputSwitch.LowNoisePreampRoute.Rf;
            else if (SwitchRoute == LowNoiseSwitchRoute.HiBandPreamp)
                m_lowNoiseInputSwitch.SwitchPosition = LowNoiseInputSwitch.LowNoisePreampRoute.HiBandPreamp;
            else
                m_lowNoiseInputSwitch.SwitchPosition = LowNoiseInputSwitch.LowNoisePreampRoute.HiBandThru;
        }

        public override void Bind(HardwareManager hdwMgr)
        {
            // The as cast leaves the field null when the manager returns another type.
            m_lowNoiseInputSwitch = hdwMgr.GetHardware("LowNoiseInputSwitch") as LowNoiseInputSwitch;
        }
    }
}
