using System;
using System.Linq;
using Agilent.Physics;
using Agilent.Physics.Hardware;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.Parameters;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;

namespace HADS
{
    /// <summary>
    /// Class for controlling the AIF255 Signal route hardware
    /// </summary>
    public class Aif255SignalRoute : AifSignalRoute
    {
        /// <summary>
        /// Index used for accessing delay in per path delay file
        /// </summary>
        private const int sm_delayIndex = 1;

        /// <summary>
        /// SignalPathModeQuery Latch
        /// </summary>
        public Latch ml_SignalPathModeQuery;

        /// <summary>
        /// SignalPathModeWrite Latch
        /// </summary>
        public Latch ml_SignalPathModeWrite;

        /// <summary>
        /// RfOutputSourceSelect Latch
        /// </summary>
        public Latch ml_RfOutputSourceSelect;

        /// <summary>
        /// IfCalibratorSourceSelect Latch
        /// </summary>
        public Latch ml_IfCalibratorSourceSelect;

        /// <summary>
        /// RfCalibratorSourceSelect Latch
        /// </summary>
        public Latch ml_RfCalibratorSourceSelect;

        /// <summary>
        /// AIF Variable attenauator hardware class
        /// </summary>
        Gain m_Aif255VarAttenuator;

        /// <summary>
        /// Data receiver hardware class
        /// </summary>
        Aif255DataReceiver m_Aif255DataReceiver;

        /// <summary>
        /// Low mixer NCO control
        /// </summary>
        private Aif255NCOControl m_LowMixerControl;

        /// <summary>
        /// High mixer NCO control
        /// </summary>
        private Aif255NCOControl m_HighMixerControl;

        /// <summary>
        /// Trigger time align class
        /// </summary>
        private SigAcq.FeldsparWBDIFDualTriggerTimeAlign m_TriggerTimeAlign;

        /// <summary>
        /// Adjustment to if gain, added to max IF gain
        /// </summary>
        private double m_IFGainAdjustment;

        /// <summary>
        /// IF gain offset
        /// </summary>
        private int m_IFGainOffset;

        /// <summary>
        /// True if all hardware exists
        /// </summary>
        private bool m_ValidHardware;

        /// <summary>
        /// System delay of wide band path
        /// </summary>
        private double m_wideBandPathDelay;

        /// <summary>
        /// Constructor for Aif255SignalRoute hardware
        /// </summary>
        public Aif255SignalRoute()
        {
            // Zero gain adjustment and offset until SetupIFSignalPath supplies a configured IF
            // gain; the hardware stays invalid until Init finds every latch and component bound.
            m_IFGainAdjustment = 0.0;
            m_IFGainOffset = 0;
            m_ValidHardware = false;
        }

        /// <summary>
        /// Dynamic variable attenuator control in dB
        /// </summary>
        public override double AifVarAttenInDB
        {
            get
            {
                // Throws NullReferenceException if Bind did not find the WideBandAifVarAttenuator
                // hardware; this property does not check m_ValidHardware.
                return m_Aif255VarAttenuator.CurrentValueInDB;
            }
            set
            {
                m_Aif255VarAttenuator.CurrentValueInDB = value;
            }
        }

        /// <summary>
        /// Returns the gain adjustment for the signal route
        /// </summary>
        public override double IFGainAdjust
        {
            get
            {
                // Holds the IF gain of the last SetupIFSignalPath call, or 0.0 before any path
                // setup.
                return m_IFGainAdjustment;
            }
        }

        /// <summary>
        /// IF gain offset for signal route
        /// </summary>
        public override int IFGainOffset
        {
            get
            {
                return m_IFGainOffset;
            }
        }

        /// <summary>
        /// Property which switches AIF_SIGNAL_PATH_MODE between two settings (1) Cal Source and 
        /// (2) Max Isolation To ADC.  There is 4 control bits driven by application software
        /// bit(0)to 14372 CalSrc switch bit(1) to 14365 switch bit (2) to 14371 switch; bit (3) to 14260 switch.
        /// Cal Source: bit1(0), bit0(1)  Pin 7 and 9 on MUX U588 and pin 5 on MUX U597
        ///             connects 10 MHz source through 20 dB attenuator to AIF SPATH U537
        /// Max Isolation: 0.  Pin 7, 9 on MUX U588 connects the output of the 10 MHz
        ///                    through 20 dB attenuator to ground.  U597 (14260) routes the
        ///                    preamble output to the input of AIF SPATH U525
        ///                    
        /// </summary>
        public Aif255IfSignalRoutes IfSignalRoute
        {
            get
            {
                // The latch read result is ignored, so a failed read returns route value 0 rather
                // than throwing.
                byte readValue = 0;
                ml_SignalPathModeQuery.Get(ref readValue);
                return (Aif255IfSignalRoutes)readValue;
            }
            set
            {
                // The route is written through a separate write latch and read back through the
                // query latch, so the getter shows what the hardware reports, not a cached value.
                ml_SignalPathModeWrite.Set((byte)value);
            }
        }

