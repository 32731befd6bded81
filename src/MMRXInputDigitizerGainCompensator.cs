/*
 * Turns calibration values into a single scale factor and DC offset for the digitizer, kept per
 * gain range and separately for the AC and DC coupled paths. Bind subscribes one handler per cal
 * file, and each handler copies a changed row into the matching array slot or scalar; Init does
 * nothing. ComputeGainCompensation reads those values for one gain index and coupling and combines
 * them under the correction flags. It leaves the result in CalculatedGain and CalculatedDcOffset
 * for the caller to read afterwards. Until a handler writes a slot, the gains, offsets and
 * thresholds are 0.
 */
using System;
using Agilent.SAPhysics;
using System.Diagnostics;
using Agilent.Physics.Logging;
using Agilent.SA.BackusDsp;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData.RationalTransfer;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.DSPSignal.CircBuffers;
using Agilent.SAPhysics.DSPSignal.ClippingDetectors;
using Agilent.SAPhysics.DSPSignal.MixedMode;

namespace HADS
{
    public class MMRXInputDigitizerGainCompensator : Compensator
    {
        //MMRXInput Gain Correction Mmebers
        //--------------------------------------

        const int m_MMRXInput_NUM_GAIN_RANGE = 5;
        /// <summary>
        /// Per gain range, indexed 0 to 4. Two handlers fill it: CompensatedGain from rows 2 to 6
        /// and StepGains from rows 1 to 5, so whichever fires last for a slot wins.
        /// </summary>
        double[] m_ACPathcompensatedGain;
        /// <summary>
        /// Per gain range offset, copied into CalculatedDcOffset when DC offset correction is on.
        /// </summary>
        double[] m_ACPathmeasuredDcOffset;
        /// <summary>
        /// One temperature gain in dB shared by all AC gain ranges; only row 1 of its cal file sets
        /// it.
        /// </summary>
        double m_ACPathcompensatedTempGainDB;

        /// <summary>
        /// Per gain range, filled from rows 1 to 5 of the threshold cal file; read only through
        /// GetMMRXInputSigLowThreshold.
        /// </summary>
        double[] m_ACPathMMRXInputSigLowThreshold;

        //DCPath gain correction variables
        double[] m_DCPathcompensatedGain;
        /// <summary>
        /// DC path mirrors of the AC values above, filled by the DC handlers with the same row
        /// mappings.
        /// </summary>
        double[] m_DCPathmeasuredDcOffset;
        double m_DCPathcompensatedTempGainDB;

        double[] m_DCPathMMRXInputSigLowThreshold;

        bool m_GainCorrection;
        bool m_TemperatureCorrection;
        bool m_DcOffsetCorrection;
        /// <summary>
        /// When true, ComputeGainCompensation ignores GainCorrection. ApplyMaskWithGainCorrection
        /// then picks between a fixed 32768 and the calibrated gain.
        /// </summary>
        bool m_MaskOverrideCorrection;
        bool m_ApplyMaskWithGainCorrection;
        /// <summary>
        /// Outputs of ComputeGainCompensation. Each call resets them to 1.0 and 0.0 before applying
        /// corrections, so a value set through the setters lasts only until the next call.
        /// </summary>
        double m_CalculatedGain = 1.0;
        double m_CalculatedDcOffset = 0.0;

        public MMRXInputDigitizerGainCompensator()
            : base()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing MMRXInputDigitizerGainCompensator object");
            
                //gain correction
                //---------------
				m_GainCorrection = true;
                m_TemperatureCorrection = true;
				m_DcOffsetCorrection = true;
				// Defaults: the normal path, with gain, temperature and DC offset correction all
				// on.
				m_MaskOverrideCorrection = false; 
                m_ApplyMaskWithGainCorrection = true;

                // New double arrays start at 0, and the loops below set the offsets to 0 again.
                m_ACPathcompensatedGain = new double[m_MMRXInput_NUM_GAIN_RANGE];
                m_ACPathmeasuredDcOffset = new double[m_MMRXInput_NUM_GAIN_RANGE];
                m_ACPathcompensatedTempGainDB = 0;
                for (int i = 0; i < m_MMRXInput_NUM_GAIN_RANGE; i++)
                {
                    m_ACPathmeasuredDcOffset[i] = 0;
                }
                m_ACPathMMRXInputSigLowThreshold = new double[m_MMRXInput_NUM_GAIN_RANGE];


                m_DCPathcompensatedGain = new double[m_MMRXInput_NUM_GAIN_RANGE];
                m_DCPathmeasuredDcOffset = new double[m_MMRXInput_NUM_GAIN_RANGE];
                m_DCPathcompensatedTempGainDB = 0;
                for (int i = 0; i < m_MMRXInput_NUM_GAIN_RANGE; i++)
                {
                    m_DCPathmeasuredDcOffset[i] = 0;
                }
                m_DCPathMMRXInputSigLowThreshold = new double[m_MMRXInput_NUM_GAIN_RANGE];
        }

