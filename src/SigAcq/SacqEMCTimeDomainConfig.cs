using System.Threading;
using Agilent.Physics;
using Agilent.Physics.EMC;
using Agilent.SAPhysics.TimeDomainEmc;
using Agilent.SAPhysics.RealTimeSaEmc;
using Agilent.Physics.HardwareManager;
using Agilent.DataProcParams;
using Agilent.PhysicsDSPServices.FPGAImages;
using Agilent.PhysicsDSPServices.PostProcessing;
using Agilent.Physics.RFModel;

namespace HADS.SigAcq
{
    /// <summary>
    /// configuration class for retrieving signal data in the time domain
    /// </summary>
    public class SacqEMCTimeDomainConfig: SacqIQConfig
    {
        /// <summary>
        /// Size of the DetectionModes array allocated by the constructor and the number of entries
        /// copyFrom transfers. NumDetectors is not checked against it.
        /// </summary>
        private const int sm_MaxNumDetectors = 4;

        /// <summary>
        /// delegate signature for the function that retrieves RF compensation
        /// </summary>
        /// <param name="rfToIfCompensator">RF To IF compensator to be used</param>
        /// <param name="ifFrequencyResponseCompensator">IF frequency response compensator to be used</param>
        public delegate double[] GetRFCompensationDelegate( WidebandRFtoIFCompensator rfToIfCompensator,
                                                            FeldsparIfFreqRespCompensator ifFrequencyResponseCompensator );

        /// <summary>
        /// copy all settings from an existing config
        /// </summary>
        public override void copyFrom(SacqBaseConfig source)
        {
            // The base settings are copied first. Fields below are copied only when source is also
            // a SacqEMCTimeDomainConfig; otherwise they keep their current values.
            base.copyFrom(source);
            SacqEMCTimeDomainConfig src = source as SacqEMCTimeDomainConfig;
            if (src != null)
            {
                m_NumDetectors = src.m_NumDetectors;
                for (int i = 0; i < sm_MaxNumDetectors; i++)
                {
                    // Copies element by element into this instance's own array, so the two configs
                    // do not share one array. Both arrays must hold at least sm_MaxNumDetectors
                    // entries, or this line throws IndexOutOfRangeException.
                    m_DetectionModes[i] = src.m_DetectionModes[i];
                }

                m_FFTSize = src.m_FFTSize;
                m_RBW = src.m_RBW;
                m_PercentOverlap = src.m_PercentOverlap;
                m_NumberOfBinsPerRBW = src.m_NumberOfBinsPerRBW;
                m_DwellTime = src.m_DwellTime;
                m_AvailableIFBW = src.m_AvailableIFBW;
                m_CenterFrequency = src.m_CenterFrequency;
                // The delegate reference is shared, so both configs call the same compensation
                // function and target.
                this.RFCompensationGetter = src.RFCompensationGetter;
                m_numberOfIteration = src.m_numberOfIteration;
                this.m_GaussianOnly = src.m_GaussianOnly;
            }
        }

        /// <summary>
        /// delegate to a function to provide frequency-dependent RF compensation
        /// </summary>
        public GetRFCompensationDelegate RFCompensationGetter
        {
            get;
            set;
        }

        /// <summary>
        /// The request type is set after the base constructor has run, which replaces any type set
        /// there.
        /// </summary>
        public SacqEMCTimeDomainConfig()
        {
            m_SacqReqType = SacqReqTypes.EMCTimeDomainAcq;
            // With these defaults, an 87.5 % overlap of a 128-point FFT is 112 points, leaving a
            // 16-point step between FFTs.
            FFTSize = 128;
            RBW = 120000.0;         // 120 kHz to match with SA
            // Set through the field, not the PercentOverlap property; both store to the same
            // field.
            m_PercentOverlap = 87.5;  // 87.5 % to match with SA
            NumberOfBinsPerRBW = 2;
            NumDetectors = 1;
            DwellTime = 50.0e-3;    // 50 mSec to match with SA
            AvailableIFBW = 1.0e7;  // 10 MHz
            m_CenterFrequency = 1.0e9; //1 GHz
            m_numberOfIteration = 1;
            m_GaussianOnly = false;
            // The array is always allocated at the maximum size, whatever NumDetectors is, so up
            // to MaxNumDetectors modes can be set without resizing.
            m_DetectionModes = new EMIDetector[sm_MaxNumDetectors];
            for (int i = 0; i < sm_MaxNumDetectors; i++)
            {
                m_DetectionModes[i] = EMIDetector.MaxPeak;
            }
        }

        public int FFTSize
        {
            get { return m_FFTSize; }
            set { m_FFTSize = value; }
        }

        /// <summary>
        /// Resolution bandwidth to be used
        /// </summary>
        public double RBW
        {
            get { return m_RBW; }
            set { m_RBW = value; }
        }

