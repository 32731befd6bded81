/*
 * Drives a wideband digitizer through an MD2 driver adapter: it picks sample rates, configures and
 * starts acquisitions, and unpacks the captured I/Q or raw ADC words into caller buffers. Init
 * locates the adapter, forces a 100 MHz reference and files a construction report if the
 * connection fails. A typical sequence is SetupReceiver, which computes the rate and configures
 * mode and record length, then Start, then GetData or GetADCData, which wait for the capture and
 * read it through ReadAndScaleData. Deep captures copy no data; they publish a DeepCaptureInfo and
 * leave the reading to ReadData. Most members fall back to fixed defaults when ValidHardware is
 * false.
 */
using System;
using Agilent;
using Agilent.Physics;
using Agilent.Physics.Logging;
using System.Diagnostics;
using Agilent.Common;
using Agilent.Common.MemoryManager;
using Agilent.Common.Licensing.Key;
using HADS;
using HADS.SigAcq;
using Agilent.Physics.HardwareManager;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.Mapack;
using Agilent.SA.BackusDsp;
using Keysight.Physics.IVIDriverAdapter;

namespace HADS.SigAcq
{
    /// <summary>
    /// Common aux wideband DIF receiver object.
    /// </summary>
    public class AuxWBDIFReceiver : DIFReceiver
    {
        #region Constants

        // The number of bits of resolution from the ADCs.
        // 12 bits for the Lenox and Crystal ADCs.
        public const int NumberOfBitsAdc = 12;

        // The number of fan thresholds.
        public const int NumberOfFanTemps = 4;

        #endregion

        #region Properties

        /// <summary>
        /// GetData resets this to null on every call and fills it only for deep captures, so a
        /// non-null value describes the most recent deep capture.
        /// </summary>
        public DeepCaptureInfo CurrentCaptureInfo
        {
            get { return m_CurrentCaptureInfo; }
            set { m_CurrentCaptureInfo = value; }
        }

        /// <summary>
        /// Set by SetupReceiver(SacqIQConfig). GetData reads its DeepCapture flag, so that overload
        /// must have been called before GetData.
        /// </summary>
        public SacqIQConfig CurrentConfig
        {
            get { return m_Config; }
            set { m_Config = value; }
        }

        /// <summary>
        /// Fixed at 50e6 by the constructor; no setter exists.
        /// </summary>
        public double MaxRamAccumulatorRate
        {
            get
            {
                return m_MaxRamAccumulatorRate;
            }
        }

        /// <summary>
        /// Fixed at 1.25. CalculateActualIFBWAndSampleRate uses its reciprocal, 0.8, as the ratio
        /// of IF bandwidth to sample rate.
        /// </summary>
        public double OverSampleRatio
        {
            get
            {
                return m_OverSampleRatio;
            }
        }

        /// <summary>
        /// True only when an adapter exists and reports itself connected. Nearly every hardware
        /// call in this class is gated on this property, so a missing or disconnected adapter turns
        /// those calls into fallbacks.
        /// </summary>
        public virtual bool ValidHardware
        {
            get
            {
                bool returnValue = false;
                if (m_MD2DriverAdapter != null)
                {
                    returnValue = m_MD2DriverAdapter.Connected;
                }
                return returnValue;
            }
        }

        public MD2DriverAdapter DriverAdapter
        {
            get { return m_MD2DriverAdapter; }
        }

        /// <summary>
        /// Not gated by ValidHardware: the adapter must already have been assigned by InitHardware
        /// before this is read.
        /// </summary>
        public bool IsAcqDone
        {
            get { return m_MD2DriverAdapter.IsAcqDone(); }
        }

