/*
 * Programs a swept LO synthesizer: lists of LO segments become per-segment latch writes for a
 * segment controller and a fractional-N unit, with transition segments inserted so that band,
 * loop-mode and frequency changes happen in steps. PostPreviewFullSweep inserts transitions and
 * runs FinalLOsettings; InitializeFullSweep flattens the segments, calls ProgramLOController,
 * builds the page table and starts the controller, retrying after exceptions; InitNewSweep loads
 * each sweep segment's step and nudges the controller when gated. Bind attaches the latches and
 * the pretune calibration handler that Init and later calls write. m_FirstSegmentIndex, m_Steps
 * and m_StartCounter carry state between these calls.
 */
using System;
using System.Collections;
using System.Diagnostics;

using Agilent.Physics.Logging;
using Agilent.Physics.Hardware;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.Interfaces;
using Agilent.SAPhysics.Interfaces13;
using System.Text;
using Agilent.SAPhysics;
using Agilent.Physics;
using System.Collections.Generic;
using System.IO;

namespace HADS
{
    /// <summary>
    ///  HHM 11953 & W 604 LO hardware and segment model
    /// </summary>
    public class CrusherVCOSynthesizer : VCOSynthesizerRev4
    {
        /// <summary>
        /// Init writes 0 and then 1 to this latch, so it sees a low-to-high sequence on every full
        /// Init; Bind attaches it only when the instance name does not contain PredictSettings.
        /// </summary>
        public Latch ControlDCMEnable;
        public Latch ControlPrestoReset;
        /// <summary>
        /// InitNewSweep writes 1 here to nudge the controller forward when it is parked at the end
        /// of the previous gated segment.
        /// </summary>
        public Latch LO_GATE_NUDGE_SSM;
        /// <summary>
        /// Read by InitNewSweep as the controller's segment counter; the code compares the value
        /// minus one with positions in m_StartCounter, so a counter reading of 5 matches segment
        /// position 4.
        /// </summary>
        public Latch LO_SCNTR_VALUE;
        /// <summary>
        /// ProgramLOController writes m_StepStrobeDwell here for nudge gating and 0 otherwise, once
        /// before the segments are loaded.
        /// </summary>
        public Latch LO_STEP_STROBE_DWELL;
        /// <summary>
        /// Written per segment by SetPrescaler with the segment's ModulusSelect, just before that
        /// segment's strobe.
        /// </summary>
        public SclLatch LO_MODULUS_SELECT;
        public SclLatch LO_LOOP_CTRL_PFD_XOR;
        public SclLatch LO_LOOP_CTRL_NARROW_BW;
        public SclLatch LO_LOOP_CTRL_MID_BW;
        /// <summary>
        /// Per-segment value from ProgramLOController: the difference between the calibrated
        /// pretune DAC value and the programmed polynomial's value at the segment end, wrapped into
        /// 15 bits.
        /// </summary>
        public SclLatch PostSwpPDACComp;
        /// <summary>
        /// Written per segment with RefFreqDither; CalcFirstTransitionSegments reads it back to
        /// rebuild the current reference frequency and to capture m_RefDitherValue.
        /// </summary>
        public SclLatch LO_REFERENCE_DITHER;
        /// <summary>
        /// Stays false until CalcFirstTransitionSegments has once taken its untuned path; after
        /// that the current frequency is read back from the hardware, and ProgramLOController may
        /// start skipping the fractional-N setup.
        /// </summary>
        public bool m_tune = false;
        /// <summary>
        /// When true, ProgramLOController writes the PFD encoding into every segment's PFD_XOR bit
        /// and always runs the fractional-N setup, ignoring m_SkipTune.
        /// </summary>
        public bool ForcePFDMode = false;
        /// <summary>
        /// When true, every segment's PretuneLPF field is written as 8 instead of its computed loop
        /// control bandwidth.
        /// </summary>
        public bool ForceWidePLPF = false;
        /// <summary>
        /// When true and ForcePFDMode is false, ProgramLOController skips m_FracN.SetupSweep; after
        /// each setup it is reloaded from m_tune &amp;&amp; !ForcePFDMode, and Init clears it.
        /// </summary>
        public bool m_SkipTune = false;
        /// <summary>
        /// Bandwidth code that LoopControlBandWidth returns for DataAcq segments in RF preselector
        /// step mode, ahead of every other rule there.
        /// </summary>
        protected int m_PLPFRFPreselStepMode = 2;
        /// <summary>
        /// Enables ProgramLOController's flattening of the pretune polynomial to a constant for
        /// short, slow sweeps (VCO span under 12.5 MHz and rate under 6.25e9 Hz/s).
        /// </summary>
        protected bool m_AvoidSteppingPretune = true;
        /// <summary>
        /// Looked up by name in Bind; Init switches its signal on when it was found.
        /// </summary>
        protected SignalConnection m_Ref4800MHzClock = null;
        /// <summary>
        /// Per-coefficient multipliers for the pretune cubic: coefficient k is multiplied by entry
        /// k and rounded. ScalePretuneCoeffs and CalcPDAC both use them, so predicted DAC values
        /// match the quantized latch values; for example a slope of 0.5 becomes 8 in the latch.
        /// </summary>
        static protected int[] m_TuningCoeffsScalingFactor = { 1, 16, 1 << 9, 1 << 16 };
        /// <summary>
        /// Set by CalcFirstTransitionSegments when it turned SuppressUnlockReporting on;
        /// InitializeFullSweep then turns reporting back on after its attempt loop.
        /// </summary>
        protected bool m_AbortedDuringBand1n2Switching = false;
        /// <summary>
        /// When true, ProgramLOController writes m_LOSegments to the debug log; called from
        /// InitializeFullSweep, that table is the one from the previous build because the new table
        /// is made after ProgramLOController returns.
        /// </summary>
        protected bool m_DebugOutputFile = false;
        /// <summary>
        /// Parking frequency for band-switch transition segments whose target segment is in band 1;
        /// CalcFirstTransitionSegments also treats a read-back within 50 MHz of it as an
        /// interrupted switch.
        /// </summary>
        protected static double sm_BandChangeFreq2to1 = 12e09;
        /// <summary>
        /// Parking frequency for band-switch transition segments whose target is band 2, with the
        /// same 50 MHz read-back check in CalcFirstTransitionSegments.
        /// </summary>
        protected static double sm_BandChangeFreq1to2 = 12.2e09;
        /// <summary>
        /// Dwell written to LO_STEP_STROBE_DWELL when nudge gating is used.
        /// </summary>
        protected int m_StepStrobeDwell = 250;

        /// <summary>
        /// Prefix of ScalePretuneCoeffs' range exception; InitializeFullSweep searches exception
        /// messages for it and rethrows instead of retrying, since a bad coefficient fails the same
        /// way on every attempt.
        /// </summary>
        protected string m_PretuneDacErrorString = "Error in the LO Pretune DAC coefficients:";
        /// <summary>
        /// ItemChanged handler for the pretune calibration file: stores each changed value at its
        /// index, so FindPretuneCoeffs picks it up on the next programming pass. Indices outside
        /// 0..11 throw.
        /// </summary>
        protected virtual void VCOPretuneCalCrusher3PointRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;
            m_PretuneCoefficients[index] = value;
        }
        /// <summary>
        /// Number of pretune time constants used for the cycle-slip timer of non-Transition
        /// segments; Transition segments use one.
        /// </summary>
        protected int m_nTimeConstants = 10;
        /// <summary>
        /// Position of the last XOR, fine-tuned segment in the leading transition list; used as the
        /// hop start and start counter when the sweep begins and as the target of the final
        /// retrace.
        /// </summary>
        protected int m_FirstSegmentIndex = 0;
        /// <summary>
        /// Three bands of four cubic coefficients each; FindPretuneCoeffs reads entries 4·(band−1)
        /// to 4·(band−1)+3.
        /// </summary>
        protected double[] m_PretuneCoefficients = new double[12];
        /// <summary>
        /// One fractional-N step value per gated DataAcq segment, in segment order; InitNewSweep
        /// writes the entry at the sweep segment's Index.
        /// </summary>
        protected ulong[] m_Steps;
        /// <summary>
        /// Position in the programmed segment array of each gated DataAcq segment, parallel to
        /// m_Steps; InitNewSweep compares the controller's segment counter against these positions.
        /// </summary>
        protected ulong[] m_StartCounter;
        /// <summary>
        /// Counts failed attempts of InitializeFullSweep; zero means the first pass, where no
        /// leading transition segments are rebuilt.
        /// </summary>
        protected int m_NumberOfAttempts;
        protected bool m_SimulateUnlock;

        public CrusherVCOSynthesizer()
        {
            m_SimulateUnlock = false;
            // With AddFinalRetrace on, PostPreviewFullSweep appends a retrace from the last
            // segment back to the first fine-tuned one for qualifying swept sweeps.
            AddFinalRetrace = true;
        }

        public override int VCOPretuneCalFileOffset
        {
            get
            {
                // Equals the number of entries in m_PretuneCoefficients.
                return 12;
            }
        }
        public override int PretuneOffset
        {
            set
            {
                int offsetValue = value;
                // Negative offsets are stored as 16-bit two's complement: -1 becomes 0xFFFF
                // (65535) and -100 becomes 65436; non-negative values are stored unchanged.
                if (value < 0)
                {
                    offsetValue = 0x10000 + value;
                }
                m_iPretuneOffset = offsetValue;
                // Writes the new offset to the DAC at once and checks the tune voltage, allowing
                // up to 100 retries before DirectSetPretuneDAC throws.
                DirectSetPretuneDAC(100);
            }
        }
        /// <summary>
        /// Scales the decay constant of loop bandwidth code 8: with the default 12 it is 12 × 3e-7
        /// = 3.6 µs. Init resets it to 12.
        /// </summary>
        protected double m_R0 = 12;
        /// <summary>
        /// Reference frequency rebuilt in CalcFirstTransitionSegments from SecondLOFreq and the
        /// reference dither latch, used to convert the diagnostic read-back into a frequency.
        /// </summary>
        protected double m_refFreq = 0;

        protected override int ControlFastLock
        {
            set
            {
                // The assigned value is ignored; the fast-lock latch is written with 0 whatever is
                // set.
                ControlFastLockLatch.Set(0);
            }
        }
        protected override ushort InterruptClear
        {
            set
            {
                // Bit 0 is dropped; if no other bit remains, 0xFF is written instead. So 1 and 0
                // both write 0xFF, while 6 writes 6.
                value &= 0xFFFE;
                if (value == 0)
                    InterruptsClearLatch.Set((ushort)0xFF);
                else
                    InterruptsClearLatch.Set(value);
            }
        }
        /// <summary>
        /// Reference dither value read from the hardware in CalcFirstTransitionSegments;
        /// FinalLOsettings gives it to the first segment when reference dither is used.
        /// </summary>
        protected ulong m_RefDitherValue = 0;
        /// <summary>
        /// Resets the software state first, then returns before any hardware write for
        /// PredictSettings instances; otherwise it switches on the reference clock, pulses the DCM
        /// enable, zeroes the step counters and only then runs base.Init.
        /// </summary>
        public override void Init()
        {
            //The LO should assume no state.
            BandLock = -1;
            LOBandLock = -1;

            //Force the PLL into PFD mode when doing the FracN re-tune (used for pure CW use cases)
            ForcePFDMode = false;

            // Force the retune to use a wide PLPF (used when doing wide user CF step sweeps)
            ForceWidePLPF = false;

            m_R0 = 12; //default value of R0 for EXA

            //Check that Crusher hardware does not repeat tune unless
            //the pretune parameters have changed (CW only) - Rev 3
            m_SkipTune = false;


            m_RetraceSpeed = 5e12; //Crusher does a slow retrace before settling on the new tune freq

            // Product family EXA lists two entries in capability slot 2; every other family lists
            // three.
            bool isExa = PathModelOptions.Instance.ProductFamily.Equals("EXA");
            m_Capabilities[2] = isExa ? "SLN,SLM" : "SLW,SLN,SLM"; 
            m_Capabilities[0] = "VCO_EP2";
            
            // We use PredictsSettings to run GoodnessFit.  If we are not calling an ISA instance, we are done and can speed things up by saving all the Latch.Set's we don't need in Init.
            if (Name.IndexOf("PredictSettings") >= 0)
                return;
            else if (m_Ref4800MHzClock != null)
                m_Ref4800MHzClock.SignalOn = true;

            // InitializeFullSweep uses this default both for the start counter and, plus one, for
            // m_FracN.SetSegment.
            m_DefaultStartCounterValue = 0;
            // 0 before 1 so that the enable sees a low-to-high sequence each time Init runs.
            ControlDCMEnable.Set(0);
            ControlDCMEnable.Set(1);
            //Set the Step Rate Count (C1) and Count to zero to avoid default test mode
            StepRateCountLatch.Set(0);
            // Both step count halves are cleared along with the rate count before base.Init runs.
            StepCountLatch.Set(0);
            StepCountMSBLatch.Set(0);
            base.Init();
            Debug.Set(7);
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // Resolved before base.Bind and before the PredictSettings early return, so Init can
            // switch the clock on for every instance that found it.
            m_Ref4800MHzClock = hwMgr.GetHardware("Ref4800MHzToLO") as SignalConnection;

            base.Bind(hwMgr);
            // We use PredictsSettings to run GoodnessFit.  If we are not calling an ISA instance, we are done and can speed things up by saving all the Latch.Set's we don't need in Init.
            if (Name.IndexOf("PredictSettings") >= 0)
                return;

            // These latches are attached only for instances that did not return above; Init and
            // ProgramLOController write them later.
            ControlDCMEnable.Bind(hwMgr);
            ControlPrestoReset.Bind(hwMgr);
            LO_MODULUS_SELECT.Bind(hwMgr);
            LO_LOOP_CTRL_PFD_XOR.Bind(hwMgr);
            LO_LOOP_CTRL_NARROW_BW.Bind(hwMgr);
            LO_LOOP_CTRL_MID_BW.Bind(hwMgr);
            LO_PRETUNE_D2.Bind(hwMgr);
            LO_PRETUNE_D3.Bind(hwMgr);
            LO_STEP_STROBE_DWELL.Bind(hwMgr);
            LO_GATE_NUDGE_SSM.Bind(hwMgr);
            LO_SCNTR_VALUE.Bind(hwMgr);
            PostSwpPDACComp.Bind(hwMgr);
            LO_REFERENCE_DITHER.Bind(hwMgr);

            // The calibration file is looked up by name; when it is not a BasicCalFile the handler
            // is not attached and m_PretuneCoefficients changes only through other callers.
            BasicCalFile vcoPretuneCalCrusher3Point = AlignDataFactory.Instance.
                                GetCalFile("VCOPretuneCalCrusher3Point") as BasicCalFile;

            if (vcoPretuneCalCrusher3Point != null)
                vcoPretuneCalCrusher3Point.ItemChanged +=
                    new BasicCalFile.ItemChangedEventHandler(VCOPretuneCalCrusher3PointRowChanged);
        }

