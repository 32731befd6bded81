using System;

using Agilent.SAPhysics.AlignData.CalFiles;
using BasicCalData = Agilent.SAPhysics.AlignData.AlignDataFactory;
using Agilent.Physics.Timing;          // for SystemTimer

namespace HADS.SigAcq
{
    /// <summary>
    /// Class which provides the fractional portion of trigger position.
    /// </summary>
    public class ToronadoFractionalTrigger : LogicalMeasHW 
    {
        /// <summary>
        /// Switch to control accumulation of partial samples
        /// </summary>
        private BasicSwitch m_TrigInterpMainCounterEnable;

        /// <summary>
        /// Toronado digital parameters
        /// </summary>
        private ToronadoDigitalIf m_ToronadoDigitalIf;

        /// <summary>
        /// Toronado DMA driver
        /// </summary>
        private ToronadoDmaDriver m_ToronadoDmaDriver;
        /// <summary>
        /// ToronadoTrigger reference
        /// </summary>
        private ToronadoTrigger m_ToronadoTrigger;

        /// <summary>
        /// DifTrigger reference
        /// </summary>
        private DifTrigger m_DifTrigger;   

        /// <summary>
        /// Maximum value decremented each time trigger is interpolated.
        /// </summary>
        private int m_TriggerInterpolatorCountMax;

        /// <summary>
        /// Minimum value trigger interpolator counter reaches when 
        /// the trigger is interpolated once. 
        /// </summary>
        private int m_TriggerInterpolatorCountMin;

        /// <summary>
        /// Trigger Interpolator enable indication
        /// </summary>
        private bool m_TriggerInterpolatorEnable;
        
        /// <summary>
        /// High count value
        /// </summary>
        private int m_triggerInterpolatorHighCount;

        /// <summary>
        /// Low count value
        /// </summary>
        private int m_triggerInterpolatorLowCount;

        /// <summary>
        /// Minimum settling time for trigger interpolator counter
        /// </summary>
        private double m_TriggerInterpolatorSettlingInMilliSecs;

        /// <summary>
        /// Latch reference to read trigger interpolator count
        /// </summary>
        public Latch TrigInterpCountLatch;

        /// <summary>
        /// Latch reference to read indicator of trigger interpolator counter 
        /// phase.
        /// </summary>
        public Latch LastStretchStatusLatch;

        /// <summary>
        /// Latch reference to read/control sweep CPU partial sample register
        /// </summary>
        public Latch SweepCpuPartialSampleLatch;

        /// <summary>
        /// Decimation counter latch at the time of trigger
        /// </summary>
        public Latch DecimationCounterAtTriggerLatch;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ToronadoFractionalTrigger() : base()
        {
            m_TriggerInterpolatorCountMax = 0xFFFF;
            m_TriggerInterpolatorCountMin = 0;
        }

