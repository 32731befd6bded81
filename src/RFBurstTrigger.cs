using System;
using System.Diagnostics;

using Agilent.Physics;
using Agilent.Physics.IVIDriverAdapter;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.ExternalSourceDriver;


namespace HADS
{
    public class RFBurstTrigger : LogicalMeasHW 
    {
        // initialize the drivers
        public Latch m_BctTriggerDacReadBack = null;
        public Latch m_RelBctTriggerEnable = null;
        public Latch m_RelBctTriggerLevel = null;
        public Latch m_RelBctTriggerPeakHoldTime = null;
        public Latch m_RelBctTriggerPeakHoldClear = null;
        private BasicMux m_BctTriggerOutSelect = null;
        private Dac12Bit m_BctTriggerLevelDac = null;
        private GainCompensator m_GainCompensator = null;
        private IFMuxSignalRoute m_IFMuxSigRt = null;
        private SAFecDiagnosticsRev4 m_FecDiagMux = null;

        // these are used to keep track of the coefficients from the align row events
        private int[] m_RFBurstTriggerDacValues;
        private double[] m_RFBurstTriggerSettings;
        private int[] m_RFBurstWB255TriggerDacValues;
        private double[] m_RFBurstWB255TriggerSettings;



        // need variable for size of cal factor file, for indexing
        int CFSIZE;

        public RFBurstTrigger()
        {
            CFSIZE = 81;
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing RFBurstTrigger object");
    
            m_RFBurstTriggerDacValues = new int[CFSIZE];
            m_RFBurstTriggerSettings = new double[CFSIZE];
            m_RFBurstWB255TriggerDacValues = new int[CFSIZE];
            m_RFBurstWB255TriggerSettings = new double[CFSIZE];

        }

        public int RFBurstTriggerDac 
        {
                get { return m_BctTriggerLevelDac.CurrentDacValue; }
                set { m_BctTriggerLevelDac.CurrentDacValue = value; }
        }

        public bool RelBctTriggerEnable 
        {
            get { return (m_RelBctTriggerEnable.Value == 1) ? true : false; }
            set { m_RelBctTriggerEnable.Set((value == true) ? 1 : 0); }
        }

        public double RelBctTriggerLevel
        {
            // The register holds tenths of a dB as a positive count. Example: register 100 reads
            // back as -10.0 dB.
            get { return (double)m_RelBctTriggerLevel.Value * -0.1; }
            set 
            {
                uint MINbctTriggerLevel = 1, 
                     MAXbctTriggerLevel = 1000, 
                     bctTrigLevelReg;
         
                // Example: -10 dB gives 100 and is rounded to the nearest count. The result is
                // clamped to 1..1000, which is -0.1 to -100 dB. A positive input clamps to 1.
                double bctTrigLevelRegDouble = (value/-0.1);
                if (bctTrigLevelRegDouble < MINbctTriggerLevel)
                    bctTrigLevelReg = MINbctTriggerLevel;
                
                else if (bctTrigLevelRegDouble > MAXbctTriggerLevel)
                    bctTrigLevelReg = MAXbctTriggerLevel;
                
                else
                    bctTrigLevelReg = (uint)(bctTrigLevelRegDouble + 0.5);
                

                // The register is written only when the value changes, which avoids redundant
                // hardware writes.
                if (m_RelBctTriggerLevel.Value != bctTrigLevelReg)
                    m_RelBctTriggerLevel.Set(bctTrigLevelReg);
            }
        }

