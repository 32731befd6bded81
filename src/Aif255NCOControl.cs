using System;
using Agilent.Physics;
using Agilent.PhysicsServices;

namespace HADS
{
    /// <summary>NCO control for Aif255</summary>
    public class Aif255NCOControl : LogicalMeasHW
    {

        #region Members

        /// <summary>
        /// Phase step is CLOCK_FREQ / 2^32 = 2.4e9 / 4294967296, about 0.559 Hz per increment
        /// count.
        /// </summary>
        private const uint PHASE_BITS = 32;
        private const double CLOCK_FREQ = 2.4e9;
        public const double DefaultReferenceBin = 434.0;

        /// <summary>NCO Phase increment latches</summary>
        public Latch ml_PhaseIncrement;
        /// <summary>NCO channel offset 0</summary>
        public Latch ml_Channel0Offset;
        /// <summary>NCO channel offset 1</summary>
        public Latch ml_Channel1Offset;
        /// <summary>NCO channel offset 2</summary>
        public Latch ml_Channel2Offset;
        /// <summary>NCO channel offset 3</summary>
        public Latch ml_Channel3Offset;
        /// <summary>NCO channel offset 4</summary>
        public Latch ml_Channel4Offset;
        /// <summary>NCO channel offset 5</summary>
        public Latch ml_Channel5Offset;
        /// <summary>NCO channel offset 6</summary>
        public Latch ml_Channel6Offset;
        /// <summary>NCO channel offset 7</summary>
        public Latch ml_Channel7Offset;
        /// <summary>NCO load strobe</summary>
        public Latch ml_Load;
        /// <summary>NCO reset</summary>
        public Latch ml_Reset;

        // Variables
        private bool m_ValidHardware = false;
        private double m_CurrentFreq;
        private double m_ActualCurrentFreq;
        private double m_DeltaFreq;
        private double m_ReferenceBin;
        /// <summary>
        /// Stored for callers only; SetFrequency and PredictFrequency do not use it.
        /// </summary>
        private double m_PhaseDeltaFactor;

        #endregion Members

        #region Properties

        /// <summary>Get the current NCO frequency value</summary>
        public double CurrentFrequency
        {
            get
            {
                return m_CurrentFreq;
            }
        }

        /// <summary>Get the actual NCO frequency value</summary>
        public double ActualCurrentFrequency
        {
            get
            {
                return m_ActualCurrentFreq;
            }
        }

        /// <summary>Set the delta frequency value</summary>
        public double DeltaFrequency
        {
            get
            {
                return m_DeltaFreq;
            }
            set
            {
                m_DeltaFreq = value;
            }
        }

        /// <summary>Get and set the reference bin</summary>
        public double ReferenceBin
        {
            get { return this.m_ReferenceBin; }
            set { this.m_ReferenceBin = value; }
        }

        /// <summary>Get and set the phase delta factor</summary>
        public double PhaseDeltaFactor
        {
            set { this.m_PhaseDeltaFactor = value; }	
	        get { return this.m_PhaseDeltaFactor; }
        }

        #endregion Properties

        #region Functions

        /// <summary>Default constructor.</summary>
        public Aif255NCOControl()
        {
            m_ValidHardware = false;
            m_CurrentFreq = 0;
        }

        /// <summary>Bind external resources to this instance.</summary>
        /// <param name="hwMgr">The hardware manager from which to acquire required hardware references</param>
        public override void Bind(HardwareManager hwMgr)
        {
            ml_PhaseIncrement.Bind(hwMgr);
            ml_Channel0Offset.Bind(hwMgr);
            ml_Channel1Offset.Bind(hwMgr);
            ml_Channel2Offset.Bind(hwMgr);
            ml_Channel3Offset.Bind(hwMgr);
            ml_Channel4Offset.Bind(hwMgr);
            ml_Channel5Offset.Bind(hwMgr);
            ml_Channel6Offset.Bind(hwMgr);
            ml_Channel7Offset.Bind(hwMgr);
            ml_Load.Bind(hwMgr);
            ml_Reset.Bind(hwMgr);
        }

        /// <summary>Initialize this instance.</summary>
        public override void Init()
        {
            if( (ml_PhaseIncrement != null) && ml_PhaseIncrement.Bound && 
                (ml_Channel0Offset != null) && ml_Channel0Offset.Bound && 
                (ml_Channel1Offset != null) && ml_Channel1Offset.Bound && 
                (ml_Channel2Offset != null) && ml_Channel2Offset.Bound && 
                (ml_Channel3Offset != null) && ml_Channel3Offset.Bound && 
                (ml_Channel4Offset != null) && ml_Channel4Offset.Bound && 
                (ml_Channel5Offset != null) && ml_Channel5Offset.Bound && 
                (ml_Channel6Offset != null) && ml_Channel6Offset.Bound && 
                (ml_Channel7Offset != null) && ml_Channel7Offset.Bound && 
                (ml_Reset != null) && ml_Reset.Bound && 
                (ml_Load != null) && ml_Load.Bound ) 
            {
                m_ValidHardware = true;
            }
        }

