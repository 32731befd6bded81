using System;

using Agilent.Physics;
using Keysight.Physics.IVIDriverAdapter;
using HADS.SigAcq;

namespace HADS
{
    /// <summary>
    /// Capabilities for the auxiliary wideband DIF. Only the 1 GHz analog IF route is supported;
    /// any other route throws.
    /// </summary>
    public class DifCapabilitiesManagerAuxWBDIF : DifCapabilitiesManager
    {
        /// <summary>
        /// Uses the auxiliary wide bandwidth digital IF object instead of the wide band signal path
		/// used by the DifCapabilitiesManager class (for the main DIF)
        /// </summary>

        protected AuxWBDIFReceiver m_AuxWBDIFReceiver;
        protected AifSignalRoute m_AuxWideBandAifSignalRoute;
        protected LoDitheringCompensator m_LoDitherComp;



        #region Public Methods
        // Bind Function for instance assignment
        // Called once at startup or on Reset All per Normal
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // ReBind only refreshes these references. It returns false, and Bind ignores that
            // result.
            ReBind(hwMgr);
        }

        // Bind Function for instance assignment
        // Called on Preset
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_AuxWBDIFReceiver = hwMgr.GetHardware("AuxWBDIFReceiver") as AuxWBDIFReceiver;
            m_AuxWideBandAifSignalRoute = hwMgr.GetHardware("AuxWideBandAifSignalRoute") as AifSignalRoute;
            m_LoDitherComp = hwMgr.GetHardware("LoDitheringCompensator") as LoDitheringCompensator;

            return false;
        }
        #endregion

        #region protected methods

        // Functions starting with CreateXXX are the Template Method pattern's primitive operations (ie. they are intended to be overridden)
        protected override void CreateDifCapabilitiesContainer(string name, IFTypes iftype, BandwidthOptions bwOption, string request)
        {
            // Throws unless the route is an Aif1GHzSignalRoute, so wbOption is always B1G after
            // this check and the else branch below cannot run.
            string[] capturePackingModeList = { "Pack32Bits", "Auto" };

            double oversampleRatio = 1.25; // TRON has fixed 1.25 over-sampling

            String[] acqRequests = new String[] { request };

            // Create the DifCapabilityContainer
            //
            DifCapabilitiesManager.BandwidthOptions wbOption = DifCapabilitiesManager.BandwidthOptions.B10;
            if (m_AuxWideBandAifSignalRoute is Aif1GHzSignalRoute)
            {
                wbOption = DifCapabilitiesManager.BandwidthOptions.B1G;
            }
            else
            {
                throw new Exception("AuxWBDIF::Init() - Wide band analog IF not currently supported");
            }



            DifCapabilitiesContainer difCapabilityContainer;
            difCapabilityContainer = this.m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();
            difCapabilityContainer.Name = name;
            difCapabilityContainer.SampleRateEnabled = true;
            difCapabilityContainer.SupportedAcquisitionRequests = acqRequests;
            difCapabilityContainer.MinIFGain = -15;
            difCapabilityContainer.MaxIFGain = 0;
            difCapabilityContainer.IFGainStep = 1;
            difCapabilityContainer.IFType = iftype.ToString();
            difCapabilityContainer.ADCScaleBits = 12;
            difCapabilityContainer.IFFreq = 750e6;                   // 750 MHz, WB FE Board IF freq


            difCapabilityContainer.MaxIFBw = 1000e6;                // 1.0 GHz, WB FE Board
            difCapabilityContainer.MinIFBw = 40e6;                  // 40 MHz, WB FE Board

            // These sample rates are provisional. MaxSampleRate and MaxIFBw are recomputed below
            // from the installed option.
            difCapabilityContainer.MaxSampleRate = difCapabilityContainer.MaxIFBw * oversampleRatio;
            difCapabilityContainer.MinSampleRate = difCapabilityContainer.MinIFBw * oversampleRatio;


            // non-oscillator DIFs with exception to Toronado DIFs always use INTERNAL clock for device clock
            difCapabilityContainer.DeviceCapability = FpgaCapability.INTERNAL.ToString();


            difCapabilityContainer.MaxCaptureSamples = (ulong)(MD2DriverAdapter.MaxOutputSamples / 4);			// Low IQ points max capture
            difCapabilityContainer.MaxCaptureSamples32BitPacking = 0;                                   // 32 bit packing is not supported


            double maxIFBW = difCapabilityContainer.MaxIFBw;
            // Options are checked in this order: B1G/H1G gives 1e9, B5X gives 510e6, B2X gives
            // 255e6. With none of them present, the 1000e6 default stays.
            if (wbOption == BandwidthOptions.B1G)
            {
                if (PathModelOptions.Instance.IsOption("B1G") ||
                    PathModelOptions.Instance.IsOption("H1G"))
                {
                    // For B1G & H1G
                    maxIFBW = 1e9;
                }
                else if (PathModelOptions.Instance.IsOption("B5X"))
                {
                    // For B5X (maxIFBw is still 1GHz)
                    maxIFBW = 510e6;
                }
                else if (PathModelOptions.Instance.IsOption("B2X"))
                {
                    // For B2X (maxIFBw is still 1GHz)
                    maxIFBW = 255e6;
                }
            }
            else
            {
                throw new Exception("DifCapabilitiesManagerAuxWBDIF::CreateDifCapabilitiesContainer() - Bandwidth option not currently supported");
            }

            // Max sample rate is 1.25 times the max IF bandwidth. For example, 255e6 gives
            // 318.75e6.
            difCapabilityContainer.MaxSampleRate = maxIFBW * oversampleRatio;
            difCapabilityContainer.MaxIFBw = maxIFBW;

            difCapabilityContainer.HardwareCorrectionsSupported = true;

            difCapabilityContainer.OverSampleRatio = oversampleRatio;
            difCapabilityContainer.MaxIQPoints = 8000000;
            difCapabilityContainer.CapturePlaybackSupported = true;                             // PLAYBACK is supported

            difCapabilityContainer.SupportedCaptureBitPacking = capturePackingModeList;     // supports CaptureBitPacking 32 bits and also auto
            difCapabilityContainer.ExtAmpCorSupportedInHw = false;                          // External amplitude corrections NOT done in HW
            difCapabilityContainer.SyncSupported = false;                                   // SIGTAP_SYNC_BEGIN is not supported by Tron

            difCapabilityContainer.MaxTriggerInterpTimeInSec = 0;                               // no retriggering on TRON
            difCapabilityContainer.MaxSyncTriggerTimeInSamples = 0;                             // no retriggering on TRON, no SYNC, hence no Holdoff
            difCapabilityContainer.MaxTriggerInterpolatorInSamples = 5;

            difCapabilityContainer.HardbopControlEnabled = false;
            difCapabilityContainer.UseMaxCaptureForPreTriggerLimit = true;

            difCapabilityContainer.HardwareDBFS = true;
            // Gen2 routes leave NominalIFGainSNR unset.
            if (!(m_AuxWideBandAifSignalRoute is Aif1GHzSignalRouteGen2))
            {
                difCapabilityContainer.NominalIFGainSNR = -10;                                     // needed to create nominal level for calibration
            }
            difCapabilityContainer.ADCClippingLevelOffset = 0;                                  // adjust this for when we take into account the "backoff" (factor) to avoid clipping

            // A missing compensator leaves LoDitheringSupported at the container's default.
            if (m_LoDitherComp != null && m_LoDitherComp.DitheringSupported)
            {
                difCapabilityContainer.LoDitheringSupported = true;
            }

        }
        #endregion
    }
}
