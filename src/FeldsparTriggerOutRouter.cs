/*
 * Routes the two front-panel trigger outputs through the Toronado trigger-out router. For each
 * requested output type it picks the CPU trigger, the internal sweep, or an external gate driven
 * from a shared card-cage trigger line. Both setters act only after Bind has found the Toronado
 * router, the dif trigger and the receiver API wrapper. Lines and gates are borrowed from the
 * shared trigger manager and handed back when an output type maps to disabled. SetupRxTrigOut and
 * ShutdownRxTrigOut are empty virtual hooks placed around the receiver side of this sequence.
 */
using System;
using System.Linq;
using Agilent.PhysicsServices;

using Agilent.PhysicsServices.RCU.BlockMemory;

using Agilent.Physics;
using Agilent.Physics.Data;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics.NativeWrapper;
using Agilent.CommonBaseband.Components.Description;
using Agilent.CommonBaseband.HWControl;
using Agilent.PhysicsDSPServices;

using Agilent.SAPhysics;
using Agilent.Physics.Logging;

using Agilent.Physics.Services;

using BlockMemoryManagerWrapper;


namespace HADS
{
    public class FeldsparTriggerOutRouter : ExternalToronadoTrigOutRouter
    {
        /// <summary>
        /// Hardware name that ReBind looks up to get the receiver API wrapper. If the name is
        /// unknown, m_RxApi stays null and both setters do nothing.
        /// </summary>
        public String RxApiWrapper;
        /// <summary>
        /// User name under which trigger 1 claims its gate (and, for IF_I_Trigger, its shared line)
        /// and later releases both. The manager ignores a release under a name that does not own
        /// the slot.
        /// </summary>
        public String m_requestID1;
        /// <summary>
        /// Same role as m_requestID1, for trigger 2.
        /// </summary>
        public String m_requestID2;

        protected ReceiverApiWrapper m_RxApi;

        // Need ToronadoTrigger to set the unique Shared_CCT_Trigger ID
        protected LogicalMeasHW m_ToronadoTrigger;

        /// <summary>
        /// Set by Bind. While false, both Trigger1Out and Trigger2Out return without touching
        /// hardware or the shared trigger manager.
        /// </summary>
        protected bool m_ValidHardware;

