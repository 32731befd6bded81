using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.Physics.EMC;
using Agilent.SAPhysics.RealTimeSA;
using Agilent.Physics.HardwareManager;
using Agilent.SAPhysics.MonoFunctionalSequencer;
using Agilent.DataProcParams;
using Agilent.PhysicsDSPServices;
using Agilent.PhysicsDSPServices.FPGAImages;
using Agilent.PhysicsDSPServices.PostProcessing;
using Agilent.Physics.RFModel;
using Agilent.Physics.Common;
using System.Linq;

namespace HADS.SigAcq
{
    /// <summary>
    /// configuration class for retrieving signal data for real time spectrum analyzer
    /// </summary>
    public class SacqRealTimeSAConfig: SacqIQConfig
    {
        /// <summary>
        /// This is a class that contains valid settings for a single diferentiator.
        /// </summary>
        class SacqRealTimeSAConfigContainer
        {
            /// <summary>
            /// Constructor that sets the default settings.
            /// </summary>
            public SacqRealTimeSAConfigContainer()
            {
                // Fields not assigned here keep the C# defaults (zero, false or the enum's zero
                // value): FFTWindow, FFTWindowLength, the overlap settings, InputImpedance,
                // ActiveResults, ActiveEvents, every PvT setting and MaxRBWSetting. So a fresh
                // differentiator has no active results until the caller sets them.
                m_HistogramFrequencySize = 8;
                m_HistogramMagnitudeSize = 8;
                m_HistogramUpdateRate = 0.03;
                m_AmplitudeScale = 10.0;
                m_AmplitudeOffset = 0.0;
                m_LinearMode = false;
                m_DetectorMode = DetectorMode.MaxPeak;
                m_NumberOfSpectrogramSlices = 1000;
                m_SpectrogramSliceNumber = 0;
                m_NumSpectrogramSlicesToReturn = 1;
                m_FFTSwapsPerUpdate = 1;
                m_NumberOfSpectrogramSlicesToCapture = 0;
                m_SpectrogramCaptureOffset = 0;
                m_HistogramNumber = 0;
                m_NumberOfHistogramsToReturn = 1;
                // The default IF bandwidth is 1e6. The IfBw override reads and writes this value
                // per differentiator, so each differentiator can keep its own decimation setting.
                m_IfBW = 1000000;
            }

            /// <summary>
            /// Copies every field by value, which makes the new container independent of copyFrom.
            /// Any field added to the container must also be added here; otherwise CloneFrom and
            /// copyFrom silently reset it to its default. A null copyFrom throws
            /// NullReferenceException.
            /// </summary>
            public SacqRealTimeSAConfigContainer( SacqRealTimeSAConfigContainer copyFrom )
            {
                m_HistogramFrequencySize = copyFrom.HistogramFrequencySize;
                m_HistogramMagnitudeSize = copyFrom.HistogramMagnitudeSize;
                m_HistogramUpdateRate = copyFrom.HistogramUpdateRate;
                m_AmplitudeScale = copyFrom.AmplitudeScale;
                m_AmplitudeOffset = copyFrom.AmplitudeOffset;
                m_FFTWindow = copyFrom.FFTWindow;
                m_FFTWindowLength = copyFrom.FFTWindowLength;
                m_FFTOverlapEnabled = copyFrom.FFTOverlapEnabled;
                m_FFTOverlapPoints = copyFrom.FFTOverlapPoints;
                m_LinearMode = copyFrom.LinearMode;
                m_InputImpedance = copyFrom.InputImpedance;
                m_ActiveResults = copyFrom.ActiveResults;
                m_ActiveEvents = copyFrom.ActiveEvents;
                m_DetectorMode = copyFrom.DetectorMode;
                m_NumberOfSpectrogramSlices = copyFrom.NumberOfSpectrogramSlices;
                m_SpectrogramSliceNumber = copyFrom.SpectrogramSliceNumber;
                // Some lines read the backing field directly instead of the property. Both give
                // the same value because the accessors do no more than pass the field through.
                m_NumSpectrogramSlicesToReturn = copyFrom.m_NumSpectrogramSlicesToReturn;
                m_FFTSwapsPerUpdate = copyFrom.FFTSwapsPerUpdate;
                m_NumberOfSpectrogramSlicesToCapture = copyFrom.NumberOfSpectrogramSlicesToCapture;
                m_SpectrogramCaptureOffset = copyFrom.SpectrogramCaptureOffset;
                m_PowerDetectorMode = copyFrom.PowerDetectorMode;
                m_PowerVsTimeSliceNumber = copyFrom.PowerVsTimeSliceNumber;
                m_NumPowerVsTimeSlicesToReturn = copyFrom.NumPowerVsTimeSlicesToReturn;
                m_PvTSamplesPerBin = copyFrom.PvTSamplesPerBin;
                m_NumPvTSpectrogramFFTs = copyFrom.m_NumPvTSpectrogramFFTs;
                m_PvTFFTOverlap = copyFrom.PvTFFTOverlap;
                m_PvTCaptureOffset = copyFrom.PvTCaptureOffset;
                m_HistogramNumber = copyFrom.HistogramNumber;
                m_NumberOfHistogramsToReturn = copyFrom.m_NumberOfHistogramsToReturn;
                m_MaxRBWSetting = copyFrom.m_MaxRBWSetting;
                m_IfBW = copyFrom.m_IfBW;
            }

