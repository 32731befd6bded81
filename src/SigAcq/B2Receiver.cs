/*
 * Wraps the receiver on a baseband IQ acquisition bus. It binds hardware objects from a
 * HardwareManager, brings up the FPGA, clocks, memory and PLLs in a fixed order, programs each
 * receiver channel from a SacqBBIQConfig, arms captures and reads samples into caller buffers.
 * Bind must run before Init, and Init runs InitHardware before InitApi. SetupReceiver stores the
 * config and fills m_EnabledChannels; ApplySetup and the read methods then depend on both. The 16-
 * or 32-bit sample size chosen in SetupReceiver decides the even-length rounding later done by
 * StartDataOutput and ReadData.
 */
using System;
using System.Linq;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.AlignData;
using Agilent.PhysicsServices;
using Agilent.Common.MemoryManager;
using Agilent.Physics.Logging;
using Agilent.Physics;
using Agilent.Physics.Servo;
using System.Diagnostics;
using System.Xml.Serialization;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.BBIQ;
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{    /// <summary>
    /// Receiver API wrapper class for Sig Acq Bus B2
    /// </summary>
    /// 
    public class B2Receiver : LogicalMeasHW
    {
        //-----Fields section-----
        //
        // Properties defining several parameters used to access the hardware
        //
        const Int32 sm_B2MaxBlockSize = 4000000;
        const Int32 sm_B2MinBlockSize = 1;
        const double sm_B2MaxSampleRate = 100.0e6;
        const double sm_B2MinSampleRate = 10.0;
        /// <summary>
        /// The center frequency range is symmetric around zero at half the maximum sample rate:
        /// 100e6 / 2 gives a range of -50e6 to +50e6.
        /// </summary>
        const double sm_B2MaxCenterFrequency = sm_B2MaxSampleRate / 2.0;
        const double sm_B2MinCenterFrequency = -sm_B2MaxCenterFrequency;
        const double sm_B2MaxInputLevelVp = 1.0;
        /// <summary>
        /// Init uses this as the ceiling for the CalADCModeBW entry of the HWCapabilities cal file.
        /// </summary>
        const double sm_B2MaxOneChBW = 40.0e6;

        /// <summary>
        /// Set by Bind through an `as` cast, so it stays null when the hardware manager has no
        /// matching object. Most methods check it and its inner ReceiverApi before touching
        /// hardware.
        /// </summary>
        private ReceiverApiWrapper m_ReceiverApi = null;
        private B2ClockDistribution m_B2ClockDistribution = null;
        private BBIQPllLockStatus m_PllLockStatus = null;
        private B2MemoryController m_B2MemoryController = null;
        private StatusReporter m_StatusReporter = null;
        private SacqBBIQConfig m_Config;
        private int m_AvailableChannels = 0;
        /// <summary>
        /// InitApi sizes this to the channel count, and SetupReceiverInput sets each entry.
        /// ApplySetup reads it to decide which capture-start pulses to send. It is null until
        /// InitApi has run with a receiver API present.
        /// </summary>
        private bool[] m_EnabledChannels;
        private bool m_Dither = false;

        public static Int32 MaxBlockSize { get { return sm_B2MaxBlockSize; } }
        public static Int32 MinBlockSize { get { return sm_B2MinBlockSize; } }
        public static double MaxSampleClockRate { get { return sm_B2MaxSampleRate; } }
        public static double MinSampleClockRate { get { return sm_B2MinSampleRate; } }
        public static double MaxCenterFrequency { get { return sm_B2MaxCenterFrequency; } }
        public static double MinCenterFrequency { get { return sm_B2MinCenterFrequency; } }
        public static double MaxInputLevelVp { get { return sm_B2MaxInputLevelVp; } }
        public static double MaxOneChBW { get { return sm_B2MaxOneChBW; } }
        public B2Receiver() : base() { }

        /// <summary>
        /// Reading it returns the cached flag, not a hardware readback.
        /// </summary>
        public bool Dither
        {
            get
            {
                return m_Dither;
            }
            set
            {
                // A write reaches hardware only when the value changes, or when m_sync is true.
                // Init sets m_sync so that assigning false still writes the register, even though
                // m_Dither already starts as false.
                if ((value != m_Dither) || m_sync)
                {
                    m_Dither = value;

                    if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
                    {
                        if (m_Dither)
                        {
                            m_ReceiverApi.ReceiverApi.RxFpga.Adc.DitherCtrl = 1;
                        }
                        else
                        {
                            m_ReceiverApi.ReceiverApi.RxFpga.Adc.DitherCtrl = 0;
                        }
                        // DitherCtrl is set to 1 or 0 first, and then Apply(true) is called so the
                        // new setting is sent. Without a bound receiver API, only the cached flag
                        // changes.
                        m_ReceiverApi.ReceiverApi.RxFpga.Adc.Apply(true);
                    }
                }
            }
        }
        public SacqBBIQConfig CurrentConfig { get { return m_Config; } }
        public int AvailableChannels { get { return m_AvailableChannels; } }
        /// <summary>
        /// This returns the internal array itself, so a caller that changes elements changes what
        /// ApplySetup sees.
        /// </summary>
        public bool[] EnabledChannels { get { return m_EnabledChannels; } }

        /// <summary>
        /// Link logical objects to the hardware for Bus B2
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Each lookup is by name with an `as` cast. An unknown name or a different type leaves
            // that field null rather than throwing.
            m_ReceiverApi = hwMgr.GetHardware("BBIQReceiverApiWrapper") as ReceiverApiWrapper;
            m_PllLockStatus = hwMgr.GetHardware("BBIQPllLockStatus") as BBIQPllLockStatus;
            m_B2ClockDistribution = hwMgr.GetHardware("BBIQClockDistribution") as B2ClockDistribution;
            m_B2MemoryController = hwMgr.GetHardware("B2MemoryController") as B2MemoryController;

            // The status reporter is the shared singleton that InitHardware uses to report PLL
            // unlocks.
            m_StatusReporter = StatusReporter.Instance;
        }
        /// <summary>
        /// Sets hardware values to default at instrument startup before starting the SAU
        /// </summary>
        public override void Init()
        {
            // m_sync must be true before the Dither assignment below, so the dither register is
            // written at startup whatever the cached value is.
            m_sync = true;
            // InitHardware runs first because it may create ReceiverApi, which InitApi needs. If
            // InitHardware throws on a PLL lock failure, InitApi and the cal file step do not run.
            InitHardware();
            InitApi();
            Dither = false;

            //Set adc config if there are cal numbers for higher bandwidth
            HwCapabilitiesCalFile calFile = AlignDataFactory.Instance.GetCalFile("HWCapabilities") as HwCapabilitiesCalFile;
            // The cal file value is only ever lowered. For example, 80e6 is overwritten with 40e6,
            // while 30e6 is left as it is. A missing cal file skips the step.
            if (calFile != null)
                if (calFile[HwCapabilitiesCalFile.HwCapabilitiesColumn.CalADCModeBW] > MaxOneChBW)
                    calFile[HwCapabilitiesCalFile.HwCapabilitiesColumn.CalADCModeBW] = MaxOneChBW;

            m_sync = false;
        }
        /// <summary>
        /// Initialize the hardware
        /// </summary>
        public void InitHardware()
        {
            // Hardware setup stops here when the bound wrapper reports invalid hardware.
            if (m_ReceiverApi != null)
            {
                if (!m_ReceiverApi.ValidHardware)
                    return;
            }

            if (m_B2ClockDistribution != null)
            {
                m_B2ClockDistribution.Initialize();
            }

            // 1024 MB is the default when no memory controller is bound. Otherwise the controller
            // is set up and initialized before its available size is read, and that size replaces
            // the default.
            UInt32 availableMemMB = 1024;

            if (m_B2MemoryController != null)
            {
                m_B2MemoryController.SetupMemoryController();
                m_B2MemoryController.InitMemCtrl();
                availableMemMB = (UInt32)m_B2MemoryController.AvailableMemoryInMegaBytes;
            }

            m_ReceiverApi.MemorySizeMB = availableMemMB;

            // The calibrator and the receiver API are created only when missing, so a second
            // InitHardware call reuses the existing objects.
            if (m_ReceiverApi.Calibrator == null)
            {
                m_ReceiverApi.Calibrator = new BbiqCalibration();
            }

            if (m_ReceiverApi.ReceiverApi == null)
            {
                m_ReceiverApi.InstantiateReceiverApi(HardwareType.B2);
            }

            if (m_ReceiverApi.ReceiverApi != null)
            {
                // initialize the fpga
                m_ReceiverApi.ReceiverApi.RxFpga.Initialize();

                // These fixed Wait calls sit between the FPGA initialize, reset and command steps,
                // so each step is given time before the next write.
                m_ReceiverApi.Wait(200);

                // Unresets the main processor bus and the freerun PLL
                m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(RxFpga.CommandRegister.Bits.BBIQFpgaResetDeassert);
                m_ReceiverApi.Wait(100);

                // apply setting to the mainframe.
                if (m_ReceiverApi.PLLLVDSLatch != null)
                {
                    // The latch value is written only when the latch object exists and is bound.
                    // Otherwise this step is skipped silently.
                    if (m_ReceiverApi.PLLLVDSLatch.Bound)
                    {
                        m_ReceiverApi.PLLLVDSLatch.Set(0xC1C6);
                    }
                }

                // wait for feldspar to lock
                bool success = false;
                // The loop polls up to 2500 times, with Wait(100) before each read. result stays 0
                // when the lock status object is missing or unbound, so that case always ends in
                // the unlock report and exception below. A read of exactly 1 counts as locked.
                for (int k = 0; k < 2500; k++)
                {
                    int result = 0;
                    m_ReceiverApi.Wait(100);
                    if (m_PllLockStatus != null && m_PllLockStatus.FeldsparLvdsPllLockStatus != null)
                    {
                        if (m_PllLockStatus.FeldsparLvdsPllLockStatus.Bound)
                        {
                            m_PllLockStatus.FeldsparLvdsPllLockStatus.Get(ref result);
                        }
                    }

                    if (result == 1)
                    {
                        success = true;
                        break;
                    }
                }

                // The unlock is reported to the status reporter before the throw, so the status is
                // recorded even though the exception ends Init.
                if (!success)
                {
                    m_StatusReporter.SetBBIQFeldsparLvdsPllUnlock();
                    throw new Exception("BBIQ Feldspar LVDS PLL failed to lock");
                }

                // The command writes go in this order, with waits between them. The FPGA lock poll
                // below follows the write that combines OverRangeEnable, AdcAuxBitsEnable and
                // MemOscPllResetDeassert.
                m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(RxFpga.CommandRegister.Bits.AdcTClkPllResetAssert);
                m_ReceiverApi.Wait(100);

                // deassert fpga pss pll reset, assert memory pss pll reset
                m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(RxFpga.CommandRegister.Bits.OverRangeEnable
                                                             | RxFpga.CommandRegister.Bits.AdcAuxBitsEnable
                                                             | RxFpga.CommandRegister.Bits.MemOscPllResetDeassert);

                // wait for fpga to lock
                success = false;
                // This is the same bounded poll as above, against the FPGA LVDS lock status
                // object, with the same rule that a missing or unbound object never reports lock.
                for (int k = 0; k < 2500; k++)
                {
                    int result = 0;
                    m_ReceiverApi.Wait(100);
                    if (m_PllLockStatus != null && m_PllLockStatus.FpgaLvdsPllLockStatus != null)
                    {
                        if (m_PllLockStatus.FpgaLvdsPllLockStatus.Bound)
                        {
                            m_PllLockStatus.FpgaLvdsPllLockStatus.Get(ref result);
                        }
                    }

                    if (result == 1)
                    {
                        success = true;
                        break;
                    }
                }

                if (!success)
                {
                    m_StatusReporter.SetBBIQFpgaPllUnlock();
                    throw new Exception("BBIQ FPGA PLL failed to lock");
                }

                // run clock eye test, if it fails use this as defaults
                m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(RxFpga.CommandRegister.Bits.MemErrorEnable);
                int dataWindow;
                int controlWindow;
                int addrWindow;
                // Only the boolean result is used here. The fixed SetMemoryDelay call runs only
                // when the clock eye search returns false.
                if (!Agilent.CommonBaseband.HWControl.RxFpga.FindMemoryClockEye(m_ReceiverApi.ReceiverApi.IOPort, null, out dataWindow, out controlWindow, out addrWindow))
                {
                    Agilent.CommonBaseband.HWControl.RxFpga.SetMemoryDelay(m_ReceiverApi.ReceiverApi.IOPort, 0, -40);
                }

                // initialize in the OFF state
                m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(RxFpga.CommandRegister.RxOffChA | RxFpga.CommandRegister.RxOffChB);
                // The all-ones mask clears every event bit. unchecked is needed because 0xFFFFFFFF
                // is a uint literal above int.MaxValue, and the cast would otherwise fail to
                // compile.
                m_ReceiverApi.ReceiverApi.RxFpga.EventClear.Write(unchecked((int)0xFFFFFFFF));

                m_ReceiverApi.Wait(100);
            }
        }
        /// <summary>
        /// Initialize the IBBIQReciever instance
        /// </summary>
        public void InitApi()
        {
            if (m_ReceiverApi != null)
            {
                if (m_ReceiverApi.ReceiverApi != null)
                {
                    // The channel count comes from the receiver API and bounds every per-channel
                    // loop in this class. The new bool array starts all false, and SetupReceiver
                    // later sets its entries.
                    m_AvailableChannels = m_ReceiverApi.ReceiverApi.Channels.Length;
                    m_EnabledChannels = new bool[m_AvailableChannels];

                    //Setup the IBBIQReceiver parameters
                    m_ReceiverApi.ReceiverApi.Reset();
                    m_ReceiverApi.ReceiverApi.Configuration = Receiver.Configurations.Channel;
                    m_ReceiverApi.ReceiverApi.DigitalInput = Receiver.DigitalInputs.Off;
                    for (int i = 0; i < AvailableChannels; i++)
                    {
                        // By default only channel 0 takes input (MeasurementCaptureA); all other
                        // channels are set to Off.
                        if (i == 0)
                            m_ReceiverApi.ReceiverApi.Channels[i].InputDataSelect = ReceiverChannel.DataSelection.MeasurementCaptureA;
                        else
                            m_ReceiverApi.ReceiverApi.Channels[i].InputDataSelect = ReceiverChannel.DataSelection.Off;

                        m_ReceiverApi.ReceiverApi.Channels[i].InputFilter.Shape = Filter.FilterShapes.BypassSOI;
                        m_ReceiverApi.ReceiverApi.Channels[i].BlockSize = 1024;
                        m_ReceiverApi.ReceiverApi.Channels[i].BlocksPerCapture = 1;
                        m_ReceiverApi.ReceiverApi.Channels[i].InputSampleRate = MaxSampleClockRate;
                        m_ReceiverApi.ReceiverApi.Channels[i].SampleRate = MaxSampleClockRate;
                        m_ReceiverApi.ReceiverApi.Channels[i].CenterFrequency = 0;
                        m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Alpha = 0.2;
                        m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Bandwidth = 0.8;
                        m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Shape = Filter.FilterShapes.BypassSOI;
                        m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.TapCount = 256;
                        m_ReceiverApi.ReceiverApi.Channels[i].OutputDataType = ReceiverChannel.DataTypes.ComplexFixed16;
                        m_ReceiverApi.ReceiverApi.Channels[i].TriggerSource = ReceiverChannel.TriggerSources.Auto;
                    }
                    // Apply sends the defaults, and Stop then leaves the receiver idle until Start
                    // or ApplySetup is called.
                    m_ReceiverApi.ReceiverApi.Apply();
                    m_ReceiverApi.ReceiverApi.Stop();
                }
            }
        }

        /// <summary>
        /// The receiver is stopped before the 100 MHz clock is disabled. The clock step is skipped
        /// when no clock distribution object was bound.
        /// </summary>
        public void ShutDownHardware()
        {
            Stop();
            if (m_B2ClockDistribution != null)
                m_B2ClockDistribution.Disable100MHzClock();
        }

        /// <summary>
        /// Returns false without touching hardware when there is no receiver API, or when the
        /// config has fewer channel entries than AvailableChannels. Config entries beyond
        /// AvailableChannels are ignored.
        /// </summary>
        public bool SetupReceiver(SacqBBIQConfig config)
        {
            bool result = false;

            if (m_ReceiverApi != null)
            {
                if (m_ReceiverApi.ReceiverApi != null)
                {

                    if (AvailableChannels <= config.ReceiverChannelConfigArray.Length)
                    {
                        // reset event registers
                        m_ReceiverApi.ReceiverApi.RxFpga.EventClear.Write(RxFpga.EventRegister.Bits.CaptureCompleteA
                            | RxFpga.EventRegister.Bits.CaptureCompleteB);

                        // The config is stored first. GetData, DataRead and DataReadFloat later
                        // read the DeepCapture flag and gain compensation from it, so they depend
                        // on this call having run.
                        SetCurrentConfig(config);

                        m_ReceiverApi.ReceiverApi.Configuration = Receiver.Configurations.Channel;
                        m_ReceiverApi.ReceiverApi.DigitalInput = Receiver.DigitalInputs.Off;

                        for (int i = 0; i < AvailableChannels; i++)
                        {
                            // SetupReceiverInput also updates m_EnabledChannels[i] for this
                            // channel.
                            SetupReceiverInput(config.ReceiverChannelConfigArray[i].ChannelDataInput, i);
                            // The sample rate is limited before the block size is computed,
                            // because LimitAcquiredPoints and BitPacking32Bits test the limited
                            // rate. With AdcDirect set, every channel runs at 100e6.
                            m_ReceiverApi.ReceiverApi.Channels[i].SampleRate = LimitSampleRate(config.ReceiverChannelConfigArray[i].SampleRate, config.AdcDirect);
                            m_ReceiverApi.ReceiverApi.Channels[i].InputSampleRate = MaxSampleClockRate;
                            m_ReceiverApi.ReceiverApi.Channels[i].InputFilter.Shape = Filter.FilterShapes.BypassSOI;
                            m_ReceiverApi.ReceiverApi.Channels[i].BlockSize = LimitAcquiredPoints(config.ReceiverChannelConfigArray[i], m_ReceiverApi.ReceiverApi.Channels[i].SampleRate);
                            m_ReceiverApi.ReceiverApi.Channels[i].BlocksPerCapture = config.ReceiverChannelConfigArray[i].BlocksPerCapture;
                            m_ReceiverApi.ReceiverApi.Channels[i].CenterFrequency = config.ReceiverChannelConfigArray[i].CenterFrequency;
                            m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Alpha = config.ReceiverChannelConfigArray[i].ChannelFilterAlpha;
                            m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Bandwidth = config.ReceiverChannelConfigArray[i].ChannelFilterBandwidth;
                            m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Shape = ReceiverApiWrapper.GetFilterShapeSetting(config.ReceiverChannelConfigArray[i].ChannelFilterShape);
                            m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.TapCount = config.ReceiverChannelConfigArray[i].ChannelFilterTapCount;
                            m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Mode = config.ReceiverChannelConfigArray[i].ChannelFilterMode;
                            // A User shape takes both its delay and its taps from the config.
                            // Other shapes, except Off, get a delay of half the tap count using
                            // integer division, so 256 taps give 128 and 255 give 127. Off leaves
                            // the delay unchanged.
                            if (config.ReceiverChannelConfigArray[i].ChannelFilterShape == ChannelFilterShapeEnum.User)
                            {
                                m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Delay = config.ReceiverChannelConfigArray[i].ChannelFilterDelay;
                                m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.SetCustomFilterTaps(config.ReceiverChannelConfigArray[i].ChannelFilterTaps);
                            }
                            else if (config.ReceiverChannelConfigArray[i].ChannelFilterShape != ChannelFilterShapeEnum.Off)
                            {
                                m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Delay = m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.TapCount / 2;
                            }
                            SetupReceiverOutput(config.ReceiverChannelConfigArray[i].OutputDataType, i);
                            // The sample size defaults to 32 bits and switches to 16 bits only
                            // when BitPacking32Bits returns true. StartDataOutput and ReadData pad
                            // odd lengths based on this choice.
                            m_ReceiverApi.ReceiverApi.Channels[i].DataSampleSize = ReceiverChannel.DataSizes.Size32;
                            if (BitPacking32Bits(config.ReceiverChannelConfigArray[i], m_ReceiverApi.ReceiverApi.Channels[i].SampleRate))
                            {
                                m_ReceiverApi.ReceiverApi.Channels[i].DataSampleSize = ReceiverChannel.DataSizes.Size16;
                            }
                            // Deep-capture channels have automatic output turned off. GetData then
                            // only waits for capture complete, and samples are fetched later
                            // through StartDataOutput and the read methods.
                            m_ReceiverApi.ReceiverApi.Channels[i].AutoDataOutput = !config.ReceiverChannelConfigArray[i].DeepCapture;
                        }

                        // ADC-direct mode sets the receiver option here and also forces the
                        // maximum sample rate through LimitSampleRate above.
                        if (config.AdcDirect)
                            m_ReceiverApi.ReceiverApi.Options = ReceiverOptions.Adc;
                        else
                            m_ReceiverApi.ReceiverApi.Options = ReceiverOptions.Off;


                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true without doing anything when SynchUpReceiver is false. Any exception from
        /// Apply or from the pulses is swallowed and reported as false. m_EnabledChannels must
        /// already have been sized by InitApi.
        /// </summary>
        public bool ApplySetup(SacqBBIQConfig config)
        {
            bool result = false;

            if (m_ReceiverApi != null)
            {
                if (m_ReceiverApi.ReceiverApi != null)
                {
                    try
                    {
                        // Because this branch runs only when SynchUpReceiver is true, Apply always
                        // receives true here.
                        if (config.SynchUpReceiver)
                        {
                            // new synchup with new receiver api
                            m_ReceiverApi.ReceiverApi.Apply(config.SynchUpReceiver);
                            // Start the async trigger if the hold off = 0.
                            // We don't need to issue the start command when the hold off is not zero. In that case
                            // the hardware will auto-start after the holdoff period.
                            for (int i = 0; i < m_EnabledChannels.Length; i++)
                            {
                                // Index 0 pulses the channel A start, and any other enabled index
                                // pulses the channel B start.
                                if (m_EnabledChannels[i] == true && config.TriggerConfig.TriggerHoldoff == 0)
                                {
                                    if (i == 0)
                                        m_ReceiverApi.ReceiverApi.RxFpga.Control.Pulse(RxFpga.ControlRegister.Bits.CaptureChAStart);
                                    else
                                        m_ReceiverApi.ReceiverApi.RxFpga.Control.Pulse(RxFpga.ControlRegister.Bits.CaptureChBStart);
                                }
                            }
                        }
                    
                        result = true;
                    }
                    catch (Exception)
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Start and Stop do nothing when no receiver API is bound.
        /// </summary>
        public void Start()
        {
            if (m_ReceiverApi != null)
            {
                if (m_ReceiverApi.ReceiverApi != null)
                    m_ReceiverApi.ReceiverApi.Start();
            }
        }

        public void Stop()
        {
            if (m_ReceiverApi != null)
            {
                if (m_ReceiverApi.ReceiverApi != null)
                    m_ReceiverApi.ReceiverApi.Stop();
            }
        }

        /// <summary>
        /// A deep-capture channel only waits for capture complete and fills no buffer. Any other
        /// channel reads into the caller's buffer segment at its Offset and Length. SetupReceiver
        /// must have stored a config, since CurrentConfig is indexed by channel here.
        /// </summary>
        public bool GetData(int channel, SacqReceiverChannelResult output, AbortHandler abortHandler)
        {
            bool result = false;
	        if(m_ReceiverApi != null)
            {
		        if(m_ReceiverApi.ReceiverApi != null)
                {
			        if( CurrentConfig.ReceiverChannelConfigArray[ channel ].DeepCapture )
			        {
				        result = VerifyCaptureComplete(channel, abortHandler);
			        }
			        else
			        {
                        bool overload = false;

                        bool wasAborted = false;
                        try
                        {
                            // The driver port context covers only the GetData call. The finally
                            // block below releases the abort event whether the read returns,
                            // aborts or throws.
                            using (new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                            {
                                switch (output.ReceiverSignal.Data.DataType)
                                {
                                    case DataType.Double:
                                        {
                                            ArraySegment<double> Buffer = new ArraySegment<double>((double[])output.ReceiverSignal.Data.Buffer, 
                                                                                                   output.ReceiverSignal.Data.Offset, 
                                                                                                   output.ReceiverSignal.Data.Length);
                                            m_ReceiverApi.ReceiverApi.GetData(channel, Buffer, out overload, CurrentConfig.ReceiverChannelConfigArray[channel].GainCompensation, -1, abortHandler.getAbortEvent(ref wasAborted));
                                        } 
                                        break;
                                    case DataType.Float:
                                        {
                                            ArraySegment<float> Buffer = new ArraySegment<float>((float[])output.ReceiverSignal.Data.Buffer, 
                                                                                                 output.ReceiverSignal.Data.Offset, 
                                                                                                 output.ReceiverSignal.Data.Length);
                                            m_ReceiverApi.ReceiverApi.GetData(channel, Buffer, out overload, CurrentConfig.ReceiverChannelConfigArray[channel].GainCompensation, -1, abortHandler.getAbortEvent(ref wasAborted));
                                        }
                                        break;
                                    default:
                                        // This exception is not caught in this method. The abort
                                        // event is still released, and the exception then reaches
                                        // the caller.
                                        throw new Exception("B2Receiver::GetData() - Signal buffer data type is unsupported. Use double or float");
                                }
                            	
                            }
                        }
                        finally
                        {
                            // release abort handler
                            abortHandler.releaseAbortEvent();
                        }
				
				        // After an abort, output is left untouched and the method returns false.
				        if ( !wasAborted )
                        {
					        // For a 100e6 sample rate, the period is 1 / 100e6 = 1e-8. A zero rate
					        // would give double infinity rather than an exception.
					        output.ReceiverSignal.SamplePeriod = 1.0 / output.SampleRate;
					        output.OverLoadDetected = overload;
					        result = true;
				        }
				        
			        }
		        }
	        }
            return result;
        }

        public Int32 StartDataOutput(int channel, Int32 offset, Int32 length)
        {
            // Only 16-bit channels are padded. An odd length of 1001 becomes 1002, while 32-bit
            // channels and even lengths pass through unchanged. The returned length tells the
            // caller how many samples were actually requested.
            Int32 modifiedLength = length;
            // Checking for a data sample size of 16 bits and the length is odd.
            if (modifiedLength % 2 != 0 && m_ReceiverApi.ReceiverApi.Channels[channel].DataSampleSize == ReceiverChannel.DataSizes.Size16)
            {
                modifiedLength += 1;
            }
            m_ReceiverApi.ReceiverApi.StartDataOutput(channel, offset, modifiedLength);
            return modifiedLength;
        }
        /// <summary>
        /// Reads into the whole buffer using the channel's gain compensation from the stored
        /// config. The abort event is released even if GetData throws, and any exception reaches
        /// the caller.
        /// </summary>
        public void DataRead(int channel, double[] buffer, int length, AbortHandler abortHandler)
        {
            bool overload = false;
            bool wasAborted = false;
            try
            {
                using (new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                {
                    m_ReceiverApi.ReceiverApi.GetData(channel, buffer, out overload, m_Config.ReceiverChannelConfigArray[channel].GainCompensation, -1, 
                                                      abortHandler.getAbortEvent(ref wasAborted));
                }
            }
            finally
            {
                // release abort handler
                abortHandler.releaseAbortEvent();
            }
        }

        /// <summary>
        /// This is the float counterpart of DataRead, with the same release and exception
        /// behaviour.
        /// </summary>
        public void DataReadFloat(int channel, float[] buffer, int length, AbortHandler abortHandler)
        {
            bool overload = false;
            bool wasAborted = false;
            try
            {
                using (new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                {
                    m_ReceiverApi.ReceiverApi.GetData(channel, buffer, out overload, m_Config.ReceiverChannelConfigArray[channel].GainCompensation, -1, 
                                                      abortHandler.getAbortEvent(ref wasAborted));
                }
            }
            finally
            {
                // release abort handler
                abortHandler.releaseAbortEvent();
            }
        }

        /// <summary>
        /// Returns true only when the wait completes. Aborts, timeouts and any other exception all
        /// produce false.
        /// </summary>
        public bool VerifyCaptureComplete(int channel, AbortHandler abortHandler)
        {
            bool result = false;
            bool wasAborted = false;

            // With no wrapper bound, the method returns false without getting or releasing the
            // abort event.
            if (m_ReceiverApi != null)
            {

                ReceiverEvents notifyEvent = 0;
                // Channel 0 waits on the channel A completion event, and any other channel waits
                // on channel B.
                if (channel == 0)
                    notifyEvent = ReceiverEvents.CaptureCompleteA;
                else
                    notifyEvent = ReceiverEvents.CaptureCompleteB;

                try
                {
                    m_ReceiverApi.ReceiverApi.WaitForEvent(notifyEvent, -1, abortHandler.getAbortEvent(ref wasAborted));
                    result = true;
                }
                catch (global::Agilent.CommonBaseband.HWControl.AbortException)
                {

                }
                catch (global::Agilent.CommonBaseband.HWControl.TimeoutException)
                {

                }
                catch
                {

                }
                finally
                {
                    // release abort handler
                    abortHandler.releaseAbortEvent();
                }
            }

            return result;
        }

        public void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)    // leave all error checking foi the physics driver
        {
            bool acquisitionAborted = false;
            bool scaleAborted = false;
            // The 16-bit case is padded to an even count, matching StartDataOutput, and each raw
            // int holds one sample. 32-bit samples take two ints each. For a Length of 1001: with
            // 16-bit samples, sampleCount is 1002 and the buffer is 1002 ints; with 32-bit
            // samples, sampleCount is 1001 and the buffer is 2002 ints.
            bool odd = (settings.Length % 2) != 0;
            bool success = true;
            ReceiverChannel.DataSizes sampleWidth = m_ReceiverApi.ReceiverApi.Channels[settings.Channel].DataSampleSize;
            int sizeMultiplier = sampleWidth == ReceiverChannel.DataSizes.Size16 ? 1 : 2;
            long sampleCount = odd && sampleWidth == ReceiverChannel.DataSizes.Size16 ? settings.Length + 1 : settings.Length;
            ArraySegmentEx<int> samples = null;
            try
            {
                // The raw buffer comes from MemoryManager, and dataBuffer views the same inner
                // array range rather than a copy.
                samples = MemoryManager.GetSegmentInt((int)sampleCount * sizeMultiplier);
                ArraySegment<int> dataBuffer = new ArraySegment<int>(samples.InnerArray(), samples.InnerLowerBound, samples.Count);
                using (new DriverPortContext(m_ReceiverApi.DevicePort, settings.AbortHandler))
                {
                    // The CaptureSettings overload is used when settings are supplied; otherwise
                    // only the offset and count are passed.
                    if (settings.CaptureSettings != null)
                    {
                        m_ReceiverApi.ReceiverApi.StartDataOutput(settings.Channel, settings.CaptureSettings, (int)settings.Offset, (int)sampleCount);
                    }
                    else
                    {
                        m_ReceiverApi.ReceiverApi.StartDataOutput(settings.Channel, (int)settings.Offset, (int)sampleCount);
                    }
                    // The raw read fills dataBuffer completely before any scaling starts. Scaling
                    // then writes into the caller's output buffer.
                    m_ReceiverApi.ReceiverApi.GetRawData(settings.Channel, dataBuffer, -1, settings.AbortHandler.getAbortEvent(ref acquisitionAborted));

                    // Four output types are accepted: double[], float[], and ArraySegmentEx of
                    // double or float. Any other type is traced as critical and fails the read
                    // without throwing.
                    if (settings.OutputBuffer.GetType().Equals(typeof(double[])))
                    {
                        ArraySegment<double> bufferSegment = new ArraySegment<double>((double[])settings.OutputBuffer);
                        ReceiverChannel.ScaleData(dataBuffer, bufferSegment, ReceiverChannel.DataTypes.ComplexFixed16, sampleWidth, settings.GainCompensation, ref scaleAborted);
                    }
                    else if (settings.OutputBuffer.GetType().Equals(typeof(float[])))
                    {
                        ArraySegment<float> bufferSegment = new ArraySegment<float>((float[])settings.OutputBuffer);
                        ReceiverChannel.ScaleData(dataBuffer, bufferSegment, ReceiverChannel.DataTypes.ComplexFixed16, sampleWidth, settings.GainCompensation, ref scaleAborted);
                    }
                    else if (settings.OutputBuffer.GetType().Equals(typeof(ArraySegmentEx<double>)))
                    {
                        ArraySegment<double> bufferSegment = new ArraySegment<double>(((ArraySegmentEx<double>)settings.OutputBuffer).InnerArray(),
                                                                                      ((ArraySegmentEx<double>)settings.OutputBuffer).InnerLowerBound,
                                                                                      ((ArraySegmentEx<double>)settings.OutputBuffer).Count);
                        ReceiverChannel.ScaleData(dataBuffer, bufferSegment, ReceiverChannel.DataTypes.ComplexFixed16, sampleWidth, settings.GainCompensation, ref scaleAborted);
                    }
                    else if (settings.OutputBuffer.GetType().Equals(typeof(ArraySegmentEx<float>)))
                    {
                        ArraySegment<float> bufferSegment = new ArraySegment<float>(((ArraySegmentEx<float>)settings.OutputBuffer).InnerArray(),
                                                                                    ((ArraySegmentEx<float>)settings.OutputBuffer).InnerLowerBound,
                                                                                    ((ArraySegmentEx<float>)settings.OutputBuffer).Count);
                        ReceiverChannel.ScaleData(dataBuffer, bufferSegment, ReceiverChannel.DataTypes.ComplexFixed16, sampleWidth, settings.GainCompensation, ref scaleAborted);
                    }
                    else
                    {
                        PhysicsTrace.Trace(TraceEventType.Critical, "B2Receiver::ReadData() - Output buffer data type is not supported");
                        success = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are traced and absorbed here. The caller learns of a failure only
                // through SamplesRead being 0 in the results.
                PhysicsTrace.TraceException("", e);
                success = false;
            }
            finally
            {
                // release abort handler
                settings.AbortHandler.releaseAbortEvent();

                // The caller gets no exception, because it was traced and caught above. A failure
                // reports no samples read and no over range, not the results of an earlier read.
                if (success)
                {
                    // SamplesRead includes any padding sample, so a request of 1001 on a 16-bit
                    // channel reports 1002.
                    results.SamplesRead = sampleCount;
                    results.OverRange = scaleAborted;
                }
                else
                {
                    results.SamplesRead = 0;
                    results.OverRange = false;
                }
            }
        }

        /// <summary>
        /// Only the upper bound is enforced. 150e6 becomes 100e6 and 25e6 stays 25e6, but 25e6 with
        /// adcDirect also becomes 100e6. Rates below MinSampleClockRate pass through unchanged.
        /// </summary>
        public double LimitSampleRate(double sampleRate, bool adcDirect)
        {
            double actualSampleRate = sampleRate;
            if (sampleRate > MaxSampleClockRate || adcDirect)
                actualSampleRate = MaxSampleClockRate;
            return actualSampleRate;
        }
        /// <summary>
        /// When BitPacking32Bits is true, odd block sizes round up to even, so 1023 becomes 1024;
        /// without it, 1023 stays. A block size of 0 becomes 2, and negative values are returned as
        /// they are.
        /// </summary>
        public int LimitAcquiredPoints(SacqReceiverChannelConfig config, double actualSampleRate)
        {
            int numPnts = config.BlockSize;

            if (BitPacking32Bits(config, actualSampleRate) && (numPnts % 2) != 0)
            {
                numPnts += 1;
            }
            if (numPnts == 0)
            {
                numPnts = 2;
            }
            return numPnts;
        }
        public bool BitPacking32Bits(SacqReceiverChannelConfig config, double actualSampleRate)
        {
            // True only for deep capture, when the rate is above 50e6 or Bitpacking16 is chosen.
            // For example, deep capture at 100e6 gives true, while exactly 50e6 gives false unless
            // Bitpacking16 is set. A true result makes SetupReceiver pick 16-bit samples.
            return config.DeepCapture && (actualSampleRate > (MaxSampleClockRate / 2.0) || config.BitPacking == CaptureBitPackingEnum.Bitpacking16);
        }

        private void SetupReceiverInput(InputModeEnum arg, int index)
        {
            ReceiverChannel.DataSelection inputMode;
            switch (arg)
            {
                case InputModeEnum.Off:
                    inputMode = ReceiverChannel.DataSelection.Off;
                    break;
                case InputModeEnum.SingleA:
                    inputMode = ReceiverChannel.DataSelection.SingleA;
                    break;
                case InputModeEnum.SingleB:
                    inputMode = ReceiverChannel.DataSelection.SingleB;
                    break;
                case InputModeEnum.MeasurementCapture:
                    inputMode = ReceiverChannel.DataSelection.MeasurementCaptureA;
                    break;
                // Unknown enum values fall back to MeasurementCaptureA, so they count as an
                // enabled channel.
                default:
                    inputMode = ReceiverChannel.DataSelection.MeasurementCaptureA;
                    break;
            }

            if (m_ReceiverApi != null)
            {
                if (m_ReceiverApi.ReceiverApi != null)
                {
                    m_ReceiverApi.ReceiverApi.Channels[index].InputDataSelect = inputMode;
                }
            }

            // The enable flag is updated even when no receiver API is bound, but it requires
            // m_EnabledChannels to have been sized by InitApi.
            if (inputMode != ReceiverChannel.DataSelection.Off)
                m_EnabledChannels[index] = true;
            else
                m_EnabledChannels[index] = false;
        }
        private void SetupReceiverOutput(OutputDataTypeEnum arg, int index)
        {
            ReceiverChannel.DataTypes outputMode;
            switch (arg)
            {
                case OutputDataTypeEnum.dbl:
                    outputMode = ReceiverChannel.DataTypes.ComplexDouble;
                    break;
                case OutputDataTypeEnum.flt:
                    outputMode = ReceiverChannel.DataTypes.ComplexFloat;
                    break;
                case OutputDataTypeEnum.fpt:
                    outputMode = ReceiverChannel.DataTypes.ComplexFixed16;
                    break;
                case OutputDataTypeEnum.MagSquared:
                    outputMode = ReceiverChannel.DataTypes.MagSquared;
                    break;
                // Unknown output types fall back to ComplexFixed16, and the setting is written
                // only when a receiver API is bound.
                default:
                    outputMode = ReceiverChannel.DataTypes.ComplexFixed16;
                    break;
            }

            if (m_ReceiverApi != null)
            {
                if (m_ReceiverApi.ReceiverApi != null)
                {
                    m_ReceiverApi.ReceiverApi.Channels[index].OutputDataType = outputMode;
                }
            }
        }
        private void SetCurrentConfig(SacqBBIQConfig arg)
        {
            m_Config = arg;
        }
    }
}
