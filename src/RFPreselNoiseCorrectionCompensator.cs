/*
 * Computes per-bucket noise-floor corrections for the RF preselector path on either the first or
 * the second RF input. Bind subscribes handlers to cal-file change events, and those handlers fill
 * hashtables keyed by band path with noise-model coefficients, temperature slopes and a few scalar
 * densities. Init subscribes the detector-offset cal files and loads their rows into four arrays
 * indexed by band. CalculateDANL chooses the RF1 or RF2 tables, copies temperature slopes into the
 * noise-model entries, then walks buckets from startIdx while MixFreqBand is zero, turning a sum
 * of linear noise terms into a dB value per detector. The first bucket outside that run is handed
 * to the base class, so Bind and Init, and the cal rows they listen for, must come before
 * CalculateDANL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// RF Presel noise model
    /// </summary>
    public class RFPreselNoiseCorrectionCompensator : NoiseCorrectionCompensator
    {
        /// <summary>
        /// Sentinel compared against incoming cal values; handlers that test for it return without
        /// storing, so the previously held value stays in place.
        /// </summary>
        private const double CalFileNaN = -99999d;

        /// <summary>
        /// Noise-model coefficients for the first input, keyed by the string from BandPathHashKey;
        /// each value is a RfPreselNoiseModelParameters created on demand by the row handlers and
        /// read per band in CalculateDANL.
        /// </summary>
        private Hashtable m_RFPreselRf1NoiseModelParameters;
        /// <summary>
        /// Same layout as the RF1 table, filled by the RF2 handlers and used when
        /// RfPreselSecondInputSelected is set.
        /// </summary>
        private Hashtable m_RFPreselRf2NoiseModelParameters;
        /// <summary>
        /// Temperature slopes kept apart from the noise model; CalculateDANL copies each entry's
        /// NoiseCorrectionTempSlope into the noise-model entry with the same key when no crusher LO
        /// is present.
        /// </summary>
        private Hashtable m_RFPreselRf1TempCoefficientParameters;
        private Hashtable m_RFPreselRf2TempCoefficientParameters;
        /// <summary>
        /// Crusher variants of the slope tables, chosen over the plain ones when HasCrusherLO is
        /// true.
        /// </summary>
        private Hashtable m_RFPreselRf1TempCoefficientCrusherParameters;
        private Hashtable m_RFPreselRf2TempCoefficientCrusherParameters;
        /// <summary>
        /// One scalar per input rather than a per-band table: whichever row with a positive index
        /// arrived last is kept, and CalculateDANL uses it only while IF step gain is off.
        /// </summary>
        private double m_RFPreselRf1ExcessADCNoiseDensityNPRU;
        private double m_RFPreselRf2ExcessADCNoiseDensityNPRU;

        /// <summary>
        /// Offset arrays indexed by preselector band minus one; Init fills them, the NFE offset
        /// handlers overwrite single slots, and CalculateMarkerNoiseCorrectionFromCalFle reads
        /// them.
        /// </summary>
        private double[] m_RFPreselQPDOffsetValuesRF1;
        private double[] m_RFPreselQPDOffsetValuesRF2;
        private double[] m_RFPreselRMSOffsetValuesRF1;
        private double[] m_RFPreselRMSOffsetValuesRF2;
        /// <summary>
        /// Set from the RFPreselSecondRfGainOffset cal file and copied into
        /// RfPreselSecondInputOffset when the second input is selected.
        /// </summary>
        private double m_rfpRf2GainOffset;

        /// <summary>
        /// Backing fields for the LONoiseDensity1 and LONoiseDensity2 properties; they start at
        /// zero.
        /// </summary>
        private double m_eLONoiseDensity1NPRU;
        private double m_eLONoiseDensity2NPRU;
        /// <summary>
        /// Resolved in Bind; HasCrusherLO and the per-bucket LO terms query its Requires
        /// collection, so it must be set before either runs.
        /// </summary>
        private Synthesizer m_Synthesizer;
        /// <summary>
        /// Its FlatnessCorrections and TemperatureCorrections flags decide whether each bucket's
        /// own corrections enter the total.
        /// </summary>
        private RFPreselFreqRespCompensator m_RFPreselFreqRespComp;


        /// <summary>
        /// Creates every table empty so handlers can add entries and CalculateDANL can enumerate
        /// them before any cal row has arrived; the offset arrays stay null until Init or
        /// LoadOffsetValuesforNegativePolarity builds them.
        /// </summary>
        public RFPreselNoiseCorrectionCompensator()
        {
            m_RFPreselRf1NoiseModelParameters = new Hashtable();
            m_RFPreselRf2NoiseModelParameters = new Hashtable();
            m_RFPreselRf1TempCoefficientParameters = new Hashtable();
            m_RFPreselRf2TempCoefficientParameters = new Hashtable();
            m_RFPreselRf1TempCoefficientCrusherParameters = new Hashtable();
            m_RFPreselRf2TempCoefficientCrusherParameters = new Hashtable();
            m_RFPreselRf1ExcessADCNoiseDensityNPRU = 0.0;
            m_RFPreselRf2ExcessADCNoiseDensityNPRU = 0.0;
            m_eLONoiseDensity1NPRU = 0.0;
            m_eLONoiseDensity2NPRU = 0.0;
        }

        public double LONoiseDensity1
        {
            get { return m_eLONoiseDensity1NPRU; }
            set { m_eLONoiseDensity1NPRU = value; }
        }

        public double LONoiseDensity2
        {
            get { return m_eLONoiseDensity2NPRU; }
            set { m_eLONoiseDensity2NPRU = value; }
        }


        /// <summary>
        /// True when the synthesizer's Requires contains "Crusher"; it switches CalculateDANL to
        /// the crusher slope tables and, through the same test, enables two extra LO terms. It
        /// reads m_Synthesizer, so Bind must run first.
        /// </summary>
        public bool HasCrusherLO
        {
            get { return m_Synthesizer.Requires.Contains("Crusher"); }
        }



        /// <summary>
        /// Loads the four offset arrays from a second set of cal file names, but only while the RF1
        /// QPD array is still null; once Init has loaded the arrays, a call changes nothing.
        /// </summary>
        public void LoadOffsetValuesforNegativePolarity()
        {
            if (m_RFPreselQPDOffsetValuesRF1 == null)
            {
                BasicCalFile rf1QPDCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselNFEOffsetQPDDetector1stRFInput") as BasicCalFile;
                BasicCalFile rf2QPDCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselNFEOffsetQPDDetector2ndRFInput") as BasicCalFile;
                BasicCalFile rf1RMSCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselNFEOffsetRMSDetector1stRFInput") as BasicCalFile;
                BasicCalFile rf2RMSCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselNFEOffsetRMSDetector2ndRFInput") as BasicCalFile;
                
                // The RF1 QPD file's row count sizes all four arrays, and rows are read one-based:
                // with 4 rows, GetValue(1) to GetValue(4) land in slots 0 to 3 of each array.
                int numEntries = rf1QPDCalFile.Indices.Count;
                m_RFPreselQPDOffsetValuesRF1 = new double[numEntries];
                m_RFPreselQPDOffsetValuesRF2 = new double[numEntries];
                m_RFPreselRMSOffsetValuesRF1 = new double[numEntries];
                m_RFPreselRMSOffsetValuesRF2 = new double[numEntries];
  
                for (int i = 0; i < numEntries; ++i)
                {
                    m_RFPreselQPDOffsetValuesRF1[i] = rf1QPDCalFile.GetValue(i + 1);
                    m_RFPreselQPDOffsetValuesRF2[i] = rf2QPDCalFile.GetValue(i + 1);
                    m_RFPreselRMSOffsetValuesRF1[i] = rf1RMSCalFile.GetValue(i + 1);
                    m_RFPreselRMSOffsetValuesRF2[i] = rf2RMSCalFile.GetValue(i + 1);
                }
            }

        }

        /// <summary>
        /// Adds this band's QPD or RMS offset, in place, to each marker entry whose detector uses
        /// that mode; RF1 chooses between the two array pairs. Detectors 2 and 3 count only when
        /// NumDetectors reaches 2 or 3, so the array needs at least that many entries. Example:
        /// band 3, RF1, detector 1 QPD, detector 2 RMS, QPD offset 1.2 and RMS offset 0.4 give [0]
        /// += 1.2 and [1] += 0.4.
        /// </summary>
        public void CalculateMarkerNoiseCorrectionFromCalFle(NoiseCorrectionCompensatorParams parms, int index, double[] MarkerNoiseCorrection, bool RF1)
        {

            double QPDOffset;
            double RMSOffset;
            if (RF1)
            {
                // index is the preselector band value, which is the one-based cal row. Arrays
                // are zero-based, so that row's offset is held in slot index - 1.
                QPDOffset = m_RFPreselQPDOffsetValuesRF1[index - 1];
                RMSOffset = m_RFPreselRMSOffsetValuesRF1[index - 1];
            }
            else
            {
                QPDOffset = m_RFPreselQPDOffsetValuesRF2[index - 1];
                RMSOffset = m_RFPreselRMSOffsetValuesRF2[index - 1];
            }

            /*with the assumption if 3 are detectors on, then they are least one marker*/
            //Det1
            if (parms.Detector1 == DetectorMode.QuasiPeak)
            {
                // A detector holds a single mode, so the QPD pass here and the RMS pass below each
                // touch an entry at most once between them.
                MarkerNoiseCorrection[0] = MarkerNoiseCorrection[0] + QPDOffset;
            }

            if (parms.NumDetectors >= 2 && parms.Detector2 == DetectorMode.QuasiPeak)
            {
                MarkerNoiseCorrection[1] = MarkerNoiseCorrection[1] + QPDOffset;
            }
            if (parms.NumDetectors >= 3 && parms.Detector3 == DetectorMode.QuasiPeak)
            {
                MarkerNoiseCorrection[2] = MarkerNoiseCorrection[2] + QPDOffset;
            }



            // RMS pass, with the same detector-count guards as the QPD pass.
            if (parms.Detector1 == DetectorMode.RMSAvg)
            {
                MarkerNoiseCorrection[0] = MarkerNoiseCorrection[0] + RMSOffset;
            }

            if (parms.NumDetectors >= 2 && parms.Detector2 == DetectorMode.RMSAvg)
            {
                MarkerNoiseCorrection[1] = MarkerNoiseCorrection[1] + RMSOffset;
            }
            if (parms.NumDetectors >= 3 && parms.Detector3 == DetectorMode.RMSAvg)
            {
                MarkerNoiseCorrection[2] = MarkerNoiseCorrection[2] + RMSOffset;
            }

        }

        /// <summary>
        /// Resolves the two hardware objects and hooks a handler to every noise cal file that
        /// exists, RF2 first and then RF1; files not found are skipped without error. Values reach
        /// the tables only when ItemChanged fires, so this call alone leaves them as they were.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // Store reference to the frequency response object
            m_RFPreselFreqRespComp = hwMgr.GetHardware("RFPreselFreqRespCompensator") as RFPreselFreqRespCompensator;
            // The as-casts give null when the hardware is missing or has another type;
            // CalculateDANL and HasCrusherLO dereference both fields, so both must resolve.
            m_Synthesizer = hwMgr.GetHardware("Synthesizer") as Synthesizer;

            //RF2 Load new row into cache when something changes
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2InputNoiseDensity") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf2InputNoiseDensityRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2BackEndNoiseDensity") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf2BackEndNoiseDensityRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2FlatInputNoise") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf2FlatInputNoiseRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2InputNoiseSlope") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf2InputNoiseSlopeRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2ExcessADCNoiseDensity") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf2ExcessADCNoiseDensityRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2TempAtTimeOfDANL") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf2TempAtTimeOfDANLRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2TempCoefficient") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf2TempCoefficientRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2TempCoefficientCrusher") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf2TempCoefficientCrusherRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2LONoiseDensity") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf2LONoiseDensityRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2LONoiseDensity1") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf2LONoiseDensity1RowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2LONoiseDensity2") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf2LONoiseDensity2RowChanged);
            }

            //RF1 Load new row into cache when something changes 
                calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1InputNoiseDensity") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf1InputNoiseDensityRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1BackEndNoiseDensity") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf1BackEndNoiseDensityRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1FlatInputNoise") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf1FlatInputNoiseRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1InputNoiseSlope") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf1InputNoiseSlopeRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1ExcessADCNoiseDensity") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf1ExcessADCNoiseDensityRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1TempAtTimeOfDANL") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf1TempAtTimeOfDANLRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1TempCoefficient") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf1TempCoefficientRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1TempCoefficientCrusher") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf1TempCoefficientCrusherRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1LONoiseDensity") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf1LONoiseDensityRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1LONoiseDensity1") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf1LONoiseDensity1RowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1LONoiseDensity2") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf1LONoiseDensity2RowChanged);
            }
            // This RF2 gain offset feeds m_rfpRf2GainOffset, which CalculateDANL uses only when
            // the second input is selected.
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselSecondRfGainOffset") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselSecondRfGainOffsetRowChanged);
            }
        }

        /// <summary>
        /// Subscribes the per-input NFE offset files so later row edits update single array slots,
        /// then loads every row into the four arrays.
        /// </summary>
        public override void Init()
        {
            BasicCalFile rf1QPDCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselRF1NFEOffsetQPDDetector") as BasicCalFile;
            if (rf1QPDCalFile != null)
            {
                rf1QPDCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRF1NFEOffsetQPDDetectorRowChanged);
            }

            BasicCalFile rf2QPDCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselRF2NFEOffsetQPDDetector") as BasicCalFile;
            if (rf2QPDCalFile != null)
            {
                rf2QPDCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRF2NFEOffsetQPDDetectorRowChanged);
            }

            BasicCalFile rf1RMSCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselRF1NFEOffsetRMSDetector") as BasicCalFile;
            if (rf1RMSCalFile != null)
            {
                rf1RMSCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRF1NFEOffsetRMSDetectorRowChanged);
            }

            BasicCalFile rf2RMSCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselRF2NFEOffsetRMSDetector") as BasicCalFile;
            if (rf2RMSCalFile != null)
            {
                rf2RMSCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRF2NFEOffsetRMSDetectorRowChanged);
            }

            // Loading is attempted even if a cal file lookup returned null. Without the RF1 QPD file
            // the arrays stay null for LoadOffsetValuesforNegativePolarity; a load that fails after
            // they were made fails Init with its cause, so partly filled arrays are not passed off.
            try
            {
                // All four arrays share the RF1 QPD row count; row i + 1 of each file goes to slot
                // i, the same one-based mapping the offset handlers use with index - 1.
                int numEntries = rf1QPDCalFile.Indices.Count;
                m_RFPreselQPDOffsetValuesRF1 = new double[numEntries];
                m_RFPreselQPDOffsetValuesRF2 = new double[numEntries];
                m_RFPreselRMSOffsetValuesRF1 = new double[numEntries];
                m_RFPreselRMSOffsetValuesRF2 = new double[numEntries];

                for (int i = 0; i < numEntries; ++i)
                {
                    m_RFPreselQPDOffsetValuesRF1[i] = rf1QPDCalFile.GetValue(i + 1);
                    m_RFPreselQPDOffsetValuesRF2[i] = rf2QPDCalFile.GetValue(i + 1);
                    m_RFPreselRMSOffsetValuesRF1[i] = rf1RMSCalFile.GetValue(i + 1);
                    m_RFPreselRMSOffsetValuesRF2[i] = rf2RMSCalFile.GetValue(i + 1);
                }
            }
            catch (Exception ex)
            {
                if (m_RFPreselQPDOffsetValuesRF1 != null)
                    throw new Exception("Unable to load the RF presel NFE offset cal files: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// <see cref="HADS.NoiseCorrectionCompensator.CalculateDANL"/>
        /// </summary>
        public override void CalculateDANL(NoiseCorrectionCompensatorParams parms,
                                           List<DataBucket> bucketList,
                                           SweepSegmentLookupTable segmentTable,
                                           int startIdx,
                                           bool flagError)
        {
            // Writes NoiseCorrectionForDetector1 to 3 on each bucket from startIdx up to the first
            // one whose MixFreqBand is nonzero. Values that depend only on the preselector band
            // are cached in these locals and recomputed only when the band changes between
            // buckets; the rest are worked out for every bucket.
            double rfFlatnessCorrection = 0.0;
            double rfflatTotalCorrection = 0.0;
            double rfTotalCorrection = 0.0;

            //Linear Numbers
            double rfflatTotalCorrectionLin = 0;
            double rfTotalCorrectionLin = 0;
            double adcNoiseCorrectionLin = 0;
            double eAttenSettingLin = 0;
            double rfpRF2CorrInterpolateddB = 0.0;

            //Noise Terms Linear
            double rfpRF2NoiseLin = 0.0;
            double rfpBackEndNoiseLin = 0.0;
            double rfpFlatNoiseLin = 0.0;
            double rfpFlatNoiseMultLin = 0.0;
            double rfpSlopeInputNoiseLin = 0.0;
            double loNoiseLin = 0.0;
            double empiricalshaperloNoiseLin = 0.0;
            double loNoiseDensity2Lin = 0.0;
            double tempCalLin = 0.0;
            // A flatness variation above this value, together with a negative back-end density,
            // moves the back-end density into the flat term and removes the per-bucket back-end
            // term.
            double barrierThresh = 1.0;
            double referenceFrequency = 0.0;

            double rfAttenCorrectionPalLin = 0.0;
            bool barrierActivated = false;                                                                           
            int rfFlatSweepPtIdx = 0;
            double[] rfFlatSweepPt;
            int bucketIdx;

            double[] rfpAttenCorr;

            //Markers, (copy of DET1 */
            double[] rfpMarkersAttenCorrection;

            // An empty list returns at once, and the base class is not called either.
            if (bucketList.Count < 1)
            {
                return;
            }

            // The RF presel coefficients and flags are read from the derived params type, so any
            // other params object throws instead of running the model.
            RFPreselNoiseCorrectionCompensatorParams rfpParams = parms as RFPreselNoiseCorrectionCompensatorParams;
            if (rfpParams == null)
            {
                throw new Exception("Not a RFPreselNoiseCorrectionModelParameters");
            }

            Hashtable tempAdjForNf, rfpNoiseModelParas;
            // Chooses the temperature-slope table by LO type and input, and the noise-model table
            // by input only.
            if (HasCrusherLO)
            {
                if (rfpParams.RfPreselSecondInputSelected)
                {
                    tempAdjForNf = m_RFPreselRf2TempCoefficientCrusherParameters;
                    rfpNoiseModelParas = m_RFPreselRf2NoiseModelParameters;
                }
                else
                {
                    tempAdjForNf = m_RFPreselRf1TempCoefficientCrusherParameters;
                    rfpNoiseModelParas = m_RFPreselRf1NoiseModelParameters;
                }
            }
            else
            {
                if (rfpParams.RfPreselSecondInputSelected)
                {
                    tempAdjForNf = m_RFPreselRf2TempCoefficientParameters;
                    rfpNoiseModelParas = m_RFPreselRf2NoiseModelParameters;
                }
                else
                {
                    tempAdjForNf = m_RFPreselRf1TempCoefficientParameters;
                    rfpNoiseModelParas = m_RFPreselRf1NoiseModelParameters;
                }
            }


            //Updated Temp Adjustments from the Temp Cache
            RfPreselNoiseModelParameters nc;
            // For every key in the chosen slope table, finds or creates the noise-model entry with
            // that key and overwrites its slope; keys held only in the noise model keep whatever
            // slope they had.
            foreach (DictionaryEntry ent in tempAdjForNf)
            {
                if (rfpNoiseModelParas.ContainsKey(ent.Key))
                {
                    nc = (RfPreselNoiseModelParameters)rfpNoiseModelParas[ent.Key];
                }
                else
                {
                    nc = new RfPreselNoiseModelParameters();
                    rfpNoiseModelParas.Add(ent.Key, nc);
                }

                NoiseModelParameters ourNoiseObject = (NoiseModelParameters)ent.Value;
                nc.NoiseCorrectionTempSlope = ourNoiseObject.NoiseCorrectionTempSlope;
            }


            // Chooses the noise table again by input and sets the base member
            // RfPreselSecondInputOffset: the RF2 gain offset for the second input, zero for the
            // first. It is added in dB to the exponent that scales the ADC term.
            if (rfpParams.RfPreselSecondInputSelected)
            {
                rfpNoiseModelParas = m_RFPreselRf2NoiseModelParameters;
                RfPreselSecondInputOffset = m_rfpRf2GainOffset;
            }
            else
            {
                rfpNoiseModelParas = m_RFPreselRf1NoiseModelParameters;
                RfPreselSecondInputOffset = 0;
            }

            // Element 0 is the mechanical plus optional electronic attenuation in dB and is the
            // only element used here.
            rfpAttenCorr = CalculateAttenuationCorrection(parms);

            // Calculate Marker Noise Correction
            rfpMarkersAttenCorrection = base.CalculateMarkerNoiseCorrection(parms);
            // Kept as a pristine copy so each band starts from the base marker values; without it,
            // band offsets would pile up as the sweep crosses several bands.
            double[] baseMarkersAttenCorrection = (double[])rfpMarkersAttenCorrection.Clone();

            //Only apply AIF when the IFRefGL is off
            if (!parms.IFStepGainState)
            {
                // The excess ADC density comes from the scalar of the selected input; the IF step
                // gain branch below zeroes the ADC term for all buckets.
                if (rfpParams.RfPreselSecondInputSelected)
                {
                    adcNoiseCorrectionLin = m_RFPreselRf2ExcessADCNoiseDensityNPRU;
                }
                else
                {
                    adcNoiseCorrectionLin = m_RFPreselRf1ExcessADCNoiseDensityNPRU;
                }
            }
            else
            {
                adcNoiseCorrectionLin = 0.0;
            }


            // Starts at -1 so the first bucket's band differs and the band setup block runs, as
            // long as no band carries the value -1.
            RFPresel_BandLockEnum previousPresel = (RFPresel_BandLockEnum)(-1);


            // keep track of which start sweep point in the band
            barrierActivated = false;
            rfFlatSweepPtIdx = 0;
            // Outside FFT mode this array goes unused because applyRFSweepPoints stays false; in
            // FFT mode it is replaced by the params' IF flatness points, which may be null and are
            // guarded below.
            rfFlatSweepPt = new double[1024];
            rfflatTotalCorrection = 0;
            // The IF flatness index advances once per bucket over the whole run and is not reset
            // at band changes.
            bool applyRFSweepPoints = (parms.SweptMode == AcquisitionType.FFT);
            if (applyRFSweepPoints)
            {
                rfFlatSweepPt = parms.GetIfFlatnessCorr();
            }

            for (bucketIdx = startIdx; bucketIdx < bucketList.Count; bucketIdx++)
            {
                DataBucket bucket = bucketList[bucketIdx];

                // Stops at the first bucket outside mixing band zero; bucketIdx then holds that
                // bucket's index for the base-class handoff after the loop.
                if ((int)(bucket.MixFreqBand) != 0)
                {
                    break;
                }


                // Band setup: everything in this block depends only on the preselector band and
                // the params, so it runs once per band change rather than per bucket.
                if (previousPresel != bucket.RfPreselFilterBand)
                {
                    previousPresel = bucket.RfPreselFilterBand;

                    double flatnessVariation = rfpParams.GetRFPreselFlatnessVariation(previousPresel);

                    //1) Get input path correction
                    rfpMarkersAttenCorrection = (double[])baseMarkersAttenCorrection.Clone();
                    // The band's enum value is passed as the one-based offset row, so band 2 reads
                    // array slot 1.
                    if (rfpParams.RfPreselSecondInputSelected)
                    {
                        CalculateMarkerNoiseCorrectionFromCalFle(parms, (int)previousPresel, rfpMarkersAttenCorrection, false);
                    }
                    else
                    {
                        CalculateMarkerNoiseCorrectionFromCalFle(parms, (int)previousPresel, rfpMarkersAttenCorrection, true);
                    }


                    // The AIF attenuation is rounded up to a whole step before lookup, e.g. 5.2
                    // becomes 6; the correction is the measured dB value at that step minus the
                    // measured value at the reference step, so it is zero when the two match.
                    double aifAttenIdx = Math.Ceiling(rfpParams.GetAifAtten(bucket, segmentTable));
                    double refAifAttenIdx = m_GainComp.ReferenceAifAttenValueInDB;

                    //AIF atten
                    rfAttenCorrectionPalLin = m_GainComp.GetMeasuredAifAttenValueInDB((int)aifAttenIdx) -
                                              m_GainComp.GetMeasuredAifAttenValueInDB((int)refAifAttenIdx);


                    // Noise figure model - Hydra Parasitic Model
                    eAttenSettingLin = Math.Pow(10.0, rfpAttenCorr[0] / 10.0);

                    // eAttenSettingLin above turns the attenuation dB into a linear factor, e.g.
                    // 10 dB gives 10, which later multiplies the summed noise. The first band stop
                    // frequency is the reference that scales the sloped input noise term.
                    referenceFrequency = m_BandStopFrequencies[0];


                    // Preamp is counted as on whenever the band's preamp gain is nonzero; that
                    // flag, the band and the eAtten state form the lookup key.
                    bool RF1PreampON = (rfpParams.GetRFPreselPreampGain(previousPresel) == 0) ? false : true;


                    bool isEAttenSwitch = rfpParams.EAttenState;

                    // A key with no entry makes the hashtable return null, so nc2 below is null
                    // and reading its fields throws; the matching cal rows must already have
                    // created the entry.
                    string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(previousPresel, RF1PreampON, isEAttenSwitch);


                    //load coefficients
                    RfPreselNoiseModelParameters nc2 = (RfPreselNoiseModelParameters)rfpNoiseModelParas[key];
                    // Coefficients are copied into locals so the per-bucket code below reads them
                    // without another hashtable lookup.
                    rfpRF2NoiseLin = nc2.InputNoiseDensity;
                    rfpBackEndNoiseLin = nc2.BackEndNoiseDensity;
                    rfpFlatNoiseLin = nc2.FlatInputNoiseDensity;
                    rfpSlopeInputNoiseLin = nc2.SlopedInputNoiseDensity;
                    loNoiseLin = nc2.LONoiseDensity;
                    empiricalshaperloNoiseLin = nc2.LONoiseDensity1;
                    loNoiseDensity2Lin = nc2.LONoiseDensity2;


                    //Get our Temp Cal Slope, ie Tslope linear
                    double deltaTemp = (m_FreqRespComp.CurrentTemperature - nc2.TempAtNoiseCorrectionAdj) *
                                        nc2.NoiseCorrectionTempSlope;

                    // The temperature correction in dB becomes a linear factor. Example: current
                    // 30, stored 25, slope 0.1 gives 0.5 dB and a factor of about 1.122.
                    tempCalLin = Math.Pow(10.0, deltaTemp / 10.0);

                    //need to grab the system gain
                    rfpRF2CorrInterpolateddB = m_GainComp.GetRFPreselSystemGainInDBPerPath(RF1PreampON, isEAttenSwitch, rfpParams.LowNoisePreampEnabled, previousPresel, IFTypes.Detector);

                    // Preamp gain in dB, subtracted in the ADC scaling exponent below.
                    rfpFlatNoiseMultLin = rfpParams.GetRFPreselPreampGain(previousPresel);
                    // The flat density enters the final sum as is, with no loss scaling applied.
                    rfflatTotalCorrection = rfpFlatNoiseLin;


                    // Example: a variation of 1.5, which exceeds 1.0, with back-end density -0.2
                    // lowers the flat term by 0.2 and zeroes the per-bucket back-end term for
                    // every bucket of this band.
                    if ((flatnessVariation > barrierThresh) && (rfpBackEndNoiseLin < 0))
                    {
                        rfflatTotalCorrection = rfflatTotalCorrection + rfpBackEndNoiseLin;//might be backend noise
                        barrierActivated = true;
                    }
                    else
                    {
                        barrierActivated = false;
                    }
                }

                // Add the correction factors
                rfFlatnessCorrection = 0.0;

                // Per-bucket corrections enter only when the frequency response compensator
                // enables them; with both off, only the system gain remains.
                if (m_RFPreselFreqRespComp.FlatnessCorrections)
                {
                    rfFlatnessCorrection += bucket.FlatnessCorrection;
                }
                if (m_RFPreselFreqRespComp.TemperatureCorrections)
                {
                    rfFlatnessCorrection += bucket.TemperatureCorrection;
                }

                // In dB: the enabled bucket corrections minus the path's system gain. Example:
                // flatness 1.0 and gain 20 give -19.
                rfTotalCorrection = rfFlatnessCorrection - rfpRF2CorrInterpolateddB;


                // If this bucket lies in the user selected sweep, we also apply the IF flatness point cal
                double ifFlatnessCorrection = 0;
                // FFT path: each bucket takes the next IF flatness point, adding it to both the
                // AIF-corrected total and the flat-adjusted total.
                if (applyRFSweepPoints && rfFlatSweepPt != null)
                {
                    // Once the points run out, later buckets get no IF correction rather than
                    // failing.
                    if (rfFlatSweepPtIdx <= rfFlatSweepPt.Length - 1)
                    {
                        ifFlatnessCorrection = rfFlatSweepPt[rfFlatSweepPtIdx];
                        rfFlatSweepPtIdx++;
                    }
                    else
                    {
                        ifFlatnessCorrection = 0;
                    }

                    // Despite the Lin suffix, these totals are still in dB; they are converted to
                    // linear factors below.
                    rfTotalCorrectionLin = rfTotalCorrection + rfAttenCorrectionPalLin + ifFlatnessCorrection;
                    rfflatTotalCorrectionLin = ((rfTotalCorrection + rfAttenCorrectionPalLin +
                                           ifFlatnessCorrection) - rfpFlatNoiseMultLin + RfPreselSecondInputOffset);
                }
                else
                {
                    //Add Atten Correction
                    rfflatTotalCorrectionLin = ((rfTotalCorrection + rfAttenCorrectionPalLin) - rfpFlatNoiseMultLin + RfPreselSecondInputOffset);
                    // Without IF points, the totals use only the bucket total, the AIF correction,
                    // the preamp gain and the second input offset.
                    rfTotalCorrectionLin = rfTotalCorrection + rfAttenCorrectionPalLin;
                }

                //Loss Calculation
                double rfpRF2CorrLin1 = Math.Pow(10.0, (rfTotalCorrection) / 10.0);
                // Three linear factors from three dB totals: the first from the bucket total alone
                // scales the input noise term, this flat-adjusted one scales ADC noise, and the
                // AIF-corrected one scales back-end noise. Example: -3 dB gives about 0.501.
                double rfpRF2CorrLin2 = Math.Pow(10.0, (rfflatTotalCorrectionLin) / 10.0);
                double rfpRF2CorrLin3 = Math.Pow(10.0, (rfTotalCorrectionLin) / 10.0);

                // Noise Terms
                double Rn2InflatLin = rfpRF2NoiseLin * rfpRF2CorrLin1;

                double backEndNoiseLin;
                // With the barrier active, back-end noise is already held inside
                // rfflatTotalCorrection, so it is not added a second time here.
                if (barrierActivated == true)
                {
                    backEndNoiseLin = 0.0;
                }
                else
                {
                    backEndNoiseLin = rfpBackEndNoiseLin * rfpRF2CorrLin3;
                }

                // Frequency is clamped to at least 1 before the sloped term is scaled, so a 0 Hz
                // bucket uses 1.
                double bucketFrequency = Math.Max(bucket.Frequency, 1);
                double slopedInputNoiseLin = rfpSlopeInputNoiseLin * (bucketFrequency / referenceFrequency);

                // ADC Noise Power linear
                double adcNoiseLin = adcNoiseCorrectionLin * rfpRF2CorrLin2;

                //LO Noise Power Linear
                double LOcorrectedFreq = Math.Max((bucket.Frequency / 1E6), 0.1);
                // LO frequency in MHz, clamped at 0.1, divides the LO density by its cube.
                // Example: 2 GHz gives 2000 and a divisor of 8e9; 50 kHz is clamped to 0.1 and
                // gives a factor of 1000.
                double loNoiseBucketLin = loNoiseLin * (1 / (Math.Pow(LOcorrectedFreq, 3)));

                double empiricalShaperNoiseBucketLin;
                double loNoise2BucketLin;
                // Same test as HasCrusherLO: only a crusher LO adds the 1/f and 1/f² terms, which
                // are otherwise zero.
                if (m_Synthesizer.Requires.Contains("Crusher"))
                {
                    empiricalShaperNoiseBucketLin = empiricalshaperloNoiseLin * (1 / LOcorrectedFreq);
                    loNoise2BucketLin = loNoiseDensity2Lin * (1 / (Math.Pow(LOcorrectedFreq, 2)));
                }
                else
                {
                    empiricalShaperNoiseBucketLin = 0;
                    loNoise2BucketLin = 0;       
                }
                
                // Every term is linear power; the flat term is added without loss scaling, and the
                // temperature and attenuation factors then scale the whole sum.
                double rfLogNoisePowerDensityLin = Rn2InflatLin + backEndNoiseLin + rfflatTotalCorrection + slopedInputNoiseLin + adcNoiseLin + loNoiseBucketLin + empiricalShaperNoiseBucketLin + loNoise2BucketLin;
                rfLogNoisePowerDensityLin = rfLogNoisePowerDensityLin * tempCalLin;
                rfLogNoisePowerDensityLin = rfLogNoisePowerDensityLin * eAttenSettingLin;


                // Apply diode noise subtractions.
                if (m_ExtUsbComp != null && parms.SignalInput == SignalSource.RF)
                {
                    // The correction is based on a first order model based on three values being measured
                    // excess noise + diode/line noise + preamp gain.  In our model, we are assuming that the
                    // values in cal factor are all measured white noise values, hence we can use a simple model
                    // in terms of linear power.
                    if (rfLogNoisePowerDensityLin == 0)
                    {
                        // A zero sum skips the subtraction and the division by gain, and the
                        // external device's noise density alone is used.
                        rfLogNoisePowerDensityLin = m_ExtUsbComp.GetNoiseDensity_NPRU(bucket.Frequency);
                    }
                    else
                    {
                        // Example: sum 0.105, preamp gain 10 and external density 0.02 give (0.1 /
                        // 10) + 0.02 = 0.03.
                        rfLogNoisePowerDensityLin = ((rfLogNoisePowerDensityLin - 0.005)/
                                                    m_ExtUsbComp.GetPreampGainAsPower(bucket.Frequency)
                                                     + m_ExtUsbComp.GetNoiseDensity_NPRU(bucket.Frequency));
                    }            
                }    
                                  
                // The floor keeps Log10 finite for zero or negative sums. Example: 1e-4 becomes
                // 1e-3, then -30 dB, and -180 after the -150 offset; 0.02 gives about -167.
                rfLogNoisePowerDensityLin = Math.Max(rfLogNoisePowerDensityLin, 1.0e-3);
                rfLogNoisePowerDensityLin = 10.0 * Math.Log10(rfLogNoisePowerDensityLin) + (-150);

                // Each detector's value is the shared noise level plus that detector's marker
                // correction for the current band.
                bucket.NoiseCorrectionForDetector1 = rfLogNoisePowerDensityLin + rfpMarkersAttenCorrection[0];

                // this is here to support 1D or 2D commands
                if (parms.NumDetectors >= 2)
                {
                    // Entries 1 and 2 are written only when that many detectors are counted,
                    // matching the guards used when the offsets were added.
                    bucket.NoiseCorrectionForDetector2 = rfLogNoisePowerDensityLin + rfpMarkersAttenCorrection[1];
                }
                if (parms.NumDetectors >= 3)
                {
                    bucket.NoiseCorrectionForDetector3 = rfLogNoisePowerDensityLin + rfpMarkersAttenCorrection[2];
                }
            }

            // The base class takes over at the bucket that stopped the loop, but only when
            // bucketIdx is below Count - 1. Example: with 10 buckets, a stop at 7 hands off from
            // 7, while a stop at 9 or a full run (bucketIdx 10) calls nothing.
            if (bucketIdx < (bucketList.Count - 1))
            {
                // There is a bucket after this one that we haven't calculated noise correction for
                // We should call the base class in this case so that it can apply the pre2ghz family
                // model + preampgain
                base.CalculateDANL(parms, bucketList, segmentTable, bucketIdx, flagError);
            }
        }

        /// <summary>
        /// See Base class documemtation
        /// </summary>
        protected override double[] CalculateAttenuationCorrection(NoiseCorrectionCompensatorParams parms)
        {
            // Element 1 is the measured mechanical attenuation alone; element 0 adds the measured
            // electronic attenuation when EAttenState is on. Example: mechanical 10.1 and
            // electronic 6.05 give [16.15, 10.1].
            double[] rfCorr = new double[2];
            double mechAttenCorLin = m_GainComp.GetRFPreselMeasuredMechAttenValueInDB(parms.MechAttenSetting);
            //Mechatten isn't output
            rfCorr[1] = mechAttenCorLin;


            //elecatten
            if (parms.EAttenState)
            {
                mechAttenCorLin += m_GainComp.GetRFPreselMeasuredElecAttenValueInDB(parms.EAttenSetting);
            }

            rfCorr[0] = mechAttenCorLin;

            return rfCorr;
        }

        protected override double[] CalculateMarkerNoiseCorrection(NoiseCorrectionCompensatorParams parms)
        {
            // Get sine wave & digital demod correction
            double[] markerCorrection = base.CalculateMarkerNoiseCorrection(parms);

            /*with the assumption if 3 are detectors on, then they are least one marker*/
            //Det1
            if (parms.Detector1 == DetectorMode.QuasiPeak)
            {
                markerCorrection[0] = markerCorrection[0] - 0.5;

                // Quasi Peak Detector has an error currently that causes a softkey displayed value of 
                // -40dBm to correspond to the correct Y-value of -39.5 dBm.  This gain correction will result in 
                // a correct Y value for front-end signals.
            }

            if (parms.NumDetectors >= 2 && parms.Detector2 == DetectorMode.QuasiPeak)
            {
                markerCorrection[1] = markerCorrection[1] - 0.5;
            }
            if (parms.NumDetectors >= 3 && parms.Detector3 == DetectorMode.QuasiPeak)
            {
                markerCorrection[2] = markerCorrection[2] - 0.5;
            }

            // Returns the base values less 0.5 dB for each counted QPD detector, e.g. base [2.0,
            // 2.0] with detector 2 on QPD gives [2.0, 1.5]. CalculateDANL calls
            // base.CalculateMarkerNoiseCorrection, which does not dispatch here, so this step
            // applies only to calls made through the virtual method.
            return markerCorrection;
        }

        /// <summary>
        /// RF NFE QPD Offset changed
        /// </summary>
        private void RFPreselRF1NFEOffsetQPDDetectorRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Row indices are one-based: row n writes slot n - 1, and index 0 or below is ignored.
            // The array must already exist, so the event must come after Init has loaded it, and a
            // row beyond the array length throws.
            int index = e.Index;
            double value = e.Value;
            if (index <= 0)
            {
                return;
            }

            if (e.Value == CalFileNaN)
            {
                return;
            }
            // A sentinel row returns before this write, so the slot keeps its value from the
            // earlier load.
            m_RFPreselQPDOffsetValuesRF1[index - 1] = value;
        }

        /// <summary>
        /// RF NFE QPD Offset changed
        /// </summary>
        private void RFPreselRF2NFEOffsetQPDDetectorRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            if (index <= 0)
            {
                return;
            }

            if (e.Value == CalFileNaN)
            {
                return;
            }
            // Same one-based mapping and sentinel skip as the RF1 QPD handler, writing into the
            // RF2 QPD array.
            m_RFPreselQPDOffsetValuesRF2[index - 1] = value;
        }

        private void RFPreselRF1NFEOffsetRMSDetectorRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;
            if (index <= 0)
            {
                return;
            }

            if (e.Value == CalFileNaN)
            {
                return;
            }
            // RF1 RMS slot n - 1 for row n, with the same guards.
            m_RFPreselRMSOffsetValuesRF1[index - 1] = value;
        }

        private void RFPreselRF2NFEOffsetRMSDetectorRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            if (index <= 0)
            {
                return;
            }

            if (e.Value == CalFileNaN)
            {
                return;
            }
            // RF2 RMS slot n - 1 for row n, with the same guards.
            m_RFPreselRMSOffsetValuesRF2[index - 1] = value;
        }


        #region RF1 Band State Noise Cals

        /// <summary>
        /// Input noise corner changed
        /// </summary>
        private void RFPreselRf1InputNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {

            // The row index alone builds the band key; the entry is created if missing, and only
            // its input noise density is set. This handler has no sentinel check, so a row holding
            // CalFileNaN is stored like any other value.
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            // Lookup and create share this pattern in every per-band handler, so rows from
            // different cal files for the same band fill fields of one shared entry.
            if (m_RFPreselRf1NoiseModelParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf1NoiseModelParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf1NoiseModelParameters.Add(key, rfpModelParams);
            }

            rfpModelParams.InputNoiseDensity = value;
        }

        /// <summary>
        /// Backend noise changed
        /// </summary>
        private void RFPreselRf1BackEndNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            if (m_RFPreselRf1NoiseModelParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf1NoiseModelParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf1NoiseModelParameters.Add(key, rfpModelParams);
            }

            // Back-end density for the band; a negative value together with high flatness
            // variation triggers the barrier path in CalculateDANL.
            rfpModelParams.BackEndNoiseDensity = value;
        }

        /// -------------------------------------
        /// flat input noise rows
        /// -------------------------------------
        private void RFPreselRf1FlatInputNoiseRowChanged(object sender, CalFileChangedEventArgs e)
        {

            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            if (m_RFPreselRf1NoiseModelParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf1NoiseModelParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf1NoiseModelParameters.Add(key, rfpModelParams);
            }

            // Flat input density, added unscaled to the noise sum for this band.
            rfpModelParams.FlatInputNoiseDensity = value;
        }

        /// -------------------------------------
        /// INPUT NOISE SLOPE
        /// -------------------------------------    
        private void RFPreselRf1InputNoiseSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }

            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            if (m_RFPreselRf1NoiseModelParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf1NoiseModelParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf1NoiseModelParameters.Add(key, rfpModelParams);
            }

            // Sloped density, later scaled by bucket frequency over the reference frequency.
            rfpModelParams.SlopedInputNoiseDensity = value;
        }

        /// -------------------------------------
        /// RF1 ADC NOISE ROW CHANGED
        /// -------------------------------------
        private void RFPreselRf1ExcessADCNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index <= 0)
            {
                return;
            }

            // A single scalar: every positive row index overwrites it, so when rows 1 to 3 fire in
            // order, row 3's value is kept.
            m_RFPreselRf1ExcessADCNoiseDensityNPRU = e.Value;
        }

        /// -------------------------------------
        /// Temp at time of DANL
        /// -------------------------------------
        private void RFPreselRf1TempAtTimeOfDANLRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }

            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            if (m_RFPreselRf1NoiseModelParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf1NoiseModelParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf1NoiseModelParameters.Add(key, rfpModelParams);
            }

            // Temperature at calibration, subtracted from the current temperature before the slope
            // is applied.
            rfpModelParams.TempAtNoiseCorrectionAdj = value;
        }

        /// -------------------------------------
        /// RF1 temperature slope
        /// -------------------------------------
        private void RFPreselRf1TempCoefficientRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }

            // Sentinel rows are skipped here, leaving any earlier slope unchanged.
            if (e.Value == CalFileNaN)
            {
                return;
            }

            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            // Written into the separate slope table; CalculateDANL copies it into the noise-model
            // entry when no crusher LO is present.
            if (m_RFPreselRf1TempCoefficientParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf1TempCoefficientParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf1TempCoefficientParameters.Add(key, rfpModelParams);
            }

            rfpModelParams.NoiseCorrectionTempSlope = value;
        }


        /// -------------------------------------
        /// RF1 temperature crusher slope
        /// -------------------------------------
        private void RFPreselRf1TempCoefficientCrusherRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }

            if (e.Value == CalFileNaN)
            {
                return;
            }

            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            // Crusher slope table, copied over the noise-model slope only when HasCrusherLO is
            // true.
            if (m_RFPreselRf1TempCoefficientCrusherParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf1TempCoefficientCrusherParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf1TempCoefficientCrusherParameters.Add(key, rfpModelParams);
            }

            rfpModelParams.NoiseCorrectionTempSlope = value;
        }

        /// -------------------------------------
        /// RF1 LO Noise Changed
        /// -------------------------------------
        private void RFPreselRf1LONoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            if (m_RFPreselRf1NoiseModelParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf1NoiseModelParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf1NoiseModelParameters.Add(key, rfpModelParams);
            }


            // LO density that CalculateDANL divides by the cube of the bucket frequency in MHz.
            rfpModelParams.LONoiseDensity = value;
        }

        /// -------------------------------------
        /// RF1 LO Noise Changed
        /// -------------------------------------
        private void RFPreselRf1LONoiseDensity1RowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            if (m_RFPreselRf1NoiseModelParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf1NoiseModelParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf1NoiseModelParameters.Add(key, rfpModelParams);
            }

            // First crusher LO term, divided by frequency in MHz and used only with a crusher LO.
            rfpModelParams.LONoiseDensity1 = value;
        }

        /// -------------------------------------
        /// RF1 LO Noise Changed
        /// -------------------------------------
        private void RFPreselRf1LONoiseDensity2RowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            if (m_RFPreselRf1NoiseModelParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf1NoiseModelParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf1NoiseModelParameters.Add(key, rfpModelParams);
            }

            // Second crusher LO term, divided by frequency squared in MHz and used only with a
            // crusher LO.
            rfpModelParams.LONoiseDensity2 = value;
        }

        #endregion
        #region RF2 Band State Noise Cals
        /// -------------------------------------
        /// Input noise corner changed
        /// -------------------------------------
        private void RFPreselRf2InputNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            if (m_RFPreselRf2NoiseModelParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf2NoiseModelParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf2NoiseModelParameters.Add(key, rfpModelParams);
            }

            // RF2 input density, keyed by row index; like the RF1 handler, it stores sentinel rows
            // as given.
            rfpModelParams.InputNoiseDensity = value;
        }

        /// -------------------------------------
        /// Backend noise
        /// -------------------------------------
        private void RFPreselRf2BackEndNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            if (m_RFPreselRf2NoiseModelParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf2NoiseModelParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf2NoiseModelParameters.Add(key, rfpModelParams);
            }

            // RF2 back-end density, stored without a sentinel check.
            rfpModelParams.BackEndNoiseDensity = value;
        }

        /// -------------------------------------
        /// flat input noise rows
        /// -------------------------------------
        private void RFPreselRf2FlatInputNoiseRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }

            // RF2 flat rows test for the sentinel, so a sentinel row keeps the prior flat density.
            if (e.Value == CalFileNaN)
            {
                return;
            }

            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            if (m_RFPreselRf2NoiseModelParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf2NoiseModelParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf2NoiseModelParameters.Add(key, rfpModelParams);
            }

            rfpModelParams.FlatInputNoiseDensity = value;
        }

        /// -------------------------------------
        /// INPUT NOISE SLOPE
        /// -------------------------------------    
        private void RFPreselRf2InputNoiseSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }

            // Sentinel rows leave the prior RF2 sloped density in place.
            if (e.Value == CalFileNaN)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            if (m_RFPreselRf2NoiseModelParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf2NoiseModelParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf2NoiseModelParameters.Add(key, rfpModelParams);
            }

            rfpModelParams.SlopedInputNoiseDensity = value;
        }

        /// -------------------------------------
        /// RF2 ADC NOISE ROW CHANGED
        /// -------------------------------------
        private void RFPreselRf2ExcessADCNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index <= 0)
            {
                return;
            }

            // RF2 scalar: the last row with a positive index wins, and it is used only while IF
            // step gain is off.
            m_RFPreselRf2ExcessADCNoiseDensityNPRU = e.Value;
        }

        /// -------------------------------------
        /// Temp at time of DANL
        /// -------------------------------------
        private void RFPreselRf2TempAtTimeOfDANLRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            // Sentinel rows leave the stored calibration temperature for this band unchanged.
            if (e.Value == CalFileNaN)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            if (m_RFPreselRf2NoiseModelParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf2NoiseModelParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf2NoiseModelParameters.Add(key, rfpModelParams);
            }

            rfpModelParams.TempAtNoiseCorrectionAdj = value;
        }

        /// -------------------------------------
        /// RF2 temperature slope
        /// -------------------------------------
        private void RFPreselRf2TempCoefficientRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }

            if (e.Value == CalFileNaN)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            // Written into the RF2 slope table, which CalculateDANL copies into the RF2 noise
            // model when no crusher LO is present.
            if (m_RFPreselRf2TempCoefficientParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf2TempCoefficientParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf2TempCoefficientParameters.Add(key, rfpModelParams);
            }

            rfpModelParams.NoiseCorrectionTempSlope = value;
        }

        /// -------------------------------------
        /// RF2 temperature crusher slope
        /// -------------------------------------
        private void RFPreselRf2TempCoefficientCrusherRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }

            if (e.Value == CalFileNaN)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            // RF2 crusher slope table, chosen when HasCrusherLO is true and the second input is
            // selected.
            if (m_RFPreselRf2TempCoefficientCrusherParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf2TempCoefficientCrusherParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf2TempCoefficientCrusherParameters.Add(key, rfpModelParams);
            }

            rfpModelParams.NoiseCorrectionTempSlope = value;
        }

        /// -------------------------------------
        /// RF2 LO Noise Changed
        /// -------------------------------------
        private void RFPreselRf2LONoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            // Sentinel rows keep the prior RF2 LO density for this band.
            if (e.Value == CalFileNaN)
            {
                return;
            }

            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            if (m_RFPreselRf2NoiseModelParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf2NoiseModelParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf2NoiseModelParameters.Add(key, rfpModelParams);
            }


            rfpModelParams.LONoiseDensity = value;
        }

        /// -------------------------------------
        /// RF2 LO Noise Changed
        /// -------------------------------------
        private void RFPreselRf2LONoiseDensity1RowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            // Sentinel rows keep the prior first crusher LO term.
            if (e.Value == CalFileNaN)
            {
                return;
            }

            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            if (m_RFPreselRf2NoiseModelParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf2NoiseModelParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf2NoiseModelParameters.Add(key, rfpModelParams);
            }

            rfpModelParams.LONoiseDensity1 = value;
        }

        /// -------------------------------------
        /// RF2 LO Noise Changed
        /// -------------------------------------
        private void RFPreselRf2LONoiseDensity2RowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            // Sentinel rows keep the prior second crusher LO term.
            if (e.Value == CalFileNaN)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);

            RfPreselNoiseModelParameters rfpModelParams;

            if (m_RFPreselRf2NoiseModelParameters.ContainsKey(key))
            {
                rfpModelParams = (RfPreselNoiseModelParameters)m_RFPreselRf2NoiseModelParameters[key];
            }
            else
            {
                rfpModelParams = new RfPreselNoiseModelParameters();
                m_RFPreselRf2NoiseModelParameters.Add(key, rfpModelParams);
            }

            rfpModelParams.LONoiseDensity2 = value;
        }
        #endregion

        /// -------------------------------------
        /// NFE RF2 Path Offset Changed
        /// -------------------------------------
        private void RFPreselSecondRfGainOffsetRowChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index <= 0)
            {
                return;
            }
            // The last row with a positive index sets the offset; CalculateDANL copies it into
            // RfPreselSecondInputOffset only when the second input is selected, and uses zero
            // otherwise.
            m_rfpRf2GainOffset = e.Value;
        }
    }
}