        /// <summary>
        /// Fractional trigger ratio for decimated clocks.
        /// </summary>
        public double TriggerInterpolatorRatioForDecimatedClocks
        {
            get
            {
                // Refer to "Aries_Partial_Sample_and_Resampling_v3.pdf" 
                // for all reference to equations
                double ratio = 0.0;
                if ((m_ToronadoDigitalIf is ToronadoDigitalIf)
                    && (DecimationCounterAtTriggerLatch is Latch)
                    && (DecimationCounterAtTriggerLatch.Bound))

                {
                    // Private variables for readability of equation
                    uint x = m_ToronadoDigitalIf.DecFine;
                    uint y = m_ToronadoDigitalIf.DecCoarse;
                    uint z = m_ToronadoDigitalIf.VideoDecimation;
                    int f1 = m_ToronadoDigitalIf.PdsfDecRate;
                    int f2 = m_ToronadoDigitalIf.IQDecRate;

                    uint decimationCounterAtTriggerLatch = 0;
                    DecimationCounterAtTriggerLatch.Get(ref decimationCounterAtTriggerLatch);
                    
                    // Decode 32-bit format
                    uint decimationCount_N = (decimationCounterAtTriggerLatch & 0x01800000) >> 23;
                    // Bit layout of the latched word: N is bits 23-24, M bits 15-22, C bits 3-14
                    // and B bit 0. Bits 1-2 and 25-31 are ignored. Example: 0x00808009 gives N=0,
                    // M=1, C=1, B=1.
                    uint decimationCount_M = (decimationCounterAtTriggerLatch & 0x007F8000) >> 15;
                    uint decimationCount_C = (decimationCounterAtTriggerLatch & 0x00007ff8) >> 3;
                    uint decimationCount_B = (decimationCounterAtTriggerLatch & 0x00000001);

                    // Start with last decimated value and decrement the counter to the value
                    // of trigger. Decrementing is based on TRIGGER-TO-OUTPUT-DELAY
                    // (b = 2) and decrements N,M,C,B.
                    int b = 0;

                    // Runs exactly twice. Each pass steps B from 1 to 0 without touching C, M or
                    // N, or from 0 to 1 while borrowing one from C, with the borrow moving on to M
                    // and N when they are zero.
                    for (b = 2; b > 0; b--)
                    {
                        if (decimationCount_B == 0)
                        {
                            // For passing B=1->0 transition there must be a change
                            // to C or to C & M (i.e. C==0 -> C-- or M==0 -> M--)
                            // Otherwise, do not change the value of M, N, C, B

                            if (decimationCount_C == 0)
                            {
                                // Wrap condition for C
                                if (decimationCount_M == 0)
                                {
                                    // Wrap condition for M
                                    decimationCount_N--;
                                }
                                // Unsigned arithmetic, so decrementing zero gives uint.MaxValue.
                                // The wrap checks below rely on that value to detect the borrow.
                                decimationCount_M--;
                            }

                            // Subtract by one
                            decimationCount_C--;

                            // Wrap condition for N, M, C
                            if (decimationCount_N == uint.MaxValue)
                            {
                                // N counts modulo z. If z is 0, this also wraps to uint.MaxValue.
                                decimationCount_N = z - 1;
                            }

                            if (decimationCount_M == uint.MaxValue)
                            {
                                // M reloads to x, not x - 1, so its range is 0..x inclusive. C
                                // below behaves the same way with y.
                                decimationCount_M = x;
                            }

                            if (decimationCount_C == uint.MaxValue)
                            {
                                decimationCount_C = y;
                            }

                        }

                        // Wrap condition: B=1 to B=0 if NMC!=0 (as described above)
                        // or B=2 to B=1 
                        if (decimationCount_B == 1)
                        {
                            decimationCount_B = 0;
                        }
                        else
                        {	
                            decimationCount_B = 1;

                        }

                    }

                    // Inversion and Block Thinning Enabled Flag
                    // Indicates that there is no PDS/ADC/Ram data and 
                    // CIC is still clocking
                    int decimationCountAdjustment = 0;

                    // Applies only when all four fields are zero after stepping back and
                    // pre-trigger is off. The result is then lowered by one whole decimated
                    // sample. This reads m_ToronadoDmaDriver without a type check, so Bind must
                    // have found the DMA driver.
                    if ((decimationCount_C == 0)
                        && (decimationCount_M == 0)
                        && (decimationCount_N == 0)
                        && (decimationCount_B == 0)
                        && (!m_ToronadoDmaDriver.PreTriggerEnabled))
                    {
                        // deincrement value
                        decimationCountAdjustment = -1;
                    }

                    // Unbiased Quantization Error
                    int preTriggerCount = (int)((int)(x - decimationCount_M) * (long)(y + 1) + (y - decimationCount_C));

                    // Almost Periodic Components
                    uint preTriggerSampleFraction = 1 - decimationCount_B;

                    // Anti-Alias filter delay
                    double aaFilterDelay = TriggerInterpolatorRatioForUndecimatedClocks;

                    // The waveform trigger index contains all of the Decimated clocks
                    // we can add all of the undecimated clocks at our sampling rate 
                    // (in the case of spans less than 100kHz that are not decimated 
                    // then we have the fractional trigger all by itself.)
                    double addition = (z - 1 - decimationCount_N) * f1 + (1 + aaFilterDelay) / 2.0;

                    // Calculate fractional trigger
                    ratio = (preTriggerCount + (0.5 * preTriggerSampleFraction) + addition) / f2 + decimationCountAdjustment;
                }
                
                // Returns 0 when the digital interface is missing or the decimation latch is
                // unbound.
                return ratio;
            }
        }

