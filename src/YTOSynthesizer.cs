using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.NativeWrapper;
using Agilent.SA.BackusDsp;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.DSPSignal;

namespace HADS
{
    /// <summary>This class is to model the YTO base synthesizer</summary>
    public class YTOSynthesizer : Synthesizer
    {
        public enum YTOSynthAlignments
        {
            MainLoopYTOPretuneDAC,
            OffsetLoopVCOPretuneDAC,
            OffsetLoopSRDBiasDACAlign,
            OffsetLoopSRDBiasDACAdjust,
        }

        private const double SSM_CLK = 50E6;
        private const double DualLoopOneSegmentSpanLimit = 2.5E6;
        private const double DualLoopTwoSegmentSpanLimit = 7E6;
        private const double DualLoopThreeSegmentSpanLimit = 13E6;
        private const double DualLoopFourSegmentSpanLimit = 15E6;
        private const double DualLoopMaximumSingleSegmentSpan = 5E6;
        private const double YTOLOMinMLIFreq = 25E6;
        private const double YTOLOMaxMLIFreq = 100E6;
        private const double MinYTOLOFreq = 3.5E9;
        private const double MaxYTOLOFreq = 9E9;

        protected const double LoadTimerHopValue = 0.0015;
        protected const double DefaultedSegmentSweepTime = 1E-3;

        private HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState m_SoftwarePreselectionMixerState;
        private BandTableMapper m_BandMapper;

        #region Static Dual Loop Limit Parameters
        private static double sm_PreSweepTimeSLN = 420E-6;
        private static double sm_PreSweepTimeSLW = 140E-6;
        private static double sm_PreSweepTimeDLN = 20E-6;
        private static double sm_PreSweepTimeDLW = 20E-6;
        private static double sm_ClipMinLOFreq = MinYTOLOFreq;
        private static double sm_ClipMaxLOFreq = MaxYTOLOFreq;
        private static double sm_MLIFCardinalTestFactor = 60E-9;
        private static double sm_MLIFFractionTestLimit = 60E-9;

        protected static bool sm_DualLoopEnabled = true;
        protected static double sm_MLIFLowerLimit = 30E6;
        protected static double sm_MLIFUpperLimit = 53E6;
        protected static bool sm_SpurAvoidance = true;
        protected static double sm_MinLOSpurFreq = MaxYTOLOFreq;
        protected static double sm_MaxLOSpurFreq = MinYTOLOFreq;
        protected static double sm_MinMLIFSpurFreq = YTOLOMaxMLIFreq;
        protected static double sm_MaxMLIFSpurFreq = YTOLOMinMLIFreq;

        protected static double sm_MaxFundamentalSweepRateSLW = 2E12;
        protected static double sm_MaxFundamentalGatedLOSweepRateSLW = 1E11;
        protected static double sm_MaxFundamentalSweepRateSLN = 5E11;
        protected static double sm_MaxFundamentalGatedLOSweepRateSLN = 1E11;
        protected static double sm_MaxFundamentalSweepRateDLW = 5E9;
        protected static double sm_MaxFundamentalSweepRateDLN = 2E9;
        protected static double sm_MaxFundementalSweepRateEnancedChirpDLN = 6E8;
        protected static double sm_SweepHopBreakPoint = LoadTimerHopValue * sm_MaxFundamentalSweepRateSLW;
        private class DualLoopConsts
        {
            // Sweep Rate Index will be the nth record in the column
            public const int SLW_SweepRateIndex = 0;
            public const int SLW_GateSweepRateIndex = 1;
            public const int SLN_SweepRateIndex = 2;
            public const int SLN_GateSweepRateIndex = 3;
            public const int DLW_SweepRateIndex = 4;
            public const int DLW_GateSweepRateIndex = 5;
            public const int DLN_SweepRateIndex = 6;
            public const int DLN_GateSweepRateIndex = 7;

            // Sweep Rate Enable/Disable and MLIF Boundary records
            public const int DualLoopEnabledIndex = 0;
            public const int MLIFLowerLimitIndex = 1;
            public const int MLIFUpperLimitIndex = 2;
            public const int SpurAvoidanceIndex = 3;
            public const int SpurStartIndex = 0;
            public const int SpurStopIndex = 1;
            public const int SpurMLIFLoIndex = 2;
            public const int SpurMLIFHiIndex = 3;
            public const int SpurMLFilterIndex = 4;
            public const int SpurMLLADACIndex = 5;
            public const int SpurOLLADACIndex = 6;
            public const int SpurSRDBiasDACIndex = 7;
            public const int SpurMLPhaseDetGainDACIndex = 8;
            public const int FreqSpurElements = 9;

            public const int SLNPreSweepTimeIndex = 0;
            public const int SLWPreSweepTimeIndex = 1;
            public const int DLNPreSweepTimeIndex = 2;
            public const int DLWPreSweepTimeIndex = 3;

            public const int PhaseAccumPresetMLIFFactorIndex = 0;
            public const int PhaseAccumPresetFractionIndex = 1;
        }

        private class FreqSpurData
        {
            public double startSpurFreq;
            public double stopSpurFreq;
            public double loMLIFlimit;
            public double hiMLIFlimit;
            public int MLIFfilter;
            public int MLLockAngle;
            public int OLLockAngle;
            public int MLPhaseDetGainDLN;
            public int MLPhaseDetGainDLW;
        }

        #endregion Static Dual Loop Limit Parameters
        #region Static RFBand/LOBand Break Lookup Tables
        //Static RFBand/LOBand Break Lookup Tables
        private static YTOSynthesizer sm_DataTableEventsConnecter = null;

        //Used to listen for datafile modification events
        private static BasicCalFile.ItemChangedEventHandler sm_NarrowIFBandBreaks = null;
        private static BasicCalFile.ItemChangedEventHandler sm_40MHzIFBWBandBreaks = null;
        private static BasicCalFile.ItemChangedEventHandler sm_WideIFBandBreaks = null;
        private static BasicCalFile.ItemChangedEventHandler sm_UltraWideIFBandBreaks = null;
        private static BasicCalFile.ItemChangedEventHandler sm_DualUltraWideIFBandBreaks = null;

        private static BasicCalFile.ItemChangedEventHandler sm_AlternateNarrowIFBandBreaks = null;
        private static BasicCalFile.ItemChangedEventHandler sm_Alternate40MHzIFBWBandBreaks = null;
        private static BasicCalFile.ItemChangedEventHandler sm_AlternateWideIFBandBreaks = null;
        private static BasicCalFile.ItemChangedEventHandler sm_AlternateUltraWideIFBandBreaks = null;
        private static BasicCalFile.ItemChangedEventHandler sm_AlternateDualUltraWideIFBandBreaks = null;

        private static BasicCalFile.ItemChangedEventHandler sm_SynthBandBreaksLOFreq = null;
        private static SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactors = null;
        private static SynthCalFile.ItemChangedEventHandler sm_AlternateSynthInternalFactors = null;
        private static SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactorsLOFreq = null;

        private static BasicCalFile.ItemChangedEventHandler sm_DualLoopEnableHandler = null;
        private static BasicCalFile.ItemChangedEventHandler sm_MaxSweepRatesHandler = null;
        private static BasicCalFile.ItemChangedEventHandler sm_MLIFOffsetFreqHandler = null;
        private static BasicCalFile.ItemChangedEventHandler sm_MLIFreqSpurHandler = null;
        private static BasicCalFile.ItemChangedEventHandler sm_LOFreqSpurHandler = null;
        private static BasicCalFile.ItemChangedEventHandler sm_LO4800MHzSpurHandler = null;
        private static BasicCalFile.ItemChangedEventHandler sm_PreSweepTimeHandler = null;
        private static BasicCalFile.ItemChangedEventHandler sm_PhaseAccumPresetHandler = null;
        //The static version of the BandBreaks IF tables is - as an opt for performance -
        //stored as a Dictionary with indices into the table for keys.
        private static Dictionary<int, BandBreakInfo> sm_NarrowBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo> sm_40MHzIFBWBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo> sm_WideBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo> sm_UltraWideBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo> sm_DualUltraWideBandBreaksDict = null;

        private static Dictionary<int, BandBreakInfo> sm_AlternateNarrowBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo> sm_Alternate40MHzIFBWBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo> sm_AlternateWideBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo> sm_AlternateUltraWideBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo> sm_AlternateDualUltraWideBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo> sm_LOBandBreaksDict = null;

        //The static version of the Internal frequency, etc. table is - as an opt for performance -
        //stored as a Dictionary with indices into the table for keys.
        private static InternalTableContainer sm_SynthFactorsDict = null;
        private static InternalTableContainer sm_SynthFactorsAlternateDict = null;
        private static InternalTableContainer sm_SynthFactorsLOFreqDict = null;

        /// <summary>To monitor changes to the YTOBandBreaksWithPS table</summary>
        private static BasicCalFile.ItemChangedEventHandler sm_NarrowIFBandBreaksWithPS = null;

        /// <summary>To monitor changes to the YTOSynthInternalFactorsWithPS table</summary>
        private static SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactorsWithPS = null;

        /// <summary>The band breaks restricted to only those used for preselected freqs</summary>
        private static Dictionary<int, BandBreakInfo> sm_NarrowBandBreaksWithPSDict = null;

        /// <summary>The internal table restricted to band breaks used for preselected freqs</summary>
        private static InternalTableContainer sm_SynthFactorsWithPSDict = null;

        //Used to make sure we don't try to change the external mixer table from more than
        //one instance.
        private static System.Collections.Hashtable sm_ExternalMixingBandTableHt = null;
        #endregion Static RFBand/LOBand Break Lookup Tables
        #region Static Spur Avoidance Tables
        private static List<FreqSpurData> sm_MLIFreqSpurs = null;
        private static List<FreqSpurData> sm_MLIFreqSpurTable = null;
        private static List<FreqSpurData> sm_LOFreqSpurs = null;
        private static List<FreqSpurData> sm_LOFreqSpurTable = null;
        #endregion Static Spur Avoidance Tables

