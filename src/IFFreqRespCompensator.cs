using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Agilent.Physics.Logging;
using Agilent.PhysicsServices.HardwareControl;
using Agilent.SA.BackusDsp;
using HADS.SigAcq;
using Agilent.SAPhysics.DSPSignal;

namespace HADS
{
    [CompensatorType(CompensatorAttributeType.CompensatorType.IFCompensator, CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)]
    public class IFFreqRespCompensator : CompensatorHw
    {
        private const double sm_MinAifBandwidth = 160000d;

        public string DifName;

        private CorrectionKernel m_CurrentFlatness = null;

        private double[] m_ToCorrect = null;   //Interim calclation buffer.
        private double[] m_ToCorrectLarge = null;   //Interim calclation buffer.
        private double[] m_ToCorrectSmall = null;   //Interim calclation buffer.
        private double[] m_Overlap = null;   //Overlap area buffer during calclation.
        private double[] m_OverlapLarge = null;   //Overlap area buffer during calclation.
        private double[] m_OverlapSmall = null;   //Overlap area buffer during calclation.
        private int m_ChunkCount;            //The amount of data in a chunk after decimation.

        private double[] m_UnwindowedResponse = null;  // Frequency response of if flatness filter in store for wideband IFFreqRespCompensator, need small fft for narrowband
        private double[] m_UnwindowedResponseLarge = null;  // Frequency response of if flatness filter in store for wideband IFFreqRespCompensator, need small fft for narrowband
        private double[] m_UnwindowedResponseSmall = null;  // Frequency response of if flatness filter in store for wideband IFFreqRespCompensator, need small fft for narrowband
        private double[] m_WorkingResponse = null;  // Used for frequency response conversion, need small fft for narrowband
        private double[] m_WorkingResponseLarge = null;  // Used for frequency response conversion, need small fft for narrowband
        private double[] m_WorkingResponseSmall = null;  // Used for frequency response conversion, need small fft for narrowband
        private DspVector m_Dsp = null;

        private ToronadoDigitalIf m_ToronadoDigitalIf = null;
        private ToronadoWideBandIQCreator m_ToronadoWideBandIQCreator = null;
        private FreqRespCompensator m_freqRespComp = null;

        private bool m_FilterSignal = true;
        private bool m_RfCorrectionOnly = false;
        private double m_CurrentRfCorrection = 0;

        private System.Threading.Mutex m_Lock = new Mutex();
        private double m_ActualBandwidth;

        private bool m_WideBand;

        #region public members
        public IFFreqRespCompensator()
        {
            m_CurrentFlatness = new CorrectionKernel();
            m_Dsp = new DspVector();
        }

        public bool FilterSignal
        {
            get
            {
                return m_FilterSignal;
            }
            set
            {
                m_FilterSignal = value;
            }
        }

        public int IfFlatnessDelayCount
        {
            get
            {
                int delayCount = 0;
                if ((m_RfCorrectionOnly == false && m_CompensationState) || m_CurrentFlatness.Wideband)
                {
                    // Group delay of the correction window in IQ pairs, half the window size less
                    // 2. Wideband always counts it, even when only the RF correction is applied.
                    delayCount += (int)(Math.Ceiling(m_CurrentFlatness.WindowSize / 2.0) - 2);
                }
                return delayCount;
            }
        }

        public static double MinAifBandwidth
        {
            get
            {
                return sm_MinAifBandwidth;
            }
        }

