/*
 * Keeps the synthesizer's static band-break and internal-factor tables current from
 * calibration-file change events, and picks the active pair from the LO mode, IF, output path and
 * software preselector mixer state. That pair is used to map band-break indexes to harmonic bands
 * and to build sweep LO segments. The first instance to call Bind subscribes to every calibration
 * file; its handlers write static tables that all instances share. Init resets debug and
 * customer-spur controls, builds the spur-avoidance lists and loads the lockout ranges.
 * CalculateCapability and the stale flag decide when BindDataTables reselects tables.
 * External-mixer X mode tables are also built here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Linq;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.DataAccess;
using Agilent.SAPhysics.ExternalMixing;
using Agilent.SAPhysics.Interfaces.DriverWrappers;
using HADS.SigAcq;
using Keysight.Physics;

namespace HADS
{
    /// <summary>
    /// Most table state is static, so every instance reads the same band breaks, factors, spur
    /// lists and rate limits. Per-instance state is the current LO mode, the last seen mixer state,
    /// the band mapper and the HyraxBand flag. Tuning, sweeping and hardware entry points throw on
    /// this class.
    /// </summary>
    public class DDSSynthesizer : Synthesizer
    {
        #region Constants

        /// <summary>
        /// Derives from fPllRef = 400 MHz, fFirstCav = 8000 MHz.
        /// 
        /// fRefOut = (1600 MHz/M), 4 &lt;= M &lt; 63,
        /// M is a 6-bit divider
        /// </summary>
        public const double RefDivideX2Freq = 1600e6;
        /// <summary>
        /// The SSM clock of 50 MHz is exposed through SsmClockFreq. BandLockAdjustStartHz and
        /// BandLockAdjustStopHz also use it as the offset that widens the edge entry of a
        /// band-locked harmonic.
        /// </summary>
        protected const double SSM_CLK = 50.0e6;
        protected const double MinYTOLOFreq = 3500.0e6;
        protected const double MaxYTOLOFreq = 9000.0e6;

        #endregion

        #region Member Variables and Properties

        // LO Control Vars
        protected LOMode m_currLOMode = LOMode.WBPLLW;

        // Included for dynamic table update from cal file
        protected BasicCalFile.ItemChangedEventHandler m_GriffinInfoHandler = null;
        protected BasicCalFile.ItemChangedEventHandler m_ConfigOptionHandler = null;

        #region LO Band Values

        public override int LOBandLock
        {
            set
            {
                // The value assigned is ignored: every assignment stores -1 in the base property,
                // so the LO band can never be locked through this synthesizer.
                base.LOBandLock = -1;
            }
            get { return (base.LOBandLock); }
        }

        #endregion

        /// <summary>
        /// Only the setter is overridden. The IF bandwidth also sets the X-only spur effective
        /// bandwidth.
        /// </summary>
        public override double UserIFBW
        {
            set
            {
                m_UserIFBW = value;
                // The X-only spur effective bandwidth is half the user IF bandwidth, so a 40 MHz
                // IF bandwidth gives 20 MHz. HalfUserIFSpan and XOnly_EffectiveBW both read this
                // static field, so the last instance to set UserIFBW sets it for all instances.
                sm_SpurEffectiveBW_XOnly = (m_UserIFBW / 2.0);
            }
        }

        /// <summary>
        /// These limits start at 3.5 GHz and 9 GHz. LOYTOBandBreaksRowChanged overwrites them from
        /// every LO band-break row whose index modulo 5 is 0 or 1.
        /// </summary>
        public static double MinLOFreq { get { return sm_ClipMinLOFreq; } }
        public static double MaxLOFreq { get { return sm_ClipMaxLOFreq; } }

        public static double MinRefFreq { get { return sm_MinRefFreq; } }
        public static double MaxRefFreq { get { return sm_MaxRefFreq; } }

        /// <summary>
        /// These R divider limits, like the reference frequency limits above, are static fields
        /// with fixed initial values and no setter in this class.
        /// </summary>
        public static int MinRValue { get { return sm_MinRValue; } }
        public static int MaxRValue { get { return sm_MaxRValue; } }

        /// <summary>
        /// If the product of steps X Ssm frequency exceeds this value, the
        /// loop bandwidth will cause the loop to not settle
        /// so alternate methods must be used
        /// </summary>
        public static uint MaxStepCount { get { return 65535; } }

        /// <summary>
        /// Same value as SSM_CLK, exposed for callers outside the class hierarchy.
        /// </summary>
        public static double SsmClockFreq { get { return SSM_CLK; } }

        // Values used for spur analysis, if the spur's "effective bandwidth" is less than
        // the resolution bandwidth, the spur value returned will be in dBm / Hz
        public static double WBPLLW_EffectiveBW { get { return sm_SpurEffectiveBW_WBPLLW; } }
        public static double WBPLLN_EffectiveBW { get { return sm_SpurEffectiveBW_WBPLLN; } }
        public static double LNPLL_EffectiveBW { get { return sm_SpurEffectiveBW_LNPLL; } }
        /// <summary>
        /// This stays 0 until some instance sets UserIFBW. Until then, X-only spurs are evaluated
        /// with no extra bandwidth.
        /// </summary>
        public static double XOnly_EffectiveBW { get { return sm_SpurEffectiveBW_XOnly; } }

        /// <summary>
        /// Returns the same field as XOnly_EffectiveBW, which is half the user IF bandwidth.
        /// </summary>
        public static double HalfUserIFSpan { get { return sm_SpurEffectiveBW_XOnly; } }

        /// <summary>
        /// This is null unless ExternalMixingSupported was true when the first instance ran Bind.
        /// The lock and unlock helpers then skip their Monitor calls.
        /// </summary>
        protected override Hashtable ExternalMixingBandTables
        {
            get { return sm_ExternalMixingBandTableHt; }
        }

        protected enum FreqRef2400MHzLBWModes
        {
            Wide = 0,
            Narrow = 1
        }

        /// <summary>
        /// Rebinds the tables first if they are marked stale, so the highest band always comes from
        /// the factor container currently selected.
        /// </summary>
        private int HighestFreqBand
        {
            get
            {
                if (m_BandTableStale)
                {
                    BindDataTables();
                }
                // The container decides the highest RF band index. MapLOBandToHarmonicBand and
                // SetPriority use it as the upper bound of their band scans.
                return m_InternalBandFactors.HighestFreqBand;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Each static table is allocated only if it is still null. Tables filled by an earlier
        /// instance's calibration handlers therefore survive the creation of later instances. The
        /// calibration-change handlers fill these empty containers in place.
        /// </summary>
        public DDSSynthesizer()
        {
            // Dictionaries only reference types are used for the tables
            // in this platform.
            if (sm_LOXBandBreaksDict == null)
            {
                // Band-break tables are plain dictionaries keyed by band-break index. Factor
                // tables use InternalTableContainer, which also answers first and last index per
                // RF band.
                sm_LOXBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_LOXBandFactorsDict == null)
            {
                sm_LOXBandFactorsDict = new InternalTableContainer();
            }
            if (sm_LOYTOBandBreaksDict == null)
            {
                sm_LOYTOBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_LOYTOBandFactorsDict == null)
            {
                sm_LOYTOBandFactorsDict = new InternalTableContainer();
            }
            if (sm_YTO_UltraWideFactorsDict == null)
            {
                sm_YTO_UltraWideFactorsDict = new InternalTableContainer();
            }
            if (sm_XBand_UltraWideFactorsDict == null)
            {
                sm_XBand_UltraWideFactorsDict = new InternalTableContainer();
            }
            if (sm_YTO_OneGHzWideFactorsDict == null)
            {
                sm_YTO_OneGHzWideFactorsDict = new InternalTableContainer();
            }
            if (sm_YTO__A_OneGHzWideFactorsDict == null)
            {
                sm_YTO__A_OneGHzWideFactorsDict = new InternalTableContainer();
            }
            if (sm_XBand_OneGHzWideFactorsDict == null)
            {
                sm_XBand_OneGHzWideFactorsDict = new InternalTableContainer();
            }
            if (sm_XBand_A_OneGHzWideFactorsDict == null)
            {
                sm_XBand_A_OneGHzWideFactorsDict = new InternalTableContainer();
            }
            if (sm_XBand_A_DualUWBIFFactorsDict == null)
            {
                sm_XBand_A_DualUWBIFFactorsDict = new InternalTableContainer();
            }
            if (sm_XBand_A_UWBIFFactorsDict == null)
            {
                sm_XBand_A_UWBIFFactorsDict = new InternalTableContainer();
            }
            if (sm_NBIFXBandBreaksDict == null)
            {
                sm_NBIFXBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_MBIFXBandBreaksDict == null)
            {
                sm_MBIFXBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_WBIFXBandBreaksDict == null)
            {
                sm_WBIFXBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_UWBIFXBandBreaksDict == null)
            {
                sm_UWBIFXBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_DualUWBIFXBandBreaksDict == null)
            {
                sm_DualUWBIFXBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_XBandFactorsDict == null)
            {
                sm_XBandFactorsDict = new InternalTableContainer();
            }
            if (sm_NBIFX_A_BandBreaksDict == null)
            {
                sm_NBIFX_A_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_MBIFX_A_BandBreaksDict == null)
            {
                sm_MBIFX_A_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_WBIFX_A_BandBreaksDict == null)
            {
                sm_WBIFX_A_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_UWBIFX_A_BandBreaksDict == null)
            {
                sm_UWBIFX_A_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_DualUWBIFX_A_BandBreaksDict == null)
            {
                sm_DualUWBIFX_A_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_WBIFOUT_BandBreaksDict == null)
            {
                sm_WBIFOUT_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_WBIFOUTX_BandBreaksDict == null)
            {
                sm_WBIFOUTX_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_XBand_A_FactorsDict == null)
            {
                sm_XBand_A_FactorsDict = new InternalTableContainer();
            }
            if (sm_NBIFYTO_C_BandBreaksDict == null)
            {
                sm_NBIFYTO_C_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_NBIFX_C_BandBreaksDict == null)
            {
                sm_NBIFX_C_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_XBand_C_FactorsDict == null)
            {
                sm_XBand_C_FactorsDict = new InternalTableContainer();
            }
            if (sm_YTOBand_C_FactorsDict == null)
            {
                sm_YTOBand_C_FactorsDict = new InternalTableContainer();
            }
            if (sm_NBIFYTO_D_BandBreaksDict == null)
            {
                sm_NBIFYTO_D_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_NBIFX_D_BandBreaksDict == null)
            {
                sm_NBIFX_D_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_OneGHzWideX_BandBreaksDict == null)
            {
                sm_OneGHzWideX_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_OneGHzWideX_A_BandBreaksDict == null)
            {
                sm_OneGHzWideX_A_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_OneGHzWideYTOBandBreaksDict == null)
            {
                sm_OneGHzWideYTOBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_OneGHzWide_A_YTOBandBreaksDict == null)
            {
                sm_OneGHzWide_A_YTOBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_XBand_D_FactorsDict == null)
            {
                sm_XBand_D_FactorsDict = new InternalTableContainer();
            }
            if (sm_YTOBand_D_FactorsDict == null)
            {
                sm_YTOBand_D_FactorsDict = new InternalTableContainer();
            }
            if (sm_XBand_WBIFOUT_FactorsDict == null)
            {
                sm_XBand_WBIFOUT_FactorsDict = new InternalTableContainer();
            }
            if (sm_YTOBand_WBIFOUT_FactorsDict == null)
            {
                sm_YTOBand_WBIFOUT_FactorsDict = new InternalTableContainer();
            }
            if (sm_NBIFYTOBandBreaksDict == null)
            {
                sm_NBIFYTOBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_MBIFYTOBandBreaksDict == null)
            {
                sm_MBIFYTOBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_WBIFYTOBandBreaksDict == null)
            {
                sm_WBIFYTOBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_UWBIFYTOBandBreaksDict == null)
            {
                sm_UWBIFYTOBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_DualUWBIFYTOBandBreaksDict == null)
            {
                sm_DualUWBIFYTOBandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_YTOBandFactorsDict == null)
            {
                sm_YTOBandFactorsDict = new InternalTableContainer();
            }
            if (sm_NBIFYTO_A_BandBreaksDict == null)
            {
                sm_NBIFYTO_A_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_MBIFYTO_A_BandBreaksDict == null)
            {
                sm_MBIFYTO_A_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_WBIFYTO_A_BandBreaksDict == null)
            {
                sm_WBIFYTO_A_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_UWBIFYTO_A_BandBreaksDict == null)
            {
                sm_UWBIFYTO_A_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_DualUWBIFYTO_A_BandBreaksDict == null)
            {
                sm_DualUWBIFYTO_A_BandBreaksDict = new Dictionary<int, BandBreakInfo>();
            }
            if (sm_YTOBand_A_FactorsDict == null)
            {
                sm_YTOBand_A_FactorsDict = new InternalTableContainer();
            }
            // Both spur hashtables are keyed by the spur index as a string. The standard and
            // customer spur handlers fill them, and BuildDDSSpurList reads them.
            if (sm_StandardSpursToAvoid == null)
            {
                sm_StandardSpursToAvoid = new Hashtable();
            }
            if (sm_CustomerSpursToAvoid == null)
            {
                sm_CustomerSpursToAvoid = new Hashtable();
            }

            // By default we must require minimum capabilities
            m_Capabilities[0] = "DDS_EP1";
            // The three capability slots start with the minimum set. The base class or later code
            // may extend them.
            m_Capabilities[1] = "FixedTuned,Swept";
            m_Capabilities[2] = "CIA,XO,WBW,WBM";
            // The band mapper is per instance. BindDataTables fills it with the band-break and
            // factor tables for each mixer state, and RemapSegment and GetAlternateBands read it.
            m_BandMapper = new BandTableMapper();
        }

        #endregion

        #region Binding/Event Handlers
        /// <summary>
        /// Subscribes the calibration-file change handlers once per process lifetime of the
        /// connector, then turns off LO-frequency table mode. The base Bind runs first, so
        /// ExternalMixingSupported and other base state are available to the checks below.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // First instance gets registered to listen for cal file 
            // changed events.
            if (sm_DataTableEventsConnecter == null)
            {
                // The first bound instance becomes the connector. Later Bind calls skip all
                // subscriptions, and Shutdown clears the connector so the next Bind subscribes
                // again.
                sm_DataTableEventsConnecter = this;

                // New for external mixing support
                if (ExternalMixingSupported)
                {
                    // This hashtable backs ExternalMixingBandTables and is the object the external
                    // mixing lock helpers synchronize on.
                    sm_ExternalMixingBandTableHt = new Hashtable();
                }

                // Each file below is fetched by name and cast with 'as'. A missing file or one of
                // another type gives null and its subscription is skipped, which leaves the
                // matching static table as it was.
                Agilent.SAPhysics.AlignData.AlignDataFactory alignData = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance;
                BasicCalFile bandBreaksRows;
                SynthCalFile InternalFactorRows;

                // The X-band and YTO LO-frequency tables are used only while SpecifyLOFreqs is
                // set, as BindDataTables shows.
                bandBreaksRows = alignData.GetCalFile("DDSBandBreaksLOXBand") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(LOXBandBreaksRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("DDSInternalFactorsLOXBand") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(LOXBandFactorsRowChanged);
                }
                // The handler for this file also updates the static LO clip limits from every
                // fifth row.
                bandBreaksRows = alignData.GetCalFile("LO_DLoopBandBreaksLOFreq") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(LOYTOBandBreaksRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("LO_DLoopSynthInternalLOFreq") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(LOYTOBandFactorsRowChanged);
                }
                // Band-break files for each IF bandwidth in X mode: narrow, 40 MHz, wide, ultra
                // wide and dual ultra wide. Each feeds its own static dictionary.
                bandBreaksRows = alignData.GetCalFile("DDSBandBreaksNBIFXBand") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(NBIFXBandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("DDSBandBreaksMBIFXBand") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(MBIFXBandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("DDSBandBreaksWBIFXBand") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(WBIFXBandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("DDSBandBreaksUWBIFXBand") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(UWBIFXBandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("DDSBandBreaksDualUWBIFXBand") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(DualUWBIFXBandBreaksRowChanged);
                }
                // Factor files map each band-break index to harmonic, LO band, RF band and
                // multiplier chain, one container per IF path and mixer state.
                InternalFactorRows = alignData.GetCalFile("DDSInternalFactorsXBand") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(XBandFactorsRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("DDS_C_InternalFactorsXBand") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(XBand_C_FactorsRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("LO_DLoop_C_SynthInternalFactors") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(YTOBand_C_FactorsRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("DDS_D_InternalFactorsXBand") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(XBand_D_FactorsRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("LO_DLoop_D_SynthInternalFactors") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(YTOBand_D_FactorsRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("LO_DLoopUltraWideSynthInternalFactors") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(YTO_UltraWideFactorsRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("DDSUltraWideInternalFactorsXBand") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(XBand_UltraWideFactorsRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("LO_DLoopOneGHzWideSynthInternalFactors") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(YTO_OneGHzWideFactorsRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("LO_DLoop_A_OneGHzWideSynthInternalFactors") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(YTO_A_OneGHzWideFactorsRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("DDSOneGHzWideInternalFactorsXBand") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(XBand_OneGHzWideFactorsRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("DDS_A_OneGHzWideInternalFactorsXBand") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(XBand_A_OneGHzWideFactorsRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("DDS_A_DualUWBIFInternalFactorsXBand") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(XBand_A_DualUWIFFactorsRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("DDS_A_UWBIFInternalFactorsXBand") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(XBand_A_UWIFFactorsRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("DDS_WBIFOUTSynthInternalFactors") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(XBand_WBIFOUTFactorsRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("LO_DLoopWBIFOUTSynthInternalFactors") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(YTO_WBIFOUTFactorsRowChanged);
                }
                // The '_A' files hold the band breaks used when the software preselector is in the
                // MixAlternate state.
                bandBreaksRows = alignData.GetCalFile("DDS_A_BandBreaksNBIFXBand") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(NBIFX_A_BandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("DDS_A_BandBreaksMBIFXBand") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(MBIFX_A_BandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("DDS_A_BandBreaksWBIFXBand") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(WBIFX_A_BandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("DDS_A_BandBreaksUWBIFXBand") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(UWBIFX_A_BandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("DDS_A_BandBreaksDualUWBIFXBand") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(DualUWBIFX_A_BandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("DDS_WBIFOUTBandBreaks") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(WBIFOUTX_BandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("LO_DLoopWBIFOUTBandBreaks") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(WBIFOUT_BandBreaksRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("DDS_A_InternalFactorsXBand") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(XBand_A_FactorsRowChanged);
                }
                // The '_C' and '_D' files serve the Mix322_5 and Mix9922_5 mixer states.
                // BindDataTables uses their band breaks only with the narrow-band IF.
                bandBreaksRows = alignData.GetCalFile("LO_DLoop_C_NarrowIFBandBreaks") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(NBIFYTO_C_BandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("DDS_C_BandBreaksNBIFXBand") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(NBIFX_C_BandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("LO_DLoop_D_NarrowIFBandBreaks") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(NBIFYTO_D_BandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("DDS_D_BandBreaksNBIFXBand") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(NBIFX_D_BandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("DDSBandBreaksOneGHzWideIFXBand") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(OneGHzWideX_BandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("DDS_A_BandBreaksOneGHzWideIFXBand") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(OneGHzWideX_A_BandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("LO_DLoopNarrowIFBandBreaks") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(NBIFYTOBandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("LO_DLoop40MHzIFBWBandBreaks") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(MBIFYTOBandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("LO_DLoopWideIFBandBreaks") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(WBIFYTOBandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("LO_DLoopUltraWideIFBandBreaks") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(UWBIFYTOBandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("LO_DLoopDualUltraWideIFBandBreaks") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(DualUWBIFYTOBandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("LO_DLoopOneGHzWideIFBandBreaks") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(OneGHzWideYTOBandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("LO_DLoop_A_OneGHzWideIFBandBreaks") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(OneGHzWideYTO_A_BandBreaksRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("LO_DLoopSynthInternalFactors") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(YTOBandFactorsRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("LO_DLoop_A_NarrowIFBandBreaks") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(NBIFYTO_A_BandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("LO_DLoop_A_40MHzIFBWBandBreaks") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(MBIFYTO_A_BandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("LO_DLoop_A_WideIFBandBreaks") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(WBIFYTO_A_BandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("LO_DLoop_A_UltraWideIFBandBreaks") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(UWBIFYTO_A_BandBreaksRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("LO_DLoop_A_DualUltraWideIFBandBreaks") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(DualUWBIFYTO_A_BandBreaksRowChanged);
                }
                InternalFactorRows = alignData.GetCalFile("LO_DLoop_A_SynthInternalFactors") as SynthCalFile;
                if (InternalFactorRows != null)
                {
                    InternalFactorRows.ItemChanged +=
                        new SynthCalFile.ItemChangedEventHandler(YTOBand_A_FactorsRowChanged);
                }
                // The remaining files carry scalar settings rather than tables: pre-sweep times,
                // maximum sweep rates, YTO pretune values and gate control.
                bandBreaksRows = alignData.GetCalFile("DDSPreSweepTime") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged += new BasicCalFile.ItemChangedEventHandler(PreSweepTimeRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("DDSMaxSweepRates") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MaxSweepRatesRowChanged);
                }
                bandBreaksRows = alignData.GetCalFile("DDSYTOPretuneCal") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YTOPretuneDACRowChanged);
                }
                // Both gate arrays are allocated before the gate-control handler is subscribed,
                // because that handler writes into them by index. The arrays hold
                // NumGateControlPairs entries each, and they are reallocated with zeros whenever a
                // new connector binds.
                sm_GateMaxStepSize = new double[LOControlConsts.NumGateControlPairs];
                sm_GateStepDelay = new double[LOControlConsts.NumGateControlPairs];
                bandBreaksRows = alignData.GetCalFile("DDSGateControl") as BasicCalFile;
                if (bandBreaksRows != null)
                {
                    bandBreaksRows.ItemChanged += new BasicCalFile.ItemChangedEventHandler(GateControlRowChanged);
                }
                DDSLOSpurDataCalFile ddsLoSpurDataRows;
                BasicCalFile spursBasicCalFile;
                // Standard spur data uses its own file type, whose change event carries a whole
                // spur row. Customer spur data arrives one scalar at a time and is assembled by
                // its handler.
                ddsLoSpurDataRows = alignData.GetCalFile("DDSStandardSpurData") as DDSLOSpurDataCalFile;
                if (ddsLoSpurDataRows != null)
                {
                    ddsLoSpurDataRows.ItemChanged +=
                        new DDSLOSpurDataCalFile.ItemChangedEventHandler(DDSStandardSpurDataRowChanged);
                }
                spursBasicCalFile = alignData.GetCalFile("DDSCustomerSpurData") as BasicCalFile;
                if (spursBasicCalFile != null)
                {
                    spursBasicCalFile.ItemChanged +=
                        new BasicCalFile.ItemChangedEventHandler(DDSCustomerSpurDataRowChanged);
                }
            }
            // Each Bind returns the instance to internal RF band tables. BindDataTables uses the
            // LO-frequency tables only while SpecifyLOFreqs is true.
            SpecifyLOFreqs = false;
        }
        /// <summary>
        /// Restores default lock, gating and debug state, builds the spur lists once, and loads the
        /// XO and WBM lockout ranges from their calibration files. It needs both lockout files:
        /// their results are dereferenced without a null check.
        /// </summary>
        public override void Init()
        {
            // Force full init here
            BandLock = -1;
            // The LOBandLock override stores -1 whatever is assigned, so this line and the
            // previous one both clear any lock.
            LOBandLock = -1;
            GateMethod = GateMethod.Hardware;
            GateType = GateType.Gated;
            TGState = false;
            RFPreselStepMode = false;

            // New debug support
            if (sm_DebugLOMode != LOControlConsts.DebugLOModeMin)
            {
                // Debug LO mode is reset to 'no override', and the default is written back to the
                // debug calibration file. The write happens only when the value differs, which
                // avoids rewriting the file on every Init.
                sm_DebugLOMode = LOControlConsts.DebugLOModeMin;
                BasicCalFile ddsDebugRows = AlignDataFactory.Instance.GetCalFile("DDSDebugControl") as BasicCalFile;
                ddsDebugRows[LOControlConsts.DebugLOModeIndex] = (int)ExportedLOConsts.DebugLOModeDefault;
            }
            if (sm_DefeatShortDelay != LOControlConsts.DefeatPLLShortDelayDefault)
            {
                sm_DefeatShortDelay = LOControlConsts.DefeatPLLShortDelayDefault;
                BasicCalFile ddsDebugRows = AlignDataFactory.Instance.GetCalFile("DDSDebugControl") as BasicCalFile;
                // The PLL short-delay defeat flag is restored the same way, in memory and in the
                // debug calibration file.
                ddsDebugRows[LOControlConsts.DefeatPLLShortDelayIndex] = LOControlConsts.DefeatPLLShortDelayDefault;
            }
            if (sm_CustomerSpurControl != LOControlConsts.CustomerSpurControlDefault)
            {
                // Customer spur control returns to 0, which tells BuildDDSSpurList to ignore all
                // customer spurs.
                sm_CustomerSpurControl = LOControlConsts.CustomerSpurControlDefault;
                BasicCalFile ddsCustomerSpurRows
                    = AlignDataFactory.Instance.GetCalFile("DDSCustomerSpurData") as BasicCalFile;
                ddsCustomerSpurRows[LOControlConsts.CustomerSpurControlIndex] = LOControlConsts.CustomerSpurControlDefault;
            }
            // The spur lists are built only when one of them is missing. After that, the spur-data
            // change handlers rebuild them in place.
            if ((sm_DDSSpursToAvoid == null) || (sm_PLLSpursToAvoid == null))
            {
                sm_DDSSpursToAvoid = new List<DDSStandardSpurDataCalRow>();
                sm_PLLSpursToAvoid = new List<DDSStandardSpurDataCalRow>();
                BuildDDSSpurList();
            }

            // SYNTH/init: XO range lockout cal file
            Dictionary<int, double> xoLockoutCalDict
                = (AlignDataFactory.Instance.GetCalFile("DDSXOLockoutRanges") as BasicCalFile).GetTable();
            // The array is indexed by the dictionary keys, so the keys must run from 0 to Count-1.
            // The values are read as lo/hi limit pairs at even/odd positions by LockoutXO.
            sm_XOLockoutRanges = new double[xoLockoutCalDict.Count];
            foreach (KeyValuePair<int, double> kvp in xoLockoutCalDict)
            {
                sm_XOLockoutRanges[kvp.Key] = kvp.Value;
            }

            // SYNTH/init: WBM range lockout cal file
            Dictionary<int, double> wbmLockoutCalDict
                = (AlignDataFactory.Instance.GetCalFile("DDSWBMLockoutRanges") as BasicCalFile).GetTable();
            // Same layout as the XO ranges: keys 0 to Count-1, read by LockoutWBM as lo/hi pairs.
            sm_WBMLockoutRanges = new double[wbmLockoutCalDict.Count];
            foreach (KeyValuePair<int, double> kvp in wbmLockoutCalDict)
            {
                sm_WBMLockoutRanges[kvp.Key] = kvp.Value;
            }
        }
        /// <summary>
        /// Clearing the connector lets the next Bind, on this or another instance, subscribe the
        /// calibration handlers again.
        /// </summary>
        public override void Shutdown()
        {
            sm_DataTableEventsConnecter = null;
            base.Shutdown();
        }
        #endregion
        /// <summary>
        /// Indexed 0 to 2 for WBPLLW, WBPLLN and LNPLL, matching MaxStepSize and StepDelay.
        /// GateControlRowChanged fills them from pairs of rows in the gate-control file.
        /// </summary>
        private static double[] sm_GateMaxStepSize = null;
        private static double[] sm_GateStepDelay = null;
        /// <summary>
        /// Index constants for several different calibration files, so the same number can mean
        /// different rows in different files. For example, 5 is the X-only gated sweep-rate row and
        /// also the pretune slope row.
        /// </summary>
        protected class LOControlConsts
        {
            public const int NumDdsBands = 4;
            /// <summary>
            /// Three gate pairs give six gate-control rows. Row 2k sets the step size and row 2k+1
            /// the step delay of pair k.
            /// </summary>
            public const int NumGateControlPairs = 3;
            public const int DefaultedRefSelect = 1;
            /// <summary>
            /// Row indexes in the maximum sweep rate file. MaxSweepRatesRowChanged uses 0 to 7.
            /// PreSweepTimeRowChanged reuses 0 and 2 and uses a literal 1 for the X-only pre-sweep
            /// time.
            /// </summary>
            public const int WBPLLW_SweepRateIndex = 0;
            public const int WBPLLW_GateSweepRateIndex = 1;
            public const int WBPLLN_SweepRateIndex = 2;
            public const int WBPLLN_GateSweepRateIndex = 3;
            public const int XOnly_SweepRateIndex = 4;
            public const int XOnly_GateSweepRateIndex = 5;
            public const int LNW_SweepRateIndex = 6;
            public const int NF_SweepRateIndex = 7;
            /// <summary>
            /// Row indexes in the YTO pretune file. YTOPretuneDACRowChanged matches these as the
            /// literals 5, 6 and 7.
            /// </summary>
            public const int PretuneDACDefaultSlopeIndex = 5;
            public const int PretuneDACDefaultOffsetIndex = 6;
            public const int SlopeDeviationLimitIndex = 7;
            /// <summary>
            /// -1 means no debug override. Any other value is cast to LOMode by CalculateCapability
            /// and replaces the requested mode.
            /// </summary>
            public const int DebugLOModeMin = -1;
            public const int DebugLOModeMax = 10;
            /// <summary>
            /// Row indexes in the debug control file. Init writes rows 0 and 3 back to their
            /// defaults.
            /// </summary>
            public const int DebugLOModeIndex = 0;
            public const int XModeClkHarmIndex = 1;
            public const int MaxClkHarmIndex = 2;
            public const int DefeatPLLShortDelayIndex = 3;
            public const int NoiseFilterMaxSpanIndex = 4;
            public const int SpurBWIndexWBPLLW = 8;
            public const int SpurBWIndexWBPLLN = 9;
            public const int SpurBWIndexLNPLL = 10;
            public const int SpurBWIndexXOnly = 11;
            public const int SpurSpanIndex = 12;
            public const int DitherState = 13;
            public const int DEMPermute = 14;
            public const int Ref2400MHzLBWSettleTime = 15;
            public const int DefeatPLLShortDelayDefault = 0;
            /// <summary>
            /// Element positions within one customer spur. Each spur takes five consecutive rows
            /// after the control row at index 0.
            /// </summary>
            public const int LoLimitField = 0;
            public const int HiLimitField = 1;
            public const int DdsHarmField = 2;
            public const int ClkHarmField = 3;
            public const int AvoidXField = 4;
            public const int ElementCount = 5;
            /// <summary>
            /// Customer spur control: 0 ignores customer spurs, -1 uses them all, and a positive n
            /// uses only the n-th spur (key n-1).
            /// </summary>
            public const int CustomerSpurControlIndex = 0;
            public const int CustomerSpurControlDefault = 0;
            public const int CustomerSpurControlUseAll = -1;
        }

        /// <summary>
        /// The default debug LO mode exposed outside the class. Its value matches DebugLOModeMin.
        /// </summary>
        public enum ExportedLOConsts
        {
            DebugLOModeDefault = -1
        }
        /// <summary>
        /// Pre-sweep times in seconds. GetPreSweepTime returns them by LO mode, and
        /// PreSweepTimeRowChanged replaces them from calibration rows 0, 1 and 2.
        /// </summary>
        protected static double sm_PreSweepTime_WBPLL_WLBW = 0.000075;
        protected static double sm_PreSweepTime_WBPLL_NLBW = 0.00075;
        protected static double sm_PreSweepTime_XOnly = 0.000005;

        /// <summary>
        /// SaveSegmentSpurData and ClearSpurData set the spur row, bandwidth and offset as a group.
        /// </summary>
        protected static DDSStandardSpurDataCalRow sm_SavedSpurData = null;
        protected static int sm_DefeatShortDelay = 0;
        /// <summary>
        /// Sweep-rate ceilings in Hz per second. MaximumDDSSweepRate chooses among them, and
        /// MaxSweepRatesRowChanged replaces them by row index.
        /// </summary>
        protected static double sm_MaxSweepRate_WBPLLW = 2e12;
        protected static double sm_MaxGatedLOSweepRate_WBPLLW = 1e12;
        protected static double sm_MaxSweepRate_WBPLLN = 2e11;
        protected static double sm_MaxGatedLOSweepRate_WBPLLN = 2e11;
        protected static double sm_MaxSweepRate_XOnly = 5e12;
        protected static double sm_MaxGatedLOSweepRate_XOnly = 1e12;
        protected static double sm_MaxSweepRate_LNW = 1e12;
        protected static double sm_MaxNoiseFilterSweepRate = 1e11;
        /// <summary>
        /// These pretune values are updated only from rows 5, 6 and 7 of the YTO pretune
        /// calibration file.
        /// </summary>
        protected static double sm_DefaultYTOPretuneSlope = 0.384;
        protected static double sm_DefaultYTOPretuneOffset = 2992.3;
        protected static double sm_SlopeDeviationLimit = 0.002;
        protected static int sm_DebugLOMode = LOControlConsts.DebugLOModeMin;
        protected static int sm_InitDitherState = 1;
        protected static int sm_InitDEMPermuteState = 0;

        #region Range limits for DDS method

        /// <summary>
        /// These are the values behind MinLOFreq and MaxLOFreq, and they are overwritten by LO YTO
        /// band-break rows.
        /// </summary>
        protected static double sm_ClipMinLOFreq = 3500.0e6;
        protected static double sm_ClipMaxLOFreq = 9000.0e6;
        // The limit for the harmonic number for bleedthru spur that is 
        // evaluated in XMode
        protected static int sm_XModeClkHarmSpurLimit = 120;
        protected static int sm_CustomerSpurControl = LOControlConsts.CustomerSpurControlDefault;

        /// <summary>
        /// Returned by MaxClkHarmonic and XModeClkHarmSpurLimit. Nothing in this class changes them
        /// after start-up.
        /// </summary>
        protected static int sm_MaxClkHarmonic = 2400;
        /// <summary>
        /// These reference divider and frequency limits are read through the static properties near
        /// the top of the class.
        /// </summary>
        protected static int sm_MinRValue = 6;
        protected static int sm_MaxRValue = 44;
        protected static double sm_MinRefFreq = 50.0e6;
        protected static double sm_MaxRefFreq = 150.0e6;
        #endregion
        #region Constants and/or Variables used for spur bandwidth calculations

        /// <summary>
        /// Effective spur bandwidths in Hz for each LO mode. Only the X-only value changes here,
        /// through UserIFBW.
        /// </summary>
        protected static double sm_SpurEffectiveBW_WBPLLW = 10.0e6;
        protected static double sm_SpurEffectiveBW_WBPLLN = 1.0e6;
        protected static double sm_SpurEffectiveBW_LNPLL = 15.0e6;
        protected static double sm_SpurEffectiveBW_XOnly = 0.0;
        #endregion

        /// <summary>
        /// Returned by ZeroSpanEffectiveSpurSpan. The noise filter span below is not read in the
        /// code shown here.
        /// </summary>
        protected static double sm_ZeroSpanSpurSpan = 100000.0;
        protected static double sm_Ref2400MHzLBWSettleTime = 0.0001; // Determined empirically
        protected static double sm_NoiseFilterMaxSpan = 100000000.0;

        #region External Mixing RF to LO block band breakpoints

        #region LO/X Band RF to LO Band Breaks/Factors
        /// <summary>
        /// The instance whose handlers are subscribed. Its non-null value is what makes later Bind
        /// calls skip registration.
        /// </summary>
        private static DDSSynthesizer sm_DataTableEventsConnecter = null;
        /// <summary>
        /// Tables used when SpecifyLOFreqs is set and the LO mode uses the multiplier path. The YTO
        /// pair below serves the other modes.
        /// </summary>
        private static Dictionary<int, BandBreakInfo>
            sm_LOXBandBreaksDict = null;
        private static InternalTableContainer
            sm_LOXBandFactorsDict = null;
        #endregion

        #region LO/YTO RF to LO Band Breaks/Factors
        private static Dictionary<int, BandBreakInfo>
            sm_LOYTOBandBreaksDict = null;
        private static InternalTableContainer
            sm_LOYTOBandFactorsDict = null;
        #endregion

        #region Normal X Mode IF

        /// <summary>
        /// Each band-break dictionary maps a band-break index to its start and stop frequencies and
        /// priority. One dictionary exists per IF bandwidth, per LO path (X or YTO) and per mixer
        /// state.
        /// </summary>
        private static Dictionary<int, BandBreakInfo>
            sm_NBIFXBandBreaksDict = null;
        #endregion

        #region 40 MHzIFBW X Mode IF

        private static Dictionary<int, BandBreakInfo>
            sm_MBIFXBandBreaksDict = null;
        #endregion

        #region Wide X Mode IF

        private static Dictionary<int, BandBreakInfo>
            sm_WBIFXBandBreaksDict = null;
        #endregion

        #region Ultra Wide X Mode IF

        private static Dictionary<int, BandBreakInfo>
            sm_UWBIFXBandBreaksDict = null;
        #endregion

        #region Dual Ultra Wide X Mode IF
        private static Dictionary<int, BandBreakInfo>
            sm_DualUWBIFXBandBreaksDict = null;
        #endregion

        #region X Band Factors
        /// <summary>
        /// Factors for the X path in the Normal mixer state. The narrow, 40 MHz, wide and dual
        /// ultra-wide IF band breaks in that state all share this table.
        /// </summary>
        private static InternalTableContainer
            sm_XBandFactorsDict = null;
        #endregion

        #region Normal X Mode IF

        /// <summary>
        /// Band-break tables for the Mix322_5 (_C), Mix9922_5 (_D) and 1 GHz wide IF variants, each
        /// with its own handler.
        /// </summary>
        private static Dictionary<int, BandBreakInfo>
            sm_NBIFX_C_BandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo>
            sm_NBIFYTO_C_BandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo>
            sm_NBIFX_D_BandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo>
            sm_NBIFYTO_D_BandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo>
            sm_OneGHzWideX_BandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo>
            sm_OneGHzWideYTOBandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo>
            sm_OneGHzWideX_A_BandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo>
            sm_OneGHzWide_A_YTOBandBreaksDict = null;
        #endregion

        private static Dictionary<int, BandBreakInfo>
            sm_NBIFX_A_BandBreaksDict = null;
        #region 40 MHzIFBW X Mode IF

        private static Dictionary<int, BandBreakInfo>
            sm_MBIFX_A_BandBreaksDict = null;
        #endregion

        #region Wide X Mode IF

        private static Dictionary<int, BandBreakInfo>
            sm_WBIFX_A_BandBreaksDict = null;
        #endregion

        #region Ultra Wide X Mode IF

        private static Dictionary<int, BandBreakInfo>
            sm_UWBIFX_A_BandBreaksDict = null;
        #endregion

        #region Dual Ultra Wide X Mode IF
        private static Dictionary<int, BandBreakInfo>
            sm_DualUWBIFX_A_BandBreaksDict = null;
        #endregion

        #region X Band Factors
        private static InternalTableContainer
            sm_XBand_A_FactorsDict = null;
        #endregion

        #region X Band WBIFOUT Band Breaks/Factors
        private static Dictionary<int, BandBreakInfo>
            sm_WBIFOUT_BandBreaksDict = null;
        private static Dictionary<int, BandBreakInfo>
            sm_WBIFOUTX_BandBreaksDict = null;
        /// <summary>
        /// The WBIFOUT tables are chosen whenever WidebandIFOut is set or the IF type is UWBIFOUT,
        /// regardless of the IF frequency.
        /// </summary>
        private static InternalTableContainer
            sm_XBand_WBIFOUT_FactorsDict = null;
        private static InternalTableContainer
            sm_YTOBand_WBIFOUT_FactorsDict = null;
        #endregion

        #region X Band MBIFIF Band Breaks/Factors

        private static InternalTableContainer
            sm_XBand_C_FactorsDict = null;
        private static InternalTableContainer
            sm_YTOBand_C_FactorsDict = null;
        #endregion

        #region X Band NBIFIF Band Breaks/Factors

        private static InternalTableContainer
            sm_XBand_D_FactorsDict = null;
        private static InternalTableContainer
            sm_YTOBand_D_FactorsDict = null;
        #endregion

        #region YTO/UltraWide Factors
        private static InternalTableContainer
            sm_YTO_UltraWideFactorsDict = null;
        #endregion

        #region X Band UltraWide Factors
        private static InternalTableContainer
            sm_XBand_UltraWideFactorsDict = null;
        #endregion

        #region YTO/OneGHzWide Factors
        private static InternalTableContainer
            sm_YTO_OneGHzWideFactorsDict = null;
        #endregion

        #region X Band OneGHzWide Factors
        private static InternalTableContainer
            sm_XBand_OneGHzWideFactorsDict = null;
        #endregion
        #region YTO/A OneGHzWide Factors
        private static InternalTableContainer
            sm_YTO__A_OneGHzWideFactorsDict = null;
        #endregion
        #region X Band A OneGHzWide Factors
        private static InternalTableContainer
            sm_XBand_A_OneGHzWideFactorsDict = null;
        #endregion
        #region X Band A DualUWBIF Factors
        private static InternalTableContainer
            sm_XBand_A_DualUWBIFFactorsDict = null;
        #endregion
        #region X Band A UWIF Factors
        private static InternalTableContainer
            sm_XBand_A_UWBIFFactorsDict = null;
        #endregion
        #region YTO Normal IF

        private static Dictionary<int, BandBreakInfo> sm_NBIFYTOBandBreaksDict = null;
        #endregion

        #region YTO/40 MHzIFBW IF

        private static Dictionary<int, BandBreakInfo> sm_MBIFYTOBandBreaksDict = null;
        #endregion

        #region YTO/Wide IF

        private static Dictionary<int, BandBreakInfo> sm_WBIFYTOBandBreaksDict = null;
        #endregion

        #region YTO/Ultra Wide IF
        private static Dictionary<int, BandBreakInfo> sm_UWBIFYTOBandBreaksDict = null;
        #endregion

        #region YTO/Dual Ultra Wide IF
        private static Dictionary<int, BandBreakInfo>
            sm_DualUWBIFYTOBandBreaksDict = null;
        #endregion

        #region YTO Bands Factors
        private static InternalTableContainer
            sm_YTOBandFactorsDict = null;
        #endregion

        /// <summary>
        /// Holds one external mixer band table per setup. It is the object
        /// LockExternalMixingBandTables and UnlockExternalMixingBandTables lock, and it is created
        /// only when external mixing is supported.
        /// </summary>
        private static Hashtable sm_ExternalMixingBandTableHt = null;

        #region YTO/A_Normal_IF Band Breaks/Factors

        private static Dictionary<int, BandBreakInfo>
            sm_NBIFYTO_A_BandBreaksDict = null;
        #endregion

        #region YTO/A_40MHzIFBW_IF Band Breaks/Factors

        private static Dictionary<int, BandBreakInfo>
            sm_MBIFYTO_A_BandBreaksDict = null;
        #endregion

        #region YTO/A_Wide_IF Band Breaks/Factors

        private static Dictionary<int, BandBreakInfo>
            sm_WBIFYTO_A_BandBreaksDict = null;
        #endregion

        #region YTO/A_Ultra Wide IF Band Breaks/Factors
        private static Dictionary<int, BandBreakInfo>
            sm_UWBIFYTO_A_BandBreaksDict = null;
        #endregion

        #region Dual Ultra Wide IF Band Breaks/Factors
        private static Dictionary<int, BandBreakInfo>
            sm_DualUWBIFYTO_A_BandBreaksDict = null;
        #endregion

        #region YTO Band Factors
        private static InternalTableContainer
            sm_YTOBand_A_FactorsDict = null;
        #endregion
        #endregion
        // Hash for standard, included with SA, DDS LO spur data
        private static Hashtable sm_StandardSpursToAvoid = null;
        // Hash for custom, user-provided DDS LO spur data
        private static Hashtable sm_CustomerSpursToAvoid = null;
        /// <summary>
        /// Spur rows to avoid in X-only operation (nonzero AvoidXOnly) and rows with a nonzero DDS
        /// or clock harmonic. Both lists are guarded by locking the DDS list object.
        /// </summary>
        private static List<DDSStandardSpurDataCalRow> sm_DDSSpursToAvoid = null;
        private static List<DDSStandardSpurDataCalRow> sm_PLLSpursToAvoid = null;

        /// <summary>
        /// The mixer state seen on the last CalculateCapability call. A difference from the current
        /// state forces a table rebind.
        /// </summary>
        private HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState m_SoftwarePreselectionMixerState = HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.Normal;
        /// <summary>
        /// Lower LO edges of the four X-band LO bands used for external mixing. Each band overlaps
        /// the next by 100 MHz against the upper edges below: 4.6 vs 4.5, 5.8 vs 5.7, 7.3 vs 7.2
        /// GHz.
        /// </summary>
        private readonly double[] DdsXBandMinExtMixLOFreq =
        {
            3.75e9, 4.5e9, 5.7e9, 7.2e9
        };

        /// <summary>
        /// Upper LO edges of the same four bands. Its length minus one is the last LO band index in
        /// BuildDDSXModeBandTables.
        /// </summary>
        private readonly double[] DdsXBandMaxExtMixLOFreq =
        {
            4.6e9, 5.8e9, 7.3e9, 8.8e9
        };

        #region Changes to support "A" Band

        /// <summary>
        /// When set, band-break stops switch to the Hyrax 6-to-7 break, band-lock start offsets
        /// change, and CalculateCapability rebinds on every call.
        /// </summary>
        private bool m_HyraxBand = false;
        private BandTableMapper m_BandMapper;

        #endregion

        #region Overrides

        /// <summary>
        /// Returns the shared static YTO factor container for an image-shift type, not a copy. Any
        /// type not listed returns a new empty container. A static field that no constructor has
        /// allocated yet is returned as null.
        /// </summary>
        public static InternalTableContainer GetInternalFactorTable(ImageShiftFrequency imageShiftType)
        {
            InternalTableContainer factorTable = new InternalTableContainer();

            if (imageShiftType == ImageShiftFrequency.MixAlternate)
            {
                factorTable = sm_YTOBand_A_FactorsDict;
            }
            else if (imageShiftType == ImageShiftFrequency.Mix322_5)
            {
                factorTable = sm_YTOBand_C_FactorsDict;
            }
            else if (imageShiftType == ImageShiftFrequency.Mix9922_5)
            {
                factorTable = sm_YTOBand_D_FactorsDict;
            }
            else if (imageShiftType == ImageShiftFrequency.Normal)
            {
                factorTable = sm_YTOBandFactorsDict;
            }
            return (factorTable);
        }

        /// <summary>
        /// Records the current software preselector mixer state and rebinds the tables when
        /// anything that selects them has changed, then lets the base class compute capabilities
        /// for the possibly overridden mode.
        /// </summary>
        public override IList<CapabilityItem> CalculateCapability(LOMode mode, PreAmpMode preamp)
        {
            bool mixerStateChanged = false;

            // A missing preselection config counts as the Normal mixer state, so removing it after
            // a non-Normal state also forces a rebind.
            if (SoftwarePreselection != null)
            {
                mixerStateChanged = (SoftwarePreselection.ImageShift != m_SoftwarePreselectionMixerState);
                m_SoftwarePreselectionMixerState = SoftwarePreselection.ImageShift;
            }
            else
            {
                mixerStateChanged = (m_SoftwarePreselectionMixerState != SoftwarePreselectionConfig.PreselectorMixerState.Normal);
                m_SoftwarePreselectionMixerState = SoftwarePreselectionConfig.PreselectorMixerState.Normal;
            }

            // A rebind happens when any of these holds: the mode changed; a debug mode is set and
            // differs from the current mode; the mixer state changed; HyraxBand is set (so it
            // rebinds every call); or the tables are stale.
            if ((mode != m_currLOMode)
                || ((LOControlConsts.DebugLOModeMin != sm_DebugLOMode)
                    && (sm_DebugLOMode != (int)m_currLOMode))
                || mixerStateChanged
                || HyraxBand
                || m_BandTableStale)
            {
                // Debug LO mode overrides the requested mode
                if (LOControlConsts.DebugLOModeMin != sm_DebugLOMode)
                {
                    // The debug mode replaces the caller's mode. The replaced value is what gets
                    // stored and what the base capability calculation receives.
                    mode = (LOMode)sm_DebugLOMode;
                }
                m_currLOMode = mode;
                BindDataTables();
                // Marks the factor table as newly selected for the base class, as the calibration
                // factor handlers also do.
                m_newInternalTable = true;
            }
            return base.CalculateCapability(mode, preamp);
        }

        /// <summary>
        /// Returns the harmonic (RF) band for a band-break index. A band lock wins outright. With
        /// external mixing, the RF band is read from the mixer's factor table. Otherwise it is the
        /// first RF band whose last index is at or above the break index. -1 means no band.
        /// </summary>
        public override int MapLOBandToHarmonicBand(int bandBreakIndex)
        {
            int harmonicBand = -1;

            if (-1 == BandLock)
            {
                // Negative indexes are rejected only on the unlocked path. With a band lock, the
                // locked band is returned for any index.
                if (0 > bandBreakIndex)
                {
                    harmonicBand = -1;
                }
                else
                {
                    #region DDS Normal
                    // The mixer table exists only after BindDataTables fetched it, so external
                    // mixing without it falls through to the internal scan.
                    if (ExternalMixingEnabled
                        && (null != m_ExtMixBandInfo))
                    {
                        try
                        {
                            InternalTable intTableInfo;
                            // The same X-mode/YTO choice as BindDataTables, so the lookup uses the
                            // table that is currently active.
                            if (UseMultiplier()) // Matching the band table to be used
                            {
                                intTableInfo = m_ExtMixBandInfo.XModeIntTableInfo[bandBreakIndex];
                            }
                            else
                            {
                                intTableInfo = m_ExtMixBandInfo.IntTableInfo[bandBreakIndex];
                            }
                            harmonicBand = intTableInfo.RFBand;
                        }
                        catch // Exception if out of range (of the bandbreaks/internal table dictionary)
                        {
                            // A lookup failure of any kind maps to -1, the same result as a
                            // negative index.
                            harmonicBand = -1;
                        }
                    }
                    else
                    {
                        // Linear scan in RF band order. If the last indexes of bands 0, 1 and 2
                        // are 3, 7 and 12, index 5 gives band 1. Index 13 gives -1 when band 2 is
                        // the highest.
                        for (int i = 0; i <= HighestFreqBand; i++)
                        {
                            if (bandBreakIndex <= LastIndexForRFBand(i))
                            {
                                harmonicBand = i;
                                break;
                            }
                        }
                    }
                    #endregion
                }
            }
            else // band lock
            {
                // Under band lock, every break index maps to the locked band.
                harmonicBand = BandLock;
            }
            return (harmonicBand);
        }

        /// <summary>
        /// Same scan as the unlocked internal path of MapLOBandToHarmonicBand, but it ignores band
        /// lock and external mixing and always uses the selected internal factors.
        /// </summary>
        public override int MapLoSubBandToHarmonicBand(int bandBreakIndex)
        {
            int harmonicBand = -1;
            int highestFreqBand = HighestFreqBand;

            for (int i = 0; i <= highestFreqBand; i++)
            {
                if (bandBreakIndex <= LastIndexForRFBand(i))
                {
                    harmonicBand = i;
                    break;
                }
            }
            return (harmonicBand);
        }

        /// <summary>
        /// Returns the first-stage LO multiplier stored in the factor row for this break index,
        /// rebinding stale tables first.
        /// </summary>
        public override int GetFirstLOMultiplierSetting(int bandBreakIndex)
        {
            // Default is 1
            int firstMult = 1;
            if (m_BandTableStale)
            {
                BindDataTables();
            }
            InternalTable bandInfo = m_InternalBandFactors[bandBreakIndex];
            // Values below 1, including an unset 0, fall back to 1. A multiplier is never 0 or
            // negative.
            if (1 <= bandInfo.FirstLOMultiplier)
            {
                firstMult = bandInfo.FirstLOMultiplier;
            }
            return (firstMult);
        }

        /// <summary>
        /// The same lookup and fallback to 1 as the first LO multiplier, for the V-band multiplier
        /// field.
        /// </summary>
        public override int GetVDubbyaMultiplierSetting(int bandBreakIndex)
        {
            // Default is 1
            int vdubbAmount = 1;
            if (m_BandTableStale)
            {
                BindDataTables();
            }
            InternalTable bandInfo = m_InternalBandFactors[bandBreakIndex];
            if (1 <= bandInfo.VDubbyaMultiplier)
            {
                vdubbAmount = bandInfo.VDubbyaMultiplier;
            }
            return (vdubbAmount);
        }

        /// <summary>
        /// Sweeping is done through segments (PreviewFullSweep) and by subclasses. Calling this on
        /// this class throws.
        /// </summary>
        public override void SetupSweep(double startFreq, double stopFreq,
            double sweepTime, int nBuckets)
        {
            throw new Exception("DDSSynthesizer::SetupSweep() Cannot execute on this object");
        }

        /// <summary>
        /// Direct tuning throws here too. The overload with an LO mode below behaves the same.
        /// </summary>
        public override void Tune(double freq)
        {
            throw new Exception("DDSSynthesizer::Tune() Cannot execute on this object");
        }

        /// <summary>
        /// Makes the data acquisition LO segment of each sweep segment from the factors row of its
        /// band break (harmonic, LO band, RF band, LO multiplier chain). The maximum sweep rate is
        /// that of the segment's LO mode and gating; band lock and LO dithering follow the
        /// synthesizer and the sweep segment.
        /// </summary>
        /// <param name="segments">The sweep segments; their LO segments are replaced.</param>
        public override void PreviewFullSweep(List<SweepSegmentInfo> segments)
        {
            // Each segment's LO segment list is rebuilt from scratch, so calling this twice
            // replaces the segments rather than duplicating them.
            foreach (SweepSegmentInfo seg in segments)
            {
                seg.LOSegments.Clear();

                // SegmentBandFactors supplies the factor row for the segment's band break.
                // SegmentIFFreq derives the IF passed to the LO segment from that row.
                InternalTable factors = SegmentBandFactors(seg);

                DDSSynthLODataAcqSegment loSegment = new DDSSynthLODataAcqSegment(seg.NBuckets,
                                                                                  SegmentIFFreq(factors),
                                                                                  factors.LOHarmonic,
                                                                                  factors.LOBand,
                                                                                  seg.LOMode);
                loSegment.LOBandIndex = seg.BandBreakIndex;
                loSegment.RFBand = factors.RFBand;
                loSegment.LOMultiplier = factors.LOMultiplier;
                loSegment.LOMultiplierHarmonic = factors.LOMultiplierHarmonic;
                // The first and V-band multipliers divide the total to give the second multiplier.
                // A total of 8 with 2 and 2 gives 2. A total of 2 with a first multiplier of 4
                // gives integer 0, which is raised to 1.
                loSegment.FirstLOMultiplier = GetFirstLOMultiplierSetting(seg.BandBreakIndex);
                loSegment.VDubbyaMultiplier = GetVDubbyaMultiplierSetting(seg.BandBreakIndex);
                // The LO multiplier is the product of the first, second and V-band multipliers.
                loSegment.SecondLOMultiplier = Math.Max(1, factors.LOMultiplier / (loSegment.FirstLOMultiplier * loSegment.VDubbyaMultiplier));
                // The flag is true whenever a harmonic band lock is active; it does not carry the
                // locked band number.
                loSegment.BandLock = (-1 != BandLock);
                loSegment.LoDitherOn = seg.LODitherOn;
                // The rate depends on the gate method, the LO mode and the noise filter state.
                // MaximumDDSSweepRate shows how they are chosen.
                loSegment.MaximumSweepRate = MaximumDDSSweepRate(GateMethod, loSegment.LOMode, loSegment.NoiseFilterOn);

                // The base class attaches the finished LO segment to the sweep segment.
                AddDataAcqSegment(seg, loSegment);
            }
        }

        /// <summary>The segment page is programmed by the synthesizer revisions.</summary>
        protected override void ProgramSegmentPage()
        {
            // Segment pages are programmed only by subclasses. Calling this here throws.
            throw new Exception("DDSSynthesizer::ProgramSegmentPage() Cannot execute on this object");
        }

        #endregion

        #region Exported Methods
        /// <summary>
        /// Pre-sweep time in seconds for an LO mode. WBPLLW, LNPLL and WBPLLW_WO_PLL share one
        /// value. Any mode not listed gets 0.
        /// </summary>
        public static double GetPreSweepTime(LOMode loMode)
        {
            double returnVar = 0.0;

            switch (loMode)
            {
                case LOMode.WBPLLW:
                case LOMode.LNPLL:
                case LOMode.WBPLLW_WO_PLL:
                    returnVar = sm_PreSweepTime_WBPLL_WLBW;
                    break;
                case LOMode.XOnly:
                case LOMode.XOnlyPLL:
                    returnVar = sm_PreSweepTime_XOnly;
                    break;
                case LOMode.WBPLLN:
                    returnVar = sm_PreSweepTime_WBPLL_NLBW;
                    break;
            }
            return (returnVar);
        }


        /// <summary>
        /// Set reference frequency value based on various hardware revs of Griffin, SSM and M:N divider
        /// </summary>
        virtual public void SetRefFrequency(double refFreq)
        {
            // Reference frequency setup belongs to subclasses. This base version throws.
            throw new Exception("DDSSynthesizer::SetRefFrequency() Cannot execute on this object");
        }

        /// <summary>
        /// YTO pretune alignment throws on this class. Only an overriding type can service it.
        /// </summary>
        virtual public double[] AlignYTOPretuneDAC()
        {
            throw new Exception("DDSSynthesizer::AlignYTOPretuneDAC() Cannot execute on this object");
        }

        #endregion

        #region ARC_LO

        /// <summary>
        /// These hardware entry points and the Sweep method each throw on this class, so only an
        /// overriding type can run them.
        /// </summary>
        virtual public void InitGriffin()
        {
            throw new Exception("DDSSynthesizer::InitGriffin() Cannot execute on this object");
        }

        virtual public void RecoverGriffin()
        {
            throw new Exception("DDSSynthesizer:::LimitedInitGriffin() Cannot execute on this object");
        }

        virtual public int ReadGriffinStatusReg()
        {
            throw new Exception("DDSSynthesizer::ReadGriffinStatusReg() Cannot execute on this object");
        }

        virtual public int[] InitGriffinFastPort()
        {
            throw new Exception("DDSSynthesizer::InitGriffinFastPort() Cannot execute on this object");
        }

        virtual public void SetGriffinDither(int onOff)
        {
            throw new Exception("DDSSynthesizer::SetGriffinDither() Cannot execute on this object");
        }

        virtual public void SetGriffinDEMPermute(int onOff)
        {
            throw new Exception("DDSSynthesizer::SetGriffinDEMPermute() Cannot execute on this object");
        }

        public override void Tune(double freq, LOMode loMode)
        {
            throw new Exception("DDSSynthesizer::Tune() Cannot execute on this object");
        }

        virtual public void Sweep(double startFreq, double stopFreq,
            double sweepTime, LOMode loMode)
        {
            throw new Exception("DDSSynthesizer::Sweep() Cannot execute on this object");
        }

        /// <summary>
        /// Empty by default, so LO dither settings in a segment have no effect unless a subclass
        /// overrides this.
        /// </summary>
        virtual public void SetGriffinLODither(DDSSynthLODataAcqSegment loSeg)
        {
        }

        /// <summary>
        /// True when the sweep from start to stop touches any XO lockout range loaded by Init. The
        /// ranges are read as lo/hi pairs at even/odd positions. Init must run first because the
        /// array starts as null.
        /// </summary>
        public static bool LockoutXO(double start, double stop)
        {
            bool processLockout = false;

            for (int i = 0; i < sm_XOLockoutRanges.Length; i += 2)
            {
                double loLimit = sm_XOLockoutRanges[i];
                double hiLimit = sm_XOLockoutRanges[i + 1];

                // With a range of 100 to 200: start 150 hits the first test; stop 150 from start
                // 50 hits the second; 50 to 250 spans it (third); 250 down to 50 spans it in
                // reverse (fourth). All tests are strict, so 100 to 100 does not lock out.
                if (((start > loLimit) && (start < hiLimit))
                    || ((stop > loLimit) && (stop < hiLimit))
                    || ((start < loLimit) && (stop > hiLimit))
                    || ((start > hiLimit) && (stop < loLimit)))
                {
                    processLockout = true;
                    break;
                }
            }
            return (processLockout);
        }

        /// <summary>
        /// Same overlap test as LockoutXO, against the WBM lockout pairs loaded by Init.
        /// </summary>
        public static bool LockoutWBM(double start, double stop)
        {
            bool processLockout = false;

            for (int i = 0; i < sm_WBMLockoutRanges.Length; i += 2)
            {
                double loLimit = sm_WBMLockoutRanges[i];
                double hiLimit = sm_WBMLockoutRanges[i + 1];

                if (((start > loLimit) && (start < hiLimit))
                    || ((stop > loLimit) && (stop < hiLimit))
                    || ((start < loLimit) && (stop > hiLimit))
                    || ((start > hiLimit) && (stop < loLimit)))
                {
                    processLockout = true;
                    break;
                }
            }
            return (processLockout);
        }

        /// <summary>
        /// Start frequency of an X-band LO-frequency band break. An index missing from the table
        /// gives 0.0 rather than an exception.
        /// </summary>
        public static double XBandLOStartFreq(int index)
        {
            if (sm_LOXBandBreaksDict.ContainsKey(index))
            {
                return (sm_LOXBandBreaksDict[index].Start);
            }
            else
            {
                return (0.0);
            }
        }

        /// <summary>
        /// Stop frequency counterpart of XBandLOStartFreq. It also returns 0.0 for an index that is
        /// missing.
        /// </summary>
        public static double XBandLOStopFreq(int index)
        {
            if (sm_LOXBandBreaksDict.ContainsKey(index))
            {
                return (sm_LOXBandBreaksDict[index].Stop);
            }
            else
            {
                return (0.0);
            }
        }

        /// <summary>
        /// Maximum gate step size for a PLL mode from the gate-control calibration. Other modes get
        /// 0. The array exists only after the first connector's Bind.
        /// </summary>
        public static double MaxStepSize(LOMode loMode)
        {
            double stepSize = 0.0;

            switch (loMode)
            {
                case LOMode.WBPLLW:
                    stepSize = sm_GateMaxStepSize[0];
                    break;
                case LOMode.WBPLLN:
                    stepSize = sm_GateMaxStepSize[1];
                    break;
                case LOMode.LNPLL:
                    stepSize = sm_GateMaxStepSize[2];
                    break;
            }
            return (stepSize);
        }

        /// <summary>
        /// Step delay counterpart of MaxStepSize, using the odd rows of the gate-control file.
        /// </summary>
        protected static double StepDelay(LOMode loMode)
        {
            double stepDelay = 0.0;

            switch (loMode)
            {
                case LOMode.WBPLLW:
                    stepDelay = sm_GateStepDelay[0];
                    break;
                case LOMode.WBPLLN:
                    stepDelay = sm_GateStepDelay[1];
                    break;
                case LOMode.LNPLL:
                    stepDelay = sm_GateStepDelay[2];
                    break;
            }
            return (stepDelay);
        }
        /// <summary>
        /// These four LO modes select the X-band (multiplier) tables. Every other mode selects the
        /// YTO tables, in BindDataTables, BandBreaksHt and the external mixing lookup.
        /// </summary>
        private bool UseMultiplier()
        {
            // Matching the band table to be used
            if ((m_currLOMode == LOMode.XOnly)
                || (m_currLOMode == LOMode.XOnlyPLL)
                || (m_currLOMode == LOMode.WBPLLNNoSSM)
                || (m_currLOMode == LOMode.LNPLL))
            {
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// True if a candidate spur's DDS frequency range overlaps any X-only avoidance range once
        /// that range is widened by effectiveBW on both sides. The candidate's limits may come in
        /// either order.
        /// </summary>
        public static bool DDSSpurToAvoid(double effectiveBW, DDSStandardSpurDataCalRow spurData)
        {
            bool spurToAvoid = false;

            // BuildDDSSpurList takes the same lock while it clears and refills the list, so the
            // scan never sees a half-built list.
            lock (sm_DDSSpursToAvoid)
            {
                for (int i = 0; i < sm_DDSSpursToAvoid.Count; i++)
                {
                    DDSStandardSpurDataCalRow calData = sm_DDSSpursToAvoid[i];
                    // Each avoidance range grows by the effective bandwidth on both sides before
                    // the overlap test.
                    double loLimitModified = (calData.SpurLoLimitDdsFreq - effectiveBW);
                    double hiLimitModified = (calData.SpurHiLimitDdsFreq + effectiveBW);
                    // The candidate's limits are sorted here, so a spur given with the high limit
                    // first is still tested correctly.
                    double spurLoLimit = Math.Min(spurData.SpurLoLimitDdsFreq,
                        spurData.SpurHiLimitDdsFreq);
                    double spurHiLimit = Math.Max(spurData.SpurHiLimitDdsFreq,
                        spurData.SpurLoLimitDdsFreq);

                    // Ranges overlap unless one lies wholly above the other. For a cal range of
                    // 100 to 110 MHz widened by 5 MHz to 95 to 115: a candidate of 118 to 112
                    // becomes 112 to 118 and overlaps; 116 to 120 does not.
                    if (!((loLimitModified > spurHiLimit)
                        || (hiLimitModified < spurLoLimit)))
                    {
                        spurToAvoid = true;
                    }
                }
            }
            return (spurToAvoid);
        }

        /// <summary>
        /// Same widened overlap test as DDSSpurToAvoid, applied only to PLL spur rows that share
        /// the candidate's DDS harmonic or its clock harmonic.
        /// </summary>
        public static bool PLLSpurToAvoid(double effectiveBW, DDSStandardSpurDataCalRow spurData)
        {
            bool spurToAvoid = false;

            // The lock is on the DDS list object, which BuildDDSSpurList also holds while it
            // rebuilds both lists, so it guards the PLL list as well.
            lock (sm_DDSSpursToAvoid)
            {
                for (int i = 0; i < sm_PLLSpursToAvoid.Count; i++)
                {
                    DDSStandardSpurDataCalRow calData = sm_PLLSpursToAvoid[i];

                    // Rows with neither harmonic in common are skipped, whatever their
                    // frequencies.
                    if ((calData.SpurDdsHarm == spurData.SpurDdsHarm)
                        || (calData.SpurClkHarm == spurData.SpurClkHarm))
                    {
                        double loLimitModified = (calData.SpurLoLimitDdsFreq - effectiveBW);
                        double hiLimitModified = (calData.SpurHiLimitDdsFreq + effectiveBW);
                        double spurLoLimit = Math.Min(spurData.SpurLoLimitDdsFreq,
                            spurData.SpurHiLimitDdsFreq);
                        double spurHiLimit = Math.Max(spurData.SpurHiLimitDdsFreq,
                            spurData.SpurLoLimitDdsFreq);

                        if (!((loLimitModified > spurHiLimit)
                            || (hiLimitModified < spurLoLimit)))
                        {
                            spurToAvoid = true;
                        }
                    }
                }
            }
            return (spurToAvoid);
        }

        /// <summary>
        /// Stores the spur row, bandwidth and offset chosen for the current segment in static
        /// fields shared by all instances.
        /// </summary>
        public static void SaveSegmentSpurData(DDSStandardSpurDataCalRow spurData,
            double effectiveBW, double spurOffset)
        {
            sm_SavedSpurData = spurData;
            sm_SavedSpurBW = effectiveBW;
            sm_SavedSpurOffset = spurOffset;
        }

        /// <summary>
        /// Resets the saved spur: no row, zero bandwidth, and double.MaxValue as an offset that
        /// cannot match.
        /// </summary>
        public static void ClearSpurData()
        {
            sm_SavedSpurData = null;
            sm_SavedSpurBW = 0.0;
            sm_SavedSpurOffset = double.MaxValue;
        }

        /// <summary>
        /// Stores the last R and N divider values. Both start at -1 until the first call.
        /// </summary>
        public static void SaveRN(int r, int n)
        {
            sm_SavedR = r;
            sm_SavedN = n;
        }

        public static int XModeClkHarmSpurLimit()
        {
            return (sm_XModeClkHarmSpurLimit);
        }

        public static double ZeroSpanEffectiveSpurSpan() { return (sm_ZeroSpanSpurSpan); }
        /// <summary>
        /// Saved spur bandwidth and offset start in the same state that ClearSpurData restores.
        /// </summary>
        protected static double sm_SavedSpurBW = 0.0;
        protected static double sm_SavedSpurOffset = double.MaxValue;
        protected static int sm_SavedR = -1;
        protected static int sm_SavedN = -1;
        public static int MaxClkHarmonic()
        {
            return (sm_MaxClkHarmonic);
        }

        /// <summary>
        /// -1 means no debug LO mode override is active.
        /// </summary>
        public static int DebugLoMode() { return (sm_DebugLOMode); }
        #endregion

        #region Site policy dependant logic for hijacking "D" band

        /// <summary>
        /// Changing this does not mark the tables stale. CalculateCapability rebinds on every call
        /// while it is true, and AdjustBandBreak and the band-lock helpers read it directly.
        /// </summary>
        public bool HyraxBand
        {
            get { return m_HyraxBand; }
            set { m_HyraxBand = value; }
        }

        #endregion

        #region Methods on Relationships with OTHER CI Instances

        /// <summary>
        /// Selects m_bandBreakDict and m_InternalBandFactors, in this order of precedence:
        /// LO-frequency tables when SpecifyLOFreqs is set; the external mixer's tables when
        /// external mixing is on; otherwise internal tables chosen by the X/YTO path, IF frequency,
        /// IF type and mixer state. It then filters the band table and clears the stale flag.
        /// </summary>
        protected override void BindDataTables()
        {
            // The mode recorded by CalculateCapability decides between the X-band multiplier
            // tables and the YTO tables for every branch below.
            bool useMultiplier = UseMultiplier();
            var softwarePreselMixerState = HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.Normal;
            // With no preselection config, the mixer state is taken as Normal, matching
            // CalculateCapability.
            if (SoftwarePreselection != null)
            {
                softwarePreselMixerState = SoftwarePreselection.ImageShift;
            }
            // LO-frequency mode ignores the IF and mixer state entirely.
            if (SpecifyLOFreqs)
            {
                if (useMultiplier)
                {
                    m_bandBreakDict = sm_LOXBandBreaksDict;
                    m_InternalBandFactors = sm_LOXBandFactorsDict;
                }
                else
                {
                    m_bandBreakDict = sm_LOYTOBandBreaksDict;
                    m_InternalBandFactors = sm_LOYTOBandFactorsDict;
                }
            }
            else if (ExternalMixingEnabled)
            {
                // The base class returns the band table for the current mixer setup, IF and mixing
                // direction.
                Synthesizer.ExtMixBandInfo extMixBandInfo =
                    RetrieveMixerBandTable(ExternalMixerSetup,
                        CurrentIFreq, ReverseMixingMode);
                // A null result leaves the previously selected tables and the band mapper
                // unchanged.
                if (extMixBandInfo != null)
                {
                    m_ExtMixBandInfo = extMixBandInfo;
                    if (useMultiplier)
                    {
                        m_bandBreakDict = m_ExtMixBandInfo.XModeFreqBandInfo;
                        m_InternalBandFactors = m_ExtMixBandInfo.XModeIntTableInfo;
                    }
                    else
                    {
                        m_bandBreakDict = m_ExtMixBandInfo.FreqBandInfo;
                        m_InternalBandFactors = m_ExtMixBandInfo.IntTableInfo;
                    }

                    // The mapper is cleared so RemapSegment and GetAlternateBands do not offer
                    // internal alternate bands while external mixing is active.
                    m_BandMapper.Clear();
                }
            }
            else
            {
                #region YTO/X Factor Mapping
                // The factor table is chosen first. The band-break dictionary is chosen separately
                // further down, so the two selections must stay consistent when either is changed.
                if (useMultiplier)
                {
                    switch (softwarePreselMixerState)
                    {
                        case SoftwarePreselectionConfig.PreselectorMixerState.Normal:
                            // The wideband IF output path takes priority over the IF frequency.
                            if (WidebandIFOut || m_currentIFType == IFTypes.UWBIFOUT)
                            {
                                m_InternalBandFactors = sm_XBand_WBIFOUT_FactorsDict;
                            }
                            else if (UltraWideBandIFreq == m_CurrentIFreq)
                            {
                                // At the ultra-wide IF frequency, the 1 GHz wide IF type has its
                                // own factors. Other IF types use the ultra-wide factors.
                                if (CurrentIFType == IFTypes.OneGHzWide)
                                {
                                    m_InternalBandFactors = sm_XBand_OneGHzWideFactorsDict;
                                }
                                else
                                {
                                    m_InternalBandFactors = sm_XBand_UltraWideFactorsDict;
                                }
                            }
                            else
                            {
                                m_InternalBandFactors = sm_XBandFactorsDict;
                            }
                            break;
                        // The alternate mixer state has a dedicated factor table for the dual
                        // ultra-wide IF as well as for the ultra-wide and 1 GHz wide variants.
                        case SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate:
                            if (DualUltraWideBandIFreq == m_CurrentIFreq)
                            {
                                m_InternalBandFactors = sm_XBand_A_DualUWBIFFactorsDict;
                            }
                            else if (UltraWideBandIFreq == m_CurrentIFreq)
                            {
                                if (CurrentIFType == IFTypes.OneGHzWide)
                                {
                                    m_InternalBandFactors = sm_XBand_A_OneGHzWideFactorsDict;
                                }
                                else
                                {
                                    m_InternalBandFactors = sm_XBand_A_UWBIFFactorsDict;
                                }
                            }
                            else
                            {
                                m_InternalBandFactors = sm_XBand_A_FactorsDict;
                            }
                            break;
                        // The Mix322_5 and Mix9922_5 states use a single X factor table each,
                        // whatever the IF.
                        case SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5:
                            m_InternalBandFactors = sm_XBand_C_FactorsDict;
                            break;
                        case SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5:
                            m_InternalBandFactors = sm_XBand_D_FactorsDict;
                            break;
                        // A mixer state not listed above throws, so BindDataTables fails before
                        // clearing the stale flag and the next access tries again.
                        default:
                            throw new Exception("No internal table for software preselector mixer state");
                    }
                }
                #endregion
                #region YTO Factor Mapping
                else
                {
                    // YTO path factor selection, with the same structure as the X path.
                    switch (softwarePreselMixerState)
                    {
                        case SoftwarePreselectionConfig.PreselectorMixerState.Normal:
                            if (WidebandIFOut || m_currentIFType == IFTypes.UWBIFOUT)
                            {
                                m_InternalBandFactors = sm_YTOBand_WBIFOUT_FactorsDict;
                            }
                            else if (UltraWideBandIFreq == m_CurrentIFreq)
                            {
                                if (CurrentIFType == IFTypes.OneGHzWide)
                                {
                                    m_InternalBandFactors = sm_YTO_OneGHzWideFactorsDict;
                                }
                                else
                                {
                                    m_InternalBandFactors = sm_YTO_UltraWideFactorsDict;
                                }                                
                            }
                            else
                            {
                                m_InternalBandFactors = sm_YTOBandFactorsDict;
                            }
                            break;
                        // In the alternate state, ultra-wide IF types other than 1 GHz wide fall
                        // back to the general alternate YTO factors.
                        case SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate:
                            if (UltraWideBandIFreq == m_CurrentIFreq)
                            {
                                if (CurrentIFType == IFTypes.OneGHzWide)
                                {
                                    m_InternalBandFactors = sm_YTO__A_OneGHzWideFactorsDict;
                                }
                                else
                                {
                                    m_InternalBandFactors = sm_YTOBand_A_FactorsDict;
                                }
                            }
                            else
                            {
                                m_InternalBandFactors = sm_YTOBand_A_FactorsDict;
                            }
                            break;
                        // At the ultra-wide IF frequency, Mix322_5 and Mix9922_5 reuse the Normal
                        // state's ultra-wide or 1 GHz wide factors. Only other IFs get the _C or
                        // _D tables.
                        case SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5:
                            if (UltraWideBandIFreq == m_CurrentIFreq)
                            {
                                if (CurrentIFType == IFTypes.OneGHzWide)
                                {
                                    m_InternalBandFactors = sm_YTO_OneGHzWideFactorsDict;
                                }
                                else
                                {
                                    m_InternalBandFactors = sm_YTO_UltraWideFactorsDict;
                                }
                            }
                            else
                            {
                                m_InternalBandFactors = sm_YTOBand_C_FactorsDict;
                            }
                            break;
                        case SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5:
                            if (UltraWideBandIFreq == m_CurrentIFreq)
                            {
                                if (CurrentIFType == IFTypes.OneGHzWide)
                                {
                                    m_InternalBandFactors = sm_YTO_OneGHzWideFactorsDict;
                                }
                                else
                                {
                                    m_InternalBandFactors = sm_YTO_UltraWideFactorsDict;
                                }
                            }
                            else
                            {
                                m_InternalBandFactors = sm_YTOBand_D_FactorsDict;
                            }
                            break;
                        default:
                            throw new Exception("No internal table for software preselector mixer state");
                    }
                }
                #endregion
                #region BandBreaks Mapping
                // Band-break selection. The output path is checked first, then the current IF
                // frequency against each known IF. An IF matching none of them leaves
                // m_bandBreakDict as it was.
                if (WidebandIFOut || m_currentIFType == IFTypes.UWBIFOUT)
                {
                    if (useMultiplier)
                    {
                        m_bandBreakDict = sm_WBIFOUTX_BandBreaksDict;
                    }
                    else
                    {
                        m_bandBreakDict = sm_WBIFOUT_BandBreaksDict;
                    }
                }
                else
                {
                    // Narrow-band IF is the only IF whose band breaks exist for all four mixer
                    // states.
                    if (NarrowBandIFreq == m_CurrentIFreq)
                    {
                        if (useMultiplier)
                        {
                            switch (softwarePreselMixerState)
                            {
                                // Only in the Normal state are all four states' band-break and
                                // factor tables registered with the mapper. This gives
                                // RemapSegment and GetAlternateBands the alternate tables while
                                // the Normal tables are active.
                                case SoftwarePreselectionConfig.PreselectorMixerState.Normal:
                                    m_bandBreakDict = sm_NBIFXBandBreaksDict;
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Normal, sm_NBIFXBandBreaksDict, sm_XBandFactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate, sm_NBIFX_A_BandBreaksDict, sm_XBand_A_FactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5, sm_NBIFX_C_BandBreaksDict, sm_XBand_C_FactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5, sm_NBIFX_D_BandBreaksDict, sm_XBand_D_FactorsDict);
                                    break;
                                // In non-Normal states only the active band breaks change. The
                                // mapper keeps whatever it was given the last time a Normal bind
                                // ran.
                                case SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate:
                                    m_bandBreakDict = sm_NBIFX_A_BandBreaksDict;
                                    break;
                                case SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5:
                                    m_bandBreakDict = sm_NBIFX_C_BandBreaksDict;
                                    break;
                                case SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5:
                                    m_bandBreakDict = sm_NBIFX_D_BandBreaksDict;
                                    break;
                                default:
                                    throw new Exception("No band break table for software preselector mixer state");
                            }
                        }
                        else
                        {
                            switch (softwarePreselMixerState)
                            {
                                case SoftwarePreselectionConfig.PreselectorMixerState.Normal:
                                    m_bandBreakDict = sm_NBIFYTOBandBreaksDict;
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Normal, sm_NBIFYTOBandBreaksDict, sm_YTOBandFactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate, sm_NBIFYTO_A_BandBreaksDict, sm_YTOBand_A_FactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5, sm_NBIFYTO_C_BandBreaksDict, sm_YTOBand_C_FactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5, sm_NBIFYTO_D_BandBreaksDict, sm_YTOBand_D_FactorsDict);   
                                    break;
                                case SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate:
                                    m_bandBreakDict = sm_NBIFYTO_A_BandBreaksDict;
                                    break;
                                case SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5:
                                    m_bandBreakDict = sm_NBIFYTO_C_BandBreaksDict;
                                    break;
                                case SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5:
                                    m_bandBreakDict = sm_NBIFYTO_D_BandBreaksDict;
                                    break;
                                default:
                                    throw new Exception("No band break table for software preselector mixer state");
                            }
                        }
                    }
                    else if (FortyMHzIFBWIFFreq == m_CurrentIFreq)
                    {
                        // For the 40 MHz, wide, ultra-wide and dual ultra-wide IFs, only the
                        // Normal and MixAlternate states have band breaks.
                        if (useMultiplier)
                        {
                            switch (softwarePreselMixerState)
                            {
                                case SoftwarePreselectionConfig.PreselectorMixerState.Normal:
                                    m_bandBreakDict = sm_MBIFXBandBreaksDict;
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Normal, sm_MBIFXBandBreaksDict,      sm_XBandFactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate, sm_MBIFX_A_BandBreaksDict, sm_XBand_A_FactorsDict);
                                    // The C and D states are registered with null tables, so
                                    // GetAlternateBands can return null entries for them at these
                                    // IFs.
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5, null, null);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5, null, null);
                                    break;
                                case SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate:
                                    m_bandBreakDict = sm_MBIFX_A_BandBreaksDict;
                                    break;
                                // Mix322_5 and Mix9922_5 throw here, even though the factor
                                // selection above accepted them.
                                default:
                                    throw new Exception("No band break table for software preselector mixer state");
                            }
                        }
                        else
                        {
                            switch (softwarePreselMixerState)
                            {
                                case SoftwarePreselectionConfig.PreselectorMixerState.Normal:
                                    m_bandBreakDict = sm_MBIFYTOBandBreaksDict;
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Normal, sm_MBIFYTOBandBreaksDict, sm_YTOBandFactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate, sm_MBIFYTO_A_BandBreaksDict, sm_YTOBand_A_FactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5, null, null);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5, null, null);
                                    break;
                                case SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate:
                                    m_bandBreakDict = sm_MBIFYTO_A_BandBreaksDict;
                                    break;
                                default:
                                    throw new Exception("No band break table for software preselector mixer state");
                            }
                        }
                    }
                    else if (WideBandIFreq == m_CurrentIFreq)
                    {
                        if (useMultiplier)
                        {
                            switch (softwarePreselMixerState)
                            {
                                case SoftwarePreselectionConfig.PreselectorMixerState.Normal:
                                    m_bandBreakDict = sm_WBIFXBandBreaksDict;
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Normal, sm_WBIFXBandBreaksDict, sm_XBandFactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate, sm_WBIFX_A_BandBreaksDict, sm_XBand_A_FactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5, null, null);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5, null, null);
                                    break;
                                case SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate:
                                    m_bandBreakDict = sm_WBIFX_A_BandBreaksDict;
                                    break;
                                default:
                                    throw new Exception("No band break table for software preselector mixer state");
                            }
                        }
                        else
                        {
                            switch (softwarePreselMixerState)
                            {
                                case SoftwarePreselectionConfig.PreselectorMixerState.Normal:
                                    m_bandBreakDict = sm_WBIFYTOBandBreaksDict;
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Normal, sm_WBIFYTOBandBreaksDict, sm_YTOBandFactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate, sm_WBIFYTO_A_BandBreaksDict, sm_YTOBand_A_FactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5, null, null);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5, null, null);
                                    break;
                                case SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate:
                                    m_bandBreakDict = sm_WBIFYTO_A_BandBreaksDict;
                                    break;
                                default:
                                    throw new Exception("No band break table for software preselector mixer state");
                            }
                        }
                    }
                    else if (UltraWideBandIFreq == m_CurrentIFreq)
                    {
                        if (useMultiplier)
                        {
                            switch (softwarePreselMixerState)
                            {
                                case SoftwarePreselectionConfig.PreselectorMixerState.Normal:
                                    // The IF type splits the ultra-wide IF frequency into the 1
                                    // GHz wide variant and the standard ultra-wide tables.
                                    if (CurrentIFType == IFTypes.OneGHzWide)
                                    {
                                        m_bandBreakDict = sm_OneGHzWideX_BandBreaksDict;
                                        m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Normal, sm_OneGHzWideX_BandBreaksDict, sm_XBand_OneGHzWideFactorsDict);
                                        m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate, sm_OneGHzWideX_A_BandBreaksDict, sm_XBand_A_OneGHzWideFactorsDict);
                                        m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5, null, null);
                                        m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5, null, null);
                                    }
                                    else
                                    {
                                        m_bandBreakDict = sm_UWBIFXBandBreaksDict;
                                        m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Normal, sm_UWBIFXBandBreaksDict, sm_XBand_UltraWideFactorsDict);
                                        // The alternate ultra-wide band breaks are registered with
                                        // the Normal ultra-wide factors, not an alternate factor
                                        // table.
                                        m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate, sm_UWBIFX_A_BandBreaksDict, sm_XBand_UltraWideFactorsDict);
                                        m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5, null, null);
                                        m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5, null, null);
                                    }
                                    break;
                                case SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate:
                                    if (CurrentIFType == IFTypes.OneGHzWide)
                                    {
                                        m_bandBreakDict = sm_OneGHzWideX_A_BandBreaksDict;
                                    }
                                    else
                                    {
                                        m_bandBreakDict = sm_UWBIFX_A_BandBreaksDict;
                                    }
                                    break;
                                default:
                                    throw new Exception("No band break table for software preselector mixer state");
                            }
                        }
                        else
                        {
                            switch (softwarePreselMixerState)
                            {
                                case SoftwarePreselectionConfig.PreselectorMixerState.Normal:
                                    if (CurrentIFType == IFTypes.OneGHzWide)
                                    {
                                        m_bandBreakDict = sm_OneGHzWideYTOBandBreaksDict;
                                        m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Normal, sm_OneGHzWideYTOBandBreaksDict, sm_YTO_OneGHzWideFactorsDict);
                                        m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate, sm_OneGHzWide_A_YTOBandBreaksDict, sm_YTO__A_OneGHzWideFactorsDict);
                                        m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5, null, null);
                                        m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5, null, null);
                                    }
                                    else
                                    {
                                        m_bandBreakDict = sm_UWBIFYTOBandBreaksDict;
                                        m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Normal, sm_UWBIFYTOBandBreaksDict, sm_YTO_UltraWideFactorsDict);
                                        m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate, sm_UWBIFYTO_A_BandBreaksDict, sm_YTO_UltraWideFactorsDict);
                                        m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5, null, null);
                                        m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5, null, null);
                                    }
                                    break;
                                case SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate:
                                    if (CurrentIFType == IFTypes.OneGHzWide)
                                    {
                                        m_bandBreakDict = sm_OneGHzWide_A_YTOBandBreaksDict;
                                    }
                                    else
                                    {
                                        m_bandBreakDict = sm_UWBIFYTO_A_BandBreaksDict;
                                    }
                                    break;
                                default:
                                    throw new Exception("No band break table for software preselector mixer state");
                            }
                        }
                    }
                    else if (DualUltraWideBandIFreq == m_CurrentIFreq)
                    {
                        if (useMultiplier)
                        {
                            switch (softwarePreselMixerState)
                            {
                                case SoftwarePreselectionConfig.PreselectorMixerState.Normal:
                                    m_bandBreakDict = sm_DualUWBIFXBandBreaksDict;
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Normal, sm_DualUWBIFXBandBreaksDict, sm_XBandFactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate, sm_DualUWBIFX_A_BandBreaksDict, sm_XBand_A_FactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5, null, null);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5, null, null);
                                    break;
                                case SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate:
                                    m_bandBreakDict = sm_DualUWBIFX_A_BandBreaksDict;
                                    break;
                                default:
                                    throw new Exception("No band break table for software preselector mixer state");
                            }
                        }
                        else
                        {
                            switch (softwarePreselMixerState)
                            {
                                case SoftwarePreselectionConfig.PreselectorMixerState.Normal:
                                    m_bandBreakDict = sm_DualUWBIFYTOBandBreaksDict;
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Normal, sm_DualUWBIFYTOBandBreaksDict, sm_YTOBandFactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate, sm_DualUWBIFYTO_A_BandBreaksDict, sm_YTOBand_A_FactorsDict);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5, null, null);
                                    m_BandMapper.AddBand(SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5, null, null);
                                    break;
                                case SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate:
                                    m_bandBreakDict = sm_DualUWBIFYTO_A_BandBreaksDict;
                                    break;
                                default:
                                    throw new Exception("No band break table for software preselector mixer state");
                            }
                        }
                    }
                }

                #endregion
            }

            // The band table is filtered only after both tables are chosen. The filter calls back
            // into overrides such as CheckBandBreaksAgainstOptions and AdjustBandBreak.
            FilterBandTable();
            // Cleared last, so any exception above leaves the tables stale and the next access
            // retries the bind.
            m_BandTableStale = false;
        }


        /// <summary>
        /// Swaps a band-break stop between the standard and Hyrax 6-to-7 break values to match
        /// HyraxBand. Only a stop exactly equal to the other value changes, so running it twice
        /// leaves the result the same.
        /// </summary>
        protected override void AdjustBandBreak(ref BandBreakInfo bbInfo)
        {
            if (HyraxBand == true)
            {
                // With HyraxBand set, a stop at the standard 6-to-7 break moves to the Hyrax
                // break.
                if (bbInfo.Stop == Band6to7Break)
                {
                    bbInfo.Stop = HyraxBand6to7Break;
                }
            }
            else
            {
                // With HyraxBand clear, a stop at the Hyrax break moves back to the standard
                // value.
                if (bbInfo.Stop == HyraxBand6to7Break)
                {
                    bbInfo.Stop = Band6to7Break;
                }
            }
        }

        /// <summary>
        /// Decides whether the band break at position index is the last of its group and sets
        /// nextKey to the key that follows it or, if last, to the current key. The last position
        /// always ends a group. Without HyraxBand, a break routed to UWBand6 also ends one unless
        /// the break above it is routed there too.
        /// </summary>
        protected override bool IsLastBand(int index, int key
                , List<int> bandKeys, ref int nextKey)
        {
            bool retBool = false;
            // The route is found from the harmonic band of this key, which depends on band lock
            // and external mixing through MapLOBandToHarmonicBand.
            MixFreqBandRouteSelectEnum currMixRoute =
                GetMixFreqBandRoute(MapLOBandToHarmonicBand(key));
            if ((index == (bandKeys.Count - 1))
                || (!(HyraxBand) && currMixRoute == MixFreqBandRouteSelectEnum.UWBand6))
            {
                if (index < bandKeys.Count - 1)
                {
                    // The key one above the current key is checked, not the next entry in
                    // bandKeys. With keys 0 to 5 and key 2 on UWBand6: if key 3 is also UWBand6,
                    // key 2 is not last; otherwise it is.
                    MixFreqBandRouteSelectEnum nextRoute =
                        GetMixFreqBandRoute(MapLOBandToHarmonicBand(key + 1));
                    if (nextRoute != MixFreqBandRouteSelectEnum.UWBand6)
                    {
                        retBool = true;
                        // Make sure we use current key and not next key
                        nextKey = key;
                    }
                }
                else
                {
                    retBool = true;
                    // Make sure we use current key and not next key
                    nextKey = key;
                }
            }

            // When not last, nextKey is the following entry in the key list. Index + 1 exists here
            // because the final position always returns true above.
            if (!retBool)
            {
                nextKey = bandKeys[index + 1];
            }
            return (retBool);
        }

        /// <summary>
        /// Both index lookups rebind stale tables first, so band-lock helpers never read a table
        /// from an older mode or IF.
        /// </summary>
        protected override int FirstIndexForRFBand(int rfBand)
        {
            if (m_BandTableStale)
            {
                BindDataTables();
            }
            return (m_InternalBandFactors.FirstIndexForRFBand(rfBand));
        }
        protected override int LastIndexForRFBand(int rfBand)
        {
            if (m_BandTableStale)
            {
                BindDataTables();
            }
            return (m_InternalBandFactors.LastIndexForRFBand(rfBand));
        }

        /// <summary>
        /// Band-break dictionary for a given IF, used by the base class. Unlike BindDataTables it
        /// ignores the mixer state and the IF type, and it returns null for an unknown IF, or under
        /// external mixing before a mixer table was fetched.
        /// </summary>
        protected override Dictionary<int, BandBreakInfo> BandBreaksHt(double IFFreq)
        {
            Dictionary<int, BandBreakInfo> retHT = null;

            #region DDS Normal
            bool useMultiplier = UseMultiplier();
            // External mixing returns the mixer's own dictionaries whatever the IF argument.
            if (ExternalMixingEnabled)
            {
                if (null != m_ExtMixBandInfo)
                {
                    if (useMultiplier)
                    {
                        retHT = m_ExtMixBandInfo.XModeFreqBandInfo;
                    }
                    else
                    {
                        retHT = m_ExtMixBandInfo.FreqBandInfo;
                    }
                }
            }
            #region DDS Factors Mapping
            else if (WidebandIFOut || m_currentIFType == IFTypes.UWBIFOUT)
            {
                // The wideband IF output path wins over the IF argument, as it does in
                // BindDataTables.
                if (useMultiplier)
                {
                    retHT = sm_WBIFOUTX_BandBreaksDict;
                }
                else
                {
                    retHT = sm_WBIFOUT_BandBreaksDict;
                }
            }
            else if (IFFreq == NarrowBandIFreq)
            {
                // The remaining branches match the IF argument exactly against each known IF and
                // pick the X or YTO dictionary for the Normal mixer state.
                if (useMultiplier)
                {
                    retHT = sm_NBIFXBandBreaksDict;
                }
                else
                {
                    retHT = sm_NBIFYTOBandBreaksDict;
                }
            }
            else if (IFFreq == FortyMHzIFBWIFFreq)
            {
                if (useMultiplier)
                {
                    retHT = sm_MBIFXBandBreaksDict;
                }
                else
                {
                    retHT = sm_MBIFYTOBandBreaksDict;
                }
            }
            else if (IFFreq == WideBandIFreq)
            {
                if (useMultiplier)
                {
                    retHT = sm_WBIFXBandBreaksDict;
                }
                else
                {
                    retHT = sm_WBIFYTOBandBreaksDict;
                }
            }
            else if (IFFreq == UltraWideBandIFreq)
            {
                if (useMultiplier)
                {
                    retHT = sm_UWBIFXBandBreaksDict;
                }
                else
                {
                    retHT = sm_UWBIFYTOBandBreaksDict;
                }
            }
            else if (IFFreq == DualUltraWideBandIFreq)
            {
                if (useMultiplier)
                {
                    retHT = sm_DualUWBIFXBandBreaksDict;
                }
                else
                {
                    retHT = sm_DualUWBIFYTOBandBreaksDict;
                }
            }
            #endregion DDS Factors Mapping
            #endregion
            return (retHT);
        }

        // Checking DDS Band Breaks for beyond standard #, trimming if option is enabled
        protected override bool CheckBandBreaksAgainstOptions(int index, string tableName)
        {
            // True keeps a band-break index. Only the named YTO and X band-break files are
            // trimmed, by installed options. Any other table name keeps every index, including the
            // dual ultra-wide X file.
            bool retVal = true;

            // Options are tested in a fixed order and the first match sets the limit, so a unit
            // reporting several options gets the limit of the earliest one tested.
            PathModelOptions options = PathModelOptions.Instance;
            // YTO band-break files. For example, with option 550 indexes 0 to 7 are kept and index
            // 8 is dropped.
            if ((0 == string.Compare(tableName,
                "LO_DLoopNarrowIFBandBreaks"))
                 || (0 == string.Compare(tableName,
                    "LO_DLoop40MHzIFBWBandBreaks"))
                 || (0 == string.Compare(tableName,
                    "LO_DLoopWideIFBandBreaks"))
                 || (0 == string.Compare(tableName,
                    "LO_DLoopUltraWideIFBandBreaks"))
                 || (0 == string.Compare(tableName,
                    "LO_DLoopDualUltraWideIFBandBreaks")))
            {
                if (options.IsOption("5CX"))
                {
                    retVal = (index <= 14);
                }
                else if (options.IsOption("HCX") || options.IsOption("590"))
                {
                    retVal = (index <= 13);
                }
                else if (options.IsOption("550"))
                {
                    retVal = (index <= 7);
                }
                else if (options.IsOption("526"))
                {
                    retVal = (index <= 5);
                }
                else if ((options.IsOption("513"))
                    || (options.IsOption("514")))
                {
                    retVal = (index <= 3);
                }
                else if ((options.IsOption("508"))
                    || (options.IsOption("507"))
                    || (options.IsOption("506")))
                {
                    retVal = (index <= 2);
                }
                else if ((options.IsOption("503"))
                    || (options.IsOption("504")))
                {
                    retVal = (index <= 1);
                }
                else
                {
                    // With none of the listed options, YTO indexes up to 7 are kept.
                    retVal = (index <= 7);
                }
            }
            else if ((0 == string.Compare(tableName,
                "DDSBandBreaksNBIFXBand"))
                 || (0 == string.Compare(tableName,
                    "DDSBandBreaksMBIFXBand"))
                 || (0 == string.Compare(tableName,
                    "DDSBandBreaksWBIFXBand"))
                 || (0 == string.Compare(tableName,
                    "DDSBandBreaksUWBIFXBand")))
            {
                // X-band band-break files follow the same option order with larger limits. For
                // example, option 526 keeps indexes 0 to 15.
                if (options.IsOption("5CX"))
                {
                    retVal = (index <= 29);
                }
                else if (options.IsOption("HCX") || options.IsOption("590"))
                {
                    retVal = (index <= 28);
                }
                else if (options.IsOption("550"))
                {
                    retVal = (index <= 20);
                }
                else if (options.IsOption("526"))
                {
                    retVal = (index <= 15);
                }
                else if ((options.IsOption("513"))
                    || (options.IsOption("514")))
                {
                    retVal = (index <= 10);
                }
                else if ((options.IsOption("508"))
                    || (options.IsOption("507"))
                    || (options.IsOption("506")))
                {
                    retVal = (index <= 7);
                }
                else if ((options.IsOption("503"))
                    || (options.IsOption("504")))
                {
                    retVal = (index <= 3);
                }
                else
                {
                    // With none of the listed options, X-band indexes up to 19 are kept.
                    retVal = (index <= 19);
                }
            }

            return (retVal);
        }

        /// <summary>
        /// Under band lock without external mixing, nudges the priority of the break at the edge of
        /// the locked harmonic band. Without a lock, or with external mixing, the priority passes
        /// through unchanged.
        /// </summary>
        override protected int SetPriority(int index, int priority)
        {
            int retPriority = priority;

            if ((-1 != BandLock) && (!ExternalMixingEnabled))
            {
                // For a lock on band 2 where the last index of band 1 is 7: index 7 with priority
                // 7 becomes priority 8. The same index with any other priority is left alone.
                if ((0 < BandLock)
                    && (index == LastIndexForRFBand(BandLock - 1)))
                {
                    if (index == priority)
                    {
                        retPriority = priority + 1;
                    }
                }
                else if ((HighestFreqBand > BandLock)
                    && (index == LastIndexForRFBand(BandLock))
                    && (index == priority + 1))
                {
                    // For a lock on band 2 below the highest band, with band 2 ending at index 12:
                    // index 12 with priority 11 returns 10, following the code's priority - 1.
                    retPriority = priority - 1;
                }
            }
            return (retPriority);
        }

        /// <summary>
        /// Under band lock, the stop of the locked harmonic's last band-break entry is raised by
        /// one SSM clock (50 MHz). There is no raise when the locked band is the highest or
        /// external mixing is on.
        /// </summary>
        override protected double BandLockAdjustStopHz(int index)
        {
            double retOffsetHz = 0.0;

            // We need to shift the stop information of the last entry for a given
            // harmonic up one bucket's worth of frequency if we will be applying bandlock
            if ((-1 != BandLock)
                && (!ExternalMixingEnabled)
                && (BandLock < HighestFreqBand)
                && (index == LastIndexForRFBand(BandLock)))
            {
                retOffsetHz = SsmClockFreq;
            }
            return (retOffsetHz);
        }

        /// <summary>
        /// Start offset applied to the first entry of a locked harmonic band. Without a lock, or
        /// with external mixing, the offset is zero.
        /// </summary>
        override protected double BandLockAdjustStartHz(int index)
        {
            double retOffsetHz = 0.0;

            // We need to shift the start information of the first entry for a given
            // harmonic if we will be applying bandlock
            if ((-1 != BandLock)
                && (!ExternalMixingEnabled))
            {
                // Band 0 never gets a start offset.
                if (0 == BandLock)
                {
                    retOffsetHz = 0.0;
                }
                else if ((1 == BandLock)
                    && (index == FirstIndexForRFBand(BandLock)))
                {
                    // A lock on band 1 moves the start of its first entry by 100 MHz. Other
                    // entries of band 1 fall through the tests below, which give 0 for them.
                    retOffsetHz = 100.0e6;
                }
                else if (HyraxBand)
                {
                    // With HyraxBand set, bands above 1 get no start offset.
                    retOffsetHz = 0.0;
                }
                else if (index == FirstIndexForRFBand(BandLock))
                {
                    // Otherwise the first entry of the locked band gets one SSM clock (50 MHz) of
                    // offset.
                    retOffsetHz = SsmClockFreq;
                }
            }
            return (retOffsetHz);
        }

        /// <summary>
        /// Extra frequency reach in Hz granted by installed options, 0 under external mixing. The
        /// first matching group wins, so a unit with both 526 and 513 gets 1200 MHz.
        /// </summary>
        override protected double ExtraReachForOption()
        {
            double retExtraReach = 0.0;

            if (!ExternalMixingEnabled)
            {
                // 700 MHz applies when none of the listed options is installed.
                retExtraReach = 700.0e6;
                PathModelOptions options = PathModelOptions.Instance;

                if ((options.IsOption("526"))
                    || (options.IsOption("550")))
                {
                    retExtraReach = 1200.0e6;
                }
                else if ((options.IsOption("513"))
                    || (options.IsOption("514")))
                {
                    retExtraReach = 200.0e6;
                }
                else if ((options.IsOption("508"))
                    || (options.IsOption("503"))
                    || (options.IsOption("504")))
                {
                    retExtraReach = 100.0e6;
                }
            }
            return (retExtraReach);
        }
        #region External Mixing

        /// <summary>
        /// Builds a fresh external mixer band table for one setup and IF. The YTO/PLL and X mode
        /// builders fill the two halves of the same object. The mixer setup is defaulted first
        /// because both builders read its arrays.
        /// </summary>
        protected override Synthesizer.ExtMixBandInfo BuildExternalMixerBandTable(DerivedMixerSetup mixerSetup, double ifFreq, bool reverseMixing)
        {
            Synthesizer.ExtMixBandInfo bandInfo = new Synthesizer.ExtMixBandInfo();

            bandInfo.IFreqInfo = ifFreq;
            bandInfo.FreqBandInfo = new Dictionary<int, BandBreakInfo>();
            bandInfo.IntTableInfo = new Synthesizer.InternalTableContainer();

            bandInfo.XModeFreqBandInfo = new Dictionary<int, BandBreakInfo>();
            bandInfo.XModeIntTableInfo = new Synthesizer.InternalTableContainer();

            // Fills in defaults on the setup object before any harmonic, filter or clip value is
            // read.
            GetDefaultedMixerSetup(mixerSetup);
            BuildYTOPLLBandTables(mixerSetup, bandInfo, reverseMixing);
            BuildDDSXModeBandTables(mixerSetup, bandInfo, reverseMixing);
            return (bandInfo);
        }

        /// <summary>
        /// Enters the monitor on the shared external mixing hashtable. It must be paired with
        /// UnlockExternalMixingBandTables on the same thread; Monitor.Exit throws otherwise. Both
        /// do nothing when external mixing was not supported at the first Bind.
        /// </summary>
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
        #endregion
        #region YTO/XMode External Mix Support
        /// <summary>
        /// Builds the X mode band breaks and factor rows for an external mixer. For each mixer
        /// harmonic it walks the four X-band LO bands, splitting bands where a doubler path ends.
        /// It converts each LO range to an RF range for the harmonic and IF, then adds one entry
        /// per surviving band with consecutive keys shared across all harmonics.
        /// </summary>
        private void BuildDDSXModeBandTables(DerivedMixerSetup mixerSetup,
            Synthesizer.ExtMixBandInfo bandInfo, bool reverseMixing)
        {
            double bandTopHz;
            double bandBotHz;
            int myBreakPoint = 0;
            // The number of times a doubled LO band may be split at a path boundary: two less than
            // the number of doubler path maxima, and never below zero.
            int numberDoublerPaths = Math.Max(0, m_SAFrontEnd.MaxLOFreqForFrontEndDoubler.Length - 2);

            // Harmonics are processed in setup order, and the last one gets a looser clip test
            // below.
            int lastHarmonic = mixerSetup.NumBands - 1;

            // The last doubler path maximum caps the LO upper edge for every doubled band.
            double myLastPath = m_SAFrontEnd.MaxLOFreqForFrontEndDoubler[m_SAFrontEnd.MaxLOFreqForFrontEndDoubler.Length - 1];
            for (int i = 0; i <= lastHarmonic; i++)
            {
                int currLOHarmonic = mixerSetup.Harmonic[i];
                // A zero harmonic would collapse every RF range onto the IF, so it is rejected
                // with an exception.
                if (0 == currLOHarmonic)
                {
                    throw new Exception("Invalid MixerSetup Harmonic");
                }
                // Reverse mixing makes the harmonic negative. The sign then flips the IF term in
                // the RF formulas below and is stored in the factor row.
                if (reverseMixing)
                {
                    currLOHarmonic *= -1;
                }

                // Four LO bands, indexes 0 to 3, unless doubling drops the top one.
                int lastLOBand = DdsXBandMaxExtMixLOFreq.Length - 1;
                int myPathIndex;
                if (mixerSetup.LODoubler[i])
                {
                    // Doubling the harmonic for calculations
                    currLOHarmonic *= 2;

                    // Drop the top DDS LO band if the last doubler path cannot reach it
                    if (myLastPath < DdsXBandMaxExtMixLOFreq[lastLOBand - 1])
                    {
                        // Only the top band is dropped. Lower bands are still clipped to the last
                        // path maximum when their edges are computed.
                        --lastLOBand;
                    }

                    // With several doubler paths, walking starts on path 1. With a single path,
                    // index 0 is used, which maps to RF band 23 below.
                    if (m_SAFrontEnd.HasMultipleLoDoublerPaths)
                    {
                        myPathIndex = 1;
                    }
                    else
                    {
                        myPathIndex = 0;
                    }
                }
                else
                {
                    myPathIndex = 0; // No doublers
                }

                // Split tracking: splitBand marks the band being revisited, pathCount counts the
                // splits done, and nextPathIndex runs ahead of myPathIndex while a split is
                // pending.
                int splitBand = -1;
                int pathCount = 0;
                int nextPathIndex = myPathIndex;

                int myBand = 0;
                // This is a while loop rather than a for loop, because a split band must be
                // visited twice without advancing.
                while (myBand <= lastLOBand)
                {
                    if (mixerSetup.LODoubler[i])
                    {
                        // Despite its name, bandTopHz holds the lower LO edge and bandBotHz the
                        // upper one. A doubled band starts no lower than the first doubler path
                        // minimum and ends no higher than the last path maximum.
                        bandTopHz = Math.Max(DdsXBandMinExtMixLOFreq[myBand],
                            m_SAFrontEnd.MinLOFreqForFrontEndDoubler[0]);
                        bandBotHz = Math.Min(DdsXBandMaxExtMixLOFreq[myBand], myLastPath);

                        if (m_SAFrontEnd.HasMultipleLoDoublerPaths)
                        {
                            // On the second pass over a split band, move to the next path and
                            // start at its minimum. With a band of 5.7 to 7.3 GHz, path 1 ending
                            // at 6.5 GHz and path 2 starting at 6.4 GHz, the first pass covers 5.7
                            // to 6.5 GHz and the second 6.4 to 7.3 GHz.
                            if ((myBand == splitBand)
                                && (m_SAFrontEnd.MinLOFreqForFrontEndDoubler[nextPathIndex] > bandTopHz))
                            {
                                // Second pass over a split band starts at the next doubler path
                                ++myPathIndex;
                                bandTopHz = m_SAFrontEnd.MinLOFreqForFrontEndDoubler[myPathIndex];
                            }
                            else if ((pathCount < numberDoublerPaths)
                                && (m_SAFrontEnd.MaxLOFreqForFrontEndDoubler[myPathIndex] < bandBotHz))
                            {
                                // The current doubler path ends inside this band, so split it
                                splitBand = myBand;
                                // The upper edge becomes the current path's maximum. The pending
                                // path index makes repeatBand true after the entry is added.
                                bandBotHz = m_SAFrontEnd.MaxLOFreqForFrontEndDoubler[myPathIndex];
                                ++nextPathIndex;
                                ++pathCount;
                            }
                        }
                    }
                    else
                    {
                        // Without a doubler, the LO band edges are used as they are.
                        bandTopHz = DdsXBandMinExtMixLOFreq[myBand];
                        bandBotHz = DdsXBandMaxExtMixLOFreq[myBand];
                    }

                    // Adjustments based on LPF RF frequency limits
                    if (mixerSetup.LpfMinLoFreq[i] > bandTopHz)
                    {
                        // The lowpass filter limits narrow the LO range. A maximum of 0 means no
                        // upper filter limit.
                        bandTopHz = mixerSetup.LpfMinLoFreq[i];
                    }

                    if ((0 < mixerSetup.LpfMaxLoFreq[i])
                        && (mixerSetup.LpfMaxLoFreq[i] < bandBotHz))
                    {
                        bandBotHz = mixerSetup.LpfMaxLoFreq[i];
                    }

                    // Stays false unless an entry is added while a split is pending, so a band
                    // that adds no entry is never revisited.
                    bool repeatBand = false;
                    // Upper RF edge from the lower mixing product first: |IF - |h| x upper LO|.
                    // With an IF of 0.3 GHz, h = 2 and an upper LO of 4.6 GHz, this is 8.9 GHz.
                    double currLFHz = Math.Abs(bandInfo.IFreqInfo - (Math.Abs(currLOHarmonic) * bandBotHz));

                    // If there is not enough reach in this harmonic to go to the clip,
                    // it will get picked in the next harmonic
                    if (!((0 < mixerSetup.ClipMinFreq)
                        && (currLFHz <= mixerSetup.ClipMinFreq)))
                    {
                        // If that product is within the harmonic's maximum, or the last harmonic
                        // is still under the clip maximum, the sum product is used instead. In the
                        // example, 0.3 + 9.2 = 9.5 GHz.
                        if ((currLFHz < mixerSetup.MaxFreq[i])
                             || ((i == lastHarmonic) // Last harmonic to evaluate
                                 && (currLFHz < mixerSetup.ClipMaxFreq)))
                        {
                            // The signed harmonic is used here, so for reverse mixing this is |IF
                            // - |h| x LO|.
                            currLFHz = Math.Abs(bandInfo.IFreqInfo + (currLOHarmonic * bandBotHz));
                        }

                        // A positive cutoff maximum caps the upper RF edge.
                        if ((mixerSetup.CutoffMaxFreq[i] > 0.0)
                            && (mixerSetup.CutoffMaxFreq[i] < currLFHz))
                        {
                            currLFHz = mixerSetup.CutoffMaxFreq[i];
                        }

                        // Calculate (approx.) RF at the band boundaries
                        double rfHz = bandInfo.IFreqInfo + (Math.Abs(currLOHarmonic) * bandTopHz);

                        // For one specific mixer selection, the second harmonic's lower RF edge is
                        // pulled down to its minimum frequency when above it.
                        if ((1 == i)
                            && (MixerSelection.KeysightMxgEmxEsgHarmonicMixing == mixerSetup.MixerID)
                            && (0.0 < mixerSetup.MinFreq[i])
                            && (rfHz > mixerSetup.MinFreq[i]))
                        {
                            rfHz = mixerSetup.MinFreq[i];
                        }

                        // A lower edge at or above a positive clip maximum yields no entry for
                        // this band.
                        if (!((0.0 < mixerSetup.ClipMaxFreq)
                            && (rfHz >= mixerSetup.ClipMaxFreq)))
                        {
                            if ((0.0 < mixerSetup.MinFreq[i])
                                && (rfHz > mixerSetup.MinFreq[i]))
                            {
                                // Recomputes the lower edge with the signed harmonic when it is
                                // still above the harmonic's minimum. In the example, 0.3 + 2 x
                                // 3.75 = 7.8 GHz, so the entry spans 7.8 to 9.5 GHz.
                                rfHz = Math.Abs(bandInfo.IFreqInfo + (currLOHarmonic * bandTopHz));
                            }

                            // The cutoff minimum raises the lower edge; a zero cutoff never does.
                            if (mixerSetup.CutoffMinFreq[i] > rfHz)
                            {
                                rfHz = mixerSetup.CutoffMinFreq[i];
                            }

                            // Cannot have a negative IF output band break for low C band
                            if ((0 < i) // Not the 1st harmonic we evaluate
                                && (rfHz < mixerSetup.MinFreq[i]))
                            {
                                rfHz = mixerSetup.MinFreq[i];
                            }
                            // Every harmonic except the last is capped at its maximum, which
                            // leaves the final harmonic to reach the clip.
                            if ((i < lastHarmonic) // Not the last harmonic we evaluate
                                && (0.0 != mixerSetup.MaxFreq[i])
                                && (currLFHz > mixerSetup.MaxFreq[i]))
                            {
                                currLFHz = mixerSetup.MaxFreq[i];
                            }

                            // Build up and load the data structures
                            BandBreakInfo xBBInfo = new BandBreakInfo();
                            Synthesizer.InternalTable xITInfo = new Synthesizer.InternalTable();

                            // The band-break key, priority and factor index are all the running
                            // breakpoint counter, so keys are consecutive across all harmonics.
                            xBBInfo.Start = rfHz;
                            xBBInfo.Stop = currLFHz;
                            xBBInfo.Priority = myBreakPoint;
                            xITInfo.Index = myBreakPoint;
                            // The stored harmonic carries the reverse-mixing sign and the doubling
                            // factor.
                            xITInfo.LOHarmonic = currLOHarmonic;
                            xITInfo.LOBand = myBand;
                            // Doubled bands get RF band 23 to 26 by doubler path index; undoubled
                            // bands get 22.
                            if (mixerSetup.LODoubler[i])
                            {
                                switch (myPathIndex)
                                {
                                    case 0:
                                        xITInfo.RFBand = 23;
                                        break;
                                    case 1:
                                        xITInfo.RFBand = 24;
                                        break;
                                    case 2:
                                        xITInfo.RFBand = 25;
                                        break;
                                    case 3:
                                        xITInfo.RFBand = 26;
                                        break;
                                }
                            }
                            else
                            {
                                xITInfo.RFBand = 22;
                            }

                            // The key is unique because the counter only increases; Dictionary.Add
                            // would throw on a duplicate key.
                            bandInfo.XModeFreqBandInfo.Add(myBreakPoint, xBBInfo);
                            bandInfo.XModeIntTableInfo.Add(myBreakPoint, xITInfo);
                            ++myBreakPoint;

                            // A split band is visited again for the next doubler path
                            repeatBand = (myPathIndex != nextPathIndex);
                        }
                    }

                    // The band index advances only when no second pass is pending for a split.
                    if (!repeatBand)
                    {
                        ++myBand;
                    }
                }
            }

            // Trimming to the mixer's frequency limits applies to the whole X mode dictionary once
            // all harmonics are built.
            TrimMixerFrequencyLimits(mixerSetup, bandInfo.XModeFreqBandInfo);
        }

        #endregion
        #endregion

        #region Methods Between Call of Base Class Methods and CI Specific Implementation of Those Methods
        #region SYNTH/init: Get DDS LO spur config from cal file.
        // This data will be used to characterize the LO spurs
        private void BuildDDSSpurList()
        {
            // Rebuilds both spur lists from the standard spurs and the customer spurs chosen by
            // the control value, keeping only rows that pass SpurDataValid. It runs only when both
            // lists exist, which is true once Init has created them.
            if ((null != sm_DDSSpursToAvoid)
                && (null != sm_PLLSpursToAvoid))
            {
                // The DDS list is the lock object for both lists, matching DDSSpurToAvoid and
                // PLLSpurToAvoid.
                lock (sm_DDSSpursToAvoid)
                {
                    sm_DDSSpursToAvoid.Clear();
                    sm_PLLSpursToAvoid.Clear();

                    // Standard spurs are looked up by the keys "0" to Count-1. A key absent from
                    // the table gives null and is skipped.
                    for (int i = 0; i < sm_StandardSpursToAvoid.Count; i++)
                    {
                        DDSStandardSpurDataCalRow calRow
                            = sm_StandardSpursToAvoid[i.ToString()]
                                as DDSStandardSpurDataCalRow;

                        if ((null != calRow) && SpurDataValid(calRow))
                        {
                            // Only rows flagged AvoidXOnly go to the X-only list. Contains stops a
                            // row from being added twice.
                            if ((0 != calRow.AvoidXOnly)
                                && (!sm_DDSSpursToAvoid.Contains(calRow)))
                            {
                                sm_DDSSpursToAvoid.Add(calRow);
                            }

                            // Rows with a nonzero DDS or clock harmonic go to the PLL list. A row
                            // can be in both lists.
                            if ((0 != calRow.SpurDdsHarm) || (0 != calRow.SpurClkHarm))
                            {
                                if (!sm_PLLSpursToAvoid.Contains(calRow))
                                {
                                    sm_PLLSpursToAvoid.Add(calRow);
                                }
                            }
                        }
                    }

                    // If CustomerSpurControlField is 0, then the customer
                    // spurs hash should be ignored. If CustomerSpurControlField
                    // is -1, then use all of the customer's spurs. Otherwise, 
                    // CustomerSpurControlField is the value of the one customer
                    // spur to use.
                    int minIndex, maxIndex;

                    // A negative control value, set to -1 by the handler, selects every customer
                    // spur from key 0 to Count-1.
                    if (LOControlConsts.CustomerSpurControlDefault > sm_CustomerSpurControl)
                    {
                        minIndex = 0;
                        maxIndex = sm_CustomerSpursToAvoid.Count;
                    }
                    else if ((LOControlConsts.CustomerSpurControlDefault
                        < sm_CustomerSpurControl)
                        && (sm_CustomerSpursToAvoid.Count >= sm_CustomerSpurControl))
                    {
                        // A positive control n within the spur count selects only key n-1. For
                        // example, control 3 with five spurs uses only key "2".
                        minIndex = sm_CustomerSpurControl - 1;
                        maxIndex = sm_CustomerSpurControl;
                    }
                    else
                    {
                        // Control 0, or a value above the spur count, sets an empty range, so no
                        // customer spur is used.
                        minIndex = sm_CustomerSpurControl;
                        maxIndex = sm_CustomerSpurControl;
                    }

                    // Customer rows are filtered and deduplicated the same way as the standard
                    // rows above.
                    for (int i = minIndex; i < maxIndex; ++i)
                    {
                        DDSStandardSpurDataCalRow calRow
                            = sm_CustomerSpursToAvoid[i.ToString()]
                                as DDSStandardSpurDataCalRow;

                        if ((null != calRow) && SpurDataValid(calRow))
                        {
                            if ((0 != calRow.AvoidXOnly)
                                && (!sm_DDSSpursToAvoid.Contains(calRow)))
                            {
                                sm_DDSSpursToAvoid.Add(calRow);
                            }

                            if ((0 != calRow.SpurDdsHarm) || (0 != calRow.SpurClkHarm))
                            {
                                if (!sm_PLLSpursToAvoid.Contains(calRow))
                                {
                                    sm_PLLSpursToAvoid.Add(calRow);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// A spur row is usable only with a positive low limit, a high limit at or above it, and at
        /// least one reason to avoid it: the X-only flag, a clock harmonic or a DDS harmonic.
        /// </summary>
        private bool SpurDataValid(DDSStandardSpurDataCalRow spurData)
        {
            bool retVal = false;

            if ((0 < spurData.SpurLoLimitDdsFreq)
                && (spurData.SpurLoLimitDdsFreq <= spurData.SpurHiLimitDdsFreq)
                && ((0 != spurData.AvoidXOnly)
                    || (0 != spurData.SpurClkHarm)
                    || (0 != spurData.SpurDdsHarm)))
            {
                retVal = true;
            }
            return (retVal);
        }
        /// <summary>
        /// Maximum LO sweep rate in Hz per second. The noise filter wins first. Software gating
        /// uses the WBPLLW gated rate whatever the mode. Otherwise the rate depends on the mode,
        /// and unlisted modes get 0.
        /// </summary>
        public static double MaximumDDSSweepRate(GateMethod gateMethod, LOMode loMode, bool noiseFilterOn)
        {
            double rate = 0.0;

            if (noiseFilterOn)
            {
                rate = sm_MaxNoiseFilterSweepRate;
            }
            else if (GateMethod.Software == gateMethod)
            {
                // This is the WBPLLW gated rate even for WBPLLN or X-only modes. Their own gated
                // rates are stored but not selected here.
                rate = sm_MaxGatedLOSweepRate_WBPLLW;
            }
            else switch (loMode)
                {
                    case LOMode.WBPLLW:
                    case LOMode.WBPLLW_WO_PLL:
                        rate = sm_MaxSweepRate_WBPLLW;
                        break;
                    case LOMode.WBPLLN:
                        rate = sm_MaxSweepRate_WBPLLN;
                        break;
                    case LOMode.XOnly:
                    case LOMode.XOnlyPLL:
                        rate = sm_MaxSweepRate_XOnly;
                        break;
                    case LOMode.LNPLL:
                        rate = sm_MaxSweepRate_LNW;
                        break;
                }
            return (rate);
        }
        #endregion

        #region Dynamic Update Handling
        #region XO LO Lockout ranges
        /// <summary>
        /// Filled by Init from the lockout calibration files and read in lo/hi pairs by LockoutXO
        /// and LockoutWBM.
        /// </summary>
        private static double[] sm_XOLockoutRanges = null;
        private static double[] sm_WBMLockoutRanges = null;
                
        #endregion

        #region LO/X Band RF to LO Band Breaks/Factors

        /// <summary>
        /// Band-break handlers forward each changed row to the base BandBreaksRowChanged with their
        /// own dictionary, file name, flag and drop index. A drop index of -1 drops and shifts
        /// nothing; 0 drops the zero-reference row.
        /// </summary>
        private void LOXBandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_LOXBandBreaksDict, e,
                "DDSBandBreaksLOXBand", true, -1);
        }

        /// <summary>
        /// Factor handlers forward the row to SynthFactorsRowChanged with their own container and
        /// drop index.
        /// </summary>
        private void LOXBandFactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_LOXBandFactorsDict, e, -1);
        }
        #endregion

        #region LO/YTO RF to LO Band Breaks/Factors

        /// <summary>
        /// Besides updating the table, every row also feeds the LO clip limits. Rows 0, 5, 10 and
        /// so on set the minimum, and rows 1, 6, 11 and so on set the maximum, so the last such row
        /// written wins.
        /// </summary>
        private void LOYTOBandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            switch (e.Index % 5)
            {
                case 0:
                    sm_ClipMinLOFreq = e.Value;
                    break;
                case 1:
                    sm_ClipMaxLOFreq = e.Value;
                    break;
            }

            BandBreaksRowChanged(sm_LOYTOBandBreaksDict, e,
                "LO_DLoopBandBreaksLOFreq", true, -1);
        }

        private void LOYTOBandFactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_LOYTOBandFactorsDict, e, -1);
        }
        #endregion

        #region Normal X Mode IF

        private void NBIFXBandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            // When LO nulling is supported nothing is dropped. Otherwise row 0 is dropped and the
            // later rows shift down by one.
            BandBreaksRowChanged(sm_NBIFXBandBreaksDict, e,
                "DDSBandBreaksNBIFXBand", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region 40 MHzIFBW X Mode IF

        private void MBIFXBandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_MBIFXBandBreaksDict, e,
                "DDSBandBreaksMBIFXBand", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region Wide X Mode IF

        private void WBIFXBandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_WBIFXBandBreaksDict, e,
                "DDSBandBreaksWBIFXBand", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region Ultra Wide X Mode IF

        private void UWBIFXBandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_UWBIFXBandBreaksDict, e,
                "DDSBandBreaksUWBIFXBand", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region Dual Ultra Wide X Mode IF
        private void DualUWBIFXBandBreaksRowChanged(Object sender,
            CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_DualUWBIFXBandBreaksDict, e,
                "DDSBandBreaksDualUWBIFXBand", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region X Band Factors

        private void XBandFactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            // The X and YTO Normal factor tables use the same LO-nulling drop rule as their
            // band-break files, so factor indexes stay aligned with band-break keys.
            SynthFactorsRowChanged(sm_XBandFactorsDict, e,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region Normal X Mode IF

        private void NBIFX_A_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_NBIFX_A_BandBreaksDict, e,
                "DDS_A_BandBreaksNBIFXBand", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region 40 MHzIFBW X Mode IF

        private void MBIFX_A_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_MBIFX_A_BandBreaksDict, e,
                "DDS_A_BandBreaksMBIFXBand", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region Wide X Mode IF

        private void WBIFX_A_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_WBIFX_A_BandBreaksDict, e,
                "DDS_A_BandBreaksWBIFXBand", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region Ultra Wide X Mode IF

        private void UWBIFX_A_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_UWBIFX_A_BandBreaksDict, e,
                "DDS_A_BandBreaksUWBIFXBand", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region Dual Ultra Wide X Mode IF
        private void DualUWBIFX_A_BandBreaksRowChanged(Object sender,
            CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_DualUWBIFX_A_BandBreaksDict, e,
                "DDS_A_BandBreaksDualUWBIFXBand", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region X Band MB/WBIFOUT Band Breaks/Factors

        /// <summary>
        /// The WBIFOUT, ultra-wide, 1 GHz wide, _C and _D tables never drop a row: they always pass
        /// -1.
        /// </summary>
        private void WBIFOUT_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_WBIFOUT_BandBreaksDict, e,
                "LO_DLoopWBIFOUTBandBreaks", false, -1);
        }
        #endregion
        #region X Band MBWBIFOUT Band Breaks/Factors

        private void WBIFOUTX_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_WBIFOUTX_BandBreaksDict, e,
                "DDS_WBIFOUTBandBreaks", false, -1);
        }
        
        #endregion

        #region X Band UltraWideFactorsRow

        private void XBand_UltraWideFactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_XBand_UltraWideFactorsDict, e, -1);
        }

        private void YTO_UltraWideFactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_YTO_UltraWideFactorsDict, e, -1);
        }
        #endregion
        #region X Band OneGHzWideFactorsRow
        private void XBand_OneGHzWideFactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_XBand_OneGHzWideFactorsDict, e, -1);
        }
        private void XBand_A_OneGHzWideFactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_XBand_A_OneGHzWideFactorsDict, e, -1);
        }
        private void XBand_A_DualUWIFFactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_XBand_A_DualUWBIFFactorsDict, e, -1);
        }
        private void XBand_A_UWIFFactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_XBand_A_UWBIFFactorsDict, e, -1);
        }
        private void YTO_OneGHzWideFactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_YTO_OneGHzWideFactorsDict, e, -1);
        }
        private void YTO_A_OneGHzWideFactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_YTO__A_OneGHzWideFactorsDict, e, -1);
        }
        #endregion

        #region X Band WBIFOUT Factors Row

        private void YTO_WBIFOUTFactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_YTOBand_WBIFOUT_FactorsDict, e, -1);
        }
        private void XBand_WBIFOUTFactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_XBand_WBIFOUT_FactorsDict, e, -1);
        }


        #endregion

        #region X Band 322.5 Factors Row

        private void XBand_C_FactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_XBand_C_FactorsDict, e, -1);
        }

        private void YTOBand_C_FactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_YTOBand_C_FactorsDict, e, -1);
        }

        #endregion

        #region X Band 9922.5 Factors Row
        private void XBand_D_FactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_XBand_D_FactorsDict, e, -1);
        }

        private void YTOBand_D_FactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_YTOBand_D_FactorsDict, e, -1);
        }

        #endregion

        #region X Band A Factors Row

        private void XBand_A_FactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_XBand_A_FactorsDict, e,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region Normal X Mode IF

        private void NBIFX_C_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_NBIFX_C_BandBreaksDict, e,
                "DDS_C_BandBreaksNBIFXBand", false, -1);
        }
        private void NBIFYTO_C_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_NBIFYTO_C_BandBreaksDict, e,
                "LO_DLoop_C_NarrowIFBandBreaks", false, -1);
        }
        #endregion

        #region Normal X Mode IF

        private void NBIFX_D_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_NBIFX_D_BandBreaksDict, e,
                "DDS_D_BandBreaksNBIFXBand", false, -1);
        }
        private void NBIFYTO_D_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_NBIFYTO_D_BandBreaksDict, e,
                "LO_DLoop_D_NarrowIFBandBreaks", false, -1);
        }
        #endregion

        #region OneGHzWide X Mode IF
        private void OneGHzWideX_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_OneGHzWideX_BandBreaksDict, e,
                "DDSBandBreaksOneGHzWideIFXBand", false, -1);
        }
        private void OneGHzWideX_A_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_OneGHzWideX_A_BandBreaksDict, e,
                "DDS_A_BandBreaksOneGHzWideIFXBand", false, -1);
        }
        private void OneGHzWideYTOBandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_OneGHzWideYTOBandBreaksDict, e,
                "LO_DLoopOneGHzWideIFBandBreaks", false, -1);
        }
        private void OneGHzWideYTO_A_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_OneGHzWide_A_YTOBandBreaksDict, e,
                "LO_DLoop_A_OneGHzWideIFBandBreaks", false, -1);
        }
        #endregion

        #region Normal YTO IF

        private void NBIFYTOBandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_NBIFYTOBandBreaksDict, e,
                "LO_DLoopNarrowIFBandBreaks", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region 40 MHzIFBW YTO IF

        private void MBIFYTOBandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_MBIFYTOBandBreaksDict, e,
                "LO_DLoop40MHzIFBWBandBreaks", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region Wide YTO2 IF

        private void WBIFYTOBandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_WBIFYTOBandBreaksDict, e,
                "LO_DLoopWideIFBandBreaks", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region Ultra Wide YTO IF

        private void UWBIFYTOBandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_UWBIFYTOBandBreaksDict, e,
                "LO_DLoopUltraWideIFBandBreaks", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region Dual Ultra Wide YTO IF
        private void DualUWBIFYTOBandBreaksRowChanged(Object sender,
            CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_DualUWBIFYTOBandBreaksDict, e,
                "LO_DLoopDualUltraWideIFBandBreaks", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region YTO Bands Factors

        private void YTOBandFactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_YTOBandFactorsDict, e,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region YTO/A Normal YTO IF

        private void NBIFYTO_A_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_NBIFYTO_A_BandBreaksDict, e,
                "LO_DLoop_A_NarrowIFBandBreaks", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region YTO/A 40 MHzIFBW YTO IF

        private void MBIFYTO_A_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_MBIFYTO_A_BandBreaksDict, e,
                "LO_DLoop_A_40MHzIFBWBandBreaks", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region YTO/A Wide YTO IF
        private void WBIFYTO_A_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_WBIFYTO_A_BandBreaksDict, e,
                "LO_DLoop_A_WideIFBandBreaks", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region YTO/A Ultra Wide IF Band Breaks/Factors

        private void UWBIFYTO_A_BandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_UWBIFYTO_A_BandBreaksDict, e,
                "LO_DLoop_A_UltraWideIFBandBreaks", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region YTO/A Dual Ultra Wide IF Band Breaks/Factors
        private void DualUWBIFYTO_A_BandBreaksRowChanged(Object sender,
            CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_DualUWBIFYTO_A_BandBreaksDict, e,
                "LO_DLoop_A_DualUltraWideIFBandBreaks", false,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region YTO Band Factors

        private void YTOBand_A_FactorsRowChanged(Object sender,
            SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_YTOBand_A_FactorsDict, e,
                (LONullingSupported ? -1 : 0));
        }
        #endregion

        #region Updating internal factors table 

        /// <summary>
        /// Updates or creates the factor row for a calibration change. The row named by deleteBand
        /// is ignored, and later rows shift down one slot to stay aligned with band-break keys.
        /// Unset multiplier fields become 1 and an unset or unreadable LO band becomes 0. The
        /// change is flagged through m_newInternalTable.
        /// </summary>
        private void SynthFactorsRowChanged(InternalTableContainer ht,
            SynthCalFileChangedEventArgs e, int deleteBand)
        {
            int idx = e.Index;

            // The dropped row changes nothing, and it leaves the new-table flag alone too.
            if (deleteBand != idx)
            {
                // With deleteBand 0, calibration rows 1 and 2 are stored at keys 0 and 1. With -1,
                // keys equal calibration indexes.
                if ((0 <= deleteBand)
                    && (idx > deleteBand))
                {
                    // since ZeroRef bucket is not in the cal file,
                    // we need to shift the indexes appropriately
                    idx--;
                }

                InternalTable it;
                // An existing row is updated in place, so any reader that already holds it sees
                // the new values.
                if (ht.ContainsKey(idx))
                {
                    it = ht[idx];
                }
                else
                {
                    it = new InternalTable();
                    // The index is set on the new row and used as its key in the same expression,
                    // keeping the two equal.
                    ht.Add(it.Index = idx, it);
                }

                it.LOHarmonic = e.Value.getLOHarmonic();
                it.RFBand = e.Value.getRFBand();

                // Each nullable multiplier field falls back to 1 when absent, so products of
                // multipliers never become 0.
                int? rowValue = e.Value.LO_Multiplier;
                if (rowValue.HasValue)
                {
                    it.LOMultiplier = (int)rowValue;
                }
                else
                {
                    it.LOMultiplier = 1;
                }

                rowValue = e.Value.LO_MultiplierHarmonic;
                if (rowValue.HasValue)
                {
                    it.LOMultiplierHarmonic = (int)rowValue;
                }
                else
                {
                    it.LOMultiplierHarmonic = 1;
                }

                rowValue = e.Value.FirstLOMultiplier;
                if (rowValue.HasValue)
                {
                    it.FirstLOMultiplier = (int)rowValue;
                }
                else
                {
                    it.FirstLOMultiplier = 1;
                }

                rowValue = e.Value.VDubbyaMultiplier;
                if (rowValue.HasValue)
                {
                    it.VDubbyaMultiplier = (int)rowValue;
                }
                else
                {
                    it.VDubbyaMultiplier = 1;
                }

                // Any exception while reading the LO band is caught and treated as band 0, the
                // same as an absent value.
                try
                {
                    rowValue = e.Value.LOBand;
                    if (rowValue.HasValue)
                    {
                        it.LOBand = (int)rowValue;
                    }
                    else
                    {
                        it.LOBand = 0;
                    }
                }
                catch
                {
                    it.LOBand = 0;
                }

                // Tells the base class that the factor data changed since it was last used.
                m_newInternalTable = true;
            }
        }

        #endregion

        /// <summary>
        /// Maps pre-sweep time rows by index: 0 is wideband PLL wide loop bandwidth, 1 is X-only,
        /// and 2 is wideband PLL narrow loop bandwidth. Other rows are ignored.
        /// </summary>
        private void PreSweepTimeRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double val = e.Value;

            switch (index)
            {
                case LOControlConsts.WBPLLW_SweepRateIndex:
                    sm_PreSweepTime_WBPLL_WLBW = val;
                    break;
                case 1:
                    sm_PreSweepTime_XOnly = val;
                    break;
                case LOControlConsts.WBPLLN_SweepRateIndex:
                    sm_PreSweepTime_WBPLL_NLBW = val;
                    break;
            }
        }

        #region LO Sweep Rates

        /// <summary>
        /// Each row index in the sweep-rate file replaces one static rate. Rows 0 to 7 are mapped
        /// and others are ignored. The new rate takes effect on the next MaximumDDSSweepRate call.
        /// </summary>
        private void MaxSweepRatesRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double val = e.Value;

            switch (index)
            {
                case LOControlConsts.WBPLLW_SweepRateIndex:
                    sm_MaxSweepRate_WBPLLW = val;
                    break;
                case LOControlConsts.WBPLLW_GateSweepRateIndex:
                    sm_MaxGatedLOSweepRate_WBPLLW = val;
                    break;
                case LOControlConsts.WBPLLN_SweepRateIndex:
                    sm_MaxSweepRate_WBPLLN = val;
                    break;
                case LOControlConsts.WBPLLN_GateSweepRateIndex:
                    sm_MaxGatedLOSweepRate_WBPLLN = val;
                    break;
                case LOControlConsts.XOnly_SweepRateIndex:
                    sm_MaxSweepRate_XOnly = val;
                    break;
                case LOControlConsts.XOnly_GateSweepRateIndex:
                    sm_MaxGatedLOSweepRate_XOnly = val;
                    break;
                case LOControlConsts.LNW_SweepRateIndex:
                    sm_MaxSweepRate_LNW = val;
                    break;
                case LOControlConsts.NF_SweepRateIndex:
                    sm_MaxNoiseFilterSweepRate = val;
                    break;
            }
        }
        #endregion

        #region LO Pretune DAC Control

        /// <summary>
        /// Rows 5, 6 and 7 of the pretune file set the default slope, the default offset and the
        /// slope deviation limit. Other rows are ignored here.
        /// </summary>
        private void YTOPretuneDACRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double val = e.Value;

            switch (index)
            {
                // Start point of the Tune DAC Values
                case 5:
                    sm_DefaultYTOPretuneSlope = val;
                    break;

                case 6:
                    sm_DefaultYTOPretuneOffset = val;
                    break;

                case 7:
                    sm_SlopeDeviationLimit = val;
                    break;
            }
        }
        #endregion

        #region LO Gate Sweep Control

        /// <summary>
        /// Gate-control rows come in pairs per PLL mode, and rows past the last pair are ignored.
        /// </summary>
        private void GateControlRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            if (LOControlConsts.NumGateControlPairs * 2 > e.Index)
            {
                // For example, row 3 gives pair 1 with offset 1, so it sets the WBPLLN step delay;
                // row 4 sets the LNPLL maximum step size.
                int rowIndex = e.Index / 2;
                int rowOffset = e.Index % 2;
                double val = e.Value;

                if (0 == rowOffset)
                {
                    sm_GateMaxStepSize[rowIndex] = val;
                }
                else
                {
                    sm_GateStepDelay[rowIndex] = val;
                }
            }
        }
        #endregion Pick up gate control...

        #region DDS LO Spurs to Avoid

        /// <summary>
        /// Stores or updates the standard spur row under its index as a string key, then rebuilds
        /// the avoidance lists. Rows changed before Init creates the lists are only stored, and
        /// Init's build picks them up.
        /// </summary>
        private void DDSStandardSpurDataRowChanged(Object sender,
            DDSLOSpurDataChangedEventArgs e)
        {
            DDSStandardSpurDataCalRow tempRow;
            int keyCount = e.Index;
            string keyString = keyCount.ToString();

            // An existing row object is updated field by field, so the same object already held in
            // the avoidance lists changes too.
            if (sm_StandardSpursToAvoid.ContainsKey(keyString))
            {
                tempRow = (DDSStandardSpurDataCalRow)sm_StandardSpursToAvoid[keyString];
                tempRow.SpurLoLimitDdsFreq = e.Value.SpurLoLimitDdsFreq;
                tempRow.SpurHiLimitDdsFreq = e.Value.SpurHiLimitDdsFreq;
                tempRow.SpurDdsHarm = e.Value.SpurDdsHarm;
                tempRow.SpurClkHarm = e.Value.SpurClkHarm;
                tempRow.AvoidXOnly = e.Value.AvoidXOnly;
            }
            else
            {
                // A new row is copied from the event value rather than storing the event's object.
                tempRow = new DDSStandardSpurDataCalRow(e.Value.SpurLoLimitDdsFreq,
                    e.Value.SpurHiLimitDdsFreq,
                    e.Value.SpurDdsHarm, e.Value.SpurClkHarm, e.Value.AvoidXOnly);
                sm_StandardSpursToAvoid.Add(keyString, tempRow);
            }

            if ((null != sm_DDSSpursToAvoid)
                && (null != sm_PLLSpursToAvoid))
            {
                BuildDDSSpurList();
            }
        }

        /// <summary>
        /// Row 0 sets the customer spur control. Every later row sets one field of one customer
        /// spur, creating the spur on first use. The avoidance lists are rebuilt after each change
        /// once they exist.
        /// </summary>
        private void DDSCustomerSpurDataRowChanged(Object sender,
            CalFileChangedEventArgs e)
        {
            DDSStandardSpurDataCalRow tempRow;
            int keyCount = e.Index;
            double val = e.Value;

            if (LOControlConsts.CustomerSpurControlIndex == keyCount)
            {
                // Index == 0 controls the use of the customer's spurs to avoid not the
                // loading of the spur marker hash.
                int intVal = (int)val;

                // Any negative value is stored as -1, meaning use all customer spurs. Zero and
                // positive values are stored as they are.
                if (0 > intVal)
                {
                    sm_CustomerSpurControl = LOControlConsts.CustomerSpurControlUseAll;
                }
                else
                {
                    sm_CustomerSpurControl = intVal;
                }
            }
            else
            {
                // Five rows per spur after the control row. For example, row 7 gives spur 1,
                // element 1, which is the high limit.
                int spurCount = (keyCount - 1) / LOControlConsts.ElementCount;
                int element = (keyCount - 1) % LOControlConsts.ElementCount;
                string spurKey = spurCount.ToString();

                // A spur first seen through any of its fields starts as an empty row.
                // SpurDataValid excludes it until its limits and flags make it usable.
                if (sm_CustomerSpursToAvoid.ContainsKey(spurKey))
                {
                    tempRow
                        = (DDSStandardSpurDataCalRow)sm_CustomerSpursToAvoid[spurKey];
                }
                else
                {
                    tempRow = new DDSStandardSpurDataCalRow();
                    sm_CustomerSpursToAvoid.Add(spurKey, tempRow);
                }

                // Integer fields are truncated from the calibration double by the cast.
                switch (element)
                {
                    case LOControlConsts.LoLimitField:
                        tempRow.SpurLoLimitDdsFreq = val;
                        break;
                    case LOControlConsts.HiLimitField:
                        tempRow.SpurHiLimitDdsFreq = val;
                        break;
                    case LOControlConsts.DdsHarmField:
                        tempRow.SpurDdsHarm = (int)val;
                        break;
                    case LOControlConsts.ClkHarmField:
                        tempRow.SpurClkHarm = (int)val;
                        break;
                    case LOControlConsts.AvoidXField:
                        tempRow.AvoidXOnly = (int)val;
                        break;
                }
            }

            // The lists are rebuilt on every field change, so a partly entered spur is checked
            // against SpurDataValid each time.
            if ((null != sm_DDSSpursToAvoid)
                && (null != sm_PLLSpursToAvoid))
            {
                BuildDDSSpurList();
            }
        }
        #endregion

        #endregion

        #region Segmentation Support Overrides

        /// <remarks>
        /// This is not a general solution as its naive set up will only map alternate mixer spurs downconverter bands
        /// </remarks>
        public override void RemapSegment(SweepSegmentInfo segment, double bucketWidth)
        {
            // for now use the same setup as active setup.
            var preselector = this.SoftwarePreselection.Clone();
            // The segment is set on a clone of the preselection config, and the band mapper works
            // from that clone rather than the live configuration.
            preselector.ActiveSegment =  segment;

            // The mapper uses the tables registered by the last Normal-state BindDataTables to
            // remap the segment.
            m_BandMapper.RemapSegment(segment, preselector, bucketWidth);
        }

        /// <summary>
        /// Lists the band-break dictionaries registered for the MixAlternate, Mix322_5 and
        /// Mix9922_5 states, in that order. The list is empty when the mapper holds nothing, for
        /// example after an external mixing bind cleared it.
        /// </summary>
        public override List<Dictionary<int, BandBreakInfo>> GetAlternateBands()
        {
            List<Dictionary<int, BandBreakInfo>> alternateBandKeysList = new List<Dictionary<int, BandBreakInfo>>();

            if (m_BandMapper.Count > 0)
            {
                // Entries for the C and D states can be null, because only the narrow-band IF
                // registers real tables for them.
                alternateBandKeysList.Add(m_BandMapper[HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate].Item1);
                alternateBandKeysList.Add(m_BandMapper[HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.Mix322_5].Item1);
                alternateBandKeysList.Add(m_BandMapper[HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.Mix9922_5].Item1);
            }

            return alternateBandKeysList;
        }

        #endregion
    }
}