            public int HistogramFrequencySize
            {
                get { return m_HistogramFrequencySize; }
                set { m_HistogramFrequencySize = value; }
            }
            private int m_HistogramFrequencySize;
            public int HistogramMagnitudeSize
            {
                get { return m_HistogramMagnitudeSize; }
                set { m_HistogramMagnitudeSize = value; }
            }
            private int m_HistogramMagnitudeSize;
            public double HistogramUpdateRate
            {
                get { return m_HistogramUpdateRate; }
                set { m_HistogramUpdateRate = value; }
            }
            private double m_HistogramUpdateRate;
            public double AmplitudeScale
            {
                get { return m_AmplitudeScale; }
                set { m_AmplitudeScale = value; }
            }
            private double m_AmplitudeScale;
            public double AmplitudeOffset
            {
                get { return m_AmplitudeOffset; }
                set { m_AmplitudeOffset = value; }
            }
            private double m_AmplitudeOffset;
            public FFTWindowType FFTWindow
            {
                get { return m_FFTWindow; }
                set { m_FFTWindow = value; }
            }
            private FFTWindowType m_FFTWindow;
            public int FFTWindowLength
            {
                get { return m_FFTWindowLength; }
                set { m_FFTWindowLength = value; }
            }
            private int m_FFTWindowLength;
            public bool FFTOverlapEnabled
            {
                get { return m_FFTOverlapEnabled; }
                set { m_FFTOverlapEnabled = value; }
            }
            private bool m_FFTOverlapEnabled;
            public int FFTOverlapPoints
            {
                get { return m_FFTOverlapPoints; }
                set { m_FFTOverlapPoints = value; }
            }
            private int m_FFTOverlapPoints;
            public bool LinearMode
            {
                get { return m_LinearMode; }
                set { m_LinearMode = value; }
            }
            private bool m_LinearMode;
            public double InputImpedance
            {
                get { return m_InputImpedance; }
                set { m_InputImpedance = value; }
            }
            private double m_InputImpedance;
            public ActiveResults ActiveResults
            {
                get { return m_ActiveResults; }
                set { m_ActiveResults = value; }
            }
            private ActiveResults m_ActiveResults;
            public ActiveResults ActiveEvents
            {
                get { return m_ActiveEvents; }
                set { m_ActiveEvents = value; }
            }
            private ActiveResults m_ActiveEvents;
            public DetectorMode DetectorMode
            {
                get { return m_DetectorMode; }
                set { m_DetectorMode = value; }
            }
            private DetectorMode m_DetectorMode;
            public uint NumberOfSpectrogramSlices
            {
                get { return m_NumberOfSpectrogramSlices; }
                set { m_NumberOfSpectrogramSlices = value; }
            }
            private uint m_NumberOfSpectrogramSlices;
            public long SpectrogramSliceNumber
            {
                get { return m_SpectrogramSliceNumber; }
                set { m_SpectrogramSliceNumber = value; }
            }
            private long m_SpectrogramSliceNumber;
            public uint NumSpectrogramSlicesToReturn
            {
                get { return m_NumSpectrogramSlicesToReturn; }
                set { m_NumSpectrogramSlicesToReturn = value; }
            }
            private uint m_NumSpectrogramSlicesToReturn;
            public uint FFTSwapsPerUpdate
            {
                get { return m_FFTSwapsPerUpdate; }
                set { m_FFTSwapsPerUpdate = value; }
            }
            private uint m_FFTSwapsPerUpdate;
            public uint NumberOfSpectrogramSlicesToCapture
            {
                get { return m_NumberOfSpectrogramSlicesToCapture; }
                set { m_NumberOfSpectrogramSlicesToCapture = value; }
            }
            private uint m_NumberOfSpectrogramSlicesToCapture;
            public long SpectrogramCaptureOffset
            {
                get { return m_SpectrogramCaptureOffset; }
                set { m_SpectrogramCaptureOffset = value; }
            }
            private long m_SpectrogramCaptureOffset;
            public DetectorMode PowerDetectorMode
            {
                get { return m_PowerDetectorMode; }
                set { m_PowerDetectorMode = value; }
            }
            private DetectorMode m_PowerDetectorMode;
            public long PowerVsTimeSliceNumber
            {
                get { return m_PowerVsTimeSliceNumber; }
                set { m_PowerVsTimeSliceNumber = value; }
            }
            private long m_PowerVsTimeSliceNumber;
            public uint NumPowerVsTimeSlicesToReturn
            {
                get { return m_NumPowerVsTimeSlicesToReturn; }
                set { m_NumPowerVsTimeSlicesToReturn = value; }
            }
            private uint m_NumPowerVsTimeSlicesToReturn;
            public uint PvTSamplesPerBin
            {
                get { return m_PvTSamplesPerBin; }
                set { m_PvTSamplesPerBin = value; }
            }
            private uint m_PvTSamplesPerBin;
            public uint NumPvTSpectrogramFFTs
            {
                get { return m_NumPvTSpectrogramFFTs; }
                set { m_NumPvTSpectrogramFFTs = value; }
            }
            private uint m_NumPvTSpectrogramFFTs;
            public uint PvTFFTOverlap
            {
                get { return m_PvTFFTOverlap; }
                set { m_PvTFFTOverlap = value; }
            }
            private uint m_PvTFFTOverlap;
            public long PvTCaptureOffset
            {
                get { return m_PvTCaptureOffset; }
                set { m_PvTCaptureOffset = value; }
            }
            private long m_PvTCaptureOffset;
            public long HistogramNumber
            {
                get { return m_HistogramNumber; }
                set { m_HistogramNumber = value; }
            }
            private long m_HistogramNumber;
            public uint NumberOfHistogramsToReturn
            {
                get { return m_NumberOfHistogramsToReturn; }
                set { m_NumberOfHistogramsToReturn = value; }
            }
            private uint m_NumberOfHistogramsToReturn;
            public double MaxRBWSetting
            {
                get { return m_MaxRBWSetting; }
                set { m_MaxRBWSetting = value; }
            }
            private double m_MaxRBWSetting;
            /// <summary>
            /// Sets the ifbw associated with this object.  This is used to control the decimation settings of the Real Time SA.
            /// </summary>
            public double IfBW
            {
                get { return m_IfBW; }
                set { m_IfBW = value; }
            }
            private double m_IfBW;
        }