        /// <summary>
        /// Fractional trigger ratio for undecimatead clocks
        /// </summary>
        public double TriggerInterpolatorRatioForUndecimatedClocks
        {
            get
            {
                double ratio = 0.0;

             	// Only triggers flagged as external to Toronado are interpolated. For any other
             	// trigger this property returns 0.
             	if ((m_ToronadoTrigger is ToronadoTrigger)
                    && (m_ToronadoTrigger.IsTriggerExternalToToronado))
                {
                    // Get trigger interpolator count. Check for -1 to see if 
                    // the count read was valid.
                    int count = TriggerInterpolatorCount;
                    // -1 means the latches were unbound. The ratio then stays 0.
                    if (count != -1)
                    {
                        double quotient = (count - m_triggerInterpolatorLowCount);
                        // High and low come from the DifTriggers cal file. Until both rows have
                        // been received they stay at 0, the divisor is not positive and the ratio
                        // stays 0.
                        double divisor = m_triggerInterpolatorHighCount - m_triggerInterpolatorLowCount;

                        // avoid divide by zero
                        if (divisor > 0)
                        {
                            // Normalises count into [0,1] between the low and high calibration
                            // points. Example: low=100, high=300, count=150 gives 0.25, which is
                            // returned as -0.25.
                            ratio = quotient/divisor;
                            if (ratio > 1)
                            {
                                ratio = 1;
                            }
                            else if (ratio < 0)
                            {
                                ratio = 0;
                            }
                        }
                    }
                }
                // Flip value for LOG method
                return (-1 * ratio);
            }
        }

        /// <summary>
        /// Trigger Interpolator Count
        /// </summary>
        /// <return>
        /// Returns the partial-sample register value.  Returns -1 if partial-
        /// sample latch is not bound.
        /// </return>
        public int TriggerInterpolatorCount
        {
            get
            {
                int interpolatorCount = -1;

                // Check to ensure that the latches is bound 
                // and read the value in the partial-sample register.
                if ((TrigInterpCountLatch is Latch) 
                    && (TrigInterpCountLatch.Bound)
                    && (LastStretchStatusLatch is Latch)
                    && (LastStretchStatusLatch.Bound))
                {
                    int stretchStatus = 0;
                    int retryCount = 0;

                    // Always waits at least one settling period before the first status read.
                    do
                    {
                        // Wait for the setting time
                        retryCount++;

                        // Tarry is passed seconds, so the millisecond setting is divided by 1000.
                        SystemTimer.Tarry(TriggerInterpolatorSettlingInMilliSecs / 1000.0);

                        // If the last stetch is partial-sample interpolation on a
                        // downcount, the partial-sample value does not settle until after
                        // the following partial sample stretch.
                        LastStretchStatusLatch.Get(ref stretchStatus);

                    } while ((stretchStatus != 0) && (retryCount < 100));

                    // Now it is safe to read the partial-sample register
                    int count = 0;
                    // Read only after the settle loop, because a partial-sample downcount is not
                    // valid until the following stretch completes.
                    TrigInterpCountLatch.Get(ref count);

                    interpolatorCount = count;
                }

                return interpolatorCount;
            }
        }

        /// <summary>
        /// Maximum value decremented each time trigger is interpolated.
        /// </summary>
        public int TriggerInterpolatorCountMax
        {
            get
            {
                return m_TriggerInterpolatorCountMax;
            }
        }

        /// <summary>
        /// Minimum value that trigger interpolator counter reaches when the trigger
        /// is interpolated once. 
        /// </summary>
        public int TriggerInterpolatorCountMin
        {
            get
            {
                return m_TriggerInterpolatorCountMin;
            }
        }

        /// <summary>
        /// Minimum settling time for trigger interpolator counter
        /// </summary>
        public double TriggerInterpolatorSettlingInMilliSecs
        {
            get
            {
                return m_TriggerInterpolatorSettlingInMilliSecs;
            }
            set
            {
                // Defaults to 0 until it is set. The settle loop then re-reads status with no
                // wait.
                m_TriggerInterpolatorSettlingInMilliSecs = value;                
            }
        }

