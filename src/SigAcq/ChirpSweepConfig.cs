using System;

using Agilent.Physics;
using Agilent.Physics.Logging;

namespace HADS.SigAcq
{
    /// <summary>
    /// Chirp sweep configuration. With the chirp filter in use, a swept acquisition runs the
    /// Feldspar receiver at a sweep-rate dependent sample rate with a custom channel filter (the
    /// chirp filter), and the Toronado digital IF decimates that stream. Configure picks, for one
    /// acquisition, the filter setting that serves its IF bandwidth and sweep rate.
    /// The settings are instrument data: they are the rows of FilterSettings, which the hardware
    /// XML fills (one FilterSetting element per IF bandwidth and sweep-rate limit); nothing is
    /// assumed when the XML gives none.
    /// </summary>
    public class ChirpSweepConfig : LogicalMeasHW
    {
        /// <summary>
        /// One chirp filter setting: the IF bandwidth it makes, the fastest sweep it serves, and
        /// the receiver and digital IF settings it needs.
        /// </summary>
        public class FilterSetting
        {
            /// <summary>Filter shape of the IF bandwidth.</summary>
            public IfBwTypeSELECT IfBwType = IfBwTypeSELECT.ifbwGAUSSIAN;
            /// <summary>IF bandwidth in Hz.</summary>
            public double IfBw;
            /// <summary>Fastest sweep this setting serves, in Hz/s (no limit unless given).</summary>
            public double MaxSweepRate_Hz_per_s = double.MaxValue;
            /// <summary>True when the setting needs the receiver's low sample rate filter.</summary>
            public bool RequiresLowSampleRateFilter;
            /// <summary>Feldspar receiver sample rate in Hz.</summary>
            public double FeldsparSampleRate_Hz;
            /// <summary>True when the Feldspar channel filter is bypassed (Gaussian shape, no custom taps).</summary>
            public bool BypassFeldsparChannelFilter;
            /// <summary>Custom channel filter taps, complex taps interleaved (real part first).</summary>
            public double[] ChannelFilterTaps;
            /// <summary>Delay of the chirp filter taps, in Feldspar samples.</summary>
            public double ChirpTapDelay;
            /// <summary>IF bandwidth delay of the Gaussian filter used when the channel filter is bypassed, in sample clocks.</summary>
            public double GaussianIfbwDelay;
            /// <summary>Digital IF coarse decimation (factor minus one).</summary>
            public uint DecCoarse;
            /// <summary>Digital IF fine decimation (factor minus one).</summary>
            public uint DecFine;
            /// <summary>Total decimation from the sample clock to the detector rate.</summary>
            public double DecimationRatio;
            /// <summary>Amplitude compensation for the sweep, in dB.</summary>
            public double OverSweepCompensation_dB;
        }

        /// <summary>
        /// The chirp filter settings of the instrument, from the hardware XML. Shared by the
        /// static previews.
        /// </summary>
        public static FilterSetting[] FilterSettings = new FilterSetting[0];

        /// <summary>
        /// Set from the receiver's capabilities: when false, settings that need the low sample
        /// rate filter are not used.
        /// </summary>
        public static bool LowSampleRateFilterAvailable;

        /// <summary>
        /// Selects the filter set after the Dif40: 1 selects the Dif40 filters, 0 the filter set
        /// that follows them. Optional.
        /// </summary>
        public Latch Dif40FilterSelectLatch;

        // Relative tolerance when matching a requested bandwidth to a setting.
        private const double sm_BwTolerance = 1e-9;

        private bool m_UseChirpFilter;
        private int m_SuspendCount;
        private bool m_Configured;
        private FilterSetting m_Setting;
        private IfBwTypeSELECT m_IfBwType = IfBwTypeSELECT.ifbwGAUSSIAN;
        private double m_SweepRate;

        public ChirpSweepConfig()
        {
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "Constructing ChirpSweepConfig object");
        }

        public override void Bind(HardwareManager hwMgr)
        {
            if (Dif40FilterSelectLatch != null)
            {
                Dif40FilterSelectLatch.Bind(hwMgr);
            }
        }

        /// <summary>
        /// True when chirp filtering is enabled, not suspended, and the last Configure found a
        /// setting for its acquisition. Setting it enables or disables chirp filtering.
        /// </summary>
        public bool UseChirpFilter
        {
            get { return m_UseChirpFilter && m_SuspendCount == 0 && (!m_Configured || m_Setting != null); }
            set { m_UseChirpFilter = value; }
        }

        /// <summary>
        /// Turns chirp filtering off until the returned object is disposed.
        /// </summary>
        public IDisposable SuspendChirpFiltering()
        {
            return new Suspension(this);
        }

        private sealed class Suspension : IDisposable
        {
            private ChirpSweepConfig m_Owner;

            public Suspension(ChirpSweepConfig owner)
            {
                m_Owner = owner;
                System.Threading.Interlocked.Increment(ref owner.m_SuspendCount);
            }

            public void Dispose()
            {
                ChirpSweepConfig owner = System.Threading.Interlocked.Exchange(ref m_Owner, null);
                if (owner != null)
                {
                    System.Threading.Interlocked.Decrement(ref owner.m_SuspendCount);
                }
            }
        }

