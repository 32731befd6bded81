/*
 * Holds the state of a tracking-generator class built on TrackingGeneratorLite and declares no
 * methods. Every reference field starts null except the temperature-coefficient list, so anything
 * that reads a latch, the mux, a behavioral object, the bus control or a calibration entry needs
 * that field assigned first. The 23 data-table ids in the header comments map by name onto 22
 * Latch fields and one BasicMux, and the four behavioral-object ids map onto four object fields.
 * Instance fields carry the channel and bridge selection, an SRQ mask and timing defaults. Static
 * fields hold calibration limits and temperature coefficients, each beside its own handler slot,
 * so one copy is shared by every instance.
 */
using System;
using System.Collections;
using System.IO.Ports;

using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.Interfaces17;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.Serialization;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.Interfaces30;
using Agilent.Instrument.Hardware.ExternalSourceDriver;
using Agilent.Instrument.Hardware.ExternalSourceDriver.Cover;
using Agilent.Instrument.Hardware.ExternalSourceDriver.B095x;
using Agilent.Instrument.Hardware.ExternalSourceDriver.B096x;
using Agilent.Instrument.Hardware.ExternalSourceDriver.B100x;
using Agilent.Instrument.Hardware.ExternalSourceDriver.B220x;
using Agilent.Instrument.Hardware.ExternalSourceDriver.CXG;
using Agilent.Instrument.Hardware.ExternalSourceDriver.Tuned;
using Agilent.Instrument.Hardware.ExternalSourceDriver.E8663D;
using Agilent.Instrument.Hardware.ExternalSourceDriver.E8267D;
using Agilent.Instrument.Hardware.ExternalSourceDriver.PSG;
using Agilent.Instrument.Hardware.ExternalSourceDriver.M9310A;
using Agilent.Instrument.Hardware.ExternalSourceDriver.M938XA;
using Agilent.Instrument.Hardware.ExternalSourceDriver.M937XA;
using Agilent.Instrument.Hardware.ExternalSourceDriver.M933XA;

using Agilent.Physics.ExternalMixerUSBMonitor;
using Agilent.Physics.ExternalMixerUSBMonitor.Mixer;
using Agilent.Physics.ExternalMixerUSBMonitor.Loss;
using Agilent.Physics.HardwareInterface.IOConfiguration;
using Keysight.Physics.IVIDriverAdapter;

