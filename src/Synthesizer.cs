using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.ExternalMixing;
using Agilent.Physics.Logging;
using HADS.SigAcq;
using System.Numerics;
using BlockMemoryManager;

namespace HADS
{
    public abstract class Synthesizer : SweptLogicalMeasHW
    {
        public const double NarrowBandIFreq = 322.5e06;     // The nominal IF frequency for 25 and 10 MHz IF BW modes.
        public const double FortyMHzIFBWIFFreq = 2.5e8;    // The nominal IF frequency for 40 MHz IF BW mode.
        public const double WideBandIFreq = 3.0e08;         // The nominal IF frequency for wide BW modes (>= 160 MHz).
        public const double UltraWideBandIFreq = 7.5e08;    // The nominal IF frequency for wide BW modes 200, 320, 500 MHz.
        public const double DualUltraWideBandIFreq = 877.1484375e06;   // dual-VCO wide BW mode: 320, 500 MHz.
        public const double WidebandIFOutputFreq = 5.0e09;  // The WB IFOutput frequency (with all lo doublers bypassed)
        public const double SecondLOFreq = 4.8e09;          // The second LO freqency
        public const double Band6to7Break = 52.0e9;         // 26.0e9 * 2; This is the RF (harmonic) band break
                                                            // between bands 6 and 7 where the narrow-band RFIF port
        // begins to be used.
        public const double HyraxBand6to7Break = 50.0e9;         // 25.0e9 * 2; Hyrax (U7500) version of the above
        public const double SweptMinYTOLOFreq = 3.75e09;    // The lowest swept YTO LO frequency
        public const double SweptMaxYTOLOFreq = 8.7225e09;  // The highest swept YTO LO frequency
        protected SAFrontEnd m_SAFrontEnd;
        protected Dictionary<int, BandBreakInfo> m_bandBreakDict;
        protected Hashtable m_internalTgAttenuatorBreakHt;
        protected InternalTableContainer m_InternalBandFactors;
        protected List<InternalTable> m_InternalFactorList;
        protected GateMethod m_GateMethod;
        protected GateType m_GateType;
        protected bool m_TGState;
        protected bool m_InternalTGState;
        protected bool m_ListSweepState;
        protected bool m_newInternalTable;
        protected double m_CurrentIFreq;
        protected double m_UserIFBW;
        protected LOSegmentTable m_LOSegments;
        protected bool m_SweepAccuracyMode;
        protected AbortHandler m_currentAbortHandler;
        protected T2ClockDistribution m_Master10MHzClock;

        protected string[] m_Capabilities = new string[CapabilityVal.CapabilityLength] { "", "", "" }; // From the sweep summary file

        protected static class CapabilityVal
        {
            public const int LabelIndex = 0;
            public const int SweepModeIndex = 1;
            public const int ModesIndex = 2;
            public const int CapabilityLength = 3;
        }

        protected ExtMixBandInfo m_ExtMixBandInfo;
        protected static Synthesizer thisLO;   // this is not used as clone function will prevent this being a singleton
        protected SoftwarePreselectionConfig m_SoftwarePreselection;
        protected bool m_widebandIFOut;

        protected IFTypes m_currentIFType = IFTypes.All; // used for QuickSpectrum.

        private static class SynthConsts
        {
            public const Int32 MaxExtMixLOBands = 8;
        }

        public class InternalTable : IComparable
        {
            public Int32 Index;
            public Int32 LOHarmonic;
            public Int32 VCOHarmonic;
            public Int32 LOBand;
            public Int32 RFBand;
            public Int32 VCOBand;
            // Update the speedtest hardware manager when new fields are added
            public double MaxSweepRateSLN;
            public double MaxSweepRateSLW;

            public Int32 LOMultiplier;

            //the harmonic you get by multiplying everything in the chain by LOMultiplier
            public Int32 LOMultiplierHarmonic;

            public Int32 FirstLOMultiplier;
            public Int32 VDubbyaMultiplier;

            public int CompareTo(Object obj)
            {
                if (obj.GetType() == typeof(InternalTable))
                {
                    InternalTable Other = obj as InternalTable;
                    return Index.CompareTo(Other.Index);
                }
                else
                {
                    throw new ArgumentException("object is not a InternalTable");
                }
            }
        }

        public class InternalTableContainer : Dictionary<int, InternalTable>
        {
            public int HighestFreqBand
            {
                get
                {
                    // Assumes dense keys from 0 in table order. An empty container throws here.
                    int lastIndex = this.Count - 1;
                    InternalTable it = this[lastIndex];
                    return it.RFBand;
                }

            }

            public int LastIndexForRFBand(int rfBand)
            {
                int retIndex = -1;
                for (int index = this.Count - 1; index >= 0; --index)
                {
                    InternalTable it = this[index];
                    if (rfBand == it.RFBand)
                    {
                        retIndex = index;
                        break;
                    }
                }
                return retIndex;
            }

            public int FirstIndexForRFBand(int rfBand)
            {
                int retIndex = -1;
                for (int index = 0; index < this.Count; ++index)
                {
                    InternalTable it = this[index];
                    if (rfBand == it.RFBand)
                    {
                        retIndex = index;
                        break;
                    }
                }
                return retIndex;
            }
        }

        private bool m_SpecifyLOFreqs;
        private bool m_SuppressUnlockReporting;
        private bool m_LONullingSupported;
        private bool m_ExternalMixingSupported;
        private bool m_ReverseMixingMode;
        private bool m_SpecifyPSFreqs;
        private bool m_RFPreselStepMode;
        private double m_RFPreselDwellTime;
        private SignalInput m_SignalInput;
        private MixerSetup m_MixerSetup;
        private static Synthesizer sm_DataTableEventsConnecter;
        private static StringValueCalFile.ItemChangedEventHandler sm_MixerTableNameHandler;
        private static Hashtable sm_MixerTableNames;
        protected double m_ExtraGateRecoveryTime;
        protected bool m_BandTableStale;
        protected List<int> m_FilteredBands;

        protected class DerivedMixerSetup : MixerSetup
        {
            public DerivedMixerSetup(MixerSetup setup)
                : base(setup)
            {
            }

            public override int NumBands { get { return base.NumBands; } set { m_NumBands = value; } }
            public override MixerSelection MixerID { get { return base.MixerID; } set { m_MixerID = value; } }
            public override int[] Harmonic { get { return base.Harmonic; } set { m_Harmonic = value; } }
            public int[] HarmonicShadow { get { return m_HarmonicShadow; } set { m_HarmonicShadow = value; } }
            public bool[] LODoublerShadow { get { return m_LODoublerShadow; } set { m_LODoublerShadow = value; } }
            public override double[] MinFreq { get { return m_MinFreq; } set { m_MinFreq = value; } }
            public override double[] MaxFreq { get { return m_MaxFreq; } set { m_MaxFreq = value; } }

            public double[] CutoffMinFreq { get { return m_CutoffMinFreq; } set { m_CutoffMinFreq = value; } }
            public double[] CutoffMaxFreq { get { return m_CutoffMaxFreq; } set { m_CutoffMaxFreq = value; } }
            public double[] LpfMinLoFreq { get { return m_LpfMinLoFreq; } set { m_LpfMinLoFreq = value; } }
            public double[] LpfMaxLoFreq { get { return m_LpfMaxLoFreq; } set { m_LpfMaxLoFreq = value; } }
            public override double ClipMinFreq { get { return base.ClipMinFreq; } set { m_ClipMinFreq = value; } }
            public override double ClipMaxFreq { get { return base.ClipMaxFreq; } set { m_ClipMaxFreq = value; } }
            public override Guid LOBandID { get { return base.LOBandID; } set { m_LOBandID = value; } }
            public override Guid LOBandSigID { get { return base.LOBandSigID; } set { m_LOBandSigID = value; } }

            public void SaveSetupArrays()
            {
                for (int i = 0; i < MaxBands; ++i)
                {
                    m_HarmonicShadow[i] = m_Harmonic[i];
                    m_LODoublerShadow[i] = m_LODoubler[i];
                }
            }
        };

        protected class ExtMixBandInfo : IComparable
        {
            public double IFreqInfo;
            public Dictionary<int, BandBreakInfo> FreqBandInfo; // Harmonic frequency bands
            public InternalTableContainer IntTableInfo;

            public Dictionary<int, BandBreakInfo> XModeFreqBandInfo; // X-Mode Harmonic frequency bands
            public InternalTableContainer XModeIntTableInfo;

            public Guid BandTableID;

            public int CompareTo(Object obj)
            {
                if (obj.GetType() == typeof(ExtMixBandInfo))
                {
                    ExtMixBandInfo Other = obj as ExtMixBandInfo;
                    // Ordering: entries lacking X-Mode tables sort first, then entries missing
                    // base tables, then IF frequency, with equal IFs ordered by table GUID.
                    if ((null == XModeFreqBandInfo && null != Other.XModeFreqBandInfo) ||
                        (null == XModeIntTableInfo && null != Other.XModeIntTableInfo))
                    {
                        return -1;
                    }
                    if ((null == Other.XModeFreqBandInfo && null != XModeFreqBandInfo) ||
                        (null == Other.XModeIntTableInfo && null != XModeIntTableInfo))
                    {
                        return 1;
                    }
                    if (null == FreqBandInfo || null == IntTableInfo)
                    {
                        return -1;
                    }
                    if (null == Other.FreqBandInfo || null == Other.IntTableInfo)
                    {
                        return 1;
                    }

                    if (IFreqInfo == Other.IFreqInfo)
                    {
                        return BandTableID.CompareTo(Other.BandTableID);
                    }

                    // For searching, just do a simple numeric compare on the IF frequency.
                    return IFreqInfo.CompareTo(Other.IFreqInfo);
                }
                else
                {
                    throw new ArgumentException("object is not a ExtMixBandInfo");
                }
            }
        }

        public Synthesizer()
        {
            m_CurrentIFreq = NarrowBandIFreq;
            m_UserIFBW = 0.0;
            m_InternalBandFactors = null;
            m_InternalFactorList = null;
            m_newInternalTable = false;
            // Overrides the base constructor's status reporter: unlock reporting stays off unless a
            // derived constructor takes the reporter again.
            m_StatusReporter = null;
            m_SpecifyLOFreqs = true;
            m_currentAbortHandler = null;
            m_Master10MHzClock = null;
            m_ListSweepState = false;
            m_Capabilities[CapabilityVal.LabelIndex] = "";
            m_Capabilities[CapabilityVal.SweepModeIndex] = "";
            m_Capabilities[CapabilityVal.ModesIndex] = "";
            m_BandTableStale = true;
            m_FilteredBands = null;
        }

