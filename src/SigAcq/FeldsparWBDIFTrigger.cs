using System;
using System.Linq;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;


namespace HADS.SigAcq
{
    // A class to provide trigger setup for the receiver

    public class FeldsparWBDIFTrigger : FeldsparTriggerBase
    {

#region Properties --------------------------------------------------------------------------

        /// <summary>
        /// Exposed for alternate streaming option run event
        /// </summary>
        public ReceiverEvents AlternateRunEvent
        {
            // This passes straight through to the receiver trigger and holds no state of its own.
            get
            {
                return this.m_RxTrig.AlternateRunEvent;
            }
            set
            {
                this.m_RxTrig.AlternateRunEvent = value;
            }
        }

#endregion Properties


#region Methods --------------------------------------------------------------------------

        /// <summary>
        /// Setup the Trigger allow interaction between different levels of HW.
        /// Primarily, this method decides who has control over what trigger
        /// (Toronado vs FPGA).
        /// </summary>
        /// <param name="trigConfig">Receiver trigger settings.</param>
        /// <param name="rxChan">Receiver channel whose trigger is being setup</param>
        /// <param name="abortHandle">Abort handler passed to the hardware calls.</param>
        /// <returns>True if successful.</returns>
        public override bool SetupTrigger(SacqTriggerConfig trigConfig, int rxChan,
                                          Agilent.Physics.AbortHandler abortHandle)
        {
            bool status = true;

            // Without valid hardware, the setup is skipped and true is still returned.
            if (this.m_ValidHardware == false)
            {
                return status;
            }

            // This sets trigConfig.TriggerControlRoute as a side effect, so callers that read the
            // route afterwards depend on this switch running first.
            switch (trigConfig.TriggerType)
            {
                case TriggerSource.ReceiverRuntimeErrors:
                    break;
                case TriggerSource.Immediate:
                case TriggerSource.FMTune:
                case TriggerSource.LocalOscillatorFail:
                    // Only Immediate with InternalFreeRun stays inside the receiver FPGA. FMTune
                    // and LocalOscillatorFail always go through the Toronado trigger.
                    if (trigConfig.InternalFreeRun != true || trigConfig.TriggerType != TriggerSource.Immediate)
                    {
                        // Without internal free run on an Immediate trigger, the trigger comes through the Toronado trigger
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
                        m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                        status = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                    }
                    else
                    {
                        // Internal Free Run to Receiver FPGA triggering
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                        m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                        status = true;
                    }
                    break;
                case TriggerSource.Magnitude: // Should only happen with Magnitude triggered streaming requests
                    trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                    // The level is converted in place, so trigConfig holds a linear value after
                    // this returns. Calling it again would convert an already linear value. For
                    // example, 30 dB becomes 10^((30-10)/20) = 10.
                    trigConfig.TriggerLevel = Math.Pow(10.0, (trigConfig.TriggerLevel - 10.0) / 20.0); // Convert dB level to linear magnitude
                    // The type is switched to the FPGA mark type only for the internal setup call,
                    // then put back so the caller still sees Magnitude.
                    trigConfig.TriggerType = TriggerSource.FeldsparDSub2Main;
                    m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                    trigConfig.TriggerType = TriggerSource.Magnitude;
                    status = true;
                    break;
                case TriggerSource.ApbFMT:
                    // Only with PairedSync does the route use the synced Toronado path.
                    if (trigConfig.PairedSync)
                    {
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
                    }
                    else
                    {
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync;
                    }
                    trigConfig.TriggerSlopeInvert = true;  // Settling falling edge from PLO used for tune trigger
                    // Here the Toronado is configured before the receiver, the reverse of the
                    // other external cases.
                    status = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                    m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                    break;
                case TriggerSource.WidebandBurst:
                    trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
                    m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                    status = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                    break;
                case TriggerSource.RFBurst:
                case TriggerSource.FMReceiver:
                case TriggerSource.External:
                    trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync;
                    m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                    status = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                    break;
                // Sources not listed above are treated as receiver-internal triggers.
                default:
                    trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                    m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                    status = true;
                    break;
            }

            return status;
        }
#endregion Methods

    }
}
