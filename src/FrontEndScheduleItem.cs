/*
 * Maps each gain value to a front-end route pair, an electronic attenuator route and a preamp
 * route, and applies that pair to hardware. BindToHardware must run first to resolve the FrontEnd
 * named by LogicalHardwareName. Until then, or if that hardware is not a FrontEnd, SetGain and
 * ProgramHopRam do nothing. SetGain writes the two routes directly to the front end. ProgramHopRam
 * instead folds them, together with the front end's current ECal and mixer band routes, into one
 * latch value written to the hop RAM latch.
 */
using Agilent.SAPhysics.Interfaces;

namespace HADS
{
    public class FrontEndConfig
    {
        FESignalRoute.ElecAttenRouteSelectEnum m_ElecAtten;
        FESignalRoute.PreampRouteSelectEnum m_Preamp;

        /// <summary>
        /// Both routes default to bypass, and the parameterless constructor lets XmlSerializer
        /// build instances from the schedule file.
        /// </summary>
        public FrontEndConfig()
        {
            ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;
            PreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
        }

        public FrontEndConfig(FESignalRoute.ElecAttenRouteSelectEnum eAtten, FESignalRoute.PreampRouteSelectEnum preamp)
        {
            ElecAttenRoute = eAtten;
            PreampRoute = preamp;
        }

        public FESignalRoute.ElecAttenRouteSelectEnum ElecAttenRoute
        {
            get 
            {
                return m_ElecAtten;
            }

            set
            {
                m_ElecAtten = value;
            }
        }

        public FESignalRoute.PreampRouteSelectEnum PreampRoute
        {
            get
            {
                return m_Preamp;
            }

            set
            {
                m_Preamp = value;
            }
        }
    }

    public class FrontEndScheduleItem: ScheduleItem
    {
        /// <summary>
        /// Keyed by exact double gain value; the same key is used by SetGain, ProgramHopRam and
        /// GetSetting.
        /// </summary>
        SerializableDictionary<double, FrontEndConfig> m_Configurations;
        FrontEnd m_FrontEnd;

        public FrontEndScheduleItem()
        {
            m_Configurations = new SerializableDictionary<double, FrontEndConfig>();
        }

        public SerializableDictionary<double, FrontEndConfig> Configurations
        {
            get
            {
                return m_Configurations;
            }
            set
            {
                m_Configurations = value;
            }
        }

        public override void BindToHardware(HardwareManager hwMgr)
        {
            base.BindToHardware(hwMgr);

            // The as cast leaves m_FrontEnd null when the returned hardware is not a FrontEnd,
            // which turns SetGain and ProgramHopRam into no-ops.
            m_FrontEnd = hwMgr.GetHardware(LogicalHardwareName) as FrontEnd;
        }

        public override void SetGain(double systemGain)
        {
            if (m_FrontEnd != null)
            {
                // Both routes come from the same configuration entry, looked up by the exact gain
                // value.
                m_FrontEnd.ElecAttenRoute = Configurations[systemGain].ElecAttenRoute;
                m_FrontEnd.PreampRoute = Configurations[systemGain].PreampRoute;
            }
        }

        public override void ProgramHopRam(double systemGain)
        {
            if (m_FrontEnd != null)
            {
                FrontEndConfig config = Configurations[systemGain];

                SAFrontEnd saFrontEnd = m_FrontEnd as SAFrontEnd;
                if (saFrontEnd != null)
                {
                    // Only the preamp and attenuator routes come from the schedule; the ECal and
                    // mixer band routes are read from the front end as they stand when this runs.
                    int value = (int)saFrontEnd.GetFERouteLatchSetting(saFrontEnd.ECalRoute,
                        config.PreampRoute,
                        config.ElecAttenRoute,
                        saFrontEnd.MixFreqBandRoute);

                    // The latch write is skipped without notice when no hop RAM latch is set or it
                    // is not bound.
                    if (HopRamWriteLatch != null && HopRamWriteLatch.Bound)
                    {
                        HopRamWriteLatch.Set(value);
                    }
                }
            }
        }

        public override object GetSetting(double systemGain)
        {
            // Unlike SetGain, this does not depend on BindToHardware having run.
            return Configurations[systemGain];
        }
    }
}