        public double ExtraGateRecoveryTime
        {
            get
            {
                return m_ExtraGateRecoveryTime;
            }
        }

        public bool LONullingSupported
        {
            get
            {
                return m_LONullingSupported;
            }
        }

        public bool ExternalMixingSupported
        {
            get
            {
                return m_ExternalMixingSupported;
            }
        }

        public bool ReverseMixingMode
        {
            get
            {
                return m_ReverseMixingMode;
            }
        }

        public LOSegmentTable LOSegments
        {
            get { return m_LOSegments; }
            set { m_LOSegments = value; }
        }

        public GateMethod GateMethod
        {
            get { return m_GateMethod; }
            set { m_GateMethod = value; }
        }

        public GateType GateType
        {
            get { return m_GateType; }
            set { m_GateType = value; }
        }

        public bool TGState
        {
            get { return m_TGState; }
            set { m_TGState = value; }
        }

        public bool InternalTGState
        {
            get { return m_InternalTGState; }
            set { m_InternalTGState = value; }
        }

        public bool ListSweepState
        {
            get { return m_ListSweepState; }
            set { m_ListSweepState = value; }
        }

        public string[] LOCapabilityContainer
        {
            get { return m_Capabilities; }
        }

        public bool SpecifyLOFreqs
        {
            get { return m_SpecifyLOFreqs; }
            set
            {
                // Setting the same value again does not mark the tables stale, so no rebind is
                // triggered.
                if (m_SpecifyLOFreqs != value)
                {
                    m_SpecifyLOFreqs = value;
                    m_BandTableStale = true;
                    m_newInternalTable = true;
                }
            }
        }

        public bool SpecifyPSFreqs
        {
            get { return m_SpecifyPSFreqs; }
            set
            {
                if (m_SpecifyPSFreqs != value)
                {
                    m_SpecifyPSFreqs = value;
                    m_BandTableStale = true;
                    m_newInternalTable = true;
                }
            }
        }

        public bool RFPreselStepMode
        {
            get { return m_RFPreselStepMode; }
            set { m_RFPreselStepMode = value; }
        }

        // this is used to check if sweep segs are valid for instruments
        // that do not specify PS Freqs separately. LOTable.cs also has a function by the same name,
        // but does not have a way to test this.
        public bool PSFreqsInEffect { get { return SpecifyPSFreqs; } }

        public double RFPreselDwellTime
        {
            get { return m_RFPreselDwellTime; }
            set { m_RFPreselDwellTime = value; }
        }

        public double CurrentIFreq
        {
            get { return m_CurrentIFreq; }
            set
            {
                if (m_CurrentIFreq != value)
                {
                    m_CurrentIFreq = value;
                    m_BandTableStale = true;
                    m_newInternalTable = true;
                }
            }
        }

        public virtual double UserIFBW
        {
            set
            {
                m_UserIFBW = value;
            }
        }

        public MixerSetup ExternalMixerSetup
        {
            get { return m_MixerSetup; }
        }

        public bool SweepAccuracyMode
        {
            get
            {
                return m_SweepAccuracyMode;
            }
            set
            {
                m_SweepAccuracyMode = value;
            }
        }

        public AbortHandler CurrentAbortHandler
        {
            set
            {
                //
                // May want to lock around these accesses if more than one measurment system is in operation at at time.
                // Originally, this was done because of threads accessing Hardware Manager objects.
                //
                Monitor.Enter(this);
                m_currentAbortHandler = value;
                Monitor.Exit(this);
            }
        }
        /// <summary>
        /// When this is true, this synthesizer object will not send unlock commands & status to StatusReporter.
        /// This is added to fix latent STG STA related defect in HIPPY. This defect is not possible to complete trigger
        /// to STA.
        /// </summary>
        public bool SuppressUnlockReporting
        {
            get
            {
                return m_SuppressUnlockReporting;
            }
            set
            {
                m_SuppressUnlockReporting = value;
            }
        }

        /// <summary>
        /// The band break information for this Synthesizer object
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<int, BandBreakInfo> BandBreaks
        {
            get
            {
                // Reading BandBreaks rebinds lazily after any IF, LO freq or PS freq change
                // flagged the table stale.
                if (m_BandTableStale)
                {
                    BindDataTables();
                }
                return m_bandBreakDict;
            }
        }

        /// <summary>
        /// The switch-point information for this Synthesizer object.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Hashtable InternalTGAttenuatorBreaks
        {
            get
            {
                return m_internalTgAttenuatorBreakHt;
            }
        }

        public override int BandLock
        {
            get
            {
                return base.BandLock;
            }
            set
            {
                // Band lock is refused under external mixing: any negative value or external mixer
                // input stores -1, which means no lock.
                if (value >= 0 && !ExternalMixingEnabled)
                {
                    base.BandLock = value;
                }
                else
                {
                    base.BandLock = -1;
                }
            }
        }

        public bool ExternalMixingEnabled
        {
            get
            {
                return SignalInput.ExternalMixer == SignalInput && ExternalMixingSupported;
            }
        }

        public virtual bool HwAccListIqConfigSupported
        {
            get
            {
                return false;
            }
        }

        protected virtual Hashtable ExternalMixingBandTables
        {
            get
            {
                return null;
            }
        }

        protected SignalInput SignalInput
        {
            get
            {
                return m_SignalInput;
            }
        }

        protected virtual bool StartCounterNeedsReset
        {
            get
            {
                bool requiresReset = false;

                for (int page = 0; page < LOSegments.NumPages; page++)
                {
                    IList<LODataAcqSegment> pageList = LOSegments.GetPage(page);

                    foreach (LODataAcqSegment segment in pageList)
                    {
                        // Any stepped or hardware list segment on any page requires the reset. All
                        // pages are scanned, not just the loaded one.
                        requiresReset |= (segment.SweepMode == LOSweepMode.Stepped);
                        // All HW Acc List Sweep modes require a reset of the start counter.
                        requiresReset |= segment.HwAccListSweep;
                    }
                }
                return requiresReset;
            }
        }

        public SoftwarePreselectionConfig SoftwarePreselection
        {
            get { return m_SoftwarePreselection; }
            set { m_SoftwarePreselection = value; }
        }

        public IFTypes CurrentIFType
        {
            get { return m_currentIFType; }
            set { m_currentIFType = value; }
        }

        public bool WidebandIFOut
        {
            get { return m_widebandIFOut; }
            set { m_widebandIFOut = value; }
        }

        /// <summary>
        /// Read string values from the instrument capabilities table as early as possible and initialize the
        /// capability dictionary.  If any errors are encountered, throw an exception.
        /// </summary>
        /// <param name="hwMgr">The hardware manager to bind to.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            m_LONullingSupported = hwMgr.GetHardware("SwitchedIFFilter") is SwitchedIFFilter;

            m_Master10MHzClock = hwMgr.GetHardware("T2ClockDistribution") as T2ClockDistribution;

            m_ExternalMixingSupported = hwMgr.GetHardware("ExternalMixLo") is ExternalMixLo;

            m_SAFrontEnd = hwMgr.GetHardware("FrontEnd") as SAFrontEnd;

            // Only the first bound instance subscribes to the shared mixer-name cal file, so the
            // handler is attached once per process. Shutdown undoes this only for that same
            // instance.
            if (null == sm_DataTableEventsConnecter)
            {
                sm_DataTableEventsConnecter = this;

                if (m_ExternalMixingSupported)
                {
                    sm_MixerTableNames = new Hashtable();

                    // Fill in the Mixer Table Name hash table with defaulted values until the table is updated.
                    // Connect to the ItemChanged handler for these tables.
                    StringValueCalFile calfile = (AlignDataFactory.Instance.GetCalFile("ExternalMixerDefaultedTableNames") as StringValueCalFile);
                    // The handler is kept in a static field so Shutdown can detach exactly this
                    // delegate.
                    calfile.ItemChanged += sm_MixerTableNameHandler = new StringValueCalFile.ItemChangedEventHandler(MixerTableNameChanged);
                }
            }
        }

        /// <summary>
        /// Synthesizer class destructor
        /// </summary>
        public override void Shutdown()
        {
            // Other instances made nothing to tear down. Clearing the connector lets the next Bind
            // subscribe again.
            if (this == sm_DataTableEventsConnecter)
            {
                if (null != sm_MixerTableNameHandler)
                {
                    StringValueCalFile calfile = (AlignDataFactory.Instance.GetCalFile("ExternalMixerDefaultedTableNames") as StringValueCalFile);
                    calfile.ItemChanged -= sm_MixerTableNameHandler;
                    sm_MixerTableNameHandler = null;
                }
                if (null != sm_MixerTableNames)
                {
                    sm_MixerTableNames = null;
                }
                sm_DataTableEventsConnecter = null;
            }
        }

        // This will force a re-read of attributes that depend on alignment data.
        public void SetBandTableStale()
        {
            m_BandTableStale = true;
        }

        public abstract void PreviewFullSweep(List<SweepSegmentInfo> segments);

        /// <summary>
        /// Return whether this LO supports DualLoop mode.  The default is FALSE, so only new LO HW supports this
        /// </summary>
        public virtual bool DualLoopCapable()
        {
            return false;
        }

        public abstract int MapLOBandToHarmonicBand(int bandBreakIndex);

        public virtual int MapLoSubBandToHarmonicBand(int bandBreakIndex)
        {
            return -1;
        }

        protected MixingType DeterminePositiveOrNegativeMixing(int loHarmonic, int loMultiplierHarmonic, int rfBand)
        {
            MixingType mixStatus = MixingType.NegativeMixing;

            // Order matters and special cases exist.
            if (0 == loHarmonic && 0 == rfBand ||
                0 > loHarmonic ||
                loHarmonic > 0)
            {
                if (loHarmonic < 0 ||
                    0 == loHarmonic)
                {
                    mixStatus = MixingType.NegativeMixing;
                }
                else
                {
                    mixStatus = MixingType.PositiveMixing;
                }
            }
            else
            {
                if (loMultiplierHarmonic < 0)
                {
                    mixStatus = MixingType.NegativeMixing;
                }
                else
                {
                    mixStatus = MixingType.PositiveMixing;
                }
            }

            return mixStatus;
        }

