/*
 * Adapts the WBDIF IQ generator for hardware FFT acquisitions. It accepts only hardware FFT
 * requests on WBDIF and keeps the incoming config as the IQConfig that the base class reads. It
 * sets up the receiver from that config and turns the receiver's FFT mode off when hardware work
 * ends.
 */
using Agilent.Physics;

namespace HADS.SigAcq
{
    public class FeldsparWBDIFHardwareFFTGenerator: FeldsparWBDIFIQGenerator
    {

        private SacqHardwareFFTConfig m_HardwareFFTConfig;

        protected override SacqIQConfig IQConfig
        {
            get { return m_HardwareFFTConfig; }
        }

        public override void Init()
        {
            // Registers a WBDIF request at the B140 bandwidth option, tagged "HardwareFFT".
            // base.Init is not called here.
            m_DifCapabilitiesManager.AddSupportedRequest("WBDIF",
                                                         IFTypes.WBDIF,
                                                         DifCapabilitiesManager.BandwidthOptions.B140,
                                                         "HardwareFFT");
        }


        /// <summary>
        /// Done with Hardware
        /// </summary>
        /// <returns></returns>
        public override bool DoneWithHw()
        {
            // The base result is discarded. This override returns true in every case once FFT mode
            // has been turned off.
            base.DoneWithHw();
            //Need to disable the Hardware FFT on the Receiver();
            // will only do the FFT on a real acquire.
            m_FeldsparWBDIFReceiver.TurnOffFFTMode();

            return true;
        }

        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            if (config.SacqReqType == SacqReqTypes.HardwareFFTAcq && 
                config.IFType == Agilent.Physics.IFTypes.WBDIF)
                return true;
            else
                return false;
        }


        protected override void SetConfig(SacqBaseConfig configIn)
        {
            // The direct cast throws InvalidCastException for any other config type.
            m_HardwareFFTConfig = (SacqHardwareFFTConfig)configIn;
        }

        protected override bool SetupReceiver(Agilent.Physics.AbortHandler abortHandler)
        {
            // Uses the config stored by SetConfig, so SetConfig must run before receiver setup.
            return m_FeldsparWBDIFReceiver.SetupReceiver(m_HardwareFFTConfig);
        }



    }
}
