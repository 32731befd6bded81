using System;
using System.Collections.Generic;
using Agilent.Common.Compensators;
using Agilent.Common.Resource.LocalizedResources;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData.CompensationFiles;
using Agilent.SAPhysics.ExternalSourceDriver;

namespace HADS
{
    [CompensatorType(CompensatorAttributeType.CompensatorType.ExternalUsbPreampCompensator,
                     CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)]
    public class ExternalUsbPreampCompensator : CompensatorHw
    {
        #region Private Members
        // The Position of the compensation
        private double m_MinFreq = 0;
        private double m_MaxFreq = 0;

        // Some special flags
        private bool m_Expired = true;

        // Basics of the compensator
        private int m_NumPoints = 0;

        // Objects needed to access the functionality of the sa
        private ExternalUsbPreamp m_ExternalUsbPreamp = null;
        private BasicCalFile m_ExtUsbFrequenciesFile = null;
        private BasicCalFile m_ExtUsbGainFile = null;
        private BasicCalFile m_ExtUsbMatchFile = null;
        private BasicCalFile m_ExtUsbNoiseFigureFile = null;

        private double[] m_CorrFreqs;
        // the RF corrections
        private double[] m_CorrAmps;
        // the NF corrections
        private double[] m_NFAmps;

        // A flag to indicate whether to update the corrections
        private bool m_CorrectionsDirty = true;
        private int m_CorrectionPoints = 0;

        #region Overload Limit Setup
        // Values from the overload limits cal file
        private int m_PreampSelfOLLimit = 0;
        private int m_OLLowBandNominal =  0;
        private int m_OLLowBandPreamp =   0;
        private int m_OLLowBandEAtten =   0;
        private int m_OLHiBandNominal =   0;
        private int m_OLHiBandPreamp =    0;
        private int m_OLHiBandLnp =       0;
        private int m_OLHiBandMpb =       0;
        private int m_OLDetectorSensitivity = 0;
        #endregion
        #endregion

        #region Construction

        public ExternalUsbPreampCompensator()
            : base()
        {
        }

        #endregion // Construction

        #region Public Properties

        /// <summary>
        /// gets or sets the number of points in the current table
        /// This is changed from setResponses to allow a system to apply the compensation as an offset instead of a point by point power additon.  Points would 
        /// be indexed by the method.
        /// </summary>
        public int NumPoints 
        { 
            get { return m_NumPoints; } 
            set {m_NumPoints = value; }
        }

        /// <summary>
        /// gets or sets Minimum frequency in Hz of the compensation.
        /// </summary>
        public double MinFreq
        {
            get { return m_MinFreq; }
            set { m_MinFreq = value; }
        }
        /// <summary>
        /// gets or sets Maximum frequency in Hz of the compensation.
        /// </summary>
        public double MaxFreq
        {
            get { return m_MaxFreq; }
            set { m_MaxFreq = value; }
        }

        /// <summary>
        /// gets or sets whether the compensation is expired.
        /// </summary>
        public bool Expired
        {
            get { return m_Expired; }
            set { m_Expired = value; }
        }

        /// <summary>
        /// Return the frequencies.
        /// </summary>
        public double[] CorrectionFrequencies
        {
            get { return m_CorrFreqs; }
        }
        
        /// <summary>
        /// Return the RF corrections.
        /// </summary>
        public double[] RFCorrections
        {
            get { return m_CorrAmps; }
        }

        /// <summary>
        /// Return the NF corrections.
        /// </summary>
        public double[] NFCorrections
        {
            get { return m_NFAmps; }
        }
        #endregion

        #region Public Methods

        public override void Bind(HardwareManager hwMgr)
        {
            // this assumes a single physical instance of the hardware
            m_ExternalUsbPreamp = hwMgr.GetHardware("ExternalUsbPreamp") as ExternalUsbPreamp;
        }

