/*
 * Keeps two parallel sets of real-time spectrum results and shows whichever set is selected as if
 * it were the only one. Each set holds histogram, spectrum, spectrogram and power-vs-time signals
 * plus their FFT, slice and scaling settings, and lives in a private nested container. A stack of
 * indices picks the active set, and every public property of the result reads or writes
 * m_ResultsContainer at the top of that stack. Callers switch sets with PushConfig and go back
 * with PopConfig, or reset the selection with NewConfig; CloneConfig hands out a second object
 * that shares the same containers but is fixed to one index. copyFrom deep-copies the containers
 * and the selection from another result, while SetBufferRef copies only signal and slice-time
 * references, set by set. A second, small class only forwards copyFrom to its base.
 */
using System.Collections.Generic;
using System.Linq;
using Agilent.SAPhysics;
using DSPSignal = Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// Holds m_NumberOfDifs containers in a list and routes each of its own properties, plus the
    /// overridden ActualSamplePeriod and ActualIFBW, to the container whose index is on top of
    /// m_CurrentDif. All other inherited state is left to SacqIQResult.
    /// </summary>
    public class SacqRealTimeSAResult : SacqIQResult
    {
        #region Private Members

        // always 2, not defined to make this code a little more readable
        // implies double for svamp like results if dual is on
        // only SWEEP can't be double buffered, and that is in base class SacqIQResult
        private const int m_NumberOfDifs = 2;

        // track which set we are working with, default to 0
        private Stack<int> m_CurrentDif;

        // all the data for the different dif configurations
        List<SacqRealTimeSAResultContainer> m_ResultsContainer;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds both containers up front with default contents and seeds the selection stack with
        /// 0. Until a caller pushes another index, every property addresses the first set.
        /// </summary>
        public SacqRealTimeSAResult()
        {
            m_ResultsContainer = new List<SacqRealTimeSAResultContainer>(m_NumberOfDifs);
            for (int i = 0; i < m_NumberOfDifs; i++)
            {
                m_ResultsContainer.Add(new SacqRealTimeSAResultContainer());
            }
            m_CurrentDif = new Stack<int>();
            // This bottom entry is never removed by PopConfig, which keeps at least one element.
            // The stack therefore cannot become empty through the public methods, and Peek in the
            // properties always has a value.
            m_CurrentDif.Push(0);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This clone method is called by SpecAn to clone its results for the PCRIP.
        /// </summary>
        public override void copyFrom(SacqBaseResult source, SacqCopyType copyType)
        {
            // The base state is copied first, so the inherited members are filled even when the
            // source is a different result type.
            base.copyFrom(source, copyType);
            // The "as" cast yields null for a null source or one of another type. In that case
            // only the base copy happens, and this object's containers and selection are kept as
            // they were.
            SacqRealTimeSAResult realTimeSAResult = source as SacqRealTimeSAResult;
            if (realTimeSAResult != null)
            {
                // Each container is rebuilt through the copy constructor, so afterwards the two
                // results hold separate containers whose scalar settings can change independently.
                // The signal objects and SliceTimes are copied as references and stay shared
                // between both results.
                this.m_ResultsContainer = realTimeSAResult.m_ResultsContainer.Select(container => new SacqRealTimeSAResultContainer(container)).ToList();
                // new Stack<int>(IEnumerable) pushes items in enumeration order, and a stack
                // enumerates from top to bottom, so Reverse is needed to keep the order. For
                // example, a source stack with 1 above 0 enumerates as 1,0, is reversed to 0,1,
                // and pushing those leaves 1 on top again. Without Reverse the copy would select
                // set 0.
                this.m_CurrentDif = new Stack<int>(realTimeSAResult.m_CurrentDif.Reverse());
            }
        }

        /// <summary>
        /// Copies the six signal references and SliceTimes of each set from src into the matching
        /// set of this object. The local named dst is the object read from, and this object is the
        /// one written. All other per-set settings here are left unchanged.
        /// </summary>
        public override void SetBufferRef(SacqBaseResult src)
        {
            // A plain cast throws InvalidCastException when src is another result type. The null
            // check below therefore only skips a null src.
            SacqRealTimeSAResult dst = (SacqRealTimeSAResult)src;

            if (dst != null)
            {
                //unfortunately, we have to check both modes here, and they have to be ganged together,
                //because one of the strings treates this as one container, and the other treats this as 2
                for (int i = 0; i < m_NumberOfDifs; ++i)
                {
                    // Both objects are switched to set i together, so set i of src feeds set i of
                    // this object. The finally block restores both selections even if an
                    // assignment throws, so each caller's current set is the same after the loop
                    // as before it.
                    try
                    {
                        // PushConfig does no range check, but i only runs from 0 to m_NumberOfDifs
                        // - 1, which are valid list indices.
                        this.PushConfig(i);
                        dst.PushConfig(i);
                        // These assignments go through the routing properties, so they land in
                        // m_ResultsContainer[i] of each object. Only references are copied, so
                        // both results then point at the same signal objects.
                        this.HistogramSignal = dst.HistogramSignal;
                        this.OverflowHistogramSignal = dst.OverflowHistogramSignal;
                        this.SpectrumSignal = dst.SpectrumSignal;
                        this.SpectrogramSignal = dst.SpectrogramSignal;
                        this.RawPowerVsTimeSignal = dst.RawPowerVsTimeSignal;
                        this.PowerVsTimeSignal = dst.PowerVsTimeSignal;
                        this.SliceTimes = dst.SliceTimes;
                    }
                    finally
                    {
                        // One pop matches the one push above. PopConfig never drops the last
                        // entry, and this entry sits above whatever was there before, so each call
                        // removes exactly the index just pushed.
                        this.PopConfig();
                        dst.PopConfig();
                    }
                }
            }
        }
        #endregion




        #region Container

        //wraps all the data for an acquisition configuration
        //reduces the need for code copying for single vs dual channel modes
        private class SacqRealTimeSAResultContainer
        {

            #region Private Members

            /// <summary>
            /// The six signal fields start null in a new container and are filled only through
            /// their setters. The copy constructor and SetBufferRef pass the references on rather
            /// than duplicating the signals.
            /// </summary>
            private DSPSignal.HistogramSignal m_HistogramSignal;
            private DSPSignal.HistogramSignal m_OverflowHistogramSignal;
            private DSPSignal.BucketSignal m_SpectrumSignal;
            private DSPSignal.BucketSignal m_SpectrogramSignal;
            private DSPSignal.BucketSignal m_RawPowerVsTimeSignal;
            private DSPSignal.BucketSignal m_PowerVsTimeSignal;
            private SliceTimeInfo m_SliceTimes;

            /// <summary>
            /// Scalar fields start at their type defaults (0, false, the enum's zero value). Every
            /// field added here must also be copied in the copy constructor, or copyFrom will leave
            /// it at its default in the copy.
            /// </summary>
            private int m_DisplayFrequencyBins;
            private int m_SingleDifFrequencyBins;
            private int m_EdgeFrequencyBinsOffset;
            private int m_CenterFrequencyBinsOffset;
            private int m_DisplayAmplitudeBins;
            private int m_HistogramFFTCounts;
            private bool m_FFTFifoOverflow;
            private int m_FFTOverlapPoints;
            private int m_FFTWindowLength;
            private double m_VideoShift;
            private ResultType m_CurrentResult;
            private bool m_FMTTriggerPresent;
            private double m_AverageDetectorScale;
            private uint m_FFTsPerSlice;
            private double m_HistogramUpdateRate;
            private uint m_PvTSamplesPerBin;
            private uint m_NumPvTSpectrogramFFTs;
            private uint m_PvTFFTOverlap;
            /// <summary>
            /// Both constructors size this array to ten entries, but the SliceInfo setter accepts
            /// an array of any length.
            /// </summary>
            private SliceInfo[] m_SliceInfo;
            private HistogramEncodingType m_HistogramEncoding;
            private bool m_AutoSwapMode;
            private uint m_NumHistogramBuffersInFlight;
            private uint m_NumAutoSwapHistogramBuffers;
            private double m_PvTAverageDetectorScale;
            private double m_PvTFirstSliceAverageDetectorScale;
            private bool m_SharedSpectrumSpectrogram;
            private double m_MinSignalDurationForFullPOI;
            private bool m_MarkSpectrogram;
            /// <summary>
            /// Both constructors size this array to two entries; the DualVideoShift setter can
            /// replace it with any array.
            /// </summary>
            private double[] m_DualVideoShift;
            private bool m_FFTMemoryReadModeOverflow;
            private uint m_NumStorageSlices;
            private double m_ActualSamplePeriod;
            private double m_ActualIFBW;
            private bool m_SpectrogramBufferMode;
            private bool m_PvTBufferMode;
            private bool m_HistogramBufferMode;
            private int m_PvTTriggerBin;

            #endregion

            #region Initialization

            // default constructor, initializes structures
            public SacqRealTimeSAResultContainer()
            {
                // Allocated here so indexing 0 and 1 works on a fresh container without a null
                // check.
                m_DualVideoShift = new double[2];

                // Ten entries are created up front so a new container never hands out null
                // SliceInfo entries.
                this.m_SliceInfo = new SliceInfo[10];
                for (int iSliceInfo = 0; iSliceInfo < m_SliceInfo.Length; iSliceInfo++)
                    m_SliceInfo[iSliceInfo] = new SliceInfo();
            }

            // copy constructor
            public SacqRealTimeSAResultContainer(SacqRealTimeSAResultContainer copyFrom)
            {
                // Copies every field one by one. Value fields are duplicated, while the signal
                // references and m_SliceTimes are shared with the source container.
                m_DisplayFrequencyBins = copyFrom.m_DisplayFrequencyBins;
                m_SingleDifFrequencyBins = copyFrom.m_SingleDifFrequencyBins;
                m_EdgeFrequencyBinsOffset = copyFrom.m_EdgeFrequencyBinsOffset;
                m_CenterFrequencyBinsOffset = copyFrom.m_CenterFrequencyBinsOffset;
                m_DisplayAmplitudeBins = copyFrom.m_DisplayAmplitudeBins;
                this.m_HistogramSignal = copyFrom.m_HistogramSignal;
                this.m_OverflowHistogramSignal = copyFrom.m_OverflowHistogramSignal;
                this.m_SpectrumSignal = copyFrom.m_SpectrumSignal;
                this.m_SpectrogramSignal = copyFrom.m_SpectrogramSignal;
                this.m_RawPowerVsTimeSignal = copyFrom.m_RawPowerVsTimeSignal;
                this.m_PowerVsTimeSignal = copyFrom.m_PowerVsTimeSignal;
                m_HistogramFFTCounts = copyFrom.m_HistogramFFTCounts;
                m_FFTFifoOverflow = copyFrom.m_FFTFifoOverflow;
                m_FFTOverlapPoints = copyFrom.m_FFTOverlapPoints;
                m_FFTWindowLength = copyFrom.m_FFTWindowLength;
                m_VideoShift = copyFrom.m_VideoShift;
                m_CurrentResult = copyFrom.m_CurrentResult;
                m_FMTTriggerPresent = copyFrom.m_FMTTriggerPresent;
                m_AverageDetectorScale = copyFrom.m_AverageDetectorScale;
                m_FFTsPerSlice = copyFrom.m_FFTsPerSlice;
                m_HistogramUpdateRate = copyFrom.m_HistogramUpdateRate;
                m_PvTSamplesPerBin = copyFrom.m_PvTSamplesPerBin;
                m_NumPvTSpectrogramFFTs = copyFrom.m_NumPvTSpectrogramFFTs;
                m_PvTFFTOverlap = copyFrom.m_PvTFFTOverlap;
                // A new ten-entry array is filled by Array.CopyTo, so swapping an entry in one
                // container leaves the other container's array untouched. The source array must be
                // non-null and hold at most ten entries, or CopyTo throws. If the source array is
                // shorter, the remaining slots keep their default value.
                m_SliceInfo = new SliceInfo[10];
                copyFrom.m_SliceInfo.CopyTo(m_SliceInfo, 0);
                m_HistogramEncoding = copyFrom.m_HistogramEncoding;
                m_AutoSwapMode = copyFrom.m_AutoSwapMode;
                m_NumHistogramBuffersInFlight = copyFrom.m_NumHistogramBuffersInFlight;
                m_NumAutoSwapHistogramBuffers = copyFrom.m_NumAutoSwapHistogramBuffers;
                m_PvTAverageDetectorScale = copyFrom.m_PvTAverageDetectorScale;
                m_PvTFirstSliceAverageDetectorScale = copyFrom.m_PvTFirstSliceAverageDetectorScale;
                m_SliceTimes = copyFrom.m_SliceTimes;
                m_SharedSpectrumSpectrogram = copyFrom.m_SharedSpectrumSpectrogram;
                m_MinSignalDurationForFullPOI = copyFrom.m_MinSignalDurationForFullPOI;
                m_MarkSpectrogram = copyFrom.m_MarkSpectrogram;
                m_FFTMemoryReadModeOverflow = copyFrom.m_FFTMemoryReadModeOverflow;
                m_NumStorageSlices = copyFrom.m_NumStorageSlices;
                m_ActualSamplePeriod = copyFrom.m_ActualSamplePeriod;
                m_ActualIFBW = copyFrom.m_ActualIFBW;
                m_SpectrogramBufferMode = copyFrom.m_SpectrogramBufferMode;
                m_PvTBufferMode = copyFrom.m_PvTBufferMode;
                m_HistogramBufferMode = copyFrom.m_HistogramBufferMode;
                m_PvTTriggerBin = copyFrom.m_PvTTriggerBin;
                // Same pattern for the shift array. A fresh two-entry array means writes to one
                // container's elements do not reach the other, and the source array must hold no
                // more than two values.
                m_DualVideoShift = new double[2];
                copyFrom.m_DualVideoShift.CopyTo(m_DualVideoShift, 0);
            }

            #endregion

            #region Properties

            // Raw Amplitude Histogram Data
            public DSPSignal.HistogramSignal HistogramSignal
            {
                get { return m_HistogramSignal; }
                set { m_HistogramSignal = value; }
            }

            public DSPSignal.HistogramSignal OverflowHistogramSignal
            {
                get { return m_OverflowHistogramSignal; }
                set { m_OverflowHistogramSignal = value; }
            }

            public DSPSignal.BucketSignal SpectrumSignal
            {
                get { return m_SpectrumSignal; }
                set { m_SpectrumSignal = value; }
            }

            public DSPSignal.BucketSignal SpectrogramSignal
            {
                get { return m_SpectrogramSignal; }
                set { m_SpectrogramSignal = value; }
            }

            public DSPSignal.BucketSignal RawPowerVsTimeSignal
            {
                get { return m_RawPowerVsTimeSignal; }
                set { m_RawPowerVsTimeSignal = value; }
            }

            public DSPSignal.BucketSignal PowerVsTimeSignal
            {
                get { return m_PowerVsTimeSignal; }
                set { m_PowerVsTimeSignal = value; }
            }

            public int DisplayFrequencyBins
            {
                get { return m_DisplayFrequencyBins; }
                set { m_DisplayFrequencyBins = value; }
            }

            public int SingleDifFrequencyBins
            {
                get { return m_SingleDifFrequencyBins; }
                set { m_SingleDifFrequencyBins = value; }
            }

            public int EdgeFrequencyBinsOffset
            {
                get { return m_EdgeFrequencyBinsOffset; }
                set { m_EdgeFrequencyBinsOffset = value; }
            }

            public int CenterFrequencyBinsOffset
            {
                get { return m_CenterFrequencyBinsOffset; }
                set { m_CenterFrequencyBinsOffset = value; }
            }

            public int DisplayAmplitudeBins
            {
                get { return m_DisplayAmplitudeBins; }
                set { m_DisplayAmplitudeBins = value; }
            }

            public int HistogramFFTCounts
            {
                get { return m_HistogramFFTCounts; }
                set { m_HistogramFFTCounts = value; }
            }

            public bool FFTFifoOverflow
            {
                get { return m_FFTFifoOverflow; }
                set { m_FFTFifoOverflow = value; }
            }

            public bool FFTMemoryReadModeOverflow
            {
                get { return m_FFTMemoryReadModeOverflow; }
                set { m_FFTMemoryReadModeOverflow = value; }
            }

            public int FFTOverlapPoints
            {
                get { return m_FFTOverlapPoints; }
                set { m_FFTOverlapPoints = value; }
            }

            public int FFTWindowLength
            {
                get { return m_FFTWindowLength; }
                set { m_FFTWindowLength = value; }
            }

            public double VideoShift
            {
                get { return m_VideoShift; }
                set { m_VideoShift = value; }
            }

            /// <summary>
            /// The getter returns the stored array itself, so a caller that changes an element
            /// changes this container's data directly. An array assigned here is what the copy
            /// constructor later copies into its two slots.
            /// </summary>
            public double[] DualVideoShift
            {
                get { return m_DualVideoShift; }
                set { m_DualVideoShift = value; }
            }

            public ResultType CurrentResult
            {
                get { return m_CurrentResult; }
                set { m_CurrentResult = value; }
            }

            // whether the FMT Trigger is still present
            public bool FMTTriggerPresent
            {
                get { return m_FMTTriggerPresent; }
                set { m_FMTTriggerPresent = value; }
            }

            public double AverageDetectorScale
            {
                get { return m_AverageDetectorScale; }
                set { m_AverageDetectorScale = value; }
            }

            public uint FFTsPerSlice
            {
                get { return m_FFTsPerSlice; }
                set { m_FFTsPerSlice = value; }
            }

            public double HistogramUpdateRate
            {
                get { return m_HistogramUpdateRate; }
                set { m_HistogramUpdateRate = value; }
            }

            public uint PvTSamplesPerBin
            {
                get { return m_PvTSamplesPerBin; }
                set { m_PvTSamplesPerBin = value; }
            }

            public uint NumPvTSpectrogramFFTs
            {
                get { return m_NumPvTSpectrogramFFTs; }
                set { m_NumPvTSpectrogramFFTs = value; }
            }

            public uint PvTFFTOverlap
            {
                get { return m_PvTFFTOverlap; }
                set { m_PvTFFTOverlap = value; }
            }

            /// <summary>
            /// Returns the live array, so element edits by callers go straight into this container.
            /// A replacement array must keep the copy constructor's limit of ten entries.
            /// </summary>
            public SliceInfo[] SliceInfo
            {
                get { return m_SliceInfo; }
                set { m_SliceInfo = value; }
            }

            public HistogramEncodingType HistogramEncoding
            {
                get { return m_HistogramEncoding; }
                set { m_HistogramEncoding = value; }
            }

            public bool AutoSwapMode
            {
                get { return m_AutoSwapMode; }
                set { m_AutoSwapMode = value; }
            }
            public uint NumHistogramBuffersInFlight
            {
                get { return m_NumHistogramBuffersInFlight; }
                set { m_NumHistogramBuffersInFlight = value; }
            }

            /// <summary>
            /// Reads and writes m_NumAutoSwapHistogramBuffers; the property and its field have
            /// different names but hold one value.
            /// </summary>
            public uint MaxAutoSwapHistogramBuffers
            {
                get { return m_NumAutoSwapHistogramBuffers; }
                set { m_NumAutoSwapHistogramBuffers = value; }
            }

            //  PvT auto swap counters
            public double PvTAverageDetectorScale
            {
                get { return m_PvTAverageDetectorScale; }
                set { m_PvTAverageDetectorScale = value; }
            }

            public double PvTFirstSliceAverageDetectorScale
            {
                get { return m_PvTFirstSliceAverageDetectorScale; }
                set { m_PvTFirstSliceAverageDetectorScale = value; }
            }
            /// <summary>
            /// The SliceTimes reference is shared rather than copied both by the copy constructor
            /// and by SetBufferRef.
            /// </summary>
            public SliceTimeInfo SliceTimes
            {
                get { return m_SliceTimes; }
                set { m_SliceTimes = value; }
            }
            public bool SharedSpectrumSpectrogram
            {
                get { return m_SharedSpectrumSpectrogram; }
                set { m_SharedSpectrumSpectrogram = value; }
            }
            public double MinSignalDurationForFullPOI
            {
                get { return m_MinSignalDurationForFullPOI; }
                set { m_MinSignalDurationForFullPOI = value; }
            }

            public bool MarkSpectrogram
            {
                get { return m_MarkSpectrogram; }
                set { m_MarkSpectrogram = value; }
            }

            public uint NumStorageSlices
            {
                get { return m_NumStorageSlices; }
                set { m_NumStorageSlices = value; }
            }

            //What our resulting sample rate time period
            public double ActualSamplePeriod
            {
                get { return m_ActualSamplePeriod; }
                set { m_ActualSamplePeriod = value; }
            }

            //This is the value that Physics has back calculated to achieve our requested RBW.
            public double ActualIFBW
            {
                get { return m_ActualIFBW; }
                set { m_ActualIFBW = value; }
            }

            public bool SpectrogramBufferMode
            {
                get { return m_SpectrogramBufferMode; }
                set { m_SpectrogramBufferMode = value; }
            }

            public bool PvTBufferMode
            {
                get { return m_PvTBufferMode; }
                set { m_PvTBufferMode = value; }
            }

            public bool HistogramBufferMode
            {
                get { return m_HistogramBufferMode; }
                set { m_HistogramBufferMode = value; }
            }

            public int PvTTriggerBin
            {
                get { return m_PvTTriggerBin; }
                set { m_PvTTriggerBin = value; }
            }
            #endregion
        }

        #endregion //SacqRealTimeSAResultContainer
    
        #region Public Methods (cont)

        /// <summary>
        /// Makes set num current until the matching PopConfig. num is not checked here, so a value
        /// outside 0 to 1 only fails later, when a property's list lookup throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void PushConfig(int num)
        {
            m_CurrentDif.Push(num);
        }

        /// <summary>
        /// Returns to the previously selected set. The Count &gt; 1 guard keeps the bottom entry,
        /// so an unmatched extra call is ignored instead of leaving Peek to throw on an empty
        /// stack. For example, with 1 pushed above 0, one call leaves 0 current, and a second call
        /// still leaves 0.
        /// </summary>
        public void PopConfig()
        {
            if (m_CurrentDif.Count > 1)
                m_CurrentDif.Pop();
        }
        /// <summary>
        /// Discards all pushed history and makes num the only entry, so later PopConfig calls
        /// cannot return to an earlier selection.
        /// </summary>
        public void NewConfig(int num)
        {
            m_CurrentDif = new Stack<int>();
            m_CurrentDif.Push(num);
        }

        /// <summary>
        /// The new object's own constructor first builds two fresh containers, which the
        /// initializer then replaces with this object's list. Both objects therefore read and write
        /// the same container instances, and only the selection differs. For example,
        /// CloneConfig(1).SpectrumSignal = s also changes set 1 of this object. The clone's
        /// inherited SacqIQResult state starts as a new object's would, not copied from here.
        /// </summary>
        public SacqRealTimeSAResult CloneConfig(int num)
        {
            SacqRealTimeSAResult output = new SacqRealTimeSAResult { m_ResultsContainer = this.m_ResultsContainer };
            output.NewConfig(num);
            return output;
        }

        #endregion

        #region Public Properties

        //what is the sample rate time period (PCRIP config3 uses this for the timeOverhead)
        public override double ActualSamplePeriod
        {
            // Like every routed property below, this accessor resolves the current set on each
            // call through m_CurrentDif.Peek(). The value seen depends on the selection at the
            // moment of the call, so a held reference to this result follows later PushConfig and
            // PopConfig changes.
            get { return m_ResultsContainer[m_CurrentDif.Peek()].ActualSamplePeriod; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].ActualSamplePeriod = value; }
        }

        //This is the value that Physics has back calculated to achieve our requested RBW.
        public override double ActualIFBW
        {
            // Stored per set, so the two sets can carry different bandwidth values, and reading it
            // after a PushConfig returns that set's value.
            get { return m_ResultsContainer[m_CurrentDif.Peek()].ActualIFBW; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].ActualIFBW = value; }
        }

        // Raw Amplitude Histogram Data
        public DSPSignal.HistogramSignal HistogramSignal
        {
            // Returns the reference held by the current set. Assigning stores only the reference,
            // so a later change to the signal object shows through every result sharing it.
            get { return m_ResultsContainer[m_CurrentDif.Peek()].HistogramSignal; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].HistogramSignal = value; }
        }

        // OverTime Histogram FFT Counts Data - Overflow counts since last read
        public DSPSignal.HistogramSignal OverflowHistogramSignal
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].OverflowHistogramSignal; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].OverflowHistogramSignal = value; }
        }

        public DSPSignal.BucketSignal SpectrumSignal
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].SpectrumSignal; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].SpectrumSignal = value; }
        }

        /// <summary>
        /// Spectrum and spectrogram signals are separate per-set references, even though both are
        /// BucketSignal values.
        /// </summary>
        public DSPSignal.BucketSignal SpectrogramSignal
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].SpectrogramSignal; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].SpectrogramSignal = value; }
        }

        public DSPSignal.BucketSignal RawPowerVsTimeSignal
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].RawPowerVsTimeSignal; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].RawPowerVsTimeSignal = value; }
        }

        public DSPSignal.BucketSignal PowerVsTimeSignal
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].PowerVsTimeSignal; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].PowerVsTimeSignal = value; }
        }


        public int DisplayFrequencyBins
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].DisplayFrequencyBins; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].DisplayFrequencyBins = value; }
        }

        public int SingleDifFrequencyBins
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].SingleDifFrequencyBins; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].SingleDifFrequencyBins = value; }
        }

        public int EdgeFrequencyBinsOffset
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].EdgeFrequencyBinsOffset; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].EdgeFrequencyBinsOffset = value; }
        }

        public int CenterFrequencyBinsOffset
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].CenterFrequencyBinsOffset; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].CenterFrequencyBinsOffset = value; }
        }

        public int DisplayAmplitudeBins
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].DisplayAmplitudeBins; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].DisplayAmplitudeBins = value; }
        }

        public int HistogramFFTCounts
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].HistogramFFTCounts; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].HistogramFFTCounts = value; }
        }

        // single overflow bool per capture
        public bool FFTFifoOverflow
        {
            // Held per container, so each of the two sets keeps its own flag, selected by the
            // current index like every other value.
            get { return m_ResultsContainer[m_CurrentDif.Peek()].FFTFifoOverflow; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].FFTFifoOverflow = value; }
        }

        public bool FFTMemoryReadModeOverflow
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].FFTMemoryReadModeOverflow; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].FFTMemoryReadModeOverflow = value; }
        }

        public int FFTOverlapPoints
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].FFTOverlapPoints; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].FFTOverlapPoints = value; }
        }

        public int FFTWindowLength
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].FFTWindowLength; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].FFTWindowLength = value; }
        }

        public double VideoShift
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].VideoShift; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].VideoShift = value; }
        }

        /// <summary>
        /// Hands out the current set's own array, so writing an element through it edits that
        /// container directly without any setter call.
        /// </summary>
        public double[] DualVideoShift
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].DualVideoShift; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].DualVideoShift = value; }
        }

        public ResultType CurrentResult
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].CurrentResult; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].CurrentResult = value; }
        }

        // whether the FMT Trigger is still present
        public bool FMTTriggerPresent
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].FMTTriggerPresent; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].FMTTriggerPresent = value; }
        }

        public double AverageDetectorScale
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].AverageDetectorScale; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].AverageDetectorScale = value; }
        }

        public uint FFTsPerSlice
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].FFTsPerSlice; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].FFTsPerSlice = value; }
        }

        public double HistogramUpdateRate
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].HistogramUpdateRate; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].HistogramUpdateRate = value; }
        }

        public uint PvTSamplesPerBin
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].PvTSamplesPerBin; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].PvTSamplesPerBin = value; }
        }

        public uint NumPvTSpectrogramFFTs
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].NumPvTSpectrogramFFTs; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].NumPvTSpectrogramFFTs = value; }
        }

        public uint PvTFFTOverlap
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].PvTFFTOverlap; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].PvTFFTOverlap = value; }
        }

        /// <summary>
        /// Returns the current set's live array; the copy constructor's ten-entry limit still
        /// applies to any array assigned here.
        /// </summary>
        public SliceInfo[] SliceInfo
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].SliceInfo; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].SliceInfo = value; }
        }

        public HistogramEncodingType HistogramEncoding
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].HistogramEncoding; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].HistogramEncoding = value; }
        }

        public bool AutoSwapMode
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].AutoSwapMode; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].AutoSwapMode = value; }
        }

        public uint NumHistogramBuffersInFlight
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].NumHistogramBuffersInFlight; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].NumHistogramBuffersInFlight = value; }
        }

        /// <summary>
        /// Forwards to the container property backed by m_NumAutoSwapHistogramBuffers.
        /// </summary>
        public uint MaxAutoSwapHistogramBuffers
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].MaxAutoSwapHistogramBuffers; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].MaxAutoSwapHistogramBuffers = value; }
        }

        //  PvT auto swap counters
        public double PvTAverageDetectorScale
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].PvTAverageDetectorScale; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].PvTAverageDetectorScale = value; }
        }

        public double PvTFirstSliceAverageDetectorScale
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].PvTFirstSliceAverageDetectorScale; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].PvTFirstSliceAverageDetectorScale = value; }
        }
        /// <summary>
        /// SetBufferRef transfers this value between results together with the six signal
        /// references.
        /// </summary>
        public SliceTimeInfo SliceTimes
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].SliceTimes; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].SliceTimes = value; }
        }
        public bool SharedSpectrumSpectrogram
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].SharedSpectrumSpectrogram; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].SharedSpectrumSpectrogram = value; }
        }
        public double MinSignalDurationForFullPOI
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].MinSignalDurationForFullPOI; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].MinSignalDurationForFullPOI = value; }
        }

        public bool MarkSpectrogram
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].MarkSpectrogram; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].MarkSpectrogram = value; }
        }

        public uint NumStorageSlices
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].NumStorageSlices; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].NumStorageSlices = value; }
        }

        public bool SpectrogramBufferMode
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].SpectrogramBufferMode; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].SpectrogramBufferMode = value; }
        }

        public bool PvTBufferMode
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].PvTBufferMode; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].PvTBufferMode = value; }
        }

        public bool HistogramBufferMode
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].HistogramBufferMode; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].HistogramBufferMode = value; }
        }

        /// <summary>
        /// Like the other scalar settings routed here, this is not transferred by SetBufferRef;
        /// only copyFrom carries it to another result.
        /// </summary>
        public int PvTTriggerBin
        {
            get { return m_ResultsContainer[m_CurrentDif.Peek()].PvTTriggerBin; }
            set { m_ResultsContainer[m_CurrentDif.Peek()].PvTTriggerBin = value; }
        }
        #endregion
    }

    /// <summary>
    /// Class that defines custom result modifications for the IQStreaming functional block
    /// </summary>
    public class SacqIQStreamResult : SacqIQResult
    {
        #region public methods

        /// <summary>
        /// Only forwards to the base copyFrom with the same arguments, so copying behaves exactly
        /// as it does for SacqIQResult.
        /// </summary>
        public override void copyFrom(SacqBaseResult source, SacqCopyType copyType)
        {
            base.copyFrom(source, copyType);
        }

        #endregion
    }
}