        /// <summary>
        /// Empty, so calling this does nothing for this LO.
        /// </summary>
        public override void CalculateFNPhaseShift()
        {
            //Do Nothing
        }

        public override double LoopIntegratorVoltage
        {
            get
            {
                // Raw ADC count; divided by 4096 and multiplied by 2.5, so a count of 2048 becomes
                // 1.25 V before ADCConvert maps it.
                int rawLoopVoltage = 0;
                AdcLoopIntegratorVoltage.Get(ref rawLoopVoltage);
                double retVoltage = rawLoopVoltage;
                retVoltage = retVoltage * 2.5 / 4096.0;
                retVoltage = ADCConvert(retVoltage);
                return retVoltage;
            }
        }

        /// <summary>
        /// Loads and starts a full sweep with up to three attempts (one when unlock reporting is
        /// suppressed). A failed attempt is logged, and the next one rebuilds the leading
        /// transition segments from the current hardware state through CalcFirstTransitionSegments
        /// with resetAfterUnlock true. Pretune range errors are rethrown at once; exhausting the
        /// attempts throws LO Unlock unless reporting is suppressed.
        /// </summary>
        public override void InitializeFullSweep(IList<SweepSegmentInfo> segments)
        {
            bool lastAttemptSucceeded = false;
            m_NumberOfAttempts = 0;
            int maxAttempts;
            if (SuppressUnlockReporting)
                maxAttempts = 1;
            else
                maxAttempts = 3;

            // Trace marker only; it does not change state.
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, "CrusherVCOSynthesizer::InitializeFullSweep");

            //Reattempt is to get around Transition failing right after band switch due to Changing load sequence of the data in memory.
            while (!lastAttemptSucceeded && m_NumberOfAttempts < maxAttempts)
            {
                // Kept outside the try so each attempt starts from a fresh array.
                LODataAcqSegment[] loSegments = null;
                try
                {
                    // Start the queuing of the buffer bytes to the FPGA.
                    m_BusCtrl.EnableBufferQueue();
                    // The unlock detection logic remembers unlocks between Application Instances.
                    ReportClearUnlock();
                    // Each attempt clears the pretune reset and masks interrupts before any
                    // segment data is queued.
                    ControlPretuneMltReset.Set(0);
                    InterruptEnableMask = 0;

                    // Create a list that will include all the LODataAcqSegments
                    ArrayList loSegmentList = new ArrayList();
                    // For each SweepSegmentInfo, setup its LODataAcqSegments and add
                    // the LODataAcqSegments to loSegmentList.
                    for (int i = 0; i < segments.Count; i++)
                    {
                        // Each SweepSegmentInfo is flattened into loSegmentList in order; Apply is
                        // run on every segment taken.
                        SweepSegmentInfo currentSegment = segments[i];
                        // Marks that a DataAcq segment of this SweepSegmentInfo was reached, after
                        // which every following segment is taken.
                        bool dataAcqSegmentTaken = false;
                        for (int j = 0; j < currentSegment.LOSegments.Count; j++)
                        {
                            // Setup the LODataAcqSegment via the Apply methode then
                            // add the LODataAcqSegment to the newly created loSegmentList
                            LODataAcqSegment segment = (LODataAcqSegment)currentSegment.LOSegments[j];
                            // On the first attempt every LO segment is taken. On a retry,
                            // segments[0] skips its leading non-DataAcq segments until the first
                            // DataAcq one: for [T, T, D, T] the list receives [D, T]. Later
                            // SweepSegmentInfos are taken whole.
                            if (m_NumberOfAttempts == 0 || i > 0 || segment.SegmentType == SegmentType.DataAcq || dataAcqSegmentTaken)//Always insert the first LO Command after an unlock (m_NumberOfAttempts > 0) 
                            {
                                segment.Apply();
                                loSegmentList.Add(segment);
                                dataAcqSegmentTaken = true;
                            }
                        }
                        //Always insert the first LO command after an unlock

                        if (i == 0 && m_NumberOfAttempts > 0)
                        {
                            // On a retry the first entry is the first DataAcq segment of
                            // segments[0]; if none was taken this index throws and the attempt
                            // counts as failed.
                            LODataAcqSegment segment = (LODataAcqSegment)loSegmentList[0];
                            // resetAfterUnlock true sends CalcFirstTransitionSegments to its
                            // fallback branch when it reads the hardware, which suppresses unlock
                            // reporting if it was on.
                            LODataAcqSegment[] arrFirstTransitionSegments = CalcFirstTransitionSegments(segment, true);

                            // The leading transition segments dropped from loSegmentList above are
                            // also removed from segments[0] before the fresh ones go in.
                            while (segments[0].LOSegments.Count > 0 &&
                                ((LODataAcqSegment)segments[0].LOSegments[0]).SegmentType != SegmentType.DataAcq)
                                segments[0].LOSegments.RemoveAt(0);

                            // Inserting at position 0 from the last element backwards keeps the
                            // original order: [A, B, C] ends up as A, B, C at the front of both
                            // lists.
                            for (int j = arrFirstTransitionSegments.Length - 1; j >= 0; j--)
                            {
                                LODataAcqSegment transitionSegment = arrFirstTransitionSegments[j];
                                segments[0].LOSegments.Insert(0, transitionSegment);
                                loSegmentList.Insert(0, transitionSegment);
                            }
                            //Find first Transition Segment
                            for (int j = 0; j < loSegmentList.Count; j++)
                            {
                                // Recomputes m_FirstSegmentIndex over the rebuilt list: the last
                                // XOR, fine-tuned Transition segment before the first DataAcq
                                // segment wins.
                                segment = (LODataAcqSegment)loSegmentList[j];

                                if (segment.PLLMode == PLLMode.XOR && segment.LOMode == LOMode.FineTuned &&
                                    segment.SegmentType == SegmentType.Transition)
                                {
                                    m_FirstSegmentIndex = j;
                                }
                                else if (segment.SegmentType == SegmentType.DataAcq)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    //Always insert the first LO command after an unlock
                    if (m_NumberOfAttempts > 0)
                        FinalLOsettings(loSegmentList);

                    // Convert the loSegmentList to an array of LODataAcqSegments
                    loSegments = (LODataAcqSegment[])loSegmentList.ToArray(typeof(LODataAcqSegment));

                    // The controller is disabled before ProgramLOController rewrites its segment
                    // memory.
                    DisableSSM();
                    ProgramLOController(loSegments);

                    // Create a LO Segment Table which takes an array of LODataAcqSegments
                    // and arranges them into pages.
                    m_LOSegments = new LOSegmentTable(loSegments, segments);
                    m_LOSegments.SetLoadedPage();
                    // Crusher (Presto 2.2) uses zero-based indexing to FracNCustom memory.
                    m_FracN.SetSegment(m_DefaultStartCounterValue + 1);
                    // With m_FirstSegmentIndex 3 the hop start latch receives 15; at 0 the latch
                    // is left as ProgramLOController set it.
                    if (m_FirstSegmentIndex > 0)
                        ((Presto)m_FracN).HopStartLatch.Set(m_FirstSegmentIndex * 5);
                    // The default start count is in place for strobe code 8, and only afterwards
                    // is the start count moved to m_FirstSegmentIndex, so the next start begins at
                    // the first fine-tuned transition.
                    StartCountLatch.Set(m_DefaultStartCounterValue);
                    StrobeLatch.Set((byte)8);
                    if (m_FirstSegmentIndex > 0)
                        StartCountLatch.Set(m_FirstSegmentIndex);
                    // We want to stop queuing of the buffer bytes to the FPGA. If we are 
                    // master we need to directly send the queued bytes to the FPGA.
                    m_BusCtrl.SyncIo();
                    // Reached only when every step above completed without throwing.
                    lastAttemptSucceeded = true;
                }
                catch (Exception e)
                {
                    // Pretune coefficient range errors would fail the same way on each retry, so
                    // they leave the loop at once; the finally block still disables the queue.
                    if (e.Message.IndexOf(m_PretuneDacErrorString) >= 0)
                        throw new Exception(e.Message);
                    // Any other exception, including LO Unlock from ProgramLOController, counts as
                    // a failed attempt.
                    m_NumberOfAttempts++;
                    lastAttemptSucceeded = false;
                    DateTime dt = DateTime.Now;

                    StringBuilder debugInfo = new StringBuilder();
                    debugInfo.Append(dt.ToString());
                    debugInfo.AppendFormat(": Exception throw in InitializeFullSweep() during try #{0}", m_NumberOfAttempts);
                    debugInfo.AppendFormat(": Exception message = {0}", e.Message);
                    debugInfo.Append(Environment.NewLine);
                    // Appends a timestamped line with the attempt number and message to the debug
                    // log file.
                    File.AppendAllText(m_DebugLogFileName, debugInfo.ToString());

                    // Dumps whatever table m_LOSegments holds: this attempt's if the failure came
                    // after the table was built, otherwise the earlier one; a null table writes
                    // nothing.
                    WriteSegmentsToFile(m_LOSegments);
                }

                finally
                {
                    // We want to stop queuing of the buffer bytes to the FPGA. If we are 
                    // master we need to directly send the queued bytes to the FPGA.
                    m_BusCtrl.DisableBufferQueue();
                    // Runs after every attempt; after a successful one it follows the SyncIo
                    // already done in the try.
                    m_BusCtrl.SyncIo();
                }
            }
            // With reporting suppressed only one attempt is made and a failure returns silently.
            if (!lastAttemptSucceeded && !SuppressUnlockReporting)
            {
                //...so for unlock cases, Application Code can suppress if desired.
                throw new Exception("LO Unlock");
            }

            // Restores unlock reporting that CalcFirstTransitionSegments switched off while
            // recovering from an interrupted band 1/2 switch; the flag itself is cleared the next
            // time that method reads the hardware.
            if (m_AbortedDuringBand1n2Switching)
            {
                SuppressUnlockReporting = false;
            }
        }


        /// <summary>
        /// Per sweep segment: clears unlock reports at Index 0, writes that segment's step value,
        /// and for nudge gating advances the controller into the segment. Index must stay below
        /// m_Steps.Length, the number of gated DataAcq segments counted by ProgramLOController, and
        /// m_StartCounter must exist when nudge gating is used.
        /// </summary>
        public override void InitNewSweep(SweepSegmentInfo sweepSegment)
        {
            if (sweepSegment.Index == 0)  // first part of a full sweep or a stand alone sweep
            {
                ReportClearUnlock();
            }

            if (m_Steps != null && m_Steps.Length != 0)
            {
                // m_Steps and the sweep segments are both in order, so Index picks the step of the
                // matching gated DataAcq segment.
                ulong stepFreq = m_Steps[sweepSegment.Index];
                ((Presto)m_FracN).StepFreqLatch.Set(stepFreq);
            }

            //configure the goto address and goto LPFState when retrace ends for nudge case.
            if (GateMethod == GateMethod.NUDGE)
            {
                // The segment counter reads one more than the segment position it is on.
                ulong lOSCounterValue = LO_SCNTR_VALUE.Value;

                //---Nudge only when the LO controller sits at the end of the previous gated segment.
                if (sweepSegment.Index > 0 && m_StartCounter.Length > sweepSegment.Index
                    && lOSCounterValue - 1 == m_StartCounter[sweepSegment.Index - 1])
                {
                    // Nudge only when the controller is parked on the previous gated segment; with
                    // m_StartCounter [4, 9, 14] and Index 1, a counter reading of 5 triggers it.
                    LO_GATE_NUDGE_SSM.Set(0x1);

                    // Verify that nudging has been finished.
                    bool finishTransition = false;
                    // Caps polling at 100000 reads of about 10 µs each; the loop ends without
                    // error when the cap is reached.
                    int readCounter = 0;
                    do
                    {
                        lOSCounterValue = LO_SCNTR_VALUE.Value;

                        // Done once the counter reaches this segment's position (counter 10 for
                        // position 9 in the example) or at once when this is the last gated
                        // segment.
                        finishTransition = (lOSCounterValue - 1 == m_StartCounter[sweepSegment.Index]
                            || m_StartCounter.Length - 1 == sweepSegment.Index);

                        // We need to delay our loop to give time for the hardware to write the counter value.
                        SystemTimer.Tarry(0.00001);
                        readCounter++;
                    } while (!finishTransition && readCounter < 100000);
                }
            }

            // Trace marker only.
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, "Synthesizer::SetupSweep");
            return;
        }

        /// <summary>
        /// This method lets LODataAcqSegment Items be loaded into the Hardware and then after all the
        /// segment are loaded are normalized for speed sake.  NOTE: THis method loads it's segment differently than
        /// the InitializeFullSweep method.
        /// </summary>
        /// <param name="segments"></param>
        public override void PostPreviewFullSweep(IList<SweepSegmentInfo> segments)
        {
            //LODataAcqSegment->Add(LODataAcqSegment)*************************************
            //Transition segments are added after every DataAcq segment and in front of the
            //first segment, so that the Presto page memory is correctly initialized from the start.
            LODataAcqSegment firstSegment = null;
            // Set to the final LO segment of the last SweepSegmentInfo only when that segment is
            // DataAcq; the final retrace starts from it.
            LODataAcqSegment lastSegment = null;
            //Are we for a Stepped sweep? - In which case what is done by our base class should be sufficient *********************
            if (segments[0].StepSweep)
                return;
            // Set when any DataAcq segment sweeps continuously without nudge gating, preselector
            // stepping or TG state; only then is the final retrace added.
            bool bRetrace = false;
            // Any hardware-accelerated list sweep segment disables the final retrace.
            bool bHwAccListSweep = false;
            LODataAcqSegment nextSegment;
            SweepSegmentInfo currentSegment;
            // Walks every LO segment and, after each DataAcq segment, inserts the transitions to
            // the next LO segment, which is the following segment in the same SweepSegmentInfo or
            // the first of the next one.
            for (int segmentCount = 0; segmentCount < segments.Count; segmentCount++)
            {
                currentSegment = segments[segmentCount];
                for (int index = 0; index < currentSegment.LOSegments.Count; index++)
                {
                    LODataAcqSegment item = (LODataAcqSegment)currentSegment.LOSegments[index];
                    // Captured before any insertion, so firstSegment is the caller's original
                    // first LO segment.
                    if (segmentCount == 0 && index == 0)
                        firstSegment = item;
                    if (item.SegmentType == SegmentType.DataAcq)
                    {
                        bRetrace |= item.SweepMode == LOSweepMode.Swept &&
                            GateMethod != GateMethod.NUDGE && !item.RFPreselStepMode && !item.TGState;
                        bHwAccListSweep |= item.HwAccListSweep;

                        //All LODataAcqSegments could have Transition Segments added to them within their loSegments ArrayList
                        if (index == (currentSegment.LOSegments.Count - 1)) // The LODataAcqSegment is the last segment of this SweepSegmentInfo
                        {
                            // The last DataAcq segment of the whole sweep gets no transitions
                            // here; the optional final retrace below covers it.
                            if (segmentCount == segments.Count - 1) //there are no more segments;
                            {
                                lastSegment = (LODataAcqSegment)currentSegment.LOSegments[index];
                                continue;
                            }
                            else // Get the first segment of the next SweepSegmentInfo
                                nextSegment = (LODataAcqSegment)segments[segmentCount + 1].LOSegments[0];
                        }
                        else // The LODataAcqSegment is not the last segment of this IList<SweepSegmentInfo> , so get the next LODataAcqSegment
                            nextSegment = (LODataAcqSegment)currentSegment.LOSegments[index + 1];

                        //Add all the Transition Segments (from the beginning to the end of the retrace for a DataAcq Segment)
                        LODataAcqSegment[] transitionSegments = CalcTransitionSegments(item, nextSegment);
                        foreach (LODataAcqSegment transitionSegment in transitionSegments)
                        {
                            currentSegment.LOSegments.Insert(index + 1, transitionSegment);
                           // Advancing index past each inserted segment keeps the loop from
                           // treating the new transitions as segments to process.
                           index++;
                        }
                    }
                }
            } //End of for (each Segment in the IList<SweepSegmentInfo> )

            // Setup the Transition Segments for the First DataAcq Segment
            LODataAcqSegment[] arrFirstTransitionSegments = CalcFirstTransitionSegments(firstSegment, false);
            // Add the Transition Segments.
            for (int i = arrFirstTransitionSegments.Length - 1; i >= 0; i--)
            {
                // CalcFirstTransitionSegments has just set m_FirstSegmentIndex inside this list,
                // and inserting from the back keeps its order at the front of segments[0].
                LODataAcqSegment transitionSegment = arrFirstTransitionSegments[i];
                segments[0].LOSegments.Insert(0, transitionSegment);
            }

            SweepSegmentInfo lastSSI = segments[segments.Count - 1];
            SweepSegmentInfo firstSSI = segments[0];

            // The retrace targets the LO segment at m_FirstSegmentIndex of segments[0], which is
            // the last XOR, fine-tuned transition inserted above, and is appended after the last
            // segment in order.
            if (!bHwAccListSweep && bRetrace && AddFinalRetrace)
            {
                //Retrace from the last segment back to the first fine tuned segment of the sweep.
                firstSegment = (LODataAcqSegment)firstSSI.LOSegments[m_FirstSegmentIndex];
                LODataAcqSegment[] loTransitionSegments = CalcTransitionSegments(lastSegment, firstSegment);
                int lastSegmentCount = lastSSI.LOSegments.Count;
                for (int index = 0; index < loTransitionSegments.Length; index++)
                {
                    LODataAcqSegment transitionSegment = loTransitionSegments[index];
                    lastSSI.LOSegments.Insert(lastSegmentCount, transitionSegment);
                    lastSegmentCount++;
                }
            }
            //End of LODataAcqSegment->Add(LODataAcqSegment) *****************************

            ArrayList loSegments = new ArrayList();
            //Add all the LODataAcqSegments to an ArrayList
            for (int index = 0; index < segments.Count; index++)
            {
                // Flattens all SweepSegmentInfos into one list so FinalLOsettings can compare each
                // segment with the one before it across SweepSegmentInfo boundaries.
                SweepSegmentInfo segment = segments[index];
                for (int j = 0; j < segment.LOSegments.Count; j++)
                {
                    LODataAcqSegment segmentLOSegment = (LODataAcqSegment)segment.LOSegments[j];
                    //Add segmentLOSegment to ArrayList
                    loSegments.Add(segmentLOSegment);
                }
            }
            //End of Add all the LODataAcqSegments to an ArrayList ArrayList

            //Change some settings from the default LOSegment values.
            FinalLOsettings(loSegments);

            // The band-edge checks below run only at trace levels above 2.
            if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)   //time consuming when disk writing is fd
            {
                StringBuilder msg = new StringBuilder();
                msg = new StringBuilder();
                for (int i = 0; i < loSegments.Count; i++)
                {
                    LODataAcqSegment pSegment = (LODataAcqSegment)loSegments[i];
                    if (pSegment.SegmentType == SegmentType.DataAcq)
                    {
                        msg.Append(string.Format("RF:{0:e}", pSegment.Start.Freq));
                        msg.Append(",");
                        msg.Append(string.Format("{0:e}", pSegment.Stop.Freq));
                        msg.Append(",");
                        msg.Append(" DataAcq");
                        msg.Length = 0;

                        msg.Append(string.Format("LO:{0:e}", pSegment.Start.LOFreq));
                        msg.Append(",");
                        msg.Append(string.Format("{0:e}", pSegment.Stop.LOFreq));
                        msg.Append(",");
                        msg.Append(string.Format("{0:e}", pSegment.SweepTime));
                        msg.Append(",");
                        msg.Append(pSegment.LOBand);
                        msg.Length = 0;
                    }
                }

                for (int i = 0; i < loSegments.Count; i++)
                {
                    LODataAcqSegment pSegment = (LODataAcqSegment)loSegments[i];
                    if (pSegment.SegmentType == SegmentType.DataAcq)
                    {
                        // SpecifyLOFreqs is forced on while LO frequencies are read and restored
                        // after each segment.
                        bool SpecifyLOFreqsTemp = SpecifyLOFreqs;   // remember
                        SpecifyLOFreqs = true;   // need LO freqs
                        msg = new StringBuilder();
                        // BandBreaks is indexed by the segment's LO band.
                        BandBreakInfo band = BandBreaks[pSegment.LOBand];
                        if (pSegment.Start.LOFreq < band.Start)
                        {
                            msg.Append(string.Format("Test Band Edges Start: {0}, {1}, {2:e}, \r\n", i, pSegment.LOBand, band.Start - pSegment.Start.LOFreq));
                        }
                        if (pSegment.DataAcqStart.LOFreq < band.Start)
                        {
                            msg.Append(string.Format("Test Band Edges DataAcq Start: {0}, {1}, {2:e}\r\n", i, pSegment.LOBand, band.Start - pSegment.DataAcqStart.LOFreq));
                        }
                        if (pSegment.Stop.LOFreq > band.Stop)
                        {
                            msg.Append(string.Format("Test Band Edges Stop: {0}, {1}, {2:e}\r\n", i, pSegment.LOBand, pSegment.Stop.LOFreq - band.Stop));
                        }
                        if (pSegment.DataAcqStop.LOFreq > band.Stop)
                        {
                            msg.Append(string.Format("Test Band Edges DataAcq Stop: {0}, {1}, {2:e}\r\n", i, pSegment.LOBand, pSegment.DataAcqStop.LOFreq - band.Stop));
                        }

                        if (pSegment.DataAcqStart.LOFreq < (band.Start - 12.5e6))
                        {
                            msg.Append(string.Format("Test Band Edges Data Acq Start > bucketWidth/2: {0}, {1}, {2:e}, \r\n", i, pSegment.LOBand, band.Start - pSegment.Start.LOFreq));
                        }
                        if (pSegment.DataAcqStop.LOFreq > (band.Stop + 12.5e6))
                        {
                            msg.Append(string.Format("Test Band Edges DataAcq Stop > bucketWidth /2: {0}, {1}, {2:e}\r\n", i, pSegment.LOBand, pSegment.DataAcqStop.LOFreq - band.Stop));
                        }

                        SpecifyLOFreqs = SpecifyLOFreqsTemp;
                    }
                }
            }
        }

