/*
 * Synthesizer settings for a double-VCO LO chain whose initial break table has 23 entries, from
 * -80 MHz to 26.55 GHz; it extends the inherited per-band tables, which cover bands 0–13, with its
 * own bands 14–21. CalculateCapability builds the break list in stages: base breaks, then breaks
 * for the moving second LO, then tracking generator frequency points, then attenuator crossing
 * frequencies. It stores the result in m_BandBreakArrForLOSpurAndRFResidResp, which
 * MapLOBandToHarmonicBand indexes, so capability must be calculated before any band mapping.
 * InitializeFreqInLOSpurAndRFResidualResponse fills static per-band LO spur and residual-response
 * lists, which the list getters copy out and GetCurrentSegmentFreqArrOfMoving2ndLO turns into
 * widened frequency bands. Cal-file change events are subscribed once, by the first instance,
 * through static handler fields, and saved settings pass through the static m_SynthesizerState
 * store.
 */
namespace HADS
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Agilent.Physics;
    using Agilent.SAPhysics.AlignData;
    using Agilent.SAPhysics.AlignData.CalFiles;

    /// <summary>
    /// Adds its own harmonic-band map, band-lock boundary rules, IF arithmetic and cycle-slip times
    /// for the 23-break layout, and reuses the lists held on VCOLiteBaseSynthesizer and
    /// DoubleVCOBaseSynthesizer for bands below 14.
    /// </summary>
    public class DoubleVCOSynthesizer : DoubleVCOBaseSynthesizer
    {
        /// <summary>
        /// Width passed to FreqToFreqBandWidthOfMoving2ndLO around each LO spur point, 3.2 MHz, for
        /// every segment.
        /// </summary>
        private const double m_Move2ndLOWidth_InLOSpur = 3.2e+006;
        /// <summary>
        /// Residual-response width of 5 MHz, used only for segments 4 to 7 in
        /// GetCurrentSegmentFreqArrOfMoving2ndLO.
        /// </summary>
        private const double m_Move2ndLOWidth_InRFBand1ResidualResp = 5e+006;
        /// <summary>
        /// Residual-response width of 1.2 MHz, used for every segment outside 4 to 7.
        /// </summary>
        private const double m_Move2ndLOWidth_InRFResidualResp = 1.2e+006;

        /// <summary>
        /// Returned by NarrowBandIfFreq (822.5 MHz); the wide-band value below is returned by
        /// WideBandIfFreq (850 MHz).
        /// </summary>
        private const double DOUBLENARROWBANDIFFREQ = 822500000;
        private const double DOUBLEWIDEBANDIFFREQ = 850000000;
        #region HighEnd Defines
        /// <summary>
        /// Band counts returned by GetMaxBandBasedOnOptions. The 526 value, 22, equals the highest
        /// index in GetInitialBandBreakArrays and is also the upper bound MapLOBandToHarmonicBand
        /// accepts after adjusting an index.
        /// </summary>
        private const int DoubleVCOBandNumber_Option503 = 4;
        private const int DoubleVCOBandNumber_Option507 = 8;
        private const int DoubleVCOBandNumber_Option513 = 15;
        private const int DoubleVCOBandNumber_Option526 = 22;
#endregion
        #region Static Data

        /// <summary>
        /// Static, so one set of cal-file subscriptions serves every instance. BindTables fills
        /// these fields, and UnbindTables treats a non-null field as the sign that a subscription
        /// exists to remove.
        /// </summary>
        protected static BasicCalFile.ItemChangedEventHandler sm_NarrowIFBandBreaks = null;
        protected static BasicCalFile.ItemChangedEventHandler sm_WideIFBandBreaks = null;
        protected static BasicCalFile.ItemChangedEventHandler sm_SynthBandBreaksLOFreq = null;
        protected static SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactors = null;
        protected static SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactorsLOFreq = null;


        /// <summary>
        /// LO spur points for bands 14–21, filled by passing each field by ref to
        /// SetupLoSpurPoints. Because they are static, every instance reads the same lists, and the
        /// most recent initialization decides their contents.
        /// </summary>
        private static ArrayList m_LOSpurFreqPointInBand14 = null;
        private static ArrayList m_LOSpurFreqPointInBand15 = null;
        private static ArrayList m_LOSpurFreqPointInBand16 = null;
        private static ArrayList m_LOSpurFreqPointInBand17 = null;
        private static ArrayList m_LOSpurFreqPointInBand18 = null;
        private static ArrayList m_LOSpurFreqPointInBand19 = null;
        private static ArrayList m_LOSpurFreqPointInBand20 = null;
        private static ArrayList m_LOSpurFreqPointInBand21 = null;
        /// <summary>
        /// Swept residual-response frequencies for bands 14–21. InstantiateResidualsLists creates
        /// them and AddFrequenciesAndSort fills them from the swept residual table.
        /// </summary>
        private static ArrayList m_SweptRFResiRespFreqInBand14 = null;
        private static ArrayList m_SweptRFResiRespFreqInBand15 = null;
        private static ArrayList m_SweptRFResiRespFreqInBand16 = null;
        private static ArrayList m_SweptRFResiRespFreqInBand17 = null;
        private static ArrayList m_SweptRFResiRespFreqInBand18 = null;
        private static ArrayList m_SweptRFResiRespFreqInBand19 = null;
        private static ArrayList m_SweptRFResiRespFreqInBand20 = null;
        private static ArrayList m_SweptRFResiRespFreqInBand21 = null;
        /// <summary>
        /// FFT counterparts of the swept lists, filled from the FFT residual table.
        /// GetRFResidualResponseFreqList selects them when the start and stop center frequencies
        /// are equal.
        /// </summary>
        private static ArrayList m_FftRFResiRespFreqInBand14 = null;
        private static ArrayList m_FftRFResiRespFreqInBand15 = null;
        private static ArrayList m_FftRFResiRespFreqInBand16 = null;
        private static ArrayList m_FftRFResiRespFreqInBand17 = null;
        private static ArrayList m_FftRFResiRespFreqInBand18 = null;
        private static ArrayList m_FftRFResiRespFreqInBand19 = null;
        private static ArrayList m_FftRFResiRespFreqInBand20 = null;
        private static ArrayList m_FftRFResiRespFreqInBand21 = null;
        #endregion


        /// <summary>
        /// Set by Bind, and consulted only while InternalTGState is true, to obtain frequency and
        /// attenuator capability points.
        /// </summary>
        private TrackingGeneratorLite m_TrackingGeneratorLite;

        /// <summary>
        /// The default second LO frequency is the inherited InitialStartFreq, so it follows
        /// whatever the base class holds rather than a constant of this class.
        /// </summary>
        protected override double Default2ndLoFreq
        {
            get
            {
                return InitialStartFreq;
            }
        }

        /// <summary>
        /// Fixed 430 kHz edge adjustment reported to the base class.
        /// </summary>
        protected override double SegmentEdgeAdjustment
        {
            get
            {
                return 430000;
            }
        }

        /// <summary>
        /// Dither reset is always enabled for this synthesizer.
        /// </summary>
        protected override bool EnableDitherReset
        {
            get
            {
                return true;
            }
        }

        protected override double NarrowBandIfFreq
        {
            get
            {
                return DOUBLENARROWBANDIFFREQ;
            }
        }

        protected override double WideBandIfFreq
        {
            get
            {
                return DOUBLEWIDEBANDIFFREQ;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // The base binding runs first so that Name and the inherited hardware are in place
            // before the check below.
            base.Bind(hwMgr);

            // Instances whose name contains "PredictSettings" return here, leaving
            // m_AifSignalRoute and m_TrackingGeneratorLite unassigned.
            if (Name.IndexOf("PredictSettings") >= 0)
            {
                return;
            }

            // The as-cast yields null when the hardware has another type, while the direct cast on
            // the next line throws InvalidCastException in that case.
            m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRouteEconUW;
            m_TrackingGeneratorLite = (TrackingGeneratorLite)hwMgr.GetHardware("TrackingGenerator");
        }

        /// <summary>
        /// Map the LO band to the correct harmonic band
        /// </summary>
        /// <param name = "bandBreakIndex"></param>
        /// <returns></returns>
        public override int MapLOBandToHarmonicBand(int bandBreakIndex)
        {
            // Reads m_BandBreakArrForLOSpurAndRFResidResp, so CalculateCapability must already
            // have filled it. The index and its successor supply the two edge frequencies that
            // AdjustBandBreakIndex uses to pick the effective index.
            int rfBand = 0;
            int bandBreakIndex1 = bandBreakIndex;
            int bandBreakIndex2 = bandBreakIndex + 1;

            if (bandBreakIndex1 < 0 || bandBreakIndex1 >= m_BandBreakArrForLOSpurAndRFResidResp.Count)
            {
                throw new Exception(string.Format("DoubleVCOSynthesizer::MapLOBandToHarmonicBand(): Invalid bandBreakIndex = {0}", bandBreakIndex));
            }

            // The last break has no successor, so the break itself serves as both edges.
            if (bandBreakIndex2 >= m_BandBreakArrForLOSpurAndRFResidResp.Count)
            {
                bandBreakIndex2 = bandBreakIndex1;
            }

            // AdjustBandBreakIndex may move the index, so the result is checked again against
            // 0..22, the span of the initial break table.
            bandBreakIndex = AdjustBandBreakIndex(m_BandBreakArrForLOSpurAndRFResidResp[bandBreakIndex1].Frequency,
                m_BandBreakArrForLOSpurAndRFResidResp[bandBreakIndex2].Frequency,
                bandBreakIndex1);

            if (bandBreakIndex < 0 || bandBreakIndex > DoubleVCOBandNumber_Option526)
            {
                throw new Exception(string.Format("DoubleVCOSynthesizer::MapLOBandToHarmonicBand(): Invalid bandBreakIndex = {0}", bandBreakIndex));
            }

            // With BandLock at -1 the adjusted index picks the harmonic band: 0–3 give 0, 4–7 give
            // 1, 8–10 give 2, 11–12 give 3, 13–14 give 4, 15 gives 5, 16–17 give 6, 18 gives 7, 19
            // gives 8, 20 gives 9 and 21 gives 10. Example: index 9 fails the tests for 3 and 7
            // and passes the one for 10, giving band 2.
            if (-1 == BandLock)
            {
                if (bandBreakIndex < 0)
                {
                    rfBand = -1;
                }
                if (bandBreakIndex <= 3)
                {
                    rfBand = 0;
                }
                else if (bandBreakIndex <= 7)
                {
                    rfBand = 1;
                }
                else if (bandBreakIndex <= 10)
                {
                    rfBand = 2;
                }
                else if (bandBreakIndex <= 12)
                {
                    rfBand = 3;
                }
                else if (bandBreakIndex <= 14)
                {
                    rfBand = 4;
                }
                else if (bandBreakIndex <= 15)
                {
                    rfBand = 5;
                }
                else if (bandBreakIndex <= 17)
                {
                    rfBand = 6;
                }
                else if (bandBreakIndex <= 18)
                {
                    rfBand = 7;
                }
                else if (bandBreakIndex <= 19)
                {
                    rfBand = 8;
                }
                else if (bandBreakIndex <= 20)
                {
                    rfBand = 9;
                }
                else if (bandBreakIndex <= 21)
                {
                    rfBand = 10;
                }
                else
                {
                    // Index 22, the top break, belongs to no harmonic band and maps to -1.
                    rfBand = -1;
                }
            }
            else if (BandLock < 0 || BandLock > 10)
            {
                // A lock outside 0..10 maps every index to -1. A valid lock, in the branch below,
                // is returned whatever the break frequency.
                rfBand = -1;
            }
            else
            {
                rfBand = BandLock;
            }

            return rfBand;
        }

        public override void SaveSynthesizerState()
        {
            // The base entries are saved first; this adds the tracking generator state under
            // "TGState", which RecallSynthesizerState reads back.
            base.SaveSynthesizerState();

            VCOLiteBaseSynthesizer.m_SynthesizerState.Add("TGState", TGState);
        }

        public void RecallSynthesizerState()
        {
            // An absent or empty store leaves every current setting untouched. Each key below is
            // restored only if present, so a partial store updates only those fields. Each cast
            // unboxes, so a value stored with an incompatible type throws InvalidCastException.
            if (VCOLiteBaseSynthesizer.m_SynthesizerState == null || VCOLiteBaseSynthesizer.m_SynthesizerState.Count == 0)
            {
                // Do not have to recall. Can use default setting.
                return;
            }

            if (VCOLiteBaseSynthesizer.m_SynthesizerState.ContainsKey("LOBandLock"))
            {
                LOBandLock = (int)VCOLiteBaseSynthesizer.m_SynthesizerState["LOBandLock"];
            }
            if (VCOLiteBaseSynthesizer.m_SynthesizerState.ContainsKey("BandLock"))
            {
                BandLock = (int)VCOLiteBaseSynthesizer.m_SynthesizerState["BandLock"];
            }

            if (VCOLiteBaseSynthesizer.m_SynthesizerState.ContainsKey("Moving2ndLOSelect"))
            {
                m_moving2ndLOSelect = (VCOLiteBaseSynthesizer.Moving2ndLOSelectEnum)VCOLiteBaseSynthesizer.m_SynthesizerState["Moving2ndLOSelect"];
            }

            if (VCOLiteBaseSynthesizer.m_SynthesizerState.ContainsKey("TGState"))
            {
                TGState = (bool)VCOLiteBaseSynthesizer.m_SynthesizerState["TGState"];
            }

            if (VCOLiteBaseSynthesizer.m_SynthesizerState.ContainsKey("SegmentsInfo"))
            {
                // Restoring segments rebuilds the sweep in a fixed order: the full sweep from all
                // segments first, then the first segment as the current one, then EnableSSM. The
                // list must hold at least one segment, and m_SegmentsInfo becomes null if the
                // stored object is not an IList<SweepSegmentInfo>.
                m_SegmentsInfo = VCOLiteBaseSynthesizer.m_SynthesizerState["SegmentsInfo"] as IList<SweepSegmentInfo>;
                InitializeFullSweep(m_SegmentsInfo);
                InitNewSweep(m_SegmentsInfo[0]);

                EnableSSM();
            }
        }

        public override IList<CapabilityItem> CalculateCapability(LOMode mode, PreAmpMode preamp)
        {
            // The base result is also kept in m_BandBreakArr. Each later stage returns either its
            // input or a new renumbered list, so every break a stage adds shifts the indices that
            // MapLOBandToHarmonicBand and the segment code see.
            m_BandBreakArr = base.CalculateCapability(mode, preamp);
            IList<CapabilityItem> bcList = CalculateAdditionalBreakForMoving2ndLO(m_BandBreakArr);
            IList<CapabilityItem> bc = AddCapalibtyfromTGFreqBand(bcList);
            // The final list is stored for MapLOBandToHarmonicBand and is also returned to the
            // caller.
            m_BandBreakArrForLOSpurAndRFResidResp = AddCapabilityForTGAttenuator(bc);
            // The standalone settings calculate capability only for itself.
            return m_BandBreakArrForLOSpurAndRFResidResp;
        }


        #region Protected

        /// <summary>
        /// Add capability from TG frequency band
        /// </summary>
        /// <param name = "baseBreak"></param>
        /// <returns></returns>
        protected IList<CapabilityItem> AddCapalibtyfromTGFreqBand(IList<CapabilityItem> baseBreak)
        {
            // With the internal tracking generator off, the input list itself is returned
            // unchanged.
            if (InternalTGState)
            {
                m_TrackingGeneratorLite.CalculateFrequencyCapability();

                // Frequencies from both sources are merged into one ArrayList and sorted
                // ascending. Duplicates are kept, so a TG point equal to an existing break yields
                // two entries.
                ArrayList sortTGFreqList = new ArrayList();

                for (int i = 0; i < baseBreak.Count; i++)
                {
                    sortTGFreqList.Add(baseBreak[i].Frequency);
                }

                for (int i = 0; i < m_TrackingGeneratorLite.CalculateFrequencyCapability().Length; i++)
                {
                    sortTGFreqList.Add(m_TrackingGeneratorLite.CalculateFrequencyCapability()[i]);
                }

                sortTGFreqList.Sort();

                List<CapabilityItem> breaks = new List<CapabilityItem>();
                // Each merged frequency gets its sorted position as its index, discarding the
                // input items' indices. Example: breaks at 0 and 10 with a TG point at 5 become
                // (0,0), (5,1), (10,2).
                for (int i = 0; i < sortTGFreqList.Count; i++)
                {
                    breaks.Add(
                        new CapabilityItem((double)sortTGFreqList[i], i));
                }

                return breaks;
            }

            return baseBreak;
        }

        /// <summary>
        /// Add capability for TG attenuator
        /// </summary>
        /// <param name="baseBreak"></param>
        /// <returns></returns>
        protected IList<CapabilityItem> AddCapabilityForTGAttenuator(IList<CapabilityItem> baseBreak)
        {
            List<CapabilityItem> breaks = new List<CapabilityItem>();
            // Needs the tracking generator on, a change in center frequency and a change in
            // amplitude; equal amplitudes would make the interpolation denominator zero. In any
            // other case the input list is returned unchanged.
            if (InternalTGState == true 
                && UserStartCenterFreq != UserStopCenterFreq
                && UserStartCenterAmpl != UserStopCenterAmpl)
            {
                ArrayList crossPointList = new ArrayList();
                // Keeps each attenuator capability level that lies inside the closed amplitude
                // range, whichever of start and stop is higher.
                for (int i = 0; i < m_TrackingGeneratorLite.CalculateAttenuatorCapability().Length; i++)
                {
                    double tempTGAmplitude = m_TrackingGeneratorLite.CalculateAttenuatorCapability()[i];
                    if (UserStartCenterAmpl < UserStopCenterAmpl)
                    {
                        if (tempTGAmplitude >= UserStartCenterAmpl && tempTGAmplitude <= UserStopCenterAmpl)
                        {
                            crossPointList.Add(tempTGAmplitude);
                        }
                    }
                    else if (UserStartCenterAmpl > UserStopCenterAmpl)
                    {
                        if (tempTGAmplitude >= UserStopCenterAmpl && tempTGAmplitude <= UserStartCenterAmpl)
                        {
                            crossPointList.Add(tempTGAmplitude);
                        }
                    }
                }

                ArrayList crossPointCenterFreqList = new ArrayList();
                for (int j = 0; j < crossPointList.Count; j++)
                {
                    // Linear interpolation from amplitude to the center frequency where the
                    // amplitude ramp reaches that level. Example: start 1 GHz at -10, stop 2 GHz
                    // at -20, level -15 gives (-15+10)×1e9/(-20+10)+1e9 = 1.5 GHz.
                    double getCrossPointCenterFreq = ((double)crossPointList[j] - UserStartCenterAmpl) * (UserStopCenterFreq - UserStartCenterFreq) / (UserStopCenterAmpl - UserStartCenterAmpl) + UserStartCenterFreq;
                    crossPointCenterFreqList.Add(getCrossPointCenterFreq);
                }
                // The crossing frequencies are sorted, merged with the base break frequencies,
                // sorted again and renumbered by position, as in AddCapalibtyfromTGFreqBand.
                crossPointCenterFreqList.Sort();
                double[] TGFreqList = (double[])crossPointCenterFreqList.ToArray(typeof(double));

                ArrayList sortFreqTGFreqList = new ArrayList();

                for (int i = 0; i < baseBreak.Count; i++)
                {
                    sortFreqTGFreqList.Add(baseBreak[i].Frequency);
                }

                for (int i = 0; i < TGFreqList.Length; i++)
                {
                    sortFreqTGFreqList.Add(TGFreqList[i]);
                }

                sortFreqTGFreqList.Sort();

                for (int i = 0; i < sortFreqTGFreqList.Count; i++)
                {
                    breaks.Add(
                        new CapabilityItem((double)sortFreqTGFreqList[i], i));
                }

                return breaks;
            }
            else
            {
                return baseBreak;
            }            
        }

        /// <summary>
        /// Bind tables
        /// </summary>
        protected override void BindTables()
        {
            {
                // Only first created settings register binding
                if (VCOLiteBaseSynthesizer.sm_DataTableEventsConnecter == null)
                {
                    // Register to tables
                    VCOLiteBaseSynthesizer.sm_DataTableEventsConnecter = this;

                    // The first instance to arrive becomes sm_DataTableEventsConnecter, so the
                    // handlers below run on that instance for all settings objects, and later
                    // instances register nothing. A cal file the factory does not return as the
                    // expected type is skipped, and its handler field stays null.
                    BasicCalFile basicCalFile = AlignDataFactory.Instance.GetCalFile("DoubleVCONarrowIFBandBreaks") as BasicCalFile;
                    if (basicCalFile != null)
                    {
                        sm_NarrowIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(NarrowBandBreaksRowChanged);
                        basicCalFile.ItemChanged += sm_NarrowIFBandBreaks;
                    }

                    basicCalFile = AlignDataFactory.Instance.GetCalFile("DoubleVCOSynthBandBreaksLOFreq") as BasicCalFile;
                    if (null != basicCalFile)
                    {
                        sm_SynthBandBreaksLOFreq = new BasicCalFile.ItemChangedEventHandler(LOBandBreaksRowChanged);
                        basicCalFile.ItemChanged += sm_SynthBandBreaksLOFreq;
                    }

                    SynthCalFile synthCalFile = AlignDataFactory.Instance.GetCalFile("DoubleVCOSynthInternalFactors") as SynthCalFile;
                    if (synthCalFile != null)
                    {
                        sm_SynthInternalFactors = new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsRowChanged);
                        synthCalFile.ItemChanged += sm_SynthInternalFactors;
                    }

                    basicCalFile = AlignDataFactory.Instance.GetCalFile("EconUWSweptResidualsFreq") as BasicCalFile;
                    if (basicCalFile != null)
                    {
                        // The two residual-table handlers are kept in static fields declared on
                        // DoubleVCOBaseSynthesizer rather than in this class.
                        DoubleVCOBaseSynthesizer.sm_EconUWSweptResidualsFreq = new BasicCalFile.ItemChangedEventHandler(EconUWSweptResidualsFreqRowChanged);
                        basicCalFile.ItemChanged += DoubleVCOBaseSynthesizer.sm_EconUWSweptResidualsFreq;
                    }

                    basicCalFile = AlignDataFactory.Instance.GetCalFile("EconUWFftResidualsFreq") as BasicCalFile;
                    if (basicCalFile != null)
                    {
                        DoubleVCOBaseSynthesizer.sm_EconUWFftResidualsFreq = new BasicCalFile.ItemChangedEventHandler(EconUWFftResidualsFreqRowChanged);
                        basicCalFile.ItemChanged += DoubleVCOBaseSynthesizer.sm_EconUWFftResidualsFreq;
                    }
                }
            }
        }

        /// <summary>
        /// Unbind tables.
        /// </summary>
        protected override void UnbindTables()
        {
            {
                // Only the instance that registered the handlers unsubscribes; any other instance
                // returns without effect.
                if (this == VCOLiteBaseSynthesizer.sm_DataTableEventsConnecter)
                {
                    if (sm_NarrowIFBandBreaks != null)
                    {
                        // Each block fetches the cal file again by name, removes the stored
                        // delegate and nulls the field, so a second call skips that block.
                        BasicCalFile basicCalFile = AlignDataFactory.Instance.GetCalFile("DoubleVCONarrowIFBandBreaks") as BasicCalFile;
                        basicCalFile.ItemChanged -= sm_NarrowIFBandBreaks;
                        sm_NarrowIFBandBreaks = null;
                    }

                    if (null != sm_SynthBandBreaksLOFreq)
                    {
                        BasicCalFile basicCalFile = AlignDataFactory.Instance.GetCalFile("DoubleVCOSynthBandBreaksLOFreq") as BasicCalFile;
                        basicCalFile.ItemChanged -= sm_SynthBandBreaksLOFreq;
                        sm_SynthBandBreaksLOFreq = null;
                    }

                    if (sm_SynthInternalFactors != null)
                    {
                        SynthCalFile synthCalFile = AlignDataFactory.Instance.GetCalFile("DoubleVCOSynthInternalFactors") as SynthCalFile;
                        synthCalFile.ItemChanged -= sm_SynthInternalFactors;
                        sm_SynthInternalFactors = null;
                    }

                    // Clearing the connector lets the next BindTables call from any instance
                    // register the handlers again.
                    VCOLiteBaseSynthesizer.sm_DataTableEventsConnecter = null;
                }
            }
        }

        protected override IList<CapabilityItem> GetInitialBandBreakArrays()
        {
            {
                // A fresh list on each call: 23 breaks, indices 0 to 22, in ascending frequency.
                // Their frequencies reappear as the stop limits of the residual ranges in
                // InitializeFreqInLOSpurAndRFResidualResponse, for example 740 MHz for band 0 and
                // 26.55 GHz for band 21.
                return new List<CapabilityItem>()
                {   
                    new CapabilityItem(-80000000.0, 0), 
                    new CapabilityItem(740000000.0, 1), 
                    new CapabilityItem(1250000000.0, 2), 
                    new CapabilityItem(2050000000.0, 3), 
                    new CapabilityItem(3080000000.0, 4), 
                    new CapabilityItem(3650000000.0, 5), 
                    new CapabilityItem(5100000000.0, 6), 
                    new CapabilityItem(7000000000.0, 7), 
                    new CapabilityItem(7580000000.0, 8), 
                    new CapabilityItem(8150000000.0, 9), 
                    new CapabilityItem(8950000000.0, 10), 
                    new CapabilityItem(9550000000.0, 11), 
                    new CapabilityItem(10850000000.0, 12), 
                    new CapabilityItem(12600000000.0, 13), 
                    new CapabilityItem(13050000000.0, 14), 
                    new CapabilityItem(13800000000.0, 15), 
                    new CapabilityItem(15500000000.0, 16), 
                    new CapabilityItem(17050000000.0, 17), 
                    new CapabilityItem(19350000000.0, 18), 
                    new CapabilityItem(21050000000.0, 19), 
                    new CapabilityItem(22850000000.0, 20), 
                    new CapabilityItem(24250000000.0, 21), 
                    new CapabilityItem(26550000000.0, 22)                                                  
                };
            }
        }

        protected override int SetPriority(int index, int priority)
        {
            // Indices 3, 7, 10, 12, 14, 15, 17, 18, 19 and 20 are the last break index of harmonic
            // bands 0–9 in MapLOBandToHarmonicBand, that is, the boundaries between neighbouring
            // bands. Under a lock, a priority at such a boundary is moved toward the locked band;
            // in every other case it is returned unchanged.
            int newPriority = priority;

                {
                    if (BandLock != -1)
                    {
                        // The index is the top of the band just below the locked one, so a
                        // priority equal to the index moves up by one. Example: BandLock 1, index
                        // 3, priority 3 gives 4.
                        if ((BandLock == 1 && index == 3) ||
                            (BandLock == 2 && index == 7) ||
                            (BandLock == 3 && index == 10) ||
                            (BandLock == 4 && index == 12) ||
                            (BandLock == 5 && index == 14) ||
                            (BandLock == 6 && index == 15) ||
                            (BandLock == 7 && index == 17) ||
                            (BandLock == 8 && index == 18) ||
                            (BandLock == 9 && index == 19) ||
                            (BandLock == 10 && index == 20))
                        {
                            if (index == priority)
                            {
                                newPriority = priority + 1;
                            }
                        }
                        else if ((BandLock == 0 && index == 3) ||
                            (BandLock == 1 && index == 7) ||
                            (BandLock == 2 && index == 10) ||
                            (BandLock == 3 && index == 12) ||
                            (BandLock == 4 && index == 14) ||
                            (BandLock == 5 && index == 15) ||
                            (BandLock == 6 && index == 17) ||
                            (BandLock == 7 && index == 18) ||
                            (BandLock == 8 && index == 19) ||
                            (BandLock == 9 && index == 20))
                        {
                            // The index is the top of the locked band itself, so a priority of
                            // index+1 moves back to the index. Example: BandLock 0, index 3,
                            // priority 4 gives 3.
                            if (index + 1 == priority)
                            {
                                newPriority = priority - 1;
                            }
                        }
                    }
                }

            return newPriority;
        }

        protected override double BandLockAdjustStopHz(int index)
        {
            // Returns 10 MHz at the last break index of the locked band, using the same pairs as
            // the second group in SetPriority, and 0 otherwise. It also returns 0 when unlocked
            // and for a lock of 10, which has no pair here. Example: BandLock 2, index 10 gives 10
            // MHz.
            double stopFreq = 0;

            {
                if (BandLock != -1)
                {
                    if ((BandLock == 0 && index == 3) ||
                        (BandLock == 1 && index == 7) ||
                        (BandLock == 2 && index == 10) ||
                        (BandLock == 3 && index == 12) ||
                        (BandLock == 4 && index == 14) ||
                        (BandLock == 5 && index == 15) ||
                        (BandLock == 6 && index == 17) ||
                        (BandLock == 7 && index == 18) ||
                        (BandLock == 8 && index == 19) ||
                        (BandLock == 9 && index == 20))
                    {
                        stopFreq = 10E6;
                    }
                }
            }

            return stopFreq;
        }

        protected override double BandLockAdjustStartHz(int index)
        {
            // Mirror of BandLockAdjustStopHz: 10 MHz at the first break index of locked bands 1–10
            // (indices 4, 8, 11, 13, 15, 16, 18, 19, 20, 21), and 0 otherwise. Band 0 has no pair.
            // Example: BandLock 5, index 15 gives 10 MHz.
            double startFreq = 0;

            {
                if (BandLock != -1)
                {
                    if ((BandLock == 1 && index == 4) ||
                       (BandLock == 2 && index == 8) ||
                       (BandLock == 3 && index == 11) ||
                        (BandLock == 4 && index == 13) ||
                        (BandLock == 5 && index == 15) ||
                        (BandLock == 6 && index == 16) ||
                        (BandLock == 7 && index == 18) ||
                        (BandLock == 8 && index == 19) ||
                        (BandLock == 9 && index == 20) ||
                        (BandLock == 10 && index == 21))
                    {
                        startFreq = 10E6;
                    }
                }
            }

            return startFreq;
        }

        protected override int GetMaxBandBasedOnOptions()
        {
            PathModelOptions pmOptions = PathModelOptions.Instance;

            {
                int maxNumOfBand;      

                // Options are tested in a fixed order: 526, then 513 or 514, then 503, then 507.
                // An instrument reporting several options gets the first match, and with none of
                // them the full count of 22 is used.
                if (pmOptions.IsOption("526") == true)
                {
                    maxNumOfBand = DoubleVCOBandNumber_Option526;
                }
                else if (pmOptions.IsOption("513") == true || pmOptions.IsOption("514") == true)
                {
                    maxNumOfBand = DoubleVCOBandNumber_Option513;
                }
                else if (pmOptions.IsOption("503") == true)
                {
                    maxNumOfBand = DoubleVCOBandNumber_Option503;
                }
                else if (pmOptions.IsOption("507") == true)
                {
                    maxNumOfBand = DoubleVCOBandNumber_Option507;
                }
                else
                {
                    maxNumOfBand = DoubleVCOBandNumber_Option526;
                }
                return maxNumOfBand;
            }
        }

        #endregion

        protected override LODataAcqSegment[] CalcTransitionSegments(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment)
        {
            // Every transition between consecutive LO segments is built as retrace segments.
            return CalcRetraceSegments(loSegment, nextLoSegment);
        }

        protected override LODataAcqSegment CreateLOSegment(SweepSegmentInfo segment, InternalTable currentBand, double ifFreq, bool loFreqOffset)
        {
            // The bucket count and LO mode come from the sweep segment, and the LO and VCO
            // harmonics from the current band row; ifFreq and loFreqOffset are passed through.
            return new DoubleVCOSynthLODataAcqSegment(segment.NBuckets,
                                                    ifFreq,
                                                    currentBand.LOHarmonic,
                                                    currentBand.VCOHarmonic,
                                                    segment.LOMode,
                                                    loFreqOffset);
        }

        #region DT events

        protected virtual void NarrowBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Subscribed by BindTables; hands the change to BandBreaksRowChanged together with the
            // shared narrow-band dictionary and the cal-file name.
            BandBreaksRowChanged(VCOLiteBaseSynthesizer.sm_NarrowBandBreaksDict, e,
                "DoubleVCONarrowIFBandBreaks", false, -1);
        }

        protected void WideBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Same pattern for the shared wide-band dictionary and its cal file.
            BandBreaksRowChanged(VCOLiteBaseSynthesizer.sm_WideBandBreaksDict, e,
                "DoubleVCOWideIFBandBreaks", false, -1);
        }

        protected virtual void LOBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Same pattern for the LO band-break dictionary, passing true where the IF handlers
            // pass false.
            BandBreaksRowChanged(VCOLiteBaseSynthesizer.sm_LOBandBreaksDict, e, "DoubleVCOSynthBandBreaksLOFreq", true, -1);
        }
        #endregion

        protected override void InitializeFreqInLOSpurAndRFResidualResponse()
        {
            {
                // The third SetupLoSpurPoints argument is 200 MHz for bands 0–3, 400 MHz for bands
                // 4–13 and 800 MHz for bands 14–21. Bands 0–8 fill lists on
                // VCOLiteBaseSynthesizer, and bands 9–13 fill lists on DoubleVCOBaseSynthesizer.
                SetupLoSpurPoints(-22500000, 740000000, 200000000, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand0);
                SetupLoSpurPoints(777500000, 1250000000, 200000000, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand1);
                SetupLoSpurPoints(1177500000, 2050000000, 200000000, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand2);
                SetupLoSpurPoints(1977500000, 3080000000, 200000000, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand3);
                SetupLoSpurPoints(3177500000, 3650000000, 400000000, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand4);
                SetupLoSpurPoints(3577500000, 5100000000, 400000000, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand5);
                SetupLoSpurPoints(5177500000, 7000000000, 400000000, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand6);
                SetupLoSpurPoints(7177500000, 7580000000, 400000000, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand7);
                SetupLoSpurPoints(7622500000, 8150000000, 400000000, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand8);
                SetupLoSpurPoints(8422500000, 8950000000, 400000000, ref DoubleVCOBaseSynthesizer.m_LOSpurFreqPointInBand9);
                SetupLoSpurPoints(9222500000, 9550000000, 400000000, ref DoubleVCOBaseSynthesizer.m_LOSpurFreqPointInBand10);
                SetupLoSpurPoints(9622500000.0, 10850000000, 400000000, ref DoubleVCOBaseSynthesizer.m_LOSpurFreqPointInBand11);
                SetupLoSpurPoints(10822500000, 12600000000, 400000000, ref DoubleVCOBaseSynthesizer.m_LOSpurFreqPointInBand12);
                SetupLoSpurPoints(12822500000, 13050000000, 400000000, ref DoubleVCOBaseSynthesizer.m_LOSpurFreqPointInBand13);

                // Bands 14–21 fill this class's static lists.
                SetupLoSpurPoints(13622500000, 13800000000, 800000000, ref m_LOSpurFreqPointInBand14);
                SetupLoSpurPoints(13622500000, 15500000000, 800000000, ref m_LOSpurFreqPointInBand15);
                SetupLoSpurPoints(16022500000, 17050000000, 800000000, ref m_LOSpurFreqPointInBand16);
                SetupLoSpurPoints(17622500000, 19350000000, 800000000, ref m_LOSpurFreqPointInBand17);
                SetupLoSpurPoints(19977500000, 20777500000, 800000000, ref m_LOSpurFreqPointInBand18);
                SetupLoSpurPoints(21622500000, 22850000000, 800000000, ref m_LOSpurFreqPointInBand19);
                SetupLoSpurPoints(23222500000, 24250000000, 800000000, ref m_LOSpurFreqPointInBand20);
                SetupLoSpurPoints(24822500000, 26550000000, 800000000, ref m_LOSpurFreqPointInBand21);

                // Must run before the tuples below are built, because each Tuple captures the list
                // reference current at construction; a list created afterwards would not be the
                // one held in the tuple.
                InstantiateResidualsLists();

                // Swept, remove RF residual response after moving 2nd LO
                List<Tuple<ArrayList, Tuple<double, double>>>
                    residRespFreqs = new List<Tuple<ArrayList, Tuple<double, double>>>();
                // Each band's list is paired with an RF range whose stop equals the next entry of
                // the initial break table. Most starts sit 100 MHz below the previous band's stop,
                // so neighbouring ranges overlap. Bands 4 and 6 start at HighEndVCOFreqL and
                // WidebandIFOutputFreq.
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_SweptRFResiRespFreqInBand0, new Tuple<double, double>(-80000000, 740000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_SweptRFResiRespFreqInBand1, new Tuple<double, double>(640000000, 1250000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_SweptRFResiRespFreqInBand2, new Tuple<double, double>(1150000000, 2050000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_SweptRFResiRespFreqInBand3, new Tuple<double, double>(1950000000, 3080000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_SweptRFResiRespFreqInBand4, new Tuple<double, double>(HighEndVCOFreqL, 3650000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_SweptRFResiRespFreqInBand5, new Tuple<double, double>(3550000000, 5100000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_SweptRFResiRespFreqInBand6, new Tuple<double, double>(WidebandIFOutputFreq, 7000000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_SweptRFResiRespFreqInBand7, new Tuple<double, double>(6900000000, 7580000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_SweptRFResiRespFreqInBand8, new Tuple<double, double>(7450000000, 8150000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOBaseSynthesizer.m_SweptRFResiRespFreqInBand9, new Tuple<double, double>(8050000000, 8950000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOBaseSynthesizer.m_SweptRFResiRespFreqInBand10, new Tuple<double, double>(8850000000, 9550000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOBaseSynthesizer.m_SweptRFResiRespFreqInBand11, new Tuple<double, double>(9450000000, 10850000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOBaseSynthesizer.m_SweptRFResiRespFreqInBand12, new Tuple<double, double>(10750000000, 12600000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOBaseSynthesizer.m_SweptRFResiRespFreqInBand13, new Tuple<double, double>(12500000000, 13050000000)));

                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand14, new Tuple<double, double>(12950000000, 13800000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand15, new Tuple<double, double>(13400000000, 15500000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand16, new Tuple<double, double>(15450000000, 17050000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand17, new Tuple<double, double>(16950000000, 19350000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand18, new Tuple<double, double>(19250000000, 21050000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand19, new Tuple<double, double>(20950000000, 22850000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand20, new Tuple<double, double>(22750000000, 24250000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand21, new Tuple<double, double>(24150000000, 26550000000)));

                // The swept lists are filled from the swept residual table. The FFT pass below
                // uses identical ranges and differs only in its lists and its source table.
                AddFrequenciesAndSort(residRespFreqs, DoubleVCOBaseSynthesizer.sm_EconUWSweptResidualsFreqHt);

                // FFT, remove RF residual response after moving 2nd LO
                residRespFreqs = new List<Tuple<ArrayList, Tuple<double, double>>>();
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand0, new Tuple<double, double>(-80000000, 740000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand1, new Tuple<double, double>(640000000, 1250000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand2, new Tuple<double, double>(1150000000, 2050000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand3, new Tuple<double, double>(1950000000, 3080000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand4, new Tuple<double, double>(HighEndVCOFreqL, 3650000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand5, new Tuple<double, double>(3550000000, 5100000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand6, new Tuple<double, double>(WidebandIFOutputFreq, 7000000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand7, new Tuple<double, double>(6900000000, 7580000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand8, new Tuple<double, double>(7450000000, 8150000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOBaseSynthesizer.m_FftRFResiRespFreqInBand9, new Tuple<double, double>(8050000000, 8950000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOBaseSynthesizer.m_FftRFResiRespFreqInBand10, new Tuple<double, double>(8850000000, 9550000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOBaseSynthesizer.m_FftRFResiRespFreqInBand11, new Tuple<double, double>(9450000000, 10850000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOBaseSynthesizer.m_FftRFResiRespFreqInBand12, new Tuple<double, double>(10750000000, 12600000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOBaseSynthesizer.m_FftRFResiRespFreqInBand13, new Tuple<double, double>(12500000000, 13050000000)));

                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand14, new Tuple<double, double>(12950000000, 13800000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand15, new Tuple<double, double>(13400000000, 15500000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand16, new Tuple<double, double>(15450000000, 17050000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand17, new Tuple<double, double>(16950000000, 19350000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand18, new Tuple<double, double>(19250000000, 21050000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand19, new Tuple<double, double>(20950000000, 22850000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand20, new Tuple<double, double>(22750000000, 24250000000)));
                residRespFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand21, new Tuple<double, double>(24150000000, 26550000000)));

                // FFT lists are filled from the FFT residual table.
                AddFrequenciesAndSort(residRespFreqs, DoubleVCOBaseSynthesizer.sm_EconUWFftResidualsFreqHt);
            }
        }

        protected override ArrayList GetRFResidualResponseFreqList(int segIndex)
        {
            // Valid segments are 0..21. Segments 0..12 come from the base class, 13 from lists on
            // DoubleVCOBaseSynthesizer, and 14–21 from this class. The result is a new ArrayList,
            // so callers can add to or sort it without altering the stored lists.
            if (segIndex < 0 || segIndex > 21)
            {
                throw new Exception(string.Format("DoubleVCOSynthesizer::GetRFResidualResponseFreqList(): Invalid segIndex = {0}", segIndex));
            }

            if (segIndex < 13)
            {
                return base.GetRFResidualResponseFreqList(segIndex);
            }

            ArrayList freqList = new ArrayList();

            // Without a change of center frequency the FFT residual responses are used
            bool isFft = Math.Abs(UserStopCenterFreq - UserStartCenterFreq) < 1e-06;

            switch (segIndex)
            {
                case 13:
                    freqList.AddRange(isFft ? DoubleVCOBaseSynthesizer.m_FftRFResiRespFreqInBand13 : DoubleVCOBaseSynthesizer.m_SweptRFResiRespFreqInBand13);
                    break;
                case 14:
                    // AddRange throws on a null list, so InstantiateResidualsLists must have run
                    // before bands 14–21 are requested.
                    freqList.AddRange(isFft ? m_FftRFResiRespFreqInBand14 : m_SweptRFResiRespFreqInBand14);
                    break;
                case 15:
                    freqList.AddRange(isFft ? m_FftRFResiRespFreqInBand15 : m_SweptRFResiRespFreqInBand15);
                    break;
                case 16:
                    freqList.AddRange(isFft ? m_FftRFResiRespFreqInBand16 : m_SweptRFResiRespFreqInBand16);
                    break;
                case 17:
                    freqList.AddRange(isFft ? m_FftRFResiRespFreqInBand17 : m_SweptRFResiRespFreqInBand17);
                    break;
                case 18:
                    freqList.AddRange(isFft ? m_FftRFResiRespFreqInBand18 : m_SweptRFResiRespFreqInBand18);
                    break;
                case 19:
                    freqList.AddRange(isFft ? m_FftRFResiRespFreqInBand19 : m_SweptRFResiRespFreqInBand19);
                    break;
                case 20:
                    freqList.AddRange(isFft ? m_FftRFResiRespFreqInBand20 : m_SweptRFResiRespFreqInBand20);
                    break;
                case 21:
                    freqList.AddRange(isFft ? m_FftRFResiRespFreqInBand21 : m_SweptRFResiRespFreqInBand21);
                    break;
            }

            return freqList;
        }

        protected override void FindStartStopIndices(IList<CapabilityItem> segmentBreak, double currentStartCenterFreq, double currentStopCenterFreq, ref int startSegIndex, ref int stopSegIndex)
        {
            {
                // Both ref indices must be -1 on entry; any other value is left as it is. Index
                // i-1 names the segment between breaks i-1 and i, and a start at or below the
                // first break is clamped to 0. Example with breaks at 0, 10 and 20: start 5 first
                // meets break 10 at i=1, giving 0; stop 10 also gives 0.
                int i = 0;
                for (i = 0; i < segmentBreak.Count; i++)
                {
                    if (currentStartCenterFreq <= segmentBreak[i].Frequency
                        && startSegIndex == -1)
                    {
                        startSegIndex = i - 1;
                        if (startSegIndex < 0)
                        {
                            startSegIndex = 0;
                        }
                    }

                    if (currentStopCenterFreq <= segmentBreak[i].Frequency
                        && stopSegIndex == -1)
                    {
                        // A stop at or below the first break sets stopSegIndex to -1, and the
                        // check after the loop leaves it there.
                        stopSegIndex = i - 1;
                    }
                }

                // A stop above the last break is never matched in the loop; i then equals the
                // count, and i-2 is the last segment. Example: breaks 0, 10, 20 and stop 25 give
                // 1. segmentBreak must be non-empty, because element i-1 is read.
                if (stopSegIndex < 0 && currentStopCenterFreq > segmentBreak[i - 1].Frequency)
                {
                    stopSegIndex = i - 2;
                }
            }
        }

        protected override void SetupMoving2ndLOValue(double ResBW, double span, ref double currentStartCenterFreq, ref double currentStopCenterFreq)
        {
            // Two thresholds decide the mode: 500 kHz RBW and 75 MHz span. An RBW above 500 kHz
            // leaves m_moving2ndLOSelect unchanged.
            if (ResBW <= 500000 && span > 75000000)
            {
                // not need to remove LO Spur, band0 residual response
                m_moving2ndLOSelect = VCOLiteBaseSynthesizer.Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse;
            }

            else if (span <= 75000000 && ResBW <= 500000)
            {
                // Set frequency for both LO spur and RF residual response
                m_moving2ndLOSelect = VCOLiteBaseSynthesizer.Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse;

                // Narrow spans are widened by 2.5 MHz on each side unless the span is zero.
                // Example: start 1.000 GHz and stop 1.050 GHz become 0.9975 GHz and 1.0525 GHz.
                if (Math.Abs(span) >= 1.0E-6)
                {
                    currentStartCenterFreq = currentStartCenterFreq - 2500000;
                    currentStopCenterFreq = currentStopCenterFreq + 2500000;
                }
            }
        }

        protected override double CalculateIFFreq(int rfBand, double SecondLOFreq)
        {
            double ifFreq;

            {
                // Bands 0, 8 and 10 add the second LO to m_CurrentIFreq, band 1 adds it twice, and
                // every other band subtracts m_CurrentIFreq from the second LO. Example with
                // m_CurrentIFreq 100 MHz and a 1 GHz second LO: band 0 gives 1.1 GHz, band 1 gives
                // 2.1 GHz and band 3 gives 900 MHz.
                switch (rfBand)
                {
                    case 0:
                    case 10:
                    case 8:
                        ifFreq = m_CurrentIFreq + SecondLOFreq;
                        break;
                    case 1:
                        ifFreq = m_CurrentIFreq + 2 * SecondLOFreq;
                        break;
                    default: // all others bands
                        ifFreq = -m_CurrentIFreq + SecondLOFreq;
                        break;
                }
            }
            return ifFreq;
        }

        protected override double[] GetCurrentSegmentFreqArrOfMoving2ndLO(int segIndex, VCOLiteBaseSynthesizer.Moving2ndLOSelectEnum arg)
        {
            ArrayList list = new ArrayList();
            // Both lists are fetched first, so a segIndex outside 0..21 throws before any mode is
            // examined.
            ArrayList LOSpurFreqList = GetLOSpurFreqList(segIndex);
            ArrayList rFResidualResponseFreqList = GetRFResidualResponseFreqList(segIndex);

            // Segments 4–7 widen residuals by 5 MHz and other segments by 1.2 MHz; LO spurs are
            // widened by 3.2 MHz everywhere. The combined mode concatenates both widened lists and
            // sorts them, and an unhandled mode value yields an empty array.
            if (segIndex == 4 || segIndex == 5 || segIndex == 6 || segIndex == 7)
            {
                if (arg == Moving2ndLOSelectEnum.OnlyRemoveLOSpur)
                {
                    list = FreqToFreqBandWidthOfMoving2ndLO(LOSpurFreqList, m_Move2ndLOWidth_InLOSpur);
                }
                else if (arg == Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse)
                {
                    list = FreqToFreqBandWidthOfMoving2ndLO(rFResidualResponseFreqList, m_Move2ndLOWidth_InRFBand1ResidualResp);
                }
                else if (arg == Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse)
                {
                    list = LOSpurFreqList;
                    list = FreqToFreqBandWidthOfMoving2ndLO(list, m_Move2ndLOWidth_InLOSpur);
                    list.AddRange(FreqToFreqBandWidthOfMoving2ndLO(rFResidualResponseFreqList, m_Move2ndLOWidth_InRFBand1ResidualResp));
                    list.Sort();
                }
            }
            else
            {
                if (arg == Moving2ndLOSelectEnum.OnlyRemoveLOSpur)
                {
                    list = FreqToFreqBandWidthOfMoving2ndLO(LOSpurFreqList, m_Move2ndLOWidth_InLOSpur);
                }
                if (arg == Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse)
                {
                    list = FreqToFreqBandWidthOfMoving2ndLO(rFResidualResponseFreqList, m_Move2ndLOWidth_InRFResidualResp);
                }
                else if (arg == Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse)
                {
                    list = FreqToFreqBandWidthOfMoving2ndLO(LOSpurFreqList, m_Move2ndLOWidth_InLOSpur);
                    list.AddRange(FreqToFreqBandWidthOfMoving2ndLO(rFResidualResponseFreqList, m_Move2ndLOWidth_InRFResidualResp));
                    list.Sort();
                }
            }

            // ToArray(typeof(double)) requires every element to be a boxed double.
            return (double[])list.ToArray(typeof(double));
        }

        protected override ArrayList GetLOSpurFreqList(int segIndex)
        {
            // Same structure as GetRFResidualResponseFreqList, but without a swept or FFT choice.
            // Segments below 13 come from the base class, and the returned list is a new
            // ArrayList.
            if (segIndex < 0 || segIndex > 21)
            {
                throw new Exception(string.Format("DoubleVCOSynthesizer::GetLOSpurFreqList(): Invalid segIndex = {0}", segIndex));
            }

            if (segIndex < 13)
            {
                return base.GetLOSpurFreqList(segIndex);
            }

            ArrayList list = new ArrayList();

            switch (segIndex)
            {
                case 13:
                    list.AddRange(DoubleVCOBaseSynthesizer.m_LOSpurFreqPointInBand13);
                    break;
                case 14:
                    list.AddRange(m_LOSpurFreqPointInBand14);
                    break;
                case 15:
                    list.AddRange(m_LOSpurFreqPointInBand15);
                    break;
                case 16:
                    list.AddRange(m_LOSpurFreqPointInBand16);
                    break;
                case 17:
                    list.AddRange(m_LOSpurFreqPointInBand17);
                    break;
                case 18:
                    list.AddRange(m_LOSpurFreqPointInBand18);
                    break;
                case 19:
                    list.AddRange(m_LOSpurFreqPointInBand19);
                    break;
                case 20:
                    list.AddRange(m_LOSpurFreqPointInBand20);
                    break;
                case 21:
                    list.AddRange(m_LOSpurFreqPointInBand21);
                    break;
            }

            return list;
        }

        protected override void InstantiateResidualsLists()
        {
            // The base lists are created first, then each missing list of this class. Existing
            // lists and their contents are kept, so repeated calls discard no data and tuples
            // built after a call hold the same objects.
            base.InstantiateResidualsLists();
            if (m_SweptRFResiRespFreqInBand14 == null)
            {
                m_SweptRFResiRespFreqInBand14 = new ArrayList();
            }
            if (m_SweptRFResiRespFreqInBand15 == null)
            {
                m_SweptRFResiRespFreqInBand15 = new ArrayList();
            }
            if (m_SweptRFResiRespFreqInBand16 == null)
            {
                m_SweptRFResiRespFreqInBand16 = new ArrayList();
            }
            if (m_SweptRFResiRespFreqInBand17 == null)
            {
                m_SweptRFResiRespFreqInBand17 = new ArrayList();
            }
            if (m_SweptRFResiRespFreqInBand18 == null)
            {
                m_SweptRFResiRespFreqInBand18 = new ArrayList();
            }
            if (m_SweptRFResiRespFreqInBand19 == null)
            {
                m_SweptRFResiRespFreqInBand19 = new ArrayList();
            }
            if (m_SweptRFResiRespFreqInBand20 == null)
            {
                m_SweptRFResiRespFreqInBand20 = new ArrayList();
            }
            if (m_SweptRFResiRespFreqInBand21 == null)
            {
                m_SweptRFResiRespFreqInBand21 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand14 == null)
            {
                m_FftRFResiRespFreqInBand14 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand15 == null)
            {
                m_FftRFResiRespFreqInBand15 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand16 == null)
            {
                m_FftRFResiRespFreqInBand16 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand17 == null)
            {
                m_FftRFResiRespFreqInBand17 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand18 == null)
            {
                m_FftRFResiRespFreqInBand18 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand19 == null)
            {
                m_FftRFResiRespFreqInBand19 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand20 == null)
            {
                m_FftRFResiRespFreqInBand20 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand21 == null)
            {
                m_FftRFResiRespFreqInBand21 = new ArrayList();
            }
        }

        protected override double GetCycleSlipFromLoMode(LOMode loMode)
        {
            double cycSlip;
            // The cycle slip is 100 µs for the two low phase-noise modes and 20 µs for Normal and
            // ExternalMixing; any other LO mode throws.
            if (loMode == LOMode.LowPhaseNoise_200MHz || loMode == LOMode.LowPhaseNoiseForFFT_50MHz)
            {
                cycSlip = 100e-6; // Seconds 
            }
            else if (loMode == LOMode.Normal_100MHz || loMode == LOMode.ExternalMixing_25MHz)
            {
                cycSlip = 20e-6; // Seconds
            }
            else
            {
                throw new System.Exception("Invalid LO Mode");
            }
            return cycSlip;
        }
    }
}
