/*
 * Drives a swept, VCO-based LO synthesizer through register latches. It keeps calibration tables
 * current, turns requested sweep segments into programmed LO segments, and watches lock status
 * through interrupts. Calibration files fill static band-break and internal-factor tables through
 * ItemChanged handlers; the first instance to run Bind owns those subscriptions for every
 * instance. BindDataTables then picks the active tables from SpecifyLOFreqs, external mixing,
 * preselection frequencies, the mixer state and the current IF. A sweep runs PreviewFullSweep,
 * then PostPreviewFullSweep to add transition, retrace and presweep segments and Apply them, then
 * InitializeFullSweep, whose ProgramLOController writes each segment into segment RAM before the
 * FracN starts; StatusInterrupt answers SRQn events by reporting unlock or relock and re-arming
 * the mask. Bind must run before Init, and Shutdown undoes Bind's subscriptions and SRQn hook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Linq;
using System.Text;
using Agilent.Physics;
using System.Net;
using Agilent.Physics.Abort;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.DataReaderWriters;
using Agilent.SAPhysics.Emf.Data;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.TraceInfo;
using Agilent.Physics.Logging;
using Agilent.Physics.Services;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS.Hardware;
using HADS.SigAcq;

using TestpointAttribute = Agilent.SAPhysics.AnalogDebugTestpointAttribute;

namespace HADS
{
    public class VCOSynthesizer : Synthesizer
    {
        /// <summary>
        /// Single-bit strobe codes, written one at a time to StrobeLatch. ProgramLOController
        /// writes SCL_SCD_LATCH and then SCL_RAM_WRITE after loading each segment's registers.
        /// START_COUNTER follows every StartCountLatch write so the new counter value takes effect.
        /// RetrieveSegment pairs START_COUNTER with SCL_RAM_READ to read one segment back.
        /// </summary>
        public const byte STROBE_SCL_RAM_WRITE = (1 << 0);
        public const byte STROBE_SCL_RAM_READ = (1 << 1);
        public const byte STROBE_SCL_SCD_LATCH = (1 << 2);
        public const byte STROBE_START_COUNTER = (1 << 3);

        /// <summary>
        /// The 50 MHz reference doubles as the load timer clock, so LoadTimerCountLatch receives
        /// Math.Ceiling(LoadTimer × 50e6); a 300 µs load timer becomes 15000 counts.
        /// InitialStartFreq and InitialRefFreq are also the values handed to the FracN in
        /// InitForRole during init.
        /// </summary>
        protected const double InitialRefFreq = 50.0e6;
        protected const double InitialStartFreq = 4e9;
        protected const double LoadTimerClockRate = InitialRefFreq;
        /// <summary>
        /// The two base sweep rates are the fallbacks SynthFactorsRowChanged uses when a factors
        /// row has no sweep-rate column. BuildExternalMixerBandTable scales them by the LO
        /// harmonic: LO band 0 with harmonic 2 gets 0.8 × 2 × 600e9 / 2 = 480e9 for SLN.
        /// </summary>
        private const double BaseBandSweepRateSLN = 600e9; // Maximum sweep rate in the first LO Band
        private const double BaseBandSweepRateSLW = 2500e9; // Maximum sweep rate in the first LO Band
        /// <summary>
        /// Sizes m_vcoSens. VCOSensitivityRowChanged skips index 0, so only entries 1 to 3 carry
        /// sensitivities, and a cal row index of 4 or more falls outside the array.
        /// </summary>
        private const int NumVcoBands = 4;

        // Direct register level bindings

        public bool UseTransitionSegments = true;
        /// <summary>
        /// Every latch bound in Bind must be assigned before Bind runs. LO_PRETUNE_D2,
        /// LO_PRETUNE_D3, LoopCtrlSkipIntSwp and SkipIntSwpCount are not bound there and are
        /// null-checked where they are used.
        /// </summary>
        public Latch SafeStateLatch;
        public Latch InterruptsStatusLatch;
        public Latch SRQ_StatusLatch;
        public Latch InterruptsEnableLatch;
        public Latch SRQ_EnableLatch;
        public Latch InterruptsClearLatch;
        public Latch StatusLatch;
        public SclLatch SegmentControlLatch;
        public SclLatch LoopControlLatch;
        public Latch ControlLatch;

        public Latch ControlPretuneRate;
        public Latch ControlFastLockLatch;
        public Latch ControlPretuneMltReset;
        public Latch ControlPretuneEnableDC;
        public Latch ControlSwprunDC;
        public Latch ControlIntSwpDCLatch;
        public Latch ControlSSM;
        public SclLatch LoopGainControlLatch;

        public Latch StrobeLatch;
        public Latch StartCountLatch;
        public Latch StepStrobeCountLatch;
        public SclLatch LoadTimerCountLatch;
        public SclLatch CycleSlipTimerCountLatch;
        public Latch UnlockTimerLatch;

        public Latch AutoRefPhaseShift;
        public Latch AutoFNRefPhaseShift;
        public Latch FNRefPhaseShift;
        public Latch ReadFNRefPhaseShift;
        public Latch VtuneOffset;
        public Latch LockAngle;

        public Latch StatusCycleSlip;

        public Latch AdcTuneVoltage;
        public Latch AdcLoopIntegratorVoltage;
        public Latch AdcGround;
        public Latch AdcDetectorVoltage;
        public Latch Adc2ndDoublerAlcDetectorVoltage;
        public Latch AdcBiasVoltage;
        public Latch AdcTemperature;
        public Latch SynthesizerFpgaCodeRev;
        public Latch Debug;
        public Latch DebugRead;

        /// <summary>
        /// The step count spans two latches: ProgramLOController writes the low 16 bits to
        /// StepCountLatch and the bits above them to StepCountMSBLatch.
        /// </summary>
        public SclLatch StepRateCountLatch;
        public Latch StepCountLatch;
        public Latch StepCountMSBLatch;
        public SclLatch DelayCompensationLatch;
        public SclLatch SweepDelayCounterLatch;
        public SclLatch PostSweepDelayCounterLatch;
        public SclLatch PretuneOffsetLatch;
        public SclLatch PretuneSlopeLatch;
        public SclLatch LO_PRETUNE_D2;
        public SclLatch LO_PRETUNE_D3;
        public SclLatch LoopCtrlPLPF;
        public SclLatch LoopCtrlBand;
        public SclLatch LoopCtrlPllShortN;
        public SclLatch LoopCtrlWideBw;
        public SclLatch GateMode;
        public SclLatch LoopCtrlSkipIntSwp;
        public SclLatch SkipIntSwpCount;
        public SclLatch SegmentCtrlRefSelect;
        public SclLatch SegmentCtrlHoldPretune;
        public SclLatch SegmentCtrlPretuneEnable;
        /// <summary>
        /// The three EEPROM latches back the records in WriteCalFile and ReadCalFile:
        /// LoFaultDetLatch for fault data, FracNDelayCalLatch for FracNDelayData and
        /// VcoRefDacCalLatch for RefDacData.
        /// </summary>
        public EepromLatch LoFaultDetLatch;
        public Latch VCOReference;
        public EepromLatch FracNDelayCalLatch;
        public EepromLatch VcoRefDacCalLatch;

        // Added additional files to add support for changing IF Freq and Band Break
        // Files with PS added to the default name are ones that are in effect when
        // VSA software preselection is enabled, but when the mixer is in IF bypass mode

        public double m_IFSettling;
        public int m_VCOReference;
        /// <summary>
        /// Bind subscribes to these cal files by name, so the names must be set before Bind. They
        /// must also stay unchanged until Shutdown, which looks the same names up again to
        /// unsubscribe. The WithPS names feed the preselection tables that BindDataTables selects
        /// while PSFreqsInEffect is true.
        /// </summary>
        public string NarrowIFBandBreaksCalFile;
        public string IFBandBreaks40MHzBWCalFile;
        public string NarrowIFBandBreaksWithPSCalFile;
        public string IFBandBreaks40MHzBWWithPSCalFile;
        public string VCOSynthInternalFactorsWithPSCalFile;
        /// <summary>
        /// VCOBandBreakDeleteBreakWithPS is the deleteBand row dropped from the PS tables when LO
        /// nulling is not supported. PSFreqsInEffectIndexWithPS is added to every band index
        /// threshold in MapLOBandToHarmonicBand, SetPriority and the BandLockAdjust methods while
        /// PSFreqsInEffect is true.
        /// </summary>
        public int VCOBandBreakDeleteBreakWithPS;
        public int PSFreqsInEffectIndexWithPS;

        /// <summary>
        /// Layout of the FracN delay EEPROM record: 4 bytes, with the delay byte at offset 2, read
        /// and written by FracNDelayData.Synchronize.
        /// </summary>
        private const int VCOFRACNDELAYBYTELEN = 4;
        private const int VCOFRACNDELAYINDEX = 2;

        /// <summary>
        /// Layout of the reference DAC EEPROM record: 12 bytes, with the 8-byte DateTime value at
        /// offsets 2 to 9 and the RefDac byte at offset 10, handled by RefDacData.Synchronize.
        /// </summary>
        private const int VCOREFDACBYTELEN = 12;
        private const int VCOREFDACINDEX = 10;

        /// <summary>
        /// BaseVcoSynthInit loads this from index 0 of a frequency-offset cal file. Any failure in
        /// that read, including a missing file, leaves it at 0.0.
        /// </summary>
        protected double m_FrequencyOffsetForSpurAvoidance = 0.0;
        // base class Sweeps need this to be set to false, crusher being the exception, else you get a
        // race condition in the JIT between the FracNLockWord bind, and the vco bind.
        protected bool AddFinalRetrace = true;

        // Data Table Update Events
        protected IFracN m_FracN;              // FracN to setup sweeps
        /// <summary>
        /// Bind looks up m_FracN as "LOFracN_" plus Suffix and m_BusCtrl as the ILB controller for
        /// Suffix. Both stay unset for PredictSettings instances, which return from Bind before
        /// these lookups. m_EventHandler holds the SRQn delegate so Shutdown can remove that same
        /// instance.
        /// </summary>
        protected ILBControl m_BusCtrl;        // Used to setup events for listen and control
        protected HWCapabilitiesContainer m_hwCapability;
        protected EventHandler m_EventHandler = null;

        // Starting location for the StartCounter
        protected int m_DefaultStartCounterValue = 4;

        // Attributes given to the LO by the base RF hardware
        private SignalConnection m_Ref4800MHzClock = null;

        // Variables to track important load time requirements:
        protected int m_nTimeConstantsForEXT = 1;

        /// <summary>
        /// Each per-instance cal handler is kept so Shutdown can unsubscribe the exact delegate.
        /// The values these files fill keep their defaults until the matching file raises
        /// ItemChanged. m_VCOLockAngle is written to LockAngle during init, and the sigma-delta
        /// orders become the FracN DitherRun in ProgramLOController.
        /// </summary>
        protected BasicCalFile.ItemChangedEventHandler m_VCOPrestoDelay = null;

        protected int m_PrestoDelay = 0;

        protected BasicCalFile.ItemChangedEventHandler m_VCOSensitivity = null;
        protected double[] m_vcoSens = null;

        protected BasicCalFile.ItemChangedEventHandler m_VCOLockAngleDac = null;
        protected int m_VCOLockAngle = 0;
        protected BasicCalFile.ItemChangedEventHandler m_VCOPrestoSigmaDeltaOrder = null;
        protected int m_VCOSigmaDeltaOrder = 0;
        protected int m_VCOSigmaDeltaOrderDegrade = 0;

        // Variables for alignment values
        protected double m_SlopeBand1Ref0 = 0.0;
        /// <summary>
        /// Pretune calibration pairs for each LO band 1 to 3 and reference select 0 or 1.
        /// VCOPretuneCalRowChanged fills them and FindSlopeAndOffset reads them; every value stays
        /// 0.0 until its cal row arrives.
        /// </summary>
        protected double m_OffsetBand1Ref0 = 0.0;
        protected double m_SlopeBand2Ref0 = 0.0;
        protected double m_OffsetBand2Ref0 = 0.0;
        protected double m_SlopeBand3Ref0 = 0.0;
        protected double m_OffsetBand3Ref0 = 0.0;

        protected double m_SlopeBand1Ref1 = 0.0;
        protected double m_OffsetBand1Ref1 = 0.0;
        protected double m_SlopeBand2Ref1 = 0.0;
        protected double m_OffsetBand2Ref1 = 0.0;
        protected double m_SlopeBand3Ref1 = 0.0;
        protected double m_OffsetBand3Ref1 = 0.0;

        /// <summary>
        /// Lock-error and fail-to-lock events in StatusInterrupt append a timestamped line to this
        /// file.
        /// </summary>
        protected string m_DebugLogFileName = @"C:\temp\debugLog.txt";

        // This value is to store the preset Offset Calculate in BaseVCOSynthStart.
        // this will be used in directsetRampDAC.
        protected int m_iPretuneOffset = 0;

        // For soft gate control only
        protected NFDeltaInfo m_GateBackupStep;
        /// <summary>
        /// ProgramLOController captures these two FracN steps when hardware gating is used on a
        /// non-list segment. SoftwareGateControlBackupStep swaps m_GateBackupStep in for one step
        /// and then restores m_DataAcqStep.
        /// </summary>
        protected NFDeltaInfo m_DataAcqStep;

        /// <summary>
        /// Holds the enabled interrupt bits without the SRQEnable bit. Zero means StatusInterrupt
        /// ignores SRQn events.
        /// </summary>
        private ushort m_SRQnMask = 0;

        /// <summary>
        /// LO frequency range for each LO band 0 to 3 in an external-mixer row without a doubler.
        /// Neighbouring bands overlap by 100 MHz: band 0 ends at 4.625 GHz while band 1 starts at
        /// 4.525 GHz. BuildExternalMixerBandTable narrows each range to the row's filter limits.
        /// </summary>
        private readonly double[] SweptMinExtMixLOFreq =
        {
            3.65e9,
            4.525e9,
            5.68e9,
            7.2e9 
        };
        private readonly double[] SweptMaxExtMixLOFreq =
        {
            4.625e9,
            5.78e9,
            7.3e9,
            8.9e9
        };

        /// <summary>
        /// The same per-band LO limits for rows with the LO doubler. They cover only LO bands 0 to
        /// 2, which matches localLastLoBand = 2 in BuildExternalMixerBandTable.
        /// </summary>
        private readonly double[] WaimeaDoublerMinExtMixLOFreq =
        {
            3.9e9,
            4.525e9,
            5.68e9
        };
        private readonly double[] WaimeaDoublerMaxExtMixLOFreq =
        {
            4.625e9,
            5.78e9,
            7.05e9
        };

        /// <summary>
        /// The instance that owns the static cal subscriptions. The first Bind to find it null sets
        /// it, and Shutdown of that same instance clears it so the next Bind subscribes again. All
        /// static tables are filled through that instance's handlers and its own settings, such as
        /// LONullingSupported and its cal file names.
        /// </summary>
        private static VCOSynthesizer sm_DataTableEventsConnecter;
        private static BasicCalFile.ItemChangedEventHandler sm_NarrowIFBandBreaks;
        private static BasicCalFile.ItemChangedEventHandler sm_40MHzIFBWBandBreaks;
        private static BasicCalFile.ItemChangedEventHandler sm_WideIFBandBreaks;
        private static BasicCalFile.ItemChangedEventHandler sm_AlternateNarrowIFBandBreaks;
        private static BasicCalFile.ItemChangedEventHandler sm_Alternate40MHzIFBWBandBreaks;
        private static BasicCalFile.ItemChangedEventHandler sm_AlternateWideIFBandBreaks;
        private static BasicCalFile.ItemChangedEventHandler sm_UltraWideIFBandBreaks;
        private static BasicCalFile.ItemChangedEventHandler sm_SynthBandBreaksLOFreq;
        private static SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactors;
        private static SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactorsLOFreq;
        private static SynthCalFile.ItemChangedEventHandler sm_AlternateSynthInternalFactors;

        /// <summary>
        /// Static tables keyed by band-break index, shared by every instance and created once by
        /// the constructor. Shutdown removes the subscriptions but keeps the table contents.
        /// BindDataTables assigns one dictionary and one factor container to m_bandBreakDict and
        /// m_InternalBandFactors.
        /// </summary>
        private static Dictionary<int, BandBreakInfo> sm_NarrowBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo> sm_40MHzIFBWBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo> sm_WideBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo> sm_UltraWideBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo> sm_LOBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo> sm_AlternateNarrowBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo> sm_Alternate40MHzIFBWBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo> sm_AlternateWideBandBreaksDict = null;
        private static InternalTableContainer sm_SynthFactorsDict = null;
        private static InternalTableContainer sm_AlternateSynthFactorsDict = null;
        private static InternalTableContainer sm_SynthFactorsLOFreqDict = null;
        /// <summary>
        /// Bind creates this only when ExternalMixingSupported, so it stays null otherwise. It also
        /// serves as the Monitor object in LockExternalMixingBandTables.
        /// </summary>
        private static Hashtable sm_ExternalMixingBandTableHt = null;

        /// <summary>
        /// Tables used while preselection frequencies are in effect. The count table maps an option
        /// enum name to the highest band-break index that CheckPSBandBreaksAgainstOptions accepts.
        /// </summary>
        private static BasicCalFile.ItemChangedEventHandler sm_NarrowIFBandBreaksWithPS;
        private static BasicCalFile.ItemChangedEventHandler sm_40MHzIFBandBreaksWithPS;
        private static SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactorsWithPS;
        private static BasicCalFile.ItemChangedEventHandler sm_VCOBandBreakCountOptionWithPS;
        private static Hashtable sm_VCOBandBreakCountOptionWithPSHt = null;
        private static Dictionary<int, BandBreakInfo> sm_NarrowBandBreaksWithPSDict = null;
        private static Dictionary<int, BandBreakInfo> sm_40MHzIFBWBandBreaksWithPSDict = null;
        private static InternalTableContainer sm_SynthFactorsWithPSDict = null;

        /// <summary>
        /// Snapshot of the preselection image-shift state. CalculateCapability takes it, and the
        /// private PreviewFullSweep updates it when the state changes.
        /// </summary>
        private HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState m_SoftwarePreselectionMixerState;

        #region generation

        /// <summary>
        /// Each static table is created only while still null, so later instances reuse the tables,
        /// and any data the handlers already loaded, instead of replacing them.
        /// </summary>
        public VCOSynthesizer()
        {
            if (sm_NarrowBandBreaksDict == null)
            {
                sm_NarrowBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_40MHzIFBWBandBreaksDict == null)
            {
                sm_40MHzIFBWBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_WideBandBreaksDict == null)
            {
                sm_WideBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_UltraWideBandBreaksDict == null)
            {
                sm_UltraWideBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_AlternateNarrowBandBreaksDict == null)
            {
                sm_AlternateNarrowBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_Alternate40MHzIFBWBandBreaksDict == null)
            {
                sm_Alternate40MHzIFBWBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_AlternateWideBandBreaksDict == null)
            {
                sm_AlternateWideBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_LOBandBreaksDict == null)
            {
                sm_LOBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_SynthFactorsDict == null)
            {
                sm_SynthFactorsDict = new InternalTableContainer();
            }
            if (sm_AlternateSynthFactorsDict == null)
            {
                sm_AlternateSynthFactorsDict = new InternalTableContainer();
            }
            if (sm_SynthFactorsLOFreqDict == null)
            {
                sm_SynthFactorsLOFreqDict = new InternalTableContainer();
            }
            if (sm_NarrowBandBreaksWithPSDict == null)
            {
                sm_NarrowBandBreaksWithPSDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_SynthFactorsWithPSDict == null)
            {
                sm_SynthFactorsWithPSDict = new InternalTableContainer();
            }
            if (sm_40MHzIFBWBandBreaksWithPSDict == null)
            {
                sm_40MHzIFBWBandBreaksWithPSDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_VCOBandBreakCountOptionWithPSHt == null)
            {
                sm_VCOBandBreakCountOptionWithPSHt = new Hashtable();
            }

            LOBandLock = -1;

            m_StatusReporter = global::StatusReporter.Instance;
            // Entries 1 to 3 default to 35e6 until VCOSensitivity rows replace them; entry 0 stays
            // 0.0.
            m_vcoSens = new double[NumVcoBands];
            m_vcoSens[1] = m_vcoSens[2] = m_vcoSens[3] = 35.0e6;

            //Capabilities
            m_Capabilities[0] = "VCO_PN1";
            // Capability slot 0 becomes VCO_PN2 when VCOPrestoSigmaDeltaOrderRowChanged sees
            // different normal and degraded orders, and goes back to VCO_PN1 when they match.
            m_Capabilities[1] = "FixedTuned,Swept";
            m_Capabilities[2] = "SLW,SLN";

            // Change to the Default start offset
            m_DefaultStartCounterValue = 0;

            // Enable Transition Segments
            UseTransitionSegments = true;

        }

        #endregion

        #region Control Properties

        /// <summary>
        /// Reads the FPGA revision only when the latch is bound, and returns 0 otherwise. A
        /// PredictSettings instance leaves Bind before this latch is bound, so it reads 0.
        /// </summary>
        public override ushort ControlCodeVersion
        {
            get
            {
                ushort fpgaVersion = 0;
                if (SynthesizerFpgaCodeRev.Bound)
                {
                    SynthesizerFpgaCodeRev.Get(ref fpgaVersion);
                    return fpgaVersion;
                }
                return (ushort)0;
            }
        }

        #endregion

        #region Analog Readback Properties
        /// <summary>
        /// The ADC is read as a 12-bit count over 2.5 V (count × 2.5 / 4096). ADCConvert then
        /// undoes a 1.96/17.8 divider, a gain of 1 + 17.8/1.96 ≈ 10.08, and maps 0–3 onto 0–3
        /// unchanged. Example: count 2048 gives 1.25 V at the ADC and about 12.60 V returned.
        /// </summary>
        [Testpoint("LOTuneVoltage")]
        public double TuneVoltage
        {
            get
            {
                int adcValue = 0;

                // 31 600 / 1 960 == ADCVa / ADCVs
                AdcTuneVoltage.Get(ref adcValue);

                double dADCV = (adcValue); // ADC Volts
                dADCV = (dADCV * 2.500) / 4096.0;
                dADCV = ADCConvert(dADCV, 1.96, 17.8, 0.0, 3.0, 0.0, 3.0);

                return dADCV;
            }
        }

        /// <summary>
        /// Same 12-bit conversion, then a 1.1/1.96 divider (gain ≈ 2.78) and a linear map of
        /// 0.673–6.920 V onto −13 to +13 V. Example: count 2048 → 1.25 V → 3.477 V → about −1.33 V;
        /// an output of zero matches about 3.80 V after the divider. ZeroIntegratorVoltage drives
        /// this reading toward its loopIntegratorVoltageOffset.
        /// </summary>
        [Testpoint("LOLoopIntegratorVoltage")]
        public virtual double LoopIntegratorVoltage
        {
            get
            {
                int adcValue = 0;

                // 31 600 / 1 960 == ADCVa / ADCVs
                AdcLoopIntegratorVoltage.Get(ref adcValue);

                double dADCV = (adcValue); // ADC Volts
                dADCV = (dADCV * 2.500) / 4096.0;
                dADCV = ADCConvert(dADCV, 1.1, 1.96, -13.0, 13.0, 0.673, 6.920);
                return dADCV;
            }
        }

        /// <summary>
        /// Reads the raw count through Value rather than Get. It applies the 2.5 V / 4096 scale and
        /// a 2.15/6.81 divider (gain ≈ 4.17) with an identity 0–3 map; count 1000 gives about 0.610
        /// V at the ADC and about 2.54 V returned.
        /// </summary>
        [Testpoint("LOBiasVoltage")]
        public double BiasVoltage
        {
            get
            {
                double dADCV = AdcBiasVoltage.Value;

                dADCV = (dADCV * 2.500) / 4096.0;
                dADCV = ADCConvert(dADCV, 2.15, 6.81, 0, 3, 0, 3.0);
                return dADCV;
            }
        }

        /// <summary>
        /// Equal shunt and series values make the divider gain exactly 2, so a full count of 4095
        /// (≈2.4994 V) returns about 5.0 V.
        /// </summary>
        [Testpoint("LODetectorVoltage")]
        public double DetectorVoltage
        {
            get
            {
                double dADCV = AdcDetectorVoltage.Value;

                dADCV = (dADCV * 2.500) / 4096.0;
                dADCV = ADCConvert(dADCV, 6.81, 6.81, 0, 3, 0, 3.00);
                return dADCV;
            }
        }

        /// <summary>
        /// Scaled only, with no divider: the ADC volts times 100, so count 1229 returns about 75.0.
        /// </summary>
        [Testpoint("LOTemperature")]
        public double Temperature
        {
            get
            {
                double dADCV = AdcTemperature.Value;
                dADCV = (dADCV * 100.0 * 2.500) / 4096.0;
                return dADCV;
            }

        }

        /// <summary>
        /// Plain ADC volts, count × 2.5 / 4096, with no divider correction.
        /// </summary>
        [Testpoint("LOGround")]
        public double Ground
        {
            get
            {
                double dADCV = AdcGround.Value;
                dADCV = (dADCV * 2.500) / 4096.0;
                return dADCV;
            }
        }

        /// <summary>
        /// Same conversion as DetectorVoltage: 12-bit scaling, then a gain of exactly 2.
        /// </summary>
        [Testpoint("LO2ndDoublerAlcDetectorVoltage")]
        public double SecondDoublerAlcDetectorVoltage
        {
            get
            {
                // 31 600 / 1 960 == ADCVa / ADCVs
                double dADCV = Adc2ndDoublerAlcDetectorVoltage.Value;

                dADCV = (dADCV * 2.500) / 4096.0;
                dADCV = ADCConvert(dADCV, 6.81, 6.81, 0, 3, 0, 3.0);

                return dADCV;
            }
        }

        #endregion

        #region Control Properties (continued)

        /// <summary>
        /// Stores the offset in the 16-bit unsigned form the latch takes. Negative values add
        /// 65536, so −1 becomes 65535, and the getter then returns 65535 rather than −1. The setter
        /// forces ControlPretuneMltReset to 1 and calls DirectSetPretuneDAC(100), which writes the
        /// value and throws if the tune voltage does not come within 2.5 V of VtuneTarget.
        /// </summary>
        public virtual int PretuneOffset
        {
           set
           {
               // A conversion to convert from voltage version of 
               // the offset from a signed 16 bit int to a unsigned
               // 16 bit int for the sake of the LO.
               int newVal = value;
               if (value < 0)
               {
                   newVal = 65536 + value;
               }

               m_iPretuneOffset = newVal;

               if (ControlPretuneMltReset.Value != (uint)1)
               {
                   ControlPretuneMltReset.Set(1);
               }
               DirectSetPretuneDAC(100);
           
           }
            get
            {
                return m_iPretuneOffset;
            }
        }

        /// <summary>
        /// VCOPretuneCalRowChanged subtracts this from cal row indices before mapping them to slope
        /// and offset fields. With a value of 2, row 3 would fill m_SlopeBand1Ref0.
        /// </summary>
        public virtual int VCOPretuneCalFileOffset
        {
            get { return 0; }
        }

        /// <summary>
        /// The tune voltage DirectSetPretuneDAC aims for. With this base value of 0.0, the check
        /// passes only while TuneVoltage stays within ±2.5 V.
        /// </summary>
        public virtual double VtuneTarget
        {
            get { return 0.0; }
        }

        public override bool HwAccListIqConfigSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Null unless Bind found ExternalMixingSupported on the owning instance.
        /// </summary>
        protected override Hashtable ExternalMixingBandTables
        {
            get { return sm_ExternalMixingBandTableHt; }
        }

        /// <summary>
        /// The getter returns the stored mask without SRQEnable. The setter's order matters: SRQ is
        /// disabled first so the hardware stops raising SRQn, pending interrupts are cleared, and
        /// only then is the new mask written with SRQEnable added. Example: LockErrorTrue |
        /// FailToLockErrorTrue = 0x44 writes 0x45. A zero mask leaves SRQ disabled and does not
        /// write InterruptsEnableLatch at all.
        /// </summary>
        protected ushort InterruptEnableMask
        {
            get
            {
                return m_SRQnMask;
            }
            set
            {
                // Clear the SRQn on Registers to stop hardware from updating
                SRQ_EnableLatch.Set((ushort)0);

                // Turn off SRQn
                m_SRQnMask = (ushort)(value & ~LOInterrupts.SRQEnable);

                // Clear Any Pending Interrupts
                this.InterruptClear = 0;

                // Write the Mask to the Interrupt Enable Latch (Mask will have SRQ on if needed)
                if (m_SRQnMask != 0)
                {
                    InterruptsEnableLatch.Set((ushort)(m_SRQnMask | LOInterrupts.SRQEnable));
                }
            }
        }

        /// <summary>
        /// Raw read of the interrupt status latch, including the SRQEnable bit when it is set.
        /// </summary>
        protected ushort InterruptRegister
        {
            get
            {
                ushort tempstat = 0;
                InterruptsStatusLatch.Get(ref tempstat);
                return tempstat;
            }
        }

        /// <summary>
        /// Bit 0 is stripped first, so SRQ enable is not cleared here. A zero value means clear
        /// whatever is asserted: the status is read and those bits are written back, so status 0x05
        /// writes 0x04. Nothing is written when no bit other than bit 0 is set. A nonzero value is
        /// written as given, minus bit 0.
        /// </summary>
        protected virtual ushort InterruptClear
        {
            set
            {   // Don't clear the SRQn enable
                value = (ushort)(value & ~LOInterrupts.SRQEnable);
                // If zero then figure out who is asserted and clear that bit
                if (value == 0)
                {
                    value = (ushort)(InterruptRegister & ~LOInterrupts.SRQEnable);
                    if (value != (ushort)0)
                    {
                        InterruptsClearLatch.Set(value);
                    }
                }
                else
                {   // Otherwise write to the InterruptClear latch
                    InterruptsClearLatch.Set(value);
                }
            }
        }

        /// <summary>
        /// InitializeFullSweep and ProgramSegmentPage hold this at 1 while segments are programmed,
        /// and set it back to 0 once the start counter is loaded.
        /// </summary>
        protected virtual int ControlFastLock
        {
            set
            {
                ControlFastLockLatch.Set(value);
            }
            get
            {
                return (int)ControlFastLockLatch.Value;
            }
        }

        #endregion

        #region Initialization/Finalization
        /// <summary>
        /// Static cal subscriptions are made only when no owning instance exists yet; the four
        /// per-instance subscriptions follow on every call. A cal file that GetCalFile cannot
        /// supply as the expected type is skipped without error.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // Starts with SpecifyLOFreqs false, so BindDataTables does not pick the LO-frequency
            // tables until a caller sets it.
            this.SpecifyLOFreqs = false;

            BasicCalFile file;

            if (sm_DataTableEventsConnecter == null)
            {
                sm_DataTableEventsConnecter = this;

                // The table exists only when external mixing is supported;
                // LockExternalMixingBandTables and UnlockExternalMixingBandTables null-check it
                // for the other case.
                if (ExternalMixingSupported)
                {
                    sm_ExternalMixingBandTableHt = new Hashtable();
                }

                file = AlignDataFactory.Instance.GetCalFile("VCOBandBreakCountRFPreselOptionWithPS") as BasicCalFile;
                if (file != null)
                {
                    sm_VCOBandBreakCountOptionWithPS = new BasicCalFile.ItemChangedEventHandler(VCOBandBreakCountOptionWithPSRowChanged);
                    file.ItemChanged += sm_VCOBandBreakCountOptionWithPS;
                }

                // These lookups use this instance's cal file name fields, so those fields must be
                // set before the first Bind.
                file = AlignDataFactory.Instance.GetCalFile(NarrowIFBandBreaksCalFile) as BasicCalFile;
                if (file != null)
                {
                    sm_NarrowIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(NarrowBandBreaksRowChanged);
                    file.ItemChanged += sm_NarrowIFBandBreaks;
                }

                file = AlignDataFactory.Instance.GetCalFile("VCO_A_NarrowIFBandBreaks") as BasicCalFile;
                if (file != null)
                {
                    sm_AlternateNarrowIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(Alternate_NarrowBandBreaksRowChanged);
                    file.ItemChanged += sm_AlternateNarrowIFBandBreaks;
                }

                file = AlignDataFactory.Instance.GetCalFile("VCO_A_40MHzIFBWBandBreaks") as BasicCalFile;
                if (file != null)
                {
                    sm_Alternate40MHzIFBWBandBreaks = new BasicCalFile.ItemChangedEventHandler(Alternate_40MHzIFBandBreaksRowChanged);
                    file.ItemChanged += sm_Alternate40MHzIFBWBandBreaks;
                }

                file = AlignDataFactory.Instance.GetCalFile("VCO_A_WideIFBandBreaks") as BasicCalFile;
                if (file != null)
                {
                    sm_AlternateWideIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(Alternate_WideIFBandBreaksRowChanged);
                    file.ItemChanged += sm_AlternateWideIFBandBreaks;
                }

                file = AlignDataFactory.Instance.GetCalFile(IFBandBreaks40MHzBWCalFile) as BasicCalFile;
                if (file != null)
                {
                    sm_40MHzIFBWBandBreaks = new BasicCalFile.ItemChangedEventHandler(FortyMHzIFBWBandBreaksRowChanged);
                    file.ItemChanged += sm_40MHzIFBWBandBreaks;
                }

                file = AlignDataFactory.Instance.GetCalFile("VCOWideIFBandBreaks") as BasicCalFile;
                if (file != null)
                {
                    sm_WideIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(WideBandBreaksRowChanged);
                    file.ItemChanged += sm_WideIFBandBreaks;
                }

                file = AlignDataFactory.Instance.GetCalFile("VCOUltraWideIFBandBreaks") as BasicCalFile;
                if (file != null)
                {
                    sm_UltraWideIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(UltraWideBandBreaksRowChanged);
                    file.ItemChanged += sm_UltraWideIFBandBreaks;
                }

                file = AlignDataFactory.Instance.GetCalFile("VCOSynthBandBreaksLOFreq") as BasicCalFile;
                if (file != null)
                {
                    sm_SynthBandBreaksLOFreq = new BasicCalFile.ItemChangedEventHandler(LOBandBreaksRowChanged);
                    file.ItemChanged += sm_SynthBandBreaksLOFreq;
                }

                // The factor files are SynthCalFile rather than BasicCalFile, raise their own
                // event args, and are handled through SynthFactorsRowChanged.
                SynthCalFile synthFile = AlignDataFactory.Instance.GetCalFile("VCOSynthInternalFactors") as SynthCalFile;
                if (synthFile != null)
                {
                    sm_SynthInternalFactors = new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsRowChanged);
                    synthFile.ItemChanged += sm_SynthInternalFactors;
                }

                synthFile = AlignDataFactory.Instance.GetCalFile("VCO_A_SynthInternalFactors") as SynthCalFile;
                if (synthFile != null)
                {
                    sm_AlternateSynthInternalFactors = new SynthCalFile.ItemChangedEventHandler(AlternateSynthInternalFactorsRowChanged);
                    synthFile.ItemChanged += sm_AlternateSynthInternalFactors;
                }

                synthFile = AlignDataFactory.Instance.GetCalFile("VCOSynthInternalLOFreq") as SynthCalFile;
                if (synthFile != null)
                {
                    sm_SynthInternalFactorsLOFreq = new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsLOFreqRowChanged);
                    synthFile.ItemChanged += sm_SynthInternalFactorsLOFreq;
                }

                file = AlignDataFactory.Instance.GetCalFile(NarrowIFBandBreaksWithPSCalFile) as BasicCalFile;
                if (file != null)
                {
                    sm_NarrowIFBandBreaksWithPS = new BasicCalFile.ItemChangedEventHandler(NarrowBandBreaksWithPSRowChanged);
                    file.ItemChanged += sm_NarrowIFBandBreaksWithPS;
                }

                file = AlignDataFactory.Instance.GetCalFile(IFBandBreaks40MHzBWWithPSCalFile) as BasicCalFile;
                if (file != null)
                {
                    sm_40MHzIFBandBreaksWithPS = new BasicCalFile.ItemChangedEventHandler(FortyMHzBandBreaksWithPSRowChanged);
                    file.ItemChanged += sm_40MHzIFBandBreaksWithPS;
                }

                synthFile = AlignDataFactory.Instance.GetCalFile(VCOSynthInternalFactorsWithPSCalFile) as SynthCalFile;
                if (synthFile != null)
                {
                    sm_SynthInternalFactorsWithPS = new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsWithPSRowChanged);
                    synthFile.ItemChanged += sm_SynthInternalFactorsWithPS;
                }


            }

            // Per-instance files are subscribed even for PredictSettings instances, because the
            // early return comes after them.
            file = AlignDataFactory.Instance.GetCalFile("VCOPrestoDelay") as BasicCalFile;
            if (file != null)
            {
                m_VCOPrestoDelay = new BasicCalFile.ItemChangedEventHandler(VCOPrestoDelayRowChanged);
                file.ItemChanged += m_VCOPrestoDelay;
            }

            file = AlignDataFactory.Instance.GetCalFile("VCOSensitivity") as BasicCalFile;
            if (file != null)
            {
                m_VCOSensitivity = new BasicCalFile.ItemChangedEventHandler(VCOSensitivityRowChanged);
                file.ItemChanged += m_VCOSensitivity;
            }

            file = AlignDataFactory.Instance.GetCalFile("VCOLockAngleDac") as BasicCalFile;
            if (file != null)
            {
                m_VCOLockAngleDac = new BasicCalFile.ItemChangedEventHandler(VCOLockAngleDacRowChanged);
                file.ItemChanged += m_VCOLockAngleDac;
            }

            file = AlignDataFactory.Instance.GetCalFile("VCOPrestoSigmaDeltaOrder") as BasicCalFile;
            if (file != null)
            {
                m_VCOPrestoSigmaDeltaOrder = new BasicCalFile.ItemChangedEventHandler(VCOPrestoSigmaDeltaOrderRowChanged);
                file.ItemChanged += m_VCOPrestoSigmaDeltaOrder;
            }

            // If this is a predict settings hardware manager get out now before wasting time trying to
            // make dynamic bindings.
            if (this.Name.IndexOf("PredictSettings") >= 0)
                return;

            // Records this instance in the static thisLO; each later non-predict Bind overwrites
            // it.
            VCOSynthesizer.thisLO = this;

            // Every latch that Init and the sweep path write is bound here, after the
            // predict-settings return.
            SegmentControlLatch.Bind(hwMgr);
            LoopControlLatch.Bind(hwMgr);
            ControlLatch.Bind(hwMgr);

            ControlPretuneRate.Bind(hwMgr);
            ControlFastLockLatch.Bind(hwMgr);
            AutoRefPhaseShift.Bind(hwMgr);
            AutoFNRefPhaseShift.Bind(hwMgr);
            FNRefPhaseShift.Bind(hwMgr);

            SafeStateLatch.Bind(hwMgr);
            InterruptsStatusLatch.Bind(hwMgr);
            SRQ_StatusLatch.Bind(hwMgr);
            InterruptsEnableLatch.Bind(hwMgr);
            SRQ_EnableLatch.Bind(hwMgr);
            InterruptsClearLatch.Bind(hwMgr);
            StatusLatch.Bind(hwMgr);

            StrobeLatch.Bind(hwMgr);
            StartCountLatch.Bind(hwMgr);
            StepRateCountLatch.Bind(hwMgr);
            StepCountLatch.Bind(hwMgr);
            StepCountMSBLatch.Bind(hwMgr);
            StepStrobeCountLatch.Bind(hwMgr);
            PretuneOffsetLatch.Bind(hwMgr);
            PretuneSlopeLatch.Bind(hwMgr);
            DelayCompensationLatch.Bind(hwMgr);
            SweepDelayCounterLatch.Bind(hwMgr);
            PostSweepDelayCounterLatch.Bind(hwMgr);
            LoadTimerCountLatch.Bind(hwMgr);
            CycleSlipTimerCountLatch.Bind(hwMgr);
            UnlockTimerLatch.Bind(hwMgr);
            LoopGainControlLatch.Bind(hwMgr);
            
            VtuneOffset.Bind(hwMgr);

            AdcTuneVoltage.Bind(hwMgr);
            AdcLoopIntegratorVoltage.Bind(hwMgr);
            LockAngle.Bind(hwMgr);
            StatusCycleSlip.Bind(hwMgr);
            AdcGround.Bind(hwMgr);
            AdcDetectorVoltage.Bind(hwMgr);
            Adc2ndDoublerAlcDetectorVoltage.Bind(hwMgr);
            AdcBiasVoltage.Bind(hwMgr);
            AdcTemperature.Bind(hwMgr);
            SynthesizerFpgaCodeRev.Bind(hwMgr);

            ControlPretuneMltReset.Bind(hwMgr);
            ControlPretuneEnableDC.Bind(hwMgr);
            ControlSwprunDC.Bind(hwMgr);
            ControlIntSwpDCLatch.Bind(hwMgr);
            LoopCtrlPLPF.Bind(hwMgr);
            LoopCtrlBand.Bind(hwMgr);
            LoopCtrlPllShortN.Bind(hwMgr);
            LoopCtrlWideBw.Bind(hwMgr);
            SegmentCtrlRefSelect.Bind(hwMgr);
            SegmentCtrlHoldPretune.Bind(hwMgr);
            SegmentCtrlPretuneEnable.Bind(hwMgr);
            ControlSSM.Bind(hwMgr);
            LoFaultDetLatch.Bind(hwMgr);
            ReadFNRefPhaseShift.Bind(hwMgr);
            Debug.Bind(hwMgr);
            DebugRead.Bind(hwMgr);
            GateMode.Bind(hwMgr);

            // Both lookups use as-casts, so a missing part or one of another type leaves the field
            // null. Init then skips the clock enable and the capability registration.
            m_Ref4800MHzClock = hwMgr.GetHardware("Ref4800MHzToLO") as SignalConnection;
            m_hwCapability = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;

            // m_FracN uses a direct cast, so a part of another type under this name throws
            // InvalidCastException, while a null result from GetHardware leaves m_FracN null.
            StringBuilder fracnSuffix = new StringBuilder();
            fracnSuffix.Append("LOFracN_");
            fracnSuffix.Append(Suffix);
            m_FracN = (IFracN)hwMgr.GetHardware(fracnSuffix.ToString());

            FracNDelayCalLatch.Bind(hwMgr);
            VcoRefDacCalLatch.Bind(hwMgr);
            // When no ILB controller is found, no SRQn handler is attached and StatusInterrupt is
            // not called for this instance.
            m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;

            // Setup SRQn function
            if (m_BusCtrl != null)
            {
                m_EventHandler = new EventHandler(StatusInterrupt);
                m_BusCtrl.SRQnInterrupt += m_EventHandler;
            }
        }

        public override void Init()
        {
            BaseVcoSynthInit();
        }

        /// <summary>
        /// Runs the startup register sequence. BandLock, LOBandLock and the gate settings are reset
        /// before the PredictSettings return. A predict instance therefore keeps those values but
        /// leaves SuppressUnlockReporting true, since the line that clears it is skipped.
        /// </summary>
        public void BaseVcoSynthInit()
        {

            // Localize 
            BandLock = -1;
            LOBandLock = -1;


            GateMethod = GateMethod.Software;
            GateType = GateType.GatedPeriod;
            TGState = false;
            RFPreselStepMode = false;

            // disable unlock reporting for crusher and drellwallaby
            SuppressUnlockReporting = true;

            if (this.Name.IndexOf("PredictSettings") >= 0)
                return;

            // Turns on the reference clock feed when Bind found it.
            if (m_Ref4800MHzClock != null)
            {
                m_Ref4800MHzClock.SignalOn = true;
            }

            // Don't enable SSM yet since routine to find band lock may set the LO...
            DisableSSM();

            /* Note: The order of the following statements has been painfully optimized for
             * startup speed:  some statements are placed so that events are not sent faster
             * than the card can send p-lay and local-lan messages.  Other statements are
             * placed to take advantage of built-in delays in other code.
            */
            PostSweepDelayCounterLatch.Set(0);
            this.ControlSwprunDC.Set(0);
            this.ControlIntSwpDCLatch.Set(0);

            VtuneOffset.Set(VtuneOffsetValue());

            LoopCtrlPLPF.Set(0);

            SegmentCtrlRefSelect.Set(0);

            // ControlPretuneEnableDC is pulsed, set to 1 and back to 0, the same pattern
            // DirectSetPretuneDAC uses when the segment pretune enable bit is not 1.
            ControlPretuneEnableDC.Set(1);
            ControlPretuneEnableDC.Set(0);

            ControlFastLockLatch.Set(1);

            // ControlPretuneRate is written 1, 3, then 1, and ends at 1.
            ControlPretuneRate.Set(1);
            ControlPretuneRate.Set(3);
            ControlPretuneRate.Set(1);

            SegmentCtrlPretuneEnable.Set(1);
            SegmentCtrlHoldPretune.Set(0);

            // Latches the segment-control values written so far with the SCD strobe.
            this.StrobeLatch.Set(STROBE_SCL_SCD_LATCH);

            Debug.Set(0xA);

            // The unlock timer gets the largest 24-bit count. The cycle-slip timer gets 5000,
            // which in the 100 ns units ProgramLOController uses for that latch is 500 µs.
            UnlockTimerLatch.Set(0xFFFFFF);
            CycleSlipTimerCountLatch.Set(5000);

            ControlPretuneMltReset.Set(0);

            AutoRefPhaseShift.Set(0);
            FNRefPhaseShift.Set(0);
            AutoFNRefPhaseShift.Set(1);

            // Writes the lock angle loaded from row 1 of VCOLockAngleDac, or 0 if that row has not
            // arrived.
            LockAngle.Set(m_VCOLockAngle);

            if (m_hwCapability != null) m_hwCapability.AddLOCapabilities(Name, LOCapabilityContainer);
            
            // The FracN is set up for the LO role at 4 GHz with the 50 MHz reference before any
            // sweep.
            if (m_FracN != null)
            {
                // Send the Fracn Latch to monitor
                m_FracN.InitForRole(FracNrole.SynthesizerLO, InitialStartFreq, InitialRefFreq);
            }

            // No SRQ can be raised until a nonzero InterruptEnableMask is written; unlock
            // reporting is switched back on right after.
            SRQ_EnableLatch.Set((ushort)0);

            SuppressUnlockReporting = false;

            // Read Spur Avoidance value
            BasicCalFile tempOffsetFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("VCOSynthCrusherFreqOffset");
            // A missing file makes the cast yield null, and GetValue then throws. The catch turns
            // that, or any other read failure, into an offset of 0.0.
            try
            {
                m_FrequencyOffsetForSpurAvoidance = tempOffsetFile.GetValue(0);
            }
            catch
            {
                m_FrequencyOffsetForSpurAvoidance = 0.0;

            }
        }

        /// <summary>
        /// Only the owning instance removes the static subscriptions, each by looking its file up
        /// again under the name Bind used. Every instance removes its own per-instance
        /// subscriptions. PredictSettings instances then return without touching the SRQ latch or
        /// calling base.Shutdown.
        /// </summary>
        public override void Shutdown()
        {

            BasicCalFile file = null;

            // Removed Data Connectors
            if (this == sm_DataTableEventsConnecter)
            {
                if (sm_VCOBandBreakCountOptionWithPS != null)
                {
                    file = AlignDataFactory.Instance.GetCalFile("VCOBandBreakCountRFPreselOptionWithPS") as BasicCalFile;
                    file.ItemChanged -= sm_VCOBandBreakCountOptionWithPS;
                    sm_VCOBandBreakCountOptionWithPS = null;
                }

                if (sm_NarrowIFBandBreaks != null)
                {
                    file = AlignDataFactory.Instance.GetCalFile(NarrowIFBandBreaksCalFile) as BasicCalFile;
                    file.ItemChanged -= sm_NarrowIFBandBreaks;
                    sm_NarrowIFBandBreaks = null;
                }

                if (sm_40MHzIFBWBandBreaks != null)
                {
                    file = AlignDataFactory.Instance.GetCalFile(IFBandBreaks40MHzBWCalFile) as BasicCalFile;
                    file.ItemChanged -= sm_40MHzIFBWBandBreaks;
                    sm_40MHzIFBWBandBreaks = null;
                }

                if (sm_WideIFBandBreaks != null)
                {
                    file = AlignDataFactory.Instance.GetCalFile("VCOWideIFBandBreaks") as BasicCalFile;
                    file.ItemChanged -= sm_WideIFBandBreaks;
                    sm_WideIFBandBreaks = null;
                }

                if (sm_UltraWideIFBandBreaks != null)
                {
                    file = AlignDataFactory.Instance.GetCalFile("VCOUltraWideIFBandBreaks") as BasicCalFile;
                    file.ItemChanged -= sm_UltraWideIFBandBreaks;
                    sm_UltraWideIFBandBreaks = null;
                }

                if (sm_SynthBandBreaksLOFreq != null)
                {
                    file = AlignDataFactory.Instance.GetCalFile("VCOSynthBandBreaksLOFreq") as BasicCalFile;
                    file.ItemChanged -= sm_SynthBandBreaksLOFreq;
                    sm_SynthBandBreaksLOFreq = null;
                }

                if (sm_SynthInternalFactors != null)
                {
                    SynthCalFile synthFile = AlignDataFactory.Instance.GetCalFile("VCOSynthInternalFactors") as SynthCalFile;
                    synthFile.ItemChanged -= sm_SynthInternalFactors;
                    sm_SynthInternalFactors = null;
                }

                if (sm_SynthInternalFactorsLOFreq != null)
                {
                    SynthCalFile synthFile = AlignDataFactory.Instance.GetCalFile("VCOSynthInternalLOFreq") as SynthCalFile;
                    synthFile.ItemChanged -= sm_SynthInternalFactorsLOFreq;
                    sm_SynthInternalFactorsLOFreq = null;
                }

                if (sm_NarrowIFBandBreaksWithPS != null)
                {
                    file = AlignDataFactory.Instance.GetCalFile(NarrowIFBandBreaksWithPSCalFile) as BasicCalFile;
                    file.ItemChanged -= sm_NarrowIFBandBreaksWithPS;
                    sm_NarrowIFBandBreaksWithPS = null;
                }

                if (sm_40MHzIFBandBreaksWithPS != null)
                {
                    file = AlignDataFactory.Instance.GetCalFile(IFBandBreaks40MHzBWWithPSCalFile) as BasicCalFile;
                    file.ItemChanged -= sm_40MHzIFBandBreaksWithPS;
                    sm_40MHzIFBandBreaksWithPS = null;
                }

                if (sm_SynthInternalFactorsWithPS != null)
                {
                    SynthCalFile synthFile = AlignDataFactory.Instance.GetCalFile(VCOSynthInternalFactorsWithPSCalFile) as SynthCalFile;
                    synthFile.ItemChanged -= sm_SynthInternalFactorsWithPS;
                    sm_SynthInternalFactorsWithPS = null;
                }

                // Dropping the external mixing table releases its cached band tables; the next
                // owner's Bind creates a new one.
                if (sm_ExternalMixingBandTableHt != null)
                {
                    sm_ExternalMixingBandTableHt = null;
                }

                // Clearing the owner lets the next instance to Bind take over the static
                // subscriptions.
                sm_DataTableEventsConnecter = null;

            }

            if (m_VCOPrestoDelay != null)
            {
                file = AlignDataFactory.Instance.GetCalFile("VCOPrestoDelay") as BasicCalFile;
                file.ItemChanged -= m_VCOPrestoDelay;
                m_VCOPrestoDelay = null;
            }

            if (m_VCOSensitivity != null)
            {
                file = AlignDataFactory.Instance.GetCalFile("VCOSensitivity") as BasicCalFile;
                file.ItemChanged -= m_VCOSensitivity;
                m_VCOSensitivity = null;
            }

            if (m_VCOPrestoSigmaDeltaOrder != null)
            {
                file = AlignDataFactory.Instance.GetCalFile("VCOPrestoSigmaDeltaOrder") as BasicCalFile;
                file.ItemChanged -= m_VCOPrestoSigmaDeltaOrder;
                m_VCOPrestoSigmaDeltaOrder = null;
            }

            if (m_VCOLockAngleDac != null)
            {
                file = AlignDataFactory.Instance.GetCalFile("VCOLockAngleDac") as BasicCalFile;
                file.ItemChanged -= m_VCOLockAngleDac;
                m_VCOLockAngleDac = null;
            }

            // If this is a predict settings hardware manager get out now before wasting time trying to
            // break dynamic bindings (which are not made in predict settings construction).
            if (this.Name.IndexOf("PredictSettings") >= 0)
                return;

            // Clear the SRQn on Registers to stop hardware from updating
            SRQ_EnableLatch.Set((ushort)0);
            // Unhook SRQn
            if (m_BusCtrl != null && m_EventHandler != null)
            {
                m_BusCtrl.SRQnInterrupt -= m_EventHandler;
            }
            m_EventHandler = null;

            // Call the base
            base.Shutdown();
        }

        #endregion

        #region SRQ Events
        //
        // StatusInterrupt
        //
        // Handle CUI dispatched interrupts.  My interrupt state machine is
        // unwound by this SQRn indication from the Card when one of my unmasked
        // interrupts is asserted.
        //
        public virtual void StatusInterrupt(Object obj, EventArgs ev)
        {

            // Runs on each SRQn event from the ILB controller. Events are ignored while the mask
            // is zero or an abort is pending, and only a status with the SRQEnable bit is handled.
            // SRQ is disabled at once; each branch below then writes InterruptEnableMask, whose
            // setter clears pending bits and re-arms SRQ when the new mask is nonzero. Branches
            // are tried in order, so a lock error wins over relock, fail to lock and LO ready. Any
            // other bit only rewrites the same mask to re-arm.
            if (m_SRQnMask != 0 && !AbortPending())
            {
                // Get the status from the card 
                ushort LO_IR_REG_VALUE = InterruptRegister;

                if ((LO_IR_REG_VALUE & LOInterrupts.SRQEnable) != 0)
                {
                    SRQ_EnableLatch.Set((ushort)0);

                    // Process only those bits that I am interested in.
                    LO_IR_REG_VALUE &= m_SRQnMask;

                    // Lock Error
                    if ((LO_IR_REG_VALUE & LOInterrupts.LockErrorTrue) != 0)
                    {
                        // A lock error is reported and logged with a timestamp and, for a
                        // CrusherVCOSynthesizer instance, the segment counter minus one. The
                        // segment table is then handed to WriteSegmentsToFile, which does nothing
                        // in this class.
                        ReportUnlock();

                        StringBuilder str = new StringBuilder();
                        str.Append(System.DateTime.Now.ToString());
                        str.Append(", LockErrorTrue");
                        CrusherVCOSynthesizer crusher = this as CrusherVCOSynthesizer;
                        if (crusher != null)
                        {
                            str.AppendFormat(" at seg {0}", (crusher.LO_SCNTR_VALUE.Value - 1));
                        }
                        str.Append(Environment.NewLine);
                        File.AppendAllText(m_DebugLogFileName, str.ToString());
                        WriteSegmentsToFile(m_LOSegments);
                        str.Append(Environment.NewLine);

                        // Without a relock, only the lock-error bit is cleared and dropped from
                        // the mask, so other enabled bits such as fail to lock stay armed. With a
                        // relock in the same status, the relock bit is cleared and the full set
                        // LockErrorTrue | RelockTrue | FailToLockErrorTrue (0x444) is enabled; the
                        // setter's clear-all also removes the lock-error bit. The unlock report is
                        // then cleared.
                        if ((LO_IR_REG_VALUE & (ushort)LOInterrupts.RelockTrue) == 0)
                        {
                            Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Resume, "Lock Error only");
                            this.InterruptClear = LOInterrupts.LockErrorTrue;
                            InterruptEnableMask = (ushort)(InterruptEnableMask & ~LOInterrupts.LockErrorTrue);
                        }
                        else
                        {
                            Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Resume, "Lock Error and then Relock");
                            this.InterruptClear = (ushort)LOInterrupts.RelockTrue;
                            InterruptEnableMask |= LOInterrupts.LockErrorTrue | (short)LOInterrupts.RelockTrue | LOInterrupts.FailToLockErrorTrue;
                            this.ReportClearUnlock();
                        }
                    }
                    else if ((LO_IR_REG_VALUE & (ushort)LOInterrupts.RelockTrue) != 0)
                    {
                        // A relock on its own restores the full mask 0x444 and clears the unlock
                        // report.
                        Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Resume, "Relock only");
                        this.InterruptClear = (ushort)LOInterrupts.RelockTrue;

                        InterruptEnableMask |= LOInterrupts.LockErrorTrue | (short)LOInterrupts.RelockTrue | LOInterrupts.FailToLockErrorTrue;
                        this.ReportClearUnlock();
                    }

                        // Fail to Lock interrupt
                    else if ((LO_IR_REG_VALUE & LOInterrupts.FailToLockErrorTrue) != 0)
                    {
                        // Fail to lock is logged like a lock error. The unlock is reported only
                        // when StatusCycleSlip is nonzero and, for a CrusherVCOSynthesizer, the
                        // current segment is not marked IgnoreCycleSlip. The mask is then narrowed
                        // to RelockTrue alone (written as 0x401), so the next event handled is a
                        // relock, which restores the full mask.
                        StringBuilder str = new StringBuilder();
                        str.Append(System.DateTime.Now.ToString());
                        str.Append(", FailToLockErrorTrue");
                        bool ignoreCycleSlip = false;
                        CrusherVCOSynthesizer crusher = this as CrusherVCOSynthesizer;
                        if (crusher != null)
                        {
                            int currSeg = (int)crusher.LO_SCNTR_VALUE.Value - 1;
                            str.AppendFormat(" at seg {0}", currSeg);
                            // The segment index is the hardware segment counter minus one, looked
                            // up in the current page of m_LOSegments. The cast expects that page
                            // to hold CrusherVCOSynthLODataAcqSegment entries.
                            ignoreCycleSlip = (m_LOSegments.CurrentPage[currSeg] as CrusherVCOSynthLODataAcqSegment).IgnoreCycleSlip == 1;
                        }
                        str.Append(Environment.NewLine);
                        File.AppendAllText(m_DebugLogFileName, str.ToString());
                        WriteSegmentsToFile(m_LOSegments);
                        str.Append(Environment.NewLine);
                        Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Resume, "Fail to lock");
                        this.InterruptClear = LOInterrupts.FailToLockErrorTrue;

                        if (this.StatusCycleSlip.Value != 0 && !ignoreCycleSlip)
                        {
                            ReportUnlock();
                        }
                        InterruptEnableMask = (ushort)LOInterrupts.RelockTrue;
                    }
                        // Programmed End of Sweep or End of Gate interrupt
                    else if ((LO_IR_REG_VALUE & LOInterrupts.LOReadyTrue) != 0)
                    {
                        // LO ready is cleared, the full lock mask is restored and any unlock
                        // report is cleared.
                        this.InterruptClear = LOInterrupts.LOReadyTrue;

                        InterruptEnableMask |= LOInterrupts.LockErrorTrue | (short)LOInterrupts.RelockTrue | LOInterrupts.FailToLockErrorTrue;
                        this.ReportClearUnlock();
                    }
                        // Catch anything left and don't worry about it !
                    else
                    {
                        // Just Re-enable the Interrupts
                        InterruptEnableMask = InterruptEnableMask;
                    }
                }

            }
        }

        #endregion

        #region LO Capability

        /// <summary>
        /// The stale check rebinds before the mixer-state snapshot is taken; the BindDataTables
        /// call below then runs with that snapshot in place. Both set m_newInternalTable, so the
        /// private PreviewFullSweep refreshes m_InternalFactorList before using it.
        /// </summary>
        public override IList<CapabilityItem> CalculateCapability(LOMode mode, PreAmpMode preamp)
        {
            if (m_BandTableStale)
            {
                BindDataTables();
                m_newInternalTable = true;
            }
            // With no preselection object, the state is taken as Normal.
            if (SoftwarePreselection != null)
            {
                m_SoftwarePreselectionMixerState = SoftwarePreselection.ImageShift;
            }
            else
            {
                m_SoftwarePreselectionMixerState = HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.Normal;
            }

            // this BindDataTables() call is needed to make sure the the VSA software preselection mechanism
            // knows about the different dictionaries for alternate IF and normal IF
            BindDataTables();
            m_newInternalTable = true;

            return base.CalculateCapability(mode, preamp);
        }

        #endregion

        #region Base Tuning Functions

        /// <summary>
        /// Makes the data acquisition LO segment of each sweep segment from the factors row of its
        /// band break (harmonics, LO band, RF band, sweep rates). Dual-loop modes run in Mode0, as
        /// in Tune with a fixed band; the narrow-loop modes (Mode0 and Mode2, and StepTuned and
        /// ConstantBandwidth) take the SLN sweep rate of the row, every other mode the SLW rate.
        /// </summary>
        /// <param name="segments">The sweep segments; their LO segments are replaced.</param>
        public override void PreviewFullSweep(List<SweepSegmentInfo> segments)
        {
            // Each sweep segment gets exactly one data-acquisition LO segment here; transitions
            // are added later in PostPreviewFullSweep.
            foreach (SweepSegmentInfo seg in segments)
            {
                // Clearing first makes a repeated preview of the same segment list replace its LO
                // segments instead of appending to them.
                seg.LOSegments.Clear();

                InternalTable factors = SegmentBandFactors(seg);

                // Not Applicable to DC Coupled Instruments
                LOMode loMode = Synthesizer.DualLoop(seg.LOMode) ? LOMode.Mode0 : seg.LOMode;

                VCOSynthLODataAcqSegment loSegment = DataAcqSegmentHelper(seg.NBuckets,
                                                                          SegmentIFFreq(factors),
                                                                          factors.LOHarmonic,
                                                                          factors.VCOHarmonic,
                                                                          loMode);
                loSegment.LOBandIndex = seg.BandBreakIndex;
                loSegment.LOBand = factors.LOBand;
                loSegment.RFBand = factors.RFBand;
                // Example: a segment whose mode DualLoop accepts runs as Mode0 and takes
                // MaxSweepRateSLN; a Mode1 segment that DualLoop rejects takes MaxSweepRateSLW.
                if (LOMode.Mode0 == loMode || LOMode.Mode2 == loMode ||
                    LOMode.StepTuned == loMode || LOMode.ConstantBandwidth == loMode)
                {
                    loSegment.MaximumSweepRate = factors.MaxSweepRateSLN;
                }
                else
                {
                    loSegment.MaximumSweepRate = factors.MaxSweepRateSLW;
                }

                AddDataAcqSegment(seg, loSegment);
            }
        }

        /// <summary>
        /// Turns the previewed segments into the final list. It adds transition segments between
        /// data segments, a retrace from the end back to the start and a presweep ahead of the
        /// first segment, then sets per-segment dither-reset and fast-lock flags and applies every
        /// segment. It expects at least one sweep segment. Step sweeps, and sweeps where any LO
        /// segment has TGState or RFPreselStepMode, return early; their segments are neither
        /// extended nor applied here.
        /// </summary>
        public override void PostPreviewFullSweep(IList<SweepSegmentInfo> segments)
        {
            LODataAcqSegment firstSegment = null;
            LODataAcqSegment lastSegment = null;

            // Only the first sweep segment's StepSweep flag is checked.
            if (segments[0].StepSweep)
            {
                // do nothing for now...
                return;
            }

            for (int i = 0; i < segments.Count; i++)
            {
                SweepSegmentInfo seg = segments[i];
                {
                    for (int j = 0; j < seg.LOSegments.Count; j++)
                    {
                        LODataAcqSegment loSegment = (LODataAcqSegment)seg.LOSegments[j];
                        if (loSegment.TGState == true || loSegment.RFPreselStepMode == true)
                            return;
                    }
                }
            }

            // These flags record whether any data segment is swept, hardware-gated or a hardware
            // list sweep. Together with AddFinalRetrace, they decide below whether the final
            // retrace is added.
            bool sweepSeg = false;
            bool gatedSweepSeg = false;
            bool hwAcceleratedListSweepSeg = false;

            for (int i = 0; i < segments.Count; i++)
            {
                SweepSegmentInfo seg = segments[i];
                {
                    for (int j = 0; j < seg.LOSegments.Count; j++)
                    {
                        LODataAcqSegment loSegment = (LODataAcqSegment)seg.LOSegments[j];
                        // By position, lastSegment holds the first LO segment of the sweep and
                        // firstSegment ends up holding the final data segment. The retrace below
                        // therefore runs from the sweep's end back to its start, and the presweep
                        // is built from the sweep's first segment.
                        if (i == 0 && j == 0)
                        {
                            lastSegment = loSegment;
                        }

                        // Transition segments inserted in earlier passes fail this type check and
                        // are skipped.
                        if (loSegment.SegmentType == SegmentType.DataAcq)
                        {
                            sweepSeg |= loSegment.SweepMode == LOSweepMode.Swept;
                            gatedSweepSeg |= loSegment.GateMethod == GateMethod.Hardware;
                            hwAcceleratedListSweepSeg |= loSegment.HwAccListSweep;

                            // The look-ahead crosses sweep-segment boundaries: the last LO segment
                            // of one sweep segment is paired with the first LO segment of the
                            // next. The final data segment gets no look-ahead.
                            LODataAcqSegment nextLoSegment = null;

                            // Look ahead to the next data segment to see if we need to add a transition segment.
                            if (j == seg.LOSegments.Count - 1)
                            {
                                if (i == segments.Count - 1)
                                {
                                    firstSegment = (LODataAcqSegment)seg.LOSegments[j];
                                    continue;
                                }
                                else
                                {
                                    nextLoSegment = (LODataAcqSegment)segments[i + 1].LOSegments[0];
                                }
                            }
                            else
                            {
                                nextLoSegment = (LODataAcqSegment)seg.LOSegments[j + 1];
                            }

                            // Assume that the next data segment will not be swept.
                            //
                            firstSegment = nextLoSegment;

                            // Inserted segments get PostSweepDelay in 100 ns counts from the sweep
                            // segment's IF settling delay, plus 10000 counts (1 ms) unless the
                            // segment is a hardware list sweep. Example: 50 µs of settling gives
                            // 500 counts, or 10500 when the segment is not a list sweep.
                            LODataAcqSegment[] loTransitionSegments = CalcTransitionSegments(loSegment, nextLoSegment);
                            foreach (LODataAcqSegment loTransitionSegment in loTransitionSegments)
                            {
                                // Be careful if you add to your own LO logic to spec
                                // you 100% know the settling time of the selected IF bandwidth.
                                loTransitionSegment.PostSweepDelay = (uint)(seg.IFSettlingDelay / 100e-9);

                                if (loSegment.HwAccListSweep == false)
                                {
                                    // Add the extra for postsweep delay transition delta the plays
                                    // into this slightly since this is a HW Only mode.
                                    loTransitionSegment.PostSweepDelay += 10000;
                                }

                                // Add it into the current sweep seg (insert it after the one
                                // we're currently working on).
                                seg.LOSegments.Insert(j + 1, loTransitionSegment);
                                // The extra increment steps past the inserted transition, so the
                                // loop resumes at the next original segment.
                                j++;
                            }
                        }
                    }
                }
            }

            // This routine does not work for zero span, even when the upper
            // half of the detection window is being used
            // Add the retrace if none of the sweeps are post-sweep gated, not an
            // accelerated hardware list sweep, and if the last segment was a sweep segment
            if (!hwAcceleratedListSweepSeg && !gatedSweepSeg && sweepSeg && AddFinalRetrace)
            {
                // The retrace is added only when some data segment is swept, none is
                // hardware-gated or a list sweep, and AddFinalRetrace is true; setting
                // AddFinalRetrace false drops it. The retrace segments go after the last LO
                // segment of the last sweep segment, with their load timer raised eightfold.
                LODataAcqSegment[] loTransitionSegments = CalcTransitionSegments(firstSegment, lastSegment);

                // i is a position in the last sweep segment's LO list. It advances after each
                // insert so the retrace segments keep their order.
                int i = segments[segments.Count - 1].LOSegments.Count - 1;
                for (int j = 0; j < loTransitionSegments.Length; j++)
                {
                    LODataAcqSegment loTransitionSegment = loTransitionSegments[j];

                    // Be careful if you add to your own LO logic to spec
                    // you 100% know the settling time of the selected IF bandwidth.
                    loTransitionSegment.LoadTimer *= 8.0;
                    segments[segments.Count - 1].LOSegments.Insert(i + 1, loTransitionSegment);
                    i++;
                }
            }

            // Insert a transition/settling segment in between the presweep that we added before the first data segment.
            LODataAcqSegment[] firstTransitionSegments = CalcFirstTransitionSegments(lastSegment);
            // Each presweep segment is inserted at position 0, ahead of everything else;
            // CalcFirstTransitionSegments returns at most one.
            foreach (LODataAcqSegment firstTransitionSegment in firstTransitionSegments)
            {
                segments[0].LOSegments.Insert(0, firstTransitionSegment);
            }

            // Cumulate all segments
            ArrayList allSegments = new ArrayList();
            // The flattened list keeps sweep order, so the flags below compare each segment with
            // the one played just before it, transitions included.
            for (int i = 0; i < segments.Count; i++)
            {
                SweepSegmentInfo seg = segments[i];
                for (int j = 0; j < seg.LOSegments.Count; j++)
                {
                    LODataAcqSegment loSegment = (LODataAcqSegment)seg.LOSegments[j];
                    allSegments.Add(loSegment);
                }
            }
            // preLoSegment starts null, so the flags are set only from the second segment on; the
            // first keeps whatever its preview gave it.
            LODataAcqSegment preLoSegment = null;

            foreach (LODataAcqSegment loSegment in allSegments)
            {

                // If consecutive LOSegments have a different LOBand, then the first will require
                // a segment level dither reset to be enabled.
                if (preLoSegment != null)
                {
                    // DitherResetEnable is set when the LO band changes from the previous segment.
                    // FastLockEnable is set when the FracN frequency jumps between the previous
                    // stop and this start.
                    loSegment.DitherResetEnable = (preLoSegment.LOBand != loSegment.LOBand);
                    loSegment.FastLockEnable = (preLoSegment.Stop.FracNFreq != loSegment.Start.FracNFreq);
                }
                // For this product family every segment's load timer is forced to 300 µs, which
                // replaces the eightfold retrace and presweep timers set above.
                if (PathModelOptions.Instance.ProductFamily.CompareTo("EXT") == 0)
                {
                    loSegment.LoadTimer = 300.0e-6; // 300 Micro-seconds
                }
                // Apply the LOSegment;
                loSegment.Apply();

                preLoSegment = loSegment;
            }

            // The rest is trace output only, produced when the trace level is above Error. It
            // lists each data segment's RF and LO range and checks its LO frequencies against the
            // band-break entry for its LO band.
            if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > (int)TraceEventType.Error)
            {
                StringBuilder myStr = new StringBuilder();

                PhysicsTrace.Trace(TraceEventType.Resume,
                    "Start,Stop,SweepTime,LOBand");
                myStr = new StringBuilder();
                for (int i = 0; i < allSegments.Count; i++)
                {
                    LODataAcqSegment loASegment = (LODataAcqSegment)allSegments[i];
                    if (loASegment.SegmentType == SegmentType.DataAcq)
                    {
                        myStr.Append(string.Format("RF:{0:e}", loASegment.Start.Freq));
                        myStr.Append(",");
                        myStr.Append(string.Format("{0:e}", loASegment.Stop.Freq));
                        myStr.Append(",");
                        myStr.Append(" DataAcq");
                        PhysicsTrace.Trace(TraceEventType.Resume,
                            myStr.ToString());
                        myStr.Length = 0;
                        myStr.Append(string.Format("LO:{0:e}", loASegment.Start.LOFreq));
                        myStr.Append(",");
                        myStr.Append(string.Format("{0:e}", loASegment.Stop.LOFreq));
                        myStr.Append(",");
                        myStr.Append(string.Format("{0:e}", loASegment.SweepTime));
                        myStr.Append(",");
                        myStr.Append(loASegment.LOBand);
                        PhysicsTrace.Trace(TraceEventType.Resume, myStr.ToString());
                        myStr.Length = 0;

                    }
                }

                for (int i = 0; i < allSegments.Count; i++)
                {
                    LODataAcqSegment loASegment = (LODataAcqSegment)allSegments[i];
                    if (loASegment.SegmentType == SegmentType.DataAcq)
                    {
                        // SpecifyLOFreqs is held true while the band-break entry is read, then
                        // restored to its earlier value.
                        bool prev = SpecifyLOFreqs;
                        this.SpecifyLOFreqs = true;

                        myStr = new StringBuilder();
                        BandBreakInfo bandBreak = this.BandBreaks[loASegment.LOBand];
                        if (loASegment.Start.LOFreq < bandBreak.Start)
                        {
                            myStr.Append(string.Format("Test Band Edges Start: {0}, {1}, {2:e}, \r\n", i,
                                                       loASegment.LOBand,
                                                       bandBreak.Start - loASegment.Start.LOFreq));
                        }
                        if (loASegment.DataAcqStart.LOFreq < bandBreak.Start)
                        {
                            myStr.Append(string.Format("Test Band Edges DataAcq Start: {0}, {1}, {2:e}\r\n", i,
                                                       loASegment.LOBand,
                                                       bandBreak.Start - loASegment.DataAcqStart.LOFreq));
                        }
                        if (loASegment.Stop.LOFreq > bandBreak.Stop)
                        {
                            myStr.Append(string.Format("Test Band Edges Stop: {0}, {1}, {2:e}\r\n", i, loASegment.LOBand,
                                                       loASegment.Stop.LOFreq - bandBreak.Stop));
                        }
                        if (loASegment.DataAcqStop.LOFreq > bandBreak.Stop)
                        {
                            myStr.Append(string.Format("Test Band Edges DataAcq Stop: {0}, {1}, {2:e}\r\n", i,
                                                       loASegment.LOBand,
                                                       loASegment.DataAcqStop.LOFreq - bandBreak.Stop));
                        }
                        PhysicsTrace.Trace(TraceEventType.Resume, myStr.ToString());
                        // 12.5 MHz is the margin allowed for data-acquisition edges past the band
                        // break.
                        if (loASegment.DataAcqStart.LOFreq < bandBreak.Start - 12.5e6)
                        {
                            myStr.Append(string.Format("Test Band Edges Data Acq Start > bucketWidth/2: {0}, {1}, {2:e}, \r\n", i,
                                                       loASegment.LOBand,
                                                       bandBreak.Start - loASegment.Start.LOFreq));
                        }
                        if (loASegment.DataAcqStop.LOFreq > bandBreak.Stop + 12.5e6)
                        {
                            myStr.Append(string.Format("Test Band Edges DataAcq Stop > bucketWidth /2: {0}, {1}, {2:e}\r\n", i,
                                                       loASegment.LOBand,
                                                       loASegment.DataAcqStop.LOFreq - bandBreak.Stop));
                        }
                        SpecifyLOFreqs = prev;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the full single-segment pipeline: preview, post-preview, programming, then
        /// InitNewSweep. BandBreakIndex is left as the new SweepSegmentInfo has it, whereas Tune
        /// and FastTune search BandBreaks for it.
        /// </summary>
        public override void SetupSweep(double startFrequency,
                                        double stopFrequency,
                                        double sweepTime,
                                        int nBuckets)
        {
            SweepSegmentInfo singleSegment = new SweepSegmentInfo();
            singleSegment.StartFreq = startFrequency;
            singleSegment.StopFreq = stopFrequency;
            singleSegment.SweepTime = sweepTime;
            singleSegment.NBuckets = nBuckets;
            List<SweepSegmentInfo> ssList = new List<SweepSegmentInfo>();
            ssList.Add(singleSegment);

            PreviewFullSweep(ssList);

            SweepSegmentInfo[] segments = new SweepSegmentInfo[1];
            segments = ssList.ToArray();

            PostPreviewFullSweep(segments);

            InitializeFullSweep(segments);

            InitNewSweep(segments[0]);
        }

        public virtual void FastTune(double centerFrequency, LOMode loMode)
        {
            SweepSegmentInfo singleSegment = new SweepSegmentInfo();
            singleSegment.StartFreq = centerFrequency;
            singleSegment.StopFreq = centerFrequency;
            singleSegment.SweepTime = 0.0;
            singleSegment.LOMode = loMode;

            int breakIndex;
            // Picks the first band break whose inclusive range contains the center, so overlapping
            // breaks resolve to the lower index. Example: 2.95 GHz with breaks 0–3 GHz and 2.9–5
            // GHz gives 0. When none matches, the loop throws at the last index. With no breaks at
            // all, the loop does not run and index 0 is used.
            for (breakIndex = 0; breakIndex < this.BandBreaks.Count; breakIndex++)
            {
                BandBreakInfo band = this.BandBreaks[breakIndex];

                if (band.Start <= centerFrequency &&
                    band.Stop >= centerFrequency)
                {
                    break;
                }
                else if (breakIndex == (this.BandBreaks.Count - 1))
                {
                    throw new Exception("VCOSynthesizer::Tune()");
                }
            }

            singleSegment.BandBreakIndex = breakIndex;

            List<SweepSegmentInfo> ssList = new List<SweepSegmentInfo>();
            ssList.Add(singleSegment);

            PreviewFullSweep(ssList);

            SweepSegmentInfo[] segments = new SweepSegmentInfo[1];
            segments = ssList.ToArray();

            PostPreviewFullSweep(segments);

            // This path programs only the first LO segment, through InitializeFullSweepFast, and
            // skips InitNewSweep.
            InitializeFullSweepFast(segments);
        }

        public override void Tune(double centerFrequency)
        {
            Tune(centerFrequency, LOMode.Mode1);
        }

        /// <summary>
        /// Tunes on a caller-chosen LO band and reference select. The private PreviewFullSweep
        /// builds a segment for every factor row with that LO band, then post-preview and
        /// programming run as usual. The returned segment is the first one after post-preview,
        /// which is the presweep transition whenever CalcFirstTransitionSegments added one.
        /// </summary>
        public virtual LODataAcqSegment Tune(double centerFrequency, int loBand, int refSelect, LOMode loMode)
        {
            SweepSegmentInfo[] singleSegmentArray = new SweepSegmentInfo[1];
            singleSegmentArray[0] = new SweepSegmentInfo();
            singleSegmentArray[0].StartFreq = centerFrequency;
            singleSegmentArray[0].StopFreq = centerFrequency;
            singleSegmentArray[0].SweepTime = 0.0;
            singleSegmentArray[0].LOMode = loMode;

            // The private overload sets RefSelect and LOBand by hand and does not use
            // BandBreakIndex.
            PreviewFullSweep(singleSegmentArray, loBand, refSelect);

            PostPreviewFullSweep(singleSegmentArray);

            InitializeFullSweep(singleSegmentArray);

            InitNewSweep(singleSegmentArray[0]);

            // Among the Tune methods here, only this one calls ResetStartCounter and EnableSSM
            // directly.
            ResetStartCounter();

            EnableSSM();

            return TuneSegment(singleSegmentArray);
        }

        // Main LO Tune call
        public override void Tune(double centerFrequency, LOMode loMode)
        {

            // The main tune path. It finds the band break for the center frequency as FastTune
            // does, then runs preview, post-preview, InitializeFullSweep and InitNewSweep with
            // zero sweep time.
            SweepSegmentInfo singleSegment = new SweepSegmentInfo();
            singleSegment.StartFreq = centerFrequency;
            singleSegment.StopFreq = centerFrequency;
            singleSegment.SweepTime = 0.0;
            singleSegment.LOMode = loMode;

            int breakIndex;
            for (breakIndex = 0; breakIndex < this.BandBreaks.Count; breakIndex++)
            {
                BandBreakInfo band = this.BandBreaks[breakIndex];

                if (band.Start <= centerFrequency &&
                    band.Stop >= centerFrequency)
                {
                    break;
                }
                else if (breakIndex == (this.BandBreaks.Count - 1))
                {
                    throw new Exception("VCOSynthesizer::Tune()");
                }
            }

            singleSegment.BandBreakIndex = breakIndex;

            List<SweepSegmentInfo> ssList = new List<SweepSegmentInfo>();
            ssList.Add(singleSegment);

            PreviewFullSweep(ssList);

            SweepSegmentInfo[] segments = new SweepSegmentInfo[1];
            segments = ssList.ToArray();

            PostPreviewFullSweep(segments);
            
            InitializeFullSweep(segments);
            
            InitNewSweep(segments[0]);

        }

        /// <summary>
        /// With no band lock, band-break indices map to harmonic bands by fixed ranges: 0–2 → 0,
        /// 3–6 → 1, 7–9 → 2, 10–11 → 3, 12–14 → 4, 15–16 → 5, 17–19 → 6. Example: with LO nulling
        /// only, index 7 maps to 1; without nulling, it maps to 2. Negative indices, and indices
        /// past the last range, give −1.
        /// </summary>
        public override int MapLOBandToHarmonicBand(int bandBreakIndex)
        {

            // This is mostly only used for removing harmonic characterizations to grab
            // calfile information. This should not be confused with the actual HW Band
            // as it is different.
            int harmonicBand = 0;

            if (BandLock == -1)
            {
                // Every range bound shifts by the same total offset; LO nulling plus a PS index of
                // 2 moves the first range to 0–5.
                int offset = (this.LONullingSupported == true) ? 1 : 0;
                int offsetPS = (this.PSFreqsInEffect == true) ? PSFreqsInEffectIndexWithPS : 0;
                if (bandBreakIndex < 0)
                {
                    harmonicBand = -1;
                }
                else if (ExternalMixingEnabled && m_ExtMixBandInfo != null)
                {
                    // External mixing reads the RF band from the mixer table; any failure, such as
                    // a missing index, gives −1.
                    try
                    {
                        harmonicBand = m_ExtMixBandInfo.IntTableInfo[bandBreakIndex].RFBand;
                    }
                    catch
                    {
                        harmonicBand = -1;
                    }
                }
                else if (bandBreakIndex <= (2 + offset + offsetPS))
                {
                    harmonicBand = 0;
                }
                else if (bandBreakIndex <= (6 + offset + offsetPS))
                {

                    harmonicBand = 1;
                }
                else if (bandBreakIndex <= (9 + offset + offsetPS))
                {

                    harmonicBand = 2;
                }
                else if (bandBreakIndex <= (11 + offset + offsetPS))
                {

                    harmonicBand = 3;
                }
                else if (bandBreakIndex <= (14 + offset + offsetPS))
                {

                    harmonicBand = 4;
                }
                else if (bandBreakIndex <= (16 + offset + offsetPS))
                {

                    harmonicBand = 5;
                }
                else if (bandBreakIndex <= (19 + offset + offsetPS))
                {

                    harmonicBand = 6;
                }
                else
                {
                    harmonicBand = -1;
                }
            }
            else if (BandLock >= 0 && BandLock <= 6)
            {
                // A band lock of 0 to 6 returns the locked band whatever the index; any other lock
                // value gives −1.
                harmonicBand = BandLock;
            }
            else
            {
                harmonicBand = -1;
            }

            return harmonicBand;

        }

        public override void SoftwareGateControlBackupStep()
        {
            // ProgramLOController must have captured m_GateBackupStep and m_DataAcqStep under
            // hardware gating before this is called.
            m_FracN.Step = m_GateBackupStep;

            // Seems like something with 100 nanosecond cpu time limit or something
            // Causes a LO_Bind_Begin_ILB_with_MSB failure when the following calls are 
            // made. (Due to a system wide chip select out write happening elsewhere).
            // Hence the sleep penalty to cover the System Chip Select timing.
            Thread.Sleep(1);
            m_FracN.DoStep();
            Thread.Sleep(1);
            m_FracN.Step = m_DataAcqStep;
            // Second one because really short writes with no onboard processing seem to
            // occur too quickly for the hardware interface to handle
            Thread.Sleep(1);
        }

        // Override the following function for instruments
        // that use PLays rather than the Backus interface
        public virtual LODataAcqSegment TuneSegment(SweepSegmentInfo[] segments)
        {
            // In the case of things with programming multipliers
            // the start value will always be the end of the hardware
            // Sweep.
            return (LODataAcqSegment)segments[0].LOSegments[0];
        }

        /// <summary>
        /// Writes m_iPretuneOffset straight to the pretune DAC with zero slope, then checks the
        /// result. iNum is the retry budget. Each retry rewrites the same offset, strobes, waits
        /// and re-reads TuneVoltage until it is within 2.5 V of VtuneTarget; the offset itself is
        /// not changed here. Running out of retries throws, and an iNum of 0 or less skips the
        /// check entirely.
        /// </summary>
        public virtual void DirectSetPretuneDAC(int iNum)
        {
            double diff;

            // Disable the SSM During this function, Ramp in will
            // enable them after it is controlling the Synthesizer.
            DisableSSM();

            // The extra pretune terms are zeroed only when those latches are present.
            if (LO_PRETUNE_D2 != null)
            {
                LO_PRETUNE_D2.Set(0);
            }
            if (LO_PRETUNE_D3 != null)
            {
                LO_PRETUNE_D3.Set(0);
            }

            // Zero slope plus the SCD strobe holds the DAC at the bare offset.
            PretuneSlopeLatch.Set(0);
            PretuneOffsetLatch.Set(m_iPretuneOffset);

            StrobeLatch.Set(STROBE_SCL_SCD_LATCH);

            if (ControlPretuneMltReset.Value != (uint)1)
            {
                ControlPretuneMltReset.Set(1);
            }

            // Hook for a settling wait; this class returns at once.
            DirectSetPretuneDACWait();
            // When the segment-level pretune enable is not 1, the direct enable is pulsed 1 then 0
            // instead.
            if (SegmentCtrlPretuneEnable.Value != (uint)1)
            {
                ControlPretuneEnableDC.Set(1);
                ControlPretuneEnableDC.Set(0);
            }
            if (iNum > 0)
            {
                double actualTuneVoltage;
                double tuneTarget;

                double dVtuneTarget = VtuneTarget;
                // Used only for the trace: the offset scaled as 10 V per 16384 counts, so 8192
                // reads as 5.0 V.
                tuneTarget = 10.0 * m_iPretuneOffset / 16384;
                actualTuneVoltage = TuneVoltage;
                diff = dVtuneTarget - actualTuneVoltage;
                PhysicsTrace.Trace(TraceEventType.Resume,
                    string.Format("SetPDACDirect: PDAC=%d(%4.2fv), Target=%4.2f, Actual=%4.2f, Delta=%4.2f",
                    m_iPretuneOffset,
                    tuneTarget,
                    dVtuneTarget,
                    actualTuneVoltage,
                    diff));
                // Each pass re-latches the same offset and re-reads; with iNum 100 this is up to
                // 100 passes.
                while (Math.Abs(diff) > 2.5 && iNum > 0)
                {

                    PretuneOffsetLatch.Set(m_iPretuneOffset);
                    StrobeLatch.Set(STROBE_SCL_SCD_LATCH);
                    if (SegmentCtrlPretuneEnable.Value != (uint)1)
                    {
                        ControlPretuneEnableDC.Set(1);
                        ControlPretuneEnableDC.Set(0);
                    }

                    DirectSetPretuneDACWait();

                    iNum--;
                    actualTuneVoltage = TuneVoltage;
                    diff = dVtuneTarget - actualTuneVoltage;
                    PhysicsTrace.Trace(TraceEventType.Resume,
                        string.Format("   dVtuneActual %4.1f ",
                        actualTuneVoltage));
                }

                if (iNum == 0)
                {
                    PhysicsTrace.Trace(TraceEventType.Critical,
                        string.Format("PDAC=%d(%4.2fv), Target=%4.2f, Actual=%4.2f, Delta=%4.2f",
                        m_iPretuneOffset,
                        tuneTarget,
                        dVtuneTarget,
                        actualTuneVoltage,
                        diff));
                    throw new Exception("Pretune DAC output voltage appears to be wrong!");
                }
            }
        }

        /// <summary>
        /// Servos the pretune DAC until the loop integrator voltage, less
        /// loopIntegratorVoltageOffset, is within 0.05 V. It then averages numAvg readings with
        /// LoopCtrlPLPF at 2 for a final correction, and nf returns the FracN start NF. With
        /// useSlopeAndOffset, the start value comes from calibration and replaces iStartPretune.
        /// Every step must keep the offset within 0 to 16383 and within iRange of that start, or it
        /// throws; pretuneOnly stops after the first DAC write.
        /// </summary>
        public void ZeroIntegratorVoltage(LODataAcqSegment loSegment, int iRange, ref double nf, bool useSlopeAndOffset, int iStartPretune, double loopIntegratorVoltageOffset, bool pretuneOnly, int numAvg)
        {

            PhysicsTrace.Trace(TraceEventType.Resume,
                "ZeroIntegratorVoltage Start");
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume,
                string.Format("Starting Point: Vint=%4.2f, Vtune=%4.2f",
                LoopIntegratorVoltage,
                TuneVoltage));

            DisableSSM();

            double dA, dX;
            int iAdjust;

            FracNSweepInfo fracNSweep = FracNSweepInfoHelper(loSegment.RefFreq);

            ProgramFracNSweepInfo(fracNSweep, loSegment);

            // FreqBus halves the FracN frequency bus value in this class.
            uint fracNFreqBus = (uint)FreqBus(fracNSweep.Start);
            nf = fracNSweep.Start.NF;

            double slope = 0;
            double offset = 0;
            FindSlopeAndOffset(loSegment.RefSelect, loSegment.LOBand,
                ref slope, ref offset);

            // Start offset = slope × bus / 2048 + offset, truncated: slope 3.0 and bus 100000 give
            // 300000 / 2048 = 146, plus the calibrated offset.
            if (useSlopeAndOffset)
            {
                m_iPretuneOffset = ((int)(slope * fracNFreqBus) / 2048) + (int)offset;
                iStartPretune = m_iPretuneOffset;
            }

            // Writes the start offset and checks the tune voltage before the servo begins.
            DirectSetPretuneDAC(100);

            if (!pretuneOnly)
            {
                dA = LoopIntegratorVoltage - loopIntegratorVoltageOffset;
                PhysicsTrace.Trace(TraceEventType.Resume,
                    string.Format("  DAC=%d, VintErr=%4.2f, Vtune=%4.2f",
                    m_iPretuneOffset,
                    dA,
                    TuneVoltage));
                while (Math.Abs(dA) > .05) // magic number
                {
                    // The step size per volt of error shrinks as the error falls: 30 above 0.75 V,
                    // 20 above 0.15 V, else 10. Example: an error of 0.9 V gives 27 counts, while
                    // 0.08 V gives 0, which is bumped to 1 so each pass moves the offset.
                    if (Math.Abs(dA) > .75) // magic number
                    {
                        dX = 30.0; // magic number
                    }
                    else if (Math.Abs(dA) > .15) // magic number
                    {
                        dX = 20.0; // magic number
                    }
                    else
                    {
                        dX = 10.0; // magic number
                    }

                    iAdjust = (int)(dA * dX);

                    if (iAdjust == 0)
                    {
                        if (dA < 0.0)
                        {
                            iAdjust = -1;
                        }
                        else
                        {
                            iAdjust = 1;
                        }
                    }
                    // A positive integrator error lowers the offset and a negative one raises it.
                    m_iPretuneOffset -= iAdjust;

                    if (m_iPretuneOffset < 0)
                    {
                        throw new Exception("Pretune Offset < 0");
                    }

                    if (m_iPretuneOffset > 16383)
                    {
                        throw new Exception("Pretune Offset > 16383");
                    }

                    // The range check compares with the starting offset, not with the previous
                    // step.
                    if (Math.Abs(m_iPretuneOffset - iStartPretune) > iRange)
                    {
                        throw new Exception("PretuneOffset is larger than the specified range");
                    }
                    DirectSetPretuneDAC(100);

                    dA = LoopIntegratorVoltage - loopIntegratorVoltageOffset;
                    PhysicsTrace.Trace(TraceEventType.Resume,
                        string.Format("  DAC=%d, VintErr=%4.2f, dX=%4.2f",
                        m_iPretuneOffset,
                        dA,
                        dX));
                }

                // Perform averaging
                double dSum = 0;
                double[] dVintArray = new double[numAvg];
                // LoopCtrlPLPF is saved, set to 2 for the averaging and restored afterwards, each
                // change latched with the SCD strobe.
                uint iOriginalPllShortN = 0;
                LoopCtrlPLPF.Get(ref iOriginalPllShortN);
                LoopCtrlPLPF.Set(2);
                StrobeLatch.Set(STROBE_SCL_SCD_LATCH);
                DirectSetPretuneDACWait();
                for (int i = 0; i < numAvg; i++)
                {
                    dVintArray[i] = LoopIntegratorVoltage - loopIntegratorVoltageOffset;
                    dSum += dVintArray[i];
                }
                // numAvg must be at least 1 for this average to be a number.
                dA = dSum /  numAvg;

                // The averaged error is scaled by this fixed factor into a last correction. It
                // only updates m_iPretuneOffset; no DAC write follows here.
                iAdjust = (int)(dA * 86.344251);
                m_iPretuneOffset -= iAdjust;

                LoopCtrlPLPF.Set(iOriginalPllShortN);
                StrobeLatch.Set(STROBE_SCL_SCD_LATCH);
                 
                PhysicsTrace.Trace(TraceEventType.Resume,
                     string.Format("Final DAC=%d, finalAdj=%d, Vtune=%4.2f",   m_iPretuneOffset,   iAdjust, TuneVoltage));
           }
        }

        /// <summary>
        /// Same servo as the other overload, with a looser 0.1 V stop and no averaging or
        /// pretuneOnly choice. iFreqBus returns the halved FracN start bus value used for the
        /// slope-and-offset start point.
        /// </summary>
        public void ZeroIntegratorVoltage(LODataAcqSegment loSegment, int iRange, ref int iFreqBus, bool useSlopeAndOffset, int iStartPretune, double loopIntegratorVoltageOffset)
        {

            PhysicsTrace.Trace(TraceEventType.Resume,
                "ZeroIntegratorVoltage Start");
            PhysicsTrace.Trace(TraceEventType.Resume,
                string.Format("Vint=%4.2f, Vtune=%4.2f",
                LoopIntegratorVoltage,
                TuneVoltage));

            DisableSSM();

            double dA, dX;
            int iAdjust;

            FracNSweepInfo fracNSweep = FracNSweepInfoHelper(loSegment.RefFreq);
            
            ProgramFracNSweepInfo(fracNSweep, loSegment);

            iFreqBus = FreqBus(fracNSweep.Start);

            double slope = 0;
            double offset = 0;
            FindSlopeAndOffset(loSegment.RefSelect,
                              loSegment.LOBand,
                              ref slope,
                              ref offset);
            if (useSlopeAndOffset)
            {
                m_iPretuneOffset = ((int)(slope * iFreqBus) / 2048) + (int)offset;
                iStartPretune = m_iPretuneOffset;
            }
            DirectSetPretuneDAC(100);

            dA = LoopIntegratorVoltage;

            PhysicsTrace.Trace(TraceEventType.Information,
                string.Format("DAC=%d ,Vint=%4.2f, Vtune=%4.2f",
                m_iPretuneOffset,
                dA,
                TuneVoltage));
            dA -= loopIntegratorVoltageOffset;

            // Same stepping rules as the first overload, stopping at 0.1 V.
            while (Math.Abs(dA) > .1) // magic number
            {
                if (Math.Abs(dA) > .75) // magic number
                {
                    dX = 30.0; // magic number
                }
                else if (Math.Abs(dA) > .15) // magic number
                {
                    dX = 20.0; // magic number
                }
                else
                {
                    dX = 10.0; // magic number
                }

                iAdjust = (int)(dA * dX);

                if (iAdjust == 0)
                {
                    if (dA < 0.0)
                    {
                        iAdjust = -1;
                    }
                    else
                    {
                        iAdjust = 1;
                    }
                }
                m_iPretuneOffset -= iAdjust;

                if (m_iPretuneOffset < 0)
                {
                    throw new Exception("Pretune Offset < 0");
                }

                if (m_iPretuneOffset > 16383)
                {
                    throw new Exception("Pretune Offset > 16383");
                }

                if (Math.Abs(m_iPretuneOffset - iStartPretune) > iRange)
                {
                    throw new Exception("PretuneOffset is larger than the specified range");
                }

                DirectSetPretuneDAC(100);


                dA = LoopIntegratorVoltage - loopIntegratorVoltageOffset;
                PhysicsTrace.Trace(TraceEventType.Resume,
                    string.Format("DAC=%d ,Vint=%4.2f,dX=%4.2f",
                    m_iPretuneOffset,
                    dA,
                    dX));
            }

            PhysicsTrace.Trace(TraceEventType.Resume,
                string.Format("Final DAC=%d ,Vint=%4.2f, Vtune=%4.2f",
     m_iPretuneOffset,
     LoopIntegratorVoltage,
     TuneVoltage));
        }

        /// <summary>
        /// EnableSSM writes 0 to ControlSSM and DisableSSM writes 1, so this acts only while the
        /// latch reads nonzero. The interrupt mask is armed first: lock error plus fail to lock
        /// (0x44) normally, or zero while unlock reporting is suppressed. SyncIo then flushes the
        /// writes.
        /// </summary>
        public override void EnableSSM()
        {
            if (ControlSSM.Value != (uint)0)
            {
                PhysicsTrace.Trace(TraceEventType.Resume, "Enable SSM");
                if (!SuppressUnlockReporting)
                {
                    this.InterruptEnableMask = (ushort)(LOInterrupts.LockErrorTrue | LOInterrupts.FailToLockErrorTrue);
                }
                else
                {
                    InterruptEnableMask = 0;
                }
                ControlSSM.Set((ushort)0);
                if (m_BusCtrl != null)
                {
                    m_BusCtrl.SyncIo();
                }
            }
        }

        /// <summary>
        /// Writes 1 only when the latch does not already read 1, then flushes with SyncIo before
        /// returning.
        /// </summary>
        public override void DisableSSM()
        {
            if (ControlSSM.Value != (uint)1)
            {
                PhysicsTrace.Trace(TraceEventType.Information, "Disable SSM");
                ControlSSM.Set((ushort)1);
                m_BusCtrl.SyncIo();
            }
        }

        /// <summary>
        /// Resets the Start counter.  Only applicable if sweeps don't always start from
        /// segment 0.  In this case, we need to return to the defaultStartSegment before starting
        /// a new sweep.
        /// </summary>
        public override void ResetStartCounter()
        {
            // Points the FracN at segment m_DefaultStartCounterValue + 1 and the start counter at
            // m_DefaultStartCounterValue, the same pairing InitializeFullSweep uses, with SSM
            // stopped first.
            if (StartCounterNeedsReset != false)
            {
                DisableSSM();
                m_FracN.SetSegment(m_DefaultStartCounterValue + 1);
                StartCountLatch.Set(m_DefaultStartCounterValue);
                StrobeLatch.Set(STROBE_START_COUNTER);
                m_BusCtrl.SyncIo();
            }
        }

        /// <summary>
        /// Test helper that writes a fixed pretune offset with SSM stopped and
        /// ControlPretuneMltReset set.
        /// </summary>
        public void TestOffset()
        {
            DisableSSM();
            if (ControlPretuneMltReset.Value != (uint)1)
            {
                ControlPretuneMltReset.Set(1);
            }
            PretuneOffsetLatch.Set(1219);
            StrobeLatch.Set(STROBE_SCL_SCD_LATCH);
        }


        //  prepares the Digital Signal Process stage (if applicable), LO engine, Source Modules (for Coupled Mode) and
        // RF Hardware before a sweep.

        //  the following setup is done from the first used segment to the last used segment:

        //"Preconditions:
        //  all parameters of sweepSegments passed to previewFullSweep must be identicial
        //  to the parameters in sweepSegments passed to this function
        //  This function Must be paired 1:1 with a call to previewFullSweep  See docstring
        //  there for more imformation.
        //  postprocessor of params of sweepSegments must have been applied"
        //// This function is mostly the same in the backus based platform, derived classes will redefine below in
        //the cases where the Set() method is not used
        public override void InitializeFullSweep(IList<SweepSegmentInfo> segments)
        {

            // Tries up to three times, or once while unlock reporting is suppressed. Any exception
            // counts as a failed attempt, and the whole programming sequence is redone. Running
            // out of attempts throws "LO Unlock" only when reporting is on, so a suppressed
            // failure returns silently.
            bool ok = false;
            int fails = 0;
            int maxFails;
            if (SuppressUnlockReporting)
            {
                maxFails = 1;
            }
            else
            {
                maxFails = 3;
            }
            Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Resume, "VCOSynthesizer::InitializeFullSweep");
            while (!ok && fails < maxFails)
            {
                try
                {
                    // Each attempt starts with buffering off, unlock cleared and all interrupts
                    // masked and cleared. With the mask at zero, StatusInterrupt ignores SRQn
                    // during programming.
                    m_BusCtrl.DisableBufferQueue();
                    this.ReportClearUnlock();

                    // clears internal RF and QS errors
                    ControlPretuneMltReset.Set(0);

                    InterruptEnableMask = 0;

                    // Clear Any Pending Interrupts
                    this.InterruptClear = 0;

                    // Every LO segment is applied again here, then flattened in sweep order for
                    // ProgramLOController.
                    ArrayList allSegments = new ArrayList();
                    for (int i = 0; i < segments.Count; i++)  // it is done in this format just to make it compatible for debugging program.
                    {
                        SweepSegmentInfo seg = segments[i];
                        for (int j = 0; j < seg.LOSegments.Count; j++)
                        {
                            LODataAcqSegment loSegment = (LODataAcqSegment)((seg.LOSegments[j]));
                            loSegment.Apply();
                            allSegments.Add(loSegment);
                        }
                    }
                    LODataAcqSegment[] loSegments = (LODataAcqSegment[])(allSegments.ToArray(typeof(LODataAcqSegment)));


                    // SSM is stopped and fast lock held on while ProgramLOController writes the
                    // segment RAM.
                    DisableSSM();
                    ControlFastLock = 1;

                    // 
                    //  Programs the LO segment level values, and RF and DSP operations
                    ProgramLOController(loSegments);

                    // Remember LO Segments
                    m_LOSegments = new LOSegmentTable(loSegments, segments);
                    // m_LOSegments keeps the programmed segments; StatusInterrupt and
                    // ProgramSegmentPage read its current page.
                    m_LOSegments.SetLoadedPage();

                    // Point the LOFracN with the segment 0, and start counter = 0
                    m_FracN.SetSegment(m_DefaultStartCounterValue + 1);
                    // The FracN segment is the default plus one and the start counter the default
                    // itself; with the constructor's default of 0, that is FracN segment 1 and
                    // counter 0. Fast lock is released afterwards, then the 500 µs pause follows.
                    StartCountLatch.Set(m_DefaultStartCounterValue);
                    StrobeLatch.Set(STROBE_START_COUNTER);
                    // Let the Fast Lock Work by itself
                    ControlFastLock = 0;
                    //
                    // WE NEED THIS OR THE S44 DITHERS!
                    //
                    SystemTimer.Tarry(0.0005);

                    // We've done everything without an exception, so we are done
                    ok = true;
                }
                catch (Exception)
                {
                    // A failure only increments the count; the exception is neither rethrown nor
                    // logged.
                    fails++;
                }
                finally
                {
                    // Runs after every attempt, whether or not it succeeded, so buffering stays
                    // off and queued writes are flushed.
                    m_BusCtrl.DisableBufferQueue();
                    m_BusCtrl.SyncIo();
                }
            }
            if (!ok && !SuppressUnlockReporting)
                throw new Exception("LO Unlock");
        }

        /// <summary>
        /// Loads the current LO segment page into the segment RAM as InitializeFullSweep does:
        /// fast lock is held on while the segments are programmed and the start counter is set
        /// to the first segment.
        /// </summary>
        protected override void ProgramSegmentPage()
        {
            // Reprograms the current page with its segments as already applied. Unlike
            // InitializeFullSweep, it does not apply segments again, touch interrupts or retry.
            LODataAcqSegment[] loSegments = new List<LODataAcqSegment>(m_LOSegments.CurrentPage).ToArray();

            ControlFastLock = 1;

            ProgramLOController(loSegments);
            m_LOSegments.SetLoadedPage();

            m_FracN.SetSegment(m_DefaultStartCounterValue + 1);
            StartCountLatch.Set(m_DefaultStartCounterValue);
            StrobeLatch.Set(STROBE_START_COUNTER);
            ControlFastLock = 0;
        }

        // perform Fast Tune.
        public virtual void InitializeFullSweepFast(SweepSegmentInfo[] segments)
        {
            // Applies and flattens all segments but programs only the first: its FracN sweep,
            // pretune slope and offset and loop band, then the SCD and RAM-write strobes. The
            // start counter, SSM, fast lock and interrupt mask are left as they are.
            ArrayList allSegments = new ArrayList();
            for (int i = 0; i < segments.Length; i++)
            {
                SweepSegmentInfo seg = segments[i];
                for (int j = 0; j < seg.LOSegments.Count; j++)
                {
                    LODataAcqSegment loSegment = (LODataAcqSegment)((seg.LOSegments[j]));
                    loSegment.Apply();
                    allSegments.Add(loSegment);
                }
            }


            LODataAcqSegment[] loSegments = (LODataAcqSegment[])(allSegments.ToArray(typeof(LODataAcqSegment)));
            LODataAcqSegment loDataAcqSegment = loSegments[0];

            FracNSweepInfo fracNSweep = FracNSweepInfoHelper(loDataAcqSegment.RefFreq);
            ProgramFracNSweepInfo(fracNSweep, loDataAcqSegment);

            // The FracN sweep is set up before the pretune writes for this single segment.
            m_FracN.SetupSweep(fracNSweep);


            double slope = 0;
            double offset = 0;
            FindSlopeAndOffset(
                loDataAcqSegment.RefSelect,
                loDataAcqSegment.LOBand,
                ref slope,
                ref offset);

            // The calibrated slope and offset are used as they are, without ProgramLOController's
            // midpoint path. A negative offset is wrapped into 16 bits, so −100 becomes 65436.
            int iPretuneOffset = (int)(offset);
            int iPretuneSlope = (int)(slope);


            if (iPretuneOffset < 0)
            {
                iPretuneOffset = 65536 + iPretuneOffset;
            }

            PretuneSlopeLatch.Set(iPretuneSlope);
            PretuneOffsetLatch.Set(iPretuneOffset);

            LoopCtrlBand.Set(LoopControlBand(loDataAcqSegment));
            loDataAcqSegment.LoopControlBandWidth = LoopControlBandWidth(loDataAcqSegment);

            StrobeLatch.Set(STROBE_SCL_SCD_LATCH);
            StrobeLatch.Set(STROBE_SCL_RAM_WRITE);

        }

        /// <summary>
        /// Reads back the segment at index: loads the start counter, strobes it, then strobes a RAM
        /// read.
        /// </summary>
        public void RetrieveSegment(int index)
        {
            StartCountLatch.Set(index);
            StrobeLatch.Set(STROBE_START_COUNTER);
            StrobeLatch.Set(STROBE_SCL_RAM_READ);
        }

        /// <summary>
        /// Writes each LO segment's registers and strobes them into segment RAM in order. It then
        /// rewinds the counter, sets up the FracN on the first segment, waits for lock and hands
        /// over the whole FracN array. SSM is stopped at the start and left stopped. Every segment
        /// must be a VCOSynthLODataAcqSegment with LO mode 0 to 3 and a known sweep mode, or this
        /// throws.
        /// </summary>
        public virtual void ProgramLOController(LODataAcqSegment[] loSegments)
        {
            // The dither run comes from the first data-acquisition segment: a loop bandwidth of 1
            // selects the degraded sigma-delta order, anything else the normal one.
            int iDitherRunTotal = 0;

            DisableSSM();

            StartCountLatch.Set(0);
            StrobeLatch.Set(STROBE_START_COUNTER);

            // Gate mode follows the synthesizer-level GateMethod; each hardware list segment below
            // writes 0 again.
            if ((int)this.GateMethod == (int)Agilent.Physics.GateMethod.Hardware)
            {
                GateMode.Set(1);
            }
            else
            {
                GateMode.Set(0);
            }

            // The array starts with empty slots, and each slot is filled as its segment is
            // processed.
            FracNSweepInfo[] fracNSweepArray = FracNSweepInfoArr(loSegments.Length);
            LODataAcqSegment previousLoSegment = null;
            for (int i = 0; i < loSegments.Length; i++)
            {
                LODataAcqSegment loSegment = loSegments[i];
                bool lastSegment = i == (loSegments.Length - 1);

                // GateMode 0 is rewritten for every list-sweep segment.
                if (loSegment.HwAccListSweep == true)
                {
                    //  Modes of operation
                    //        For Software        Which Segment  Method->         0                     1
                    //        Segments that are   Stepped           SSMControl=2, GateMode=0   SSMControl=0, GateMode=1
                    //                            Swept             SSMControl=0, GateMode=0   SSMControl=0, GateMode=1
                    GateMode.Set(0);
                }

                fracNSweepArray[i] = FracNSweepInfoHelper(loSegment.RefFreq);
                ProgramFracNSweepInfo(fracNSweepArray[i], loSegment);


                // The FracN sweep setup is rewritten for any segment whose VCO start is above the
                // previous one; the first segment's setup is written after the loop.
                if (i > 0 && previousLoSegment.Start.VCOFreq < loSegment.Start.VCOFreq)
                {
                    m_FracN.SetupSweep(fracNSweepArray[i]);
                }


                SegmentControl segControlReg = new SegmentControl();

                double slope = 0;
                double offset = 0;
                FindSlopeAndOffset(
                    loSegment.RefSelect,
                    loSegment.LOBand,
                    ref slope,
                    ref offset);

                int iPretuneOffset;
                int iPretuneSlope;

                // Short, slow moves get a flat pretune at the midpoint: under 12.5 MHz, nonzero,
                // and slower than 6.25e9 Hz/s. Example: 10 MHz over 10 ms is 1e9 Hz/s, so offset =
                // slope × midBus / 2048 + offset with a slope of 0. The same 10 MHz in 1 ms is
                // 1e10 Hz/s and keeps the calibrated slope. A zero move, as in a tune, also keeps
                // the calibrated pair.
                double dDistanceToTarget = Math.Abs(loSegment.Stop.VCOFreq - loSegment.Start.VCOFreq);
                if (dDistanceToTarget < 12.5e6 && dDistanceToTarget > 0 && dDistanceToTarget / loSegment.SweepTime < 6.25e9 /*LO Hz/sec*/)
                {
                    int iLOFreqBusStart = FreqBus(fracNSweepArray[i].Start);
                    int iLOFreqBusStop = FreqBus(fracNSweepArray[i].Stop);
                    int iLOFreqBusMid = iLOFreqBusStart + (iLOFreqBusStop - iLOFreqBusStart) / 2;
                    iPretuneOffset = ((int)(slope * iLOFreqBusMid) / 2048) + (int)offset;
                    iPretuneSlope = 0;
                }
                else
                {
                    iPretuneOffset = (int)offset;
                    iPretuneSlope = (int)slope;
                }


                // The offset latch takes 16-bit unsigned values, so negatives wrap: −1 → 65535.
                if (iPretuneOffset < 0)
                {
                    iPretuneOffset = 65536 + iPretuneOffset;
                }

                // The lock time is 10, or m_nTimeConstantsForEXT for one product family when fast
                // lock is enabled. Mode0 and Mode2 give lockTime/10000 s, and Mode1 and Mode3 give
                // lockTime/63000 s. The latch holds 100 ns counts, so a lock time of 10 gives
                // 10000 counts (1 ms) or 1587 counts (about 159 µs). Other modes throw.
                int lockTime = 10;
                if (PathModelOptions.Instance.ProductFamily.CompareTo("EXT") == 0 &&
                    loSegment.FastLockEnable == true)
                {
                    lockTime = m_nTimeConstantsForEXT;
                }
                double cycleSlipTimerValue;

                if (loSegment.LOMode == LOMode.Mode0 || loSegment.LOMode == LOMode.Mode2)
                {
                    cycleSlipTimerValue = lockTime / 10000.0;
                }
                else if (loSegment.LOMode == LOMode.Mode1 || loSegment.LOMode == LOMode.Mode3)
                {
                    cycleSlipTimerValue = lockTime / 63000.0;
                }
                else
                {
                    throw new Exception("Invalid LO Mode");
                }
                //the capabilities
                CycleSlipTimerCountLatch.Set((int)(cycleSlipTimerValue / 100e-9));
                PretuneSlopeLatch.Set(iPretuneSlope);
                PretuneOffsetLatch.Set(iPretuneOffset);

                // Loop Control Band Settings
                LoopCtrlBand.Set(LoopControlBand(loSegment));

                // LoopControlBandWidth is recomputed for each segment, and
                // IncrementLoopControlBand may raise it further during delay compensation.
                loSegment.LoopControlBandWidth = LoopControlBandWidth(loSegment);

                if (loSegment.SegmentType == SegmentType.DataAcq && iDitherRunTotal == 0)
                {
                    if (loSegment.LoopControlBandWidth == 1)
                    {
                        iDitherRunTotal = m_VCOSigmaDeltaOrderDegrade;
                    }
                    else
                    {
                        iDitherRunTotal = m_VCOSigmaDeltaOrder;
                    }
                }

                // Compute and Set the Delay Compensation if appropriate 
                if (loSegment.ApplyDelayCompensation && loSegment.SweepMode == LOSweepMode.Swept && iPretuneSlope != 0)
                {
                    // Retries until ComputeDelayCompensation returns something other than −1,
                    // raising the loop control band each time. The base computation returns 0, so
                    // the loop exits at once.
                    int iDelayCompensation;
                    do
                    {
                        iDelayCompensation = ComputeDelayCompensation(slope, loSegment);
                        if (iDelayCompensation == -1)
                        {
                            loSegment.LoopControlBandWidth = IncrementLoopControlBand(loSegment);
                        }
                    } while (iDelayCompensation == -1);

                    DelayCompensationLatch.Set(iDelayCompensation);
                    // Enable the use of the delay compensation if we've programmed it
                    segControlReg.GatedSwpstatusEnable = 1;
                }
                else
                {
                    // These Cards are OpenLoop they don't have to idle at XOver for 20 microseconds
                    // They also load too quickly for us to overlap the normal transition pulse 
                    // and tell GatedSwpStatus
                    DelayCompensationLatch.Set(0x800);  // Not Needed, Defaulted to 0x800
                    // Without compensation, the latch gets 0x800 and gated sweep status stays off.
                    segControlReg.GatedSwpstatusEnable = 0;
                }

                // Loop Control PLL Short N
                LoopCtrlPLPF.Set(loSegment.LoopControlBandWidth);
                // The loop bandwidth goes to LoopCtrlPLPF, the same latch ZeroIntegratorVoltage
                // sets to 2 while averaging.
                LoopCtrlPllShortN.Set(1);  // Not Needed, Defaulted to 1
                LoopCtrlWideBw.Set(0);     //  Legacy

                // Reset default for skipping int sweeps after retrace
                if (LoopCtrlSkipIntSwp != null && LoopCtrlSkipIntSwp.Bound)
                {
                    // Both skip latches are optional and are written only when present and bound.
                    LoopCtrlSkipIntSwp.Set((loSegment.SkipIntSwpCount == 0) ? 0 : 1);
                }
                if (SkipIntSwpCount != null && SkipIntSwpCount.Bound)
                {
                    SkipIntSwpCount.Set(loSegment.SkipIntSwpCount);
                }

                // Loop gain comes from the LoopGain hook, which returns 0 in this class.
                LoopGainControlLatch.Set(LoopGain(loSegment));

                // Set the Post Sweep Delay
                PostSweepDelayCounterLatch.Set(loSegment.PostSweepDelay);


                // Loop control needs stucturally different programming order
                // depending on whether or not loop gain has been changed.

                // For tune and zero span
                StepRateCountLatch.Set(loSegment.StepRateCount - 1u);

                // Program number of steps into the step counters.
                StepStrobeCountLatch.Set(loSegment.StepStrobeCount);


                // Step counts are written for tune, zero-span and stepped segments, and for every
                // segment under hardware gating. The count is the segment's own StepCount unless
                // hardware gating applies. There, TG or preselector stepping gives 0, a
                // nonnegative backup time or a PeriodComplete gate gives 0xFFFFFFFF (0xFFFF low,
                // 0xFFFF high), and any other case 0; hardware list transitions keep their own
                // count.
                if ((int)(loSegment.SweepMode & (LOSweepMode.Tune)) != 0 ||
                    (int)(loSegment.SweepMode & (LOSweepMode.ZeroSpan)) != 0 ||
                    loSegment.SweepMode == LOSweepMode.Stepped ||
                     GateMethod == GateMethod.Hardware)
                {
                    ulong stepCount = 0;
                    if (GateMethod != GateMethod.Hardware ||
                        (GateMethod == GateMethod.Hardware && loSegment.SegmentType == SegmentType.Transition && loSegment.HwAccListSweep))
                    {
                        stepCount = loSegment.StepCount;
                    }
                    else if (loSegment.TGState || loSegment.RFPreselStepMode)
                    {
                        stepCount = 0;
                    }
                    else if (GateMethod == GateMethod.Hardware)
                    {
                        if (loSegment.GatedBackupTime >= 0.0 || loSegment.GateType == GateType.PeriodComplete)
                        {
                            stepCount = 0xFFFFFFFF;
                        }
                    }
                    StepCountLatch.Set(stepCount & 0xFFFF);
                    StepCountMSBLatch.Set(stepCount >> 16);
                }

                // Determines the SSM Mode.

                if ((int)(loSegment.SweepMode & (LOSweepMode.Tune)) != 0)
                {
                    // Tune and zero span use Step mode, and tune holds pretune unless the segment
                    // is a hardware list sweep. Stepped segments use StepWithoutSettle.
                    segControlReg.Mode = (ushort)(VCOSynthMode.Step); /* new style gates*/
                    if (loSegment.HwAccListSweep == false)
                    {
                        segControlReg.HoldPretune = 1;
                    }
                }
                else if ((int)(loSegment.SweepMode & (LOSweepMode.ZeroSpan)) != 0)
                {
                    segControlReg.Mode = (ushort)(VCOSynthMode.Step);
                }
                else if (loSegment.SweepMode == LOSweepMode.Stepped)
                {
                    segControlReg.Mode = (ushort)(VCOSynthMode.StepWithoutSettle);
                }
                else if (loSegment.SweepMode == LOSweepMode.Swept)
                {
                    // A swept segment under hardware gating with a GatedPeriod gate, and not a
                    // list sweep, steps without settling and holds pretune when TG or preselector
                    // stepping is on or the gate is shorter than the switch point. Any other swept
                    // segment sweeps.
                    if (GateMethod == GateMethod.Hardware && loSegment.GateType == GateType.GatedPeriod
                        && loSegment.HwAccListSweep == false
                        && (loSegment.TGState == true ||
                            (loSegment.GateLengthUISecs < loSegment.ShortGateLengthSwitchPoint ||
                            loSegment.RFPreselStepMode == true)))
                    {
                        segControlReg.HoldPretune = 1;
                        segControlReg.Mode = (ushort)VCOSynthMode.StepWithoutSettle;
                    }
                    else
                    {
                        segControlReg.Mode = (ushort)VCOSynthMode.Sweep;
                    }
                }
                else
                {
                    throw new Exception("Invalid sweep mode");
                }

                // The last segment gets the flyback flag OR'd into its mode.
                if (lastSegment == true)
                {
                    segControlReg.Mode |= (ushort)VCOSynthMode.FlybackMode;
                }

                // Sync is 3 for any nonzero segment sync and 0 otherwise.
                if ((int)(loSegment.Sync) == 0)
                {
                    segControlReg.Sync = 0;
                }
                else
                {
                    segControlReg.Sync = 3;
                }

                // When you want the Gate Turn on signal to Go HIGH when the Ramp
                // hits PostStart.
                if (GateMethod == GateMethod.Hardware && loSegment.HwAccListSweep == false)
                {
                    // HoldPretune mode which disables Verier functions (ExpTune for instance)
                    // can ramp to pretune locations non-monotonically, which makes it unsuitale 
                    // to use as a determining factor for when the instrument crosses 
                    // from PreStart to Start
                    segControlReg.HoldPretune = 1;

                    // When you want to turn the Gate Off HIGH, then set the N-Divider back to PreStart
                    // Setting the N-Divider back should have the side effect that if you are in "Exp Tune"
                    // will fall back to Start (as Start == PreStart in this case).
                    m_DataAcqStep = (NFDeltaInfo)fracNSweepArray[i].Step;
                    // Under hardware gating on a non-list segment, HoldPretune is forced on
                    // whatever the mode. Both steps come from this segment's FracN info, so the
                    // last such segment in the list supplies them.
                    m_GateBackupStep = (NFDeltaInfo)fracNSweepArray[i].GateBackupStep;
                }

                // LO ready, error mode, reference select, extend-LO-ready and fast lock come
                // straight from the segment. Pretune enable is set to 1 and sample-and-hold to 0
                // for every segment in this method.
                segControlReg.LOReadyEnable = (ushort)((loSegment.LOReadyEnable) ? 1 : 0);

                segControlReg.SetSampleAndHold = 0;
                segControlReg.ErrorMode = (ushort)((int)(loSegment.LOSegmentErrorMode));
                segControlReg.RefSelect = (ushort)(loSegment.RefSelect);
                segControlReg.PretuneEnable = 1;
                segControlReg.ExtendLOReady = (ushort)((loSegment.ExtendLOReady) ? 1 : 0);
                segControlReg.FastLockEnable = (ushort)((loSegment.FastLockEnable) ? 1 : 0);

                SegmentControlLatch.Set(segControlReg.LatchValue);

                // The load timer is counted in 50 MHz ticks and rounded up, so 300 µs → 15000. The
                // 16-bit count covers load timers up to about 1.31 ms.
                LoadTimerCountLatch.Set((ushort)Math.Ceiling(loSegment.LoadTimer* LoadTimerClockRate));


                // In sweep accuracy mode, a tune or zero-span segment that is not a list sweep
                // gets a sweep delay of at least its cycle-slip count, e.g. 10000 counts in Mode0.
                // This also raises the segment's own SweepDelay.
                if (this.SweepAccuracyMode == true && loSegment.HwAccListSweep == false)
                {
                    if ((int)(loSegment.SweepMode & (LOSweepMode.ZeroSpan)) != 0 ||
                        (int)(loSegment.SweepMode & (LOSweepMode.Tune)) != 0)
                    {
                        uint minSweepDelay = (uint)(cycleSlipTimerValue / 100e-9);
                        if (minSweepDelay > loSegment.SweepDelay)
                            loSegment.SweepDelay = minSweepDelay;
                    }
                }
                // Written after the accuracy adjustment, so the latch gets the raised value.
                SweepDelayCounterLatch.Set(loSegment.SweepDelay);
                // The cast expects a VCOSynthLODataAcqSegment; the base SetPrescaler does nothing.
                SetPrescaler((VCOSynthLODataAcqSegment)loSegment);

                // Latches the registers and writes them to segment RAM as one segment. This pair
                // must follow all the per-segment latch writes above.
                StrobeLatch.Set(STROBE_SCL_SCD_LATCH);
                StrobeLatch.Set(STROBE_SCL_RAM_WRITE);

                // Kept for the VCO-start comparison on the next segment.
                previousLoSegment = loSegment;
            }
            // After the loop, the dither run is set, the counter returns to 0 and segment 0 is
            // read back before the FracN is set up on the first segment.
            m_FracN.DitherRun = iDitherRunTotal;
            StartCountLatch.Set(0);
            StrobeLatch.Set(STROBE_START_COUNTER);
            StrobeLatch.Set(STROBE_SCL_RAM_READ);

            m_FracN.SetupSweep(fracNSweepArray[0]);

            // Lock is awaited only while reporting is on. A timeout throws "LO Unlock", which
            // InitializeFullSweep catches as a failed attempt.
            if (!SuppressUnlockReporting && !WaitForLock())
                throw new Exception("LO Unlock");

            // The FracN receives every segment's sweep info, in segment order, after lock.
            m_FracN.InitializeFullSweep(fracNSweepArray);
        }

        // Phase shift for driving FracN should be calculated once per ini-file
        // to get the bounds to this value, print out the phase shift transfer
        // function and find out where the two transitions are, take the phase
        // shift half way, or possible weighted towards a regions where the most
        // jitter is expected, like where transitions are happening.
        public virtual void CalculateFNPhaseShift()
        {
            // Scans the FracN reference phase shift from 0 up to 511, one step at a time, reading
            // bit 14 of DebugRead. A rise counts once the bit turns 1 and holds 1 for 10 more
            // steps; a fall is accepted only after a confirmed rise and must hold 0 for 10 steps.
            // The chosen shift is halfway between them, modulo 256. Example: rise 40 and fall 170
            // give 105; rise 200 and fall 330 give 265 % 256 = 9. It throws only when neither edge
            // was found.
            int count = 0;
            int fallCount = 0;
            int bit = 0;
            int debugReadValue = 1;
            int iPhaseRise = 0;
            int iPhaseFall = 0;
            int iPreviousDebugReadValue = 0;
            int iPhase = 0;

            // Tunes to a fixed point on LO band 3 with reference 0 in Mode1, in LO-frequency mode;
            // SpecifyLOFreqs is left true afterwards.
            SpecifyLOFreqs = true;
            Tune(9.0e9, 3, 0, LOMode.Mode1);

            m_BusCtrl.SyncIo();
            Thread.Sleep(50);
            // Automatic phase shifting is turned off so the values written below are the ones
            // used.
            AutoFNRefPhaseShift.Set(0);

            m_FracN.DitherRun = m_VCOSigmaDeltaOrder;
            
            iPhase = -debugReadValue; // (-1)

            // 0x14
            Debug.Set(0x14);

            // Starts at −1 so the first increment tests phase 0.
            iPhase = -debugReadValue; // (-1)

            Boolean phaseRiseFound = false;
            Boolean phaseFallFound = false;
            do
            {
                // Only iPhase % 256 is written, so the 0–511 scan passes every setting twice and
                // can find a rise and a fall across the wrap.
                iPhase += debugReadValue;
                // 256 allows for simple % math
                FNRefPhaseShift.Set(iPhase % 256);
                m_BusCtrl.SyncIo();
                SystemTimer.Tarry(0.001);

                bit = 0;
                if ((DebugRead.Value & 0x4000) != 0)
                {
                    // Bit 14 Up
                    bit = 1;
                }
                else
                {
                    bit = 0;
                }

                // Phase 0 only seeds the previous bit; no edge is judged there.
                if (iPhase == 0)
                {
                    // Avoid 255 effect to Ref Phase
                    iPreviousDebugReadValue = bit;
                }
                else
                {
                    // While a rise is being confirmed, a 0 discards it and a 1 counts down.
                    if (count > 0)
                    {
                        if (bit == 1)
                        {
                            // Stablize it for 10 attempts
                            count--;
                        }
                        else
                        {
                            count = 0;
                            iPhaseRise = 0;
                        }
                    }

                    // Detect Fall
                    if (fallCount > 0)
                    {
                        if (bit == 0)
                        {
                            fallCount--;
                        }
                        else
                        {
                            fallCount = 0;
                            iPhaseFall = 0;
                        }
                    }

                    // Rising/Falling Edge
                    if (bit != iPreviousDebugReadValue)
                    {
                        // A new rise is taken only when none is pending or confirmed, and a fall
                        // only after the rise is confirmed.
                        if (bit == 1 && phaseRiseFound == false)
                        {
                            if (iPhaseRise == 0)
                            {
                                iPhaseRise = iPhase;
                                count = 10;
                            }
                        }
                        else if (bit == 0 && phaseFallFound == false && iPhaseFall == 0)
                        {
                            if (iPhaseRise > 0 && count == 0)
                            {
                                iPhaseFall = iPhase;
                                fallCount = 10;
                            }
                        }
                    }

                    
                    // The scan ends at the first confirmed fall.
                    phaseRiseFound = ((iPhaseRise > 0 && count == 0) ? true : false);
                
                    phaseFallFound = ((iPhaseFall  > 0 && fallCount == 0) ? true : false);

                    iPreviousDebugReadValue = bit;

                    // Print out to help debug
                    PhysicsTrace.Trace(TraceEventType.Information,
                        string.Format("Phase=%d, PhaseDiff=%d, PhaseRise=%d, PhaseFall=%d,",
                        iPhase,
                        bit,
                        iPhaseRise,
                        iPhaseFall));
                }
            } while (iPhase < 511 && !phaseFallFound);

            if (iPhaseRise == 0 && iPhaseFall == 0)
            {
                throw new Exception("Invalid Phase Shift alignment");
            }
            else
            {
                int iOptPhaseShift = iPhaseRise + (iPhaseFall - iPhaseRise) / 2;

                // Modulo 256 brings the midpoint back into the range the scan wrote.
                iOptPhaseShift %= 256;

                FNRefPhaseShift.Set(iOptPhaseShift);

                PhysicsTrace.Trace(TraceEventType.Error, string.Format("nPhaseStep=%d, PhaseRise=%d, PhaseFall=%d, PhaseOpt=%d\n\n",
                         debugReadValue, iPhaseRise, iPhaseFall, iOptPhaseShift));
            }
            // Leaves the normal sigma-delta order as the dither run after the scan.
            m_FracN.DitherRun = m_VCOSigmaDeltaOrder;
        }

        /// <summary>
        /// Polls StatusCycleSlip every 50 µs up to 10000 times, roughly 0.5 s plus read time, and
        /// returns true as soon as it reads 0. On timeout it reports an unlock and returns false.
        /// </summary>
        public virtual bool WaitForLock()
        {
            int i = 0;
            while (StatusCycleSlip.Value > (uint)0)
            {
                if (i++ < 10000)
                {
                    SystemTimer.Tarry(0.05 / 1000.0);
                }
                else
                {
                    ReportUnlock();
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Chooses m_bandBreakDict and m_InternalBandFactors in priority order: LO-frequency tables
        /// when SpecifyLOFreqs is set, then the external mixer table, then the PS tables, then the
        /// normal tables by current IF. In MixAlternate, the alternate tables are chosen for the
        /// narrow, 40 MHz and wide IFs; ultra-wide has no alternate. m_BandTableStale is cleared at
        /// the end in every case.
        /// </summary>
        protected override void BindDataTables()
        {
            HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState mixerState =
                HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.Normal;
            
            if (SoftwarePreselection != null)
            {
                mixerState = SoftwarePreselection.ImageShift;
            }

            // LO-frequency mode overrides every other selection.
            if (this.SpecifyLOFreqs == true)
            {
                m_bandBreakDict = sm_LOBandBreaksDict;
                m_InternalBandFactors = sm_SynthFactorsLOFreqDict;
            }
            else if (ExternalMixingEnabled)
            {
                // A null mixer table leaves the previously bound tables in place.
                ExtMixBandInfo extMixBandInfo = RetrieveMixerBandTable(ExternalMixerSetup, CurrentIFreq, ReverseMixingMode);
                if (extMixBandInfo != null)
                {
                    m_ExtMixBandInfo = extMixBandInfo;
                    m_bandBreakDict = m_ExtMixBandInfo.FreqBandInfo;
                    m_InternalBandFactors = m_ExtMixBandInfo.IntTableInfo;
                }
            }
            else if (PSFreqsInEffect)
            {
                if (Synthesizer.NarrowBandIFreq == m_CurrentIFreq)
                {
                    m_bandBreakDict = sm_NarrowBandBreaksWithPSDict;
                }
                else if (Synthesizer.FortyMHzIFBWIFFreq == m_CurrentIFreq)
                {
                    m_bandBreakDict = sm_40MHzIFBWBandBreaksWithPSDict;
                }
                else
                {
                    // Under PS, an unknown IF keeps the previous band-break table and only traces;
                    // the PS factors are still selected.
                    PhysicsTrace.Trace(TraceEventType.Error,
                        string.Format("VCOSynthesizer::BindDataTables(), Illegal value: " +
                                      "m_CurrentIFreq = {0}" +
                                      "\nThe error should clear up as we continue setting up the acquisition\n",
                        m_CurrentIFreq));
                }
                m_InternalBandFactors = sm_SynthFactorsWithPSDict;
            }
            else
            {
                if (Synthesizer.NarrowBandIFreq == m_CurrentIFreq)
                {
                    // In the IF Bypass mode, the normal IF band gets changed to IF_ALT, but we program
                    // LO to look like we did normal IF (for the sake of RF Freq calculations).  However,
                    // if the IF BW has not been changed to IF_ALT, we need to make sure the correct correction
                    // tables are loaded.
                    if (mixerState == HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate)
                    {
                        m_bandBreakDict = sm_AlternateNarrowBandBreaksDict;
                    }
                    else
                    {
                        m_bandBreakDict = sm_NarrowBandBreaksDict;
                    }
                }
                else if (Synthesizer.FortyMHzIFBWIFFreq == m_CurrentIFreq)
                {
                    if (mixerState == HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate)
                    {
                        m_bandBreakDict = sm_Alternate40MHzIFBWBandBreaksDict;
                    }
                    else
                    {
                        m_bandBreakDict = sm_40MHzIFBWBandBreaksDict;
                    }
                }
                else if (Synthesizer.WideBandIFreq == m_CurrentIFreq)
                {
                    if (mixerState == HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate)
                    {
                        m_bandBreakDict = sm_AlternateWideBandBreaksDict;
                    }
                    else
                    {
                        m_bandBreakDict = sm_WideBandBreaksDict;
                    }
                }
                else if (Synthesizer.UltraWideBandIFreq == m_CurrentIFreq)
                {
                    m_bandBreakDict = sm_UltraWideBandBreaksDict;
                }
                else
                {
                    // In normal mode, an unknown IF is forced back to the narrow IF and its table.
                    PhysicsTrace.Trace(TraceEventType.Critical,
                        string.Format("VCOSynthesizer::BindDataTables(), Illegal value: m_CurrentIFreq = " +
                                      "{0}\n",
                        m_CurrentIFreq));
                    m_CurrentIFreq = NarrowBandIFreq;
                    m_bandBreakDict = sm_NarrowBandBreaksDict;
                }
                // The factor table depends only on the mixer state, not on the IF.
                if (mixerState == HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate)
                {
                    m_InternalBandFactors = sm_AlternateSynthFactorsDict;
                }
                else
                {
                    m_InternalBandFactors = sm_SynthFactorsDict;
                }
            }
            m_BandTableStale = false;
        }

        /// <summary>
        /// Both index lookups rebind first when the tables are stale, so they answer from the
        /// current selection.
        /// </summary>
        protected override int FirstIndexForRFBand(int rfBand)
        {
            if (m_BandTableStale)
            {
                BindDataTables();
            }
            return m_InternalBandFactors.FirstIndexForRFBand(rfBand);
        }

        protected override int LastIndexForRFBand(int rfBand)
        {
            if (m_BandTableStale)
            {
                BindDataTables();
            }
            return m_InternalBandFactors.LastIndexForRFBand(rfBand);
        }

        /// <summary>
        /// Answers for a given IF without touching the bound tables or m_CurrentIFreq. External
        /// mixing returns null until a mixer table exists. Under PS, an unknown IF falls back to
        /// the narrow PS table; in normal mode, an unknown IF returns null. Alternate tables are
        /// not returned here.
        /// </summary>
        protected override Dictionary<int, BandBreakInfo> BandBreaksHt(double IFFreq)
        {
            Dictionary<int, BandBreakInfo> retB = null;

            if (ExternalMixingEnabled)
            {
                if (m_ExtMixBandInfo != null)
                {
                    retB = m_ExtMixBandInfo.FreqBandInfo;
                }
            }
            else if (PSFreqsInEffect)
            {
                if (Synthesizer.NarrowBandIFreq == IFFreq)
                {
                    retB = sm_NarrowBandBreaksWithPSDict;
                }
                else if (Synthesizer.FortyMHzIFBWIFFreq == IFFreq)
                {
                    retB = sm_40MHzIFBWBandBreaksWithPSDict;
                }
                else
                {
                    retB = sm_NarrowBandBreaksWithPSDict;
                }
            }
            else
            {
                if (IFFreq == Synthesizer.NarrowBandIFreq)
                {
                    retB = sm_NarrowBandBreaksDict;
                }
                else if (IFFreq == Synthesizer.FortyMHzIFBWIFFreq)
                {
                    retB = sm_40MHzIFBWBandBreaksDict;
                }
                else if (IFFreq == Synthesizer.WideBandIFreq)
                {
                    retB = sm_WideBandBreaksDict;
                }
                else if (IFFreq == Synthesizer.UltraWideBandIFreq)
                {
                    retB = sm_UltraWideBandBreaksDict;
                }
            }

            return retB;
        }

        // This method is to be overridden (or hooked) by derived classes
        protected virtual void DirectSetPretuneDACWait()
        {
        }

        /// <summary>
        /// A return of −1 makes ProgramLOController raise the loop control band and call again.
        /// </summary>
        protected virtual int ComputeDelayCompensation(double slope, LODataAcqSegment loSegment)
        {
            return 0;
        }

        /// <summary>
        /// With a band lock, adjusts priorities at the boundary indices of the harmonic-band ranges
        /// used in MapLOBandToHarmonicBand. For locks 1 to 6, the index that ends the band below
        /// the locked one gets priority + 1 when its index equals the priority. For locks 0 to 5,
        /// the locked band's last index gets priority − 1 when it is one above the priority.
        /// Example without offsets: BandLock 2, index 6 and priority 6 give 7.
        /// </summary>
        protected override int SetPriority(int index, int priority)
        {
            int returnPriority = priority;
            if (BandLock != -1 && !ExternalMixingEnabled)
            {
                // Crusher and SA have a null segment.
                int offset = (this.LONullingSupported == true) ? 1 : 0;
                int offsetPS = (this.PSFreqsInEffect == true) ? PSFreqsInEffectIndexWithPS : 0;
                if ((BandLock == 1 && index == 2 + offset + offsetPS) ||
                    (BandLock == 2 && index == 6 + offset + offsetPS) ||
                    (BandLock == 3 && index == 9 + offset + offsetPS) ||
                    (BandLock == 4 && index == 11 + offset + offsetPS) ||
                    (BandLock == 5 && index == 14 + offset + offsetPS) ||
                    (BandLock == 6 && index == 16 + offset + offsetPS))
                {
                    // Band lock on the first index, so we need this priority to be greater than
                    // the last band of the previous subharmonic.
                    if (index == priority)
                    {
                        returnPriority = priority + 1;
                    }
                }
                else if ((BandLock == 0 && index == 2 + offset) ||
                         (BandLock == 1 && index == 6 + offset + offsetPS) ||
                         (BandLock == 2 && index == 9 + offset + offsetPS) ||
                         (BandLock == 3 && index == 11 + offset + offsetPS) ||
                         (BandLock == 4 && index == 14 + offset + offsetPS) ||
                         (BandLock == 5 && index == 16 + offset + offsetPS))
                {
                    // Band lock on the last index, so we need this priority to be less than
                    // to first band of the next subharmonic.
                    if (index == priority + 1)
                    {
                        returnPriority = priority - 1;
                    }
                }
            }
            return returnPriority;
        }

        /// <summary>
        /// Adds extra start reach to the first index of the locked harmonic band: 200 MHz for band
        /// 1 (index 3 plus offsets) and 50 MHz for bands 2 to 6. Nothing is added for other indices
        /// or without a lock.
        /// </summary>
        protected override double BandLockAdjustStartHz(int index)
        {
            // We need these hz to adjust the index tor the max sweep rate...
            // but they don't hurt if we just add them all the time, too.
            double returnValue = 0.0;

            if (BandLock != -1 && !ExternalMixingEnabled)
            {
                // Crusher and SA have a null segment.
                int offset = (this.LONullingSupported == true) ? 1 : 0;
                int offsetPS = (this.PSFreqsInEffect == true) ? PSFreqsInEffectIndexWithPS : 0;
                if (BandLock == 1 && index == 3 + offset + offsetPS)
                {
                    returnValue = 200e6;
                }
                else if ((BandLock == 2 && index == 7 + offset + offsetPS) ||
                         (BandLock == 3 && index == 10 + offset + offsetPS) ||
                         (BandLock == 4 && index == 12 + offset + offsetPS) ||
                         (BandLock == 5 && index == 15 + offset + offsetPS) ||
                         (BandLock == 6 && index == 17 + offset + offsetPS))
                {
                    returnValue = 50e6;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Adds stop reach to the last index of the locked band: 110 MHz for band 0 and 50 MHz for
        /// bands 1 to 5. Band 6, other indices and the unlocked case get none.
        /// </summary>
        protected override double BandLockAdjustStopHz(int index)
        {
            // We need these hz to adjust the index tor the max sweep rate...
            // but they don't hurt if we just add them all the time, too.
            double returnValue = 0.0;

            if (BandLock != -1 && !ExternalMixingEnabled)
            {
                // Crusher and SA have a null segment.
                int offset = (this.LONullingSupported == true) ? 1 : 0;
                int offsetPS = (this.PSFreqsInEffect == true) ? PSFreqsInEffectIndexWithPS : 0;
                if (BandLock == 0 && index == 2 + offset + offsetPS)
                {
                    returnValue = 110e6;
                }
                else if ((BandLock == 1 && index == 6 + offset + offsetPS) ||
                         (BandLock == 2 && index == 9 + offset + offsetPS) ||
                         (BandLock == 3 && index == 11 + offset + offsetPS) ||
                         (BandLock == 4 && index == 14 + offset + offsetPS) ||
                         (BandLock == 5 && index == 16 + offset + offsetPS))
                {
                    returnValue = 50e6;
                }
                else
                {
                    returnValue = 0.0;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Extra reach by installed option, checked in order so the first match wins: 2 GHz, 700
        /// MHz, 200 MHz or 100 MHz, and 700 MHz when none matches. External mixing gets none.
        /// </summary>
        protected override double ExtraReachForOption()
        {
            double extraReach = 0.0;
            if (ExternalMixingEnabled == false)
            {
                extraReach = 700e6;
                PathModelOptions pathModelOptions = PathModelOptions.Instance;

                if (pathModelOptions.IsOption("550"))
                {
                    extraReach = 2e9;
                }
                else if (pathModelOptions.IsOption("526"))
                {
                    extraReach = 700e6;
                }
                else if (pathModelOptions.IsOption("513") ||
                         pathModelOptions.IsOption("514"))
                {
                    extraReach = 200e6;
                }
                else if (pathModelOptions.IsOption("508") ||
                         pathModelOptions.IsOption("503") ||
                         pathModelOptions.IsOption("504"))
                {
                    extraReach = 100e6;
                }
            }
            return extraReach;
        }

        /// <summary>
        /// Builds band breaks and factor rows for an external mixer. For each mixer row and LO
        /// band, the LO range is clipped to the row's filter limits, turned into an RF range with
        /// the row's harmonic, and narrowed by the row's min, max and cutoff limits. mixerSetup is
        /// changed along the way: zero MinFreq and MaxFreq entries are filled in, and ClipMinFreq
        /// and ClipMaxFreq track the first and latest bands. A harmonic of 0 throws.
        /// </summary>
        protected override ExtMixBandInfo BuildExternalMixerBandTable(DerivedMixerSetup mixerSetup,
                                      double ifFreq, bool reverseMixing)
        {
            double minLoFreq;
            double maxLoFreq;
            double minRfFreq;
            double maxRfFreq;
            int index = 0;
            ExtMixBandInfo extMixBandInfo = new ExtMixBandInfo();


            extMixBandInfo.IFreqInfo = ifFreq;
            extMixBandInfo.FreqBandInfo = new Dictionary<int, BandBreakInfo>();
            extMixBandInfo.IntTableInfo = new InternalTableContainer();

            GetDefaultedMixerSetup(mixerSetup);

            // NumBands rows are read, and each one indexes Harmonic, LODoubler and the frequency
            // arrays of mixerSetup.
            int lastBand = mixerSetup.NumBands - 1;

            // Holds the stop of the last band added by the previous row. A later row's band that
            // stops below it is not added, so rows that fall back to the default limits do not
            // repeat the same bands.
            double previousMaxRfFreq = 0.0;

            // i walks the mixer rows, while index counts the bands added across all rows and
            // becomes each band's key and priority.
            for (int i = 0; i <= lastBand; i++)
            {
                int loHarmonic;
                int localLastLoBand;

                loHarmonic = mixerSetup.Harmonic[i];
                if (loHarmonic == 0)
                {
                    throw new Exception("Invalid MixerSetup Harmonic");
                }
                // Reverse mixing negates the harmonic, which swaps the signed forms below.
                if (reverseMixing)
                {
                    loHarmonic *= -1;
                }

                // The doubler doubles the harmonic and drops LO band 3: harmonic 3 becomes 6, or
                // −6 when reversed, and uses LO bands 0–2.
                if (mixerSetup.LODoubler[i])
                {
                    loHarmonic *= 2;
                    localLastLoBand = 2;
                }
                else
                {
                    localLastLoBand = 3;
                }

                // Initialize with local row specific numbers
                for (int j = 0; j <= localLastLoBand; j++)
                {
                    // Example without doubler, LO band 0 and no filter limits: the range stays
                    // 3.65–4.625 GHz.
                    if (mixerSetup.LODoubler[i])
                    {
                        if (mixerSetup.LpfMinLoFreq[i] > WaimeaDoublerMinExtMixLOFreq[j])
                        {
                            minLoFreq = mixerSetup.LpfMinLoFreq[i];
                        }
                        else
                        {
                            minLoFreq = WaimeaDoublerMinExtMixLOFreq[j];
                        }
                        if (mixerSetup.LpfMaxLoFreq[i] > 0.0 && mixerSetup.LpfMaxLoFreq[i] < WaimeaDoublerMaxExtMixLOFreq[j])
                        {
                            maxLoFreq = mixerSetup.LpfMaxLoFreq[i];
                        }
                        else
                        {
                            maxLoFreq = WaimeaDoublerMaxExtMixLOFreq[j];
                        }
                    }
                    else
                    {
                        if (mixerSetup.LpfMinLoFreq[i] > SweptMinExtMixLOFreq[j])
                        {
                            minLoFreq = mixerSetup.LpfMinLoFreq[i];
                        }
                        else
                        {
                            minLoFreq = SweptMinExtMixLOFreq[j];
                        }
                        if (mixerSetup.LpfMaxLoFreq[i] > 0.0 && mixerSetup.LpfMaxLoFreq[i] < SweptMaxExtMixLOFreq[j])
                        {
                            maxLoFreq = mixerSetup.LpfMaxLoFreq[i];
                        }
                        else
                        {
                            maxLoFreq = SweptMaxExtMixLOFreq[j];
                        }
                    }

                    // Worked example with IF 0.3 GHz, harmonic 2, LO band 0 and all row limits
                    // zero: the top is |0.3 − 2 × 4.625| = 8.95 GHz. As MaxFreq is 0 and this is
                    // not the last LO band, it becomes |0.3 + 2 × 4.625| = 9.55 GHz. The bottom is
                    // 0.3 + 2 × 3.65 = 7.6 GHz, which also becomes the row's MinFreq. The band
                    // 7.6–9.55 GHz is added at priority 0.
                    maxRfFreq = Math.Abs(extMixBandInfo.IFreqInfo - ((Math.Abs(loHarmonic)) * maxLoFreq));

                    // first, check if this is an "intermediate" range...
                    // Ignore any "intermediate" points that are less than the minimum.
                    if (maxRfFreq <= mixerSetup.MinFreq[i])
                    {
                        // A band whose top is at or below the row minimum is skipped without using
                        // an index.
                        continue;
                    }

                    // now, let's check for an normal range...
                    if (maxRfFreq <= mixerSetup.MaxFreq[i] || (mixerSetup.MaxFreq[i] == 0.0 && j < localLastLoBand))
                    {
                        // Evaluate rfFreq with the maximum LO freq.
                        maxRfFreq = Math.Abs(extMixBandInfo.IFreqInfo + (loHarmonic * maxLoFreq));
                    }
                    // now, let's check for a skip range...
                    if (mixerSetup.CutoffMaxFreq[i] > 0.0 && mixerSetup.CutoffMaxFreq[i] < maxRfFreq)
                    {
                        // A cutoff below the computed top clips the band.
                        maxRfFreq = mixerSetup.CutoffMaxFreq[i];
                    }

                    // Evaluate rfFrequency with the minimum LO freq.
                    minRfFreq = extMixBandInfo.IFreqInfo + (Math.Abs(loHarmonic) * minLoFreq);
                    // Once the bottom reaches the row's maximum, the higher LO bands of this row
                    // are skipped as well.
                    if (mixerSetup.MaxFreq[i] > 0.0 && minRfFreq >= mixerSetup.MaxFreq[i])
                    {
                        // Ignore any harmonics that are greater than or equal to the maximum.
                        break;
                    }
                    // first, check if this is an "intermediate" range...
                    if (mixerSetup.MinFreq[i] > 0.0 && minRfFreq >= mixerSetup.MinFreq[i])
                    {
                        // When the bottom lies at or above a nonzero row minimum, it is recomputed
                        // with the signed harmonic.
                        minRfFreq = Math.Abs(extMixBandInfo.IFreqInfo + (loHarmonic * minLoFreq));
                    }
                    // now, let's check for a skip range...
                    if (mixerSetup.CutoffMinFreq[i] > minRfFreq)
                    {
                        minRfFreq = mixerSetup.CutoffMinFreq[i];
                    }

                    // now, let's check for checking for minimums...
                    if (mixerSetup.MinFreq[i] == 0.0)
                    {
                        // In a row with no minimum, the first computed bottom becomes the row's
                        // minimum. In rows after the first, a bottom below the minimum is raised
                        // to it.
                        mixerSetup.MinFreq[i] = minRfFreq;
                        // Ignore any "intermediate" points that are less than the minimum.
                    }
                    else if (i != 0 && minRfFreq < mixerSetup.MinFreq[i])
                    {
                        minRfFreq = mixerSetup.MinFreq[i];
                    }

                    // now, let's check for checking for maximum...
                    if (j == localLastLoBand && mixerSetup.MaxFreq[i] == 0.0)
                    {
                        // The last LO band of a row without a maximum sets that row's maximum;
                        // rows other than the last clip their tops to a nonzero maximum.
                        mixerSetup.MaxFreq[i] = maxRfFreq;
                    }
                    else if (i < lastBand && mixerSetup.MaxFreq[i] != 0.0 && maxRfFreq > mixerSetup.MaxFreq[i])
                    {
                        maxRfFreq = mixerSetup.MaxFreq[i];
                    }

                    // Load in the Clip Values
                    if (index == 0)
                    {
                        // ClipMinFreq is set by the first band of the table and ClipMaxFreq by the
                        // latest band computed.
                        mixerSetup.ClipMinFreq = minRfFreq;
                    }
                    mixerSetup.ClipMaxFreq = maxRfFreq;

                    BandBreakInfo mixerBandInfo = new BandBreakInfo();
                    InternalTable interTable = new InternalTable();
                    mixerBandInfo.Start = minRfFreq;
                    mixerBandInfo.Stop = maxRfFreq;
                    mixerBandInfo.Priority = index;
                    interTable.LOHarmonic = loHarmonic;
                    interTable.LOBand = j;
                    // LO band 0 uses VCO harmonic 4 and 0.8 × |h| × base rate / 2. Other bands use
                    // VCO harmonic 8 and |h| × base rate, so harmonic 2 gives 1.2e12 for SLN.
                    if (j == 0)
                    {
                        interTable.VCOHarmonic = 4;
                        interTable.MaxSweepRateSLN = 0.8 * Math.Abs(loHarmonic) * BaseBandSweepRateSLN / 2;
                        interTable.MaxSweepRateSLW = 0.8 * Math.Abs(loHarmonic) * BaseBandSweepRateSLW / 2;
                    }
                    else
                    {
                        interTable.VCOHarmonic = 8;
                        interTable.MaxSweepRateSLN = Math.Abs(loHarmonic) * BaseBandSweepRateSLN;
                        interTable.MaxSweepRateSLW = Math.Abs(loHarmonic) * BaseBandSweepRateSLW;

                    }

                    // RF band 23 marks doubler rows and 22 the rest.
                    if (mixerSetup.LODoubler[i])
                    {
                        interTable.RFBand = 23;
                    }
                    else
                    {
                        interTable.RFBand = 22;
                    }

                    // Be carefully that default will cause the scenario if minFreq and maxFreq = 0
                    // will write out the same internal index values twice if you don't do this little filtration
                    if (i <= 0 || !(maxRfFreq < previousMaxRfFreq))
                    {
                        // index advances only when a band is added, which keeps the keys
                        // contiguous.
                        interTable.Index = index;
                        extMixBandInfo.FreqBandInfo.Add(index, mixerBandInfo);
                        extMixBandInfo.IntTableInfo.Add(index, interTable);
                        index++;
                    }
                }

                // Update previousMaxRfFreq to avoid rare case of having duplicat first subbands repeatly
                // when a secondary row kick in with spectrum in definately lower frequency than the
                // first one in a sub-range row.
                previousMaxRfFreq = extMixBandInfo.FreqBandInfo[index - 1].Stop;
            }
            TrimMixerFrequencyLimits(mixerSetup, extMixBandInfo.FreqBandInfo);
            return extMixBandInfo;
        }

        /// <summary>
        /// Enter and Exit must be paired on the same thread; both do nothing when the table is
        /// null.
        /// </summary>
        protected override void LockExternalMixingBandTables()
        {
            if (sm_ExternalMixingBandTableHt != null)
            {
                Monitor.Enter(sm_ExternalMixingBandTableHt);
            }
        }

        protected override void UnlockExternalMixingBandTables()
        {
            if (sm_ExternalMixingBandTableHt != null)
            {
                Monitor.Exit(sm_ExternalMixingBandTableHt);
            }
        }

        /// <summary>
        /// Undoes a resistor divider, then maps linearly: Vs = V × (1 + RSeries / RShunt), and
        /// result = VaMin + (Vs − VsMin) × (VaMax − VaMin) / (VsMax − VsMin). Equal Va and Vs
        /// ranges make the map the identity.
        /// </summary>
        protected double ADCConvert(double dADCV,
                          double dRShunt,
                          double dRSeries,
                          double dVaMin,
                          double dVaMax,
                          double dVsMin,
                          double dVsMax)
        {
            // Example: 1.0 V with shunt 1.96 and series 17.8 gives Vs = 1.0 + 9.08 = 10.08.
            double dVs = dADCV + dADCV * dRSeries / dRShunt;

            // Use Linest (Y = M*X + B) to Calculate M and B for
            // transfer function curve fit using excel.
            return dVaMin + ((dVs - dVsMin) * (dVaMax - dVaMin) / (dVsMax - dVsMin));
        }

        /// <summary>
        /// Fixed-network conversion: the input is scaled by 3060 / 1100, offset by 5.080, scaled by
        /// 3.16 and added back. 1.0 V gives 2.782 and then about −4.48 V. The readback properties
        /// here use the seven-argument form instead.
        /// </summary>
        protected double ADCConvert(double dADCV)
        {
            // Physical has +10.08 V --> -10.08 V 
            // For some reason it didn't read the physical voltage
            // right being off by 10.08! so I worked out:
            //    ADCVsumirt = ADCVa + ADCVa.10000/31600
            //    V = 3 + [(ADCVsumirt - 5.080).10000/31600]
            // Since the input is about 2.048V - 10.9614


            // We're going to hard calc this here since it does not apply to the enumerated ADC's
            // This formula applies to
            //     Temperature, Ground, TunineVoltage, LoopIntegratorVoltage, BiasVoltage
            //     Detector_Voltage, 2nd Doubler Aic Detector Voltage
            // AND NOT 
            //     A1_Ref_Level_Switch, A2_Vcc_AV, A2_Vss_AV, Controller_Temperature, Regualtor_voltage, lo_temperature

            double dRS = 1100;
            double dRShunt = 1100 + 1960;
            double dVa;

            dVa = dADCV * dRShunt / dRS;
            return (dVa - 5.080) / 10000.0 * 31600.0 + dVa;

        }

        // Overriden to use frequency information
        protected virtual void ProgramFracNSweepInfo(FracNSweepInfo fracNSweep, LODataAcqSegment loSegment)
        {
            // Tune and zero span share the stepped setup without a gate backup step; stepped adds
            // the backup step.
            if ((int)(loSegment.SweepMode & (LOSweepMode.ZeroSpan)) != 0 ||
                (int)(loSegment.SweepMode & (LOSweepMode.Tune)) != 0)
            {
                fracNSweep.Start.Freq = loSegment.Start.FracNFreq;
                fracNSweep.Stop.Freq = loSegment.Stop.FracNFreq;
                fracNSweep.Increment.SetNF(loSegment.NFIncrement);
                fracNSweep.Step.NF = loSegment.NFStep;
            }
            else if (loSegment.SweepMode == LOSweepMode.Stepped)
            {
                fracNSweep.Start.Freq = loSegment.Start.FracNFreq;
                fracNSweep.Stop.Freq = loSegment.Stop.FracNFreq;
                fracNSweep.Increment.SetNF(loSegment.NFIncrement);
                fracNSweep.Step.NF = loSegment.NFStep;
                fracNSweep.GateBackupStep.NF = loSegment.GateBackupNFStep;
            }
            else if (loSegment.SweepMode == LOSweepMode.Swept)
            {
                // A swept segment starts at the segment start. Under hardware gating on a non-list
                // segment, a long or PeriodComplete gate without TG or preselector stepping sweeps
                // to Stop; other gates collapse the sweep onto Start with zero increment.
                // Otherwise the FracN stops at the data-acquisition end, with PostStop at the
                // segment stop.
                fracNSweep.PreStart.Freq = loSegment.Start.FracNFreq;
                fracNSweep.Start.Freq = loSegment.Start.FracNFreq;

                if (GateMethod == GateMethod.Hardware && loSegment.HwAccListSweep == false)
                {
                    if (loSegment.TGState == false &&
                       loSegment.RFPreselStepMode == false &&
                       (loSegment.GateLengthUISecs >= loSegment.ShortGateLengthSwitchPoint ||
                        loSegment.GateType == GateType.PeriodComplete))
                    {
                        fracNSweep.Stop.Freq = (double)loSegment.Stop.FracNFreq;
                        fracNSweep.PostStop.Freq = (double)loSegment.Stop.FracNFreq;
                        fracNSweep.Increment.SetNF(loSegment.NFIncrement);
                    }
                    else // change to sweep fast without backup
                    {
                        fracNSweep.Stop.Freq = (double)loSegment.Start.FracNFreq;
                        fracNSweep.PostStop.Freq = (double)loSegment.Start.FracNFreq;
                        fracNSweep.Increment.NF = 0.0;
                    }
                }
                else
                {
                    fracNSweep.Stop.Freq = (double)loSegment.DataAcqStop.FracNFreq;
                    fracNSweep.PostStop.Freq = (double)loSegment.Stop.FracNFreq;
                    fracNSweep.Increment.SetNF(loSegment.NFIncrement);
                }

                // Every swept segment uses its gate backup NF step as Step.
                fracNSweep.Step.NF = loSegment.GateBackupNFStep;
            }
            else
            {
                throw new Exception("Invalid sweep mode");
            }
        }

        /// <summary>
        /// Returns zero or one transition segment between two LO segments. None is added for one
        /// product family, or when the LO stop, start and band all match. A change of LO band or
        /// harmonic, or a jump between two list-sweep segments larger than the gated IF threshold,
        /// starts the transition at the next segment's start. Otherwise it runs from this stop to
        /// the next start.
        /// </summary>
        protected virtual LODataAcqSegment[] CalcTransitionSegments(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment)
        {
            // in DeltaTuned HardwareAccelerated, things to make this piece work:
            // 1.) programming the sweeprate
            // 2.) the start_counter.

            ArrayList loSegments = new ArrayList();

            // This product family gets no transitions at all, which also removes the final retrace
            // built through this method.
            if (PathModelOptions.Instance.ProductFamily.CompareTo("EXT") == 0)
            {
                // No Transition required for this instrument
                return (LODataAcqSegment[])(loSegments.ToArray(typeof(LODataAcqSegment)));
            }

            // If the stop and start are identical, no transition is needed.
            if ((loSegment.Stop.LOFreq == nextLoSegment.Start.LOFreq) && (loSegment.LOBand == nextLoSegment.LOBand))
            {
                return (LODataAcqSegment[])(loSegments.ToArray(typeof(LODataAcqSegment)));
            }

            double loDifference = Math.Abs(loSegment.Stop.LOFreq - nextLoSegment.Start.LOFreq);
            LODataAcqSegment transitionLOSegment;
            // The threshold is 500 MHz for one product family and FortyMHzIFBWIFFreq for the rest.
            double finalSegIfFreqForGatedLO = (PathModelOptions.Instance.ProductFamily.CompareTo("MXA") == 0) ? 500.0E6 : Synthesizer.FortyMHzIFBWIFFreq;
            // Insert the transition segments
            if (loSegment.LOBand != nextLoSegment.LOBand
                || (loSegment.LOHarmonic != nextLoSegment.LOHarmonic)
                || (loSegment.HwAccListSweep == true && nextLoSegment.HwAccListSweep == true && loDifference > finalSegIfFreqForGatedLO))
            {
                double startLOFreq = nextLoSegment.Start.LOFreq;

                // For LO band 1, the transition starts no lower than the middle of that band's
                // entry in the LO-frequency table. An entry of 4.5–5.8 GHz with a next start of
                // 4.8 GHz starts it at 5.15 GHz, so it runs downward.
                if (nextLoSegment.LOBand == 1)
                {
                    bool prev = this.SpecifyLOFreqs;
                    this.SpecifyLOFreqs = true;
                    BandBreakInfo bi = this.BandBreaks[nextLoSegment.LOBand];
                    startLOFreq = System.Math.Max(bi.Start + ((bi.Stop - bi.Start) / 2), startLOFreq);
                    this.SpecifyLOFreqs = prev;

                }
                transitionLOSegment = CalcTransitionSegment(startLOFreq,
                                                            nextLoSegment.Start.LOFreq,
                                                            nextLoSegment);

                // Rounding the start NF down can land on the next start, as it does when
                // startLOFreq already equals it; then no transition is added.
                transitionLOSegment.Start.NFFloor();
                if (transitionLOSegment.Start.LOFreq == nextLoSegment.Start.LOFreq)
                {
                    // Band locks might've made next segment too close to previous segment!  Skip the transition.
                    return (LODataAcqSegment[])(loSegments.ToArray(typeof(LODataAcqSegment)));
                }
            }
            else
            {
                transitionLOSegment = CalcTransitionSegment(loSegment.Stop.LOFreq,
                                                            nextLoSegment.Start.LOFreq,
                                                            nextLoSegment);
            }


            // Apply runs again after the start was rounded.
            transitionLOSegment.Apply();
            loSegments.Add(transitionLOSegment);

            return (LODataAcqSegment[])(loSegments.ToArray(typeof(LODataAcqSegment)));
        }

        /// <summary>
        /// Clones the target segment and turns it into a Mode1 transition with delay compensation
        /// on, LO ready off and all delays zero. LO band 0 sweeps at half the rate of the other
        /// bands: 250e9 and 500e9 Hz/s for one product family, 1250e9 and 2500e9 for the rest.
        /// </summary>
        protected virtual LODataAcqSegment CalcTransitionSegment(double startLOFreq,
                                               double stopLOFreq,
                                               LODataAcqSegment fromLOSegment)
        {
            LODataAcqSegment transSegment = (LODataAcqSegment)fromLOSegment.Clone();

            transSegment.Start.LOFreq = startLOFreq;
            transSegment.Stop.LOFreq = stopLOFreq;

            if (PathModelOptions.Instance.ProductFamily.CompareTo("EXA") == 0)
            {
                if (transSegment.LOBand == 0)
                {
                    transSegment.SweepRate = 250.0e9;
                }
                else
                {
                    transSegment.SweepRate = 500.0e9;
                }
            }
            else
            {
                if (transSegment.LOBand == 0)
                {
                    transSegment.SweepRate = 1250.0e9;
                }
                else
                {
                    transSegment.SweepRate = 2500.0e9;
                }
            }
            transSegment.Sync = HADS.Sync.Auto;
            transSegment.ApplyDelayCompensation = true;
            transSegment.LOReadyEnable = false;
            transSegment.LOMode = LOMode.Mode1;

            transSegment.SegmentType = SegmentType.Transition;
            transSegment.LOSegmentErrorMode = LOSegmentErrorMode.None;
            transSegment.ConfigureRefSelect = ConfigureRefSelect.Manual;

            // These are set as part of TransitionSegment, because the LO does not have time to stabilize
            // after a transition.
            transSegment.PostSweepDelay = 0;
            transSegment.SweepDelay = 0;
            transSegment.SkipIntSwpCount = 0;
            transSegment.Apply();

            return transSegment;
        }

        protected virtual LODataAcqSegment CalcTransitionSegment(double startFreq,
                                 double stopFreq,
                                 LODataAcqSegment fromLOSegment,
                                 int loBand,
                                 int loHarmonic,
                                 int vcoHarmonic)
        {
            LODataAcqSegment transSegment = CalcTransitionSegment(startFreq, stopFreq, fromLOSegment);

            transSegment.LOBand = loBand;
            transSegment.LOHarmonic = loHarmonic;
            transSegment.VCOHarmonic = vcoHarmonic;

            return transSegment;
        }

        /// <summary>
        /// Adds one presweep ahead of the first segment for hardware list sweeps, or for zero span
        /// in sweep accuracy mode. Its start is rounded up to an NF step, and for list sweeps
        /// rounded down instead when rounding up left it unchanged; it sweeps at 500e9 as a
        /// transition.
        /// </summary>
        protected virtual LODataAcqSegment[] CalcFirstTransitionSegments(LODataAcqSegment loSegment)
        {
            ArrayList loSegments = new ArrayList();

            if (loSegment.HwAccListSweep ||
                (SweepAccuracyMode && loSegment.SweepMode == LOSweepMode.ZeroSpan))
            {
                LODataAcqSegment presweptSegment = (LODataAcqSegment)loSegment.Clone();

                double originalFreq = presweptSegment.Start.Freq;
                presweptSegment.Start.NFCeiling();
                if (loSegment.HwAccListSweep && presweptSegment.Start.Freq == originalFreq)
                {
                    presweptSegment.Start.NFFloor();
                }
                presweptSegment.SweepRate = 500.0e9;
                presweptSegment.Sync = HADS.Sync.Auto;
                presweptSegment.ApplyDelayCompensation = true;
                presweptSegment.LOReadyEnable = false;
                presweptSegment.LOMode = LOMode.Mode1;

                presweptSegment.SegmentType = SegmentType.Transition;
                presweptSegment.LOSegmentErrorMode = LOSegmentErrorMode.None;
                presweptSegment.ConfigureRefSelect = ConfigureRefSelect.Manual;

                // These are set as part of TransitionSegment, because the LO does not have time to stabilize
                // after a transition.
                presweptSegment.PostSweepDelay = 0;
                presweptSegment.SweepDelay = 0;
                presweptSegment.SkipIntSwpCount = 0;
                presweptSegment.Apply();
                presweptSegment.LoadTimer *= 8e0;  //  To iron out factor of 8
                loSegments.Add(presweptSegment);
            }

            return (LODataAcqSegment[])(loSegments.ToArray(typeof(LODataAcqSegment)));
        }

        protected virtual void SetPrescaler(VCOSynthLODataAcqSegment loSegment)
        {
            // Default do nothing
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Stores one count per RF preselector option: rows 0 to 5 map to the option names from
        /// GetRFPreselOptionIndex, and any other row lands under an empty-string key.
        /// </summary>
        protected void VCOBandBreakCountOptionWithPSRowChanged(object sender, CalFileChangedEventArgs e)
        {
            string strOption;
            int index = e.Index;
            double value = e.Value;

            strOption = GetRFPreselOptionIndex(index);

            // Values are kept as doubles and read back with Convert.ToInt32, which rounds to the
            // nearest integer. A missing option reads as 0, so only index 0 passes.
            sm_VCOBandBreakCountOptionWithPSHt[strOption] = value;
        }

        /// <summary>
        /// deleteBand is −1 with LO nulling and 0 without, the same values the normal factor
        /// handler passes to SynthFactorsRowChanged, where 0 drops row 0 and shifts the later rows
        /// down.
        /// </summary>
        protected void NarrowBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_NarrowBandBreaksDict, e, NarrowIFBandBreaksCalFile, false, LONullingSupported ? -1 : 0);
        }

        protected void Alternate_NarrowBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_AlternateNarrowBandBreaksDict, e, "VCO_A_NarrowIFBandBreaks", false, LONullingSupported ? -1 : 0);
        }

        protected void Alternate_40MHzIFBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_Alternate40MHzIFBWBandBreaksDict, e, "VCO_A_40MHzIFBWBandBreaks", false, LONullingSupported ? -1 : 0);
        }

        protected void Alternate_WideIFBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_AlternateWideBandBreaksDict, e, "VCO_A_WideIFBWBandBreaks", false, LONullingSupported ? -1 : 0);
        }

        protected void FortyMHzIFBWBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_40MHzIFBWBandBreaksDict, e, IFBandBreaks40MHzBWCalFile, false, LONullingSupported ? -1 : 0);
        }

        protected void WideBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_WideBandBreaksDict, e, "VCOWideIFBandBreaks", false, LONullingSupported ? -1 : 0);
        }

        protected void UltraWideBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_UltraWideBandBreaksDict, e, "VCOUltraWideIFBandBreaks", false, LONullingSupported ? -1 : 0);
        }

        /// <summary>
        /// The LO-frequency tables keep every row, using a deleteBand of −1.
        /// </summary>
        protected void LOBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_LOBandBreaksDict, e, "VCOSynthBandBreaksLOFreq", true, -1);
        }

        protected void SynthInternalFactorsRowChanged(object sender, SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_SynthFactorsDict, e, LONullingSupported ? -1 : 0);
        }

        protected void AlternateSynthInternalFactorsRowChanged(object sender, SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_AlternateSynthFactorsDict, e, LONullingSupported ? -1 : 0);
        }

        protected void SynthInternalFactorsLOFreqRowChanged(object sender, SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_SynthFactorsLOFreqDict, e, -1);
        }

        /// <summary>
        /// The row index maps straight to m_vcoSens: row 0 is ignored, and rows above 3 fall
        /// outside the array.
        /// </summary>
        protected void VCOSensitivityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;
            // index == 0 isn't valid and we don't use it.
            if (index > 0)
            {
                m_vcoSens[index] = value;
            }
        }

        /// <summary>
        /// Row 0 is ignored, row 1 sets the delay, and any other row throws.
        /// </summary>
        protected void VCOPrestoDelayRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;
            switch (index)
            {
                case 0:
                    break;
                case 1:
                    m_PrestoDelay = (int)value;
                    break;
                default:
                    throw new Exception("invalid cal file number");
            }
        }

        /// <summary>
        /// Only row 1 is used; other rows are ignored.
        /// </summary>
        protected void VCOLockAngleDacRowChanged(object sender, CalFileChangedEventArgs e)
        {
            switch (e.Index)
            {
                case 1:
                    m_VCOLockAngle = (int)e.Value;
                    break;
            }
        }

        /// <summary>
        /// Row 1 sets the normal order and row 2 the degraded one; ProgramLOController picks
        /// between them by loop bandwidth.
        /// </summary>
        protected virtual void VCOPrestoSigmaDeltaOrderRowChanged(object sender, CalFileChangedEventArgs e)
        {
            switch (e.Index)
            {
                case 1:
                    m_VCOSigmaDeltaOrder = (int)e.Value;
                    break;

                case 2:
                    m_VCOSigmaDeltaOrderDegrade = (int)e.Value;
                    break;
            }

            // Equal orders are reported as capability VCO_PN1, different ones as VCO_PN2.
            if (m_VCOSigmaDeltaOrder == m_VCOSigmaDeltaOrderDegrade)
            {
                m_Capabilities[0] = "VCO_PN1";
            }
            else
            {
                m_Capabilities[0] = "VCO_PN2";
            }
        }

        /// <summary>
        /// Row 0 is ignored before the offset is applied. The other rows, less
        /// VCOPretuneCalFileOffset, hold slope and offset pairs for bands 1 to 3 at reference 0
        /// (1–6), then at reference 1 (7–12). With offset 0, row 5 is the band 3 slope at reference
        /// 0 and row 10 the band 2 offset at reference 1. Rows outside 1–12 after the offset are
        /// ignored.
        /// </summary>
        protected virtual void VCOPretuneCalRowChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index == 0)
                return;

            int index = e.Index - VCOPretuneCalFileOffset;
            double value = e.Value;
            switch (index)
            {
                case 1:
                    m_SlopeBand1Ref0 = value;
                    break;

                case 2:
                    m_OffsetBand1Ref0 = value;
                    break;

                case 3:
                    m_SlopeBand2Ref0 = value;
                    break;

                case 4:
                    m_OffsetBand2Ref0 = value;
                    break;

                case 5:
                    m_SlopeBand3Ref0 = value;
                    break;

                case 6:
                    m_OffsetBand3Ref0 = value;
                    break;

                case 7:
                    m_SlopeBand1Ref1 = value;
                    break;

                case 8:
                    m_OffsetBand1Ref1 = value;
                    break;

                case 9:
                    m_SlopeBand2Ref1 = value;
                    break;

                case 10:
                    m_OffsetBand2Ref1 = value;
                    break;

                case 11:
                    m_SlopeBand3Ref1 = value;
                    break;

                case 12:
                    m_OffsetBand3Ref1 = value;
                    break;

            }
        }

        /// <summary>
        /// The row equal to deleteBand is dropped, and when deleteBand is 0 or more, later rows
        /// move down one key. With deleteBand 0, row 0 is dropped, row 1 lands at key 0 and row 5
        /// at key 4; with −1, every row keeps its key. Existing entries are updated in place. A
        /// missing RF band keeps the old value, and missing sweep rates fall back to the base
        /// rates.
        /// </summary>
        protected void SynthFactorsRowChanged(InternalTableContainer ht,
                                              SynthCalFileChangedEventArgs e, int deleteBand)
        {
            int index = e.Index;
            if (deleteBand != index)
            {
                if (0 <= deleteBand)
                {
                    if (index > deleteBand)
                    {
                        index--;
                    }
                }
                InternalTable interTable;
                if (ht.ContainsKey(index))
                {
                    interTable = ht[index];
                }
                else
                {
                    interTable = new InternalTable();
                    ht.Add(index, interTable);
                }

                interTable.Index = index;
                interTable.LOHarmonic = e.Value.getLOHarmonic();
                interTable.VCOHarmonic = e.Value.getVCOHarmonic();
                interTable.LOBand = e.Value.getLOBand();

                // Failures here are swallowed, leaving a new entry's default or an existing
                // entry's old value.
                try
                {
                    interTable.RFBand = e.Value.getRFBand();
                }
                catch
                {
                }

                try
                {
                    interTable.MaxSweepRateSLN = e.Value.getMaximumSweepRateSLN();
                }
                catch
                {
                    interTable.MaxSweepRateSLN = BaseBandSweepRateSLN;
                }


                try
                {
                    interTable.MaxSweepRateSLW = e.Value.getMaximumSweepRateSLW();
                }
                catch
                {
                    interTable.MaxSweepRateSLW = BaseBandSweepRateSLW;
                }

                // Flags the factor list for rebuild on the instance whose handler runs.
                this.m_newInternalTable = true;
            }
        }


        /// <summary>
        /// When LO nulling is not supported, the PS tables drop row VCOBandBreakDeleteBreakWithPS
        /// instead of row 0.
        /// </summary>
        protected void NarrowBandBreaksWithPSRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_NarrowBandBreaksWithPSDict,
                e, NarrowIFBandBreaksWithPSCalFile, false,
                LONullingSupported ? -1 : this.VCOBandBreakDeleteBreakWithPS);
        }

        protected void FortyMHzBandBreaksWithPSRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_40MHzIFBWBandBreaksWithPSDict,
                                     e, IFBandBreaks40MHzBWWithPSCalFile, false,
                                     LONullingSupported ? -1 : this.VCOBandBreakDeleteBreakWithPS);
        }

        protected void SynthInternalFactorsWithPSRowChanged(object sender, SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_SynthFactorsWithPSDict, e,
                LONullingSupported ? -1 : this.VCOBandBreakDeleteBreakWithPS);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Highest accepted band-break index by installed option, first match wins; with none of
        /// the listed options, the limit is 20. An instrument matching only 526 rejects index 16.
        /// tableName is not consulted.
        /// </summary>
        protected override bool CheckBandBreaksAgainstOptions(int index, string tableName)
        {
            bool result;
            PathModelOptions options = PathModelOptions.Instance;
            if (options.IsOption("550") ||
                options.IsOption("544"))
            {
                result = (index <= 20);
            }
            else if (options.IsOption("540"))
            {
                result = (index <= 19);
            }
            else if (options.IsOption("532"))
            {
                result = (index <= 17);
            }
            else if (options.IsOption("526"))
            {
                result = (index <= 15);
            }
            else if (options.IsOption("513") ||
                     options.IsOption("514"))
            {
                result = (index <= 10);
            }
            else if (options.IsOption("508"))
            {
                result = (index <= 7);
            }
            else if (options.IsOption("507"))
            {
                result = (index <= 7);
            }
            else if (options.IsOption("506"))
            {
                result = (index <= 7);
            }
            else if (options.IsOption("503") ||
                     options.IsOption("504"))
            {
                result = (index <= 3);
            }
            else
            {
                result = (index <= 20);
            }
            return result;
        }

        /// <summary>
        /// Same check for the PS tables, using the per-option counts loaded by
        /// VCOBandBreakCountOptionWithPSRowChanged; when no option matches, the occ526 count is
        /// used.
        /// </summary>
        protected override bool CheckPSBandBreaksAgainstOptions(int index)
        {
            bool result;
            PathModelOptions options = PathModelOptions.Instance;
            RFPresel_OptionEnum optionEnum = RFPresel_OptionEnum.occ_None;

            if (options.IsOption("526"))
            {
                optionEnum = RFPresel_OptionEnum.occ526;
                result = (index <= System.Convert.ToInt32(sm_VCOBandBreakCountOptionWithPSHt[optionEnum.ToString()]));
            }
            else if (options.IsOption("513") ||
                     options.IsOption("514"))
            {
                optionEnum = RFPresel_OptionEnum.occ513;
                result = (index <= System.Convert.ToInt32(sm_VCOBandBreakCountOptionWithPSHt[optionEnum.ToString()]));
            }
            else if (options.IsOption("508"))
            {
                optionEnum = RFPresel_OptionEnum.occ508;
                result = (index <= System.Convert.ToInt32(sm_VCOBandBreakCountOptionWithPSHt[optionEnum.ToString()]));
            }
            else if (options.IsOption("507"))
            {
                optionEnum = RFPresel_OptionEnum.occ507;
                result = (index <= System.Convert.ToInt32(sm_VCOBandBreakCountOptionWithPSHt[optionEnum.ToString()]));
            }
            else if (options.IsOption("506"))
            {
                optionEnum = RFPresel_OptionEnum.occ506;
                result = (index <= System.Convert.ToInt32(sm_VCOBandBreakCountOptionWithPSHt[optionEnum.ToString()]));
            }
            else if (options.IsOption("503") ||
                     options.IsOption("504"))
            {
                optionEnum = RFPresel_OptionEnum.occ503;
                result = (index <= System.Convert.ToInt32(sm_VCOBandBreakCountOptionWithPSHt[optionEnum.ToString()]));
            }
            else
            {
                optionEnum = RFPresel_OptionEnum.occ526;
                result = (index <= System.Convert.ToInt32(sm_VCOBandBreakCountOptionWithPSHt[optionEnum.ToString()]));
            }
            return result;
        }

        /// <summary>
        /// LO band 0 uses the band 3 calibration. An unknown reference select or band leaves slope
        /// and offset as passed in, which every caller here sets to 0.
        /// </summary>
        protected void FindSlopeAndOffset(int refSelect, int band, ref double slope, ref double offset)
        {
            if (band == 0)
            {
                band = 3;
            }

            if (refSelect == 0)
            {
                switch (band)
                {
                    case 1:
                        slope = m_SlopeBand1Ref0;
                        offset = m_OffsetBand1Ref0;
                        break;
                    case 2:
                        slope = m_SlopeBand2Ref0;
                        offset = m_OffsetBand2Ref0;
                        break;
                    case 3:
                        slope = m_SlopeBand3Ref0;
                        offset = m_OffsetBand3Ref0;
                        break;
                }
            }
            else if (refSelect == 1)
            {
                switch (band)
                {
                    case 1:
                        slope = m_SlopeBand1Ref1;
                        offset = m_OffsetBand1Ref1;
                        break;
                    case 2:
                        slope = m_SlopeBand2Ref1;
                        offset = m_OffsetBand2Ref1;
                        break;
                    case 3:
                        slope = m_SlopeBand3Ref1;
                        offset = m_OffsetBand3Ref1;
                        break;
                }
            }
        }

        /// <summary>
        /// Base hooks that return 0: the Vtune offset written at init, and, below, the loop band,
        /// loop gain and loop bandwidth.
        /// </summary>
        protected virtual int VtuneOffsetValue()
        {
            return 0;
        }

        protected virtual int LoopControlBand(LODataAcqSegment loSegment)
        {
            // No Default Behaviour
            return 0;
        }

        // Used for increasing loop control band to try to eliminate possiblity of delay compensation failure due to pretune slope/offset error.
        // Only called from ProgramLOController
        protected virtual int IncrementLoopControlBand(LODataAcqSegment loSegment)
        {
            // Base value 0. ProgramLOController stores the result as the new LoopControlBandWidth
            // each time delay compensation returns −1.
            return 0;
        }

        protected virtual int LoopGain(LODataAcqSegment loSegment)
        {
            return 0;
        }

        protected virtual int LoopControlBandWidth(LODataAcqSegment loSegment)
        {
            return 0;
        }

        /// <summary>
        /// Returns an array of null slots that ProgramLOController fills.
        /// </summary>
        protected virtual FracNSweepInfo[] FracNSweepInfoArr(int count)
        {
            return new WallabyLOFracNSweepInfo[count];
        }

        // For LO
        protected virtual FracNSweepInfo FracNSweepInfoHelper(double refFreq)
        {
            return new WallabyLOFracNSweepInfo(refFreq);
        }

        // For LO
        protected virtual VCOSynthLODataAcqSegment DataAcqSegmentHelper(int nBuckets, double ifFreq, int loHarmonic, int vcoHarmonic, LOMode loMode)
        {
            // SetPrescaler in ProgramLOController casts every segment to VCOSynthLODataAcqSegment,
            // so an override must return that type or a subclass.
            return new VCOSynthLODataAcqSegment(nBuckets, ifFreq, loHarmonic, vcoHarmonic, loMode);
        }

        /// <summary>
        /// Halves the FracN frequency bus with integer division, so 200001 → 100000. The pretune
        /// math, slope × bus / 2048, uses this halved value.
        /// </summary>
        protected virtual int FreqBus(NFFreqInfo nfFreqInfo)
        {
            return (nfFreqInfo.FreqBus / 2);
        }

        /// <summary>
        /// Write the segments out to a file for debug purposes.
        /// </summary>
        /// <param name="loSegments"></param>
        virtual protected void WriteSegmentsToFile(LOSegmentTable loSegments)
        {
            // Do Nothing.  Only Crusher cares
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Maps preselector count rows 0 to 5 onto option enum names; any other row gives an empty
        /// string.
        /// </summary>
        private string GetRFPreselOptionIndex(int index)
        {
            StringBuilder strOption = new StringBuilder();

            switch (index)
            {
                case 0:
                    strOption.Append(RFPresel_OptionEnum.occ526.ToString());
                    break;
                case 1:
                    strOption.Append(RFPresel_OptionEnum.occ513.ToString());
                    break;
                case 2:
                    strOption.Append(RFPresel_OptionEnum.occ508.ToString());
                    break;
                case 3:
                    strOption.Append(RFPresel_OptionEnum.occ507.ToString());
                    break;
                case 4:
                    strOption.Append(RFPresel_OptionEnum.occ506.ToString());
                    break;
                case 5:
                    strOption.Append(RFPresel_OptionEnum.occ503.ToString());
                    break;
            }
            return strOption.ToString();
        }

        /// <summary>
        /// Builds one LO segment for each internal factor row whose LO band matches loBand, with
        /// band and reference select fixed by hand. Factors are refreshed first when flagged. If
        /// the preselector's image shift changes once it sees the active segment, the tables are
        /// rebound and the factors refreshed again.
        /// </summary>
        private void PreviewFullSweep(SweepSegmentInfo[] segments, int loBand, int refSelect)
        {
            if (m_newInternalTable)
            {
                UpdateInternalFactors(ref m_InternalFactorList);
            }
            HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState mixerState =
                HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.Normal;
            
            if (SoftwarePreselection != null)
            {
                mixerState = SoftwarePreselection.ImageShift;
            }


            SweepSegmentInfo seg = segments[0];
            if (m_SoftwarePreselection != null)
            {
                SoftwarePreselection.ActiveSegment = seg;
                if (SoftwarePreselection.ImageShift != mixerState)
                {
                    BindDataTables();
                    UpdateInternalFactors(ref m_InternalFactorList);
                    mixerState = SoftwarePreselection.ImageShift;
                    m_SoftwarePreselectionMixerState = mixerState;

                }
            }


            // Several rows can share one LO band; each adds a segment, in table order.
            for (int i = 0; i < m_InternalFactorList.Count; i++)
            {
                InternalTable interTable = (InternalTable)m_InternalFactorList[i];
                if (interTable.LOBand == loBand)
                {
                    double ifFreq = 0;

                    // In LO-frequency mode the IF stays 0. Otherwise, rows with LO harmonic 0 add
                    // SecondLOFreq to the current IF.
                    if (SpecifyLOFreqs == false)
                    {
                        if (interTable.LOHarmonic == 0)
                        {
                            ifFreq = m_CurrentIFreq + SecondLOFreq;
                        }
                        else
                        {
                            ifFreq = m_CurrentIFreq;
                        }
                    }
                    // Not Applicable to DC Coupled Instruments
                    if (Synthesizer.DualLoop(seg.LOMode))
                    {
                        // Changes the caller's segment mode to Mode0 for dual-loop modes.
                        seg.LOMode = LOMode.Mode0;
                    }

                    LODataAcqSegment loSegment = DataAcqSegmentHelper(seg.NBuckets,
                                                                      ifFreq,
                                                                      interTable.LOHarmonic,
                                                                      interTable.VCOHarmonic,
                                                                      seg.LOMode);
                    loSegment.ConfigureRefSelect = ConfigureRefSelect.Manual;
                    loSegment.RefSelect = refSelect;
                    loSegment.ConfigureLOBand = ConfigureLOBand.Manual;
                    loSegment.LOBand = loBand;

                    // For tg / rf preselection stepping, DataAcq is only one bucket.
                    if (loSegment.TGState == true || loSegment.RFPreselStepMode == true)
                    {
                        // For TG or preselector stepping, the data window shrinks by half a bucket
                        // spacing at each end: 1–2 GHz with 11 buckets gives 1.05–1.95 GHz. Delay
                        // compensation is turned off for these segments.
                        double span = seg.StopFreq - seg.StartFreq;
                        loSegment.DataAcqStart.Freq = seg.StartFreq + (span / (2 * (seg.NBuckets - 1)));
                        loSegment.DataAcqStop.Freq = seg.StopFreq - (span / (2 * (seg.NBuckets - 1)));
                        loSegment.ApplyDelayCompensation = false;
                    }
                    else
                    {
                        loSegment.DataAcqStart.Freq = seg.StartFreq;
                        loSegment.DataAcqStop.Freq = seg.StopFreq;
                    }
                    // This variable holds the data span. The data sweep time is the same share of
                    // the segment time, so 0.9 GHz of a 1 GHz span gives 90 %; a zero span keeps
                    // the full time.
                    double sweepTime = loSegment.DataAcqStop.Freq - loSegment.DataAcqStart.Freq;
                    double spanFreq = seg.StopFreq - seg.StartFreq;
                    if (spanFreq != 0)
                    {
                        loSegment.DataAcqSweepTime = (seg.SweepTime * sweepTime) / spanFreq;
                    }
                    else
                    {
                        loSegment.DataAcqSweepTime = seg.SweepTime;
                    }

                    //! For each LO-DataAcqSegment
                    loSegment.PosNegMixing = DeterminePositiveOrNegativeMixing(
                                                        loSegment.LOHarmonic,
                                                        loSegment.LOMultiplierHarmonic,
                                                        loSegment.RFBand);

                    loSegment.Apply();
                    seg.LOSegments.Add(loSegment);
                }
            }
        }

        /// <summary>
        /// True only when both first segments are zero span with equal start, LO mode and loop
        /// bandwidth; a null array gives false.
        /// </summary>
        private bool CompareSegments(LODataAcqSegment[] loSegments1, LODataAcqSegment[] loSegments2)
        {
            if (loSegments1 == null || loSegments2 == null)
            {
                return false;
            }

            LODataAcqSegment loFirstSegment = loSegments1[0];
            LODataAcqSegment loSecondSegment = loSegments2[0];

            if ((int)(loFirstSegment.SweepMode & (LOSweepMode.ZeroSpan)) != 0 &&
                (int)(loSecondSegment.SweepMode & (LOSweepMode.ZeroSpan)) != 0)
            {
                if (loFirstSegment.Start.Freq == loSecondSegment.Start.Freq &&
                    loFirstSegment.LOMode == loSecondSegment.LOMode &&
                    loFirstSegment.LoopControlBandWidth == loSecondSegment.LoopControlBandWidth)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Auto-generated overrides

        /// <summary>
        /// Dispatches by EEPROM file number; unsupported numbers are traced and ignored.
        /// ReadCalFile mirrors this.
        /// </summary>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            switch (fileN)
            {
                case EepromCalDataEnum.FaultDetectiveFileNum:
                    WriteFaultDetectiveData(file, LoFaultDetLatch);
                    break;
                case EepromCalDataEnum.FracNDelayFileNum:
                    WriteFracNDelayCal(file);
                    break;
                case EepromCalDataEnum.VcoRefDacFileNum:
                    WriteVcoRefDacCal(file);
                    break;
                default:
                    PhysicsTrace.Trace(TraceEventType.Information,
                        string.Format("VCOSynthesizer::WriteCalFile: File number {0} not supported", fileN));
                    break;
            }
        }

        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            switch (fileN)
            {
                case EepromCalDataEnum.FaultDetectiveFileNum:
                    ReadFaultDetectiveData(file, LoFaultDetLatch);
                    break;
                case EepromCalDataEnum.FracNDelayFileNum:
                    ReadFracNDelayCal(file);
                    break;
                case EepromCalDataEnum.VcoRefDacFileNum:
                    ReadVcoRefDacCal(file);
                    break;
                default:
                    PhysicsTrace.Trace(TraceEventType.Information,
                        string.Format("VCOSynthesizer::ReadCalFile: File number {0} not supported", fileN));
                    break;
            }
        }
        /// <summary>
        /// Row 0 is skipped and row 1 becomes the delay byte, with any fraction dropped (12.7 →
        /// 12). Any other row throws before anything is written. The checksum is computed once the
        /// fields are set and stored in network byte order, then the record is written.
        /// </summary>
        private void WriteFracNDelayCal(BasicCalFile file)
        {
            FracNDelayData info = new FracNDelayData(FracNDelayCalLatch);
            foreach (int i in file.Indices)
            {
                double val = file[i];
                // Rows are visited in file.Indices order, and the first unexpected row throws.
                switch (i)
                {
                    case 0:
                        break;
                    case EepromCalDataEnum.FracNDelayIndex:
                        info.FracNDelay = (byte)val;
                        break;
                    default:
                        throw (new Exception(String.Format
                            ("VCOSynthesizer::WriteFracNDelayCal: {0}; DataTable overflow",
                            file.FileName)));
                } // End Switch
            } // Next i
            info.CheckSum = IPAddress.HostToNetworkOrder(info.ComputeCheckSum());
            info.Write();
        }

        /// <summary>
        /// Reads the record and compares its stored checksum, converted from network order, with a
        /// fresh one; a mismatch throws before any file row changes. Row 1 then gets the delay, and
        /// any row other than 0 or 1 throws.
        /// </summary>
        private void ReadFracNDelayCal(BasicCalFile file)
        {

            FracNDelayData info = new FracNDelayData(FracNDelayCalLatch);
            info.Read();
            if (IPAddress.NetworkToHostOrder(info.CheckSum) != info.ComputeCheckSum())
            {
                throw (new Exception(string.Format
                    ("VCOSynthesizer::ReadFracNDelayCal: {0} Checksum failure",
                    FracNDelayCalLatch.Name)));
            }
            foreach (int i in file.Indices)
            {
                switch (i)
                {
                    case 0:
                        break;
                    case EepromCalDataEnum.FracNDelayIndex:
                        file[i] = info.FracNDelay;
                        break;
                    default:
                        throw (new Exception(String.Format
                            ("VCOSynthesizer::ReadFracNDelayCal: {0}; DataTable overflow",
                            file.FileName)));
                } // End Of Switch

            }
        }

        /// <summary>
        /// Row 0 (VcoRefDacIndex − 1) carries the DateTime value through EepromConverter and row 1
        /// the RefDac byte; any other row throws. Checksum handling matches WriteFracNDelayCal.
        /// </summary>
        private void WriteVcoRefDacCal(BasicCalFile file)
        {
            RefDacData info = new RefDacData(VcoRefDacCalLatch);
            foreach (int i in file.Indices)
            {
                double val = file[i];
                switch (i)
                {
                    case EepromCalDataEnum.VcoRefDacIndex - 1:
                        info.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(val, EepromConverter.EepromDataType.UInt64);
                        break;

                    case EepromCalDataEnum.VcoRefDacIndex:
                        info.RefDac = (byte)val;
                        break;

                    default:
                        throw (new Exception(String.Format
                            ("VCOSynthesizer::WriteVcoRefDacCal: {0}; DataTable overflow",
                            file.FileName)));
                } // End Switch
            } // Next i
            info.CheckSum = IPAddress.HostToNetworkOrder(info.ComputeCheckSum());
            info.Write();
        }

        /// <summary>
        /// Same checksum check as ReadFracNDelayCal; rows 0 and 1 then receive DateTime and RefDac.
        /// </summary>
        private void ReadVcoRefDacCal(BasicCalFile file)
        {

            RefDacData info = new RefDacData(VcoRefDacCalLatch);
            info.Read();
            if (IPAddress.NetworkToHostOrder(info.CheckSum) != info.ComputeCheckSum())
            {
                throw (new Exception(string.Format
                    ("VCOSynthesizer::ReadVcoRefDacCal: {0} Checksum failure",
                    VcoRefDacCalLatch.Name)));
            }
            foreach (int i in file.Indices)
            {
                switch (i)
                {
                    case EepromCalDataEnum.VcoRefDacIndex - 1:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(info.DateTime);
                        break;

                    case EepromCalDataEnum.VcoRefDacIndex:
                        file[i] = info.RefDac;
                        break;

                    default:
                        throw (new Exception(String.Format
                            ("VCOSynthesizer::ReadVcoRefDacCal: {0}; DataTable overflow",
                            file.FileName)));
                } // End Of Switch

            }
        }

        /// <summary>
        /// Packs one segment's control fields into the SegmentControlLatch word. The fields are not
        /// masked, so each must fit its bit slot or it spills into the next.
        /// </summary>
        protected struct SegmentControl
        {
            public ushort Mode;
            public ushort Sync;
            public ushort SetSampleAndHold;
            public ushort ErrorMode;
            public ushort LOReadyEnable;
            public ushort FastLockEnable;
            public ushort GatedSwpstatusEnable;
            public ushort RefSelect;
            public ushort HoldPretune;
            public ushort PretuneEnable;
            public ushort DitherResetEnable;
            public ushort ExtendLOReady;

            public ulong LatchValue
            {
                get
                {
                    // The segment control word is packed LSB first: Mode in bits 0-2, Sync in bits
                    // 3-4, SetSampleAndHold in bit 5, ErrorMode in bits 6-7, then one flag per bit
                    // from 8 to 15. Example: Mode=Sweep, Sync=3, RefSelect=1 and PretuneEnable=1
                    // give Mode | 0x18 | 0x800 | 0x2000.
                    return (ulong)(Mode |
                                   Sync << 3 |
                                   SetSampleAndHold << 5 |
                                   ErrorMode << 6 |
                                   LOReadyEnable << 8 |
                                   FastLockEnable << 9 |
                                   GatedSwpstatusEnable << 10 |
                                   RefSelect << 11 |
                                   HoldPretune << 12 |
                                   PretuneEnable << 13 |
                                   DitherResetEnable << 14 |
                                   ExtendLOReady << 15);
                }
            }
        }

        /// <summary>
        /// Bit masks shared by the interrupt status, enable and clear latches. RelockTrue is a
        /// short, hence the casts where it is combined with the ushort masks; the full lock set
        /// LockErrorTrue | RelockTrue | FailToLockErrorTrue is 0x444.
        /// </summary>
        protected class LOInterrupts
        {
            public const ushort SRQEnable = 1 << 0;
            public const ushort Status0True = 1 << 1;
            public const ushort LockErrorTrue = 1 << 2;
            public const ushort CycleSlipTrue = 1 << 3;
            public const ushort LOReadyTrue = 1 << 4;
            public const ushort TUNERANGEnFalse = 1 << 5;
            public const ushort FailToLockErrorTrue = 1 << 6;
            public const ushort EndOfGate = 1 << 7;
            public const short RelockTrue = 1 << 10;
        }

        /// <summary>
        /// EEPROM file numbers used by WriteCalFile and ReadCalFile, and the cal row that holds
        /// each record's main value; the RefDac record also uses the row below it.
        /// </summary>
        private class EepromCalDataEnum
        {
            public const int FracNDelayIndex = 1;
            public const int VcoRefDacIndex = 1;
            public const int FaultDetectiveFileNum = 0x2C5;
            public const int FracNDelayFileNum = 0x2D6;
            public const int VcoRefDacFileNum = 0x2D7;
        }

        /// <summary>
        /// Four-byte record: Synchronize copies byte 2 to or from FracNDelay, in the direction
        /// given.
        /// </summary>
        private class FracNDelayData : EepromCalData
        {
            public byte FracNDelay;
            public FracNDelayData(EepromLatch latch)
                : base(latch, VCOFRACNDELAYBYTELEN) { } // store CheckSum

            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    FracNDelay = this.m_EepromData[VCOFRACNDELAYINDEX];
                }
                else
                {
                    this.m_EepromData[VCOFRACNDELAYINDEX] = this.FracNDelay;
                }
            }
        }

        /// <summary>
        /// Twelve-byte record: DateTime occupies bytes 2 to 9 in BitConverter's machine byte order,
        /// and RefDac is byte 10.
        /// </summary>
        private class RefDacData : EepromCalData
        {
            // 8 bytes, not converted
            public UInt64 DateTime;
            // 1 byte
            public byte RefDac;

            public RefDacData(EepromLatch eepromLatch)
                : base(eepromLatch, VCOREFDACBYTELEN)
            {
            }

            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    RefDac = this.m_EepromData[VCOREFDACINDEX];
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
                    this.m_EepromData[VCOREFDACINDEX] = this.RefDac;
                }
            }
        }
        #endregion
    }
}