        public override bool ReCalcTransitionSegmentsAfterAifFlatnessAlignment()
        {
            return true;
        }

        /// <summary>
        /// Returns true when any SweepSegmentInfo's first LO segment would step more than 128 MHz
        /// times its LO harmonic per bucket. For a 1 GHz acquisition span over 5 buckets the step
        /// is 200 MHz: over the limit at harmonic 1, under it at harmonic 2. A null list returns
        /// false.
        /// </summary>
        public override bool CheckInvalidLOStepSize(IList<SweepSegmentInfo> sweepSegs)
        {
            bool result = false;

            double maxStepSize = (Math.Pow(2, 7) * 1e6); //128MHz is the hardware limitation

            if (sweepSegs != null)
            {
                for (int i = 0; i < sweepSegs.Count; i++)
                {
                    LODataAcqSegment segment = (LODataAcqSegment)sweepSegs[i].LOSegments[0];

                    //Check against the final IF freq
                    int loHarmonic = segment.LOHarmonic;
                    // A harmonic of 0 is treated as 1 so the limit never collapses to zero.
                    if (loHarmonic == 0)
                        loHarmonic = 1;

                    double maxStepSizeWithHarmonic = Math.Abs(maxStepSize * loHarmonic);

                    //Crusher LO prohibits steps >128MHz, so limit LO step size
                    if (segment.DataAcqStop.Freq != segment.DataAcqStart.Freq)
                    {
                        double dNumbuckets = segment.NBuckets;
                        double delLODataAcq = (segment.DataAcqStop.Freq - segment.DataAcqStart.Freq);
                        // NBuckets of 0 gives an infinite step for an upward span and so reports
                        // it.
                        double stepSize = delLODataAcq / dNumbuckets;

                        if (stepSize > maxStepSizeWithHarmonic)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the segment used for tuning: the 2nd segment when there is one (for Crusher the
        /// first one is a control segment), otherwise the first.
        /// </summary>
        /// <param name="segments"></param>
        /// <returns></returns>
        public override LODataAcqSegment TuneSegment(SweepSegmentInfo[] segments)
        {
            // The first LO segment of segments[0] is skipped when there are two or more.
            if (segments[0].LOSegments.Count > 1)
                return (LODataAcqSegment)segments[0].LOSegments[1];
            else
                return (LODataAcqSegment)segments[0].LOSegments[0];
        }
    
        /// <summary>
        /// Writes every LO segment into the controller memory in order: for each one it derives the
        /// fractional-N sweep, a delay-compensated pretune cubic, loop and segment control words
        /// and the timer values, then strobes code 1. Afterwards it restarts at count 0, sets up
        /// the fractional-N unit unless skipped, waits for lock (throwing LO Unlock when that fails
        /// and reporting is on) and hands all sweep infos to the fractional-N unit. Segments must
        /// be CrusherVCOSynthLODataAcqSegment.
        /// </summary>
        public override void ProgramLOController(LODataAcqSegment[] loSegments)
        {
            // Declared outside the segment loop, so fields a segment does not assign keep the
            // previous segment's value.
            LoopControl loopControl = new LoopControl();

            SegmentControl segmentControl = new SegmentControl();

            DisableSSM();

            // The start count is cleared and strobed before loading so segment writes begin from
            // the first memory slot.
            StartCountLatch.Set((UInt16)0);
            StrobeLatch.Set((byte)8);

            //Setup memory lay-outs.
            if (m_GateMethod == GateMethod.NUDGE)
            {
                // Provisional only; GateEnable is reassigned for every segment below, while the
                // dwell latch write stands.
                loopControl.GateEnable = 1;
                LO_STEP_STROBE_DWELL.Set(m_StepStrobeDwell);
            }
            else
            {
                loopControl.GateEnable = 0;
                LO_STEP_STROBE_DWELL.Set(0);
            }

            FracNSweepInfo[] fracNSweep = FracNSweepInfoArr(loSegments.Length);

            double nfFreqStep = 0.0;
            int gateCount = 0; //for Step hardware
            // First pass: count gated DataAcq segments (nudge gating with LO-mode gate type) to
            // size m_Steps and m_StartCounter; the second pass fills them in the same order.
            for (int i = 0; i < loSegments.Length; i++)
            {
                VCOSynthLODataAcqSegment segment = (VCOSynthLODataAcqSegment)loSegments[i];

                if (GateMethod.NUDGE == segment.GateMethod
                   && GateType.LOMODE == GateType
                   && segment.SegmentType == SegmentType.DataAcq)
                {
                    gateCount++;
                }
            }
            m_Steps = new ulong[gateCount];
            m_StartCounter = new ulong[gateCount];
            // Reused as the fill position in the second pass.
            gateCount = 0;

            //Keep track of loop control parameters from last segment
            double[] lastLoopCoeffs = new double[4];

            for (int i = 0; i < loSegments.Length; i++)
            {
                CrusherVCOSynthLODataAcqSegment segment = (CrusherVCOSynthLODataAcqSegment)loSegments[i];

                // The last segment gets the start bit in non-gated sweeps and HoldPretune in gated
                // ones.
                var bIsLastSegment = (i == (loSegments.Length - 1)) ? true : false;

                if (GateMethod.NUDGE == segment.GateMethod
                   && GateType.LOMODE == GateType
                   && segment.SegmentType == SegmentType.DataAcq)
                {
                    // Overrides the Step.NF written by ProgramFracNSweepInfo: gated DataAcq
                    // segments keep their gate backup step and every other segment gets 0.
                    nfFreqStep = segment.GateBackupNFStep;
                }
                else
                {
                    nfFreqStep = 0.0;
                }

                fracNSweep[i] = FracNSweepInfoHelper(segment.RefFreq);
                ProgramFracNSweepInfo(fracNSweep[i], segment);

                FracNSweepInfo fracNSegment = fracNSweep[i];
                fracNSegment.Step.NF = nfFreqStep;


                if (GateMethod.NUDGE == segment.GateMethod
                    && GateType.LOMODE == GateType
                    && segment.SegmentType == SegmentType.DataAcq)
                {
                    // Stores the position in this full array, which is what the controller's
                    // segment counter reports in InitNewSweep.
                    m_StartCounter[gateCount] = (ulong)i;
                    // custom1 = dataacq then transition per step
                    ulong stepFactor = fracNSegment.Step.Bits;
                    m_Steps[gateCount++] = stepFactor;
                }

                // Cycle-slip time is the number of time constants over the mode's rate: a
                // fine-tuned DataAcq segment gets 10 / 7.5e4 = 133.3 µs, or 6666 counts of 20 ns;
                // a Normal transition gets 1 / 4e5 = 2.5 µs, or 125 counts. Other LO modes throw.
                int pretuneTauCount = (segment.SegmentType == SegmentType.Transition) ? 1 : m_nTimeConstants;
                double time = 0;
                if (segment.LOMode == LOMode.StepTuned || segment.LOMode == LOMode.ConstantBandwidth)
                    time = pretuneTauCount / 6.0e3;
                else if (segment.LOMode == LOMode.FineTuned)
                    time = pretuneTauCount / 7.5e4;
                else if (segment.LOMode == LOMode.Normal || segment.LOMode == LOMode.MidBandwidth)
                    time = pretuneTauCount / 4.0e5; // Rev 3
                else
                    throw (new Exception("Invalid LO Mode"));

                // List sweep segments get no cycle-slip time at all.
                if (segment.HwAccListSweep)
                    time = 0;

                // Sweep accuracy mode stretches the time twentyfold for non-Transition segments;
                // the stretched value also feeds the sweep delay below.
                if (m_SweepAccuracyMode && segment.SegmentType != SegmentType.Transition)
                    time *= 20;
                int cycleSlipTimerCount = (int)(time / 20e-9);

                double[] pretuneCoeffs = new double[4];
                // Band 0 uses band 3's coefficients inside FindPretuneCoeffs.
                FindPretuneCoeffs(segment.RefSelect, segment.LOBand, pretuneCoeffs);

                // Must be set before ComputeDelayCompensation and the decay constant switch, which
                // both read it.
                segment.LoopControlBandWidth = LoopControlBandWidth(segment);

                // 0x800 (2048) is the value written when no compensation applies; compensated
                // values lie on either side of it.
                int delayCompensation = 0x800;
                double sweepBW = Math.Abs(segment.Stop.VCOFreq - segment.Start.VCOFreq);
                if (segment.ApplyDelayCompensation && segment.SweepMode == LOSweepMode.Swept)
                {
                    // Each -1 from ComputeDelayCompensation widens the loop bandwidth 1, 2, 4, 8;
                    // past 8 IncrementLoopControlBand throws, so the loop cannot run forever.
                    do
                    {
                        delayCompensation = ComputeDelayCompensation(pretuneCoeffs, segment);
                        if (delayCompensation == -1)
                        {
                            segment.LoopControlBandWidth = IncrementLoopControlBand(segment);
                        }
                    } while (delayCompensation == -1);
                    segmentControl.GatedSwpstatusEnable = 1;
                }
                else
                {
                    delayCompensation = 0x800;// no delay compensation
                    // Without delay compensation the gated sweep status is enabled only for gated
                    // DataAcq segments.
                    segmentControl.GatedSwpstatusEnable = (UInt16)(segment.SegmentType == SegmentType.DataAcq && GateMethod == GateMethod.NUDGE ? 1 : 0);
                }

                double decayConstant;
                // Decay constant per bandwidth code: 1 gives 15.3 ms, 2 gives 1.54 ms, 4 gives 157
                // µs, 8 gives m_R0 × 3e-7. The same table appears in ComputeDelayCompensation and
                // below, so changes must be made in all three.
                switch (segment.LoopControlBandWidth)
                {
                    case 0:
                        throw new Exception("Pretune DAC LPF is disconnected");

                    case 1:
                        decayConstant = 1.533363e-002;
                        break;

                    case 2:
                        decayConstant = 1.53663e-003;
                        break;

                    case 4:
                        decayConstant = 1.5693e-004;
                        break;

                    case 8:
                        decayConstant = m_R0 * 3e-7;  
                        break;

                    default:
                        throw new Exception("Incorrect loop control bandwidth ");
                }

                double fTauLoop = 0.0;
                // fTauLoop is four decay constants times the VCO sweep rate, in units of the
                // reference: 100 MHz up in 10 ms with code 2 and a 100 MHz reference gives 4 ×
                // 1.53663e-3 × 1e10 / 1e8 ≈ 0.615. Zero sweep time leaves it 0.
                if (segment.SweepTime > 0.0)
                    fTauLoop = -4.0 * decayConstant * 
                        (segment.Start.VCOFreq - segment.Stop.VCOFreq) / segment.SweepTime / segment.RefFreq;

                // NF values are fractional-N frequency over reference frequency and are the
                // argument of the pretune cubic.
                double startNF = segment.Start.FracNFreq / segment.RefFreq;
                double endNF = segment.Stop.FracNFreq / segment.RefFreq;

				// make pretune coeffs for effective ref freq
                if (CrusherVCOSynthLODataAcqSegment.UseRefFreqDither)
                {
                    // Coefficient k is scaled by the k-th power of RefFreq / 100 MHz; at 100.5 MHz
                    // the slope is multiplied by 1.005 and the square term by 1.010025.
                    double refRatio = segment.RefFreq / 100e6;
                    pretuneCoeffs[1] *= refRatio;
                    pretuneCoeffs[2] *= refRatio * refRatio;
                    pretuneCoeffs[3] *= refRatio * refRatio * refRatio;
                }

                double[] coeffs = new double[4];
                int[] scaledCoeffs = new int[4];
                // The adjusted cubic equals the calibrated one at startNF, since the added terms
                // −(3c3·s² + 2c2·s)f + 2c2·f·nf + 3c3·f·nf² cancel at nf = s, and tilts away from
                // it elsewhere in proportion to fTauLoop; with fTauLoop 0 nothing changes.
                coeffs[0] = pretuneCoeffs[0] - (3.0 * pretuneCoeffs[3] * startNF * startNF + 2.0 * pretuneCoeffs[2] * startNF) * fTauLoop;
                coeffs[1] = pretuneCoeffs[1] + 2.0 * pretuneCoeffs[2] * fTauLoop;
                coeffs[2] = pretuneCoeffs[2] + 3.0 * pretuneCoeffs[3] * fTauLoop;
                coeffs[3] = pretuneCoeffs[3];

                // Gated, delay-compensated swept DataAcq segments replace the cubic with a
                // straight line through the start value.
                if (segment.ApplyDelayCompensation && segment.SweepMode == LOSweepMode.Swept && segment.SegmentType == SegmentType.DataAcq && GateMethod == GateMethod.NUDGE)
                {
                    // we want PDAC to be correct when we exit the gate, not when we reach end frequency.

                    // If we are doing a short sweep, set it so that pdac mid-gate is equal of edge frequency.
                    // the pdac will step halfway during the gate.
                    if (sweepBW < 12.5e6)
                    {
                        // Short gated sweeps: the line runs from the DAC value at startNF to the
                        // one at endNF, and the compensation code is derived from the change
                        // across one gate plus its backup time instead of from
                        // ComputeDelayCompensation.
                        int fIntegrator = CalcPDAC(coeffs, startNF);
                        double slope = (CalcPDAC(coeffs, endNF) - fIntegrator)
                         / (endNF - startNF);

                        // Fraction of the NF span covered by one gate plus its backup, given the
                        // segment's sweep time.
                        double cycles = (endNF - startNF)
                            * (segment.GateLengthUISecs + segment.GatedBackupTime) / segment.SweepTime;

                        // LoopControlBandWidth has not changed since the earlier switch, so this
                        // yields the same decay constant.
                        switch (segment.LoopControlBandWidth)
                        {
                            case 0:
                                throw new Exception("Pretune DAC LPF is disconnected");

                            case 1:
                                decayConstant = 1.533363e-002;
                                break;

                            case 2:
                                decayConstant = 1.53663e-003;
                                break;

                            case 4:
                                decayConstant = 1.5693e-004;
                                break;

                            case 8:
                                decayConstant = m_R0 * 3e-7;
                                break;

                            default:
                                throw new Exception("Incorrect loop control bandwidth ");
                        }
                        double delta =
                            -cycles * slope // change over whole gate
                            * 0.0006103515625 * 2.371900826446281 // convert to volts at coeff input
                            / (1 - Math.Pow(2.71828182, -(segment.GateLengthUISecs + segment.GatedBackupTime) / decayConstant))
                            * 56.2 / 28.7 * 2048.0 / 5.0 + .5;

                        // Centered on 2048 as in ComputeDelayCompensation; the cast truncates
                        // toward zero after the added 0.5.
                        delayCompensation = 2048 - (int)delta;

                        // Intercept chosen so the line passes through (startNF, fIntegrator).
                        coeffs[0] = fIntegrator - slope * startNF;
                        coeffs[1] = slope;
                        coeffs[2] = 0;
                        coeffs[3] = 0;
                        loopControl.UpdatePretuneDACAtEndOfGates = 1;
                    }
                    else // delay comp will switch from uses delay comp to not before the retrace is done, so our choice of coeffs do not matter.
                    {
                        // so just use .8 freq for slope calc.
                        int fIntegrator = CalcPDAC(pretuneCoeffs, startNF);
                        // Longer gated sweeps: the slope is taken from the uncompensated cubic
                        // between the start and the point 80% of the way to the stop frequency.
                        CrusherVCOSynthLOFreqInfo eightyFreqInfo = new CrusherVCOSynthLOFreqInfo(segment);
                        eightyFreqInfo.Freq = segment.Start.Freq + ((segment.Stop.Freq - segment.Start.Freq) * 0.8);
                        double eightyNF = eightyFreqInfo.FracNFreq / segment.RefFreq;
                        double slope = (CalcPDAC(pretuneCoeffs, eightyNF) - fIntegrator)
                         / (eightyNF - startNF);

                        coeffs[0] = fIntegrator - slope * startNF;
                        coeffs[1] = slope;
                        coeffs[2] = 0;
                        coeffs[3] = 0;
                        loopControl.UpdatePretuneDACAtEndOfGates = 0;
                    }
                }
                else
                    loopControl.UpdatePretuneDACAtEndOfGates = 0;

                int lastGain = 0;
                // IgnoreCycleSlip segments hold the DAC flat: the first segment at its own start
                // value, later ones at the value the previous segment's written coefficients give
                // at its stop NF, and they also reuse that segment's loop gain below.
                if (segment.IgnoreCycleSlip == 1)
                {
                    int fIntegrator;
                    if (i == 0)
                    {
                        fIntegrator = CalcPDAC(coeffs, startNF);
                    }
                    else
                    {
                        CrusherVCOSynthLODataAcqSegment lastSegment = (CrusherVCOSynthLODataAcqSegment)loSegments[i - 1];
                        lastGain = LoopGain(lastSegment);
                        double lastNF = lastSegment.Stop.FracNFreq / lastSegment.RefFreq;

                        fIntegrator = CalcPDAC(lastLoopCoeffs, lastNF);
                    }
                    coeffs[0] = fIntegrator;
                    coeffs[1] = 0.0;
                    coeffs[2] = 0.0;
                    coeffs[3] = 0.0;
                }
                else if (sweepBW < 12.5e6 && sweepBW > 0 && sweepBW/segment.SweepTime < 6.25e9 && m_AvoidSteppingPretune)
                {
                    // Short slow sweeps (VCO span above 0 and under 12.5 MHz, rate under 6.25e9
                    // Hz/s) are held at their start value, except gated DataAcq segments; 5 MHz in
                    // 1 ms qualifies, 5 MHz in 0.5 ms does not.
                    if (segment.SegmentType != SegmentType.DataAcq || GateMethod != GateMethod.NUDGE)
                    {

                        int fIntegrator = CalcPDAC(coeffs, startNF);

                        coeffs[0] = fIntegrator;
                        coeffs[1] = 0.0;
                        coeffs[2] = 0.0;
                        coeffs[3] = 0.0;
                    }
                }
                // May throw the pretune range error, which InitializeFullSweep rethrows without
                // retrying.
                ScalePretuneCoeffs(coeffs, scaledCoeffs);

                // Value of the polynomial actually written, at the segment end.
                int endStepPDAC = CalcPDAC(coeffs, endNF);
                // Value of the uncompensated calibrated cubic at the segment end; the difference
                // is what the hardware adds after the sweep.
                int startStepPDAC = CalcPDAC(pretuneCoeffs, endNF);
                int postSwpPDACComp;
                if ((startNF != endNF) && (segment.SegmentType != SegmentType.DataAcq || GateMethod != GateMethod.NUDGE))
                {
                    // Wrapped into 15 bits: 1000 − 1200 = −200 is written as 32568.
                    postSwpPDACComp = startStepPDAC - endStepPDAC;
                    if (postSwpPDACComp < 0)
                        postSwpPDACComp += 0x8000;
                }
                else
                {
                    // No compensation when NF does not change or for gated DataAcq segments.
                    postSwpPDACComp = 0;
                    startStepPDAC = endStepPDAC;
                }

                // Gating is enabled only for gated DataAcq segments that actually sweep (VCO span
                // over 0.5 Hz) and are not in preselector step mode.
                if (segment.SegmentType == SegmentType.DataAcq && GateMethod == GateMethod.NUDGE && (sweepBW > 0.5) && !segment.RFPreselStepMode)
                {
                    loopControl.GateEnable = 1;
                }
                else
                {
                    loopControl.GateEnable = 0;
                }

                // One bandwidth bit per mode; Normal and ConstantBandwidth segments assign none,
                // so they carry the bits of the previous segment.
                if (segment.LOMode == LOMode.MidBandwidth)
                {
                    loopControl.NBW = 0;
                    loopControl.MBW = 0;
                    loopControl.WBW = 1;
                }
                else if (segment.LOMode == LOMode.FineTuned)
                {
                    loopControl.NBW = 0;
                    loopControl.MBW = 1;
                    loopControl.WBW = 0;
                }
                else if (segment.LOMode == LOMode.StepTuned)
                {
                    loopControl.NBW = 1;
                    loopControl.MBW = 0;
                    loopControl.WBW = 0;
                }

                // Low field of the loop control word; see LoopControl.LatchValue for the bit
                // layout.
                loopControl.LOBand = (ushort)LoopControlBand(segment);
                loopControl.PretuneLPF = (ushort)((ForceWidePLPF) ? 8 : segment.LoopControlBandWidth);
                // Only the on/off state is written here; the count goes to SkipIntSwpCount below
                // when that latch is bound.
                loopControl.SkipIntSwp = (ushort)((0 == segment.SkipIntSwpCount) ? 0 : 0x1);
                // The bit is 0 for XOR mode and 1 for PFD mode. ForcePFDMode sets the bit and so
                // yields the PFD encoding.
                loopControl.PFD_XOR = (ushort)(((int)segment.PLLMode == (int)PLLMode.XOR) && !ForcePFDMode ? 0x0 : 0x1);
                // Both bits follow IgnoreCycleSlip, so band-switch parking segments set them
                // together.
                loopControl.PLLShortN = (ushort)segment.IgnoreCycleSlip; //Also used during a TF Switch.
                loopControl.IgnoreCycleSlip = (ushort)segment.IgnoreCycleSlip;

                //Write Loop Control Latch
                LoopControlLatch.Set(loopControl.LatchValue);

                int loopGain;
                // Keeps the gain of the previous segment so an IgnoreCycleSlip segment changes
                // neither DAC nor gain.
                if (segment.IgnoreCycleSlip == 1 && i > 0)
                {
                    loopGain = lastGain;
                }
                else
                {
                    loopGain = LoopGain(segment);
                }
                // Counts of 0 or 1 are written as 1.
                UInt16 stepStrobeCount = (UInt16)(segment.StepStrobeCount > 1 ? segment.StepStrobeCount : 1);

                // The tune and zero-span flags are tested first, so they win over the swept and
                // stepped values. HoldPretune is never cleared in this loop, so once a segment
                // sets it, later segments are written with it set too.
                if ((segment.SweepMode & LOSweepMode.Tune) != 0)
                {
                    segmentControl.Mode = 6;
                    if (!segment.HwAccListSweep ||
                        i == (loSegments.Length - 1))
                        segmentControl.HoldPretune = 1;
                }
                else if ((segment.SweepMode & LOSweepMode.ZeroSpan) != 0)
                {
                    segmentControl.Mode = 6;
                }
                else if (segment.SweepMode == LOSweepMode.Stepped)
                {
                    segmentControl.Mode = 2;
                }
                else if (segment.SweepMode == LOSweepMode.Swept)
                {
                    // Gated DataAcq segments that step instead of sweeping (TG state, a gate
                    // shorter than the switch point, or preselector stepping) use the stepped mode
                    // value.
                    if (GateMethod == GateMethod.NUDGE && segment.GateType == GateType.LOMODE &&
                        !segment.HwAccListSweep &&
                        (segment.TGState || segment.GateLengthUISecs < segment.ShortGateLengthSwitchPoint ||
                         segment.RFPreselStepMode) &&
                        segment.SegmentType == SegmentType.DataAcq)
                    {
                        segmentControl.Mode = 2;
                    }
                    else
                    {
                        segmentControl.Mode = 0;
                    }
                }
                else
                {
                    throw new Exception("Invalid sweep mode");
                }
                // Set Hold Pretune active when the last segment of a gated sweep is loaded.
                if (GateMethod == GateMethod.NUDGE & bIsLastSegment)
                    segmentControl.HoldPretune = 1;
                // Only the last segment's mode gets bit 0, so one start bit ends the segment list.
                if (bIsLastSegment && GateMethod != GateMethod.NUDGE)
                {
                    // start sweep for non-gate sweeps, regardless of which LOMode we use.
                    segmentControl.Mode |= 1;
                }
                // Each gated DataAcq segment overwrites these, so the last one's step values
                // remain.
                if (segment.SegmentType == SegmentType.DataAcq && GateMethod == GateMethod.NUDGE && !segment.HwAccListSweep)
                {

                    m_DataAcqStep = (NFDeltaInfo)fracNSweep[i].Step;
                    m_GateBackupStep = (NFDeltaInfo)fracNSweep[i].GateBackupStep;
                }
                
                // Auto sync writes 0; any other setting writes 3.
                segmentControl.Sync = (UInt16)(segment.Sync == HADS.Sync.Auto ? 0 : 0x3);

                segmentControl.LOReadyEnable = segment.LOReadyEnable ? (UInt16)1 : (UInt16)0;
                segmentControl.SetSampleAndHold = 0;
                segmentControl.ErrorMode = (UInt16)segment.LOSegmentErrorMode;
                segmentControl.RefSelect = (UInt16)segment.RefSelect;
                segmentControl.PretuneEnable = 0x1;
                segmentControl.ExtendLOReady = (UInt16)(segment.ExtendLOReady ? 0x1 : 0);
                segmentControl.FastLockEnable = (UInt16)(segment.FastLockEnable ? 0x1 : 0);

                //Hardware accelerated delays
                if (SweepAccuracyMode && !segment.HwAccListSweep)
                {
                    // The slow-sweep delay is the cycle-slip time in 100 ns ticks: a fine-tuned
                    // DataAcq segment with the 20× factor has 2.667 ms, or 26666 ticks, and it
                    // only ever raises SweepDelay.
                    if ((segment.SweepMode & LOSweepMode.ZeroSpan) != 0
                        || (segment.SweepMode & LOSweepMode.Tune) != 0)
                    {
                        UInt32 slowSweepDelay = (UInt32)(time / 100e-9);
                        if (slowSweepDelay > segment.SweepDelay)
                            segment.SweepDelay = slowSweepDelay;
                    }
                }

                //Pretune values
                CycleSlipTimerCountLatch.Set(cycleSlipTimerCount);

                // Scaled, two's-complement coefficients; segment i's cubic is complete in these
                // four latches.
                PretuneOffsetLatch.Set(scaledCoeffs[0]);
                PretuneSlopeLatch.Set(scaledCoeffs[1]);
                LO_PRETUNE_D2.Set(scaledCoeffs[2]);
                LO_PRETUNE_D3.Set(scaledCoeffs[3]);

                //Additional latches
                PostSweepDelayCounterLatch.Set(segment.PostSweepDelay);

                // The delay is scaled to the segment's reference: 1000 at 100.5 MHz becomes 1005.
                SweepDelayCounterLatch.Set((int)(segment.SweepDelay * segment.RefFreq / 100e6));
                // 2048 unless delay compensation applied above.
                DelayCompensationLatch.Set(delayCompensation);
                PostSwpPDACComp.Set(postSwpPDACComp);

                if (SkipIntSwpCount != null && SkipIntSwpCount.Bound)
                    SkipIntSwpCount.Set(segment.SkipIntSwpCount);

                LoopGainControlLatch.Set(loopGain);

                // Write Step Strobe Count(C1) Latch if we are doing a step sweep
                StepStrobeCountLatch.Set(stepStrobeCount);

                //Write Control/Segment Ctrl Latch
                SegmentControlLatch.Set(segmentControl.LatchValue);

                // Load timer in 50 MHz clock cycles, rounded up: 20 µs becomes 1000 and 100 µs
                // becomes 5000.
                LoadTimerCountLatch.Set((UInt16)Math.Ceiling(segment.LoadTimer * 50e6)); //Presto Clock Cycles = 50MHz

                LO_REFERENCE_DITHER.Set(segment.RefFreqDither);

                // Writes the modulus select latch for this segment before the strobe.
                SetPrescaler(segment);

                // Strobe code 1 follows every per-segment latch write, so all of segment i's
                // values are in place first.
                StrobeLatch.Set((byte)1);

                // Records what was written, including any flattening, for the next segment's
                // IgnoreCycleSlip hold.
                lastLoopCoeffs[0] = coeffs[0];
                lastLoopCoeffs[1] = coeffs[1];
                lastLoopCoeffs[2] = coeffs[2];
                lastLoopCoeffs[3] = coeffs[3];
            } // end for each segment
            // Debug dump of the segment table held at this moment.
            if (m_DebugOutputFile)
                WriteSegmentsToFile(m_LOSegments);   // for debugging
            // now start up

            m_FracN.DitherRun = 0x7;

            // Back to count 0 and strobe code 8, then code 2 with the existing start comment;
            // InitializeFullSweep later moves the start count to m_FirstSegmentIndex.
            StartCountLatch.Set(0);
            StrobeLatch.Set((byte)8);
            // Start Sweep
            StrobeLatch.Set((byte)2);

            // The first segment's sweep info sets up the fractional-N unit; after the first
            // untuned CalcFirstTransitionSegments has set m_tune, later calls skip it unless
            // ForcePFDMode is on.
            if (!m_SkipTune || ForcePFDMode)
            {
                m_FracN.SetupSweep(fracNSweep[0]);
                m_SkipTune = m_tune && !ForcePFDMode;
            }

            // Thrown inside InitializeFullSweep's try, so a lock failure there is counted as a
            // failed attempt and retried.
            if (!SuppressUnlockReporting && !WaitForLock())
            {
                throw new Exception("LO Unlock");
            }

            // Receives every segment's sweep info after the controller has been programmed and
            // locked.
            m_FracN.InitializeFullSweep(fracNSweep);
        }


        public void FindPretuneCoeffs(int refSelect, int band, double[] coeffs)
        {
            // Band 0 shares band 3's coefficients, matching the band mapping in
            // LoopControlBandWidth and ComputeDelayCompensation.
            if (band == 0) {
               band = 3; 
            }

            //Four pretune coefficients per PLO band (bands 1 through 3)
            int index = 0;
            // Band 2 copies entries 4 to 7 into coeffs; bands outside 0 to 3 index past the array
            // and throw.
            int baseIndex = (band - 1) * 4;
            while (index < 4)
            {
                coeffs[index] = m_PretuneCoefficients[baseIndex];
                index++;
                baseIndex++;
            }
        }

        public void ScalePretuneCoeffs(double[] coeffs, int[] scaledCoeffs)
        {
            for (int index = 0; index < 4; index++)
            {
                // Math.Round rounds halves to even, so 2.5 becomes 2. A cubic coefficient of 0.001
                // becomes 0.001 × 65536 = 65.536, rounded to 66.
                int scaledValue = (int)Math.Round(coeffs[index] * m_TuningCoeffsScalingFactor[index]);
                // Magnitudes up to 131071 are accepted; anything beyond throws with
                // m_PretuneDacErrorString, which InitializeFullSweep does not retry.
                int limit = (1 << 17) - 1;
                if (scaledValue > limit || scaledValue < -limit)
                {
                    StringBuilder message = new StringBuilder();
                    message.Append(m_PretuneDacErrorString);
                    message.Append(string.Format("Index i = {0}, {1} is outside the range of +/- 2^17 - 1",
                        index, scaledValue));
                    throw new Exception(message.ToString());
                }
                // Negative values become 18-bit two's complement: −1 is written as 262143.
                scaledValue = (scaledValue < 0) ? ((1 << 18) + scaledValue) : scaledValue;
                scaledCoeffs[index] = scaledValue;
            }
        }

        /// <summary>
        /// Evaluates the cubic at nf after quantizing each coefficient exactly as
        /// ScalePretuneCoeffs does, then truncates toward zero. With coeffs {1000, 200, 0, 0} and
        /// nf 50.3 it returns 11060; a slope of 0.03 quantizes to 0 (0.48 rounds to 0) and drops
        /// out entirely.
        /// </summary>
        public int CalcPDAC(double[] coeffs, double nf)
        {
            double coeff0 = Math.Round(coeffs[0] * m_TuningCoeffsScalingFactor[0]) / m_TuningCoeffsScalingFactor[0];
            double coeff1 = Math.Round(coeffs[1] * m_TuningCoeffsScalingFactor[1]) / m_TuningCoeffsScalingFactor[1];
            double coeff2 = Math.Round(coeffs[2] * m_TuningCoeffsScalingFactor[2]) / m_TuningCoeffsScalingFactor[2];
            double coeff3 = Math.Round(coeffs[3] * m_TuningCoeffsScalingFactor[3]) / m_TuningCoeffsScalingFactor[3];

            double nfSq = nf * nf;
            double nfCu = nfSq * nf;
            return (int)(coeff0 + coeff1 * nf + coeff2 * nfSq + coeff3 * nfCu);

        }

        /// <summary>
        /// Forces the pretune DAC to the stored offset by zeroing the slope and higher terms,
        /// strobes code 4 and waits. With iNum above 0 it compares TuneVoltage with VtuneTarget
        /// and, while they differ by more than 2.5 V, rewrites the same offset and strobes again,
        /// throwing once iNum has counted down to zero.
        /// </summary>
        public override void DirectSetPretuneDAC(int iNum)
        {
            DisableSSM();

            // The higher-order latches are checked for null because this also runs from the
            // PretuneOffset setter, which may be reached before Bind.
            if (LO_PRETUNE_D2 != null)
                LO_PRETUNE_D2.Set(0); // Needed for E44x0 LO
            if (LO_PRETUNE_D3 != null)
                LO_PRETUNE_D3.Set(0); // Needed for E44x0 LO
            PretuneSlopeLatch.Set(0); // Needed for E44x0 LO
            PretuneOffsetLatch.Set(m_iPretuneOffset);

            // Strobe code 4 applies the offset written just above; DirectSetPretuneDACWait then
            // allows 3 ms before the voltage is read.
            StrobeLatch.Set((byte)4);
            DirectSetPretuneDACWait();
            if (iNum > 0)
            {
                double dVtuneActual = TuneVoltage;
                double vTuneDelta = VtuneTarget - dVtuneActual;
                string traceString = string.Format("SetPDACDirect: PDAC=%d(%4.2fv), Target=%4.2f, Actual=%4.2f, Delta=%4.2f",
                    m_iPretuneOffset, 10.0 * m_iPretuneOffset / (double)(1 << 14),
                    VtuneTarget, dVtuneActual, vTuneDelta);
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, traceString);
                while (Math.Abs(vTuneDelta) > 2.5 && iNum > 0)
                {
                    PretuneOffsetLatch.Set(m_iPretuneOffset);
                    StrobeLatch.Set((byte)4);
                    bool pretuneEnable = SegmentCtrlPretuneEnable.Value > 0;
                    DirectSetPretuneDACWait();
                    iNum--;
                    dVtuneActual = TuneVoltage;
                    vTuneDelta = VtuneTarget - dVtuneActual;
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, string
                        .Format("   dVtuneActual %4.1f ", dVtuneActual));
                }

                // Reached with iNum at zero only after the retry loop has used every count, and
                // then always throws.
                if (iNum == 0)
                {
                    traceString = string.Format("PDAC=%d(%4.2fv), Target=%4.2f, Actual=%4.2f, Delta=%4.2f",
                        m_iPretuneOffset, 10.0 * m_iPretuneOffset / (double)(1 << 14),
                        VtuneTarget, dVtuneActual, vTuneDelta);
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, traceString);
                    throw new Exception("Pretune DAC output voltage appears to be wrong!");
                }

            }


        }

        /// <summary>
        /// Polls the cycle-slip status every 50 µs; it returns true as soon as the status reads 0
        /// and false after 1000 waits, about 50 ms, with the status still set.
        /// </summary>
        public override bool WaitForLock()
        {
            int nLocked = 0;
            while (StatusCycleSlip.Value != 0)
            {
                if (nLocked++ < 1000)
                {
                    SystemTimer.Tarry(5.0e-05);
                    continue;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills a fractional-N sweep from one LO segment by sweep mode: tune and zero-span flags
        /// first, then swept and stepped; any other mode throws. Swept segments without nudge
        /// gating stop at the acquisition stop and run on to the segment stop afterwards.
        /// </summary>
        protected override void ProgramFracNSweepInfo(FracNSweepInfo fracNSweep, LODataAcqSegment loSegment)
        {
            fracNSweep.Start.Freq = loSegment.Start.FracNFreq;
            if ((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0
                || (loSegment.SweepMode & LOSweepMode.Tune) != 0)
            {
                fracNSweep.Stop.Freq = loSegment.Stop.FracNFreq;
                fracNSweep.PostStop.Freq = loSegment.Stop.FracNFreq;
                fracNSweep.Increment.SetNF(loSegment.NFIncrement);
                fracNSweep.Step.NF = loSegment.NFStep;
                fracNSweep.PreStart.NF = 0;
                return;
            }

            if (loSegment.SweepMode == LOSweepMode.Swept)
            {
                if (GateMethod == GateMethod.NUDGE
                   && !loSegment.HwAccListSweep
                   && loSegment.SegmentType == SegmentType.DataAcq)
                {
                    // Gated DataAcq segments sweep continuously only when not in TG state or
                    // preselector stepping and the gate is long enough or a sweep-type gate;
                    // otherwise they stay at the start frequency with zero increment and advance
                    // only by nudges.
                    if (!loSegment.TGState
                       && !loSegment.RFPreselStepMode
                       && (loSegment.GateLengthUISecs >= loSegment.ShortGateLengthSwitchPoint
                          || loSegment.GateType == GateType.SWEEP))
                    {
                        fracNSweep.Stop.Freq = loSegment.Stop.FracNFreq;
                        fracNSweep.PostStop.Freq = loSegment.Stop.FracNFreq;
                        fracNSweep.Increment.SetNF(loSegment.NFIncrement);
                    }
                    else
                    {
                        fracNSweep.Stop.Freq = loSegment.Start.FracNFreq;
                        fracNSweep.PostStop.Freq = loSegment.Start.FracNFreq;
                        fracNSweep.Increment.NF = 0.0;// set frequency, don't nudge.
                    }
                }
                else
                {
                    fracNSweep.Stop.Freq = loSegment.DataAcqStop.FracNFreq;
                    fracNSweep.PostStop.Freq = loSegment.Stop.FracNFreq;
                    fracNSweep.Increment.SetNF(loSegment.NFIncrement);
                }
                fracNSweep.PreStart.NF = 0.0;
                // Swept segments always carry the gate backup step; ProgramLOController then
                // zeroes it for non-gated segments.
                fracNSweep.Step.NF = loSegment.GateBackupNFStep;

                return;
            }

            if (loSegment.SweepMode == LOSweepMode.Stepped)
            {
                fracNSweep.Stop.Freq = loSegment.Stop.FracNFreq;
                fracNSweep.Increment.SetNF(loSegment.NFIncrement);
                fracNSweep.Step.NF = loSegment.NFStep;
                fracNSweep.GateBackupStep.NF = loSegment.GateBackupNFStep;
                fracNSweep.PreStart.NF = 0.0;
                return;
            }

            throw new Exception("Invalid sweep mode");
        }

        /// <summary>
        /// Final per-segment adjustments over the flattened list, then Apply on each: DataAcq
        /// segments use XOR mode, fast lock is enabled only where a segment starts at a different
        /// frequency than the previous one stopped, and dither reset only on the first. The list
        /// must contain at least one DataAcq segment, or transitions[0] throws.
        /// </summary>
        protected void FinalLOsettings(ArrayList loSegments)
        {
            //---Cache the segment index for lo segments that are DataAcq segments
            ArrayList transitions = new ArrayList();
            for (int i = 0; i < loSegments.Count; i++)
            {
                if (((LODataAcqSegment)loSegments[i]).SegmentType == SegmentType.DataAcq)
                    transitions.Add(i);
            }
            LODataAcqSegment lastSegment = null;
            int currentTransition = 0;
            int lastLoop = 0;
            bool doneResetingAllTransitions = false;
            // First DataAcq segment; segments after the last DataAcq one copy its reference
            // dither.
            int loopIndex = (int)transitions[0];
            CrusherVCOSynthLODataAcqSegment transInst = (CrusherVCOSynthLODataAcqSegment)loSegments[loopIndex];

            //---Make the segments PLL mode.. 
            for (int i = 0; i < loSegments.Count; i++)
            {
                CrusherVCOSynthLODataAcqSegment segment = (CrusherVCOSynthLODataAcqSegment)loSegments[i];
                if (segment.SegmentType == SegmentType.DataAcq)
                {
                    segment.PLLMode = PLLMode.XOR;
                }

                //--Fast lock off during a dither
                if (i > 0)
                {
                    // Fast lock is enabled only on a frequency jump between segments, so
                    // consecutive segments that continue at the same frequency keep it off.
                    segment.FastLockEnable = (lastSegment.Stop.FracNFreq != segment.Start.FracNFreq);
                    segment.DitherResetEnable = false;
                }
                else
                {
                    segment.DitherResetEnable = true;
                }

                if (transitions.Count > 0
                    && CrusherVCOSynthLODataAcqSegment.UseRefFreqDither)
                {
                    // Position of the DataAcq segment the walk is heading toward.
                    lastLoop = (int)transitions[currentTransition];
                    CrusherVCOSynthLODataAcqSegment lastDataSegment = (CrusherVCOSynthLODataAcqSegment)loSegments[lastLoop];

                    // Band-edge frequency: 3.6 GHz for band 0, 7.2 GHz otherwise.
                    double endLOofPenUltimateCalcs = segment.LOBand == 0 ? 3.6e9 : 7.2e9;

                    // && binds tighter than ||: any segment starting at the edge, or a Transition
                    // segment stopping at it, gets dither 0.
                    if (segment.Start.LOFreq == endLOofPenUltimateCalcs || segment.Stop.LOFreq == endLOofPenUltimateCalcs && segment.SegmentType == SegmentType.Transition)
                    {
                        segment.ConfigureRefDither = ConfigureRefDither.Manual;
                        segment.RefFreqDither = 0;
                    }
                    else
                        if (i == 0)
                    {
                        // The first segment takes the dither read from hardware by
                        // CalcFirstTransitionSegments.
                        segment.ConfigureRefDither = ConfigureRefDither.Manual;
                        segment.RefFreqDither = m_RefDitherValue;
                    }
                    else
                        if (i < lastLoop)
                    {
                        // With DataAcq positions [3, 8], segments 1 and 2 copy segment 3's dither,
                        // segment 3 keeps its own and moves the target to 8, segments 4 to 7 copy
                        // segment 8's, segment 8 keeps its own and ends the walk, and later
                        // segments copy segment 3's.
                        segment.ConfigureRefDither = ConfigureRefDither.Manual;
                        segment.RefFreqDither = lastDataSegment.RefFreqDither;
                    }
                    else
                        if (doneResetingAllTransitions)
                    {
                        segment.ConfigureRefDither = ConfigureRefDither.Manual;
                        segment.RefFreqDither = transInst.RefFreqDither;
                    }
                    else
                        if (currentTransition < transitions.Count - 1)
                    {
                        currentTransition++;
                    }
                    else
                    {
                        doneResetingAllTransitions = true;
                    }
                }

                // Re-applies each segment so the values set here take effect in its derived
                // settings.
                segment.Apply();

                lastSegment = segment;
            }

        }

        /// <summary>
        /// Appends one line per segment to the debug log in page order, with frequencies in MHz,
        /// sweep time in µs and the load timer in 50 MHz cycles as ProgramLOController writes it. A
        /// null table writes nothing.
        /// </summary>
        protected override void WriteSegmentsToFile(LOSegmentTable loSegments)
        {
            int segCount = 0;
            if (loSegments == null)
                return;

            for (int page = 0; page < loSegments.NumPages; page++)
            {
                foreach (CrusherVCOSynthLODataAcqSegment segment in loSegments.GetPage(page))
                {
                    StringBuilder logOutput = new StringBuilder();
                    logOutput.AppendFormat("LOSeg {0}: {1:F3} to {2:F3}, ",
                        segCount++, segment.Start.LOFreq / 1.0e6, segment.Stop.LOFreq / 1.0e6);
                    logOutput.AppendFormat("(RF {0:F} to {1:F}) NBucket= {2} ",
                        segment.DataAcqStart.Freq / 1.0e6, segment.DataAcqStop.Freq / 1.0e6, segment.NBuckets);
                    logOutput.AppendFormat("ST= {0:F} us, SegType= {1}, ",
                        segment.SweepTime * 1e6, segment.SegmentType);
                    logOutput.AppendFormat("LORDYEn= {0}, ", segment.LOReadyEnable);
                    logOutput.AppendFormat("RefDither= {0}, ", segment.RefFreqDither);
                    logOutput.AppendFormat("LoadTimer= {0}, ", (int)Math.Ceiling(segment.LoadTimer * 50e6));
                    logOutput.AppendFormat("PostSwpDly= {0}, ", segment.PostSweepDelay);
                    logOutput.AppendFormat("LOMode= {0}, ", segment.LOMode);
                    logOutput.AppendFormat("PLLMode= {0}, ", segment.PLLMode);
                    logOutput.AppendFormat("LOBand= {0}, ESOTSel= {1}, ", segment.LOBand, segment.ModulusSelect);
                    logOutput.AppendFormat("PLPFMode= {0}, ", segment.LoopControlBandWidth);
                    logOutput.AppendFormat("IgnCycSlip= {0}, ", segment.IgnoreCycleSlip);
                    // Add End of Line
                    logOutput.Append(Environment.NewLine);
                    File.AppendAllText(m_DebugLogFileName, logOutput.ToString());
                }
            }
        }

        /// <summary>
        /// Picks the pretune loop bandwidth code, with rules tested in order: preselector-stepped
        /// DataAcq segments use m_PLPFRFPreselStepMode; TG-state and Transition segments use 8;
        /// non-sweeping, tune, zero-span and stepped segments use 1; swept segments choose 1, 2 or
        /// 4 from their sweep rate.
        /// </summary>
        protected override int LoopControlBandWidth(LODataAcqSegment loSegment)
        {
            if (loSegment.RFPreselStepMode && loSegment.SegmentType == SegmentType.DataAcq)
                return m_PLPFRFPreselStepMode;
            if (loSegment.TGState
               || loSegment.SegmentType == SegmentType.Transition)
                return 8;
            if (loSegment.Stop.VCOFreq == loSegment.Start.VCOFreq
               || ((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0)
               || ((loSegment.SweepMode & LOSweepMode.Tune) != 0)
               || loSegment.SweepMode == LOSweepMode.Stepped)
                return 1;

            int nominalBandWidth;

            //The pretune loop bandwidth is chosen from the rate of change of the LO frequency
            //scaled by the VCO sensitivity of the band.
            double nominalSweepRate =
                Math.Abs(loSegment.Stop.LOFreq - loSegment.Start.LOFreq) / loSegment.SweepTime;

            int adjustedBand = 0;
            if (loSegment.LOBand == 0)
            {
                adjustedBand = 3;
            }
            else
            {
                adjustedBand = loSegment.LOBand;
            }
            // Band 0 reads m_vcoSens[3] and compares against half the thresholds of the other
            // bands.
            double pDACIntegrator = m_vcoSens[adjustedBand] / 35e6;
            
            // A product of 1e11 in band 2 lies between 4.658e10 and 4.6575e11 and so selects 2; in
            // band 0 the same product exceeds its 2.32875e10 threshold for code 2 but not
            // 2.32875e11, also giving 2.
            if ((pDACIntegrator * nominalSweepRate > 465750000000 && loSegment.LOBand != 0)
                || (pDACIntegrator * nominalSweepRate > 232875000000 && loSegment.LOBand == 0))
            {
                nominalBandWidth = 4;
            }
            else
                if ((pDACIntegrator * nominalSweepRate > 46580000000 && loSegment.LOBand != 0)
                || (pDACIntegrator * nominalSweepRate > 23290000000 && loSegment.LOBand == 0))
            {
                nominalBandWidth = 2;
            }
            else
            {
                nominalBandWidth = 1;
            }
            return nominalBandWidth;
        }

        protected override void VCOPrestoSigmaDeltaOrderRowChanged(object sender, CalFileChangedEventArgs e)
        {
        }

        /// <summary>
        /// Fixed 3 ms wait after each direct pretune strobe.
        /// </summary>
        protected override void DirectSetPretuneDACWait()
        {
            SystemTimer.Tarry(0.003);
        }

        /// <summary>
        /// Called by ProgramLOController for each segment before its strobe.
        /// </summary>
        protected override void SetPrescaler(VCOSynthLODataAcqSegment loSegment)
        {
            LO_MODULUS_SELECT.Set(loSegment.ModulusSelect);
        }

        /// <summary>
        /// Widens the bandwidth code 1 to 2 to 4 to 8; 8 or any other code throws, which ends
        /// ProgramLOController's retry loop.
        /// </summary>
        protected override int IncrementLoopControlBand(LODataAcqSegment loSegment)
        {
            if (loSegment.LoopControlBandWidth == 1)
                return 2;
            if (loSegment.LoopControlBandWidth == 2)
                return 4;
            if (loSegment.LoopControlBandWidth == 4)
                return 8;
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Unable to increment loop bandwidth");
            throw new Exception("Unable to increment loop bandwidth");
        }


        /// <summary>
        /// Computes the Presto delay compensation DAC value for a swept segment.
        /// Returns -1 when the required compensation exceeds the limit, so that the
        /// caller can select a wider loop bandwidth.
        /// </summary>
        /// <param name="coeffs"></param>
        /// <param name="loSegment"></param>
        /// <returns></returns>
        protected int ComputeDelayCompensation(double[] coeffs, LODataAcqSegment loSegment)
        {
            double delta;
            double timeIntegral;
            double tauIntegral;
            double decayConstant;

            int adjustedBand = 0;
            if (loSegment.LOBand == 0)
            {
                adjustedBand = 3;
            }
            else
            {
                adjustedBand = loSegment.LOBand;
            }
            double gainTmp = m_vcoSens[adjustedBand];
            // Four times the VCO sweep rate; negative for downward sweeps, which flips the sign of
            // the compensation.
            timeIntegral = 4.0 * (loSegment.Stop.VCOFreq - loSegment.Start.VCOFreq) / loSegment.SweepTime; // V/s

            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume,
                string.Format("Pretune Sweep Rate (VCO) = %3.2e v/sec", timeIntegral));

            // Must match the decay constant table in ProgramLOController.
            switch (loSegment.LoopControlBandWidth)
            {
                case 0:
                    throw new Exception("Pretune DAC LPF is disconnected");
                case 1:
                    decayConstant = 1.533363e-002;
                    break;

                case 2:
                    decayConstant = 1.53663e-003;
                    break;

                case 4:
                    decayConstant = 1.5693e-004;
                    break;
                case 8:
                    decayConstant = m_R0 * 3e-7;
                    break;
                default:
                    throw new Exception("Incorrect loop control bandwidth ");
            }

            // slope1 + 2·slope2·nf + 3·slope3·nf², used below, is the derivative of the pretune
            // cubic at nf.
            double slope1 = coeffs[1];
            double slope2 = coeffs[2];
            double slope3 = coeffs[3];
            double startNF = loSegment.Start.FracNFreq / loSegment.RefFreq;
            double stopNF = loSegment.Stop.FracNFreq / loSegment.RefFreq;
            // For gated sweeps use the middle of the segment.
            if (GateMethod == GateMethod.NUDGE)
            {
                // Gated sweeps evaluate the derivative at the middle NF instead of the start.
                startNF += (stopNF - startNF) / 2.0;
            }

            // Only traced; it does not affect the returned code.
            double vIntegral = decayConstant * (loSegment.Stop.VCOFreq - loSegment.Start.VCOFreq)
                / (gainTmp * loSegment.SweepTime);

            tauIntegral = -0.0014476933755165288 * timeIntegral * decayConstant
                * (slope1 + 3.0 * slope3 * startNF * startNF + 2.0 * slope2 * startNF) / 100e6;

            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume,
                string.Format("Pretune Sweep Rate = %3.2e Hz/sec, Delay = %3.2e sec\n Delay Voltage = %3.2e v",
                timeIntegral, decayConstant, tauIntegral));

            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume,
                string.Format("Pretune Sweep Rate = %3.2e Hz/sec, Delay = %3.2e sec\n Old Delay Voltage = %3.2e v",
                timeIntegral, decayConstant, vIntegral));

            tauIntegral = tauIntegral * 56.2 / 28.7;
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error,
                string.Format("Delay Comp Voltage = %4.2fV ", tauIntegral));

            // Above 5 V the code would leave the DAC range, so the caller widens the bandwidth and
            // tries again.
            if (Math.Abs(tauIntegral) > 5.0)
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume,
                    string.Format("Delay Compensation Exceeds Limit - Please reduce sweep rate"));
                return -1;
            }

            // 1.0 V gives delta 410.1 and code 1638; −2.0 V gives −818.7, truncated to −818, and
            // code 2866. The ±5 V limit keeps the code between 0 (at 5 V) and 4095 (at −5 V).
            delta = tauIntegral * 2048.0 / 5.0 + 0.5;
            int TauSum = 2048 - (int)delta;
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume,
                string.Format("Delay DAC = %d (%4.2fV)", TauSum, 10.0 * TauSum / 4096.0));

            return TauSum;
        }