        /// <summary>
        /// Same precondition as IsAcqDone: the adapter must already exist.
        /// </summary>
        public bool IsReadDone
        {
            get { return m_MD2DriverAdapter.IsReadBackDone(); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The raw buffer is preallocated at one segment (65536 32-bit words). The 1e9 rate stays
        /// in effect until CalculateActualIFBWAndSampleRate overwrites it.
        /// </summary>
        public AuxWBDIFReceiver()
        {
            m_OverSampleRatio = 1.25;
            m_MaxRamAccumulatorRate = 50e6;//50 Million samples per sec (bin size per analyzer)
            m_actualSampleRate = 1e9;
            m_DefaultAcquisitionSegmentSize = 65536;
            m_LODitherOn = false;
            m_RawData = new int[m_DefaultAcquisitionSegmentSize]; //sets size
        }


        #endregion

        /// <summary>
        /// Reports Clock100 when there is no adapter. The setter re-initialises only when the value
        /// actually changes, and it passes 0 for the fan-threshold argument, whereas InitHardware
        /// passes the thresholds read from the cal file.
        /// </summary>
        public ReferenceSourceEnum ReferenceSetup
        {
            get
            {
                ReferenceSourceEnum returnValue = ReferenceSourceEnum.Clock100;
                if (m_MD2DriverAdapter != null)
                {
                    returnValue = m_MD2DriverAdapter.ReferenceSource;
                }
                return returnValue;
            }
            set
            {
                if (m_MD2DriverAdapter != null && value != m_MD2DriverAdapter.ReferenceSource)
                {
                    m_MD2DriverAdapter.ReInit(value, 100e6, 0);
                }
            }
        }
        #region HardwareElement Methods

        /// <summary>
        /// ReBind returns false and does nothing else. The adapter lookup happens in Init instead.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            ReBind(hwMgr);
        }
		public override bool ReBind(HardwareManager hwMgr)
		{
			return false;
		}

        /// <summary>
        /// Hardware discovery and reference setup run here, so ValidHardware stays false until Init
        /// or ReInitHardware has run.
        /// </summary>
        public override void Init()
        {
            InitHardware();
        }

        #endregion

        #region Common Methods

		public void ReInitHardware()
		{
			InitHardware();
		}
		public void CleanUpAcquisition()
		{
		}
		#endregion Common Methods

		/// <summary>
		/// Falls back to 10 MHz without hardware. Otherwise it uses the adapter's coarse
		/// downconverter rate for argument 1.
		/// </summary>
		public override double GetBW
		{
			get
            {
                double bw = 10000000;
                if (ValidHardware)
                {
                    bw = m_MD2DriverAdapter.DownconverterCoarseSampleRate(1);
                }
                return bw;
            }
        }
        /// <summary>
        /// -99 is returned as a sentinel when no hardware is present.
        /// </summary>
        public double Range
        {
            get
            {
                double returnVal = -99;
                if (ValidHardware)
                {
                    returnVal = m_MD2DriverAdapter.Range;
                }
                return returnVal;
            }
        }

        /// <summary>
        /// Returns the ADC over-range flag, which the caller stores as ADCOverRange; false when
        /// there is no hardware or the acquisition was aborted.
        /// </summary>
        public bool GetADCData(SacqADCResult output, AbortHandler abortHandler)
        {
            // Returns false without touching output when there is no hardware or when the wait is
            // aborted. Otherwise it returns the same value it stores in ADCOverRange.
            bool returnValue = false;

            if (ValidHardware)
            {
                bool isAcqDone = VerifyAcquisitionComplete(abortHandler);

                if (isAcqDone == false)
                    return isAcqDone;
                // The main read-back must be started before ReadAndScaleData pulls segments from
                // the adapter.
                m_MD2DriverAdapter.StartMainAcqReadBack();

                // in adc mode I and Q are acquired in 32 bits/point so we read 1/2 the capture size
                long samplesRead = ReadAndScaleData(m_MD2DriverAdapter.RecordSize / 2,
                                                    0,
                                                    1,
                                                    output.Signal.Data.DataType,
                                                    output.Signal.Data.Buffer,
                                                    output.Signal.Data.Offset,
                                                    abortHandler);
                // ReadAndScaleData counts words. The count is doubled back to points, so reading
                // 2048 of a 4096-point record reports 4096.
                output.AcquiredPoints = (int)samplesRead * 2;
                output.ADCOverRange = m_MD2DriverAdapter.IsOverload();
                returnValue = output.ADCOverRange;
            }

            return returnValue;
        }

        /// <summary>
        /// Get data from the hardware
        /// </summary>
        public bool GetData(int channel, SacqIQResult output, double gainCompensation, AbortHandler abortHandler)
        {
            // Returns false only when the wait for completion is aborted. In that case output is
            // left as it was.
            if (ValidHardware)
            {
                //m_CurrentCaptureInfo will not be null in the case of a deep capture
                CurrentCaptureInfo = null;

                bool isAcqDone = VerifyAcquisitionComplete(abortHandler);

                //return false if the abort was pressed not all the samples have been read
                if (isAcqDone == false)
                    return isAcqDone;

                //samplesRead = number of samples read after the aquisition is stoped on the double data[] provided
                long samplesRead = 0;

                // A deep capture copies nothing here. AcquiredPoints reports the full record
                // length, and the scaling the reader will need travels in the DeepCaptureInfo.
                if (CurrentConfig.DeepCapture)
                {
                    samplesRead = m_MD2DriverAdapter.RecordSize;

                    DeepCaptureInfo info = new DeepCaptureInfo();
                    info.IFType = IFTypes.IfAD; // Keep it for deep capture to work
                    info.CaptureSize[0] = (int)m_MD2DriverAdapter.RecordSize;
                    info.ActiveChannels = 1;
                    // Uses the same formula as the simple-capture scale. For example,
                    // gainCompensation 2 with AdcScale 2048 gives about 0.000977 per LSB.
                    info.ReceiverGainCompensation = gainCompensation * (1d / (m_MD2DriverAdapter.AdcScale));
                    CurrentCaptureInfo = info;

                    // Latches the record addresses instead of starting a main read-back. ReadData
                    // later reads from this record at an arbitrary offset through
                    // StartArbitraryAcqReadBack.
                    m_MD2DriverAdapter.LatchRecordAddressPointers();

                }
                else //simple capture
                {
                    m_MD2DriverAdapter.StartMainAcqReadBack();

                    // Conversion factor from LSB's to fractional full scale is stored on the FPGA. 
                    // Invert it here to get the correct value to convert our normalized IQ data to an absolute scale.
                    double scale = gainCompensation * (1d / (m_MD2DriverAdapter.AdcScale));
                    samplesRead = ReadAndScaleData(m_MD2DriverAdapter.RecordSize,
                                                    0,
                                                    scale,
                                                    output.Signal.Data.DataType,
                                                    output.Signal.Data.Buffer,
                                                    output.Signal.Data.Offset,
                                                    abortHandler);
                }
                // ReadAndScaleData returns the number of I/Q pairs written, so this is a pair
                // count, truncated to int.
                output.AcquiredPoints = (int)samplesRead;
                output.ADCOverRange = m_MD2DriverAdapter.IsOverload();
            }

            return true;
        }

        /// <summary>
        /// Falls back to 10 MHz without hardware. Otherwise it uses the adapter's downconverter
        /// rate for argument 1.
        /// </summary>
        public double GetSampleRate()
        {
            double sampleRate = 10000000;
            if (ValidHardware)
            {
                sampleRate = m_MD2DriverAdapter.DownconverterSampleRate(1);
            }
            return sampleRate;
        }

        /// <summary>
        /// -275 is returned as a sentinel when no hardware is present.
        /// </summary>
        public double GetTemperatureReading()
        {
            double temperature = -275;
            if (ValidHardware)
            {
                temperature = m_MD2DriverAdapter.GetTemperatureReading();
            }
            return temperature;
        }

        /// <summary>
        /// Uses m_actualSampleRate, which is the last rate computed by
        /// CalculateActualIFBWAndSampleRate, or 1e9 from the constructor. The order matters: the
        /// rate is set, the anti-alias filter is calculated, and only then are its real and
        /// imaginary data passed to FetchAntiAliasCorrection.
        /// </summary>
        public void SetupFIRFilter()
        {
            if (ValidHardware)
            {
                m_MD2DriverAdapter.DownconverterSampleRate(0, m_actualSampleRate, false);
                m_MD2DriverAdapter.CalculateAntiAliasFilter();
                FetchAntiAliasCorrection(m_MD2DriverAdapter.AntiAliasRealData, m_MD2DriverAdapter.AntiAliasImgData);
            }
        }
        /// <summary>
        /// Computes what an acquisition would produce without configuring one. The mode is chosen
        /// with chirp-cal configs tested first, then ADC configs, and everything else is treated as
        /// downconverter.
        /// </summary>
        public void PreviewSetup(SacqBaseConfig config, SacqBaseResult result)
        {
            SacqADCConfig adcConfig = config as SacqADCConfig;
            Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.ReceiverMode mode =
                config is SacqChirpCalConfig ? Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.ReceiverMode.CHIRPCAL :
                adcConfig != null ? Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.ReceiverMode.ADC :
                Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.ReceiverMode.DOWNCONVERTER;

            double actualIFBW;
            double actualSampleRate;
            CalculateActualIFBWAndSampleRate(config.IfBw, config.SampleTime, mode, out actualSampleRate, out actualIFBW);
            if (result is SacqIQResult)
            {
                // Starts at the adapter's MaxOutputSamples. When hardware is present,
                // PreviewAcquisition may adjust it through the ref argument, and the result is
                // reported as ActualMaxCaptureSamples.
                long actualSampleCapture = Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.MaxOutputSamples;
                if (ValidHardware)
                {
                    m_MD2DriverAdapter.PreviewAcquisition(mode, 0L, ref actualSampleCapture, actualSampleRate);
                    ((SacqIQResult)result).ActualMaxCaptureSamples = (UInt64)actualSampleCapture;
                }
                ((SacqIQResult)result).ActualMaxCaptureSamples = (UInt64)actualSampleCapture;
            }

            if (adcConfig == null)
                result.ActualIFBW = actualIFBW;     // ADC mode says this should be nan.

            // For example, a 1.6e9 rate gives a 0.625 ns period.
            result.ActualSamplePeriod = (1 / actualSampleRate);
            result.BitPacking32Bits = true;     //Always packing two 12 bit samples in 32 bit like the GP
        }

        /// <summary>
        /// Reads a slice of a previously captured record, starting at settings.Offset, into
        /// settings.OutputBuffer. It does nothing when there is no hardware or settings is null.
        /// Results are written only when the read did not fail, so an unsupported buffer type or an
        /// exception leaves results untouched. An abort makes ReadAndScaleData return 0, and
        /// SamplesRead then becomes 0.
        /// </summary>
        public void ReadData(CapturePlaybackSettings settings,
                             CapturePlaybackResults results)
        {
            bool read = true;
            if (ValidHardware && settings != null)
            {
                long samplesRead = 0;
                long requestedSampleCount = settings.Length;
                double gainCompensation = settings.GainCompensation;

                try
                {
                    // Setup the read-back from the starting address
                    long offsetIntoSourceData = m_MD2DriverAdapter.StartArbitraryAcqReadBack(settings.Offset);

                    object outputBuffer = settings.OutputBuffer;

                    // The dispatch compares exact runtime types, so a subclass of a listed type
                    // falls through to the unsupported branch. Double-typed buffers are filled as
                    // NormalizedReal and float-typed buffers as Float.
                    if (outputBuffer.GetType().Equals(typeof(double[])))
                    {
                        samplesRead = ReadAndScaleData(requestedSampleCount, offsetIntoSourceData, gainCompensation,
                            Agilent.SAPhysics.DSPSignal.DataType.NormalizedReal, (Array)outputBuffer, 0, settings.AbortHandler);
                    }
                    else if (outputBuffer.GetType().Equals(typeof(Agilent.Common.MemoryManager.ArraySegmentEx<double>)))
                    {
                        // Writing starts at the segment's lower bound inside its inner array, not
                        // at index 0.
                        samplesRead = ReadAndScaleData(requestedSampleCount, offsetIntoSourceData, gainCompensation,
                            Agilent.SAPhysics.DSPSignal.DataType.NormalizedReal,
                            ((Agilent.Common.MemoryManager.ArraySegmentEx<double>)outputBuffer).InnerArray(),
                            ((Agilent.Common.MemoryManager.ArraySegmentEx<double>)outputBuffer).InnerLowerBound, settings.AbortHandler);
                    }
                    else if (outputBuffer.GetType().Equals(typeof(Agilent.SAPhysics.DSPSignal.DataBuffer<double>)))
                    {
                        // Buffer and Offset from IDataBuffer give the destination array and its
                        // starting index.
                        Agilent.SAPhysics.DSPSignal.IDataBuffer buffer = outputBuffer as Agilent.SAPhysics.DSPSignal.IDataBuffer;
                        samplesRead = ReadAndScaleData(requestedSampleCount, offsetIntoSourceData, gainCompensation,
                            Agilent.SAPhysics.DSPSignal.DataType.NormalizedReal,
                            buffer.Buffer, buffer.Offset, settings.AbortHandler);
                    }
                    else if (outputBuffer.GetType().Equals(typeof(float[])))
                    {
                        samplesRead = ReadAndScaleData(requestedSampleCount, offsetIntoSourceData, gainCompensation,
                            Agilent.SAPhysics.DSPSignal.DataType.Float, (Array)outputBuffer, 0, settings.AbortHandler);
                    }
                    else if (outputBuffer.GetType().Equals(typeof(Agilent.Common.MemoryManager.ArraySegmentEx<float>)))
                    {
                        samplesRead = ReadAndScaleData(requestedSampleCount, offsetIntoSourceData, gainCompensation,
                            Agilent.SAPhysics.DSPSignal.DataType.Float,
                            ((Agilent.Common.MemoryManager.ArraySegmentEx<float>)outputBuffer).InnerArray(),
                            ((Agilent.Common.MemoryManager.ArraySegmentEx<float>)outputBuffer).InnerLowerBound, settings.AbortHandler);
                    }
                    else if (outputBuffer.GetType().Equals(typeof(Agilent.SAPhysics.DSPSignal.DataBuffer<float>)))
                    {
                        Agilent.SAPhysics.DSPSignal.IDataBuffer buffer = outputBuffer as Agilent.SAPhysics.DSPSignal.IDataBuffer;
                        samplesRead = ReadAndScaleData(requestedSampleCount, offsetIntoSourceData, gainCompensation,
                            Agilent.SAPhysics.DSPSignal.DataType.Float,
                            buffer.Buffer, buffer.Offset, settings.AbortHandler);
                    }
                    else
                    {
                        // Clearing read here keeps the finally block from writing results.
                        PhysicsTrace.Trace(TraceEventType.Critical,
                            "FeldsparWBDIFReceiver::ReadData() - Output buffer data type is not supported");
                        read = false;
                    }
                }
                catch (Exception e)
                {
                    // The exception is traced and not rethrown. The caller sees only that results
                    // were not updated.
                    PhysicsTrace.TraceException("", e);
                    read = false;
                }
                finally
                {
                    // Runs on every path, including exceptions. Results are written only if read
                    // is still true.
                    if (read)
                    {
                        results.SamplesRead = samplesRead;
                        results.OverRange = m_MD2DriverAdapter.IsOverload();
                    }
                }
            }
        }

        /// <summary>
        /// Ignored when no hardware is present.
        /// </summary>
        public void SetNCOFrequency(double frequency)
        {
            if (ValidHardware)
            {
                m_MD2DriverAdapter.SetNCOFrequency(frequency);
            }
        }

        /// <summary>
        /// Returns 0 when no hardware is present.
        /// </summary>
        public double GetNCOFrequency()
        {
            if (ValidHardware)
            {
                return m_MD2DriverAdapter.GetNCOFrequency();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Reflects the last SetLODither call; it is not queried from the hardware.
        /// </summary>
        public bool LoDitherEnabled
        {
            get { return m_LODitherOn; }
        }

        /// <summary>
        /// Not gated by ValidHardware, so the adapter must exist. Turning dither off sends a
        /// default-constructed settings object. Turning it on passes k, n, Griffin_M and the
        /// trigger delay.
        /// </summary>
        public void SetLODither(bool ditherOn, double Griffin_M = 0, decimal k = 0, decimal n = 0, double alignmentTriggerDelay = 0)
        {
            if (!ditherOn)
            {
                m_LODitherOn = false;
                var settings = new Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.LoDitherSettings();
                m_MD2DriverAdapter.SetLODitherParameters(settings);
            }
            else
            {
                m_LODitherOn = true;
                var settings = new Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.LoDitherSettings(k, n, Griffin_M, alignmentTriggerDelay);
                m_MD2DriverAdapter.SetLODitherParameters(settings);
            }
        }

        /// <summary>
        /// Get the number of samples that tell the MD2 how far behind to capture the LO dither 
        /// state.  NOTE: This value is not valid unless the dither is on.
        /// </summary>
        public uint LODitherTriggerDiff
        {
            get { return m_MD2DriverAdapter.LODitherTriggerTDiff; }
        }

        /// <summary>
        /// Stores the config, which GetData depends on, before any hardware work. It picks
        /// chirp-cal or downconverter mode and computes the rate. A zero point count is replaced by
        /// 2 before the private SetupReceiver configures the device. Always returns true.
        /// </summary>
        public bool SetupReceiver(SacqIQConfig config)
        {
            CurrentConfig = config;
            double sampleRate;
            double actualIFBW;

            Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.ReceiverMode mode = config is SacqChirpCalConfig ?
                Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.ReceiverMode.CHIRPCAL :
                Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.ReceiverMode.DOWNCONVERTER;

            CalculateActualIFBWAndSampleRate(config.IfBw, config.SampleTime, mode, out sampleRate, out actualIFBW);
            long numPtsPerRecord = LimitAcquiredPoints(config);

            SetupReceiver(numPtsPerRecord, sampleRate, mode, config.SpectralInversion);
            return true;
        }

        /// <summary>
        /// Unlike the I/Q overload, this uses AcquisitionPoints unchanged and does not update
        /// CurrentConfig. ADC mode always runs at the maximum interleaving sample rate.
        /// </summary>
        public bool SetupReceiver(SacqADCConfig config)
        {
            long numPtsPerRecord = config.AcquisitionPoints;

            double sampleRate;
            double actualIFBW;    //obsolete, not useful for the receiver, interesting for users - could be removed from the calc

            CalculateActualIFBWAndSampleRate(config.IfBw, config.SampleTime, Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.ReceiverMode.ADC, out sampleRate, out actualIFBW);

            SetupReceiver(numPtsPerRecord, sampleRate, Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.ReceiverMode.ADC, config.SpectralInversion);
            return true;
        }

        /// <summary>
        /// ComputeFlatness fills m_FIRRealData and m_FIRImgData. These coefficients are assigned to
        /// the adapter before FIRFilterSetLowPass is called.
        /// </summary>
        public void ApplyFlatness()
        {
            if (this.ValidHardware == true)
            {
                this.ComputeFlatness();
                m_MD2DriverAdapter.RealData = m_FIRRealData;
                m_MD2DriverAdapter.ImgData = m_FIRImgData;
                m_MD2DriverAdapter.FIRFilterSetLowPass();
            }
        }

        #region Misc

        /// <summary>
        /// The mode is assigned before ConfigureAcquisition, which receives a single record of
        /// numPointsPerRecord points. Returns true whether or not hardware is present.
        /// </summary>
        private bool SetupReceiver(long numPointsPerRecord, double sampleRate,
                                      Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.ReceiverMode mode, bool spectralInversion)
        {
            if (ValidHardware)
            {
                // the number of records will be 1 and the sample rate is passed as is
                m_MD2DriverAdapter.Mode = mode;
                m_MD2DriverAdapter.ConfigureAcquisition(1, numPointsPerRecord, sampleRate, spectralInversion);
            }
            return true;
        }

        /// <summary>
        /// When the adapter reports that calibration is required, a temperature reading is taken
        /// before the measurement is initiated. The reading's value is discarded.
        /// </summary>
        public void Start(bool apply)
        {
            if (ValidHardware)
            {
                if (m_MD2DriverAdapter.CalRequired)
                {
                    // read the current temperature when calibration is required
                    m_MD2DriverAdapter.GetTemperatureReading();
                }

                m_MD2DriverAdapter.MeasurementInitiate();
            }
        }

        /// <summary>
        /// Stop the data acquisition
        /// </summary>
        public void Stop()
        {
            if (ValidHardware)
            {
                // stop the acquisition without waiting for it to end
                // which is not possible in this hardware
                m_MD2DriverAdapter.Reset();
            }
        }

        /// <summary>
        /// Turns a requested IF bandwidth or sample time into the rate the hardware will run at,
        /// and stores that rate for SetupFIRFilter. The maximum rate is the adapter's interleaving
        /// rate, or 3.2e9 without hardware. ADC mode uses the maximum directly. Chirp cal divides
        /// the maximum by a power of two. Downconverter clamps the requested rate between max/64
        /// and max/2. The reported IF bandwidth is always 0.8 times the resulting rate.
        /// </summary>
        public void CalculateActualIFBWAndSampleRate(double requestedIFBW, double requestedSampleTime,
                                             Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.ReceiverMode mode,
                                             out double actualSampleRate, out double actualIFBW)
        {
            // With an over-sample ratio of 1.25, this is 0.8.
            double NYQ_RATIO = 1/m_OverSampleRatio;
            double maxSampleRate = 3.2e9;
            if (ValidHardware)
            {
                maxSampleRate = m_MD2DriverAdapter.MaxInterleavingSampleRate;
            }
            switch (mode)
            {
                case Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.ReceiverMode.ADC:
                    actualSampleRate = maxSampleRate;
                    break;

                case Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.ReceiverMode.CHIRPCAL:
                    {
                        // compute the degim: 2^degim = sampleRate/requestedIFBW = 0.8/requestedIFBW
                        // clip between 1 and 65 (the degim limits)
                        double tempValue = Math.Floor(Math.Log(NYQ_RATIO*maxSampleRate/requestedIFBW)/Math.Log(2));
                        tempValue = Math.Min(Math.Max(1.0, tempValue), 65.0);
                        double degimValue = Math.Pow(2, tempValue);
                        actualSampleRate = maxSampleRate/degimValue;
                    }
                    break;

                case Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.ReceiverMode.DOWNCONVERTER:
                default:

                    // A non-zero IFBW takes precedence over any sample time. For example, IFBW
                    // 40e6 gives a sample time of 1 / (40e6 × 1.25) = 20 ns, which is 50e6 samples
                    // per second.
                    if (requestedIFBW != 0)
                    {   // if the user provided the IFBW, calculate the sample time
                        requestedSampleTime = 1 / (requestedIFBW * m_OverSampleRatio);
                    }
                    if (requestedIFBW == 0 && requestedSampleTime != 0)
                    {   // if the user provided the sample time, calculate the IFBW
                        requestedIFBW = (1 / requestedSampleTime) * NYQ_RATIO;
                    }
                    // If both inputs are zero, 1/0 is positive infinity in double arithmetic, so
                    // the rate is clamped to max/2.
                    double requestedSampleRate = 1 / requestedSampleTime;
                    if (requestedSampleRate > (maxSampleRate / 2))
                    {
                        actualSampleRate = maxSampleRate / 2;
                    }
                    else
                        if (requestedSampleRate < (maxSampleRate / 64))
                        {
                            actualSampleRate = maxSampleRate / 64;
                        }
                        else
                        {
                            actualSampleRate = requestedSampleRate;
                        }
                    break;
            }

            // For example, a rate of 1.6e9 reports an IFBW of 1.28e9.
            actualIFBW = actualSampleRate * NYQ_RATIO;
            m_actualSampleRate = actualSampleRate;
        }

        /// <summary>
        /// Without an adapter, reports -1 and a not-found message. Otherwise the adapter fills both
        /// ref arguments.
        /// </summary>
        public void SelfTest(ref int testResult, ref string testMessage)
        {
            if (m_MD2DriverAdapter == null)
            {
                testResult = -1;
                testMessage = "AuxWBDIFReceiver SelfTest failed: HW not found";
            }
            else
            {
                m_MD2DriverAdapter.SelfTest(ref testResult, ref testMessage);
            }
        }

        /// <summary>
        /// Without an adapter, reports -1 and a not-found message. An exception from CalibrateFull
        /// is converted into -1 with its message appended. On success, testMessage is left as the
        /// caller passed it.
        /// </summary>
        public void SelfCalibrate(ref int testResult, ref string testMessage)
        {
            if (m_MD2DriverAdapter == null)
            {
                testResult = -1;
                testMessage = "AuxWBDIFReceiver SelfCalibrate failed: HW not found";
            }
            else
            {
                try
                {
                    testResult = m_MD2DriverAdapter.CalibrateFull(true);

                    testResult = 0;  // always return passed result for now
                }
                catch (Exception e)
                {
                    testResult = -1;
                    testMessage = "AuxWBDIFReceiver SelfCalibrate failed: " + e.Message;
                }
            }
        }
        #endregion

        /// <summary>
        /// Polls IsAcqDone continuously, with no delay, until it reports done or an abort is
        /// requested. On an abort during the wait it disarms the acquisition and returns false. If
        /// an abort is already pending on entry, or there is no hardware, it returns false without
        /// touching the adapter.
        /// </summary>
        private bool VerifyAcquisitionComplete(AbortHandler abortHandler)
        {
            bool isAcqDone = false;
            if (ValidHardware == true && !abortHandler.abortRequested())
            {
                do
                {
                    isAcqDone = m_MD2DriverAdapter.IsAcqDone();
                }
                while (!isAcqDone && !abortHandler.abortRequested());

                if (abortHandler.abortRequested())
                {
                    // disarm SRAM handshake logic if mainAcq is not complete yet
                    m_MD2DriverAdapter.AbortAcquisition();

                    //return false
                    isAcqDone = false;
                }
            }
            return isAcqDone;
        }
        /// <summary>
        /// Called before each segment read in ReadAndScaleData. An abort request stops the device
        /// read-back and returns false. Without hardware it always returns true.
        /// </summary>
        private bool CheckReadBackAbort(AbortHandler abortHandler)
        {
            bool continueRead = true;
            if (ValidHardware == true)
            {
                if (abortHandler.abortRequested())
                {
                    m_MD2DriverAdapter.AbortReadBack();
                    //return false
                    continueRead = false;
                }
            }
            return continueRead;
        }

        /// <summary>
        /// Reuses the adapter's shared Instance when one exists. Only when there is none, and
        /// hardware is not simulated, does it look up the IVI device by DeviceName and
        /// HardwareSuffix. A real device whose reference is not Clock100 is re-initialised at 100
        /// MHz with the fan thresholds from the cal file. Failures are recorded as construction
        /// reports rather than thrown.
        /// </summary>
        private void InitHardware()
        {
            try
            {
                HwMgr.Devices.IviDevice device = null;
                m_MD2DriverAdapter = Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.Instance;

                if ((m_MD2DriverAdapter == null) && SimulatedHardware == false)
                {
                    device				 = HwMgr.HardwareManager.Instance.GetIviDevice(DeviceName, HardwareSuffix);
                    m_MD2DriverAdapter = Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.GetAdapterFromResource(
                        device.DeviceResource, SimulatedHardware);
                }
                if ( (m_MD2DriverAdapter != null) && (m_MD2DriverAdapter.ReferenceSource != ReferenceSourceEnum.Clock100) && SimulatedHardware == false)
                {
                    int fanTemps = ReadFanTemperatures();
                    m_MD2DriverAdapter.ReInit(ReferenceSourceEnum.Clock100, 100e6, fanTemps);
                }
                if (!ValidHardware && SimulatedHardware == false)
                {
                    string err = "Aux WBDIF connection failed - It is possible that no custom FPGA was found " +
                                 "or that there is a bad IVI driver installation";
                    if (m_MD2DriverAdapter != null)
                    {
                        // The adapter's own construction messages, when non-empty, replace the
                        // generic text.
                        string tempErr = m_MD2DriverAdapter.GetConstructionErrorMessages();
                        if (!string.IsNullOrEmpty(tempErr))
                            err = tempErr;
                    }
                    HadsErrorBuilder.Instance.insertConstructionReport(ReportEnumType.REPORT_HAL_INIT_FAILED, err);
                }
            }
            catch (Exception e)
            {
                // Exceptions, such as a failed device lookup, are reported here and swallowed,
                // which leaves ValidHardware false.
                HadsErrorBuilder.Instance.insertConstructionReport(ReportEnumType.REPORT_HAL_INIT_EXCEPTION, e.Message);
            }
        }

        /// <summary>
        /// Only zero is substituted, with 2. Every other value, including a negative one, passes
        /// through unchanged.
        /// </summary>
        private int LimitAcquiredPoints(SacqIQConfig config)
        {
            int result = config.AcquisitionPoints;
            if (result == 0)
                result = 2;

            return result;
        }

        private void SetCurrentConfig(SacqIQConfig arg)
        {
            m_Config = arg;
        }

        private long ReadAndScaleData(long inputRequestedSampleCount, long offsetIntoSourceData, double scale,
            Agilent.SAPhysics.DSPSignal.DataType dataType, Array finalArrayBuffer, int finalArrayBufferOffset,
            AbortHandler abortHandler)
        {
            long samplesRead = 0;
            long sourceDataOffset = 0;
            long I, Q = 0, outputBufferSize = 0, outPutBufferOffset = 0;
            long totalRequested = inputRequestedSampleCount + offsetIntoSourceData;
            // Ceiling division. For example, 100000 requested plus an offset of 10 gives 100010
            // words, which is two segments (65536 and 34474).
            long segmentCount = totalRequested / m_DefaultAcquisitionSegmentSize;
            if ((totalRequested % m_DefaultAcquisitionSegmentSize) != 0)
                segmentCount++;

            // This adapter-adjusted count is used only to size the final segment's device request.
            long deviceRequestedCount = m_MD2DriverAdapter.ExtendTo32BitInterval(totalRequested);

            // Make sure our internal array is the right size
            Int32 rawDataSizeRequested = (int)m_DefaultAcquisitionSegmentSize;
            // The scratch buffer only ever grows. It is reused across calls rather than
            // reallocated per read.
            if (m_RawData == null || m_RawData.Length < rawDataSizeRequested)
            {
                m_RawData = new int[rawDataSizeRequested];
            }

            int[] data = m_RawData;

            long currentDestOffset = 0;
            long currentSourceOffset = 0;
            for (long segmentIndex = 0; segmentIndex < segmentCount; segmentIndex++)
            {
                long segmentRequestSize = m_DefaultAcquisitionSegmentSize;
                long fpgaRequestSize = m_DefaultAcquisitionSegmentSize;
                // Only the last segment is shortened. Its destination size is what remains of
                // totalRequested, and its device request is what remains of the adjusted device
                // count.
                if (segmentIndex == segmentCount - 1)
                {
                    segmentRequestSize = totalRequested - currentDestOffset;
                    fpgaRequestSize = deviceRequestedCount - currentSourceOffset;
                }
                long samplesCopied = segmentRequestSize;

                if (CheckReadBackAbort(abortHandler) == false)
                    return 0;
                // The adapter fills data and reports how many words it read and where the valid
                // words start within data.
                m_MD2DriverAdapter.GetData(0, fpgaRequestSize, ref data,
                                            ref samplesRead, ref sourceDataOffset);

                //Handle unrequested samples
                if (segmentIndex == 0)
                {
                    sourceDataOffset += offsetIntoSourceData;
                    segmentRequestSize -= offsetIntoSourceData;
                    totalRequested -= offsetIntoSourceData;
                }

                //choos the right data type
                switch (dataType)
                {
                    case DataType.Float:
                        {
                            // The ArraySegment constructor throws if the offset plus 2 ×
                            // segmentRequestSize runs past the array's end. The destination must
                            // therefore hold two elements per requested pair.
                            ArraySegment<float> outputSegment =
                                new ArraySegment<float>((float[])finalArrayBuffer,
                                                          finalArrayBufferOffset + 2 * (int)currentDestOffset,
                                                          2 * (int)segmentRequestSize);
                            float[] ffinalArrayBuffer = outputSegment.Array;
                            outPutBufferOffset = outputSegment.Offset;
                            outputBufferSize = outputSegment.Count / 2;
                            // The copy count is the smallest of the words the device returned, the
                            // pairs this segment still needs, and the room in the output slice.
                            samplesCopied = samplesRead > segmentRequestSize ?
                                segmentRequestSize : samplesRead;//to avoid reading beyond the request size
                            samplesCopied = samplesCopied > outputBufferSize ?
                                outputBufferSize : samplesCopied;//avoid a buffer over flow

                            for (I = 0; I < samplesCopied; I++)//i's are in the FPGA expected position
                            {
                                // The short casts sign-extend each 16-bit half. For example, the
                                // word 0xFFFE0001 yields I = 1 and Q = −2 before scaling.
                                float dataI = (short)(data[I + sourceDataOffset] & 0xFFFF);
                                float dataQ = (short)((data[I + sourceDataOffset] >> 16) & 0xFFFF);
                                ffinalArrayBuffer[(2 * I) + outPutBufferOffset] = dataI * (float)scale;
                                ffinalArrayBuffer[(2 * I) + 1 + outPutBufferOffset] = dataQ * (float)scale;
                            }
                            break;
                        }
                    case DataType.NormalizedReal:
                        {
                            ArraySegment<double> outputSegment = new ArraySegment<double>((double[])finalArrayBuffer,
                                                                                            finalArrayBufferOffset + 2 * (int)currentDestOffset, 2 * (int)segmentRequestSize);
                            double[] ffinalArrayBuffer = outputSegment.Array;
                            outPutBufferOffset = outputSegment.Offset;
                            outputBufferSize = outputSegment.Count / 2;
                            samplesCopied = samplesRead > segmentRequestSize ?
                                segmentRequestSize : samplesRead;//to avoid reading beyond the request size
                            samplesCopied = samplesCopied > outputBufferSize ?
                                outputBufferSize : samplesCopied;//avoid a buffer over flow

                            for (Q = 0; Q < samplesCopied; Q++)//Q's are in the FPGA expected position
                            {
                                double dataI = (short)(data[Q + sourceDataOffset] & 0xFFFF);
                                double dataQ = (short)((data[Q + sourceDataOffset] >> 16) & 0xFFFF);
                                ffinalArrayBuffer[(2 * Q) + outPutBufferOffset] = dataI * scale;
                                ffinalArrayBuffer[(2 * Q) + 1 + outPutBufferOffset] = dataQ * scale;
                            }
                        }
                        break;
                    // No scaling is applied here. Each half is returned as a sign-extended int.
                    case DataType.ADCInt:
                        {
                            //RawADC results are unscaled I/Q data values. 
                            //Return as ints cast from shorts.
                            ArraySegment<int> outputSegment = new ArraySegment<int>((int[])finalArrayBuffer,
                                                            finalArrayBufferOffset + 2 * (int)currentDestOffset, 2 * (int)segmentRequestSize);
                            int[] ffinalArrayBuffer = outputSegment.Array;
                            outPutBufferOffset = outputSegment.Offset;
                            outputBufferSize = outputSegment.Count / 2;
                            samplesCopied = samplesRead > segmentRequestSize ?
                                segmentRequestSize : samplesRead;//to avoid reading beyond the request size
                            samplesCopied = samplesCopied > outputBufferSize ?
                                outputBufferSize : samplesCopied;//avoid a buffer over flow

                            for (Q = 0; Q < samplesCopied; Q++)//Q's are in the FPGA expected position
                            {
                                ffinalArrayBuffer[(2 * Q) + outPutBufferOffset] =//I
                                        (int)(short)(data[Q + sourceDataOffset] & 0xFFFF);
                                ffinalArrayBuffer[(2 * Q) + 1 + outPutBufferOffset] = //Q
                                        (int)(short)((data[Q + sourceDataOffset] >> 16) & 0xFFFF);
                            }
                            break;
                        }
                    // Other data types write nothing, yet samplesCopied keeps its initial
                    // segmentRequestSize, so the offsets and the returned count still advance.
                    default:
                        break;
                }
                // move where to copy the next record by the number of samples copied
                currentDestOffset += samplesCopied;
                // move the source position by the number of samples read from the device
                currentSourceOffset += samplesRead;
            }
            // This is a count of pairs, not of array elements. Callers multiply by two where they
            // need points.
            return currentDestOffset;
        }

        /// <summary>
        /// Packs four byte-wide thresholds from cal file entries 1 to 4 into one int, with entry 1
        /// in the lowest byte. Entries 10, 20, 30 and 40, for example, give 0x281E140A. The
        /// built-in constant is returned when the cal file cannot be obtained as a BasicCalFile.
        /// </summary>
        private int ReadFanTemperatures()
        {
            int fanTemps = unchecked((int)0x4B4A504F);

            BasicCalFile fanTempCalFile = m_AlignDataFactory.GetCalFile("AuxWideBandDIFFanTempThresholds") as
                                                                                                    BasicCalFile;

            if (fanTempCalFile != null)
            {
                fanTemps = 0;
                for (int i = 0; i < NumberOfFanTemps; ++i)
                {
                    fanTemps |= (((byte)fanTempCalFile[i + 1]) << i * 8);
                }
            }

            return fanTemps;
        }

        #region Protected/Private Fields

        /// <summary>
        /// Combined with HardwareSuffix to look up the IVI device when no shared adapter instance
        /// exists.
        /// </summary>
        public string DeviceName;
        public double CenterFrequency;
        public int Revision;

        /// <summary>
        /// Null until InitHardware assigns it. Members not gated by ValidHardware depend on it
        /// being set.
        /// </summary>
        private Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter m_MD2DriverAdapter;
        private SacqIQConfig m_Config;
        private DeepCaptureInfo m_CurrentCaptureInfo;

        private double m_MaxRamAccumulatorRate;
        private double m_OverSampleRatio;

        /// <summary>
        /// Measured in 32-bit words, each word being one I/Q pair.
        /// </summary>
        private long m_DefaultAcquisitionSegmentSize;
        /// <summary>
        /// Written by CalculateActualIFBWAndSampleRate and read by SetupFIRFilter.
        /// </summary>
        private double m_actualSampleRate;
        private bool m_LODitherOn;

        /// <summary>
        /// Scratch buffer that receives raw device words before they are unpacked, shared by every
        /// ReadAndScaleData call.
        /// </summary>
        private int[] m_RawData;
        #endregion Protected/Private Fields


    }
}
