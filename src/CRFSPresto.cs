/*
 * Defines three value holders that return either a normal value or a calibration override, and a
 * hardware class that drives a large set of StreamableLatch registers from per-setpoint state.
 * Bind hands the hardware manager to each latch, looks up the interrupt monitor and selects
 * setpoint 0. Init and PresetPresto then write fixed power-up values. The setpoint states live in
 * m_HardwareStates; SetHardwareState picks the index that HardwareInfo reads, and each Program
 * method copies fields of that selected state into latches. Many of those writes are skipped while
 * sequencer mode is applied, and the HW control register methods pack several fields into one
 * word.
 */
using System;
using Agilent.Physics;
using Agilent.PhysicsServices;

namespace HADS
{
    /// <summary>
    /// Holds a ushort with a calibration override: Value returns the normal value unless
    /// setCalValue has switched calibration on, in which case it returns the calibration value.
    /// </summary>
    public class prestoUnsignedShort
    {
        /// <summary>
        /// Written only by the Value setter, and returned whenever calibration is off.
        /// </summary>
        private ushort m_valueNormal;
        /// <summary>
        /// Written only by setCalValue, and returned only while m_calibrating is true.
        /// </summary>
        private ushort m_valueCal;
        private Boolean m_calibrating;

        public prestoUnsignedShort()
        {
            m_valueNormal = 0;
            m_valueCal = 0;
            m_calibrating = false;
        }

        public ushort Value
        {
            set
            {
               // Only the normal value changes, so setting Value during calibration has no visible
               // effect until calibration is switched off. Example: setCalValue(true, 9); Value =
               // 7; the getter still returns 9.
               m_valueNormal = value;
            }

            get
            {
                // Chooses the source on every read, so toggling calibration takes effect
                // immediately without copying values.
                if (!m_calibrating)
                    return m_valueNormal;
                else
                    return m_valueCal;
            }
        }

        /// <summary>
        /// Sets the flag and the calibration value together; calling with false still overwrites
        /// the stored calibration value, but the getter ignores it. Example: Value = 5;
        /// setCalValue(true, 9) gives 9; setCalValue(false, 0) gives 5 again.
        /// </summary>
        public void setCalValue(bool calibrate, ushort value)
        {
            m_calibrating = calibrate;
            m_valueCal = value;
        }
    }

    /// <summary>
    /// Signed short version of the same normal/calibration holder: the setter writes only the
    /// normal value, and the getter picks the source from the calibration flag.
    /// </summary>
    public class prestoShort
    {
        private short m_valueNormal;
        private short m_valueCal;
        private Boolean m_calibrating;

        public prestoShort()
        {
            m_valueNormal = 0;
            m_valueCal = 0;
            m_calibrating = false;
        }

        public short Value
        {
            set
            {
                // As in the ushort holder, the calibration value keeps priority on reads while
                // calibration is on.
                m_valueNormal = value;
            }

            get
            {
                if (!m_calibrating)
                    return m_valueNormal;
                else
                    return m_valueCal;
            }
        }

        /// <summary>
        /// Flag and override are stored together; passing false restores the normal value on the
        /// next read.
        /// </summary>
        public void setCalValue(bool calibrate, short value)
        {
            m_calibrating = calibrate;
            m_valueCal = value;
        }
    }

    /// <summary>
    /// Double version of the same holder, starting with both values at 0.0 and calibration off.
    /// </summary>
    public class prestoDouble
    {
        private double m_valueNormal;
        private double m_valueCal;
        private Boolean m_calibrating;

        public prestoDouble()
        {
            m_valueNormal = 0.0;
            m_valueCal = 0.0;
            m_calibrating = false;
        }

        public double Value
        {
            set
            {
                // Writes only the normal value, which stays hidden while calibration is on.
                m_valueNormal = value;
            }

            get
            {
                if (!m_calibrating)
                    return m_valueNormal;
                else
                    return m_valueCal;
            }
        }

        /// <summary>
        /// Example: Value = 1.5; setCalValue(true, 2.0) makes Value read 2.0 until
        /// setCalValue(false, …) is called.
        /// </summary>
        public void setCalValue(bool calibrate, double value)
        {
            m_calibrating = calibrate;
            m_valueCal = value;
        }
    }


