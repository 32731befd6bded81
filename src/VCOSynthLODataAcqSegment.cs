/*
 * Derives the sweep timing, fractional-N increments and status flags for one LO data-acquisition
 * segment tuned by a VCO synthesizer that can run from either of two reference frequencies. The
 * constructor sets a pre-sweep time that depends on the LO mode, builds the four frequency-info
 * objects and sets the references to 50 MHz and 50 MHz × 96/97. Apply runs CalcParameters first.
 * CalcRefSelect then checks whether a narrow sweep lies near a reference harmonic or
 * half-harmonic; if so, it flips the reference and a second CalcParameters pass recomputes
 * everything. CalcParameters chooses swept, stepped or zero-span handling, widens the acquisition
 * range by pre- and post-sweep margins and records resolution and step-rate status.
 */
using System;

namespace HADS
{
    public class VCOSynthLODataAcqSegment : LODataAcqSegment, ICloneable
    {
        protected double WallabyRefFreq;
        protected double WallabyAlternateRefFreq;
        protected Int32 m_ModulusSelect;
        public VCOSynthLODataAcqSegment(Int32 nBuckets, Double ifFreq,
                                        Int32 loHarmonic, Int32 vcoHarmonic,
                                        Agilent.Physics.LOMode loMode)
                  :base(          nBuckets, ifFreq,
                        loHarmonic, vcoHarmonic, loMode)
        {
            // The RefSelect setter below maps this 0 to m_RefSelect 0, so RefFreq starts at the 50
            // MHz primary reference.
            this.RefSelect = 0;   //  Set to the default reference to initialize for a sweep.
            // LO modes other than these three leave PreSweepTime unchanged here.
            if (loMode == Agilent.Physics.LOMode.SingleLoopDigital)
                PreSweepTime = 20e-006;     // Minimum LO Setting Time
            else if (loMode == Agilent.Physics.LOMode.DualLoop)
                PreSweepTime = 400e-006;     // Tunes DualLoop LO with Hi-res ramp to FM
            else if (loMode == Agilent.Physics.LOMode.DualLoopLowBW)
                PreSweepTime = 50e-006;     // Minimum LO Setting Time

            // The DataAcq pair holds the range that data is actually collected over. m_Start and
            // m_Stop hold the full LO sweep, which CalcParameters widens by the pre- and
            // post-sweep margins.
            this.m_DataAcqStart = (LOFreqInfo)new VCOSynthLOFreqInfo(this);
            this.m_DataAcqStop = (LOFreqInfo)new VCOSynthLOFreqInfo(this);

            this.m_Start = (LOFreqInfo)new VCOSynthLOFreqInfo(this);
            this.m_Stop = (LOFreqInfo)new VCOSynthLOFreqInfo(this);

            WallabyRefFreq = 50e+6;
            // This is about 49.4845 MHz. Moving the reference shifts where the multiples of
            // RefFreq fall, which is what CalcRefSelect relies on to move a sweep off a harmonic
            // boundary.
            WallabyAlternateRefFreq = WallabyRefFreq * 96.0 / 97.0;

            StayOutOfStepped = false;   //  Defaults to false:  Allow Stepped
        }
        public override double RefFreq
        {   get { return (RefSelect != 0) ? WallabyAlternateRefFreq : WallabyRefFreq; }
        }
        /// <summary>
        /// Any nonzero value is stored as 1, so m_RefSelect written through this setter is only
        /// ever 0 or 1.
        /// </summary>
        public override int RefSelect
        {   set { m_RefSelect = (value != 0) ? 1 : 0; }
        }
        public virtual int ModulusSelect
        { get { return m_ModulusSelect; }
          set { m_ModulusSelect = value; }
        }
        /// <summary>
        /// True once a swept CalcParameters pass has stored a nonzero quantized acquisition time.
        /// The stepped and zero-span branches do not write m_ActualDataAcqTime.
        /// </summary>
        public override bool AdjustBucketLengthForQuantization
        {   get { return (0.0 != m_ActualDataAcqTime) ? true : false; }
        }
        /// <summary>
        /// CalcParameters must run first so that Start and Stop hold FracNFreq values for the
        /// current reference, which CalcRefSelect reads. If the reference is toggled, those
        /// parameters are stale and are computed once more; the second result is not checked again.
        /// </summary>
        public override void Apply()
        {
            this.CalcParameters();

            if (CalcRefSelect())
                this.CalcParameters();
        }
        /// <summary>
        /// Produces the NF change per reference tick divided once more by RefFreq, i.e. NFRange /
        /// (sweepTime × RefFreq²), then quantizes it to the 2^-48 fixed-point step. Example:
        /// NFRange 2, sweepTime 1 ms and RefFreq 50 MHz give 50000 ticks and 4e-5 per tick. That
        /// makes m_NFIncrement 8e-13, which is 225.18 LSBs and truncates to 225/2^48 ≈ 7.9936e-13.
        /// </summary>
        protected override void CalcNFIncrement(Double StartFracNFreq, Double StopFracNFreq, Double sweepTime)
        {
            Double TargetNFEndIncrement;

            Double NFRange = (StopFracNFreq - StartFracNFreq);

            // A zero range clears the increments and returns before any division.
            if (0.0 == NFRange)
            {
                this.ClearNFIncrements();
                return;
            }
            Double NsTrigResTime = sweepTime * RefFreq;
            TargetNFEndIncrement = NFRange / NsTrigResTime;

            m_NFIncrement = (Decimal)TargetNFEndIncrement / (Decimal)this.RefFreq;

            NFflt64 nfinc = (Double)NFIncrement;
            // NFflt64 truncates toward zero, so the actual increment is never larger in magnitude
            // than the target, and anything under one 2^-48 LSB becomes zero.
            m_ActualNFIncrement = (Decimal)((Int64)nfinc.getBits() / NFflt64.TwoRaisedTo48);
        }
        public override Double RatioRefFreq
        {
            get { return this.RefFreq / 50e+6; }
        }
        /// <summary>
        /// Returns true only after toggling m_RefSelect. Manual mode never changes the reference,
        /// Auto mode only considers sweeps spanning less than 0.51 reference multiples, and any
        /// other setting throws.
        /// </summary>
        protected virtual bool CalcRefSelect()
        {
            Double startRefFreq = this.Start.FracNFreq / this.RefFreq;
            Double stopRefFreq = this.Stop.FracNFreq / this.RefFreq;

            double scaledFineResolution = 10000;    //  Fine Resolution Zone so Fine Resolution trigger won't glitch (10kHz)

            ConfigureRefSelect config = this.ConfigureRefSelect;
            if (config == HADS.ConfigureRefSelect.Auto)
            {
                double span = stopRefFreq - startRefFreq;  //  Full span of sweep

                if (System.Math.Abs(span) < 0.51)   //  If span is small enough to be crossing a harmonic [RefFreq*N +/- 1/2] boundary
                {
                    double localStart, localStop;

                    // Gives the distance in Hz from each end to its nearest multiple of RefFreq,
                    // for non-negative ratios. For example, a ratio of 3.999 at 50 MHz rounds to 4
                    // and gives 50 kHz, which is inside the 100 kHz zone tested below.
                    localStart = System.Math.Abs(startRefFreq - (int)(startRefFreq + 0.5)) * this.RefFreq;
                    localStop = System.Math.Abs(stopRefFreq - (int)(stopRefFreq + 0.5)) * this.RefFreq;

                    // This is the midpoint of the sweep in units of RefFreq, and only its
                    // fractional part is used; e.g. 7.505 gives 0.505.
                    double crossoverPosition = startRefFreq + (stopRefFreq - startRefFreq) / 2;  //  Crossover Position decimal bits position
                    double crossoverPositionFrac = crossoverPosition - System.Math.Floor(crossoverPosition);    //  Truncate away bits above the decimal position

                    double TwoStepEdge = 0.01; //  Where Ref Freq Crossover Region lies

                    // Toggles when either end lies within 10 × 10 kHz of a reference multiple, or
                    // when the midpoint fraction lies within 0.01 of an integer or of one half.
                    // The 0.505 example falls inside (0.49, 0.51) and toggles.
                    if ((localStart < (10.0 * scaledFineResolution))
                         || (localStop < (10.0 * scaledFineResolution))
                         || (crossoverPositionFrac > (1 - TwoStepEdge))
                         || (crossoverPositionFrac < TwoStepEdge)
                         || (crossoverPositionFrac > (0.5 - TwoStepEdge)
                             && crossoverPositionFrac < (0.5 + TwoStepEdge)))
                    {
                        if (m_RefSelect == 0)
                            m_RefSelect = 1;
                        else
                            m_RefSelect = 0;

                        return true;           // Gotta set Ref Select & call CalcParameters again
                    }
                }
            }
            else if (config != HADS.ConfigureRefSelect.Manual)
                throw new Exception("Invalid ConfigureRefSelect enum");

            return false;
        }
        /// <summary>
        /// Three branches fill the sweep state: retrace and transition segments reuse their display
        /// range, a nonzero acquisition span becomes swept or stepped, and equal start and stop
        /// frequencies become zero span. After any branch, the method adjusts the post-sweep delay
        /// and the actual sweep time and sets the step-resolution and step-rate status.
        /// </summary>
        protected void CalcParameters()
        {
            if (SegmentType == HADS.SegmentType.Retrace
                || SegmentType == HADS.SegmentType.Transition)
            {
                /* The DataAcq and Display Start/Stop Freqs are one and the same.
                 */
                m_DataAcqStart = (LOFreqInfo)m_Start.Clone();
                m_DataAcqStop = (LOFreqInfo)m_Stop.Clone();

                // Spans up to 1e-5 Hz count as zero span. The sweep time of a real span comes from
                // the m_SweepRate the segment already holds.
                if (System.Math.Abs(m_Stop.Freq - m_Start.Freq) > 1e-05)
                {
                    m_SweepMode = LOSweepMode.Swept;
                    //  All variables for a retrace are already correctly setup.
                    m_SweepTime = System.Math.Abs(m_Stop.Freq - m_Start.Freq) / m_SweepRate;

                    this.CalcNFIncrement(m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime);
                    m_NFStep = 0.0;

                    if (m_NFIncrement == (Decimal)0.0)
                        throw new Exception("Invalid Resolution");

                    // An increment below 1000 LSBs of 2^-48 is rejected; e.g. 500 LSBs gives 1/500
                    // = 0.002, which is above 1e-3.
                    if (System.Math.Abs(1.0 / ((Double)m_NFIncrement * NFflt64.TwoRaisedTo48)) > 1e-3)
                        throw new Exception("Invalid Resolution");
                }
                else    //  Zero Span
                {
                    m_SweepMode = LOSweepMode.ZeroSpan;
                    m_SweepTime = 0.0;

                    this.ClearNFIncrements();
                    m_NFStep = 0.0;
                    // Pins the stop NF to the start NF so the LO does not move.
                    m_Stop.FracNFreq = m_Start.FracNFreq;
                }

            }
            else if (m_DataAcqStart.Freq != m_DataAcqStop.Freq)
            {
                // Swept is the default here; the resolution test below can downgrade it to
                // Stepped.
                m_SweepMode = LOSweepMode.Swept;

                CalcNFIncrement(m_DataAcqStart.FracNFreq, m_DataAcqStop.FracNFreq, m_DataAcqSweepTime);

                m_ResolutionStatus = ResolutionStatus.OK;

                if (m_NFIncrement == (Decimal)0 || (m_ActualNFIncrement != (Decimal)0 && (TGState == true ||
                        RFPreselStepMode == true || StayOutOfStepped == true)))
                {
                    // The increment is calculated assuming that the next LO state will have
                    // an 'end' fine tune that is the next consecutive fine tune.  When you are
                    // rolling to a new reference that will be true only on a few cases.  Therefore
                    // the math will break and give a -inf-inf increment (which is infinitely invalid).
                    // Resolution is also ignored when TG is on, when RF Preselector Step Mode is on,
                    // and when stepped LO is to be avoided, unless the quantized increment is zero.
                    m_ResolutionStatus = ResolutionStatus.NA;
                }
                else if (System.Math.Abs(1.0 / ((Double)m_NFIncrement * NFflt64.TwoRaisedTo48)) > 1e-3)
                {
                    // This uses the same 1000-LSB threshold as for retraces, but here a ramp that
                    // is too fine switches to stepped tuning instead of throwing.
                    m_ResolutionStatus = ResolutionStatus.Stepped;
                    m_SweepMode = LOSweepMode.Stepped;
                }

                if (m_SweepMode == LOSweepMode.Swept)
                {
                    // Recomputes the acquisition time from the quantized increment so the ramp
                    // still covers the full NF range. With the 225-LSB example from
                    // CalcNFIncrement, the 1 ms request becomes about 1.0008 ms.
                    m_ActualDataAcqTime = AdjustDataAcqTimeForActualNFIncrementWhenSweeping(m_DataAcqStart.FracNFreq,
                                                                                             m_DataAcqStop.FracNFreq);

                    // One bucket interval, added to the post-sweep margin; e.g. 1 ms over 101
                    // buckets gives 10 µs, and a single bucket adds nothing.
                    Double stepIncrement = 0.0;
                    if (NBuckets > 1)
                        stepIncrement = m_ActualDataAcqTime / (NBuckets - 1);
                    else
                        stepIncrement = 0.0;

                    m_SweepRate = System.Math.Abs(m_DataAcqStop.Freq - m_DataAcqStart.Freq) / m_ActualDataAcqTime;
                    if (TGState == true || RFPreselStepMode == true)	// Don't append pre- and post-sweeps when TG is on
                    {
                        m_Start.Freq = m_DataAcqStart.Freq;
                        m_Stop.Freq = m_DataAcqStop.Freq;
                    }
                    else
                    {
                        // Margins are converted to frequency at the sweep rate; e.g. 1e9 Hz/s with
                        // a 20 µs pre-sweep starts the LO 20 kHz early.
                        m_Start.Freq = m_DataAcqStart.Freq - m_SweepRate * PreSweepTime;
                        m_Stop.Freq = m_DataAcqStop.Freq + m_SweepRate * (PostSweepTime + ExtendSweepTime + stepIncrement);
                    }

                    m_SweepTime = System.Math.Abs(m_Stop.Freq - m_Start.Freq) / m_SweepRate;

                    CalculateGateParameters();
                }
                else if (m_SweepMode == LOSweepMode.Stepped)
                {
                    // Unlike the swept branch, this rate keeps its sign and uses the requested
                    // acquisition time rather than a quantized one.
                    m_SweepRate = (m_DataAcqStop.Freq - m_DataAcqStart.Freq) /
                                        m_DataAcqSweepTime;
                    m_Start.Freq = m_DataAcqStart.Freq - m_SweepRate * PreSweepTime;
                    m_Stop.Freq = m_DataAcqStop.Freq + m_SweepRate *
                                                     (PostSweepTime + ExtendSweepTime);

                    m_SweepTime = (m_Stop.Freq - m_Start.Freq) / m_SweepRate;
                    CalculateGateParameters();

                    m_NFIncrement = new Decimal(0);
                    m_ActualNFIncrement = new Decimal(0);

                    Double actualNFRange = m_Stop.FracNFreq - m_Start.FracNFreq;
                    // Searches upward from a count of 5 for the first step-rate count whose NF
                    // step is at least 1000 LSBs and whose StepCount fits in 32 bits; it gives up
                    // once the count passes 2^24 − 1. Each pass splits the sweep's reference ticks
                    // into a truncated CountsPerStep, so a larger count shrinks CountsPerStep and
                    // enlarges the step. For example, 50000 ticks at count 5 gives 10000 ticks per
                    // step.
                    m_StepRateCount = 4;

                    Double stepSize;
                    do
                    {
                        m_StepRateCount++;
                        UInt64 CountsPerStep = (UInt64)((m_SweepTime * RefFreq) / m_StepRateCount);
                        m_NFStep = actualNFRange / (CountsPerStep * RefFreq);

                        stepSize = m_NFStep * NFflt64.TwoRaisedTo48;
                    } while (m_StepRateCount <= 16777215.0 &&
                                  (stepSize < 1000 || StepCount > 4294967295));

                    // After the step search, stop is set equal to start, and both ramp increments
                    // stay zero.
                    m_Start.Freq = m_DataAcqStart.Freq - m_SweepRate * PreSweepTime;
                    m_Stop.Freq = m_Start.Freq;
                }
            }
            else
            {
                m_SweepMode = LOSweepMode.ZeroSpan;
                m_Start.Freq = m_DataAcqStart.Freq;
                m_Stop.Freq = m_DataAcqStop.Freq;
                m_SweepRate = 500e+9;   //  Zero Span View uses Fastest possible rate automatically
                //  All variables for a retrace are already correctly setup.
                m_SweepTime = System.Math.Abs(m_Stop.Freq - m_Start.Freq) / m_SweepRate;

                // When the start and stop FracNFreq values match, CalcNFIncrement finds no NF
                // range and clears the increments.
                this.CalcNFIncrement(m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime);
                m_StepRateCount = 4;

                // The two flags are combined, so this segment is marked both ZeroSpan and Tune.
                if (m_DataAcqSweepTime == 0)    //  If Zero Sweep time (we're about to wait for an trigger event to change the LO)
                    m_SweepMode = LOSweepMode.ZeroSpan |
                                  LOSweepMode.Tune;         //  Sweep Enum set to Tune mode, not Array Append Mode
            }
            AdjustPostSweepDelay();

            CalcActualSweepTime();

            // A step larger than 1000 LSBs of 2^-48 is OK; smaller steps ask for a larger step
            // size.
            if (m_NFStep != 0 && m_SweepMode == LOSweepMode.Stepped)
            {
                if (System.Math.Abs(1.0 / (m_NFStep * NFflt64.TwoRaisedTo48)) < 1e-3)
                    m_StepResolutionStatus = StepResolutionStatus.OK;
                else
                    m_StepResolutionStatus = StepResolutionStatus.IncreaseStepSize;
            }
            else
            {
                m_StepResolutionStatus = StepResolutionStatus.NA;
            }

            if (m_SweepMode == LOSweepMode.Stepped)
            {
                Double stepRateError;

                // This is the relative gap between the ideal count RefFreq / StepRate and the
                // integer StepRateCount. For example, 50 MHz at 1 MHz ideally needs 50, and a
                // count of 51 gives −0.02, which is a ResolutionError. A non-positive StepRate
                // skips the test.
                if (0 < StepRate)
                {
                    stepRateError = ((RefFreq / StepRate) - StepRateCount) /
                                        (RefFreq / StepRate);
                }
                else
                {
                    stepRateError = 0.0;
                }

                if (StepRateCount > TwoRaisedTo24)
                {
                    m_StepRateStatus = StepRateStatus.StepRateCountError;
                }
                else if (System.Math.Abs(stepRateError) > 1e-3)
                {
                    m_StepRateStatus = StepRateStatus.ResolutionError;
                }
                else
                {
                    m_StepRateStatus = StepRateStatus.OK;
                }
            }
            else
            {
                m_StepRateStatus = StepRateStatus.NA;
            }
        }

        /// <summary>
        /// Inverts CalcNFIncrement using the quantized increment: time = NFRange / (increment ×
        /// RefFreq²), computed in Decimal to keep precision for increments near 1e-13.
        /// </summary>
        private Double AdjustDataAcqTimeForActualNFIncrementWhenSweeping(double StartFracNFreq, double StopFracNFreq)
        {
            Double nFRange = (StopFracNFreq - StartFracNFreq);
            Decimal nFRatePerSecond = m_ActualNFIncrement * (Decimal)this.RefFreq;
            return (double)((Decimal)nFRange / nFRatePerSecond / (Decimal)this.RefFreq);
        }
    }    //  end class

}    //  end namespace
