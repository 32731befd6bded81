/*
 * Drives one wideband digital IF receiver. It binds to receiver objects through a hardware
 * manager, resets and initializes the receiver FPGA, and programs it for IQ, ADC, hardware FFT, IQ
 * stream or real-time spectrum acquisition. It then reads captured data back into result buffers.
 * GetData for IQ reads the config stored by SetupReceiver(SacqIQConfig). GetData for real-time
 * results reads the sample period and IF bandwidth that PreviewSetupReceiver writes into the
 * result, so those calls must run first. Real-time, segmented-capture and trigger traffic uses
 * byte-packed requests written to a bridge device channel, with bulk replies read on data channel
 * 2.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Agilent.Common.MemoryManager;
using Agilent.CommonBaseband.HWControl;
using static Agilent.Physics.RTSA;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.IQPairs;
using Agilent.SAPhysics.RealTimeSA;
using HwMgr.Devices;

namespace HADS.SigAcq
{
    /// <summary>
    /// State shared between the setup and read calls lives in the config, capture info and overload
    /// fields below. Bind, ReBind and Init are the overrides that the hardware framework drives.
    /// </summary>
    public class FeldsparWBDIFReceiver : LogicalMeasHW
    {
        /// <summary>
        /// Copied into channel 0's center frequency only inside InitHardware, so a new value takes
        /// effect at the next Init or ReInitHardware.
        /// </summary>
        public double CenterFrequency = 0.0;
        /// <summary>
        /// Serves two purposes. BitPacking32Bits uses it as the bits-per-sample ceiling for
        /// automatic packing, and GetADCData uses it as the right-shift count applied to each raw
        /// word.
        /// </summary>
        public const int NumberOfBitsAdc = 16;
        public int Revision = 0;

        /// <summary>
        /// Used only by the hardware FFT setup, which sets the channel sample rate to a third of
        /// this value, about 133.33e6.
        /// </summary>
        private const double sm_WBDIFAdcClockRate = 400e6;
        /// <summary>
        /// Base resolution in BitPacking32Bits; each fourfold ratio of ADC rate to acquisition rate
        /// adds one bit to it.
        /// </summary>
        private const double sm_WBDIFAdcEffectiveNumberOfBits = 12.2;
        /// <summary>
        /// In dual IF mode, real-time or frequency-mask configs whose FFT window is shorter than
        /// this make RequestedSampleRate use the full sandbox clock rate instead of the halved
        /// rate.
        /// </summary>
        private const int sm_FFTWindowLengthSampleRateLimit = 64;
        /// <summary>
        /// An IF bandwidth above this enables FFT blocking in the real-time setup when the RT2
        /// option is absent. In the same case the minimum signal duration calculation multiplies
        /// points per FFT by 5.
        /// </summary>
        private const double sm_RT1SwitchOverBandWidth = 170e6;

        /// <summary>
        /// Bin counts used by the display-bin logic. The 255 count is the single-IF maximum and the
        /// per-IF count in dual mode, 160 is the single-IF minimum, 510 is the dual maximum before
        /// center offsets are removed, and 480 anchors the dual minimum.
        /// </summary>
        private const int sm_DisplayFrequencyBins160 = 821;
        private const int sm_DisplayFrequencyBins255 = 871;
        private const int sm_DisplayFrequencyBins480 = 1641;
        private const int sm_DisplayFrequencyBins510 = 1739;

        /// <summary>
        /// Passed to the spectrogram and power-vs-time readers. When set, they request again any
        /// slice the hardware flags as not ready.
        /// </summary>
        private bool m_CheckForStaleRTSAData = true;
        /// <summary>
        /// Set only by SetupReceiver(SacqIQConfig). GetData and SetRtsaGainCompensation read it,
        /// and it is null until that setup has run once.
        /// </summary>
        private SacqIQConfig m_Config;
        /// <summary>
        /// GetData for IQ clears it, and VerifyCaptureComplete replaces it. It stays null when that
        /// verification throws.
        /// </summary>
        private DeepCaptureInfo m_CurrentCaptureInfo;
        private FeldsparWBDIFMemoryController m_FeldsparWBDIFMemoryController;
        /// <summary>
        /// Ceiling for the acquisition rate in accumulation mode when more than 2048 points are
        /// requested.
        /// </summary>
        private double m_MaxRamAccumulatorRate = 80e6;
        /// <summary>
        /// Ratio between sample rate and IF bandwidth. RequestedSampleRate multiplies the IF
        /// bandwidth by it, and CalculateActualIFBW divides the sample rate by it (200e6 becomes
        /// 160e6).
        /// </summary>
        private double m_OverSampleRatio = 1.25;
        private ReceiverApiWrapper m_ReceiverApi;
        private AifSignalRoute m_WideBandAifSignalRoute;
        /// <summary>
        /// Latest overload result from a GetData call. The real-time path leaves it unchanged when
        /// an abort is pending after the read.
        /// </summary>
        private bool m_ADCOverRange = false;
        /// <summary>
        /// Copied into the hardware compression flag only for the result combinations that
        /// SetupReceiver(SacqRealTimeSAConfig) checks; other combinations turn compression off.
        /// </summary>
        private bool m_CompressOverflowHistogram = true;
        /// <summary>
        /// Turning this off makes spectrogram and power-vs-time reads keep the first transfer even
        /// when slices are flagged as not ready.
        /// </summary>
        public bool CheckForStaleRTSAData
        {
            get
            {
                return m_CheckForStaleRTSAData;
            }
            set
            {
                m_CheckForStaleRTSAData = value;
            }
        }
        /// <summary>
        /// Takes effect at the next real-time SetupReceiver call, not on hardware that is already
        /// running.
        /// </summary>
        public bool CompressOverlowHistogram
        {
            get
            {
                return m_CompressOverflowHistogram;
            }
            set
            {
                m_CompressOverflowHistogram = value;
            }
        }

        /// <summary>
        /// VerifyCaptureComplete sets this. For segmented captures it holds a SegmentedCaptureInfo
        /// whose segment count and trigger sizes ReadData depends on.
        /// </summary>
        public DeepCaptureInfo CurrentCaptureInfo
        {
            get
            {
                return m_CurrentCaptureInfo;
            }
            set
            {
                m_CurrentCaptureInfo = value;
            }
        }

        /// <summary>
        /// Returns the config stored by the last IQ setup. The hardware FFT, IQ stream and
        /// real-time overloads pass their configs down to that setup, so their configs end up here
        /// as well.
        /// </summary>
        public SacqIQConfig CurrentConfig
        {
            get
            {
                return m_Config;
            }
        }

        public double MaxRamAccumulatorRate
        {
            get
            {
                return m_MaxRamAccumulatorRate;
            }
        }

        public double OverSampleRatio
        {
            get
            {
                return m_OverSampleRatio;
            }
        }

        public ReceiverApiWrapper ReceiverApi
        {
            get
            {
                return m_ReceiverApi;
            }
        }

        /// <summary>
        /// True only when the wrapper is bound and reports valid hardware.
        /// </summary>
        public virtual bool ValidHardware
        {
            get
            {
                return m_ReceiverApi != null && m_ReceiverApi.ValidHardware;
            }
        }

        public bool ADCOverRange
        {
            get
            {
                return m_ADCOverRange;
            }
        }

        /// <summary>
        /// Always returns the dual-IF maximum bin count before any center offset is removed.
        /// </summary>
        public double MaxDualDisplayFrequencyBins
        {
            get
            {
                return sm_DisplayFrequencyBins510;
            }
        }

        /// <summary>
        /// ReBind runs first, then the wideband signal route is fetched. Init picks the calibration
        /// from that route, so Bind must run before Init. ReBind alone leaves the route unchanged.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            ReBind(hwMgr);
            m_WideBandAifSignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as AifSignalRoute;
        }

        /// <summary>
        /// Looks up the receiver wrapper and the memory controller by name. A missing entry, or one
        /// of another type, leaves the field null. Always returns false.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_ReceiverApi = hwMgr.GetHardware("FeldsparWBDIFReceiverApiWrapper") as ReceiverApiWrapper;
            m_FeldsparWBDIFMemoryController = hwMgr.GetHardware("FeldsparWBDIFMemoryController") as FeldsparWBDIFMemoryController;
            return false;
        }

        /// <summary>
        /// Does nothing when no receiver wrapper was bound. The 255 route gets its own calibration
        /// and a rotated spectrum; any other route gets the base calibration without rotation, and
        /// both set frequency reversal. The calibrator is installed before the receiver API is
        /// instantiated and its capabilities reset. Hardware reset and trigger timer
        /// synchronisation follow, in that order.
        /// </summary>
        public override void Init()
        {
            if (m_ReceiverApi != null)
            {
                if (AifIs255())
                {
                    WbdifCalibration cal = new WbAif255Calibration();
                    cal.ReverseFrequency = true;
                    m_ReceiverApi.RotateSpectrum = true;
                    m_ReceiverApi.Calibrator = cal;
                }
                else
                {
                    WbdifCalibration cal = new WbdifCalibration();
                    cal.ReverseFrequency = true;
                    m_ReceiverApi.RotateSpectrum = false;
                    m_ReceiverApi.Calibrator = cal;
                }
                m_ReceiverApi.InstantiateReceiverApi(HardwareType.Wideband);
                m_ReceiverApi.ReceiverApi.ResetCapabilities();

                InitHardware();
                InitTriggerTimer();
            }
        }

        /// <summary>
        /// Repeats Init's instantiation and hardware reset but keeps the existing calibrator and
        /// turns its correction off first. It assumes the wrapper is bound. The driver port is
        /// reinitialised only when it is a Feldspar driver port, and the trigger timer is
        /// synchronised last.
        /// </summary>
        public void ReInitHardware()
        {
            m_ReceiverApi.Calibrator.CorrectionEnabled = false;
            m_ReceiverApi.InstantiateReceiverApi(HardwareType.Wideband);
            m_ReceiverApi.ReceiverApi.ResetCapabilities();
            InitHardware();
            FeldsparWBDIFDriverPort driverPort = m_ReceiverApi.DevicePort as FeldsparWBDIFDriverPort;
            if (driverPort != null)
            {
                driverPort.ReInit();

            }
            InitTriggerTimer();
        }

        public bool BitPacking32Bits(SacqIQConfig config)
        {
            // Uses the requested rate after the wrapper's limit, so the decision matches the rate
            // that SetupReceiver programs.
            double acquisitionRate = m_ReceiverApi.LimitSampleRate(RequestedSampleRate(config));
            double adcOverSampleRatio = m_ReceiverApi.AdcSampleRate / acquisitionRate;
            // The log base 4 of the oversampling ratio adds one bit per fourfold ratio. Example:
            // if the ADC ran at 400e6 and the acquisition at 100e6, the ratio is 4, giving 12.2 +
            // 1 = 13.2 bits, which fits in 16. Auto mode stops packing once the ratio exceeds
            // about 194, since 12.2 + 3.8 > 16.
            double bitsPerSample = sm_WBDIFAdcEffectiveNumberOfBits + Math.Log(adcOverSampleRatio) / Math.Log(4.0);
            bool BitPacking = false;
            // Bit32 always packs. Auto packs only when the estimated bits fit in NumberOfBitsAdc.
            // Any other setting leaves packing off.
            if (config.BitPacking == CaptureBitPackingEnum.Bit32 ||
                (config.BitPacking == CaptureBitPackingEnum.Auto && bitsPerSample <= FeldsparWBDIFReceiver.NumberOfBitsAdc))
            {
                BitPacking = true;
            }
            return BitPacking;
        }

        public bool CheckAndClearOverloads(int channel)
        {
            RxFpga.EventRegister eventReg = m_ReceiverApi.ReceiverApi.RxFpga.Event;
            // Fourteen status words are read, but only the first is examined below.
            int[] aifStatus = new int[14]; //[STATUS_BITS]
            bool ret = false;
            m_ReceiverApi.ReceiverApi.Feldspar.ReadStatus(aifStatus);
            eventReg.Read();
            if ((eventReg.AdcIOverRange == 1) ||
                (eventReg.AdcQOverRange == 1))
            {
                ret = true;
                // Clear ADC Overrange
                m_ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.AdcOverRangelEvent | ReceiverEvents.AdcQOverRangelEvent);
            }
            if (ret == false)
            {
                // Channel 2 tests the base mask shifted up one bit, and channel 3 tests the union
                // of both. Any other channel tests the base mask as it is.
                int mask = 0x555500;
                switch (channel)
                {
                    case 2:
                        mask = mask << 1;
                        break;
                    case 3:
                        mask = mask | (mask << 1);
                        break;
                    default: break;
                }

                if ((aifStatus[0] & mask) != 0)
                    ret = true;
            }
            return ret;
        }
        /// <summary>
        /// Resynchronises the bridge device channel and passes force through. The device info must
        /// be a bridge device for the call to proceed.
        /// </summary>
        public void CleanUpAcquisition(bool force = false)
        {
            HwMgr.Devices.Device dev = m_ReceiverApi.DevicePort.GetDeviceInfo() as NonTransparentBridgeDevice;
            ((NonTransparentBridgeDevice)dev).ResyncChannel(force);
        }
        /// <summary>
        /// Drains two histogram regions of hardware memory into the overflow histogram buffer. Each
        /// pass starts a flush at a byte offset with half the histogram memory size, reads raw data
        /// into the same buffer with a timeout argument of 200, and stops the receiver. The buffer
        /// therefore ends up holding the second pass. Nothing is read if an abort was already
        /// requested, and the abort event is released in every case.
        /// </summary>
        public void FlushRTSABuffers(SacqRealTimeSAResult output, AbortHandler abortHandler)
        {
            var abort = false;
            var abortEvent = abortHandler.getAbortEvent(ref abort);
            try
            {
                if (!abort)
                {
                    var buffer = new ArraySegment<int>(output.OverflowHistogramSignal.Data.Buffer as int[],
                        output.OverflowHistogramSignal.Data.Offset,
                        output.OverflowHistogramSignal.HistogramMemorySize);

                    m_ReceiverApi.ReceiverApi.StartHistogramDataFlush(0, output.OverflowHistogramSignal.HistogramMemorySize / 2);
                    m_ReceiverApi.ReceiverApi.GetRawData(0, buffer, 200, abortEvent);
                    m_ReceiverApi.ReceiverApi.Stop();

                    // Offset of the second region: available memory divided by 8, then by 2, then
                    // converted to bytes. Example: 4096 MB gives 512, then 256, then 268435456
                    // bytes.
                    var internalMemBytes = m_FeldsparWBDIFMemoryController.AvailableMemoryInMegaBytes;
                    internalMemBytes /= 8;
                    internalMemBytes /= 2; // 2 buffers
                    internalMemBytes *= 1024UL * 1024; // MB To Bytes conversion uses 2^20 not 10^6

                    m_ReceiverApi.ReceiverApi.StartHistogramDataFlush((int)internalMemBytes, output.OverflowHistogramSignal.HistogramMemorySize / 2);
                    m_ReceiverApi.ReceiverApi.GetRawData(0, buffer, 200, abortEvent);
                    m_ReceiverApi.ReceiverApi.Stop();
                }
            }
            finally { abortHandler.releaseAbortEvent(); }
        }
        /// <summary>
        /// Reads raw ADC words from channel 0 and converts them in place. The read size is the
        /// smaller of the output buffer length and the data size the channel reports. Returns true
        /// when any even-indexed word carried the overload flag.
        /// </summary>
        public bool GetADCData(SacqADCResult output, AbortHandler abortHandler)
        {
            bool overRange = false;
            bool abort = false;

            using (new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
            {
                try
                {
                    int numUnitsOfData;
                    ReceiverChannel.DataTypes dataType;
                    int dataUnitSize;
                    int numBytesUsed;
                    m_ReceiverApi.ReceiverApi.Channels[0].GetDataInfo(out numUnitsOfData, out dataType, out dataUnitSize, out numBytesUsed);
                    // Units times unit size is the reported data size; the clamp below keeps the
                    // read inside the output buffer.
                    var fileSize = numUnitsOfData * dataUnitSize;
                    var segSize = Math.Min(output.Signal.Data.Length, fileSize);
                    var buffer = new ArraySegment<int>(output.Signal.Data.Buffer as int[], output.Signal.Data.Offset, segSize);
                    m_ReceiverApi.ReceiverApi.GetRawData(0, buffer, -1, abortHandler.getAbortEvent(ref abort));
                }
                finally { abortHandler.releaseAbortEvent(); }
            }

            var rawData = output.Signal.Data.Buffer as int[];
            var offset = output.Signal.Data.Offset;
            var numPoints = m_ReceiverApi.ReceiverApi.Channels[0].BlockSize * 2; // blockSize is in IQ points. We want to iterate over all samples which are twice the IQ points

            // Example: a word 0x12340001 at an even index sets overRange and becomes 0x1234. Only
            // words up to twice the block size are converted, whatever amount was read.
            for (int sample = 0; sample < numPoints; ++sample)
            {
                // Adc overload bit is stored on bit0 LSB of the first half of the adc data set. (the first will be even)
                if (!overRange && ((sample % 2 == 0) && ((rawData[offset + sample] & 1) != 0)))
                    overRange = true;

                // Data is signed; the arithmetic shift keeps the sign
                rawData[offset + sample] >>= NumberOfBitsAdc;
            }

            return overRange;
        }

        /// <summary>
        /// Finishes an IQ acquisition on one channel. Deep and segmented captures read no samples
        /// here: the method waits through VerifyCaptureComplete, stores the gain compensation in
        /// the capture info and returns the verification result. Other captures read scaled samples
        /// as double or float and take over-range from the event register when packing is used, or
        /// from the read's own flag otherwise. They then fill in points and sample period. Returns
        /// false when the receiver is not bound.
        /// </summary>
        public bool GetData(int channel, SacqIQResult output, double scale, AbortHandler abortHandler)
        {
            bool overRange = false;
            bool abort = false;
            bool ret = false;

            if ((m_ReceiverApi != null) && (m_ReceiverApi.ReceiverApi != null))
            {
                // Cleared first so that a failed verification leaves no capture info from an
                // earlier run.
                CurrentCaptureInfo = null;

                if (CurrentConfig.DeepCapture ||
                    CurrentConfig.SegmentedCapture)
                {
                    ret = VerifyCaptureComplete(abortHandler);

                    if (CurrentCaptureInfo != null)
                    {
                        // With auto scaling, the cal filter's own scale factor is divided out.
                        // Example: scale 2.0 with a factor of 0.5 gives 4.0.
                        if (m_ReceiverApi.ReceiverApi.CalFilterAutoScaling)
                            CurrentCaptureInfo.ReceiverGainCompensation = scale / m_ReceiverApi.ReceiverApi.GetCalFilterScaleFactor();
                        else
                            CurrentCaptureInfo.ReceiverGainCompensation = scale;

                        output.ADCOverRange = CheckADCOverloadBits();
                        m_ADCOverRange = output.ADCOverRange;
                    }
                }
                else
                {
                    using (new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                    {
                        int blocksPerCapture;

                        try
                        {
                            var dataBufferSize = output.Signal.Data.Length;
                            var dataBufferOffset = output.Signal.Data.Offset;
                            var dataType = output.Signal.Data.DataType;

                            // Only double and float buffers are accepted. Any other type throws,
                            // and the finally still releases the abort event.
                            switch (dataType)
                            {
                                case DataType.Float64:
                                    {
                                        var buffer = new ArraySegment<double>(output.Signal.Data.Buffer as double[], dataBufferOffset, dataBufferSize);
                                        m_ReceiverApi.ReceiverApi.GetData(channel, buffer, out overRange, scale, -1, abortHandler.getAbortEvent(ref abort));
                                    }
                                    break;
                                case DataType.Float32:
                                    {
                                        var buffer = new ArraySegment<float>(output.Signal.Data.Buffer as float[], dataBufferOffset, dataBufferSize);
                                        m_ReceiverApi.ReceiverApi.GetData(channel, buffer, out overRange, scale, -1, abortHandler.getAbortEvent(ref abort));
                                    }
                                    break;
                                default: throw new Exception("FeldsparWBDIFReceiver::GetData() - Signal buffer data type is unsupported. Use double or float");
                            }
                        }
                        finally { abortHandler.releaseAbortEvent(); }

                        // Recomputed from the stored config rather than read back from hardware.
                        output.BitPacking32Bits = BitPacking32Bits(m_Config);

                        if (output.BitPacking32Bits)
                        {
                            output.ADCOverRange = CheckADCOverloadBits();
                        }
                        else
                        {
                            output.ADCOverRange = overRange;
                        }
                        m_ADCOverRange = output.ADCOverRange;

                        // Zero blocks per capture is treated as one so the division below cannot
                        // fail. Example: BlockSize 4096 with 4 blocks gives 1024 acquired points.
                        if (m_ReceiverApi.ReceiverApi.Channels[channel].BlocksPerCapture == 0)
                            blocksPerCapture = 1;
                        else
                            blocksPerCapture = m_ReceiverApi.ReceiverApi.Channels[channel].BlocksPerCapture;

                        output.AcquiredPoints = m_ReceiverApi.ReceiverApi.Channels[channel].BlockSize / blocksPerCapture;

                        // The period comes from the rate the wrapper reports for the channel, not
                        // from the requested rate.
                        output.ActualSamplePeriod = 1.0 / m_ReceiverApi.GetSampleRate(channel);
                        output.Signal.SamplePeriod = output.ActualSamplePeriod;
                        ret = true;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads one real-time result type, chosen by output.CurrentResult, into its buffer.
        /// Spectrogram, power vs time, auto-mode histograms and auto-mode spectrum use slice
        /// requests. Plain histograms and spectra use a raw read, and a result with no packed
        /// buffer uses a scaled floating-point read. Afterwards it combines overload flags and
        /// records the window length and the minimum signal duration for full intercept. Returns
        /// true whenever the receiver is bound.
        /// </summary>
        public bool GetData(int channel, int dataSize, SacqRealTimeSAResult output, double scale, AbortHandler abortHandler)
        {
            bool overloadFlag = false;
            bool abort = false;
            bool ret = false;

            if ((m_ReceiverApi != null) && (m_ReceiverApi.ReceiverApi != null))
            {
                using (new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                {
                    try
                    {
                        int[] dataBufferPacked = null;
                        double[] dataBufferFloatingPoint = null;
                        int dataBufferOffset = 0;
                        int dataBufferSize = 0;
                        var abortEvent = abortHandler.getAbortEvent(ref abort);
                        // An abort pending before any transfer ends the call with true. The using
                        // block and the finally still release the port and the abort event.
                        if (abort == true)
                        {
                            return true;
                        }

                        switch (output.CurrentResult)
                        {
                            case ResultType.OverflowHistogram:
                            case ResultType.OverflowHistogramAutoMode:
                                dataBufferPacked = output.OverflowHistogramSignal.Data.Buffer as int[];
                                dataBufferOffset = output.OverflowHistogramSignal.Data.Offset;
                                dataBufferSize = output.OverflowHistogramSignal.HistogramMemorySize;

                                // With compression on, the non-auto overflow histogram reads half
                                // its memory size, and both overflow kinds report packed encoding.
                                if (m_ReceiverApi.ReceiverApi.RTSA.CompressOverflowHistogram)
                                {
                                    if (output.CurrentResult == ResultType.OverflowHistogram)
                                        dataBufferSize /= 2;

                                    output.HistogramEncoding = HistogramEncodingType.Packed;
                                }
                                break;
                            case ResultType.Histogram:
                            case ResultType.HistogramAutoMode:
                                dataBufferPacked = output.HistogramSignal.Data.Buffer as int[];
                                dataBufferOffset = output.HistogramSignal.Data.Offset;
                                dataBufferSize = output.HistogramSignal.HistogramMemorySize;
                                break;
                            case ResultType.Spectrum:
                            case ResultType.SpectrumAutoMode:
                                dataBufferPacked = output.SpectrumSignal.Data.Buffer as int[];
                                dataBufferOffset = output.SpectrumSignal.Data.Offset;
                                // 2048 words per slice times the slice count held in slice info
                                // entry 5. Example: 3 slices read 6144 words.
                                dataBufferSize = 2048 * (int)output.SliceInfo[5].CurrentNumberOfSlices;
                                break;
                            case ResultType.Spectrogram:
                                dataBufferPacked = output.SpectrogramSignal.Data.Buffer as int[];
                                dataBufferOffset = output.SpectrogramSignal.Data.Offset;
                                dataBufferSize = output.SpectrogramSignal.Data.Length;
                                break;
                            case ResultType.PowerVsTime:
                                dataBufferPacked = output.RawPowerVsTimeSignal.Data.Buffer as int[];
                                dataBufferFloatingPoint = output.PowerVsTimeSignal.Data.Buffer as double[];
                                dataBufferOffset = output.RawPowerVsTimeSignal.Data.Offset;
                                dataBufferSize = output.RawPowerVsTimeSignal.Data.Length;
                                break;
                            default:
                                break;
                        }

                        if (dataBufferPacked != null)
                        {
                            var segment = new ArraySegment<int>(dataBufferPacked,
                                dataBufferOffset,
                                dataBufferSize);

                            // Spectrogram reads use slice info entry 6 and mark slices when the
                            // output asks. The auto-mode spectrum below uses entry 5 and never
                            // marks.
                            if (output.CurrentResult == ResultType.Spectrogram)
                            {
                                ret = GetRTSASpectrogramData(segment,
                                    output.SliceInfo[6].CurrentSliceNumber,
                                    output.SliceInfo[6].CurrentNumberOfSlices,
                                    m_CheckForStaleRTSAData,
                                    output.MarkSpectrogram,
                                    abortHandler);
                            }
                            else if (output.CurrentResult == ResultType.PowerVsTime)
                            {
                                var pvt = new ArraySegment<double>(dataBufferFloatingPoint,
                                    output.PowerVsTimeSignal.Data.Offset,
                                    output.PowerVsTimeSignal.Data.Length);

                                // The average power detector makes the unpacker add the
                                // average-detector scales in dB.
                                var generatingHistogramPreData = m_ReceiverApi.ReceiverApi.RTSA.PvtDetectorMode == DetectorModeType.Average;
                                output.ReceiverGainCompensation = scale / m_ReceiverApi.ReceiverApi.GetCalFilterScaleFactor();
                                // Average-detector scale is 2 to the trace pre-shift factor,
                                // divided by samples per bin; the first-slice variant divides by
                                // one more sample. Example: a shift of 4 with 15 samples per bin
                                // gives 16/15 and 16/16 = 1.
                                output.PvTAverageDetectorScale = Math.Pow(2, (double)(m_ReceiverApi.ReceiverApi.RxFpga.PVTControl.TracePreShiftFact)) / m_ReceiverApi.ReceiverApi.RTSA.PvTSamplesPerBin;
                                output.PvTFirstSliceAverageDetectorScale = Math.Pow(2, (double)(m_ReceiverApi.ReceiverApi.RxFpga.PVTControl.TracePreShiftFact)) / (m_ReceiverApi.ReceiverApi.RTSA.PvTSamplesPerBin + 1);
                                ret = GetRTSAPowerVsTimeData(segment,
                                pvt,
                                ref overloadFlag,
                                output.ReceiverGainCompensation,
                                    output.SliceInfo[7].CurrentSliceNumber,
                                    output.SliceInfo[7].CurrentNumberOfSlices,
                                    m_CheckForStaleRTSAData,
                                    generatingHistogramPreData,
                                    output.PvTAverageDetectorScale,
                                    output.PvTFirstSliceAverageDetectorScale,
                                    output.SliceTimes,
                                    abortHandler);
                            }
                            else if (output.CurrentResult == ResultType.HistogramAutoMode)
                            {
                                // Auto-mode histograms go through histogram requests using slice
                                // info entry 1, with the overflow flag false here and true in the
                                // next branch. Both report packed encoding.
                                ret = GetRTSAHistogramData(segment,
                                    output.SliceInfo[1].CurrentSliceNumber,
                                    output.SliceInfo[1].CurrentNumberOfSlices,
                                    false,
                                    abortHandler);

                                output.HistogramEncoding = HistogramEncodingType.Packed;
                            }
                            else if (output.CurrentResult == ResultType.OverflowHistogramAutoMode)
                            {
                                ret = GetRTSAHistogramData(segment,
                                    output.SliceInfo[1].CurrentSliceNumber,
                                    output.SliceInfo[1].CurrentNumberOfSlices,
                                    true,
                                    abortHandler);

                                output.HistogramEncoding = HistogramEncodingType.Packed;
                            }
                            else if (output.CurrentResult == ResultType.SpectrumAutoMode)
                            {
                                ret = GetRTSASpectrogramData(segment,
                                    output.SliceInfo[5].CurrentSliceNumber,
                                    output.SliceInfo[5].CurrentNumberOfSlices,
                                    m_CheckForStaleRTSAData,
                                    false,
                                    abortHandler);
                            }
                            else
                            {
                                // Plain histogram and spectrum results are copied raw. The
                                // reported encoding follows the hardware compression flag.
                                m_ReceiverApi.ReceiverApi.GetRawData(channel,
                                    segment,
                                    -1,
                                    abortEvent);
                                if (m_ReceiverApi.ReceiverApi.RTSA.CompressOverflowHistogram)
                                    output.HistogramEncoding = HistogramEncodingType.Packed;
                                else
                                    output.HistogramEncoding = HistogramEncodingType.Normal;
                            }
                        }
                        else
                        {
                            var segment = new ArraySegment<double>(dataBufferFloatingPoint,
                                dataBufferOffset,
                                dataBufferSize);
                            m_ReceiverApi.ReceiverApi.GetData(channel,
                                segment,
                                out overloadFlag,
                                scale,
                                -1,
                                abortEvent);
                        }
                    }
                    finally { abortHandler.releaseAbortEvent(); }
                }

                // With an abort pending, neither the result nor the stored overload flag is
                // updated, so the previous value stays.
                if (!abortHandler.abortRequested())
                {
                    output.ADCOverRange = overloadFlag | CheckADCOverloadBits();
                    m_ADCOverRange = output.ADCOverRange;
                }

                output.FFTWindowLength = m_ReceiverApi.ReceiverApi.RTSA.WindowLength;
                // Points advanced per FFT are 1024 minus the overlap. Example: an overlap of 341
                // gives 683.
                var pointsPerFFT = 1024.0 - m_ReceiverApi.ReceiverApi.RTSA.OverlapPoints;
                // Relies on ActualSamplePeriod already being set on the output, which
                // PreviewSetupReceiver does for real-time results.
                var sampleRate = 1.0 / output.ActualSamplePeriod;

                output.MinSignalDurationForFullPOI = CalculateMinSignalDurationForFullPOIInRTSA(output.FFTWindowLength,
                    pointsPerFFT,
                    sampleRate,
                    output.ActualIFBW);
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Picks display bin counts and returns the IF bandwidth they cover. In dual mode each IF
        /// gets the 255 count, and the total comes from the dual maximum less twice the
        /// window-dependent center offset. In single mode the per-IF count equals the total, and
        /// the center offset stays 0.
        /// </summary>
        public double GetDisplayFrequencyBins(double ifBW, double singleDifSampleRate, int fftWindowLength, AIFSignalRouteConfig.DualIFConfiguration dualConfig, ref int displayFreqBins, ref int singleDifDisplayFreqBins, ref int edgeFreqBinsOffset, ref int centerFreqBinsOffset)
        {
            var rtnBw = ifBW;
            centerFreqBinsOffset = 0;
            if (dualConfig == AIFSignalRouteConfig.DualIFConfiguration.Dual)
            {
                singleDifDisplayFreqBins = sm_DisplayFrequencyBins255;
                var maxFreqBins = GetMaxFreqBinsAndCenterFreqBinsOffsetBasedOnFFTWindow(fftWindowLength, ifBW, out centerFreqBinsOffset);
                // Example: window 32 gives a center offset of 96 and a maximum of 1547, so the
                // minimum is 1641 - (1739 - 1547) = 1449.
                var minFreqBins = sm_DisplayFrequencyBins480 - (sm_DisplayFrequencyBins510 - maxFreqBins);

                rtnBw = ConfigureDisplayFrequencyBins(ifBW, singleDifSampleRate, maxFreqBins, minFreqBins, dualConfig,
                    out displayFreqBins, out edgeFreqBinsOffset);
            }
            else
            {
                rtnBw = ConfigureDisplayFrequencyBins(ifBW, singleDifSampleRate, sm_DisplayFrequencyBins255, sm_DisplayFrequencyBins160,
                    dualConfig, out displayFreqBins, out edgeFreqBinsOffset);
                singleDifDisplayFreqBins = displayFreqBins;
            }
            return rtnBw;
        }

        /// <summary>
        /// Requests one histogram and reads it into buffer on data channel 2. The 11-byte request
        /// is a two-byte header whose second byte counts the 9 bytes that follow: 4 bytes of
        /// histogram number, the overflow flag byte and 4 bytes of slice count. Returns false only
        /// when an abort was pending before sending; otherwise returns true.
        /// </summary>
        public bool GetRTSAHistogramData(ArraySegment<int> buffer, long histogramNumber, uint numSlices, bool overFlow, AbortHandler abort)
        {
            var pass = true;
            var sendBuffer = new byte[11];
            var abrt = false;

            byte overFlowVal;
            if (overFlow)
                overFlowVal = 1;
            else
                overFlowVal = 0;

            sendBuffer[0] = 15;
            sendBuffer[1] = 9;
            // Only the first four of the long's eight bytes are copied, which on a little-endian
            // host are its low 32 bits.
            Buffer.BlockCopy(BitConverter.GetBytes(histogramNumber), 0, sendBuffer, 2, 4);
            sendBuffer[6] = overFlowVal;
            Buffer.BlockCopy(BitConverter.GetBytes(numSlices), 0, sendBuffer, 7, 4);

            var device = m_ReceiverApi.DevicePort.GetDeviceInfo() as NonTransparentBridgeDevice;
            if (device != null)
            {
                try
                {
                    var abortEvent = abort.getAbortEvent(ref abrt);
                    if (abrt == true)
                    {
                        return false;
                    }
                    // A 500 abort delay applies to this exchange and is reset to 0 in the finally.
                    device.SetAbortDelay(500);
                    device.WriteToDevice(device.Channel, sendBuffer, 11, -1, abortEvent);
                    var dataChannel = 2;
                    int sliceSize;
                    // An overflow histogram reads half the segment. Example: a 4096-word segment
                    // reads 2048 words.
                    if (overFlowVal != 0)
                        sliceSize = buffer.Count / 2;
                    else
                        sliceSize = buffer.Count;
                    device.ReadData(dataChannel, buffer, sliceSize, -1, abortEvent);
                }
                finally { abort.releaseAbortEvent(); device.SetAbortDelay(0); }
            }

            return pass;
        }

        /// <summary>
        /// Asks the hardware whether a trigger fell in a slice and returns the trigger point, or -1
        /// for none. The request carries sliceNumber plus sliceOffset, and the 4-byte reply is read
        /// back into the same buffer. A found trigger is stored as PvTTriggerLocation keyed by
        /// sliceNumber without the offset. Also returns -1 with no bridge device or a pending
        /// abort.
        /// </summary>
        public int CheckForTrigger(long sliceNumber, long sliceOffset, AbortHandler abort)
        {
            var sendBuffer = new byte[6];
            var device = m_ReceiverApi.DevicePort.GetDeviceInfo() as NonTransparentBridgeDevice;
            bool abrt = false;
            sendBuffer[0] = 24;
            sendBuffer[1] = 4;
            Buffer.BlockCopy(BitConverter.GetBytes(sliceNumber + sliceOffset), 0, sendBuffer, 2, 4);

            if (device != null)
            {
                try
                {
                    var abortEvent = abort.getAbortEvent(ref abrt);
                    if (abrt == true)
                    {
                        return -1;
                    }
                    device.WriteToDevice(device.Channel, sendBuffer, 6, -1, abortEvent);
                    device.ReadFromDevice(device.Channel, sendBuffer, 4, -1, abortEvent);

                    var trigPoint = BitConverter.ToInt32(sendBuffer, 0);
                    if (trigPoint != -1)
                        m_ReceiverApi.ReceiverApi.RTSA.PvTTriggerLocation = new Tuple<long, uint>(sliceNumber, (uint)trigPoint);
                    return trigPoint;
                }
                finally { abort.releaseAbortEvent(); }
            }
            return -1;
        }

        /// <summary>
        /// Reads numSlices power-vs-time slices of 2048 words each. When asked, it rereads any
        /// slice that is not ready, then converts each slice's 1024 packed values to dB in pvt and
        /// marks the slices as read. overloadFlag is only ever set, never cleared. Returns false
        /// only if an abort was pending before the request.
        /// </summary>
        public bool GetRTSAPowerVsTimeData(ArraySegment<int> buffer, ArraySegment<double> pvt, ref bool overloadFlag, double scale, long sliceNumber, uint numSlices, bool checkForStale, bool averageDetector, double averageDetectorScale, double firstSliceAverageDetectorScale, SliceTimeInfo sliceTimeInfo, AbortHandler abort)
        {
            var pass = true;
            var sendBuffer = new byte[10];
            var abrt = false;
            sendBuffer[0] = 14;
            sendBuffer[1] = 8;
            Buffer.BlockCopy(BitConverter.GetBytes(sliceNumber), 0, sendBuffer, 2, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(numSlices), 0, sendBuffer, 6, 4);

            var device = m_ReceiverApi.DevicePort.GetDeviceInfo() as NonTransparentBridgeDevice;
            if (device != null)
            {
                try
                {
                    var abortEvent = abort.getAbortEvent(ref abrt);
                    if (abrt == true)
                    {
                        return false;
                    }
                    device.SetAbortDelay(500);
                    device.WriteToDevice(device.Channel, sendBuffer, 10, -1, abortEvent);
                    var dataChannel = 2;
                    // Example: 4 slices read 8192 words.
                    var size = 2048 * (int)numSlices;
                    device.ReadData(dataChannel, buffer, size, -1, abortEvent);

                    // Check to see if any of the slices are stale
                    if (checkForStale && !abort.abortRequested())
                    {
                        // Each slice's first word and word 2046 carry status. Bit value 2 in
                        // either means the data was not available, so that one slice is requested
                        // again and read into its own position. This repeats until the flag clears
                        // or an abort arrives, then moves to the next slice.
                        for (uint slice = 0; slice < numSlices; slice++)
                        {
                            var staleData = true;

                            while (staleData && !abort.abortRequested())
                            {
                                var dataWord0 = buffer.Array[(slice * 2048) + buffer.Offset];
                                var dataWord1 = buffer.Array[(2046 + (slice * 2048)) + buffer.Offset];

                                // Check for data not available
                                if ((dataWord0 & 2) != 0 || (dataWord1 & 2) != 0)
                                {
                                    // Give the hardware some time to finish up the FFT, but not if we're the last one
                                    if (numSlices - slice > 1)
                                        device.Wait(100);

                                    // The reread request uses the same layout as the first one but
                                    // names a single slice.
                                    var sliceNum = sliceNumber + slice;
                                    var count = 1;
                                    sendBuffer[0] = 14;
                                    sendBuffer[1] = 8;
                                    Buffer.BlockCopy(BitConverter.GetBytes(sliceNum), 0, sendBuffer, 2, 4);
                                    Buffer.BlockCopy(BitConverter.GetBytes(count), 0, sendBuffer, 6, 4);
                                    device.WriteToDevice(device.Channel, sendBuffer, 10, -1, abortEvent);

                                    var sliceOffset = (int)slice * 2048;
                                    size = 2048;
                                    // The target starts at this slice's offset, so a 2048-word
                                    // read replaces only this slice.
                                    device.ReadData(dataChannel, new ArraySegment<int>(buffer.Array, buffer.Offset + sliceOffset, buffer.Count - sliceOffset), size, -1, abortEvent);
                                }
                                else
                                {
                                    // Some of the data was good so we have to use it
                                    staleData = false;
                                }
                            }
                            if (abort.abortRequested())
                            {
                                break;
                            }
                        }
                    }

                    // Unpack data
                    if (!abort.abortRequested())
                    {
                        // Base level in dB is 20·log10(scale / 2^23) + 10. Example: scale 1 gives
                        // about -138.47 + 10 = -128.47 dB.
                        var dConst = 20 * Math.Log10(scale / Math.Pow(2, 23)) + 10;
                        var dConstPlusOffset = dConst;
                        // With the average detector, the first slice adds the first-slice scale in
                        // dB and every other slice adds the regular scale.
                        if (averageDetector)
                        {
                            dConstPlusOffset += 20 * Math.Log10(firstSliceAverageDetectorScale);
                            dConst += 20 * Math.Log10(averageDetectorScale);
                        }

                        for (var i = 0; i < (int)numSlices; i++)
                        {
                            var dataWord0 = buffer.Array[buffer.Offset + i * 2048];

                            double sliceLevel;

                            // Bit value 16 clear in a slice's first word marks a first slice. When
                            // sliceTimeInfo is given, that slice's absolute index is reported to
                            // it.
                            if ((dataWord0 & 16) == 0) // First
                            {
                                if (sliceTimeInfo != null)
                                    sliceTimeInfo.SetAsFirstSlice(SliceTimeInfo.SliceType.PvT, (ulong)i + (ulong)sliceNumber);
                                sliceLevel = dConstPlusOffset;
                            }
                            else
                                sliceLevel = dConst;

                            for (var j = 0; j < 1024; j++)
                            {
                                var left = buffer.Array[buffer.Offset + i * 2048 + (2 * j)];
                                var right = buffer.Array[buffer.Offset + i * 2048 + (2 * j) + 1];

                                // Bit value 8 in the first word of a pair flags an overload.
                                if ((left & 8) != 0)
                                    overloadFlag = true;

                                // The top 4 bits of the first word become the low bits, and the
                                // second word is shifted up 4 above them. Example: a first word of
                                // 0x30000000 and a second word of 5 give 3 | 80 = 83.
                                var value = (double)(((left >> 28) & 0x0f) | (right << 4));

                                // A zero value is written as the bare level, because log10(0) is
                                // not finite; otherwise 20·log10(value) is added. Example: 1000 at
                                // level -128.47 gives -68.47 dB.
                                if (value == 0)
                                    pvt.Array[pvt.Offset + i * 1024 + j] = sliceLevel;
                                else
                                    pvt.Array[pvt.Offset + i * 1024 + j] = 20 * Math.Log10(value) + sliceLevel;
                            }
                        }
                        // Slices are marked only when no abort is pending.
                        MarkRTSAData(sliceNumber, numSlices, RTSAResultType.PvT, abort);
                    }
                }
                finally { abort.releaseAbortEvent(); device.SetAbortDelay(0); }
            }

            return pass;
        }

        /// <summary>
        /// Spectrogram counterpart of the power-vs-time reader. It uses the same request layout
        /// with another leading byte, the same 2048-word slices and the same stale-slice reread.
        /// The raw words stay in buffer without unpacking. Slices are marked only when markData is
        /// true, so auto-mode spectrum reads leave them unmarked.
        /// </summary>
        public bool GetRTSASpectrogramData(ArraySegment<int> buffer, long sliceNumber, uint numSlices, bool checkForStale, bool markData, AbortHandler abort)
        {
            var pass = true;
            var sendBuffer = new byte[10];
            var abrt = false;
            sendBuffer[0] = 10;
            sendBuffer[1] = 8;
            Buffer.BlockCopy(BitConverter.GetBytes(sliceNumber), 0, sendBuffer, 2, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(numSlices), 0, sendBuffer, 6, 4);

            var device = m_ReceiverApi.DevicePort.GetDeviceInfo() as NonTransparentBridgeDevice;
            if (device != null)
            {
                try
                {
                    var abortEvent = abort.getAbortEvent(ref abrt);
                    if (abrt == true)
                    {
                        return false;
                    }
                    device.SetAbortDelay(500);
                    device.WriteToDevice(device.Channel, sendBuffer, 10, -1, abortEvent);
                    var dataChannel = 2;
                    var size = 2048 * (int)numSlices;
                    device.ReadData(dataChannel, buffer, size, -1, abortEvent);

                    // Check to see if any of the slices are stale
                    if (checkForStale && !abort.abortRequested())
                    {
                        for (uint slice = 0; slice < numSlices; slice++)
                        {
                            var staleData = true;

                            while (staleData && !abort.abortRequested())
                            {
                                var dataWord0 = buffer.Array[(slice * 2048) + buffer.Offset];
                                var dataWord1 = buffer.Array[(2046 + (slice * 2048)) + buffer.Offset];

                                // Check for data not available
                                if ((dataWord0 & 2) != 0 || (dataWord1 & 2) != 0)
                                {
                                    // Give the hardware some time to finish up the FFT, but not if we're the last one
                                    if (numSlices - slice > 1)
                                        device.Wait(1);

                                    // The pause before this reread is 1, against 100 in the
                                    // power-vs-time reader, and it is skipped for the last slice.
                                    var sliceNum = sliceNumber + slice;
                                    var count = 1;
                                    sendBuffer[0] = 10;
                                    sendBuffer[1] = 8;
                                    Buffer.BlockCopy(BitConverter.GetBytes(sliceNum), 0, sendBuffer, 2, 4);
                                    Buffer.BlockCopy(BitConverter.GetBytes(count), 0, sendBuffer, 6, 4);
                                    device.WriteToDevice(device.Channel, sendBuffer, 10, -1, abortEvent);

                                    var sliceOffset = (int)slice * 2048;
                                    size = 2048;
                                    device.ReadData(dataChannel, new ArraySegment<int>(buffer.Array, buffer.Offset + sliceOffset, buffer.Count - sliceOffset), size, -1, abortEvent);
                                }
                                else
                                {
                                    // Some of the data was good so we have to use it
                                    staleData = false;
                                }
                            }
                            if (abort.abortRequested())
                            {
                                break;
                            }
                        }
                    }
                    if (markData && !abort.abortRequested())
                    {
                        MarkRTSAData(sliceNumber, numSlices, RTSAResultType.Spectrogram, abort);
                    }
                }
                finally { abort.releaseAbortEvent(); device.SetAbortDelay(0); }
            }

            return pass;
        }

        /// <summary>
        /// Predicts acquisition rate, IF bandwidth, display bins, FFT overlap and update timing for
        /// a config and writes them into result. ADC configs use twice the ADC rate. Other configs
        /// derive the rate through CalculateActualSampleRate and the IF bandwidth through
        /// CalculateActualIFBW. Real-time configs, and IQ configs with a frequency-mask trigger,
        /// may have config.IfBw rewritten from the display bins, and the rate is then recomputed.
        /// Real-time results also receive overlap, window length, update rate and minimum intercept
        /// duration, and the RTSA window is written to hardware here.
        /// </summary>
        public void PreviewSetupReceiver(SacqBaseConfig config, SacqBaseResult result)
        {
            SacqADCConfig adcConfig = config as SacqADCConfig;
            SacqIQConfig iqConfig = config as SacqIQConfig;
            SacqRealTimeSAConfig sacqConfig = config as SacqRealTimeSAConfig;
            var horizontalDisplayFreqBins = 0;
            var singleDifDisplayFreqBins = 0;
            var edgeFreqBinsOffset = 0;
            var centerFreqBinsOffset = 0;
            var fftWindowLength = 1024;
            var singleDifAcquisitionRate = 0.0;
            var acquisitionRate = 0.0;
            var sigleDifactualIFBW = result.ActualIFBW;
            var actualIFBW = result.ActualIFBW;

            if (adcConfig != null)
            {
                singleDifAcquisitionRate = m_ReceiverApi.AdcSampleRate * 2; //two ADC channels  store the real data
                acquisitionRate = singleDifAcquisitionRate;
            }
            else
            {
                acquisitionRate = CalculateActualSampleRate(config, out singleDifAcquisitionRate);

                actualIFBW = CalculateActualIFBW(result.ActualIFBW, singleDifAcquisitionRate, config.DualIFSetting, out sigleDifactualIFBW);
                result.ActualIFBW = actualIFBW;
            }
            // This combined-rate period is overwritten below only for real-time configs.
            result.ActualSamplePeriod = 1.0 / acquisitionRate;

            if (sacqConfig != null || (iqConfig != null && iqConfig.TriggerConfig.TriggerType == TriggerSource.FreqMask))
            {
                if (sacqConfig != null)
                {
                    fftWindowLength = sacqConfig.FFTWindowLength;
                }
                else if (iqConfig.TriggerConfig.FrequencyMaskTriggerSpecification != null)
                {
                    fftWindowLength = iqConfig.TriggerConfig.FrequencyMaskTriggerSpecification.FFTWindowLength;
                }

                actualIFBW = GetDisplayFrequencyBins(actualIFBW, singleDifAcquisitionRate, fftWindowLength,
                    config.DualIFSetting, ref horizontalDisplayFreqBins, ref singleDifDisplayFreqBins, ref edgeFreqBinsOffset, ref centerFreqBinsOffset);
                // We are changing the requested IF BW here based on the horizontal trace result
                // FPGA will only send window trace as many as the DisplayFreqBins. The requested IF BW is circulary checked in ReportIfBw
                config.IfBw = actualIFBW;
                // Recomputed because the sample rate depends on the IfBw just written back.
                acquisitionRate = CalculateActualSampleRate(config, out singleDifAcquisitionRate);
                // For now RTSA does not expose rotation state info. SA AIF controler is the one who knows the rotation state. Because of this, MMS needs to calculat the IF Bw.
                // We may need a more consistent way to configure the RTSA so we can avoid to reestimate IF Bw in PreviewSetup
                if (sacqConfig != null)
                {
                    // Only real-time results take the revised IF bandwidth and period.
                    // Frequency-mask IQ results keep the earlier values.
                    result.ActualIFBW = actualIFBW;
                    result.ActualSamplePeriod = 1.0 / acquisitionRate;
                }
            }


            if (iqConfig != null) //for IQ raw and IQ trigger mode, previewsetup is only up to IQ receiver so this check has to be here
                result.BitPacking32Bits = this.BitPacking32Bits(iqConfig);


            // Period of one IF. In dual mode this is twice the combined period.
            var samplePeriod = 1.0 / singleDifAcquisitionRate;
            double pointsPerFFT = 0;
            if (sacqConfig != null)
            {
                var fxSacqResult = result as SacqRealTimeSAResult;
                if (fxSacqResult != null)
                {
                    if (sacqConfig.FFTOverlapEnabled)
                    {
                        // An out-of-range overlap is reset to 0, and 0 selects automatic overlap
                        // from the per-IF rate. With overlap disabled it is forced to 0.
                        if (sacqConfig.FFTOverlapPoints < 0 || sacqConfig.FFTOverlapPoints > 1024)
                            sacqConfig.FFTOverlapPoints = 0;

                        if (sacqConfig.FFTOverlapPoints == 0) //FFT overlap autocalculation
                            sacqConfig.FFTOverlapPoints = CalculateFFTOverlapPointsForRTSA(singleDifAcquisitionRate);

                    }
                    else
                    {
                        sacqConfig.FFTOverlapPoints = 0;
                    }

                    fxSacqResult.FFTOverlapPoints = sacqConfig.FFTOverlapPoints;
                    // Uses the per-IF IF bandwidth. The window length the hardware actually
                    // accepted is read back afterwards.
                    m_ReceiverApi.ReceiverApi.RTSA.SetupWindow(sacqConfig.FFTWindow, sacqConfig.FFTWindowLength, sigleDifactualIFBW, sacqConfig.MaxRBWSetting);
                    fxSacqResult.FFTWindowLength = m_ReceiverApi.ReceiverApi.RTSA.WindowLength;

                    fxSacqResult.DisplayAmplitudeBins = m_ReceiverApi.ReceiverApi.Channels[0].DisplayedAmplitudeBins;
                    fxSacqResult.DisplayFrequencyBins = horizontalDisplayFreqBins;
                    fxSacqResult.SingleDifFrequencyBins = singleDifDisplayFreqBins;
                    fxSacqResult.EdgeFrequencyBinsOffset = edgeFreqBinsOffset;
                    fxSacqResult.CenterFrequencyBinsOffset = centerFreqBinsOffset;

                    // With AM combined, or with a spectrogram trigger, the RTSA computes slice
                    // time, samples per bin, FFTs per update and overlap. Otherwise the update
                    // rate is rounded up to a whole number of FFT steps.
                    if (sacqConfig.IsActive(ActiveResults.AmodCombined) || sacqConfig.TriggerConfig.TriggerType == TriggerSource.Spectrogram)
                    {
                        uint timeStep;
                        uint fftsPerUpdate;
                        uint overlap;
                        fxSacqResult.HistogramUpdateRate = m_ReceiverApi.ReceiverApi.RTSA.AdjustSliceTime(singleDifAcquisitionRate,
                            m_ReceiverApi.FpgaSandboxClockRate,
                            sacqConfig.HistogramUpdateRate,
                            out timeStep, out fftsPerUpdate,
                            (uint)sacqConfig.FFTOverlapPoints, out overlap);

                        fxSacqResult.PvTSamplesPerBin = timeStep;
                        fxSacqResult.NumPvTSpectrogramFFTs = fftsPerUpdate;
                        fxSacqResult.PvTFFTOverlap = overlap;
                        pointsPerFFT = (1024.0 - fxSacqResult.PvTFFTOverlap);
                    }
                    else
                    {
                        pointsPerFFT = (1024.0 - fxSacqResult.FFTOverlapPoints);
                        // Example: overlap 341 at 200e6 gives 683 points, or 3.415 µs per FFT. A
                        // 0.03 s request needs 8785 FFTs, so the reported rate becomes 8785 × 683
                        // / 200e6 = 0.030000775 s.
                        var fftsPerUpdate = (int)Math.Ceiling(sacqConfig.HistogramUpdateRate / (pointsPerFFT * samplePeriod));
                        fxSacqResult.HistogramUpdateRate = fftsPerUpdate * pointsPerFFT * samplePeriod;
                    }

                    fxSacqResult.MinSignalDurationForFullPOI = CalculateMinSignalDurationForFullPOIInRTSA(fxSacqResult.FFTWindowLength,
                        pointsPerFFT,
                        singleDifAcquisitionRate,
                        sigleDifactualIFBW);
                    fxSacqResult.MinNumberOfFFTs = FeldsparReceiverTrigger.CalculateMinFFTCounts(singleDifAcquisitionRate, pointsPerFFT);
                }
            }
            else
            {
                // Configs that are not real-time still get a minimum FFT count, computed with
                // automatic overlap.
                var overlapPts = CalculateFFTOverlapPointsForRTSA(singleDifAcquisitionRate);
                pointsPerFFT = 1024.0 - overlapPts;
                result.MinNumberOfFFTs = FeldsparReceiverTrigger.CalculateMinFFTCounts(singleDifAcquisitionRate, pointsPerFFT);
            }

            // A frequency-mask trigger steps by one FFT advance; other triggers step by one
            // sample.
            if (config.TriggerConfig.TriggerType == TriggerSource.FreqMask)
                result.TQTTimeStepSize = pointsPerFFT * samplePeriod;
            else
                result.TQTTimeStepSize = samplePeriod;
        }

        /// <summary>
        /// Segmented captures on channel 2 and above return per-segment descriptors; every other
        /// read returns samples.
        /// </summary>
        public void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results, bool startDataOutput)
        {
            if (settings.CaptureInfo is SegmentedCaptureInfo && settings.Channel >= 2)
            {
                ReadSegmentData(settings, results, startDataOutput);
            }
            else
            {
                ReadIQData(settings, results, startDataOutput);
            }
        }

        /// <summary>
        /// Reads a span of captured IQ samples from hardware memory, scales them into the caller's
        /// buffer, and reports the count and over-range. It allocates raw ints, optionally starts
        /// data output at the adjusted offset, and reads. It then reorders segmented pre-trigger
        /// regions and scales according to the output buffer's runtime type. Results are written
        /// only when every step succeeded; exceptions are traced and not rethrown.
        /// </summary>
        private void ReadIQData(CapturePlaybackSettings settings, CapturePlaybackResults results, bool startDataOutput)
        {
            var abort = false;
            var isOverRange = false;
            var oddTagLocation = (settings.Length % 2 != 0);
            var goodData = true;
            // The raw buffer holds one int per sample for 16-bit data and two ints per sample
            // otherwise.
            var fixedPoint = m_ReceiverApi.ReceiverApi.Channels[settings.Channel].DataSampleSize == ReceiverChannel.DataSizes.Bits16;
            var oddStartSample = (settings.Offset % 2 != 0);
            var dataWidthMultiplier = (fixedPoint ? 1 : 2);
            var numSamples = settings.Length;

            // Fixed-point reads are widened by one sample for an odd length and by two for an odd
            // start. Example: offset 5 with length 7 reads 10 samples.
            if (fixedPoint == true)
            {
                if (oddTagLocation == true)
                    numSamples += 1;
                if (oddStartSample == true)
                    numSamples += 2;
            }
            // length is the hardware read size and may grow below for segmented captures.
            // numSamples stays the count that is scaled and reported.
            var length = numSamples;

            var shiftBuffers = settings.CaptureInfo is SegmentedCaptureInfo;
            var bufferSegments = new List<IQSegmentListElement>();
            var rotationOffset = 0;
            // For segmented captures the read can start earlier. If the offset lies before the end
            // of the first segment's pre-trigger region, the read starts at that segment's start,
            // and it extends at least to the end of the last segment's pre-trigger region.
            if (shiftBuffers)
            {
                var segInfo = settings.CaptureInfo as SegmentedCaptureInfo;

                bufferSegments = FindSegments(settings, numSamples);

                var startPoint = (int)settings.Offset;
                if (startPoint < bufferSegments[0].StartSample + segInfo.PreTriggerSize)
                    startPoint = bufferSegments[0].StartSample;

                var endPoint = bufferSegments[bufferSegments.Count - 1].StartSample + segInfo.PreTriggerSize;

                // Example: first segment start 1000, pre-trigger 200 and offset 1100 give a start
                // point of 1000, a rotation offset of 100, and 100 extra samples of length.
                rotationOffset = (int)settings.Offset - startPoint;
                length += rotationOffset;

                if (endPoint - startPoint > length)
                    length = endPoint - startPoint;
            }

            try
            {
                // Memory comes from the shared memory manager and is viewed as an ArraySegment
                // over its inner array.
                var dataBuffer = MemoryManager.GetSegmentInt((int)length * dataWidthMultiplier);
                var rawData = new ArraySegment<int>(dataBuffer.InnerArray(), dataBuffer.InnerLowerBound, dataBuffer.Count);

                using (new DriverPortContext(m_ReceiverApi.DevicePort, settings.AbortHandler))
                {
                    if (startDataOutput)
                    {
                        // With capture settings, the overload that takes them is used; otherwise
                        // the plain one. Both start at the adjusted offset.
                        if (settings.CaptureSettings != null)
                            m_ReceiverApi.ReceiverApi.StartDataOutput(settings.Channel, settings.CaptureSettings, (int)(settings.Offset - rotationOffset), (int)length);
                        else
                            m_ReceiverApi.ReceiverApi.StartDataOutput(settings.Channel, (int)settings.Offset - rotationOffset, (int)length);
                    }

                    m_ReceiverApi.ReceiverApi.GetRawData(settings.Channel,
                        rawData,
                        -1,
                        settings.AbortHandler.getAbortEvent(ref abort));

                    if (settings.CaptureInfo is SegmentedCaptureInfo)
                    {
                        // Rotation runs on the raw words before the odd-start skip and before
                        // scaling, relative to the adjusted start.
                        RotateSegmentedCapturePreTrigger(rawData, bufferSegments, settings, (int)(settings.Offset) - rotationOffset);
                    }

                    var otherBuffer = settings.OutputBuffer;

                    // For a merged buffer, the currently active inner buffer receives the data.
                    var merged = otherBuffer as IMergedDataBuffer;
                    if (merged != null)
                    {
                        otherBuffer = merged.GetBuffer(merged.ActiveBuffer);
                    }

                    // An odd start in fixed-point mode drops the first raw word, so scaling starts
                    // on the requested sample.
                    if ((oddStartSample == true) && (fixedPoint == true))
                    {
                        rawData = new ArraySegment<int>(rawData.Array, rawData.Offset + 1, rawData.Count - 1);
                    }

                    // Each branch wraps its buffer type as an ArraySegment and scales numSamples
                    // raw words starting past the rotation offset, collecting over-range in
                    // isOverRange. Unsupported types are traced as critical and produce no result.
                    if (otherBuffer.GetType().Equals(typeof(double[])))
                    {
                        var scaled = new ArraySegment<double>(otherBuffer as double[]);
                        ReceiverChannel.ScaleData(new ArraySegment<int>(rawData.Array, rawData.Offset + (rotationOffset * dataWidthMultiplier), (int)(numSamples)), scaled, ReceiverChannel.DataTypes.Magnitude, m_ReceiverApi.ReceiverApi.Channels[settings.Channel].DataSampleSize, settings.GainCompensation, ref isOverRange);
                    }
                    else if (otherBuffer.GetType().Equals(typeof(float[])))
                    {
                        var scaled = new ArraySegment<float>(otherBuffer as float[]);
                        ReceiverChannel.ScaleData(new ArraySegment<int>(rawData.Array, rawData.Offset + (rotationOffset * dataWidthMultiplier), (int)numSamples), scaled, ReceiverChannel.DataTypes.Magnitude, m_ReceiverApi.ReceiverApi.Channels[settings.Channel].DataSampleSize, settings.GainCompensation, ref isOverRange);
                    }
                    else if (otherBuffer.GetType().Equals(typeof(ArraySegmentEx<double>)))
                    {
                        var scaled = new ArraySegment<double>(((ArraySegmentEx<double>)(otherBuffer)).InnerArray(),
                            ((ArraySegmentEx<double>)(otherBuffer)).InnerLowerBound, ((ArraySegmentEx<double>)(otherBuffer)).Count);

                        ReceiverChannel.ScaleData(new ArraySegment<int>(rawData.Array, rawData.Offset + (rotationOffset * dataWidthMultiplier), (int)(numSamples)), scaled, ReceiverChannel.DataTypes.Magnitude, m_ReceiverApi.ReceiverApi.Channels[settings.Channel].DataSampleSize, settings.GainCompensation, ref isOverRange);
                    }
                    else if (otherBuffer.GetType().Equals(typeof(DataBuffer<double>)))
                    {
                        var buf = otherBuffer as DataBuffer<double>;
                        var scaled = new ArraySegment<double>(buf.Buffer as double[], buf.Offset, buf.Length);
                        ReceiverChannel.ScaleData(new ArraySegment<int>(rawData.Array, rawData.Offset + (rotationOffset * dataWidthMultiplier), (int)(numSamples)), scaled, ReceiverChannel.DataTypes.Magnitude, m_ReceiverApi.ReceiverApi.Channels[settings.Channel].DataSampleSize, settings.GainCompensation, ref isOverRange);
                    }
                    else if (otherBuffer.GetType().Equals(typeof(ArraySegmentEx<float>)))
                    {
                        var scaled = new ArraySegment<float>(((ArraySegmentEx<float>)(otherBuffer)).InnerArray(),
                            ((ArraySegmentEx<float>)(otherBuffer)).InnerLowerBound, ((ArraySegmentEx<float>)(otherBuffer)).Count);
                        ReceiverChannel.ScaleData(new ArraySegment<int>(rawData.Array, rawData.Offset + (rotationOffset * dataWidthMultiplier), (int)(numSamples)), scaled, ReceiverChannel.DataTypes.Magnitude, m_ReceiverApi.ReceiverApi.Channels[settings.Channel].DataSampleSize, settings.GainCompensation, ref isOverRange);
                    }
                    else if (otherBuffer.GetType().Equals(typeof(DataBuffer<float>)))
                    {
                        var buf = otherBuffer as DataBuffer<float>;
                        var scaled = new ArraySegment<float>(buf.Buffer as float[], buf.Offset, buf.Length);
                        ReceiverChannel.ScaleData(new ArraySegment<int>(rawData.Array, rawData.Offset + (rotationOffset * dataWidthMultiplier), (int)(numSamples)), scaled, ReceiverChannel.DataTypes.Magnitude, m_ReceiverApi.ReceiverApi.Channels[settings.Channel].DataSampleSize, settings.GainCompensation, ref isOverRange);
                    }
                    else
                    {
                        PhysicsTrace.Trace(TraceEventType.Critical, "FeldsparWBDIFReceiver::ReadData() - Output buffer data type is not supported");
                        goodData = false;
                    }
                }
            }
            catch (Exception e)
            {
                PhysicsTrace.TraceException("", e);
                goodData = false;
            }
            finally
            {
                settings.AbortHandler.releaseAbortEvent();
                // On failure SamplesRead and OverRange keep whatever the results object already
                // held.
                if (goodData)
                {
                    results.SamplesRead = numSamples;
                    results.OverRange = isOverRange;
                }
            }
        }

        /// <summary>
        /// Rotates each segment's pre-trigger region so that the sample after its trigger point
        /// moves to the segment start. firstSample maps absolute sample numbers to positions in
        /// rawData.
        /// </summary>
        private void RotateSegmentedCapturePreTrigger(ArraySegment<int> rawData, List<IQSegmentListElement> segments, CapturePlaybackSettings settings, int firstSample)
        {
            var segInfo = settings.CaptureInfo as SegmentedCaptureInfo;

            foreach (var segment in segments)
            {
                RotateSamples(rawData, firstSample, segInfo.PreTriggerSize, segment.StartSample, segment.TriggerPoint + 1);
            }
        }

        /// <summary>
        /// Builds a segment list from the captured segment count and post-trigger size. It returns
        /// the segments overlapping the inclusive range from the offset to offset + numSamples - 1.
        /// </summary>
        private List<IQSegmentListElement> FindSegments(CapturePlaybackSettings settings, long numSamples)
        {
            var segInfo = settings.CaptureInfo as SegmentedCaptureInfo;
            var seglist = new IQSegmentList(settings.CaptureInfo.CaptureSize[2], segInfo.PostTriggerSize, this, settings.AbortHandler);

            return seglist.GetSegments((int)settings.Offset, (int)(settings.Offset + numSamples - 1));
        }

        /// <summary>
        /// Rotates the len samples starting at rotationStart left by rotatePoint - rotationStart,
        /// using three reversals. Example: len 5, start 0 and rotate point 2 give r = 3, so [a b c
        /// d e] becomes [e d c b a], then [c d e b a], then [c d e a b]. A region lying wholly
        /// before firstSample is skipped.
        /// </summary>
        private void RotateSamples(ArraySegment<int> rawData, int firstSample, int len, int rotationStart, int rotatePoint)
        {
            var r = len - (rotatePoint - rotationStart);

            if (firstSample > rotationStart + len)
                return;

            ReverseSamples(rawData, firstSample, rotationStart, rotationStart + len - 1);
            ReverseSamples(rawData, firstSample, rotationStart, rotationStart + r - 1);
            ReverseSamples(rawData, firstSample, rotationStart + r, rotationStart + len - 1);
        }

        /// <summary>
        /// Reverses samples between absolute positions left and right inclusive, after shifting
        /// both by offset. Each sample is a pair of ints, so both words move together.
        /// </summary>
        private void ReverseSamples(ArraySegment<int> rawData, int offset, int left, int right)
        {
            left -= offset;
            right -= offset;

            for (; left < right; (left)++, (right)--)
            {
                var temp = rawData.Array[rawData.Offset + (2 * left) + 0];
                rawData.Array[rawData.Offset + (2 * left) + 0] = rawData.Array[rawData.Offset + (2 * right) + 0];
                rawData.Array[rawData.Offset + (2 * right) + 0] = temp;
                temp = rawData.Array[rawData.Offset + (2 * left) + 1];
                rawData.Array[rawData.Offset + (2 * left) + 1] = rawData.Array[rawData.Offset + (2 * right) + 1];
                rawData.Array[rawData.Offset + (2 * right) + 1] = temp;
            }
        }

        /// <summary>
        /// Fills per-segment descriptor buffers instead of samples. settings.Offset is the first
        /// segment index and settings.Length the number of segments. Nothing happens unless the
        /// output is a list of segment tag buffers.
        /// </summary>
        private void ReadSegmentData(CapturePlaybackSettings settings, CapturePlaybackResults results, bool startDataOutput)
        {
            // ReadData sends only segmented capture info here, so the cast holds.
            var capInfo = (SegmentedCaptureInfo)settings.CaptureInfo;
            var buf = settings.OutputBuffer as IList<ISegmentedCaptureTagBuffer1>;
            if (buf != null)
            {
                var descriptors = new List<IQSegmentResult>((int)settings.Length);

                for (int i = 0; i < settings.Length; ++i)
                {
                    descriptors.Add(new IQSegmentResult());
                }

                // All descriptors are fetched in one hardware request starting at the segment
                // index in Offset.
                GetSegmentInfo(descriptors, (int)settings.Offset, settings.AbortHandler);

                for (int i = 0; i < settings.Length; ++i)
                {
                    if (i == 0)
                    {
                        buf[i].StartSample = 0;
                    }
                    else
                    {
                        // A segment starts one sample after the previous segment's end, which is
                        // that segment's trigger deassertion point plus the post-trigger size.
                        // Example: a previous deassertion of 999 and post-trigger of 100 give a
                        // start of 1100; a deassertion of 1999 here gives an end of 2099.
                        buf[i].StartSample = descriptors[i - 1].TriggerDeassertionPoint + capInfo.PostTriggerSize + 1;
                    }
                    buf[i].EndSample = descriptors[i].TriggerDeassertionPoint + capInfo.PostTriggerSize;
                    buf[i].TriggerTime = descriptors[i].TriggerAssertionCount;

                    // Average power in dB is the power-vs-time base level, minus 20·log10 of the
                    // samples from the pre-trigger end through deassertion, plus 20·log10 of the
                    // accumulated magnitude. Example: start 1100, pre-trigger 200 and deassertion
                    // 1999 give 700 samples, so about 56.9 dB is subtracted.
                    var dConst = 20 * Math.Log10((double)settings.GainCompensation / Math.Pow(2, 23)) + 10;
                    dConst -= 20 * Math.Log10(descriptors[i].TriggerDeassertionPoint - (buf[i].StartSample + capInfo.PreTriggerSize) + 1);

                    buf[i].AveragePower = 20 * Math.Log10(descriptors[i].AccumulatedMagnitude) + dConst;
                }
            }
        }

        /// <summary>
        /// Tells the hardware which real-time buffers to fill. The 5-byte request is a two-byte
        /// header followed by one byte per result. The histogram byte is 2 instead of 1 when
        /// histogram compression is on.
        /// </summary>
        public void SetRTSABufferMode(bool spectrogramOn, bool powerVsTimeOn, bool histogramOn, AbortHandler abortHandler)
        {
            var sendBuffer = new byte[5];
            var abort = false;

            sendBuffer[0] = 13;
            sendBuffer[1] = 3;
            sendBuffer[2] = spectrogramOn ? (byte)1 : (byte)0;
            sendBuffer[3] = powerVsTimeOn ? (byte)1 : (byte)0;
            sendBuffer[4] = histogramOn ? (byte)1 : (byte)0;

            if (histogramOn && m_ReceiverApi.ReceiverApi.RTSA.CompressOverflowHistogram)
            {
                sendBuffer[4] = 2;
            }

            var device = m_ReceiverApi.DevicePort.GetDeviceInfo() as NonTransparentBridgeDevice;
            if (device != null)
            {
                try
                {
                    device.WriteToDevice(device.Channel, sendBuffer, sendBuffer.Length, -1, abortHandler.getAbortEvent(ref abort));
                }
                finally { abortHandler.releaseAbortEvent(); }
            }
        }

        /// <summary>
        /// Computes the display offset and gain shift for the real-time FFT path and writes them to
        /// the RTSA. Linear or combined results also get a linear multiplier. Returns the dB step
        /// removed from the offset, which is always 0 in linear mode. Offset, scale, impedance and
        /// linear mode come from the real-time config, or from the trigger settings of any other IQ
        /// config.
        /// </summary>
        public double SetRtsaGainCompensation(double RxGainCompensation)
        {
            var sacqRtsConfig = m_Config as SacqRealTimeSAConfig;
            double dConstGainShift = 0.0;
            double offset = 0.0;
            double scale = 0.0;
            double receiverScale = 0.0;
            var inputImpedance = 0.0;
            var linearMode = false;
            var saCombined = false;
            var amodcombined = false;

            if (sacqRtsConfig != null)
            {
                offset = sacqRtsConfig.AmplitudeOffset;
                scale = sacqRtsConfig.AmplitudeScale;
                inputImpedance = sacqRtsConfig.InputImpedance;
                linearMode = sacqRtsConfig.LinearMode;
                saCombined = sacqRtsConfig.IsActive(ActiveResults.SpectrumCombined);
                amodcombined = sacqRtsConfig.IsActive(ActiveResults.RevSpectrumCombined) || sacqRtsConfig.IsActive(ActiveResults.AmodCombined);
            }
            else
            {
                offset = m_Config.TriggerConfig.UserAmplitudeOffset;
                scale = m_Config.TriggerConfig.AmplitudeScale;
                inputImpedance = m_Config.TriggerConfig.InputImpedance;
                linearMode = m_Config.TriggerConfig.LinearMode;
                saCombined = false;
                amodcombined = false;
            }

            // Same receiver scale factor is applied to all FFT elements '
            // (unlike wideband IF, which has different levels for Ch2 depending
            // on rotation state)
            receiverScale = RxGainCompensation;
            receiverScale /= m_ReceiverApi.ReceiverApi.GetCalFilterScaleFactor(); // CustApps calibration accounts for stage gains in Rx. Need to compensate here to produce "uncalibrated" voltage numbers

            // Example: offset 0, receiver scale 1 and 50 ohms give 0 - 60 + 30 + 16.99 + 3 =
            // -10.01 dB.
            var dFTODispOffset = offset - 20 * Math.Log10(receiverScale * 1000) + 30 + 10 * Math.Log10(inputImpedance) + 3;

            var dFTODispOffsetUnscaled = offset - 20 * Math.Log10(receiverScale) + 3;

            // One gain shift step is 20·log10(2), about 6.02 dB.
            var dGainShift = 20 * Math.Log10(2);
            int nGainShiftFactor = 0;

            // From here the unscaled value holds the offset before the dB step is removed. The
            // linear multiplier below uses it.
            dFTODispOffsetUnscaled = dFTODispOffset;
            // A positive log-mode offset is rounded up to a multiple of scale·10/225 and that step
            // is removed. Example: scale 10 gives 0.444 dB steps, so an offset of 1.0 becomes 3
            // steps = 1.333 and leaves -0.333.
            if (dFTODispOffset > 0 && !linearMode)
            {
                dConstGainShift = (int)Math.Ceiling(dFTODispOffset * 225 / (scale * 10)) * (scale * 10) / 225;
                dFTODispOffset -= dConstGainShift;
            }
            // Counts whole 6.02 dB shifts in a negative remainder, truncated toward zero and
            // capped so that gain shift plus window shift stays at most 10. Example: -20 dB gives
            // 3 shifts and leaves about -1.94 dB.
            nGainShiftFactor = (int)(dFTODispOffset / -dGainShift);
            if (nGainShiftFactor + m_ReceiverApi.ReceiverApi.RTSA.WindowShiftFactor > 10)
            {
                nGainShiftFactor = 10 - m_ReceiverApi.ReceiverApi.RTSA.WindowShiftFactor;
            }
            m_ReceiverApi.ReceiverApi.RTSA.GainShiftFactor = nGainShiftFactor;
            dFTODispOffset += dGainShift * nGainShiftFactor;
            // The RTSA converts the remaining dB offset into its own display offset setting.
            m_ReceiverApi.ReceiverApi.RTSA.DisplayOffset = m_ReceiverApi.ReceiverApi.RTSA.AmplitudeOffsetToDisplayOffset(dFTODispOffset);

            // Linear and combined results repeat the shift on the unscaled offset and turn the
            // remainder into a linear multiplier. A non-negative remainder sets the gain shift to
            // 0. Example: a remainder of -1.94 dB gives 10^(1.94/20), about 1.25.
            if (linearMode || saCombined || amodcombined)
            {
                if (dFTODispOffsetUnscaled < 0)
                {
                    nGainShiftFactor = (int)(dFTODispOffsetUnscaled / -dGainShift);
                    if (nGainShiftFactor + m_ReceiverApi.ReceiverApi.RTSA.WindowShiftFactor > 10)
                    {
                        nGainShiftFactor = 10 - m_ReceiverApi.ReceiverApi.RTSA.WindowShiftFactor;
                    }
                    m_ReceiverApi.ReceiverApi.RTSA.GainShiftFactor = nGainShiftFactor;
                    dFTODispOffsetUnscaled += dGainShift * nGainShiftFactor;
                }
                else
                {
                    m_ReceiverApi.ReceiverApi.RTSA.GainShiftFactor = 0;
                }

                // I/Q pairs must be multiplied by a linear value in FPGA
                // Combined SA must be multiplied by a linear value in FPGA
                m_ReceiverApi.ReceiverApi.RTSA.LinearMultiplier = Math.Pow(10, (-dFTODispOffsetUnscaled / 20.0));
                // Linear mode reports no dB step to the caller.
                if (linearMode)
                {
                    dConstGainShift = 0;
                }
            }
            return dConstGainShift;
        }

        /// <summary>
        /// Sends a poll rate and a mask as two 4-byte values after the header. With an abort
        /// handler, the write has no time limit and is skipped if an abort is pending. Without a
        /// handler, the write uses a timeout of 2000.
        /// </summary>
        public void SetRTSAPollRate(uint pollRate, uint pollMask, AbortHandler abortHandler)
        {
            var sendBuffer = new byte[10];

            sendBuffer[0] = 18;
            sendBuffer[1] = 8;
            Buffer.BlockCopy(BitConverter.GetBytes(pollRate), 0, sendBuffer, 2, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(pollMask), 0, sendBuffer, 6, 4);

            var device = m_ReceiverApi.DevicePort.GetDeviceInfo() as NonTransparentBridgeDevice;
            if (device != null)
            {
                if (abortHandler != null)
                {
                    try
                    {
                        var abort = false;
                        var abortEvent = abortHandler.getAbortEvent(ref abort);

                        if (abort == true)
                        {
                            return;
                        }
                        device.WriteToDevice(device.Channel, sendBuffer, 10, -1, abortEvent);
                    }
                    finally { abortHandler.releaseAbortEvent(); }
                }
                else
                {
                    device.WriteToDevice(device.Channel, sendBuffer, 10, 2000);
                }
            }
        }

        /// <summary>
        /// Sets the frequency-mask trigger's displayed bin range, center frequency and amplitude
        /// offset. Single acquisition shows bins 0 to singleDifDisplayFreqBins - 1 with no tuning
        /// correction. In dual acquisition, receiver 1 moves up by the center frequency offset and
        /// any other receiver moves down. Example: 871 bins with edge 0 and center 24 give 25..870
        /// for receiver 1 and 0..844 for the other.
        /// </summary>
        public void SetupFMTFrequencyAndAmplitudeBinOffsets(int whichReceiver,
            int edgeFreqBinsOffset,
            int centerFreqBinsOffset,
            int singleDifDisplayFreqBins,
            double userCenterFrequency,
            double centerFrequencyOffset,
            double userAmplitudeOffset,
            double videoShift,
            bool isDualAcquisition)
        {
            double tuningOffsetCorrection = 0.0d;
            int displayedBinsStart = 0;
            int displayedBinsStop = singleDifDisplayFreqBins - 1; // DisplayedFrequencyBins returns zero-based num Bins
            if (isDualAcquisition)
            {
                tuningOffsetCorrection = -1.0d;
                displayedBinsStart = edgeFreqBinsOffset;
                displayedBinsStop = 868 - centerFreqBinsOffset;
                if (whichReceiver == 1)
                {
                    tuningOffsetCorrection = 1.0d;
                    displayedBinsStart = 1 + centerFreqBinsOffset;
                    displayedBinsStop = singleDifDisplayFreqBins-1 - edgeFreqBinsOffset;
                }
            }
            m_ReceiverApi.ReceiverApi.RTSA.FMTDisplayedBinsStart = displayedBinsStart;
            m_ReceiverApi.ReceiverApi.RTSA.FMTDisplayedBinsStop = displayedBinsStop;
            m_ReceiverApi.ReceiverApi.RTSA.FMTCenterFrequency = userCenterFrequency + (tuningOffsetCorrection * centerFrequencyOffset);
            // We shift the AmplitudeOffset in FMT for both Dual Mode and Single mode.
            m_ReceiverApi.ReceiverApi.RTSA.FMTAmplitudeOffset = userAmplitudeOffset - videoShift;
        }

        /// <summary>
        /// Programs channel 0 for an IQ capture and stores the config. It selects 16-bit samples
        /// when BitPacking32Bits allows, then sets block size, the limited rate, segmented sizes
        /// and timeout, filters and flatness, accumulation, repeat period, display bins and, for IQ
        /// acquisitions, the frequency-mask trigger. Always returns true. The hardware FFT, IQ
        /// stream and real-time overloads call it and then override parts of it.
        /// </summary>
        public bool SetupReceiver(SacqIQConfig config)
        {
            var channel = m_ReceiverApi.ReceiverApi.Channels[0];

            // The ADC over-range event is cleared before setup, so later checks do not report an
            // over-range left over from earlier.
            m_ReceiverApi.ReceiverApi.RxFpga.EventClear.Write((long)(ReceiverEvents.AdcOverRangelEvent));
            SetCurrentConfig(config);

            m_ReceiverApi.ReceiverApi.DigitalInput = m_ReceiverApi.ReceiverApi.AvailableDigitalInputs[1];
            m_ReceiverApi.ReceiverApi.CalFilterAutoScaling = config.CalFilterAutoScaling;
            var dif_cal = m_ReceiverApi.Calibrator as WbdifCalibration;
            if (dif_cal != null)
            {
                dif_cal.ReverseFrequency = config.SpectralInversion;
            }
            channel.OutputDataType = ReceiverChannel.DataTypes.Magnitude;
            // Deep and segmented captures turn automatic data output off; their data is fetched
            // afterwards through ReadData.
            channel.AutoDataOutput = !config.DeepCapture && !config.SegmentedCapture;

            if (BitPacking32Bits(config))
                channel.DataSampleSize = ReceiverChannel.DataSizes.Bits16;
            else
                channel.DataSampleSize = ReceiverChannel.DataSizes.Bits32;

            var requestedSampleRate = RequestedSampleRate(config);
            // Example: 1000 points in dual mode give 756; see LimitAcquiredPoints.
            channel.BlockSize = LimitAcquiredPoints(config);
            channel.BlocksPerCapture = 1;
            // The segmented sizes below convert times to points with the requested rate, not the
            // limited one.
            m_ReceiverApi.SetSampleRate(0, m_ReceiverApi.LimitSampleRate(requestedSampleRate));
            channel.ContinuousMode = false;
            channel.TriggerArmRequired = false;
            channel.Accumulation.Mode = AccumulationModes.On;

            m_ReceiverApi.ReceiverApi.SegmentedCapture.Enabled = config.SegmentedCapture;
            m_ReceiverApi.ReceiverApi.SegmentedCapture.Count = config.SegmentCount;
            m_ReceiverApi.ReceiverApi.SegmentedCapture.PreTrigger = RequestedSegmentedSize(config, SegmentSizeType.PreTriggerLength, requestedSampleRate);
            m_ReceiverApi.ReceiverApi.SegmentedCapture.PostTrigger = RequestedSegmentedSize(config, SegmentSizeType.PostTriggerLength, requestedSampleRate);
            m_ReceiverApi.ReceiverApi.SegmentedCapture.FixedSegmentSize = config.FixedSegmentLength;
            m_ReceiverApi.ReceiverApi.SegmentedCapture.SegmentSize = RequestedSegmentedSize(config, SegmentSizeType.SegmentLength, requestedSampleRate);
            m_ReceiverApi.ReceiverApi.SegmentedCapture.TimeoutInMSec = RequestedSegmentedCaptureTimeoutInMSec(config);

            m_ReceiverApi.ReceiverApi.Options = ReceiverOptions.NoAbort;

            m_ReceiverApi.ChannelFilters(0).SetChannelSettings(config.ChannelFilterAlpha, config.ChannelFilterBandwidth,
                                                                    config.ChannelFilterShape, config.ChannelFilterTapCount,
                                                                    config.ChannelFilterMode, config.ChannelFilterDelay, config.ChannelFilterTaps);
            m_ReceiverApi.ApplyChannelFilter(0);
            // Flatness extension is forced on with the 255 route or a 160e6 flat bandwidth.
            m_ReceiverApi.ApplyFlatness(0, config.ExtendIfFlatness || AlwaysExtendWindow());

            m_ReceiverApi.SetupInputFilter(0);

            // Accumulation takes blocks per capture, mode and trigger period from the config. With
            // accumulation off, the trigger period is 0.
            if (config.AccumulationMode != AccumulationModeEnum.Off)
            {
                channel.BlocksPerCapture = config.AccumulationCount;
                channel.Accumulation.Mode = config.AccumulationMode;
                channel.TriggerPeriod = config.AccumulationPeriod;
            }
            else
            {
                channel.TriggerPeriod = 0;
            }

            if (config.SacqReqType == SacqReqTypes.RepeatedIQAcq)
            {
                var repConfig = (SacqRepeatedIQConfig)config;
                channel.ContinuousMode = true;
                // Repeated acquisition runs continuously, with the retrigger period converted to
                // samples. Example: 1 ms at 100e6 gives 100000.
                channel.TriggerPeriod = (int)(repConfig.FeldsparRetriggerPeriod * channel.SampleRate);
            }

            // Auxiliary routing is disabled except for real-time and IQ stream acquisitions, whose
            // own setups set it.
            if (config.SacqReqType != SacqReqTypes.RealTimeSAAcq && config.SacqReqType != SacqReqTypes.IQStreamAcq)
                m_ReceiverApi.ReceiverApi.AuxiliaryMuxConnections = MuxConnections.DISABLE_ALL;

            // Dual mode fixes 871 bins per IF. Single mode derives the count from the IF bandwidth
            // between the 160 and 255 counts.
            if (config.DualIFSetting == AIFSignalRouteConfig.DualIFConfiguration.Dual)
            {
                channel.DisplayedFrequencyBins = sm_DisplayFrequencyBins255;
            }
            else
            {
                var horizontalDisplayFreqBins = 0;
                var edgeFrequencyBinsOffset = 0;
                ConfigureDisplayFrequencyBins(config.IfBw, channel.SampleRate,
                    sm_DisplayFrequencyBins255, sm_DisplayFrequencyBins160,
                    config.DualIFSetting,
                    out horizontalDisplayFreqBins, out edgeFrequencyBinsOffset);
                channel.DisplayedFrequencyBins = horizontalDisplayFreqBins;
            }

            // SourceIQ FMT
            var rtsa = m_ReceiverApi.ReceiverApi.RTSA;
            // Only IQ acquisitions with a frequency-mask trigger activate the RTSA. Other IQ
            // acquisitions, and every type except real-time, clear its measurements; real-time
            // acquisitions leave them to their own setup.
            if (config.SacqReqType == SacqReqTypes.IQAcq)
            {
                if (rtsa.Available && config.TriggerConfig.TriggerType == TriggerSource.FreqMask)
                {
                    // Gate time of 0.03 s; NumFFTsPerUpdate is the number of FFTs covering it.
                    // Example: 200e6 with 341 overlap points gives 683 points, or 3.415 µs per
                    // FFT, so 8785 FFTs.
                    var gateTime = .03;
                    var overlap = CalculateFFTOverlapPointsForRTSA(m_ReceiverApi.GetSampleRate(0));
                    var freqMaskSetup = config.TriggerConfig.FrequencyMaskTriggerSpecification;

                    rtsa.ActiveMeasurements = MeasurementType.FMT;
                    rtsa.AutoSwapping = false; // Sets the value of the FORCE_FFT_AM bit.  1 means force FMT to get data from AM, 0 allows FMT to get data from FT.
                    rtsa.FrequencyBins = 10;
                    rtsa.AmplitudeBins = 8;
                    rtsa.DisplayMultiplier = rtsa.AmplitudeScaleToDisplayMultiplier(config.TriggerConfig.AmplitudeScale);  //Configure based on units scale

                    rtsa.Window = freqMaskSetup.FFTWindow;
                    rtsa.WindowLength = freqMaskSetup.FFTWindowLength;
                    rtsa.LinearMode = false;  // Linear mode should be off, since we need trace data from the FPGA in log V

                    var sampleRate = m_ReceiverApi.GetSampleRate(0);
                    rtsa.HistogramUpdateRate = gateTime;

                    rtsa.DetectorMode = DetectorModeType.Positive;
                    rtsa.OverlapEnabled = true;
                    rtsa.OverlapPoints = overlap;

                    var fftTimeSpacing = (1024.0 - overlap) / sampleRate;
                    rtsa.NumFFTsPerUpdate = (int)(Math.Ceiling(gateTime / fftTimeSpacing));
                }
                else
                {
                    rtsa.ActiveMeasurements = 0;
                }
            }
            else if (config.SacqReqType != SacqReqTypes.RealTimeSAAcq)
            {
                rtsa.ActiveMeasurements = 0;
            }

            return true;
        }

        /// <summary>
        /// Programs channel 0 to return raw ADC words: half the requested points as 32-bit blocks,
        /// automatic output, ADC-only options, no auxiliary routing and no RTSA. Unlike the IQ
        /// overload, it does not store the config. Returns true.
        /// </summary>
        public bool SetupReceiver(SacqADCConfig config)
        {
            var channel = m_ReceiverApi.ReceiverApi.Channels[0];

            channel.AutoDataOutput = true;
            channel.BlockSize = config.AcquisitionPoints / 2; //we are only acquiring 16bit real samples
            channel.BlocksPerCapture = 1; //max size
            channel.OutputDataType = ReceiverChannel.DataTypes.Magnitude;
            channel.DataSampleSize = ReceiverChannel.DataSizes.Bits32;
            channel.ContinuousMode = false;
            channel.TriggerArmRequired = false;
            channel.Accumulation.Mode = AccumulationModes.On;

            m_ReceiverApi.SetSampleRate(0, RequestedSampleRate(config));

            m_ReceiverApi.ReceiverApi.Options = ReceiverOptions.ADCOnly;
            m_ReceiverApi.ReceiverApi.AuxiliaryMuxConnections = MuxConnections.DISABLE_ALL;
            m_ReceiverApi.ReceiverApi.RTSA.ActiveMeasurements = 0;
            return true;
        }

        /// <summary>
        /// Converts the IQ setup into hardware FFT mode: spectrum output, 256 taps, 512-point
        /// blocks, FME sync scope and a third of the ADC clock rate. The receiver is applied before
        /// the Feldspar mode settings are written. The frequency-domain processor is then enabled,
        /// and the FPGA and Feldspar settings are applied in that order. TurnOffFFTMode reverses
        /// the frequency-domain and sync-scope parts.
        /// </summary>
        public bool SetupReceiver(SacqHardwareFFTConfig config)
        {
            var iqConfig = (SacqIQConfig)config;
            var pass = SetupReceiver(iqConfig);
            // Configure the receiver to interoprete FPGA FFT modules
            m_ReceiverApi.ReceiverApi.Channels[0].OutputDataType = ReceiverChannel.DataTypes.Spectrum;

            // Set the receiver to support FFT block mode
            m_ReceiverApi.ReceiverApi.Channels[0].ChannelFilter.TapCount = 256;
            m_ReceiverApi.ReceiverApi.Channels[0].BlockSize = 512; //number of complex
            m_ReceiverApi.ReceiverApi.Channels[0].BlocksPerCapture = 1; //number of blocks per trigger

            m_ReceiverApi.ReceiverApi.SyncScope = SyncScopes.FME_SCOPE;

            m_ReceiverApi.ReceiverApi.Channels[0].SampleRate = sm_WBDIFAdcClockRate / 3.0;
            m_ReceiverApi.ReceiverApi.Apply();

            m_ReceiverApi.ReceiverApi.Feldspar.ModeA.OutputType = 0; //Pseudo FFT mode
            m_ReceiverApi.ReceiverApi.Feldspar.Ofdm.Offset = 256; //256 point sliding window
            m_ReceiverApi.ReceiverApi.Feldspar.FilterMode2.Function = 2;


            ConfigureFrequencyDomainProcessor(true);
            m_ReceiverApi.ReceiverApi.RxFpga.Apply();
            m_ReceiverApi.ReceiverApi.Feldspar.Apply();

            return pass;
        }

        /// <summary>
        /// SetupReceiver for SacqIQStreamConfig IQStream mode
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public bool SetupReceiver(SacqIQStreamConfig config)
        {
            // Runs the full IQ setup first, then switches channel 0 to FIFO streaming with WB IF1
            // routed to the receiver.
            var iqConfig = (SacqIQConfig)config;
            var pass = SetupReceiver(iqConfig);
            var channel = m_ReceiverApi.ReceiverApi.Channels[0];

            channel.FifoMode = true; //With fifo mode, we stream data as soon as we have a block of data to write
            channel.AutoDataOutput = true; // FIFO requires Auto Data Output

            // Route WBIF1 to the receiver
            m_ReceiverApi.ReceiverApi.AuxiliaryMuxConnections = MuxConnections.WB_IF1_1;
            // A zero stream length streams continuously. Otherwise SetCaptureSize turns the length
            // into block settings.
            if (0 == config.StreamLength)
            {
                channel.ContinuousMode = true;
            }
            else
            {
                channel.ContinuousMode = false;
                SetCaptureSize(0, config.StreamLength);
            }
            return pass;
        }

        /// <summary>
        /// Sets up real-time spectrum acquisition on top of the IQ setup, throwing first if the
        /// FPGA lacks RTSA. Active results decide which RTSA measurements run, whether rotation
        /// (AutoSwapping) is on, and whether overflow histograms are compressed. Later checks can
        /// overwrite flags set by earlier ones. Window, detectors, routing, block sizes, overlap,
        /// FFTs per update and FFT blocking are programmed last.
        /// </summary>
        public bool SetupReceiver(SacqRealTimeSAConfig config)
        {
            var iqConfig = (SacqIQConfig)config;

            if (m_ReceiverApi.ReceiverApi.RTSA.Available == false)
            {
                throw new Exception("DIF FPGA does not support RTSA");
            }

            var pass = SetupReceiver(iqConfig);

            var dualIfConfig = config.DualIFSetting;
            bool rotation = false;
            bool compressHistogram = false;
            MeasurementType rtsaDisplayedBins = 0;

            // Power vs time takes the compression setting from the property. In dual mode it also
            // adds the histogram and turns rotation on.
            if (config.IsActive(ActiveResults.PowerVsTime))
            {
                rtsaDisplayedBins |= MeasurementType.PowerVsTime;
                compressHistogram = m_CompressOverflowHistogram;
                if (dualIfConfig != AIFSignalRouteConfig.DualIFConfiguration.Dual)
                {
                    rotation = false;
                }
                else
                {
                    rtsaDisplayedBins |= MeasurementType.Histogram;
                    rotation = true;
                }
            }

            // Combined spectrum always adds the histogram. Single mode compresses without
            // rotation; dual mode rotates and keeps any compression setting made by earlier
            // checks.
            if (config.IsActive(ActiveResults.SpectrumCombined))
            {
                rtsaDisplayedBins |= MeasurementType.Histogram;
                if (dualIfConfig != AIFSignalRouteConfig.DualIFConfiguration.Dual)
                {
                    // This is special case:		FFT data is required but rotation is not
                    rotation = false;
                    compressHistogram = m_CompressOverflowHistogram;
                }
                else
                {
                    // Dual if is requires FFT recording and rotation
                    rotation = true;
                }
            }

            if (config.IsActive(ActiveResults.RevSpectrumCombined))
            {
                rtsaDisplayedBins |= MeasurementType.Histogram;
                rotation = true;
                compressHistogram = m_CompressOverflowHistogram;
            }

            if (config.IsActive(ActiveResults.AmodCombined) || config.TriggerConfig.TriggerType == TriggerSource.Spectrogram)
            {
                rtsaDisplayedBins |= MeasurementType.Spectrogram;
                rtsaDisplayedBins |= MeasurementType.Histogram;
                rotation = true;
                compressHistogram = m_CompressOverflowHistogram;
            }

            m_ReceiverApi.ReceiverApi.RTSA.AutoSwapping = rotation;

            m_ReceiverApi.ReceiverApi.RTSA.CompressOverflowHistogram = compressHistogram;

            m_ReceiverApi.ReceiverApi.RTSA.ActiveMeasurements = rtsaDisplayedBins;
            m_ReceiverApi.ReceiverApi.RTSA.FrequencyBins = config.HistogramFrequencySize;
            m_ReceiverApi.ReceiverApi.RTSA.AmplitudeBins = config.HistogramMagnitudeSize;

            // Configure based on units scale
            m_ReceiverApi.ReceiverApi.RTSA.DisplayMultiplier = m_ReceiverApi.ReceiverApi.RTSA.AmplitudeScaleToDisplayMultiplier(config.AmplitudeScale);

            var requestedIFBW = config.IfBw;
            // In dual mode each IF covers half the IF bandwidth, so the window is set up for half.
            if (config.DualIFSetting == AIFSignalRouteConfig.DualIFConfiguration.Dual)
                requestedIFBW = config.IfBw / 2.0;

            m_ReceiverApi.ReceiverApi.RTSA.SetupWindow(config.FFTWindow, config.FFTWindowLength, requestedIFBW, config.MaxRBWSetting);
            m_ReceiverApi.ReceiverApi.RTSA.LinearMode = config.LinearMode;
            m_ReceiverApi.ReceiverApi.RTSA.HistogramUpdateRate = config.HistogramUpdateRate;
            m_ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices = (int)config.NumberOfSpectrogramSlicesToCapture;
            m_ReceiverApi.ReceiverApi.RTSA.DetectorMode = GetDetectorMode(config.DetectorMode);
            m_ReceiverApi.ReceiverApi.RTSA.PvtDetectorMode = GetDetectorMode(config.PowerDetectorMode);
            m_ReceiverApi.ReceiverApi.AuxiliaryMuxConnections = MuxConnections.MIXED_DECIMATED;
            m_ReceiverApi.ReceiverApi.Channels[0].BlockSize = 1024;
            // Power vs time runs continuously with 1024-word blocks and unlimited blocks per
            // capture. Other results use one 2048-word block per capture.
            if (config.IsActive(ActiveResults.PowerVsTime))
            {
                m_ReceiverApi.ReceiverApi.Channels[0].BlocksPerCapture = int.MaxValue;
                m_ReceiverApi.ReceiverApi.Channels[0].ContinuousMode = true;
            }
            else
            {
                m_ReceiverApi.ReceiverApi.Channels[0].BlocksPerCapture = 1;
                m_ReceiverApi.ReceiverApi.Channels[0].BlockSize = 2048;
                m_ReceiverApi.ReceiverApi.Channels[0].ContinuousMode = true;
            }
            m_ReceiverApi.ReceiverApi.RTSA.OverlapEnabled = config.FFTOverlapEnabled;
            m_ReceiverApi.ReceiverApi.RTSA.OverlapPoints = config.FFTOverlapPoints;

            // With AM combined or a spectrogram trigger, FFT count, overlap and samples per bin
            // come from the config. Otherwise the FFTs per update are those covering the update
            // rate.
            if (config.IsActive(ActiveResults.AmodCombined) || config.TriggerConfig.TriggerType == TriggerSource.Spectrogram)
            {
                m_ReceiverApi.ReceiverApi.RTSA.NumFFTsPerUpdate = (int)config.NumPvTSpectrogramFFTs;
                m_ReceiverApi.ReceiverApi.RTSA.OverlapPoints = (int)config.PvTFFTOverlap;
                m_ReceiverApi.ReceiverApi.RTSA.PvTSamplesPerBin = (int)config.PvTSamplesPerBin;
            }
            else
            {
                var fftTimeSpacing = (1024.0 - config.FFTOverlapPoints) / m_ReceiverApi.GetSampleRate(0);
                m_ReceiverApi.ReceiverApi.RTSA.NumFFTsPerUpdate = (int)Math.Ceiling(config.HistogramUpdateRate / fftTimeSpacing);
            }

            // Starting from FPGA revision 24, RTSA has a new capability of turning off data blocking for FFTs.  To avoid any
            // potential conflicts with FMT we will only turn it on for wide IF bandwidths.
            if (!PathModelOptions.Instance.IsOption("RT2") && config.IfBw > sm_RT1SwitchOverBandWidth)
            {
                m_ReceiverApi.ReceiverApi.RTSA.FFTBlockingEnabled = true;
            }
            else
            {
                m_ReceiverApi.ReceiverApi.RTSA.FFTBlockingEnabled = false;
            }

            return pass;
        }

        /// <summary>
        /// Clears the stored PvT trigger location, applies pending settings when asked, then starts
        /// the receiver.
        /// </summary>
        public void Start(bool doApply)
        {
            m_ReceiverApi.ReceiverApi.RTSA.PvTTriggerLocation = null;
            if ((m_ReceiverApi != null) && (m_ReceiverApi.ReceiverApi != null))
            {
                if (doApply)
                    m_ReceiverApi.ReceiverApi.Apply();
                m_ReceiverApi.ReceiverApi.Start();
            }
        }

        /// <summary>
        /// Clears the segmented-capture event, then asks the hardware to start segmented capture
        /// I/O for numSegments segments. The request is skipped if an abort is pending.
        /// </summary>
        public void StartSegmentedCaptureIO(int numSegments, AbortHandler abortHandler)
        {
            var sendBuffer = new byte[6];
            var abort = false;

            m_ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.SegmentedCaptureEvent);
            sendBuffer[0] = 20;
            sendBuffer[1] = 4;
            Buffer.BlockCopy(BitConverter.GetBytes(numSegments), 0, sendBuffer, 2, 4);
            var device = m_ReceiverApi.DevicePort.GetDeviceInfo() as NonTransparentBridgeDevice;

            if (device != null)
            {
                try
                {
                    var abortEvent = abortHandler.getAbortEvent(ref abort);
                    if (abort == true)
                    {
                        return;
                    }
                    device.WriteToDevice(device.Channel, sendBuffer, sendBuffer.Length, -1, abortEvent);
                }
                finally { abortHandler.releaseAbortEvent(); }
            }
        }

        /// <summary>
        /// Sends a bare two-byte stop request with a write timeout of 2000. VerifySegmentsComplete
        /// calls it before counting segments.
        /// </summary>
        public void StopSegmentedCaptureIO()
        {
            var sendBuffer = new byte[2];
            sendBuffer[0] = 21;
            sendBuffer[1] = 0;

            var device = m_ReceiverApi.DevicePort.GetDeviceInfo() as NonTransparentBridgeDevice;
            if (device != null)
            {
                device.WriteToDevice(device.Channel, sendBuffer, 2, 2000);
            }
        }

        /// <summary>
        /// Starts spectrogram capture I/O. The 18-byte request carries total slices, slices to
        /// capture, capture offset and the slice update rate in microseconds; for example, 0.03 s
        /// becomes 30000. Asking to capture more slices than exist sends 0 instead.
        /// </summary>
        public void StartRTSASpectrogramIO(uint numberOfSpectrogramSlices, uint numberOfSpectrogramSlicesToCapture, long captureOffset, double sliceUpdateRate, AbortHandler abortHandler)
        {
            var sendBuffer = new byte[18];
            var abort = false;
            var span = (uint)(sliceUpdateRate / 1e-6);

            if (numberOfSpectrogramSlicesToCapture > numberOfSpectrogramSlices)
                numberOfSpectrogramSlicesToCapture = 0;

            sendBuffer[0] = 8;
            sendBuffer[1] = 16;
            Buffer.BlockCopy(BitConverter.GetBytes(numberOfSpectrogramSlices), 0, sendBuffer, 2, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(numberOfSpectrogramSlicesToCapture), 0, sendBuffer, 6, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(captureOffset), 0, sendBuffer, 10, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(span), 0, sendBuffer, 14, 4);

            var device = m_ReceiverApi.DevicePort.GetDeviceInfo() as NonTransparentBridgeDevice;
            if (device != null)
            {
                try
                {
                    var abortEvent = abortHandler.getAbortEvent(ref abort);
                    if (abort == true)
                    {
                        return;
                    }
                    device.WriteToDevice(device.Channel, sendBuffer, sendBuffer.Length, -1, abortEvent);
                }
                finally { abortHandler.releaseAbortEvent(); }
            }
        }

        public void Stop()
        {
            if (m_ReceiverApi != null)
            {
                m_ReceiverApi.ReceiverApi.Stop();
            }
        }

        /// <summary>
        /// Sends a two-byte stop request with a write timeout of 2000.
        /// </summary>
        public void StopRTSASpectrogramIO()
        {
            var sendBuffer = new byte[2];
            sendBuffer[0] = 9;
            sendBuffer[1] = 0;

            var device = m_ReceiverApi.DevicePort.GetDeviceInfo() as NonTransparentBridgeDevice;
            if (device != null)
            {
                device.WriteToDevice(device.Channel, sendBuffer, sendBuffer.Length, 2000);
            }
        }

        /// <summary>
        /// Reverses the hardware FFT setup by disabling the frequency-domain processor and
        /// restoring the standard sync scope.
        /// </summary>
        public void TurnOffFFTMode()
        {
            ConfigureFrequencyDomainProcessor(false);
            m_ReceiverApi.ReceiverApi.SyncScope = SyncScopes.STANDARD;
        }
        /// <summary>
        /// Waits for a deep or segmented capture to finish and builds its capture info. Bit 0 of
        /// pending tracks channel 0 and bit 1 tracks channel 1 when that channel is enabled; the
        /// loop runs until both are clear. Segmented mode then counts segments through
        /// VerifySegmentsComplete, while contiguous mode succeeds directly. Any exception makes the
        /// method return false and leaves CurrentCaptureInfo unchanged.
        /// </summary>
        public bool VerifyCaptureComplete(AbortHandler abortHandler)
        {
            var endResult = false;
            var abort = false;
            var info = new DeepCaptureInfo();

            if (m_ReceiverApi != null)
            {
                try
                {
                    uint mask = (uint)ReceiverEvents.CaptureCompleteEvent;
                    uint pending = 1U;
                    info.IFType = IFTypes.Wideband;
                    // Capture size is block size times blocks per capture. Example: 4096 × 4 gives
                    // 16384.
                    info.CaptureSize[0] = m_ReceiverApi.ReceiverApi.Channels[0].BlockSize * m_ReceiverApi.ReceiverApi.Channels[0].BlocksPerCapture;

                    if (m_ReceiverApi.ReceiverApi.Channels[1].InputDataSelect != ReceiverChannel.DataSelection.Disabled)
                    {
                        mask |= (uint)ReceiverEvents.Channel1DataEvent;
                        pending |= 1U << 1;
                        info.ActiveChannels = 2;
                        info.CaptureSize[1] = m_ReceiverApi.ReceiverApi.Channels[1].BlockSize * m_ReceiverApi.ReceiverApi.Channels[1].BlocksPerCapture;
                    }
                    else
                    {
                        info.ActiveChannels = 1;
                    }
                    // We need to check the segmented capture event only 
                    // if we're in Segmented mode.  The only reason we need to do this is to
                    // make sure the last sample is delivered on channel 0
                    if (m_ReceiverApi.ReceiverApi.SegmentedCapture.Enabled == true)
                    {
                        mask |= (uint)ReceiverEvents.SegmentedCaptureDoneEvent;
                    }

                    while (pending != 0)
                    {
                        int waitTimeOut = -1;

                        // Each wait is bounded only in segmented mode with a positive timeout;
                        // otherwise -1 is passed.
                        if (m_ReceiverApi.ReceiverApi.SegmentedCapture.Enabled == true)
                        {
                            if (m_ReceiverApi.ReceiverApi.SegmentedCapture.TimeoutInMSec > 0)
                            {
                                waitTimeOut = m_ReceiverApi.ReceiverApi.SegmentedCapture.TimeoutInMSec;
                            }
                        }
                        try
                        {
                            // The event returned clears its pending bit. The segmented-done event
                            // clears the same bit as capture complete.
                            var captureEvent = m_ReceiverApi.ReceiverApi.WaitForEvent((ReceiverEvents)mask, waitTimeOut, abortHandler.getAbortEvent(ref abort));
                            switch (captureEvent)
                            {
                                case ReceiverEvents.SegmentedCaptureDoneEvent:
                                case ReceiverEvents.CaptureCompleteEvent:
                                    pending &= ~1U;
                                    break;
                                case ReceiverEvents.Channel1DataEvent:
                                    pending &= ~(1U << 1);
                                    break;
                            }
                        }
                        catch (Agilent.CommonBaseband.HWControl.TimeoutException)
                        {
                            // On timeout, segmented mode also stops capture on the FPGA. The wait
                            // ends either way.
                            if (m_ReceiverApi.ReceiverApi.SegmentedCapture.Enabled == true)
                            {
                                StopSegmentedCaptureOnRxFpga();
                            }
                            pending = 0;
                        }
                    }

                    if (m_ReceiverApi.ReceiverApi.SegmentedCapture.Enabled == true)
                    {
                        endResult = VerifySegmentsComplete(abortHandler, ref info);
                    }
                    else
                    {
                        endResult = true;  // Always return  'true' for continguous capture mode
                    }

                    // Stored only after the wait completes, so an exception skips it.
                    CurrentCaptureInfo = info;
                }
                catch (Agilent.CommonBaseband.HWControl.AbortException) { }
                catch { }
                finally { abortHandler.releaseAbortEvent(); }
            }
            return endResult;
        }

        private void StopSegmentedCaptureOnRxFpga()
        {
            // Need to pulse the FPGA bit to stop segmented capture in the AWAIT_TRIGGER state.
            // We need to do this because the capture may be timing out in the AWAIT_NEW_SEGMENT
            // or COLLECT_SEGMENT states, and we don't want the FPGA to continue capture segments
            // if a trigger event comes in later.
            m_ReceiverApi.ReceiverApi.RxFpga.SegmentedCaptureControl.StopCapture = 1;
            m_ReceiverApi.ReceiverApi.RxFpga.SegmentedCaptureControl.Apply();
            m_ReceiverApi.ReceiverApi.RxFpga.SegmentedCaptureControl.StopCapture = 0;
            m_ReceiverApi.ReceiverApi.RxFpga.SegmentedCaptureControl.Apply();
        }

        /// <summary>
        /// Finishes segmented capture info. It records the trigger sizes, waits briefly for the
        /// segmented-capture event, pauses unless aborted, stops segmented I/O, and polls the
        /// segment count. It then walks back from the last segment to one with a nonzero trigger
        /// count, which sets the channel 0 size and the segment count. Returns true unless an abort
        /// was pending at the start.
        /// </summary>
        private bool VerifySegmentsComplete(AbortHandler abortHandler, ref DeepCaptureInfo capInfo)
        {
            var endResult = true;
            var numSegs = -1;
            var info = new SegmentedCaptureInfo();
            info.CopyFrom(capInfo);
            info.PostTriggerSize = m_ReceiverApi.ReceiverApi.SegmentedCapture.PostTrigger;
            info.PreTriggerSize = m_ReceiverApi.ReceiverApi.SegmentedCapture.PreTrigger;

            try
            {
                var abort = false;
                var abortEvent = abortHandler.getAbortEvent(ref abort);
                if (abort == true)
                {
                    return false;
                }
                try
                {
                    // Waits with a timeout argument of 1; a timeout here is expected and ignored.
                    m_ReceiverApi.ReceiverApi.WaitForEvent((ReceiverEvents)((uint)ReceiverEvents.SegmentedCaptureEvent), 1, abortEvent);
                }
                catch (Agilent.CommonBaseband.HWControl.TimeoutException)
                {

                }
            }
            finally { abortHandler.releaseAbortEvent(); }

            if (!abortHandler.abortRequested())
            {
                m_ReceiverApi.ReceiverApi.IOPort.Wait(1000);                        // Allow IIC drivers to finish
            }

            StopSegmentedCaptureIO();

            // Polls until the count is known. A result of -1 means no reply was read.
            for (; !abortHandler.abortRequested() && numSegs == -1; numSegs = NumSegmentsCaptured(abortHandler)) { }

            if (numSegs > 0)
            {
                for (var i = 0; i < 1; i++)
                {
                    var segs = new List<IQSegmentResult>();
                    segs.Add(new IQSegmentResult());
                    long numTriggers = 0;

                    // Example: with 5 segments whose last two have no trigger, indexes 4 and 3 are
                    // read with zero triggers and index 2 has triggers, so 3 segments are
                    // reported.
                    do
                    {
                        numSegs -= 1;
                        GetSegmentInfo(segs, numSegs, abortHandler);
                        numTriggers = segs[0].TriggerAssertionCount;
                    } while (!abortHandler.abortRequested() && (numSegs > 0 && numTriggers == 0));

                    // Channel 0 size is the found segment's deassertion point plus the
                    // post-trigger size plus one.
                    info.CaptureSize[0] = segs[0].TriggerDeassertionPoint + m_ReceiverApi.ReceiverApi.SegmentedCapture.PostTrigger + 1;
                    // If even the first segment has no trigger, 0 segments are reported.
                    info.CaptureSize[2] = (numTriggers > 0) ? (numSegs + 1) : 0;
                }
            }
            else
            {
                info.CaptureSize[0] = 0;
                info.CaptureSize[2] = 0;
            }

            capInfo = info;

            return endResult;
        }

        /// <summary>
        /// Asks the hardware how many segments were captured, reading the reply into the request
        /// buffer. Returns -1 with no bridge device, a pending abort or an unsuccessful read.
        /// </summary>
        private int NumSegmentsCaptured(AbortHandler abortHandler)
        {
            int numSegs = -1;

            var sendBuffer = new byte[6];
            var abort = false;
            sendBuffer[0] = 22;
            sendBuffer[1] = 4;
            var device = m_ReceiverApi.DevicePort.GetDeviceInfo() as NonTransparentBridgeDevice;

            if (device != null)
            {
                try
                {
                    var abortEvent = abortHandler.getAbortEvent(ref abort);
                    if (abort == true)
                    {
                        return -1;
                    }

                    device.WriteToDevice(device.Channel, sendBuffer, 6, -1, abortEvent);
                    if (device.ReadFromDevice(device.Channel, sendBuffer, 4, -1, abortEvent))
                    {
                        numSegs = BitConverter.ToInt32(sendBuffer, 0);
                    }
                }
                finally { abortHandler.releaseAbortEvent(); }
            }

            return numSegs;
        }

        /// <summary>
        /// Reads descriptors for results.Count segments, starting at segment index offset. One
        /// request is sent, then all descriptors are read as one block on data channel 2 and split
        /// by the first result's buffer size. A null or empty list returns true without a request,
        /// and a pending abort returns false.
        /// </summary>
        public bool GetSegmentInfo(IList<IQSegmentResult> results, int offset, AbortHandler abortHandler)
        {
            var pass = true;

            if (results == null || results.Count == 0)
                return true;

            var sendBuffer = new byte[10];
            var abort = false;
            sendBuffer[0] = 23;
            sendBuffer[1] = 8;
            Buffer.BlockCopy(BitConverter.GetBytes(offset), 0, sendBuffer, 2, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(results.Count), 0, sendBuffer, 6, 4);

            var device = m_ReceiverApi.DevicePort.GetDeviceInfo() as NonTransparentBridgeDevice;

            if (device != null)
            {
                try
                {
                    var abortEvent = abortHandler.getAbortEvent(ref abort);
                    if (abort == true)
                    {
                        return false;
                    }
                    device.WriteToDevice(device.Channel, sendBuffer, 10, -1, abortEvent);

                    // The request buffer is replaced by a reply buffer sized to the count times
                    // the descriptor size.
                    sendBuffer = new byte[results.Count * results[0].BufferSize()];
                    var bytesToRead = sendBuffer.Length;
                    var dataChannel = 2;
                    device.ReadData(dataChannel, new ArraySegment<byte>(sendBuffer), bytesToRead, -1, abortEvent);

                    var offs = 0;
                    var blockSize = results[0].BufferSize();

                    foreach (var result in results)
                    {
                        result.CopyFrom(sendBuffer, offs);
                        offs += blockSize;
                    }
                }
                finally { abortHandler.releaseAbortEvent(); }
            }

            return pass;
        }

        /// <summary>
        /// Sends a wait request carrying msTimeout. The write uses a timeout of 2000, and no reply
        /// is read.
        /// </summary>
        public void WaitForRTSASpectrogramIO(uint msTimeout)
        {
            var sendBuffer = new byte[6];

            sendBuffer[0] = 19;
            sendBuffer[1] = 4;
            Buffer.BlockCopy(BitConverter.GetBytes(msTimeout), 0, sendBuffer, 2, 4);

            var device = m_ReceiverApi.DevicePort.GetDeviceInfo() as NonTransparentBridgeDevice;
            if (device != null)
            {
                device.WriteToDevice(device.Channel, sendBuffer, sendBuffer.Length, 2000);
            }
        }

        /// <summary>
        /// Blocks until the receiver's trigger event. Returns false if an abort comes before or
        /// during the wait, true otherwise.
        /// </summary>
        public bool WaitForRTSATrigger(AbortHandler abort)
        {
            bool abrt = false;
            try
            {
                var abortEvent = abort.getAbortEvent(ref abrt);
                if (abrt == true)
                {
                    return false;
                }

                if (!abort.abortRequested())
                {
                    ReceiverApi.ReceiverApi.WaitForEvent(ReceiverEvents.TriggerEvent, -1, abortEvent);
                }
            }
            catch (Agilent.CommonBaseband.HWControl.AbortException)
            {
                return false;
            }
            finally { abort.releaseAbortEvent(); }
            return true;
        }

        /// <summary>
        /// True only when the bound wideband route is the 255 variant, and false when no route was
        /// bound.
        /// </summary>
        private bool AifIs255()
        {
            bool ret = false;
            if (m_WideBandAifSignalRoute is Aif255SignalRoute)
                ret = true;

            return ret;
        }

        private bool AlwaysExtendWindow()
        {
            return AifIs255() || this.m_ReceiverApi.FlatBandwidth == 160e6;
        }

        /// <summary>
        /// Automatic overlap is the share of 1024 points the sandbox clock has beyond the sample
        /// rate. Example: a clock of 300e6 and a rate of 200e6 give 1024 × 100/300 = 341.33,
        /// floored to 341. Equal rates give 0.
        /// </summary>
        private int CalculateFFTOverlapPointsForRTSA(double sampleRate)
        {
            var pointsPerFFT = 1024.0 * (m_ReceiverApi.FpgaSandboxClockRate - sampleRate) / m_ReceiverApi.FpgaSandboxClockRate;
            return (int)Math.Floor(pointsPerFFT);
        }

        /// <summary>
        /// Shortest signal every FFT fully covers: (window + points per FFT - 1) / rate. Example:
        /// window 1024 with 683 points at 200e6 gives 1706 / 200e6 = 8.53 µs. Without the RT2
        /// option and above 170e6 IF bandwidth, the points are multiplied by 5 first. A zero rate
        /// returns 0.
        /// </summary>
        private double CalculateMinSignalDurationForFullPOIInRTSA(int fftWindowLength,
            double  pointsPerFFT,
            double  sampleRate, double ifBW)
        {
            double minSignalDuration = 0;

            if (sampleRate != 0)
            {
                if (!PathModelOptions.Instance.IsOption("RT2"))
                {
                    // With FFT data blocking turned off for wide IF bandwidths, fewer FFTs are computed per sample.
                    if (ifBW > sm_RT1SwitchOverBandWidth)
                    {
                        pointsPerFFT *= 5;
                    }
                }
                minSignalDuration = (fftWindowLength + pointsPerFFT - 1) / sampleRate;
            }

            return minSignalDuration;
        }

        private bool CheckADCOverloadBits()
        {
            bool ret = false;
            if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
            {
                m_ReceiverApi.ReceiverApi.RxFpga.Event.Read();
                ret = m_ReceiverApi.ReceiverApi.RxFpga.Event.AdcIOverRange == 1;
                if (ret)
                {
                    m_ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.AdcOverRangelEvent);
                }
            }
            return ret;
        }

        /// <summary>
        /// Configures the display frequency bins based on the measurement IF Bw. 
        /// In dual IF mode the display frequency bins is actually the SingleDifDisplayFreqBins
        /// </summary>
        /// <param name="ifBW">Measurement IFBw</param>
        /// <param name="singleDifSampleRate">ADC sample rate of one IQ</param>
        /// <param name="maxBins">Maximum display freq bins which should be added to measurement settings</param>
        /// <param name="minBins">Minimum display freq bins which should be added to measurement settings</param>
        /// <param name="dualConfig">Dual config</param>
        /// <param name="displayFreqBins">Display frequency bins which should be addedd to measurement settings</param>
        /// <param name="edgeFreqBinsOffset">Edge freq bins ofset back to the callee</param>
        /// <returns>IF Bw covered by the display frequency bins</returns>
        private double ConfigureDisplayFrequencyBins(double ifBW, double singleDifSampleRate,
            int maxBins, int minBins,
            AIFSignalRouteConfig.DualIFConfiguration dualConfig,
            out int displayFreqBins, out int edgeFreqBinsOffset)
        {
            var bw = ifBW;
            var actualIfBw = ifBW;
            var actualSingleDifIfBw = 0.0;
            // Bin width is the per-IF rate divided by 1024. Example: 250e6 gives 244140.625 Hz.
            var binBW = singleDifSampleRate / 1024.0;
            int curDisplateFreqBins;
            // A zero IF bandwidth is replaced by the derived actual bandwidth before counting
            // bins.
            if (actualIfBw == 0)
            {
                actualIfBw = CalculateActualIFBW(ifBW, singleDifSampleRate, dualConfig, out actualSingleDifIfBw);
            }
            edgeFreqBinsOffset = 0;
            curDisplateFreqBins = (int)Math.Ceiling(actualIfBw / binBW);

            if (minBins > maxBins) minBins = maxBins;

            // The count is capped at maxBins. Below the cap, maxBins minus an even difference is
            // kept so the edge offsets are equal on both sides. Example: 100e6 at 250e6 needs 410
            // bins; with a maximum of 871, the difference 461 becomes 460, giving 411 bins, an
            // edge offset of 230 and a returned bandwidth of about 100.34e6.
            if (curDisplateFreqBins >= maxBins)
            {
                displayFreqBins = maxBins;
            }
            else
            {
                var diff = maxBins - curDisplateFreqBins;
                if ((diff % 2) != 0) diff -= 1;
                if (diff < 0) diff = 0;
                displayFreqBins = maxBins - diff;
                edgeFreqBinsOffset = diff / 2;
            }
            bw = displayFreqBins * binBW;

            return bw;
        }

        /// <summary>
        /// Enabling writes filter, selector, marker and fixed coefficient values to the
        /// frequency-domain register object; disabling clears its control value. Callers apply the
        /// FPGA afterwards.
        /// </summary>
        private void ConfigureFrequencyDomainProcessor(bool enable)
        {
            if (enable)
            {
                m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.FiltEn = 1;
                m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.MagSel = 0;
                m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.MuxSel = 1;
                m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.RstMrk0 = 0;
                m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.RstMrk1 = 0;

                var c = new int[] { -127213, 85746, -105906, 73629 };
                m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.C0 = c[0];
                m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.C1 = c[1];
                m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.C2 = c[2];
                m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.C3 = c[3];
            }
            else
            {
                m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.Ctrl = 0;
            }
        }

        /// <summary>
        /// Maps the config detector to the hardware detector. Any value not listed maps to
        /// Positive.
        /// </summary>
        private DetectorModeType GetDetectorMode(DetectorMode mode)
        {
            var detectorType = DetectorModeType.Positive;

            switch (mode)
            {
                case DetectorMode.Positive:
                    detectorType = DetectorModeType.Positive;
                    break;
                case DetectorMode.Average:
                    detectorType = DetectorModeType.Average;
                    break;
                case DetectorMode.Negative:
                    detectorType = DetectorModeType.Negative;
                    break;
                case DetectorMode.RMS:
                    detectorType = DetectorModeType.RMS;
                    break;
            }
            return detectorType;
        }

        /// <summary>
        /// Center offset removed from both sides of the dual maximum: 96 for window 32, 16 for
        /// window 64, and otherwise 24 below 480e6 IF bandwidth or 0 at or above it. Example:
        /// window 64 gives 1739 - 32 = 1707 bins.
        /// </summary>
        private int GetMaxFreqBinsAndCenterFreqBinsOffsetBasedOnFFTWindow(int fftWindowLength, double ifBw, out int centerFreqBinsOffset)
        {
            var freqBins = sm_DisplayFrequencyBins510;
            switch (fftWindowLength)
            {
                case 32:
                    centerFreqBinsOffset = 96;
                    break;
                case 64:
                    centerFreqBinsOffset = 16;
                    break;
                case 128:
                case 256:
                case 512:
                case 1024:
                default:
                    if (ifBw < 480e6)
                    {
                        centerFreqBinsOffset = 96 / 4;
                    }
                    else
                    {
                        centerFreqBinsOffset = 0;
                    }
                    break;
            }
            freqBins -= 2 * centerFreqBinsOffset;

            return freqBins;

        }

        /// <summary>
        /// Resets and initialises the receiver FPGA and memory; skipped for simulated hardware or a
        /// receiver API that is not instantiated. It issues reset commands with 10 ms pauses, sets
        /// up the memory controller before passing its size to the receiver, then initialises the
        /// FPGA and sets ADC and route control bits. Finally it applies defaults, selects Feldspar
        /// input with the configured center frequency on channel 0, and disables channel 1.
        /// </summary>
        private void InitHardware()
        {
            if ((m_ReceiverApi.ReceiverApi != null) && (this.SimulatedHardware == false))
            {
                m_ReceiverApi.ReceiverApi.RxFpga.Command.Value = 0x6000000; // Hardware reset command
                m_ReceiverApi.ReceiverApi.RxFpga.Command.Apply();

                // Set up LMX2531 registers to set PLL LO to 260 MHz (ADC mode)
                if (m_ReceiverApi.PLLLVDSLatch != null && m_ReceiverApi.PLLLVDSLatch.Bound)
                    m_ReceiverApi.PLLLVDSLatch.Set(0xE0E6);

                Thread.Sleep(10);
                m_ReceiverApi.ReceiverApi.RxFpga.Command.Value = 0x8800000; // Software reset command
                m_ReceiverApi.ReceiverApi.RxFpga.Command.Apply();
                Thread.Sleep(10);

                m_ReceiverApi.ReceiverApi.RxFpga.Command.Value = 1 << 0x1d; // Start segmented capture await trigger mode
                m_ReceiverApi.ReceiverApi.RxFpga.Command.Apply();
                Agilent.CommonBaseband.HWControl.RxFpga.SetMemoryDelay(m_ReceiverApi.DevicePort, 0, -25);
                m_ReceiverApi.ReceiverApi.RxFpga.Command.Value = 0x0A; // Update DDC
                m_ReceiverApi.ReceiverApi.RxFpga.Command.Apply();

                if (m_FeldsparWBDIFMemoryController != null)
                {
                    m_FeldsparWBDIFMemoryController.SetupMemoryController();
                    m_FeldsparWBDIFMemoryController.InitMemCtrl(m_ReceiverApi.ReceiverApi.RxFpga.HaveCapability(RxFpga.Capability.MEMORY_PINGPONG));
                }
                m_ReceiverApi.ReceiverApi.SetMemorySize((int)m_FeldsparWBDIFMemoryController.AvailableMemoryInMegaBytes);

                RxFpga.Initialize(m_ReceiverApi.ReceiverApi.IOPort, HardwareType.Wideband);
                // Only the 255 route sets the ADC15Bit control bit; both marker bits are cleared
                // on every route.
                if (AifIs255())
                    m_ReceiverApi.ReceiverApi.RxFpga.Control.ADC15Bit = 1;

                m_ReceiverApi.ReceiverApi.RxFpga.Control.AIF255Mark0 = 0;
                m_ReceiverApi.ReceiverApi.RxFpga.Control.AIF255Mark1 = 0;
                m_ReceiverApi.ReceiverApi.RxFpga.Control.Apply();

                m_ReceiverApi.ReceiverApi.Stop();
                // Apply default settings.
                m_ReceiverApi.ReceiverApi.Apply();
                m_ReceiverApi.ReceiverApi.Stop();

                m_ReceiverApi.ReceiverApi.Channels[0].InputDataSelect = ReceiverChannel.DataSelection.Feldspar;

                m_ReceiverApi.ReceiverApi.Channels[0].CenterFrequency = CenterFrequency;
                m_ReceiverApi.ReceiverApi.Channels[1].InputDataSelect = ReceiverChannel.DataSelection.Disabled;

                // We need memory controller ready before we can apply the settings
                m_ReceiverApi.ReceiverApi.Apply(true);
            }
        }

        /// <summary>
        /// Synchronises the trigger time counter. With the SOURCEIQ_TIME capability a tick spans
        /// InputSampleRate / 10e6 clocks, so an input rate of 400e6 gives 40; otherwise a tick is
        /// one clock. It runs a short auto-triggered capture that reads the time, starts, waits up
        /// to 100 for data, ignores a failed wait, forces a trigger, sets the time and stops.
        /// Channel 0 is left with 1024-point blocks and auto trigger.
        /// </summary>
        private void InitTriggerTimer()
        {
            if ((m_ReceiverApi.ReceiverApi != null) && (this.SimulatedHardware == false))
            {
                if (m_ReceiverApi.ReceiverApi.RxFpga.HaveCapability(RxFpga.Capability.SOURCEIQ_TIME))
                {
                    m_ReceiverApi.ReceiverApi.RxFpga.TrigTime.ClocksPerTick = (int)(m_ReceiverApi.ReceiverApi.Channels[0].InputSampleRate / 10e6);
                }
                else
                {
                    m_ReceiverApi.ReceiverApi.RxFpga.TrigTime.ClocksPerTick = 1;
                }

                m_ReceiverApi.ReceiverApi.Stop();
                m_ReceiverApi.ReceiverApi.Channels[0].TriggerSource = ReceiverChannel.TriggerSources.AutoTrigger;
                m_ReceiverApi.ReceiverApi.Channels[0].BlockSize = 1024;
                m_ReceiverApi.ReceiverApi.Channels[0].AutoDataOutput = false;
                m_ReceiverApi.ReceiverApi.Apply();
                m_ReceiverApi.ReceiverApi.RxFpga.TrigTime.ReadTime();
                m_ReceiverApi.ReceiverApi.Start();
                try { m_ReceiverApi.ReceiverApi.WaitForEvent(ReceiverEvents.Channel0DataEvent, 100); } catch { }
                m_ReceiverApi.ReceiverApi.Trigger();
                m_ReceiverApi.ReceiverApi.RxFpga.TrigTime.SetTime();
                m_ReceiverApi.ReceiverApi.Stop();
            }
        }

        /// <summary>
        /// Point count for channel 0. Dual mode halves the request, adds 256 and keeps at least
        /// 512. With packing, odd counts are rounded up to even, and zero becomes 2. Example: dual
        /// 1000 gives 756, dual 200 gives 512, and single 1001 with packing gives 1002.
        /// </summary>
        private int LimitAcquiredPoints(SacqIQConfig config)
        {
            var points = config.AcquisitionPoints;

            if (config.DualIFSetting == AIFSignalRouteConfig.DualIFConfiguration.Dual)
            {
                // measurement hardware has not (yet) been designed to operate in pass-through mode (e.g. without FFT) in Dual Ch mode
                points = points / 2 + 256;
                if (points < 512)
                    points = 512;
            }

            if (BitPacking32Bits(config) && points % 2 != 0)
                points = points + 1;

            if (points == 0)
                points = 2;

            return points;
        }

        /// <summary>
        /// Tells the hardware that a slice range of one result type has been read. Start slice,
        /// count and result type are sent as 4-byte values after the header.
        /// </summary>
        private void MarkRTSAData(long sliceNumber, uint numSlices, RTSAResultType which, AbortHandler abort)
        {
            var sendBuffer = new byte[14];
            var abrt = false;
            var toWhich = which;
            sendBuffer[0] = 12;
            sendBuffer[1] = 12;
            Buffer.BlockCopy(BitConverter.GetBytes(sliceNumber), 0, sendBuffer, 2, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(numSlices), 0, sendBuffer, 6, 4);
            Buffer.BlockCopy(BitConverter.GetBytes((uint)toWhich), 0, sendBuffer, 10, 4);

            var device = m_ReceiverApi.DevicePort.GetDeviceInfo() as NonTransparentBridgeDevice;
            try
            {
                var abortEvent = abort.getAbortEvent(ref abrt);
                device.WriteToDevice(device.Channel, sendBuffer, sendBuffer.Length, -1, abortEvent);
            }
            finally { abort.releaseAbortEvent(); }
        }

        /// <summary>
        /// An explicit point count wins. Otherwise the time is converted at sampleRate and rounded
        /// up; for example, 2.5 µs at 100e6 gives 250.
        /// </summary>
        private int RequestedSegmentedSize(SacqIQConfig config, SegmentSizeType which, double sampleRate)
        {
            var pointCount = 0;
            switch (which)
            {
                case SegmentSizeType.PreTriggerLength:
                    if (config.SegmentPreTriggerPoints != 0)
                    {
                        pointCount = config.SegmentPreTriggerPoints;
                    }
                    else
                    {
                        pointCount = (int)Math.Ceiling(config.SegmentPreTriggerTime * sampleRate);
                    }
                    break;
                case SegmentSizeType.PostTriggerLength:
                    if (config.SegmentPostTriggerPoints != 0)
                    {
                        pointCount = config.SegmentPostTriggerPoints;
                    }
                    else
                    {
                        pointCount = (int)Math.Ceiling(config.SegmentPostTriggerTime * sampleRate);
                    }
                    break;
                case SegmentSizeType.SegmentLength:
                    if (config.SegmentLengthPoints != 0)
                    {
                        pointCount = config.SegmentLengthPoints;
                    }
                    else
                    {
                        pointCount = (int)Math.Ceiling(config.SegmentLengthTime * sampleRate);
                    }
                    break;
            }
            return pointCount;
        }

        /// <summary>
        /// Converts seconds to milliseconds, rounded up, and saturates at Int32.MaxValue from the
        /// first value that would no longer fit. Zero or negative gives -1, which leaves
        /// VerifyCaptureComplete's wait at its default. Example: 2.5 s gives 2500.
        /// </summary>
        private int RequestedSegmentedCaptureTimeoutInMSec(SacqIQConfig config)
        {
            var timeoutInMS = -1;

            if (config.SegmentTimeout > 0)
            {
                if (config.SegmentTimeout < 2147483.646)
                {
                    timeoutInMS = (int)Math.Ceiling((config.SegmentTimeout) * 1000);
                }
                else
                {
                    timeoutInMS = Int32.MaxValue;
                }
            }

            return timeoutInMS;
        }

        /// <summary>
        /// Determine the single IF sample rate requested by the configuration.
        /// In Dual IF mode each IF gets half of the requested rate.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        private double RequestedSampleRate(SacqBaseConfig config)
        {
            // Dual mode halves the rate. Real-time and frequency-mask configs with a window
            // shorter than 64 then force the full sandbox clock rate.
            var adcConfig = config as SacqADCConfig;
            var iqConfig = config as SacqIQConfig;
            var rtsaConfig = config as SacqRealTimeSAConfig;
            double acquisitionRate;
            double sampleRate = 1.0 ;
            var force1x = false;

            if (config.DualIFSetting == AIFSignalRouteConfig.DualIFConfiguration.Dual)
            {
                sampleRate = 0.5;

                if (rtsaConfig != null || (iqConfig != null && iqConfig.TriggerConfig.TriggerType == TriggerSource.FreqMask))
                {
                    var windowLength = 1024;
                    if (rtsaConfig != null)
                    {
                        windowLength = rtsaConfig.FFTWindowLength;
                    }
                    else if (iqConfig.TriggerConfig.FrequencyMaskTriggerSpecification != null)
                    {
                        windowLength = iqConfig.TriggerConfig.FrequencyMaskTriggerSpecification.FFTWindowLength;
                    }
                    if (windowLength < sm_FFTWindowLengthSampleRateLimit)
                    {
                        // Short FFT windows need the full FPGA rate
                        force1x = true;
                    }
                }
            }

            // ADC configs take the ADC rate. Otherwise the choice is, in order: the forced full
            // rate; IF bandwidth × 1.25 × factor, capped at the sandbox clock; factor divided by
            // sample time; or 1.0. Example: a 100e6 IF bandwidth gives 125e6 in single mode or
            // 62.5e6 in dual mode, and a sample time of 10 ns gives 100e6 in single mode.
            if (adcConfig != null)
            {
                acquisitionRate = m_ReceiverApi.AdcSampleRate;
            }
            else
            {
                if (force1x)
                {
                    acquisitionRate = m_ReceiverApi.FpgaSandboxClockRate;
                }
                else if (config.IfBw > 0) // this is the case where user entered value through SCPI
                {
                    acquisitionRate = Math.Min(m_ReceiverApi.FpgaSandboxClockRate, (config.IfBw * m_OverSampleRatio) * sampleRate);  // dual = 0.5 * actualIFBW 
                }
                else if (config.SampleTime > 0) // this is the case where user entered IQ Rate value through SCPI
                {
                    acquisitionRate = sampleRate / config.SampleTime; // actual sampling rate will be determined by querying IF BW after PreviewSetup
                }
                else // Use Full span (IFBW == 0) 
                {
                    acquisitionRate = 1.0; // avoid devide by zero error
                }

                // Limit device sampling rate to driver memory characteristics in Accumulator Mode
                if (iqConfig != null &&
                    iqConfig.AccumulationMode != AccumulationModeEnum.Off &&
                    acquisitionRate > m_MaxRamAccumulatorRate &&
                    iqConfig.AcquisitionPoints > 2048)
                {
                    acquisitionRate = m_MaxRamAccumulatorRate;
                }
            }

            return acquisitionRate;
        }

        /// <summary>
        /// Returns the combined IF bandwidth and sets the per-IF value. A nonzero request is split
        /// in two in dual mode. A zero request takes the calibrator's flat bandwidth at the maximum
        /// sample rate, or the rate divided by 1.25 otherwise (200e6 gives 160e6), and dual mode
        /// doubles it.
        /// </summary>
        private double CalculateActualIFBW(double requestedIFBW, double singleDifSampleRate, AIFSignalRouteConfig.DualIFConfiguration dualConfig, out double singleDifIFBW)
        {
            var ifBW = requestedIFBW;
            if (dualConfig == AIFSignalRouteConfig.DualIFConfiguration.Dual)
            {
                if (requestedIFBW == 0)
                {
                    if (singleDifSampleRate == m_ReceiverApi.MaxSampleRate)
                    {
                        var cal = this.m_ReceiverApi.Calibrator as WbdifCalibration;
                        singleDifIFBW = cal.GetFlatBw();
                    }
                    else
                        singleDifIFBW = singleDifSampleRate / m_OverSampleRatio;
                    ifBW = 2 * singleDifIFBW;
                }
                else
                {
                    singleDifIFBW = requestedIFBW / 2;
                }
            }
            else if (requestedIFBW == 0)
            {
                if (singleDifSampleRate == m_ReceiverApi.MaxSampleRate)
                {
                    var cal = this.m_ReceiverApi.Calibrator as WbdifCalibration;
                    singleDifIFBW = cal.GetFlatBw();
                }
                else
                    singleDifIFBW = singleDifSampleRate / m_OverSampleRatio;
                ifBW = singleDifIFBW;
            }
            else
            {
                singleDifIFBW = requestedIFBW;
            }
            return ifBW;
        }

        /// <summary>
        /// Limits the requested per-IF rate through the wrapper; dual mode returns twice that as
        /// the combined rate. Example: 62.5e6 per IF gives 125e6.
        /// </summary>
        private double CalculateActualSampleRate(SacqBaseConfig config, out double singleDifSampleRate)
        {
            double acquistionRate = 0;
            if (config.DualIFSetting == AIFSignalRouteConfig.DualIFConfiguration.Dual)
            {
                singleDifSampleRate = m_ReceiverApi.LimitSampleRate(RequestedSampleRate(config));
                acquistionRate = singleDifSampleRate * 2;
            }
            else
            {
                singleDifSampleRate = m_ReceiverApi.LimitSampleRate(RequestedSampleRate(config));
                acquistionRate = singleDifSampleRate;
            }

            return acquistionRate;
        }

        private void SetCaptureSize(int channel, long length)
        {
            // If we're only using one block, then no matter what we do, it will allow length to
            // be long.MaxValue.  We can't actually capture that much, but we can force
            // more than one block by finding the next integer that is the square root of length
            // and capture a "square" number of samples (numBlocksPerCapture == size of blocks).

            if (length < int.MaxValue)
            {
                m_ReceiverApi.ReceiverApi.Channels[channel].BlockSize = (int)length;
                m_ReceiverApi.ReceiverApi.Channels[channel].BlocksPerCapture = 1;
            }
            else
            {
                // Example: 3e9 gives a square root of 54772.26, which becomes 54773 after adding
                // one and truncating, so 54773² ≈ 3.00008e9 samples are captured.
                var squareSide = (long)(Math.Sqrt(length) + 1);   // Bumping it by one guarantees we capture at least the requested number of samples
                m_ReceiverApi.ReceiverApi.Channels[channel].BlocksPerCapture = (int)squareSide;
                m_ReceiverApi.ReceiverApi.Channels[channel].BlockSize = (int)squareSide;
            }
        }

        private void SetCurrentConfig(SacqIQConfig arg)
        {
            m_Config = arg;
        }

        /// <summary>
        /// Values sent as the result type in MarkRTSAData requests.
        /// </summary>
        private enum RTSAResultType
        {
            Spectrogram = 0,
            PvT = 1
        }

        /// <summary>
        /// Selects which config field RequestedSegmentedSize converts to points.
        /// </summary>
        private enum SegmentSizeType
        {
            SegmentLength,
            PreTriggerLength,
            PostTriggerLength
        }

    }
}