    //=============================================
    public class CRFSPresto : LogicalMeasHW
    {
        /// <summary>
        /// Presto and sequencer control latches. PresetPresto gives them fixed values, and
        /// ProgramNFracF writes the four frequency latches from the selected state's FreqInfo bits.
        /// </summary>
        public StreamableLatch PrestoDitherControl;
        public StreamableLatch PrestoLoadFreqMode;
        public StreamableLatch PrestoLoadFreq;
        public StreamableLatch PrestoDeltaSigmaOrder;
        public StreamableLatch PrestoSpurCorrection;
        public StreamableLatch PrestoDitherRun;
        public StreamableLatch PrestoDitherReset;
        public StreamableLatch PrestoDitherFreqHopMode;
        public StreamableLatch PrestoDitherFreqHop;
        public StreamableLatch PrestoPostStopEnable;
        public StreamableLatch PrestoPreStartEnable;
        public StreamableLatch PrestoStepStrobe;
        public StreamableLatch PrestoSweepRun;
        public StreamableLatch PrestoSweepResetN;
        public StreamableLatch PrestoPrescalerControl;
        public StreamableLatch PrestoHopStartAddress;
        public StreamableLatch PrestoHopStopAddress;
        public StreamableLatch PrestoReadRamPointer;
        public StreamableLatch PrestoWriteRamPointer;
        public StreamableLatch PrestoGatesFreqHop;
        public StreamableLatch PrestoGatesStep;
        public StreamableLatch PrestoGatesSweepRun;
        public StreamableLatch PrestoGatesSweepResetN;
        public StreamableLatch PrestoGatesLoadFreq;
        public StreamableLatch SequencerEnable;
        public StreamableLatch SequencerActivePreload;
        public StreamableLatch SequencerImmPreload;
        public StreamableLatch SequencerWriteMode;
        public StreamableLatch PrestoStartFreq;
        public StreamableLatch PrestoStopFreq;
        public StreamableLatch PrestoPreStartFreq;
        public StreamableLatch PrestoPostStopFreq;
        public StreamableLatch PrestoIncrementFreq;
        public StreamableLatch PrestoStepFreq;
        public StreamableLatch PrestoAutoPLLGain;

        /// <summary>
        /// RF-path, ALC, LO, PLL and modulator DAC latches. The Program methods fill these one
        /// field at a time from the selected CRFSPrestoLatchSet.
        /// </summary>
        public StreamableLatch OutputAttenLatch;
        public StreamableLatch OutputAttenRoutingLatch;
        public StreamableLatch PostModulationFilterLatch;
        public StreamableLatch PostModulationAtten1Latch;
        public StreamableLatch PostModulationAtten2Latch;
        public StreamableLatch PostModulationAtten3Latch;
        public StreamableLatch TOPSAmp1_10DBLatch;
        public StreamableLatch TOPSAmp1_5DBLatch;
        public StreamableLatch TOPSAmp2_10DBLatch;
        public StreamableLatch TOPSAmp2_5DBLatch;
        public StreamableLatch ALCGateHoldLatch;
        public StreamableLatch ALCOpenLoopLatch;
        public StreamableLatch ALCRFOffLatch;
        public StreamableLatch ALCBlankLatch;
        public StreamableLatch ALCSpeedControlLatch;
        public StreamableLatch ALCDetBWControlLatch;
        public StreamableLatch ALCLogOffsetLatch;
        public StreamableLatch ALCTCAdjustLatch;
        public StreamableLatch ALCModOffsetLatch;
        public StreamableLatch ALCModBiasLatch;
        public StreamableLatch ALCBulkRLatch;
        public StreamableLatch ALCRefDacLatch;
        public StreamableLatch ALCDetOffsetLatch;
        public StreamableLatch IPosOffsetDac;
        public StreamableLatch INegOffsetDac;
        public StreamableLatch QPosOffsetDac;
        public StreamableLatch QNegOffsetDac;
        public StreamableLatch VBLODac;
        public StreamableLatch QUADDac;
        public StreamableLatch LOOutputEnabledLatch;
        public StreamableLatch LOInputEnabledLatch;
        public StreamableLatch PLLHarmonicFilter;
        public StreamableLatch LOEnabledLatch;
        public StreamableLatch VCOEnabledLatch;
        public StreamableLatch LoopGainG1Latch;
        public StreamableLatch LoopGainG2Latch;
        public StreamableLatch LoopGainG3Latch;
        public StreamableLatch LoopGainG4Latch;
        public StreamableLatch LOLevelDac;
        public StreamableLatch PD_UP_OFF_H;
        public StreamableLatch DIV_DisableControl;
        public StreamableLatch DIVA3Control;
        public StreamableLatch DIVA2Control;
        public StreamableLatch LowBandSwitch1Latch;
        public StreamableLatch LowBandSwitch2Latch;
        public StreamableLatch ModToExternalMixerLatch;
        public StreamableLatch LowBandLOEnabledLatch;
        public StreamableLatch LowBandMixerEnableLatch;
        public StreamableLatch HETBandLOInputLatch;
        /// <summary>
        /// Data and mask pairs for two custom groups of five registers each. PresetCustomRegisters
        /// gives them fixed constants.
        /// </summary>
        public StreamableLatch Custom1HW1Data;
        public StreamableLatch Custom1HW2Data;
        public StreamableLatch Custom1HW3Data;
        public StreamableLatch Custom1HW4Data;
        public StreamableLatch Custom1HW5Data;
        public StreamableLatch Custom2HW1Data;
        public StreamableLatch Custom2HW2Data;
        public StreamableLatch Custom2HW3Data;
        public StreamableLatch Custom2HW4Data;
        public StreamableLatch Custom2HW5Data;
        public StreamableLatch Custom1HW1Mask;
        public StreamableLatch Custom1HW2Mask;
        public StreamableLatch Custom1HW3Mask;
        public StreamableLatch Custom1HW4Mask;
        public StreamableLatch Custom1HW5Mask;
        public StreamableLatch Custom2HW1Mask;
        public StreamableLatch Custom2HW2Mask;
        public StreamableLatch Custom2HW3Mask;
        public StreamableLatch Custom2HW4Mask;
        public StreamableLatch Custom2HW5Mask;
        /// <summary>
        /// Packed registers. Each ProgramHWControlRegN method combines several fields of the
        /// selected state into one of these words.
        /// </summary>
        public StreamableLatch HW_CONTROL_REG1;
        public StreamableLatch HW_CONTROL_REG2;
        public StreamableLatch HW_CONTROL_REG3;
        public StreamableLatch HW_CONTROL_REG4;
        public StreamableLatch HW_CONTROL_REG5;

