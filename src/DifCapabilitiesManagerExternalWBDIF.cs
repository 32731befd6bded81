using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Keysight.Physics;
using HADS.SigAcq;

namespace HADS
{
    public class DifCapabilitiesManagerExternalWBDIF : DifCapabilitiesManager
    {
        #region Declarations

        protected ExternalWBDIFReceiver m_ExternalWBDIFReceiver;
        protected AifSignalRoute m_AuxWideBandAifSignalRoute;      
        #endregion

        public override void Dismiss()
        {
        }
        /// <summary>
        /// Bind to hwMgr
        /// </summary>
        /// <param name="hwMgr">Hardware manager that holds the references</param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            ReBind(hwMgr);
        }
        /// <summary>
        /// ReBind to hwMgr. We merly do this to update any references that would have
        /// changed in moving to a new personality
        /// </summary>
        /// <param name="hwMgr">Hardware manager that holds the object references</param>
        /// <returns>True: if new hwMgr does not have the required hw object; False: otherwise </returns>
        public override bool ReBind(HardwareManager hwMgr)
        {
            // Looked up again on every rebind so the references follow the current hardware
            // manager; missing hardware leaves null.
            m_ExternalWBDIFReceiver = (hwMgr.GetHardware("ExternalWBDIFReceiver") as ExternalWBDIFReceiver);
            m_AuxWideBandAifSignalRoute = (hwMgr.GetHardware("AuxWideBandAifSignalRoute") as AifSignalRoute);
           
            return false;
        }

        // Create the DifCapabilitiesContainer from MDXAuxWideBandAIFReceiver
        protected override void CreateDifCapabilitiesContainer(string name,
            IFTypes iftype, DifCapabilitiesManager.BandwidthOptions bwOption, string request)
        {
            // Sample rates are bandwidths times this ratio, e.g. 500 MHz maximum IF bandwidth
            // gives 625 MHz and 40 MHz minimum gives 50 MHz.
            double oversampleRatio = 1.25;
            PathModelOptions pathModelOptions = PathModelOptions.Instance;

            // For MDX  (ExternalWBDIFRx), the possible choices are Pack32Bits, Pack 64BITS
            // We will pass in the request from the caller
            string[] acquistionRequests = new string[] { request };

            DifCapabilitiesContainer difCapabilitiesContainer = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();
            difCapabilitiesContainer.Name = name;
            difCapabilitiesContainer.SampleRateEnabled = true;
            difCapabilitiesContainer.SupportedAcquisitionRequests = acquistionRequests;

            difCapabilitiesContainer.MinIFGain = -15.0;
            difCapabilitiesContainer.MaxIFGain = 0.0;
            difCapabilitiesContainer.IFGainStep = 1.0;
            difCapabilitiesContainer.IFType = iftype.ToString();
            difCapabilitiesContainer.ADCScaleBits = 12;

            // The 5CX option moves the IF to 5 GHz with 4 GHz bandwidth, giving a 5 GHz maximum
            // sample rate; otherwise 300 MHz IF with 500 MHz bandwidth.
            if (pathModelOptions.IsOption("5CX")) 
            {
                difCapabilitiesContainer.IFFreq = 5E9;
                difCapabilitiesContainer.MaxIFBw = 4E9;  // MDFCAP : this needs to match with analysis bw
            }
            else
            {
                difCapabilitiesContainer.IFFreq = 300E6;
                difCapabilitiesContainer.MaxIFBw = 500E6;  // MDFCAP : this needs to match with analysis bw
            }
            difCapabilitiesContainer.MinIFBw = 40E6;
            // Must follow the IF bandwidth choice above, since both rates are derived from it.
            difCapabilitiesContainer.MaxSampleRate = difCapabilitiesContainer.MaxIFBw * oversampleRatio;
            difCapabilitiesContainer.MinSampleRate = difCapabilitiesContainer.MinIFBw * oversampleRatio;

            difCapabilitiesContainer.DeviceCapability = Agilent.Physics.FpgaCapability.NotSet.ToString();

            // A quarter of the driver's output sample limit is advertised as the capture limit.
            difCapabilitiesContainer.MaxCaptureSamples = (ulong)(Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.MaxOutputSamples / 4L);

            // The 32-bit packing limit is kept equal to the general capture limit.
            difCapabilitiesContainer.MaxCaptureSamples32BitPacking = difCapabilitiesContainer.MaxCaptureSamples;     
           
            // Recomputes the same value as above; it must still come after MaxIFBw is set.
            difCapabilitiesContainer.MaxSampleRate = difCapabilitiesContainer.MaxIFBw * oversampleRatio;
            difCapabilitiesContainer.ExtendIfFlatness = false;

            // Supported Filter Shapes
            string[] supportedFilterShapes = new string[] { "None", "RaisedCosine", "RootCosine", "ShortNyquist", "RootShortNyquist", "Gaussian", "Custom" };
            difCapabilitiesContainer.SupportedChannelFilterShapes = supportedFilterShapes;
            difCapabilitiesContainer.HardwareCorrectionsSupported = true;
            difCapabilitiesContainer.OverSampleRatio = oversampleRatio;                   // Needed by ScalarMixerNew for proper alising removal

            difCapabilitiesContainer.MaxIQPoints = 8000000;                               // 8000000 IQ Pairs  (Not used by MDX)

            // Do not think that this applies to wideband. Values set to match 
            string[] supportedAccumulatorModes = new string[2] { "Off", "VectorAverage" };
            difCapabilitiesContainer.SupportedAccumulatorModes = supportedAccumulatorModes;

            // Playback not supported in WB
            difCapabilitiesContainer.CapturePlaybackSupported = false;

            // Supported Bit Packing modes for capture.     
            // Values set to match other deivces. not sure if they apply here       
            string[] supportedCaptureBitPacking = new string[3] { "Pack32Bits", "Pack64Bits", "Auto" };
            difCapabilitiesContainer.SupportedCaptureBitPacking = supportedCaptureBitPacking;

            // HW has an ability to apply Ext Amp Correction
            difCapabilitiesContainer.ExtAmpCorSupportedInHw = true;

            // Sync not supported
            difCapabilitiesContainer.SyncSupported = false;

            // This is S_RANGE operation which for wide band is not supported (S_RANGE not available on MXA_WB).
            // Setting it to zero will disable syncronization tracking for wideband
            difCapabilitiesContainer.MaxTriggerInterpTimeInSec = 0.0;

            // Pre-trigger maximum.  This was creted exclisively for MDST.
            difCapabilitiesContainer.MaxSyncTriggerTimeInSamples = 0.0;

            difCapabilitiesContainer.HardbopControlEnabled = true;
            difCapabilitiesContainer.UseMaxCaptureForPreTriggerLimit = true;
        }
    }
}