        /// <summary>
        /// Enables or disables Toronado output 1 from MapTriggerOutTypeToTriggerOutEnable, then
        /// picks its mux. CpuTrig goes straight to CpuOut, Internal depends on m_Trigger1Source,
        /// and SharedCardCageTrigLine enables the output without changing the mux. Any type that
        /// maps to disabled returns the line and gate recorded for trigger 1.
        /// </summary>
        public override TriggerOutType Trigger1Out
        {
            set
            {
                if (m_ValidHardware)
                {
                    // Ensure we don't leave a Shared CCT line driven low.
                    ShutdownRxTrigOut(m_scctTrigOut1);

                    // Ensure the Toronado passes the trigger out from the RxBrd.
                    bool trigOutEnable = MapTriggerOutTypeToTriggerOutEnable(value);
                    // The enable bit is written for every value, so a type that maps to false
                    // turns the output off before the release below.
                    m_ToronadoTriggerOutRouter.EnableTrigger1Out = trigOutEnable;
                    if (true == trigOutEnable)
                    {
                        switch (value)
                        {
                            case TriggerOutType.CpuTrig:
                                {
                                    m_ToronadoTriggerOutRouter.Trig1OutputMux = TriggerOutRouter.TrigOutputMux.CpuOut;
                                    break;
                                }
                            case TriggerOutType.Internal:
                                {
                                    // Example: Internal with IntSweep sets the mux to IntSwp and
                                    // claims nothing. FE_I, FE_Q and IF_I sources each borrow a
                                    // shared line plus a gate, and any other source borrows only a
                                    // gate.
                                    switch (m_Trigger1Source)
                                    {
                                        case TriggerSource.IntSweep:
                                            {
                                                m_ToronadoTriggerOutRouter.Trig1OutputMux = TriggerOutRouter.TrigOutputMux.IntSwp;
                                                break;
                                            }
                                        // Shared_CCT_Trigger - if FE_I_Trigger or FE_Q_Triggers are routed internally
                                        // we can't trigger on them so we route them to be a trigger out
                                        case TriggerSource.FE_I_Trigger:
                                        case TriggerSource.FE_Q_Trigger:
                                            {
                                                // The line is claimed under m_ToronadoTrigger's name
                                                // rather than m_requestID1. Because the manager
                                                // hands a name back the slot it already holds,
                                                // repeated calls return the same line. If either
                                                // claim comes back None, the mux is left as it was.
                                                m_scctTrigOut1 = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(m_ToronadoTrigger.Name);
                                                m_gateTrigOut1 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID1);

                                                if ((m_scctTrigOut1 != SharedCardCageTrigger.None) && (m_gateTrigOut1 != ExtTrigOutGate.None))
                                                {
                                                    // Drive external trigger line.
                                                    SetupDifTrigger(m_scctTrigOut1, m_gateTrigOut1);

                                                    // Ensure the Toronado passes the external trigger out.
                                                    m_ToronadoTriggerOutRouter.Trig1OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut1);
                                                }

                                                break;
                                            }
                                        // Here both claims use m_requestID1, and the
                                        // SetupRxTrigOut hook is called with the line and source
                                        // before SetupDifTrigger.
                                        case TriggerSource.IF_I_Trigger:
                                            {
                                                m_scctTrigOut1 = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(m_requestID1);
                                                m_gateTrigOut1 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID1);

                                                if ((m_scctTrigOut1 != SharedCardCageTrigger.None) && (m_gateTrigOut1 != ExtTrigOutGate.None))
                                                {
                                                    // Drive external trigger line.
                                                    SetupRxTrigOut(m_scctTrigOut1, m_Trigger1Source);
                                                    SetupDifTrigger(m_scctTrigOut1, m_gateTrigOut1);

                                                    // Ensure the Toronado passes the external trigger out.
                                                    m_ToronadoTriggerOutRouter.Trig1OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut1);
                                                }

                                                break;
                                            }
                                        default:
                                            {
                                                // Take the external trigger line out of reset.
                                                m_gateTrigOut1 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID1);
                                                // Only a gate is needed here; the trigger source
                                                // itself, not a shared line, is passed to
                                                // SetupDifTrigger.
                                                if (m_gateTrigOut1 != ExtTrigOutGate.None)
                                                {
                                                    // Drive external trigger line.
                                                    SetupDifTrigger(m_Trigger1Source, m_gateTrigOut1);

                                                    // Ensure the Toronado passes the external trigger out.
                                                    m_ToronadoTriggerOutRouter.Trig1OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut1);
                                                }
                                                break;
                                            }
                                    }

