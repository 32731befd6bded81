/*
 * Computes temperature corrections from alignment coefficients. Each term is a temperature
 * difference from a stored reference temperature multiplied by a stored slope, and the slope
 * corrections are also scaled by the frequency's offset from a reference frequency, in GHz. The
 * full constructor sets the coefficients, band and compensation flags, and picks the reference
 * frequency from the product family and band. The offset calculation chooses its formula from the
 * CXA flag, the high-band alignment flag, the band and, through the private OffsetCompensation
 * selector, the preselected, preamp and low-noise flags. The PAA variants return zero unless the
 * PAA option is present.
 */
using System;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics;

namespace HADS
{
    public class TemperatureCompensation
    {
        /// <summary>
        /// In Hz; it is subtracted from the requested frequency in the slope calculations. It is
        /// zero after the default constructor, so slopes are then measured from 0 Hz.
        /// </summary>
        private double m_refFreq;										// reference frequency
        private double m_slopeCorrTemp;
        private double m_slopeCorrTempPAA;
        private double m_slopeRefTemp;									// reference temperature for flatness slope TCmpensation
        private double m_systemGainTempSlope;							// slope of system magnitude (SA) or IQ amplitude (PSA)
        private double m_systemGainTempSlopePAA;                        // slope of system magnitude (SA) or IQ amplitude (PSA) -PAA
        private double m_systemGainTemp;								// temperature recorded at time of iqmag calibration
        private double m_refSystemGainTempSlope;						// slope of varying region of reference (FMT) magnitude
        private double m_refSystemGainTemp;								// not sure what this temperature is ???
        private double m_refSlopeRefTemp;								// another reference temperature ???
        private double m_tempFlatBxNorm;								// temp tc parameters
        private double m_tempOffsetBxNorm;								// temp tc parameters
        private double m_tempAtTimeOfCalibratorAdjust;					// temp tc parameters
        private double m_tempOffsetB1Norm;								// temp tc parameters
        private double m_driftOfCalibrator;								// temp tc parameters
        private double m_tempOfCurrentSystemGainAlignment;				// temp tc parameters

        /// <summary>
        /// When false, the non-aligned offset path drops its base term for bands other than RFBand0
        /// and UWBand1; only the HighBandCalibrator setter clears it.
        /// </summary>
        private bool m_UseHighBandCalibrator;							// HighBand CAL not needed for LNP/UWAV/CXA
        private bool m_HighBandAlignedSystemGain;						// "Y" value of row in cal file
        private bool m_PreselectedTemperatureCompensation;				// "Y" value of row in cal file
        private bool m_PreampTemperatureCompensation;					// "Y" value of row in cal file
        private bool m_LowNoiseTemperatureCompensation;					// "Y" value of row in cal file
        private bool m_UltraLowNoiseTemperatureCompensation;			// "Y" value of row in cal file

        /// <summary>
        /// Set only by the full constructor, from the product family; it sends the offset
        /// calculation to the CXA formula, and it stays false for instances made with the default
        /// constructor.
        /// </summary>
        private Boolean m_IsCxa;
        private MixFreqBandRouteSelectEnum m_Band;

        // ===================================
        // ctors
        public TemperatureCompensation()
        {
            // Every coefficient stays zero here, so each calculation returns zero until properties
            // are set.
            m_UseHighBandCalibrator = true;							// default to true for non CXA,id not CXA always use this calibrator
            AlignedHighBand = false;
        }

        public TemperatureCompensation(Double slopeTemp, Double slopeRef, Double systGainSlope, Double systGainTemp, 
                                       Double refSystGainSlope, Double refSystemGainTemp, Double refSlopeRefTemp,
                                       MixFreqBandRouteSelectEnum bandOfInterest, 
							           Boolean presel, Boolean preamp, Boolean lowNoise,
                                       Double systGainSlopePAA, Double slopeTempPAA, Boolean ultraLowNoiseTempComp)
        {
            Band = bandOfInterest;
            SlopeCorrTemp = slopeTemp;
            SlopeRefTemp = slopeRef;
            SystemGainTempSlope = systGainSlope;
            SystemGainTemp = systGainTemp;
            RefSystemGainTempSlope = refSystGainSlope;
            RefSystemGainTemp = refSystemGainTemp;
            RefSlopeRefTemp = refSlopeRefTemp;
            SlopeCorrTempPAA = slopeTempPAA;
            SystemGainTempSlopePAA = systGainSlopePAA;
            m_PreselectedTemperatureCompensation = presel;
            m_PreampTemperatureCompensation = preamp;
            m_LowNoiseTemperatureCompensation = lowNoise;
            m_UltraLowNoiseTemperatureCompensation = ultraLowNoiseTempComp;
            AlignedHighBand = false;

            string productFamily = PathModelOptions.Instance.ProductFamily;

            // CXA and CXA_m always use 5e7 Hz whatever the band; other families choose by band,
            // with 4.8e9 Hz for every band not listed.
            if ((0 == productFamily.CompareTo("CXA")) || (0 == productFamily.CompareTo("CXA_m")))
            {
                RefFrequency = 50000000.0;
                m_IsCxa = true;
            }
            else
            {
                switch(bandOfInterest)
                {
                    case MixFreqBandRouteSelectEnum.RFBand0:
                        RefFrequency = 5.0e7;
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand7:
                        RefFrequency = 6.0e10;
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand8:
                        RefFrequency = 9.0e10;
                        break;
                    default:
                        RefFrequency = 4800000000.0;
                        break;
                }
                m_IsCxa = false;
            }
        }

