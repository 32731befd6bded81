/*
 * A power acquisition request built on the IQ config. It carries the center frequency, timing and
 * detection settings, an array of per-channel configs, compensation data and two callbacks.
 * TotalBandwidthNeeded derives the span that covers every channel around the center. copyFrom
 * takes all fields from another power config: it rebuilds the channel objects, clones the window
 * and flatness arrays, shares the trace arrays and delegates, and finishes with the base copy.
 */
using System;

using Agilent.Physics;
using Agilent.Physics.Logging;


namespace HADS.SigAcq
{
    /// <summary>
    /// The power acquisition configuration object.
    /// Supports multiple power packets that differ in bandwidth and center 
    /// frequency. The division approach provides a reasonable yet
    /// efficient means to get multiple bandwidth results - for example, C/N
    /// and power measurements.
    /// </summary>
    public class SacqPowerConfig : SacqIQConfig
    {
        #region Fields -----------------------------------------------------------------------------

        /// <summary>
        /// Defaults: 1 GHz center, 1 ms acquisition, one point per channel.
        /// </summary>
        private double m_CenterFreq_Hz = 1e9;
        private double m_DigitalLoShiftFreq_Hz;
        private double m_AcquisitionTime_s = 0.001;
        private int m_PointsPerChannel = 1;
        private PowerDetectorType m_DetectorType;
        private PowerMeasurementMethod m_MeasurementMethod;
        private PowerResolutionBandwidthMode m_ResolutionBandwidthMode;
        private double m_ResolutionBandwith_Hz;
        /// <summary>
        /// Null until set; TotalBandwidthNeeded reads its Length, so it must be assigned first.
        /// </summary>
        private SacqPowerChannelConfig[] m_ChannelParameters;
        private Boolean m_SyncHW;
        /// <summary>
        /// SyncReceiver defaults to true, while SyncHW defaults to false.
        /// </summary>
        private Boolean m_SyncReceiver = true;
        private CompensationPoint[] m_RfFlatnessPoints;
        private double[] m_ReceiverWindow;
        private Boolean m_IncludePowerSpectrum;

        #endregion Fields


        #region Constructors -----------------------------------------------------------------------

        public SacqPowerConfig()
        {
            m_SacqReqType = SacqReqTypes.PowerAcq;
        }

        #endregion Constructors


        #region Properties -------------------------------------------------------------------------

        /// <summary>
        /// Center frequency setting from IF->RF.
        /// </summary>
        public double CenterFreq_Hz
        {
            get { return m_CenterFreq_Hz; }
            set { m_CenterFreq_Hz = value; }
        }

        /// <summary>
        /// Digital LO shift frequency.
        /// </summary>
        public double DigitalLoShiftFreq_Hz
        {
            get { return m_DigitalLoShiftFreq_Hz; }
            set { m_DigitalLoShiftFreq_Hz = value; }
        }

        /// <summary>
        /// Acquisition time (not including overheads)
        /// </summary>
        public double AcquisitionTime_s
        {
            get { return m_AcquisitionTime_s; }
            set { m_AcquisitionTime_s = value; }
        }

        /// <summary>
        /// The number of power measurements to perform in the specified acquisition time.
        /// </summary>
        public Int32 PointsPerChannel
        {
            get { return m_PointsPerChannel; }
            set { m_PointsPerChannel = value; }
        }

        public PowerDetectorType DetectorType
        {
            get { return m_DetectorType; }
            set { m_DetectorType = value; }
        }

        public PowerMeasurementMethod MeasurementMethod
        {
            get { return m_MeasurementMethod; }
            set { m_MeasurementMethod = value; }
        }

        public PowerResolutionBandwidthMode ResolutionBandwidthMode
        {
            get { return m_ResolutionBandwidthMode; }
            set { m_ResolutionBandwidthMode = value; }
        }

        public Double ResolutionBandwith_Hz
        {
            get { return m_ResolutionBandwith_Hz; }
            set { m_ResolutionBandwith_Hz = value; }
        }

        public SacqPowerChannelConfig[] ChannelParameters
        {
            get { return m_ChannelParameters; }
            set { m_ChannelParameters = value; }
        }

        public Boolean SyncHW
        {
            get { return m_SyncHW; }
            set { m_SyncHW = value; }

        }

        public Boolean SyncReceiver
        {
            get { return m_SyncReceiver; }
            set { m_SyncReceiver = value; }
        }

        /// <summary>
        /// A value type, so Array.Copy in copyFrom yields independent points.
        /// </summary>
        public struct CompensationPoint
        {
            public double Frequency;
            public double Gain;
        }

        public CompensationPoint[] RfFlatnessPoints
        {
            get { return m_RfFlatnessPoints; }
            set { m_RfFlatnessPoints = value; }
        }

        public Double[] ReceiverWindow
        {
            get { return m_ReceiverWindow; }
            set { m_ReceiverWindow = value; }
        }

        public Double[] SpurSuppressionTrace_mW { get; set; }

        public Double[] NoiseCorrectionTrace_mW { get; set; }

        public Boolean IncludePowerSpectrum
        {
            get { return m_IncludePowerSpectrum; }
            set { m_IncludePowerSpectrum = value; }
        }

        public Boolean IgnoreHardwareSettledLine { get; set; }