        public double RelBctTriggerPeakHoldTime 
        {
            get
            {
                double pHoldTime;
                // The register holds clockRate divided by the time, so the relation is inverse,
                // and 0 means no hold. Example: 0.1 gives 146028.
                double clockRate = 14602.8888064;
                if (m_RelBctTriggerPeakHoldTime.Value == 0)
                    pHoldTime = 0;
                else
                    pHoldTime = clockRate / m_RelBctTriggerPeakHoldTime.Value;

                return pHoldTime;
            }

            set
            {
                uint bctTrigPHTimeReg, 
                    MINbctTriggerPeakHoldTime = 1, 
                    MAXbctTriggerPeakHoldTime = 0xFFFFFF;

                double bctTrigPHTimeRegDouble = value;
                double clockRate = 14602.8888064;

                if (bctTrigPHTimeRegDouble == 0)
                    bctTrigPHTimeReg = 0;
                else
                {
                    // Very small times can give a quotient above the 24-bit limit, so the value is
                    // clamped to 0xFFFFFF. Negative times cast to uint, and that result is not
                    // defined.
                    bctTrigPHTimeReg = (uint)(clockRate / bctTrigPHTimeRegDouble);
                    if (bctTrigPHTimeReg < MINbctTriggerPeakHoldTime)
                        bctTrigPHTimeReg = MINbctTriggerPeakHoldTime;
                    
                    else if (bctTrigPHTimeReg > MAXbctTriggerPeakHoldTime)
                        bctTrigPHTimeReg = MAXbctTriggerPeakHoldTime;
                }

                if (m_RelBctTriggerPeakHoldTime.Value != bctTrigPHTimeReg)
                {
                    m_RelBctTriggerPeakHoldTime.Set(bctTrigPHTimeReg);
                    // The peak hold is cleared only after a new time is written, so the held value
                    // restarts with the new time.
                    m_RelBctTriggerPeakHoldClear.Set(1);
                }
            }
        }

        public uint RelBctTriggerPeakHoldClear
        {
            set { m_RelBctTriggerPeakHoldClear.Set(1); }
        }