        /// <summary>
        /// Percentage of overlap between the successive FFTs
        /// </summary>
        public double PercentOverlap
        {
            get { return m_PercentOverlap; }
            set { m_PercentOverlap = value; }
        }

        /// <summary>
        /// Number of consecutive FFT bins that fall with the rbw
        /// </summary>
        public int NumberOfBinsPerRBW
        {
            get { return m_NumberOfBinsPerRBW; }
            set { m_NumberOfBinsPerRBW = value; }
        }

        public int NumDetectors
        {
            get { return m_NumDetectors; }
            set { m_NumDetectors = value; }
        }

        /// <summary>
        /// detection modes for all detectors that will be simulated simulataneously
        /// </summary>
        public EMIDetector[] DetectionModes
        {
            get { return m_DetectionModes; }
            // The setter stores the caller's array reference instead of copying it, so later
            // changes to that array show up here. copyFrom then writes into that same array.
            set { m_DetectionModes = value; }
        }
        /// <summary>
        /// maximum number of simulataneous detectors
        /// </summary>
        public static int MaxNumDetectors
        {
            get { return sm_MaxNumDetectors; }
        }

        /// <summary>
        /// Dwell time
        /// </summary>
        public double DwellTime
        {
            get { return m_DwellTime; }
            set { m_DwellTime = value; }
        }

        /// <summary>
        /// IF BW
        /// </summary>
        public double AvailableIFBW
        {
            get { return m_AvailableIFBW; }
            set { m_AvailableIFBW = value; }
        }

        /// <summary>
        /// Center Frequency.
        /// </summary>
        public double CenterFrequency
        {
            get { return m_CenterFrequency; }
            set { m_CenterFrequency = value; }
        }

        /// <summary>
        /// Gets and sets the number of iterations the ADC will capture/process/downsize at 
        /// the configured dwell.
        /// </summary>
        public int NumberOfIteration
        {
            get { return m_numberOfIteration; }
            set { m_numberOfIteration = value; }
        }

        /// <summary>
        /// If true, it will use gaussian, otherwise use the default window (RBW spectruma type)
        /// </summary>
        public bool GaussianOnly
        {
            get { return m_GaussianOnly; }
            set { this.m_GaussianOnly = value; }
        }

        private int m_FFTSize;

        private double m_RBW;

        private double m_PercentOverlap;

        private int m_NumberOfBinsPerRBW;

        private int m_NumDetectors;

        private EMIDetector[] m_DetectionModes;

        private double m_DwellTime;

        private double m_AvailableIFBW;

        private double m_CenterFrequency;

        private int m_numberOfIteration;

        private bool m_GaussianOnly;
    }


    /// <summary>
    /// Monitor spectrum request config
    /// </summary>
    public class SacqEMCMonitorSpectrumConfig : SacqEMCTimeDomainConfig
    {
        /// <summary>
        /// Copy all settings from an existing config
        /// </summary>
        public override void copyFrom(SacqBaseConfig source)
        {
            // The base class copies the time-domain settings first, then the monitor-only fields
            // are added when source is a monitor config.
            base.copyFrom(source);
            SacqEMCMonitorSpectrumConfig src = source as SacqEMCMonitorSpectrumConfig;
            if (src != null)
            {
                m_SetupHardwareInNextConfigure = src.m_SetupHardwareInNextConfigure;
                m_MeterBinSwappedIndex = src.m_MeterBinSwappedIndex;
                m_ResetFPGA = src.m_ResetFPGA;
            }
        }

        public SacqEMCMonitorSpectrumConfig()
        {
            // Overrides the EMCTimeDomainAcq type set by the base constructor, which runs first
            // and also supplies all the time-domain defaults.
            m_SacqReqType = SacqReqTypes.EMCMonitorSpectrumAcq;
            m_SetupHardwareInNextConfigure = false;
            m_ResetFPGA = false;    // do not reset FPGA by default.  It takes a minute to configure.
            m_MeterBinSwappedIndex = 0;
        }

        /// <summary>
        /// Gets and sets the flag that determines whether to setup up CBand
        /// hardware or not.
        /// </summary>
        public bool SetupHardwareInNextConfigure
        {
            get { return m_SetupHardwareInNextConfigure; }
            set { m_SetupHardwareInNextConfigure = value; }
        }

        private bool m_SetupHardwareInNextConfigure;

        /// <summary>
        /// Gets and sets the meter bin that will be used for this config
        /// </summary>
        public int MeterBinSwappedIndex
        {
            get { return m_MeterBinSwappedIndex; }
            set { m_MeterBinSwappedIndex = value; }
        }

        private int m_MeterBinSwappedIndex;

        /// <summary>
        /// This is used to control if the EMI V3 FPGA will be reset to default
        /// before capture, in case some registers are prepped for something else.
        /// </summary>
        public bool ResetFPGA
        {
            get { return m_ResetFPGA; }
            set { m_ResetFPGA = value; }
        }

        private bool m_ResetFPGA;
    }
}
