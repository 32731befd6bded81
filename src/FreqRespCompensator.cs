/*
 * Builds and serves the RF frequency-response (flatness) correction for the signal path, combining
 * calibration-file data with temperature, PAA, AC-coupling and RFIO loopback terms. Bind must run
 * first. It wires calibration-file change events and looks up the gain compensator, calibration
 * signals, RFIO control, gain scheduler and PAA components by name. Init then loads the
 * temperature-slope and PAA tables and builds the flatness pieces from the XML path description.
 * GenerateRFFlatnessCorrection turns a signal route and a list of bands into a CorrectionVector,
 * caching single-band results, and GetRFFlatnessCorrection stores that vector in Flatness.
 * GetFlatnessPoint and GetCalFlatnessPoints read Flatness and add temperature, PAA and AC-coupling
 * terms, while the row-changed handlers keep the in-memory tables in step with file edits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using HADS;

using Agilent.Physics;
using Agilent.SAPhysics.AlignData;

using Agilent.SAPhysics.AlignData.CalFiles;
using Keysight.Physics;

namespace HADS
{
    /// <summary>
    /// Marks the class with an RF compensator type and a software-compensation implementation type.
    /// The four correction flags it owns (flatness, temperature, RFIO loopback and PAA) are
    /// switched together through CompensationState and saved and restored as four separate entries.
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator, CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)]
    public class FreqRespCompensator : CompensatorHw
    {

        //controls
        public bool AlignHighBandPaths;

        //data
        protected bool m_FlatnessCorrections;
        /// <summary>
        /// Correction vector read by GetFlatnessPoint, GetCalFlatnessPoints and ValidCorrection. It
        /// is null until GetRFFlatnessCorrection or the Flatness setter assigns it, so those
        /// readers throw NullReferenceException if called earlier.
        /// </summary>
        protected CorrectionVector m_Flatness;
        //Temperature Compensation
        protected bool m_TemperatureCorrections;
        /// <summary>
        /// Set in Bind to true only when an EconomyPAACompensator was found, and changed afterwards
        /// only through the PAA toggles. GetFlatnessPoint and GetCalFlatnessPoints pass it to
        /// CorrectionVector along with the current temperature.
        /// </summary>
        protected bool m_PAACorrections;
        //Current System Temperature
        protected double m_CurrentTemperature;
        //TempAtTimeOfFlatness
        protected Hashtable m_TempAtTimeOfFlatnessHT;
        //Flatness Temperature Slope
        protected Hashtable m_FlatnessTempSlopeHT;
        protected Hashtable m_FlatnessTempSlopePAAHT;
        //Delta PAA Compensation
        private PAACalibrationDataInformation PAAAlignData;
        /// <summary>
        /// Holds one PAACalibrationDataInformation per group of ElementCount (40) consecutive
        /// PAAAlignmentData rows, in file order. ConfigurePAADelta filters it by band, and
        /// DeltaPAARowChanged finds records in it by position.
        /// </summary>
        ArrayList PAACalDataList = new ArrayList();
        /// <summary>
        /// Stores the temperature at time of flatness for each band's reference path, in 22 slots.
        /// Slots 0 to 10 come from rows 1, 5, ..., 41 of TempAtTimeOfFlatness, and slots from 11
        /// upward come from rows 201, 205, and so on. ConfigureTemperatureCompensation indexes it
        /// by the band's enum value, plus 11 for ultra-low-noise routes.
        /// </summary>
        protected double[] m_TempAtTimeOfFlantessReferencePathPerBand;
        //High Band use UWB1 for Temperature Compensation cal
        protected bool m_UseHighBandCalibrator;
        //Scale factor if mixing mode
        protected Hashtable m_FlatnessTempSlopeMixingModeHT;
        /// <summary>
        /// Both mixing-mode tables are keyed by the integer from BuildMixingModePathHashKey rather
        /// than by strings, and row 0 of their files is never stored. GenerateRFFlatnessCorrection
        /// reads them only in its UWBand7/UWBand8 special case.
        /// </summary>
        protected Hashtable m_TempAtTimeOfFlatnessMixingModeHT;

        //AC Coupling
        protected double m_ACCouplingCorner;
        /// <summary>
        /// Both AC-coupling values are set only by their calibration-file handlers, from row 1.
        /// m_ACCoupling4800MHz is added to every flatness point of an AC-coupled path outside
        /// RFBand0 and InvalidBand. m_ACCouplingCorner is only stored and exposed by this class.
        /// </summary>
        protected double m_ACCoupling4800MHz;

        //Databases
        protected System.Collections.Hashtable m_FlatnessCorrectionsHT;

        //Needs to be able to hold at least 10 flatness vectors.
        //This size needs to be increased if any measurement requests more then
        //100 different vectors per sweep. Currently only test measurements need this
        //much.
        protected const int MaxNumFlatnessVecton = 100;


        /// <summary>
        /// Updated only from row 1 of the LowFreqDataBucket file and exposed read-only. It stays 0
        /// until that file raises a change.
        /// </summary>
        protected double m_LowFreqForDataBucket;
        /// <summary>
        /// The constructor defaults this to RightSide, and it is the only field here with a public
        /// setter besides the temperatures and AC values.
        /// </summary>
        protected DataBucket.LowFreqMeasurePosition m_LowFreqMeasurePosition;


        //Components
        protected GainCompensator m_GainComp;
        /// <summary>
        /// Components are looked up by name in Bind, and any of them is null when the hardware
        /// manager has no such entry. A null m_RFIOControl disables loopback corrections and a null
        /// m_PAACompensator skips every PAA step. m_GainComp and m_CalSignals are dereferenced
        /// without checks during correction generation.
        /// </summary>
        protected RFIOControl m_RFIOControl;

        protected CalSignals m_CalSignals;

        /// <summary>
        /// Supplies the band-path index for an AutoFeGain level. When it is null, both the route
        /// key and the reference key fall back to the preamp/preselector/attenuator form even in
        /// auto gain mode.
        /// </summary>
        protected GainScheduler m_GainScheduler;
        protected EconomyPAACompensator m_PAACompensator;
        /// <summary>
        /// ConfigurePAADelta resets its PAAAlignmentFinished flag to false on every call in which
        /// the flag was true.
        /// </summary>
        protected HADS.SigAcq.PAASwitchingGain m_PAASwitchGain;


        /// <summary>
        /// Enable flag for loopback correction. The RFIOLoopbackCorrections getter can force it to
        /// false but never sets it to true; only the toggles and the constructor do that.
        /// </summary>
        protected bool m_RFIOLoopbackCorrections;
        /// <summary>
        /// Smart-array wrappers over the RFIO loopback calibration files, created in Bind.
        /// ConfigureRFIOLoopbackCompensation uses the frequency, mechanical and electrical
        /// attenuator files as table axes, and reads the flatness or preamp flatness file as one
        /// flat table indexed by those axes.
        /// </summary>
        protected CalFileSmartArray m_RfioLoopbackFlatnessFile;
        protected CalFileSmartArray m_RfioLoopbackFrequencyFile;
        protected CalFileSmartArray m_RfioLoopbackMechAttenFile;
        protected CalFileSmartArray m_RfioLoopbackElecAttenFile;
        /// <summary>
        /// Second electrical attenuator file, compared position by position with the first.
        /// Positions where the two agree stay on the electrical axis, and the value at the
        /// requested position remaps the requested setting.
        /// </summary>
        protected CalFileSmartArray m_RfioLoopbackElecAttenFile2;
        protected CalFileSmartArray m_RfioLoopbackPreampFlatnessFile;

        //Ref to Hardware Manager for building flatness pieces

        protected HardwareManager m_hardwareManagerRef;

        /// <summary>
        /// Hardware names captured in Init from the hardware manager. IsPathValid matches Requires
        /// attributes against them by substring. While this is null, every non-empty requirement
        /// string fails.
        /// </summary>
        protected string[] m_LHWONames;


        /// <summary>
        /// Turns on flatness, temperature and RFIO loopback corrections and the high-band
        /// calibrator by default. PAA stays false until Bind finds a compensator, and the 22-slot
        /// reference-temperature array starts at zero in every slot.
        /// </summary>
        public FreqRespCompensator()
        {
            m_Flatness = null;

            m_FlatnessCorrections = true;
            m_TemperatureCorrections = true;
            m_RFIOLoopbackCorrections = true;
            //Set to use high band calibrator by default
            m_UseHighBandCalibrator = true;
            m_TempAtTimeOfFlatnessHT = new Hashtable();
            m_FlatnessTempSlopeHT = new Hashtable();
            // The argument is only an initial capacity. The 100-entry limit is enforced in
            // GenerateRFFlatnessCorrection, which empties the whole table once it reaches that
            // size.
            m_FlatnessCorrectionsHT = new Hashtable(MaxNumFlatnessVecton);
            m_FlatnessTempSlopePAAHT = new Hashtable();
            m_FlatnessTempSlopeMixingModeHT = new Hashtable();
            m_TempAtTimeOfFlatnessMixingModeHT = new Hashtable();

            //By default, create RightSide low freq data buckets
            m_LowFreqMeasurePosition = DataBucket.LowFreqMeasurePosition.RightSide;

            // Set up the default temperature at time of adjust
            m_TempAtTimeOfFlantessReferencePathPerBand = new double[22];

            //Set the start temperature to the standard 25C.
            //This number will get overwritten when the system
            //binds to this licensed object
            m_CurrentTemperature = 25;
        }


        //////Properties
        
        public CorrectionVector Flatness
        {
            get
            {
                return m_Flatness;
            }
            set
            {
                m_Flatness = value;
            }
        }

        /// <summary>
        /// Reading returns the OR of the four correction flags. Writing forwards the same value to
        /// all four toggles. After setting true, the RFIO part still depends on m_RFIOControl and
        /// on non-empty loopback files, so the loopback flag can read false while the others are
        /// true.
        /// </summary>
        public override bool CompensationState
        {
            get
            {
                return (FlatnessCorrections | TemperatureCorrections | RFIOLoopbackCorrections | PAACorrections);
            }
            set
            {
                ToggleFlatnessCorrections(value);
                ToggleTemperatureCompensation(value);
                ToggleRFIOLoopbackCompensation(value);
                TogglePAACompensation(value);
            }
        }

        public bool FlatnessCorrections
        {
            get { return m_FlatnessCorrections; }
        }
        
        public bool TemperatureCorrections
        {
            get { return m_TemperatureCorrections; }
        }

        public bool PAACorrections
        {
            get { return m_PAACorrections; }
        }

        /// <summary>
        /// Video shift correction has no state behind it. This property always reads true and both
        /// matching toggle methods do nothing.
        /// </summary>
        public bool VideoShiftCorrections
        {
            get { return true; }
        }

        /// <summary>
        /// Reading this property can change state. With no RFIOControl, or when any of the
        /// flatness, frequency, mechanical or electrical attenuator loopback files has no indices,
        /// it latches m_RFIOLoopbackCorrections to false. Before Bind, m_RFIOControl is null, so
        /// the early return keeps the unset smart arrays from being touched.
        /// </summary>
        public bool RFIOLoopbackCorrections
        {
            get
            {
                

                if (m_RFIOControl == null)
                {
                    //Compensation should be turned off.
                    m_RFIOLoopbackCorrections = false;
                    return m_RFIOLoopbackCorrections;
                }
                int numFlatnessCal = m_RfioLoopbackFlatnessFile.indices.Length;
                int numFrequencyCal = m_RfioLoopbackFrequencyFile.indices.Length;
                int numMechAttenCal = m_RfioLoopbackMechAttenFile.indices.Length;
                int numElecAttenCal = m_RfioLoopbackElecAttenFile.indices.Length;

                // Only these four files must have entries. The second electrical attenuator file
                // and the preamp flatness file are not checked here, even though the loopback
                // builder reads them.
                if (numFlatnessCal == 0 || numFrequencyCal == 0 || numMechAttenCal == 0 || numElecAttenCal == 0)
                {
                    //Compensation should be turned off.
                    m_RFIOLoopbackCorrections = false;
                }

                return m_RFIOLoopbackCorrections;
            }
        }

        /// <summary>
        /// Set by SystemTemperatureRowChanged from row 1. GetFlatnessPoint and GetCalFlatnessPoints
        /// read it at call time, so a temperature change affects the next point lookup without
        /// rebuilding Flatness.
        /// </summary>
        public virtual double CurrentTemperature
        {
            get { return m_CurrentTemperature; }
            set
            {
                if (m_CurrentTemperature != value)
                {
                    m_CurrentTemperature = value;
                }
            }
        }

        /// <summary>
        /// Turn ON/OFF the use of the original Cal or WBIF SA or higher band Calibrator
        /// </summary>
        public bool UseHighBandTempComp
        {
            // Write-only. Init forces it false when AlignHighBandPaths is false, and the value is
            // copied into every TemperatureCompensation and every RFFlatnessCorrectionKey built
            // afterwards.
            set { m_UseHighBandCalibrator = value; }
        }

        public double ACCouplingCorner
        {
            get { return m_ACCouplingCorner; }
            set
            {
                if (m_ACCouplingCorner != value)
                {
                    m_ACCouplingCorner = value;
                }
            }
        }

        public double ACCoupling4800MHz
        {
            get { return m_ACCoupling4800MHz; }
            set 
            {
                if (value != m_ACCoupling4800MHz)
                {
                    m_ACCoupling4800MHz = value;
                }
            }
        }

        public double LowFreqForDataBucket
        {
            get { return m_LowFreqForDataBucket; }
        }

        public DataBucket.LowFreqMeasurePosition LowFreqMeasurePosition
        {
            get { return m_LowFreqMeasurePosition; }
            set { m_LowFreqMeasurePosition = value; }
        }

        /////////////////////////////////////////////////////////////////
        // Standard methods
        /////////////////////////////////////////////////////////////////
        
        public override void Bind(HardwareManager hwMgr)
        {
            // The manager is kept for Init, which reads the hardware names from it before building
            // the flatness pieces.
            m_hardwareManagerRef = hwMgr;

            base.Bind(hwMgr);



            // Each optional single-value calibration file gets only a change handler, and its
            // value is not read here. The related fields stay at their defaults until the file
            // raises ItemChanged. A file that GetCalFile does not return as a BasicCalFile is
            // skipped without error.
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("ACCouplingCorner") as BasicCalFile;
            if (calFile != null) 
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ACCouplingCornerRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("ACCoupling4800MHz") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ACCoupling4800MHzRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("TempAtTimeOfFlatness") as BasicCalFile;

            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(TemperatureAtTimeOfFlatnessRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("SystemTemperature") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SystemTemperatureRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("LowFreqDataBucket") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(LowFreqDataBucketRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("TempAtTimeOfFlatnessMixingMode") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(TemperatureAtTimeOfFlatnessMixingModeRowChanged);
            }

            // Any change to RF flatness runs RFFlatnessValuesRowChanged, which empties both the
            // correction cache and the flatness pieces table.
            FlatnessCalFile rfFlatcalFile = (AlignDataFactory.Instance.GetCalFile("RFFlatness") as FlatnessCalFile);
            if (rfFlatcalFile != null)
            {
                rfFlatcalFile.ItemChanged += new FlatnessCalFile.ItemChangedEventHandler(RFFlatnessValuesRowChanged);
            }

            // The six loopback wrappers are built unconditionally. Whether a file is usable is
            // judged later from each wrapper's indices, in the RFIOLoopbackCorrections getter and
            // in the loopback builder.
            m_RfioLoopbackFlatnessFile = new CalFileSmartArray(AlignDataFactory.Instance.GetCalFile("RFIO_Loopback_Flatness") as BasicCalFile);
            m_RfioLoopbackFrequencyFile = new CalFileSmartArray(AlignDataFactory.Instance.GetCalFile("RFIO_Loopback_FreqConfig") as BasicCalFile);
            m_RfioLoopbackMechAttenFile = new CalFileSmartArray(AlignDataFactory.Instance.GetCalFile("RFIO_Loopback_MechAttenConfig") as BasicCalFile);
            m_RfioLoopbackElecAttenFile = new CalFileSmartArray(AlignDataFactory.Instance.GetCalFile("RFIO_Loopback_ElecAttenConfig") as BasicCalFile);
            m_RfioLoopbackElecAttenFile2 = new CalFileSmartArray(AlignDataFactory.Instance.GetCalFile("RFIO_Loopback_ElecAttenConfig2") as BasicCalFile);
            m_RfioLoopbackPreampFlatnessFile = new CalFileSmartArray(AlignDataFactory.Instance.GetCalFile("RFIO_Loopback_PreampFlatness") as BasicCalFile);

            // Lookups by name with as-casts, so a missing component, or one of a different type,
            // gives null instead of an exception.
            m_GainComp = hwMgr.GetHardware("GainCompensator") as GainCompensator;
            m_CalSignals = hwMgr.GetHardware("CalSignals") as CalSignals;
            m_RFIOControl = hwMgr.GetHardware("RFIOControl") as RFIOControl;
            if (m_RFIOControl == null)
            {
                //Disable RFIO Loopback Corrections
                m_RFIOLoopbackCorrections = false;
            }
            m_GainScheduler = hwMgr.GetHardware("GainScheduler") as GainScheduler;
            m_PAACompensator = hwMgr.GetHardware("EconomyPAACompensator") as EconomyPAACompensator;

            // PAA corrections follow the presence of the compensator. Init also checks
            // m_PAACompensator to decide whether to load the PAA tables, so Bind must run before
            // Init for PAA data to be loaded.
            if (m_PAACompensator != null)
            {
                m_PAACorrections = true;
            }
            else
            {
                m_PAACorrections = false;
            }
            m_PAASwitchGain = hwMgr.GetHardware("PAASwitchingGain") as HADS.SigAcq.PAASwitchingGain;
        }
        
        
        /// <summary>
        /// Loads the temperature-slope tables and PAA alignment data from calibration files,
        /// subscribes to their changes, and then builds the flatness pieces. It relies on Bind
        /// having set m_PAACompensator and m_hardwareManagerRef.
        /// </summary>
        public override void Init()
        {
            // AlignHighBandPaths is a public field and must be set before Init. When it is false,
            // the high-band calibrator default from the constructor is switched off.
            if (!AlignHighBandPaths)
            {
                UseHighBandTempComp = false;
            }

            string hashKey;
            List<int> indices;


            // Each table gets its change handler before its rows are read, so later file edits
            // keep the hashtable current through the matching RowChanged method.
            BasicCalFile flatteningTempSlopeCalFile = AlignDataFactory.Instance.GetCalFile("FlatnessTemperatureSlope") as BasicCalFile;

            if (flatteningTempSlopeCalFile != null)
            {
                flatteningTempSlopeCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(FlatnessTemperatureSlopeRowChanged);

                indices = flatteningTempSlopeCalFile.Indices;

                for (int i = 0; i < indices.Count; i++)
                {
                    if (indices[i] == 0)
                    {
                        hashKey = "DateTime";
                        m_FlatnessTempSlopeHT[hashKey] = flatteningTempSlopeCalFile[indices[i]];
                    }
                    else
                    {
                        hashKey = BandPathHashKey.BuildBandPathHashKey(indices[i]);
                        m_FlatnessTempSlopeHT[hashKey] = flatteningTempSlopeCalFile[indices[i]];
                    }
                }
            }

            flatteningTempSlopeCalFile = AlignDataFactory.Instance.GetCalFile("FlatnessTemperatureMixingModeSlope") as BasicCalFile;

            if (flatteningTempSlopeCalFile != null)
            {
                flatteningTempSlopeCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(FlatnessTemperatureSlopeMixingModeRowChanged);

                indices = flatteningTempSlopeCalFile.Indices;

                for (int i = 0; i < indices.Count; i++)
                {
                    // Row 0 of the mixing-mode slope file is skipped, and the other rows use
                    // integer keys, unlike the string keys of the plain slope table.
                    if (indices[i] != 0)
                    {
                        int mixingModeKey = BandPathHashKey.BuildMixingModePathHashKey(indices[i]);
                        m_FlatnessTempSlopeMixingModeHT[mixingModeKey] = flatteningTempSlopeCalFile[indices[i]];
                    }
                }
            }

            // The PAA slope table and the PAA alignment records are loaded only when Bind found
            // the PAA compensator. Without it, both stay empty and no PAA handler is attached.
            if (m_PAACompensator != null)
            {
                flatteningTempSlopeCalFile = AlignDataFactory.Instance.GetCalFile("FlatnessTemperatureSlopePAA") as BasicCalFile;

                if (flatteningTempSlopeCalFile != null)
                {
                    flatteningTempSlopeCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(FlatnessTemperatureSlopePAARowChanged);

                    indices = flatteningTempSlopeCalFile.Indices;

                    for (int i = 0; i < indices.Count; i++)
                    {
                        if (indices[i] == 0)
                        {
                            hashKey = "DateTime";
                        }
                        else
                        {
                            hashKey = BandPathHashKey.BuildBandPathHashKey(indices[i]);
                        }
                        m_FlatnessTempSlopePAAHT[hashKey] = flatteningTempSlopeCalFile[indices[i]];
                    }
                }
                // PAAAlignmentData is read by position i from 0 to Indices.Count - 1, not through
                // the values in Indices. Every 40 consecutive rows form one record, with fields in
                // PAACalDataInformationEnum order.
                flatteningTempSlopeCalFile = AlignDataFactory.Instance.GetCalFile("PAAAlignmentData") as BasicCalFile;

                if (flatteningTempSlopeCalFile != null)
                {
                    flatteningTempSlopeCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DeltaPAARowChanged);

                    for (int i = 0; i < flatteningTempSlopeCalFile.Indices.Count; i++)
                    {
                        // Example: i = 43 gives entry 1 and field 3, so the PreampOn_30dB value of
                        // the second record is set. Because i counts up from 0, field 0
                        // (Frequency) is reached first for each entry. That creates the record
                        // before its later fields look it up in PAACalDataList.
                        int entry = (i / (int)PAACalDataInformationEnum.ElementCount);
                        int field = i % (int)PAACalDataInformationEnum.ElementCount;
                        PAACalibrationDataInformation PAAAlignData;
                        if (field == 0)
                        {
                            PAAAlignData = new PAACalibrationDataInformation();
                            PAACalDataList.Add(PAAAlignData);
                        }
                        else
                        {
                            PAAAlignData = (PAACalibrationDataInformation)PAACalDataList[entry];
                        }
                        // Band and DACValue are truncated to int. Since field is i modulo 40, it
                        // is always between 0 and 39, and each of those values has its own case.
                        switch (field)
                        {
                            case (int)PAACalDataInformationEnum.Frequency:
                                PAAAlignData.Frequency = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.BandValue:
                                PAAAlignData.Band = ((int)flatteningTempSlopeCalFile[i]);
                                break;
                            case (int)PAACalDataInformationEnum.DACValue:
                                PAAAlignData.DACValue = ((int)flatteningTempSlopeCalFile[i]);
                                break;
                            case (int)PAACalDataInformationEnum.PreampOn_30dB:
                                PAAAlignData.PreampOn_30dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_0dB:
                                PAAAlignData.PreampOff_0dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_2dB:
                                PAAAlignData.PreampOff_2dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_4dB:
                                PAAAlignData.PreampOff_4dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_6dB:
                                PAAAlignData.PreampOff_6dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_8dB:
                                PAAAlignData.PreampOff_8dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_10dB:
                                PAAAlignData.PreampOff_10dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_12dB:
                                PAAAlignData.PreampOff_12dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_14dB:
                                PAAAlignData.PreampOff_14dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_16dB:
                                PAAAlignData.PreampOff_16dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_18dB:
                                PAAAlignData.PreampOff_18dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_20dB:
                                PAAAlignData.PreampOff_20dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_22dB:
                                PAAAlignData.PreampOff_22dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_24dB:
                                PAAAlignData.PreampOff_24dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_26dB:
                                PAAAlignData.PreampOff_26dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_28dB:
                                PAAAlignData.PreampOff_28dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_30dB:
                                PAAAlignData.PreampOff_30dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_32dB:
                                PAAAlignData.PreampOff_32dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_34dB:
                                PAAAlignData.PreampOff_34dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_36dB:
                                PAAAlignData.PreampOff_36dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_38dB:
                                PAAAlignData.PreampOff_38dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_40dB:
                                PAAAlignData.PreampOff_40dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_42dB:
                                PAAAlignData.PreampOff_42dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_44dB:
                                PAAAlignData.PreampOff_44dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_46dB:
                                PAAAlignData.PreampOff_46dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_48dB:
                                PAAAlignData.PreampOff_48dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_50dB:
                                PAAAlignData.PreampOff_50dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_52dB:
                                PAAAlignData.PreampOff_52dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_54dB:
                                PAAAlignData.PreampOff_54dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_56dB:
                                PAAAlignData.PreampOff_56dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_58dB:
                                PAAAlignData.PreampOff_58dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_60dB:
                                PAAAlignData.PreampOff_60dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_62dB:
                                PAAAlignData.PreampOff_62dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_64dB:
                                PAAAlignData.PreampOff_64dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_66dB:
                                PAAAlignData.PreampOff_66dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_68dB:
                                PAAAlignData.PreampOff_68dB = flatteningTempSlopeCalFile[i];
                                break;
                            case (int)PAACalDataInformationEnum.PreampOff_70dB:
                                PAAAlignData.PreampOff_70dB = flatteningTempSlopeCalFile[i];
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            if (m_hardwareManagerRef != null)
            {
                // The hardware names must be captured before BuildFlatnessMajorPaths, whose
                // IsPathValid checks read m_LHWONames. Without a hardware manager every path with
                // a Requires value is rejected.
                m_LHWONames = m_hardwareManagerRef.GetHardwareNames();
            }

            // Build the Flatness Pieces
            BuildFlatnessMajorPaths();
        }

        /// <summary>
        /// Throws NullReferenceException if Flatness has not been assigned yet.
        /// </summary>
        public bool ValidCorrection()
        {
            return m_Flatness.ValidCorrectionVector;
        }
        
        /// <summary>
        /// Writes four bool entries keyed by Name plus a suffix. For example, Name "FR" gives
        /// "FR_Flatness", "FR_Temperature", "FR_RFIOLoopback" and "FR_PAA". Hashtable.Add throws
        /// ArgumentException on an existing key, so one table cannot take this object's state
        /// twice. The loopback entry comes from the property getter, which may latch loopback off
        /// while saving.
        /// </summary>
        public override void SaveState(Hashtable stateTable)
        {
            StringBuilder sb = new StringBuilder();
                        
            sb.AppendFormat("{0}_Flatness", Name);
            stateTable.Add(sb.ToString(), FlatnessCorrections);
            // Replace rewrites the suffix in the same builder, so each key is built from the
            // previous one rather than formatted again.
            sb.Replace("_Flatness","_Temperature");
            stateTable.Add(sb.ToString(), TemperatureCorrections);
            sb.Replace("_Temperature", "_RFIOLoopback");
            stateTable.Add(sb.ToString(), RFIOLoopbackCorrections);
            sb.Replace("_RFIOLoopback", "_PAA");
            stateTable.Add(sb.ToString(), PAACorrections);
        }
        
        /// <summary>
        /// Restores only the keys that are present; a missing key leaves that correction unchanged.
        /// Values go through the toggle methods, so a saved loopback true has no effect without
        /// RFIOControl. A stored value that is not a bool throws InvalidCastException when unboxed.
        /// </summary>
        public override void RecallState(Hashtable stateTable)
        {
            StringBuilder sb = new StringBuilder();
                        
            sb.AppendFormat("{0}_Flatness", Name);
            if (stateTable.ContainsKey(sb.ToString()))
            {
                ToggleFlatnessCorrections((bool)stateTable[sb.ToString()]);
            }
            sb.Replace("_Flatness", "_Temperature");
            
            if (stateTable.ContainsKey(sb.ToString()))
            {
                ToggleTemperatureCompensation((bool)stateTable[sb.ToString()]);
            }

            sb.Replace("_Temperature", "_RFIOLoopback");

            if (stateTable.ContainsKey(sb.ToString()))
            {
                ToggleRFIOLoopbackCompensation((bool)stateTable[sb.ToString()]);
            }

            sb.Replace("_RFIOLoopback", "_PAA");

            if (stateTable.ContainsKey(sb.ToString()))
            {
                TogglePAACompensation((bool)stateTable[sb.ToString()]);
            }

            
        }

        /////////////////////////////////////////////////////////////////
        // Methods
        /////////////////////////////////////////////////////////////////

        public void ToggleFlatnessCorrections(bool arg)
        {
            if (m_FlatnessCorrections != arg)
            {
                m_FlatnessCorrections = arg;
            }
        }
        
        /// <summary>
        /// The parameterless toggles flip the current flag, while the bool overloads set it to the
        /// given value.
        /// </summary>
        public void ToggleFlatnessCorrections()
        {
            m_FlatnessCorrections = !m_FlatnessCorrections;
        }
        
        /// <summary>
        /// Both video shift toggles are empty, and VideoShiftCorrections reads true regardless of
        /// what is passed.
        /// </summary>
        public void ToggleVideoShiftCorrections(bool arg)
        {
        }
        
        public void ToggleVideoShiftCorrections()
        {
        }
        

        public void ToggleTemperatureCompensation(bool arg)
        {
            if (m_TemperatureCorrections != arg)
            {
                m_TemperatureCorrections = arg;

            }
        }
        
        public void ToggleTemperatureCompensation()
        {
            m_TemperatureCorrections = !m_TemperatureCorrections;
            
        }

        public void TogglePAACompensation(bool arg)
        {
            if (m_PAACorrections != arg)
            {
                m_PAACorrections = arg;
            }
        }

        public void TogglePAACompensation()
        {
            m_PAACorrections = !m_PAACorrections;
        }

        /// <summary>
        /// Without RFIOControl the flag stays unchanged, which after Bind means it stays false. The
        /// parameterless overload below follows the same rule.
        /// </summary>
        public void ToggleRFIOLoopbackCompensation(bool arg)
        {
            if (m_RFIOControl != null && m_RFIOLoopbackCorrections != arg)
            {
                m_RFIOLoopbackCorrections = arg;
            }
        }
        
        public void ToggleRFIOLoopbackCompensation()
        {
            if (m_RFIOControl != null)
            {
                m_RFIOLoopbackCorrections = !m_RFIOLoopbackCorrections;
            }
        }

        /// <summary>
        /// Maps the three image-shift options to their sweep types. ImageShiftFreq_None, and any
        /// value not listed, gives RGNormalSpectrum.
        /// </summary>
        private UserSweepTypeEnum MapImageShiftTypeToSweepType(ImageShiftFrequency imageShiftFrequency)
        {
            UserSweepTypeEnum sweepType = UserSweepTypeEnum.RGNormalSpectrum;
            switch (imageShiftFrequency)
            {
                case ImageShiftFrequency.ImageShiftFreq_10MHz:
                    sweepType = UserSweepTypeEnum.RGImageShift10MHz;
                    break;
                case ImageShiftFrequency.ImageShiftFreq_20MHz:
                    sweepType = UserSweepTypeEnum.RGImageShift20MHz;
                    break;
                case ImageShiftFrequency.ImageShiftFreq_30MHz:
                    sweepType = UserSweepTypeEnum.RGImageShift30MHz;
                    break;
                default:
                    // None value
                    break;
            }

            return sweepType;
        }

        /// <summary>
        /// This returns the Flatness point adjusted per the Flatness correction vector and the temperature
        /// slope correction based on the current temperature and the temperature at the time of the last flatness (\FlatnessTempSlope)).
        /// </summary>
        public double GetFlatnessPoint(double freq, MixFreqBandRouteSelectEnum band, bool dcCoupled, ImageShiftFrequency imageShiftType = ImageShiftFrequency.ImageShiftFreq_None)
        {
            FreqRespUtility frUtil = FreqRespUtility.Instance;

            // The flatness lists are copied into arrays on each call for DetermineValue, which
            // reads the amplitude at freq from the two arrays paired by position.
            double[] flatnessFreqs = m_Flatness.FrequencyList.ToArray();
            double[] flatnessAmps = m_Flatness.AmplitudeList.ToArray();
            //Returns 0 below the lowest frequency of the flatness correction table.
            double minFreq = 50000000;
            // Frequencies below 50 MHz return 0 before any term is computed, so the temperature,
            // PAA and AC-coupling terms do not apply there either.
            if (freq < minFreq)
            {
                return 0;
            }

            UserSweepTypeEnum sweepType = MapImageShiftTypeToSweepType(imageShiftType);

            double corrVal = frUtil.DetermineValue(flatnessFreqs, flatnessAmps, freq);
                                               
            // CurrentTemperature is read at call time, and PAACorrections and the mapped sweep
            // type are passed through to the CorrectionVector temperature methods.
            double offsetCorrVal = m_Flatness.GetTemperatureOffsetCompensation(CurrentTemperature, band, PAACorrections, sweepType);

            double slopeCorrVal = m_Flatness.GetTemperatureSlopeCompensation(CurrentTemperature, freq, band, PAACorrections, sweepType);

            double deltaPAACorVal = m_Flatness.GetDeltPAACompensation(freq, band);

            // The AC-coupling offset applies only when the path is not DC coupled and the band is
            // neither RFBand0 nor InvalidBand.
            if (!dcCoupled && band != MixFreqBandRouteSelectEnum.RFBand0 && band != MixFreqBandRouteSelectEnum.InvalidBand)
            {
                // If coupling is selected to AC in any RF and/or MW band, add this Offset compensation

                corrVal += ACCoupling4800MHz;
            }
            
            // Example: an interpolated value of 1.20 dB, offset 0.10, slope -0.05 and PAA delta
            // 0.02 on an AC-coupled RF band with ACCoupling4800MHz 0.30. The AC term first raises
            // corrVal to 1.50, and the total returned is 1.57.
            double totalCorrVal = corrVal + offsetCorrVal + slopeCorrVal + deltaPAACorVal;


            return totalCorrVal; 
        }

        /// <summary>
        /// Returns one corrected value per stored flatness frequency, in Flatness.FrequencyList
        /// order. Unlike GetFlatnessPoint it has no 50 MHz cutoff and uses the stored amplitudes
        /// directly rather than DetermineValue.
        /// </summary>
        public double[] GetCalFlatnessPoints(MixFreqBandRouteSelectEnum band, bool dcCoupled, ImageShiftFrequency imageShiftType = ImageShiftFrequency.ImageShiftFreq_None)
        {


            UserSweepTypeEnum sweepType = MapImageShiftTypeToSweepType(imageShiftType);

            double[] flatnessFreqs = m_Flatness.FrequencyList.ToArray();
            double[] flatnessAmps = m_Flatness.AmplitudeList.ToArray();

            // The offset term takes no frequency, so it is computed once. The slope and PAA terms
            // take the point's frequency and are evaluated inside the loop.
            double offsetCorrVal = m_Flatness.GetTemperatureOffsetCompensation(CurrentTemperature, band, PAACorrections, sweepType);

            double[] CorVal = new double[flatnessFreqs.Length];

            for (int pointCount = 0; pointCount < flatnessFreqs.Length; pointCount++)
            {
                double slopeCorrVal = m_Flatness.GetTemperatureSlopeCompensation(CurrentTemperature, flatnessFreqs[pointCount], band, PAACorrections, sweepType);

                double deltaPAACorVal = m_Flatness.GetDeltPAACompensation(flatnessFreqs[pointCount], band);

                CorVal[pointCount] = flatnessAmps[pointCount] + offsetCorrVal + slopeCorrVal + deltaPAACorVal;
                // Same AC-coupling rule as GetFlatnessPoint. It reads the field instead of the
                // property, and the value is the same.
                if (!dcCoupled && band != MixFreqBandRouteSelectEnum.RFBand0 && band != MixFreqBandRouteSelectEnum.InvalidBand)
                {
                    // If coupling is selected to AC in any RF and/or MW band, add this Offset compensation
                    CorVal[pointCount] = CorVal[pointCount] + m_ACCoupling4800MHz;
                }
            }

            return CorVal; 
        }

        /// <summary>
        /// Single-band wrapper. It builds one FreqRespBand with zeros for its other two constructor
        /// arguments and a one-element preamp array, then stores the result in Flatness. A single
        /// band also makes the result eligible for the correction cache.
        /// </summary>
        public virtual void GetRFFlatnessCorrection(FlatnessSignalRouteConfig flatnessSignalPathConfig,
        MixFreqBandRouteSelectEnum band, bool preamp)
        {
            List<FreqRespBand> bands = new List<FreqRespBand>();
                bool[] preamps = new bool[1];
                bands.Add(new FreqRespBand(band, 0, 0d));
                preamps[0] = preamp;
                
                Flatness = GenerateRFFlatnessCorrection(flatnessSignalPathConfig, bands, preamps);
        }

        /// <summary>
        /// Multi-band form. Unless AutoFeGainMode is set, preamps must have at least bands.Count
        /// entries. Results for more than one band are never cached.
        /// </summary>
        public virtual void GetRFFlatnessCorrection(FlatnessSignalRouteConfig flatnessSignalPathConfig,
                                                    IList<FreqRespBand> bands, bool[] preamps)
        {

                Flatness = GenerateRFFlatnessCorrection(flatnessSignalPathConfig, bands, preamps);
        }

        /// <summary>
        /// Builds the correction band by band. For each band it derives the preselector states, the
        /// route key and the reference key, and gathers the temperature slopes and temperatures.
        /// Then it returns a cached vector for a single band, or has FlatnessPieces fill the
        /// calibration-file vectors and adds loopback and temperature terms. After the loop, the
        /// vectors are parsed per active mixing mode into the final correction. The config passed
        /// in is modified (EAtten, FpSecondaryRf and the RF preselector fields).
        /// </summary>
        public virtual CorrectionVector GenerateRFFlatnessCorrection(FlatnessSignalRouteConfig flatnessSignalPathConfig, IList<FreqRespBand> bands, bool[] preamps)
        {
            CorrectionVector flatnessResult = new CorrectionVector();
            string eAtten;
            // previousBand starts as a copy of the first band, so for band 0 the previous and
            // current bands carry the same parameters. From the second band on, it holds a copy of
            // the band handled just before.
            FreqRespBand previousBand = new FreqRespBand();
            if (bands.Count > 0)
            {
                previousBand.CopyParameters(bands[0]);
            }
            
            // In auto front-end gain mode the electrical attenuator is forced off in the caller's
            // config and the label is "mech". Otherwise the label follows EAtten. The label only
            // decides, later, whether loopback correction runs without the preamp.
            if (flatnessSignalPathConfig.AutoFeGainMode)
            {
                eAtten = "mech";
                flatnessSignalPathConfig.EAtten = false;
            }
            else
            {
                if (flatnessSignalPathConfig.EAtten == true)
                {
                    eAtten = "elec";
                }
                else
                {
                    eAtten = "mech";
                }
            }
            // Input2 marks the secondary RF input, which causes the secondary and primary data to
            // be merged after parsing. Every other port clears the flag on the caller's config.
            if (flatnessSignalPathConfig.Port == SignalInput.Input2)
            {
                flatnessSignalPathConfig.FpSecondaryRf = true;
            }
            else
            {
                flatnessSignalPathConfig.FpSecondaryRf = false;
            }

            FreqRespBand currentFlatnessBand = null;
            RFFlatnessCorrectionKey corrKey = null;

            // These starting values are replaced for each band before they are used.
            bool currentPreselectorState = flatnessSignalPathConfig.Presel;

            bool currentPreSelectAbsentState = flatnessSignalPathConfig.PreselectorAbsent;

            for (int i = 0; i < bands.Count; i++)
            {
                // MixingModeType must be set per band here, because
                // ConfigureTemperatureCompensation keys its entries by band and
                // flatnessResult.MixingModeType. After the loop it holds the last band's mode
                // until the parse loop sets it per active mode.
                flatnessResult.MixingModeType = bands[i].SMixingMode;

                if (i > 0 && currentFlatnessBand != null)
                {
                    previousBand.CopyParameters(currentFlatnessBand);
                }

                currentFlatnessBand = bands[i];

                // RFBand0 always counts as preselected and never as preselector-absent. For other
                // bands, see ConfigurePreselectorState and ConfigurePreselectorAbsentState.
                currentPreselectorState = ConfigurePreselectorState(currentFlatnessBand.MixingBand, flatnessSignalPathConfig.Presel, flatnessSignalPathConfig.PreselectorAbsent);
                currentPreSelectAbsentState = ConfigurePreselectorAbsentState(currentFlatnessBand.MixingBand, flatnessSignalPathConfig.PreselectorAbsent);

                bool preamp = false;

                // In auto gain mode preamp stays false and preamps is not read, so the array may
                // be shorter than bands or hold any values.
                if (!flatnessSignalPathConfig.AutoFeGainMode)
                {
                    preamp = preamps[i];
                }

                try
                {

                    //Override the Temp Comp band selection calc if the band is UW7 or UW8. In this case, we need to override it and always use the
                    //UW band and NOT the cached value which is used just for other bands. This case is needed for band to band measurements when 
                    //FR seems to know that we have switched bands but doesn't recalculate the new temp comp and uses the value from the other band
                    bool specialCase = false;
                    // The special case needs SAtten together with UWBand7 or UWBand8. Any other
                    // band, or SAtten off, follows the normal reference-band rule.
                    if (flatnessSignalPathConfig.SAtten &&
                        ((currentFlatnessBand.MixingBand == MixFreqBandRouteSelectEnum.UWBand7) || (currentFlatnessBand.MixingBand == MixFreqBandRouteSelectEnum.UWBand8)))
                    {
                        //Turn on special case
                        specialCase = true;
                    }

                    string key;

                    // The route key identifies the exact path. In auto gain mode with a scheduler,
                    // it is the band plus the scheduler's band-path index for the gain level.
                    // Otherwise it is built from band, preselector state, preamp, EAtten, the
                    // low-band switch and the ULNP flag.
                    if (flatnessSignalPathConfig.AutoFeGainMode && m_GainScheduler != null)
                    {
                        // Build the key based on the AutoFeGain level
                        key = BandPathHashKey.BuildBandPathHashKey(currentFlatnessBand.MixingBand,
                                                        m_GainScheduler.GetBandPathIndex(flatnessSignalPathConfig.AutoFeGain));
                    }
                    else
                    {
                        // Build the key based on the preamp, preselector, and attenuator path
                        key = BandPathHashKey.BuildBandPathHashKey(currentFlatnessBand.MixingBand, currentPreselectorState,
                                                        preamp, flatnessSignalPathConfig.EAtten, flatnessSignalPathConfig.LowBandSwitchOff, flatnessSignalPathConfig.UlnpEnabled);
                    }


                    // All of these are assigned below on every path before they are used.
                    double refGainSlope = 0;
                    double refGainTemp = 0;
                    double refSlopeRefTemp = 0;
                    double currGainTemp = 0;
                    MixFreqBandRouteSelectEnum currentBandRouteSelected = MixFreqBandRouteSelectEnum.RFBand0;

                    // Normally the temperature reference is RFBand0 for RFBand0 and UWBand1 for
                    // every other band. The special case uses the band itself, so route and
                    // reference keys coincide.
                    if (specialCase)
                    {
                        // Use the current key for the ref band and path since we are turning the temp comp off to avoid band switching glitches
                        currentBandRouteSelected = currentFlatnessBand.MixingBand;
                    }
                    else
                    {
                        // this is te normal case
                        currentBandRouteSelected = ConfigureTemCompRefBandRoute(currentFlatnessBand.MixingBand);
                    }

                    string refKey;

                    // Built the same way as the route key but from the reference band. For
                    // example, a UWBand3 route with preamp off takes its reference gain slope from
                    // the UWBand1 path with the same flags.
                    if (flatnessSignalPathConfig.AutoFeGainMode && m_GainScheduler != null)
                    {
                        // Auto re gain key
                        refKey = BandPathHashKey.BuildBandPathHashKey(currentBandRouteSelected,
                                                        m_GainScheduler.GetBandPathIndex(flatnessSignalPathConfig.AutoFeGain));
                    }
                    else 
                    {
                        // Normal key
                        refKey = BandPathHashKey.BuildBandPathHashKey(currentBandRouteSelected, currentPreselectorState,
                                                        preamp, flatnessSignalPathConfig.EAtten, flatnessSignalPathConfig.LowBandSwitchOff, flatnessSignalPathConfig.UlnpEnabled);
                    }

                    // The slope of the gain vs. Temp cal for Reference Route
                    refGainSlope = m_GainComp.GetSystemGainTemperatureSlope(refKey);

                    // The conditions for the reference path gain 
                    MixFreqBandRouteSelectEnum curBand = currentFlatnessBand.MixingBand;

                    // For UWBand1 with the high-band calibrator off, the reference temperature is
                    // the flatness temperature under the route key. In every other case it is the
                    // gain compensator's system gain temperature for the reference band. The
                    // refSlopeRefTemp lookup that follows reads 0 when the reference key is
                    // missing.
                    refGainTemp = ConfigureRefSystGainTemp(flatnessSignalPathConfig, curBand, key,
                                                     currentBandRouteSelected, preamp, currentPreselectorState, currentPreSelectAbsentState);

                    // The slope of the flatness vs. Temp cal
                    refSlopeRefTemp = Convert.ToDouble(m_TempAtTimeOfFlatnessHT[refKey]);


                    // Now handle multiple sweeps
                    if (specialCase)
                    {
                        {
                            // In the special case, the gain slope and both reference temperatures
                            // are replaced by mixing-mode table values keyed by the band itself
                            // and its mixing mode. refGainTemp and refSlopeRefTemp then hold the
                            // same number.
                            int mixingModeKey = BandPathHashKey.BuildMixingModePathHashKey(currentBandRouteSelected, currentFlatnessBand.SMixingMode);

                            refGainSlope = m_GainComp.GetSystemGainTemperatureMixingModeSlope(mixingModeKey);
                            refGainTemp = Convert.ToDouble(m_TempAtTimeOfFlatnessMixingModeHT[mixingModeKey]);
                            refSlopeRefTemp = Convert.ToDouble(m_TempAtTimeOfFlatnessMixingModeHT[mixingModeKey]);
                        }
                    }
                    // The current gain temperature for the actual band. In the special case it is
                    // replaced below by the same mixing-mode flatness temperature, so all four
                    // temperatures come from one table entry.
                    currGainTemp = m_GainComp.GetTemperatureOfSystemGain(flatnessSignalPathConfig, currentFlatnessBand.MixingBand, preamp, currentPreselectorState, currentPreSelectAbsentState);

                    // Get temperature slope at sweep time
                    double slopeCorr;
                    slopeCorr = 0;
                    double slopeRefTemp = 0;
                    double systGainTempSlope = 0;

                    // Override currGainTemp and refGainTemp for scale (mixing mode sweeps)
                    if (specialCase)
                    {
                        {
                            // The key here uses curBand, which equals currentBandRouteSelected in
                            // the special case. It therefore reads the same entries as the block
                            // above.
                            int mixingModeKey = BandPathHashKey.BuildMixingModePathHashKey(curBand, currentFlatnessBand.SMixingMode);
                            slopeCorr = Convert.ToDouble(m_FlatnessTempSlopeMixingModeHT[mixingModeKey]);
                            slopeRefTemp = Convert.ToDouble(m_TempAtTimeOfFlatnessMixingModeHT[mixingModeKey]);
                            systGainTempSlope = m_GainComp.GetSystemGainTemperatureMixingModeSlope(mixingModeKey);
                            currGainTemp = Convert.ToDouble(m_TempAtTimeOfFlatnessMixingModeHT[mixingModeKey]);
                        }
                    }
                    else
                    {
                        slopeCorr = Convert.ToDouble(m_FlatnessTempSlopeHT[key]);
                        slopeRefTemp = Convert.ToDouble(m_TempAtTimeOfFlatnessHT[key]);
                        systGainTempSlope = m_GainComp.GetSystemGainTemperatureSlope(key);
                    }

                    // Only single-band requests use the cache. The key carries the route config,
                    // band, preamp, both preselector states, the loopback flag, every slope and
                    // temperature gathered above and both high-band flags. A hit depends on the
                    // key type's own equality over those values.
                    if (bands.Count == 1)
                    {
                        // Create the corrections key
                        corrKey = new RFFlatnessCorrectionKey(flatnessSignalPathConfig,
                                                                     currentFlatnessBand, preamp,
                                                                    currentPreselectorState, currentPreSelectAbsentState,
                                                                     RFIOLoopbackCorrections, slopeCorr, slopeRefTemp, currGainTemp,
                                                                     refGainTemp, systGainTempSlope, refGainSlope, refSlopeRefTemp, m_UseHighBandCalibrator, AlignHighBandPaths);

                        // Check to see if we already have this flatness answer in our
                        // table.
                        if (m_FlatnessCorrectionsHT.ContainsKey(corrKey))
                        {

                            //Good
                            flatnessResult = m_FlatnessCorrectionsHT[corrKey] as CorrectionVector;

                            if (m_PAACompensator != null)
                            {
                                // Clear runs before the ConfigurePAADelta call made by
                                // DoConfigureTemperatureCompensation below, because that method only
                                // appends. Without the clear, each cache hit would stack another
                                // copy of the same deltas.
                                flatnessResult.DeltaPAACompensation.Clear();
                            }

                            // The cached vector is the object stored in the table, so these calls
                            // change the stored entry itself. RefreshRFBands points it at the
                            // current bands, and the temperature step re-adds the PAA deltas
                            // cleared above. ConfigureTemperatureCompensation skips a band and
                            // mode already present, so the cached temperature entry keeps its
                            // first values.
                            flatnessResult.RefreshRFBands(bands);

                            DoConfigureTemperatureCompensation(flatnessResult, slopeCorr, slopeRefTemp, currGainTemp,
                                                               refGainTemp, systGainTempSlope, refGainSlope, refSlopeRefTemp,
                                                               currentFlatnessBand, flatnessSignalPathConfig, preamp, curBand, key);
                            // We're finished, lets get out of here.
                            return flatnessResult;
                        }
                    }

                    // correction file needs to be created.
                    flatnessSignalPathConfig.RfPreselFilterPath = RFPresel_BandLockEnum.None;

                    // The RF preselector fields on the caller's config are cleared before the
                    // search key is built, so FlatnessParameters always sees them reset, whatever
                    // the caller set.
                    flatnessSignalPathConfig.RfPreselected = false;

                    flatnessSignalPathConfig.RfPreselSecondInputSelected = false;

                    // The search key combines the route config with the band as an int, preamp,
                    // both preselector states, and the band's mixing mode and IF frequency.
                    FlatnessParameters searchKey = new FlatnessParameters(flatnessSignalPathConfig,
                                                                            (int)currentFlatnessBand.MixingBand,
                                                                            preamp,
                                                                            currentPreselectorState, currentPreSelectAbsentState,
                                                                            currentFlatnessBand.SMixingMode, currentFlatnessBand.SIFFrequency);

                    // FlatnessPieces fills the seven calibration-file vectors of flatnessResult
                    // for this band, also given the previous band. With several bands, the same
                    // vectors are passed on every iteration and parsed only after the loop.
                    FlatnessPieces.ConfigureRFFlatnessCompensation(searchKey, flatnessResult, previousBand, currentFlatnessBand,
                                                                        flatnessResult.ReferenceCalFileVector,
                                                                        flatnessResult.RelativeCalFileVector,
                                                                        flatnessResult.SecondaryReferenceCalFileVector,
                                                                        flatnessResult.SecondaryRelativeCalFileVector,
                                                                        flatnessResult.CouplingCalFileVector,
                                                                        flatnessResult.PortCorrectionCalFileVector,
                                                                        flatnessResult.IFPathCorrectionCalFileVector);

                    // When the output of a pair of power split is on, flatness correction must be carried.
                    if (flatnessSignalPathConfig.Port == SignalInput.Power_Split_1 ||
                        flatnessSignalPathConfig.Port == SignalInput.Power_Split_2 ||
                        flatnessSignalPathConfig.Port == SignalInput.Power_Split_3)
                    {
                        //grabs the appropriate RFIO Loopback flatness array and adds it to the FlatnessPoint object



                        if (RFIOLoopbackCorrections)
                        {
                            // Loopback data is added only for the three power-split ports, only
                            // while loopback corrections are available, and only with the preamp
                            // on or the "elec" label. A mechanical-attenuator path without preamp
                            // gets none.
                            if (preamp || eAtten.CompareTo("elec") == 0)
                            {
                                // The mechanical and electrical attenuator settings select the row
                                // of the loopback tables, and preamp selects which flatness file
                                // is read.
                                ConfigureRFIOLoopbackCompensation(flatnessResult,
                                    flatnessSignalPathConfig.MAttenSetting, flatnessSignalPathConfig.EAttenSetting, preamp);
                            }
                            // Right Now, there's no difference in flatness between elec and mech route.
                        }
                    }

                    // On the non-cached path, temperature and PAA terms are added once per band.
                    // Entries already present for the same band and mixing mode are skipped.
                    DoConfigureTemperatureCompensation(flatnessResult, slopeCorr, slopeRefTemp, currGainTemp,
                                                      refGainTemp, systGainTempSlope, refGainSlope, refSlopeRefTemp,
                                                      currentFlatnessBand, flatnessSignalPathConfig, preamp, curBand, key);
                }
                catch
                {
                    // A bare throw rethrows the same exception with its original stack trace.
                    throw;
                }
            }

            // Parse our the flatness correction
            foreach (UserSweepTypeEnum currentMixingModeType in flatnessResult.ActiveMixingModeTypes)
            {
                // MixingModeType is set before each pass, and the parse and
                // CreateFlatnessCorrection calls that follow run with that mode set on the vector.
                flatnessResult.MixingModeType = currentMixingModeType;
                // Order: reference, relative, coupling, then secondary reference and relative,
                // then the optional merge, optional port data, IF path, and finally
                // CreateFlatnessCorrection for the bands.
                ParseCalFileVector(flatnessResult, FlatnessCorrFactors.ReferenceData);
                ParseCalFileVector(flatnessResult, FlatnessCorrFactors.RelativeData);
                ParseCalFileVector(flatnessResult, FlatnessCorrFactors.CouplingData);
                ParseCalFileVector(flatnessResult, FlatnessCorrFactors.SecondaryReferenceData);
                ParseCalFileVector(flatnessResult, FlatnessCorrFactors.SecondaryRelativeData);
                // The merge runs after the secondary data are parsed and before the port and IF
                // data, so only the lists parsed so far are present when it runs.
                if (flatnessSignalPathConfig.FpSecondaryRf)
                {
                    flatnessResult.MergeSecondaryAndPrimary();
                }
                // Port data apply only to Power_Split_1 and Power_Split_3, while the loopback step
                // above covers all three power-split ports.
                if (flatnessSignalPathConfig.Port == SignalInput.Power_Split_1 ||
                    flatnessSignalPathConfig.Port == SignalInput.Power_Split_3)
                {
                    ParseCalFileVector(flatnessResult, FlatnessCorrFactors.PortData);
                }
                ParseCalFileVector(flatnessResult, FlatnessCorrFactors.IFPath);

                flatnessResult.CreateFlatnessCorrection(bands);

            }

            

            // corrKey is assigned only inside the loop when bands.Count == 1. With a single band
            // it is therefore non-null here, as exceptions raised in the loop are rethrown.
            if (bands.Count == 1)
            {
                // Check is Hash table is too large.
                if (m_FlatnessCorrectionsHT.Count >= FreqRespCompensator.MaxNumFlatnessVecton)
                {
                    // We have been sitting around too long. Clear all and wait
                    // untill we start to repeat measurements to fill Hash Table.
                    m_FlatnessCorrectionsHT.Clear();
                }

                // Add this correction to the table.
                if (!m_FlatnessCorrectionsHT.ContainsKey(corrKey))
                {
                    // Before this Add, the table is emptied once it holds 100 entries, so it never
                    // holds more than 100. The ContainsKey check avoids the ArgumentException
                    // Hashtable.Add throws on a duplicate key.
                    m_FlatnessCorrectionsHT.Add(corrKey, flatnessResult);
                }
            }

            // With several bands, the result is built fresh on every call and is not stored.
            return flatnessResult;
        }

        /// <summary>
        /// With a PAA compensator, this calls the overload that takes the PAA flatness and gain
        /// slopes for the route key, passing false for the ultra-low-noise flag, and then appends
        /// this band's PAA deltas. Without it, this calls the overload that receives UlnpEnabled
        /// and adds no PAA deltas.
        /// </summary>
        private void DoConfigureTemperatureCompensation(CorrectionVector theFlatness, double slopeCorr, double slopeRefTemp, double currentSystemGainTemp,
            double refSystGainTemp, double systGainTempSlope, double refSystGainSlope, double refSlopeRefTemp, FreqRespBand currentFlatnessBand, FlatnessSignalRouteConfig flatnessSignalPathConfig, bool preamp, MixFreqBandRouteSelectEnum currentBand, string key)
        {
            if (m_PAACompensator != null)
            {
                ConfigureTemperatureCompensation(theFlatness, slopeCorr, slopeRefTemp, currentSystemGainTemp,
                                               refSystGainTemp, systGainTempSlope, refSystGainSlope,
                                               refSlopeRefTemp, currentFlatnessBand.MixingBand, flatnessSignalPathConfig.Presel, preamp,
                                               flatnessSignalPathConfig.LowBandSwitchOff,
                                               Convert.ToDouble(m_FlatnessTempSlopePAAHT[key]),
                                               Convert.ToDouble(m_GainComp.GetSystemGainTemperatureSlopePAA(key)), false);
                // ConfigurePAADelta receives the attenuator settings, EAtten, AC coupling as
                // !DCCoupling, the low-band switch, the band and preamp. Of these, it uses the
                // band to pick records and preamp to pick the column.
                ConfigurePAADelta(theFlatness, flatnessSignalPathConfig.EAttenSetting, flatnessSignalPathConfig.MAttenSetting, flatnessSignalPathConfig.EAtten, !flatnessSignalPathConfig.DCCoupling, flatnessSignalPathConfig.LowBandSwitchOff, currentBand, preamp);
            }
            else
            {
                ConfigureTemperatureCompensation(theFlatness, slopeCorr, slopeRefTemp, currentSystemGainTemp,
                                                                   refSystGainTemp, systGainTempSlope, refSystGainSlope,
                                                                   refSlopeRefTemp, currentFlatnessBand.MixingBand, flatnessSignalPathConfig.Presel, preamp,
                                                                   flatnessSignalPathConfig.LowBandSwitchOff, flatnessSignalPathConfig.UlnpEnabled);
            }
        }
        private void MergeSecondaryFlatness(CorrectionVector flatness)
        {
            List<double> RefFreq = flatness.ReferenceCorrectionFreq;
            List<double> RefAmp = flatness.ReferenceCorrectionAmp;
        }

        /// <summary>
        /// Returns a PAACalDataInformationEnum position: 3 (PreampOn_30dB) with the preamp route, 9
        /// (PreampOff_10dB) without it. The result depends only on PreampRoute.
        /// </summary>
        private int GetIndex(Boolean PreampRoute, double AttenuatorValue) 
        {
            int index = 3;
            if (!PreampRoute)
            {
                index = 9;
            }
            return index;
        }
        /// <summary>
        /// Appends one PAACompensationPointInformation for each PAA record whose Band equals the
        /// band's enum value, taking its frequency and the delta column chosen by GetIndex.
        /// Example: a preamp-off request for a band with three records adds three points carrying
        /// each record's PreampOff_10dB value. Nothing is cleared first, so a reused vector must be
        /// cleared by the caller. The method returns true.
        /// </summary>
        public bool ConfigurePAADelta(CorrectionVector flatness, int EAttenSetting, int MAttenSetting, bool EAtten, bool Coupling, bool LowBandSwitchOff, MixFreqBandRouteSelectEnum band, bool preamp)
        {
            // Takes a typed snapshot of the records in list order.
            PAACalibrationDataInformation[] PAAAlignDataArray = (PAACalibrationDataInformation[])PAACalDataList.ToArray(typeof(PAACalibrationDataInformation));
            int index = GetIndex(preamp, MAttenSetting);
            ArrayList tmparray = new ArrayList();
            // Any finished PAA alignment flag is reset to false each time deltas are configured.
            if (m_PAASwitchGain.PAAAlignmentFinished == true)
            {
                m_PAASwitchGain.PAAAlignmentFinished = false;
            }
            for (int i = 0; i < PAAAlignDataArray.Length; i++)
            {
                PAACompensationPointInformation correction = new PAACompensationPointInformation();
                if (PAAAlignDataArray[i].Band == (int)(band))
                {
                    correction.Frequency = PAAAlignDataArray[i].Frequency;
                    correction.Band = PAAAlignDataArray[i].Band;
                    // GetIndex only returns 3 or 9, so through this overload only the
                    // PreampOn_30dB and PreampOff_10dB cases are taken.
                    switch (index)
                    {
                        // PAA AlignDataArray gives the delta not the negative correction. Hence addition not subtraction
                        case (int)PAACalDataInformationEnum.PreampOn_30dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOn_30dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_0dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_0dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_2dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_2dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_4dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_4dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_6dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_6dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_8dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_8dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_10dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_10dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_12dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_12dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_14dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_14dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_16dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_16dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_18dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_18dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_20dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_20dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_22dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_22dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_24dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_24dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_26dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_26dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_28dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_28dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_30dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_30dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_32dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_32dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_34dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_34dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_36dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_36dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_38dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_38dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_40dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_40dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_42dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_42dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_44dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_44dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_46dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_46dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_48dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_48dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_50dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_50dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_52dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_52dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_54dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_54dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_56dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_56dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_58dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_58dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_60dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_60dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_62dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_62dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_64dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_64dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_66dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_66dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_68dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_68dB;
                            break;
                        case (int)PAACalDataInformationEnum.PreampOff_70dB:
                            correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_70dB;
                            break;
                        default:
                            break;
                    }
                    tmparray.Add(correction);
                }
            }
            

            // Records for other bands add nothing, so a band with no PAA data leaves the vector's
            // deltas unchanged.
            if (tmparray.Count > 0)
            {
                flatness.DeltaPAACompensation.AddRange(tmparray);
            }
            
            return true;
        }

        /// <summary>
        /// RFBand0 never reports an absent preselector. Every other band passes the configured flag
        /// through.
        /// </summary>
        public virtual bool ConfigurePreselectorAbsentState(MixFreqBandRouteSelectEnum MixingBand, bool PreselectorAbsent)
        {
            bool preSelectAbsentState = false;

            if (MixingBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                preSelectAbsentState = false;
            }
            else
            {
                preSelectAbsentState = PreselectorAbsent;
            }

            return preSelectAbsentState;

        }

        /// <summary>
        /// RFBand0 is always preselected. Any other band with the preselector absent is not. Bands
        /// up to UWBand6 follow Presel, and bands above it are preselected. The UWBand6 comparison
        /// depends on the enum's numeric order. Example: UWBand3 with Presel false gives false, and
        /// UWBand7 with the preselector present gives true.
        /// </summary>
        public virtual bool ConfigurePreselectorState(MixFreqBandRouteSelectEnum MixingBand, bool Presel, bool PreselectorAbsent)
        {
            bool preSelectState = false;
            if (MixingBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                preSelectState = true;
            }
            else if (PreselectorAbsent)
            {
                preSelectState = false;
            }
            else if (MixingBand <= MixFreqBandRouteSelectEnum.UWBand6)
            {
                preSelectState = Presel;
            }
            else
            {
                preSelectState = true;
            }

            return preSelectState;

        }

        /// <summary>
        /// Every band other than RFBand0 uses UWBand1 as its temperature-compensation reference,
        /// including UWBand1 itself.
        /// </summary>
        public virtual MixFreqBandRouteSelectEnum ConfigureTemCompRefBandRoute(MixFreqBandRouteSelectEnum MixingBand)
        {
            MixFreqBandRouteSelectEnum refBandRoute = MixFreqBandRouteSelectEnum.RFBand0;

            if (MixingBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                refBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
            }
            else
            {
                refBandRoute = MixFreqBandRouteSelectEnum.UWBand1;
            }

            return refBandRoute;

        }

        /// <summary>
        /// For UWBand1 with the high-band calibrator off, the reference system gain temperature is
        /// the TempAtTimeOfFlatness value under the route key, or 0 if it is missing. Otherwise the
        /// gain compensator is asked for the reference band route, with the same preamp and
        /// preselector states.
        /// </summary>
        public virtual double ConfigureRefSystGainTemp(FlatnessSignalRouteConfig flatnessSignalPathConfig, MixFreqBandRouteSelectEnum curBand, string key, MixFreqBandRouteSelectEnum refBandRoute, bool Preamp, bool preselectorState, bool preselectorAbsentState)
        {
            double refSystGainTemp = 0;

            if (curBand == MixFreqBandRouteSelectEnum.UWBand1 && !m_UseHighBandCalibrator)
            {
                refSystGainTemp = Convert.ToDouble(m_TempAtTimeOfFlatnessHT[key]);
            }
            else
            {
                refSystGainTemp = m_GainComp.GetTemperatureOfSystemGain(flatnessSignalPathConfig, refBandRoute, Preamp, preselectorState, preselectorAbsentState);
            }

            return refSystGainTemp;


        }

        /// <summary>
        /// Uses the same int both as the record position and as the delta column. For example,
        /// index 5 reads record 5's PreampOff_2dB value. An index at or beyond the record count
        /// throws IndexOutOfRangeException, and an index above 39 leaves AmplitudeDelta unset. The
        /// method returns true.
        /// </summary>
        public bool ConfigurePAADelta(int index)
        {
            PAACalibrationDataInformation[] PAAAlignDataArray = (PAACalibrationDataInformation[])PAACalDataList.ToArray(typeof(PAACalibrationDataInformation));

            ArrayList tmparray = new ArrayList();

            int i = index;

            PAACompensationPointInformation correction = new PAACompensationPointInformation();

            correction.Frequency = PAAAlignDataArray[i].Frequency;
            correction.Band = PAAAlignDataArray[i].Band;
            switch (index)
            {
                // PAA AlignDataArray gives the delta not the negative correction. Hence addition not subtraction
                case (int)PAACalDataInformationEnum.PreampOn_30dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOn_30dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_0dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_0dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_2dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_2dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_4dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_4dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_6dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_6dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_8dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_8dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_10dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_10dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_12dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_12dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_14dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_14dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_16dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_16dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_18dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_18dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_20dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_20dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_22dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_22dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_24dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_24dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_26dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_26dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_28dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_28dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_30dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_30dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_32dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_32dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_34dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_34dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_36dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_36dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_38dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_38dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_40dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_40dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_42dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_42dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_44dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_44dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_46dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_46dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_48dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_48dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_50dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_50dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_52dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_52dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_54dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_54dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_56dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_56dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_58dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_58dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_60dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_60dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_62dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_62dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_64dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_64dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_66dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_66dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_68dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_68dB;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_70dB:
                    correction.AmplitudeDelta = PAAAlignDataArray[i].PreampOff_70dB;
                    break;
                default:
                    break;
            }

            tmparray.Add(correction);

            if (tmparray.Count > 0)
            {
                CorrectionVector flatness = new CorrectionVector();
                flatness.DeltaPAACompensation = tmparray;
            }

            return true;
        }

        public virtual bool AcCouplingExist() { return true; }

        /// <summary>
        /// Row 1 of the ACCoupling4800MHz file carries the value, and every other row is ignored.
        /// The new value is used by the next flatness point lookup.
        /// </summary>
        public virtual void ACCoupling4800MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double newValue = e.Value;
            if (index == 1)
            {
                ACCoupling4800MHz = newValue;

            }
        }

        /// <summary>
        /// Row 1 of the ACCouplingCorner file carries the value, and every other row is ignored.
        /// </summary>
        protected void ACCouplingCornerRowChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index == 1)
            {
                double newValue = e.Value;
                //Process changed value
                ACCouplingCorner = newValue;
            }
        }

        /// <summary>
        /// Stores every row under "DateTime" (row 0) or its band-path key. Reference-path rows are
        /// also copied into the per-band array that ConfigureTemperatureCompensation reads.
        /// </summary>
        protected void TemperatureAtTimeOfFlatnessRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double newValue = e.Value;
            string hashKey;
            if (index == 0)
            {
                hashKey = "DateTime";
            }
            else
            {
                hashKey = BandPathHashKey.BuildBandPathHashKey(index);
            }
            m_TempAtTimeOfFlatnessHT[hashKey] = newValue;

            // Check to see if this is a Reference Path.
            // This will give us the Temperature at the 
            // time of adjust per band for temperature 
            // compensation while doing Cal's
            if (((index - 1) % 4) == 0)
            {
                // Reference rows 1, 5, 9, ..., 41 fill slots 0 to 10. For example, row 13 goes to
                // slot (13 - 1) / 4 = 3.
                if (index < 44)
                {
                    m_TempAtTimeOfFlantessReferencePathPerBand[((index - 1) / 4)] = newValue;
                }
                else if (index > 200 && index < 250)
                {
                    // PreSel Bank B
                    int offset = 11;
                    // Second-bank rows start at 201. For example, row 205 lands in slot (205 -
                    // 201) / 4 + 11 = 12.
                    m_TempAtTimeOfFlantessReferencePathPerBand[((index - 201) / 4) + offset] = newValue;
                }
            }

        }

        /// <summary>
        /// Keeps m_FlatnessTempSlopeHT in step with file edits, using the same key rule as Init.
        /// The correction cache is not cleared here.
        /// </summary>
        protected void FlatnessTemperatureSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double newValue = e.Value;
            string hashKey;
            if (index == 0)
            {
                hashKey = "DateTime";
            }
            else
            {
                hashKey = BandPathHashKey.BuildBandPathHashKey(index);
            }
            m_FlatnessTempSlopeHT[hashKey] = newValue;
        }

        /// <summary>
        /// Same key rule as the plain slope handler, applied to the PAA slope table. It is attached
        /// only when Init found a PAA compensator.
        /// </summary>
        protected void FlatnessTemperatureSlopePAARowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double newValue = e.Value;
            string hashKey;
            if (index == 0)
            {
                hashKey = "DateTime";
            }
            else
            {
                hashKey = BandPathHashKey.BuildBandPathHashKey(index);
            }
            m_FlatnessTempSlopePAAHT[hashKey] = newValue;
        }

        /// <summary>
        /// Row 0 is ignored, matching how Init loads the mixing-mode slope file.
        /// </summary>
        protected void FlatnessTemperatureSlopeMixingModeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            if (index != 0)
            {
                double newValue = e.Value;
                int hashKey = BandPathHashKey.BuildMixingModePathHashKey(index);
                m_FlatnessTempSlopeMixingModeHT[hashKey] = newValue;
            }
        }

        /// <summary>
        /// Row 0 is ignored, and the rest use the same integer mixing-mode keys that
        /// GenerateRFFlatnessCorrection builds in its special case.
        /// </summary>
        protected void TemperatureAtTimeOfFlatnessMixingModeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            if (index != 0)
            {
                double newValue = e.Value;
                int hashKey = BandPathHashKey.BuildMixingModePathHashKey(index);
                m_TempAtTimeOfFlatnessMixingModeHT[hashKey] = newValue;
            }
        }

        /// <summary>
        /// Maps a changed row to a record and field with the same division as Init. For example,
        /// row 85 is record 2, field 5 (PreampOff_2dB). The row must fall within a record that Init
        /// already added to PAACalDataList.
        /// </summary>
        protected void DeltaPAARowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            int entry = (index / (int)PAACalDataInformationEnum.ElementCount);
            int field = index % (int)PAACalDataInformationEnum.ElementCount;
            PAAAlignData = new PAACalibrationDataInformation();
            // The record is fetched from PAACalDataList by position, and the switch writes the
            // changed field on it.
            PAAAlignData = (HADS.PAACalibrationDataInformation)PAACalDataList[entry];

            switch (field)
            {
                case (int)PAACalDataInformationEnum.Frequency:
                    PAAAlignData.Frequency = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.BandValue:
                    PAAAlignData.Band = ((int)e.Value);
                    break;
                case (int)PAACalDataInformationEnum.DACValue:
                    PAAAlignData.DACValue = ((int)e.Value);
                    break;
                case (int)PAACalDataInformationEnum.PreampOn_30dB:
                    PAAAlignData.PreampOn_30dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_0dB:
                    PAAAlignData.PreampOff_0dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_2dB:
                    PAAAlignData.PreampOff_2dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_4dB:
                    PAAAlignData.PreampOff_4dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_6dB:
                    PAAAlignData.PreampOff_6dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_8dB:
                    PAAAlignData.PreampOff_8dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_10dB:
                    PAAAlignData.PreampOff_10dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_12dB:
                    PAAAlignData.PreampOff_12dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_14dB:
                    PAAAlignData.PreampOff_14dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_16dB:
                    PAAAlignData.PreampOff_16dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_18dB:
                    PAAAlignData.PreampOff_18dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_20dB:
                    PAAAlignData.PreampOff_20dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_22dB:
                    PAAAlignData.PreampOff_22dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_24dB:
                    PAAAlignData.PreampOff_24dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_26dB:
                    PAAAlignData.PreampOff_26dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_28dB:
                    PAAAlignData.PreampOff_28dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_30dB:
                    PAAAlignData.PreampOff_30dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_32dB:
                    PAAAlignData.PreampOff_32dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_34dB:
                    PAAAlignData.PreampOff_34dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_36dB:
                    PAAAlignData.PreampOff_36dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_38dB:
                    PAAAlignData.PreampOff_38dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_40dB:
                    PAAAlignData.PreampOff_40dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_42dB:
                    PAAAlignData.PreampOff_42dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_44dB:
                    PAAAlignData.PreampOff_44dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_46dB:
                    PAAAlignData.PreampOff_46dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_48dB:
                    PAAAlignData.PreampOff_48dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_50dB:
                    PAAAlignData.PreampOff_50dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_52dB:
                    PAAAlignData.PreampOff_52dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_54dB:
                    PAAAlignData.PreampOff_54dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_56dB:
                    PAAAlignData.PreampOff_56dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_58dB:
                    PAAAlignData.PreampOff_58dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_60dB:
                    PAAAlignData.PreampOff_60dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_62dB:
                    PAAAlignData.PreampOff_62dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_64dB:
                    PAAAlignData.PreampOff_64dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_66dB:
                    PAAAlignData.PreampOff_66dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_68dB:
                    PAAAlignData.PreampOff_68dB = e.Value;
                    break;
                case (int)PAACalDataInformationEnum.PreampOff_70dB:
                    PAAAlignData.PreampOff_70dB = e.Value;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Row 1 of SystemTemperature becomes CurrentTemperature, which the next GetFlatnessPoint
        /// or GetCalFlatnessPoints call uses directly.
        /// </summary>
        protected void SystemTemperatureRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double newValue = e.Value;
            if (index == 1)
            {
                CurrentTemperature = newValue;
            }
        }

        /// <summary>
        /// Only row 1 of the LowFreqDataBucket file is used.
        /// </summary>
        protected void LowFreqDataBucketRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double newValue = e.Value;
            if (index == 1)
            {
                m_LowFreqForDataBucket = newValue;
            }
        }

        protected void RFFlatnessValuesRowChanged(object sender, FlatnessCalFileChangedEventArgs e)
        {
            //Flatness CalFile has been updated so we need
            // to clear our flatness table.
            if (m_FlatnessCorrectionsHT.Count > 0)
            {
                // The vector already held in Flatness is not touched. Only later correction
                // requests miss the cache and rebuild.
                m_FlatnessCorrectionsHT.Clear();
            }

            //Flatness CalFile has been updated so we need
            // to clear our flatness pieces Hash Table.
            FlatnessPieces.ClearFlatnessPiecesHT();
        }

        /// <summary>
        /// Splits an interleaved calibration vector into frequency and amplitude lists and appends
        /// them to the lists for that correction type. Example: [1e9, 0.5, 2e9, 0.7] gives
        /// frequencies [1e9, 2e9] and amplitudes [0.5, 0.7]. An odd-length or empty vector is
        /// skipped whole.
        /// </summary>
        protected void ParseCalFileVector(CorrectionVector correction, FlatnessCorrFactors flatnessType)
        {
            List<double> freqPoints = new List<double>();
            List<double> amplitudePoints = new List<double>();

            List<double> cal = correction.GetCalFileVector(flatnessType);
            if ((cal.Count % 2) != 0 || cal.Count == 0)
            {
                //Something is wrong with this cal vector, so exit
                return;
            }
            // Even positions are frequencies and odd positions are amplitudes, which is why the
            // length check above requires an even count.
            for (int i = 0; i < cal.Count; i += 2)
            {
                freqPoints.Add(cal[i]);
                amplitudePoints.Add(cal[i + 1]);
            }

            // The RF preselector types, and any type not listed, are parsed but discarded. The
            // other lists are appended to, not replaced.
            switch (flatnessType)
            {
                case FlatnessCorrFactors.ReferenceData:
                    correction.ReferenceCorrectionFreq.AddRange(freqPoints);
                    correction.ReferenceCorrectionAmp.AddRange(amplitudePoints);
                    break;
                case FlatnessCorrFactors.RelativeData:
                    correction.RelativeCorrectionFreq.AddRange(freqPoints);
                    correction.RelativeCorrectionAmp.AddRange(amplitudePoints);
                    break;
                case FlatnessCorrFactors.CouplingData:
                    correction.CouplingCorrectionFreq.AddRange(freqPoints);
                    correction.CouplingCorrectionAmp.AddRange(amplitudePoints);
                    break;
                case FlatnessCorrFactors.PortData:
                    correction.PortCorrectionFreq.AddRange(freqPoints);
                    correction.PortCorrectionAmp.AddRange(amplitudePoints);
                    break;
                case FlatnessCorrFactors.IFPath:
                    correction.IFPathCorrectionFreq.AddRange(freqPoints);
                    correction.IFPathCorrectionAmp.AddRange(amplitudePoints);
                    break;
                case FlatnessCorrFactors.SecondaryReferenceData:
                    correction.SecondaryReferenceCorrectionFreq.AddRange(freqPoints);
                    correction.SecondaryReferenceCorrectionAmp.AddRange(amplitudePoints);
                    break;

                case FlatnessCorrFactors.SecondaryRelativeData:
                    correction.SecondaryRelativeCorrectionFreq.AddRange(freqPoints);
                    correction.SecondaryRelativeCorrectionAmp.AddRange(amplitudePoints);
                    break;
                //Do nothing here, we don't use these 
                case FlatnessCorrFactors.RFPreselThruPathData:
                case FlatnessCorrFactors.RFPreselRefEAttenData:
                case FlatnessCorrFactors.RFPreselRelEAttenData:
                case FlatnessCorrFactors.RFPreselRBandCompensationData:
                default:
                    break;
            }


        }

        /// <summary>
        /// Adds one TemperatureCompensation per band and mixing mode, and a second call for the
        /// same pair returns early, so the first values stay. Calibrator drift and temperature come
        /// from the 50 MHz calibrator for RFBand0 and from the 4800 one for every other band.
        /// External mixer bands get 0 for TempFlatBxNorm, TempOffsetB1Norm and TempOffsetBxNorm.
        /// This is the overload that honours the ultra-low-noise flag.
        /// </summary>
        protected void ConfigureTemperatureCompensation(CorrectionVector flatness, double slopeCorr, double slopeRefTemp,
                                                      double systGainTemp, double refSystGainTemp, double systGainTempSlope,
                                                      double refSystGainTempSlope, double refSlopeRefTemp,
                                                      MixFreqBandRouteSelectEnum mixingBand, bool preselectedTempComp,
                                                      bool preampTempComp, bool lowNoiseTempComp, bool ultraLowNoiseTempComp)
        {
            int key = BandPathHashKey.BuildMixingModePathHashKey(mixingBand, flatness.MixingModeType);

            if (flatness.TempCompensation.ContainsKey(key))
            {
                //Already have this temp comp calculation, do not add again
                return;
            }

            // The two PAA slope arguments are passed as 0, because this overload takes no PAA
            // data.
            TemperatureCompensation temperatureComp = new TemperatureCompensation(slopeCorr, slopeRefTemp,
                                                                      systGainTempSlope,
                                                                      systGainTemp,
                                                                      refSystGainTempSlope, refSystGainTemp, 
                                                                       refSlopeRefTemp, mixingBand, preselectedTempComp,
                                                                      preampTempComp, lowNoiseTempComp, 0, 0, ultraLowNoiseTempComp);

            // If both flags are set, we need to flag to the temp
            temperatureComp.HighBandCalibrator = m_UseHighBandCalibrator;
            // AlignedHighBand is only ever set to true here. Otherwise it keeps the value the
            // TemperatureCompensation constructor gives it.
            if (AlignHighBandPaths)
            {
                temperatureComp.AlignedHighBand = true;
            }

            if (mixingBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                temperatureComp.DriftOfCalibrator = m_CalSignals.Cal50MHzDriftDBperDegC;
                temperatureComp.TempAtTimeOfCalibratorAdjust = m_CalSignals.Cal50MHzTemperature;
            }
            else
            {
                temperatureComp.TempAtTimeOfCalibratorAdjust = m_CalSignals.Cal4800Temperature;
                temperatureComp.DriftOfCalibrator = m_CalSignals.Cal4800DriftDBperDegC;
            }


            if (!ExternalMixLo.IsExtMixBand(mixingBand))
            {

                if (ultraLowNoiseTempComp)
                {
                    //Read the 2nd presel compensation settings from CalFiles
                    int presel2ndBankOffset = 11;
                    // Ultra-low-noise routes read the second preselector bank, so the
                    // reference-temperature slot and both band offsets shift by 11. For example, a
                    // band with enum value 2 reads slot 13, and the band 1 offset comes from
                    // UWBand1 + 11.
                    temperatureComp.TempFlatBxNorm = m_TempAtTimeOfFlantessReferencePathPerBand[((int)mixingBand + presel2ndBankOffset)];
                    temperatureComp.TempOffsetB1Norm = m_GainComp.GetTcOffsetBxNorm(MixFreqBandRouteSelectEnum.UWBand1 + presel2ndBankOffset);
                    temperatureComp.TempOffsetBxNorm = m_GainComp.GetTcOffsetBxNorm(mixingBand + presel2ndBankOffset);
                }
                else
                {
                    temperatureComp.TempFlatBxNorm = m_TempAtTimeOfFlantessReferencePathPerBand[((int)mixingBand)];
                    temperatureComp.TempOffsetB1Norm = m_GainComp.GetTcOffsetBxNorm(MixFreqBandRouteSelectEnum.UWBand1);
                    temperatureComp.TempOffsetBxNorm = m_GainComp.GetTcOffsetBxNorm(mixingBand);
                }
            }
            else
            {
                temperatureComp.TempFlatBxNorm = 0;
                temperatureComp.TempOffsetB1Norm = 0;
                temperatureComp.TempOffsetBxNorm = 0;
            }

            // The early ContainsKey return keeps this Add from meeting a duplicate key.
            flatness.TempCompensation.Add(key, temperatureComp);
        }
        /// <summary>
        /// PAA variant of the overload above. With a PAA compensator it passes the PAA gain and
        /// flatness slopes and false for ultra-low noise. Otherwise it passes 0 for both PAA slopes
        /// and passes ultraLowNoiseTempComp through. It always reads the first preselector bank for
        /// the TempFlatBxNorm, TempOffsetB1Norm and TempOffsetBxNorm values.
        /// </summary>
        protected void ConfigureTemperatureCompensation(CorrectionVector flatness, double slopeCorr, double slopeRefTemp,
                                              double systGainTemp, double refSystGainTemp, double systGainTempSlope,
                                              double refSystGainTempSlope, double refSlopeRefTemp,
                                              MixFreqBandRouteSelectEnum mixingBand, bool preselectedTempComp,
                                              bool preampTempComp, bool lowNoiseTempComp, double slopeCorrPAA, double systGainTempSlopePAA, bool ultraLowNoiseTempComp)
        {
            int key = BandPathHashKey.BuildMixingModePathHashKey(mixingBand, flatness.MixingModeType);

            if (flatness.TempCompensation.ContainsKey(key))
            {
                //Already have this temp comp calculation, do not add again
                return;
            }
            TemperatureCompensation temperatureComp;

            // The compensator check here repeats the one in DoConfigureTemperatureCompensation, so
            // when called from there with a compensator present the PAA branch is taken.
            if (m_PAACompensator != null)
            {
                temperatureComp = new TemperatureCompensation(slopeCorr, slopeRefTemp,
                                                                             systGainTempSlope,
                                                                             systGainTemp,
                                                                             refSystGainTempSlope, refSystGainTemp, refSlopeRefTemp, mixingBand, preselectedTempComp,
                                                                             preampTempComp, lowNoiseTempComp, systGainTempSlopePAA, slopeCorrPAA, false);
            }
            else
            {
                temperatureComp = new TemperatureCompensation(slopeCorr, slopeRefTemp,
                                                                             systGainTempSlope,
                                                                             systGainTemp,
                                                                             refSystGainTempSlope, refSystGainTemp, refSlopeRefTemp, mixingBand, preselectedTempComp,
                                                                             preampTempComp, lowNoiseTempComp, 0, 0, ultraLowNoiseTempComp);
            }

            // If both flags are set, we need to flag to the temp
            temperatureComp.HighBandCalibrator = m_UseHighBandCalibrator;
            if (AlignHighBandPaths)
            {
                temperatureComp.AlignedHighBand = true;
            }

            if (mixingBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                temperatureComp.DriftOfCalibrator = m_CalSignals.Cal50MHzDriftDBperDegC;
                temperatureComp.TempAtTimeOfCalibratorAdjust = m_CalSignals.Cal50MHzTemperature;
            }
            else
            {
                temperatureComp.TempAtTimeOfCalibratorAdjust = m_CalSignals.Cal4800Temperature;
                temperatureComp.DriftOfCalibrator = m_CalSignals.Cal4800DriftDBperDegC;
            }


            if (!ExternalMixLo.IsExtMixBand(mixingBand))
            {
                temperatureComp.TempFlatBxNorm = m_TempAtTimeOfFlantessReferencePathPerBand[((int)mixingBand)];
                temperatureComp.TempOffsetB1Norm = m_GainComp.GetTcOffsetBxNorm(MixFreqBandRouteSelectEnum.UWBand1);
                temperatureComp.TempOffsetBxNorm = m_GainComp.GetTcOffsetBxNorm(mixingBand);
            }
            else
            {
                temperatureComp.TempFlatBxNorm = 0;
                temperatureComp.TempOffsetB1Norm = 0;
                temperatureComp.TempOffsetBxNorm = 0;
            }

            flatness.TempCompensation.Add(key, temperatureComp);
        }

        /// <summary>
        /// Adds the RFIO loopback flatness correction for the given attenuator settings to the flatness vector.
        /// </summary>
        protected void ConfigureRFIOLoopbackCompensation(CorrectionVector theFlatness, int mechAttValue, int elecAttValue, bool preamp)
        {
            // The finally block appends freqVals and ampVals to the vector. They stay empty on
            // every early return, and hold only what was gathered if an exception interrupts the
            // filling. Exceptions are caught and not rethrown.
            List<double> freqVals = new List<double>();
            List<double> ampVals = new List<double>();

                try
                {
                    // Read in the number of configured points for each cal file.
                    int numFrequencyCal = m_RfioLoopbackFrequencyFile.indices.Length;
                    // Point counts per file. numFrequencyCal is also the length of one flatness
                    // row.
                    int numMechAttenCal = m_RfioLoopbackMechAttenFile.indices.Length;
                    int numElecAttenCal = m_RfioLoopbackElecAttenFile.indices.Length;
                    int numElecAttenCal2 = m_RfioLoopbackElecAttenFile2.indices.Length;

                    // The mechanical search starts at position 1, so position 0 of the mechanical
                    // file is never compared. With no match the method returns and nothing is
                    // added.
                    int mechIndex = -1;
                    for (int i = 1; i < numMechAttenCal; i++)
                    {
                        if (mechAttValue == m_RfioLoopbackMechAttenFile[i])
                        {
                            mechIndex = i;
                            break;
                        }
                    }

                    //If we can't find the mechanical attenuator vaule then we are done.
                    if (mechIndex == -1)
                        return;

                    //Deal with elecIndex2

                    double[] allElecAtten = new double[numElecAttenCal];
                    // Builds the electrical attenuator axis. Where both files have a position, it
                    // is kept only if they agree, and positions beyond the second file are all
                    // kept. Example: file 1 [0, 2, 4, 6] and file 2 [0, 3, 4] drop position 1,
                    // giving [0, 4, 6].
                    int numElec = 0;
                    for (int i = 0; i < numElecAttenCal; i++)
                    {
                        if (i < numElecAttenCal2)//We won't exceed the array size because this operation wont't occur until the final condition
                        {
                            if (m_RfioLoopbackElecAttenFile[i] == m_RfioLoopbackElecAttenFile2[i])
                            {
                                allElecAtten[numElec] = m_RfioLoopbackElecAttenFile[i];
                                numElec++;    
                            }                            
                        }
                        else
                        {
                            allElecAtten[numElec] = m_RfioLoopbackElecAttenFile[i];
                            numElec++;
                        }
                    }
                    // Trims the axis to the numElec settings actually kept.
                    double[] tempE = new double[numElec];
                    for (int i = 0; i < numElec; i++)
                    {
                        tempE[i] = allElecAtten[i];
                    }
                    //The Preamp attenuator has first preference.
                    int ElecAtt = elecAttValue;
                    // The requested setting is remapped through the second file at the first
                    // position where it appears in the first file. With the example above, a
                    // request for 4 stays 4 and finds index 1. A request for 2 becomes 3, which is
                    // not on the axis, so elecIndex stays -1.
                    for (int i = 0; i < numElecAttenCal; i++)
                    {
                        if (elecAttValue == m_RfioLoopbackElecAttenFile[i])
                        {
                            if (i < numElecAttenCal2)
                            {
                                ElecAtt = (int)m_RfioLoopbackElecAttenFile2[i];
                            }
                            break;
                        }
                    }

                    // Search for configured electrical attenuator setting
                    int elecIndex = -1;
                    for (int i = 0; i < numElec; i++)
                    {
                        if (ElecAtt == tempE[i])
                        {
                            elecIndex = i;
                            break;
                        }
                    }

                    // No configured electrical attenuator setting and no preamp, so we are done
                    if ((elecIndex == -1) && (!preamp))
                        return;


                    //Copy the correct rows from the Flatness file
                    double[] flatnessVals = new double[numFrequencyCal];
                    // The flatness table is laid out mechanical setting outermost, then electrical
                    // setting, then frequency. Example: 10 frequencies, 3 electrical settings,
                    // mechIndex 2 and elecIndex 1 read positions 70 to 79. With the preamp on, the
                    // electrical axis is skipped and mechIndex 2 reads positions 20 to 29 of the
                    // preamp file.
                    int[] lookupFlatIndex = new int[numFrequencyCal];
                    for (int i = 0; i < numFrequencyCal; i++)
                    {
                        if (preamp)
                        {
                            lookupFlatIndex[i] = i + (mechIndex * numFrequencyCal);
                        }
                        else
                        {
                            lookupFlatIndex[i] = i + (elecIndex * numFrequencyCal) + (mechIndex * numElec * numFrequencyCal);
                        }
                    }
                    CalFileSmartArray tempArray;
                    // With the preamp on, the preamp flatness file is read even when no electrical
                    // setting matched, because its index does not use elecIndex.
                    if (preamp)
                    {
                        tempArray = m_RfioLoopbackPreampFlatnessFile;
                    }
                    else
                    {
                        tempArray = m_RfioLoopbackFlatnessFile;
                    }
                    for (int i = 0; i < lookupFlatIndex.Length; i++)
                    {
                        flatnessVals[i] = tempArray[lookupFlatIndex[i]];
                    }

                    // Frequencies are read through the frequency file's own indices, while the
                    // flatness rows are read at computed positions.
                    int[] indices = m_RfioLoopbackFrequencyFile.indices;
                    for (int i = 0; i < indices.Length; i++)
                    {
                        freqVals.Add(m_RfioLoopbackFrequencyFile[indices[i]]);
                    }

                    for (int i = 0; i < numFrequencyCal; i++)
                    {
                        ampVals.Add(flatnessVals[i]);
                    }
                    
                }
                catch
                {
                }
                finally
                {
                    theFlatness.RFIOLoopbackCorrectionFreq.AddRange(freqVals);
                    theFlatness.RFIOLoopbackCorrectionAmp.AddRange(ampVals);    
                }
                return;
        }

        /// <summary>
        /// Reads the flatness pieces XML from the directory above the install alignment data path,
        /// and registers pieces for every path and band that the hardware allows. Each
        /// FlatnessMajorPath element is deserialized, then its FlatnessPieces children are filtered
        /// by their Requires attribute and built once per band listed in Bands. Finally the keys of
        /// the shared pieces table are copied into an array and handed back to FlatnessPieces.
        /// </summary>
        protected virtual void BuildFlatnessMajorPaths()
        {
            // Each serializer is created once per call and reused for every element of its type.
            XmlSerializer pathSerializer = new XmlSerializer(typeof(FlatnessMajorPath));
            XmlSerializer piecesSerializer = new XmlSerializer(typeof(FlatnessPieces));

            //Create the XML document
            XmlDocument doc = new XmlDocument();
            // A null XmlResolver keeps the load from resolving external resources such as external
            // DTDs or entities.
            doc.XmlResolver = null;

            //Load the file from the install directory
            doc.Load(System.IO.Path.Combine(AlignDataFactory.Instance.getInstallAlignDataPath(), "..", "GenovaFlatnessPieces.xml"));

            //Get the list of Path elements
            XmlNodeList MajorPaths = doc.DocumentElement.SelectNodes("FlatnessMajorPath");
            // When there are no matching elements, numPaths stays 0 and only the key snapshot at
            // the end runs.
            int numPaths = 0;
            if (MajorPaths != null)
            {
                numPaths = MajorPaths.Count;
            }

            //Loop through all the path elements, deserializing them into memory
            XmlElement path;
            FlatnessMajorPath[] ArrayFlatnessPath = new FlatnessMajorPath[numPaths];
            XmlElement pieces;
            FlatnessPieces currentPiece;
            XmlNodeList nodelist;
            FlatnessParameters[] PiecesHtKeys;

            for (int i = 0; i < numPaths; i++)
            {
                path = MajorPaths.Item(i) as XmlElement;

                // The major path is deserialized before its Requires check, so ArrayFlatnessPath
                // holds every path. Only paths whose requirements hold contribute pieces.
                ArrayFlatnessPath[i] = pathSerializer.Deserialize(new XmlNodeReader(path)) as FlatnessMajorPath;
                
                if (IsPathValid(path.GetAttribute("Requires")))
                {
                    nodelist = path.SelectNodes("FlatnessPieces");

                    for (int j = 0; j < nodelist.Count; j++)
                    {
                        // Iterates through all FlatnessPieces nodes of this FlatnessMajorPath
                        pieces = nodelist.Item(j) as XmlElement;

                        if (IsPathValid(pieces.GetAttribute("Requires")))
                        {
                            // Bands is a '|'-separated list of band numbers, so "1|2|3" builds the
                            // piece three times. int.Parse throws FormatException on a non-numeric
                            // entry, and the exception leaves Init.
                            string[] bandIDs = pieces.GetAttribute("Bands").Split('|');
                            currentPiece = piecesSerializer.Deserialize(new XmlNodeReader(pieces)) as FlatnessPieces;

                            for (int piecesCount = 0; piecesCount < bandIDs.Length; piecesCount++)
                            {
                                int bandID = int.Parse(bandIDs[piecesCount]);

                                // Need to make a copy of our Major Path Flatness Params class instance so that we don't overwrite the previous band :CLONE
                                FlatnessParameters CloneCopyOfOldFlatnessParam =
                                    new FlatnessParameters(ArrayFlatnessPath[i].FlatnessParams);
                                CloneCopyOfOldFlatnessParam.Band = bandID;

                                // Each call receives its own parameter copy with Band set, and the
                                // built pieces end up in the table that FlatnessPieces holds.
                                currentPiece.BuildFlatnessPieces(CloneCopyOfOldFlatnessParam);
                            }
                        }
                    }
                }

            }


            // The key snapshot is taken after all pieces are built, so it covers the whole table
            // as it stands at the end of the build.
            PiecesHtKeys = new FlatnessParameters[FlatnessPieces.getFlatnessPiecesHT().Count];
            FlatnessPieces.getFlatnessPiecesHT().Keys.CopyTo(PiecesHtKeys, 0);
            FlatnessPieces.setFlatnessPiecesHTKeys(PiecesHtKeys);
        }

        /// <summary>
        /// Checks a '+'-separated list of requirements against the hardware names. A plain name
        /// needs some hardware name that contains it, a name with a leading '!' needs none to
        /// contain it, and all must hold. Example with names ["RFIO1", "GainScheduler"]:
        /// "RFIO+!PAA" is valid. Null or empty input is valid, and while m_LHWONames is null any
        /// other input is invalid.
        /// </summary>
        protected bool IsPathValid(string sReqValues)
        {
            bool theValidPath = true;

            //No required values to check
            if (sReqValues == null || sReqValues.Length == 0)
            {
                return theValidPath;
            }

            //Create a new array of required values to check
            string[] slReqValues = sReqValues.Split('+');

            //Create an array of flags made up of false values
            bool[] bFlags = new bool[slReqValues.Length];
            // Every requirement starts unmet, so a requirement that is never checked counts as
            // failed.
            for (int j = 0; j < slReqValues.Length; j++)
            {
                bFlags[j] = false;
            }

            //Get the Hardware Names
            if (m_LHWONames != null)
            {
                //Check each required value against the hardware names
                for (int j = 0; j < slReqValues.Length; j++)
                {
                    //Determine if the required value is a false HWName or a true HWName
                    //True: SwitchedLO 
                    //False: !SwitchedLO

                    //Get the required harware name
                    string sFoundHWName = slReqValues[j];

                    bool bFoundHWValue = false;
                    // bWantValue is true for a negated requirement. The flag below is set when the
                    // found state differs from it: found for a plain name, not found for a negated
                    // one.
                    bool bWantValue = false;

                    //False: !SwitchedLO
                    if (slReqValues[j].IndexOf("!") == 0)
                    {
                        //Requires this path if the hardware is absent
                        //Strip the negation from the Hardware Name
                        sFoundHWName = sFoundHWName.TrimStart(new char[] { '!' });
                        
                        bWantValue = true;
                    }

                    //Check all HW names to see if we have a match
                    int numHWNames = m_LHWONames.Length;

                    // A substring match, so a short requirement can match several longer hardware
                    // names.
                    for (int n = 0; n < numHWNames; n++)
                    {
                        if (m_LHWONames[n].Contains(sFoundHWName))
                        {
                            bFoundHWValue = true;
                            break;
                        }
                    }

                    //Determine if we have a match or no match
                    if (bFoundHWValue != bWantValue)
                    {
                        bFlags[j] = true;
                    }
                }
            }

            //Determine if all the hardware matches
            for (int j = 0; j < slReqValues.Length; j++)
            {
                // A logical AND over all flags, so a single unmet requirement makes the path
                // invalid.
                theValidPath = theValidPath && bFlags[j];
            }

            return theValidPath;
        }
        
        /// <summary>
        /// Field order of one PAA alignment record. The numeric values serve as positions within
        /// each 40-row group and as the column numbers used by ConfigurePAADelta. Frequency is 0,
        /// PreampOn_30dB is 3, PreampOff_0dB through PreampOff_70dB run from 4 to 39 in 2 dB steps,
        /// and ElementCount is 40.
        /// </summary>
        public enum PAACalDataInformationEnum
        {
            Frequency,
            BandValue,
            DACValue,
            PreampOn_30dB,
            PreampOff_0dB,
            PreampOff_2dB,
            PreampOff_4dB,
            PreampOff_6dB,
            PreampOff_8dB,
            PreampOff_10dB,
            PreampOff_12dB,
            PreampOff_14dB,
            PreampOff_16dB,
            PreampOff_18dB,
            PreampOff_20dB,
            PreampOff_22dB,
            PreampOff_24dB,
            PreampOff_26dB,
            PreampOff_28dB,
            PreampOff_30dB,
            PreampOff_32dB,
            PreampOff_34dB,
            PreampOff_36dB,
            PreampOff_38dB,
            PreampOff_40dB,
            PreampOff_42dB,
            PreampOff_44dB,
            PreampOff_46dB,
            PreampOff_48dB,
            PreampOff_50dB,
            PreampOff_52dB,
            PreampOff_54dB,
            PreampOff_56dB,
            PreampOff_58dB,
            PreampOff_60dB,
            PreampOff_62dB,
            PreampOff_64dB,
            PreampOff_66dB,
            PreampOff_68dB,
            PreampOff_70dB,
            /// <summary>
            /// ElementCount is the record length, not a field. Positions are taken modulo it, so
            /// the parsing switches never receive it.
            /// </summary>
            ElementCount
        }

    }
}
