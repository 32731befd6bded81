/*
 * Applies a flatness (frequency response) correction to acquired sample blocks by circular FFT
 * filtering, with separate calibration for each gain range and for AC or DC coupling. The
 * constructor creates one MMRXInputFlatData per gain range for each path. Bind fetches the
 * digitizer capabilities and subscribes to each matching cal file. Init needs Bind's capability
 * object and prepares every entry at the hardware maximum sample rate. A cal file change only
 * clears that entry's isFlatnessReady flag, and GetMMRXInputFlatnessData rebuilds the entry on its
 * next request. The point-count and FFT-size getters and Compensate all read the prepared
 * per-decimation filter data of an entry.
 */
using System;
using Agilent.SAPhysics;
using System.Diagnostics;
using Agilent.Physics.Logging;
using Agilent.SA.BackusDsp;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData.RationalTransfer;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.DSPSignal.CircBuffers;
using Agilent.SAPhysics.DSPSignal.ClippingDetectors;
using Agilent.SAPhysics.DSPSignal.MixedMode;

namespace HADS
{
    public class MMRXInputDigitizerFreqRespCompensator : Compensator
    {
        #region MMRXInput FlatnessCorrections
        /// <summary>
        /// Number of gain ranges, which sizes both flatness arrays. Every per-gain index, the
        /// numeric value of a cast GainRangeSetting, must fall in 0 to 4.
        /// </summary>
        const int m_MMRXInput_NUM_GAIN_RANGE = 5;

        const int m_MMRXInput_FLATFILE_MAX_POINTS = 50;
        /// <summary>
        /// Used as the sample rate for building the filters and for the vector delta. Init copies
        /// in the hardware's MaxSampleRate before it builds the filters.
        /// </summary>
        double m_MMRXInput_MAX_SAMPLING_RATE = 625E3;

        /// <summary>
        /// Indexed by gain range 0 to 4, and entry i reads the AC path cal file for gain i. The
        /// constructor creates each entry once; afterwards entries are only re-prepared in place.
        /// </summary>
        MMRXInputFlatData[] m_ACPathMMRXInputFlatData;
        /// <summary>
        /// DC path counterpart of the AC array, with the same indexing.
        /// </summary>
        MMRXInputFlatData[] m_DCPathMMRXInputFlatData;

        /// <summary>
        /// Filter spec reused by every Compensate call; each call overwrites its tailLength from
        /// the filter size passed in.
        /// </summary>
        CircFftFilterMop.Spec m_cFftSpec;
        /// <summary>
        /// When false, GetFlatnessAcquisitionPoints returns the requested count unchanged;
        /// Compensate does not read this flag.
        /// </summary>
        bool m_Flatnesscorrection;
        /// <summary>
        /// Working vector reused by every Compensate call: it is pointed at the caller's source
        /// buffer, filtered and read back, so calls on one instance must not overlap.
        /// </summary>
        DspVector m_resultVector;
        #endregion
        /// <summary>
        /// Set by Bind. Init reads MaxSampleRate from it, so calling Init before Bind throws a
        /// NullReferenceException.
        /// </summary>
        SigAcq.SacqMMRXInputDigitizerCapabilitiesContainer m_MMRXInputDigitizerSacqCapability;

        public MMRXInputDigitizerFreqRespCompensator()
             : base()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing MMRXInputDigitizerFreqRespCompensator object");

            // Correction starts enabled; the FlatnessCorrection property can turn it off.
            m_Flatnesscorrection = true;

            #region MMRXInput Flatness initialization
            // Each entry is given its cal file name here. GetMMRXInputFlatnessData later sets
            // FileName again, from MapMMRXInputGainFlatnessFileName, before re-preparing the
            // entry.
            m_ACPathMMRXInputFlatData = new MMRXInputFlatData[m_MMRXInput_NUM_GAIN_RANGE];
            m_ACPathMMRXInputFlatData[0] = new MMRXInputFlatData("MMRXInputDigitizer_ACPathFlatnessCalGain0", false);
            m_ACPathMMRXInputFlatData[1] = new MMRXInputFlatData("MMRXInputDigitizer_ACPathFlatnessCalGain1", false);
            m_ACPathMMRXInputFlatData[2] = new MMRXInputFlatData("MMRXInputDigitizer_ACPathFlatnessCalGain2", false);
            m_ACPathMMRXInputFlatData[3] = new MMRXInputFlatData("MMRXInputDigitizer_ACPathFlatnessCalGain3", false);
            m_ACPathMMRXInputFlatData[4] = new MMRXInputFlatData("MMRXInputDigitizer_ACPathFlatnessCalGain4", false);
            m_DCPathMMRXInputFlatData = new MMRXInputFlatData[m_MMRXInput_NUM_GAIN_RANGE];
            m_DCPathMMRXInputFlatData[0] = new MMRXInputFlatData("MMRXInputDigitizer_DCPathFlatnessCalGain0", false);
            m_DCPathMMRXInputFlatData[1] = new MMRXInputFlatData("MMRXInputDigitizer_DCPathFlatnessCalGain1", false);
            m_DCPathMMRXInputFlatData[2] = new MMRXInputFlatData("MMRXInputDigitizer_DCPathFlatnessCalGain2", false);
            m_DCPathMMRXInputFlatData[3] = new MMRXInputFlatData("MMRXInputDigitizer_DCPathFlatnessCalGain3", false);
            m_DCPathMMRXInputFlatData[4] = new MMRXInputFlatData("MMRXInputDigitizer_DCPathFlatnessCalGain4", false);

