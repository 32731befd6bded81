/*
 * Loads a flatness calibration file and builds one correction filter for each supported
 * decimation: 1, 10, 20 and 50. PrepareFlatnessCorrection runs the whole chain. It reads
 * frequency/amplitude/phase triples and converts the dB amplitudes to linear ratios. It then sets
 * the sample rate and interpolates the amplitudes for each filter, and finally windows each
 * filter. isFlatnessReady records whether that chain succeeded, and callers reach the filters
 * through decFilterData.
 */
namespace HADS
{
    using Agilent.Physics;
	using Agilent.Physics.Logging;
	using Agilent.SAPhysics.AlignData;
	using Agilent.SAPhysics.AlignData.CalFiles;
    using System;
	using System.Diagnostics;


	/// Flatness correction of MMRX input digitizer
	public class MMRXInputFlatData {
		/// <summary>
		/// Most triples accepted from a file; the same value also serves as the fourth decimation
		/// factor.
		/// </summary>
		private const int m_MMRXInput_FLATFILE_MAX_POINTS = 50;
		private const int m_MMRXInput_NUM_DECIMATION_SUPPORTED = 4;

		/// <summary>
		/// Each filter uses an 8193-point grid, a 16384-sample real FFT and a 1000-tap window.
		/// </summary>
		private const int FftSize = 8192;
		private const int FftFilterMSize = 1000;

        /// <summary>
        /// Index order must match the decimation list in LoadFilterSetup.
        /// </summary>
        public MMRXInputFilterData[]             decFilterData;
		
		private double[]                         m_flatnessFreq;
		private double[]                         m_flatnessAmpl;
		private double[]                         m_flatnessPhase;
		
		private string                           m_fileName;
		private bool                             m_isFlatnessReady;
        private int                              m_calNumPts;


        /// <summary>
        /// Filters start at the default sample rate until PrepareFlatnessCorrection sets the real
        /// one.
        /// </summary>
        public MMRXInputFlatData(string filename, bool flatnessReady) {
	        decFilterData = new MMRXInputFilterData[m_MMRXInput_NUM_DECIMATION_SUPPORTED];
			decFilterData[0] = new MMRXInputFilterData(FftSize, FftFilterMSize, 1);
			decFilterData[1] = new MMRXInputFilterData(FftSize, FftFilterMSize, 10);
            decFilterData[2] = new MMRXInputFilterData(FftSize, FftFilterMSize, 20);
            decFilterData[3] = new MMRXInputFilterData(FftSize, FftFilterMSize, m_MMRXInput_FLATFILE_MAX_POINTS);
			
			m_isFlatnessReady = flatnessReady;
			m_fileName = filename;
		}

		public string FileName {
			get
			{
				return m_fileName;
			}
			set
			{
				m_fileName = value;
			}
		}

		public bool isFlatnessReady {
			get
			{
				return m_isFlatnessReady;
			}
			set
			{
				m_isFlatnessReady = value;
			}
		}

        /// <summary>
        /// If no valid point loads, clears the ready flag and returns false; otherwise it rebuilds
        /// every filter at sampleRate.
        /// </summary>
        public bool PrepareFlatnessCorrection(double sampleRate) {
	        m_calNumPts = LoadFlatnessCorrection(FileName);

            if (m_calNumPts == 0)
	        {
	           isFlatnessReady = false;
               return false;
            }
            ConvertFlatnessToVolts();
            LoadFilterSetup(sampleRate);
            GenerateFilter();
            isFlatnessReady = true;
			return true;
		}