                                    break;
                                }
                            // Only SharedCardCageTrigLine reaches this case, since it is the one
                            // remaining type mapped to enabled. The output stays enabled with
                            // whatever mux was last set.
                            default:
                                {
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // "return" the trigger out line after we've deselected it
                        // to keep the shared trigger manager up to date
                        m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(m_requestID1, m_scctTrigOut1);
                        // The manager ignores None and slots owned by another name, so these two
                        // releases change nothing when no claim under m_requestID1 is recorded in
                        // the fields.
                        m_SharedTrigMgr.ReleaseExtTrigOutGate(m_requestID1, m_gateTrigOut1);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of Trigger1Out for trigger 2, using m_Trigger2Source, m_requestID2 and the *2
        /// fields. IF_I_Trigger has no case of its own here, so it takes the default path and
        /// claims only a gate.
        /// </summary>
        public override TriggerOutType Trigger2Out
        {
            set
            {
                if (m_ValidHardware)
                {
                    // Ensure we don't leave a Shared CCT line driven low.
                    ShutdownRxTrigOut(m_scctTrigOut2);

                    // Ensure the Toronado passes the trigger out from the RxBrd.
                    bool trigOutEnable = MapTriggerOutTypeToTriggerOutEnable(value);
                    m_ToronadoTriggerOutRouter.EnableTrigger2Out = trigOutEnable;
                    if (true == trigOutEnable)
                    {
                        switch (value)
                        {
                            case TriggerOutType.CpuTrig:
                                {
                                    m_ToronadoTriggerOutRouter.Trig2OutputMux = TriggerOutRouter.TrigOutputMux.CpuOut;
                                    break;
                                }
                            case TriggerOutType.Internal:
                                {
                                    switch (m_Trigger2Source)
                                    {
                                        case TriggerSource.IntSweep:
                                            {
                                                m_ToronadoTriggerOutRouter.Trig2OutputMux = TriggerOutRouter.TrigOutputMux.IntSwp;
                                                break;
                                            }
                                        case TriggerSource.FE_I_Trigger:
                                        case TriggerSource.FE_Q_Trigger:
                                            {
                                                m_scctTrigOut2 = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(m_ToronadoTrigger.Name);
                                                m_gateTrigOut2 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID2);

                                                if ((m_scctTrigOut2 != SharedCardCageTrigger.None) && (m_gateTrigOut2 != ExtTrigOutGate.None))
                                                {
                                                    // Drive external trigger line.
                                                    SetupDifTrigger(m_scctTrigOut2, m_gateTrigOut2);

                                                    // Ensure the Toronado passes the external trigger out.
                                                    m_ToronadoTriggerOutRouter.Trig2OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut2);
                                                }

                                                break;
                                            }
                                        default:
                                            {
                                                // Take the external trigger line out of reset.
                                                m_gateTrigOut2 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID2);
                                                if (m_gateTrigOut2 != ExtTrigOutGate.None)
                                                {
                                                    // Drive external trigger line.
                                                    SetupDifTrigger(m_Trigger2Source, m_gateTrigOut2);

                                                    // Ensure the Toronado passes the external trigger out.
                                                    m_ToronadoTriggerOutRouter.Trig2OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut2);
                                                }
                                                break;
                                            }
                                    }

                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // "return" the trigger out line after we've deselected it
                        // to keep the shared trigger manager up to date
                        m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(m_requestID2, m_scctTrigOut2);
                        m_SharedTrigMgr.ReleaseExtTrigOutGate(m_requestID2, m_gateTrigOut2);
                    }
                }
            }
        }

        /// <summary>
        /// The validity check below reads fields that base.Bind and ReBind leave behind, so it must
        /// run after both calls.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            ReBind(hwMgr);            

            // Need this for m_scctTrigOut1/2
            m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger");
            
            // The check covers the Toronado router, the dif trigger and the receiver API.
            // m_ToronadoTrigger, whose Name serves as the user name for the FE_I and FE_Q line
            // claims, is not part of it.
            if ((null != m_ToronadoTriggerOutRouter) &&
                (null != m_DifTrigger) &&
                (null != m_RxApi))
            {
                m_ValidHardware = true;
            }
            else
            {
                m_ValidHardware = false;
            }

        }

        /// <summary>
        /// The as-cast leaves m_RxApi null when the name is missing or names an object of another
        /// type. The method returns false either way.
        /// </summary>
        public override bool ReBind(HardwareManager hardwareManager)
        {
            m_RxApi = hardwareManager.GetHardware(RxApiWrapper) as ReceiverApiWrapper;

            return false;
        }


        /// <summary>
        /// Example: CpuTrig, Internal and SharedCardCageTrigLine give true. Every other type, such
        /// as Sweeping, gives false, which disables the Toronado output and sends the setters into
        /// their release branch.
        /// </summary>
        protected override bool MapTriggerOutTypeToTriggerOutEnable(TriggerOutType trigOutType)
        {
            bool trigOutEnable;

            switch (trigOutType)
            {
                // These are the trigger out types that are selected via the ExtTrigOut enums
                case TriggerOutType.CpuTrig:  // 1
                case TriggerOutType.Internal:  // 2
                // Also included are those that are selected via Shared_CCT_Trigger
                case TriggerOutType.SharedCardCageTrigLine:
                    {
                        trigOutEnable = true;
                        break;
                    }
                default:
                    {
                        trigOutEnable = false;
                        break;
                    }
            }

            return trigOutEnable;
        }

        /// <summary>
        /// Empty here. Trigger1Out calls it only for an IF_I_Trigger source, after both the line
        /// and the gate were obtained.
        /// </summary>
        protected virtual void SetupRxTrigOut(SharedCardCageTrigger scctTrigOutSel, TriggerSource rxTrigSrc)
        {

        }

        /// <summary>
        /// Empty here. Each setter calls it first, passing the line currently recorded for that
        /// output, before any new claim.
        /// </summary>
        protected virtual void ShutdownRxTrigOut(SharedCardCageTrigger scctTrigOutSel)
        {
        }





    }
}