        /// <summary>
        /// The synthesizer factors row (harmonic, bands, multipliers, sweep rates) of a sweep
        /// segment's band break; the band break and factor tables share their keys. With software
        /// preselection the segment is made the active one first, and the tables are bound again
        /// when that changes the image shift.
        /// </summary>
        /// <param name="segment">The sweep segment, whose BandBreakIndex selects the row.</param>
        /// <returns>The factors row of the segment.</returns>
        protected InternalTable SegmentBandFactors(SweepSegmentInfo segment)
        {
            if (null != SoftwarePreselection)
            {
                SoftwarePreselectionConfig.PreselectorMixerState mixerState = SoftwarePreselection.ImageShift;
                SoftwarePreselection.ActiveSegment = segment;
                if (SoftwarePreselection.ImageShift != mixerState)
                {
                    m_BandTableStale = true;
                }
            }

            if (m_BandTableStale)
            {
                BindDataTables();
            }

            InternalTable factors = null;
            if (null == m_InternalBandFactors || !m_InternalBandFactors.TryGetValue(segment.BandBreakIndex, out factors))
            {
                throw new Exception(string.Format("Synthesizer::PreviewFullSweep(); no synthesizer factors for band break {0}", segment.BandBreakIndex));
            }
            return factors;
        }

        /// <summary>
        /// The first IF of an LO segment: none while LO frequencies are specified, the IF the
        /// external mixer band table was built for under external mixing, and otherwise the IF,
        /// raised by the second LO where the LO harmonic is 0 (the band whose LO is above the RF).
        /// </summary>
        /// <param name="factors">The synthesizer factors row of the segment.</param>
        /// <returns>The IF frequency for the LO segment.</returns>
        protected double SegmentIFFreq(InternalTable factors)
        {
            double ifFreq = 0.0;

            if (!SpecifyLOFreqs)
            {
                if (ExternalMixingEnabled && null != m_ExtMixBandInfo)
                {
                    ifFreq = m_ExtMixBandInfo.IFreqInfo;
                }
                else if (0 == factors.LOHarmonic)
                {
                    ifFreq = m_CurrentIFreq + SecondLOFreq;
                }
                else
                {
                    ifFreq = m_CurrentIFreq;
                }
            }
            return ifFreq;
        }

        /// <summary>
        /// Completes a data acquisition LO segment made by PreviewFullSweep and attaches it to its
        /// sweep segment: the gating and TG settings of the sweep, the data acquisition span and
        /// time (for TG or RF preselector stepping from the centre of the first bucket to the
        /// centre of the last), the mixing direction, then Apply.
        /// </summary>
        /// <param name="segment">The sweep segment.</param>
        /// <param name="loSegment">Its LO segment, with harmonic, bands and sweep rate set.</param>
        protected void AddDataAcqSegment(SweepSegmentInfo segment, LODataAcqSegment loSegment)
        {
            loSegment.GateMethod = GateMethod;
            loSegment.GateType = GateType;
            loSegment.TGState = TGState;
            loSegment.RFPreselStepMode = RFPreselStepMode;
            loSegment.GateLengthUISecs = segment.GateLengthSecs;
            loSegment.ResBw = segment.ResBw;

            double span = segment.StopFreq - segment.StartFreq;
            if ((loSegment.TGState || loSegment.RFPreselStepMode) && 1 < segment.NBuckets)
            {
                loSegment.DataAcqStart.Freq = segment.StartFreq + (span / (2 * (segment.NBuckets - 1)));
                loSegment.DataAcqStop.Freq = segment.StopFreq - (span / (2 * (segment.NBuckets - 1)));
                loSegment.ApplyDelayCompensation = false;
            }
            else
            {
                loSegment.DataAcqStart.Freq = segment.StartFreq;
                loSegment.DataAcqStop.Freq = segment.StopFreq;
            }

            // The data acquisition time is the segment time scaled by the part of the span it
            // covers; a zero span takes the whole sweep time.
            if (0 != span)
            {
                loSegment.DataAcqSweepTime = segment.SweepTime * (loSegment.DataAcqStop.Freq - loSegment.DataAcqStart.Freq) / span;
            }
            else
            {
                loSegment.DataAcqSweepTime = segment.SweepTime;
            }

            loSegment.PosNegMixing = DeterminePositiveOrNegativeMixing(loSegment.LOHarmonic,
                                                                       loSegment.LOMultiplierHarmonic,
                                                                       loSegment.RFBand);
            loSegment.Apply();
            segment.LOSegments.Add(loSegment);
        }

        #region PSFilteredBands

        public virtual void SetFilteredBand(List<int> newList)
        {
            if (newList != null)
            {
                m_FilteredBands = new List<int>(newList);
            }
            else
            {
                m_FilteredBands = null;
            }
        }

        protected virtual void FilterBandTable()
        {
            // A null or empty filter means keep every band.
            if (m_FilteredBands == null || m_FilteredBands.Count == 0)
            {
                return;
            }

            Dictionary<int, BandBreakInfo> outBands = new Dictionary<int, BandBreakInfo>();

            foreach (KeyValuePair<int, BandBreakInfo> breakPoint in m_bandBreakDict)
            {
                if (m_FilteredBands.Contains(breakPoint.Key))
                {
                    outBands.Add(breakPoint.Key, breakPoint.Value);
                }
            }

            m_bandBreakDict = outBands;
        }

        #endregion

        protected abstract void BindDataTables();

        protected abstract int FirstIndexForRFBand(int rfBand);

        protected abstract int LastIndexForRFBand(int rfBand);

        protected abstract Dictionary<int, BandBreakInfo> BandBreaksHt(double IFFreq);

        protected void ReportUnlock()
        {
            // Unlock reports are sent only when not suppressed and a reporter exists.
            // SimulatedLOUnlock ignores the suppression flag.
            if (!m_SuppressUnlockReporting && (null != m_StatusReporter))
            {
                m_StatusReporter.SetLOUnlock();
            }
        }

        protected void ReportClearUnlock()
        {
            if (!m_SuppressUnlockReporting && (null != m_StatusReporter))
            {
                m_StatusReporter.ClearLOUnlock();
            }
        }

        public void SimulatedLOUnlock(bool unlock)
        {
            if (null != m_StatusReporter)
            {
                if (unlock)
                {
                    m_StatusReporter.SetLOUnlock();
                }
                else
                {
                    m_StatusReporter.ClearLOUnlock();
                }
            }
        }

        /// <summary>
        /// Clears the Guids in a mixerSetup
        /// </summary>
        /// <param name="setup">The setup to modify.</param>
        private void ClearMixerSetupGuids(MixerSetup setup)
        {
            // Derived setups only need their GUIDs cleared. For a plain MixerSetup, resetting
            // NumBands to 0 and back is what clears them.
            if (null != setup as DerivedMixerSetup)
            {
                // Need to clear the LOBand GUIDs when the setup arrays change.
                setup.LOBandID = Guid.Empty;
                setup.LOBandSigID = Guid.Empty;
            }
            else if (null != setup)
            {
                int numBands = setup.NumBands;
                setup.NumBands = 0;
                setup.NumBands = numBands;
            }
        }

        // Set and build the external mixer descriptions
        // And update the band frequency table information.
        // No need for a look-up table concept here, as is done in the SetExternalMixerParameters function, as the LO and RF Board operate independently.

        /// <summary>
        /// Configure a MixerSetup
        /// </summary>
        /// <param name="ifFreq">The IF frequency</param>
        /// <param name="mixerSetup">The MixerSetup object</param>
        /// <returns>The configured MixerSetup object.</returns>
        public MixerSetup ConfigureMixerSetup(double ifFreq, MixerSetup mixerSetup)
        {
            Hashtable BandTables = ExternalMixingBandTables;

            // This method is specific to the X-Series.  Much of its logic relies on the Rev. A
            // design of the Front End.  For PXA, the External Mixing Supported flag will be false so
            // this method will have no effect on ESA/PSA.  This condition should be revisited for X-Series.
            if (!ExternalMixingSupported || BandTables is null)
            {
                return mixerSetup;
            }

            LockExternalMixingBandTables();
            try
            {
                // If any of the IFB1 -> 5 Set arrays have changed, then re-initialize the
                // Setup so that any pre-computed table guids will be re-computed.
                // The guid is a "key" into the tables lookup that determines if a change has occurred.
                //
                if (mixerSetup.SetupArraysChanged())
                {
                    // force recalculation of external mixer tables.
                    ClearMixerSetupGuids(mixerSetup);
                }

                //
                // If the guids of the setup are found in the tables, but the ExtMixInfo->IFreqInfo != ifreq parameter
                // then we should remove them from the table.
                //
                if ((Guid.Empty != mixerSetup.LOBandID) &&
                    (BandTables.ContainsKey(mixerSetup.LOBandID)) &&
                    (Guid.Empty != mixerSetup.LOBandSigID) &&
                    (BandTables.ContainsKey(mixerSetup.LOBandSigID)))
                {
                    double ifFreqForLoTable = ((ExtMixBandInfo)BandTables[mixerSetup.LOBandID]).IFreqInfo;
                    double ifFreqForSigTable = ((ExtMixBandInfo)BandTables[mixerSetup.LOBandSigID]).IFreqInfo;

                    if (ifFreqForLoTable != ifFreqForSigTable)
                    {
                        // These tables are not matched, so if one of them has a matching ifFreq, then defaulting to the 
                        // other may cause wrong frequencies to be displayed and measured.
                        BandTables.Remove(mixerSetup.LOBandID);
                        BandTables.Remove(mixerSetup.LOBandSigID);
                    }
                    else if (ifFreqForLoTable == ifFreq)
                    {
                        // Keys are found & match the requested IFreq, so no need to re-generate the Tables.
                        UnlockExternalMixingBandTables();
                        return mixerSetup;
                    }
                }
                else if ((Guid.Empty != mixerSetup.LOBandID) && (BandTables.ContainsKey(mixerSetup.LOBandID)))
                {
                    BandTables.Remove(mixerSetup.LOBandID);
                }
                else if ((Guid.Empty != mixerSetup.LOBandSigID) && (BandTables.ContainsKey(mixerSetup.LOBandSigID)))
                {
                    BandTables.Remove(mixerSetup.LOBandSigID);
                }

                // Every path that did not return clears the GUIDs, so SetupExternalMixerLOBands
                // always assigns fresh ones. Any exception here is swallowed and also clears them,
                // which leads to a rebuild.
                ClearMixerSetupGuids(mixerSetup);
            }
            catch
            {
                ClearMixerSetupGuids(mixerSetup);
            }

            // The table cache is capped at SynthConsts.MaxExtMixLOBands entries and is emptied
            // whole when it grows past the cap, not trimmed.
            if (BandTables.Count > SynthConsts.MaxExtMixLOBands)
            {
                BandTables.Clear();
            }
            UnlockExternalMixingBandTables();

            // If the IF or X-IF guids were not found, or did not match the alignment,
            // Build and add the tables to the corresponding HashTables
            return SetupExternalMixerLOBands(ifFreq, new DerivedMixerSetup(mixerSetup), BandTables);
        }