        /// Load MMR-X Input Flatness correction file, file consists of 3 rows: freq/ampl/phase
        int LoadFlatnessCorrection(string fileName) {
            // Returns how many leading triples are valid. Reading stops at the first frequency
            // that is not above the previous one (starting from 0) or that exceeds 300 kHz.
            // Frequencies 1000, 5000, 4000 therefore give 2. A missing file, a file that is not a
            // BasicCalFile, or more than 50 triples gives 0.
            var numPts = 0;

            var calFile = AlignDataFactory.Instance.GetCalFile(fileName) as BasicCalFile;
	        if (calFile != null) {
		        // Integer division, so any leftover one or two values at the end are ignored.
		        var reclevelCorrValuesCount = calFile.Indices.Count / 3;
	
		        if (reclevelCorrValuesCount > m_MMRXInput_FLATFILE_MAX_POINTS) {
			        // Calibration File contains too many points.
			        return(0);
		        }
		
		        var n = 0;
		        var prevValue = 0.0;
		        var maxFreq = 3.0e5;
		        var tmpFreq = 0.0;

		        m_flatnessFreq = new double[reclevelCorrValuesCount];
		        m_flatnessAmpl = new double[reclevelCorrValuesCount];
		        m_flatnessPhase = new double[reclevelCorrValuesCount];

		        for (var k = 0; k < reclevelCorrValuesCount; k++)
		        {
			        if (n > calFile.Indices.Count - 1) 
					        break;
			        tmpFreq = calFile[n];

			        if ((tmpFreq <= prevValue) || (tmpFreq > maxFreq)) 
						break;

			        m_flatnessFreq[k] = calFile[n];
			        m_flatnessAmpl[k] = calFile[n + 1];
			        m_flatnessPhase[k] = calFile[n + 2];
			
			        n = n + 3;
			        prevValue = m_flatnessFreq[k];
			        numPts = k + 1;
		        }
	        }
	
	        return (numPts);
        }

        void ConvertFlatnessToVolts() {

			for (var iPoints = 0; iPoints < m_calNumPts; iPoints++) {
				// Converts dB to a linear amplitude ratio: 6 dB becomes about 1.995 and -20 dB
				// becomes 0.1.
				m_flatnessAmpl[iPoints] = Math.Pow(10, m_flatnessAmpl[iPoints] / 20);
			}
		}

		/// <summary>
		/// Decimations must follow the constructor's order. Setup runs first because it may
		/// reallocate the arrays that the two interpolation calls fill.
		/// </summary>
		void LoadFilterSetup(double sampleRate) {
			var decimation = new[] { 1, 10, 20, m_MMRXInput_FLATFILE_MAX_POINTS };
            var fftSizes = new[] { FftSize, FftSize, FftSize, FftSize };
			var fftFilterMSizes = new[] { FftFilterMSize, FftFilterMSize, FftFilterMSize, FftFilterMSize };


			for (var decIndex = 0; decIndex < m_MMRXInput_NUM_DECIMATION_SUPPORTED; decIndex++) {
                decFilterData[decIndex].MMRXInput_SAMPLING_RATE = sampleRate;
				decFilterData[decIndex].Setup(fftSizes[decIndex], fftFilterMSizes[decIndex], decimation[decIndex]);

				decFilterData[decIndex].interpolateFreq();
                decFilterData[decIndex].interpolateAmpl(m_calNumPts, m_flatnessFreq, m_flatnessAmpl);
			}
		}

	    /// <summary>
	    /// Must follow LoadFilterSetup, since windowing reads the interpolated amplitudes.
	    /// </summary>
	    void GenerateFilter() {
	        for (var decIndex = 0; decIndex < m_MMRXInput_NUM_DECIMATION_SUPPORTED; decIndex++) {
                decFilterData[decIndex].ApplyWindowToFlatness();
            }
        }

        #region private static void WriteMMRXInputResultToFile(Array results, string fname)
        /// <summary>
        /// Debug dump: one value per line, and only access-denied errors are caught and logged.
        /// </summary>
        private static void WriteMMRXInputResultToFile(Array results, string fname) {
			try {
				fname = "C:\\Temp\\" + fname;
				using (var filereclevel = new System.IO.StreamWriter(fname)) {
					for (var iPoints = 0; iPoints < results.Length; iPoints++) {
						filereclevel.WriteLine(results.GetValue(iPoints));
					}
				}
			}
			catch (System.UnauthorizedAccessException) {
				PhysicsTrace.Trace(TraceEventType.Error,
				                   String.Format("Unable to access file to print delay: {0}",
				                                 fname));
			}
        }
        #endregion
}
}