        /// <summary>Change frequency. Calculate and apply the channel offsets.</summary>
        /// <param name="freq">The frequency.</param>
        public bool SetFrequency( double freq )
        {
            bool status = false;
            
            // An unchanged request returns true without touching hardware. Because m_CurrentFreq
            // starts at 0, SetFrequency(0) returns true even when the hardware is not valid.
            if( freq == m_CurrentFreq )
            {
                status = true;
            }
            else
            {
                if( m_ValidHardware )
                {
                    // Example: 100 MHz gives 100e6 * 2^32 / 2.4e9 = 178956970.67, so floor
                    // 178956970 and ceiling 178956971.
                    uint phaseFloor = (uint)Math.Floor(freq*Math.Pow(2,PHASE_BITS)/CLOCK_FREQ);
                    uint phaseCeiling = (uint)Math.Ceiling(freq*Math.Pow(2,PHASE_BITS)/CLOCK_FREQ);
                    double frequencyFromFloor = (double)phaseFloor * CLOCK_FREQ / Math.Pow(2,PHASE_BITS);
                    double frequencyFromCeiling = (double)phaseCeiling * CLOCK_FREQ / Math.Pow(2,PHASE_BITS);

                    //Check to see if the integer solution is closer to the Floor or Ceiling of the floating-point solution
                    uint phase;
                    // Ties go to the floor value. In the example the ceiling is closer (0.33 vs
                    // 0.67 counts), so phase = 178956971, about 100000000.19 Hz.
                    if (Math.Abs(frequencyFromFloor-freq)<=Math.Abs(frequencyFromCeiling-freq))
                    {
                        phase = phaseFloor;
                    }
                    else
                    {
                        phase = phaseCeiling;
                    }

                    // Eight channels run in parallel. Each advances by 8 phase steps per clock,
                    // and channel k starts k steps ahead, so together they form one continuous
                    // sequence. The products wrap modulo 2^32 like the 32-bit phase accumulator.
                    ml_PhaseIncrement.Set(phase*8);
                    ml_Channel0Offset.Set(0);
                    ml_Channel1Offset.Set(phase);
                    ml_Channel2Offset.Set(phase*2);
                    ml_Channel3Offset.Set(phase*3);
                    ml_Channel4Offset.Set(phase*4);
                    ml_Channel5Offset.Set(phase*5);
                    ml_Channel6Offset.Set(phase*6);
                    ml_Channel7Offset.Set(phase*7);
                    // Load then reset applies the new increment and offsets together.
                    ml_Load.Set(1);
                    ml_Reset.Set(1);

                    m_CurrentFreq = freq;
                    // Actual frequency is the quantized value and differs from freq by at most
                    // half a step, about 0.28 Hz.
                    m_ActualCurrentFreq = (double)phase * CLOCK_FREQ / Math.Pow(2,PHASE_BITS);
                    status = true;
                }
            }

            return status;
        }

        /// <summary>
        /// Predict the frequency after capture based on the input frequency.
        /// </summary>
        /// <param name="freq">Center of interest that was set to the NCO</param>
        /// <returns>Closer frequency between the floor and ceiling values</returns>
        public double PredictFrequency(double freq)
        {
            // Same quantization as SetFrequency, but ties go to the ceiling value here. Needs no
            // hardware.
            double preciseVal = freq * Math.Pow(2,PHASE_BITS) / CLOCK_FREQ;
            double phaseCeiling = ( Math.Ceiling(preciseVal) ) * CLOCK_FREQ / Math.Pow(2,PHASE_BITS);
            double phaseFloor = ( Math.Floor(preciseVal) ) * CLOCK_FREQ / Math.Pow(2,PHASE_BITS);
            double diffCeiling = Math.Abs(freq - phaseCeiling);
            double diffFloor = Math.Abs(freq - phaseFloor);

            // Return the closer frequency between Floor and Ceiling
            if (diffCeiling <= diffFloor)
            {
                return phaseCeiling;
            }
            else
            {
                return phaseFloor;
            }
        }		

        /// <summary>Reset NCO.</summary>
        public void Restart()
        {
            ml_Reset.Set(1);
        }
        
        #endregion Functions
    }
}