        /// <summary>
        /// Select the signal input and the external mixer setup.  The band tables are rebuilt when
        /// the input, the mixing direction or the mixer setup changes.
        /// </summary>
        /// <param name="sigInput">The new signal input.</param>
        /// <param name="mixerSetup">The external mixer setup.</param>
        /// <param name="reverseMixingMode">True for reverse mixing.</param>
        public void SetMixerParameters(SignalInput sigInput, MixerSetup mixerSetup, bool reverseMixingMode)
        {
            if (ExternalMixingSupported)
            {
                if (SignalInput.ExternalMixer == sigInput)
                {
                    // Tables are rebuilt only when the input, the mixing direction or the setup
                    // actually changed; an identical call does nothing.
                    if (sigInput != m_SignalInput ||
                        reverseMixingMode != m_ReverseMixingMode ||
                        null == m_MixerSetup ||
                        !m_MixerSetup.Equals(mixerSetup))
                    {
                        // A missing setup, the None mixer, or a user-defined mixer with no bands
                        // or a zero first harmonic is rejected before any state changes.
                        if (null == mixerSetup ||
                            MixerSelection.None == mixerSetup.MixerID ||
                            (MixerSelection.UserDefined == mixerSetup.MixerID &&
                             (0 >= mixerSetup.NumBands || 0 == mixerSetup.Harmonic[0])))
                        {
                            throw new Exception("Unsupportable MixerSetup Parameter");
                        }

                        SignalInput savedSignalInput = m_SignalInput;
                        bool savedReverseMixingMode = m_ReverseMixingMode;
                        MixerSetup savedMixerSetup = m_MixerSetup;
                        try
                        {
                            string warn = string.Empty;
                            m_SignalInput = sigInput;
                            m_ReverseMixingMode = reverseMixingMode;
                            m_MixerSetup = mixerSetup;
                            // The new values are applied before the check because BindDataTables
                            // reads the members. On an invalid result the tables are rebound from
                            // the saved values before throwing, so the old band tables come back.
                            BindDataTables();

                            if (!MixerSetupBandsValid(m_MixerSetup, ref warn))
                            {
                                m_SignalInput = savedSignalInput;
                                m_ReverseMixingMode = savedReverseMixingMode;
                                m_MixerSetup = savedMixerSetup;
                                BindDataTables();
                                throw new Exception(warn);
                            }

                            m_newInternalTable = true;
                            // base.BandLock is set directly so the override's external-mixing
                            // check is bypassed and the lock is always cleared to -1.
                            base.BandLock = -1;
                        }
                        catch (Exception)
                        {
                            m_SignalInput = savedSignalInput;
                            m_ReverseMixingMode = savedReverseMixingMode;
                            m_MixerSetup = savedMixerSetup;
                            throw;
                        }
                    }
                }
                else if (SignalInput.ExternalMixer == m_SignalInput)
                {
                    m_SignalInput = sigInput;
                    m_MixerSetup = null;
                    BindDataTables();
                    m_newInternalTable = true;
                }
            }
        }

        // For External Mixer Only!
        // It generates IO files.  It supports harmonic mixing.

        /// <summary>
        /// Initialize the internal structures for doing external mixer calibration or dual-loop(displaced) calibration
        /// </summary>
        /// <param name="ifFreq"></param>
        /// <param name="mixerSetup"></param>
        /// <param name="bandTables"></param>
        /// <returns></returns>
        private MixerSetup SetupExternalMixerLOBands(double ifFreq, DerivedMixerSetup mixerSetup, Hashtable bandTables)
        {
            // The "signal" table must be built first because calibration uses the IFreq of this table, and stuffs it in the
            // Data Dictionary for calibration. It must not be over-written until the final return from cal is completed.
            // F.B. 3-31-2011 If the call to cal is never done for the second table, the defaulting for the second table always
            // sets the signal table IF Freq from the second table, which is wrong for any restart of cal.
            ExtMixBandInfo extMixerBandInfo = BuildExternalMixerBandTable(mixerSetup, ifFreq, true);
            // The reverse (signal) table is built and stored first so its IF is in place before
            // the forward table is built, as the note above requires. Both are added under one
            // lock hold.
            Guid SigBandTableID = Guid.NewGuid();
            extMixerBandInfo.BandTableID = SigBandTableID;

            LockExternalMixingBandTables();
            bandTables.Add(extMixerBandInfo.BandTableID, extMixerBandInfo);

            // For High Precision External Cal we need access to the forward table
            // so that the IFs can be removed from the time accumulator.
            extMixerBandInfo = BuildExternalMixerBandTable(mixerSetup, ifFreq, false);
            mixerSetup.LOBandSigID = SigBandTableID;
            mixerSetup.LOBandID = Guid.NewGuid();
            extMixerBandInfo.BandTableID = mixerSetup.LOBandID;
            bandTables.Add(extMixerBandInfo.BandTableID, extMixerBandInfo);

            UnlockExternalMixingBandTables();

            // The shadow arrays are saved after the GUIDs are set, so SetupArraysChanged reports
            // no change until the caller edits the arrays again.
            mixerSetup.SaveSetupArrays();
            return new MixerSetup(mixerSetup);
        }

