using System;

namespace HADS
{
    /// <summary>
    /// Segment of the Crusher VCO LO. Its FracN reference is the 4.8 GHz second LO divided by 48
    /// plus a reference dither counted in sixteenths (RefFreqDither), so dither 0 gives 100 MHz. The
    /// segment also carries the prescaler modulus select and the ignore-cycle-slip flag that
    /// CrusherVCOSynthesizer writes to the LO controller.
    /// </summary>
    public class CrusherVCOSynthLODataAcqSegment : VCOSynthLODataAcqSegment, ICloneable
    {
        /// <summary>
        /// The reference divide without dither: 4.8 GHz / 48 = 100 MHz.
        /// </summary>
        private const double ReferenceDivide = 48.0;
        /// <summary>
        /// One dither count adds 1/16 to the reference divide.
        /// </summary>
        private const double DitherCountsPerDivide = 16.0;
        /// <summary>
        /// The nominal (undithered) reference frequency.
        /// </summary>
        private const double NominalRefFreq = Synthesizer.SecondLOFreq / ReferenceDivide;
        /// <summary>
        /// The dither that moves the reference away from a harmonic boundary: 4.8 GHz / 48.5 is
        /// 100 MHz * 96/97, the same ratio as the alternate reference of the VCO synthesizer.
        /// </summary>
        private const ulong AlternateRefFreqDither = 8;

        /// <summary>
        /// When set, segments move their reference by the dither: data segments in Auto pick their
        /// own dither, the synthesizer copies it to the transitions around them, and the pretune
        /// coefficients are scaled to the dithered reference.
        /// </summary>
        public static bool UseRefFreqDither = true;

        protected ulong m_RefFreqDither;
        protected ConfigureRefDither m_ConfigureRefDither;
        protected ConfigureModulusSelect m_ConfigureModulusSelect;
        protected int m_IgnoreCycleSlip;

        public CrusherVCOSynthLODataAcqSegment(Int32 nBuckets, Double ifFreq,
                                               Int32 loHarmonic, Int32 vcoHarmonic,
                                               Agilent.Physics.LOMode loMode)
            : base(nBuckets, ifFreq, loHarmonic, vcoHarmonic, loMode)
        {
            m_RefFreqDither = 0;
            m_ConfigureRefDither = HADS.ConfigureRefDither.Auto;
            m_ConfigureModulusSelect = HADS.ConfigureModulusSelect.Auto;
            m_IgnoreCycleSlip = 0;

            this.m_DataAcqStart = (LOFreqInfo)new CrusherVCOSynthLOFreqInfo(this);
            this.m_DataAcqStop = (LOFreqInfo)new CrusherVCOSynthLOFreqInfo(this);

            this.m_Start = (LOFreqInfo)new CrusherVCOSynthLOFreqInfo(this);
            this.m_Stop = (LOFreqInfo)new CrusherVCOSynthLOFreqInfo(this);
        }

        /// <summary>
        /// The dithered reference: 4.8 GHz / (48 + RefFreqDither / 16). The hardware applies the
        /// dither latched for the segment, so this holds whether or not UseRefFreqDither is set.
        /// </summary>
        public override double RefFreq
        {
            get { return Synthesizer.SecondLOFreq / (ReferenceDivide + m_RefFreqDither / DitherCountsPerDivide); }
        }

        /// <summary>
        /// Ratio of the reference to the nominal 100 MHz, used to scale the delay counters.
        /// </summary>
        public override Double RatioRefFreq
        {
            get { return this.RefFreq / NominalRefFreq; }
        }

        /// <summary>
        /// Reference dither in sixteenths of the reference divide, written to the LO reference
        /// dither latch.
        /// </summary>
        public ulong RefFreqDither
        {
            get { return m_RefFreqDither; }
            set { m_RefFreqDither = value; }
        }

        /// <summary>
        /// Auto lets Apply choose the dither; Manual keeps the value that was set.
        /// </summary>
        public ConfigureRefDither ConfigureRefDither
        {
            get { return m_ConfigureRefDither; }
            set { m_ConfigureRefDither = value; }
        }

        /// <summary>
        /// Auto lets Apply choose the modulus select from the LO band; Manual keeps the value that
        /// was set (used at a band edge, where the modulus of the band being left is held).
        /// </summary>
        public ConfigureModulusSelect ConfigureModulusSelect
        {
            get { return m_ConfigureModulusSelect; }
            set { m_ConfigureModulusSelect = value; }
        }

        /// <summary>
        /// 1 while the segment crosses a band switch, where cycle slips are expected and ignored.
        /// </summary>
        public int IgnoreCycleSlip
        {
            get { return m_IgnoreCycleSlip; }
            set { m_IgnoreCycleSlip = value; }
        }

        /// <summary>
        /// In Auto the modulus follows the LO band: bands 1 and 2 use modulus 1, bands 0 and 3 use
        /// 0, so a switch between those two groups resets it at the band edge. Then the sweep
        /// parameters are computed as for the VCO synthesizer.
        /// </summary>
        public override void Apply()
        {
            if (m_ConfigureModulusSelect == HADS.ConfigureModulusSelect.Auto)
            {
                ModulusSelect = (LOBand == 1 || LOBand == 2) ? 1 : 0;
            }

            base.Apply();
        }

        /// <summary>
        /// The Crusher moves its reference by dither, not by the reference select. With
        /// UseRefFreqDither set and the dither in Auto, a sweep narrower than about half a harmonic
        /// whose ends lie within 100 kHz of a harmonic, or whose midpoint lies at an integer or
        /// half-integer boundary, switches between dither 0 and the alternate dither, and true is
        /// returned so the caller recalculates (the same test as the VCO synthesizer's reference
        /// select). Otherwise the reference stays as it is.
        /// </summary>
        protected override bool CalcRefSelect()
        {
            if (!UseRefFreqDither || m_ConfigureRefDither != HADS.ConfigureRefDither.Auto)
                return false;

            Double startRefFreq = this.Start.FracNFreq / this.RefFreq;
            Double stopRefFreq = this.Stop.FracNFreq / this.RefFreq;

            double scaledFineResolution = 10000;
            double span = stopRefFreq - startRefFreq;

            if (Math.Abs(span) < 0.51)
            {
                double localStart = Math.Abs(startRefFreq - (int)(startRefFreq + 0.5)) * this.RefFreq;
                double localStop = Math.Abs(stopRefFreq - (int)(stopRefFreq + 0.5)) * this.RefFreq;

                double crossoverPosition = startRefFreq + (stopRefFreq - startRefFreq) / 2;
                double crossoverPositionFrac = crossoverPosition - Math.Floor(crossoverPosition);

                double TwoStepEdge = 0.01;

                if ((localStart < (10.0 * scaledFineResolution))
                     || (localStop < (10.0 * scaledFineResolution))
                     || (crossoverPositionFrac > (1 - TwoStepEdge))
                     || (crossoverPositionFrac < TwoStepEdge)
                     || (crossoverPositionFrac > (0.5 - TwoStepEdge)
                         && crossoverPositionFrac < (0.5 + TwoStepEdge)))
                {
                    m_RefFreqDither = (m_RefFreqDither == 0) ? AlternateRefFreqDither : 0;
                    return true;
                }
            }

            return false;
        }
    }
}