        // ===================================
        // state

        #region set/get

        public Double RefSlopeRefTemp
        {
            set { m_refSlopeRefTemp = value; }
            get { return m_refSlopeRefTemp; }
        }

        public Double SlopeCorrTemp
        {
            set { m_slopeCorrTemp = value; }
            get { return m_slopeCorrTemp; }
        }

        public Double SlopeCorrTempPAA
        {
            set { m_slopeCorrTempPAA = value; }
            get { return m_slopeCorrTempPAA; }
        }

        public Double SlopeRefTemp
        {
            set { m_slopeRefTemp = value; }
            get { return m_slopeRefTemp; }
        }

        public Double SystemGainTempSlope
        {
            set { m_systemGainTempSlope = value; }
            get { return m_systemGainTempSlope; }
        }

        public Double SystemGainTempSlopePAA
        {
            set { m_systemGainTempSlopePAA = value; }
            get { return m_systemGainTempSlopePAA; }
        }

        public Double SystemGainTemp
        {
            set { m_systemGainTemp = value; }
            get { return m_systemGainTemp; }
        }

        public Double RefSystemGainTempSlope
        {
            set { m_refSystemGainTempSlope = value; }
            get { return m_refSystemGainTempSlope; }
        }


        public Double RefSystemGainTemp
        {
            set { m_refSystemGainTemp = value; }
            get { return m_refSystemGainTemp; }
        }

        public MixFreqBandRouteSelectEnum Band
        {
            set { m_Band = value; }
            get { return m_Band; }
        }

        /// <summary>
        /// Write-only; the value is read only through m_refFreq in the slope calculations.
        /// </summary>
        public Double RefFrequency
        {
            set { m_refFreq = value; }
        }

        /// <summary>
        /// Write-only; it sets m_UseHighBandCalibrator.
        /// </summary>
        public Boolean HighBandCalibrator
        {
            set { m_UseHighBandCalibrator = value; }
        }

        public Boolean AlignedHighBand
        {
            get { return m_HighBandAlignedSystemGain; }
            set { m_HighBandAlignedSystemGain = value; }
        }

        public double TempFlatBxNorm
        {
            // Matlab Name: temperature.flat_bx_norm
            get { return m_tempFlatBxNorm; }
            set { m_tempFlatBxNorm = value; }
        }

        public double TempAtTimeOfCalibratorAdjust
        {
            // Matlab Name: temperature.at_time_of_calibrator_adjust
            get { return m_tempAtTimeOfCalibratorAdjust; }
            set { m_tempAtTimeOfCalibratorAdjust = value; }
        }

        public double TempOffsetB1Norm
        {
            // Matlab Name: temperature.offset_bx_norm
            get { return m_tempOffsetB1Norm; }
            set { m_tempOffsetB1Norm = value; }
        }

        public double TempOffsetBxNorm
        {
            // Matlab Name: temperature.offset_bx_norm
            get { return m_tempOffsetBxNorm; }
            set { m_tempOffsetBxNorm = value; }
        }

        public double DriftOfCalibrator
        {
            // Matlab Name: temperature.drift_of_calibrator
            get { return m_driftOfCalibrator; }
            set { m_driftOfCalibrator = value; }
        }

        public double TempOfCurrentSystemGainAlignment
        {
            // Matlab Name: temperature.tov
            // note:  the Matlab variable 'temperature.temperature_of_current_system_gain_alignment' is not initialized in interpolate_coefficients.m
            get { return m_tempOfCurrentSystemGainAlignment; }
            set { m_tempOfCurrentSystemGainAlignment = value; }
        }

        #endregion set/get