        /// <summary>
        /// Trigger mux function-code latches. Init presets them, and ProgramALC and
        /// ProgramTriggerRouting rewrite triggers 2 and 3.
        /// </summary>
        public StreamableLatch TriggerMux_Trig1_FC;
        public StreamableLatch TriggerMux_Trig2_FC;
        public StreamableLatch TriggerMux_Trig3_FC;
        public StreamableLatch TriggerMux_Trig4_FC;

        /// <summary>
        /// Set in Bind by name lookup and cast. If the object returned for that name is of another
        /// type, the cast throws InvalidCastException.
        /// </summary>
        protected CRFSInterruptMonitor m_CrfsInterruptMonitor;

        /// <summary>
        /// One latch set per setpoint. The constructor creates one entry, and SetNumberOfSetpoints
        /// replaces the array when the count changes.
        /// </summary>
        protected CRFSPrestoLatchSet[] m_HardwareStates;
        /// <summary>
        /// Index into m_HardwareStates read by HardwareInfo, so every Program method uses whichever
        /// state this selects. Bind resets it to 0.
        /// </summary>
        protected int m_setpoint;
        protected int m_NumSetpoints;
        /// <summary>
        /// Frac-N increment and step settings. PresetPresto and Init write their Bits to the
        /// increment and step latches.
        /// </summary>
        protected NFFreqInfo m_fracNIncrement;
        protected NFFreqInfo m_fracNStep;
        /// <summary>
        /// While true, most Program methods skip their gated latches. Only ApplySequencerMode
        /// changes it.
        /// </summary>
        protected Boolean m_ApplyPrestoSequencerMode;

        /// <summary>
        /// Creating one setpoint here lets HardwareInfo work before any SetHardwareState call,
        /// because m_setpoint starts at 0.
        /// </summary>
        public CRFSPresto()
        {
            SetNumberOfSetpoints(1);

            m_ApplyPrestoSequencerMode = false;
            //set up default frequency increment and step
            m_fracNIncrement = new NFFreqInfo(50.0e6); 
            // Both infos use the same 50.0e6 constructor argument; the increment is 50.0e3 and the
            // step is 0.0 until changed.
            m_fracNIncrement.Freq = 50.0e3;

            m_fracNStep = new NFFreqInfo(50.0e6); 
            m_fracNStep.Freq = 0.0;

        }
        //=============================================
        public CRFSPrestoLatchSet HardwareInfo
        {
            // No bounds check here. If SetNumberOfSetpoints later shrinks the array below
            // m_setpoint + 1, this read throws IndexOutOfRangeException until a valid setpoint is
            // selected.
            get
            {
                return m_HardwareStates[m_setpoint];
            }
        }