        /// <summary>
        /// AIF_AQUISITION_LOOP_SOURCE control.  AIF_LOOP_SEL Mux Latch to internal source
        /// or external signal - 00=Fs/2 to LO, Fine Delay, 01 = Fs/2, 10 = External, 11 = unused
        /// Low and high mixers now always from external source.  Pin 4 and 5 on mux U726 control routing
        /// of the filder wheel signal to this loop sel mux
        /// </summary>
        public Aif255RfOutputSignalRoutes RfOutputSignalRoute
        {
            get
            {
                // As with the IF route, a failed read leaves 0 and the result is cast without a
                // range check.
                byte readValue = 0;
                ml_RfOutputSourceSelect.Get(ref readValue);
                return (Aif255RfOutputSignalRoutes)readValue;
            }
            set
            {
                ml_RfOutputSourceSelect.Set((byte)value);
            }
        }

        /// <summary>
        /// User settable cal source selection for the IF output
        /// </summary>
        public Aif255CalibratorSources IfCalibratorSource
        {
            get
            {
                byte readValue = 0;
                ml_IfCalibratorSourceSelect.Get(ref readValue);
                return (Aif255CalibratorSources)readValue;
            }
            set
            {
                ml_IfCalibratorSourceSelect.Set((byte)value);
            }
        }

        /// <summary>
        /// User settable cal source selection for the RF output
        /// </summary>
        public Aif255CalibratorSources RfCalibratorSource
        {
            get
            {
                byte readValue = 0;
                ml_RfCalibratorSourceSelect.Get(ref readValue);
                return (Aif255CalibratorSources)readValue;
            }
            set
            {
                ml_RfCalibratorSourceSelect.Set((byte)value);
            }
        }

        /// <summary>
        /// System delay required to align data using time triggered acquisition
        /// </summary>
        public double SystemDelay
        {
            get
            {
                return m_wideBandPathDelay;
            }
        }

        /// <summary>
        /// Implementation of LogicalHardware.Bind
        /// </summary>
        /// <param name="hwMgr">Logical hardware manager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            ml_SignalPathModeQuery.Bind(hwMgr);
            ml_SignalPathModeWrite.Bind(hwMgr);
            ml_RfOutputSourceSelect.Bind(hwMgr);
            ml_IfCalibratorSourceSelect.Bind(hwMgr);
            ml_RfCalibratorSourceSelect.Bind(hwMgr);
            // GetHardware results are cast with "as", so a missing or mistyped component becomes
            // null here and is caught only by the null checks in Init.
            m_Aif255VarAttenuator = hwMgr.GetHardware("WideBandAifVarAttenuator") as Gain;
            m_Aif255DataReceiver = hwMgr.GetHardware("Aif255DataReceiver") as Aif255DataReceiver;
            m_LowMixerControl = hwMgr.GetHardware("Aif255LowMixerNCOControl") as Aif255NCOControl;
            m_HighMixerControl = hwMgr.GetHardware("Aif255HighMixerNCOControl") as Aif255NCOControl;
            m_TriggerTimeAlign = hwMgr.GetHardware("DualWbdifTriggerTimeAlign") as SigAcq.FeldsparWBDIFDualTriggerTimeAlign;
            // The system delay cal file is optional; without it the delay stays 0.0 and no change
            // handler is attached.
            var file = AlignDataFactory.Instance.GetCalFile("Aif255SystemDelay") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
            if (file != null)
            {
                // The handler is attached once per Bind call; binding the same instance twice
                // would subscribe it twice.
                file.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(Aif255PathDelaysRowChanged);
            }
        }

        /// <summary>
        /// Implementation of LogicalHardware.Init
        /// </summary>
        public override void Init()
        {
            // Check to see if all the hardware exists.  If so initialize them.
            if ((ml_SignalPathModeQuery != null) &&
                ml_SignalPathModeQuery.Bound &&
                (ml_SignalPathModeWrite != null) &&
                ml_SignalPathModeWrite.Bound &&
                (ml_RfOutputSourceSelect != null) &&
                ml_RfOutputSourceSelect.Bound &&
                (ml_IfCalibratorSourceSelect != null) &&
                ml_IfCalibratorSourceSelect.Bound &&
                (ml_RfCalibratorSourceSelect != null) &&
                ml_RfCalibratorSourceSelect.Bound &&
                (m_Aif255DataReceiver != null) &&
                (m_Aif255VarAttenuator != null) &&
                (m_LowMixerControl != null) &&
                (m_HighMixerControl != null))
            {
                // m_TriggerTimeAlign is not required here, so every later use of it checks for
                // null separately.
                m_ValidHardware = true;
            }
        }