        public double ActualBandwidth
        {
            get
            {
                return m_ActualBandwidth;
            }
            set
            {
                m_ActualBandwidth = value;
                m_CurrentFlatness.Bandwidth = value;
                // Chunk size is half the FFT length, in IQ pairs. This leaves room in each FFT for
                // the convolution tail of a kernel up to half the FFT long.
                m_ChunkCount = m_CurrentFlatness.FftCount / 2;

                // Selecting the bandwidth switches every working buffer to the FFT size the kernel
                // picked. Init must have run first or these references are null. An FFT size other
                // than the large or small one is rejected.
                if (m_CurrentFlatness.FftCount == CorrectionKernel.FftCountLarge)
                {
                    m_ToCorrect = m_ToCorrectLarge;
                    m_Overlap = m_OverlapLarge;
                    m_UnwindowedResponse = m_UnwindowedResponseLarge;
                    m_WorkingResponse = m_WorkingResponseLarge;
                }
                else if (m_CurrentFlatness.FftCount == CorrectionKernel.FftCountSmall)
                {
                    m_ToCorrect = m_ToCorrectSmall;
                    m_Overlap = m_OverlapSmall;
                    m_UnwindowedResponse = m_UnwindowedResponseSmall;
                    m_WorkingResponse = m_WorkingResponseSmall;
                }
                else
                {
                    throw new Exception("Invalid FftCount in IFFreqRespCompensator");
                }
            }
        }

