using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// SecondLOP2 overrides Bind() method to register for any change in calibration data file,
    /// so that the changes can be reflected to hardware.
    /// </summary>
    public class SecondLOP2 : SecondLO
    {
        /// <summary>
        /// Holds the values required for calculation of slope at tune voltage
        /// </summary>
        private double[] m_TuningCurveCoefficients;

        /// <summary>
        /// Sensitivity Voltage Calibrated
        /// </summary>
        private double m_PhaseDetSensitivity;

        /// <summary>
        /// Holds the PLL Gain Drive Range.
        /// </summary>
        private double[] m_rangeValues;

        public SecondLOP2()
        {
            // Eight tuning-curve coefficients, so the curve is a polynomial of up to seventh
            // order.
            m_TuningCurveCoefficients = new double[8];
            // Sixteen gain ranges, indexed 1 to 15 by the handler and the search.
            m_rangeValues = new double[16];
            PhaseDetSensitivity = 0.0d;
        }

        /// <summary>
        /// DROTunesource property sets the value for the Loop Selection Latch.
        /// </summary>
        public override SecondLO.DROTuneSource DROTuneSelection
        {
            get
            {
                // Returns the value of the Loop selection Latch.
                return m_DROTuneSelection;
            }
            set
            {
                // m_sync forces the latch write even when the selection is unchanged, so the
                // hardware can be brought back in line with the cached value.
                if (m_DROTuneSelection != value || m_sync)
                {
                    m_DROTuneSelection = value;
                    switch (m_DROTuneSelection)
                    {
                        case DROTuneSource.InternalPLL:
                            // Sets selection Latch bit position to zero
                            // The DRO is driven by the internal second LO phase lock loop
                            DROTuneSelectLatch.Set(0);
                            break;
                        case DROTuneSource.StaticTune:
                            // Sets selection Latch bit position to one
                            // The DRO is driven by an external static tune voltage
                            DROTuneSelectLatch.Set(15); //Set by default to Max Tune
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets and sets the PhaseDetSensitivity.
        /// </summary>
        public virtual double PhaseDetSensitivity
        {
            get
            {
                // Returns the Value of field PhaseDetSensitivity 
                return m_PhaseDetSensitivity;
            }
            set
            {
                // Sets the Value of field PhaseDetSensitivity 
                if (m_PhaseDetSensitivity != value || m_sync)
                {
                    m_PhaseDetSensitivity = value;
                }
            }
        }

        /// <summary>
        /// Binds to the hardware manager and registers for calibration data changes.
        /// </summary>
        /// <param name="hwMgr">The harware manager associated with the SecondLOP2 object.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // bind base class properties
            base.Bind(hwMgr);

            // A calibration file that is absent or not a BasicCalFile is skipped without error.
            // Its values then keep their constructor defaults: zero coefficients, zero ranges and
            // zero sensitivity.
            BasicCalFile bcf = AlignDataFactory.Instance.GetCalFile("SecondLOLoopBandwidth") as BasicCalFile;
            if (bcf != null)
                bcf.ItemChanged += SecondLOLoopBandwidthRowChanged;

            bcf = AlignDataFactory.Instance.GetCalFile("SecondLOTuningCurve") as BasicCalFile;
            if (bcf != null)
                bcf.ItemChanged += SecondLOTuningCurveRowChanged;

            bcf = AlignDataFactory.Instance.GetCalFile("SecondLOPhaseDetSensitivity") as BasicCalFile;
            if (bcf != null)
                bcf.ItemChanged += SecondLOPhaseDetSensitivityRowChanged;

            bcf = AlignDataFactory.Instance.GetCalFile("SecondLOPllGainRange") as BasicCalFile;
            if (bcf != null)
                bcf.ItemChanged += SecondLOPllGainRangeRowChanged;
        }

        /// <summary>
        /// Calculates 4800 MHZ PLL Setting.
        /// </summary>
        protected override void Calculate4800MHZPllGainSetting()
        {
            int[] ratioIndexValue = new int[16];
            RatioIndex rIndex;

            double curveSlope = DetermineSlopeAtTuneVoltage();
            // Loop gain in dB is 20*log10(30000 / (Kd * slope)). Example: Kd=0.5 and slope=300
            // give 30000/150 = 200, which is about 46.02 dB.
            double gainValue = 30000.0d / (PhaseDetSensitivity * curveSlope);
            gainValue = 20.0d * System.Math.Log10(gainValue);

            // Maps range index i to drive level i+1 for indices 0 through 15.
            for (int i = 0; i < ratioIndexValue.Length; i++)
            {
                ratioIndexValue[i] = i + 1;
            }

            // Find a setting which is close to gainValue
            rIndex = FindBestRatio(gainValue);

            // Form DRO loop bandwidth latch SM digital code
            PLLGainDriveLevel = ratioIndexValue[rIndex.Index];
        }

        /// <summary>
        /// TuningCurve onChange event
        /// </summary>
        /// <param name="sender">Sender of the Event</param>
        /// <param name="e">Additional EventArgs</param>
        protected void SecondLOTuningCurveRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double val = e.Value;
            if (index > 0)
            {
                // Calibration rows are 1-based, so row n lands in coefficient slot n-1. Row 0 is
                // ignored, and slot k then holds the coefficient of V^k.
                m_TuningCurveCoefficients[index - 1] = val;
            }
        }

        /// <summary>
        /// LoopBandWidth OnChange event
        /// </summary>
        /// <param name="sender">Sender of the Event</param>
        /// <param name="e">Additional EventArgs</param>
        protected void SecondLOLoopBandwidthRowChanged(object sender, CalFileChangedEventArgs e)
        {
            double val = e.Value;
            if (e.Index > 0)
            {
                // Only a loop-bandwidth row triggers a recalculation. Tuning-curve, sensitivity
                // and gain-range rows that arrive after it take effect at the next loop-bandwidth
                // change, so the relative order of these updates matters.
                DROTuneVoltage = val;
                Calculate4800MHZPllGainSetting();
            }
        }

        /// <summary>
        /// PhaseDetSensitivityRowChanged on Change event
        /// </summary>
        /// <param name="sender">Sender of the Event</param>
        /// <param name="e">Additional EventArgs</param>
        protected void SecondLOPhaseDetSensitivityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            double val = e.Value;
            if (e.Index > 0)
            {
                PhaseDetSensitivity = val;
            }
        }

        /// <summary>
        /// SecondLOPllGainRange On Change event.
        /// </summary>
        /// <param name="sender">Sender of the Event</param>
        /// <param name="e">Additional EventArgs</param>
        protected void SecondLOPllGainRangeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double val = e.Value;

            // Range rows are stored at their own index, unlike tuning-curve rows. Row 0 and rows
            // past the table are dropped.
            if (m_rangeValues != null && index > 0 && index < m_rangeValues.Length)
            {
                m_rangeValues[index] = val;
            }

        }

        private double DetermineSlopeAtTuneVoltage()
        {
            double slopeAtVoltage = 0.0d;
            double tuneVoltage = DROTuneVoltage;

            int powerValue = 1;
            for (int voltagepower = 1; voltagepower < m_TuningCurveCoefficients.Length; voltagepower++)
            {
                // Sum of k * c[k] * V^(k-1): the derivative of the tuning polynomial at the tune
                // voltage. Slot 0 is the constant term and drops out, so the loop starts at 1.
                // Example: c[1]=2, c[2]=3, V=4 gives 2*1*1 + 3*2*4 = 26.
                slopeAtVoltage += (m_TuningCurveCoefficients[voltagepower] * powerValue * System.Math.Pow(tuneVoltage, powerValue - 1));
                powerValue++;
            }

            // A zero slope or zero tune voltage falls back to a fixed slope of 200000, so the gain
            // calculation does not divide by a zero slope.
            if (slopeAtVoltage == 0.0d || tuneVoltage == 0.0d)
            {
                return 200000.0d;
            }
            else
            {
                return slopeAtVoltage;
            }
        }

        private RatioIndex FindBestRatio(double gainValue)
        {
            RatioIndex rIndex = new RatioIndex();
            // Index 0 of the range table is never compared, matching the handler that never fills
            // it. Because the test is strictly greater, a tie keeps the lower index.
            for (int ctr = 1; ctr < m_rangeValues.Length; ctr++)
            {
                if (ctr == 1)
                {
                    rIndex.Index = ctr;
                    rIndex.Ratio = System.Math.Abs(gainValue - m_rangeValues[ctr]);

                }
                else
                {
                    double currentdiff = System.Math.Abs(gainValue - m_rangeValues[ctr]);
                    if (rIndex.Ratio > currentdiff)
                    {
                        rIndex.Ratio = currentdiff;
                        rIndex.Index = ctr;
                    }
                }
            }
            return rIndex;
        }


    }
}