        /// <summary>
        /// Initializes the compensation and all required resources.
        /// </summary>
        public override void Init()
        {
            // cache the alignment files needed
            m_ExtUsbFrequenciesFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("ExternalUsbPreampFrequencies");
            m_ExtUsbGainFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("ExternalUsbPreampGain");
            m_ExtUsbMatchFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("ExternalUsbPreampMatch");
            m_ExtUsbNoiseFigureFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("ExternalUsbPreampNoiseFigure");

            // now binding to all of the altered events from each of the cal files.
            m_ExtUsbFrequenciesFile.ItemChanged += ExternalUsbFrequenciesFileChanged;
            m_ExtUsbGainFile.ItemChanged += ExternalUsbGainFileChanged;
            m_ExtUsbNoiseFigureFile.ItemChanged += ExternalUsbNFFileChanged;

            var overloadFile = AlignDataFactory.Instance.GetCalFile("ExternalUsbPreampOverloadLimits") as BasicCalFile;
            // Overload table layout: index 2 to 4 are low-band limits (nominal, preamp, electronic
            // attenuator), 5 to 8 high-band limits (nominal, preamp, low noise path, preselector
            // bypass), 9 the detector sensitivity floor.
            var dic = overloadFile.GetTable();
            // The preamp's own overload limit becomes the upper clamp for the detector threshold.
            m_PreampSelfOLLimit = (int)m_ExternalUsbPreamp.OverloadLimit;
            m_OLLowBandNominal = (int)dic[2];
            m_OLLowBandPreamp  = (int)dic[3];
            m_OLLowBandEAtten  = (int)dic[4];
            m_OLHiBandNominal  = (int)dic[5];
            m_OLHiBandPreamp   = (int)dic[6];
            m_OLHiBandLnp      = (int)dic[7];
            m_OLHiBandMpb      = (int)dic[8];
            m_OLDetectorSensitivity   = (int)dic[9];
            GetCorrectionsFromCalFiles();
        }

        /// <summary> 
        /// Clean up all unmanaged resources being used by this compensation.
        /// </summary>
        /// 
        public override void Dismiss()
        {
        }

        /// <summary>
        /// Gets the rf correction value for the given frequency.
        /// </summary>
        /// <param name="freq">The frequency at which to examine the correction.</param>
        /// <returns>The rf correction value for the given frequency.</returns>
        public double GetRFCorAtFreq(double freq)
        {
            if (m_CorrectionsDirty)
            {
                GetCorrectionsFromCalFiles();
            }
            // Return the negative of the correction - used to apply on a compensation basis to the sa, not a source in this case.
            return -FreqRespUtility.Instance.DetermineValue(m_CorrFreqs, m_CorrAmps, freq);
        }
        
        /// <summary>
        /// Gets the temperature correction at the given frequency.
        /// </summary>
        /// <param name="freq">The frequency at which to examine the correction.</param>
        /// <returns>The temperature correction value associated with the RF with the specified frequency.</returns>
        public double GetRFTempCompAtFreq(double freq)
        {
            return -m_ExternalUsbPreamp.GetFlatnessTempCorrection(freq);
        }

        /// <summary>
        /// Calculate the preamp gain as a cascaded amplifier gain.  Aka as power gain.  Accounts for the RF and Temperature corrections.
        /// </summary>
        /// <param name="freq">Frequency in Hertz</param>
        /// <returns>Gain as power measure.</returns>
        public double GetPreampGainAsPower(double freq)
        {
            // The negation undoes the sign of both corrections to give gain in dB, then converts
            // to a power ratio; e.g. 20 dB gives 100.
            double dB = -(GetRFCorAtFreq(freq) + GetRFTempCompAtFreq(freq));
            return Math.Pow(10.0, dB / 10.0);
        }
        /// <summary>
        /// Gets the noise figure correction value for the given frequency.
        /// </summary>
        /// <param name="freq">The frequency at which to examine the correction.</param>
        /// <returns>The noise figure correction value for the given frequency.</returns>
        public double GetNFCorAtFreq(double freq)
        {
            if (m_CorrectionsDirty)
            {
                GetCorrectionsFromCalFiles();
            }
            return FreqRespUtility.Instance.DetermineValue(m_CorrFreqs, m_NFAmps, freq);
        }

        /// <summary>
        /// Gets the noise figure temperature correction at the given frequency.
        /// </summary>
        /// <param name="freq">The frequency at which to examine the correction.</param>
        /// <returns>The noise figure temperature correction at the given frequency.</returns>
        public double GetNFTempCompAtFreq(double freq)
        {
            return m_ExternalUsbPreamp.GetNFTempCorrection(freq);
        }


        public double GetNoiseDensity_NPRU(double frequency)
        {
            // Thermal noise density at the standard reference temperature, in dBm/Hz.
            double NoisePowerRefDensity_dBmPerHz = -173.98;

            // Temperature compensated noise figure of the preamp.
            double fNF_dB = GetNFCorAtFreq(frequency) + GetNFTempCompAtFreq(frequency);

            // Add the reference noise density.
            double noiseDensity = fNF_dB + NoisePowerRefDensity_dBmPerHz;

            // Then return the noise density in linear form instead of its logarithmic definition.
            return Math.Pow(10.0, (noiseDensity + 150.0) / 10.0);
        }