        //=============================================
        public override void Bind(HardwareManager hwMgr)
        {
            // The monitor is looked up by the name "CRFSInterruptMonitor" before any latch is
            // bound.
            m_CrfsInterruptMonitor = (CRFSInterruptMonitor)hwMgr.GetHardware("CRFSInterruptMonitor");

            // Each latch receives the same hardware manager. Every latch used by Init and the
            // Program methods appears in this list.
            PrestoDitherControl.Bind(hwMgr);
            PrestoLoadFreqMode.Bind(hwMgr);
            PrestoLoadFreq.Bind(hwMgr);
            PrestoDeltaSigmaOrder.Bind(hwMgr);
            PrestoSpurCorrection.Bind(hwMgr);
            PrestoDitherRun.Bind(hwMgr);
            PrestoDitherReset.Bind(hwMgr);
            PrestoDitherFreqHopMode.Bind(hwMgr);
            PrestoDitherFreqHop.Bind(hwMgr);
            PrestoPostStopEnable.Bind(hwMgr);
            PrestoPreStartEnable.Bind(hwMgr);
            PrestoStepStrobe.Bind(hwMgr);
            PrestoSweepRun.Bind(hwMgr);
            PrestoSweepResetN.Bind(hwMgr);
            PrestoPrescalerControl.Bind(hwMgr);
            PrestoHopStartAddress.Bind(hwMgr);
            PrestoHopStopAddress.Bind(hwMgr);
            PrestoReadRamPointer.Bind(hwMgr);
            PrestoWriteRamPointer.Bind(hwMgr);
            PrestoGatesFreqHop.Bind(hwMgr);
            PrestoGatesStep.Bind(hwMgr);
            PrestoGatesSweepRun.Bind(hwMgr);
            PrestoGatesSweepResetN.Bind(hwMgr);
            PrestoGatesLoadFreq.Bind(hwMgr);
            SequencerEnable.Bind(hwMgr);
            SequencerActivePreload.Bind(hwMgr);
            SequencerImmPreload.Bind(hwMgr);
            SequencerWriteMode.Bind(hwMgr);
            PrestoStartFreq.Bind(hwMgr);
            PrestoStopFreq.Bind(hwMgr);
            PrestoPreStartFreq.Bind(hwMgr);
            PrestoPostStopFreq.Bind(hwMgr);
            PrestoIncrementFreq.Bind(hwMgr);
            PrestoStepFreq.Bind(hwMgr);
            PrestoAutoPLLGain.Bind(hwMgr);

            OutputAttenLatch.Bind(hwMgr);
            OutputAttenRoutingLatch.Bind(hwMgr);
            PostModulationFilterLatch.Bind(hwMgr);
            PostModulationAtten1Latch.Bind(hwMgr);
            PostModulationAtten2Latch.Bind(hwMgr);
            PostModulationAtten3Latch.Bind(hwMgr);
            TOPSAmp1_10DBLatch.Bind(hwMgr);
            TOPSAmp1_5DBLatch.Bind(hwMgr);
            TOPSAmp2_10DBLatch.Bind(hwMgr);
            TOPSAmp2_5DBLatch.Bind(hwMgr);
            ALCGateHoldLatch.Bind(hwMgr);
            ALCOpenLoopLatch.Bind(hwMgr);
            ALCRFOffLatch.Bind(hwMgr);
            ALCBlankLatch.Bind(hwMgr);
            ALCSpeedControlLatch.Bind(hwMgr);
            ALCDetBWControlLatch.Bind(hwMgr);
            ALCLogOffsetLatch.Bind(hwMgr);
            ALCTCAdjustLatch.Bind(hwMgr);
            ALCModOffsetLatch.Bind(hwMgr);
            ALCModBiasLatch.Bind(hwMgr);
            ALCBulkRLatch.Bind(hwMgr);
            ALCRefDacLatch.Bind(hwMgr);
            ALCDetOffsetLatch.Bind(hwMgr);
            LOOutputEnabledLatch.Bind(hwMgr);
            LOInputEnabledLatch.Bind(hwMgr);
            LowBandMixerEnableLatch.Bind(hwMgr);
            PLLHarmonicFilter.Bind(hwMgr);
            LOEnabledLatch.Bind(hwMgr);
            VCOEnabledLatch.Bind(hwMgr);
            LoopGainG1Latch.Bind(hwMgr);
            LoopGainG2Latch.Bind(hwMgr);
            LoopGainG3Latch.Bind(hwMgr);
            LoopGainG4Latch.Bind(hwMgr);
            PD_UP_OFF_H.Bind(hwMgr);
            DIV_DisableControl.Bind(hwMgr);
            DIVA3Control.Bind(hwMgr);
            DIVA2Control.Bind(hwMgr);
            LowBandSwitch1Latch.Bind(hwMgr);
            LowBandSwitch2Latch.Bind(hwMgr);
            ModToExternalMixerLatch.Bind(hwMgr);
            LowBandLOEnabledLatch.Bind(hwMgr);
            HETBandLOInputLatch.Bind(hwMgr);
            LOLevelDac.Bind(hwMgr);
            IPosOffsetDac.Bind(hwMgr);
            INegOffsetDac.Bind(hwMgr);
            QPosOffsetDac.Bind(hwMgr);
            QNegOffsetDac.Bind(hwMgr);
            VBLODac.Bind(hwMgr);
            QUADDac.Bind(hwMgr);
            TriggerMux_Trig1_FC.Bind(hwMgr);
            TriggerMux_Trig2_FC.Bind(hwMgr);
            TriggerMux_Trig3_FC.Bind(hwMgr);
            TriggerMux_Trig4_FC.Bind(hwMgr);
            Custom1HW1Data.Bind(hwMgr);
            Custom1HW2Data.Bind(hwMgr);
            Custom1HW3Data.Bind(hwMgr);
            Custom1HW4Data.Bind(hwMgr);
            Custom1HW5Data.Bind(hwMgr);
            Custom2HW1Data.Bind(hwMgr);
            Custom2HW2Data.Bind(hwMgr);
            Custom2HW3Data.Bind(hwMgr);
            Custom2HW4Data.Bind(hwMgr);
            Custom2HW5Data.Bind(hwMgr);
            Custom1HW1Mask.Bind(hwMgr);
            Custom1HW2Mask.Bind(hwMgr);
            Custom1HW3Mask.Bind(hwMgr);
            Custom1HW4Mask.Bind(hwMgr);
            Custom1HW5Mask.Bind(hwMgr);
            Custom2HW1Mask.Bind(hwMgr);
            Custom2HW2Mask.Bind(hwMgr);
            Custom2HW3Mask.Bind(hwMgr);
            Custom2HW4Mask.Bind(hwMgr);
            Custom2HW5Mask.Bind(hwMgr);
            HW_CONTROL_REG1.Bind(hwMgr);
            HW_CONTROL_REG2.Bind(hwMgr);
            HW_CONTROL_REG3.Bind(hwMgr);
            HW_CONTROL_REG4.Bind(hwMgr);
            HW_CONTROL_REG5.Bind(hwMgr);

            // Resets the selection, so after Bind, HardwareInfo reads the first setpoint state.
            m_setpoint = 0;
        }