        /// <summary>
        /// Trigger Interpolator enable/disable
        /// </summary>
        /// <returns>The state of the partial-sample accumulation switch</returns>
        public bool TriggerInterpolatorEnable
        {
            get
            {
                return m_TriggerInterpolatorEnable;
            }
            set
            {
                // Eliminate redundant function calls and make sure the switch is 
                // bound. 
                if ((m_TrigInterpMainCounterEnable is BasicSwitch) 
                    && (m_DifTrigger is DifTrigger)
                    && (value != m_TriggerInterpolatorEnable)
                    && m_DifTrigger.ml_ExtSweepTrigMux.Bound)
                {
                    if (value == true)
                    {
                        // Select external trigger interpolator control
                        m_DifTrigger.ml_ExtSweepTrigMux.Set( 0x7 );  //Changing the trigger select setting

                        // d) U8046 K3:CLOSE to enable partial-sample accumulation
                        m_TrigInterpMainCounterEnable.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    }
                    else
                    {
                        // d) U8046 K3:OPEN to disable partial-sample accumulation
                        m_TrigInterpMainCounterEnable.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        
                        // Clears the sweep CPU partial-sample register after accumulation is
                        // opened. Unlike UpdateTriggerInterpolatorCount, this does not check that
                        // the latch is bound.
                        SweepCpuPartialSampleLatch.Set(0);
                    }

                    // Stored only after the hardware calls succeed. If a call throws, the cached
                    // state and the hardware may disagree.
                    m_TriggerInterpolatorEnable = value;
                }
            }
        }

        /// <summary>
        /// Bind hardware using hardware manager
        /// </summary>
        /// <param name="hwMgr">Hardware manager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Register callback function
            BasicCalFile currCalFile = BasicCalData.Instance.GetCalFile("DifTriggers") as BasicCalFile;
            // Subscribes on every Bind call. Binding more than once adds duplicate handlers, which
            // only rewrite the same fields.
            if (currCalFile is BasicCalFile)
            {
                currCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DifTriggersRowChanged);
            }

            // These calls assume all four latch fields were assigned beforehand. A null field
            // throws here.
            TrigInterpCountLatch.Bind(hwMgr);
            LastStretchStatusLatch.Bind(hwMgr);
            SweepCpuPartialSampleLatch.Bind(hwMgr);
            DecimationCounterAtTriggerLatch.Bind(hwMgr);
            
            // Grab reference to switch
            m_TrigInterpMainCounterEnable = hwMgr.GetHardware("TrigInterpMainCounterEnable") as BasicSwitch;
            
            // Grab reference to digital interface
            m_ToronadoDigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;

            // Grab reference to DMA driver            
            m_ToronadoDmaDriver = hwMgr.GetHardware("ToronadoDmaDriver") as ToronadoDmaDriver;

            // Grab reference to trigger
            m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as ToronadoTrigger;

            // Grab reference to DIF trigger
            m_DifTrigger = hwMgr.GetHardware("DifTrigger") as DifTrigger;
        }

        /// <summary>
        /// Switch enable/disable of partial-sample accumulation on and off to reset counter.
        /// </summary>
        public void UpdateTriggerInterpolatorCount()
        {
            if ((SweepCpuPartialSampleLatch is Latch)
                && (SweepCpuPartialSampleLatch.Bound))
            {
                // Writing 0 and then 1 pulses the register, which resets the interpolator counter
                // and leaves accumulation enabled. Does nothing if the latch is unbound.
                SweepCpuPartialSampleLatch.Set(0);
                SweepCpuPartialSampleLatch.Set(1);
            }
        }

        /// <summary>
        /// Callback function for difTriggers.cal file
        /// </summary>
        /// <param name="sender">source of event</param>
        /// <param name="e">cal file change arguments</param>
        private void DifTriggersRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int i_index = e.Index;

            // Only cal rows 1 (high count) and 2 (low count) are used. All other indices are
            // ignored.
            if (i_index <= 0 || i_index > 2)
            {
                return;
            }

            double d_value = e.Value;

            switch (i_index)
            {
                case 1:
                    // The double is truncated toward zero, so 299.9 becomes 299.
                    m_triggerInterpolatorHighCount = (int)d_value;
                    break;

                case 2:
                    m_triggerInterpolatorLowCount = (int)d_value;
                    break;
            }
        }
    }

}