        // this is the number of differentiators on the FPGA.
        // if this changes, the default constructor must be updated.
        private const int m_NumberOfDifs = 2;

        /// <summary>
        /// One flag shared by all differentiators, unlike the per-differentiator settings held in
        /// the containers.
        /// </summary>
        bool m_AuxiliaryMode;
        /// <summary>
        /// The top of this stack selects the container that every per-differentiator property reads
        /// and writes. PopConfig never removes the bottom entry, so Peek always has an element to
        /// return.
        /// </summary>
        Stack<int> m_CurrentDif;
        /// <summary>
        /// One container per differentiator, created in the constructor and indexed by the values
        /// on m_CurrentDif.
        /// </summary>
        List<SacqRealTimeSAConfigContainer> m_SettingsContainer;

        /// <summary>
        /// If source is not a SacqRealTimeSAConfig, only the base settings are copied. This
        /// object's containers, stack and auxiliary flag then keep their current values.
        /// </summary>
        public override void copyFrom(SacqBaseConfig source)
        {
            base.copyFrom(source);
            SacqRealTimeSAConfig sourceCopy = source as SacqRealTimeSAConfig;
            if (sourceCopy != null)
            {
                // Each container is copied, so later edits to this config do not change the
                // source's settings.
                m_SettingsContainer = sourceCopy.m_SettingsContainer.Select(container => new SacqRealTimeSAConfigContainer(container)).ToList();
                m_AuxiliaryMode = sourceCopy.m_AuxiliaryMode;
                // A Stack enumerates from the top, and the Stack(IEnumerable) constructor pushes
                // items in enumeration order. The Reverse keeps the same top. For example, a
                // source that pushed 0 and then 1 enumerates as 1,0. Reversed that is 0,1, which
                // is pushed back in that order so 1 ends on top again. Without the Reverse the
                // copy would start on differentiator 0.
                m_CurrentDif = new Stack<int>(sourceCopy.m_CurrentDif.Reverse());
            }
        }