        public delegate double[] GetRFCompensationDelegate(
            double[] frequencies, WidebandRFtoIFCompensator rfToIfCompensator, FeldsparIfFreqRespCompensator ifFrequencyResponseCompensator);
        /// <summary>
        /// copyFrom copies this delegate reference, so both configs call the same method.
        /// </summary>
        public GetRFCompensationDelegate RFCompensationGetter { get; set; }

        public delegate double GetFEGainDelegate();
        public GetFEGainDelegate FEGainGetter { get; set; }

        /// <summary>
        /// Example: channel A is 1 MHz RootRaisedCosine with alpha 0.22 at 0 Hz offset, giving 1.22
        /// MHz and an edge at 0.61 MHz. Channel B is 1 MHz of another filter type at -2 MHz offset,
        /// giving an edge at 2.5 MHz. The result is 2 × 2.5 = 5 MHz; an empty array gives 0.
        /// </summary>
        public double TotalBandwidthNeeded
        {
            get
            {
                double maxPosFreq = 0;
                for (int channel = 0; channel < ChannelParameters.Length; channel++)
                {
                    double bandwidth = ChannelParameters[channel].Bandwidth_Hz;
                    if (ChannelParameters[channel].FilterType == PowerChannelFilterType.RootRaisedCosine)
                        bandwidth *= (1 + ChannelParameters[channel].FilterAlpha);
                    // Abs counts negative offsets like positive ones, so the span is symmetric
                    // about the center.
                    double posFreq = Math.Abs(ChannelParameters[channel].OffsetFreq_Hz) +
                        (bandwidth / 2);
                    if (posFreq > maxPosFreq)
                        maxPosFreq = posFreq;
                }
                return 2 * maxPosFreq;
            }
        }

        #endregion Properties


        #region Methods ----------------------------------------------------------------------------
        public override void copyFrom( SacqBaseConfig source )
        {
            // For a source of another type nothing is copied, and the base copyFrom is not called
            // either.
            SacqPowerConfig config = source as SacqPowerConfig;

            // Ensure non-null
            if (config != null)
            {
                // Copy individual members
                m_AcquisitionTime_s = config.m_AcquisitionTime_s;
                m_PointsPerChannel = config.m_PointsPerChannel;
                m_CenterFreq_Hz = config.m_CenterFreq_Hz;
                m_DigitalLoShiftFreq_Hz = config.m_DigitalLoShiftFreq_Hz;
                m_DetectorType = config.m_DetectorType;
                m_MeasurementMethod = config.m_MeasurementMethod;
                m_SyncHW = config.SyncHW;
                m_SyncReceiver = config.SyncReceiver;
                m_DetectorType = config.DetectorType;
                m_ResolutionBandwidthMode = config.ResolutionBandwidthMode;
                m_ResolutionBandwith_Hz = config.m_ResolutionBandwith_Hz;
                m_IncludePowerSpectrum = config.IncludePowerSpectrum;
                IgnoreHardwareSettledLine = config.IgnoreHardwareSettledLine;
                RFCompensationGetter = config.RFCompensationGetter;
                FEGainGetter = config.FEGainGetter;

                // Deep copy arrays
                if (config.m_ChannelParameters != null)
                {
                    m_ChannelParameters = new SacqPowerChannelConfig[config.m_ChannelParameters.Length];
                    for (Int32 i = 0; i < config.m_ChannelParameters.Length; i++)
                    {
                        // New objects keep later edits from reaching the source. FilterWeights is
                        // not among the copied properties, so each copy keeps its constructor
                        // default.
                        SacqPowerChannelConfig p = new SacqPowerChannelConfig();

                        p.Bandwidth_Hz = config.m_ChannelParameters[i].Bandwidth_Hz;
                        p.FilterAlpha = config.m_ChannelParameters[i].FilterAlpha;
                        p.FilterType = config.m_ChannelParameters[i].FilterType;
                        p.OffsetFreq_Hz = config.m_ChannelParameters[i].OffsetFreq_Hz;
                        p.Function = config.m_ChannelParameters[i].Function;
                        p.XdBBandwidth = config.m_ChannelParameters[i].XdBBandwidth;
                        p.OccupiedBandwidthPercent = config.m_ChannelParameters[i].OccupiedBandwidthPercent;
                        m_ChannelParameters[i] = p;
                    }
                }
                if (config.m_ReceiverWindow != null)
                {
                    m_ReceiverWindow = new Double[config.m_ReceiverWindow.Length];
                    Array.Copy(config.m_ReceiverWindow, m_ReceiverWindow, config.m_ReceiverWindow.Length);
                }
                if (config.m_RfFlatnessPoints != null)
                {
                    m_RfFlatnessPoints = new CompensationPoint[config.m_RfFlatnessPoints.Length];
                    Array.Copy(config.m_RfFlatnessPoints, m_RfFlatnessPoints, config.m_RfFlatnessPoints.Length);
                }
                // Assigned by reference, so both configs share these trace arrays.
                SpurSuppressionTrace_mW = config.SpurSuppressionTrace_mW;
                NoiseCorrectionTrace_mW = config.NoiseCorrectionTrace_mW;

                // Runs after this class's fields are copied, and only for a power config source.
                base.copyFrom( source );
            }
        }
        #endregion Methods
    }

}