        protected override int FreqBus(NFFreqInfo nfFreqInfo)
        {
            return nfFreqInfo.FreqBus;
        }

        /// <summary>
        /// Entries start null; ProgramLOController fills each through FracNSweepInfoHelper.
        /// </summary>
        protected override FracNSweepInfo[] FracNSweepInfoArr(int count)
        {
            return new DualLoopLOFracNSweepInfo[count];
        }

        protected override FracNSweepInfo FracNSweepInfoHelper(double refFreq)
        {
            return new DualLoopLOFracNSweepInfo(refFreq);
        }

        protected override VCOSynthLODataAcqSegment DataAcqSegmentHelper(int nBuckets, double ifFreq,
            int loHarmonic, int vcoHarmonic, LOMode loMode)
        {
            return new CrusherVCOSynthLODataAcqSegment(nBuckets, ifFreq, loHarmonic, vcoHarmonic, loMode);
        }
        /// <summary>
        /// Sweep rate given to every transition segment; Init sets it to 5e12.
        /// </summary>
        protected double m_RetraceSpeed;

        /// <summary>
        /// Wraps the base transition segment with retrace rate, mid-bandwidth loop, PFD mode and a
        /// 20 µs load timer (1000 clock cycles), the defaults for retrace segments.
        /// </summary>
        protected CrusherVCOSynthLODataAcqSegment CalcCrusherTransitionSegment(double startLOFreq, double stopLOFreq,
            LODataAcqSegment fromLOSegment)
        {
            CrusherVCOSynthLODataAcqSegment transitionSegment =
                (CrusherVCOSynthLODataAcqSegment)CalcTransitionSegment(startLOFreq, stopLOFreq, fromLOSegment);
            transitionSegment.SweepRate = m_RetraceSpeed;
            transitionSegment.LOMode = LOMode.MidBandwidth;
            transitionSegment.PLLMode = PLLMode.PFD;
            transitionSegment.LoadTimer = 20e-6;
            return transitionSegment;
        }

