/*
 * Computes amplitude corrections for external-mixer measurements by adding an IF flatness
 * correction, taken from calibration tables, a cable IF loss and, for the USB mixer models listed
 * in the switches, RF and IF corrections read from the shared external mixer USB object.
 * Calibration rows arrive through ItemChanged events that Bind subscribes to. The handlers write
 * the rows into fixed arrays (standard tables) or into dictionaries keyed by row (extended
 * tables), then mark them dirty. Both public correction methods first call BuildCorrectionCache,
 * which rebuilds a sorted list of points per IF type only when its source is dirty. Init must run
 * after Bind, because it reads the wideband route found there, and that route decides how the 160
 * MHz wide IF type is mapped.
 */
using System;
using System.Collections.Generic;
using Agilent.Common;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.ExternalMixing;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.RFModel;
namespace HADS
{
    [CompensatorType(CompensatorAttributeType.CompensatorType.ExternalMixCompensator, CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)]
    public class ExternalMixCompensator : CompensatorHw
    {
        /// <summary>Constructor</summary>
        /// <remarks>
        /// The configurstion object, the database and the hardware manager are
        /// bound in this or derived constructors.
        /// </remarks>
        /// <exception cref="HardwareException">
        ///   if an error occurs binding the hardware objects.
        /// </exception>
        public ExternalMixCompensator()
        {
            m_IF_Cor = 0.0;
            m_CableIFLossFp = 0.0;
            m_ExtMixUSBRfCor = 0.0;
            m_ExtMixUSBTempCor = 0.0;
            // Fifteen standard slots hold five IF groups of three points each, filled by
            // ExtMixIFParametersRowChanged and ExtMixIFFrequenciesRowChanged; the 140 table holds
            // the three DIF160 corrections.
            SIZEOFCORRECTIONSTABLE = 15;
            SIZEOFFREQUENCIESTABLE = 15;
            SIZEOF140CORRECTIONSTABLE = 3;
            // Expired starts raised, and the CableIFLossFp and Harmonic setters raise it again
            // whenever their value really changes.
            m_Expired = true;
            m_ReverseCorrection = false;
            m_LOFreq = 0;
            m_Harmonic = 0;
            m_NumPoints = 0;
            // Starting at 1 keeps the harmonic division in CalculateMixerCorrection neutral until
            // the LOOutMultiplier setter runs.
            m_LOOutMultiplier = 1;
            m_WBIF255Present = false;
            // Both dirty flags start raised, so the first correction call fills the cache from
            // whichever tables are active.
            m_StandardCorrectionsDirty = true;
            m_ExtendedCorrectionsDirty = true;
            // The standard tables stay active until the first row of ExtendedExtMixIFCorrections
            // arrives.
            m_UseExtendedCorrections = false;

            // Allocate arrays
            m_ExtMixIFCalCorrections = new double[SIZEOFCORRECTIONSTABLE];
            m_ExtMixIFCalFrequencies = new double[SIZEOFFREQUENCIESTABLE];
            m_ExtMix140IFCalCorrections = new double[SIZEOF140CORRECTIONSTABLE];

            // Allocate dictionaries of ExtMix correction data for use with the
            // ExtendedExtMix* cal files
            m_ExtendedExtMixIFTypes = new Dictionary<int, ExtMixIFTypes>();
            m_ExtendedExtMixIFFrequencies = new Dictionary<int, double>();
            m_ExtendedExtMixIFCorrections = new Dictionary<int, double>();

            // Allocate correction cache for use with both the standard 
            // ExtMix* cal files and the ExtendedExtMix* cal files
            m_CorrectionCache = new Dictionary<ExtMixIFTypes, SortedList<double, ExtMixCorrection>>();

            // The USB mixer object is a shared singleton, so its RF, IF and temperature
            // corrections follow whatever state it holds for the whole process.
            m_ExternalMixerUSB = ExternalMixerUSB.Instance;
        }

        public double CableIFLossFp
        {
            set
            {
                // Changes smaller than 0.0001 are dropped without raising Expired; going from 1.0
                // to 1.00005 keeps the old value.
                if (Math.Abs((double)(value - m_CableIFLossFp)) > 0.0001)
                {
                    m_CableIFLossFp = value;
                    m_Expired = true;
                }
            }
            get
            {
                return m_CableIFLossFp;
            }
        }

        public MixerSelection MixerID
        {
            set
            {
                m_MixerID = value;
            }
            get
            {
                return m_MixerID;
            }
        }