        public int MaxRFBurstTriggerDac
        {
            get { return m_BctTriggerLevelDac.MaxDacValue; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            BasicCalFile bcf;

            // need to hook up our read event capturer to the cal file changed event
            bcf = AlignDataFactory.Instance.GetCalFile("IFMuxRFBurstTriggerDac") as BasicCalFile;
            // A missing cal file leaves its table all zeros, and no error is raised.
            if (bcf != null)
                bcf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(IFMuxRFBurstTriggerDacRowChanged);

            // get the trigger setting data and hook into the itemchanged event
            bcf = AlignDataFactory.Instance.GetCalFile("IFMuxRFBurstWB255TriggerDac") as BasicCalFile;
            if (bcf != null)
                bcf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(IFMuxRFBurstWB255TriggerDacRowChanged);

            // need to hook up our read event capturer to the cal file changed event
            bcf = AlignDataFactory.Instance.GetCalFile("IFMuxRFBurstTriggerMode") as BasicCalFile;
            if (bcf != null)
                bcf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(IFMuxRFBurstTriggerModeRowChanged);

            bcf = AlignDataFactory.Instance.GetCalFile("IFMuxRFBurstWB255TriggerMode") as BasicCalFile;
            if (bcf != null)
                bcf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(IFMuxRFBurstWB255TriggerModeRowChanged);
           
            // grab the hardware
            m_BctTriggerDacReadBack.Bind(hwMgr);
            m_RelBctTriggerEnable.Bind(hwMgr);
            m_RelBctTriggerLevel.Bind(hwMgr);
            m_RelBctTriggerPeakHoldTime.Bind(hwMgr);
            m_RelBctTriggerPeakHoldClear.Bind(hwMgr);
            
            m_BctTriggerOutSelect    = hwMgr.GetHardware("IFMuxRFBurstTrigOutSel") as BasicMux;
            m_BctTriggerLevelDac     = hwMgr.GetHardware("IFMuxRFBurstTrigLevelDac") as Dac12Bit;            
            m_GainCompensator        = hwMgr.GetHardware("GainCompensator") as GainCompensator;
            m_IFMuxSigRt             = hwMgr.GetHardware("IFMuxSignalRoute") as IFMuxSignalRoute;
            m_FecDiagMux             = hwMgr.GetHardware("SAFecDiagnostics") as SAFecDiagnosticsRev4;
        }

        public override void Init()
        {
            // Init starts from the maximum DAC value, then turns off relative triggering before
            // setting its level and hold time.
            ResetRFBurstTriggerDac();
            m_RelBctTriggerEnable.Set(0);      // disable rel burst triggering 
            RelBctTriggerLevel = -10;
            RelBctTriggerPeakHoldTime = .1;
        }
        
        public void SetRFBurstTriggerLevel(double arg)
        {
            uint flore = 0;   // vector indices
            uint floreH = 0;
            uint ceile = 0;
            uint test = 0;
            // Settings rows are 1-based in the cal file, so [1] is the DAC minimum level, [2] is
            // the dB per point and [3] is the section count. All of them are 0 until the
            // row-changed events fill them in.
            double[] settings = (m_IFMuxSigRt.IFOutputMux == IFMuxOutput.Default) ? m_RFBurstTriggerSettings : m_RFBurstWB255TriggerSettings;
            uint nSections = (uint)settings[3];
            uint nPts = (uint)settings[2];
            uint DACMinimum = (uint)m_BctTriggerLevelDac.MinDacValue;
            uint DACMaximum = (uint)m_BctTriggerLevelDac.MaxDacValue;
            double dacMin = settings[1];
            double level = arg;
            
            double systemGain = m_GainCompensator.CurrentSystemGainInDB;
            
            // Get flatness info
            double flatnessLoss = m_GainCompensator.CurrentFlatnessLossInDB;

            // Get frontend gain
            double feGain = m_GainCompensator.GetFEGainInDB();

            double externalLossError = m_IFMuxSigRt.GetAuxIFOutAttenErr();

            // Without the settings row (cal file missing or not yet loaded) there is no table to
            // step through, so the DAC is left at its reset (maximum) value, as Init leaves it.
            if (nPts == 0 || nSections == 0)
            {
                ResetRFBurstTriggerDac();
                return;
            }

            // Table position counted down from dacMin in steps of nPts dB. Example: level -20,
            // feGain 10, dacMin 0, externalLossError 0, nPts 1 gives steps = 10.
            double steps = (level + feGain - dacMin - externalLossError) / nPts * -1; ;
         
            // Below the table, the interpolation uses the first two entries, so steps under 0
            // extrapolates along that first segment.
            if (steps < test)
            {
                flore = test;
                floreH = test + 1;
            }

            else if (steps > nSections)
            {
                flore = nSections - 1;
                floreH = nSections;
            }
            else
            {
                flore = (uint)steps;
                floreH = flore + 1;
            }


            double dacValue;


            // Which table applies depends on the IF output route. Only the Default route uses the
            // standard table; every other route uses the WB255 table. Each table is indexed by
            // the settings loaded for that same route.
            if (m_IFMuxSigRt.IFOutputMux == IFMuxOutput.Default)
            {
                // Linear interpolation between table entries flore and floreH. Example: steps 3.4
                // with entries 1000 and 1100 gives 1000 + 0.4*100 = 1040. The divisor floreH -
                // flore is always 1 here, so it cannot be zero.
                dacValue = m_RFBurstTriggerDacValues[flore] + (steps - flore) * (m_RFBurstTriggerDacValues[floreH] - m_RFBurstTriggerDacValues[flore]) / (floreH - flore);
            }
            else
            {
                dacValue = m_RFBurstWB255TriggerDacValues[flore] + (steps - flore) * (m_RFBurstWB255TriggerDacValues[floreH] - m_RFBurstWB255TriggerDacValues[flore]) / (floreH - flore);
            }

            // Clamps to the DAC range before the cast to int. A fractional result is truncated
            // toward zero rather than rounded.
            if (dacValue > DACMaximum)
            {
                dacValue = DACMaximum;
            }
            else if (dacValue < DACMinimum)
            {
                dacValue = DACMinimum;
            }
            m_BctTriggerLevelDac.CurrentDacValue = (int)dacValue;

        }

        /// <summary>
        /// Sets the BCT trigger DAC from a polynomial curve fit of the trigger line's dB response,
        /// so that a positive power amplitude trigger can be guaranteed.  The coefficients are
        /// fitted to the hardcoded data of fillArray.
        /// </summary>
        /// <param name="level">BCT power [dBm] to measure acquisition at </param>
        public void SetRFBurstTriggerDacCurveFit(double level)
        {
            double DC,
                   B,
                   A,
                   D,
                   E,
                   F,
                   G,
                   temp,      // level in dBm
                   systemGain, // system gain from output of 3762A to port 1 of BCT
                   flatnessLoss, // loss due to flatness differences
                   feGain,      // gain of  3762A in dB
                   externalLossError;  // attenuation of aux IF output, 

            // no point in calculating even if we don't have access
            // need to check for null
            int n = 7;

            Point2D[] Points = new Point2D[CFSIZE];
            if (m_BctTriggerLevelDac != null)
            {
                // for frontend gains
                systemGain           = m_GainCompensator.CurrentSystemGainInDB;
                flatnessLoss         = m_GainCompensator.CurrentFlatnessLossInDB;
                feGain               = m_GainCompensator.GetFEGainInDB();
                externalLossError    = m_IFMuxSigRt.AuxIFOutAtten;

                // Unlike SetRFBurstTriggerLevel, this path includes systemGain and flatnessLoss,
                // and it uses AuxIFOutAtten instead of the attenuation error.
                temp = level + feGain + systemGain - flatnessLoss - externalLossError;

                fillArray(Points);
                Mapack.Matrix coefficients;

                // This is a degree-6 fit to the 81 fixed points. It is refitted on every call
                // because nothing caches the coefficients.
                coefficients = GenerateCoefficients(Points, n);

                DC = coefficients[0, 0];
                B = coefficients[1, 0];
                A = coefficients[2, 0];
                D = coefficients[3, 0];
                E = coefficients[4, 0];
                F = coefficients[5, 0];
                G = coefficients[6, 0];



                // take the voltage and divide it by the dac step size of .00044 V
                m_BctTriggerLevelDac.CurrentDacValue = (int)((DC + B * temp + A * temp * temp + D * temp * temp * temp + E * temp * temp * temp * temp + F * temp * temp * temp * temp * temp + G * temp * temp * temp * temp * temp * temp) / .44e-3);

            }
        }

        public void ResetRFBurstTriggerDac()
        {
            if (m_BctTriggerLevelDac != null)
                m_BctTriggerLevelDac.CurrentDacValue = m_BctTriggerLevelDac.MaxDacValue;
        }

        public int RFBurstTriggerDacAlign(int startVal, ref uint adcRd)
        {

            int k;
            const int OFFSET = 200;
            const int SAMPCOUNT = 47;


            int trigDacHi, trigDacLo;
            int trigDi = 0;
            int trigDf = 0;

            // The DAC must be routed to the readback before any sweep, otherwise the latch reads
            // the wrong signal.
            m_BctTriggerOutSelect.CurrentMuxValue = 1; //Select Trigger Level DAC to the ADC 
            m_IFMuxSigRt.SetAuxIFOutAttenToRefValue();   // set attenuator to 0 dB

            // Count DOWN from the around expected DAC value until falling edge is detected
            for (trigDacHi = startVal; trigDacHi >= m_BctTriggerLevelDac.MinDacValue; trigDacHi--)
            {
                m_BctTriggerLevelDac.CurrentDacValue = trigDacHi;
                ulong val = m_BctTriggerDacReadBack.Value;
                // A single read of 1 only marks a candidate. The inner loop below confirms it
                // before the edge is accepted.
                if (val == 1)
                {
                    int i;
                    int count = 0;
                    // The loop runs i = 0..SAMPCOUNT, which is 48 reads, and needs at least 47 of
                    // them to match. That tolerates one glitch.
                    for (i = 0; i <= SAMPCOUNT; i++)
                    {
                        if (m_BctTriggerDacReadBack.Value == 1)
                            count++;
                    }


                    if (count >= SAMPCOUNT)
                    {
                        trigDi = trigDacHi;
                        break;
                    }
                }
            }

            // The upward search starts OFFSET codes below the falling edge, so the rising edge is
            // approached from the low side. It is clamped so it never starts below MinDacValue.
            startVal = trigDi - OFFSET;
            // again check for valid val
            startVal = (startVal < m_BctTriggerLevelDac.MinDacValue) ? m_BctTriggerLevelDac.MinDacValue : startVal;

            // Count UP until rising edge is detected
            for (trigDacLo = startVal; trigDacLo <= m_BctTriggerLevelDac.MaxDacValue; trigDacLo++)
            {
                m_BctTriggerLevelDac.CurrentDacValue = trigDacLo;
                ulong val = m_BctTriggerDacReadBack.Value;
                if (val == 0)
                {
                    int i;
                    int count = 0;
                    for (i = 0; i <= SAMPCOUNT; i++)
                    {
                        if (m_BctTriggerDacReadBack.Value == 0)
                            count++;
                    }
                    
                    if (count >= SAMPCOUNT)
                    {
                        trigDf = trigDacLo;
                        break;
                    }
                }
            }

            // The result is the midpoint of the two edges. Example: trigDi 2000 and trigDf 1900
            // give 1950. If either search fails, its edge counts as 0.
            trigDacLo = (trigDi + trigDf) / 2;
            m_BctTriggerLevelDac.CurrentDacValue = trigDacLo;
            // The 10 ms wait lets the output settle before the peak detector ADC is read.
            SystemTimer.Tarry(0.010);      // wait for Modulator Amp to settle

            adcRd = m_FecDiagMux.FecPeakDetectAdc;
            // The DAC and the output mux are restored after the read so normal triggering resumes.
            // The mux must return to 0 or the CPU trigger input is never given back.
            ResetRFBurstTriggerDac();
            m_BctTriggerOutSelect.CurrentMuxValue = 0; //Set Trigger Level DAC mux to valid trigger input for the CPU

            return (trigDacLo);
        }

        /// <summary>
        /// Least squares polynomial fit: builds a matrix of powers of the x values and solves
        /// the normal equations for the coefficients.
        /// </summary>
        Mapack.Matrix GenerateCoefficients(Point2D[] dataPoints, int numCoefficients)
        {
            double[] coeff = new double[numCoefficients];
            Mapack.Matrix m = new Mapack.Matrix(dataPoints.Length, numCoefficients);
            Mapack.Matrix y = new Mapack.Matrix(dataPoints.Length, 1);
            Mapack.Matrix x;

            for (int ii = 0; ii < dataPoints.Length; ii++)
                for (int jj = 0; jj < numCoefficients; jj++)
                    m[ii, jj] = Math.Pow(dataPoints[ii].x, jj);
            
            for (int jj = 0; jj < dataPoints.Length; jj++)
                y[jj, 0] = dataPoints[jj].y;

            // The normal equations are (MᵀM)x = Mᵀy. Powers up to x^6 of values near -70 make MᵀM
            // badly conditioned.
            Mapack.Matrix t = m.Transpose() * m;

            // When the normal matrix is singular, a zero coefficient vector is returned, so the
            // DAC would be set to 0.
            if (t.Determinant == 0)
                x = new Mapack.Matrix(numCoefficients, 1);
            else
            {
                t = t.Inverse;
                x = t * m.Transpose() * y;
            }

            for (int ii = 0; ii < numCoefficients; ii++)
                coeff[ii] = x[ii, 0];   // the '0' here just makes it a Dnx1 matrix

            return x;
        }

        /// <summary>
        /// IFMuxRFBurstTriggerDacRowChanged(), IFMuxRFBurstTriggerModeRowChanged(), IFMuxRFBurstWB255TriggerDacRowChanged(), IFMuxRFBurstWB255TriggerModeRowChanged() 
        /// are just event handlers for when they setting data is changed.  Because they feed into an array, the index is just the index of the array.
        /// </summary>
        void IFMuxRFBurstTriggerDacRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // use e.index to fill in the coefficient array
            int nIndex = e.Index;

            // if we don't have a valid index just dump out of the function
            if (nIndex <= 0) return;

            // The stored DAC value is truncated to an integer.
            m_RFBurstTriggerDacValues[nIndex - 1] = (int)e.Value;


        }

        void IFMuxRFBurstTriggerModeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // use e.index to fill in the coefficient array
            int nIndex = e.Index;

            // if we don't have a valid index just dump out of the function
            if (nIndex <= 0) return;

            m_RFBurstTriggerSettings[nIndex - 1] = e.Value;


        }
        void IFMuxRFBurstWB255TriggerDacRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // use e.index to fill in the coefficient array
            int nIndex = e.Index;

            // if we don't have a valid index just dump out of the function
            if (nIndex <= 0) return;

            m_RFBurstWB255TriggerDacValues[nIndex - 1] = (int)e.Value;


        }

        void IFMuxRFBurstWB255TriggerModeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // use e.index to fill in the coefficient array
            int nIndex = e.Index;

            // if we don't have a valid index just dump out of the function
            if (nIndex <= 0) return;

            m_RFBurstWB255TriggerSettings[nIndex - 1] = e.Value;


        }


        /// <summary>
        /// An implementation of a 2D Point struct for the curve fitter.
        /// </summary>
        protected struct Point2D
        {
            public double x;
            public double y;

            public Point2D(double x1, double y1)
            {
                x = x1;
                y = y1;
            }
        }

        /// <summary>
        /// Hardcoded data points of the dB response of the BCT trigger line, for later curve fit use.
        /// </summary>
        /// <param name="Points">Point2D array to fill</param>
        void fillArray(Point2D[] Points)
        {
            // pDbl and dzel supply the x and y values of the 81 fit points. Points.Length must not
            // exceed their length (81, which is CFSIZE).
            double[] pDbl = {9.12306278,7.90833209,6.79990055,5.7621014,4.72904209,3.72981705,2.71599282,1.72290265,0.708125438,-0.282084495,-1.29819587,-2.29163704,-3.30395913,-4.30245452,-5.31421285,-6.3077139,-7.31947756,-8.30943394,-9.32151579,-10.3168866,-11.308131,-12.3237871,-13.3115441,-14.3203524,-15.3017091,-16.2937404,-17.305145,-18.296849,-19.2990893,-20.266558,-21.2777144,-22.2667631,-23.2756653,-24.2639177,-25.2961456,-26.3083354,-27.304442,-28.3102245,-29.3007686,-30.2955903,-31.2866174,-32.2934451,-33.2866608,-34.2846154,-35.2818251,-36.289979,-37.2899286,-38.2894295,-39.2806478,-40.2901676,-41.2975395,-42.2579375,-43.2824918,-44.3254541,-45.2982612,-46.2409671,-47.4114636,-48.2561517,-49.3330547,-50.2150589,-51.3081584,-52.282199,-53.3324544,-54.2585951,-55.3216302,-56.2985355,-57.659016,-58.0666824,-59.2230411,-60.3489219,-61.2922606,-62.2465929,-63.5284465,-64.2008221,-65.406849,-66.0935319,-67.5825407,-69.3640042,-70.8797977,-71.5718681,-71.8503422};
            double[] dzel = {1.6138605,1.6107125,1.607388,1.6037173,1.5993893,1.5943386,1.5882281,1.5812173,1.5727766,1.5630646,1.5516709,1.5391598,1.5248767,1.5088165,1.4901975,1.4698889,1.4474973,1.424238,1.3993922,1.3743035,1.3486786,1.3222086,1.296094,1.2693338,1.2432033,1.217137,1.1908604,1.1655324,1.1399105,1.1156136,1.0900936,1.064997,1.0394963,1.0145094,0.98866948,0.96336584,0.93864044,0.91353791,0.8888797,0.86399536,0.83894981,0.81345506,0.78853254,0.76319321,0.73852836,0.71325,0.68854551,0.66328988,0.63843439,0.6131244,0.58759791,0.5627104,0.5373741,0.51263144,0.48754566,0.46292475,0.43776269,0.41336088,0.38853812,0.36430832,0.3399992,0.3166291,0.29343953,0.27149819,0.25022605,0.23014921,0.21201198,0.19530101,0.18072057,0.16795308,0.15701123,0.14766144,0.13990549,0.13345878,0.12814017,0.12375651,0.12024001,0.11736801,0.11515136,0.11325133,0.11181853};

            for (int i= 0; i<Points.Length; i++)
            {
                Points[i] = new Point2D(pDbl[i], dzel[i]);
            }
        }
    }
}
