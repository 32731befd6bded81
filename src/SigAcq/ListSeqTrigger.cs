/*
 * Assigns the external trigger sources used in a list sequence to the receiver's three external
 * trigger inputs, then programs each acquisition's receiver trigger from those assignments. The
 * expected order is Bind, then SetupRxExtTrigRoute once for the whole sequence, then
 * SetupReceiverTrigger for each acquisition, because SetupReceiverTrigger reads the route fields
 * that SetupRxExtTrigRoute fills in. Wideband RF burst triggering requests a shared card-cage
 * trigger line from the singleton SharedTriggerManager. The line and the m_IsWBBurstTrig flag stay
 * set until ShutdownTrigger releases them, and while the flag is set ClearWBBurstTrigger leaves
 * the burst hardware alone.
 */
using System;
using System.Linq;
using Agilent.SAPhysics;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    public class ListSeqTrigger : FeldsparTriggerBase
    {
        /// <summary>
        /// Caps how many distinct external trigger types one sequence may use, one for each
        /// receiver trigger input. It also keeps the counter cast into RxExtTrigRoute within the
        /// named values 1 to 3.
        /// </summary>
        private const int MAX_RX_TRIG_IN = 3;

        /// <summary>
        /// Each nonzero value equals the receiver trigger input number it drives (1 to 3).
        /// SetupRxExtTrigRoute depends on this when it casts its running count straight to a route.
        /// </summary>
        public enum RxExtTrigRoute
        {
            Off = 0,
            SweepTrigToRxTrig1 = 1,
            SweepArmToRxTrig2 = 2,
            GateArmToRxTrig3 = 3,
        }

        public Latch ml_RxTrig1Sel;
        public Latch ml_RxTrig2Sel;
        public Latch ml_RxTrig3Sel;

        private SharedTriggerManager m_SharedTrigMgr;

        private T2DifTrigger m_T2DifTrigger;
        private T2Trigger m_T2Trigger;
        private T2TriggerOutRouter m_T2TriggerOutRouter;
        private RFBurstTrigger m_WBBurstTrigger;
        private IFMuxSignalRoute m_IFMuxSignalRoute;

        /// <summary>
        /// The card-cage line granted for wideband burst triggering, or TrigLine_None when no line
        /// is held.
        /// </summary>
        private SharedCardCageTrigger m_WBBurstTrigLine = SharedCardCageTrigger.TrigLine_None;

        /// <summary>
        /// These routes record which receiver input each source got in the most recent
        /// SetupRxExtTrigRoute. A source that does not appear in that sequence stays Off, and
        /// GetRxExtTrigLine then maps it to ReceiverExternalTrigger.None.
        /// </summary>
        private RxExtTrigRoute m_RFBurstTrigRoute = RxExtTrigRoute.Off;
        private RxExtTrigRoute m_ExtFrontTrigRoute = RxExtTrigRoute.Off;
        private RxExtTrigRoute m_ExtRearTrigRoute = RxExtTrigRoute.Off;
        private RxExtTrigRoute m_CRFSourceTrigRoute = RxExtTrigRoute.Off;
        /// <summary>
        /// Set by SetupT2InternalTrigOutput, so ShutdownTrigger disables the trigger-2 output only
        /// when it was enabled.
        /// </summary>
        private bool m_InternalTrigOutRouted = false;
        private RxExtTrigRoute m_WBBurstTrigRoute = RxExtTrigRoute.Off;
        private bool m_IsWBBurstTrig = false;

        public ListSeqTrigger()
        { }

        /****************Derived from IBindable interface***********************/
        public override void Bind(HardwareManager hwMgr)
        {
            // The base class binds first because m_ToronadoTrigger, which is cast further down,
            // comes from it.
            base.Bind(hwMgr);

            ml_RxTrig1Sel.Bind(hwMgr);
            ml_RxTrig2Sel.Bind(hwMgr);
            ml_RxTrig3Sel.Bind(hwMgr);

            m_SharedTrigMgr = SharedTriggerManager.Instance;
            // Each lookup is by name with as, so a missing or differently typed entry leaves its
            // field null. Only m_WBBurstTrigger is checked for null before use, and the wideband
            // burst path is skipped when it is absent.
            m_T2DifTrigger = hwMgr.GetHardware("DifTrigger") as T2DifTrigger;
            m_T2TriggerOutRouter = hwMgr.GetHardware("FeldsparT2TriggerOutRouter") as T2TriggerOutRouter;
            m_WBBurstTrigger = hwMgr.GetHardware("RFBurstTrigger") as RFBurstTrigger;
            m_IFMuxSignalRoute = hwMgr.GetHardware("IFMuxSignalRoute") as IFMuxSignalRoute;

            m_T2Trigger = m_ToronadoTrigger as T2Trigger;
        }

        /****************Derived from SigAcqTriggerBase interface***********************/
        public override bool SetupTrigger(SacqTriggerConfig trigConfig, int rxChan, AbortHandler abortHandle)
        {
            // Resets the wideband burst hardware whenever another trigger type is set up.
            // ClearWBBurstTrigger does nothing while a line is still held from a list sequence.
            if (trigConfig.TriggerType != TriggerSource.WBRFBurst)
            {   // clear up WBBurst trigger if it is previously enabled for other trigger type
                ClearWBBurstTrigger(trigConfig);
            }

            // This step runs for every trigger type, and the method always reports success.
            m_T2Trigger.RouteIntSwpFromReceiver(true);

            return true;
        }

        public override bool ShutdownTrigger(SacqTriggerConfig trigConfig)
        {
            // The base shutdown runs first. Then the internal trigger output and any held
            // card-cage line are undone, each guarded by its own flag so a repeated shutdown does
            // no further work.
            base.ShutdownTrigger(trigConfig);

            if(m_InternalTrigOutRouted)
            {
                m_T2TriggerOutRouter.DisableT2Trig2Out();
                m_InternalTrigOutRouted = false;
            }

            if (m_IsWBBurstTrig)
            {   // if WBBurst trigger line is in use, need to release the trigger line
                // The flag is cleared after release, so a later shutdown does not release the
                // same line again and ClearWBBurstTrigger can reset the hardware.
                m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(Name, m_WBBurstTrigLine);
                m_WBBurstTrigLine = SharedCardCageTrigger.TrigLine_None;
                m_IsWBBurstTrig = false;
            }

            return true;
        }

        public void SetupRxExtTrigRoute(SacqListSeqConfig listSeqConfig)
        {
            int numTrigIn = 0;
            bool rfBurstTrigSetup = false;
            bool cRFSourceSetup = false;
            bool extFrontTrigSetup = false;
            bool extRearTrigSetup = false;
            bool wbBurstTrigSetup = false;
            
            // All routes are reset first so that sources from an earlier sequence do not keep
            // their input assignments.
            m_RFBurstTrigRoute = RxExtTrigRoute.Off;
            m_WBBurstTrigRoute = RxExtTrigRoute.Off;
            m_ExtFrontTrigRoute = RxExtTrigRoute.Off;
            m_ExtRearTrigRoute = RxExtTrigRoute.Off;
            m_CRFSourceTrigRoute = RxExtTrigRoute.Off;

            // Bounds the loop by both the declared count and the real array length, so a
            // NumAcquisitions larger than the array cannot index past its end.
            int count = Math.Min(listSeqConfig.NumAcquisitions, listSeqConfig.Acquisitions.Length);

            for (int i = 0; i < count; i++)
            {
                SacqTriggerConfig trigConfig = listSeqConfig.Acquisitions[i].TriggerConfig;

                // Each distinct external type takes the next free input the first time it appears,
                // and later acquisitions of the same type reuse it. For example, ExternalFront,
                // RFBurst, ExternalFront, CRFSource gives inputs 1, 2 and 3, and a further
                // ExternalRear would throw. TriggerControlRoute is still written on every
                // acquisition, including repeats.
                switch (trigConfig.TriggerType)
                {
                    case TriggerSource.RFBurst:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig;
                        if (!rfBurstTrigSetup)
                        {
                            if (numTrigIn >= MAX_RX_TRIG_IN)
                            {
                                throw new Exception("Analyzer Trigger settings conflict: Cannot support more than 3 types of external triggers in one sequence");
                            }
                            m_RFBurstTrigRoute = (RxExtTrigRoute)(++numTrigIn);
                            SetupT2TrigRoute(trigConfig, m_RFBurstTrigRoute);
                            rfBurstTrigSetup = true;
                        }
                        break;

                    case TriggerSource.WBRFBurst:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig;
                        if (!wbBurstTrigSetup)
                        {
                            if (numTrigIn >= MAX_RX_TRIG_IN)
                            {
                                throw new Exception("Analyzer Trigger settings conflict: Cannot support more than 3 types of external triggers in one sequence");
                            }
                            SetupWBBurstTrigger(trigConfig);
                            if (m_WBBurstTrigLine == SharedCardCageTrigger.TrigLine_0)
                            {
                                trigConfig.TriggerType = TriggerSource.CardCageTrigLine0;
                                m_IsWBBurstTrig = true;
                            }
                            else if (m_WBBurstTrigLine == SharedCardCageTrigger.TrigLine_1)
                            {
                                trigConfig.TriggerType = TriggerSource.CardCageTrigLine1;
                                m_IsWBBurstTrig = true;
                            }
                            m_WBBurstTrigRoute = (RxExtTrigRoute)(++numTrigIn);
                            SetupT2TrigRoute(trigConfig, m_WBBurstTrigRoute);
                            trigConfig.TriggerType = TriggerSource.WBRFBurst;
                            wbBurstTrigSetup = true;
                        }
                        break;

                    case TriggerSource.ExternalFront:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig;
                        if (!extFrontTrigSetup)
                        {
                            if (numTrigIn >= MAX_RX_TRIG_IN)
                            {
                                throw new Exception("Analyzer Trigger settings conflict: Cannot support more than 3 types of external triggers in one sequence");
                            }
                            m_ExtFrontTrigRoute = (RxExtTrigRoute)(++numTrigIn);
                            SetupT2TrigRoute(trigConfig, m_ExtFrontTrigRoute);
                            extFrontTrigSetup = true;
                        }
                        break;

                    case TriggerSource.ExternalRear:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig;
                        if (!extRearTrigSetup)
                        {
                            if (numTrigIn >= MAX_RX_TRIG_IN)
                            {
                                throw new Exception("Analyzer Trigger settings conflict: Cannot support more than 3 types of external triggers in one sequence");
                            }
                            m_ExtRearTrigRoute = (RxExtTrigRoute)(++numTrigIn);
                            SetupT2TrigRoute(trigConfig, m_ExtRearTrigRoute);
                            extRearTrigSetup = true;
                        }
                        break;

                    case TriggerSource.CRFSource:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig;
                        if (!cRFSourceSetup)
                        {
                            if (numTrigIn >= MAX_RX_TRIG_IN)
                            {
                                throw new Exception("Analyzer Trigger settings conflict: Cannot support more than 3 types of external triggers in one sequence");
                            }
                            m_CRFSourceTrigRoute = (RxExtTrigRoute)(++numTrigIn);
                            // Looks up which card-cage line the signal generator's trigger output
                            // uses. As with wideband burst, the type is swapped to that line only
                            // for the SetupT2TrigRoute call and restored afterwards. If neither
                            // line matches, the type stays CRFSource.
                            SharedCardCageTrigger sccTrigLine = m_SharedTrigMgr.GetSCCTByUserName(SigGen.SigGenTrigger.SigGenTrigOut);
                            switch (sccTrigLine)
                            {
                                case SharedCardCageTrigger.TrigLine_0:
                                    trigConfig.TriggerType = TriggerSource.CardCageTrigLine0;
                                    break;

                                case SharedCardCageTrigger.TrigLine_1:
                                    trigConfig.TriggerType = TriggerSource.CardCageTrigLine1;
                                    break;
                            }
                            SetupT2TrigRoute(trigConfig, m_CRFSourceTrigRoute);
                            trigConfig.TriggerType = TriggerSource.CRFSource;
                            cRFSourceSetup = true;
                        }
                        break;

                    // These sources go through the receiver's own trigger path and use none of the
                    // three external inputs.
                    case TriggerSource.Free_Run:
                    case TriggerSource.RF:
                    case TriggerSource.FrameTrigOut:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                        break;

                    default:
                        break;
                }
            }


        }

        public void SetupReceiverTrigger(SacqTriggerConfig trigConfig, int rxChan, AbortHandler abortHandle)
        {
            switch (trigConfig.TriggerType)
            {
                case TriggerSource.Free_Run:
                    trigConfig.InternalFreeRun = true;
                    m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                    break;

                case TriggerSource.RF:
                    // Changes the level from dB to a linear amplitude after a 10 dB offset, and
                    // the result replaces the value in the config. For example, -10 becomes
                    // 10^((-10-10)/20) = 0.1, and 10 becomes 1.0.
                    trigConfig.TriggerLevel = Math.Pow(10.0, ((trigConfig.TriggerLevel - 10.0) / 20.0));

                    // Channels 0 and 1 are set up through their baseband trigger sources. Any
                    // other channel is passed on as RF. In every case the type reads RF again once
                    // setup is done.
                    if(rxChan == 0)
                    {   // io1 channel 0 trigger
                        trigConfig.TriggerType = TriggerSource.IO1BasebandTrig25;
                    }
                    else if(rxChan == 1)
                    {   // io2 channel 1 trigger
                        trigConfig.TriggerType = TriggerSource.IO2BasebandTrig30;
                    }

                    m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                    trigConfig.TriggerType = TriggerSource.RF;
                    break;

                case TriggerSource.IO1BasebandTrig25:
                case TriggerSource.IO2BasebandTrig30:
                    // Uses the same dB-to-linear conversion as the RF case. The type is left as RF
                    // afterwards, not as the baseband source that was passed in.
                    trigConfig.TriggerLevel = Math.Pow(10.0, ((trigConfig.TriggerLevel - 10.0) / 20.0));
                    m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                    trigConfig.TriggerType = TriggerSource.RF;
                    break;

                case TriggerSource.RFBurst:
                case TriggerSource.ExternalFront:
                case TriggerSource.ExternalRear:
                case TriggerSource.CRFSource:
                    // The input comes from the routes set by SetupRxExtTrigRoute. If that method
                    // has not run for this sequence, the result is ReceiverExternalTrigger.None.
                    trigConfig.RxExtTrigSelect = GetRxExtTrigLine(trigConfig.TriggerType);
                    m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                    break;

                case TriggerSource.WBRFBurst:
                    trigConfig.RxExtTrigSelect = GetRxExtTrigLine(trigConfig.TriggerType);
                    m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                    break;

                case TriggerSource.Periodic:
                    m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Routes TrigOut2 to the trigger-2 output, or disables it, and keeps the flag that
        /// ShutdownTrigger checks in step with the hardware.
        /// </summary>
        public void SetupT2InternalTrigOutput(bool isEnable)
        {
            if(isEnable)
            {
                m_InternalTrigOutRouted = true;
                m_T2TriggerOutRouter.SetT2Trig2OutMux(T2TriggerOutRouter.RxTriggerOutSel.TrigOut2);
            }
            else
            {
                m_InternalTrigOutRouted = false;
                m_T2TriggerOutRouter.DisableT2Trig2Out();
            }
        }

        /****************Private methods***********************/
        private ReceiverExternalTrigger GetRxExtTrigLine(TriggerSource trigSource)
        {
            // Works in two stages: first the source type picks its stored route, then the route
            // picks the receiver input (route 1 gives RxTrigIn1, and so on). Unrouted or unlisted
            // sources give None.
            RxExtTrigRoute route = RxExtTrigRoute.Off;
            switch (trigSource)
            {
                case TriggerSource.RFBurst:
                    route = m_RFBurstTrigRoute;
                    break;

                case TriggerSource.ExternalFront:
                    route = m_ExtFrontTrigRoute;
                    break;

                case TriggerSource.ExternalRear:
                    route = m_ExtRearTrigRoute;
                    break;

                case TriggerSource.CRFSource:
                    route = m_CRFSourceTrigRoute;
                    break;

                case TriggerSource.WBRFBurst:
                    route = m_WBBurstTrigRoute;
                    break;

                default:
                    route = RxExtTrigRoute.Off;
                    break;
            }

            ReceiverExternalTrigger rxExtTrig = ReceiverExternalTrigger.None;

            switch (route)
            {
                case RxExtTrigRoute.SweepTrigToRxTrig1:
                    rxExtTrig = ReceiverExternalTrigger.RxTrigIn1;
                    break;

                case RxExtTrigRoute.SweepArmToRxTrig2:
                    rxExtTrig = ReceiverExternalTrigger.RxTrigIn2;
                    break;

                case RxExtTrigRoute.GateArmToRxTrig3:
                    rxExtTrig = ReceiverExternalTrigger.RxTrigIn3;
                    break;

                case RxExtTrigRoute.Off:
                default:
                    break;
            }

            return rxExtTrig;
        }

        /// <summary>
        /// Each route pairs one DIF output signal with its input-select latch. Off, or any other
        /// value, changes no hardware.
        /// </summary>
        private void SetupT2TrigRoute(SacqTriggerConfig trigConfig, RxExtTrigRoute rxExtTrigRoute)
        {
            switch (rxExtTrigRoute)
            {
                case RxExtTrigRoute.SweepTrigToRxTrig1:
                    // The trigger config handed to the DIF may carry a card-cage line type that
                    // the caller swapped in for this call only.
                    m_T2DifTrigger.SetupDifOutputSignal(trigConfig, DifTrigger.DifOutputSignal.SweepTrig);
                    ml_RxTrig1Sel.Set(0);
                    break;

                case RxExtTrigRoute.SweepArmToRxTrig2:
                    m_T2DifTrigger.SetupDifOutputSignal(trigConfig, DifTrigger.DifOutputSignal.SweepArm);
                    ml_RxTrig2Sel.Set(1);
                    break;

                case RxExtTrigRoute.GateArmToRxTrig3:
                    m_T2DifTrigger.SetupDifOutputSignal(trigConfig, DifTrigger.DifOutputSignal.GateArm);
                    ml_RxTrig3Sel.Set(2);
                    break;

                case RxExtTrigRoute.Off:
                default:
                    break;
            }
        }

        private void SetupWBBurstTrigger(SacqTriggerConfig trigConfig)
        {
            // When the burst trigger hardware is absent, nothing is changed, including
            // m_WBBurstTrigLine.
            if (m_WBBurstTrigger != null)
            {
                m_WBBurstTrigger.RelBctTriggerEnable = false;
                m_WBBurstTrigger.SetRFBurstTriggerLevel(trigConfig.TriggerLevel);

                m_WBBurstTrigLine = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(Name);
                trigConfig.CurrentCardCageTrigger = m_WBBurstTrigLine;
                switch (m_WBBurstTrigLine)
                {
                    case SharedCardCageTrigger.TrigLine_0:
                        m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.Out0;
                        break;

                    case SharedCardCageTrigger.TrigLine_1:
                        m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.Out1;
                        break;

                    default:
                        m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.NoOut;
                        m_WBBurstTrigger.ResetRFBurstTriggerDac();
                        break;
                }
            }
        }

        private void ClearWBBurstTrigger(SacqTriggerConfig trigConfig)
        {
            // Runs only while no card-cage line is held. This keeps a line granted in
            // SetupRxExtTrigRoute in place until ShutdownTrigger releases it and clears the flag.
            if (m_WBBurstTrigger != null && !m_IsWBBurstTrig)
            {
                m_WBBurstTrigger.ResetRFBurstTriggerDac();
                m_WBBurstTrigger.RelBctTriggerEnable = false;

                m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.NoOut;
                m_IsWBBurstTrig = false;
                trigConfig.CurrentCardCageTrigger = SharedCardCageTrigger.TrigLine_None;
            }
        }
    }
}
