/*
 * Drives a set of hardware latches that select the IF filter and apply IM or LO nulling through an
 * I/Q DAC pair. The DAC pair is fed either from fixed DAC values or from a RAM table that is
 * stepped through during a sweep. Bind must run first: it binds every latch, subscribes to
 * IM-nulling calibration file changes, and fetches the LO nulling collection and hardware
 * capabilities. Calibration rows update in-memory tables and mark them stale. For each sweep
 * segment, SetupSweep or SetupSweepRFPreselectorEnabled picks IM nulling, LO nulling, an alignment
 * pass or nulling off, and the RAM is reloaded only when whatsLoaded or a stale flag shows its
 * contents differ. SetFilterSelect and the Config setter supply the IF frequency and front-end
 * settings these choices read, and the SetLONullingAlign overloads arm a one-shot LO alignment
 * that the next LO nulling segment consumes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using System.Timers;
using Agilent.Physics.Logging;
using Agilent.Physics;
using Agilent.PhysicsServices;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class SwitchedIFFilter : LogicalMeasHW
    {
        /// <summary>
        /// loadIandQDacRams reads indices 14 through 512 of each IQ table, so the length must stay
        /// 513 or the last read goes out of range.
        /// </summary>
        readonly int SIZEOFIQTABLE = 513;
        /// <summary>
        /// Also serves as the count of blank RAM entries (addresses 0 to 12) written before the IQ
        /// data, and as the length of the compensation tables, of which SetIMNulling reads only
        /// element 1.
        /// </summary>
        readonly int SIZEOFCOMPTABLE = 13;
        readonly double MAX_START_FREQ = 4096E6;
        /// <summary>
        /// Together with MAX_START_FREQ this gives 4096e6 / 2^21 = 1953.125 Hz per count of the
        /// start-frequency word, used forward in SetIMNulling and backward in CurrentFreq.
        /// </summary>
        readonly double START_FREQ_REGSIZE = Math.Pow(2, 21);// 2097152
        readonly double COUNTER_CLK = 10E6;
        readonly double STEPSIZE_RAMADDR = 8e6;
        readonly double SWP_RATE_REGSIZE = Math.Pow(2, 32);// 4294967296
        readonly double SCALING_FACTOR = 16;
        /// <summary>
        /// Only exposed through SizeLONullingCF; nothing here uses it otherwise.
        /// </summary>
        readonly uint LONULLING_CF_SIZE = 19;
        /// <summary>
        /// m_FirstIFFreq is compared with these by exact equality, so a caller must pass exactly
        /// these doubles: 750e6 selects filter 1, and only 322.5e6 allows IM nulling.
        /// </summary>
        const double WIDEBAND_IF_FREQUENCY_255 = 750e6;
        const double WIDEBAND_IF_FREQUENCY_500 = 877.1484375e6;
        const double NARROWBAND_IF_FREQUENCY = 322.5e6;
        /// <summary>
        /// Set by whichever SetLONullingAlign overload was called last; doLONullingAlign dispatches
        /// on it.
        /// </summary>
        private enum LOAlignMode { Direct, FullSweep, LinearSweep };
        /// <summary>
        /// Written as bytes to the sweep-enable latch: USEDAC (0) uses the IDac/QDac latches
        /// directly, USERAM (1) selects the RAM table loaded by the load methods.
        /// </summary>
        private enum m_SweepEnableEnum { USEDAC, USERAM };
        private enum m_IMLOModeEnum { IMNULLMODE, LONULLMODE };
        /// <summary>
        /// Records what the I/Q RAM currently holds so SetIMNulling and doIMNullingAlign can skip
        /// rewriting hundreds of RAM entries when nothing changed.
        /// </summary>
        private enum m_WhatsInRamEnum { NONE, PAON, PAOFF, LOALIGN, IMALIGN };

        /// <summary>
        /// Public so they can be assigned from outside; every one must be non-null before Bind,
        /// which binds them all.
        /// </summary>
        public Latch m_FilterSelectLatch;
        public Latch m_IMLOSelectLatch;
        public Latch m_IDacLatch;
        public Latch m_QDacLatch;
        public Latch m_CompADacLatch;
        public Latch m_CompBDacLatch;
        public Latch m_SweepEnableLatch;
        public Latch m_RamAddressLatch;
        public Latch m_RamIDacWriteLatch;
        public Latch m_RamIDacReadLatch;
        public Latch m_RamQDacWriteLatch;
        public Latch m_RamQDacReadLatch;
        public Latch m_ResetSweepStrobeLatch;
        public Latch m_StartFreqLatch;
        public Latch m_SweepRateLatch;
        public Latch m_CurrentFreqLatch;
        public Latch m_IDacReadBackLatch;
        public Latch m_QDacReadBackLatch;
        public Latch m_NonLinearSelectLatch;

        protected HardwareStatistics m_hardwareStatistics;
        protected bool m_IMNullingOn = true;
        protected bool m_LONullingOn = true;
        /// <summary>
        /// Driven by element 6 of the cal window table in IMNullingCalWindowRowChanged; SetupSweep
        /// does not clear it, so IM alignment repeats on every non-LO-nulling segment until the cal
        /// window changes it.
        /// </summary>
        protected bool m_DoIMNullingAlign = false;
        /// <summary>
        /// One-shot flag: set by the SetLONullingAlign overloads, cleared by doLONullingAlign after
        /// one alignment.
        /// </summary>
        protected bool m_DoLONullingAlign = false;
        /// <summary>
        /// These tables are zero-filled by the constructor and updated row by row from calibration
        /// file events; until rows arrive, the RAM gets zeros.
        /// </summary>
        private int[] m_IDacPreAmpOffValues;
        private int[] m_IDacPreAmpOnValues;
        private int[] m_QDacPreAmpOffValues;
        private int[] m_QDacPreAmpOnValues;
        private int[] m_TDacPreAmpOffValues;
        private int[] m_TDacPreAmpOnValues;
        private int[] m_CalWindowValues;
        private m_WhatsInRamEnum whatsLoaded = m_WhatsInRamEnum.NONE;
        /// <summary>
        /// Starts true so the first IM-nulling segment always loads the RAM; set again by any table
        /// change or LO alignment.
        /// </summary>
        private bool imNeedsUpdate = true;
        /// <summary>
        /// Set by cal window changes so doIMNullingAlign rebuilds its RAM pattern even when IMALIGN
        /// is already loaded.
        /// </summary>
        private bool imAlignNeedsUpdate = false;

        /// <summary>
        /// Chooses which DAC loadIQDacRamLOAlign ramps; that method flips it after each load, so
        /// repeated full sweeps alternate axes unless SetLONullingAlign sets it again.
        /// </summary>
        private bool m_SweepQDac = true;
        private bool m_EAtten = false;
        private bool m_PreAmp = false;
        private double m_EAttenValue = 10.0;
        private int m_IDacStartPoint;
        private int m_QDacStartPoint;
        private int m_IDacStopPoint;
        private int m_QDacStopPoint;
        private double m_sweepTimeSeg;
        private LOAlignMode m_loAlignMode;
        private LONullingCollection m_LONullingCollection;
        private HWCapabilitiesContainer m_HwCapabilities;
        private Agilent.Physics.IFTypes m_IFType = IFTypes.LOW_IF_255MHZ;
        /// <summary>
        /// Stays 0 until SetFilterSelect receives a non-null path, so IM nulling cannot run before
        /// then.
        /// </summary>
        private double m_FirstIFFreq;

    #region public
        /// <summary>
        /// Only allocates the calibration tables; latches and services are wired up later through
        /// Bind.
        /// </summary>
        public SwitchedIFFilter()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing SwitchedIFFilter object");
            m_CalWindowValues = new int[8];
            m_IDacPreAmpOffValues = new int[SIZEOFIQTABLE];
            m_IDacPreAmpOnValues = new int[SIZEOFIQTABLE];
            m_QDacPreAmpOffValues = new int[SIZEOFIQTABLE];
            m_QDacPreAmpOnValues = new int[SIZEOFIQTABLE];
            m_TDacPreAmpOffValues = new int[SIZEOFCOMPTABLE];
            m_TDacPreAmpOnValues = new int[SIZEOFCOMPTABLE];
        }

        /// <summary>
        /// Write-only; these four values are passed straight to the LO nulling lookup in
        /// SetLONulling. m_EAttenValue is truncated to int there.
        /// </summary>
        public FESignalRouteConfig Config
        {
            set
            {

                m_IFType = value.IFType;
                m_EAtten = value.EAtten;
                m_PreAmp = value.Preamp;
                m_EAttenValue = value.EAttenSetting;
               
            }
        }

        public int FilterSelect { get { return (int)m_FilterSelectLatch.Value; } }
        public int IM_LO_Select { get { return (int)m_IMLOSelectLatch.Value; } set { m_IMLOSelectLatch.Set(value); } }
        public uint IDac { get { return (uint)m_IDacLatch.Value; } set { m_IDacLatch.Set(value); } }
        public uint QDac { get { return (uint)m_QDacLatch.Value; } set { m_QDacLatch.Set(value); } }
        public uint CompADac { get { return (uint)m_CompADacLatch.Value; } set { m_CompADacLatch.Set(value); } }
        public uint CompBDac { get { return (uint)m_CompBDacLatch.Value; } set { m_CompBDacLatch.Set(value); } }
        public uint SweepEnable { get { return (uint)m_SweepEnableLatch.Value; } set { m_SweepEnableLatch.Set(value); } }
        public uint RamAddress { get { return (uint)m_RamAddressLatch.Value; } set { m_RamAddressLatch.Set(value); } }
        /// <summary>
        /// Reads and writes go through different latches, so a value written here is not
        /// necessarily what the getter returns.
        /// </summary>
        public uint RamIDac { get { return (uint)m_RamIDacReadLatch.Value; } set { m_RamIDacWriteLatch.Set(value); } }
        public uint RamQDac { get { return (uint)m_RamQDacReadLatch.Value; } set { m_RamQDacWriteLatch.Set(value); } }
        public uint ResetSweepStrobe { get { return (uint)m_ResetSweepStrobeLatch.Value; } set { m_ResetSweepStrobeLatch.Set(value); } }
        public uint StartFreq { get { return (uint)m_StartFreqLatch.Value; } set { m_StartFreqLatch.Set(value); } }
        public uint SweepRate { get { return (uint)m_SweepRateLatch.Value; } set { m_SweepRateLatch.Set(value); } }
        /// <summary>
        /// Converts the register count back to Hz, e.g. a count of 512000 gives 512000 * 1953.125 =
        /// 1e9.
        /// </summary>
        public double CurrentFreq { get { return m_CurrentFreqLatch.Value * MAX_START_FREQ / START_FREQ_REGSIZE; } }
        public uint IDacReadBack { get { return (uint)m_IDacReadBackLatch.Value; } }
        public uint QDacReadBack { get { return (uint)m_QDacReadBackLatch.Value; } }
        public uint NonLinear { get { return (uint)m_NonLinearSelectLatch.Value; } set { m_NonLinearSelectLatch.Set(value); } }

        public bool IMNullingMode { get { return m_IMNullingOn; } set { m_IMNullingOn = value; } }
        public bool LONullingMode { get { return m_LONullingOn; } set { m_LONullingOn = value; } }
        public uint SizeLONullingCF { get { return LONULLING_CF_SIZE; } }

        /// <summary>
        /// Only read by IsInLONullingRegion.
        /// </summary>
        public double LONullingRegionBWMargin { get; set; }

        #endregion public
        #region public overides
        //******************************************************************************
        //  Bind
        //
        //  Purpose:
        //  A mandatory method called by the HardwareManager object immediately upon
        //  loading the library.
        //
        //  Description:
        //  Calls Bind methods for all the latches that it uses.
        //  Registers the IM Nulling cal file change handlers.
        //  Gets the LO nulling collection and the hardware capabilities.
        //***************************************************************************
        public override void Bind(HardwareManager hwMgr)
        {
            // bind to the latch objects.
            m_FilterSelectLatch.Bind(hwMgr);
            // Every latch must be bound here before any Set/Value call in the sweep methods.
            m_IMLOSelectLatch.Bind(hwMgr);
            m_IDacLatch.Bind(hwMgr);
            m_QDacLatch.Bind(hwMgr);
            m_CompADacLatch.Bind(hwMgr);
            m_CompBDacLatch.Bind(hwMgr);
            m_SweepEnableLatch.Bind(hwMgr);
            m_RamAddressLatch.Bind(hwMgr);
            m_RamIDacWriteLatch.Bind(hwMgr);
            m_RamIDacReadLatch.Bind(hwMgr);
            m_RamQDacWriteLatch.Bind(hwMgr);
            m_RamQDacReadLatch.Bind(hwMgr);
            m_ResetSweepStrobeLatch.Bind(hwMgr);
            m_StartFreqLatch.Bind(hwMgr);
            m_SweepRateLatch.Bind(hwMgr);
            m_CurrentFreqLatch.Bind(hwMgr);
            m_IDacReadBackLatch.Bind(hwMgr);
            m_QDacReadBackLatch.Bind(hwMgr);
            m_NonLinearSelectLatch.Bind(hwMgr);

            // Register IM Nulling Cal Files to event handler
            //
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("IMNullingIDacPreAmpOff") as BasicCalFile;
            // A calibration file that is missing or not a BasicCalFile is skipped silently,
            // leaving its table at its constructed zeros.
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(IMNullingIDacPreAmpOffRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("IMNullingQDacPreAmpOff") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(IMNullingQDacPreAmpOffRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("IMNullingTDacPreAmpOff") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(IMNullingTDacPreAmpOffRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("IMNullingIDacPreAmpOn") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(IMNullingIDacPreAmpOnRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("IMNullingQDacPreAmpOn") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(IMNullingQDacPreAmpOnRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("IMNullingTDacPreAmpOn") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(IMNullingTDacPreAmpOnRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("IMNullingCalWindow") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(IMNullingCalWindowRowChanged);
            }

            // The `as` casts give null if the named hardware is absent or of another type;
            // SetLONulling and IsInLONullingRegion dereference these without checks.
            m_LONullingCollection = hwMgr.GetHardware("LONullingCollection") as LONullingCollection;
            m_HwCapabilities = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;

        }

        //***************************************************************************
        // Purpose:
        // A mandatory method.
        //***************************************************************************
        public override void Init()
        {
            // Nothing to initialize; all setup happens in Bind and the per-segment calls.
            return;
        }
        #endregion public
        #region public methods

        /// <summary>
        /// Takes the largest MaxSampleRate among the DIF containers whose IFType string matches
        /// ifType. If none matches, LINQ Max throws InvalidOperationException.
        /// </summary>
        private bool IsInLONullingRegion(SweepSegmentInfo segmentInfo, IFTypes ifType)
        {
            double maxSampleRate = m_HwCapabilities.GetDifCapabilitiesContainers()
                .Where(dif => dif.IFType.Equals(ifType.ToString()))
                .Select(dif => dif.MaxSampleRate).Max();
            // Example: max sample rate 200e6 and start 50e6 give 50e6 - 100e6 = -50e6, which is in
            // the region for any margin above that.
            return segmentInfo.StartFreq - (maxSampleRate / 2) < this.LONullingRegionBWMargin;
        }

        /// <summary>
        /// The precedence per branch is a pending alignment first, then nulling if enabled,
        /// otherwise nulling off; the segment's IsLONullingSegment picks the IM or LO branch.
        /// </summary>
        public virtual void SetupSweep(SweepSegmentInfo segmentInfo)
        {
            if (!segmentInfo.IsLONullingSegment)
            {
                if (m_DoIMNullingAlign)
                {
                    doIMNullingAlign(segmentInfo);
                }
                else if (this.m_IMNullingOn && (this.m_FirstIFFreq == NARROWBAND_IF_FREQUENCY))
                {
                    // IM nulling needs both the flag and the narrowband first IF set by
                    // SetFilterSelect; wideband paths fall through to nulling off.
                    SetIMNulling(segmentInfo);
                }
                else
                {
                    SetIMLONullingOff();
                }
            }
            else
            {
                if (m_DoLONullingAlign)
                {
                    // Consumes the pending alignment instead of normal LO nulling for this segment
                    // only.
                    doLONullingAlign();
                }
                else
                {
                    if (this.m_LONullingOn)
                    {
                        SetLONulling(segmentInfo.StartFreq);
                    }
                    else
                    {
                        SetIMLONullingOff();
                    }
                }
            }
        }

        /// <summary>
        /// IM nulling is never applied on this path. Segments at or below RFPreselLONullingIndex
        /// get LO nulling (or its pending alignment), and later band breaks get nulling off.
        /// </summary>
        public void SetupSweepRFPreselectorEnabled(SweepSegmentInfo segmentInfo, int RFPreselLONullingIndex, int RFPreselLastBandBreakIndex)
        {
            if (segmentInfo.BandBreakIndex <= RFPreselLONullingIndex)
            {
                if (m_DoLONullingAlign)
                {
                    doLONullingAlign();
                }
                else if (this.m_LONullingOn)
                {
                    SetLONulling(segmentInfo.StartFreq);
                }
                else
                {
                    SetIMLONullingOff();
                }
            }
            else
            {
                SetIMLONullingOff();
            }
        }

        /// <summary>
        /// Switches the DAC source back to the latches so the sweep RAM no longer drives the DACs.
        /// The 2048 written here is the same value used for blank RAM entries.
        /// </summary>
        public void SetIMLONullingOff()
        {
            m_SweepEnableLatch.Set((byte)m_SweepEnableEnum.USEDAC);
            // Configure IQ Dacs so that there is no change in front end done
            this.m_IDacLatch.Set(2048);
            this.m_QDacLatch.Set(2048);
        }

        /// <summary>
        /// Linear-sweep alignment from 2048/2048 to the given stops. It only arms the mode; the
        /// hardware is touched when the next LO nulling segment reaches doLONullingAlign.
        /// </summary>
        public void SetLONullingAlign(Int32 iDacStop, Int32 qDacStop, double swpTime)
        {
            m_IDacStartPoint = 2048;
            m_QDacStartPoint = 2048;
            m_IDacStopPoint = iDacStop;
            m_QDacStopPoint = qDacStop;
            m_DoLONullingAlign = true;
            m_sweepTimeSeg = swpTime;
            m_loAlignMode = LOAlignMode.LinearSweep;
        }

        public void SetLONullingAlign(int IDacStart, int IDacStop, int QDacStart, int QDacStop, bool sweepQDac, double swpTime)
        {
            m_IDacStartPoint = IDacStart;
            m_QDacStartPoint = QDacStart;
            m_IDacStopPoint = IDacStop;
            m_QDacStopPoint = QDacStop;
            m_DoLONullingAlign = true;
            m_SweepQDac = sweepQDac;
            m_sweepTimeSeg = swpTime;
            m_loAlignMode = LOAlignMode.FullSweep;
        }

        /// <summary>
        /// Direct alignment writes these values straight to the DAC latches. The stop points and
        /// sweep time keep whatever earlier overloads set.
        /// </summary>
        public void SetLONullingAlign(Int32 IDac, Int32 QDac)
        {
            m_IDacStartPoint = IDac;
            m_QDacStartPoint = QDac;
            m_loAlignMode = LOAlignMode.Direct;
            m_DoLONullingAlign = true;         

        }

        #endregion public methods
        #region protected
        /// <summary>
        /// A null selection writes filter 0 but keeps the previous m_FirstIFFreq, so a later IM
        /// nulling decision still uses the last real path.
        /// </summary>
        public void SetFilterSelect(IFPathSelection ifPathSelection)
        {
            if (ifPathSelection == null)
            {
                this.m_FilterSelectLatch.Set(0);
                return;
            }
            m_FirstIFFreq = ifPathSelection.FirstIFFrequency;
            // Exact comparison: only 750e6 selects filter 1; every other frequency, including the
            // other wideband IF, selects 0.
            if (m_FirstIFFreq == WIDEBAND_IF_FREQUENCY_255)
            {
                m_FilterSelectLatch.Set(1);
            }
            else
            {
                m_FilterSelectLatch.Set(0);
            }
        }
        /// <summary>
        /// Loads the preamp-matched IQ table into RAM when needed, then converts the segment span
        /// and start into hardware sweep-rate and start-frequency words. RAM mode is enabled only
        /// if the start word fits.
        /// </summary>
        protected void SetIMNulling(SweepSegmentInfo segmentInfo)
        {
            // Preamp off: reload unless PAOFF is already in RAM and no table changed.
            if (segmentInfo.PreAmpModeSetting == 0
                && (this.whatsLoaded != m_WhatsInRamEnum.PAOFF || imNeedsUpdate))
            {
                loadIandQDacRams(m_IDacPreAmpOffValues, m_QDacPreAmpOffValues);
                // Only element 1 of the compensation table is used; it goes to compensation DAC A
                // alongside the RAM load.
                this.CompADac = (UInt32)m_TDacPreAmpOffValues[1];
                this.whatsLoaded = m_WhatsInRamEnum.PAOFF;
                imNeedsUpdate = false;
            }
            else if ((segmentInfo.PreAmpModeSetting != 0 && this.whatsLoaded != m_WhatsInRamEnum.PAON)
                || (imNeedsUpdate && this.whatsLoaded == m_WhatsInRamEnum.PAON))
            {
                // Preamp on: reload if RAM holds anything but PAON, or PAON is loaded but a table
                // changed.
                loadIandQDacRams(m_IDacPreAmpOnValues, m_QDacPreAmpOnValues);
                this.CompADac = (UInt32)m_TDacPreAmpOnValues[1];
                this.whatsLoaded = m_WhatsInRamEnum.PAON;
                imNeedsUpdate = false;
            }
            // sweepRate as a function of the frequency range, sweep time, counter clock rate, size of the ram table
            // SweepRate			   Stop-Freq - Start-Freq 
            //					--------------------------------		* 2^32
            //					(SWP_usec/1E6) * COUNTER_CLK * 512
            double startFreq = segmentInfo.StartFreq;
            double stopFreq = segmentInfo.StopFreq;
            double sweepTime = segmentInfo.SweepTime;
            double sweepRate;
            // A zero span with zero sweep time would give 0/0 (NaN); it is mapped to a rate of 0.
            if (startFreq == stopFreq && sweepTime == 0)
            {
                sweepRate = 0;
            }
            else
            {
                // Example: a 100e6 span over a sweep time of 0.01 gives 1e10 * 2^32 * 16 / 8e13 =
                // 8589934.592, rounded below to 8589935.
                sweepRate = ((stopFreq - startFreq) / sweepTime) * SWP_RATE_REGSIZE * SCALING_FACTOR / (COUNTER_CLK * STEPSIZE_RAMADDR);
            }
            // convert startFreq to HADS Start frequency word
            double HADS_startFreq = (startFreq * START_FREQ_REGSIZE) / MAX_START_FREQ;
            // Adding 0.5 before the cast rounds the positive values to nearest.
            UInt32 doubleSweepRate = (UInt32)(sweepRate + 0.5);
            Int32 intHADS_startFreq = (int)(HADS_startFreq + 0.5);
            // Negative start frequencies are clamped to word 0.
            if (intHADS_startFreq < 0)
            {
                intHADS_startFreq = 0;
            }
            // The limit 2^21 - 512 = 2096640 is 4095e6 Hz (512 counts of 1953.125 Hz below
            // 4096e6); starts at or above it turn nulling off instead.
            if (intHADS_startFreq < (int)(START_FREQ_REGSIZE - 512))
            {
                this.m_NonLinearSelectLatch.Set(0); // Linear mode
                this.m_SweepRateLatch.Set(doubleSweepRate);
                this.m_StartFreqLatch.Set(intHADS_startFreq);
                this.m_ResetSweepStrobeLatch.Set(1);
                m_IMLOSelectLatch.Set((byte)m_IMLOModeEnum.IMNULLMODE);
                // The RAM source is selected only after the rate, start word, reset strobe and IM
                // mode have been written.
                m_SweepEnableLatch.Set((byte)m_SweepEnableEnum.USERAM);
            }
            else
            {
                SetIMLONullingOff();
            }
        }

        /// <summary>
        /// Fixed-DAC LO nulling: selects LO mode with the latch source, then loads the collection's
        /// best I/Q pair for this frequency and the Config settings.
        /// </summary>
        protected void SetLONulling(double frequency)
        {
            m_IMLOSelectLatch.Set((byte)m_IMLOModeEnum.LONULLMODE);
            m_SweepEnableLatch.Set((byte)m_SweepEnableEnum.USEDAC);
            // The first flag passed is the inverse of the electronic-attenuator setting from
            // Config.
            LONullingValue val = m_LONullingCollection.GetBestValue(
                frequency, !m_EAtten, m_PreAmp, (int)m_EAttenValue,m_IFType);

            // With no match, the DAC latches keep whatever values they held before.
            if (val != null)
            {
                this.m_IDacLatch.Set(val.IVal);
                this.m_QDacLatch.Set(val.QVal);
            }
        }

        /// <summary>
        /// Fills the RAM from the cal window only when it is not already IMALIGN or the window
        /// changed, then starts a RAM sweep from start word 0 in IM mode.
        /// </summary>
        protected void doIMNullingAlign(SweepSegmentInfo segmentInfo)
        {
            if (this.whatsLoaded != m_WhatsInRamEnum.IMALIGN || imAlignNeedsUpdate)
            {
                loadIQDacRamIMAlign();
                this.whatsLoaded = m_WhatsInRamEnum.IMALIGN;
                imAlignNeedsUpdate = false;
            }
            this.m_NonLinearSelectLatch.Set(0);
            this.m_StartFreqLatch.Set(0);
            this.m_ResetSweepStrobeLatch.Set(1);
            m_IMLOSelectLatch.Set((byte)m_IMLOModeEnum.IMNULLMODE);
            m_SweepEnableLatch.Set((byte)m_SweepEnableEnum.USERAM);

        }

        /// <summary>
        /// After any mode, imNeedsUpdate is set so the next IM nulling segment reloads its table;
        /// the alignment flag is cleared so it runs once.
        /// </summary>
        protected void doLONullingAlign()
        {
            switch(m_loAlignMode)
            {
                case LOAlignMode.Direct:
                    doDirectLONullingAlign();
                    break;
                case LOAlignMode.FullSweep:
                    doFullSweepLONullingAlign();
                    break;
                case LOAlignMode.LinearSweep:
                    doLinearSweepLONullingAlign();
                    break;
            }
            imNeedsUpdate = true;
            m_DoLONullingAlign = false;
        }

        /// <summary>
        /// Values are cast to Int16 before writing, so only the low 16 bits of the stored start
        /// points reach the latches.
        /// </summary>
        private void doDirectLONullingAlign()
        {
            this.m_IDacLatch.Set((Int16)m_IDacStartPoint);
            this.m_QDacLatch.Set((Int16)m_QDacStartPoint);
            this.m_SweepEnableLatch.Set((byte)m_SweepEnableEnum.USEDAC);
            this.m_IMLOSelectLatch.Set((byte)m_IMLOModeEnum.LONULLMODE);

        }

        protected void doFullSweepLONullingAlign()
        {
            Int32 fastWindow;
            Int32 fastStart;
            Int32 slowStart;
            Int32 slowEnd;
            if (m_SweepQDac)
            {
                fastWindow = m_IDacStartPoint;
                slowStart = m_IDacStopPoint;
                fastStart = m_QDacStartPoint;
                slowEnd = m_QDacStopPoint;
            }
            else
            {
                fastWindow = m_QDacStartPoint;
                slowStart = m_QDacStopPoint;
                fastStart = m_IDacStartPoint;
                slowEnd = m_IDacStopPoint;
            }
            double SweepTime = m_sweepTimeSeg;
            // The rate steps 511 RAM addresses over the sweep time. Example: a sweep time of 0.01
            // gives 511/0.01 * 2^32 * 16 / 1e7 = 351156526.12, rounded to 351156526.
            UInt32 sweepRate = (UInt32)Math.Round(511.0 / SweepTime * SWP_RATE_REGSIZE * SCALING_FACTOR / COUNTER_CLK);
            // Load the I&Q Dac Ram with the LO Align window
            loadIQDacRamLOAlign(fastWindow, slowStart, fastStart, slowEnd);
            this.whatsLoaded = m_WhatsInRamEnum.LOALIGN;
            this.m_NonLinearSelectLatch.Set(0);
            this.m_StartFreqLatch.Set(0);
            this.m_ResetSweepStrobeLatch.Set(1);

            this.m_SweepRateLatch.Set(sweepRate);
            this.m_SweepEnableLatch.Set((byte)m_SweepEnableEnum.USERAM);
            this.m_IMLOSelectLatch.Set((byte)m_IMLOModeEnum.LONULLMODE);

        }

        /// <summary>
        /// Only RAM addresses 0 and 1 are written, holding the start and stop I/Q pairs. The rate
        /// here is 2^32 * 16 / (time * 1e7), e.g. a time of 1 gives 6871.95, rounded to 6872.
        /// </summary>
        protected void doLinearSweepLONullingAlign()
        {
            this.m_RamAddressLatch.Set(0);
            this.m_RamIDacWriteLatch.Set(m_IDacStartPoint);
            this.m_RamQDacWriteLatch.Set(m_QDacStartPoint);
            this.m_RamAddressLatch.Set(1);
            this.m_RamIDacWriteLatch.Set(m_IDacStopPoint);
            this.m_RamQDacWriteLatch.Set(m_QDacStopPoint);
            this.whatsLoaded = m_WhatsInRamEnum.LOALIGN;
            UInt32 sweepRate = (UInt32)Math.Round(SWP_RATE_REGSIZE * SCALING_FACTOR / (m_sweepTimeSeg * COUNTER_CLK));
            this.m_StartFreqLatch.Set(0);
            this.m_SweepRateLatch.Set(sweepRate);
            this.m_SweepEnableLatch.Set((byte)m_SweepEnableEnum.USERAM);
            this.m_IMLOSelectLatch.Set((byte)m_IMLOModeEnum.LONULLMODE);
        }

        #endregion protected
        #region private
        /// <summary>
        /// Addresses 0 to 12 get 2048/2048, then table indices 14 to 512 go to addresses 13 to 511.
        /// Table indices 0 to 13 are never written to RAM.
        /// </summary>
        private void loadIandQDacRams(Int32[] iDacValues, Int32[] qDacValues)
        {
            int i = 0;
            // This is the blank I and Q Dac section of the Ram. It is put there so that when we come out of RBW
            // perturbation it doesn't goof up the IM Null value.
            do
            {
                this.m_RamAddressLatch.Set(i);
                this.m_RamIDacWriteLatch.Set(2048);
                this.m_RamQDacWriteLatch.Set(2048);
                ++i;
            } while (i < SIZEOFCOMPTABLE);
            // This is a double buffered set of IQ data.  The first table is empty because the UpdateDacLatch in the hardware is delayed by one count
            //  Double buffering in triggered in the hardware by the kill ramSelectN for one clock cycles at the begining of the sweep. This will allow
            //  both the IQ data and IM dac data to change at the same time for the IM control.
            i = SIZEOFCOMPTABLE + 1;
            do
            {
                this.m_RamAddressLatch.Set(i - 1);
                this.m_RamIDacWriteLatch.Set(iDacValues[i]);
                this.m_RamQDacWriteLatch.Set(qDacValues[i]);
                ++i;
            } while (i < SIZEOFIQTABLE);
        }

        /// <summary>
        /// Uses cal window elements 1 to 5 and 7. Element 6 is the enable flag read in
        /// IMNullingCalWindowRowChanged, and element 0 is never written, because handlers ignore
        /// index 0.
        /// </summary>
        private void loadIQDacRamIMAlign()
        {
            double iDacStart = m_CalWindowValues[1];
            double iDacStop = m_CalWindowValues[2];
            double qDacStart = m_CalWindowValues[3];
            double qDacStop = m_CalWindowValues[4];
            Int32 steps = m_CalWindowValues[5];
            Int32 orientation = m_CalWindowValues[7];

            // Step sizes are rounded to whole DAC codes, so the last written value is start +
            // stepSize * (steps - 1), not the stop. Example: 1000 to 3000 in 100 steps gives step
            // 20 and a last value of 2980.
            Int32 iStepSize = (Int32)((iDacStop - iDacStart) / steps + 0.5);
            Int32 qStepSize = (Int32)((qDacStop - qDacStart) / steps + 0.5);

            if (orientation != 0)
            {
                for (int j = 0; j < steps; j++)
                {
                    Int32 targetDAC = (Int32)(qDacStart + qStepSize * j + 0.5);
                    this.m_RamAddressLatch.Set(j);
                    this.m_RamIDacWriteLatch.Set((Int32)(j % 2 == 1 ? iDacStart : iDacStop));
                    this.m_RamQDacWriteLatch.Set(targetDAC);
                }
            }
            else
            {
                for (int j = 0; j < steps; j++)
                {
                    Int32 targetDAC = (Int32)(iDacStart + iStepSize * j + 0.5);
                    this.m_RamAddressLatch.Set(j);
                    this.m_RamIDacWriteLatch.Set(targetDAC);
                    this.m_RamQDacWriteLatch.Set((Int32)(j % 2 == 1 ? qDacStart : qDacStop));
                }
            }
        }

        /// <summary>
        /// Writes 512 entries (addresses 0 to 511 inclusive): one DAC ramps linearly from
        /// minSlowDac to maxSlowDac while the other toggles between minFastDac (odd addresses) and
        /// maxFastDac (even addresses).
        /// </summary>
        private void loadIQDacRamLOAlign(int minFastDac, int maxFastDac, int minSlowDac, int maxSlowDac)
        {
            double numOfSteps = 511;
            UInt32 targetDAC;
            // Example: a min of 1000 and max of 3044 give 4 per step, so address 511 gets 511 * 4
            // + 1000 = 3044.
            double steps = (maxSlowDac - minSlowDac) / numOfSteps;
            if (m_SweepQDac)
            {
                for (int i = 0; i <= numOfSteps; i++)
                {
                    this.m_RamAddressLatch.Set(i);
                    targetDAC = (UInt32)(i * steps);
                    this.m_RamQDacWriteLatch.Set((UInt32)(targetDAC + minSlowDac));
                    this.m_RamIDacWriteLatch.Set(i % 2 == 1 ? minFastDac : maxFastDac);
                }
                // Flipping the flag makes the next full-sweep load ramp the other DAC.
                m_SweepQDac = false;
            }
            else
            {
                for (int i = 0; i <= numOfSteps; i++)
                {
                    this.m_RamAddressLatch.Set(i);
                    this.m_RamQDacWriteLatch.Set(i % 2 == 1 ? minFastDac : maxFastDac);
                    targetDAC = (UInt32)(i * steps);
                    this.m_RamIDacWriteLatch.Set((UInt32)(targetDAC + minSlowDac));
                }
                m_SweepQDac = true;
            }
        }

        /// <summary>
        /// Fills addresses 0 to 255 with start + 255 for both DACs and 256 to 511 with 2048. It
        /// then overwrites address 5 with 2048 and address 505 with start + 255, swapping one entry
        /// between the halves.
        /// </summary>
        private void test_StepPattern()
        {
            int i = 0;
            int halfRam = 512 / 2;
            int midScale = 2048;
            int calCtr = 5;
            int showCtr = 505;
            int i_dacReading = m_IDacStartPoint + 255;
            int q_dacReading = m_QDacStartPoint + 255;
            i = 0;
            while (i < halfRam)
            {
                this.m_RamAddressLatch.Set(i);
                this.m_RamQDacWriteLatch.Set(q_dacReading);
                this.m_RamIDacWriteLatch.Set(i_dacReading);
                this.m_RamAddressLatch.Set(i + halfRam);
                this.m_RamQDacWriteLatch.Set(midScale);
                this.m_RamIDacWriteLatch.Set(midScale);
                ++i;
            }
            this.m_RamAddressLatch.Set(calCtr);
            this.m_RamQDacWriteLatch.Set(midScale);
            this.m_RamIDacWriteLatch.Set(midScale);

            this.m_RamAddressLatch.Set(showCtr);
            this.m_RamQDacWriteLatch.Set(q_dacReading);
            this.m_RamIDacWriteLatch.Set(i_dacReading);
        }

        private void IMNullingIDacPreAmpOffRowChanged(object sender, CalFileChangedEventArgs e)
        {
            Int32 index = e.Index;
            // Row 0 and negative indices are ignored. All seven handlers write the row into their
            // table at the same index.
            if (index <= 0)
            {
                return;
            }
            m_IDacPreAmpOffValues[index] = (Int32)e.Value;
            // Marks the RAM stale so the next SetIMNulling reloads it, even if the same preamp
            // table is already loaded.
            imNeedsUpdate = true;
        }

        private void IMNullingQDacPreAmpOffRowChanged(object sender, CalFileChangedEventArgs e)
        {
            Int32 index = e.Index;
            if (index <= 0)
            {
                return;
            }
            m_QDacPreAmpOffValues[index] = (Int32)e.Value;
            imNeedsUpdate = true;
        }

        private void IMNullingTDacPreAmpOffRowChanged(object sender, CalFileChangedEventArgs e)
        {
            Int32 index = e.Index;
            if (index <= 0)
            {
                return;
            }
            m_TDacPreAmpOffValues[index] = (Int32)e.Value;
            imNeedsUpdate = true;
        }

        private void IMNullingIDacPreAmpOnRowChanged(object sender, CalFileChangedEventArgs e)
        {
            Int32 index = e.Index;
            if (index <= 0)
            {
                return;
            }
            m_IDacPreAmpOnValues[index] = (Int32)e.Value;
            imNeedsUpdate = true;
        }

        private void IMNullingQDacPreAmpOnRowChanged(object sender, CalFileChangedEventArgs e)
        {
            Int32 index = e.Index;
            if (index <= 0)
            {
                return;
            }
            m_QDacPreAmpOnValues[index] = (Int32)e.Value;
            imNeedsUpdate = true;
        }

        private void IMNullingTDacPreAmpOnRowChanged(object sender, CalFileChangedEventArgs e)
        {
            Int32 index = e.Index;
            if (index <= 0)
            {
                return;
            }
            m_TDacPreAmpOnValues[index] = (Int32)e.Value;
            imNeedsUpdate = true;
        }

        /// <summary>
        /// Besides storing the row, this re-reads element 6 on every change: exactly 1 arms IM
        /// alignment, and any other value disarms it.
        /// </summary>
        private void IMNullingCalWindowRowChanged(object sender, CalFileChangedEventArgs e)
        {
            Int32 index = e.Index;
            if (index <= 0)
            {
                return;
            }
            m_CalWindowValues[index] = (Int32)e.Value;
            // Forces doIMNullingAlign to rebuild the RAM pattern on its next run.
            imAlignNeedsUpdate = true;
            if (m_CalWindowValues[6] == 1)
            {
                m_DoIMNullingAlign = true;
            }
            else
            {
                m_DoIMNullingAlign = false;
            }
        }
        #endregion private

    }
}
