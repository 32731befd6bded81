/*
 * Supplies the band-specific numbers and rules that a double-VCO swept synthesizer needs on top of
 * its base class. These are an initial table of fifteen band-break frequencies, a mapping from
 * band-break index to harmonic band, band-lock tweaks to priorities and segment edges, and
 * per-band lists of LO spur and residual response frequencies that the second LO is moved away
 * from. CalculateCapability must run before MapLOBandToHarmonicBand or
 * GetBandBreakByCenterFreqForInternalTG, because it fills the two band-break lists they search.
 * Calibration-file change handlers are kept in static fields and registered by one instance, the
 * one stored in sm_DataTableEventsConnecter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agilent.PhysicsServices.DSPServices;
using Agilent.PhysicsServices.SpecAnInstQuery.RuntimeCharacterizationEngine;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.Diagnostics;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.Interfaces;
using Agilent.SAPhysics.Mapack;
using Agilent.SAPhysics.PhysicsProtectedServices;

namespace HADS
{
    /// <summary>
    /// Overrides of DoubleVCOBaseSynthesizer that supply this variant's IF frequencies, band
    /// tables, band-lock rules and spur lists; behaviour not overridden here comes from the base
    /// class.
    /// </summary>
    public class DoubleVCOLiteSynthesizer : DoubleVCOBaseSynthesizer
    {
        #region consts
        #region SA Table's consts
        /// <summary>
        /// Highest band number reported by GetMaxBandBasedOnOptions when option 503 is found and
        /// option 507 is not.
        /// </summary>
        private const int DoubleVCOBandNumber_Option503 = 5;
        /// <summary>
        /// Band number returned when option 507 is present, and also when neither option is
        /// present.
        /// </summary>
        private const int DoubleVCOBandNumber_Option507 = 14;
        #endregion //table's consts

        /// <summary>
        /// Width passed to FreqToFreqBandWidthOfMoving2ndLO for residual responses in segments 0 to
        /// 3; segments above 3 use m_Move2ndLOWidth_InRFResidualResp instead.
        /// </summary>
        private const double m_Move2ndLOWidth_InRFBand0ResidualResp = 3.5e6;
        // In case RB Ban0 is involved, LO Spur frequency and RF Residual Response frequency may be close
        // In this case we differentiate both of them and move the 2ndLO further away from the LO Spur frequency

        private const double m_Move2ndLOWidth_InRBBand0LOSpur = 2.5e6;
        // In case RB Ban0 is involved, LO Spur frequency and RF Residual Response frequency may be close
        // In this case we differentiate both of them and move the 2ndLO further away from the LO Spur frequency

        private const double m_Move2ndLOWidth_In1651M = 3.5e6;
        // In case of signal is crossed 1651MHz, LO Spur frequency and RF Residual Response frequency may be close
        // In this case we differentiate both of them and move the 2ndLO further away from the LO Spur frequency

        // band 0-1 
        private const double m_Move2ndLOWidth_InRFResidualResp = 2.0e6;
        // In Default Wide band (Band 0 - 1), if the sweep segment contains LO Spur/RF Residual Response
        // We should move 2nd LO +- 2MHz away from the it

        private const double m_Move2ndLOWidth_InLOSpur = 2.0e6;
        // In Default Wide band (Band 0 - 1), if the sweep segment contains LO Spur/RF Residual Response
        // We should move 2nd LO +- 2MHz away from the it

        private const double DOUBLENARROWBANDIFFREQ = 322.5e6; // = 0.3225 Ghz
        /// <summary>
        /// Returned by WideBandIfFreq, while the narrow constant above is returned by
        /// NarrowBandIfFreq.
        /// </summary>
        private const double DOUBLEWIDEBANDIFFREQ = 250e6; // 0.25 Ghz

       
        #endregion

        #region static parameters

        #region SA Tables' event handlers
        /// <summary>
        /// Delegates are kept in static fields so that UnbindTables can detach the very delegate
        /// objects BindTables attached; null means the handler is not attached.
        /// </summary>
        private static BasicCalFile.ItemChangedEventHandler sm_NarrowIFBandBreaks;
        private static BasicCalFile.ItemChangedEventHandler sm_SynthBandBreaksLOFreq;
        /// <summary>
        /// Set by BindTables when the tracking generator attenuator break file can be loaded as a
        /// BasicCalFile.
        /// </summary>
        private static BasicCalFile.ItemChangedEventHandler sm_InternalTgAttenuatorBreaks;
        /// <summary>
        /// Typed for SynthCalFile because the internal factors file is loaded as that type rather
        /// than as a BasicCalFile.
        /// </summary>
        private static SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactors;
        #endregion

        #endregion

        #region constructor
        /// <summary>
        /// Creates the shared attenuator-break hashtable only if no earlier construction has done
        /// so, then takes the status reporter singleton.
        /// </summary>
        public DoubleVCOLiteSynthesizer()
        {
            if (sm_InternalTGAttenuatorBreaksHt == null)
            {
                sm_InternalTGAttenuatorBreaksHt = new Hashtable();
            }

            m_StatusReporter = StatusReporter.Instance;
        }
        #endregion

        #region properties
        /// <summary>
        /// Fixed default second LO frequency of 3.625 GHz for this variant.
        /// </summary>
        protected override double Default2ndLoFreq
        {
            get
            {
                return 3.625e9;
            }
        }
        /// <summary>
        /// Both IF properties return the class constants: 322.5 MHz for narrow and 250 MHz for
        /// wide.
        /// </summary>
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

        #endregion

        #region hardware manager
        /// <summary>
        /// Base binding always runs. Instances whose Name contains "PredictSettings" return before
        /// the signal route lookup, so m_AifSignalRoute stays as it was.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // don't bind when only PredictSettings
            if (Name.IndexOf("PredictSettings") >= 0) return;

            // The as-cast stores null when the registered hardware is not an SAAifSignalRouteLite.
            m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRouteLite;
        }
        /// <summary>
        /// Converts an index into m_BandBreakArrForLOSpurAndRFResidResp to a harmonic band from 0
        /// to 6, or to -1. The index is first passed, with its own and the next break frequency, to
        /// AdjustBandBreakIndex. The adjusted index (0 to 13) is then grouped: 0-4 gives band 0, 5
        /// gives band 1, 6-7 band 2, 8-9 band 3, 10 band 4, 11 band 5 and 12-13 band 6. For
        /// example, an adjusted index of 9 gives band 3. Under a band lock the locked band is
        /// returned instead.
        /// </summary>
        public override int MapLOBandToHarmonicBand(int bandBreakIndex)
        {
            int band;
            // Index of the upper neighbour. For the last entry it falls back to the entry itself,
            // so the frequency lookup stays in range.
            int compareIndex = bandBreakIndex + 1;

            // Rejects indices outside the list before any element is read; with an empty list
            // every index is rejected.
            if (bandBreakIndex < 0
                || bandBreakIndex >= m_BandBreakArrForLOSpurAndRFResidResp.Count)
            {
                throw new Exception(String.Format("DoubleVCOLiteSynthesizer::MapLOBandToHarmonicBand(): Invalid " +
                                                  "bandBreakIndex = {0}", bandBreakIndex));
            }
            if (compareIndex >= m_BandBreakArrForLOSpurAndRFResidResp.Count)
                compareIndex = bandBreakIndex;

            bandBreakIndex = AdjustBandBreakIndex(m_BandBreakArrForLOSpurAndRFResidResp[bandBreakIndex].
                                                      Frequency, m_BandBreakArrForLOSpurAndRFResidResp[compareIndex].
                                                                     Frequency, bandBreakIndex);
            // AdjustBandBreakIndex may move the index, so it is checked again against 0 to 13, the
            // span the grouping below covers.
            if (bandBreakIndex < 0 || bandBreakIndex > 13)
            {
                throw new Exception(String.Format("DoubleVCOLiteSynthesizer::MapLOBandToHarmonicBand(): Invalid " +
                                                  "bandBreakIndex = {0}", bandBreakIndex));
            }

            // -1 means no band lock, and the harmonic band is derived from the adjusted index.
            if (BandLock == -1)
            {
                if (bandBreakIndex <= 4)
                    band = 0;
                else if (bandBreakIndex <= 5)
                    band = 1;
                else if (bandBreakIndex <= 7)
                    band = 2;
                else if (bandBreakIndex <= 9)
                    band = 3;
                else if (bandBreakIndex <= 10)
                    band = 4;
                else if (bandBreakIndex <= 11)
                    band = 5;
                else if (bandBreakIndex <= 13)
                    band = 6;
                else
                    band = -1;
            }
            else
            {
                // A locked band outside 0 to 6 is reported as -1 rather than thrown, unlike a bad
                // index.
                if (BandLock < 0 || BandLock > 6)
                {
                    band = -1;
                }
                else
                {
                    band = BandLock;
                }
            }    

            return band;
        }

        #endregion

        #region Internal TG
        /// <summary>
        /// Finds i such that break i &lt;= centerFrequency &lt; break i + 1 by a linear search. It
        /// searches the extended list when the second LO is being moved and the plain list
        /// otherwise. It returns 0 when no interval matches: below the first break, at or above the
        /// last one, or with fewer than two breaks. Example: with breaks 850e6 and 1700e6 at
        /// indices 2 and 3, a centre of 900e6 gives 2.
        /// </summary>
        public override int GetBandBreakByCenterFreqForInternalTG(double centerFrequency)
        {
            // 0 is also the fallback result when nothing matches.
            int index = 0;

            // The two lists can differ in length, so the returned index only makes sense against
            // the list that was searched.
            if (m_moving2ndLOSelect != Moving2ndLOSelectEnum.NoMove)
            {
                // The loop stops at Count - 1 because each step reads entry i + 1.
                for (int i = 0; i < m_BandBreakArrForLOSpurAndRFResidResp.Count - 1; i++)
                {
                    double freqA = m_BandBreakArrForLOSpurAndRFResidResp[i].Frequency;
                    double freqB = m_BandBreakArrForLOSpurAndRFResidResp[i + 1].Frequency;
                    if (centerFrequency >= freqA && centerFrequency < freqB)
                    {
                        index = i;
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < m_BandBreakArr.Count - 1; i++)
                {
                    double freqA = m_BandBreakArr[i].Frequency;
                    double freqB = m_BandBreakArr[i + 1].Frequency;
                    if (centerFrequency >= freqA && centerFrequency < freqB)
                    {
                        index = i;
                        break;
                    }
                }
            }

            return index;
        }
        #endregion

        #region Init
        /// <summary>
        /// Builds the band-break lists in three steps. The base result is kept in m_BandBreakArr,
        /// CalculateAdditionalBreakForMoving2ndLO derives a list from it, and
        /// CalculateCapabilityForTG turns that list into m_BandBreakArrForLOSpurAndRFResidResp,
        /// which is also returned. Each step consumes the one before it, and
        /// MapLOBandToHarmonicBand and GetBandBreakByCenterFreqForInternalTG read both fields
        /// afterwards.
        /// </summary>
        public override IList<CapabilityItem> CalculateCapability(Agilent.Physics.LOMode mode, Agilent.Physics.PreAmpMode preamp)
        {
            m_BandBreakArr = base.CalculateCapability(mode, preamp);
            IList<CapabilityItem> bandBreakListForMoving2ndLO = CalculateAdditionalBreakForMoving2ndLO(m_BandBreakArr);
            m_BandBreakArrForLOSpurAndRFResidResp = CalculateCapabilityForTG(bandBreakListForMoving2ndLO);

            return m_BandBreakArrForLOSpurAndRFResidResp;
        }

        /// <summary>
        /// Restores saved settings from m_SynthesizerState and touches only the keys that are
        /// present; a null or empty dictionary changes nothing. Values are cast directly, so a
        /// stored value of the wrong type throws.
        /// </summary>
        public void RecallSynthesizerState()
        {
            if (m_SynthesizerState != null && m_SynthesizerState.Count != 0)
            {
                if (m_SynthesizerState.ContainsKey("LOBandLock"))
                {
                    LOBandLock = (int)m_SynthesizerState["LOBandLock"];
                }
                if (m_SynthesizerState.ContainsKey("BandLock"))
                {
                    BandLock = (int)m_SynthesizerState["BandLock"];
                }
                if (m_SynthesizerState.ContainsKey("Moving2ndLOSelect"))
                {
                    m_moving2ndLOSelect = (Moving2ndLOSelectEnum)m_SynthesizerState["Moving2ndLOSelect"];
                }
                // The sweep is rebuilt after the lock and second LO settings have been assigned:
                // InitializeFullSweep, then InitNewSweep on the first segment, then EnableSSM.
                // Indexing m_SegmentsInfo[0] needs at least one stored segment.
                if (m_SynthesizerState.ContainsKey("SegmentsInfo"))
                {
                    m_SegmentsInfo = m_SynthesizerState["SegmentsInfo"] 
                        as IList<SweepSegmentInfo>;
                    InitializeFullSweep(m_SegmentsInfo);

                    // To re-initialize the register list
                    InitNewSweep(m_SegmentsInfo[0]);
                    EnableSSM();
                }
            }
        }

        #region Calibration Table Bind/UnBind
        /// <summary>
        /// Only an instance that finds sm_DataTableEventsConnecter null registers handlers, and it
        /// then becomes the connecter. Later instances do nothing, so each calibration file gets a
        /// single subscription however many synthesizers exist, and the handlers run on that first
        /// instance.
        /// </summary>
        protected override void BindTables()
        {
            if (sm_DataTableEventsConnecter == null)
            {
                sm_DataTableEventsConnecter = this;
                BasicCalFile bf;

                // Narrow IF band break points
                bf = AlignDataFactory.Instance.GetCalFile("DoubleVCOLiteNarrowIFBandBreaks") as BasicCalFile;
                // A calibration file that is missing, or of another type, gives null from the
                // as-cast and is skipped, and its delegate field is not assigned.
                if (bf != null)
                {
                    // The assignment stores the delegate in the static field and subscribes that
                    // same object, so UnbindTables can later remove it.
                    bf.ItemChanged += sm_NarrowIFBandBreaks = NarrowBandBreaksRowChanged;
                }

                // LO breaks data vs freq
                bf = AlignDataFactory.Instance.GetCalFile("DoubleVCOLiteSynthBandBreaksLOFreq") as BasicCalFile;
                if (bf != null)
                {
                    bf.ItemChanged += sm_SynthBandBreaksLOFreq = LOBandBreaksRowChanged;
                }


                // Synthesizer internal factors
                SynthCalFile sf = AlignDataFactory.Instance.GetCalFile("DoubleVCOLiteSynthInternalFactors") as SynthCalFile;
                if (sf != null)
                {
                    sf.ItemChanged += sm_SynthInternalFactors = SynthInternalFactorsRowChanged;
                }

                bf = AlignDataFactory.Instance.GetCalFile("SweptResidualsFreq") as BasicCalFile;
                if (bf != null)
                {
                    bf.ItemChanged += sm_EconUWSweptResidualsFreq
                        = EconUWSweptResidualsFreqRowChanged;
                }

                bf = AlignDataFactory.Instance.GetCalFile("FftResidualsFreq") as BasicCalFile;
                if (bf != null)
                {
                    bf.ItemChanged += sm_EconUWFftResidualsFreq
                        = EconUWFftResidualsFreqRowChanged;
                }

                bf = AlignDataFactory.Instance.GetCalFile("TrackingGeneratorAttenuatorBreaks") as BasicCalFile;
                if (bf != null)
                {
                    bf.ItemChanged += sm_InternalTgAttenuatorBreaks
                        = TGAttenuatorBreaksRowChanged;
                }
               
            }
        }

        /// <summary>
        /// Only the instance that bound the tables detaches anything. It removes each of the three
        /// delegates whose field is set and nulls that field. It then clears
        /// sm_DataTableEventsConnecter so that another instance can bind again.
        /// </summary>
        protected override void UnbindTables()
        {
            if (this == sm_DataTableEventsConnecter)
            {
                if (sm_NarrowIFBandBreaks != null)
                {
                    ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("DoubleVCOLiteNarrowIFBandBreaks")).ItemChanged -= sm_NarrowIFBandBreaks;
                    sm_NarrowIFBandBreaks = null;
                }
                if (sm_SynthBandBreaksLOFreq != null)
                {
                    ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("DoubleVCOLiteSynthBandBreaksLOFreq")).ItemChanged -= sm_SynthBandBreaksLOFreq;
                    sm_SynthBandBreaksLOFreq = null;
                }
                if (sm_SynthInternalFactors != null)
                {
                    ((SynthCalFile)AlignDataFactory.Instance.GetCalFile("DoubleVCOLiteSynthInternalFactors")).ItemChanged -= sm_SynthInternalFactors;
                    sm_SynthInternalFactors = null;
                }

                sm_DataTableEventsConnecter = null;
            }
        }
        #endregion
        
        /// <summary>
        /// Fifteen breaks at indices 0 to 14, running from -80 MHz to 7.58 GHz. Index 1 and index 6
        /// take their frequencies from WideBandIFreq and HighEndVCOBreakF. Several upper values
        /// (850e6, 1.7e9, 2.15e9, 3.08e9) are the same limits used for the residual ranges in
        /// InitializeFreqInLOSpurAndRFResidualResponse.
        /// </summary>
        protected override IList<CapabilityItem> GetInitialBandBreakArrays()
        {
            return new List<CapabilityItem>
                       {
                           new CapabilityItem(-80E6, 0), new CapabilityItem(WideBandIFreq, 1),
                           new CapabilityItem(850E6, 2), new CapabilityItem(1700E6, 3), new CapabilityItem(2150E6, 4), 
                           new CapabilityItem(3080E6, 5), new CapabilityItem(HighEndVCOBreakF, 6),
                           new CapabilityItem(4350E6, 7), new CapabilityItem(4550E6, 8), new CapabilityItem(4850E6, 9), 
                           new CapabilityItem(5300E6, 10),  
                           new CapabilityItem(6050E6, 11), new CapabilityItem(6800E6, 12), new CapabilityItem(7250E6, 13),
                           new CapabilityItem(7580E6, 14)
                       };
        }

        /// <summary>
        /// Adjusts a break point's driver priority only under a band lock; with BandLock -1 the
        /// priority comes back unchanged. The indices tested follow the grouping in
        /// MapLOBandToHarmonicBand, where 4, 5, 7, 9, 10 and 11 are the last indices of bands 0 to
        /// 5.
        /// </summary>
        protected override int SetPriority(int index, int priority)
        {
            int setPriority = priority;

            //As in RB1 there is only one 2nd oscilator driver we use priority to select it.
            // if band lock == -1, the case is:
            //   max harmonic band number: 0, 1, 2, 3, 4, 5, 6, select front oscillator in order to trigger less drivers.
            // if band lock >= 1, the case is:
            //   when in band lock: 2,3,4,5,6, ignore posible spurs inside the rear driver because
            //   if 4,5,6 i choose rear, note this point has been initialized twice and I'll choose the rear driver.
            //   if 2,3 i choose front becasuse band break point has been initialized once.

            if (BandLock != -1)
            {
                // First case: the index is the last one of the band just below the locked band,
                // for example BandLock 3 with index 7, the end of band 2. Here a priority equal to
                // the index is raised by one. Because && binds tighter than ||, each
                // BandLock/index pair is tested as a unit.
                if (BandLock == 1
                    && (index == 4)
                    || BandLock == 2
                    && (index == 5)
                    || BandLock == 3
                    && (index == 7)
                    || BandLock == 4
                    && (index == 9)
                    || BandLock == 5
                    && (index == 10)
                    || BandLock == 6
                    && (index == 11))
                {
                    if (index == priority)
                    {
                        setPriority = priority + 1;
                    }
                }
                else if (BandLock == 0
                    && (index == 4)
                    || BandLock == 1
                    && (index == 5)
                    || BandLock == 2
                    && (index == 7)
                    || BandLock == 3
                    && (index == 9)
                    || BandLock == 4
                    && (index == 10)
                    || BandLock == 5
                    && (index == 11))
                {
                    // Second case, reached only when the first does not match: the index is the
                    // last one of the locked band itself, for example BandLock 3 with index 9.
                    // Here a priority of index + 1 is lowered back to the index. BandLock 0
                    // appears only here and BandLock 6 only in the first case.
                    if (priority == index + 1)
                    {
                        setPriority = priority - 1;
                    }
                }
            }

            return setPriority;
        }

        /// <summary>
        /// Returns LoadTimerClockRate for the last index of the locked band (4, 5, 7, 9, 10, 11 and
        /// 13 for bands 0 to 6) and 0 otherwise, including when no band is locked. Example:
        /// BandLock 2 with index 7 returns LoadTimerClockRate, while index 6 returns 0.
        /// </summary>
        protected override double BandLockAdjustStopHz(int index)
        {
            double freqDelta = 0;
            
            if (BandLock != -1)
            {
                if (BandLock == 0
                    && (index == 4)
                    || (BandLock == 1
                    && (index == 5)
                    || BandLock == 2
                    && (index == 7)
                    || BandLock == 3
                    && (index == 9)
                    || BandLock == 4
                    && (index == 10)
                    || BandLock == 5
                    && (index == 11)
                    || BandLock == 6
                    && (index == 13)))
                {
                    freqDelta = LoadTimerClockRate;
                }
            }

            return freqDelta;
        }

        /// <summary>
        /// Counterpart of BandLockAdjustStopHz for the first index of the locked band (5, 6, 8, 10,
        /// 11 and 12 for bands 1 to 6). Band 0 starts at index 0 and has no entry, so BandLock 0
        /// yields 0.
        /// </summary>
        protected override double BandLockAdjustStartHz(int index)
        {
            double freqDelta = 0;
            
            if (BandLock != -1)
            {
                if (BandLock == 1
                    && (index == 5)
                    || (BandLock == 2
                    && (index == 6)
                    || BandLock == 3
                    && (index == 8)
                    || BandLock == 4
                    && (index == 10)
                    || BandLock == 5
                    && (index == 11)
                    || BandLock == 6
                    && (index == 12)))
                {
                    freqDelta = LoadTimerClockRate;
                }
            }

            return freqDelta;
        }

        /// <summary>
        /// Option 507 is checked first, so with both options installed the result is 14. Only 503
        /// gives 5, and neither option also gives 14.
        /// </summary>
        protected override int GetMaxBandBasedOnOptions()
        {
            int maxBand;
            PathModelOptions options = PathModelOptions.Instance;
            // Check to see if option 507 or 503 is installed
            if (options.IsOption("507"))
            {
                maxBand = DoubleVCOBandNumber_Option507;
            }
            else if (options.IsOption("503"))
            {
                maxBand = DoubleVCOBandNumber_Option503;
            }
            else
            {
                maxBand = DoubleVCOBandNumber_Option507;
            }

            return maxBand;
        }

        /// <summary>
        /// spurList is the same ArrayList as LOSpurFreqList, so the removal and the appended
        /// residual frequencies change the caller's list, which is also the list returned. In
        /// segment 2, ArrayList.Remove drops the 1652.5e6 entry, the first LO spur point set up for
        /// band 3, only on an exact boxed double match; a missing value is ignored. Sort needs
        /// every element to be comparable with the others.
        /// </summary>
        protected override ArrayList GetLOAndRFResidualSpurList(ArrayList LOSpurFreqList, ArrayList RFResidualResponseFreqList, int segmentIndex)
        {
            ArrayList spurList = LOSpurFreqList;
            if (segmentIndex == 2)
            {
                spurList.Remove(1652.5e6);
            }

            spurList.AddRange(RFResidualResponseFreqList);
            spurList.Sort();
            return spurList;
        }

        /// <summary>
        /// The segment is built from the bucket count, the IF frequency, the band's LO and VCO
        /// harmonics and the LO mode.
        /// </summary>
        protected override LODataAcqSegment CreateLOSegment(SweepSegmentInfo segment,
            InternalTable currentBand, double ifFreq, bool loFreqOffset)
        {
            return new DoubleVCOLiteSynthLODataAcqSegment(segment.NBuckets, ifFreq, currentBand.LOHarmonic,
                currentBand.VCOHarmonic, segment.LOMode);
        }

        /// <summary>
        /// A tracking generator whose start equals its stop goes through the base transition
        /// calculation, while a sweeping one gets retrace segments instead.
        /// </summary>
        protected override LODataAcqSegment[] CalcTransitionSegments(LODataAcqSegment loSegment,
            LODataAcqSegment nextLoSegment)
        {
            if (loSegment.TGStart == loSegment.TGStop)
            {
                return base.CalcTransitionSegments(loSegment, nextLoSegment);
            }
            else
            {
                return base.CalcRetraceSegments(loSegment, nextLoSegment);
            }
        }
        #endregion      

        #region Define LOSpur and Residual Response Freq Lists in each band
        /// <summary>
        /// Fills the per-band lists for bands 0 to 13. LO spur points come from SetupLoSpurPoints
        /// with a start value, an upper value and a third argument of 200e6. The swept and FFT
        /// residual response lists are then filled through AddFrequenciesAndSort, with each list
        /// paired to a frequency range.
        /// </summary>
        protected override void InitializeFreqInLOSpurAndRFResidualResponse()
        {
            SetupLoSpurPoints(52.5e6, WideBandIFreq, 200e6, ref m_LOSpurFreqPointInBand0);
            SetupLoSpurPoints(352.5e6, 800e6, 200e6,
                              ref m_LOSpurFreqPointInBand1);
            SetupLoSpurPoints(852.5e6, 1700e6, 200e6,
                              ref m_LOSpurFreqPointInBand2);
            SetupLoSpurPoints(1652.5e6, 2150e6, 200e6,
                              ref m_LOSpurFreqPointInBand3);
            SetupLoSpurPoints(2052.5e6, 3080e6, 200e6,
                              ref m_LOSpurFreqPointInBand4);
            // Band 5's upper value is HighEndVCOBreakF, the same value used for break index 6.
            SetupLoSpurPoints(2971.25e6, HighEndVCOBreakF, 200e6, ref m_LOSpurFreqPointInBand5);
            SetupLoSpurPoints(3771.25e6, 4350e6, 200e6,
                              ref m_LOSpurFreqPointInBand6);
            SetupLoSpurPoints(4371.25e6, 4550e6, 200e6,
                              ref m_LOSpurFreqPointInBand7);
            SetupLoSpurPoints(4571.25e6, 4850e6, 200e6,
                              ref m_LOSpurFreqPointInBand8);
            SetupLoSpurPoints(4771.25e6, 5300e6, 200e6,
                              ref m_LOSpurFreqPointInBand9);
            SetupLoSpurPoints(5228.75e6, 6050e6, 200e6,
                              ref m_LOSpurFreqPointInBand10);
            SetupLoSpurPoints(6028.75e6, 6800e6, 200e6,
                              ref m_LOSpurFreqPointInBand11);
            SetupLoSpurPoints(6828.75e6, 7250e6, 200e6,
                              ref m_LOSpurFreqPointInBand12);
            SetupLoSpurPoints(7228.75e6, 7580e6, 200e6,
                              ref m_LOSpurFreqPointInBand13);

            // The lists must be instantiated before the pairs below are built, because each pair
            // captures the list object the field holds at that moment.
            InstantiateResidualsLists();

            // Each entry pairs a band's list with a (low, high) range. Neighbouring ranges
            // overlap; for example, band 3 covers 1.6e9 to 2.15e9 and band 4 starts at 2.05e9.
            List<Tuple<ArrayList, Tuple<double, double>>> data = new List<Tuple<ArrayList, Tuple<double, double>>>();
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand0,
                                                                 new Tuple<double, double>(-80e6,
                                                                                           WideBandIFreq)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand1,
                                                                 new Tuple<double, double>(200e6,
                                                                                           850e6)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand2,
                                                                 new Tuple<double, double>(UltraWideBandIFreq, 1.7e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand3,
                                                                 new Tuple<double, double>(1.6e9, 2.15e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand4,
                                                                 new Tuple<double, double>(2.05e9, 3.08e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand5,
                                                                 new Tuple<double, double>(HighEndVCOFreqL, HighEndVCOBreakF)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand6,
                                                                 new Tuple<double, double>(3.7e9,
                                                                                           4.35e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand7,
                                                                 new Tuple<double, double>(4.25e9, 4.55e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand8,
                                                                 new Tuple<double, double>(4.45e9, 4.85e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand9,
                                                                 new Tuple<double, double>(4.75e9, 5.3e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand10,
                                                                 new Tuple<double, double>(5.2e9, 6.05e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand11,
                                                                 new Tuple<double, double>(5.95e9, 6.8e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand12,
                                                                 new Tuple<double, double>(6.7e9, 7.25e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand13,
                                                                 new Tuple<double, double>(7.15e9, 7.58e9)));

            // The swept lists are filled from sm_EconUWSweptResidualsFreqHt; the same ranges are
            // then repeated for the FFT lists with sm_EconUWFftResidualsFreqHt.
            AddFrequenciesAndSort(data, sm_EconUWSweptResidualsFreqHt);

            // A new list is created so that the FFT call does not also receive the swept entries.
            data = new List<Tuple<ArrayList, Tuple<double, double>>>();
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand0,
                                                                 new Tuple<double, double>(-80e6,
                                                                                           WideBandIFreq)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand1,
                                                                 new Tuple<double, double>(200e6,
                                                                                           850e6)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand2,
                                                                 new Tuple<double, double>(UltraWideBandIFreq, 1.7e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand3,
                                                                 new Tuple<double, double>(1.6e9, 2.15e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand4,
                                                                 new Tuple<double, double>(2.05e9, 3.08e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand5,
                                                                 new Tuple<double, double>(HighEndVCOFreqL, HighEndVCOBreakF)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand6,
                                                                 new Tuple<double, double>(3.7e9,
                                                                                           4.35e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand7,
                                                                 new Tuple<double, double>(4.25e9, 4.55e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand8,
                                                                 new Tuple<double, double>(4.45e9, 4.85e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand9,
                                                                 new Tuple<double, double>(4.75e9, 5.3e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand10,
                                                                 new Tuple<double, double>(5.2e9, 6.05e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand11,
                                                                 new Tuple<double, double>(5.95e9, 6.8e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand12,
                                                                 new Tuple<double, double>(6.7e9, 7.25e9)));
            data.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand13,
                                                                 new Tuple<double, double>(7.15e9, 7.58e9)));

            AddFrequenciesAndSort(data, sm_EconUWFftResidualsFreqHt);
        }
        #endregion

        /// <summary>
        /// Turns the segment's LO spur and residual response frequencies into the frequency array
        /// used to move the second LO. Depending on arg it covers spurs only, residuals only, or
        /// both merged and sorted. Segments 0 to 3 use 2.5 MHz for spurs and 3.5 MHz for residuals,
        /// while higher segments use 2 MHz for both. NoMove or any other value returns an empty
        /// array.
        /// </summary>
        protected override double[] GetCurrentSegmentFreqArrOfMoving2ndLO(int segIndex, Moving2ndLOSelectEnum arg)
        {
            ArrayList freqArray = new ArrayList();
            ArrayList LOSpurFreqList = GetLOSpurFreqList(segIndex);
            ArrayList RFResidualResponseFreqList = GetRFResidualResponseFreqList(segIndex);

            // Band0 to Band3 situation
            if (segIndex == 0 || segIndex == 1 || segIndex == 2 || segIndex == 3)
            {
                if (arg == Moving2ndLOSelectEnum.OnlyRemoveLOSpur)
                {
                    freqArray = FreqToFreqBandWidthOfMoving2ndLO(LOSpurFreqList, m_Move2ndLOWidth_InRBBand0LOSpur);
                }
                else if (arg == Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse)
                {
                    freqArray = FreqToFreqBandWidthOfMoving2ndLO(RFResidualResponseFreqList,
                                                                 m_Move2ndLOWidth_InRFBand0ResidualResp);
                }
                else if (arg == Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse)
                {
                    // freqArray is the list object GetLOSpurFreqList returned, so removing
                    // 1652.5e6 changes that object. Only the combined case in segments 0 to 3
                    // drops this point.
                    freqArray = LOSpurFreqList;
                    freqArray.Remove(1652.5e6);
                    freqArray = FreqToFreqBandWidthOfMoving2ndLO(freqArray, m_Move2ndLOWidth_InRBBand0LOSpur);
                    freqArray.AddRange(FreqToFreqBandWidthOfMoving2ndLO(RFResidualResponseFreqList,
                                                                        m_Move2ndLOWidth_InRFBand0ResidualResp));
                    freqArray.Sort();
                }
            }
            else // segIndex > 3
            {
                if (arg == Moving2ndLOSelectEnum.OnlyRemoveLOSpur)
                {
                    freqArray = FreqToFreqBandWidthOfMoving2ndLO(LOSpurFreqList, m_Move2ndLOWidth_InLOSpur);
                }

                // This is a separate if, but OnlyRemoveLOSpur matches neither of its branches, so
                // the spur result from above is kept.
                if (arg == Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse)
                {
                    freqArray = FreqToFreqBandWidthOfMoving2ndLO(RFResidualResponseFreqList,
                                                                 m_Move2ndLOWidth_InRFResidualResp);
                }
                else if (arg == Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse)
                {
                    freqArray = FreqToFreqBandWidthOfMoving2ndLO(LOSpurFreqList, m_Move2ndLOWidth_InLOSpur);
                    freqArray.AddRange(FreqToFreqBandWidthOfMoving2ndLO(RFResidualResponseFreqList,
                                                                        m_Move2ndLOWidth_InRFResidualResp));
                    freqArray.Sort();
                }
            }

            // ToArray(typeof(double)) requires every element to be a boxed double; any other type
            // throws InvalidCastException.
            return (double[])freqArray.ToArray(typeof(double));
        }

        /// <summary>
        /// Free and Phase modes give 1.0e-3, and Averaging and Ultra give 1/30000, about 3.33e-5.
        /// Any other LO mode throws.
        /// </summary>
        protected override double GetCycleSlipFromLoMode(Agilent.Physics.LOMode loMode)
        {
            double rate;

            if (loMode == Agilent.Physics.LOMode.Free
                || Agilent.Physics.LOMode.Phase == loMode)
            {
                rate = 1.0e-3;
            }
            else if (Agilent.Physics.LOMode.Averaging == loMode
                     || Agilent.Physics.LOMode.Ultra == loMode)
            {
                rate = 1.0 / (3 * 10000);  // 33 us cycle slip rate 
            }
            else
            {
                throw new Exception("Invalid LO Mode");
            }

            return rate;

        }

        #region Band break point tables

        /// <summary>
        /// Each handler forwards to BandBreaksRowChanged with its own dictionary and calibration
        /// file name. Only the LO handler passes true as the fourth argument, and all of them pass
        /// -1.
        /// </summary>
        private void NarrowBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_NarrowBandBreaksDict, e, "DoubleVCOLiteNarrowIFBandBreaks", false, -1);
        }

        private void WideBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_WideBandBreaksDict, e, "DoubleVCOLiteWideIFBandBreaks", false, -1);
        }

        private void LOBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_LOBandBreaksDict, e, "DoubleVCOLiteSynthBandBreaksLOFreq", true, -1);
        }
        
        #endregion
    }
}
