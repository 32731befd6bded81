/*
 * Picks, for each trigger type, whether a real-time SA measurement triggers inside the receiver or
 * through the Toronado trigger, and records that choice in the config's TriggerControlRoute. It
 * then programs the receiver trigger and, on the Toronado route and for FrequencyMask, the
 * Toronado trigger too. The result reflects only the Toronado setup; paths that skip it report
 * true.
 */
namespace HADS.SigAcq
{
    /// <summary>
    /// Configure Feldspar and/or Toronado hardware triggers for a real-time SA measurement.
    /// </summary>
    public class FeldsparWBDIFRealTimeSATrigger : FeldsparWBDIFTrigger
    {
        public override bool SetupTrigger(SacqTriggerConfig trigConfig, int rxChan, Agilent.Physics.AbortHandler abortHandle)
        {
            // Starts true so that invalid hardware, or a None trigger, returns success without
            // touching the config.
            bool ok = true;

            if (m_ValidHardware)
            {
                switch (trigConfig.TriggerType)
                {
                    case Agilent.Physics.TriggerSource.None:
                        break;

                    case Agilent.Physics.TriggerSource.FrequencyMask:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                        // FrequencyMask forces arming and also configures the Toronado trigger,
                        // even though control stays on the receiver; only the Toronado call
                        // decides the result.
                        trigConfig.ForceTriggerArm = true;
                        ok = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                        m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                        break;

                    case Agilent.Physics.TriggerSource.Video:
                    case Agilent.Physics.TriggerSource.RFBurst:
                    case Agilent.Physics.TriggerSource.IFPowerSweep:
                    case Agilent.Physics.TriggerSource.P2PAcrossGap:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
                        // The receiver is set to take its trigger externally before the Toronado
                        // trigger is programmed.
                        m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                        ok = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                        break;

                    case Agilent.Physics.TriggerSource.ManualMode:
                    case Agilent.Physics.TriggerSource.FreeRun:
                    case Agilent.Physics.TriggerSource.Line:
                        // Only FreeRun with InternalFreeRun stays on the receiver; ManualMode and
                        // Line always go through Toronado.
                        if (trigConfig.TriggerType == Agilent.Physics.TriggerSource.FreeRun && trigConfig.InternalFreeRun)
                        {
                            trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                            m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                            ok = true;
                         }
                        else
                        {
                            trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
                            m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                            ok = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                        }
                        break;

                    case Agilent.Physics.TriggerSource.MultiRFBurst:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                        // Converts the user level minus 10 into a linear ratio by dividing by 20,
                        // e.g. UserTriggerLevel -30 gives 10^(-40/20) = 0.01.
                        trigConfig.TriggerLevel = System.Math.Pow(10, (trigConfig.UserTriggerLevel - 10) / 20.0);
                        // The receiver is set up as an IFPower trigger, then TriggerType is
                        // restored so the caller still sees MultiRFBurst.
                        trigConfig.TriggerType = Agilent.Physics.TriggerSource.IFPower;
                        m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                        trigConfig.TriggerType = Agilent.Physics.TriggerSource.MultiRFBurst;
                        ok = true;
                        break;

                    // Any other trigger type is handled internally by the receiver.
                    default:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                        m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                        ok = true;
                        break;
                }
            }
            return ok;
        }
    }
}