        //=============================================
        public override void Init()
        {
           // PresetPresto already writes the increment and step latches; the four forced writes
           // below repeat that. After them, the increment latch holds m_fracNIncrement.Bits and
           // the step latch holds m_fracNStep.Bits.
           PresetPresto();
           PrestoIncrementFreq.Set(m_fracNIncrement.Bits, true);
           PrestoStepFreq.Set(m_fracNIncrement.Bits, true);
           PrestoIncrementFreq.Set(m_fracNIncrement.Bits, true);
           PrestoStepFreq.Set(m_fracNStep.Bits, true);

            //  RFBlankMux = Sweep Done for Trigger 2
            TriggerMux_Trig2_FC.Set( 1, true );

            // Hold mux = Positive edge of PresentPointsFreq for Trigger 3
            TriggerMux_Trig3_FC.Set( 2, true );

            // Trigger 1 gets function code 1, the same code trigger 2 receives above.
            TriggerMux_Trig1_FC.Set( 1, true );
        }

        //=============================================
        public void StrobeLoadFrequency()
        {
            // Writes 0, 1, 0 in that order so the load line produces one pulse. Each write passes
            // true, the flag the Program methods use as forceWrite, so every step is issued even
            // when the value matches the last one.
            PrestoLoadFreq.Set(0,true);
            PrestoLoadFreq.Set(1,true);
            PrestoLoadFreq.Set(0,true);
        }

        //=============================================
        public void PresetPresto()
        {
            // Writes fixed power-up values to every Presto and sequencer control latch, all
            // forced. The four start/stop frequency latches are left to ProgramNFracF.
            PrestoLoadFreqMode.Set(0,true);
            PrestoDeltaSigmaOrder.Set(7,true);
            PrestoSpurCorrection.Set(0,true);
            PrestoDitherRun.Set(1,true);
            PrestoDitherReset.Set(1,true);
            PrestoDitherFreqHopMode.Set(1,true);
            PrestoDitherFreqHop.Set(0,true);
            PrestoPostStopEnable.Set(0,true);
            PrestoPreStartEnable.Set(0,true);
            PrestoStepStrobe.Set(1,true);
            PrestoSweepRun.Set(0,true);
            PrestoSweepResetN.Set(1,true);
            PrestoPrescalerControl.Set(1,true);
            PrestoHopStartAddress.Set(0,true);
            PrestoHopStopAddress.Set(0,true);
            PrestoGatesFreqHop.Set(0,true);
            PrestoGatesStep.Set(0,true);
            PrestoGatesSweepRun.Set(0,true);
            PrestoGatesSweepResetN.Set(0,true);
            PrestoGatesLoadFreq.Set(0,true);
            // These four sequencer writes match what ApplySequencerMode(false) does, but
            // m_ApplyPrestoSequencerMode is not changed here, so gating in the Program methods
            // keeps its current state.
            SequencerEnable.Set(0,true);
            SequencerActivePreload.Set(0,true);
            SequencerImmPreload.Set(0,true);
            SequencerWriteMode.Set(0,true);
            PrestoAutoPLLGain.Set(1,true);
            // Uses the current increment and step infos, so changes made to them before a preset
            // are what reach the hardware.
            PrestoIncrementFreq.Set(m_fracNIncrement.Bits, true);
            PrestoStepFreq.Set(m_fracNStep.Bits, true);

            // Custom registers are preset last, after all Presto latches.
            PresetCustomRegisters();
        }

        public void PresetCustomRegisters()
        {
            // Fixed constants with forced writes. In each group, only the first register differs
            // from the 0xFFFF mask and 0x0000 data written to the other four.
            Custom1HW1Mask.Set(1,true);
            Custom1HW2Mask.Set(0xFFFF,true);
            Custom1HW3Mask.Set(0xFFFF, true);
            Custom1HW4Mask.Set(0xFFFF,true);
            Custom1HW5Mask.Set(0xFFFF,true);
            Custom1HW1Data.Set(0x9002, true);
            Custom1HW2Data.Set(0x0000, true);
            Custom1HW3Data.Set(0x0000, true);
            Custom1HW4Data.Set(0x0000, true);
            Custom1HW5Data.Set(0x0000, true);
            Custom2HW1Mask.Set(0xFFFD, true);
            Custom2HW2Mask.Set(0xFFFF, true);
            Custom2HW3Mask.Set(0xFFFF, true);
            Custom2HW4Mask.Set(0xFFFF, true);
            Custom2HW5Mask.Set(0xFFFF, true);
            Custom2HW1Data.Set(0x0002, true);
            Custom2HW2Data.Set(0x0000, true);
            Custom2HW3Data.Set(0x0000, true);
            Custom2HW4Data.Set(0x0000, true);
            Custom2HW5Data.Set(0x0000, true);
        }
        /// <summary>
        /// A request for the current count returns early and keeps the existing per-setpoint
        /// values. Any other count builds a new array of fresh CRFSPrestoLatchSet objects and
        /// discards all previous values, even when growing.
        /// </summary>
        public void SetNumberOfSetpoints(int numSetPoints)
        {
            //Presto has multiple register settings internally --> wide setpoint
            if ((m_HardwareStates != null) && (m_HardwareStates.Length == numSetPoints))
                       return;

            // m_setpoint is not adjusted here. A count of 0 leaves an empty array, so HardwareInfo
            // throws, and a negative count makes the array creation throw OverflowException.
            m_HardwareStates = new CRFSPrestoLatchSet[numSetPoints];
            for (int i = 0; i < numSetPoints; i++)
            {
                m_HardwareStates[i] = new CRFSPrestoLatchSet();
            }
        }

