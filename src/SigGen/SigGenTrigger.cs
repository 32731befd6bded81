/*
 * Drives the trigger hardware around a signal-generator source. It claims shared card-cage lines
 * for trigger in and out, sets trigger-board muxes and edge polarity, and picks the source's
 * trigger mode from the first requested step. It also chooses which marker feeds trigger generator
 * 0. The calls depend on each other in order: Bind finds the hardware, Init takes the source API
 * and generator 0's mask, InitTrigInTrigOut claims and routes lines, SetupTrigger and
 * SetTriggerOut program the source, and ShutdownTrigger releases the lines. Cached trigger source,
 * output and selection fields link these calls, and user register 2 records the mode for SwTrigger
 * to read back.
 */
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics;
using HADS.SigAcq;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS.SigGen
{
    public class SigGenTrigger : LogicalMeasHW
    {
        /// <summary>
        /// These names are passed to the shared trigger manager both when InitTrigInTrigOut
        /// requests a line and when ShutdownTrigger releases it.
        /// </summary>
        public static string SigGenTrigIn = "SigGenTrigIn";
        public static string SigGenTrigOut = "SigGenTrigOut";

        /// <summary>
        /// Both are bound in Bind and must be non-null there. InitTrigInTrigOut sets both to 0,
        /// then sets the one matching the claimed output line to 1.
        /// </summary>
        public Latch SrccTrig1OutMux;
        public Latch SrccTrig2OutMux;

        private SourceApiWrapper m_SourceWrapper = null;
        private Source m_SourceApi = null;
        private T2DifTrigger m_T2DifTrigger = null;
        private SharedTriggerManager m_SharedTrigMgr = null;
        private FeTriggerOutRouter m_FeTriggerOutRouter = null;
        /// <summary>
        /// Stays None until InitTrigInTrigOut claims a line, and ShutdownTrigger resets it to None.
        /// Both SetupTrigger overloads read the in line to choose the external trigger select.
        /// </summary>
        private SharedCardCageTrigger m_SharedCCTrigInLine = SharedCardCageTrigger.None;
        private SharedCardCageTrigger m_SharedCCTrigOutLine = SharedCardCageTrigger.None;
        /// <summary>
        /// Captured from trigger generator 0 in Init. SetTriggerOut and ClearTriggerOut write
        /// marker bits through this reference before an Apply.
        /// </summary>
        private SourceMarkMask m_MoonstoneTrig0Mask;

        /// <summary>
        /// SetupTrigger caches these four values from the first source step. The parameterless
        /// SetTriggerOut and the mask and polarity choices in the three-argument overload consume
        /// them.
        /// </summary>
        private CRFSTriggerSource m_TrigSrc = CRFSTriggerSource.NoTrigWaitOrIQDACData;
        private CRFSTriggerOutput m_TrigOut = CRFSTriggerOutput.NoTrigger;
        private CRFSTriggerOutSelection m_TriggerOutSelection;
        private byte m_UserDefinedDataMarkRouting;
        private short m_MarkerPolarity;

        public SigGenTrigger()
        {
            m_T2DifTrigger = null;
            m_SourceApi = null;
            m_SharedTrigMgr = null;
            m_SharedCCTrigInLine = SharedCardCageTrigger.None;
            m_SharedCCTrigOutLine = SharedCardCageTrigger.None;
            m_TrigSrc = CRFSTriggerSource.NoTrigWaitOrIQDACData;
            m_TrigOut = CRFSTriggerOutput.NoTrigger;
        }

        public SharedCardCageTrigger SharedCCTrigOutLine
        {
            get { return m_SharedCCTrigOutLine; }
        }

        /// <summary>
        /// Looks hardware up by name; the as casts give null for a missing or differently typed
        /// object. Only the front-end router is optional, because InitTrigInTrigOut checks it for
        /// null; the trigger board and source wrapper are used later without checks.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_T2DifTrigger = hwMgr.GetHardware("DifTrigger") as T2DifTrigger;
            m_SourceWrapper = hwMgr.GetHardware("SourceApiWrapper") as SourceApiWrapper;
            m_SharedTrigMgr = SharedTriggerManager.Instance;
            m_FeTriggerOutRouter = hwMgr.GetHardware("FeTriggerOutRouter") as FeTriggerOutRouter;

            SrccTrig1OutMux.Bind(hwMgr);
            SrccTrig2OutMux.Bind(hwMgr);
        }

        /// <summary>
        /// Must follow Bind. It takes the source API from the wrapper, captures generator 0's mask,
        /// and resets output selection, data-mark routing and marker polarity to their neutral
        /// values.
        /// </summary>
        public override void Init()
        {
            if (null != m_SourceWrapper)
            {
                m_SourceApi = m_SourceWrapper.SourceApi;
            }

            m_MoonstoneTrig0Mask = m_SourceApi.TriggerGenerator[0].Mask;
            m_TriggerOutSelection = CRFSTriggerOutSelection.SequenceOrUserData;
            m_UserDefinedDataMarkRouting = 0;
            m_MarkerPolarity = 0;
        }
 
        /// <summary>
        /// Resets both output muxes and the rear-panel trigger-2 mux to 0 and sets input polarity.
        /// It claims an input line when an external or receiver trigger is used, then scans the
        /// segments for marker outputs to decide whether to claim an output line. At least one
        /// segment is required, because the selection is read from segment 0 at the end.
        /// </summary>
        public void InitTrigInTrigOut(SigGenBaseConfig sigGenConfig)
        {
            bool found = false;
            bool foundT2DMarker = false;
            int numSteps = sigGenConfig.SourceSegmentInfoList.Count;

            SrccTrig1OutMux.Set(0);
            SrccTrig2OutMux.Set(0);
            m_T2DifTrigger.SetRearPanelTrig2Mux(0);

            SetTriggerInPolarity(sigGenConfig.TrigInPolarity);
            // The external trigger wins when both flags are set: its line gets mux value 2 and an
            // ExtTrig2 level of 1.2. Otherwise the receiver path gets mux value 4.
            if (sigGenConfig.ExtTrigInUsed || sigGenConfig.RcvrTrigInUsed)
            {
                m_SharedCCTrigInLine = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(SigGenTrigIn);
                m_T2DifTrigger.SetCardCageTrigEnable(m_SharedCCTrigInLine, true);
                if (sigGenConfig.ExtTrigInUsed)
                {
                    m_T2DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig2, 1.2);
                    m_T2DifTrigger.SetCardCageTrigMux(m_SharedCCTrigInLine, 2);
                }
                else
                {
                    m_T2DifTrigger.SetCardCageTrigMux(m_SharedCCTrigInLine, 4);
                }
            }

            SetTriggerOutPolarity(sigGenConfig.TrigOutPolarity);
            // A data-marker step sets both flags and stops the scan. A marker-bit step sets only
            // found and the scan continues, so a later data marker still sets foundT2DMarker.
            // Example: [MarkerBit, DataMarker] ends with both true, while [MarkerBit] alone claims
            // the out line but leaves the rear-panel mux at 0.
            for (int iSegment = 0; iSegment < numSteps; iSegment++)
            {
                if (sigGenConfig.SourceSegmentInfoList[iSegment].RequestedSourceStep.TriggerOut == CRFSTriggerOutput.TrigOutDataMarker)
                {
                    found = true;
                    foundT2DMarker = true;
                    break;
                }
                else if (sigGenConfig.SourceSegmentInfoList[iSegment].RequestedSourceStep.TriggerOut == CRFSTriggerOutput.TrigOutMarkerBit)
                {
                    found = true;
                }
            }

            if (found)
            {
                // Generator 0's mask is cleared and applied, with a stretch of 2000, before the
                // output line is enabled. No marker reaches the line until SetTriggerOut sets mask
                // bits.
                m_SourceApi.TriggerGenerator[0].Stretch = 2000;
                m_SourceApi.TriggerGenerator[0].Mask.Mask = 0;
                m_SourceApi.Apply();

                m_SharedCCTrigOutLine = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(SigGenTrigOut);
                m_T2DifTrigger.SetCardCageTrigEnable(m_SharedCCTrigOutLine, true);
                // Each line picks its own output mux, front-end router source and, only with a
                // data marker, rear-panel mux value (3 for Trig1, 4 for Trig2). Any other line
                // value leaves routing untouched.
                switch (m_SharedCCTrigOutLine)
                {
                    case SharedCardCageTrigger.Trig1:
                        SrccTrig1OutMux.Set(1);
                        if (foundT2DMarker)
                        {
                            m_T2DifTrigger.SetRearPanelTrig2Mux(3);
                        }

                        if (m_FeTriggerOutRouter != null)
                        {
                            m_FeTriggerOutRouter.MpaAuxIn1TrigSource = FeTriggerOutRouter.FeTriggerSource.CcTRIG_1;
                        }
                        break;
                    case SharedCardCageTrigger.Trig2:
                        SrccTrig2OutMux.Set(1);
                        if (foundT2DMarker)
                        {
                            m_T2DifTrigger.SetRearPanelTrig2Mux(4);
                        }

                        if (m_FeTriggerOutRouter != null)
                        {
                            m_FeTriggerOutRouter.MpaAuxIn1TrigSource = FeTriggerOutRouter.FeTriggerSource.CcTRIG_2;
                        }
                        break;
                    default:
                        break;
                }
            }
            // Stored for the two-argument SetTriggerOut, which forwards it as the selection.
            m_TriggerOutSelection = sigGenConfig.SourceSegmentInfoList[0].RequestedSourceStep.TriggerOutSelection;
        }

        /// <summary>
        /// For each line it sets the mux to 0, disables the line and releases it under the name
        /// used to request it. It then returns the line fields and cached trigger state to the
        /// constructor's defaults, so a later InitTrigInTrigOut starts fresh.
        /// </summary>
        public void ShutdownTrigger()
        {
            m_T2DifTrigger.SetCardCageTrigMux(m_SharedCCTrigInLine, 0);
            m_T2DifTrigger.SetCardCageTrigEnable(m_SharedCCTrigInLine, false);
            m_T2DifTrigger.SetCardCageTrigMux(m_SharedCCTrigOutLine, 0);
            m_T2DifTrigger.SetCardCageTrigEnable(m_SharedCCTrigOutLine, false);
            m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(SigGenTrigIn, m_SharedCCTrigInLine);
            m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(SigGenTrigOut, m_SharedCCTrigOutLine);
            m_SharedCCTrigInLine = SharedCardCageTrigger.None;
            m_SharedCCTrigOutLine = SharedCardCageTrigger.None;
            m_TrigSrc = CRFSTriggerSource.NoTrigWaitOrIQDACData;
            m_TrigOut = CRFSTriggerOutput.NoTrigger;
            m_TriggerOutSelection = CRFSTriggerOutSelection.SequenceOrUserData;
        }

        /// <summary>
        /// Programs the source from the first segment's step only. It caches that step's trigger
        /// source, output, data-mark routing and marker polarity for later SetTriggerOut calls.
        /// </summary>
        public void SetupTrigger(SigGenBaseConfig sigGenConfig)
        {
            Agilent.SAPhysics.CRFSPlay.TimeStepData firstTimeStep = sigGenConfig.SourceSegmentInfoList[0].RequestedSourceStep;

            m_TrigSrc = firstTimeStep.TriggerSource;
            m_TrigOut = firstTimeStep.TriggerOut;
            m_UserDefinedDataMarkRouting = firstTimeStep.UserDefinedDataMarkRouting;
            m_MarkerPolarity = (short)firstTimeStep.MarkerPolarity;
            switch (m_TrigSrc)
            {
                case CRFSTriggerSource.NoTrigWaitOrIQDACData:
                    m_SourceApi.TriggerSource = Agilent.CommonBaseband.HWControl.Source.TrigSource.Continuous;
                    break;

                // Level or Edge Input Atrigger
                case CRFSTriggerSource.LevelTrigger:
                case CRFSTriggerSource.EdgeTrigger:
                    m_SourceApi.TriggerSource = Agilent.CommonBaseband.HWControl.Source.TrigSource.InternalDAC;
                    // Uses the input line claimed in InitTrigInTrigOut. With None, the external
                    // trigger select keeps its previous value.
                    switch (m_SharedCCTrigInLine)
                    {
                        case SharedCardCageTrigger.Trig1:
                            m_SourceApi.ExternalTriggerSelect = Source.ExternalTrigger.ExtTrig1;
                            break;
                        case SharedCardCageTrigger.Trig2:
                            m_SourceApi.ExternalTriggerSelect = Source.ExternalTrigger.ExtTrig2;
                            break;
                    }
                    break;

                // Repeated Loop
                case CRFSTriggerSource.RepeatedLoop:
                    m_SourceApi.TriggerSource = Agilent.CommonBaseband.HWControl.Source.TrigSource.ControlMarker;
                    break;
            }

            // User register 2 records the mode: 1 for a repeated loop, 2 for no trigger wait, 0
            // for level or edge. SwTrigger acts only when it reads back 1.
            if (m_TrigSrc == CRFSTriggerSource.RepeatedLoop)
            {
                m_SourceApi.WriteUserRegister(2, 1);
            }
            else if (m_TrigSrc == CRFSTriggerSource.NoTrigWaitOrIQDACData)
            {
                m_SourceApi.WriteUserRegister(2, 2);
            }
            else
            {
                m_SourceApi.WriteUserRegister(2, 0);
            }

            // With no trigger wait, the output mask is programmed here before Apply. For the other
            // sources it is left to the parameterless SetTriggerOut.
            if (m_TrigSrc == CRFSTriggerSource.NoTrigWaitOrIQDACData)
            {
                SetTriggerOut(m_TrigOut, CRFSTriggerSource.NoTrigWaitOrIQDACData);
            }

            m_SourceApi.Apply();
        }

        /// <summary>
        /// Does nothing for NoTrigWaitOrIQDACData, because SetupTrigger has already set that
        /// output. For other sources it applies the cached output and source using the stored
        /// selection.
        /// </summary>
        public void SetTriggerOut()
        {
            if (m_TrigSrc != CRFSTriggerSource.NoTrigWaitOrIQDACData)
            {
                SetTriggerOut(m_TrigOut, m_TrigSrc);
                m_SourceApi.Apply();
            }
        }

        /// <summary>
        /// Zeros every bit of generator 0's mask, so no marker drives the trigger output until
        /// SetTriggerOut sets bits again.
        /// </summary>
        public void ClearTriggerOut()
        {
            m_MoonstoneTrig0Mask.Mask = 0;
            m_SourceApi.Apply();
        }

        /// <summary>
        /// Acts only when register 2 reads 1, the repeated-loop mode. It reads FPGA status first,
        /// aborts, then decides how to restart from the status read before the abort.
        /// </summary>
        public void SwTrigger()
        {
            if (m_SourceApi.ReadUserRegister(2) == 1)
            {
                int fpgaStatus = m_SourceApi.TxFpga.Status.Read();
                m_SourceApi.TxFpga.Command.Write((int)SourceCommand.Abort);
                // With status bit 0x10 set it restarts directly. Otherwise, if bit 0x20 is set,
                // user register 3 chooses the restart; any value other than 1 or 2 leaves the
                // source aborted.
                if ((fpgaStatus & 0x10) != 0)
                {
                    m_SourceApi.TxFpga.Command.Write((int)SourceCommand.Start);
                }
                else if ((fpgaStatus & 0x20) != 0)
                {
                    int frontPanel;
                    frontPanel = m_SourceApi.ReadUserRegister(3);
                    switch (frontPanel)
                    {
                        case 1:
                            m_SourceApi.TxFpga.Command.Write((int)SourceCommand.Start);
                            break;
                        case 2:
                            // Starts through the API, polls status until bit 0x10 is set or the
                            // delay set to 2 expires, and then starts once more either way.
                            m_SourceApi.Command(SourceCommand.Start);
                            bool frontPanelMaxWaitDone = false;
                            DelayTimer frontPanelMaxWaitTimer = new DelayTimer();
                            frontPanelMaxWaitTimer.SetDelay((2));
                            do
                            {
                                fpgaStatus = m_SourceApi.TxFpga.Status.Read();
                                frontPanelMaxWaitDone = frontPanelMaxWaitTimer.DelayDone();
                            } while (((fpgaStatus & 0x10) == 0) && (!frontPanelMaxWaitDone));
                            m_SourceApi.Command(SourceCommand.Start);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the trigger source directly. It clears the User1 mask, selects the trigger mode
        /// and the matching User1 marker bit, applies, clears pending trigger events, then writes
        /// register 2 with the same 1/2/0 values as the other overload. It does not cache
        /// trigSource, so the parameterless SetTriggerOut still uses the value SetupTrigger(config)
        /// stored.
        /// </summary>
        public void SetupTrigger(CRFSTriggerSource trigSource)
        {
            m_SourceApi.Signal.User1.Mask = 0;

            switch (trigSource)
            {
                case CRFSTriggerSource.NoTrigWaitOrIQDACData:
                    m_SourceApi.TriggerSource = Agilent.CommonBaseband.HWControl.Source.TrigSource.Continuous;
                    m_SourceApi.Signal.User1.Mask = 0;
                    break;

                // Level or Edge Input Atrigger
                case CRFSTriggerSource.LevelTrigger:
                case CRFSTriggerSource.EdgeTrigger:
                    m_SourceApi.TriggerSource = Agilent.CommonBaseband.HWControl.Source.TrigSource.InternalDAC;
                    switch (m_SharedCCTrigInLine)
                    {
                        case SharedCardCageTrigger.Trig1:
                            m_SourceApi.ExternalTriggerSelect = Source.ExternalTrigger.ExtTrig1;
                            break;
                        case SharedCardCageTrigger.Trig2:
                            m_SourceApi.ExternalTriggerSelect = Source.ExternalTrigger.ExtTrig2;
                            break;
                    }
                    m_SourceApi.Signal.User1.TrigMark = 1;
                    break;

                // Repeated Loop
                case CRFSTriggerSource.RepeatedLoop:
                    m_SourceApi.TriggerSource = Agilent.CommonBaseband.HWControl.Source.TrigSource.ControlMarker;
                    m_SourceApi.Signal.User1.CtrlMark = 1;
                    break;
            }

            m_SourceApi.Apply();
            // Events are cleared after Apply, so a trigger event left from before this setup does
            // not satisfy a later WaitForTrigger.
            m_SourceApi.ClearEvents(SourceEvent.Trigger);

            if (trigSource == CRFSTriggerSource.RepeatedLoop)
            {
                m_SourceApi.WriteUserRegister(2, 1);
            }
            else if (trigSource == CRFSTriggerSource.NoTrigWaitOrIQDACData)
            {
                m_SourceApi.WriteUserRegister(2, 2);
            }
            else
            {
                m_SourceApi.WriteUserRegister(2, 0);
            }
        }

        /// <summary>
        /// Blocks on the source trigger event only for sources that wait for a trigger; continuous
        /// mode returns at once.
        /// </summary>
        public void WaitForTrigger(CRFSTriggerSource trigSource)
        {
            if (trigSource != CRFSTriggerSource.NoTrigWaitOrIQDACData)
            {
                m_SourceApi.WaitForEvent(SourceEvent.Trigger);
            }
        }

        public void SetTriggerOut(CRFSTriggerOutput trigOut, CRFSTriggerSource trigSource)
        {
            SetTriggerOut(trigOut, trigSource, m_TriggerOutSelection);
        }

        /// <summary>
        /// With SequenceOrUserData, it sets the mask bit for the trigger source (sequence, control
        /// or trigger marker) on top of existing bits. With UserDefinedDataMark, it routes one
        /// data-mark bit chosen by the cached routing byte, and NoTrigger zeros the mask. Only the
        /// data-mark path calls Apply here, so other callers apply afterwards.
        /// </summary>
        public void SetTriggerOut(CRFSTriggerOutput trigOut, CRFSTriggerSource trigSource, CRFSTriggerOutSelection trigOutSelection)
        {
            bool useUserDefinedDataMarkRouting = false;

            if (trigOut != CRFSTriggerOutput.NoTrigger)
            {

                if (trigOutSelection == CRFSTriggerOutSelection.SequenceOrUserData)
                {
                    switch (trigSource)
                    {
                        case CRFSTriggerSource.NoTrigWaitOrIQDACData:
                            m_MoonstoneTrig0Mask.SequenceMark = 1;
                            break;

                        case CRFSTriggerSource.RepeatedLoop:
                            m_MoonstoneTrig0Mask.CtrlMark = 1;
                            break;

                        case CRFSTriggerSource.LevelTrigger:
                        case CRFSTriggerSource.EdgeTrigger:
                            m_MoonstoneTrig0Mask.TrigMark = 1;
                            break;
                        default:
                            break;
                    }
                }
                else if (trigOutSelection == CRFSTriggerOutSelection.UserDefinedDataMark)
                {
                    useUserDefinedDataMarkRouting = true;

                }
            }
            else
            {
                m_MoonstoneTrig0Mask.Mask = 0;
            }

            if (useUserDefinedDataMarkRouting)
            {
                // Routing 1 to 4 selects data-mark bit routing minus 1, and the polarity bit at
                // the same position picks the output polarity. Example: routing 3 gives DataMark
                // 0b100, and polarity 0b0100 has that bit set, so the output is PositiveGoing.
                // Routing 0 or above 4 clears the mask instead.
                if (m_UserDefinedDataMarkRouting >= 1 && m_UserDefinedDataMarkRouting <= 4)
                {
                    m_MoonstoneTrig0Mask.DataMark = (byte)(1 << (m_UserDefinedDataMarkRouting - 1));
                    m_SourceApi.TriggerGenerator[0].Level = true;
                    m_SourceApi.TriggerGenerator[0].Stretch = 0;

                    TriggerOutPolarity markerPolarity = (((m_MarkerPolarity >> (m_UserDefinedDataMarkRouting - 1)) & 0x1) != 0 ? TriggerOutPolarity.PositiveGoing : TriggerOutPolarity.NegativeGoing);
                    SetTriggerOutPolarity(markerPolarity);
                    m_SourceApi.Apply();
                }
                else
                {
                    m_MoonstoneTrig0Mask.Mask = 0;
                }
            }
        }

        /// <summary>
        /// Positive and any unlisted slope write edge value 0; Negative writes 1.
        /// </summary>
        private void SetTriggerInPolarity(TriggerSlope trigPolarity)
        {
            switch (trigPolarity)
            {
                case TriggerSlope.Positive:
                    m_SourceApi.TxFpga.SyncControl.TrigEdge = 0;
                    break;
                case TriggerSlope.Negative:
                    m_SourceApi.TxFpga.SyncControl.TrigEdge = 1;
                    break;
                default:
                    m_SourceApi.TxFpga.SyncControl.TrigEdge = 0;
                    break;
            }
        }

        /// <summary>
        /// PositiveGoing sets Invert and NegativeGoing clears it; any other value leaves Invert as
        /// it was.
        /// </summary>
        private void SetTriggerOutPolarity(TriggerOutPolarity trigPolarity)
        {
            switch (trigPolarity)
            {
                case TriggerOutPolarity.NegativeGoing:
                    m_SourceApi.TriggerGenerator[0].Invert = false;
                    break;
                case TriggerOutPolarity.PositiveGoing:
                    m_SourceApi.TriggerGenerator[0].Invert = true;
                    break;
            }
        }
    }
}