        public int NumPoints
        {
            set
            {
                m_NumPoints = value;
            }
            get
            {
                return m_NumPoints;
            }
        }
        /// <summary>
        /// Expired is raised only on a real change, so setting the same harmonic again leaves the
        /// flag alone.
        /// </summary>
        public int Harmonic
        {
            set
            {
                if (value != m_Harmonic)
                {
                    m_Harmonic = value;
                    m_Expired = true;
                }
            }
            get
            {
                return m_Harmonic;
            }
        }

        public double MinFreq
        {
            set
            {
                m_MinFreq = value;
            }
            get
            {
                return m_MinFreq;
            }
        }

        public double MaxFreq
        {
            set
            {
                m_MaxFreq = value;
            }
            get
            {
                return m_MaxFreq;
            }
        }

        /// <summary>
        /// Raised by the CableIFLossFp and Harmonic setters; this class never clears it, so a
        /// caller that reads it must reset it itself.
        /// </summary>
        public bool Expired
        {
            set
            {
                m_Expired = value;
            }
            get
            {
                return m_Expired;
            }
        }

        public bool ReverseCorrection
        {
            set
            {
                m_ReverseCorrection = value;
            }
            get
            {
                return m_ReverseCorrection;
            }
        }

        public double LOFreq
        {
            set
            {
                m_LOFreq = value;
            }
            get
            {
                return m_LOFreq;
            }
        }

        /// <summary>
        /// Write-only: each of the four X2 band routes selects a multiplier of 2, and every other
        /// route selects 1.
        /// </summary>
        public MixFreqBandRouteSelectEnum LOOutMultiplier
        {
            set
            {
                if (value == MixFreqBandRouteSelectEnum.ExMxBandX2 || value == MixFreqBandRouteSelectEnum.ExMxBandX2A
                    || value == MixFreqBandRouteSelectEnum.ExMxBandX2B
                    || value == MixFreqBandRouteSelectEnum.ExMxBandX2C)
                {
                    m_LOOutMultiplier = 2;
                }
                else
                {
                    m_LOOutMultiplier = 1;
                }

            }
        }

        /// <summary>
        /// Subscribes one handler to each of the six calibration files. A file that cannot be
        /// found, or is not a BasicCalFile, is skipped, so its table keeps its zeros or stays
        /// empty.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // Bind with Align Data Modify events
            BasicCalFile extMixIFParamsCalFile = AlignDataFactory.Instance.GetCalFile("ExtMixIFParameters") as BasicCalFile;
            if (extMixIFParamsCalFile != null)
            {
                extMixIFParamsCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ExtMixIFParametersRowChanged);
            }

