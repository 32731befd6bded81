/*
 * Wraps a two-channel receiver API. It binds register latches and the device session, creates the
 * Receiver object, clamps sample rates, and programs each channel's channel filter and input
 * filter. Flatness and phase correction curves are gathered per channel in a shared flatness set.
 * ApplyFlatness sums them, turns the sums into complex filter taps by FFT, and sends the taps
 * either to the channel filter or to a dedicated input filter that SetupInputFilter later writes
 * to hardware. InstantiateReceiverApi must run before any member that dereferences ReceiverApi,
 * and Init must run before flatness or input-filter setup because it builds the windows and the
 * input-filter list. The file also defines a latch list, sorted by register offset, that maps an
 * offset back to its latch, and event handles that receiver callbacks set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.DspLib;

using NativeWrapper;

namespace HADS {
    /// <summary>
    /// This IF object is an attempt to provide some common interfaces to allow us to switch beween different impementations
    /// of HADS IF's. The goal is to allow us to build to Core and Feldspar without simulation.
    /// </summary>
    public class ReceiverApiWrapper : LogicalMeasHW
    {

        /// <summary>
        /// Members are paired on equal values (0 with 1, 2 with 3), so as enum values each pair
        /// compares equal, and Enum.GetName or ToString may return either name of a pair.
        /// </summary>
        public enum PllSettings
        {
            pllForCmult0 = 0xc1e6,
            pllForCmult1 = 0xc1e6,
            pllForCmult2 = 0xe0e6,
            pllForCmult3 = 0xe0e6
        }
        /// <summary>
        /// Bind binds all of these latches. Every latch except the LVDS and version latches is also
        /// added to the offset lookup list. Meas1SampleSelectRegisters is bound only when
        /// Meas0SampleSelectRegisters is non-null.
        /// </summary>
        public Latch FeldsparPLLLVDSLatch;
        public Latch VersionLatch;
        public Latch ReceiverRegisters;
        public Latch Meas0SampleSelectRegisters;
        public Latch Meas1SampleSelectRegisters;
        public Latch FeldsparControlRegisters;
        public Latch FeldsparPllRegisters;
        public Latch FeldsparGateARegisters;
        public Latch FeldsparGateBRegisters;
        public Latch FeldsparFilt2Registers;
        public Latch FeldsparFilt1Registers;
        public Latch ReceiverDma1Registers;
        public Latch ReceiverDma2Registers;
        public string DeviceName;
        public DriverPort DevicePort;
        /// <summary>
        /// Init compares this for exact equality with 300.0E6 to pick the extended window's cutoff
        /// and width, and InstantiateReceiverApi passes it to the Receiver.
        /// </summary>
        public double AdcClockRate; //IN Hz
        public double FpgaSandboxClockRate; //IN Hz
        public double FeldsparClockRate; //IN Hz
        public double MemoryClockRate; //IN Hz
        public uint MemorySizeMB;
        public bool InvertAdcData;
        /// <summary>
        /// InstantiateReceiverApi forces this to 2 only for Monty hardware whose FPGA revision
        /// reads below 0x202; otherwise it keeps whatever value it already had.
        /// </summary>
        public int m_AdcSamplesPerClock;
        protected double m_MaxSampleRate;
        protected double m_MinSampleRate;


        public Latch PLLLVDSLatch { get { return FeldsparPLLLVDSLatch; } }

        /// <summary>
        /// One ensemble per channel, indexed by channel number, so channel arguments used with
        /// these arrays must be 0 or 1.
        /// </summary>
        protected FeldsparFilterEnsemble[] m_channelFilters;
        /// <summary>
        /// Holds the filter spec last written by ApplyChannelFilter for each channel, or null after
        /// a filter that could not be implemented.
        /// </summary>
        protected Agilent.CommonBaseband.HWControl.CustomFilterSpec[] m_LastChannelFilter;
        /// <summary>
        /// Picks the correction size (256 instead of 512) and whether ApplyFlatness programs the
        /// channel filter or the flatness input filter. It also forces the spectrum shift in
        /// ComputeFlatness.
        /// </summary>
        protected bool m_UseChannelFilterForFlatness = false;
        protected double[] m_FinalFlatness;
        protected double[] m_FinalPhase;
        protected double[] m_FlatnessFilterTaps;
        protected double[] m_window;
        protected double[] m_ExtendedWindow;
        protected double[] m_ResultantFlatnessFilter;
        protected double[] m_ResultantPhaseFilter;

        protected double[] m_FinalFlatnessPower;
        protected double[] m_FlatnessFilterInitialTaps;
        protected double[] m_Filter;
        protected double[] m_ShiftedArray;
        protected double m_FlatnessFilterGain;

        /// <summary>
        /// Starts true so the first ApplyFlatness on each channel computes the filter. The
        /// correction setters set these flags, and ApplyFlatness clears them.
        /// </summary>
        protected bool[] m_correctionFilterStale = new bool[] { true, true }; //Order is CH0, CH1
        protected double m_flatBandwidth;
        protected bool m_shapeWindow = false;
        protected double m_FlatnessVideoShift = 0.0;
        protected bool m_rotateSpectrum = false;
        /// <summary>
        /// Records per channel whether the last computed filter used the extended window, so a
        /// change of window choice forces a recompute.
        /// </summary>
        protected bool[] m_WindowExtended = new bool[2];
        //These might not belong here.
        protected ReceiverInputFilter m_FlatnessInputFilter;
        /// <summary>
        /// Every filter made by InputFilterFactory, including the flatness filter. SetupInputFilter
        /// requires that at most one of them is on for a given channel.
        /// </summary>
        protected List<ReceiverInputFilter> m_InputFilters;
        protected ReceiverEventDelegate m_EventDelegate;
        /// <summary>
        /// Indexed by the integer value of a ReceiverEvents member. Entries stay null until
        /// EventSubscribe first sees that event.
        /// </summary>
        protected ManualResetEvent[] m_EventHandles;
        /// <summary>
        /// Filled and sorted once in Bind, then handed to the device port for offset-to-latch
        /// lookups.
        /// </summary>
        protected ReceiverLatchList latchList = new ReceiverLatchList();

        /// <summary>
        /// The handle array gets one slot per ReceiverEvents value, so an event's integer value
        /// must be below that count to have a slot.
        /// </summary>
        public ReceiverApiWrapper()
        {
            m_channelFilters = new FeldsparFilterEnsemble[2]; //Order is CH0, CH1
            m_channelFilters[0] = new FeldsparFilterEnsemble();
            m_channelFilters[1] = new FeldsparFilterEnsemble();
            m_LastChannelFilter = new CustomFilterSpec[2];
            Array eventEnums = Enum.GetValues(typeof(ReceiverEvents));
            m_EventHandles = new ManualResetEvent[eventEnums.Length];
        }

        public Receiver ReceiverApi { get { return m_ReceiverApi; } }

        /// <summary>
        /// Any hardware value other than 1 reads as false. Setting the property writes 1 or 0 and
        /// applies the FPGA settings at once with Apply(true).
        /// </summary>
        public bool AdcInputInvert
        {
            get
            {
                bool retVal = false;
                if (ReceiverApi.RxFpga.Adc.Invert == 1)
                {
                    retVal = true;
                }
                return retVal;
            }
            set
            {
                if (value)
                {
                    ReceiverApi.RxFpga.Adc.Invert = 1;
                }
                else
                {
                    ReceiverApi.RxFpga.Adc.Invert = 0;
                }
                ReceiverApi.RxFpga.Apply(true);
            }
        }

        public bool ValidHardware
        {
            get { bool retVal = false; if (DevicePort != null) retVal = DevicePort.ValidHardware; return retVal; }
        }

        public double MaxSampleRate { get { return m_MaxSampleRate; } }
        public double MinSampleRate
        {
            get
            {
                if (m_MinSampleRate == 0.0)
                {
                    if (m_ReceiverApi != null)
                    {
                        // Computed lazily from channel 0's input rate divided by 0x1000000 (2^24),
                        // then cached. For example, a 100 MHz input rate gives about 5.96 Hz. Bind
                        // resets the cache to 0 so the next read recomputes it.
                        m_MinSampleRate = (double)m_ReceiverApi.Channels[0].InputSampleRate / (double)0x1000000;
                    }
                    else
                    {
                        m_MinSampleRate = 10.0; //SWAG.
                    }
                }

                return m_MinSampleRate;
            }
        }

        public double AdcSampleRate { get { return AdcClockRate; } }

        private Receiver m_ReceiverApi;
        private IFeldsparAlignment m_Calibrator = null;

        /// <summary>
        /// Half the length of each correction curve and of the window: curves hold 2*512 = 1024
        /// points with the input-filter path, or 512 with the channel-filter path.
        /// </summary>
        public int CorrectionFilterSize
        {
            get
            {
                if (m_UseChannelFilterForFlatness)
                {
                    return 256;
                }
                else
                {
                    return 512;
                }
            }
        }

        public double[] FinalFlatness { get { return m_FinalFlatness; } }
        public double[] ResultantFinalFlatness { get { return m_ResultantFlatnessFilter; } }
        public double[] FlatnessFilterTaps { get { return m_FlatnessFilterTaps; } }
        public double[] ResultantPhase { get { return m_ResultantPhaseFilter; } }
        public double[] FinalPhase { get { return m_FinalPhase; } }
        public double FlatBandwidth { get { return m_flatBandwidth; } set { m_flatBandwidth = value; } }
        public double[] Window { get { return m_window; } }
        public bool ShapeWindow {get { return m_shapeWindow; } set { m_shapeWindow = value; } }
        public double FlatnessVideoShift { get { return m_FlatnessVideoShift; } }

        /// <summary>
        /// Reads true if either channel needs a recompute; setting it writes both channels' flags.
        /// </summary>
        public bool CorrectionFilterStale { get { return m_correctionFilterStale[0] || m_correctionFilterStale[1]; } set { m_correctionFilterStale[0] = m_correctionFilterStale[1] = value; } }

        public bool RotateSpectrum { get { return m_rotateSpectrum; } set { m_rotateSpectrum = value; } }

        public int AdcSamplesPerClock { get { return m_AdcSamplesPerClock; } }

        public ReceiverInputFilter FlatnessInputFilter { get { return m_FlatnessInputFilter; } }

        protected ReceiverFlatnessSet m_FlatnessSet = new ReceiverFlatnessSet();

        /// <summary>
        /// The setter copies the new values into the existing set object with Set rather than
        /// replacing the reference. It marks both channels stale only when the values differ, so
        /// assigning an equal set costs no recompute.
        /// </summary>
        public ReceiverFlatnessSet CurrentReceiverFlatnessSet { get { return m_FlatnessSet; }
            set
            {
                if (!m_FlatnessSet.Equals(value))
                {
                    m_FlatnessSet.Set(value);
                    m_correctionFilterStale[0] = m_correctionFilterStale[1] = true;
                }
            }
        }

        [XmlIgnore]
        public IFeldsparAlignment Calibrator { get { return m_Calibrator; } set { m_Calibrator = value; } }

        /// <summary>
        /// Binds every latch to the hardware manager, builds and sorts the latch list, and, for
        /// real hardware only, opens the IO session and hands the port the session, the list and
        /// the PCI device info. Latches must already be assigned, because all of them except the
        /// Meas pair are dereferenced without null checks.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            if (FpgaSandboxClockRate < FeldsparClockRate)
            {
                m_MaxSampleRate = FpgaSandboxClockRate;
            }
            else
            {
                m_MaxSampleRate = FpgaSandboxClockRate; //This may not be correct outside of x32.
            }
            // Clears the cached minimum so the MinSampleRate getter recomputes it. Until that
            // getter runs, LimitSampleRate sees a lower bound of 0.
            m_MinSampleRate = 0;
            FeldsparPLLLVDSLatch.Bind(hwMgr);
            VersionLatch.Bind(hwMgr);
            ReceiverRegisters.Bind(hwMgr);
            if (Meas0SampleSelectRegisters != null)
            {
                Meas0SampleSelectRegisters.Bind(hwMgr);
                Meas1SampleSelectRegisters.Bind(hwMgr);
            }
            FeldsparControlRegisters.Bind(hwMgr);
            FeldsparPllRegisters.Bind(hwMgr);
            FeldsparGateARegisters.Bind(hwMgr);
            FeldsparGateBRegisters.Bind(hwMgr);
            FeldsparFilt2Registers.Bind(hwMgr);
            FeldsparFilt1Registers.Bind(hwMgr);
            ReceiverDma1Registers.Bind(hwMgr);
            ReceiverDma2Registers.Bind(hwMgr);
            latchList.Add(ReceiverRegisters);
            if (Meas0SampleSelectRegisters != null)
            {
                latchList.Add(Meas0SampleSelectRegisters);
                latchList.Add(Meas1SampleSelectRegisters);
            }
            latchList.Add(FeldsparControlRegisters);
            latchList.Add(FeldsparPllRegisters);
            latchList.Add(FeldsparGateARegisters);
            latchList.Add(FeldsparGateBRegisters);
            latchList.Add(FeldsparFilt1Registers);
            latchList.Add(FeldsparFilt2Registers);
            latchList.Add(ReceiverDma1Registers);
            latchList.Add(ReceiverDma2Registers);
            // Must follow the last Add: Finish sorts the entries and builds the array that Find
            // binary-searches.
            latchList.Finish();
            //Setup the device handle.
            if (!SimulatedHardware)
            {
                IOSession session = new IOSession(DeviceName, HardwareSuffix);
                DevicePort.SetDeviceHandle(session);
                DevicePort.SetLatchList(latchList);
                DevicePort.SetDeviceInfo(HwMgr.HardwareManager.Instance.GetPciDeviceExtension(DeviceName, HardwareSuffix));
            }
        }

        public override void Init()
        {
            m_window = new double[CorrectionFilterSize * 2];
            double cutoff = 435.2; //em-doc Core-HADS-ReceiverFlatnessCorrection.doc
            double width = 0.17647;
            double[] filterTaps = Dsp.FilterStdResponse(Dsp.FilterTypes.KaiserWindow, cutoff, width, CorrectionFilterSize);
            // Builds a symmetric window of 2*size points by mirroring the Kaiser response. With
            // size 512, element 0 gets tap 511, element 511 gets tap 0, and elements 512 to 1023
            // get taps 0 to 511 in order.
            for (int i = 0; i < CorrectionFilterSize; i++)
            {
                m_window[i] = filterTaps[CorrectionFilterSize-1-i];
                m_window[i + CorrectionFilterSize] = filterTaps[i];
            }
            // The extended window uses different cutoff and width only when the ADC clock is
            // exactly 300 MHz; any other rate gets the second pair of values.
            cutoff = (AdcClockRate == 300.0E6) ? 475 : 462.5;
            width = (AdcClockRate == 300.0E6) ? 0.05263 : 0.112;
            filterTaps = Dsp.FilterStdResponse(Dsp.FilterTypes.KaiserWindow, cutoff, width, CorrectionFilterSize);
            m_ExtendedWindow = new double[CorrectionFilterSize*2];
            for (int i = 0; i < CorrectionFilterSize; i++)
            {
                m_ExtendedWindow[i] = filterTaps[CorrectionFilterSize-1-i];
                m_ExtendedWindow[i + CorrectionFilterSize] = filterTaps[i];
            }
            // The list must exist before InputFilterFactory runs, because the factory adds each
            // new filter, including the flatness filter, to this list.
            m_InputFilters = new List<ReceiverInputFilter>();
            m_FlatnessInputFilter = InputFilterFactory();
        }

        public virtual void InstantiateReceiverApi(HardwareType type)
        {
            //For monty we want/need to know what version of FPGA image we may have
            if (type == HardwareType.Monty)
            {
                UInt16 fpgaRevId = 0;
                if (VersionLatch != null && VersionLatch.Bound)
                {
                    VersionLatch.Get(ref fpgaRevId);
                }
                // If the version latch is missing or unbound, fpgaRevId stays 0 and this branch is
                // taken, so the 2-samples-per-clock setting is used.
                if (fpgaRevId < 0x202)
                {
                    m_AdcSamplesPerClock = 2; // old image is 2 samples per clock
                }
            }
            // Uses DevicePort and the calibrator as they are at this moment, so Bind and any
            // Calibrator assignment should come first.
            m_ReceiverApi = new Receiver(DevicePort, m_Calibrator, AdcClockRate, FpgaSandboxClockRate, FeldsparClockRate, MemoryClockRate, (int)MemorySizeMB, InvertAdcData, type);

        }

        

        /// <summary>
        /// The requested rate is clamped by LimitSampleRate before it reaches the channel;
        /// GetSampleRate reads back what the channel holds.
        /// </summary>
        public void SetSampleRate(int channelIn, double sampleRateIn)
        {
            ReceiverApi.Channels[channelIn].SampleRate = LimitSampleRate(sampleRateIn);
        }

        public double GetSampleRate(int channelIn)
        {
            return ReceiverApi.Channels[channelIn].SampleRate;
        }

        /// <summary>
        /// Walks the channel's flatness collection in enumeration order and returns the nth curve.
        /// It returns null when n is negative or not below the curve count.
        /// </summary>
        public double[] GetFlatnessPiece(int n, int channel)
        {
            System.Collections.IEnumerator iterator = m_FlatnessSet.FlatnessData[channel].GetEnumerator();
            int count = 0;
            while (iterator.MoveNext())
            {
                if (count == n)
                {
                    return iterator.Current as double[];
                }
                count++;
            }
            return null;
        }

        public FeldsparFilterEnsemble ChannelFilters(int channel)
        {
            return m_channelFilters[channel];
        }

        public CustomFilterSpec LastChannelFilter(int channel)
        {
            return m_LastChannelFilter[channel];
        }



        /// <summary>
        /// The maximum is applied first and the minimum second, so if the minimum ever exceeds the
        /// maximum, the minimum wins. For example, with max 100e6 and min 5.96, a request of 200e6
        /// returns 100e6 and a request of 1 returns 5.96.
        /// </summary>
        public double LimitSampleRate(double inputSampleRate)
        {
            if (inputSampleRate > m_MaxSampleRate)
            {
                inputSampleRate = m_MaxSampleRate;
            }
            if (inputSampleRate < m_MinSampleRate)
            {
                inputSampleRate = m_MinSampleRate;
            }
            return inputSampleRate;
        }

        public static Agilent.CommonBaseband.HWControl.Filter.FilterShapes GetFilterShapeSetting(Agilent.Physics.ChannelFilterShapeEnum arg)
        {
            return FeldsparFilterEnsemble.GetFilterShapeSetting(arg);
        }

        /// <summary>
        /// Programs the hardware only when the ensemble says it can be implemented on this receiver
        /// and reports NeverBeenImplemented after being marked. Otherwise the filter is turned off
        /// and the remembered spec is cleared.
        /// </summary>
        public void ApplyChannelFilter(int channel)
        {
            if (ChannelFilters(channel).CanBeImplemented(this.ReceiverApi))
            {
                //This sets this as the last filter used to implement.
                ChannelFilters(channel).SetImplemented(true, this.ReceiverApi);
                if (ChannelFilters(channel).NeverBeenImplemented())
                {
                    //Apply the filter to the hardware
                    CustomFilterSpec filterSpec = ChannelFilters(channel).Filter;
                    m_LastChannelFilter[channel] = filterSpec;
                    // A spec with no taps turns the channel filter off instead of loading an empty
                    // custom filter.
                    if (filterSpec.TapCount > 0)
                    {
                        this.ReceiverApi.Channels[channel].ChannelFilter.Shape = Agilent.CommonBaseband.HWControl.Filter.FilterShapes.Custom;
                        this.ReceiverApi.Channels[channel].ChannelFilter.Mode = filterSpec.Mode;
                        this.ReceiverApi.Channels[channel].ChannelFilter.TapCount = filterSpec.TapCount;
                        this.ReceiverApi.Channels[channel].ChannelFilter.Delay = filterSpec.Delay;
                        this.ReceiverApi.Channels[channel].ChannelFilter.SetCustomFilterTaps(filterSpec.Coef);
                    }
                    else
                    {
                        this.ReceiverApi.Channels[channel].ChannelFilter.Shape = Agilent.CommonBaseband.HWControl.Filter.FilterShapes.Off;
                    }
                }
            }
            else
            {
                this.ReceiverApi.Channels[channel].ChannelFilter.Shape = Agilent.CommonBaseband.HWControl.Filter.FilterShapes.Off;
                m_LastChannelFilter[channel] = null;
            }
        }

        /// <summary>
        /// Does nothing when no device port is assigned.
        /// </summary>
        public void Wait(int microseconds)
        {
            if (DevicePort != null)
            {
                DevicePort.Wait(microseconds);
            }
        }

        #region Flatness and Phase Correction Setup Routines
        /// <summary>
        /// Each curve must have exactly 2*CorrectionFilterSize points (1024 with the input-filter
        /// path). A wrong length or a channel outside the set returns false and leaves the stale
        /// flag untouched.
        /// </summary>
        public bool AddFlatnessCorrection(int channel, double[] values)
        {
            if (channel >= 0 && channel < m_FlatnessSet.FlatnessData.Length)
            {
                if (values.Length != CorrectionFilterSize * 2) return false;
                m_FlatnessSet.FlatnessData[channel].Add(values);
                m_correctionFilterStale[channel] = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true for any valid channel index and marks that channel stale, whatever Remove
        /// does with an array the collection does not hold. Removal depends on how the collection
        /// matches arrays, so pass the same array instance that was added.
        /// </summary>
        public bool RemoveFlatnessCorrection(int channel, double[] values)
        {
            if (channel >= 0 && channel < m_FlatnessSet.FlatnessData.Length)
            {
                m_FlatnessSet.FlatnessData[channel].Remove(values);
                m_correctionFilterStale[channel] = true;
                return true;
            }
            return false;
        }



        /// <summary>
        /// Same length and channel rules as AddFlatnessCorrection, but phase values are summed
        /// separately and used as angles in ComputeFlatness.
        /// </summary>
        public bool AddPhaseCorrection(int channel, double[] values)
        {
            if (channel >= 0 && channel < m_FlatnessSet.PhaseData.Length)
            {
                if (values.Length != CorrectionFilterSize*2) return false;
                m_FlatnessSet.PhaseData[channel].Add(values);
                m_correctionFilterStale[channel] = true;
                return true;
            }
            return false;
        }

        public bool RemovePhaseCorrection(int channel, double[] values)
        {
            if (channel >= 0 && channel < m_FlatnessSet.PhaseData.Length)
            {
                m_FlatnessSet.PhaseData[channel].Remove(values);
                m_correctionFilterStale[channel] = true;
                return true;
            }
            return false;
        }
        #endregion

        #region Input Filter Setup Routines
        /// <summary>
        /// Every filter created here joins the list that SetupInputFilter scans, so each one takes
        /// part in the one-active-filter check.
        /// </summary>
        public ReceiverInputFilter InputFilterFactory()
        {
            ReceiverInputFilter filter = new ReceiverInputFilter();
            m_InputFilters.Add(filter);
            return filter;
        }

        /// <summary>
        /// Writes to the hardware only the filter that is on for this channel. It throws if two or
        /// more are on, and returns true in every other case.
        /// </summary>
        public bool SetupInputFilter(int sChannel)
        {
            uint channel = (uint)sChannel;
            ReceiverInputFilter activeFilter = null;
            //Iterate through the filters to see if there is more than one on.
            foreach (ReceiverInputFilter filter in m_InputFilters)
            {
                if (filter.GetOn(channel))
                {
                    if (activeFilter != null) //more than one active
                    {
                        throw new System.Exception("Too many active input filters");
                    }
                    activeFilter = filter;
                }
            }
            if (activeFilter != null)
            {
                // The hardware is rewritten only when the active filter's settings have changed
                // since its last write; custom taps are loaded only for the Custom shape.
                if (activeFilter.GetStale(channel)) //only need to change the hardware is it is old.
                {
                    ReceiverApi.Channels[(int)channel].InputFilter.Shape = activeFilter.GetShape(channel);
                    ReceiverApi.Channels[(int)channel].InputFilter.Alpha = activeFilter.GetAlpha(channel);
                    ReceiverApi.Channels[(int)channel].InputFilter.Bandwidth = activeFilter.GetBandwidth(channel);
                    ReceiverApi.Channels[(int)channel].InputFilter.Delay = activeFilter.GetDelay(channel);
                    ReceiverApi.Channels[(int)channel].InputFilter.Mode = activeFilter.GetMode(channel);
                    ReceiverApi.Channels[(int)channel].InputFilter.TapCount = activeFilter.GetTapCount(channel);
                    if (activeFilter.GetShape(channel) == Agilent.CommonBaseband.HWControl.Filter.FilterShapes.Custom)
                    {
                        ReceiverApi.Channels[(int)channel].InputFilter.SetCustomFilterTaps(activeFilter.GetTaps(channel));
                    }
                    activeFilter.SetStale(channel, false);
                }
                // The hardware now holds the active filter's settings, so every other filter is
                // marked stale and will be fully rewritten if it becomes active later.
                foreach (ReceiverInputFilter filter in m_InputFilters)
                {
                    if (filter != activeFilter)
                    {
                        filter.SetStale(channel, true);
                    }
                }
            }
            else //Nobody says there has to be an active filter
            {
                // With no filter on, the channel falls back to the Low shape, and all filters are
                // marked stale for the same reason.
                ReceiverApi.Channels[(int)channel].InputFilter.Shape = Agilent.CommonBaseband.HWControl.Filter.FilterShapes.Low;
                foreach (ReceiverInputFilter filter in m_InputFilters)
                {
                    filter.SetStale(channel, true);
                }

            }
            return true;
        }
        #endregion

        /// <summary>
        /// Only channels below 2 are touched. All filters are marked stale so the next
        /// SetupInputFilter rewrites whichever one is active.
        /// </summary>
        public void TurnOffInputFilter(int channel)
        {
            if (channel < 2)
            {
                ReceiverApi.Channels[channel].InputFilter.Shape = Agilent.CommonBaseband.HWControl.Filter.FilterShapes.Off;
                foreach (ReceiverInputFilter filter in m_InputFilters)
                {
                    filter.SetStale((uint)channel, true);
                }
            }
        }

        public bool ApplyFlatness(int sChannel, bool extendWindow)
        {
            uint channel = (uint)sChannel;
            // Recomputes when this channel's data changed or the window choice differs from the one
            // last computed for this channel.
            if (m_correctionFilterStale[channel] || m_WindowExtended[channel] != extendWindow)
            {
                if (ComputeFlatness(sChannel, extendWindow))
                {
                    m_WindowExtended[channel] = extendWindow;
                    // Channel-filter path: the taps go straight to the hardware channel filter
                    // here.
                    if (m_UseChannelFilterForFlatness)
                    {
                        ReceiverApi.Channels[(int)channel].ChannelFilter.Shape = Agilent.CommonBaseband.HWControl.Filter.FilterShapes.Custom;
                        ReceiverApi.Channels[(int)channel].ChannelFilter.TapCount = FlatnessFilterTaps.Length / 2; //delay is half, taps wants total
                        ReceiverApi.Channels[(int)channel].ChannelFilter.SetCustomFilterTaps(FlatnessFilterTaps);
                        ReceiverApi.Channels[(int)channel].ChannelFilter.Mode = Agilent.CommonBaseband.HWControl.Filter.FilterModes.Complex;
                    }
                    else
                    {
                        // Input-filter path: the settings are only stored on the flatness input
                        // filter. They reach hardware through SetupInputFilter, which writes a
                        // filter only when it is on and stale. The delay is a quarter of the
                        // double count, which is half the complex tap count (256 for 512 taps).
                        m_FlatnessInputFilter.SetMode(channel, Agilent.CommonBaseband.HWControl.Filter.FilterModes.Complex);
                        m_FlatnessInputFilter.SetShape(channel, Agilent.CommonBaseband.HWControl.Filter.FilterShapes.Custom);
                        m_FlatnessInputFilter.SetTapCount(channel, FlatnessFilterTaps.Length / 2);
                        m_FlatnessInputFilter.SetTaps(channel, FlatnessFilterTaps);
                        m_FlatnessInputFilter.SetDelay(channel, FlatnessFilterTaps.Length / 4);
                    }
                }
                else
                {
                    // ComputeFlatness returned false because the channel has neither flatness nor
                    // phase curves, so the correction filter is switched off.
                    if (m_UseChannelFilterForFlatness)
                    {
                        ReceiverApi.Channels[(int)channel].ChannelFilter.Shape = Agilent.CommonBaseband.HWControl.Filter.FilterShapes.Off;
                    }
                    else
                    {
                        m_FlatnessInputFilter.SetShape(channel, Agilent.CommonBaseband.HWControl.Filter.FilterShapes.Off);
                    }
                }
            }
            // Stale is cleared for this channel only, even when there was no data and the filter was
            // turned off, so its next call does nothing until data or the window choice changes.
            m_correctionFilterStale[channel] = false;
            return true;
        }

        #region Interrupt Code-Should work for all flavors of HADS. The Receiver Event definitions and such may need to be moved to someplace that is established Core and Feldspar levels.
        
        /// <summary>
        /// The callback delegate is created once and shared by all events. The first subscription
        /// to an event creates its handle and registers with the receiver inside a port context
        /// that carries the abort handler; later calls only reset the handle, and only when
        /// resetEvent is true.
        /// </summary>
        public void EventSubscribe(ReceiverEvents inEvent, Agilent.Physics.AbortHandler abortHandler, bool resetEvent)
        {
            int eventIndex = (int)inEvent;
            if (m_EventDelegate == null)
            {
                m_EventDelegate = new ReceiverEventDelegate(EventCallback);
            }
            if (m_EventHandles[eventIndex] == null)
            {
                // The handle is created before the receiver subscription, so EventCallback always
                // finds a handle for an event subscribed here.
                m_EventHandles[eventIndex] = new ManualResetEvent(false);
                using (DriverPortContext ctx = new DriverPortContext(DevicePort, abortHandler))
                {
                    ReceiverApi.EventSubscribe(m_EventDelegate, inEvent, resetEvent);
                }
            }
            else if (resetEvent)
            {
                m_EventHandles[eventIndex].Reset();
            }
        }

        /// <summary>
        /// Signals the handle for the event's integer value. The handle stays signalled until a
        /// later EventSubscribe call with resetEvent resets it.
        /// </summary>
        public void EventCallback(object sender, ReceiverEventArgs eventArgs)
        {
            int eventIndex = (int)eventArgs.EventFlags;
            m_EventHandles[eventIndex].Set();
        }

        #endregion
        /// <summary>
        /// Rotates the array left by half its length and writes the result back into the same
        /// array. For example, [a,b,c,d] becomes [c,d,a,b]. The returned array is the input array
        /// itself, so callers that pass a field, such as m_FinalPhase, change that field.
        /// </summary>
        protected double[] ShiftSpectrum(double[] inArray)
        {
            m_ShiftedArray = new double[inArray.Length];
            for (int i = 0; i < inArray.Length; i++)
            {
                m_ShiftedArray[i] = inArray[(i + inArray.Length / 2) % inArray.Length];
            }
            Array.Copy(m_ShiftedArray, inArray, inArray.Length);
            return inArray;
        }

        /// <summary>
        /// Sums the channel's dB flatness curves and phase curves, converts them to a windowed
        /// complex spectrum, and transforms it into taps. It keeps the centre half of the taps,
        /// computes their magnitude and phase response, and normalizes the taps so the reference
        /// bin has unit gain. It returns false only when the channel has no curves of either kind.
        /// </summary>
        protected bool ComputeFlatness(int channel, bool extendWindow)
        {
            m_FinalFlatness = new double[CorrectionFilterSize*2];
            m_FinalPhase = new double[CorrectionFilterSize*2];
            System.Collections.IEnumerator flatIterator = m_FlatnessSet.FlatnessData[channel].GetEnumerator();
            System.Collections.IEnumerator PhaseIterator = m_FlatnessSet.PhaseData[channel].GetEnumerator();
            bool gotData = false;
            bool gotPhase = false;
            m_FlatnessVideoShift = 0;
            // Curves are summed point by point, so several corrections on one channel add in dB.
            while (flatIterator.MoveNext())
            {
                double[] flatArray = flatIterator.Current as double[];
                for (int i = 0; i < flatArray.Length; i++)
                {
                    m_FinalFlatness[i] += flatArray[i];
                }
                gotData = true;
            }

            // With phase curves but no flatness curves, the magnitude is 0 dB everywhere, which
            // becomes a linear amplitude of 1, so only phase is corrected.
            if (!gotData) //Only take theflatness corrections
            {
                if (m_FlatnessSet.PhaseData[channel].Count != 0)//nothing to correct to!
                {
                    for (int i = 0; i < m_FinalFlatness.Length; i++)
                    {
                        m_FinalFlatness[i] = 0.0;
                    }
                    gotData = true;
                }
                else
                {
                    return false;
                }
            }

            while (PhaseIterator.MoveNext())
            {
                double[] phaseArray = PhaseIterator.Current as double[];
                for (int i = 0; i < phaseArray.Length; i++)
                {
                    m_FinalPhase[i] += phaseArray[i];
                }
                gotPhase = true;
            }
            m_FinalFlatnessPower = new double[m_FinalFlatness.Length];
            // The dB sum at the centre point is kept as the video shift that FlatnessVideoShift
            // exposes.
            m_FlatnessVideoShift = m_FinalFlatness[m_FinalFlatness.Length/2];
            for (int i = 0; i < m_FinalFlatnessPower.Length; i++)
            {
                // Converts the dB sum to linear amplitude: 6 dB becomes about 2.0, and -6 dB about
                // 0.5.
                m_FinalFlatnessPower[i] = Math.Pow(10.0, m_FinalFlatness[i] / 20);
            }
            //Apply the winow no matter what to reduce zig-zigging
            double[] usedWindow = m_window;
            // The window is always applied; the choice is only between the standard and the
            // extended window built in Init, both 2*CorrectionFilterSize long.
            if (extendWindow)
            {
                usedWindow = m_ExtendedWindow;
            }
            for (int i = 0; i < m_FinalFlatnessPower.Length; i++)
            {
                m_FinalFlatnessPower[i] *= usedWindow[i];
            }

            //The phase information needs shifting
            double[] usedPhase = m_FinalPhase;
            // The rotation happens before the phase is used, so magnitude and phase stay aligned
            // point for point.
            if (m_UseChannelFilterForFlatness || m_rotateSpectrum) //Have to shift because we take the middle...
            {
                m_FinalFlatnessPower = ShiftSpectrum(m_FinalFlatnessPower);
                if (gotPhase)
                {
                    usedPhase = ShiftSpectrum(m_FinalPhase);
                }
            }

            // Interleaves real and imaginary parts, so 1024 spectrum points become 2048 doubles:
            // amplitude*cos(phase) and amplitude*sin(phase), or the amplitude with a zero
            // imaginary part when there is no phase data.
            m_FlatnessFilterInitialTaps = new double[m_FinalFlatnessPower.Length * 2];
            if (gotPhase)
            {
                for (int i = 0; i < m_FinalFlatnessPower.Length; i++)
                {
                    m_FlatnessFilterInitialTaps[i * 2] = m_FinalFlatnessPower[i] * Math.Cos(usedPhase[i]);
                    m_FlatnessFilterInitialTaps[i * 2 + 1] = m_FinalFlatnessPower[i] * Math.Sin(usedPhase[i]);
                }
            }
            else
            {
                for (int i = 0; i < m_FinalFlatnessPower.Length; i++)
                {
                    m_FlatnessFilterInitialTaps[i * 2] = m_FinalFlatnessPower[i];
                    m_FlatnessFilterInitialTaps[i * 2 + 1] = 0.0;
                }
            }
            // Transforms the 1024 complex points with sign -1, then rotates by half so the
            // response sits in the middle of the array.
            Dsp.fft(m_FlatnessFilterInitialTaps, m_FinalFlatness.Length, -1);
            m_FlatnessFilterInitialTaps = ShiftSpectrum(m_FlatnessFilterInitialTaps);

            //Now shear off the center taps
            if (m_FlatnessFilterTaps == null)
            {
                // Allocated only on the first call, so the tap array length is fixed by the
                // CorrectionFilterSize in force then. Later calls overwrite it in place.
                m_FlatnessFilterTaps = new double[m_FlatnessFilterInitialTaps.Length / 2];
            }
            double rescaleFactor = 0.0;
            // Keeps the centre half: with 2048 doubles it copies indexes 512 to 1535, which gives
            // 1024 doubles, or 512 complex taps.
            for (int i = 0; i < m_FlatnessFilterTaps.Length; i++)
            {
                m_FlatnessFilterTaps[i] = m_FlatnessFilterInitialTaps[i + m_FlatnessFilterInitialTaps.Length / 4];
            }

            m_Filter = new double[m_FlatnessFilterTaps.Length];
            Array.Copy(m_FlatnessFilterTaps, m_Filter, m_FlatnessFilterTaps.Length);
            // A copy of the kept taps is transformed back with sign 1 over 512 complex points,
            // giving the filter's frequency response while the taps themselves stay untouched.
            Dsp.fft(m_Filter, m_Filter.Length/2, 1);
            //Calculate the net frequency response
            if (m_ResultantFlatnessFilter == null)
            {
                m_ResultantFlatnessFilter = new double[m_Filter.Length / 2];
            }
            if (m_ResultantPhaseFilter == null)
            {
                m_ResultantPhaseFilter = new double[m_Filter.Length / 2];
            }
            m_FlatnessFilterGain = 0.0;
            for (int i = 0; i < m_ResultantFlatnessFilter.Length; i++)
            {
                m_ResultantFlatnessFilter[i] = Math.Sqrt(m_Filter[2 * i] * m_Filter[2 * i] + m_Filter[2 * i + 1] * m_Filter[2 * i + 1]);

                // Multiplies each bin by exp(-j*pi*(i-L/2)), which undoes the linear phase of a
                // delay of half the length L. With L = 512, the factor is +1 for even i and -1 for
                // odd i, so only the sign of the bin flips.
                double cos = Math.Cos(-2.0 * Math.PI * (double)m_ResultantFlatnessFilter.Length / 2.0 * ((double)i - (double)m_ResultantFlatnessFilter.Length / 2.0) / (double)m_ResultantFlatnessFilter.Length);
                double sin = Math.Sin(-2.0 * Math.PI * (double)m_ResultantFlatnessFilter.Length / 2.0 * ((double)i - (double)m_ResultantFlatnessFilter.Length / 2.0) / (double)m_ResultantFlatnessFilter.Length);
                m_ResultantPhaseFilter[i] = Math.Atan2(cos * m_Filter[2 * i + 1] + sin * m_Filter[2 * i], cos * m_Filter[2 * i] - sin * m_Filter[2 * i + 1]);
                // The gain is the sum of magnitudes before rescaling.
                m_FlatnessFilterGain += m_ResultantFlatnessFilter[i];
            }
            // The reference bin is the centre (256 for 512 points), or bin 0 when the spectrum is
            // rotated, because the rotation moves the centre point to index 0.
            if (m_rotateSpectrum == false)
            {
                rescaleFactor = 1.0 / m_ResultantFlatnessFilter[m_ResultantFlatnessFilter.Length / 2];
            }
            else
            {
                rescaleFactor = 1.0 / m_ResultantFlatnessFilter[0];
            }
            for (int i = 0; i < m_ResultantFlatnessFilter.Length; i++)
            {
                m_ResultantFlatnessFilter[i] *= rescaleFactor;
            }
            // The taps get the same factor as the response, so the programmed filter has unit gain
            // at the reference bin.
            for (int i = 0; i < m_FlatnessFilterTaps.Length; i++)
            {
                m_FlatnessFilterTaps[i] *= rescaleFactor;
            }

            return true;
        }
    }

#region ReceiverLatchList code - Moved from FeldsparHADS when we killed the UX specific HADS.
    /// <summary>
    /// Describes one latch by its start offset and byte length for ordering and lookup in
    /// ReceiverLatchList.
    /// </summary>
    public class LatchInfo : IComparable
    {
        private Latch m_Latch;
        private UInt32 offset;
        private UInt32 length;

        public LatchInfo(Latch latchIn, UInt32 offsetIn, UInt32 lenIn)
        {
            m_Latch = latchIn;
            offset = offsetIn;
            length = lenIn;
        }

        public Latch latch { get { return m_Latch; } }

        #region IComparable Members

        /// <summary>
        /// Equal starts compare as 0, and so does a latch that starts before the other offset and
        /// extends past it. The second rule lets a binary search with a probe offset find the latch
        /// that covers it. For example, a latch at 0x100 with length 0x20 compared with a probe at
        /// 0x110 gives 0, since 0x100 + 0x20 &gt; 0x110.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            LatchInfo l = obj as LatchInfo;
            if (offset == l.offset) return 0;
            if (offset < l.offset) //latch out-compares
            {
                if (offset + length > l.offset) //spans the length
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            //l.offset < this.offset
            return 1;
        }

        /// <summary>
        /// Returns the byte position of startPos relative to this latch's start: 0x110 against a
        /// latch at 0x100 gives 0x10.
        /// </summary>
        public UInt32 getOffset(UInt32 startPos)
        {
            return startPos - offset;
        }

        #endregion
    }

    /// <summary>
    /// Collects latches through Add, then Finish sorts them once so Find can binary-search by
    /// register offset.
    /// </summary>
    public class ReceiverLatchList
    {
        System.Collections.ArrayList m_LatchArrayList;
        LatchInfo[] m_LatchArray;
        int numElements;

        public ReceiverLatchList()
        {
            m_LatchArrayList = new System.Collections.ArrayList();
        }

        public void Add(Latch latch)
        {
            LatchInfo info;
            //Note that these are start and length offsets only while the control strings are running
            UInt32 offset = (UInt32)latch.Ctrl(0);
            UInt32 length = (UInt32)latch.NumberOfBytes;
            info = new LatchInfo(latch, offset, length);
            m_LatchArrayList.Add(info);
        }

        /// <summary>
        /// Sorting uses LatchInfo.CompareTo, so latches with the same start offset or overlapping
        /// ranges compare equal and their relative order is not defined.
        /// </summary>
        public void Finish()
        {
            m_LatchArrayList.Sort();
            m_LatchArray = (LatchInfo[])m_LatchArrayList.ToArray(typeof(LatchInfo));
            numElements = m_LatchArray.Length;
        }

        /// <summary>
        /// Requires Finish to have run. On a match, it sets startPos to the offset inside the found
        /// latch and returns that latch; otherwise it returns null and leaves startPos unchanged.
        /// </summary>
        public Latch Find(UInt32 offset, ref UInt32 startPos)
        {
            LatchInfo probe = new LatchInfo(null, offset, 4);
            // The search compares array entries against a probe built for the offset, so it lands
            // on the latch whose range covers the offset, as in the 0x110 example.
            int retPos = Array.BinarySearch(m_LatchArray, probe);
            if (retPos < 0 || retPos > numElements) return null;
            LatchInfo inf = m_LatchArray[retPos];
            startPos = inf.getOffset(offset);
            return inf.latch;
        }
    }
#endregion
}