        /// <summary>
        /// Builds the segments that carry the LO from the stop of loSegment to the start of
        /// nextLoSegment, choosing a path by start and end band, and appends load-exit segments
        /// when the next one is DataAcq. Band 1/2 switches park at the band-change frequency with
        /// IgnoreCycleSlip so the pretune DAC holds during the switch. Each segment is applied
        /// before it is added.
        /// </summary>
        protected override LODataAcqSegment[] CalcTransitionSegments(LODataAcqSegment loSegment,
            LODataAcqSegment nextLoSegment)
        {
            double bandEdgeFreq;
            double targetHighEdgeFreq;
            double bandTest;
            ArrayList transitionSegments = new ArrayList();
            CrusherVCOSynthLODataAcqSegment transitionSegment;

            // With equal frequency and band only the load exits are produced.
            int startBand = loSegment.LOBand;
            int endBand = nextLoSegment.LOBand;
            double startLO = loSegment.Stop.LOFreq;
            double endLO = nextLoSegment.Start.LOFreq;

            //Start with the simplest cases and work our way to the most complex.
            if (startLO != endLO || startBand != endBand)
            {
                //Are the bands the same.
                if (startBand == endBand)
                {
                    //Same band just connect the two LO frequencies
                    transitionSegment = CalcCrusherTransitionSegment(startLO, endLO, loSegment);
                    // Same band: a single segment straight from the stop frequency to the next
                    // start.
                    transitionSegment.Apply();
                    transitionSegments.Add(transitionSegment);
                }
                // Bands can be 1 -> 2 or 2 -> 1
                else if ((startBand == 1 || startBand == 2) && (endBand == 1 || endBand == 2))
                {
                    // When both ends lie between 5.4 and 5.8 GHz the LO moves first and then parks
                    // for the switch; otherwise it goes to 5.6 GHz, parks, and then sweeps from
                    // 5.6 GHz to the target.
                    if (startLO >= 5.4e9 && startLO <= 5.8e9 &&
                        endLO >= 5.4e9 && endLO <= 5.8e9)
                    {
                        //We can bridge this switch by using a DOUBLE transition
                        transitionSegment = CalcCrusherTransitionSegment(startLO, endLO, loSegment);
                        transitionSegment.Apply();
                        transitionSegments.Add(transitionSegment);

                        // The parking frequency depends only on the target band: 12 GHz toward
                        // band 1, 12.2 GHz toward band 2.
                        bandTest = nextLoSegment.LOBand == 1 ? sm_BandChangeFreq2to1 : sm_BandChangeFreq1to2;
                        transitionSegment = CalcCrusherTransitionSegment(bandTest, bandTest, nextLoSegment);
                        transitionSegment.IgnoreCycleSlip = 1;
                        transitionSegment.Apply();
                        transitionSegments.Add(transitionSegment);
                    }
                    else
                    {
                        //Go through 5.6e9 for the band switch
                        targetHighEdgeFreq = 5.6e9;
                        transitionSegment = CalcCrusherTransitionSegment(startLO, targetHighEdgeFreq, loSegment);
                        transitionSegment.Apply();
                        transitionSegments.Add(transitionSegment);

                        //Make an intermediate band switch
                        bandTest = nextLoSegment.LOBand == 1 ? sm_BandChangeFreq2to1 : sm_BandChangeFreq1to2;
                        transitionSegment = CalcCrusherTransitionSegment(bandTest, bandTest, nextLoSegment);
                        transitionSegment.IgnoreCycleSlip = 1;
                        transitionSegment.Apply();
                        transitionSegments.Add(transitionSegment);

                        //Make the target end band switch
                        transitionSegment = CalcCrusherTransitionSegment(targetHighEdgeFreq, endLO, nextLoSegment);
                        transitionSegment.Apply();
                        transitionSegments.Add(transitionSegment);
                    }
                }
                // Bands can be 0 -> 3 or 3 -> 0
                else if ((startBand == 0 || startBand == 3) && (endBand == 0 || endBand == 3))
                {
                    // Band 0 to 3 starts the segment at double the stop frequency and band 3 to 0
                    // at half, so one segment spans the change.
                    double startFreq = startBand == 0 ? startLO * 2.0 : startLO / 2.0;
                    transitionSegment = CalcCrusherTransitionSegment(startFreq, endLO, nextLoSegment);
                    transitionSegment.Apply();
                    transitionSegments.Add(transitionSegment);
                }
                else if (startBand != 1 && endBand != 1)
                {
                    //Move through the 3.6/7.2 band edge and reset the modulus there
                    bandEdgeFreq = startBand == 0 ? 3.6e9 : 7.2e9;
                    // Remaining pairs without band 1 (0 or 3 with 2): move to the starting band's
                    // edge, park at the ending band's edge with the modulus forced to 1 when
                    // leaving band 2 and 0 otherwise, then sweep to the target.
                    transitionSegment = CalcCrusherTransitionSegment(startLO, bandEdgeFreq, loSegment);
                    transitionSegment.Apply();
                    transitionSegments.Add(transitionSegment);

                    bandEdgeFreq = endBand == 0 ? 3.6e9 : 7.2e9;
                    transitionSegment = CalcCrusherTransitionSegment(bandEdgeFreq, bandEdgeFreq, nextLoSegment);
                    transitionSegment.ConfigureModulusSelect = ConfigureModulusSelect.Manual;
                    transitionSegment.ModulusSelect = startBand == 2 ? 1 : 0;
                    transitionSegment.Apply();
                    transitionSegments.Add(transitionSegment);

                    transitionSegment = CalcCrusherTransitionSegment(bandEdgeFreq, endLO, nextLoSegment);
                    transitionSegment.Apply();
                    transitionSegments.Add(transitionSegment);
                }
                else if (startBand == 1)
                {
                    //Switching from Band 1 to another band
                    targetHighEdgeFreq = 5.6e9;
                    // Band 1 to band 0 or 3: via 5.6 GHz, a band-2 park at 12.2 GHz, then 5.6 to
                    // 7.2 GHz in band 2, a park at the target band edge with modulus 1, and a
                    // sweep to the target.
                    transitionSegment = CalcCrusherTransitionSegment(startLO, targetHighEdgeFreq, loSegment);
                    transitionSegment.Apply();
                    transitionSegments.Add(transitionSegment);

                    // The overload with band index 2 places this parking segment in band 2.
                    transitionSegment = (CrusherVCOSynthLODataAcqSegment)CalcTransitionSegment(sm_BandChangeFreq1to2, sm_BandChangeFreq1to2, loSegment, 2, loSegment.LOHarmonic, 8);
                    transitionSegment.SweepRate = m_RetraceSpeed;
                    transitionSegment.LOMode = LOMode.MidBandwidth;
                    transitionSegment.PLLMode = PLLMode.PFD;
                    transitionSegment.LoadTimer = 20e-6;
                    transitionSegment.IgnoreCycleSlip = 1;
                    transitionSegment.Apply();
                    transitionSegments.Add(transitionSegment);

                    bandEdgeFreq = 7.2e9;
                    transitionSegment = (CrusherVCOSynthLODataAcqSegment)CalcTransitionSegment(targetHighEdgeFreq, bandEdgeFreq, loSegment, 2, loSegment.LOHarmonic, 8);
                    transitionSegment.SweepRate = m_RetraceSpeed;
                    transitionSegment.LOMode = LOMode.MidBandwidth;
                    transitionSegment.PLLMode = PLLMode.PFD;
                    transitionSegment.LoadTimer = 20e-6;
                    transitionSegment.Apply();
                    transitionSegments.Add(transitionSegment);

                    bandEdgeFreq = endBand == 0 ? 3.6e9 : 7.2e9;
                    transitionSegment = CalcCrusherTransitionSegment(bandEdgeFreq, bandEdgeFreq, nextLoSegment);
                    transitionSegment.ConfigureModulusSelect = ConfigureModulusSelect.Manual;
                    transitionSegment.ModulusSelect = 1;
                    transitionSegment.Apply();
                    transitionSegments.Add(transitionSegment);

                    transitionSegment = CalcCrusherTransitionSegment(bandEdgeFreq, endLO, nextLoSegment);
                    transitionSegment.Apply();
                    transitionSegments.Add(transitionSegment);
                }
                else
                {
                    //Switching from another band to Band 1
                    bandEdgeFreq = startBand == 0 ? 3.6e9 : 7.2e9;
                    // Band 0 or 3 to band 1: to the starting band edge, a band-2 park at 7.2 GHz
                    // with modulus 0, 7.2 down to 5.6 GHz in band 2, a park at 12 GHz with
                    // IgnoreCycleSlip, then 5.6 GHz to the target.
                    transitionSegment = CalcCrusherTransitionSegment(startLO, bandEdgeFreq, loSegment);
                    transitionSegment.Apply();
                    transitionSegments.Add(transitionSegment);

                    bandEdgeFreq = 7.2e9;
                    transitionSegment = (CrusherVCOSynthLODataAcqSegment)CalcTransitionSegment(bandEdgeFreq, bandEdgeFreq, loSegment, 2, loSegment.LOHarmonic, 8);
                    transitionSegment.ConfigureModulusSelect = ConfigureModulusSelect.Manual;
                    transitionSegment.ModulusSelect = 0;
                    transitionSegment.LOMode = LOMode.MidBandwidth;
                    transitionSegment.PLLMode = PLLMode.PFD;
                    transitionSegment.LoadTimer = 20e-6;
                    transitionSegment.Apply();
                    transitionSegments.Add(transitionSegment);

                    targetHighEdgeFreq = 5.6e9;
                    transitionSegment = (CrusherVCOSynthLODataAcqSegment)CalcTransitionSegment(bandEdgeFreq, targetHighEdgeFreq, loSegment, 2, loSegment.LOHarmonic, 8);
                    transitionSegment.SweepRate = m_RetraceSpeed;
                    transitionSegment.LOMode = LOMode.MidBandwidth;
                    transitionSegment.PLLMode = PLLMode.PFD;
                    transitionSegment.LoadTimer = 20e-6;
                    transitionSegment.Apply();
                    transitionSegments.Add(transitionSegment);

                    transitionSegment = CalcCrusherTransitionSegment(sm_BandChangeFreq2to1, sm_BandChangeFreq2to1, nextLoSegment);
                    transitionSegment.IgnoreCycleSlip = 1;
                    transitionSegment.Apply();
                    transitionSegments.Add(transitionSegment);

                    transitionSegment = CalcCrusherTransitionSegment(targetHighEdgeFreq, endLO, nextLoSegment);
                    transitionSegment.Apply();
                    transitionSegments.Add(transitionSegment);
                }
            }

            //Add the LoadExits
            if (nextLoSegment.SegmentType == SegmentType.DataAcq)
            {
                // Load exits: a fine-tuned PFD segment with a 100 µs load timer, then a fine-tuned
                // XOR segment, which is the one CalcFirstTransitionSegments searches for, then one
                // in the target's own mode if that is not fine-tuned.
                transitionSegment = CalcCrusherTransitionSegment(endLO, endLO, nextLoSegment);
                transitionSegment.LOMode = LOMode.FineTuned;
                transitionSegment.LoadTimer = 100e-6;
                transitionSegment.Apply();
                transitionSegments.Add(transitionSegment);

                transitionSegment = CalcCrusherTransitionSegment(endLO, endLO, nextLoSegment);
                transitionSegment.LOMode = LOMode.FineTuned;
                transitionSegment.PLLMode = PLLMode.XOR;
                transitionSegment.Apply();
                transitionSegments.Add(transitionSegment);
                if (nextLoSegment.LOMode != LOMode.FineTuned)
                {
                    transitionSegment = CalcCrusherTransitionSegment(endLO, endLO, nextLoSegment);
                    transitionSegment.LOMode = nextLoSegment.LOMode;
                    transitionSegment.PLLMode = PLLMode.XOR;
                    transitionSegment.Apply();
                    transitionSegments.Add(transitionSegment);
                }
            }

            return (LODataAcqSegment[])transitionSegments.ToArray(typeof(LODataAcqSegment));
        }