            BasicCalFile extMixIFFreqsCalFile = AlignDataFactory.Instance.GetCalFile("ExtMixIFFrequencies") as BasicCalFile;
            if (extMixIFFreqsCalFile != null)
            {
                extMixIFFreqsCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ExtMixIFFrequenciesRowChanged);
            }

            BasicCalFile extMix140IFParamsCalFile = AlignDataFactory.Instance.GetCalFile("ExtMix140IFParameters") as BasicCalFile;
            if (extMix140IFParamsCalFile != null)
            {
                extMix140IFParamsCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ExtMix140IFParametersRowChanged);
            }

            BasicCalFile extendedExtMixIFTypesCalFile = AlignDataFactory.Instance.GetCalFile("ExtendedExtMixIFTypes") as BasicCalFile;
            if (extendedExtMixIFTypesCalFile != null)
            {
                extendedExtMixIFTypesCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ExtendedExtMixIFTypesRowChanged);
            }

            BasicCalFile extendedExtMixIFFreqsCalFile = AlignDataFactory.Instance.GetCalFile("ExtendedExtMixIFFrequencies") as BasicCalFile;
            if (extendedExtMixIFFreqsCalFile != null)
            {
                extendedExtMixIFFreqsCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ExtendedExtMixIFFrequenciesRowChanged);
            }

            BasicCalFile extendedExtMixIFCorrectionsCalFile = AlignDataFactory.Instance.GetCalFile("ExtendedExtMixIFCorrections") as BasicCalFile;
            if (extendedExtMixIFCorrectionsCalFile != null)
            {
                extendedExtMixIFCorrectionsCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ExtendedExtMixIFCorrectionsRowChanged);
            }

            // This may be null when no such hardware is registered; Init then leaves
            // m_WBIF255Present false.
            m_WBAifSignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as AifSignalRoute;
        }

        /// <summary>
        /// The flag is only ever set to true, and only here, so Bind has to come first for the
        /// 255/510 mapping to take effect.
        /// </summary>
        public override void Init()
        {
            if (m_WBAifSignalRoute is Aif255SignalRoute)
            {
                m_WBIF255Present = true;
            }
        }

        /// <summary>
        /// Computes the RF flatness correction at the center of the IF sweep,
        /// using the IF Type as an input
        /// </summary>
        /// <remarks>
        /// This method should only be called immediately after a local oscillator
        ///   frequency change. 
        ///   
        /// This method probably should be grouped with the ExtMixLoCalFreq*
        ///   getter methods, but was broken out here because it probably would
        ///   have required more significant refactoring of the existing
        ///   compensator methods.
        /// </remarks>
        /// <param name="rfFreq">RF frequency</param>
        public virtual double GetCenterRFFlatnessCorrection(Agilent.Physics.IFTypes ifType, double rfFreq, bool negativeMixing)
        {
            // A Single configuration is forced here, so with the 255 route present the wide IF
            // maps to DIF255, never to DIF510.
            ExtMixIFTypes extMixIFType = this.ConvertToExtMixIFType(ifType, AIFSignalRouteConfig.DualIFConfiguration.Single);
            // Assume that the center of the IF sweep is what is passed in the
            // rfFreq parameter
            double ifFreq = this.GetCenterIFFrequency(ifType, AIFSignalRouteConfig.DualIFConfiguration.Single);

            // The cache must be built before the lookups below, because
            // CalculateCenterIFCorrection indexes m_CorrectionCache by IF type.
            this.BuildCorrectionCache(false);

            // Get the IF correction for the center of the IF sweep
            m_IF_Cor = this.CalculateCenterIFCorrection(extMixIFType);

            // Get the frequency-dependent RF correction. For the center of the IF sweep,
            double mixerCorrection = this.CalculateMixerCorrection(rfFreq, ifFreq, ifFreq, negativeMixing);

            return mixerCorrection;

        }

        /// <summary>
        /// Calculates mixer corrections for both the IF and RF paths
        /// </summary>
        private double CalculateMixerCorrection(double rfFrequency, double ifFreq, double ifRefFreq, bool negativeMixing)
        {
            // The result is the sum m_IF_Cor + cable loss + USB RF + USB IF. With 0.5, 1.2, 2.0
            // and 0.1 it returns 3.8. For mixers outside the list, both USB terms are 0 and only
            // the first two terms remain.
            double extMixUSBIfCor;
            switch (this.m_MixerID)
            {
                case MixerSelection.ExternalU3751:
                case MixerSelection.ExternalU3751E06:
                case MixerSelection.ExternalU3751E11:
                case MixerSelection.ExternalU3751HotSwap:
                case MixerSelection.ExternalU3751E05:
                case MixerSelection.ExternalU3751E10:
                case MixerSelection.ExternalN5991E49:
                case MixerSelection.ExternalN5991E50:
                case MixerSelection.ExternalN5991E47:
                case MixerSelection.ExternalN5991E48:
                case MixerSelection.ExternalU3751E37:
                case MixerSelection.ExternalU3751E38:
                    // Integer division: harmonic 6 with an X2 band gives 3, harmonic 5 gives 2,
                    // and -5 gives -2, because C# truncates toward zero.
                    this.m_ExtMixUSBRfCor = this.m_ExternalMixerUSB.RfCorrectionAtFreq(rfFrequency, m_Harmonic / m_LOOutMultiplier, ifRefFreq, negativeMixing);
                    extMixUSBIfCor = this.m_ExternalMixerUSB.IFCorrectionAtIFFreq(ifFreq, ifRefFreq, rfFrequency, m_Harmonic / m_LOOutMultiplier, negativeMixing);
                    break;
                default:
                    this.m_ExtMixUSBRfCor = 0;
                    extMixUSBIfCor = 0;
                    break;
            }
            return m_IF_Cor + this.m_CableIFLossFp + m_ExtMixUSBRfCor + extMixUSBIfCor;
        }

        /// <summary>
        /// Uses the same mixer list as CalculateMixerCorrection. Other mixers get 0, and the value
        /// is also kept in m_ExtMixUSBTempCor.
        /// </summary>
        public double GetTempCompCorrection()
        {
            switch (m_MixerID)
            {
                case MixerSelection.ExternalU3751:
                case MixerSelection.ExternalU3751E06:
                case MixerSelection.ExternalU3751E11:
                case MixerSelection.ExternalU3751HotSwap:
                case MixerSelection.ExternalU3751E05:
                case MixerSelection.ExternalU3751E10:
                case MixerSelection.ExternalN5991E49:
                case MixerSelection.ExternalN5991E50:
                case MixerSelection.ExternalN5991E47:
                case MixerSelection.ExternalN5991E48:
                case MixerSelection.ExternalU3751E37:
                case MixerSelection.ExternalU3751E38:
                    this.m_ExtMixUSBTempCor = this.m_ExternalMixerUSB.MixerTempCorrection;
                    break;
                default:
                    this.m_ExtMixUSBTempCor = 0;
                    break;
            }
            return this.m_ExtMixUSBTempCor;
        }

        /// <summary>
        /// Computes the RF flatness correction for an individual IF sweep point,
        /// using the IF Type as an input
        /// </summary>
        /// <param name="ifType">IF Type for the sweep</param>
        /// <param name="pointIndex">Fast Sweep point index (starts at 1 for Fast Sweep 0)</param>
        /// <param name="rfFreq">RF frequency at which to determine the correction</param>
        public virtual double GetRFFlatnessCorrection(Agilent.Physics.IFTypes ifType, int pointIndex, 
                             double rfFreq, bool negativeMixing,
                             AIFSignalRouteConfig.DualIFConfiguration dualConfig, double loTargetIf)
        {
            // Unlike the center method, this uses the caller's dual configuration, so DIF510 can
            // be selected here.
            ExtMixIFTypes extMixIFType = this.ConvertToExtMixIFType(ifType, dualConfig);

            this.BuildCorrectionCache(false);

            bool reverseCorrection = false;

            // Spectrum reversal applies only for a positive harmonic with ReverseCorrection set; a
            // zero or negative harmonic never mirrors the IF.
            if ((m_Harmonic > 0) && m_ReverseCorrection)
            {
                reverseCorrection = true;
            }

            // Assume that the center of the IF sweep is what is passed in the
            // rfFreq parameter
            double centerIfFreq = this.GetCenterIFFrequency(extMixIFType);

            // Calculate the IF frequency for the current sweep point
            double ifFreq = centerIfFreq + System.Math.Abs(rfFreq - System.Math.Abs(m_LOFreq * m_Harmonic)) - loTargetIf;

            // Get the IF correction for the current IF frequency
            m_IF_Cor = this.CalculateIFCorrection(extMixIFType, ifFreq, reverseCorrection);
            // The RF passed on is the harmonic LO minus the target IF, not rfFreq; with the
            // numbers above it is 10e9 - 322.5e6 = 9.6775e9.
            double rfAtHarmonic = System.Math.Abs(m_LOFreq * m_Harmonic) - loTargetIf;
            double mixerCorrection = this.CalculateMixerCorrection(rfAtHarmonic, ifFreq, centerIfFreq, negativeMixing);
            
            return mixerCorrection;
        }

        /// <summary>
        /// Rows 1, 5, 9, 13 and 17, rows of 0 or below and rows above 20 are ignored. The remaining
        /// rows 2-4, 6-8, 10-12, 14-16 and 18-20 are packed into slots 0 to 14. For example, row 10
        /// becomes 10 - 2 = 8, then 7 (row above 5), then 6 (row above 9).
        /// </summary>
        protected void ExtMixIFParametersRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Convert to zero based
            int index = e.Index;
            double value = e.Value;

            if (index <= 0 || index == 1 || index == 5 || index == 9 || index == 13 || index == 17 || index > 20)
            {
                return;
            }

            int internalIndex = index - 2;

            if (index > 5)
            {
                internalIndex--;
            }
            if (index > 9)
            {
                internalIndex--;
            }
            if (index > 13)
            {
                internalIndex--;
            }
            if (index > 17)
            {
                internalIndex--;
            }            
            
            // This keeps the write inside the fifteen-slot array.
            if (internalIndex < SIZEOFCORRECTIONSTABLE)
            {
                this.m_ExtMixIFCalCorrections[internalIndex] = value;
            }

            // Any accepted row marks the cache dirty, even when its value did not change, so the
            // next correction call rebuilds it.
            this.m_StandardCorrectionsDirty = true;
        }

        /// <summary>
        /// Rows 1 to 15 map to slots 0 to 14. Higher rows are not stored but still mark the cache
        /// dirty.
        /// </summary>
        protected void ExtMixIFFrequenciesRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Convert to zero based
            int index = e.Index;
            double value = e.Value;

            if (index <= 0)
            {
                return;
            }

            int internalIndex = index - 1;
            if (internalIndex < SIZEOFFREQUENCIESTABLE)
            {
                this.m_ExtMixIFCalFrequencies[internalIndex] = value;
            }

            this.m_StandardCorrectionsDirty = true;
        }

        /// <summary>
        /// Rows 2, 3 and 4 fill the three DIF160 correction slots. Row 1 and rows above 4 store
        /// nothing but still mark the cache dirty.
        /// </summary>
        protected void ExtMix140IFParametersRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            if (index <= 0)
            {
                return;
            }
            switch (index)
            {
                case 2:
                    this.m_ExtMix140IFCalCorrections[0] = value;
                    break;
                case 3:
                    this.m_ExtMix140IFCalCorrections[1] = value;
                    break;
                case 4:
                    this.m_ExtMix140IFCalCorrections[2] = value;
                    break;
            }

            this.m_StandardCorrectionsDirty = true;
        }

        /// <summary>
        /// Rows are kept by row number and paired with the other two extended files by that same
        /// key. A value that cannot be converted throws before the dirty flag is set.
        /// </summary>
        private void ExtendedExtMixIFTypesRowChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index <= 0)
                return;

            m_ExtendedExtMixIFTypes[e.Index] = ConvertToExtMixIFType(e.Value);
            m_ExtendedCorrectionsDirty = true;
        }

        private void ExtendedExtMixIFCorrectionsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index <= 0)
                return;

            // Only this file switches to the extended tables, and nothing clears the flag, so
            // after one row the standard tables are no longer used.
            this.m_UseExtendedCorrections = true;
            this.m_ExtendedExtMixIFCorrections[e.Index] = e.Value;
            this.m_ExtendedCorrectionsDirty = true;
        }

        private void ExtendedExtMixIFFrequenciesRowChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index <= 0)
                return;

            this.m_ExtendedExtMixIFFrequencies[e.Index] = e.Value;
            this.m_ExtendedCorrectionsDirty = true;
        }

        /// <summary>
        /// Every caller shown passes false, so a rebuild happens only when the active source is
        /// dirty.
        /// </summary>
        private void BuildCorrectionCache(bool force = false)
        {
            if (this.m_UseExtendedCorrections)
            {
                this.BuildCorrectionCacheFromExtendedTables(force);
            }
            else
            {
                this.BuildCorrectionCacheFromStandardTables(force);
            }
        }

        private void BuildCorrectionCacheFromStandardTables(bool force = false)
        {
            if (m_StandardCorrectionsDirty == false && force == false)
                return;

            // Clearing first prevents points from a previous build from mixing with the new ones.
            ClearCorrectionCache();

            // DIF 25 correction structures
            for (int i = 0; i <= 2; i++)
            {
                // A frequency of 0 marks an empty slot and is left out. Two equal nonzero
                // frequencies within one group would make SortedList.Add throw.
                if (this.m_ExtMixIFCalFrequencies[i] != 0)
                {
                    this.m_CorrectionCache[ExtMixIFTypes.DIF25].Add(this.m_ExtMixIFCalFrequencies[i], new ExtMixCorrection(ExtMixIFTypes.DIF25, this.m_ExtMixIFCalFrequencies[i], this.m_ExtMixIFCalCorrections[i]));
                }
            }

            // DIF 40 correction structures
            for (int i = 3; i <= 5; i++)
            {
                if (this.m_ExtMixIFCalFrequencies[i] != 0)
                {
                    this.m_CorrectionCache[ExtMixIFTypes.DIF40].Add(this.m_ExtMixIFCalFrequencies[i], new ExtMixCorrection(ExtMixIFTypes.DIF40, this.m_ExtMixIFCalFrequencies[i], this.m_ExtMixIFCalCorrections[i]));
                }
            }

            // DIF 160 correction structures
            for (int i = 6; i <= 8; i++)
            {
                if (this.m_ExtMixIFCalFrequencies[i] != 0)
                {
                    // The DIF160 corrections come from the separate 140 table: slots 6 to 8 map to
                    // its entries 0 to 2.
                    this.m_CorrectionCache[ExtMixIFTypes.DIF160].Add(this.m_ExtMixIFCalFrequencies[i], new ExtMixCorrection(ExtMixIFTypes.DIF160, this.m_ExtMixIFCalFrequencies[i], this.m_ExtMix140IFCalCorrections[i - 6]));
                }
            }

            // DIF 255 correction structures
            for (int i = 9; i <= 11; i++)
            {
                if (this.m_ExtMixIFCalFrequencies[i] != 0)
                {
                    this.m_CorrectionCache[ExtMixIFTypes.DIF255].Add(this.m_ExtMixIFCalFrequencies[i], new ExtMixCorrection(ExtMixIFTypes.DIF255, this.m_ExtMixIFCalFrequencies[i], this.m_ExtMixIFCalCorrections[i]));
                }
            }

            // DIF 510 correction structures
            for (int i = 12; i <= 14; i++)
            {
                if (this.m_ExtMixIFCalFrequencies[i] != 0)
                {
                    this.m_CorrectionCache[ExtMixIFTypes.DIF510].Add(this.m_ExtMixIFCalFrequencies[i], new ExtMixCorrection(ExtMixIFTypes.DIF510, this.m_ExtMixIFCalFrequencies[i], this.m_ExtMixIFCalCorrections[i]));
                }
            }
            
            // The flag is cleared only after every group is added; if an Add throws, the flag
            // stays set and the next call tries again.
            m_StandardCorrectionsDirty = false;
        }

        private void BuildCorrectionCacheFromExtendedTables(bool force = false)
        {
            if (m_ExtendedCorrectionsDirty == false && force == false)
                return;
            
            // Equal counts are required, but each type row also needs the same key in both other
            // tables; a missing key makes the dictionary lookups below throw even when the counts
            // match.
            if (m_ExtendedExtMixIFTypes.Count != m_ExtendedExtMixIFFrequencies.Count
                    || m_ExtendedExtMixIFTypes.Count != m_ExtendedExtMixIFCorrections.Count)
                    throw new InvalidOperationException("External mixer IF cal files ExtendedExtMix* must have the same number of rows");

            ClearCorrectionCache();

            foreach (KeyValuePair<int, ExtMixIFTypes> pair in m_ExtendedExtMixIFTypes)
            {
                int key = pair.Key;
                ExtMixIFTypes extMixIfType = pair.Value;
                double ifFreq = m_ExtendedExtMixIFFrequencies[key];
                double correction = m_ExtendedExtMixIFCorrections[key];
                ExtMixCorrection extMixCorrection = new ExtMixCorrection(extMixIfType, ifFreq, correction);

                // Points are sorted by frequency within each IF type; a repeated frequency for the
                // same type makes Add throw.
                m_CorrectionCache[extMixIfType].Add(ifFreq, extMixCorrection);
            }

            m_ExtendedCorrectionsDirty = false;
        }

        /// <summary>
        /// Creates an empty list for every enum value, so later m_CorrectionCache[type] lookups
        /// find a list even for types that have no points.
        /// </summary>
        private void ClearCorrectionCache()
        {
            m_CorrectionCache.Clear();
            foreach (ExtMixIFTypes t in System.Enum.GetValues(typeof(ExtMixIFTypes)))
            {
                m_CorrectionCache[t] = new SortedList<double, ExtMixCorrection>();
            }
        }

        /// <summary>
        /// Unknown types fall to the narrow-band center, and DIF255 and DIF1G share the same
        /// center.
        /// </summary>
        private double GetCenterIFFrequency(ExtMixIFTypes extMixIFType)
        {            
            switch (extMixIFType)
            {
                default:
                case ExtMixIFTypes.DIF25:
                    return NARROW_BAND_IF_FREQ;
                case ExtMixIFTypes.DIF40:
                    return MEDIUM_BAND_IF_FREQ;
                case ExtMixIFTypes.DIF160:
                    return WIDE_BAND_IF_FREQ;
                case ExtMixIFTypes.DIF255:
                case ExtMixIFTypes.DIF1G:
                    return ULTRA_WIDE_BAND_IF_FREQ;
                case ExtMixIFTypes.DIF510:
                    return DUAL_ULTRA_WIDE_BAND_IF_FREQ;
            }
        }

        private double GetCenterIFFrequency(Agilent.Physics.IFTypes ifType, AIFSignalRouteConfig.DualIFConfiguration dualConfig)
        {
            ExtMixIFTypes extMixIFType = this.ConvertToExtMixIFType(ifType, dualConfig);
            return this.GetCenterIFFrequency(extMixIFType);
        }

        /// <summary>
        /// The wide type depends on m_WBIF255Present set in Init: it maps to DIF160 without the 255
        /// route, to DIF255 with it, and to DIF510 with it in a Dual configuration. Unknown types
        /// map to DIF25.
        /// </summary>
        private ExtMixIFTypes ConvertToExtMixIFType(Agilent.Physics.IFTypes ifType, AIFSignalRouteConfig.DualIFConfiguration dualConfig)
        {
            switch (ifType)
            {
                case Agilent.Physics.IFTypes.DIF_160_Wide:
                    if (this.m_WBIF255Present == true)
                    {
                        if (dualConfig == AIFSignalRouteConfig.DualIFConfiguration.Dual)
                        {
                            return ExtMixIFTypes.DIF510;
                        }

                        return ExtMixIFTypes.DIF255;
                    }

                    return ExtMixIFTypes.DIF160;
                case Agilent.Physics.IFTypes.DIF_1G:
                    return ExtMixIFTypes.DIF1G;
                case Agilent.Physics.IFTypes.DIF_40_Medium:
                    return ExtMixIFTypes.DIF40;
                default:
                case Agilent.Physics.IFTypes.DIF_25_Narrow:
                    return ExtMixIFTypes.DIF25;
            }
        }

        /// <summary>
        /// Since it is not possible to pass an ExtMixIFType to an event handler, need a
        /// utility method to convert the "raw" value back into an IFType.
        /// </summary>
        /// <param name="value">Raw value of an IFType</param>
        private ExtMixIFTypes ConvertToExtMixIFType(double value)
        {
            // The cast truncates: 3.7 becomes 3, which is DIF160.
            int intValue = (int)value;
            
            if (!Enum.IsDefined(typeof(ExtMixIFTypes), intValue))
            {
                // 0 is not an enum value but is accepted as DIF25. A value such as 0.5 also
                // truncates to 0, but because the raw value is not 0 it throws, and so does 7.
                if (value == 0)
                {
                    return ExtMixIFTypes.DIF25;
                }
                else
                {
                    throw new InvalidCastException(string.Format("Unknown IF type value: {0}", value));
                }
            }

            return (ExtMixIFTypes)intValue;
        }

        /// <summary>
        /// Returns 0 when the type has no points. An exact match on the double key is used
        /// directly; any other center frequency goes to interpolation without reversal.
        /// </summary>
        private double CalculateCenterIFCorrection(ExtMixIFTypes ifType)
        {
            double centerIFFrequency = this.GetCenterIFFrequency(ifType);
            SortedList<double, ExtMixCorrection> ifTypeCorrections = this.m_CorrectionCache[ifType];
            double ifCorrection = 0;

            // Check if we have any correction data, exit immediately if not
            if (ifTypeCorrections.Count <= 0)
                return ifCorrection;

            // Try and look up the correction data for the center IF frequency value
            ExtMixCorrection correctionData;
            if (ifTypeCorrections.TryGetValue(centerIFFrequency, out correctionData))
            {
                ifCorrection = correctionData.IFCorrection;
            }
            else
            {
                // If we didn't find correction data for the center IF frequency, fall
                // back to calculating the IF correction at that frequency
                ifCorrection = this.CalculateIFCorrection(ifType, centerIFFrequency, false);
            }
            
            return ifCorrection;
        }
        
        private double CalculateIFCorrection(ExtMixIFTypes ifType, double ifFreq, bool reverseSpectrum)
        {
            double ifCorrection = 0;
            SortedList<double, ExtMixCorrection> ifTypeCorrections = this.m_CorrectionCache[ifType];

            if (reverseSpectrum)
            {
                // Mirrors around the center: with center 322.5e6, an ifFreq of 300e6 becomes
                // 345e6.
                ifFreq = (2 * this.GetCenterIFFrequency(ifType)) - ifFreq;
            }

            // Check if we have any correction data, exit immediately if not
            if (ifTypeCorrections.Count <= 0)
                return ifCorrection;

            ExtMixCorrection min = ifTypeCorrections.Values[0];
            ExtMixCorrection max = ifTypeCorrections.Values[ifTypeCorrections.Count - 1];

            // Frequencies outside the table are clamped to the end points rather than
            // extrapolated. With a single point, min and max are the same point, so that point's
            // correction is always returned.
            if (ifFreq <= min.IFFrequency)
            {
                ifCorrection = min.IFCorrection;
            }
            else if (ifFreq >= max.IFFrequency)
            {
                ifCorrection = max.IFCorrection;
            }
            else
            {
                // Example of the interpolation: points (300e6, 1.0) and (350e6, 2.0) with ifFreq
                // 320e6 give 1.0 + 0.4 * 1.0 = 1.4.
                for (int i = 0; i <= (ifTypeCorrections.Count - 2); i++)
                {
                    ExtMixCorrection lower = ifTypeCorrections.Values[i];
                    ExtMixCorrection upper = ifTypeCorrections.Values[i + 1];

                    if (lower.IFFrequency == ifFreq)
                    {
                        ifCorrection = lower.IFCorrection;
                        break;
                    }
                    else if (lower.IFFrequency < ifFreq && upper.IFFrequency >= ifFreq)
                    {
                        ifCorrection = Agilent.Physics.BasicMath.MathFunctions.LinearInterpolate(
                                lower.IFFrequency, lower.IFCorrection, 
                                upper.IFFrequency, upper.IFCorrection, 
                                ifFreq);
                        break;
                    }
                }
            }

            return ifCorrection;
        }

        /// <summary>
        /// Center IF frequencies in Hz. They serve as the exact-match key in
        /// CalculateCenterIFCorrection, as the mirror point for reversal and as the reference IF
        /// for the USB corrections.
        /// </summary>
        const double NARROW_BAND_IF_FREQ = 322.5e6;
        const double MEDIUM_BAND_IF_FREQ = 250.0e6;
        const double WIDE_BAND_IF_FREQ = 300.0e6;
        const double ULTRA_WIDE_BAND_IF_FREQ = 750.0e6;
        const double DUAL_ULTRA_WIDE_BAND_IF_FREQ = 877.1484375e6;

        /// <summary>
        /// Assigned once in the constructor and used to size the arrays and to bound the row
        /// handlers' writes.
        /// </summary>
        private readonly int SIZEOFCORRECTIONSTABLE;
        private readonly int SIZEOFFREQUENCIESTABLE;
        private readonly int SIZEOF140CORRECTIONSTABLE;

        protected ExternalMixerUSB m_ExternalMixerUSB;
        
        /// <summary>
        /// Holds the last IF correction; each public correction method sets it just before
        /// CalculateMixerCorrection adds it to the total.
        /// </summary>
        double m_IF_Cor; 
        double m_CableIFLossFp;
        double m_MinFreq;
        double m_MaxFreq;
        bool m_Expired;
        bool m_ReverseCorrection; 
        int m_NumPoints;
        int m_Harmonic;
        double m_LOFreq;
        MixerSelection m_MixerID;
        int m_LOOutMultiplier;
        AifSignalRoute m_WBAifSignalRoute;

        double[] m_ExtMixIFCalCorrections;
        double[] m_ExtMixIFCalFrequencies;
        double[] m_ExtMix140IFCalCorrections;

        Dictionary<int, ExtMixIFTypes> m_ExtendedExtMixIFTypes;
        Dictionary<int, double> m_ExtendedExtMixIFFrequencies;
        Dictionary<int, double> m_ExtendedExtMixIFCorrections;
        Dictionary<ExtMixIFTypes, SortedList<double, ExtMixCorrection>> m_CorrectionCache;
        private bool m_StandardCorrectionsDirty;
        private bool m_ExtendedCorrectionsDirty;
        private bool m_UseExtendedCorrections;
        private double m_ExtMixUSBRfCor;
        private double m_ExtMixUSBTempCor;
        private bool m_WBIF255Present;

        /// <summary>
        /// One calibration point: an IF frequency and its correction, stored per IF type in
        /// m_CorrectionCache.
        /// </summary>
        private struct ExtMixCorrection
        {
            public ExtMixIFTypes IFType;
            public double IFFrequency;
            public double IFCorrection;
            public ExtMixCorrection(ExtMixIFTypes ifType, double ifFrequency, double ifCorrection)
            {
                this.IFType = ifType;
                this.IFFrequency = ifFrequency;
                this.IFCorrection = ifCorrection;
            }
        }
        /// <summary>
        /// Raw values from the ExtendedExtMixIFTypes rows are cast directly to these numbers. No
        /// member has the value 0, which is why ConvertToExtMixIFType(double) treats 0 separately.
        /// </summary>
        private enum ExtMixIFTypes
        {
            DIF25 = 1,
            DIF40 = 2,
            DIF160 = 3,
            DIF255 = 4,
            DIF510 = 5,
            DIF1G = 6
        }
    }
}