        public double CalculatedGain
        {
            get { return m_CalculatedGain; }
            set { m_CalculatedGain = value; }
        }

        public double CalculatedDcOffset
        {
            get { return m_CalculatedDcOffset; }
            set { m_CalculatedDcOffset = value; }
        }

        public bool GainCorrection
        {
            get { return m_GainCorrection; }
            set { m_GainCorrection = value; }
        }

        public bool TemperatureCorrection
        {
            get { return m_TemperatureCorrection; }
            set { m_TemperatureCorrection = value; }
        }

        public bool DcOffsetCorrection
        {
            get { return m_DcOffsetCorrection; }
            set { m_DcOffsetCorrection = value; }
        }

        public bool MaskOverrideCorrection
        {
            get { return m_MaskOverrideCorrection; }
            set { m_MaskOverrideCorrection = value; }
        }

        public bool ApplyMaskWithGainCorrection
        {
            get { return m_ApplyMaskWithGainCorrection; }
            set { m_ApplyMaskWithGainCorrection = value; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // A cal file gets a handler only if it exists and is a BasicCalFile. Without a
            // handler, its slots keep their constructor values.
            BasicCalFile basicCalFile;

            //MMRXInput Gain Comp Cal
            //----------------------------
            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_ACPathCompensatedTempGainDB") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += MMRXInputDigitizerACPathCompensatedTempGainDBRowChanged;

            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_ACPathMeasuredDcOffset") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += MMRXInputDigitizerACPathMeasuredDcOffsetRowChanged;

            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_ACPathCompensatedGain") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += MMRXInputDigitizerACPathCompensatedGainRowChanged;

            // StepGains writes the same compensated gain array as CompensatedGain, but with a row
            // offset of one instead of two.
            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_ACPathStepGains") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += MMRXInputDigitizerACPathStepGainsRowChanged;

            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_ACPathSigLowThresholdVrms") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += MMRXInputDigitizerACPathSigLowThresholdVrmsRowChanged;

            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_DCPathCompensatedTempGainDB") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += MMRXInputDigitizerDCPathCompensatedTempGainDBRowChanged;

            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_DCPathMeasuredDcOffset") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += MMRXInputDigitizerDCPathMeasuredDcOffsetRowChanged;

            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_DCPathCompensatedGain") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += MMRXInputDigitizerDCPathCompensatedGainRowChanged;

            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_DCPathStepGains") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += MMRXInputDigitizerDCPathStepGainsRowChanged;

            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_DCPathSigLowThresholdVrms") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += MMRXInputDigitizerDCPathSigLowThresholdVrmsRowChanged;

        }

        /// <summary>
        /// Nothing to prepare here: all values arrive through the cal file handlers.
        /// </summary>
        public override void Init()
        {
        }

        /// <summary>
        /// Worked example on the normal path with all flags on: compensatedGain 1.0 and a
        /// temperature gain of 6 dB give 32768 divided by 10 to the power 0.3, about 16423, and the
        /// offset is copied unchanged. gainIndex is not checked, so a value outside 0 to 4 makes
        /// the array reads throw.
        /// </summary>
        public void ComputeGainCompensation(int gainIndex, bool DCCoupled)
        {
            // AC values are read first and replaced when DCCoupled is true, so the AC arrays are
            // indexed even for a DC request.
            double compensatedGain = m_ACPathcompensatedGain[gainIndex];
            double CompensatedTempGainDB = m_ACPathcompensatedTempGainDB;
            double measuredDcOffset = m_ACPathmeasuredDcOffset[gainIndex];

            if (DCCoupled)
            {
                compensatedGain = m_DCPathcompensatedGain[gainIndex];
                CompensatedTempGainDB = m_DCPathcompensatedTempGainDB;
                measuredDcOffset = m_DCPathmeasuredDcOffset[gainIndex];
            }

            // Reset so that a flag that is off leaves gain 1.0 and offset 0.0, not the previous
            // call's result.
            m_CalculatedGain = 1.0;
            m_CalculatedDcOffset = 0.0;

            if (m_MaskOverrideCorrection == true)
            {
                if (m_ApplyMaskWithGainCorrection == false)
                {
                    // Fixed full-scale gain, with no calibration or temperature term.
                    m_CalculatedGain = 32768.0;
                }
                else
                {
                    // overwrite for default compensation code in image processor
                    m_CalculatedGain = compensatedGain * 32768.0;

                    // Apply Temp Comp
                    if(m_TemperatureCorrection == true)
                    {
                        // Dividing by 10 to the power dB over 20 removes the temperature gain; for
                        // example, 6 dB divides by about 1.995.
                        m_CalculatedGain = m_CalculatedGain / (Math.Pow(10.0, (CompensatedTempGainDB) / 20.0));
                    }
                }

                // Apply Dc Offset
                if(m_DcOffsetCorrection == true)
                {
                    m_CalculatedDcOffset = measuredDcOffset ;
                }
            }
            else if (m_MaskOverrideCorrection == false) // normal gain/compensation
            {
                // Same result as the masked case with ApplyMaskWithGainCorrection true.
                if (m_GainCorrection == true)
                {
                    m_CalculatedGain = compensatedGain * 32768.0;
                    // Apply Temp Compensation
                    if(m_TemperatureCorrection == true)
                        m_CalculatedGain = m_CalculatedGain / (Math.Pow(10.0, (CompensatedTempGainDB) / 20.0));
                    // Apply Dc Offset
                    if(m_DcOffsetCorrection == true)
                        m_CalculatedDcOffset = measuredDcOffset;
                }
                else // no gain correction
                {
                    // Temperature correction still applies without gain correction; for example, 6
                    // dB gives about 0.501.
                    m_CalculatedGain = 1.0;
                    // Apply Temp Compensation
                    if(m_TemperatureCorrection == true)
                        m_CalculatedGain = m_CalculatedGain / (Math.Pow(10.0, (CompensatedTempGainDB) / 20.0));
                    // Apply Dc Offset
                    if(m_DcOffsetCorrection == true)
                        m_CalculatedDcOffset = measuredDcOffset;
                }
            }
        }

        /// <summary>
        /// Returns the stored threshold for the gain and coupling; gainIndex must be 0 to 4.
        /// </summary>
        public double GetMMRXInputSigLowThreshold(int gainIndex, bool DCCoupled)
        {
            if (DCCoupled)
                return m_DCPathMMRXInputSigLowThreshold[gainIndex];
            else
                return m_ACPathMMRXInputSigLowThreshold[gainIndex];
        }

        #region MMRXInput Gain Compensation
        //--------------------------------------

        // MMRXInput AC Path
        private void MMRXInputDigitizerACPathCompensatedTempGainDBRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            // Rows other than 1 are ignored; row 1 holds the single temperature gain.
            int row = e.Index;
            double val = e.Value;

            if (row <= 0) return;

            switch (row)
            {
                case 1:
                    m_ACPathcompensatedTempGainDB = val;
                    break;
            }
        }