        /// <summary>
        /// Configures hardware for selected IF path.
        /// </summary>
        /// <param name="ifPath">Selected IF path.</param>
        /// <param name="aifConfig">AIF Signal Route Configuration.</param>
        public override void SetupIFSignalPath(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig)
        {
            // Any DualIFSetting other than the three cases changes no IF frequency, DSP output or
            // mixer, but the route, settling and gain below are still applied.
            switch (aifConfig.DualIFSetting)
            {
                case AIFSignalRouteConfig.DualIFConfiguration.Dual:
                    // Dual mode uses IF frequency index 1 and sets both mixer NCOs through
                    // SetupNCOs; Single and Duplicate set only the low mixer.
                    ifPath.SetCurrentIfFrequency(1);
                    m_Aif255DataReceiver.ConfigureDspOutput(DspOutputSettings.TwoChannels);
                    SetupNCOs(ifPath, aifConfig);
                    if (m_TriggerTimeAlign != null)
                    {
                        // Dual WBDIF Trigger time align required for lock.
                        m_TriggerTimeAlign.SyncRequired = true;
                    }
                    break;
                case AIFSignalRouteConfig.DualIFConfiguration.Single:
                    // Use the first IF frequency for signal processing if not in dual IF mode.  
                    ifPath.SetCurrentIfFrequency(0);
                    m_Aif255DataReceiver.ConfigureDspOutput(DspOutputSettings.DownsampleAndFilter);
                    m_LowMixerControl.SetFrequency(ifPath.FirstIFFrequency);
                    if (m_TriggerTimeAlign != null)
                    {
                        // Dual WBDIF Trigger time align not required when in single input mode.
                        m_TriggerTimeAlign.SyncRequired = false;
                    }
                    break;
                case AIFSignalRouteConfig.DualIFConfiguration.Duplicate:
                    // Use the first IF frequency for signal processing if not in dual IF mode.  
                    ifPath.SetCurrentIfFrequency(0);
                    m_Aif255DataReceiver.ConfigureDspOutput(DspOutputSettings.ReplicateChannel0);
                    m_LowMixerControl.SetFrequency(ifPath.FirstIFFrequency);
                    if (m_TriggerTimeAlign != null)
                    {
                        // Dual WBDIF Trigger time align required for lock.
                        m_TriggerTimeAlign.SyncRequired = true;
                    }
                    break;
            }
            // The route is switched after the DSP and mixers are configured, and the settling
            // queued below applies to this switch.
            IfSignalRoute = Aif255IfSignalRoutes.IfInputToSignalPath;

            // On step switching mode, settling is controlled by the instrument side.
            // In continuous switching mode, there is no instrument side settling so this
            // is needed:
            HadsHardwareSettling.Instance.QueueSettlingTimemSec(20);

            // Setup gain adjustment
            m_IFGainAdjustment = aifConfig.IFGain;
        }

        /// <summary>
        /// Updates the paths for both mixers
        /// </summary>
        /// <param name="ifPath">First IF frequency</param>
        /// <param name="aifConfig">Configuration indicating sub and super IF digitized</param>
        private void SetupNCOs(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig)
        {
            double phaseDeltaFactor = 0;
            double ifBw = aifConfig.IFBW;
            // phaseDeltaFactor is only a placeholder; MixerFFTWindowFactor always assigns it.
            double binOffset = MixerFFTWindowFactor(aifConfig.FFTWindowLength, ifBw, out phaseDeltaFactor);

            // This results from: 
            //	deltaF = binCentering / 512.0 * Fs / 2.0;
            //	       = binCentering / 1024 * Fs;
            // Where 512.0 is the number of frequency bins in the IF Decimation Filter output
            // Combining terms: 
            //	binCentering = binOffset * 1024 * period;
            //	deltaF       = binOffset * 1024 * 1024 * period;
            double deltaOffset = binOffset / (512.0 * aifConfig.SamplePeriod * 2);
            m_LowMixerControl.SetFrequency(ifPath.FirstIFFrequency - deltaOffset);
            // DeltaFrequency is assigned twice on purpose: the first write sets the assumed delta,
            // and the second replaces it with the delta the NCO actually reached after
            // quantisation.
            m_LowMixerControl.DeltaFrequency = -deltaOffset;	// Force 1st LO to use assume delta algorithm.
            m_LowMixerControl.DeltaFrequency = m_LowMixerControl.ActualCurrentFrequency - ifPath.FirstIFFrequency;
            // Both mixers share the same reference bin and phase factor; only the sign of the
            // frequency offset differs between them.
            m_LowMixerControl.ReferenceBin = 2.0 * binOffset;
            m_LowMixerControl.PhaseDeltaFactor = phaseDeltaFactor;

            m_HighMixerControl.SetFrequency(ifPath.FirstIFFrequency + deltaOffset);
            m_HighMixerControl.DeltaFrequency = deltaOffset;	// Force 2nd LO to use assume delta algorithm.
            m_HighMixerControl.DeltaFrequency = m_HighMixerControl.ActualCurrentFrequency - ifPath.FirstIFFrequency;
            m_HighMixerControl.ReferenceBin = 2.0 * binOffset;
            m_HighMixerControl.PhaseDeltaFactor = phaseDeltaFactor;
        }