        /// <summary>
        /// Picks the chirp filter setting for the acquisition: its IF bandwidth and type, and its
        /// sweep rate (0 for an acquisition that does not sweep). With no setting that serves
        /// them, UseChirpFilter reads false for this acquisition.
        /// </summary>
        /// <param name="config">The acquisition configuration.</param>
        /// <param name="aifRoute">The analog IF route of the acquisition.</param>
        public void Configure(SacqBaseConfig config, SAAifSignalRoute aifRoute)
        {
            SacqBucketConfig bucketConfig = config as SacqBucketConfig;
            m_IfBwType = config.IfBwType;
            m_SweepRate = (bucketConfig != null) ? bucketConfig.SweepRate : 0.0;
            m_Setting = Find(config.IfBw, m_IfBwType, m_SweepRate);
            m_Configured = true;

            if (m_UseChirpFilter && m_Setting == null)
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Warning,
                    String.Format("ChirpSweepConfig::Configure: no chirp filter for IF BW {0} type {1} at sweep rate {2}; chirp filtering not used",
                        config.IfBw, config.IfBwType, m_SweepRate));
            }
        }

        /// <summary>
        /// Routes the filters after the Dif40: true uses the Dif40 filters (no chirp), false the
        /// filter set that follows them (the chirp filter is in the digital IF).
        /// </summary>
        public void SetupFilterRoute(bool useDif40Filters)
        {
            if (Dif40FilterSelectLatch != null && Dif40FilterSelectLatch.Bound)
            {
                Dif40FilterSelectLatch.Set(useDif40Filters ? 1 : 0);
            }
        }

        public uint DecCoarse
        {
            get { return (m_Setting != null) ? m_Setting.DecCoarse : 0; }
        }

        public uint DecFine
        {
            get { return (m_Setting != null) ? m_Setting.DecFine : 0; }
        }

        /// <summary>
        /// Interpolator scale for the fine decimation, worked out as the digital IF does in
        /// SetDecimation: ceil(2 log2(DecFine + 1)).
        /// </summary>
        public uint InterpScale
        {
            get { return (uint)Math.Ceiling(2.0 * Math.Log((double)(DecFine + 1), 2.0)); }
        }

        public double DecimationRatio
        {
            get { return (m_Setting != null) ? m_Setting.DecimationRatio : 0.0; }
        }

        public double FeldsparSampleRate_Hz
        {
            get { return (m_Setting != null) ? m_Setting.FeldsparSampleRate_Hz : 0.0; }
        }

        public bool BypassFeldsparChannelFilter
        {
            get { return (m_Setting != null) && m_Setting.BypassFeldsparChannelFilter; }
        }

        public double[] ChannelFilterTaps
        {
            get { return (m_Setting != null) ? m_Setting.ChannelFilterTaps : null; }
        }

        public double OverSweepCompensation_dB
        {
            get { return (m_Setting != null) ? m_Setting.OverSweepCompensation_dB : 0.0; }
        }

        /// <summary>
        /// Delay of the chirp filter taps for the bandwidth, in Feldspar samples, at the type and
        /// sweep rate of the last Configure; 0 when no setting serves it.
        /// </summary>
        public double GetChirpTapDelay(double requestBw)
        {
            FilterSetting setting = Find(requestBw, m_IfBwType, m_SweepRate);
            return (setting != null) ? setting.ChirpTapDelay : 0.0;
        }

        /// <summary>
        /// IF bandwidth delay, in sample clocks, of the Gaussian filter that replaces the bypassed
        /// channel filter at this bandwidth; 0 when no setting serves it.
        /// </summary>
        public double GetGaussianIfbwDelay(double requestBW)
        {
            FilterSetting setting = Find(requestBW, IfBwTypeSELECT.ifbwGAUSSIAN, 0.0);
            return (setting != null) ? setting.GaussianIfbwDelay : 0.0;
        }

        /// <summary>
        /// True when the Gaussian chirp setting for this bandwidth bypasses the Feldspar channel
        /// filter.
        /// </summary>
        public static bool BypassChannelFilter(double requestBW)
        {
            FilterSetting setting = Find(requestBW, IfBwTypeSELECT.ifbwGAUSSIAN, 0.0);
            return (setting != null) && setting.BypassFeldsparChannelFilter;
        }

        /// <summary>
        /// Feldspar sample rate for a sweep rate, bandwidth and type; 0 when no setting serves
        /// them.
        /// </summary>
        public static double PreviewFeldsparSampleRate_Hz(double sweepRate_Hz_per_s, double requestBw, IfBwTypeSELECT mode)
        {
            FilterSetting setting = Find(requestBw, mode, sweepRate_Hz_per_s);
            return (setting != null) ? setting.FeldsparSampleRate_Hz : 0.0;
        }

        /// <summary>
        /// The setting of the narrowest bandwidth of this type not below the request; of its
        /// settings, the one with the lowest sweep-rate limit that still serves the sweep rate
        /// (none when no setting of that bandwidth is fast enough). Settings that need the low
        /// sample rate filter count only when it is available.
        /// </summary>
        private static FilterSetting Find(double requestBw, IfBwTypeSELECT type, double sweepRate)
        {
            FilterSetting[] settings = FilterSettings;
            if (settings == null)
            {
                return null;
            }

            double bw = double.NaN;
            foreach (FilterSetting s in settings)
            {
                if (Usable(s, type) && s.IfBw >= requestBw * (1.0 - sm_BwTolerance) && (double.IsNaN(bw) || s.IfBw < bw))
                {
                    bw = s.IfBw;
                }
            }

            double rate = Math.Abs(sweepRate);
            FilterSetting best = null;
            foreach (FilterSetting s in settings)
            {
                if (Usable(s, type) && s.IfBw == bw && s.MaxSweepRate_Hz_per_s >= rate &&
                    (best == null || s.MaxSweepRate_Hz_per_s < best.MaxSweepRate_Hz_per_s))
                {
                    best = s;
                }
            }
            return best;
        }

        private static bool Usable(FilterSetting s, IfBwTypeSELECT type)
        {
            return s != null && s.IfBwType == type && (!s.RequiresLowSampleRateFilter || LowSampleRateFilterAvailable);
        }
    }
}
