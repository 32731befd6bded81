/*
 * Each sweep step is built up in the shared latch set `HardwareInfo` and then pushed to the source
 * hardware. The constructor creates five stage objects: synthesizer, modulator, attenuator, output
 * stage and ALC loop. In `SetupStep`, each stage writes its part of the step into `HardwareInfo`,
 * and then `ProgramStep` writes the registers in a fixed order. `ProgramStep` ends by either
 * programming the sequencer control registers or the IQ DAC and Feldspar filter path, depending on
 * `m_ApplyPrestoSequencerMode`. `Bind` must run before `ProgramIQ` or `DelayForSettling`, because
 * both use `m_SourceApi`, which is only set there.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.CommonBaseband.HWControl;
using static Agilent.CommonBaseband.HWControl.Feldspar;



namespace HADS
{
/// <summary>
/// encapselates the logic about programming the source hardware.
/// </summary>
   public class CRFSHardware : CRFSPresto
    {

        private CRFSSynthesizer m_CRFSSynthesizer;
        private CRFSModulator m_CRFSModulator;
        private CRFSAttenuator m_CRFSAttenuator;
        private CRFSOutputStage m_CRFSOutputStage;
        private CRFSALCLoop m_CRFSALCLoop;
        private CRFSCalibrator m_CRFSCalibrator;
        /// <summary>
        /// Null until `Bind` fetches it from the hardware manager.
        /// </summary>
        private SourceApiWrapper m_SourceApi;

        public CRFSHardware():base()
        {
            m_CRFSSynthesizer = new CRFSSynthesizer();
            m_CRFSModulator = new CRFSModulator();
            m_CRFSAttenuator = new CRFSAttenuator();
            m_CRFSOutputStage = new CRFSOutputStage();
            m_CRFSALCLoop = new CRFSALCLoop();
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_CRFSCalibrator = hwMgr.GetHardware("CRFSCalibrator") as CRFSCalibrator;
            m_SourceApi = (SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper");
        }


        /// <summary>
        /// configure the hardware for rf to be blanked because we do not have a powerOn.
        /// </summary>
        public override void Shutdown()
        {
            // The `RFBlank` calls only change the latch set; nothing reaches the hardware until
            // the `ProgramStep(false)` call below.
            CRFSPrestoLatchSet latchSet = HardwareInfo;

            m_CRFSAttenuator.RFBlank( latchSet );
            m_CRFSOutputStage.RFBlank( latchSet );
            m_CRFSALCLoop.RFBlank( latchSet );

            ProgramStep(false);
        }

        public void SetupStep(CWSourceSegmentInfo segment, 
            CRFSCalibrationResult calResult) 
        {
            // The two-argument overload always passes true for `forceWrite`.
            SetupStep(segment, calResult, true);
        }

        public void SetupStep(CWSourceSegmentInfo segment, 
            CRFSCalibrationResult calResult,
            bool forceWrite) 
        {
            CRFSPrestoLatchSet latchSet = HardwareInfo;


            // All five stages fill the same latch set before the single `ProgramStep` call, so the
            // registers are written once for the whole step.
            SetupSynthesizer( segment, calResult, latchSet );
            SetupModulator( segment, calResult, latchSet );
            SetupAttenuator( segment, calResult, latchSet );
            SetupOutputAttenuator(segment, calResult, latchSet);
            SetupALCLoop( segment, calResult, latchSet );

            ProgramStep(forceWrite);
        }

        public void SetupTransitionStateALCHoldOff()
        {
            // Setting the gate hold alone changes nothing on the hardware; registers 1 and 5 must
            // then be written, both forced.
            this.HardwareInfo.ALCGateHold = 1;
            ProgramHWControlReg1(true);
            ProgramHWControlReg5(true);
        }

        public void SetupTransitionStateALCSpeedNormal()
        {
            this.HardwareInfo.ALCSpeedControl = 0;
            ProgramHWControlReg4(true);
            ProgramHWControlReg5(true);

        }

        public void SetupSynthesizer(CWSourceSegmentInfo segment, CRFSCalibrationResult calResult, CRFSPrestoLatchSet latchSet)
        {
            m_CRFSSynthesizer.InitNewSweep(segment, calResult, latchSet);
        }

        public void SetupModulator(CWSourceSegmentInfo segment, CRFSCalibrationResult calResult, CRFSPrestoLatchSet latchSet)
        {
            m_CRFSModulator.InitNewSweep(segment, calResult, latchSet);
        }

        public void SetupAttenuator(CWSourceSegmentInfo segment, CRFSCalibrationResult calResult, CRFSPrestoLatchSet latchSet)
        {
            m_CRFSAttenuator.InitNewSweep(segment, calResult, latchSet);
        }
        public void SetupOutputAttenuator(CWSourceSegmentInfo segment, CRFSCalibrationResult calResult, CRFSPrestoLatchSet latchSet)
        {
            m_CRFSOutputStage.InitNewSweep(segment, calResult, latchSet);
        }
        public void SetupALCLoop(CWSourceSegmentInfo segment, CRFSCalibrationResult calResult, CRFSPrestoLatchSet latchSet)
        {
            m_CRFSALCLoop.InitNewSweep(segment, calResult, latchSet);
        }


        public void ProgramStep()
        {
            ProgramStep(true);
        }

        public void ProgramStep(bool forceWrite)
        {
            // Status interrupts are masked only outside sequencer mode, before any register is
            // written.
            if (!m_ApplyPrestoSequencerMode)
            {
                m_CrfsInterruptMonitor.MaskStatusInterrupts();
            }

            ProgramLORouting(forceWrite);
            ProgramPLL(forceWrite);
            ProgramNFracF(forceWrite);
            ProgramPLLHarmonicFilter(forceWrite);
            ProgramModulator(forceWrite);
            ProgramPostModulationAttenuators(forceWrite);
            ProgramPostModulationFilter(forceWrite);
            ProgramDownconverter(forceWrite);
            ProgramALC(forceWrite);
 
            ProgramOutputAttenuators(forceWrite);
            ProgramOutputAttenRouting(forceWrite);

            // In sequencer mode, trigger routing and control registers 1 to 5 are written, and
            // register 5 is always forced whatever `forceWrite` is. Otherwise the IQ path is
            // programmed.
            if (m_ApplyPrestoSequencerMode)
            {
                ProgramTriggerRouting(forceWrite);
                ProgramHWControlReg1(forceWrite);
                ProgramHWControlReg2(forceWrite);
                ProgramHWControlReg3(forceWrite);
                ProgramHWControlReg4(forceWrite);
                ProgramHWControlReg5(true);
            }
            else
            {
                //IQ and Semi-Manual Sweep Signal Sources 
                ProgramIQ();
            }


        }
        public void ProgramIQ()
        {

            //Program iq dac
            m_SourceApi.SourceApi.TxFpga.IQDac.InterpolationFactor = 2;
            // The casts truncate the double latch values toward zero before they reach the DAC.
            m_SourceApi.SourceApi.TxFpga.IQDac.IDacGain = (int)HardwareInfo.IGainDac.Value;
            m_SourceApi.SourceApi.TxFpga.IQDac.IDacOffset = (int)HardwareInfo.IDacOffset.Value;
            m_SourceApi.SourceApi.TxFpga.IQDac.QDacGain = (int)HardwareInfo.QGainDac.Value;
            m_SourceApi.SourceApi.TxFpga.IQDac.QDacOffset = (int)HardwareInfo.QDacOffset.Value;
            m_SourceApi.SourceApi.TxFpga.IQDac.Apply(false);

            //Program feldsparfilter to output half of desired signal in I channel
            //signal fed from 10MSps fixed iq source will be internally upconverted by 2 to 20mspS and filtered by
            //space optmized FIR filter at 20MSps.  The other DAC is used to create virtual Q and is made equal to negative I therefore
            //the I Signal may be cascaded.
            m_SourceApi.SourceApi.Feldspar.FilterMode2.Function = 1;
            m_SourceApi.SourceApi.Feldspar.FilterMode2.TapCount = 0;
            m_SourceApi.SourceApi.Feldspar.FilterMode2.Mode = FilterModes.BYPASS_C_D;
            Double IGain = HardwareInfo.FeldsparIGain.Value;
            Double QGain = HardwareInfo.FeldsparQGain.Value;
            // Both gains are scaled by 2^19 (524288). For example, `IGain` 0.5 and `QGain` 0.25
            // give `Tap0val` = round(524288 × 0.75) = 393216 and `Tap1val` = round(524288 × 0.25)
            // = 131072.
            int Tap0val = (int)Math.Round(((1<<19)*(IGain+QGain)));
            int Tap1val = (int)Math.Round(((1<<19)*(IGain-QGain)));
            int[] ILowerList  = new int [6];
            int[] QLowerList  = new int [6];
            // Only indices 0, 2 and 4 are filled. Indices 1, 3 and 5 keep the array's default of
            // zero.
            for (int i=0;i<3;i++)
            {
                ILowerList[i*2] = Tap0val;
                QLowerList[i*2] = Tap1val;
            }
            m_SourceApi.SourceApi.Feldspar.Filter2ACoefficients = ILowerList;
            m_SourceApi.SourceApi.Feldspar.Filter2BCoefficients = QLowerList;
            m_SourceApi.SourceApi.TxFpga.FeldsparMarkDelay.OutMarkDelayA = 32;
            m_SourceApi.SourceApi.TxFpga.FeldsparMarkDelay.Apply(m_SourceApi.SourceApi.ActivePort, false);

            m_SourceApi.SourceApi.Feldspar.Apply(m_SourceApi.SourceApi.ActivePort, false);

        }

        public void ProgramIQ(int stepIdx)
        {
            // The step index is stored in the inherited `m_setpoint` before the IQ settings are
            // written.
            m_setpoint = stepIdx;
            ProgramIQ();
        }
        public UInt32 us2MoonstoneTime(int us)
        {

            // Converts microseconds to ticks of a 10 MHz clock, which is ten ticks per
            // microsecond. For example, 50 µs gives 500.
            return (UInt32)(10e6 * (us) / 1e6);
        }

        public void DelayForSettling(int us)
        {

            // The lock covers both the mode check and the wait, so the chosen delay method matches
            // the mode for the whole delay. The `finally` block releases the lock even if the wait
            // throws.
            m_SourceApi.LockControlStreamMode();
            try
            {
                if (m_SourceApi.GetCurrentControlStreamMode())
                {
                    // The timer is armed and any pending TIMER event is cleared before waiting.
                    // This way the wait ends on this timer rather than on an earlier event.
                    m_SourceApi.SourceApi.SetTimer(us2MoonstoneTime(us));
                    m_SourceApi.SourceApi.ClearEvents(SourceEvent.TIMER);
                    m_SourceApi.SourceApi.WaitForEvent(SourceEvent.TIMER);
                }
                else
                {
                    // Without control stream mode, the delay falls back to a software wait in
                    // seconds.
                    SystemTimer.Tarry(us * 1e-6);
                }
            }
            finally
            {
                m_SourceApi.UnlockControlStreamMode();
            }
        }


        public void Move2NextState()
        {
            // Pulses the latch 0, 1, 0, giving one rising and one falling edge and leaving it at
            // 0.
            PrestoDitherFreqHop.Set(0, true);
            PrestoDitherFreqHop.Set(1, true);
            PrestoDitherFreqHop.Set(0, true);
        }

        public void ProgramPrestoSequencerBegin()
        {
            // The sequencer is disabled and put in write mode, and the write RAM pointer is reset
            // to 0 before steps are stored.
            SequencerEnable.Set(0, true);
            SequencerWriteMode.Set(1, true);
            PrestoWriteRamPointer.Set(0, true);
            PrestoWriteRamPointer.Set(0, true);
        }

        public void ProgramPrestoSequencerEnd(int immediatepreloaddelay, int stepcount)
        {
            // Leaving write mode first lets the hop range and read pointer be set. The range runs
            // from 0 to `stepcount - 1`, so `stepcount` 4 gives a stop address of 3.
            SequencerWriteMode.Set(0, true);

            PrestoHopStartAddress.Set(0, true);
            PrestoHopStopAddress.Set(stepcount-1, true);
            
            PrestoReadRamPointer.Set(0, true);

            SequencerEnable.Set(1, true);

            // The read pointer is set to 0 both before and after enabling the sequencer.
            PrestoReadRamPointer.Set(0, true);

            // Immediate preload is held high for `immediatepreloaddelay` microseconds via
            // `DelayForSettling`, then cleared.
            SequencerActivePreload.Set(1, true);                                  
            
            SequencerImmPreload.Set(1, true);

            DelayForSettling(immediatepreloaddelay);

            SequencerImmPreload.Set(0, true);

        }

        //
        // Sets the ALC Open/Closed loop state
        //
        public void SetALCLoopState(bool state)
        {
            // True maps to 1 and false maps to 0 in the ALC open-loop latch field.
            HardwareInfo.ALCOpenLoop = Convert.ToUInt16(state ? 1 : 0);
        }



    }
}