        /// <summary>
        /// Build the frequency band and internal tables of an external mixer for a YTO/PLL based LO.
        /// Bands that use the LO doubler are split over the front end doubler paths.
        /// </summary>
        /// <param name="mixerSetup">The mixer setup to build the tables from.</param>
        /// <param name="bandInfo">The band information to fill in.</param>
        /// <param name="reverseMixing">True for reverse mixing.</param>
        protected void BuildYTOPLLBandTables(DerivedMixerSetup mixerSetup, ExtMixBandInfo bandInfo, bool reverseMixing)
        {
            double minLoFreq, maxLoFreq, startFreq, stopFreq;
            int doublerPath, firstDoublerPath, lastDoublerPath;
            int tableIndex = 0;
            int lastBand = mixerSetup.NumBands - 1;

            for (int band = 0; band <= lastBand; band++)
            {
                doublerPath = 0;
                firstDoublerPath = 0;
                lastDoublerPath = 0;

                int harmonic = mixerSetup.Harmonic[band];
                // A zero harmonic would make every start and stop equal to the IF, so it is
                // rejected before any row is added.
                if (0 == harmonic)
                {
                    throw new Exception("Invalid MixerSetup Harmonic");
                }
                // Reverse mixing is modelled by negating the harmonic; later Math.Abs calls keep
                // frequencies positive.
                if (reverseMixing)
                {
                    harmonic *= -1;
                }
                // The doubler doubles the effective harmonic, so a 3rd harmonic with doubler acts
                // as 6 in the frequency math below.
                if (mixerSetup.LODoubler[band])
                {
                    harmonic *= 2;
                    if (m_SAFrontEnd.HasMultipleLoDoublerPaths)
                    {
                        doublerPath = 1;
                        firstDoublerPath = 1;
                        lastDoublerPath = m_SAFrontEnd.MaxLOFreqForFrontEndDoubler.Length - 1;
                    }
                }

                // One table row is made per doubler path, so a doubled band on a front end with
                // several doubler paths yields several rows; otherwise the loop runs once with
                // path 0.
                do
                {
                    BandBreakInfo bandBreak = new BandBreakInfo();
                    InternalTable internalTable = new InternalTable();
                    internalTable.Index = tableIndex;

                    if (mixerSetup.LODoubler[band])
                    {
                        if (mixerSetup.LpfMinLoFreq[band] > m_SAFrontEnd.MinLOFreqForFrontEndDoubler[doublerPath])
                        {
                            minLoFreq = mixerSetup.LpfMinLoFreq[band];
                        }
                        else
                        {
                            minLoFreq = m_SAFrontEnd.MinLOFreqForFrontEndDoubler[doublerPath];
                        }

                        // Overlapping doubler paths fold the image onto the other sideband.
                        if (0 < lastDoublerPath && doublerPath > firstDoublerPath &&
                            Math.Abs((m_SAFrontEnd.MaxLOFreqForFrontEndDoubler[doublerPath - 1] - m_SAFrontEnd.MinLOFreqForFrontEndDoubler[doublerPath]) * harmonic) <= 2.0 * bandInfo.IFreqInfo)
                        {
                            // Example: IF 322.5 MHz, harmonic -4, minLo 4 GHz gives |322.5e6 -
                            // 16e9| = 15.6775 GHz.
                            startFreq = Math.Abs(bandInfo.IFreqInfo + harmonic * minLoFreq);
                        }
                        else
                        {
                            startFreq = bandInfo.IFreqInfo + Math.Abs(harmonic) * minLoFreq;
                        }

                        // A zero LpfMaxLoFreq means no limit; only a tighter positive value
                        // replaces the front end's path maximum.
                        if (mixerSetup.LpfMaxLoFreq[band] > 0.0 && mixerSetup.LpfMaxLoFreq[band] < m_SAFrontEnd.MaxLOFreqForFrontEndDoubler[doublerPath])
                        {
                            maxLoFreq = mixerSetup.LpfMaxLoFreq[band];
                        }
                        else
                        {
                            maxLoFreq = m_SAFrontEnd.MaxLOFreqForFrontEndDoubler[doublerPath];
                        }

                        // The same fold test is applied at the top of the path against the next
                        // path up; the last path always takes the plain lower-sideband stop |IF -
                        // |harmonic| * maxLo|.
                        if (doublerPath < lastDoublerPath &&
                            Math.Abs((m_SAFrontEnd.MaxLOFreqForFrontEndDoubler[doublerPath] - m_SAFrontEnd.MinLOFreqForFrontEndDoubler[doublerPath + 1]) * harmonic) <= 2.0 * bandInfo.IFreqInfo)
                        {
                            stopFreq = Math.Abs(bandInfo.IFreqInfo + harmonic * maxLoFreq);
                        }
                        else
                        {
                            stopFreq = Math.Abs(bandInfo.IFreqInfo - Math.Abs(harmonic) * maxLoFreq);
                        }

                        // Doubler paths 0 to 3 map to RF bands 23 to 26. A higher path leaves
                        // RFBand at its default of 0.
                        switch (doublerPath)
                        {
                            case 0:
                                internalTable.RFBand = 23;
                                break;
                            case 1:
                                internalTable.RFBand = 24;
                                break;
                            case 2:
                                internalTable.RFBand = 25;
                                break;
                            case 3:
                                internalTable.RFBand = 26;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (mixerSetup.LpfMinLoFreq[band] > SweptMinYTOLOFreq)
                        {
                            minLoFreq = mixerSetup.LpfMinLoFreq[band];
                        }
                        else
                        {
                            minLoFreq = SweptMinYTOLOFreq;
                        }

                        startFreq = bandInfo.IFreqInfo + Math.Abs(harmonic) * minLoFreq;
                        // For mixer selection 5, band 1 may start lower than the LO range alone
                        // allows, down to its configured MinFreq.
                        if (1 == band && (MixerSelection)5 == mixerSetup.MixerID &&
                            mixerSetup.MinFreq[band] > 0.0 && startFreq > mixerSetup.MinFreq[band])
                        {
                            startFreq = mixerSetup.MinFreq[band];
                        }

                        if (mixerSetup.LpfMaxLoFreq[band] > 0.0 && mixerSetup.LpfMaxLoFreq[band] < SweptMaxYTOLOFreq)
                        {
                            maxLoFreq = mixerSetup.LpfMaxLoFreq[band];
                        }
                        else
                        {
                            maxLoFreq = SweptMaxYTOLOFreq;
                        }

                        // Undoubled bands sweep the YTO between SweptMinYTOLOFreq and
                        // SweptMaxYTOLOFreq unless the LPF limits are tighter. Example: IF 322.5
                        // MHz and harmonic 2 give a start of 7.8225 GHz and a stop of |322.5e6 -
                        // 17.445e9| = 17.1225 GHz.
                        stopFreq = Math.Abs(bandInfo.IFreqInfo - Math.Abs(harmonic) * maxLoFreq);
                        internalTable.RFBand = 22;
                    }

                    // Cutoff limits only narrow the range. A zero CutoffMaxFreq means no upper
                    // cutoff.
                    if (mixerSetup.CutoffMinFreq[band] > startFreq)
                    {
                        startFreq = mixerSetup.CutoffMinFreq[band];
                    }
                    if (mixerSetup.CutoffMaxFreq[band] > 0.0 && mixerSetup.CutoffMaxFreq[band] < stopFreq)
                    {
                        stopFreq = mixerSetup.CutoffMaxFreq[band];
                    }

                    internalTable.LOHarmonic = harmonic;

                    // ClipMinFreq comes only from the first band's first path, and ClipMaxFreq
                    // only from the last band's last path.
                    if (0 == band && doublerPath == firstDoublerPath)
                    {
                        mixerSetup.ClipMinFreq = startFreq;
                    }
                    if (lastBand == band && doublerPath == lastDoublerPath)
                    {
                        mixerSetup.ClipMaxFreq = stopFreq;
                    }

                    // A zero MinFreq means unset and is filled with the computed start. An
                    // explicit MinFreq on any band but the first raises the start, so neighbouring
                    // bands do not overlap below it.
                    if (0.0 == mixerSetup.MinFreq[band])
                    {
                        mixerSetup.MinFreq[band] = startFreq;
                    }
                    else if (0 != band && 0.0 != mixerSetup.MinFreq[band] && startFreq < mixerSetup.MinFreq[band])
                    {
                        startFreq = mixerSetup.MinFreq[band];
                    }

                    // MaxFreq is filled only on the last doubler path, so a multi-path band
                    // records its full upper edge. An explicit MaxFreq limits every band but the
                    // last.
                    if (0.0 == mixerSetup.MaxFreq[band] && doublerPath == lastDoublerPath)
                    {
                        mixerSetup.MaxFreq[band] = stopFreq;
                    }
                    else if (band < lastBand && 0.0 != mixerSetup.MaxFreq[band] && stopFreq > mixerSetup.MaxFreq[band])
                    {
                        stopFreq = mixerSetup.MaxFreq[band];
                    }

                    // Rows whose start passed their stop after clipping are dropped, and
                    // tableIndex only advances for kept rows, so the keys of FreqBandInfo and
                    // IntTableInfo stay dense from 0. TrimMixerFrequencyLimits relies on that when
                    // it reads keys 0 and Count-1.
                    if (!(startFreq > stopFreq))
                    {
                        bandBreak.Start = startFreq;
                        bandBreak.Stop = stopFreq;
                        bandBreak.Priority = tableIndex;
                        bandInfo.FreqBandInfo.Add(tableIndex, bandBreak);
                        bandInfo.IntTableInfo.Add(tableIndex, internalTable);
                        tableIndex++;
                    }

                    doublerPath++;
                } while (doublerPath <= lastDoublerPath);
            }

            TrimMixerFrequencyLimits(mixerSetup, bandInfo.FreqBandInfo);
        }

        /// <summary>
        /// Round the outer frequency limits of a mixer setup and its band table inward to whole Hz.
        /// </summary>
        /// <param name="mixerSetup">The mixer setup to trim.</param>
        /// <param name="freqBandInfo">The frequency band table to trim.</param>
        protected void TrimMixerFrequencyLimits(MixerSetup mixerSetup, Dictionary<int, BandBreakInfo> freqBandInfo)
        {
            if (mixerSetup != null)
            {
                // The start is rounded up and the stop down, so a limit never moves outside the
                // range the LO can reach.
                mixerSetup.ClipMinFreq = Math.Ceiling(mixerSetup.ClipMinFreq);
                mixerSetup.ClipMaxFreq = Math.Floor(mixerSetup.ClipMaxFreq);
            }

            if (freqBandInfo != null && freqBandInfo.Count > 0)
            {
                // Keys 0 and Count-1 must exist; this holds only for tables whose keys are dense
                // from 0. Rounding inward keeps whole-Hz limits inside the computed range: a start
                // of 7822500000.4 becomes ...001 and a stop of ...999.6 becomes ...999.
                BandBreakInfo firstBand = freqBandInfo[0];
                BandBreakInfo lastBand = freqBandInfo[freqBandInfo.Count - 1];
                firstBand.Start = Math.Ceiling(firstBand.Start);
                lastBand.Stop = Math.Floor(lastBand.Stop);
            }
        }

        /// <summary>
        /// This routine will always honor recalculation of the tables if a property change is detected on any of the following:
        ///   MixerID, Harmonic[5].
        /// For debugging purposes, this is the reason why there are apparent redundant calls to HardwareTracer.Warning, etc.
        /// In any case, if either a table must be generated or needs re-generation, it will be done here.
        /// </summary>
        /// <param name="mixerSetup"></param>
        /// <returns></returns>
        protected Synthesizer.ExtMixBandInfo RetrieveMixerBandTable(MixerSetup mixerSetup, double ifFreq, bool reverseMixing)
        {
            Synthesizer.ExtMixBandInfo extMixerBandInfo = null;
            // This method is specific to the X-Series.
            if (ExternalMixingSupported)
            {
                //
                // If the grip of the setup arrays is / has been changed, then re-initialize the setup with the 
                // saved setup arrays.  
                //              
                if ((mixerSetup.SetupArraysChanged()))
                {
                    // force recalculation of external mixer tables.
                    ClearMixerSetupGuids(mixerSetup);
                }

                Hashtable ExtBandTables = ExternalMixingBandTables;
                if (ExtBandTables != null)
                {
                    // Reverse mixing reads the signal table and forward mixing reads the LO table,
                    // matching the GUIDs set in SetupExternalMixerLOBands.
                    LockExternalMixingBandTables();
                    if (reverseMixing)
                    {
                        if (Guid.Empty != mixerSetup.LOBandSigID &&
                            ExtBandTables.ContainsKey(mixerSetup.LOBandSigID))
                        {
                            extMixerBandInfo = (Synthesizer.ExtMixBandInfo)ExtBandTables[mixerSetup.LOBandSigID];
                        }
                    }
                    else
                    {
                        if (Guid.Empty != mixerSetup.LOBandID &&
                            ExtBandTables.ContainsKey(mixerSetup.LOBandID))
                        {
                            extMixerBandInfo = (Synthesizer.ExtMixBandInfo)ExtBandTables[mixerSetup.LOBandID];
                        }
                    }
                    UnlockExternalMixingBandTables();
                }

                // WBIFOut.
                double myIFFreq = ifFreq + GetExternalMixerIFOffset(mixerSetup, ifFreq);

                //
                // If there is no table corresponding to this mixer, then create one.
                // This is what was known as a first-time calibration.  If the PLL frequency (second LO)
                // has changed on a dual-loop mixer then we would also need to update & recalc the tables.

                if (extMixerBandInfo is null || myIFFreq != extMixerBandInfo.IFreqInfo)
                {
                    try
                    {
                        extMixerBandInfo = BuildExternalMixerBandTable(new DerivedMixerSetup(mixerSetup), myIFFreq, reverseMixing);
                    }
                    catch
                    {
                        extMixerBandInfo = null;
                    }
                }
            }
            return extMixerBandInfo;
        }

        /// <summary>
        /// Always recalc the harmonic and bias & presel enable states in the table if an array changes
        /// even if the harmonic/bias/preselect is set to 0 / false.
        /// </summary>
        /// <param name="mixerSetup"></param>
        protected void GetDefaultedMixerSetup(DerivedMixerSetup mixerSetup)
        {
            //
            // Is there a Look-up table for the mixer selected?  If not the default to 99 to build a
            // table from the instrument-specific settings, otherwsie if not in the mixer selection list
            // and not enough specific data is avaialble, then default to the None mixer selection.
            //
            if (mixerSetup.MixerID != MixerSelection.None && MixerSelection.UserDefined != mixerSetup.MixerID)
            {
                int iMixerID = (int)mixerSetup.MixerID;
                if (null != sm_MixerTableNames && sm_MixerTableNames.ContainsKey(iMixerID))
                {
                    string mixerTableName = (string)sm_MixerTableNames[iMixerID];
                    if (null == mixerTableName || !SetupMixerFromTable(mixerTableName, mixerSetup))
                    {
                        mixerSetup.MixerID = MixerSelection.UserDefined;
                    }
                }
                else
                {
                    mixerSetup.MixerID = MixerSelection.UserDefined;
                }
            }

            if (MixerSelection.UserDefined == mixerSetup.MixerID)
            {
                Int32 zeroHarmonic = 0;

                // A user mixer with no bands or a zero first harmonic becomes None, and the None
                // check below clears the setup and throws.
                if (0 >= mixerSetup.NumBands || 0 == mixerSetup.Harmonic[0])
                {
                    // Use the pre-set arrays. The IF Settings should continue to work from the arrays
                    // set by the defaulted mixer setups.
                    mixerSetup.MixerID = MixerSelection.None;
                }
                else
                {
                    // Determine the NumBands based on the first harmonic that is false
                    for (int band = 0; band < mixerSetup.NumBands; band++)
                    {
                        if (zeroHarmonic == mixerSetup.Harmonic[band])
                        {
                            mixerSetup.NumBands = band;
                            break;
                        }
                    }

                    // clear out the frequency data of all bands
                    for (int band = 0; band < mixerSetup.MaxBands; band++)
                    {
                        mixerSetup.MinFreq[band] = zeroHarmonic;
                        mixerSetup.MaxFreq[band] = zeroHarmonic;
                        mixerSetup.CutoffMinFreq[band] = zeroHarmonic;
                        mixerSetup.CutoffMaxFreq[band] = zeroHarmonic;
                        mixerSetup.LpfMinLoFreq[band] = zeroHarmonic;
                        mixerSetup.LpfMaxLoFreq[band] = zeroHarmonic;
                    }

                    mixerSetup.LOBandID = Guid.Empty;
                    mixerSetup.LOBandSigID = Guid.Empty;
                }
            }

            if (MixerSelection.None == mixerSetup.MixerID)
            {
                mixerSetup.Clear();
                throw new Exception("Unsupportable MixerSetup MixerID");
            }
        }

        protected abstract void ProgramSegmentPage();

        protected virtual bool CheckBandBreaksAgainstOptions(int index, string tableName)
        {
            return true;
        }

        protected virtual bool CheckPSBandBreaksAgainstOptions(int index)
        {
            return true;
        }

        /// <summary>
        /// Adjust the priority of the band-break.  Specific behavior is dependent on the type of synthesizer block.
        /// </summary>
        /// <param name="index">The index of the band break.</param>
        /// <param name="priority">The priority of the band break.</param>
        /// <returns>The adjusted priority of a band break.</returns>
        protected virtual int SetPriority(int index, int priority)
        {
            //
            // Nothing to do here. More specific behaviors are implemented in the derived class.
            //
            return priority;
        }

        protected virtual double BandLockAdjustStopHz(int index)
        {
            return 0.0;
        }

        protected virtual double BandLockAdjustStartHz(int index)
        {
            return 0.0;
        }

        protected virtual double ExtraReachForOption()
        {
            return 0.0;
        }

        protected virtual ExtMixBandInfo BuildExternalMixerBandTable(DerivedMixerSetup mixerSetup, double ifFreq, bool reverseMixing)
        {
            return null;
        }

        protected virtual void LockExternalMixingBandTables()
        {
        }

        protected virtual void UnlockExternalMixingBandTables()
        {
        }

        protected virtual void AdjustBandBreak(ref BandBreakInfo bbInfo)
        {
            //
            // Do nothing. This is specific to harmonic IF modes.  Harmonic IF modes are not
            // supported on MXE, PXA, ESA, PSA.
            //
        }

        protected virtual bool IsLastBand(int index, int key, List<int> bandKeys, ref int nextKey)
        {
            bool retVal = false;
            nextKey = 0;
            if (index == bandKeys.Count - 1)
            {
                retVal = true;
                nextKey = key;
            }
            else
            {
                nextKey = bandKeys[index + 1];
            }
            return retVal;
        }

        private bool SetupMixerFromTable(string tableName, DerivedMixerSetup mixerSetup)
        {
            bool retVal = true;
            try
            {
                int numBands = 0;
                MixerCalFile mcf = AlignDataFactory.Instance.GetCalFile(tableName) as MixerCalFile;
                if (null != mcf)
                {
                    numBands = mcf.Indices.Count;
                    // Cal file rows beyond MaxBands are ignored.
                    if (numBands > mixerSetup.MaxBands)
                    {
                        numBands = mixerSetup.MaxBands;
                    }

                    double minFreq = double.MaxValue;
                    double maxFreq = double.MinValue;
                    int minIndex = 0;
                    int maxIndex = 0;
                    for (int index = 0; index < numBands; ++index)
                    {
                        mixerSetup.Harmonic[index] = (int)mcf[index, MixerCalFile.MixerColumn.Harmonic];
                        mixerSetup.LODoubler[index] = (0 == mcf[index, MixerCalFile.MixerColumn.LODoubler] ? false : true);
                        mixerSetup.MinFreq[index] = mcf[index, MixerCalFile.MixerColumn.MinFreq];
                        mixerSetup.MaxFreq[index] = mcf[index, MixerCalFile.MixerColumn.MaxFreq];
                        mixerSetup.CutoffMinFreq[index] = mcf[index, MixerCalFile.MixerColumn.CutoffMinFreq];
                        mixerSetup.CutoffMaxFreq[index] = mcf[index, MixerCalFile.MixerColumn.CutoffMaxFreq];
                        mixerSetup.LpfMinLoFreq[index] = mcf[index, MixerCalFile.MixerColumn.LpfMinLoFreq];
                        mixerSetup.LpfMaxLoFreq[index] = mcf[index, MixerCalFile.MixerColumn.LpfMaxLoFreq];

                        // The band with the lowest MinFreq and the band with the highest MaxFreq
                        // are tracked so the mixer's own USB limits replace only those two outer
                        // edges. On ties the first such index wins.
                        if (mixerSetup.MinFreq[index] < minFreq)
                        {
                            minFreq = mixerSetup.MinFreq[index];
                            minIndex = index;
                        }
                        if (mixerSetup.MaxFreq[index] > maxFreq)
                        {
                            maxFreq = mixerSetup.MaxFreq[index];
                            maxIndex = index;
                        }
                    }

                    mixerSetup.NumBands = numBands;
                    mixerSetup.LOBandID = Guid.Empty;
                    mixerSetup.LOBandSigID = Guid.Empty;

                    // For USB downed External Mixers, the Frequency limits from USB should take
                    // priority over the selected mixer cal file.
                    if ((MixerSelection.MMW_102 == mixerSetup.MixerID ||
                        MixerSelection.MMW_102_CT == mixerSetup.MixerID ||
                        MixerSelection.MMW_102_BT == mixerSetup.MixerID) &&
                        (ExternalMixerUSB.ExtMixState == ExternalMixerUSB.ExternalMixerState.Locked ||
                        ExternalMixerUSB.ExtMixState == ExternalMixerUSB.ExternalMixerState.Unlocked))
                    {
                        if (!double.IsNaN(ExternalMixerUSB.Instance.MinFrequency))
                        {
                            mixerSetup.MinFreq[minIndex] = ExternalMixerUSB.Instance.MinFrequency;
                        }
                        if (!double.IsNaN(ExternalMixerUSB.Instance.MaxFrequency))
                        {
                            mixerSetup.MaxFreq[maxIndex] = ExternalMixerUSB.Instance.MaxFrequency;
                        }
                    }
                }
                else
                {
                    retVal = false;
                }
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }

        private void MixerTableNameChanged(object sender,
                                           StringValueCalFileChangedEventArgs e)
        {
            int key = e.Index;

            // Null or empty names are ignored, so a cleared cal entry keeps the last good name.
            // Updates arrive before Bind creates the table, and those made while external mixing
            // is unsupported are dropped.
            if (null != e.Value)
            {
                string value = e.Value;
                if (0 < value.Length && null != sm_MixerTableNames)
                {
                    if (sm_MixerTableNames.ContainsKey(key))
                    {
                        sm_MixerTableNames[key] = value;
                    }
                    else
                    {
                        sm_MixerTableNames.Add(key, value);
                    }
                }
            }
        }

        public virtual bool ReCalcTransitionSegmentsAfterAifFlatnessAlignment()
        {
            return false;
        }

        protected double GetExternalMixerIFOffset(MixerSetup mixerSetup, double instrumentIFreq)
        {
            double ifFreqOffset = 0.0;
            if (mixerSetup.MixerID != MixerSelection.None)
            {
                if (ExternalMixerUSB.Instance.HasMultipleIFPaths == true)
                {
                    // Look up the IFPath of the external mixer

                    switch (mixerSetup.IFPath)
                    {
                        case ExternalMixerIFPath.IFPath1:
                            ifFreqOffset = 0.0;
                            break;

                        case ExternalMixerIFPath.IFPath3:
                            ifFreqOffset = GetExternalMixerSecondLOFrequency(mixerSetup);
                            // If it's a low-side 2nd LO, IF freq is high, so we need to adjust
                            // the table to compensate.
                            if (GetExternalMixerSecondLOSideband(mixerSetup) < 0)
                                ifFreqOffset -= (2 * instrumentIFreq);
                            break;

                        case ExternalMixerIFPath.IFPath2:
                            // Path 2 replaces the instrument IF with the magnitude of the aux IF,
                            // expressed as an offset. Example: aux 1.5 GHz at IF 322.5 MHz gives
                            // +1.1775 GHz.
                            ifFreqOffset = Math.Abs(mixerSetup.AuxIFFrequency) - instrumentIFreq;
                            break;
                    }
                }
            }
            return ifFreqOffset;
        }

        /// <returns>The external mixer second LO multiplier </returns>
        private double GetExternalMixerSecondLOFrequency(MixerSetup mixerSetup)
        {
            double PLLFreq = 0;
            switch (mixerSetup.MixerID)
            {
                case MixerSelection.MMW_102:
                case MixerSelection.MMW_102_CT:
                case MixerSelection.MMW_102_BT:
                    // The PLL frequency is used only while the USB mixer reports Locked or
                    // Unlocked; in any other state it counts as 0.
                    if (ExternalMixerUSB.ExtMixState == ExternalMixerUSB.ExternalMixerState.Locked ||
                       (ExternalMixerUSB.ExtMixState == ExternalMixerUSB.ExternalMixerState.Unlocked))
                        PLLFreq = ExternalMixerUSB.Instance.PLLFrequency;
                    else
                        PLLFreq = 0;
                    break;
                default:
                    PLLFreq = 0;
                    break;
            }
            return PLLFreq;
        }

        /// <returns>The external mixer second LO sideband</returns>
        private int GetExternalMixerSecondLOSideband(MixerSetup mixerSetup)
        {
            int PLLSideband = 1;
            switch (mixerSetup.MixerID)
            {
                case MixerSelection.MMW_102:
                case MixerSelection.MMW_102_CT:
                case MixerSelection.MMW_102_BT:
                    PLLSideband = -1;
                    break;
                default:
                    PLLSideband = 1;
                    break;
            }
            return PLLSideband;
        }

        public virtual bool CheckInvalidLOStepSize(IList<SweepSegmentInfo> sweepSegs)
        {
            return false;
        }

        /// <summary>
        /// Load a segment page onto the LO.
        /// </summary>
        /// <param name="sweepSegment">The new page to load onto the LOs fast memory</param>
        /// <returns>True if a page exchange actually happened.</returns>
        protected virtual bool LoadSegmentPage(SweepSegmentInfo sweepSegment)
        {
            bool retVal = false;
            // The hardware is reprogrammed only when the segment's page is not already loaded,
            // avoiding a redundant page load.
            if (!m_LOSegments.IsPageLoaded(sweepSegment))
            {
                m_LOSegments.SetCurrentPage(sweepSegment);
                ProgramSegmentPage();

                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Prepare and then initialize hardware for a new sweep list.  This loads the new sweep
        /// page only if a new page is required by the sweep list.
        /// </summary>
        /// <param name="sweepSegment">Defines the segment to initialize, implementation is
        /// specific per LO implementation</param>
        public virtual void InitNewSweep(SweepSegmentInfo sweepSegment)
        {
            bool newSegmentPage = LoadSegmentPage(sweepSegment);

            // Send StatusReporter a message to clear the LO unlock.
            if (0 == sweepSegment.Index || newSegmentPage)
            {
                this.ReportClearUnlock();
            }

            PhysicsTrace.Trace(TraceEventType.Resume, "Synthesizer.SetupSweep");
        }

        public virtual int GetBandBreakIndex(SweepSegmentInfo segment, int breakCount)
        {
            return breakCount;
        }

        public virtual void RemapSegment(SweepSegmentInfo segment, double bucketWidth)
        {
            // Do nothing. Let the derived class override this method as needed.
        }

        public virtual double MaximumSweepRate(IList<SweepSegmentInfo> segments)
        {
            double lowestSegmentMax = Double.MaxValue;

            for (Int32 index = 0; index < segments.Count; index++)
            {
                SweepSegmentInfo ssi = segments[index];

                // The slowest LO segment limits the whole sweep. The rate is divided by the LO
                // multiplier to refer it to the output frequency. Example: 1e9 Hz/s with
                // multiplier 2 gives 5e8. A zero multiplier leaves the raw rate, and with no
                // segments the result is Double.MaxValue.
                for (int LOcount = 0; LOcount < ssi.LOSegments.Count; LOcount++)
                {
                    LODataAcqSegment LOSegments = (LODataAcqSegment)ssi.LOSegments[LOcount];
                    double rateContribution = LOSegments.MaximumSweepRate;
                    double LOMultiplier = LOSegments.LOMultiplier;

                    if (LOMultiplier != 0)
                    {
                        rateContribution = Math.Abs(LOSegments.MaximumSweepRate / LOMultiplier);
                    }

                    lowestSegmentMax = Math.Min(rateContribution, lowestSegmentMax);
                }
            }
            return lowestSegmentMax;
        }

        public virtual IList<CapabilityItem> CalculateCapability(LOMode placeholder, PreAmpMode preamp)
        {

            List<CapabilityItem> retList = new List<CapabilityItem>();

            // Keys are sorted so each band is paired with the next one up. The BinarySearch
            // returns the same position as index because the keys are unique.
            List<int> bandKeys = BandBreaks.Keys.ToList();
            bandKeys.Sort();
            for (int index = 0; index < bandKeys.Count; ++index)
            {
                int key = bandKeys[index];
                BandBreakInfo bandData = BandBreaks[key];
                int loc = bandKeys.BinarySearch(key);

                AdjustBandBreak(ref bandData);

                int nextKey = 0;
                bool lastBand = IsLastBand(loc, key, bandKeys, ref nextKey);

                // The first row always opens at the lowest band start. Each later row marks the
                // frequency where the next band takes over.
                if (retList.Count == 0)
                {
                    retList.Add(new CapabilityItem(bandData.Start, key));
                }

                // While band locked, only the final stop row is added and per-band break points
                // are skipped.
                if (-1 != BandLock && -1 != LOBandLock //added LOBandLock for Hippy and Overlap auto/band lock.
                    )
                {
                    // The last capability range must include the stop frequency so make a
                    // capability row for all other bands (these will get deleted later on).
                    if (lastBand)
                    {
                        retList.Add(new CapabilityItem(bandData.Stop + BandLockAdjustStopHz(key), key));
                    }
                }
                else
                {
                    // If user frequencies are within this band, then it's simple
                    int myPriority = bandData.Priority;
                    // When the user span fits inside this band and also reaches into the next one,
                    // priority decides whether to switch at this band's stop or at the next band's
                    // start.
                    if (UserStartCenterFreq >= (bandData.Start - BandLockAdjustStartHz(key)) &&
                        UserStopCenterFreq <= (bandData.Stop + BandLockAdjustStopHz(key)))
                    {
                        if (!lastBand)
                        {
                            BandBreakInfo nextBandData = BandBreaks[nextKey];
                            if (UserStartCenterFreq >= (nextBandData.Start - BandLockAdjustStartHz(nextKey)) &&
                                 UserStopCenterFreq <= (bandData.Stop + BandLockAdjustStopHz(key)))
                            {
                                // Must be dual

                                if (-1 != BandLock)
                                {
                                    myPriority = SetPriority(key, myPriority);
                                }
                                // Only apply this preference when there are placeholder steps present in the transition
                                // between the overlapped bands.
                                else if (PreAmpMode.Placeholders == preamp &&
                                         (int)RFC.RouteSelection.SPA == (int)GetMixFreqBandRoute(MapLOBandToHarmonicBand(key)) &&
                                         key != myPriority)
                                {
                                    myPriority--;
                                }

                                if (key == myPriority)
                                {
                                    retList.Add(new CapabilityItem(bandData.Stop + BandLockAdjustStopHz(key), nextKey));
                                }
                                else
                                {
                                    retList.Add(new CapabilityItem(nextBandData.Start - BandLockAdjustStartHz(nextKey), nextKey));
                                }
                            }
                            else
                            {
                                retList.Add(new CapabilityItem(bandData.Stop + BandLockAdjustStopHz(key), nextKey));
                            }
                        }
                        else
                        {
                            retList.Add(new CapabilityItem(bandData.Stop + BandLockAdjustStopHz(key), nextKey));
                        }
                    }
                    else
                    {
                        myPriority = bandData.Priority;
                        if (-1 != BandLock)
                        {
                            myPriority = SetPriority(key, myPriority);
                        }

                        BandBreakInfo nextBandData;
                        if (!lastBand)
                        {
                            nextBandData = BandBreaks[nextKey];

                        }
                        else
                        {
                            nextBandData = null;
                        }

                        if (myPriority == key || lastBand)
                        {
                            //Checking if the current stop is greater than the next start - if yes then rather
                            //which of the user freq lies the allowed region
                            if (nextBandData != null &&
                                UserStartCenterFreq >= (nextBandData.Start - BandLockAdjustStartHz(nextKey)) &&
                                UserStopCenterFreq <= (nextBandData.Stop + BandLockAdjustStopHz(nextKey)) &&
                                (nextBandData.Start - BandLockAdjustStartHz(nextKey)) > retList[retList.Count() - 1].Frequency)
                            {
                                retList.Add(new CapabilityItem(nextBandData.Start - BandLockAdjustStartHz(nextKey), nextKey));
                            }
                            else
                            {
                                retList.Add(new CapabilityItem(bandData.Stop + BandLockAdjustStopHz(key), nextKey));
                            }
                        }
                        else
                        {
                            retList.Add(new CapabilityItem(nextBandData.Start - BandLockAdjustStartHz(nextKey), nextKey));
                        }
                    }
                }
                if (lastBand)
                {
                    break;
                }
            }
            // There is always at least the opening row, so this index is valid whenever BandBreaks
            // has any entries. With an empty table retList is empty and the index is -1.
            int lastCapabilityItem = retList.Count - 1;

            // Last cap entry does not require the Adjustment.
            retList[lastCapabilityItem].Frequency +=
               ExtraReachForOption();

            return retList;
        }

        /// <summary>
        /// RFBandStartFreq
        ///
        /// This function should not really be done this way. First, a real table object should
        /// exist with good fetching services. That was a big task beyond the scope of this work.
        /// </summary>
        public static double RFBandStartFreq(int band, double IFFreq)
        {
            double freq = 0.0;

            // These read through the static thisLO. While it is null, and for bands not in the
            // table, they return 0.
            if (null != thisLO)
            {
                int index = thisLO.FirstIndexForRFBand(band);
                if (0 <= index)
                {
                    Dictionary<int, BandBreakInfo> ht = thisLO.BandBreaksHt(IFFreq);
                    if (null != ht)
                    {
                        freq = ht[index].Start;
                    }
                }
            }

            return freq;
        }

        /// <summary>
        /// RFBandStopFreq
        ///
        /// This function should not really be done this way. First, a real table object should
        /// exist with good fetching services. That was a big task beyond the scope of this work.
        /// </summary>
        public static double RFBandStopFreq(int band, double IFFreq)
        {
            double freq = 0.0;

            if (null != thisLO)
            {
                int index = thisLO.LastIndexForRFBand(band);
                if (0 <= index)
                {
                    Dictionary<int, BandBreakInfo> ht = thisLO.BandBreaksHt(IFFreq);
                    if (null != ht)
                    {
                        // If the last row for the band is missing from this IF's table, the search
                        // steps down to the nearest lower key that exists.
                        for (int adjIndex = index; -1 < adjIndex; adjIndex--)
                        {
                            if (ht.ContainsKey(adjIndex))
                            {
                                freq = ht[adjIndex].Stop;
                                break;
                            }
                        }
                    }
                }
            }

            return freq;
        }

        public static int MapBandEnumToBandNumber(MixFreqBandRouteSelectEnum band)
        {
            int retVal;
            string bandStr = String.Format("{0}", band);
            //
            //  PXA Rev C design allows for three values that specifically switch switch P16 into
            // the path.  This is not the same as the Harmonic PreAmp switch through, which is SBYP0.
            if (0 == String.Compare("RFBand1", bandStr) ||
                0 == String.Compare("RFBand2", bandStr) ||
                0 == String.Compare("RFBand3", bandStr))
            {
                band = MixFreqBandRouteSelectEnum.RFBand0;
            }
            if (0 <= band && (int)band <= 26)
            {
                retVal = (int)band;
            }
            else
            {
                retVal = -99;
            }

            return retVal;
        }

        public static bool DualLoop(LOMode mode)
        {
            bool dual = false;

            // Specifically list the options that make an LO configuration dual-loop or dual-VCO.
            // Some segments are hard-programmed into hardware. These cases are handled in the LOTable.
            if (mode == LOMode.FilteredDualYTO ||
                mode == LOMode.FilteredDualVCO ||
                mode == LOMode.AlignmentDualVCO ||
                mode == LOMode.AlignmentDualYTO ||
                mode == LOMode.DecoupledFilteredDualYTO ||
                mode == LOMode.DecoupledFilteredDualVCO)
            {
                dual = true;
            }

            return dual;
        }

        public virtual void PostPreviewFullSweep(IList<SweepSegmentInfo> segments)
        {
            throw new Exception("Synthesizer::PostPreviewFullSweep()");
        }

        /// <summary>
        /// This is used to initialize full sweep loading, e.g. sending tiers.
        /// </summary>
        /// <param name="segments"></param>
        public virtual void InitializeFullSweep(IList<SweepSegmentInfo> segments)
        {
            throw new Exception("Synthesizer::InitializeFullSweep()");
        }

        public virtual void DisableSSM()
        {
            throw new Exception("Synthesizer::DisableSSM()");
        }

        public virtual void EnableSSM()
        {
            throw new Exception("Synthesizer::EnableSSM()");
        }

        public virtual void ResetStartCounter()
        {
            throw new Exception("Synthesizer::ResetStartCounter()");
        }

        public virtual void SoftwareGateControlBackupStep()
        {
            throw new Exception("Synthesizer::SoftwareGateControlBackupStep()");
        }

        /// <summary>
        /// Returns the internal TG/Pow-Mtr calibration band break actually used
        /// when specifying centerFrequency.
        /// </summary>
        /// <param name="centerFrequency">Frequency to be looked up.</param>
        /// <returns>The power calibration band break applicable.</returns>
        public virtual Int32 GetBandBreakByCenterFreqForInternalTG(double centerFrequency)
        {
            return 0;
        }

        public virtual int GetFirstLOMultiplierSetting(int bandBreakIndex)
        {
            return 1;
        }

        public virtual int GetVDubbyaMultiplierSetting(int bandBreakIndex)
        {
            return 1;
        }

        public abstract void Tune(double centerFrequency, LOMode loMode);

        protected void BandBreaksRowChanged(Dictionary<int, BandBreakInfo> ht,
                                            CalFileChangedEventArgs e,
                                            string tableName,
                                            bool LoFreqsInUse,
                                            int deleteBreak)
        {
            int index = e.Index;
            double val = e.Value;
            // Cal rows come in groups of three per band: field 0 start, 1 stop, 2 priority.
            // Example: index 7 is band 2, field 1 (stop).
            int rfBand = index / 3;

            //
            // Make sure the frequency band table under edit is currently applicable per the instrument options.
            //
            if (!LoFreqsInUse && !CheckBandBreaksAgainstOptions(rfBand, tableName) && !tableName.Contains("WithPS") ||
                (tableName.Contains("WithPS") && !CheckPSBandBreaksAgainstOptions(rfBand)))
            {
                return;
            }

            int field = index % 3;

            int offset = 0;
            // After a row delete, bands above the deleted one shift down by one and their priority
            // drops by one. Fields of the deleted row itself are ignored until a row is added
            // back.
            if (0 <= deleteBreak)
            {
                if (rfBand > deleteBreak)
                {
                    --rfBand;
                    if (deleteBreak == rfBand)
                    {
                        // the one we need is the one we just deleted. Won't update
                        // until we add a new row.
                        if (0 == field || 2 == field)
                        {
                            return;
                        }
                    }
                    offset = 1;
                }
                else if (deleteBreak == rfBand && 1 == field)
                {
                    return;         // don't need to add back upper limit since it's the same as the lower limit.
                }
            }

            BandBreakInfo bb;
            // An edit for a band not yet in the table creates it, so fields can arrive in any
            // order.
            if (!ht.ContainsKey(rfBand))
            {
                bb = new BandBreakInfo();
                ht.Add(rfBand, bb);
            }
            else
            {
                bb = ht[rfBand];
            }

            switch (field)
            {
                case 0:
                    bb.Start = val;
                    break;
                case 1:
                    bb.Stop = val;
                    break;
                case 2:
                    bb.Priority = (int)val - offset;
                    break;
                default:
                    // do nothing
                    break;
            }
        }

        /// <summary>
        /// Directly alters the intArrPtr to update the internal factor table
        /// Since it's assumed that list will be of a fixed size depending on
        /// which option is installed and cannot exceed that fixed size (13)
        /// this method ensures that the list will never be resized - only deletions
        /// or modifications to the items contained within.
        /// </summary>
        /// <param name="intArrPtr">the list to update (will have its contents deleted).</param>
        protected void UpdateInternalFactors(ref List<InternalTable> intArrPtr)
        {
            if (m_BandTableStale)
            {
                BindDataTables();
            }

            // The caller's list is refilled in place rather than replaced, so existing references
            // to it see the new contents. Sorting orders the rows by Index through
            // InternalTable.CompareTo.
            if (m_InternalBandFactors != null)
            {
                if (intArrPtr == null)
                {
                    intArrPtr = new List<InternalTable>(m_InternalBandFactors.Values);
                }
                else
                {
                    intArrPtr.Clear();
                    intArrPtr.AddRange(m_InternalBandFactors.Values);
                }
                intArrPtr.Sort();
                // The new-table flag is cleared only once the factors are copied; with no factors
                // loaded this throws and the flag stays set.
                m_newInternalTable = false;
            }
            else
            {
                throw new Exception("Synthesizer::UpdateInternalFactors(); invalid pointer");
            }
        }

        protected bool AbortPending()
        {
            bool retVal = false;
            //
            // May want to lock around these accesses if more than one measurment system is in operation at at time.
            // Originally, this was done because of threads accessing Hardware Manager objects.
            //
            Monitor.Enter(this);
            if (null != m_currentAbortHandler)
            {
                try
                {
                    retVal = m_currentAbortHandler.abortRequested();
                }
                catch
                {
                    retVal = false;
                }
            }
            Monitor.Exit(this);

            return retVal;
        }

        public bool MixerSetupBandsValid(MixerSetup setup, ref string warn)
        {
            bool retVal = true;
            if (setup != null)
            {
                if (0 >= setup.NumBands)
                {
                    retVal = false;
                    warn = "Invalid Min & Max Frequencies";
                }
                else
                {
                    // Bands must rise strictly in both min and max, each must have min < max, and
                    // each must start no higher than the previous band's max, so the bands overlap
                    // or touch. The first failure wins, with a message that says which edge is at
                    // fault.
                    for (Int32 index = 0; index < setup.NumBands; ++index)
                    {
                        if (setup.MinFreq[index] >= setup.MaxFreq[index])
                        {
                            retVal = false;
                            warn = "Min Frequency >= Max Frequency";
                            break;
                        }

                        if (0 < index)
                        {
                            if (setup.MinFreq[index] > setup.MaxFreq[index - 1])
                            {
                                retVal = false;
                                warn = "Frequency Bands Not Contiguous";
                                break;
                            }

                            if (setup.MinFreq[index] <= setup.MinFreq[index - 1])
                            {
                                retVal = false;
                                if (setup.MaxFreq[index] <= setup.MaxFreq[index - 1])
                                {
                                    warn = "Invalid Min & Max Frequencies";
                                    break;
                                }
                                else
                                {
                                    warn = "Invalid Min Frequency";
                                    break;
                                }
                            }

                            if (setup.MaxFreq[index] <= setup.MaxFreq[index - 1])
                            {
                                retVal = false;
                                if (setup.MinFreq[index] <= setup.MinFreq[index - 1])
                                {
                                    warn = "Invalid Min & Max Frequencies";
                                    break;
                                }
                                else
                                {
                                    warn = "Invalid Max Frequency";
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        // For 89600 bucketer. Dynamically moves start and stop frequency of the current LO segment
        public void GetSweptFrequencyExtremesForRfBand(int loBand, out double lowerFreq, out double upperFreq)
        {
            lowerFreq = Synthesizer.RFBandStartFreq(MapLOBandToHarmonicBand(loBand), Synthesizer.NarrowBandIFreq);
            upperFreq = Synthesizer.RFBandStopFreq(MapLOBandToHarmonicBand(loBand), Synthesizer.NarrowBandIFreq);

            // BandLock is set only for the span of the two adjust calls, so they see a locked
            // state, and it is then put back. Setting it under external mixing stores -1.
            Int32 savedBand = BandLock;
            BandLock = MapLOBandToHarmonicBand(loBand);
            lowerFreq = lowerFreq - BandLockAdjustStartHz(loBand);
            upperFreq = upperFreq + BandLockAdjustStopHz(loBand);
            BandLock = savedBand;
        }

        public virtual List<Dictionary<int, BandBreakInfo>> GetAlternateBands()
        {
            return new List<Dictionary<int, BandBreakInfo>>();
        }
    }
}