        /// <summary>
        /// Selects the state that HardwareInfo and the Program methods will use, and returns it so
        /// the caller can fill in its fields before programming.
        /// </summary>
        public CRFSPrestoLatchSet SetHardwareState(int setpoint)
        {
            if (m_HardwareStates == null)
                return null;
            // The index is stored before the array is read. An out-of-range setpoint therefore
            // throws only after m_setpoint has already changed, and later HardwareInfo reads throw
            // too until a valid index is set.
            m_setpoint = setpoint;
            return m_HardwareStates[setpoint];
        }

        public void InitializeFullSweep()
        {
        }
        /// <summary>
        /// Setting true only records the flag and writes nothing. Setting false also forces all
        /// four sequencer latches to 0, matching their PresetPresto values.
        /// </summary>
        public void ApplySequencerMode(bool Apply)
        {
            m_ApplyPrestoSequencerMode = Apply;
            if (Apply == false)
            {
                SequencerEnable.Set(0, true);
                SequencerActivePreload.Set(0, true);
                SequencerImmPreload.Set(0, true);
                SequencerWriteMode.Set(0,true);
            }
        }
        /// <summary>
        /// Writes the six I/Q offset and modulator DACs from the selected state whether or not
        /// sequencer mode is applied. Unlike the other Program methods, it is public.
        /// </summary>
        public void ProgramModulator(bool forceWrite)
        {
            CRFSPrestoLatchSet cps = HardwareInfo;

            IPosOffsetDac.Set(cps.IPosOffsetDac, forceWrite);
            INegOffsetDac.Set(cps.INegOffsetDac, forceWrite);
            QPosOffsetDac.Set(cps.QPosOffsetDac, forceWrite);
            QNegOffsetDac.Set(cps.QNegOffsetDac, forceWrite);
            VBLODac.Set(cps.VBLODac, forceWrite);
            QUADDac.Set(cps.QUADDac, forceWrite);
        }

        protected void ProgramOutputAttenuators(bool forceWrite)
        {
            // Each gated Program method writes its latch from HardwareInfo only when sequencer
            // mode is off. When it is on, the latch keeps its last written value.
            if (m_ApplyPrestoSequencerMode == false)
                OutputAttenLatch.Set(HardwareInfo.OutputAttenLatch, forceWrite);
        }

        protected void ProgramOutputAttenRouting(bool forceWrite)
        {
            if (m_ApplyPrestoSequencerMode == false)
                OutputAttenRoutingLatch.Set(HardwareInfo.OutputAttenRoutingLatch, forceWrite);
        }

        protected void ProgramPostModulationFilter(bool forceWrite)
        {
            if (m_ApplyPrestoSequencerMode == false)
                PostModulationFilterLatch.Set(HardwareInfo.PostModulationFilterLatch, forceWrite);
        }

        protected void ProgramPostModulationAttenuators(bool forceWrite)
        {
            if (m_ApplyPrestoSequencerMode == false)
            {
                // Fetches the selected state once, so all seven attenuator and amp latches come
                // from the same setpoint.
                CRFSPrestoLatchSet cpls = HardwareInfo;
                PostModulationAtten1Latch.Set(cpls.PostModulationAtten1Latch, forceWrite);
                PostModulationAtten2Latch.Set(cpls.PostModulationAtten2Latch, forceWrite);
                PostModulationAtten3Latch.Set(cpls.PostModulationAtten3Latch, forceWrite);
                TOPSAmp1_10DBLatch.Set(cpls.TOPSAmp1_10dB, forceWrite);
                TOPSAmp1_5DBLatch.Set(cpls.TOPSAmp1_5dB, forceWrite);
                TOPSAmp2_10DBLatch.Set(cpls.TOPSAmp2_10dB, forceWrite);
                TOPSAmp2_5DBLatch.Set(cpls.TOPSAmp2_5dB, forceWrite);
            }
        }

        protected void ProgramLORouting(bool forceWrite)
        {
            if (m_ApplyPrestoSequencerMode == false)
            {
                // Both LO routing enables are written together and are skipped together in
                // sequencer mode.
                LOOutputEnabledLatch.Set(HardwareInfo.LOOutputEnabledLatch, forceWrite);
                LOInputEnabledLatch.Set(HardwareInfo.LOInputEnabledLatch, forceWrite);
            }
        }

        protected void ProgramPLLHarmonicFilter(bool forceWrite)
        {
            if (m_ApplyPrestoSequencerMode == false)
                PLLHarmonicFilter.Set(HardwareInfo.LOHarmonicFilter, forceWrite);
        }

        protected void ProgramPLL(bool forceWrite)
        {
            // The state is read before the gate because LOLevelDac below is written even in
            // sequencer mode, while the divider, enable and loop-gain latches are not.
            CRFSPrestoLatchSet cpls = HardwareInfo;
            if (m_ApplyPrestoSequencerMode == false)
            {

                DIV_DisableControl.Set(cpls.DIV_DisableControl, forceWrite);
                DIVA3Control.Set(cpls.DIVA3Control, forceWrite);
                DIVA2Control.Set(cpls.DIVA2Control, forceWrite);
                PD_UP_OFF_H.Set(cpls.PD_Up_Off, forceWrite);
                LOEnabledLatch.Set(cpls.LOEnabledLatch, forceWrite);
                VCOEnabledLatch.Set(cpls.VCOEnabledLatch, forceWrite);
                LoopGainG1Latch.Set(cpls.LoopGainG1Latch, forceWrite);
                LoopGainG2Latch.Set(cpls.LoopGainG2Latch, forceWrite);
                LoopGainG3Latch.Set(cpls.LoopGainG3Latch, forceWrite);
                LoopGainG4Latch.Set(cpls.LoopGainG4Latch, forceWrite);
            }
            // Written in both modes.
            LOLevelDac.Set(cpls.LOLevelDac, forceWrite);
        }

