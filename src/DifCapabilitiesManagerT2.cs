/*
 * Builds the digital-IF capability record for a receiver with 10, 25 and 40 MHz bandwidth classes.
 * Bind fetches the ADC dither, receiver and synthesizer objects. CreateDifCapabilitiesContainer,
 * which needs them bound first, fills one container with common limits. It then picks IF
 * frequency, ADC bits, bandwidth, sample rate and trigger timing from the requested bandwidth
 * option and the licensed software options.
 */
using Agilent.Physics;
using Agilent.PhysicsServices;
using Agilent.CommonBaseband.HWControl;
using HADS.SigAcq;
using HADS.AifSignalRouteEnums;
using HADS.RFModel;


namespace HADS
{
    public class DifCapabilitiesManagerT2 : DifCapabilitiesManager
    {
        /// <summary>
        /// Each maximum sample rate below is its bandwidth times this ratio: 10 MHz gives 12.5 MHz,
        /// 25 MHz gives 31.25 MHz and 40 MHz gives 50 MHz.
        /// </summary>
        const double sm_OverSampleRatio = 1.25;
        const double sm_MaxIFBW_DIF10 = 10.0E6;
        const double sm_MaxIFBW_DIF25 = 25.0E6;
        const double sm_MaxIFBW_DIF40 = 40.0E6;
        const double sm_MaxSampleRate_DIF10 = 12.5E6;
        const double sm_MaxSampleRate_DIF25 = 31.25E6;
        const double sm_MaxSampleRate_DIF40 = 50.00E6;
        const double sm_MinSampleRate = 10.0;

        T2Receiver m_T2Receiver;
        AdcDither m_AdcDither;
        Synthesizer m_Synthesizer;

        /// <summary>
        /// AdcDither and T2Receiver are hard-cast, so a registered object of another type throws
        /// InvalidCastException. The synthesizer uses as and may be null, which only leaves list IQ
        /// configuration off.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            m_AdcDither = (AdcDither)hwMgr.GetHardware("AdcDither");
            m_T2Receiver = (T2Receiver)hwMgr.GetHardware("T2Receiver");
            m_Synthesizer = hwMgr.GetHardware("Synthesizer") as Synthesizer;
        }