        // ===================================
        public double CalculateTemperatureSlopeCompensationPAA(double currentTemp, double freq)
        {
            // Both terms use the same GHz offset but different reference temperatures and slopes.
            // Example: 5.8e9 against a 4.8e9 reference gives 1 GHz; at 35 with slope reference 25
            // and PAA slope 0.01, z is 0.1; with RefSystemGainTemp 30 and slope 0.02, q is 0.1,
            // for 0.2 in total.
            double slopeCorrection = 0.0;
            double ghz = freq - m_refFreq;
            if (PathModelOptions.Instance.IsOption("PAA"))
            {
                ghz /= 1.0e9;
                double z = (currentTemp - m_slopeRefTemp) * ghz * m_slopeCorrTempPAA;
                double q = (currentTemp - RefSystemGainTemp) * ghz * m_slopeCorrTemp;
                slopeCorrection = z + q;  // could add another flatness term
            }
            return slopeCorrection;
        }

        public virtual double CalculateTemperatureOffsetCompensationPAA(double currentTemp)
        {
            double offsetCompensation = 0.0;
            // Same pattern without frequency: the PAA gain slope is measured from SlopeRefTemp and
            // the ordinary gain slope from RefSystemGainTemp.
            if (PathModelOptions.Instance.IsOption("PAA"))
            {
                double eTerm = (currentTemp - SlopeRefTemp) * SystemGainTempSlopePAA;
                double qTerm = (currentTemp - RefSystemGainTemp) * SystemGainTempSlope;
                offsetCompensation = eTerm + qTerm;
            }
            return offsetCompensation;
        }

        public double CalculateTemperatureSlopeCompensation(double currentTemp, double freq)
        {
            // Example: 10 above SlopeRefTemp, at 5.8e9 Hz with a 4.8e9 Hz reference and slope
            // 0.02, gives 10 × 1 × 0.02 = 0.2. Below the reference frequency the GHz term turns
            // negative, and so does the correction.
            double deltaTemp = currentTemp - m_slopeRefTemp;
            double ghz = (freq - m_refFreq);
            ghz /= 1.0e9;
            double slopeCorrection = deltaTemp * ghz * m_slopeCorrTemp;
            return slopeCorrection;
        }