        protected void ProgramALC(bool forceWrite)
        {
            CRFSPrestoLatchSet cpls = HardwareInfo;
            if (m_ApplyPrestoSequencerMode == false)
            {
                // Trigger 3's mux is written here only outside sequencer mode.
                // ProgramTriggerRouting writes the same field without that check.
                TriggerMux_Trig3_FC.Set(cpls.ALCHoldMux, forceWrite);
                ALCGateHoldLatch.Set(cpls.ALCGateHold, forceWrite);
                ALCOpenLoopLatch.Set(cpls.ALCOpenLoop, forceWrite);
                ALCRFOffLatch.Set(cpls.ALCRFOff, forceWrite);
                ALCBlankLatch.Set(cpls.ALCBlank, forceWrite);
                ALCSpeedControlLatch.Set(cpls.ALCSpeedControl, forceWrite);
                ALCDetBWControlLatch.Set(cpls.ALCDetBWControl, forceWrite);
            }
            // The offset, bias and reference DACs below are written in both modes. Only the mode
            // and switch latches above are gated.
            ALCLogOffsetLatch.Set(cpls.ALCLogOffset, forceWrite);
            ALCTCAdjustLatch.Set(cpls.ALCTCAdjust, forceWrite);
            ALCModOffsetLatch.Set(cpls.ALCModOffset, forceWrite);
            ALCModBiasLatch.Set(cpls.ALCModBias, forceWrite);
            ALCBulkRLatch.Set(cpls.ALCBulkR, forceWrite);
            ALCRefDacLatch.Set(cpls.ALCRefDac, forceWrite);
            ALCDetOffsetLatch.Set(cpls.ALCDetOffset, forceWrite);
        }

        protected void ProgramDownconverter(bool forceWrite)
        {
            if (m_ApplyPrestoSequencerMode == false)
            {
                // The six downconverter switch and enable latches are written together from one
                // state, or all skipped in sequencer mode.
                CRFSPrestoLatchSet cpls = HardwareInfo;
                LowBandSwitch1Latch.Set(cpls.LowBandSwitch1Latch, forceWrite);
                LowBandSwitch2Latch.Set(cpls.LowBandSwitch2Latch, forceWrite);
                ModToExternalMixerLatch.Set(cpls.ModToExternalMixerLatch, forceWrite);
                LowBandLOEnabledLatch.Set(cpls.LowBandLOEnabledLatch, forceWrite);
                LowBandMixerEnableLatch.Set(cpls.LowBandMixerEnableLatch, forceWrite);
                HETBandLOInputLatch.Set(cpls.HETBandLOInputLatch, forceWrite);
            }
        }

        protected void ProgramNFracF(bool forceWrite)
        {
            CRFSPrestoLatchSet cpls = HardwareInfo;
            // Only the start frequency is written in sequencer mode. Outside it, pre-start, stop
            // and post-stop get the same bits, so no sweep span is set here.
            PrestoStartFreq.Set(cpls.FreqInfo.Bits, forceWrite);
            if (m_ApplyPrestoSequencerMode == false)
            {
                PrestoPreStartFreq.Set(cpls.FreqInfo.Bits, forceWrite);
                PrestoStopFreq.Set(cpls.FreqInfo.Bits, forceWrite);
                PrestoPostStopFreq.Set(cpls.FreqInfo.Bits, forceWrite);
                // The load strobe follows the frequency writes and always uses forced writes,
                // regardless of forceWrite.
                StrobeLoadFrequency();
            }
        }

        protected void ProgramHWControlReg1(bool forceWrite)
        {
            UInt32 HW_Control_Reg1;
            CRFSPrestoLatchSet cpls = HardwareInfo;
            // Bit layout: ALCGateHold in bit 1, OutputAtten in bits 2–11, routing in bits 12–15.
            // The masks do not overlap, so + acts as OR. Example: atten 5, routing 2, gate 1 gives
            // 0x14 + 0x2000 + 0x2 = 0x2016.
            HW_Control_Reg1 =   ((UInt32)(cpls.OutputAttenLatch     << 2) & 0x0000FFC) +
                                ((UInt32)(cpls.OutputAttenRoutingLatch     << 12) & 0x000F000) +
                                ((UInt32)(cpls.ALCGateHold << 1) & 0x00002);
            // None of the HW control register methods check sequencer mode, so these packed words
            // are written in both modes.
            HW_CONTROL_REG1.Set(HW_Control_Reg1, forceWrite);
        }