        public override int LOBandLock
        {
            get
            {
                return base.LOBandLock;
            }

            set
            {
                base.LOBandLock = -1;
            }
        }
        /// <summary>Constructor</summary>
        public YTOSynthesizer()
        {
            m_SoftwarePreselectionMixerState = HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.Normal;
            if (sm_NarrowBandBreaksDict == null)
            {
                sm_NarrowBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_AlternateNarrowBandBreaksDict == null)
            {
                sm_AlternateNarrowBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_40MHzIFBWBandBreaksDict == null)
            {
                sm_40MHzIFBWBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_Alternate40MHzIFBWBandBreaksDict == null)
            {
                sm_Alternate40MHzIFBWBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_WideBandBreaksDict == null)
            {
                sm_WideBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_AlternateWideBandBreaksDict == null)
            {
                sm_AlternateWideBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_UltraWideBandBreaksDict == null)
            {
                sm_UltraWideBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_AlternateUltraWideBandBreaksDict == null)
            {
                sm_AlternateUltraWideBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_DualUltraWideBandBreaksDict == null)
            {
                sm_DualUltraWideBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_AlternateDualUltraWideBandBreaksDict == null)
            {
                sm_AlternateDualUltraWideBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_LOBandBreaksDict == null)
            {
                sm_LOBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_SynthFactorsDict == null)
            {
                sm_SynthFactorsDict = new InternalTableContainer();
            }
            if (sm_SynthFactorsAlternateDict == null)
            {
                sm_SynthFactorsAlternateDict = new InternalTableContainer();
            }
            if (sm_SynthFactorsLOFreqDict == null)
            {
                sm_SynthFactorsLOFreqDict = new InternalTableContainer();
            }
            if (sm_MLIFreqSpurs == null)
            {
                sm_MLIFreqSpurs = new List<FreqSpurData>();
            }
            if (sm_LOFreqSpurs == null)
            {
                sm_LOFreqSpurs = new List<FreqSpurData>();
            }

            // Allow restricted band breaks frequencies to be used for fixed
            // test signal frequencies.
            if (sm_NarrowBandBreaksWithPSDict == null)
            {
                sm_NarrowBandBreaksWithPSDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_SynthFactorsWithPSDict == null)
            {
                sm_SynthFactorsWithPSDict = new InternalTableContainer();
            }

            m_Capabilities[0] = "YTO_EP1";
            m_Capabilities[1] = "FixedTuned,Swept";
            m_Capabilities[2] = "SLW,SLN,DLW,DLN";

            m_BandMapper = new BandTableMapper();
        }
        /// <summary>
        /// Return the syntesizer clock frequency
        /// </summary>
        public static double SsmClockFreq
        {
            get
            {
                return SSM_CLK;
            }
        }
        /// <summary>
        /// The stepping clock frequency needed by the OffsetLoop StepSweep command
        /// </summary>
        public static double OffsetLoopStepClock
        {
            get
            {
                return YTOLOMinMLIFreq;
            }
        }
        public static double MinLOFreq
        {
            get
            {
                return sm_ClipMinLOFreq;
            }

        }
        public static double MaxLOFreq
        {
            get
            {
                return sm_ClipMaxLOFreq;
            }
        }
        public static uint MaxStepCount
        {
            get
            {
                return 0xFFFF;
            }
        }
        protected override Hashtable ExternalMixingBandTables
        {
            get
            {
                return sm_ExternalMixingBandTableHt;
            }
        }
#if !FIRMWARE_1_65
        /// <summary>To access internally the MLPretuneDAC value</summary>
        public virtual short MLPretuneDAC
        {
            get
            {
                throw new Exception(string.Format("YTOSynthesizer::get_MLPretuneDAC() Cannot execute on this object"));
            }
        }
        /// <summary>To access the divisor used for calculating ML Integrator slope</summary>
        public virtual int MLPretuneSlopeDivisor
        {
            get
            {
                throw new Exception(string.Format("YTOSynthesizer::get_MLPretuneSlopeDivisor() Cannot execute on this object"));
            }
        }
        public virtual int SrdBiasDacMidRange
        {
            get
            {
                throw new Exception(string.Format("YTOSynthesizer::get_SrdBiasDacMidRange() Cannot execute on this object"));
            }
        }
        public virtual UInt32 SrdBiasDacMinCount
        {
            get
            {
                throw new Exception(string.Format("YTOSynthesizer::get_SrdBiasDacMinCount() Cannot execute on this object"));
            }
        }
        public virtual UInt32 SrdBiasDacMaxCount
        {
            get
            {
                throw new Exception(string.Format("YTOSynthesizer::get_SrdBiasDacMaxCount() Cannot execute on this object"));
            }
        }
#endif
        public virtual int SrdBiasDacFreqSetting
        {
            get
            {
                throw new Exception(string.Format("YTOSynthesizer::get_SrdBiasDacFreqSetting() Cannot execute on this object"));
            }
        }

        /// <summary>Determines 'mlif' is a cardinal integer on the MLIF fundamental grid</summary>
        /// <param name="mlif"></param>
        /// <returns></returns>
        public static bool MLIFCardinalTest(double mlif)
        {
            bool useAccumReset = false;

            double testVal = mlif * sm_MLIFCardinalTestFactor;

            if (System.Math.Abs(testVal - System.Math.Floor(testVal + 0.5)) <= sm_MLIFFractionTestLimit)
            {
                useAccumReset = true;
            }

            return useAccumReset;
        }
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // We can't specify LO freqs directly, unless specified in calls to TunePresel
            // or specified using the specific band break tables for LO freqs driven
            // via NarrowbandWithPSFreqs in Spectrum application
            SpecifyLOFreqs = false;