        public bool WideBand
        {
            get
            {
                return m_WideBand;
            }
            set
            {
                m_WideBand = value;
                m_CurrentFlatness.Wideband = value;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_ToronadoDigitalIf = hwMgr.GetHardware(DifName) as ToronadoDigitalIf;
            m_ToronadoWideBandIQCreator = hwMgr.GetHardware("ToronadoWideBandIQCreator") as ToronadoWideBandIQCreator;
            m_freqRespComp = hwMgr.GetHardware("FrequencyResponseCompensator") as FreqRespCompensator;
        }

        public override void  Init()
        {
            // Buffers hold interleaved real/imag pairs, so sizes are 2 x FftCount doubles. The
            // overlap buffer only needs the second half.
            m_ToCorrectLarge = new double[CorrectionKernel.FftCountLarge * 2];
            m_OverlapLarge = new double[CorrectionKernel.FftCountLarge];
            m_UnwindowedResponseLarge = new double[CorrectionKernel.FftCountLarge * 2];
            m_WorkingResponseLarge = new double[CorrectionKernel.FftCountLarge * 2];
            m_ToCorrectSmall = new double[CorrectionKernel.FftCountSmall * 2];
            m_OverlapSmall = new double[CorrectionKernel.FftCountSmall];
            m_UnwindowedResponseSmall = new double[CorrectionKernel.FftCountSmall * 2];
            m_WorkingResponseSmall = new double[CorrectionKernel.FftCountSmall * 2];

        }

        public  bool Compensate(IQSignal destination,  int dataCount)
        {
            bool compensated = false;

            double[] outData = (double[])destination.Data.Buffer;
            int outOffset = destination.Data.Offset;

            // Full kernel filtering only when compensation is on, the mode is not RF-only, and a
            // kernel has been built. Otherwise the data is only scaled by the RF flatness, in
            // place.
            if (m_CompensationState && (!m_RfCorrectionOnly) && (m_CurrentFlatness != null) && (m_CurrentFlatness.Kernel != null))
            {
                Filter(outData, outOffset, dataCount, m_CurrentFlatness.Kernel);
                compensated = true;
            }
            else 
                AdjustForRFFlatness(outData, outOffset, outData, outOffset, dataCount, m_CurrentRfCorrection);

            return compensated;
        }

        public bool LowpassFilterOnly(IQSignal destination, int dataCount)
        {
            if (FilterSignal)
            {
                double[] outData = (double[])destination.Data.Buffer;
                int outOffset = destination.Data.Offset;
                // Uses the fixed low-pass taps instead of the flatness kernel. This still returns
                // true when filtering is turned off.
                Filter(outData, outOffset, dataCount, LowPassFilterTaps.ComplexCoeffs);
            }

            return true;
        }

        public int Filter(double[] iqData, int iqDataOffset, int dataCount, double[] kernel)
        {
            if ((kernel == null) ||
                (iqData == null) ||
                (m_CurrentFlatness.FftCount == 0))
            {
                return 0;
            }

            int n = dataCount;  //length of compensated iq data, total points

            double[] data;
            int offset;

            data = iqData;
            offset = iqDataOffset;

            // Number of chunks, rounded up, where n counts doubles and m_ChunkCount counts IQ
            // pairs. For example, n = 10000 doubles with m_ChunkCount = 1024 gives 5000 / 1024, so
            // 5 chunks. The first and last chunks are handled outside the loop, so fewer than 2
            // chunks makes the last-block indices below go negative.
            int LoopCount = (int)Math.Ceiling((double)(n / 2) / (double)m_ChunkCount);

            if (LoopCount < 2)
            {
                PhysicsTrace.Trace(TraceEventType.Critical, "IFFreqRespCompensator::Filter - Number of Chunks is too small!!!");
            }

            int j = 0;
            int k = 0;

            // Zero pad the chunk to process.
            Array.Copy(data, offset + j, m_ToCorrect, 0, m_ToCorrect.Length / 2);
            Array.Clear(m_ToCorrect, m_ToCorrect.Length / 2, m_ToCorrect.Length / 2);

            // Process the chunk.
            ApplyFilter(m_ToCorrect, kernel);

            // Save the overlap.
            Array.Copy(m_ToCorrect, m_ToCorrect.Length / 2, m_Overlap, 0, m_ToCorrect.Length / 2);

            // Overlap-add: each chunk fills the first half of the buffer and is zero padded to
            // FftCount pairs, so the linear convolution tail spills into the second half. That
            // tail is added to the start of the next chunk's output.
            for (int i = 1; i < LoopCount - 1; i++)
            {
                // Fetch the next chunk.
                j = i * m_ChunkCount * 2;
                // Output is written one chunk behind the input (k lags j by a chunk). The chunk
                // being overwritten has already been read, so the filtering can happen in place in
                // the caller's buffer.
                k = (i - 1) * m_ChunkCount * 2;

                Array.Copy(data, offset + j, m_ToCorrect, 0, m_ToCorrect.Length / 2);
                Array.Clear(m_ToCorrect, m_ToCorrect.Length / 2, m_ToCorrect.Length / 2);

                ApplyFilter(m_ToCorrect, kernel);

                ///////////////////////
                // Add the overlap
                for (int m = 0; m < m_ToCorrect.Length / 2; m += 2)
                {
                    // The first chunk's own output is never written back; only its overlap is
                    // kept. The stored result therefore starts one chunk late, which the return
                    // value accounts for.
                    data[offset + m + k] = m_ToCorrect[m] + m_Overlap[m];
                    data[offset + m + k + 1] = m_ToCorrect[m + 1] + m_Overlap[m + 1];
                }

                Array.Copy(m_ToCorrect, m_ToCorrect.Length / 2, m_Overlap, 0, m_ToCorrect.Length / 2);
            }

            // Do the last block with special handling.
            j = (LoopCount - 1) * m_ChunkCount * 2;
            k = (LoopCount - 2) * m_ChunkCount * 2;

            // The last chunk may be short. Remainder is in doubles, and the rest of the buffer is
            // cleared so stale samples from the previous chunk do not leak into the FFT.
            int remainder = n - j;
            Array.Copy(data, offset + j, m_ToCorrect, 0, remainder);
            Array.Clear(m_ToCorrect, remainder, m_ToCorrect.Length - remainder);

            ApplyFilter(m_ToCorrect, kernel);

            ///////////////////////
            // Add the overlap
            for (int m = 0; m < m_ToCorrect.Length / 2; m += 2)
            {
                int index = m + k;

                //Don't add last point out of range
                if ((index + 1) >= n || index < 0) break;

                data[offset + index] = m_ToCorrect[m] + m_Overlap[m];
                data[offset + index + 1] = m_ToCorrect[m + 1] + m_Overlap[m + 1];
            }

            // Number of valid filtered IQ pairs: n/2 pairs minus two chunks. One chunk is lost to
            // the one-chunk output lag and one to the unflushed tail of the final block.
            return ((n / 2) - 2 * m_ChunkCount);
        }

        public void UpdateFlatness(double[] combMags, double[] combPhases, double sampleRate, double measuredBandwidth,
                                   double combBandwidth, int combTeeth, double requestedBandwidth,
                                   IfBwTypeSELECT ifbwType, int videoDecimation)
        {
            //update based on sample clock frequency
            WideBand = (sampleRate >= ToronadoDigitalIf.SampleClockRate); // 51.2 Msps

            double actualIfbw;
            double combDeltaFreq;
            double[] combResponse = new double[combTeeth];
            double[] combPhase = new double[combTeeth];

            m_RfCorrectionOnly = false;
            combMags.CopyTo(combResponse, 0);
            combPhases.CopyTo(combPhase, 0);
            
            if (WideBand)
            {
                ActualBandwidth = measuredBandwidth;
                // Comb tooth spacing expressed in FFT bins. For example, a comb spanning the full
                // sample rate with FftCount = 1024 and 65 teeth gives 1024 / 64 = 16 bins per
                // tooth.
                combDeltaFreq = (combBandwidth * m_CurrentFlatness.FftCount) /
                                sampleRate / (combTeeth - 1);
            }
            else  // narrowband 5.12 Msps
            {
                ActualBandwidth = m_ToronadoDigitalIf.PreviewIfBandwidth(requestedBandwidth, ifbwType);
                double sampleRateDecimated = m_ToronadoDigitalIf.PreviewIQDecRate(ActualBandwidth,                              ifbwType, videoDecimation);
                // Narrowband uses the decimated rate, so the comb span is rescaled by the
                // decimation ratio before converting to bins.
                combDeltaFreq = (combBandwidth * m_CurrentFlatness.FftCount) /                                            (sampleRate / sampleRateDecimated) / (combTeeth - 1);
                
                // Adjust the comb data for the IF BW response.
                {
                    double combStart = -combBandwidth / 2;
                    double combDelta = combBandwidth / (combTeeth - 1);
                    double ifbwMagResponse;

                    // Undo the aliasing around the bandwidth
                    for (int i = 0; i < combTeeth / 2; i++)
                    {
                        double pointInterp = combStart + i * combDelta;
                        ifbwMagResponse = m_ToronadoDigitalIf.PreviewIfBwMagResponsePoint(
                            ActualBandwidth, ifbwType, videoDecimation, true, false, pointInterp);
                        combResponse[i] *= ifbwMagResponse;
                        combResponse[combTeeth - i - 1] *= ifbwMagResponse;
                    }
                }
            }

            // IF bandwidth expressed as a tooth count. For example, bandwidth equal to the comb
            // span with 65 teeth gives 64 + 1 = 65.
            actualIfbw = ActualBandwidth / combBandwidth * (combTeeth - 1) + 1;  //because of opflub
            // The low-pass magnitude taps are folded into the kernel only for wideband with
            // filtering enabled.
            double[] LPFcoefs = FilterSignal && WideBand ? LowPassFilterTaps.MagOnlyCoeffs : null;

            m_CurrentFlatness.CreateFlatnessCorrection(combResponse, combPhase, actualIfbw, combDeltaFreq, true, 
                                                       LPFcoefs);
        }


        public void UpdateFlatness(double ifbw, IfBwTypeSELECT ifbwType, int videoDec,  double rfCorrection)
        {
            m_RfCorrectionOnly = false;

            // ActualBandwidth must be set next so that m_WorkingResponse and m_UnwindowedResponse
            // point at the buffers matching the kernel's FFT size before they are filled.
            WideBand = false;   //ifbw updates only happen in low band
            
            ActualBandwidth = m_ToronadoDigitalIf.PreviewIfBandwidth(ifbw, ifbwType);

            //get the h-measured filter response for this ifbw
            //this frequency response begins at fft bin zero (center of flatness)
            // (filter order (number of taps) = FFT size)
            //get extra precision filter response from 51.2 decimator at undecimated sample rate
            m_ToronadoDigitalIf.PreviewIfBwFreqResponse(ifbw, ifbwType, videoDec, true, true, true, m_WorkingResponse);

            //apply the RF flatness correction AND, if enabled, degrade the filter gain per ENR
            AdjustForRFFlatness(m_WorkingResponse, 0, m_WorkingResponse, 0, m_WorkingResponse.Length, rfCorrection);

            for (int i = 0; i < m_WorkingResponse.Length / 2; i++) // real/imag pairs in response
            {
                //left shift the response so that the zero frequency point is at zero index
                int index = m_CurrentFlatness.FftShift(i) * 2; //convert to re,im pair index
                // FftShift moves the centered response so that bin zero sits at index zero, which
                // is the order ApplyFilter multiplies against the FFT output.
                m_UnwindowedResponse[index] = m_WorkingResponse[i * 2];
                m_UnwindowedResponse[index + 1] = m_WorkingResponse[i * 2 + 1];
            }

            m_CurrentFlatness.WindowResponse(m_UnwindowedResponse, m_WorkingResponse);
            
            //update the fir filter kernel
            m_CurrentFlatness.Kernel = m_WorkingResponse;
        }

        public void UpdateFlatness(double rfCorrection, double sampleRate)
        {
            m_RfCorrectionOnly = true;
            // In RF-only mode Compensate skips the kernel entirely and only applies this dB
            // offset.
            m_CurrentRfCorrection = rfCorrection;


            // Also check for wideband, this is needed for delay calculation.
            WideBand = (sampleRate >= ToronadoDigitalIf.SampleClockRate); // 51.2 Msps
        }

        public void InitializeBandwidthSetup(double measuredBandwidth, double requestedBandwidth, 
                                             double sampleRate, IfBwTypeSELECT ifbwType)
        {
            //update based on sample clock frequency
            WideBand = (sampleRate >= ToronadoDigitalIf.SampleClockRate); // 51.2 Msps

            if (WideBand)
            {
                ActualBandwidth = measuredBandwidth;
            }
            else  // narrowband 5.12 Msps
            {
                ActualBandwidth = m_ToronadoDigitalIf.PreviewIfBandwidth(requestedBandwidth, ifbwType);
            }
        }

        

        public void Lock()
        {
            if (m_Lock != null)
            {
                m_Lock.WaitOne();
            }
        }

        public void Unlock()
        {
            if (m_Lock != null)
            {
                m_Lock.ReleaseMutex();
            }
        }

        #endregion

        #region static methods

        public static int CalculateExtraPairsRequired(double actualIfbw)
        {
            // Extra IQ pairs needed around a capture, one less than the correction window length.
            return (CorrectionKernel.CalculateWindowSize(actualIfbw) - 1);
        }


        public static void SaveIQAsMatlab(string filename, double[] data, string name)
        {
            // this function writes I and Q pairs to a matlab data file
            // Format is described at http://www.mathworks.com/support/solutions/data/1-JXSJVM.html?solution=1-JXSJVM

            BinaryWriter writer = new BinaryWriter(new FileStream(filename, FileMode.Create));
            DateTime d = DateTime.Now;
            string s = d.ToString("ddd MMM dd HH':'mm':'ss yyyy");
            string str = "MATLAB 5.0 MAT-file, Platform: PCWIN, Created on: ";
            str += s;
            // Header text is padded or cut to exactly 124 bytes. The version and endian marker
            // follow at bytes 124 to 127.
            string space = new string(' ', (124 - str.Length));  //the header must be 124 bytes
            str += space;
            char[] b = new char[124];
            b = str.ToCharArray(0, 124);
            writer.Write(b, 0, 124);
            writer.Write((Int16)256);	//(0x0100)
            writer.Write((byte)73);	//('I')
            writer.Write((byte)77);	//('M')

            // Rounds the name length up to a multiple of 8. For example, a length of 5 becomes 8
            // and 9 becomes 16.
            int namelen = (name.Length + 7) & (~7); //Variable name must start on an 8 byte boundary
            //Matrix element tag
            writer.Write(14);	//miMatrix);
            // Matrix payload size: flags 16 + dimensions 16 + name tag 8 + name + real tag 8 +
            // imag tag 8 = 56 plus the name and the data. The data is data.Length doubles in total
            // across the real and imag parts.
            writer.Write((data.Length * 8 + namelen + 56));
            //Array flags	1	Matrix flags, Class, Nonzero/complex
            writer.Write(6);		//miUINT32);
            writer.Write(8);			// Always
            // Class 6 is the double class; 0x800 is the complex flag, so an imaginary part must
            // follow the real part.
            writer.Write((UInt32)(6 + 0x800));	// Currently double precision floating point complex
            writer.Write(0);			// unused

            //Dimension array		1	3:2-D matrix flag, size
            writer.Write(5);				//miInt32);			// 4 byte integers
            writer.Write(8);				// 8 bytes- 2 dimensions, 32 bit 2-D matrix
            writer.Write(1);
            // Written as 1 x N, where N is the number of IQ pairs. An odd data length drops the
            // last value.
            writer.Write(data.Length / 2);  // the number of data pairs

            //Array name		2	4:length of name, name
            writer.Write(1);
            writer.Write(name.Length);
            b = (name + new string(' ', namelen - name.Length)).ToCharArray();
            for (int i = name.Length; i < namelen; i++)
            {
                b[i] = '\x0';
            }
            writer.Write(b, 0, b.Length);

            //real part	3	len, data
            writer.Write(9);		// miDOUBLE, Double Float
            writer.Write((data.Length / 2) * 8);			// 8 bytes per point
            for (int i = 0; i < data.Length; i += 2)
            {
                writer.Write(data[i]);
            }

            writer.Write(9);		// miDOUBLE, Double Float
            writer.Write((data.Length / 2) * 8);			// 8 bytes per point
            for (int i = 0; i < data.Length; i += 2)
            {
                writer.Write(data[i + 1]);
            }

            writer.Flush();
            writer.Close();
        }

        public static void SaveScalarAsMatlab(string filename, double[] data, string name)
        {
            // this function writes scalar double data to a matlab data file
            // Format is described at http://www.mathworks.com/support/solutions/data/1-JXSJVM.html?solution=1-JXSJVM

            BinaryWriter writer = new BinaryWriter(new FileStream(filename, FileMode.Create));
            DateTime d = DateTime.Now;
            string s = d.ToString("ddd MMM dd HH':'mm':'ss yyyy");
            string str = "MATLAB 5.0 MAT-file, Platform: PCWIN, Created on: ";
            str += s;
            string space = new string(' ', (124 - str.Length));  //the header must be 124 bytes
            str += space;
            char[] b = new char[124];
            b = str.ToCharArray(0, 124);
            writer.Write(b, 0, 124);
            writer.Write((Int16)256);	//(0x0100)
            writer.Write((byte)73);	//('I')
            writer.Write((byte)77);	//('M')

            int namelen = (name.Length + 7) & (~7); //Variable name must start on an 8 byte boundary
            //Matrix element tage
            writer.Write(14);	//miMatrix);
            // Same layout as the complex writer less the imaginary tag, hence 48 bytes of
            // overhead.
            writer.Write((data.Length * 8 + namelen + 48));
            //Array flags	1	Matrix flags, Class, Nonzero/complex
            writer.Write(6);		//miUINT32);
            writer.Write(8);			// Always
            writer.Write(6);
            writer.Write(0);			// unused

            //Dimension array		1	3:2-D matrix flag, size
            writer.Write(5);				//miInt32);			// 4 byte integers
            writer.Write(8);				// 8 bytes- 2 dimensions, 32 bit 2-D matrix
            writer.Write(1);
            writer.Write(data.Length);  // the number of data points

            //Array name		2	4:length of name, name
            writer.Write(1);
            writer.Write(name.Length);
            b = (name + new string(' ', namelen - name.Length)).ToCharArray();
            for (int i = name.Length; i < namelen; i++)
            {
                b[i] = '\x0';
            }
            writer.Write(b, 0, b.Length);

            //real part	3	len, data
            writer.Write(9);		// miDOUBLE, Double Float
            writer.Write(data.Length * 8);			// 8 bytes per point
            for (int i = 0; i < data.Length; i++)
            {
                writer.Write(data[i]);
            }

            writer.Flush();
            writer.Close();
        }
        #endregion

        #region private methods
        private void ApplyFilter(double[] toCorrect, double[] kernel)
        {
            m_Dsp.SetData(toCorrect);
            m_Dsp.IsComplex = true;
            m_Dsp.Points = toCorrect.Length / 2;

            // Get sampling interval.
            m_Dsp.Delta = 1.0 / ToronadoDigitalIf.UndecimatedSampleClockRate;
            m_Dsp.Inplace_FFT(DirectionType.Time_To_FREQ);

            for (int i = 0; i < toCorrect.Length; i += 2)
            {
                double inputReal = toCorrect[i];
                double inputImag = toCorrect[i + 1];
                double kernelReal = kernel[i];
                double kernelImag = kernel[i + 1];
                // Complex multiply per bin; the kernel must be at least as long as toCorrect.
                toCorrect[i] = (inputReal * kernelReal) - (inputImag * kernelImag);
                toCorrect[i + 1] = (inputReal * kernelImag) + (inputImag * kernelReal);
            }

            m_Dsp.SetData(toCorrect);
            m_Dsp.IsComplex = true;
            m_Dsp.Points = toCorrect.Length / 2;

            m_Dsp.Delta = ToronadoDigitalIf.UndecimatedSampleClockRate / m_Dsp.Points;
            m_Dsp.Inplace_FFT(DirectionType.FREQ_To_Time);
        }

        private void AdjustForRFFlatness(double[] source, int sourceOffset, double[] destination, int destinationOffset, int count, double rfFlatness)
        {
            if ((rfFlatness != 0) && (m_freqRespComp != null) && (m_freqRespComp.FlatnessCorrections))
            {
                double scale = Math.Pow(10, rfFlatness / 20);
                for (int i = 0; i < count; i++)
                {
                    destination[destinationOffset + i] = source[sourceOffset + i] * scale;
                }
            }
            else
            {
                // When filtering in place with no scaling, the copy is skipped because source and
                // destination are the same array.
                if (!source.Equals(destination))
                {                                   
                    Array.Copy(source, sourceOffset, destination, destinationOffset, count);
                }
            }
        }

        private double FindCenterFlatness(double start, double startFreq, double stop, double stopFreq,
                                          double nearest, double nearestFreq)
        {
            double centerFreq = (startFreq + stopFreq) / 2.0;
            double result = 0;

            // Interpolates toward the span center using the point on the wider side of the nearest
            // frequency. When the nearest point is outside the span, the endpoint average is used.
            if ((nearestFreq > startFreq) && (nearestFreq < stopFreq))
            {
                double lower = 0;
                if (nearestFreq > centerFreq)
                {
                    lower = (double)start;
                    result = (((double)(nearest - start)) / (nearestFreq - startFreq)) *
                             (centerFreq - startFreq) + lower;
                }
                else if (nearestFreq < centerFreq)
                {
                    lower = (double)nearest;
                    result = (((double)(stop - nearest)) / (stopFreq - nearestFreq)) *
                             (stopFreq - centerFreq) + lower;
                }
                else
                {
                    result = (double)nearest;
                }
            }
            else
            {
                result = ((double)(start + stop) / 2);
            }
            return result;
        }

        private void Multiply(ref double outReal, ref double outImag, double in1Real, double in1Imag, double in2Real,
                              double in2Imag)
        {
            outReal = in1Real * in2Real - in1Imag * in2Imag;
            outImag = in1Real * in2Imag + in1Imag * in2Real;
        }
        #endregion
    }
}