        /// <summary>
        /// Builds the segments from the LO's current state to loSegment at the start of a sweep and
        /// sets m_FirstSegmentIndex to the last XOR, fine-tuned segment in them. Before m_tune is
        /// set it assumes the LO sits at 7.2 GHz; afterwards it reads the frequency back and, near
        /// a band-change frequency or when resetAfterUnlock is true, substitutes a known frequency
        /// and suppresses unlock reporting.
        /// </summary>
        protected virtual LODataAcqSegment[] CalcFirstTransitionSegments(LODataAcqSegment loSegment, bool resetAfterUnlock)
        {
            int ignoreCycleSlip = 0;
            int firstTransitionSegmentIndex = 0;
            ArrayList transitionSegments = new ArrayList();
            if (UseTransitionSegments)
            {
                //7.2Ghz to the correct band
                CrusherVCOSynthLODataAcqSegment transitionSegment;
                // Base transitions are appended after this class's own segments.
                LODataAcqSegment[] loTransitionSegments = base.CalcFirstTransitionSegments(loSegment);

                // We will need to find what the start LO Frequency is for the band Pretune
                // For Presto, we request the current FN value from a Diagnostic latch.
                if (m_tune)
                {
                    double dataLatch = 0;
                    double oldDataLatch = 0;
                    //Crusher
                    for (int i = 0; i < 10; i++)
                    {
                        // Up to 10 reads, ending early when two consecutive ones agree, so the
                        // value is taken once the frequency bus has stopped changing.
                        m_RefDitherValue = LO_REFERENCE_DITHER.Value;
                        // The reference is SecondLOFreq divided by 48 plus the dither over 16;
                        // with dither 0 it is SecondLOFreq / 48.
                        m_refFreq = SecondLOFreq / (48 + LO_REFERENCE_DITHER.Value / 16.0);

                        //For DCV V3.6 and beyond have to use a seperate register for frequency bus.
                        ((Presto)m_FracN).DiagnosticAddressLatch.Set(31);
                        // Address 31 gives the integer part and address 30 the fraction, which is
                        // divided by 65536 when the two are combined.
                        ulong diagnosticReadLatch = ((Presto)m_FracN).DiagnosticReadLatch.Value; 
                        ((Presto) m_FracN).DiagnosticAddressLatch.Set(30);
                        ulong diagnosticAddressLatchTemp = ((Presto)m_FracN).DiagnosticReadLatch.Value;

                        dataLatch = diagnosticReadLatch + diagnosticAddressLatchTemp / (double)(1 << 16);

                        if (PathModelOptions.Instance.IsOption("544"))
                        {
                            SystemTimer.Tarry(0.25*1e-3);
                        }
                        else
                        {
                            SystemTimer.Tarry(0.1*1e-3);
                        }
                        const double fudgeFactor = 1.0; 
                        // NF times twice the reference gives the frequency compared against the
                        // thresholds below.
                        dataLatch = 2 * m_refFreq * dataLatch * fudgeFactor;

                        if (i > 0 && dataLatch == oldDataLatch)
                        {
                            break;
                        }
                        oldDataLatch = dataLatch;
                    }

                    // Cleared here so only the branches below that suppress reporting can set it
                    // again.
                    m_AbortedDuringBand1n2Switching = false;
                    // Examples: a read-back of 6.1 GHz starts from band index 2 and 10 GHz from
                    // index 3. resetAfterUnlock true skips every branch but the last.
                    if (dataLatch <= 5.6e9 && !resetAfterUnlock)
                    {
                        firstTransitionSegmentIndex = 1;
                    }
                    else if (dataLatch <= 7.2E9 && !resetAfterUnlock)
                    {
                        firstTransitionSegmentIndex = 2;
                    }
                    else if (dataLatch < 1.1e10 && !resetAfterUnlock)
                    {
                        firstTransitionSegmentIndex = 3;
                    }
                    else if (Math.Abs(dataLatch - sm_BandChangeFreq1to2) < 50e6 && !resetAfterUnlock)
                    {       // between 12.1 & 12.2
                        // 12.18 GHz is within 50 MHz of the band-2 parking frequency: the start is
                        // moved to 5.6 GHz in index 2 with cycle slips ignored. A read-back
                        // exactly 50 MHz away does not match.
                        dataLatch = 5.6e09;       // Just outside of switching region.
                        firstTransitionSegmentIndex = 2;
                        ignoreCycleSlip = 1;
                        // reporting is disabled 'cause glitch
                        if (!SuppressUnlockReporting)
                        {
                            SuppressUnlockReporting = true;
                            m_AbortedDuringBand1n2Switching = true;
                        }
                    }
                    else if (Math.Abs(dataLatch - sm_BandChangeFreq2to1) < 50e6 && !resetAfterUnlock)
                    {       // between 11.9 & 12.0
                        dataLatch = 5.6e09;       // Just outside of switching region.
                        firstTransitionSegmentIndex = 1;
                        ignoreCycleSlip = 1;
                        // reporting is disabled 'cause glitch
                        if (!SuppressUnlockReporting)
                        {
                            SuppressUnlockReporting = true;
                            m_AbortedDuringBand1n2Switching = true;
                        }
                    }
                    else
                    {
                        // Anything else, including every reset after an unlock, is logged and
                        // restarted from 9 GHz in index 3 with cycle slips ignored.
                        DateTime dt = DateTime.Now;

                        StringBuilder debugInfo = new StringBuilder();
                        debugInfo.Append(dt.ToString());
                        debugInfo.AppendFormat(": Read Freq Bus= {0:F3} MHz, Current SuppressUnlockReporting= {1}, forceResetAfterUnlock={2}",
                            dataLatch / 1.0e6, SuppressUnlockReporting, resetAfterUnlock);
                        debugInfo.Append(Environment.NewLine);
                        File.AppendAllText(m_DebugLogFileName, debugInfo.ToString());

                        dataLatch = 9e9;//Well out of band1n2 restart range.
                        firstTransitionSegmentIndex = 3;
                        ignoreCycleSlip = 1;
                        // reporting is disabled 'cause glitch
                        if (!SuppressUnlockReporting)
                        {
                            SuppressUnlockReporting = true;
                            m_AbortedDuringBand1n2Switching = true;
                        }
                    }

                    // The starting segment parks at the read-back or substituted frequency in the
                    // chosen band index.
                    transitionSegment = (CrusherVCOSynthLODataAcqSegment)CalcTransitionSegment(dataLatch, dataLatch, loSegment, firstTransitionSegmentIndex, loSegment.LOHarmonic, 8);
                    transitionSegment.LOMode = LOMode.MidBandwidth;
                    transitionSegment.PLLMode = PLLMode.PFD;
                    transitionSegment.Apply();
                }
                else
                {
                    double rfFreq = 7.2e9;
                    // Untuned start assumes 7.2 GHz: band index 3 for target bands above 2,
                    // otherwise 2; setting m_tune makes later calls read the hardware instead.
                    firstTransitionSegmentIndex = loSegment.LOBand > 2 ? ((int)3) : ((int)2);
                    transitionSegment = (CrusherVCOSynthLODataAcqSegment)CalcTransitionSegment(rfFreq, rfFreq, loSegment, firstTransitionSegmentIndex, loSegment.LOHarmonic, 8);
                    transitionSegment.LOMode = LOMode.MidBandwidth;
                    transitionSegment.PLLMode = PLLMode.PFD;
                    transitionSegment.Apply();
                    m_tune = true;
                }
                transitionSegments.Add(transitionSegment);
                // The path from the starting segment to the target comes from
                // CalcTransitionSegments and so ends with the load exits when the target is
                // DataAcq.
                LODataAcqSegment[] tuneTransitionSegments = CalcTransitionSegments(transitionSegment, loSegment);
                for (int i = 0; i < tuneTransitionSegments.Length; i++)
                {
                    transitionSegments.Add(tuneTransitionSegments[i]);
                }
                // Set after the path was computed, so the path is built from the starting segment
                // without the cycle-slip setting.
                transitionSegment.IgnoreCycleSlip = ignoreCycleSlip;

                for (int i = 0; i < loTransitionSegments.Length; i++)
                {
                    transitionSegments.Add(loTransitionSegments[i]);
                }
            }
            // No segments means UseTransitionSegments is off and the sweep starts at index 0.
            if (transitionSegments.Count == 0)
            {
                m_FirstSegmentIndex = 0;
            }
            else if (transitionSegments.Count > 1)
            {
                // Searching from the end picks the last XOR, fine-tuned segment; not finding one
                // throws, as does a single segment.
                for (int i = transitionSegments.Count - 1; i >= 0; i--)
                {
                    LODataAcqSegment segment = (LODataAcqSegment)transitionSegments[i];
                    if (segment.PLLMode == PLLMode.XOR && segment.LOMode == LOMode.FineTuned)
                    {
                        m_FirstSegmentIndex = i;
                        break;
                    }
                    if (i == 0)
                    {
                        throw new Exception("Index error calculating retrace.");
                    }
                }
            }
            else
            {
                throw new Exception("Index error calculating retrace.");
            }
            return (LODataAcqSegment[])transitionSegments.ToArray(typeof(LODataAcqSegment));
        }

