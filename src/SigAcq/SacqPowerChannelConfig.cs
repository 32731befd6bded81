/*
 * Holds one power channel's bandwidth, offset, filter and function settings. The constructor gives
 * defaults for all of them except FilterWeights, which keeps its type default.
 */
using Agilent.Physics;


namespace HADS.SigAcq
{
    /// <summary>
    /// Parameters for a single power channel of a power acquisition.
    /// </summary>
    public class SacqPowerChannelConfig
    {
        #region Constructors -----------------------------------------------------------------------

        /// <summary>
        /// With no arguments: 1 MHz bandwidth, zero offset, alpha 0.22, xdB bandwidth -3.01 and
        /// occupied bandwidth value 0.99.
        /// </summary>
        public SacqPowerChannelConfig(double bandwidth_Hz = 1e6,
                                      double offsetFreq_Hz = 0,
                                      PowerChannelFilterType filterType = default(PowerChannelFilterType),
                                      double filterAlpha = 0.22,
                                      PowerRequestFunction function = default(PowerRequestFunction),
                                      double xdBBandwidth = -3.01,
                                      double occupiedBandwidthPercent = 0.99)
        {
            Bandwidth_Hz = bandwidth_Hz;
            OffsetFreq_Hz = offsetFreq_Hz;
            FilterType = filterType;
            FilterAlpha = filterAlpha;
            Function = function;
            XdBBandwidth = xdBBandwidth;
            OccupiedBandwidthPercent = occupiedBandwidthPercent;
        }

        #endregion Constructors


        #region Properties -------------------------------------------------------------------------

        public double Bandwidth_Hz { get; set; }

        public double OffsetFreq_Hz { get; set; }

        public PowerChannelFilterType FilterType { get; set; }

        /// <summary>
        /// Used by SacqPowerConfig.TotalBandwidthNeeded to widen the bandwidth only when FilterType
        /// is RootRaisedCosine.
        /// </summary>
        public double FilterAlpha { get; set; }

        public PowerChannelFilterWeights FilterWeights { get; set; }

        public PowerRequestFunction Function { get; set; }

        public double XdBBandwidth { get; set; }

        public double OccupiedBandwidthPercent { get; set; }

        #endregion Properties
    }
}