        protected void ProgramHWControlReg2(bool forceWrite)
        {
            UInt32 HW_Control_Reg2;
            CRFSPrestoLatchSet cpls = HardwareInfo;
            // Filter in bits 4–15, LowBandSwitch1 in bit 3, LowBandSwitch2 in bit 2; bits 0–1 stay
            // 0. Example: filter 3 and switch1 1 give 0x30 + 0x8 = 0x38.
            HW_Control_Reg2 =   ((UInt32)(cpls.PostModulationFilterLatch << 4) & 0x0000FFF0) +
                                ((UInt32)(cpls.LowBandSwitch1Latch << 3) & 0x000008) +
                                ((UInt32)(cpls.LowBandSwitch2Latch << 2) & 0x000004);
            HW_CONTROL_REG2.Set(HW_Control_Reg2, forceWrite);
        }

        protected void ProgramHWControlReg3(bool forceWrite)
        {
            UInt32 HW_Control_Reg3;
            CRFSPrestoLatchSet cpls = HardwareInfo;
            // Bits 2–8 each hold one flag. PostModulationAtten3 fills bits 9–15 (7 bits), so any
            // higher bits of that field are masked off. Example: atten3 3 alone gives 3 << 9 =
            // 0x600.
            HW_Control_Reg3 =  ((UInt32)(cpls.LowBandMixerEnableLatch << 2)  &0x000004) +
                                ((UInt32)(cpls.LowBandLOEnabledLatch << 3)  &0x000008) +
                                ((UInt32)(cpls.ModToExternalMixerLatch << 4) &0x000010) +
                                ((UInt32)(cpls.TOPSAmp2_5dB << 5)           &0x000020) +
                                ((UInt32)(cpls.TOPSAmp2_10dB << 6)          &0x000040) +
                                ((UInt32)(cpls.TOPSAmp1_5dB << 7)           &0x000080) +
                                ((UInt32)(cpls.TOPSAmp1_10dB << 8)          &0x000100) +
                                ((UInt32)(cpls.PostModulationAtten3Latch << 9)  &0x00FE00);
            HW_CONTROL_REG3.Set(HW_Control_Reg3, forceWrite);
        }
        protected void ProgramHWControlReg4(bool forceWrite)
        {
            UInt32 HW_Control_Reg4;
            CRFSPrestoLatchSet cpls = HardwareInfo;
            // Each field is masked to its own width, so an oversized value loses bits instead of
            // spilling into its neighbour. Example: ALCSpeedControl 3 gives 0x60, but 4 gives
            // 0x80, which is masked to 0 and leaves DIVA2 (bit 7) untouched. The loop gains occupy
            // bits 12–15.
            HW_Control_Reg4 =  ((UInt32)(cpls.ALCDetBWControl)  &0x000003) +
                                ((UInt32)(cpls.ALCBlank << 2) &0x00000004) +
                                ((UInt32)(cpls.ALCRFOff << 3)  &0x00000008) +
                                ((UInt32)(cpls.ALCOpenLoop << 4) &0x00000010) +
                                ((UInt32)(cpls.ALCSpeedControl << 5)  &0x00000060) +
                                ((UInt32)(cpls.DIVA2Control << 7)  &0x000000080) +
                                ((UInt32)(cpls.DIVA3Control << 8)  &0x000000100) +
                                ((UInt32)(cpls.DIV_DisableControl << 9)  &0x000000200) +
                                ((UInt32)(cpls.VCOEnabledLatch << 10)  &0x000000400) +
                                ((UInt32)(cpls.PD_Up_Off << 11)  &0x000000800) +
                                ((UInt32)(cpls.LoopGainG1Latch << 12)  &0x000001000) +
                                ((UInt32)(cpls.LoopGainG2Latch << 13)  &0x00002000) +
                                ((UInt32)(cpls.LoopGainG3Latch << 14)  &0x00004000) +
                                ((UInt32)(cpls.LoopGainG4Latch << 15)  &0x000008000);
            HW_CONTROL_REG4.Set(HW_Control_Reg4, forceWrite);
        }
        protected void ProgramHWControlReg5(bool forceWrite)
        {
            UInt32 HW_Control_Reg5;
            CRFSPrestoLatchSet cpls = HardwareInfo;
            // LOEnabled in bit 1, Atten2 in bits 2–4, Atten1 in bits 5–7, LO output and input
            // enables in bits 8–9, harmonic filter in bits 10–15. Example: Atten2 9 gives 0x24
            // masked to 0x04, so only its low three bits are kept.
            HW_Control_Reg5 =   ((UInt32)(cpls.LOEnabledLatch     << 1) & 0x00002) +
                                ((UInt32)(cpls.PostModulationAtten2Latch     << 2) & 0x00001C) +
                                ((UInt32)(cpls.PostModulationAtten1Latch << 5) & 0x0000e0) +
                                ((UInt32)(cpls.LOOutputEnabledLatch << 8)         & 0x000100) +
                                ((UInt32)(cpls.LOInputEnabledLatch << 9 )  &0x000200) +
                                ((UInt32)(cpls.LOHarmonicFilter << 10)     & 0x00FC00);
            HW_CONTROL_REG5.Set(HW_Control_Reg5, forceWrite);
        }

        protected void ProgramTriggerRouting(bool forceWrite)
        {
            // Both trigger muxes are written in both modes. Trigger 3 here uses the same
            // ALCHoldMux field that ProgramALC gates.
            TriggerMux_Trig2_FC.Set(HardwareInfo.RFBlankMux,forceWrite);
            TriggerMux_Trig3_FC.Set(HardwareInfo.ALCHoldMux,forceWrite);
        }
    }
}