        private void MMRXInputDigitizerACPathMeasuredDcOffsetRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double val = e.Value;

            // Rows 0 and 1 are skipped and row 2 maps to gain index 0, so rows 2 to 6 fill indexes
            // 0 to 4. A higher row throws IndexOutOfRangeException.
            if (row <= 1) return;

            row -= 2;

            m_ACPathmeasuredDcOffset[row] = val;
        }

        private void MMRXInputDigitizerACPathCompensatedGainRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double val = e.Value;

            // Same row mapping as the offset handler: row 2 is gain index 0.
            if (row <= 1) return;

            row -= 2;
            m_ACPathcompensatedGain[row] = val;
        }

        private void MMRXInputDigitizerACPathStepGainsRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double val = e.Value;

            // Row 0 is skipped and row 1 maps to index 0, one row earlier than the CompensatedGain
            // file, so rows 1 to 5 fill indexes 0 to 4.
            if (row <= 0) return;

            row--;
            m_ACPathcompensatedGain[row] = val;
        }


        private void MMRXInputDigitizerACPathSigLowThresholdVrmsRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double val = e.Value;

            // Rows 1 to 5 fill threshold indexes 0 to 4, and a higher row throws.
            if (row <= 0) return;

            row--;
            m_ACPathMMRXInputSigLowThreshold[row] = val;
        }




        // MMRXInput DC Path
        private void MMRXInputDigitizerDCPathCompensatedTempGainDBRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double val = e.Value;

            // The DC path handlers mirror the AC ones; here only row 1 sets the shared temperature
            // gain.
            if (row <= 0) return;

            switch (row)
            {
                case 1:
                    m_DCPathcompensatedTempGainDB = val;
                    break;
            }
        }

        private void MMRXInputDigitizerDCPathMeasuredDcOffsetRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double val = e.Value;

            // Rows 2 to 6 fill DC offset indexes 0 to 4.
            if (row <= 1) return;

            row -= 2;

            m_DCPathmeasuredDcOffset[row] = val;
        }

        private void MMRXInputDigitizerDCPathCompensatedGainRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double val = e.Value;

            // Rows 2 to 6 fill DC gain indexes 0 to 4, the same slots the DC StepGains handler
            // writes.
            if (row <= 1) return;

            row -= 2;

            m_DCPathcompensatedGain[row] = val;
        }

        private void MMRXInputDigitizerDCPathStepGainsRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double val = e.Value;
            // Rows 1 to 5 fill DC gain indexes 0 to 4.
            if (row <= 0) return;

            row--;
            m_DCPathcompensatedGain[row] = val;
        }

        private void MMRXInputDigitizerDCPathSigLowThresholdVrmsRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double val = e.Value;

            // Rows 1 to 5 fill DC threshold indexes 0 to 4.
            if (row <= 0) return;

            row--;
            m_DCPathMMRXInputSigLowThreshold[row] = val;

        }
	#endregion
    }
}