using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    // Data table instance id : "SafeState"
    // Data table instance id : "InterruptsStatus"
    // Data table instance id : "SRQ_Status"
    // Data table instance id : "InterruptsEnable"
    // Data table instance id : "SRQ_Enable"
    // Data table instance id : "PLLUnlock_Enable"
    // Data table instance id : "PLLLock_Enable"
    // Data table instance id : "InterruptsClear"
    // Data table instance id : "Status1"
    // Data table instance id : "Status2"
    // Data table instance id : "TGPower"
    // Data table instance id : "TemperatureSensor"
    // Data table instance id : "ALCLevel"
    // Data table instance id : "ALCStart"
    // Data table instance id : "DAC_ConfigFlag"
    // Data table instance id : "ALCStep"
    // Data table instance id : "ClockNumber"
    // Data table instance id : "ClockStep"
    // Data table instance id : "ClockTotal"
    // Data table instance id : "SegmentClockTotal"
    // Data table instance id : "SegmentCounter"
    // Data table instance id : "TGSweepEnable"
    // Data table instance id : "OutputSwitch"

    // BehavioralObjectEditor object id : "TrackingGeneratorCheck"
    // BehavioralObjectEditor object id : "TrackingGeneratorBridge"
    // BehavioralObjectEditor object id : "TrackingGeneratorAmplitude"
    // BehavioralObjectEditor object id : "TrackingGeneratorFrequency"




    public partial class TrackingGeneratorLiteRev0 : TrackingGeneratorLite
    {
        //Latch
        #region Instances for Latch for this class

        public Latch SafeStateLatch = null;
        /// <summary>
        /// One public Latch per data-table id in the header, from SafeState through TGSweepEnable,
        /// 22 in all counting the SafeState field just above. Each starts null, so a read or write
        /// through any of them needs the latch assigned first. Being public, they can be reached or
        /// replaced by any holder of the object.
        /// </summary>
        public Latch InterruptsStatusLatch = null;
        public Latch SRQ_StatusLatch = null;
        public Latch InterruptsEnableLatch = null;
        public Latch SRQ_EnableLatch = null;
        public Latch PLLUnlock_EnableLatch = null;
        public Latch PLLLock_EnableLatch = null;
        public Latch InterruptsClearLatch = null;
        public Latch Status1Latch = null;
        public Latch Status2Latch = null;
        public Latch TGPowerLatch = null;
        public Latch TemperatureSensorLatch = null;
        public Latch ALCLevelLatch = null;
        public Latch ALCStartLatch = null;
        /// <summary>
        /// This is the only latch whose field name drops the underscore of its data-table id: the
        /// id is DAC_ConfigFlag but the field is DACConfigFlagLatch. SRQ_Status, SRQ_Enable and the
        /// two PLL enables keep theirs, so a search by the id text alone will not find this field.
        /// </summary>
        public Latch DACConfigFlagLatch = null;
        public Latch ALCStepLatch = null;
        public Latch ClockNumberLatch = null;
        public Latch ClockStepLatch = null;
        public Latch ClockTotalLatch = null;
        public Latch SegmentClockTotalLatch = null;
        public Latch SegmentCounterLatch = null;
        /// <summary>
        /// Last of the 22 latches. The one remaining header id, OutputSwitch, is held not as a
        /// Latch but as the BasicMux field m_OutputSwitchLatch, despite the Latch suffix in its
        /// name.
        /// </summary>
        public Latch TGSweepEnableLatch = null;

        #endregion

        //Mux
        #region Instances for Mux for this class

        public BasicMux m_OutputSwitchLatch = null;

        #endregion

        //BehavioralObjectEditor
        #region Instances for BehavioralObjectEditor for this class

        public TrackingGeneratorCheck m_TrackingGeneratorCheck = null;
        /// <summary>
        /// With the TrackingGeneratorCheck field above, these are the four behavioral objects
        /// listed in the header, one field per id named by prefixing the id with m_. All four start
        /// null until assigned.
        /// </summary>
        public TrackingGeneratorBridge m_TrackingGeneratorBridge = null;
        public TrackingGeneratorAmplitude m_TrackingGeneratorAmplitude = null;
        /// <summary>
        /// Last of the behavioral objects; unlike the latches, these fields carry the m_ prefix
        /// even though they are public.
        /// </summary>
        public TrackingGeneratorFrequency m_TrackingGeneratorFrequency = null;

        #endregion

        /// <summary>
        /// Protected rather than private, so derived classes can read the hardware capabilities. It
        /// starts null and holds nothing until assigned.
        /// </summary>
        protected HWCapabilitiesContainer m_HwCapabilities = null;
        /// <summary>
        /// Each new object starts at 22e9, that is 22 × 10^9. Being an instance field, a change to
        /// it affects only that object.
        /// </summary>
        private double m_VCOFrequency = 22e9;
        /// <summary>
        /// The settle times share the e-3 notation of the minimum sweep time, which is marked in
        /// seconds: 100e-3 is 0.1 and 50e-3 is 0.05. ALC and channel settling default to the longer
        /// 0.1, while attenuator, frequency band and PLL settling default to 0.05.
        /// </summary>
        private double m_TGALCSettleTime = 100e-3;
        private double m_TGAttenuatorSettleTime = 50e-3;
        /// <summary>
        /// Channel settling matches ALC settling at 100e-3, twice the 50e-3 used for the attenuator
        /// just above.
        /// </summary>
        private double m_TGChannelSettleTime = 100e-3;
        private double m_TGFrequencyBandSettleTime = 50e-3;
        private double m_TGPLLSettleTime = 50e-3;
        /// <summary>
        /// Defaults to 50e-3, the same 0.05 as the shorter settle times. The [sec] marker is the
        /// only explicit unit among these timing fields.
        /// </summary>
        private double m_TGMinSweepTime = 50e-3; //[sec]
        /// <summary>
        /// Created empty for each instance, unlike the three static TemperatureCoefficient fields
        /// below, which start null and are shared. Code that reads from it must allow for a Count
        /// of 0, since indexing an empty ArrayList throws ArgumentOutOfRangeException.
        /// </summary>
        private ArrayList m_TGTemperatureCoefficientOfCurrent = new ArrayList();

        // Manual GenMeas sweep
        private double m_ManualTrackDelayTime = 0.0;
        /// <summary>
        /// The default channel is InvalidChannel and not a real output, so code that reads it before
        /// a channel is chosen must handle InvalidChannel.
        /// </summary>
        private TrackingGeneratorEnums.OutputChannelEnum m_Channel = TrackingGeneratorEnums.OutputChannelEnum.InvalidChannel;
        /// <summary>
        /// Unlike the channel, the bridge field starts at a real value, OutputToRFBoard; the
        /// constructor then sets it to InvalidChannel (no bridge selected).
        /// </summary>
        private TrackingGeneratorEnums.BridgeChannelEnum m_Bridge = TrackingGeneratorEnums.BridgeChannelEnum.OutputToRFBoard;
        /// <summary>
        /// Declared without an initializer, so it is null in each new object, and any bus access
        /// through it needs it set first.
        /// </summary>
        private ILBControl m_BusCtrl;
        /// <summary>
        /// A 16-bit mask that starts at 0, with no bit set. As a ushort it can carry only bits 0 to
        /// 15, so a mask value of 0x10000 or above cannot be stored in it.
        /// </summary>
        private ushort m_SRQnMask = 0;
        /// <summary>
        /// Null until assigned. Invoking an EventHandler delegate while it is null throws a
        /// NullReferenceException, so any raise through this field depends on a prior assignment.
        /// </summary>
        private EventHandler m_EventHandler;

        /// <summary>
        /// Static with no initializer, so a single Hashtable slot is shared by every instance and
        /// stays null until assigned. A lookup made before that throws NullReferenceException.
        /// </summary>
        private static System.Collections.Hashtable m_AttenuatorBreaksHt;
        /// <summary>
        /// A static reference to one object of this same class, starting null. Because it is
        /// shared, the last instance stored there is the one that every other instance sees.
        /// </summary>
        private static TrackingGeneratorLiteRev0 sm_DataTableEventsConnecter = null;
        /// <summary>
        /// Handler slot for the attenuator-breaks calibration item. Like the handler fields below,
        /// it is a static BasicCalFile.ItemChangedEventHandler that starts null.
        /// </summary>
        private static BasicCalFile.ItemChangedEventHandler sm_TrackingGeneratorAttenuatorBreaks = null;

        #region Actuator CalData

        /// <summary>
        /// Start of a calibration grid laid out by frequency band and attenuator band. RF band 0
        /// and UW bands 1 to 4 each have attenuator bands 0 to 9, with an upper and a lower limit
        /// for each. That gives 5 × 10 × 2 = 100 CalibrationDataInfo fields, each followed by its
        /// own handler, and every block lists attenuator bands in ascending order with the upper
        /// limit before the lower.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand0UpperLimit = null;
        /// <summary>
        /// Each sm_ handler field has the same name as the m_ data field above it, so a data field
        /// and its handler can be matched by swapping the prefix. Like the data, every handler is
        /// static and starts null.
        /// </summary>
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand0UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand0LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand0LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand1UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand1UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand1LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand1LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand2UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand2UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand2LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand2LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand3UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand3UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand3LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand3LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand4UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand4UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand4LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand4LowerLimit = null;
        /// <summary>
        /// Attenuator band 5 of ten in this block. An attenuator index outside 0 to 9 has no field
        /// in any block of the grid.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand5UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand5UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand5LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand5LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand6UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand6UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand6LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand6LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand7UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand7UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand7LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand7LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand8UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand8UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand8LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand8LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand9UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand9UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand9LowerLimit = null;
        /// <summary>
        /// Last field of RF band 0. Band numbering then continues at 1 under the UW prefix instead
        /// of restarting, so the five frequency bands are numbered 0 to 4 across the two prefixes.
        /// </summary>
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand9LowerLimit = null;


        /// <summary>
        /// UW band 1 repeats the RF band 0 layout exactly: ten attenuator bands, upper limit then
        /// lower limit, each paired with its static handler.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand0UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand0UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand0LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand0LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand1UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand1UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand1LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand1LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand2UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand2UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand2LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand2LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand3UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand3UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand3LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand3LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand4UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand4UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand4LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand4LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand5UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand5UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand5LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand5LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand6UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand6UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand6LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand6LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand7UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand7UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand7LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand7LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand8UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand8UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand8LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand8LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand9UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand9UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand9LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand9LowerLimit = null;


        /// <summary>
        /// UW band 2, with the same layout of 20 data-handler pairs as the blocks above.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand0UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand0UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand0LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand0LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand1UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand1UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand1LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand1LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand2UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand2UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand2LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand2LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand3UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand3UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand3LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand3LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand4UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand4UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand4LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand4LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand5UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand5UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand5LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand5LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand6UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand6UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand6LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand6LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand7UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand7UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand7LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand7LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand8UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand8UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand8LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand8LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand9UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand9UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand9LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand9LowerLimit = null;


        /// <summary>
        /// UW band 3, same layout. To reach a limit, pick the frequency band, then the attenuator
        /// band, then upper or lower; for example, UW band 3, attenuator band 4, lower limit is
        /// m_TGCalDataOfUWBand3AttBand4LowerLimit.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand0UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand0UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand0LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand0LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand1UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand1UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand1LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand1LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand2UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand2UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand2LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand2LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand3UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand3UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand3LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand3LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand4UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand4UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand4LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand4LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand5UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand5UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand5LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand5LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand6UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand6UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand6LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand6LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand7UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand7UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand7LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand7LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand8UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand8UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand8LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand8LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand9UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand9UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand9LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand9LowerLimit = null;


        /// <summary>
        /// UW band 4 is the last frequency band. With it, the grid holds 50 upper limits and 50
        /// lower limits, all shared across instances.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand0UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand0UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand0LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand0LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand1UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand1UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand1LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand1LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand2UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand2UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand2LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand2LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand3UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand3UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand3LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand3LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand4UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand4UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand4LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand4LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand5UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand5UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand5LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand5LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand6UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand6UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand6LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand6LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand7UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand7UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand7LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand7LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand8UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand8UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand8LowerLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand8LowerLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand9UpperLimit = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand9UpperLimit = null;
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand9LowerLimit = null;
        /// <summary>
        /// Last of the 100 data-handler pairs; every field in the grid is still null at this point.
        /// </summary>
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand9LowerLimit = null;

        #endregion


        /// <summary>
        /// Three static temperature-coefficient entries for low, normal and high temperature, each
        /// with its own handler slot. All six fields start null and are shared by every instance,
        /// while the per-instance coefficient list near the top starts empty instead.
        /// </summary>
        private static TemperatureCoefficient m_TGTemperatureCoefficientsOfLowTemperature = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGTemperatureCoefficientsOfLowTemperature = null;
        private static TemperatureCoefficient m_TGTemperatureCoefficientsOfNormalTemperature = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGTemperatureCoefficientsOfNormalTemperature = null;
        private static TemperatureCoefficient m_TGTemperatureCoefficientsOfHighTemperature = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGTemperatureCoefficientsOfHighTemperature = null;

        /// <summary>
        /// These three handlers have no static data field beside them. The temperature coefficient,
        /// settle time and minimum sweep time values they are named for appear only as the instance
        /// fields with defaults near the top and the coefficient list.
        /// </summary>
        private static BasicCalFile.ItemChangedEventHandler sm_TGTemperatureCoefficient = null;
        private static BasicCalFile.ItemChangedEventHandler sm_TGSettleTime = null;
        /// <summary>
        /// Last declared field; like every static handler here, it starts null.
        /// </summary>
        private static BasicCalFile.ItemChangedEventHandler sm_TGMinSweepTime = null;
    }
}
