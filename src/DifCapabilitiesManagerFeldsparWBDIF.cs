/*
 * Builds the digital-IF capability records for a wideband receiver. Bind and ReBind look up the
 * receiver, utility, signal-route, compensator and bus-out objects from the hardware manager.
 * CreateDifCapabilitiesContainer, which needs those fields bound first, reads them to fill a new
 * container with IF frequency, bandwidth, sample-rate, gain and capture-depth limits. The analog
 * IF route's type chooses the bandwidth family, and licensed software options narrow the bandwidth
 * within it. When the extended or chirp compensators are bound, copies of the base container are
 * made with wider bandwidth. SetDoubler is a one-way switch: it doubles bandwidth and sample rate
 * in containers already made and makes later ones double their own.
 */
using System;

using Agilent.Physics;
using Agilent.PhysicsServices;
using Agilent.CommonBaseband.HWControl;
using HADS.SigAcq;
using HADS.RFModel;

namespace HADS
{
    public class DifCapabilitiesManagerFeldsparWBDIF : DifCapabilitiesManager
    {
        /// <summary>
        /// Obtained through a hard cast in ReBind, so a registered object of another type throws
        /// InvalidCastException there. Its API supplies the sample-rate limits, and it also
        /// supplies OverSampleRatio and MaxRamAccumulatorRate.
        /// </summary>
        FeldsparWBDIFReceiver m_FeldsparWBDIFReceiver;
        FeldsparWBDIFUtil m_FeldsparWBDIFUtil;
        FeldsparWBDIFExtendedIfFreqRespCompensator m_feldsparWBDIFExtendedIfFreqRespCompensator;
        FeldsparWBDIFChirpIfFreqRespCompensator m_feldsparWBDIFChirpIfFreqRespCompensator;
        /// <summary>
        /// Its runtime type, not a setting, picks the bandwidth family: Aif140SignalRoute gives
        /// B140 or B160, Aif255SignalRoute gives B255, and any other type or null makes
        /// CreateDifCapabilitiesContainer throw.
        /// </summary>
        AifSignalRoute m_WideBandAifSignalRoute;
        /// <summary>
        /// Null when nothing of this class is registered under that name; only its presence is
        /// used, to set the LVDS digital IQ bus on each container.
        /// </summary>
        FeldsparWBDIFDigitalBusOut m_WbdifDigitalBusOut;
        /// <summary>
        /// Reset to false by every Bind and set only by SetDoubler; while true, each container
        /// created gets doubled bandwidth and sample rate.
        /// </summary>
        bool m_Doubler;
        public bool Doubler { get { return m_Doubler; } }
        public bool Is255
        {
            get
            {
                return (m_WideBandAifSignalRoute is Aif255SignalRoute); // This will result in a little faster response than comparing to sr.WIDEBAND_IF_255MHZ;				
            }
        }