        protected override void CreateDifCapabilitiesContainer(string name, IFTypes iftype, BandwidthOptions bwOption, string request)
        {
            string[] supportedFilterTypes = { "Gaussian", "Flattop" };
            string[] supportedChannelTypes = { "None", "RaisedCosine", "RootCosine", "ShortNyquist", "RootShortNyquist", "Gaussian", "Custom" };
            string[] accumulatorModes = { "Off", "PowerAccumulation", "VectorAverage" };
            string[] bitPackingList = { "Pack32Bits", "Pack64Bits", "Auto" };
            string[] sar = { request };

            DifCapabilitiesContainer diff = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();

            diff.Name = name;
            diff.SupportedAcquisitionRequests = sar;
            diff.SupportedFilterShapes = supportedFilterTypes;
            diff.SupportedChannelFilterShapes = supportedChannelTypes;
            diff.ADCDitherHighAvailable = m_AdcDither.HighAvailable;
            diff.CapturePlaybackSupported = true;
            diff.DigitalIQOutputBus = "LVDS";
            diff.HardwareCorrectionsSupported = true;
            diff.MinIFGain = -12.0;
            diff.MaxIFGain = 12.0;
            diff.IFGainStep = 1.0;
            diff.IFType = iftype.ToString();
            diff.MaxIQPoints = ToronadoDigitalIf.MaxSamples;
            diff.MinIQPoints = (int)m_T2Receiver.MinCaptureSamples;
            diff.MinSampleRate = sm_MinSampleRate;
            diff.OverSampleRatio = sm_OverSampleRatio;
            diff.SampleRateEnabled = true;
            diff.SupportedAccumulatorModes = accumulatorModes;
            diff.MaxRamAccumulatorRate = m_T2Receiver.MaxRamAccumulatorRate;
            diff.SupportedCaptureBitPacking = bitPackingList;
            diff.MaxPwrAccSamples = 16252928;
            diff.ExtAmpCorSupportedInHw = true;
            if ((m_Synthesizer != null) && (m_Synthesizer.HwAccListIqConfigSupported == true))
            {
                diff.HwAccListIQConfigSupported = true;
            }


            // Simulated hardware gets a fixed depth of 2^28 samples. The 32-bit packing depth
            // below is twice whichever depth was set.
            if (m_HWCapabilitiesContainer.SimulatedHardware == true)
            {
                diff.MaxCaptureSamples = 268435456;   // 28bits deep
            }
            else
            {
                diff.MaxCaptureSamples = m_T2Receiver.MaxCaptureSamples;
            }
            diff.MaxCaptureSamples32BitPacking = 2 * diff.MaxCaptureSamples; // 4byte reads * 2 (I&Q)

            // DDR is reported only when the receiver and both API layers exist and the Rx FPGA
            // reports the Ddr capability; otherwise Standard is used.
            if ((m_T2Receiver != null) && (m_T2Receiver.ReceiverApi != null) && (m_T2Receiver.ReceiverApi.ReceiverApi != null) && (m_T2Receiver.ReceiverApi.ReceiverApi.RxFpga.HaveCapability(Agilent.CommonBaseband.HWControl.RxFpga.Capability.Ddr)))
            {
                diff.DeviceCapability = FpgaCapability.DDR.ToString();
            }
            else
            {
                diff.DeviceCapability = FpgaCapability.Standard.ToString();
            }

            diff.MinIFBw = 1.0;
            // Replaces the 10 Hz minimum set earlier: 1 Hz × 1.25 gives 1.25 Hz.
            diff.MinSampleRate = diff.MinIFBw * diff.OverSampleRatio;
            // The requested option picks the hardware path, and the licensed options cap its
            // bandwidth.
            switch (bwOption)
            {
                // This path keeps a 50 MHz sample rate even when licensing limits bandwidth to 25
                // or 10 MHz. B40 is tested before B25, so B40 wins when both are licensed.
                case BandwidthOptions.B40:
                    diff.IFFreq = 250.0E6;
                    diff.ADCScaleBits = 14;
                    if (PathModelOptions.Instance.IsOption("B40"))
                    {
                        diff.MaxIFBw = sm_MaxIFBW_DIF40;
                    }
                    else if (PathModelOptions.Instance.IsOption("B25"))
                    {
                        diff.MaxIFBw = sm_MaxIFBW_DIF25;
                    }
                    else
                    {
                        diff.MaxIFBw = sm_MaxIFBW_DIF10;
                    }

                    diff.MaxSampleRate = sm_MaxSampleRate_DIF40;
                    diff.SyncSupported = true;
                    diff.MaxTriggerInterpTimeInSec = 60.0E-6;
                    diff.MaxSyncTriggerTimeInSamples = 3000;
                    diff.UseMaxCaptureForPreTriggerLimit = true;
                    break;
                // Either B40 or B25 unlocks 25 MHz here; with neither, the path is limited to 10
                // MHz.
                case BandwidthOptions.B25:
                    diff.IFFreq = 322.5E6;
                    diff.ADCScaleBits = 16;
                    if (PathModelOptions.Instance.IsOption("B40") || PathModelOptions.Instance.IsOption("B25"))
                    {
                        diff.MaxIFBw = sm_MaxIFBW_DIF25;
                    }
                    else
                    {
                        diff.MaxIFBw = sm_MaxIFBW_DIF10;
                    }

                    diff.MaxSampleRate = sm_MaxSampleRate_DIF25;
                    diff.SyncSupported = true;
                    diff.MaxTriggerInterpTimeInSec = 75.0E-6;
                    diff.MaxSyncTriggerTimeInSamples = 3350;
                    diff.UseMaxCaptureForPreTriggerLimit = true;
                    break;
                // Any other option, including values not listed, falls through to the 10 MHz
                // settings.
                case BandwidthOptions.B10:
                default:
                    diff.IFFreq = 322.5E6;
                    diff.ADCScaleBits = 16;
                    diff.MaxIFBw = sm_MaxIFBW_DIF10;
                    diff.MaxSampleRate = sm_MaxSampleRate_DIF10;
                    diff.SyncSupported = true;
                    diff.MaxTriggerInterpTimeInSec = 75.0E-6;
                    diff.MaxSyncTriggerTimeInSamples = 3350;
                    diff.UseMaxCaptureForPreTriggerLimit = true;
                    break;
            }
        }
    }
}