        /// <summary>
        /// Calculates Mixer settings for the given FFT size
        /// </summary>
        /// <param name="fftWindowLength">FFTWindow Size</param>
        /// <param name="ifBw">IFBW, HADS_IF_BANDWIDTH = 480MHz or any other value</param>
        /// <param name="outputPhaseDeltaFactor">PhaseDeltaFactor is multiplied by (((ActualCurrentFrequency-FirstIFFrequency)/defaultDelta)-1.0) 
        /// to calculate a phase offset to be added to the mixer NCO.</param>
        /// <returns>Offset in bin location units</returns>
        private double MixerFFTWindowFactor(int fftWindowLength, double ifBw, out double outputPhaseDeltaFactor)
        {
            // The 217 initial value is always overwritten by the switch below; the default branch
            // picks 205 or 217 from the IF bandwidth.
            double binOffset = 217;
            outputPhaseDeltaFactor = 0;

            switch (fftWindowLength)
            {
                case 32:
                    binOffset = 169;
                    // These phase factors apply only to 32 and 64 point windows; every other
                    // window length uses 0.
                    outputPhaseDeltaFactor = -10867; // Used to offset systematic phase error in LO path.
                    break;
                case 64:
                    binOffset = 209;
                    outputPhaseDeltaFactor = -9936.0125; // Used to offset systematic phase error in LO path.
                    break;
                default:
                    // 217 for IFBW > 480MHz
                    // 205 for IFBW <= 480MHz
                    if (ifBw <= 480e6)  // for this comparision the value of 480e6 needs to match to enum value (not 480e6/(1-1/1024)
                    {
                        binOffset = 205;
                    }
                    else
                    {
                        binOffset = 217;
                    }
                    outputPhaseDeltaFactor = 0.0;
                    break;
            }
            return binOffset;
        }

        /// <summary>
        /// Sets the setting to default
        /// </summary>
        public void SetupMaximumIsolationToAdc()
        {
            // Route first, then maximum attenuation, so the ADC is isolated even while the
            // attenuator write is in progress.
            IfSignalRoute = Aif255IfSignalRoutes.MaxIsolationToAdc;
            m_Aif255VarAttenuator.CurrentValueInDB = m_Aif255VarAttenuator.HwMaxValueInDB;
        }

        /// <summary>
        /// Initializes this hardware class
        /// </summary>
        public void Initialize()
        {
            // Reports an error instead of throwing, so callers continue even when Init found
            // missing hardware.
            if (!m_ValidHardware)
            {
                insertError(ReportEnumType.HARDWARE_FAILURE, "Aif255SignalRoute.Initialize() - Initialization failed. Required hardware does not exist");
            }
            else
            {
                SetupMaximumIsolationToAdc();
            }
        }

        /// <summary>
        /// Workspace updated.  See if any of our parameters change.
        /// </summary>
        /// <param name="sender">Sender not used</param>
        /// <param name="e">Event args indicating setting</param>
        protected void Aif255PathDelaysRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
        {
            // See if this is the setting for our delay
            if (e.Index == sm_delayIndex)
            {
                // Only the row at sm_delayIndex updates the delay; changes to any other row are
                // ignored.
                m_wideBandPathDelay = e.Value;
            }
        }

        /// <summary>
        /// Launch a data capture
        /// </summary>
        public override void Launch()
        {
            // Trigger time alignment must complete before the base launch starts the capture.
            if (m_TriggerTimeAlign != null)
            {
                m_TriggerTimeAlign.AlignTriggerTime();
            }
            base.Launch();
        }
    }
}
