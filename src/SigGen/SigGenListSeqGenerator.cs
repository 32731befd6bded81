/*
 * Runs a list-sequence signal generator. It looks up a list-sequence source at bind time and works
 * out one calibration result per configured segment. It then programs the source's step sequencer
 * and, when an external switch box is present, the box's Tx path sequence alongside it. The calls
 * must come in order: Bind, Init, PreConfigure (stores the config), Configure (reads the config
 * and fills then clears the shared result array), then ArmTrigger. The two setup actions may run
 * on separate threads, and both only read the shared config and result array.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.Logging;

namespace HADS.SigGen
{
    public class SigGenListSeqGenerator : SigGenBaseGenerator
    {
        /// <summary>
        /// Filled by Configure before either setup action runs and set back to null afterwards,
        /// even when setup fails, so it is only non-null during Configure.
        /// </summary>
        private CRFSCalibrationResult[] m_currentResultArray = null;
        /// <summary>
        /// Configure hands both actions to Parallel.Invoke when external devices are used;
        /// otherwise it calls only the source action.
        /// </summary>
        private System.Action[] m_parallelSetupActions;
        private SigGenListSeqFeldsparSource m_SigGenListSeqFeldsparSource = null;

        public SigGenListSeqGenerator()
        {
            m_parallelSetupActions = new System.Action[] {
                this.ParallelConfigureSource,
                this.ParallelConfigureExtSwitch
            };
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // The same instance goes into the base-class field so base code drives this source. If
            // the stored hardware has another type, the cast throws; a null stays null, and Init
            // then marks the hardware invalid.
            m_SigGenBaseFeldsparSource = m_SigGenListSeqFeldsparSource = (SigGenListSeqFeldsparSource)hwMgr.GetHardware("SigGenListSeqFeldsparSource");
        }

        public override void Init()
        {
            base.Init();
            if (m_SigGenListSeqFeldsparSource == null || !m_SigGenListSeqFeldsparSource.ValidHardware)
            {
                // ANDing with false always gives false, so this step can only clear validity,
                // never set it.
                m_ValidHardware = m_ValidHardware & false;
            }
        }

        public override SigGenReturnCode PreviewSetup(SigGenBaseConfig config, SigGenBaseResult result)
        {
            return SigGenReturnCode.Success;
        }

        public override SigGenReturnCode PreConfigure(SigGenBaseConfig config, SigGenBaseResult result, Agilent.Physics.AbortHandler abortHandler)
        {
            SigGenReturnCode retCode = SigGenReturnCode.Success;
            // Configure and ArmTrigger read these stored values, so this method must run before
            // them.
            m_Config = config;
            m_Result = result;
            m_SigGenBaseFeldsparSource.ResetState();
            m_SigGenTrigger.ShutdownTrigger();
            return retCode;
        }

        public override SigGenReturnCode Configure(Agilent.Physics.AbortHandler abortHandler)
        {
            SigGenReturnCode retCode = SigGenReturnCode.Success;
            try
            {
                // The first segment alone decides whether external devices are used for the whole
                // list; an empty list throws here, and that becomes Failure below.
                var firstSegmentInfo = m_Config.SourceSegmentInfoList[0];
                bool useExternalDevices = (m_RFIO8Control != null) && firstSegmentInfo.UseExternalSwitchBox;
                m_CRFSCalibrator.CheckTempComp(useExternalDevices);
                // This must come before the setup actions, since both index into the array by
                // segment.
                m_currentResultArray = CalculateResultList();
                if (useExternalDevices)
                {
                    // Invoke returns only after both actions finish; an exception from either
                    // comes out wrapped in an AggregateException and lands in the catch below.
                    System.Threading.Tasks.Parallel.Invoke(m_parallelSetupActions);
                }
                else
                {
                    ParallelConfigureSource();
                }
            }
            catch (Exception)
            {
                // Any exception becomes Failure without being rethrown; the setup methods have
                // already traced and reported their own errors.
                retCode = SigGenReturnCode.Failure;
            }
            m_currentResultArray = null;
            return retCode;
        }

        public override SigGenReturnCode ArmTrigger(Agilent.Physics.AbortHandler abortHandler)
        {
            // The section indices are read from the source after Configure has programmed it.
            return m_SigGenDmaThread.StartCS(m_Config.RepeatCount,
                                             m_SigGenListSeqFeldsparSource.CSMainSectionIndex,
                                             m_SigGenListSeqFeldsparSource.CSLoopbackSectionIndex,
                                             m_SigGenListSeqFeldsparSource.CSEndSectionIndex);
        }

        public override SigGenReturnCode SetupTrigger(Agilent.Physics.AbortHandler abortHandler)
        {
            return SigGenReturnCode.Success;
        }

        public override SigGenReturnCode VerifyTrigger(Agilent.Physics.AbortHandler abortHandler)
        {
            return SigGenReturnCode.Success;
        }

        public override SigGenReturnCode RetrieveResults(Agilent.Physics.AbortHandler abortHandler)
        {
            return SigGenReturnCode.Success;
        }

        public override SigGenReturnCode PostConfigure()
        {
            return SigGenReturnCode.Success;
        }

        /// <summary>
        /// Result i belongs to segment i; for example, 3 segments give a 3-entry array that the
        /// sequencer loop walks in step.
        /// </summary>
        private CRFSCalibrationResult[] CalculateResultList()
        {
            int segmentCount = m_Config.SourceSegmentInfoList.Count;
            CRFSCalibrationResult[] resultList = new CRFSCalibrationResult[segmentCount];
            for (int stepIndex = 0; stepIndex < segmentCount; stepIndex++)
            {
                CWSourceSegmentInfo segmentInfo = m_Config.SourceSegmentInfoList[stepIndex];
                resultList[stepIndex] = m_CRFSCalibrator.GetCalibrationResult(segmentInfo);
            }

            return resultList;
        }

        private void ParallelConfigureSource()
        {
            SigGenReturnCode retCode = SigGenReturnCode.Success;
            try
            {
                m_SigGenTrigger.InitTrigInTrigOut(m_Config);

                // Routing and GPS switching follow the first segment only, not each step.
                CRFSourceRFIO rfPathOut = m_Config.SourceSegmentInfoList[0].RFPath;
                if (m_RFIOControl != null)
                    m_RFIOControl.SetupSrcRfPathOut(rfPathOut);

                if (m_FeGpsRouting != null)
                {
                    if (m_Config.SourceSegmentInfoList[0].UseExternalGpsOut)
                        m_FeGpsRouting.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    else
                        m_FeGpsRouting.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                }
                int nSteps = m_currentResultArray.Length;
                // The step count is set first, then sequencer mode, then Begin, then each step is
                // programmed, and End closes it with the same count.
                m_CRFSHardware.SetNumberOfSetpoints(nSteps);
                m_CRFSHardware.ApplySequencerMode(true);
                m_CRFSHardware.ProgramPrestoSequencerBegin();
                for (int currentSetpointStep = 0; currentSetpointStep < nSteps; currentSetpointStep++)
                {
                    bool isFirst = currentSetpointStep == 0;
                    // Each step selects its hardware state index before SetupStep writes that
                    // segment's settings; only step 0 is flagged as first.
                    m_CRFSHardware.SetHardwareState(currentSetpointStep);
                    var segment = m_Config.SourceSegmentInfoList[currentSetpointStep];

                    var result = m_currentResultArray[currentSetpointStep];
                    m_CRFSHardware.SetupStep(segment, result, isFirst);
                }
                m_CRFSHardware.ProgramPrestoSequencerEnd(100, nSteps);
                retCode = SetupFeldsparSource();
            }
            catch (Exception ex)
            {
                PhysicsTrace.TraceException("SigGenListSeqGenerator::ParallelConfigureSource", ex);
                this.insertError(ReportEnumType.Report_Failure, ex.Message.ToString());
                // Rethrown so that Configure, or Parallel.Invoke, sees the failure.
                throw ex;
            }
            // A non-success code from SetupFeldsparSource becomes an exception here, outside the
            // try, so it is not traced or reported above.
            if (retCode != SigGenReturnCode.Success)
                throw new Exception("SetupFeldsparSource() error");
        }

        private void ParallelConfigureExtSwitch()
        {
            try
            {
                // With external GPS out, all Tx outputs are switched off and no sequence is
                // loaded.
                if (m_Config.SourceSegmentInfoList[0].UseExternalGpsOut)
                {
                    m_RFIO8Control.SetupTxAllOff();
                }
                else
                {
                    int nSteps = m_currentResultArray.Length;
                    var hasMultipleSegment = nSteps > 1;
                    if (hasMultipleSegment)
                        m_RFIO8Control.SetTxSequenceBegin();

                    // The first segment's path is written directly; for a single segment this is
                    // the only setting, with no sequence begin or end.
                    m_RFIO8Control.SetupTxPathOut(m_currentResultArray[0].ExternalTxOutOn,
                        m_currentResultArray[0].ExternalTxAttenStep,
                        m_currentResultArray[0].ExternalTxLowPowerPath);

                    if (hasMultipleSegment)
                    {
                        var hasRepeatOnceAndStop = m_Config.RepeatCount != 0;
                        m_RFIO8Control.LoadTxSequenceSteps(m_currentResultArray, hasRepeatOnceAndStop);
                        // With RepeatCount 0, 4 segments give last step 2; with any nonzero
                        // RepeatCount, they give 3.
                        var lastStepNumber = (uint)(nSteps - (hasRepeatOnceAndStop ? 1 : 2));
                        m_RFIO8Control.SetTxSequenceEnd(lastStepNumber, hasRepeatOnceAndStop);
                    }
                }
            }
            catch (Exception ex)
            {
                PhysicsTrace.TraceException("SigGenListSeqGenerator::ParallelConfigureExtSwitch", ex);
                this.insertError(ReportEnumType.Report_Failure, ex.Message.ToString());
                throw ex;
            }
        }
    }
}
