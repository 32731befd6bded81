using System;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// LO data-acquisition segment for a synthesizer fed from a 50 MHz reference; it works out the
    /// sweep range, rate, over-sweep limits and gate backup.
    /// </summary>
    public class SynergySynthLODataAcqSegment : LODataAcqSegment, ICloneable
    {
        private const double SynergyRefFreq = 50e6;
        private const double MinStartFreq = -100E+6;
        private const double OverSweepLimit = 80E6; //magic number distilled from 81774242.doc...only 20 MHz ZMIF sweep can substitute this one for another

        protected bool m_IntTGState;

        public SynergySynthLODataAcqSegment(int nBuckets,double ifFreq, int loHarmonic, int vcoHarmonic, LOMode loMode)
            : base(nBuckets, ifFreq, loHarmonic, vcoHarmonic, loMode)
        {
            m_IntTGState = false;
            // Narrowband and remote-narrowband LO modes get a fixed 20 us pre-sweep; other modes
            // keep the base class value.
            if (LOMode.Narrowband == loMode)
            {
                //For ATG LO is always on when in ATG segments
                PreSweepTime = 20e-6;
            }
            else if (LOMode.NbRemote == loMode)
            {
               // For ATG LO is always on when in ATG segments
            	PreSweepTime = 20e-6;
            }

            // The frequency holders are replaced with synthesizer-specific ones that point back to
            // this segment.
            m_DataAcqStart = new SynergySynthLOFreqInfo(this);
            m_DataAcqStop = new SynergySynthLOFreqInfo(this);

            m_Start = new SynergySynthLOFreqInfo(this);
            m_Stop = new SynergySynthLOFreqInfo(this);
        }

        #region Properties
        public override double RefFreq
        {
            get { return SynergyRefFreq; }
        }

        public override Int32 RefSelect
        {
            // Reference selection is fixed here, so the value written is ignored.
            set { return; }
        }

        public override double ShortGateLengthSwitchPoint
        {
            get { return 1e-7; }
        }

        public bool IntTGState
        {
            set { m_IntTGState = value; }
            get { return m_IntTGState; }
        }
        #endregion

        public override void Apply()
        {
            CalcParameters();
        }

        /// <summary>
        /// Gate backup applies only with hardware gating while the gate type is Off. The backup
        /// step is the frac-N change over GatedBackupTime, scaled by the reference frequency.
        /// </summary>
        protected override void  CalculateGateParameters()
        {
            m_GateBackupNFStep = 0;

            if ((GateMethod.Hardware == GateMethod) && (GateType.Off == GateType))
            {
                double diffFrac = (m_Start.FracNFreq - m_Stop.FracNFreq) / SweepTime * GatedBackupTime;
                m_GateBackupNFStep = diffFrac / RefFreq;
                StepStrobeCount = 1;

                //	In LO-gated mode we need to apply the backup by
                //	adjusting the NF step.

                int nBuckets;
                // Without TG, the bucket count comes from the data sweep time over the quantized
                // gate length; for example 1 ms over 10 us gives 100 buckets.
                if (false == TGState)
                {
                    nBuckets = (int)Math.Round(m_DataAcqSweepTime / GateLengthQuantizedSecs);
                }
                else
                {
                    nBuckets = NBuckets;
                }

                // At least two buckets are needed, because the per-bucket step divides by nBuckets
                // - 1.
                if (nBuckets > 1)
                {
                    double diffFracBucket = (m_DataAcqStop.FracNFreq - m_DataAcqStart.FracNFreq) / ((nBuckets - 1) * RefFreq);

                    //	In TG mode we're not creating a NF to do the backup
                    //	since we're incrementing the steps within the digital IF.
                    if (TGState)
                    {
                        ClearNFIncrements();

                        m_NFStep = 0;
                        m_GateBackupNFStep = diffFracBucket;
                    }
                }
            }
        }

        #region Private 
        /// <summary>
        /// Holds the lead-in between -100 MHz and 80 MHz below the data start, and the overrun to
        /// 80 MHz past the data stop. Lead time cut from the start becomes a delay in 100 ns ticks,
        /// capped at 16777216.
        /// </summary>
        protected virtual void ClampOverSweep()
        {
            if (m_Start.Freq < MinStartFreq)
            {
                // The amount cut is divided by the sweep rate to give seconds, then by 100 ns to
                // give ticks; for example 10 MHz at 1 GHz/s is 10 ms, or 100000 ticks.
                SweepDelay = Math.Min(16777216u, (uint)Math.Abs((m_Start.Freq - MinStartFreq) / m_SweepRate / 100E-9));
                m_Start.Freq = MinStartFreq;
            }
            else if ((m_DataAcqStart.Freq - m_Start.Freq) > OverSweepLimit)
            {
                SweepDelay = Math.Min(16777216u, (uint)Math.Abs(((m_DataAcqStart.Freq - m_Start.Freq) - OverSweepLimit) / m_SweepRate / 100E-9));
                m_Start.Freq = m_DataAcqStart.Freq - OverSweepLimit;
            }

            if ((m_Stop.Freq - m_DataAcqStop.Freq) > OverSweepLimit)
            {
                m_Stop.Freq = m_DataAcqStop.Freq + OverSweepLimit;
            }
        }

        protected virtual bool CalcRefSelect()
        {
            return true;
        }

        /// <summary>
        /// Retrace and transition segments sweep their whole range. Data segments derive the range
        /// from the data span plus pre, post and extend times, then clamp it.
        /// </summary>
        private void CalcParameters()
        {
            if ((SegmentType == SegmentType.Retrace) ||
                (SegmentType == SegmentType.Transition))
            {
                m_DataAcqStart = (LOFreqInfo)m_Start.Clone();
                m_DataAcqStop = (LOFreqInfo)m_Stop.Clone();

                if (m_Stop.Freq != m_Start.Freq)
                {
                    m_SweepMode = LOSweepMode.Swept;
                    m_SweepTime = Math.Abs(m_Stop.Freq - m_Start.Freq) / m_SweepRate;
                    CalcNFIncrement(m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime);
                    m_NFStep = 0;

                    if (m_NFIncrement == 0)
                    {
                        // A swept retrace with no frac-N increment cannot be stepped, so the
                        // segment is rejected.
                        throw new Exception("Invalid Resolution");
                    }
                }
                else
                {
                    m_SweepMode = LOSweepMode.ZeroSpan;
                    CalcNFIncrement(m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime);
                    m_NFStep = 0;
                }
            }
            else
            {
                if (m_DataAcqStart.Freq != m_DataAcqStop.Freq)
                {
                    m_SweepMode = LOSweepMode.Swept;
                    CalcNFIncrement(m_DataAcqStart.FracNFreq, m_DataAcqStop.FracNFreq, m_DataAcqSweepTime);

                    m_ResolutionStatus = ResolutionStatus.OK;

                    if (m_NFIncrement == 0)
                    {
                        // Here a zero increment is only flagged NA; the sweep continues and
                        // callers check the status.
                        m_ResolutionStatus = ResolutionStatus.NA;
                    }

                    // Limit over sweep generation to preclude fast sweeping.
                    if (m_SweepMode == LOSweepMode.Swept)
                    {
                        m_SweepRate = Math.Abs(m_DataAcqStop.Freq - m_DataAcqStart.Freq) / m_DataAcqSweepTime;

                        m_Start.Freq = m_DataAcqStart.Freq - m_SweepRate * PreSweepTime;
                        m_Stop.Freq = m_DataAcqStop.Freq + m_SweepRate * (PostSweepTime + ExtendSweepTime);

                        // The TG start is taken before clamping, while the TG stop is taken after
                        // it, so the TG range keeps the full lead-in.
                        m_TGStart = m_Start.Freq;
                        ClampOverSweep();
                        m_TGStop = m_Stop.Freq;
                        m_TGSweepTime = Math.Abs(m_TGStop - m_TGStart) / m_SweepRate;

                        m_SweepTime = Math.Abs(m_Stop.Freq - m_Start.Freq) / m_SweepRate;

                        CalculateGateParameters();
                    }
                }
                else
                {
                    m_SweepMode = LOSweepMode.ZeroSpan;

                    m_Start.Freq = m_DataAcqStart.Freq;
                    m_Stop.Freq = m_DataAcqStop.Freq;

                    // A zero-span segment uses a nominal rate of 500000 MHz per second, which
                    // makes its sweep time zero since start equals stop.
                    m_SweepRate = 500000e6;
                    m_SweepTime = Math.Abs(m_Stop.Freq - m_Start.Freq) / m_SweepRate;

                    // Sweep rate is controlled by duration of LO step. Initial settling when
                    // sweep is activated is longer than settling when stepped. We need to NCW
                    // for a few steps to get into the settling loop and then switch to STEP
                    CalcNFIncrement(m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime);
                    // Sets the step-rate count of 4 for the initial NCW steps described above,
                    // before the LO switches to stepping.
                    m_StepRateCount = 4;
                    if (m_DataAcqSweepTime == 0) // Tune mode
                    {
                        // At one point when we had to invert hardware gate to amplify gate, to
                        // get a long gate we had to change the sense. Since the gate length was
                        // quantized we proved the real sweep time by using Tune because that was
                        // closer to zero time and removed the sweep rate from the equation. This
                        // would cause data in 0 span to be shifted and a fraction of a bucket away
                        // from the center frequency.
                        m_SweepMode = LOSweepMode.ZeroSpan | LOSweepMode.Tune;
                    }

                    m_TGStart = m_Start.Freq;
                    m_TGStop = m_Stop.Freq;
                    m_TGSweepTime = m_SweepTime;
                }
            }

            // This runs last because the post-sweep delay and the actual sweep time depend on the
            // start, stop and rate set above.
            AdjustPostSweepDelay();
            CalcActualSweepTime();
        }

        #endregion
    }
}