        public bool SetupOverloadThreshold(IList<FreqRespBand> flatnessBands, List<bool> preamp, int MechAttenSetting, int EAttenSetting, bool lowNoisePath, bool preselectorBypass)
        {
            if (m_ExternalUsbPreamp == null)
            {
                return false;
            }

            bool completions_BasebandPath = false;
            bool completions_RFPath = false;

            foreach (FreqRespBand fb in flatnessBands)
            {
                if (fb.MixingBand == HADS.MixFreqBandRouteSelectEnum.RFBand0) 
                { 
                    completions_BasebandPath = true; 
                }
                else 
                { 
                    completions_RFPath = true; 
                }
            }

            // Starts at the maximum so each applicable path condition can only lower the limit
            // with Math.Min.
            int prospectiveLimit = Int32.MaxValue;
            
            // *** LOW BAND PATH ***
            if (completions_BasebandPath)
            {
                if (preamp.Contains(true))
                {
                    prospectiveLimit = Math.Min(prospectiveLimit, m_OLLowBandPreamp);
                }
                
                // An electronic attenuator setting of -1 means it is not in use, so the nominal
                // low-band limit applies.
                if (EAttenSetting == -1)
                {
                    prospectiveLimit = Math.Min(prospectiveLimit, m_OLLowBandNominal);
                }

                if (EAttenSetting >= 0)
                {
                    // The electronic attenuation raises the threshold, capped at 20.
                    var eAttenThreshold = Math.Min(m_OLLowBandEAtten + EAttenSetting, 20);
                    prospectiveLimit = Math.Min(prospectiveLimit, eAttenThreshold);
                }
                
            }

            if (completions_RFPath)
            {
                if (preamp.Contains(true))
                {
                    prospectiveLimit = Math.Min(m_OLHiBandPreamp, prospectiveLimit);
                }

                if (lowNoisePath)
                {
                    prospectiveLimit = Math.Min(m_OLHiBandLnp, prospectiveLimit);
                }

                if (preselectorBypass)
                {
                    prospectiveLimit = Math.Min(m_OLHiBandMpb, prospectiveLimit);
                }

                if (!preamp.Contains(true) && !lowNoisePath && !preselectorBypass)
                {
                    prospectiveLimit = Math.Min(m_OLHiBandNominal, prospectiveLimit);
                }
            }

            // Mechanical attenuation raises the threshold dB for dB, because it reduces the power
            // reaching the mixer.
            prospectiveLimit += MechAttenSetting;

            // The threshold is raised to at least the detector sensitivity, then capped at the
            // preamp's own limit, in that order; if the floor is above the cap, the cap wins.
            var ol_detector_sense = Math.Min(Math.Max(prospectiveLimit, m_OLDetectorSensitivity), m_PreampSelfOLLimit);

            m_ExternalUsbPreamp.SetOverloadDetector(ol_detector_sense);

            return true;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Gets the corrections from the cal files, and marks them as clean.
        /// </summary>
        protected void GetCorrectionsFromCalFiles()
        {
            int start_col = 2;
            
            // Frequencies
            var freqData = m_ExtUsbFrequenciesFile.GetTable();
            // Index 1 holds the point count and data starts at index 2; gain and noise figure
            // tables use the same layout and count as the frequency table.
            m_CorrectionPoints = (int)freqData[1];
            m_CorrFreqs = new double[m_CorrectionPoints];
            for (int i = 0; i < m_CorrectionPoints; i++)
            {
                m_CorrFreqs[i] = freqData[i + start_col];
            }

            var rfGainData = m_ExtUsbGainFile.GetTable();
            m_CorrAmps = new double[m_CorrectionPoints];
            for (int i = 0; i < m_CorrectionPoints; i++)
            {
                m_CorrAmps[i] = rfGainData[i + start_col];
            }

            var nfGainData = m_ExtUsbNoiseFigureFile.GetTable();
            m_NFAmps = new double[m_CorrectionPoints];
            for (int i = 0; i < m_CorrectionPoints; i++)
            {
                m_NFAmps[i] = nfGainData[i + start_col];
            }

            // Cleared before the limits are updated, and only after all three tables were read, so
            // a failed read keeps the data dirty.
            m_CorrectionsDirty = false;
            if (m_CorrectionPoints > 0)
            {
                m_MaxFreq = m_CorrFreqs[m_CorrectionPoints - 1];
                m_MinFreq = m_CorrFreqs[0];
            }
            else
            {
                m_MaxFreq = -1;
                m_MinFreq = -1;
            }

        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Index 0 changes are ignored; only data entries invalidate the corrections.
        /// </summary>
        private void ExternalUsbFrequenciesFileChanged(object sender, CalFileChangedEventArgs e)
        {
            // Columns
            if (e.Index > 0)
            {
                m_CorrectionsDirty = true;
            }
        }

        private void ExternalUsbGainFileChanged(object sender, CalFileChangedEventArgs e)
        {
            // Columns
            if (e.Index > 0)
            {
                m_CorrectionsDirty = true;
            }
        }

        private void ExternalUsbNFFileChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index > 0)
            {
                m_CorrectionsDirty = true;
            }
        }
        #endregion
    }
}