        /// <summary>
        /// The base binds first, then the doubler flag is reset and ReBind resolves the receiver
        /// and utility. The remaining lookups use as-casts, so a missing compensator or bus-out
        /// leaves its field null and only disables the matching capability.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_Doubler = false;
            ReBind(hwMgr);
            m_feldsparWBDIFExtendedIfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFExtendedIfFreqRespCompensator") as FeldsparWBDIFExtendedIfFreqRespCompensator;
            m_WideBandAifSignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as AifSignalRoute;
            m_feldsparWBDIFChirpIfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFChirpIfFreqRespCompensator") as FeldsparWBDIFChirpIfFreqRespCompensator;
            // on PSA, the WBDIFExtensionDigitalBusOut will map to the FeldsparWBDIFDigitalBusOut class.  This check for the class 
            // allows us to keep using the same ownerGuid to both WBDIFExtension and WBDIFExtensionDigitalBusOut
            m_WbdifDigitalBusOut = hwMgr.GetHardware("WBDIFExtensionDigitalBusOut") as FeldsparWBDIFDigitalBusOut;
        }
        /// <summary>
        /// Refreshes only the receiver and utility references and returns false in every case,
        /// telling callers no capability update is needed.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_FeldsparWBDIFReceiver = (FeldsparWBDIFReceiver)hwMgr.GetHardware("FeldsparWBDIFReceiver");
            m_FeldsparWBDIFUtil = hwMgr.GetHardware("FeldsparWBDIFUtil") as FeldsparWBDIFUtil;
            return false; // no update needed
        }
        /// <summary>
        /// On the first call, MaxIFBw and MaxSampleRate are doubled in every digital DIF container
        /// already present, e.g. 140 MHz becomes 280 MHz. Later calls skip the loop, so values are
        /// never doubled twice. Containers made after this call are doubled inside
        /// CreateDifCapabilitiesContainer instead.
        /// </summary>
        public void SetDoubler()
        {
            if (!m_Doubler)
            {
                // adjust the existing diff containers
                DifCapabilitiesContainer[] difDifs = m_HWCapabilitiesContainer.GetAllDifsByType(IFTypes.Digital);
                for (int i = 0; i < difDifs.Length; i++)
                {
                    difDifs[i].MaxIFBw *= 2;
                    difDifs[i].MaxSampleRate *= 2; // by definition the upsampler will be enabled if the sample rate is set to more than 120MHz
                }
            }
            m_Doubler = true;
        }
        /// <summary>
        /// Builds one base container and, depending on the bound compensators and licensed options,
        /// up to two wider copies. bwOption only matters with a 140 route, where B160 selects the
        /// 160 family; otherwise the route type alone decides.
        /// </summary>
        protected override void CreateDifCapabilitiesContainer(string name, IFTypes iftype, BandwidthOptions bwOption, string request)
        {
            // two different types but they will be created with similiar processes so do them both at same time

            PathModelOptions pathModelOptions = PathModelOptions.Instance; // so we can query the software options

            // These are generic objects that are necessary for both DIF types
            string[] supportedFilterTypes = { "None", "RaisedCosine", "RootCosine", "ShortNyquist", "RootShortNyquist", "Gaussian", "Custom" };
            string[] accumulatorModes = { "Off", "VectorAverage" };
            string[] bitPackingList = { "Pack32Bits", "Pack64Bits", "Auto" };
            // The container accepts exactly the one acquisition request passed in.
            string[] sar = { request };

            BandwidthOptions bw = BandwidthOptions.B10;

            if (m_WideBandAifSignalRoute is Aif140SignalRoute)
            {
                bw = BandwidthOptions.B140;
                if (bwOption == BandwidthOptions.B160) { bw = BandwidthOptions.B160; }
            }
            else if (m_WideBandAifSignalRoute is Aif255SignalRoute)
                bw = BandwidthOptions.B255;
            else
                throw new Exception("FeldsparWBDIFIQGenerator::Init() - Wide band analog IF not currently supported");

            // Taken from the shared capabilities container, as are the extended and chirp copies
            // below.
            DifCapabilitiesContainer diff = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();
            diff.Name = name;
            // Both API layers must exist before live limits are read; otherwise the fixed 200 MHz
            // and 10 Hz limits below are used.
            if ((m_FeldsparWBDIFReceiver.ReceiverApi != null) && (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi != null))
            {
                // If the Rx FPGA version supports programmable sample rates, the rate will default to 143.75 MHz.
                // Otherwise the rate is fixed at 143.75 MHz.
                diff.MaxSampleRate = m_FeldsparWBDIFReceiver.ReceiverApi.AdcSampleRate;
                diff.MinSampleRate = m_FeldsparWBDIFReceiver.ReceiverApi.MinSampleRate;
            }
            else
            {
                // This code path will only active when the Physics code is initializing.
                // The receiver api doesn't exist so just create some sample rate limits.
                diff.MaxSampleRate = 2.0E8;
                diff.MinSampleRate = 10.0;
            }
            diff.SampleRateEnabled = true;
            diff.SupportedAcquisitionRequests = sar;
            diff.MinIFGain = -31;
            diff.MaxIFGain = 15;
            diff.IFGainStep = 1;
            diff.IFType = iftype.ToString();
            diff.ADCScaleBits = 16;
            // Uses the enum's zero value rather than querying the FPGA.
            diff.DeviceCapability = default(FpgaCapability).ToString();
            if (m_WbdifDigitalBusOut != null)
            {
                diff.DigitalIQOutputBus = "LVDS";
            }
            diff.MaxTriggerInterpolatorInSamples = 3;

            // B140 and B160 get identical settings. With B1X the receiver's maximum sample rate is
            // kept. With B1A or B85 it becomes MaxIFBw times the receiver's OverSampleRatio, e.g.
            // a ratio of 1.25 gives 125 MHz × 1.25 = 156.25 MHz or 85 MHz × 1.25 = 106.25 MHz.
            // Options are tested in that order, so B1X wins when several are licensed. Having none
            // of them throws.
            switch (bw)
            {
                case BandwidthOptions.B140:
                    diff.IFFreq = 3.0E8;
                    if (pathModelOptions.IsOption("B1X"))
                    {
                        diff.MaxIFBw = 1.40E8;
                        diff.MinIFBw = 1;
                    }
                    else if (pathModelOptions.IsOption("B1A"))
                    {
                        diff.MaxIFBw = 1.25E8;
                        diff.MaxSampleRate = diff.MaxIFBw * m_FeldsparWBDIFReceiver.OverSampleRatio;
                        diff.MinIFBw = 1;
                    }
                    else if (pathModelOptions.IsOption("B85"))
                    {
                        diff.MaxIFBw = 8.5E7;
                        diff.MaxSampleRate = diff.MaxIFBw * m_FeldsparWBDIFReceiver.OverSampleRatio;
                        diff.MinIFBw = 1;
                    }
                    else
                    {
                        throw new Exception("DifCapabilitiesManagerFeldsparWBDIF::CreateDifCapabilitiesContainer() - Bandwidth option not currently supported");
                    }
                    break;
                case BandwidthOptions.B160:
                    diff.IFFreq = 3.0E8;
                    if (pathModelOptions.IsOption("B1X"))
                    {
                        diff.MaxIFBw = 1.40E8;
                        diff.MinIFBw = 1;
                    }
                    else if (pathModelOptions.IsOption("B1A"))
                    {
                        diff.MaxIFBw = 1.25E8;
                        diff.MaxSampleRate = diff.MaxIFBw * m_FeldsparWBDIFReceiver.OverSampleRatio;
                        diff.MinIFBw = 1;
                    }
                    else if (pathModelOptions.IsOption("B85"))
                    {
                        diff.MaxIFBw = 8.5E7;
                        diff.MaxSampleRate = diff.MaxIFBw * m_FeldsparWBDIFReceiver.OverSampleRatio;
                        diff.MinIFBw = 1;
                    }
                    else
                    {
                        throw new Exception("DifCapabilitiesManagerFeldsparWBDIF::CreateDifCapabilitiesContainer() - Bandwidth option not currently supported");
                    }
                    break;
                // B255 ignores the bandwidth options and keeps the receiver's sample rate. It also
                // enables hardware dBFS, sets a clipping offset and raises the trigger
                // interpolator from 3 to 40 samples.
                case BandwidthOptions.B255:
                    diff.IFFreq = 7.5E8;
                    diff.MaxIFBw = 255.176E6;
                    diff.MinIFBw = 1;
                    diff.HardwareDBFS = true;
                    diff.ADCClippingLevelOffset = 10;
                    diff.MaxTriggerInterpolatorInSamples = 40.0;
                    break;
                default:
                    throw new Exception("DifCapabilitiesManagerFeldsparWBDIF::CreateDifCapabilitiesContainer() - Bandwidth option not currently supported");
            }
            diff.SupportedChannelFilterShapes = supportedFilterTypes;
            diff.HardwareCorrectionsSupported = true;
            diff.OverSampleRatio = m_FeldsparWBDIFReceiver.OverSampleRatio;
            diff.MaxIQPoints = 8000000;
            diff.SupportedAccumulatorModes = accumulatorModes;
            diff.MaxRamAccumulatorRate = m_FeldsparWBDIFReceiver.MaxRamAccumulatorRate;
            diff.CapturePlaybackSupported = true;
            diff.SupportedCaptureBitPacking = bitPackingList;
            diff.ExtAmpCorSupportedInHw = true;
            diff.SyncSupported = false;
            diff.MaxTriggerInterpTimeInSec = 0;
            diff.MaxSyncTriggerTimeInSamples = 0;
            diff.HardbopControlEnabled = true;
            diff.UseMaxCaptureForPreTriggerLimit = true;
            // Segmented capture is considered only with DP4. Simulated hardware always reports it,
            // and real hardware asks the receiver. If the receiver API is missing, the container's
            // default is left.
            if (pathModelOptions.IsOption("DP4") == true)
            {
                if (SimulatedHardware)
                {
                    diff.SegmentedCaptureSupported = true;
                }
                else
                {
                    if ((m_FeldsparWBDIFReceiver.ReceiverApi != null) && (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi != null))
                    {
                        diff.SegmentedCaptureSupported = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.SegmentedCapture.Available;
                    }
                }
            }

            // Runs after the switch so it scales whichever family was chosen. For example, B255
            // goes from 255.176 MHz to 510.352 MHz and its trigger interpolator from 40 to 45
            // samples. The IF list offers two frequencies, with the higher one selected.
            if (m_Doubler)
            {
                double[] IFFreqList = new double[2];
                diff.MaxIFBw *= 2;
                diff.MinIFBw = 1;
                diff.MaxSampleRate = 2 * diff.MaxSampleRate;
                diff.IFFreq = 8.771484375E8;
                IFFreqList[0] = 7.5E8;
                IFFreqList[1] = 8.771484375E8;
                diff.IFFreqList = IFFreqList;
                diff.MaxTriggerInterpolatorInSamples += 5;
            }
            // Simulated hardware gets a fixed depth of 2^28 samples. Real hardware divides
            // capture-memory bytes by 8 bytes per sample, so 2 GiB gives 268435456 samples. If the
            // utility is missing, the depth keeps its default.
            if (m_HWCapabilitiesContainer.SimulatedHardware == true)
            {
                diff.MaxCaptureSamples = 268435456; // 28bits deep
            }
            else
            {
                if (m_FeldsparWBDIFUtil != null)
                {
                    diff.MaxCaptureSamples = m_FeldsparWBDIFUtil.CaptureMemorySize / 8; // 4byte reads * 2 (I&Q)
                    if ((pathModelOptions.IsOption("DP4") == false) && (diff.MaxCapturePlaybackSamples > 268435456))
                    {
                        diff.MaxCaptureSamples = 268435456; // 28bits deep, clamp the maximum to N9030A (N9030B does not need to clamp)
                    }
                }
            }
            // Computed once the depth is final, so 32-bit packing allows twice the 64-bit depth,
            // e.g. 2^28 becomes 2^29.
            diff.MaxCaptureSamples32BitPacking = 2 * diff.MaxCaptureSamples; // 4byte reads * 2 (I&Q)

            // The extended copy inherits every setting above, doubling included. Only its
            // bandwidth is replaced, by the compensator's ExtendedFrequency, which is doubled
            // again in doubler mode.
            if (m_feldsparWBDIFExtendedIfFreqRespCompensator != null)
            {
                DifCapabilitiesContainer diffExtended = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();
                diffExtended.Copy(diff);
                diffExtended.MaxIFBw = m_feldsparWBDIFExtendedIfFreqRespCompensator.ExtendedFrequency;
                diffExtended.MinIFBw = 1;
                diffExtended.Name = name + "_Extended";
                diffExtended.ExtendIfFlatness = true;
                diffExtended.SetRequiredVersion("17.17.0.0");
                if (m_Doubler)
                {
                    diffExtended.MaxIFBw *= 2;
                    diffExtended.MinIFBw = 1;
                    // The copied sample rate is already doubled in doubler mode, so it is kept
                    // as copied.
                }
            }
            // The chirp copy needs a chirp compensator, the B160 family and both B1X and B1Y. It
            // gets 160 MHz, or 320 MHz with the doubler, and uses the same _Extended name suffix
            // as the extended copy.
            if ((m_feldsparWBDIFChirpIfFreqRespCompensator != null) &&
                (bw == BandwidthOptions.B160) &&
                pathModelOptions.IsOption("B1X") &&
                pathModelOptions.IsOption("B1Y"))
            {
                DifCapabilitiesContainer diffChirp = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();
                diffChirp.Copy(diff);
                diffChirp.MaxIFBw = 1.6E8; // if this is not larger than base bandwidth i.e. 140MHz or 255Mhz, it will not be added to the list of Diffs that physics gives signal server
                diffChirp.MinIFBw = 1;
                diffChirp.Name = name + "_Extended";
                diffChirp.ExtendIfFlatness = true;
                if (m_Doubler)
                {
                    diffChirp.MaxIFBw *= 2;
                    diffChirp.MinIFBw = 1;
                }
            }
        }
    }
}
