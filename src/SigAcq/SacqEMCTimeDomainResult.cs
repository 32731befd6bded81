namespace HADS.SigAcq
{
    using System;
    using Agilent.Physics;
    using Agilent.SAPhysics.DSPSignal;
    using Agilent.SAPhysics.Interfaces12;
    using Agilent.Physics.Logging;


    // EMC FFT Scan result structure
    // This class has a method to copy from anoter EMC Scan result instance
    public class SacqEMCTimeDomainResult : SacqIQResult
    {
        // The valid range for each signal (display trace) is desired
        // to fit into a physical space on the Display.  
        // This signal class's NumPts when working with a floating point data type
        // has no specific limitation.  It is determined in Bin by  the following equation: 
        //       FFTsize = ResBW/ResBW factor
        // This factor is a function of input filter alignment (IFalign), front end setting, 
        // start and stop frequency, and the resolution bandwidth.
        // In the Bin code the FFT size is computed, limited to 64K, then stored in the Signal that output in the result.
        // The FFT detector results can be stored in a BucketSignal with the resulting NumPts containing
        //  64K for a LogPlot or 1024 for LinPlot or SpectrumSpectrogram.
        // So at worst, one needs 1024 * 8 bytes * 16 channels = 128K bytes.  
        // To cover the largest conceivable TimeAcq request  (129500 samples), one needs 64K*8*16 = 8.2M bytes.
        // The data buffer can be maintained as floating point data  (BucketSignal) to reduce memory requirements where valid.

        public const int MAX_TIME_DOMAIN_FFT_SIZE = 1024;

        /// <summary>
        /// Per-detector FFT detector results plus an IF flatness correction array of
        /// MAX_TIME_DOMAIN_FFT_SIZE points.
        /// </summary>
        private BucketSignal[] m_Signals;
        private SegmentedMemoryPool<double> m_SegmentedIfFlatnessSigMemoryPoolDouble;
        double[] m_IfFlatnessCorrectionSignal;

        // This class has a method to copy from anoter EMC time domain result instance
        public override void copyFrom(SacqBaseResult source, SacqCopyType copyType)
        {
            SacqEMCTimeDomainResult src = source as SacqEMCTimeDomainResult;
            if (src != null)  // verify dynamic cast
            {
                if (copyType != SacqCopyType.ShallowNoSignal)
                {
                    switch (copyType)
                    {
                        case SacqCopyType.Deep:
                            for (int i = 0; i < m_Signals.Length; i++)
                            {
                                if (m_Signals[i] != null && m_Signals[i].Data != null && src.m_Signals[i] != null && src.m_Signals[i].Data != null)
                                {
                                    m_Signals[i].CopyFrom(src.m_Signals[i]);
                                }
                            }
                            // Copies as many values as this array holds, so the source array must
                            // be at least that long.
                            System.Array.Copy(src.m_IfFlatnessCorrectionSignal, m_IfFlatnessCorrectionSignal, m_IfFlatnessCorrectionSignal.Length);
                            break;

                        case SacqCopyType.Shallow:
                        default:
                            for (int i = 0; i < m_Signals.Length; i++)
                            {
                                m_Signals[i] = src.m_Signals[i];
                            }
                            m_IfFlatnessCorrectionSignal = src.m_IfFlatnessCorrectionSignal;
                            break;
                    }
                }
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, "Warning: SacqEMCTimeDomainResult::copyFrom()source not same type.");
            }
            base.copyFrom(source, copyType);
        }

        /// <summary>
        /// Shares the detector signals and flatness array, then lets the IQ base share its signal
        /// too.
        /// </summary>
        public override void SetBufferRef(SacqBaseResult source)
        {
            SacqEMCTimeDomainResult emcResult = (SacqEMCTimeDomainResult)source;
            for (int i = 0; i < m_Signals.Length; i++)
            {
                m_Signals[i] = emcResult.m_Signals[i];
            }
            m_IfFlatnessCorrectionSignal = emcResult.m_IfFlatnessCorrectionSignal;
            base.SetBufferRef(source);
        }

        /// <summary>
        /// Each active detector is resized to the configured FFT size rather than to the
        /// acquisition point count.
        /// </summary>
        public override void SetDataBufferSize(SacqBaseConfig config)
        {
            SacqEMCTimeDomainConfig emcConfig = config as SacqEMCTimeDomainConfig;
            int numOfSigs;

            if (emcConfig != null && emcConfig.NumDetectors > 0 && m_Signals.Length >= emcConfig.NumDetectors)
            {
                numOfSigs = emcConfig.NumDetectors;
            }
            else
            {
                numOfSigs = m_Signals.Length;
            }

            // resize buffer
            for (int i = 0; i < numOfSigs; i++)
            {
                if (m_Signals[i] != null && emcConfig != null)
                {
                    // emcConfig is null for another config type, in which case the signals
                    // keep their current size.
                    m_Signals[i].Resize(emcConfig.FFTSize);
                }
            }
        }

        public SacqEMCTimeDomainResult()
        {
            m_Signals = new BucketSignal[SacqEMCTimeDomainConfig.MaxNumDetectors];

            int offset = 0;
            int numPoints = MAX_TIME_DOMAIN_FFT_SIZE;

            m_SegmentedIfFlatnessSigMemoryPoolDouble = new SegmentedMemoryPool<double>(MemoryManager.ArrayManagerDouble);
            // Taken from a segmented pool, then resized and zeroed so the correction starts as a
            // flat zero array of exactly 1024 values.
            m_IfFlatnessCorrectionSignal = (double[])m_SegmentedIfFlatnessSigMemoryPoolDouble.Allocate(numPoints, out offset);

            System.Array.Resize(ref m_IfFlatnessCorrectionSignal, numPoints);
            System.Array.Clear(m_IfFlatnessCorrectionSignal, 0, numPoints);
        }

        public BucketSignal[] Signals
        {
            get { return m_Signals; }
            set { m_Signals = value; }
        }

        public double[] IfFlatnessCorrectionSignal
        {
            get { return m_IfFlatnessCorrectionSignal; }
            set { m_IfFlatnessCorrectionSignal = value; }
        }
    }
}