            if (sm_DataTableEventsConnecter == null)
            {
                sm_DataTableEventsConnecter = this;

                if (ExternalMixingSupported)
                {
                    sm_ExternalMixingBandTableHt = new Hashtable();
                }

                //Connect to band break table change notifiers
                BasicCalFile narrowIFBandBreaks = (AlignDataFactory.Instance.GetCalFile("LO_DLoopNarrowIFBandBreaks") as BasicCalFile);
                if (null != narrowIFBandBreaks)
                {
                    narrowIFBandBreaks.ItemChanged += sm_NarrowIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(NarrowBandBreaksRowChanged);
                }
                narrowIFBandBreaks = (AlignDataFactory.Instance.GetCalFile("LO_DLoop_A_NarrowIFBandBreaks") as BasicCalFile);
                if (null != narrowIFBandBreaks)
                {
                    narrowIFBandBreaks.ItemChanged += sm_AlternateNarrowIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(NarrowBandAlternateBreaksRowChanged);
                }

                BasicCalFile narrow40MHzIFBWBandBreaks = (AlignDataFactory.Instance.GetCalFile("LO_DLoop40MHzIFBWBandBreaks") as BasicCalFile);
                if (null != narrow40MHzIFBWBandBreaks)
                {
                    narrow40MHzIFBWBandBreaks.ItemChanged += sm_40MHzIFBWBandBreaks = new BasicCalFile.ItemChangedEventHandler(FortyMHzIFBWBandBreaksRowChanged);
                }
                narrow40MHzIFBWBandBreaks = (AlignDataFactory.Instance.GetCalFile("LO_DLoop_A_40MHzIFBWBandBreaks") as BasicCalFile);
                if (null != narrow40MHzIFBWBandBreaks)
                {
                    narrow40MHzIFBWBandBreaks.ItemChanged += sm_Alternate40MHzIFBWBandBreaks = new BasicCalFile.ItemChangedEventHandler(FortyMHzAlternateIFBWBandBreaksRowChanged);
                }

                BasicCalFile wideIFBandBreaks = (AlignDataFactory.Instance.GetCalFile("LO_DLoopWideIFBandBreaks") as BasicCalFile);
                if (null != wideIFBandBreaks)
                {
                    wideIFBandBreaks.ItemChanged += sm_WideIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(WideBandBreaksRowChanged);
                }
                wideIFBandBreaks = (AlignDataFactory.Instance.GetCalFile("LO_DLoop_A_WideIFBandBreaks") as BasicCalFile);
                if (null != wideIFBandBreaks)
                {
                    wideIFBandBreaks.ItemChanged += sm_AlternateWideIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(WideAlternateBandBreaksRowChanged);
                }

                BasicCalFile ultraWideIFBandBreaks = (AlignDataFactory.Instance.GetCalFile("LO_DLoopUltraWideIFBandBreaks") as BasicCalFile);
                if (null != ultraWideIFBandBreaks)
                {
                    ultraWideIFBandBreaks.ItemChanged += sm_UltraWideIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(UltraWideBandBreaksRowChanged);
                }
                ultraWideIFBandBreaks = (AlignDataFactory.Instance.GetCalFile("LO_DLoop_A_UltraWideIFBandBreaks") as BasicCalFile);
                if (null != ultraWideIFBandBreaks)
                {
                    ultraWideIFBandBreaks.ItemChanged += sm_AlternateUltraWideIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(UltraWideAlternateBandBreaksRowChanged);
                }
                ultraWideIFBandBreaks = (AlignDataFactory.Instance.GetCalFile("LO_DLoopDualUltraWideIFBandBreaks") as BasicCalFile);
                if (null != ultraWideIFBandBreaks)
                {
                    ultraWideIFBandBreaks.ItemChanged += sm_DualUltraWideIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(DualUltraWideBandBreaksRowChanged);
                }
                ultraWideIFBandBreaks = (AlignDataFactory.Instance.GetCalFile("LO_DLoop_A_DualUltraWideIFBandBreaks") as BasicCalFile);
                if (null != ultraWideIFBandBreaks)
                {
                    ultraWideIFBandBreaks.ItemChanged += sm_AlternateDualUltraWideIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(DualUltraWideAlternateBandBreaksRowChanged);
                }

                BasicCalFile synthBandBreaksLOFreq = (AlignDataFactory.Instance.GetCalFile("LO_DLoopBandBreaksLOFreq") as BasicCalFile);
                if (null != synthBandBreaksLOFreq)
                {
                    synthBandBreaksLOFreq.ItemChanged += sm_SynthBandBreaksLOFreq = new BasicCalFile.ItemChangedEventHandler(LOBandBreaksRowChanged);
                }

                //Connect to synthesizer factors table change notifier
                SynthCalFile synthInternalFactors = (AlignDataFactory.Instance.GetCalFile("LO_DLoopSynthInternalFactors") as SynthCalFile);
                if (null != synthInternalFactors)
                {
                    synthInternalFactors.ItemChanged += sm_SynthInternalFactors = new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsRowChanged);
                }
                synthInternalFactors = (AlignDataFactory.Instance.GetCalFile("LO_DLoop_A_SynthInternalFactors") as SynthCalFile);
                if (null != synthInternalFactors)
                {
                    synthInternalFactors.ItemChanged += sm_AlternateSynthInternalFactors = new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsAlternateRowChanged);
                }
                SynthCalFile synthInternalLOFreq = (AlignDataFactory.Instance.GetCalFile("LO_DLoopSynthInternalLOFreq") as SynthCalFile);
                if (null != synthInternalLOFreq)
                {
                    synthInternalLOFreq.ItemChanged += sm_SynthInternalFactorsLOFreq = new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsLOFreqRowChanged);
                }


                BasicCalFile dualLoopEnable = (AlignDataFactory.Instance.GetCalFile("YTOLODualLoopEnable") as BasicCalFile);
                if (null != dualLoopEnable)
                {
                    dualLoopEnable.ItemChanged += sm_DualLoopEnableHandler = new BasicCalFile.ItemChangedEventHandler(DualLoopEnableRowChanged);
                }

                BasicCalFile maxSweepRates = (AlignDataFactory.Instance.GetCalFile("YTOLOMaxFundamentalSweepRates") as BasicCalFile);
                if (null != maxSweepRates)
                {
                    maxSweepRates.ItemChanged += sm_MaxSweepRatesHandler = new BasicCalFile.ItemChangedEventHandler(MaxSweepRatesRowChanged);
                }

                BasicCalFile maxLOLimits = (AlignDataFactory.Instance.GetCalFile("YTOLOMLIFOffsetLimits") as BasicCalFile);
                if (null != maxLOLimits)
                {
                    maxLOLimits.ItemChanged += sm_MLIFOffsetFreqHandler = new BasicCalFile.ItemChangedEventHandler(MLIFOffsetFreqRowChanged);
                }

                BasicCalFile mlifSpurTable = (AlignDataFactory.Instance.GetCalFile("YTOMLIFreqSpurTable") as BasicCalFile);
                if (null != mlifSpurTable)
                {
                    mlifSpurTable.ItemChanged += sm_MLIFreqSpurHandler = new BasicCalFile.ItemChangedEventHandler(MLIFreqSpurTableRowChanged);
                }

                BasicCalFile loSpurTable = (AlignDataFactory.Instance.GetCalFile("YTOLOFreqSpurTable") as BasicCalFile);
                if (null != loSpurTable)
                {
                    loSpurTable.ItemChanged += sm_LOFreqSpurHandler = new BasicCalFile.ItemChangedEventHandler(LOFreqSpurTableRowChanged);
                }

                BasicCalFile lo4800mhzSpurTable = (AlignDataFactory.Instance.GetCalFile("YTOLOFreq4800MHzSpurData") as BasicCalFile);
                if (null != lo4800mhzSpurTable)
                {
                    lo4800mhzSpurTable.ItemChanged += sm_LO4800MHzSpurHandler = new BasicCalFile.ItemChangedEventHandler(LO4800MHzSpurDataRowChanged);
                }

                BasicCalFile preSweepTimeTable = (AlignDataFactory.Instance.GetCalFile("YTOLOPreSweepTimes") as BasicCalFile);
                if (null != preSweepTimeTable)
                {
                    preSweepTimeTable.ItemChanged += sm_PreSweepTimeHandler = new BasicCalFile.ItemChangedEventHandler(PreSweepTimeDataRowChanged);
                }

                BasicCalFile phaseAccumPresetTable = (AlignDataFactory.Instance.GetCalFile("YTOLOPhaseAccumulatorPreset") as BasicCalFile);
                if (null != phaseAccumPresetTable)
                {
                    phaseAccumPresetTable.ItemChanged += sm_PhaseAccumPresetHandler = new BasicCalFile.ItemChangedEventHandler(PhaseAccumPresetDataRowChanged);
                }

                // Allow restricted band break frequencies to be used for fixed
                // test signal frequencies
                BasicCalFile narrowIFBandBreaksWithPS = (AlignDataFactory.Instance.GetCalFile("LO_DLoopNarrowIFBandBreaksWithPS") as BasicCalFile);
                if (null != narrowIFBandBreaksWithPS)
                {
                    narrowIFBandBreaksWithPS.ItemChanged += sm_NarrowIFBandBreaksWithPS = new BasicCalFile.ItemChangedEventHandler(NarrowBandBreaksWithPSRowChanged);
                }

                // Allow restricted band break frequencies to be used for fixed
                // test signal frequencies
                SynthCalFile synthInternalFactorsWithPS = (AlignDataFactory.Instance.GetCalFile("LO_DLoopSynthInternalFactorsWithPS") as SynthCalFile);
                if (null != synthInternalFactorsWithPS)
                {
                    synthInternalFactorsWithPS.ItemChanged += sm_SynthInternalFactorsWithPS = new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsWithPSRowChanged);
                }
            }
        }

        /// <summary>Initialize the physics layer state.  Call after Bind().</summary>
        public override void Init()
        {
            // initial user sweep modes:
            BandLock = -1;
            LOBandLock = -1;

            // TG state:
            GateMethod = GateMethod.UnGated;

            GateType = GateType.UnGated;
            TGState = false;

            // RF Preselector off:
            RFPreselStepMode = false;
            m_ExtraGateRecoveryTime = 0.005;

            if (sm_MLIFreqSpurTable == null)
            {
                sm_MLIFreqSpurTable = new List<FreqSpurData>();
                SortMLIFreqSpurTable();
            }
            if (sm_LOFreqSpurTable == null)
            {
                sm_LOFreqSpurTable = new List<FreqSpurData>();
                SortLOFreqSpurTable();
            }
        }
        public override void Shutdown()
        {
            if (this == sm_DataTableEventsConnecter)
            {
                //see if we're responsible for disconnecting events
                if (null != sm_NarrowIFBandBreaks)
                {
                    (AlignDataFactory.Instance.GetCalFile("LO_DLoopNarrowIFBandBreaks") as BasicCalFile).ItemChanged -= sm_NarrowIFBandBreaks;
                    sm_NarrowIFBandBreaks = null;
                }
                if (null != sm_40MHzIFBWBandBreaks)
                {
                    (AlignDataFactory.Instance.GetCalFile("LO_DLoop40MHzIFBWBandBreaks") as BasicCalFile).ItemChanged -= sm_40MHzIFBWBandBreaks;
                    sm_40MHzIFBWBandBreaks = null;
                }
                if (null != sm_WideIFBandBreaks)
                {
                    (AlignDataFactory.Instance.GetCalFile("LO_DLoopWideIFBandBreaks") as BasicCalFile).ItemChanged -= sm_WideIFBandBreaks;
                    sm_WideIFBandBreaks = null;
                }
                if (null != sm_UltraWideIFBandBreaks)
                {
                    (AlignDataFactory.Instance.GetCalFile("LO_DLoopUltraWideIFBandBreaks") as BasicCalFile).ItemChanged -= sm_UltraWideIFBandBreaks;
                    sm_UltraWideIFBandBreaks = null;
                }
                if (null != sm_DualUltraWideIFBandBreaks)
                {
                    (AlignDataFactory.Instance.GetCalFile("LO_DLoopDualUltraWideIFBandBreaks") as BasicCalFile).ItemChanged -= sm_DualUltraWideIFBandBreaks;
                    sm_DualUltraWideIFBandBreaks = null;
                }
                if (null != sm_SynthBandBreaksLOFreq)
                {
                    (AlignDataFactory.Instance.GetCalFile("LO_DLoopBandBreaksLOFreq") as BasicCalFile).ItemChanged -= sm_SynthBandBreaksLOFreq;
                    sm_SynthBandBreaksLOFreq = null;
                }
                if (null != sm_SynthInternalFactors)
                {
                    (AlignDataFactory.Instance.GetCalFile("LO_DLoopSynthInternalFactors") as SynthCalFile).ItemChanged -= sm_SynthInternalFactors;
                    sm_SynthInternalFactors = null;
                }
                if (null != sm_SynthInternalFactorsLOFreq)
                {
                    (AlignDataFactory.Instance.GetCalFile("LO_DLoopSynthInternalLOFreq") as SynthCalFile).ItemChanged -= sm_SynthInternalFactorsLOFreq;
                    sm_SynthInternalFactorsLOFreq = null;
                }

                if (null != sm_DualLoopEnableHandler)
                {
                    (AlignDataFactory.Instance.GetCalFile("YTOLODualLoopEnable") as BasicCalFile).ItemChanged -= sm_DualLoopEnableHandler;
                    sm_DualLoopEnableHandler = null;
                }

                if (null != sm_MaxSweepRatesHandler)
                {
                    (AlignDataFactory.Instance.GetCalFile("YTOLOMaxFundamentalSweepRates") as BasicCalFile).ItemChanged -= sm_MaxSweepRatesHandler;
                    sm_MaxSweepRatesHandler = null;
                }

                if (null != sm_MLIFOffsetFreqHandler)
                {
                    (AlignDataFactory.Instance.GetCalFile("YTOLOMLIFOffsetLimits") as BasicCalFile).ItemChanged -= sm_MLIFOffsetFreqHandler;
                    sm_MLIFOffsetFreqHandler = null;
                }

                if (null != sm_MLIFreqSpurHandler)
                {
                    (AlignDataFactory.Instance.GetCalFile("YTOMLIFreqSpurTable") as BasicCalFile).ItemChanged -= sm_MLIFreqSpurHandler;
                    sm_MLIFreqSpurHandler = null;
                }

                if (null != sm_LOFreqSpurHandler)
                {
                    (AlignDataFactory.Instance.GetCalFile("YTOLOFreqSpurTable") as BasicCalFile).ItemChanged -= sm_LOFreqSpurHandler;
                    sm_LOFreqSpurHandler = null;
                }
                if (null != sm_LO4800MHzSpurHandler)
                {
                    (AlignDataFactory.Instance.GetCalFile("YTOLOFreq4800MHzSpurData") as BasicCalFile).ItemChanged -= sm_LO4800MHzSpurHandler;
                    sm_LO4800MHzSpurHandler = null;
                }
                if (null != sm_PreSweepTimeHandler)
                {
                    (AlignDataFactory.Instance.GetCalFile("YTOLOPreSweepTimes") as BasicCalFile).ItemChanged -= sm_PreSweepTimeHandler;
                    sm_PreSweepTimeHandler = null;
                }
                if (null != sm_PhaseAccumPresetHandler)
                {
                    (AlignDataFactory.Instance.GetCalFile("YTOLOPhaseAccumulatorPreset") as BasicCalFile).ItemChanged -= sm_PhaseAccumPresetHandler;
                    sm_PhaseAccumPresetHandler = null;
                }

                if (null != sm_ExternalMixingBandTableHt)
                {
                    sm_ExternalMixingBandTableHt = null;
                }

                // Allow restricted band break frequencies to be used for fixed
                // test signal
                if (null != sm_NarrowIFBandBreaksWithPS)
                {
                    (AlignDataFactory.Instance.GetCalFile("LO_DLoopNarrowIFBandBreaksWithPS") as BasicCalFile).ItemChanged -= sm_NarrowIFBandBreaksWithPS;
                    sm_NarrowIFBandBreaksWithPS = null;
                }

                // Allow restricted band break frequencies to be used for fixed
                // test signal frequencies.
                if (null != sm_SynthInternalFactorsWithPS)
                {
                    (AlignDataFactory.Instance.GetCalFile("LO_DLoopSynthInternalFactorsWithPS") as SynthCalFile).ItemChanged -= sm_SynthInternalFactorsWithPS;
                    sm_SynthInternalFactorsWithPS = null;
                }

                sm_DataTableEventsConnecter = null;
            }

            // Call base class to do remaining shutdown
            base.Shutdown();
        }
        /// <summary>Determines if the target configuration can do dual loop (YTO or CFSynth based).  Can be overridden</summary>
        /// <returns>bool - true if dual loop capable</returns>
        public override bool DualLoopCapable()
        {
            return true;    //this instance is dual loop capable.
        }

        /// <summary>
        /// This method will verify that mode meets the 
        /// segment sweep limits and clip the list of capabilties to limit based
        /// on segment start/stop
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="preamp"></param>
        /// <returns></returns>
        public override IList<CapabilityItem> CalculateCapability(LOMode mode, PreAmpMode preamp)
        {
            bool trainInternalTable = false;

            // Test see if we should be using alternate tables.
            //
            if (null != SoftwarePreselection)
            {
                // If current ImageShift state is different from the known state
                // then force BindDataTables
                trainInternalTable = !(SoftwarePreselection.ImageShift == m_SoftwarePreselectionMixerState);

                m_SoftwarePreselectionMixerState = SoftwarePreselection.ImageShift;
            }
            else
            {
                // If current ImageShift state is different from the known state
                // then force BindDataTables
                trainInternalTable = (HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.Normal != m_SoftwarePreselectionMixerState);

                m_SoftwarePreselectionMixerState = HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.Normal;
            }

            // Bind to appropriate Band Lookup Tables 
            if (m_BandTableStale || trainInternalTable)
            {
                BindDataTables();
                m_newInternalTable = true;
            }

            //determine if our start/stops are within centers of a single segment (2.5MHz wide) and that the mode is not already sweptfixed
            if (Synthesizer.DualLoop(mode)
                && System.Math.Abs(UserStopCenterFreq - UserStartCenterFreq) > DualLoopOneSegmentSpanLimit)
            {
                List<CapabilityItem> workingCapability = new List<CapabilityItem>();

                //Get the default caps from our base SLW mode
                IList<CapabilityItem> slwCapabilityItems = base.CalculateCapability(mode, preamp);
                for (int i = 0; i < slwCapabilityItems.Count; i++)
                {
                    // Starting frequency of working band
                    //
                    double workingBandStartFreq = slwCapabilityItems[i].Frequency;

                    // Determine ending frequency of working band
                    //
                    double workingBandEndFreq;
                    if (i < slwCapabilityItems.Count - 1)
                    {
                        workingBandEndFreq = slwCapabilityItems[i + 1].Frequency;
                    }
                    else
                    {
                        workingBandEndFreq = slwCapabilityItems[i].Frequency;
                    }

                    //if it is entirely outside our working band, add it to our list and take the default BW
                    if (UserStartCenterFreq >= workingBandEndFreq || UserStopCenterFreq <= workingBandStartFreq)
                    {
                        workingCapability.Add(new CapabilityItem(workingBandStartFreq, slwCapabilityItems[i].Key));
                        continue;
                    }

                    //otherwise clip the range with the current working band.
                    workingCapability.Add(new CapabilityItem(workingBandStartFreq, slwCapabilityItems[i].Key));

                    // Determine the number of spans needed to cover the working band.
                    int numSpans = 0;
                    double workingBandSpan = System.Math.Min(UserStopCenterFreq, workingBandEndFreq) - System.Math.Max(UserStartCenterFreq, workingBandStartFreq);

                    if (workingBandSpan <= DualLoopOneSegmentSpanLimit)
                    {
                        numSpans = 1;
                    }
                    else if (workingBandSpan <= DualLoopTwoSegmentSpanLimit)
                    {
                        numSpans = 2;
                    }
                    else if (workingBandSpan <= DualLoopThreeSegmentSpanLimit)
                    {
                        numSpans = 3;
                    }
                    else if (workingBandSpan <= DualLoopFourSegmentSpanLimit)
                    {
                        numSpans = 4;
                    }
                    else
                    {
                        //limit the frequency subspans to less than 5MHz wide
                        numSpans = (int)((System.Math.Ceiling(workingBandSpan / DualLoopMaximumSingleSegmentSpan)) + 0.5);
                    }

                    double spanWidth = (workingBandSpan) / (double)(numSpans);

                    //add our partial spans for the same working band
                    for (int j = 1; j < (numSpans); j++)
                    {
                        workingCapability.Add(new CapabilityItem(System.Math.Max(UserStartCenterFreq, workingBandStartFreq) + (j * spanWidth), slwCapabilityItems[i].Key));
                    }
                }
                return workingCapability;
            }

            return base.CalculateCapability(mode, preamp);
        }

        /// <summary>Remap the segment bands via the (Main loop) mixer only</summary>
        /// <param name="segment">The segment to remap</param>
        /// <param name="bucketWidth">The ADC bucket width</param>
        public override void RemapSegment(SweepSegmentInfo segment, double bucketWidth)
        {
            HADS.SigAcq.SoftwarePreselectionConfig swPresel = SoftwarePreselection.Clone();

            swPresel.ActiveSegment = segment;

            m_BandMapper.RemapSegment(segment, swPresel, bucketWidth);
        }
        public override List<Dictionary<int, BandBreakInfo>> GetAlternateBands()
        {
            List<Dictionary<int, BandBreakInfo>> dictList = new List<Dictionary<int, BandBreakInfo>>();

            if (m_BandMapper.Count > 0)
            {
                dictList.Add(m_BandMapper[HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate].Item1);
            }

            return dictList;
        }
        /// <summary>Maps a LOBand Index to a physical LOBand</summary>
        ///<returns> Harmonic - returns the harmonic band not the break index</returns>
        public override int MapLOBandToHarmonicBand(int bandBreakIndex)
        {
            int loBand = -1;

            // Using BandLock (not LOBandLock):
            if (-1 == BandLock)
            {
                // Check valid:
                if (bandBreakIndex < 0)
                {
                    loBand = -1;
                }
                else if (ExternalMixingEnabled && null != m_ExtMixBandInfo)
                {
                    try
                    {
                        loBand = m_ExtMixBandInfo.IntTableInfo[bandBreakIndex].RFBand;
                    }
                    catch
                    {
                        loBand = -1;
                    }
                }
                // At or below the zero break is zero (main)
                else if (bandBreakIndex == 0)
                {
                    loBand = bandBreakIndex;
                }
                // Otherwise calc relative to null at zero
                else
                {
                    loBand = bandBreakIndex - (LONullingSupported ? 1 : 0);

                    // LO Nulling is N-1; thus the offset to allow user defined frequencies
                    // because N-1 is not applied on User defined Preselected frequencies
                    if (PSFreqsInEffect && LONullingSupported)
                    {
                        loBand -= 14;
                    }
                    // Also, since the start freq is BandBreak at index = 0, and does not equal anything
                    // in Primary, or Alternate BandtTables, the YTO band break tables lose their null break.
                    else if (PSFreqsInEffect && !LONullingSupported)
                    {
                        loBand -= 15;
                    }

                    if (0 > loBand || 6 < loBand)
                    {
                        loBand = -1;
                    }

                    //  If the frequency is less than the required harmonic then force YTO band to zero
                    if ((PSFreqsInEffect) && (loBand < 0))
                    {
                        loBand = 0;
                    }
                }
            }
            else
            {
                if (BandLock < 0 || BandLock > 6)
                {
                    loBand = -1;
                }
                else
                {
                    loBand = BandLock;
                }
            }

            return loBand;
        }

        /// <summary>
        /// Get the bandBreakIndex capabilites index for a segment.  This method
        /// accounts for dual loop bands
        /// </summary>
        /// <returns></returns>
        public override int GetBandBreakIndex(SweepSegmentInfo segment, int breakCount)
        {
            if (Synthesizer.DualLoop(segment.LOMode)
                   && System.Math.Abs(UserStopCenterFreq - UserStartCenterFreq) > DualLoopOneSegmentSpanLimit)
            {
                IList<CapabilityItem> dualCapabilityItems = CalculateCapability(segment.LOMode, segment.PreAmpModeSetting);
                IList<CapabilityItem> capabilityItems = base.CalculateCapability(segment.LOMode, segment.PreAmpModeSetting);
                double centerFreq = dualCapabilityItems[breakCount].Frequency;

                for (int i = 0; i < capabilityItems.Count - 1; i++)
                {
                    if (capabilityItems[i].Frequency <= centerFreq && capabilityItems[i + 1].Frequency > centerFreq)
                    {
                        return i;
                    }
                }
                return (capabilityItems.Count - 1);
            }

            return base.GetBandBreakIndex(segment, breakCount);
        }

        /// <summary>Performs a sweep setup.</summary>
        /// <param name="startFrequency">RF sweep start frequency.</param>
        /// <param name="stopFrequency">RF sweep stop frequency.</param>
        /// <param name="sweepTime">total sweep time, where 0 indicates free-run mode.</param>
        /// <param name="nBuckets">number of ADC buckets in the sweep.</param>
        /// <remarks>Subclass support for this method is optional.</remarks>
        public override void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets)
        {
            throw new Exception(string.Format("YTOSynthesizer::SetupSweep() Cannot execute on this object"));
        }

        /// <summary>Tunes the local oscillator to the specified center frequency.</summary>
        /// <param name="centerFrequency">LO center frequency.</param>
        public override void Tune(double centerFrequency)
        {
            throw new Exception(string.Format("YTOSynthesizer::Tune() Cannot execute on this object"));
        }

        /// <summary>Tunes the local oscillator to the specified center frequency, using the specified LO mode.</summary>
        /// <param name="centerFrequency">LO center frequency.</param>
        /// <param name="loMode">LO mode specification.</param>
        public override void Tune(double centerFrequency, LOMode loMode)
        {
            throw new Exception(string.Format("YTOSynthesizer::Tune() Cannot execute on this object"));
        }

        /// <summary>
        /// Makes the data acquisition LO segment of each sweep segment from the factors row of
        /// its band break (harmonic, RF band). Dual-loop modes run single-loop wide while dual
        /// loop is disabled; the maximum sweep rate is the fundamental rate of the LO mode times
        /// the harmonic.
        /// </summary>
        /// <param name="segments">The sweep segments; their LO segments are replaced.</param>
        public override void PreviewFullSweep(List<SweepSegmentInfo> segments)
        {
            foreach (SweepSegmentInfo seg in segments)
            {
                seg.LOSegments.Clear();

                InternalTable factors = SegmentBandFactors(seg);

                LOMode loMode = seg.LOMode;
                if (!sm_DualLoopEnabled && Synthesizer.DualLoop(loMode))
                {
                    loMode = LOMode.SingleWide;
                }

                YTOSynthLODataAcqSegment loSegment = new YTOSynthLODataAcqSegment(seg.NBuckets, SegmentIFFreq(factors), factors.LOHarmonic, loMode);
                loSegment.LOBandIndex = seg.BandBreakIndex;
                loSegment.RFBand = factors.RFBand;
                loSegment.MaximumSweepRate = MaxFundamentalSweepRate(loMode, GateMethod.FullGate == GateMethod) * Math.Max(1, Math.Abs(factors.LOHarmonic));

                AddDataAcqSegment(seg, loSegment);
            }
        }

        /// <summary>The segment page is programmed by the synthesizer revisions.</summary>
        protected override void ProgramSegmentPage()
        {
            throw new Exception(string.Format("YTOSynthesizer::ProgramSegmentPage() Cannot execute on this object"));
        }

        /// <summary>
        /// The maximum fundamental sweep rate (YTOLOMaxFundamentalSweepRates) of an LO mode:
        /// SingleSlow SLN, DualSlow DLN, DualWide DLW and any other mode SLW; the single-loop
        /// modes take their gated-LO rate when gated.
        /// </summary>
        private static double MaxFundamentalSweepRate(LOMode loMode, bool gated)
        {
            double rate;

            switch (loMode)
            {
                case LOMode.SingleSlow:
                    rate = gated ? sm_MaxFundamentalGatedLOSweepRateSLN : sm_MaxFundamentalSweepRateSLN;
                    break;
                case LOMode.DualSlow:
                    rate = sm_MaxFundamentalSweepRateDLN;
                    break;
                case LOMode.DualWide:
                    rate = sm_MaxFundamentalSweepRateDLW;
                    break;
                default:
                    rate = gated ? sm_MaxFundamentalGatedLOSweepRateSLW : sm_MaxFundamentalSweepRateSLW;
                    break;
            }
            return rate;
        }