        /// <summary>
        /// This is the default constructor which sets all the differentiators up to the
        /// default settings.
        /// </summary>
        public SacqRealTimeSAConfig()
        {
            m_SacqReqType = SacqReqTypes.RealTimeSAAcq;
            // The trigger settings are replaced with the real-time SA variant for this request
            // type.
            TriggerConfig = new SacqRealTimeSATriggerConfig();

            // Set the differentiator up to the default settings.
            m_SettingsContainer = new List<SacqRealTimeSAConfigContainer>(m_NumberOfDifs);
            // Creates one default container per differentiator. The container count is fixed here,
            // and CloneFrom bounds-checks against it.
            for (int i = 0; i < m_NumberOfDifs; ++i)
            {
                m_SettingsContainer.Add(new SacqRealTimeSAConfigContainer());
            }

            m_AuxiliaryMode = false;
            m_CurrentDif = new Stack<int>();
            // Starts on differentiator 0. This bottom entry stays in place because PopConfig keeps
            // at least one item on the stack.
            m_CurrentDif.Push(0);
        }
        /// <summary>
        /// This sets the iFBW
        /// </summary>
        public override double IfBw
        {
            // Like every per-differentiator property below, this acts only on the differentiator
            // currently on top of the stack. Switch with PushConfig and PopConfig before reading
            // or writing another differentiator's settings.
            get { return m_SettingsContainer[m_CurrentDif.Peek()].IfBW; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].IfBW = value; }
        }
        /// <summary>
        /// spectrogram frequency (columns) size
        /// </summary>
        public int HistogramFrequencySize
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].HistogramFrequencySize; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].HistogramFrequencySize = value; }
        }

        /// <summary>
        /// spectrogram magnitude level (rows) size 
        /// </summary>
        public int HistogramMagnitudeSize
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].HistogramMagnitudeSize; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].HistogramMagnitudeSize = value; }
        }

        /// <summary>
        /// Histogram Update Rate that determines, in percentage of realtime (input iqData span time),
        /// how slow will the Histogram data is being updated
        /// </summary>
        public double HistogramUpdateRate
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].HistogramUpdateRate; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].HistogramUpdateRate = value; }
        }

        /// <summary>
        /// Spectrogram Amplitude scale in dB/Division
        /// </summary>
        public double AmplitudeScale
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].AmplitudeScale; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].AmplitudeScale = value; }
        }

        /// <summary>
        /// Spectrogram Amplitude offset
        /// </summary>
        public double AmplitudeOffset
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].AmplitudeOffset; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].AmplitudeOffset = value; }
        }

        /// <summary>
        /// fft window type
        /// </summary>
        public FFTWindowType FFTWindow
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].FFTWindow; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].FFTWindow = value; }
        }

        /// <summary>
        /// fft window length.  This has to be option 1 = 128, or option 2 = 512.
        /// </summary>
        public int FFTWindowLength
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].FFTWindowLength; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].FFTWindowLength = value; }
        }

        /// <summary>
        /// Overlap enabled flag
        /// </summary>
        public bool FFTOverlapEnabled
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].FFTOverlapEnabled; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].FFTOverlapEnabled = value; }
        }

        /// <summary>
        /// Overlap percentage.  The actual amount of overlap depends on the FFT size:
        /// 128 point FFT - up to 126.  And 512 point FFT - up to 511.
        /// </summary>
        public int FFTOverlapPoints
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].FFTOverlapPoints; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].FFTOverlapPoints = value; }
        }

        /// <summary>
        /// enable/disable linear (true/false) display mode
        /// linear mode: false
        /// </summary>
        public bool LinearMode
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].LinearMode; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].LinearMode = value; }
        }

        /// <summary>
        /// input Impedance
        /// </summary>
        public double InputImpedance
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].InputImpedance; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].InputImpedance = value; }
        }

        /// <summary>
        /// ActiveResults
        /// </summary>
        public ActiveResults ActiveResults
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].ActiveResults; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].ActiveResults = value; }
        }

        /// <summary>
        /// Only generate these results when they are enabled
        /// </summary>
        public ActiveResults ActiveEvents
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].ActiveEvents; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].ActiveEvents = value; }
        }

        /// <summary>
        /// DetectorMode for generating Spectrogram and Histogram.
        /// </summary>
        public DetectorMode DetectorMode
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].DetectorMode; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].DetectorMode = value; }
        }

        /// <summary>
        /// number of spectrogram slices to capture & hold
        /// </summary>
        public uint NumberOfSpectrogramSlices
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].NumberOfSpectrogramSlices; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].NumberOfSpectrogramSlices = value; }
        }

        /// <summary>
        /// spectrogram slice index number 
        /// </summary>
        public long SpectrogramSliceNumber
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].SpectrogramSliceNumber; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].SpectrogramSliceNumber = value; }
        }

        /// <summary>
        /// number of spectrogram slices to return
        /// </summary>
        public uint NumSpectrogramSlicesToReturn
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].NumSpectrogramSlicesToReturn; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].NumSpectrogramSlicesToReturn = value; }        
        }

        /// <summary>
        /// number of spectrogram slices to swap to main memory
        /// </summary>
        public uint FFTSwapsPerUpdate
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].FFTSwapsPerUpdate; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].FFTSwapsPerUpdate = value; }
        }

        /// <summary>
        /// total number of spectrogram slices to capture (across multiple acquisitions)
        /// </summary>
        public uint NumberOfSpectrogramSlicesToCapture
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].NumberOfSpectrogramSlicesToCapture; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].NumberOfSpectrogramSlicesToCapture = value; }
        }

        /// <summary>
        /// Capture offset for spectrogram slices, in number of slices.
        /// </summary>
        public long SpectrogramCaptureOffset
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].SpectrogramCaptureOffset; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].SpectrogramCaptureOffset = value; }
        }

        /// <summary>
        /// DetectorMode for generating Power vs Time spectrogram FFTs
        /// </summary>
        public DetectorMode PowerDetectorMode
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].PowerDetectorMode; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].PowerDetectorMode = value; }
        }

        /// <summary>
        /// Power vs Time (PvT) slice Number
        /// </summary>
        public long PowerVsTimeSliceNumber
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].PowerVsTimeSliceNumber; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].PowerVsTimeSliceNumber = value; }
        }

        /// <summary>
        /// number of power v time slices to return
        /// </summary>
        public uint NumPowerVsTimeSlicesToReturn
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].NumPowerVsTimeSlicesToReturn; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].NumPowerVsTimeSlicesToReturn = value; }
        }

        /// <summary>
        /// decimation ratio for Power v Time
        /// </summary>
        public uint PvTSamplesPerBin
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].PvTSamplesPerBin; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].PvTSamplesPerBin = value; }
        }

        /// <summary>
        /// number of power v time analyses to average together
        /// </summary>
        public uint NumPvTSpectrogramFFTs
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].NumPvTSpectrogramFFTs; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].NumPvTSpectrogramFFTs = value; }
        }

        /// <summary>
        /// number of overlapped samples between each power v time FFT
        /// </summary>
        public uint PvTFFTOverlap
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].PvTFFTOverlap; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].PvTFFTOverlap = value; }
        }

        /// <summary>
        /// Capture offset for power v time slices, in number of slices.
        /// </summary>
        public long PvTCaptureOffset
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].PvTCaptureOffset; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].PvTCaptureOffset = value; }
        }

        /// <summary>
        /// Histogram Number index
        /// </summary>
        public long HistogramNumber
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].HistogramNumber; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].HistogramNumber = value; }
        }

        /// <summary>
        /// Number of Histograms to Return, about 500 about at a time as an upper limit
        /// </summary>
        public uint NumberOfHistogramsToReturn
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].NumberOfHistogramsToReturn; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].NumberOfHistogramsToReturn = value; }
        }

        /// <summary>
        /// The maxiumum RBW Settings, used for computing Dwell time
        /// </summary>
        public double MaxRBWSetting
        {
            get { return m_SettingsContainer[m_CurrentDif.Peek()].MaxRBWSetting; }
            set { m_SettingsContainer[m_CurrentDif.Peek()].MaxRBWSetting = value; }
        }

        /// <summary>
        /// mode that determines whether or not to mute spectrogram generation
        /// during swapping of FFTs to the MainMemory DDR bank of the FPGA for channel power v. time data transfer.
        /// </summary>
        public bool AuxiliaryMode
        {
            // Not routed through m_CurrentDif, so this value is the same whichever differentiator
            // is selected.
            get { return m_AuxiliaryMode; }
            set { m_AuxiliaryMode = value; }
        }

        /// <summary>
        /// Determines whether or not the real time SA is configured to generate the argument result. This is
        /// used for things like power vs time, as well as result types.
        /// </summary>
        /// <param name="result">The result of interest.</param>
        /// <returns>True if the FPGA is configured to generate the result, false otherwise.</returns>
        public bool IsActive( ActiveResults result )
        {
            // ActiveResults is tested as bit flags. If result combines several flags, this returns
            // true when any one of them is set, not only when all of them are.
            return ( ( m_SettingsContainer[m_CurrentDif.Peek()].ActiveResults & result ) != (ActiveResults)0 );
        }

        /// <summary>
        /// Determines whether or not the position on the FPGA is configured to capture EMI results.  This is
        /// used for things like power vs time, as well as result types.
        /// </summary>
        /// <param name="result">The result of interest.</param>
        /// <returns>True if the FPGA is configured to capture EMI results on the argument result, false otherwise.</returns>
        public bool IsRequired( ActiveResults result )
        {
            // Same any-bit test as IsActive, applied to ActiveEvents instead of ActiveResults.
            return ( ( m_SettingsContainer[m_CurrentDif.Peek()].ActiveEvents & result ) != (ActiveResults)0 );
        }

        /// <summary>
        /// Determines whether both the active results and requested results were set for
        /// the position in the FPGA image.
        /// </summary>
        /// <param name="result">The result of interest.</param>
        /// <returns>True of the FPGA is configured to generate and capture EMI results on the argument result, false otherwise.</returns>
        public bool IsActiveAndRequired( ActiveResults result )
        {
            // Both masks must share at least one bit with result. The bit shared with each mask
            // need not be the same bit when result holds several flags.
            return ( ( m_SettingsContainer[m_CurrentDif.Peek()].ActiveResults & result ) != (ActiveResults)0 ) &&
                   ( ( m_SettingsContainer[m_CurrentDif.Peek()].ActiveEvents & result ) != (ActiveResults)0 );
        }

        /// <summary>
        /// This method pushes a new configuration onto the config stack.
        /// After a call to push config, changes are only
        /// made the current config.  The previous config that was in place can
        /// be restored with a call to PopConfig.
        /// </summary>
        public void PushConfig( int num )
        {
            // num is not range-checked here. An index outside the container list makes every
            // per-differentiator property throw ArgumentOutOfRangeException until PopConfig
            // removes it.
            m_CurrentDif.Push( num );
        }

        /// <summary>
        /// Pops the latest configuration off the config stack.  This resotres the
        /// last config to the previous state before PushConfig occurred.
        /// </summary>
        public void PopConfig()
        {
            // The last entry is never popped, so calling PopConfig more often than PushConfig
            // leaves the base differentiator selected and does not throw.
            if ( m_CurrentDif.Count > 1 )
            {
                m_CurrentDif.Pop();
            }
        }

        /// <summary>
        /// Makes the current config a clone of the config at the
        /// argument index.
        /// </summary>
        /// <param name="num">The number of the config to clone from.</param>
        public void CloneFrom( int num )
        {
            // Only the source index is checked. The destination is whatever is on top of the
            // stack, which PushConfig does not validate.
            if ( ( num < 0 ) || ( num >= m_SettingsContainer.Count ) )
            {
                throw new ArgumentException();
            }

            int currentDif = m_CurrentDif.Peek();
            // The destination gets a new container object rather than having its fields
            // overwritten. The source and destination therefore stay independent, and cloning a
            // differentiator onto itself just replaces it with an equal copy.
            m_SettingsContainer[currentDif] = new SacqRealTimeSAConfigContainer( m_SettingsContainer[num] );
        }
    }
}
