using System;
using Agilent.Physics;
using Agilent.Physics.Logging;
//------------------------------------------------------------------------------
// Defines a compensator for the response of the analog IF prefilter ahead of the
// T2 digitizer in an IQ capture.
//------------------------------------------------------------------------------
namespace HADS {
    /// <summary>
    /// Flattens the analog IF prefilter's roll-off across an IQ capture on the T2 digitizer: the
    /// prefilter that the IF route selected (AifSignalRoute.Prefilter, bandwidth
    /// PrefilterBandWidthInHz) is taken as a single-pole band-pass about the IF centre, and its
    /// inverse magnitude is added as a flatness piece of the receiver's channel 0.
    /// </summary>
    [
        CompensatorType(
            CompensatorAttributeType.CompensatorType.IFCompensator,
            CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation),
    ]
    public class FeldsparT2PreFilterFreqRespCompensator : Compensator {

        /// <summary>
        /// The name of the receiver API under which this correction is applied.
        /// </summary>
        [HwMgr.HardwareRequired]
        public string ReceiverApiName;

        /// <summary>
        /// The receiver API whose channel 0 flatness holds the correction.
        /// </summary>
        protected ReceiverApiWrapper m_ReceiverApi;

        /// <summary>
        /// The IF route that selects the prefilter.
        /// </summary>
        protected SAAifSignalRoute m_AifSignalRoute;

        /// <summary>
        /// The correction now applied (dB per bin), or null when none is.
        /// </summary>
        protected double[] m_PreFilterFlatness;

        /// <summary>
        /// The correction now applied, or null when none is.
        /// </summary>
        public double[] PreFilterFlatness {
            get { return m_PreFilterFlatness; }
        }

        public override void Bind(HardwareManager hwMgr) {
            ReBind(hwMgr);
        }

        public override bool ReBind(HardwareManager hardwareManager) {
            m_ReceiverApi = hardwareManager.GetHardware(ReceiverApiName) as ReceiverApiWrapper;
            m_AifSignalRoute = hardwareManager.GetHardware("AifSignalRoute") as SAAifSignalRoute;
            return false;
        }

        public override void Init() {
        }

        /// <summary>
        /// Replaces the prefilter correction with the one for a capture of the given sample rate
        /// centred centerFrequency (Hz) off the IF centre. No correction is applied when
        /// usePrefilterCompensation is false, when the compensator is off or when the prefilter is
        /// bypassed.
        /// </summary>
        public void DoFreqRespCompensation(bool usePrefilterCompensation, double centerFrequency, double sampleRate) {
            if (m_ReceiverApi == null)
                return;
            if (m_PreFilterFlatness != null)
                m_ReceiverApi.RemoveFlatnessCorrection(0, m_PreFilterFlatness);
            m_PreFilterFlatness = null;
            if (!usePrefilterCompensation || !m_CompensationState || m_AifSignalRoute == null
                || m_AifSignalRoute.Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass)
                return;

            double bandwidth = m_AifSignalRoute.PrefilterBandWidthInHz;
            int bins = m_ReceiverApi.CorrectionFilterSize * 2;
            double[] flatness = new double[bins];
            for (int i = 0; i < bins; i++) {
                // Bin i lies at (i / bins - 1/2) of the sample rate from the capture centre.
                double offset = centerFrequency + ((double)i / bins - 0.5) * sampleRate;
                double ratio = 2.0 * offset / bandwidth;
                flatness[i] = 10.0 * Math.Log10(1.0 + ratio * ratio);
            }
            if (m_ReceiverApi.AddFlatnessCorrection(0, flatness))
                m_PreFilterFlatness = flatness;
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "FeldsparT2PreFilterFreqRespCompensator: prefilter {0}, {1} Hz, sample rate {2}", m_AifSignalRoute.Prefilter, bandwidth, sampleRate);
        }
    }
}