#if !FIRMWARE_1_65
        public virtual YTOSynthLODataAcqSegment OffsetLoopTuneAndLock(double LOTuneFreq, int SRDBiasDACval)
        {
            throw new Exception(string.Format("YTOSynthesizer::OffsetLoopTuneAndLock() Cannot execute on this object"));
        }

        /// <summary>
        /// Alter the HW settings for the offset loop to the Recommended segment settings
        /// basically reset to its defaulted values asnd leaves the loop untuned.
        /// </summary>
        public virtual void OffsetLoopRestore()
        {
            throw new Exception(string.Format("YTOSynthesizer::OffsetLoopRestore() Cannot execute on this object"));
        }

        public virtual int ZeroMLIntegratorVoltage()
        {
            throw new Exception(string.Format("YTOSynthesizer::ZeroMLIntegratorVoltage() Cannot execute on this object"));
        }

        /// <param name="vector"></param>
        /// <param name="dacCenter"></param>
        /// <param name="dacInc"></param>
        /// <param name="volts"></param>
        /// <returns></returns>
        public virtual ushort SRDBiasDACPeakNext(int vector, int dacCenter, int dacInc, ref double volts)
        {
            throw new Exception(string.Format("YTOSynthesizer::SRDBiasDACPeakNext() Cannot execute on this object"));
        }

        /// <param name="dacIncrement"></param>
        /// <param name="dacMid"></param>
        /// <param name="centerOlIfVolts"></param>
        /// <returns></returns>
        public virtual ushort CenterSRDBiasDAC(int dacIncrement, ref ushort dacMid, ref double centerOlIfVolts)
        {
            throw new Exception(string.Format("YTOSynthesizer::CenterSRDBiasDAC() Cannot execute on this object"));
        }

        /// <param name="dacVal"></param>
        /// <param name="dacExcursion"></param>
        /// <param name="maxOlIfVolts"></param>
        /// <returns></returns>
        public virtual ushort PeakSRDBiasDAC(int dacVal, int dacExcursion, ref double maxOlIfVolts)
        {
            throw new Exception(string.Format("YTOSynthesizer::PeakSRDBiasDAC() Cannot execute on this object"));
        }

        /// <param name="dacVal"></param>
        /// <param name="dacExcursion"></param>
        /// <param name="minOlIfVolts"></param>
        /// <returns></returns>
        public virtual ushort PitSRDBiasDAC(int dacVal, int dacExcursion, ref double minOlIfVolts)
        {
            throw new Exception(string.Format("YTOSynthesizer::PitSRDBiasDAC() Cannot execute on this object"));
        }

        /// <param name="dacInc"></param>
        /// <returns></returns>
        public virtual ushort SRDBiasDACRoughPit(int dacInc)
        {
            throw new Exception(string.Format("YTOSynthesizer::SRDBiasDACRoughPit() Cannot execute on this object"));
        }

        /// <param name="offsetFreq"></param>
        /// <returns></returns>
        public virtual byte SRDBiasDACValue(double offsetFreq)
        {
            throw new Exception(string.Format("YTOSynthesizer::SRDBiasDACValue() Cannot execute on this object"));
        }

        public virtual bool SRDBiasDACCoefficientsValid(double[] dacValues, bool searchRight)
        {
            throw new Exception(string.Format("YTOSynthesizer::SRDBiasDACCoefficientsValid() Cannot execute on this object"));
        }

        /// <returns></returns>
        public virtual double CalculateTuneVoltage()
        {
            throw new Exception(string.Format("YTOSynthesizer::CalculateTuneVoltage() Cannot execute on this object"));
        }

        /// <summary>
        /// Return lower and upper MLIF limits when required by the specified LO range
        /// </summary>
        /// <param name="loStart"></param>
        /// <param name="loStop"></param>
        /// <param name="lowerLimit"></param>
        /// <param name="upperLimit"></param>
        /// <returns></returns>
        public static LOSpurCtrl GetMLIFLimits(double loStart, double loStop, ref double lowerLimit, ref double upperLimit)
        {
            LOSpurCtrl spurCtrl = null;

            // first get the defaulted MLIF limits
            GetDefaultedMLIFLimits(ref lowerLimit, ref upperLimit);

            if (sm_SpurAvoidance && null != sm_LOFreqSpurTable)
            {
                Monitor.Enter(sm_LOFreqSpurTable);
                try
                {
                    if (sm_MaxLOSpurFreq >= loStart && sm_MinLOSpurFreq <= loStop)
                    {
                        foreach (FreqSpurData spurData in sm_LOFreqSpurTable)
                        {
                            if (spurData.stopSpurFreq >= loStart && spurData.startSpurFreq <= loStop)
                            {
                                if (spurData.loMLIFlimit >= 0)
                                {
                                    lowerLimit = spurData.loMLIFlimit;
                                }
                                if (spurData.hiMLIFlimit >= 0)
                                {
                                    upperLimit = spurData.hiMLIFlimit;
                                }

                                spurCtrl = InitNewSpurCtrl(spurData);
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(sm_LOFreqSpurTable);
                }
            }

            return spurCtrl;
        }

        /// <summary>
        /// Returns the defualted MLIF limits
        /// </summary>
        /// <param name="lowerLimit"></param>
        /// <param name="upperLimit"></param>
        public static void GetDefaultedMLIFLimits(ref double lowerLimit, ref double upperLimit)
        {
            try
            {
                Monitor.Enter(sm_MLIFOffsetFreqHandler);
                lowerLimit = sm_MLIFLowerLimit;
                upperLimit = sm_MLIFUpperLimit;
                Monitor.Exit(sm_MLIFOffsetFreqHandler);
            }
            catch
            {
                lowerLimit = sm_MLIFLowerLimit;
                upperLimit = sm_MLIFUpperLimit;
            }
        }

        /// <summary>
        /// Return a if the specifie range is within SpurRange using the supplied 
        /// MLIF center and span to determin the limits.  The spur control parameter 
        /// may be NULL if not in a SpurRange.
        /// </summary>
        /// <param name="mlifCenter"></param>
        /// <param name="halfSpan"></param>
        public static LOSpurCtrl MLIFinSpurRange(double mlifCenter, double halfSpan, ref double lowerLimit, ref double upperLimit)
        {
            LOSpurCtrl spurCtrl = null;

            // first see if its spur avoidance testing

            if (sm_SpurAvoidance && null != sm_MLIFreqSpurTable)
            {
                Monitor.Enter(sm_MLIFreqSpurTable);
                try
                {
                    if (sm_MaxMLIFSpurFreq >= (mlifCenter - halfSpan) && sm_MinMLIFSpurFreq <= (mlifCenter + halfSpan))
                    {
                        foreach (FreqSpurData spurData in sm_MLIFreqSpurTable)
                        {
                            if (spurData.stopSpurFreq >= (mlifCenter - halfSpan) && spurData.startSpurFreq <= (mlifCenter + halfSpan))
                            {
                                if (spurData.loMLIFlimit >= 0)
                                {
                                    lowerLimit = spurData.loMLIFlimit;
                                }
                                if (spurData.hiMLIFlimit >= 0)
                                {
                                    upperLimit = spurData.hiMLIFlimit;
                                }

                                spurCtrl = InitNewSpurCtrl(spurData);
                                break;
                            }
                        }
                    }
                }                
                finally
                {
                    Monitor.Exit(sm_MLIFreqSpurTable);
                }
            }

            return spurCtrl;
        }

        /// <summary>
        /// Returns the no MLIF limits and No controls
        /// </summary>
        /// <param name="lowerLimit"></param>
        /// <param name="upperLimit"></param>
        /// <returns></returns>
        public static LOSpurCtrl GetNoControlSpurData(ref double lowerLimit, ref double upperLimit)
        {
            LOSpurCtrl spurCtrl = new LOSpurCtrl();

            spurCtrl.MLIFfilter = -1;
            spurCtrl.MLLockAngle = -1;
            spurCtrl.OLLockAngle = -1;
            spurCtrl.MLPhaseDetGainDLN = -1;
            spurCtrl.MLPhaseDetGainDLW = -1;

            lowerLimit = sm_MLIFLowerLimit;
            upperLimit = sm_MLIFUpperLimit;

            return spurCtrl;
        }

        /// <summary>
        /// Returns the pre sweep time by LoMode
        /// </summary>
        /// <param name="loMode"></param>
        /// <returns></returns>
        public static double GetPreSweepTime(LOMode loMode)
        {
            double presweepTimeMs = 0;
            switch (loMode)
            {
                case LOMode.SweptSingle:
                    //SLN:
                    presweepTimeMs = sm_PreSweepTimeSLN;
                    break;
                case LOMode.SweptStepsSingle:
                    //SLW:
                    presweepTimeMs = sm_PreSweepTimeSLW;
                    break;
                case LOMode.DualSingle:
                    //DLN:
                    presweepTimeMs = sm_PreSweepTimeDLN;
                    break;
                case LOMode.Dual:
                    //DLW
                    presweepTimeMs = sm_PreSweepTimeDLW;
                    break;
            }
            return presweepTimeMs;
        }

        /// <summary>
        /// Settup the advanced alignment records
        /// </summary>
        /// <param name="alignment"></param>
        public virtual void SetupAlignmentEventHandler(YTOSynthAlignments alignment)
        {
            throw new Exception(string.Format("YTOSynthesizer::SetupAlignmentEventHandler() Cannot execute on this object"));
        }
#endif

        #region Private Methods
        /// <summary>Binds the band break and internal factor tables for the current configuration.</summary>
        protected override void BindDataTables()
        {
            HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState mixerState =
                HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.Normal;

            if (null != SoftwarePreselection)
            {
                mixerState = SoftwarePreselection.ImageShift;
            }

            if (SpecifyLOFreqs)
            {
                m_bandBreakDict = sm_LOBandBreaksDict;
                m_InternalBandFactors = sm_SynthFactorsLOFreqDict;
            }
            else if (ExternalMixingEnabled)
            {
                ExtMixBandInfo bandInfo = RetrieveMixerBandTable(ExternalMixerSetup, CurrentIFreq, ReverseMixingMode);

                if (null != bandInfo)
                {
                    m_ExtMixBandInfo = bandInfo;
                    m_bandBreakDict = m_ExtMixBandInfo.FreqBandInfo;
                    m_InternalBandFactors = m_ExtMixBandInfo.IntTableInfo;

                    m_BandMapper.Clear();
                }
            }
            else if (PSFreqsInEffect) //[if restricted PS Band Break frequencies are to be used]
            {
                    m_bandBreakDict = sm_NarrowBandBreaksWithPSDict;
                    m_InternalBandFactors = sm_SynthFactorsWithPSDict;
            }
            else
            {
                if (HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate == mixerState)
                {
                    if (NarrowBandIFreq == m_CurrentIFreq)
                    {
                        m_bandBreakDict = sm_AlternateNarrowBandBreaksDict;
                    }
                    else if (FortyMHzIFBWIFFreq == m_CurrentIFreq)
                    {
                        m_bandBreakDict = sm_Alternate40MHzIFBWBandBreaksDict;
                    }
                    else if (WideBandIFreq == m_CurrentIFreq)
                    {
                        m_bandBreakDict = sm_AlternateWideBandBreaksDict;
                    }
                    else if (UltraWideBandIFreq == m_CurrentIFreq)
                    {
                        m_bandBreakDict = sm_AlternateUltraWideBandBreaksDict;
                    }
                    else if (DualUltraWideBandIFreq == m_CurrentIFreq)
                    {
                        m_bandBreakDict = sm_AlternateDualUltraWideBandBreaksDict;
                    }
                    else
                    {
                        PhysicsTrace.Trace(TraceEventType.Critical, string.Format("YTOSynthesizer::BindDataTables(), Illegal value: m_CurrentIFreq = {0}\n", m_CurrentIFreq));
                        m_CurrentIFreq = NarrowBandIFreq;
                        m_bandBreakDict = sm_AlternateNarrowBandBreaksDict;
                    }
                    m_InternalBandFactors = sm_SynthFactorsAlternateDict;
                }
                else
                {
                    if (NarrowBandIFreq == m_CurrentIFreq)
                    {
                        m_bandBreakDict = sm_NarrowBandBreaksDict;
                    }
                    else if (FortyMHzIFBWIFFreq == m_CurrentIFreq)
                    {
                        m_bandBreakDict = sm_40MHzIFBWBandBreaksDict;
                    }
                    else if (WideBandIFreq == m_CurrentIFreq)
                    {
                        m_bandBreakDict = sm_WideBandBreaksDict;
                    }
                    else if (UltraWideBandIFreq == m_CurrentIFreq)
                    {
                        m_bandBreakDict = sm_UltraWideBandBreaksDict;
                    }
                    else if (DualUltraWideBandIFreq == m_CurrentIFreq)
                    {
                        m_bandBreakDict = sm_DualUltraWideBandBreaksDict;
                    }
                    else
                    {
                        PhysicsTrace.Trace(TraceEventType.Critical, string.Format("YTOSynthesizer::BindDataTables(), Illegal value: m_CurrentIFreq = {0}\n", m_CurrentIFreq));
                        m_CurrentIFreq = NarrowBandIFreq;
                        m_bandBreakDict = sm_NarrowBandBreaksDict;
                    }
                    m_InternalBandFactors = sm_SynthFactorsDict;
                }

                if (NarrowBandIFreq == m_CurrentIFreq)
                {
                    switch (mixerState)
                    {
                        case HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.Normal:
                            m_bandBreakDict = sm_NarrowBandBreaksDict;
                            m_BandMapper.AddBand(HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.Normal, sm_NarrowBandBreaksDict, sm_SynthFactorsDict);
                            m_BandMapper.AddBand(HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate, sm_AlternateNarrowBandBreaksDict, sm_SynthFactorsAlternateDict);
                            break;

                        case HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate:
                            m_bandBreakDict = sm_AlternateNarrowBandBreaksDict;
                            break;

                        default:
                            throw new Exception("No band break table for YTO LO software preselector mixer state");
                    }
                }

                FilterBandTable();
            }
            
            m_BandTableStale = false;
        }

        /// <summary>Return the first indexed for internal table</summary>
        protected override int FirstIndexForRFBand(int rfBand)
        {
            if (m_BandTableStale)
            {
                BindDataTables();
            }

            return m_InternalBandFactors.FirstIndexForRFBand(rfBand);
        }

        /// <summary>Return the last indexed for internal table</summary>
        protected override int LastIndexForRFBand(int rfBand)
        {
            if (m_BandTableStale)
            {
                BindDataTables();
            }

            return m_InternalBandFactors.LastIndexForRFBand(rfBand);
        }

        /// <summary>Used by FilterBandTable</summary>
        protected override Dictionary<int, BandBreakInfo> BandBreaksHt(double IFFreq)
        {
            Dictionary<int, BandBreakInfo> bandBreakDict = null;

            if (ExternalMixingEnabled)
            {
                if (null != m_ExtMixBandInfo)
                {
                    bandBreakDict = m_ExtMixBandInfo.FreqBandInfo;
                }
            }
            else if (PSFreqsInEffect)   //Determine if restricted PS Frequencies are to be used
            {
                bandBreakDict = sm_NarrowBandBreaksWithPSDict;
            }
            else if (NarrowBandIFreq == IFFreq)
            {
                bandBreakDict = sm_NarrowBandBreaksDict;
            }
            else if (FortyMHzIFBWIFFreq == IFFreq)
            {                               
                    bandBreakDict = sm_40MHzIFBWBandBreaksDict;      
            }
            else if (WideBandIFreq == IFFreq)
            {
                bandBreakDict = sm_WideBandBreaksDict;
            }
            else if (UltraWideBandIFreq == IFFreq)
            {
                bandBreakDict = sm_UltraWideBandBreaksDict;
            }
            else if (DualUltraWideBandIFreq == IFFreq)
            {
                bandBreakDict = sm_DualUltraWideBandBreaksDict;
            }

            return bandBreakDict;
        }

        protected override bool CheckBandBreaksAgainstOptions(int index, string tableName)
        {
            bool canDo = true;
            PathModelOptions pathModelOptions = PathModelOptions.Instance;

            if (pathModelOptions.IsOption("550"))
            {
                canDo = (7 >= index);
            }
            else if (pathModelOptions.IsOption("540"))
            {
                canDo = (6 >= index);
            }
            else if (pathModelOptions.IsOption("526"))
            {
                canDo = (5 >= index);
            }
            else if (pathModelOptions.IsOption("513") || pathModelOptions.IsOption("514"))
            {
                canDo = (3 >= index);
            }
            else if (pathModelOptions.IsOption("508") || pathModelOptions.IsOption("507") || pathModelOptions.IsOption("506"))
            {
                canDo = (2 >= index);
            }
            else if (pathModelOptions.IsOption("503") || pathModelOptions.IsOption("504"))
            {
                canDo = (1 >= index);
            }
            else
            {
                canDo = (7 >= index);
            }


            return canDo;
        }

        /// <summary>Applies overrides to the defaulted band priorities</summary>
        /// <param name="index"></param>
        /// <param name="priority"></param>
        protected override int SetPriority(int index, int priority)
        {
            int retPriority = priority;

            // Using BandLock (not LOBandLock):
            if (-1 != BandLock && !ExternalMixingEnabled)
            {
                int nullCount = LONullingSupported ? 1 : 0;

                int psCount = 0;
                if (PSFreqsInEffect && LONullingSupported)  //to use user defined freqs (without secondary munging)
                {
                    psCount = 14;
                }
                else if (PSFreqsInEffect && !LONullingSupported)    //to use user defined freqs (without secondary munging)
                {
                    psCount = 15;
                }

                if (1 == BandLock && (index == (nullCount + psCount)))
                {
                    if (index == priority)
                    {
                        retPriority = priority + 1;
                    }
                }
                else if ((2 == BandLock) && (index == (1 + nullCount + psCount)))
                {
                    if (index == priority)
                    {
                        retPriority = priority + 1;
                    }
                }
                else if ((3 == BandLock) && (index == (2 + nullCount + psCount)))
                {
                    if (index == priority)
                    {
                        retPriority = priority + 1;
                    }
                }
                else if ((4 == BandLock) && (index == (3 + nullCount + psCount)))
                {
                    if (index == priority)
                    {
                        retPriority = priority + 1;
                    }
                }
                else if ((5 == BandLock) && (index == (4 + nullCount + psCount)))
                {
                    if (index == priority)
                    {
                        retPriority = priority + 1;
                    }
                }
                else if ((6 == BandLock) && (index == (5 + nullCount + psCount)))
                {
                    if (index == priority)
                    {
                        retPriority = priority + 1;
                    }
                }
                else if ((0 == BandLock) && (index == (nullCount + psCount)))
                {
                    if (index == (priority + 1))
                    {
                        retPriority = priority - 1;
                    }
                }
                else if ((1 == BandLock) && (index == (1 + nullCount + psCount)))
                {
                    if (index == (priority + 1))
                    {
                        retPriority = priority - 1;
                    }
                }
                else if ((2 == BandLock) && (index == (2 + nullCount + psCount)))
                {
                    if (index == (priority + 1))
                    {
                        retPriority = priority - 1;
                    }
                }
                else if ((3 == BandLock) && (index == (3 + nullCount + psCount)))
                {
                    if (index == (priority + 1))
                    {
                        retPriority = priority - 1;
                    }
                }
                else if ((4 == BandLock) && (index == (4 + nullCount + psCount)))
                {
                    if (index == (priority + 1))
                    {
                        retPriority = priority - 1;
                    }
                }
                else if ((5 == BandLock) && (index == (5 + nullCount + psCount)))
                {
                    if (index == (priority + 1))
                    {
                        retPriority = priority - 1;
                    }
                }
            }
            return retPriority;
        }

        protected override double BandLockAdjustStopHz(int index)
        {
            double upperAdjust = 0.0;

            // Using BandLock (not LOBandLock):
            if (-1 != BandLock && !ExternalMixingEnabled)
            {
                int nullCount = LONullingSupported ? 1 : 0;

                int psCount = 0;
                if (PSFreqsInEffect && LONullingSupported)  //to use user defined freqs (without 1-N munging)
                {
                    psCount = 14;
                }
                else if (PSFreqsInEffect && !LONullingSupported)    //to use user defined freqs (without N munging)
                {
                    psCount = 15;
                }

                if ((0 == BandLock) && (index == (nullCount + psCount)))
                {
                    upperAdjust = SSM_CLK;
                }
                else if ((1 == BandLock) && (index == (1 + nullCount + psCount)))
                {
                    upperAdjust = SSM_CLK;
                }
                else if ((2 == BandLock) && (index == (2 + nullCount + psCount)))
                {
                    upperAdjust = SSM_CLK;
                }
                else if ((3 == BandLock) && (index == (3 + nullCount + psCount)))
                {
                    upperAdjust = SSM_CLK;
                }
                else if ((4 == BandLock) && (index == (4 + nullCount + psCount)))
                {
                    upperAdjust = SSM_CLK;
                }
                else if ((5 == BandLock) && (index == (5 + nullCount + psCount)))
                {
                    upperAdjust = SSM_CLK;
                }
            }
            return upperAdjust;
        }

        protected override double BandLockAdjustStartHz(int index)
        {
            double lowerAdjust = 0.0;

            // Using BandLock (not LOBandLock):
            if (-1 != BandLock && !ExternalMixingEnabled)
            {
                int nullCount = LONullingSupported ? 1 : 0;

                int psCount = 0;
                if (PSFreqsInEffect && LONullingSupported)  //to use user defined freqs (without 1-N munging)
                {
                    psCount = 14;
                }
                else if (PSFreqsInEffect && !LONullingSupported)    //to use user defined freqs (without N munging)
                {
                    psCount = 15;
                }

                if ((1 == BandLock) && (index == (1 + nullCount + psCount)))
                {
                    lowerAdjust = YTOLOMaxMLIFreq;
                }
                else if ((2 == BandLock) && (index == (2 + nullCount + psCount)))
                {
                    lowerAdjust = SSM_CLK;
                }
                else if ((3 == BandLock) && (index == (3 + nullCount + psCount)))
                {
                    lowerAdjust = SSM_CLK;
                }
                else if ((4 == BandLock) && (index == (4 + nullCount + psCount)))
                {
                    lowerAdjust = SSM_CLK;
                }
                else if ((5 == BandLock) && (index == (5 + nullCount + psCount)))
                {
                    lowerAdjust = SSM_CLK;
                }
                else if ((6 == BandLock) && (index == (6 + nullCount + psCount)))
                {
                    lowerAdjust = SSM_CLK;
                }
            }

            return lowerAdjust;
        }

        protected override double ExtraReachForOption()
        {
            double extraReach = 0.0;

            if (!ExternalMixingEnabled)
            {
                extraReach = 0.7e9;
                PathModelOptions pathModelOptions = PathModelOptions.Instance;
                if (pathModelOptions.IsOption("526"))
                {
                    extraReach = 1.2e9;
                }
                else if (pathModelOptions.IsOption("550"))
                {
                    extraReach = 1.2e9;
                }
                else if (pathModelOptions.IsOption("513") || pathModelOptions.IsOption("514"))
                {
                    extraReach = 0.2e9;
                }
                else if (pathModelOptions.IsOption("508") || pathModelOptions.IsOption("503") || pathModelOptions.IsOption("504"))
                {
                    extraReach = YTOLOMaxMLIFreq;      //experimentally confirmed to be 0.1 GHz, aka 100 MHz
                }
            }
            return extraReach;
        }

        protected override ExtMixBandInfo BuildExternalMixerBandTable(DerivedMixerSetup mixerSetup, double ifFreq, bool reverseMixing)
        {
            ExtMixBandInfo bandInfo = new ExtMixBandInfo();
            bandInfo.IFreqInfo = ifFreq;

            bandInfo.FreqBandInfo = new Dictionary<int, BandBreakInfo>();
            bandInfo.IntTableInfo = new InternalTableContainer();
            // Assert defaults and bias against violations
            GetDefaultedMixerSetup(mixerSetup);

            BuildYTOPLLBandTables(mixerSetup, bandInfo, reverseMixing);

            return bandInfo;
        }

        protected override void LockExternalMixingBandTables()
        {
            if (null != sm_ExternalMixingBandTableHt)
            {
                Monitor.Enter(sm_ExternalMixingBandTableHt);
            }
        }
        protected override void UnlockExternalMixingBandTables()
        {
            if (null != sm_ExternalMixingBandTableHt)
            {
                Monitor.Exit(sm_ExternalMixingBandTableHt);
            }
        }
        #region Restricted band break frequencies used for fixed test signal frequencies

        /// <summary>Called when the restricted narrow band break table changes</summary>
        protected void NarrowBandBreaksWithPSRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_NarrowBandBreaksWithPSDict, e, "LO_DLoopNarrowIFBandBreaksWithPS", false, 0);
        }

        /// <summary>Called when the restricted internal factors table changes</summary>
        protected void SynthInternalFactorsWithPSRowChanged(object sender, SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_SynthFactorsWithPSDict, e, 0);
        }

        #endregion

        /// <summary>Updates the cached internal table row for a changed synthesizer factors entry.</summary>
        private void SynthFactorsRowChanged(InternalTableContainer ht, SynthCalFileChangedEventArgs e, int deleteBand)
        {
            int index = e.Index;

            if (deleteBand != index)
            {
                if (0 <= deleteBand && index > deleteBand)
                {
                    index--;
                }

                InternalTable internalTable;
                if (ht.ContainsKey(index))
                {
                    // Modify the cached row entries
                    internalTable = ht[index];
                }
                else
                {
                    // Add a new row
                    internalTable = new InternalTable();

                    ht.Add(index, internalTable);

                    // Set the index of the row.
                    internalTable.Index = index;
                }

                internalTable.LOHarmonic = e.Value.getLOHarmonic();
                internalTable.RFBand = e.Value.getRFBand();

                m_newInternalTable = true;
            }
        }

        /// <summary>This method is called by clients interested in BandBreaks rowChanged.</summary>
        private void NarrowBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_NarrowBandBreaksDict, e, "LO_DLoopNarrowIFBandBreaks", false, LONullingSupported ? -1 : 0);
        }

        /// <summary>This method is called by clients interested in BandBreaks rowChanged.</summary>
        private void NarrowBandAlternateBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_AlternateNarrowBandBreaksDict, e, "LO_DLoop_A_NarrowIFBandBreaks", false, LONullingSupported ? -1 : 0);
        }

        /// <summary>This method is called by clients interested in BandBreaks rowChanged.</summary>
        private void FortyMHzIFBWBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_40MHzIFBWBandBreaksDict, e, "LO_DLoop40MHzIFBWBandBreaks", false, LONullingSupported ? -1 : 0);
        }

        /// <summary>This method is called by clients interested in BandBreaks rowChanged.</summary>
        private void FortyMHzAlternateIFBWBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_Alternate40MHzIFBWBandBreaksDict, e, "LO_DLoop_A_40MHzIFBWBandBreaks", false, LONullingSupported ? -1 : 0);
        }

        /// <summary>This method is called by clients interested in BandBreaks rowChanged.</summary>
        private void WideBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_WideBandBreaksDict, e, "LO_DLoopWideIFBandBreaks", false, LONullingSupported ? -1 : 0);
        }

        /// <summary>This method is called by clients interested in BandBreaks rowChanged.</summary>
        private void WideAlternateBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_AlternateWideBandBreaksDict, e, "LO_DLoop_A_WideIFBandBreaks", false, LONullingSupported ? -1 : 0);
        }

        /// <summary>This method is called by clients interested in BandBreaks rowChanged.</summary>
        private void UltraWideBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_UltraWideBandBreaksDict, e, "LO_DLoopUltraWideIFBandBreaks", false, LONullingSupported ? -1 : 0);
        }

        /// <summary>This method is called by clients interested in BandBreaks rowChanged.</summary>
        private void DualUltraWideBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_DualUltraWideBandBreaksDict, e, "LO_DLoopDualUltraWideIFBandBreaks", false, LONullingSupported ? -1 : 0);
        }

        /// <summary>This method is called by clients interested in BandBreaks rowChanged.</summary>
        private void UltraWideAlternateBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_AlternateUltraWideBandBreaksDict, e, "LO_DLoop_A_UltraWideIFBandBreaks", false, LONullingSupported ? -1 : 0);
        }

        /// <summary>This method is called by clients interested in BandBreaks rowChanged.</summary>
        private void DualUltraWideAlternateBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_AlternateDualUltraWideBandBreaksDict, e, "LO_DLoop_A_DualUltraWideIFBandBreaks", false, LONullingSupported ? -1 : 0);
        }

        /// <summary>This method is called by clients interested in BandBreaks rowChanged.</summary>
        private void LOBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            switch (e.Index % 3)
            {
                case 0: // Row contains start LO freq
                    sm_ClipMinLOFreq = e.Value;
                    break;

                case 1: // Row contians stop LO freq
                    sm_ClipMaxLOFreq = e.Value;
                    break;

                default: // Clipping start/stop LO freqs are not needed
                    break;
            }
            BandBreaksRowChanged(sm_LOBandBreaksDict, e, "LO_DLoopBandBreaksLOFreq", true, -1);
        }

        /// <summary>This method is called by clients interested in SynthFactors rowChanged.</summary>
        private void SynthInternalFactorsRowChanged(object sender, SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_SynthFactorsDict, e, LONullingSupported ? -1 : 0);
        }

        /// <summary>This method is called by clients interested in SynthFactors rowChanged.</summary>
        private void SynthInternalFactorsAlternateRowChanged(object sender, SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_SynthFactorsAlternateDict, e, LONullingSupported ? -1 : 0);
        }

        /// <summary>This method is called by clients interested in SynthFactors rowChanged.</summary>
        private void SynthInternalFactorsLOFreqRowChanged(object sender, SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_SynthFactorsLOFreqDict, e, -1);
        }

        private void DualLoopEnableRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;
            if (index == DualLoopConsts.DualLoopEnabledIndex)
            {
                if (sm_DualLoopEnabled && 0.0 == value)
                {
                    sm_DualLoopEnabled = false;
                }
                else if (!sm_DualLoopEnabled && 0.0 != value)
                {
                    sm_DualLoopEnabled = true;
                }
            }
            else if (DualLoopConsts.SpurAvoidanceIndex == index)
            {
                if (sm_SpurAvoidance && 0.0 == value)
                {
                    sm_SpurAvoidance = false;
                }
                else if (!sm_SpurAvoidance && 0.0 != value)
                {
                    sm_SpurAvoidance = true;
                }
            }
        }

        private void MaxSweepRatesRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            switch (index)
            {
                case DualLoopConsts.SLW_SweepRateIndex:
                    sm_MaxFundamentalSweepRateSLW = value;
                    sm_SweepHopBreakPoint = LoadTimerHopValue * value;
                    break;
                case DualLoopConsts.SLW_GateSweepRateIndex:
                    sm_MaxFundamentalGatedLOSweepRateSLW = value;
                    break;
                case DualLoopConsts.SLN_SweepRateIndex:
                    sm_MaxFundamentalSweepRateSLN = value;
                    break;
                case DualLoopConsts.SLN_GateSweepRateIndex:
                    sm_MaxFundamentalGatedLOSweepRateSLN = value;
                    break;
                case DualLoopConsts.DLW_SweepRateIndex:
                    sm_MaxFundamentalSweepRateDLW = value;
                    break;
                case DualLoopConsts.DLN_SweepRateIndex:
                    sm_MaxFundamentalSweepRateDLN = value;
                    break;
                case DualLoopConsts.DLN_GateSweepRateIndex:
                    break;
            }
        }

        private void MLIFOffsetFreqRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            switch (index)
            {
                case DualLoopConsts.MLIFLowerLimitIndex:
                    Monitor.Enter(sm_MLIFOffsetFreqHandler);
                    sm_MLIFLowerLimit = value;
                    Monitor.Exit(sm_MLIFOffsetFreqHandler);
                    break;
                case DualLoopConsts.MLIFUpperLimitIndex:
                    Monitor.Enter(sm_MLIFOffsetFreqHandler);
                    sm_MLIFUpperLimit = value;
                    Monitor.Exit(sm_MLIFOffsetFreqHandler);
                    break;
            }
        }

        private void MLIFreqSpurTableRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // First, add the complete LO and MLIF spur data in an unordered structure
            SpurTableRowChanged(sm_MLIFreqSpurs, 0, e);

            //only need to resort the MLIF list
            if (sm_MLIFreqSpurTable != null)
            {
                // Now, sort the MLIF data into the ordered list
                SortMLIFreqSpurTable();
            }

        }

        private void LOFreqSpurTableRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // First, add the complete LO and MLIF spur data in an unordered structure
            SpurTableRowChanged(sm_LOFreqSpurs, 1, e);

            //only need to resort the LO list
            if (sm_LOFreqSpurTable != null)
            {
                // Now, sort the LO data into the ordered list
                SortLOFreqSpurTable();
            }
        }

        private void LO4800MHzSpurDataRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // First, add the complete LO and MLIF spur data in an unordered structure
            SpurTableRowChanged(sm_LOFreqSpurs, 0, e);

            //only need to resort the LO list
            if (sm_LOFreqSpurTable != null)
            {
                // Now, sort the LO data into the ordered list
                SortLOFreqSpurTable();
            }
        }

        private void PreSweepTimeDataRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;
            switch (index)
            {
                case DualLoopConsts.SLNPreSweepTimeIndex:
                    sm_PreSweepTimeSLN = value;
                    break;
                case DualLoopConsts.SLWPreSweepTimeIndex:
                    sm_PreSweepTimeSLW = value;
                    break;
                case DualLoopConsts.DLNPreSweepTimeIndex:
                    sm_PreSweepTimeDLN = value;
                    break;
                case DualLoopConsts.DLWPreSweepTimeIndex:
                    sm_PreSweepTimeDLW = value;
                    break;
            }
        }

        private void PhaseAccumPresetDataRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;
            if (index == DualLoopConsts.PhaseAccumPresetMLIFFactorIndex)
            {
                sm_MLIFCardinalTestFactor = value;
            }
            else if (DualLoopConsts.PhaseAccumPresetFractionIndex == index)
            {
                sm_MLIFFractionTestLimit = value;
            }
        }

        /// <summary>
        /// Sort the list by start freq and update the min/max spur limits
        /// </summary>
        private void SortMLIFreqSpurTable()
        {
            double maxSpurFreq = YTOLOMaxMLIFreq;
            double minSpurFreq = YTOLOMinMLIFreq;

            Monitor.Enter(sm_MLIFreqSpurTable);
            try
            {
                sm_MLIFreqSpurTable.Clear();

                foreach (FreqSpurData spurData in sm_MLIFreqSpurs)
                {
                    // check for inverteed ranges in the table, if bad then disable spur avoidance
                    if (spurData.stopSpurFreq < spurData.startSpurFreq)
                    {
                        sm_SpurAvoidance = false;
                    }
                    // find insertion point
                    int insertIndex = 0;
                    for (int i = 0; i < sm_MLIFreqSpurTable.Count; i++)
                    {
                        if (spurData.startSpurFreq <= sm_MLIFreqSpurTable[i].startSpurFreq)
                        {
                            break;
                        }
                        insertIndex++;
                    }

                    // insert the sorted data
                    sm_MLIFreqSpurTable.Insert(insertIndex, spurData);
                    maxSpurFreq = sm_MLIFreqSpurTable[0].startSpurFreq;
                    minSpurFreq = sm_MLIFreqSpurTable[sm_MLIFreqSpurTable.Count - 1].stopSpurFreq;
                }
                sm_MinMLIFSpurFreq = maxSpurFreq;
                sm_MaxMLIFSpurFreq = minSpurFreq;

                sm_MLIFreqSpurTable.TrimExcess();
            }
            finally
            {
                Monitor.Exit(sm_MLIFreqSpurTable);
            }
        }
        private void SortLOFreqSpurTable()
        {
            double maxSpurFreq = MaxYTOLOFreq;
            double minSpurFreq = MinYTOLOFreq;

            Monitor.Enter(sm_LOFreqSpurTable);

            try
            {
                sm_LOFreqSpurTable.Clear();

                foreach (FreqSpurData spurData in sm_LOFreqSpurs)
                {
                    // check for inverteed ranges in the table, if bad then disable spur avoidance
                    if (spurData.stopSpurFreq < spurData.startSpurFreq)
                    {
                        sm_SpurAvoidance = false;
                    }
                    // find insertion point
                    int insertIndex = 0;
                    for (int i = 0; i < sm_LOFreqSpurTable.Count; i++)
                    {
                        if (spurData.startSpurFreq <= sm_LOFreqSpurTable[i].startSpurFreq)
                        {
                            break;
                        }
                        insertIndex++;
                    }

                    // insert the sorted data
                    sm_LOFreqSpurTable.Insert(insertIndex, spurData);
                    maxSpurFreq = sm_LOFreqSpurTable[0].startSpurFreq;
                    minSpurFreq = sm_LOFreqSpurTable[sm_LOFreqSpurTable.Count - 1].stopSpurFreq;
                }
                sm_MinLOSpurFreq = maxSpurFreq;
                sm_MaxLOSpurFreq = minSpurFreq;

                sm_LOFreqSpurTable.TrimExcess();
            }
            finally
            {
                Monitor.Exit(sm_LOFreqSpurTable);
            }
            }

        /// <summary>
        /// Intialize a freqSpurdata entry
        /// </summary>
        /// <returns></returns>
        private FreqSpurData InitNewSpurData()
        {
            return new FreqSpurData
            {
                loMLIFlimit = -1,
                hiMLIFlimit = -1,
                MLIFfilter = -1,
                MLLockAngle = -1,
                OLLockAngle = -1,
                MLPhaseDetGainDLN = -1,
                MLPhaseDetGainDLW = -1,
            };
        }

        /// <summary>
        /// Intialize a LOSpurCtrl entry
        /// </summary>
        /// <returns></returns>
        private static LOSpurCtrl InitNewSpurCtrl(FreqSpurData spurData)
        {
            return new LOSpurCtrl
            {
                MLIFfilter = spurData.MLIFfilter,
                MLLockAngle = spurData.MLLockAngle,
                OLLockAngle = spurData.OLLockAngle,
                MLPhaseDetGainDLN = spurData.MLPhaseDetGainDLN,
                MLPhaseDetGainDLW = spurData.MLPhaseDetGainDLW,
            };
        }

        private void SpurTableRowChanged(List<FreqSpurData> spurList, int listOffset, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            int spurDataIndex = (index / DualLoopConsts.FreqSpurElements) + listOffset;
            index %= DualLoopConsts.FreqSpurElements;

            // Get some working data to populate
            FreqSpurData spurData;

            while (spurList.Count <= spurDataIndex)
            {
                spurData = InitNewSpurData();

                spurList.Add(spurData);
            }

            spurData = spurList[spurDataIndex];

            double value = e.Value;

            switch (index)
            {
                case DualLoopConsts.SpurStartIndex:
                    spurData.startSpurFreq = value;
                    break;
                case DualLoopConsts.SpurStopIndex:
                    spurData.stopSpurFreq = value;
                    break;
                case DualLoopConsts.SpurMLIFLoIndex:
                    spurData.loMLIFlimit = value;
                    break;
                case DualLoopConsts.SpurMLIFHiIndex:
                    spurData.hiMLIFlimit = value;
                    break;
                case DualLoopConsts.SpurMLFilterIndex:
                    spurData.MLIFfilter = (int)value;
                    break;
                case DualLoopConsts.SpurMLLADACIndex:
                    spurData.MLLockAngle = (int)value;
                    break;
                case DualLoopConsts.SpurOLLADACIndex:
                    spurData.OLLockAngle = (int)value;
                    break;
                case DualLoopConsts.SpurSRDBiasDACIndex:
                    spurData.MLPhaseDetGainDLN = (int)value;
                    break;
                case DualLoopConsts.SpurMLPhaseDetGainDACIndex:
                    spurData.MLPhaseDetGainDLW = (int)value;
                    break;
            }
        }
        #endregion Private Methods
    }
}