        /// <summary>
        /// Fields of the loop control word; each is shifted into place by LatchValue without
        /// masking, so a field wider than its slot spills into the next one.
        /// </summary>
        protected struct LoopControl
        {
            /// <summary>
            /// Bits 0 to 3.
            /// </summary>
            public ushort LOBand;
            /// <summary>
            /// Bits 4 to 7; the bandwidth codes 1, 2, 4 and 8 fit.
            /// </summary>
            public ushort PretuneLPF;
            public ushort WBW;
            public ushort PLLShortN;
            public ushort SkipIntSwp;
            public ushort GateEnable;
            public ushort PFD_XOR;
            public ushort MBW;
            public ushort NBW;
            public ushort IgnoreCycleSlip;
            public ushort UpdatePretuneDACAtEndOfGates;

            public uint LatchValue
            {
                get
                {
                    // LOBand 2, PretuneLPF 8, MBW 1 and PFD_XOR 0 give 0x2 | 0x80 | 0x2000 =
                    // 0x2082.
                    return (uint)LOBand
                        | (uint)PretuneLPF << 4
                        | (uint)WBW << 8
                        | (uint)PLLShortN << 9
                        | (uint)SkipIntSwp << 10
                        | (uint)GateEnable << 11
                        | (uint)PFD_XOR << 12
                        | (uint)MBW << 13
                        | (uint)NBW << 14
                        | (uint)IgnoreCycleSlip << 15
                        | (uint)UpdatePretuneDACAtEndOfGates << 16;
                }
            }
        }
    }
}