            m_cFftSpec = new CircFftFilterMop.Spec();
            m_resultVector = new DspVector();
            #endregion

        }

        public bool FlatnessCorrection
        {
            get { return m_Flatnesscorrection; }
            set { m_Flatnesscorrection = value; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // Explicit cast: a hardware object of another type throws InvalidCastException here. A
            // null passes the cast and fails later in Init.
            m_MMRXInputDigitizerSacqCapability = (SigAcq.SacqMMRXInputDigitizerCapabilitiesContainer)hwMgr.GetHardware("SacqMMRXInputDigitizerCapabilitiesContainer");
            
            #region MMRXInput flatness cal
            // Only a file that exists and is a BasicCalFile gets a handler. For any other file,
            // changes never clear the ready flag of its entry.
            BasicCalFile basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_ACPathFlatnessCalGain0") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += ACPathFlatnessCalGain0RowChanged;
            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_ACPathFlatnessCalGain1") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += ACPathFlatnessCalGain1RowChanged;
            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_ACPathFlatnessCalGain2") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += ACPathFlatnessCalGain2RowChanged;
            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_ACPathFlatnessCalGain3") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += ACPathFlatnessCalGain3RowChanged;
            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_ACPathFlatnessCalGain4") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += ACPathFlatnessCalGain4RowChanged;

            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_DCPathFlatnessCalGain0") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += DCPathFlatnessCalGain0RowChanged;
            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_DCPathFlatnessCalGain1") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += DCPathFlatnessCalGain1RowChanged;
            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_DCPathFlatnessCalGain2") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += DCPathFlatnessCalGain2RowChanged;
            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_DCPathFlatnessCalGain3") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += DCPathFlatnessCalGain3RowChanged;
            basicCalFile = AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_DCPathFlatnessCalGain4") as BasicCalFile;
            if (basicCalFile != null)
                basicCalFile.ItemChanged += DCPathFlatnessCalGain4RowChanged;
            #endregion
  
        }

        public override void Init()
        {
            // Replaces the 625E3 default with the hardware value before any filter is built, so
            // every prepared entry and each later Compensate delta use the same rate.
            m_MMRXInput_MAX_SAMPLING_RATE = m_MMRXInputDigitizerSacqCapability.MaxSampleRate;

            //Flatness data
            for (int i = 0; i < m_MMRXInput_NUM_GAIN_RANGE; i++)
            {
                // Both paths for gain i are prepared here, so later requests only rebuild entries
                // whose cal file has changed.
                m_ACPathMMRXInputFlatData[i].PrepareFlatnessCorrection(m_MMRXInput_MAX_SAMPLING_RATE);
                m_DCPathMMRXInputFlatData[i].PrepareFlatnessCorrection(m_MMRXInput_MAX_SAMPLING_RATE);
            }
        }

        #region MMRXInput Flatness
        /// <summary>
        /// Each of these ten handlers only clears the ready flag of its matching entry. The rebuild
        /// waits for the next GetMMRXInputFlatnessData call with that gain and coupling, so no
        /// filter work runs inside the cal file event.
        /// </summary>
        private void ACPathFlatnessCalGain0RowChanged(Object sender, CalFileChangedEventArgs e)
        {
            if (m_ACPathMMRXInputFlatData[0] != null)
                m_ACPathMMRXInputFlatData[0].isFlatnessReady = false;
        }

        private void ACPathFlatnessCalGain1RowChanged(Object sender, CalFileChangedEventArgs e)
        {
            if (m_ACPathMMRXInputFlatData[1] != null)
                m_ACPathMMRXInputFlatData[1].isFlatnessReady = false;
        }

        private void ACPathFlatnessCalGain2RowChanged(Object sender, CalFileChangedEventArgs e)
        {
            if (m_ACPathMMRXInputFlatData[2] != null)
                m_ACPathMMRXInputFlatData[2].isFlatnessReady = false;
        }

        private void ACPathFlatnessCalGain3RowChanged(Object sender, CalFileChangedEventArgs e)
        {
            if (m_ACPathMMRXInputFlatData[3] != null)
                m_ACPathMMRXInputFlatData[3].isFlatnessReady = false;
        }

        private void ACPathFlatnessCalGain4RowChanged(Object sender, CalFileChangedEventArgs e)
        {
            if (m_ACPathMMRXInputFlatData[4] != null)
                m_ACPathMMRXInputFlatData[4].isFlatnessReady = false;
        }

        private void DCPathFlatnessCalGain0RowChanged(Object sender, CalFileChangedEventArgs e)
        {
            if (m_DCPathMMRXInputFlatData[0] != null)
                m_DCPathMMRXInputFlatData[0].isFlatnessReady = false;
        }

        private void DCPathFlatnessCalGain1RowChanged(Object sender, CalFileChangedEventArgs e)
        {
            if (m_DCPathMMRXInputFlatData[1] != null)
                m_DCPathMMRXInputFlatData[1].isFlatnessReady = false;
        }

        private void DCPathFlatnessCalGain2RowChanged(Object sender, CalFileChangedEventArgs e)
        {
            if (m_DCPathMMRXInputFlatData[2] != null)
                m_DCPathMMRXInputFlatData[2].isFlatnessReady = false;
        }

        private void DCPathFlatnessCalGain3RowChanged(Object sender, CalFileChangedEventArgs e)
        {
            if (m_DCPathMMRXInputFlatData[3] != null)
                m_DCPathMMRXInputFlatData[3].isFlatnessReady = false;
        }

        private void DCPathFlatnessCalGain4RowChanged(Object sender, CalFileChangedEventArgs e)
        {
            if (m_DCPathMMRXInputFlatData[4] != null)
                m_DCPathMMRXInputFlatData[4].isFlatnessReady = false;
        }

        /// <summary>
        /// Returns the entry for this gain and coupling, first rebuilding it if a cal change marked
        /// it not ready. gainIndex is the enum's numeric value, so any value outside 0 to 4 makes
        /// the array access throw IndexOutOfRangeException.
        /// </summary>
        public MMRXInputFlatData GetMMRXInputFlatnessData(MMRXInputDigitizer.GainRangeSetting gainSetting, bool dcCoupled)
        {
            int gainIndex = (int)gainSetting;

            if (dcCoupled)
            {
                if (m_DCPathMMRXInputFlatData[gainIndex].isFlatnessReady == false)
                {
                    // FileName is reset from the gain and coupling mapping before preparing, so
                    // the rebuild reads the file that matches the request.
                    m_DCPathMMRXInputFlatData[gainIndex].FileName = MapMMRXInputGainFlatnessFileName(gainSetting, dcCoupled);
                    m_DCPathMMRXInputFlatData[gainIndex].PrepareFlatnessCorrection(m_MMRXInput_MAX_SAMPLING_RATE);
                }
                return m_DCPathMMRXInputFlatData[gainIndex];
            }

            // AC path: the same lazy rebuild as the DC branch.
            if (m_ACPathMMRXInputFlatData[gainIndex].isFlatnessReady == false)
            {
                m_ACPathMMRXInputFlatData[gainIndex].FileName = MapMMRXInputGainFlatnessFileName(gainSetting, dcCoupled);
                m_ACPathMMRXInputFlatData[gainIndex].PrepareFlatnessCorrection(m_MMRXInput_MAX_SAMPLING_RATE);
            }
            return m_ACPathMMRXInputFlatData[gainIndex];
        }

        /// <summary>
        /// Gives the prepared entry's extended count for this decimation when correction is on and
        /// the data is ready. Otherwise it returns NumPoints unchanged.
        /// </summary>
        public int GetFlatnessAcquisitionPoints(MMRXInputFlatData MMRXInputFlatness, int NumPoints, int actualdecimation)
        {

            int returnvalue;
            // Decimations not in the mapping fall back to index 0 and so get the undecimated
            // filter data.
            int decimationIndex = MapMMRXInputDecimationToIndex(actualdecimation);

            if (m_Flatnesscorrection && MMRXInputFlatness.isFlatnessReady)
            {
                returnvalue = MMRXInputFlatness.decFilterData[decimationIndex].FlatnessExtendedNumPoints(NumPoints);
            }
            else
                returnvalue = NumPoints;

            return returnvalue;
        }

        /// <summary>
        /// Reads the FFT size for this decimation directly. It checks neither FlatnessCorrection
        /// nor isFlatnessReady, so it returns whatever the entry last prepared.
        /// </summary>
        public int GetFlatnessFFTSize(MMRXInputFlatData MMRXInputFlatness, int actualdecimation)
        {

            int decimationIndex = MapMMRXInputDecimationToIndex(actualdecimation);
            return MMRXInputFlatness.decFilterData[decimationIndex].fftSize;
        }

        /// <summary>
        /// Filter length for this decimation, read the same way. Compensate halves this length to
        /// get the number of leading filtered samples it skips.
        /// </summary>
        public int GetFlatnessFFTFilterMSize(MMRXInputFlatData MMRXInputFlatness, int actualdecimation)
        {
            int decimationIndex = MapMMRXInputDecimationToIndex(actualdecimation);
            return MMRXInputFlatness.decFilterData[decimationIndex].fftFilterMSize;

        }

        /// <summary>
        /// Maps gain and coupling to a cal file name; for example, Gain3 with dcCoupled false gives
        /// the AC Gain3 file. A gain value that matches no case keeps the AC Gain0 default, even
        /// when dcCoupled is true.
        /// </summary>
        private string MapMMRXInputGainFlatnessFileName(MMRXInputDigitizer.GainRangeSetting gainSetting, bool dcCoupled)
        {
            string calfilename = "MMRXInputDigitizer_ACPathFlatnessCalGain0";

            if (dcCoupled)
            {
                switch (gainSetting)
                {
                    case MMRXInputDigitizer.GainRangeSetting.Gain0:
                        {
                            calfilename = "MMRXInputDigitizer_DCPathFlatnessCalGain0";
                            break;
                        }
                    case MMRXInputDigitizer.GainRangeSetting.Gain1:
                        {
                            calfilename = "MMRXInputDigitizer_DCPathFlatnessCalGain1";
                            break;
                        }
                    case MMRXInputDigitizer.GainRangeSetting.Gain2:
                        {
                            calfilename = "MMRXInputDigitizer_DCPathFlatnessCalGain2";
                            break;
                        }
                    case MMRXInputDigitizer.GainRangeSetting.Gain3:
                        {
                            calfilename = "MMRXInputDigitizer_DCPathFlatnessCalGain3";
                            break;
                        }
                    case MMRXInputDigitizer.GainRangeSetting.Gain4:
                        {
                            calfilename = "MMRXInputDigitizer_DCPathFlatnessCalGain4";
                            break;
                        }
                }
            }
            else
            {

                switch (gainSetting)
                {
                    case MMRXInputDigitizer.GainRangeSetting.Gain0:
                        {
                            calfilename = "MMRXInputDigitizer_ACPathFlatnessCalGain0";
                            break;
                        }
                    case MMRXInputDigitizer.GainRangeSetting.Gain1:
                        {
                            calfilename = "MMRXInputDigitizer_ACPathFlatnessCalGain1";
                            break;
                        }
                    case MMRXInputDigitizer.GainRangeSetting.Gain2:
                        {
                            calfilename = "MMRXInputDigitizer_ACPathFlatnessCalGain2";
                            break;
                        }
                    case MMRXInputDigitizer.GainRangeSetting.Gain3:
                        {
                            calfilename = "MMRXInputDigitizer_ACPathFlatnessCalGain3";
                            break;
                        }
                    case MMRXInputDigitizer.GainRangeSetting.Gain4:
                        {
                            calfilename = "MMRXInputDigitizer_ACPathFlatnessCalGain4";
                            break;
                        }
                }
            }
            return calfilename;
        }

        /// <summary>
        /// Maps a decimation factor to a filter data slot: 1 to 0, 10 to 1, 20 to 2 and 50 to 3.
        /// Any other value, such as 5 or 100, returns 0 and so uses the undecimated filter data.
        /// </summary>
        private int  MapMMRXInputDecimationToIndex(int decimation)
        {
            int decimationIndex;

            switch (decimation)
            {
                case 1:
                    {
                        decimationIndex = 0;
                        break;
                    }
                case 10:
                    {
                        decimationIndex = 1;
                        break;
                    }
                case 20:
                    {
                        decimationIndex = 2;
                        break;
                    }
                case 50:
                    {
                        decimationIndex = 3;
                        break;
                    }
                default:
                    {
                        decimationIndex = 0;
                        break;
                    }
            }
            return decimationIndex;

        }
        #endregion
        #region Compensation
        //MMRXInputDigitizer Flatness Correction
        //--------------------------------------
        public void Compensate(int fftFilterMSize, int actualDecimation, MMRXInputFlatData MMRXInputflatness, float[] sourcebuffer, int sourcebufferOffset, float[] destinationbuffer, int destinationbufferOffset, int count)
        {

            // Filters the source buffer with the interpolated flatness vector for this decimation.
            // It then writes count samples to the destination, starting tailLength samples into
            // the filtered data. The decimation mapping is the same one the getters use.
            int decIdx = MapMMRXInputDecimationToIndex(actualDecimation);
            // Integer half of the filter length: 64 gives 32, and 65 also gives 32. That many
            // leading filtered samples are skipped.
            m_cFftSpec.tailLength = fftFilterMSize / 2;
            // The vector is given the full length of the source array, not just count samples.
            int totalPointsInBuffer = sourcebuffer.Length;
            m_resultVector.SetData(sourcebuffer, false, totalPointsInBuffer);
            // Sample spacing comes from the maximum rate whatever the decimation; for example,
            // 625E3 gives 1.6E-6 seconds.
            m_resultVector.Delta = 1 / m_MMRXInput_MAX_SAMPLING_RATE;
            CircFftFilterMop.Operate(m_cFftSpec, MMRXInputflatness.decFilterData[decIdx].interpFlatnessVec, m_resultVector);

            // Shifts the filtered samples left by tailLength in place. Ascending order matters:
            // the read index i plus tailLength is always ahead of the write index i, so no sample
            // is read after it has been overwritten. The vector must hold at least Offset plus
            // count plus tailLength samples, or this throws.
            for (int i = 0; i < count; i++)
            {
                ((float[])m_resultVector.Data)[m_resultVector.Offset + i] = ((float[])m_resultVector.Data)[m_resultVector.Offset + i + m_cFftSpec.tailLength];

            }
            // Copies the count shifted samples from the vector's data at its Offset to the
            // destination at destinationbufferOffset.
            Array.Copy(m_resultVector.Data, m_resultVector.Offset, destinationbuffer, destinationbufferOffset, count);

        }

        /// <summary>
        /// Returns the frequency of the largest FFT magnitude bin, skipping bin 0. Example: rate
        /// 625E3, decimation 10, 1000 points and a peak at bin 50 give 50 times 62500 divided by
        /// 1000, which is 3125 Hz.
        /// </summary>
        private double EstimateFrequency(double[] data, int numPts, int decimation)
        {
            double freq = 0;
            // Math.Abs is never negative, so the first non-NaN bin checked beats this start value.
            // index stays -1 when the vector holds at most one point, and the result is then 0.
            double maxmag = -100000;
            int index = -1;
            int points = numPts;
            double MMRXInputSAMPLING_RATE = m_MMRXInput_MAX_SAMPLING_RATE;
            DspVector vector = new DspVector(); // set the data and change to non-complex
            vector.SetData(data);
            vector.IsComplex = false;
            vector.Points = points;

            // compute fft, and then the magnitude
            vector.Inplace_RealDFT();
            vector.Inplace_Magnitude();

            // search for the peak magnitude
            // j=0 is a DC component that should be disregarded
            for (int j = 1; j < vector.Points; j++)
            {
                if (Math.Abs((double)vector.Data.GetValue(j)) > maxmag)
                {
                    index = j;
                    maxmag = Math.Abs((double)vector.Data.GetValue(j));
                }
            }
            // Skips the calculation when no peak was found or the point count is zero, leaving 0.
            if ((index > 0) && (points != 0))
            {
                freq = (index * (MMRXInputSAMPLING_RATE / decimation)) / points;
            }
            return freq;
        }

        /// <summary>
        /// Writes each element of results on its own line to a file of that name in a fixed temp
        /// directory, overwriting any existing file. Only UnauthorizedAccessException is caught and
        /// traced; other I/O exceptions reach the caller.
        /// </summary>
        private void WriteMMRXInputResultToFile(Array results, string fname)
        {
            try
            {
                fname = @"C:\Temp\" + fname;
                using (System.IO.StreamWriter outfile = new System.IO.StreamWriter(fname))
                {
                    for (int i = 0; i < results.Length; i++)
                    {
                        outfile.WriteLine(results.GetValue(i));
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                PhysicsTrace.Trace(TraceEventType.Error, string.Format("Unable to access file to print delay: {0}", fname));
            }
        }
        #endregion
    }
}