        public virtual double CalculateTemperatureOffsetCompensation(double currentTemp)
        {
            double offsetCompensation = 0.0;

            string productFamily = PathModelOptions.Instance.ProductFamily;

            // Non-CXA instruments take either the high-band aligned formulas or the band-based
            // formula below; CXA has its own formula.
            if (!m_IsCxa)
            {
                if (AlignedHighBand == true)	// Special temperature compensation for UWAV high band calibrator
                {
                    // The formula number comes from the band and flags through OffsetCompensation;
                    // selector 0 gives no correction.
                    switch(OffsetCompensation)
                    {
                        case 1:
                            // Algorithm, offset = (currentTemp - slopeTemp)*dgdT
                            offsetCompensation = (currentTemp - SlopeRefTemp) * SystemGainTempSlope;								
                            break;
                        // Example for selector 2: T 35, SystemGainTemp 30, slope 0.02, calibrator
                        // adjusted at 25 with drift 0.01 gives 0.1 + 0.05 = 0.15.
                        case 2:
                            // Algorithm, offset = (currentTemp - m_systemGainTemp)*dgdT + (m_systemGainTemp - m_tempAtTimeOfCalibratorAdjust)*drift_of_calibrator		
                            offsetCompensation = (currentTemp - SystemGainTemp) * SystemGainTempSlope 
                                + (SystemGainTemp - TempAtTimeOfCalibratorAdjust) * DriftOfCalibrator;	
                            break;
                        case 3:
                            // Algorithm, offset = (currentTemp - m_systemGainTemp)*dgdT + (m_systemGainTemp - m_tempAtTimeOfCalibratorAdjust)*drift_of_calibrator + (m_systemGainTemp - m_slopeRefTemp)*(dgdT - m_refSystemGainTempSlope)
                            offsetCompensation = (currentTemp - SystemGainTemp) * SystemGainTempSlope + (SystemGainTemp - TempAtTimeOfCalibratorAdjust) * DriftOfCalibrator
                                + (SystemGainTemp - SlopeRefTemp) * (SystemGainTempSlope - RefSystemGainTempSlope);												
                            break;
                        case 4:
                            // Algorithm, offset = (currentTemp - m_systemGainTemp)*refGain_dgdT + (m_systemGainTemp - m_tempFlatBxNorm)*m_tempOffsetB1Norm	
                            offsetCompensation = (currentTemp - SystemGainTemp) * RefSystemGainTempSlope + (SystemGainTemp - TempFlatBxNorm) * (TempOffsetB1Norm);
                            break;

                        case 5:
                            // Algorithm, offset = (currentTemp - m_systemGainTemp)*dgdT + (m_systemGainTemp - m_tempFlatBxNorm)*(m_tempOffsetBxNorm + dgdT - m_refSystemGainTempSlope)
                            offsetCompensation = (currentTemp - SystemGainTemp) * SystemGainTempSlope + (SystemGainTemp - TempFlatBxNorm) * (TempOffsetBxNorm + SystemGainTempSlope - RefSystemGainTempSlope);												
                            break;

                        default:
                            offsetCompensation = 0.0;
                            break;
                    }
                }
                else
                {
                    // The base term uses the reference gain slope. Bands other than RFBand0 and
                    // UWBand1 then add (T - SlopeRefTemp) times the slope difference. Example: T
                    // 35, RefSystemGainTemp 30, RefSystemGainTempSlope 0.02, SlopeRefTemp 25 and
                    // SystemGainTempSlope 0.03 give 0.1 + 10 × 0.01 = 0.2, or 0.1 alone when the
                    // high-band calibrator is off.
                    offsetCompensation = currentTemp - RefSystemGainTemp;
                    offsetCompensation *= RefSystemGainTempSlope;
                    if (Band != MixFreqBandRouteSelectEnum.UWBand1 && Band != MixFreqBandRouteSelectEnum.RFBand0)	// UW high bands only
                    {
                        if (!m_UseHighBandCalibrator)
                        {
                            offsetCompensation = 0.0;		// UWAV - reset to zero
                        }
                        offsetCompensation += (currentTemp - SlopeRefTemp) * (SystemGainTempSlope - RefSystemGainTempSlope);
                    }
                }
            }
            else
            {
                // newer CXA hardware
                offsetCompensation = currentTemp - RefSystemGainTemp;
                offsetCompensation *= RefSystemGainTempSlope;

                // RFBand0 keeps the base term; every other band replaces it with the system-gain
                // term minus a reference term that does not depend on the current temperature.
                // Example: T 35, SlopeRefTemp 25 and slope 0.01 give 0.1, less (30 - 25) × 0.02 =
                // 0.1, so the result is zero.
                if (Band != MixFreqBandRouteSelectEnum.RFBand0)
                {
                    offsetCompensation = (currentTemp- SlopeRefTemp) * SystemGainTempSlope
                                        - (RefSystemGainTemp- RefSlopeRefTemp) * RefSystemGainTempSlope;
                }
            }

            return offsetCompensation;
        }

        /// <summary>
        /// Tests run in order and the first match wins. 1: any band but RFBand0, preselected, with
        /// neither preamp nor low-noise. 2: RFBand0 with any flags, or UWBand1 when not
        /// preselected. 3: other bands when not preselected. 4: UWBand1 when preselected with
        /// preamp or low-noise. 5: other bands in that same case.
        /// </summary>
        private Int32 OffsetCompensation
        {
            get
            {
                // flex mode
                if ((m_Band != MixFreqBandRouteSelectEnum.RFBand0)  && m_PreselectedTemperatureCompensation
                    && !m_PreampTemperatureCompensation && !m_LowNoiseTemperatureCompensation)
                {
                    return 1;
                }
                else if (m_Band == MixFreqBandRouteSelectEnum.RFBand0 || ((m_Band == MixFreqBandRouteSelectEnum.UWBand1) 
                            && !m_PreselectedTemperatureCompensation))
                {
                    return 2;
                }
                else if ((m_Band != MixFreqBandRouteSelectEnum.RFBand0 && m_Band != MixFreqBandRouteSelectEnum.UWBand1)
                            && !m_PreselectedTemperatureCompensation)
                {
                    return 3;
                }
                else if ((m_Band != MixFreqBandRouteSelectEnum.RFBand0 && m_Band == MixFreqBandRouteSelectEnum.UWBand1)
                            && m_PreselectedTemperatureCompensation && (m_PreampTemperatureCompensation || m_LowNoiseTemperatureCompensation))
                {
                    return 4;
                }
                else if ((m_Band != MixFreqBandRouteSelectEnum.RFBand0 && m_Band != MixFreqBandRouteSelectEnum.UWBand1)
                            && m_PreselectedTemperatureCompensation && (m_PreampTemperatureCompensation || m_LowNoiseTemperatureCompensation))
                {
                    return 5;
                }
                else
                {
                    return 0;
                }
            }
        }
    }
}
