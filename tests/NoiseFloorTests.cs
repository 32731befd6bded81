using System;
using System.Collections.Generic;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Noise floor (DANL) corrections.</summary>
    public class NoiseFloorTests
    {
        /// <summary>A swept measurement with 1 MHz Gaussian RBW, 0 dB mechanical attenuation (the start's @noiseParams).</summary>
        private static NoiseCorrectionCompensatorParams Params(DetectorMode detector)
        {
            return new NoiseCorrectionCompensatorParams
            {
                SweptMode = AcquisitionType.Swept, NumDetectors = 1, Detector1 = detector, AvgType = VBWAverageType.Power,
                RBWType = RBWType.Gaussian, RBW = 1e6, VBW = 1e6, Span = 10e9, SweepTime = 0.1, SweepPoints = 1001,
                MechAttenSetting = 0, PreSelectorState = true,
            };
        }

        private static DataBucket Bucket(double frequency, MixFreqBandRouteSelectEnum band, double flatness)
        {
            return new DataBucket(frequency, 1e7, band, 0, DataBucket.LowFreqMeasurePosition.Center) { FlatnessCorrection = flatness };
        }

        /// <summary>
        /// The noise of the band 0 path (NoiseInputDensity row 1 = 2.0, back end 0.5, flat 0.4,
        /// slope 0.3 at the band stop 3.6 GHz, excess ADC 0.1) at 1 GHz, behind a flatness of
        /// 0.55 dB and the system gain -1.85 dB, 5 deg C above its adjustment at 0.02 dB/deg C,
        /// 0.02 dB of measured attenuation, per 1.0559 MHz of noise bandwidth, RMS power average.
        /// </summary>
        private static double BandZeroDanl()
        {
            double gain = Math.Pow(10, (0.55 + 1.85) / 10);
            double density = 2.0 * gain + 0.5 * gain + 0.4 + 0.3 * (1e9 / 3.6e9) + 0.1 * gain;
            density *= Math.Pow(10, 5 * 0.02 / 10) * Math.Pow(10, 0.02 / 10);
            return 10 * Math.Log10(density) - 150 + 10 * Math.Log10(1.0559e6) - 2.506;
        }

        [Fact]
        public void TheSegmentLookupSplitsTheRangesThatANewSegmentSpans()
        {
            SweepSegmentInfo inner = new SweepSegmentInfo { StartFreq = 2e9, StopFreq = 4e9 };
            SweepSegmentInfo outer = new SweepSegmentInfo { StartFreq = 1e9, StopFreq = 5e9 };
            SweepSegmentLookupTable table = new SweepSegmentLookupTable();
            table.SetSegments(new List<SweepSegmentInfo> { inner, outer });
            Assert.Equal(new[] { outer }, table.GetSegments(1.5e9));
            Assert.Equal(new[] { outer, inner }, table.GetSegments(3e9));
            Assert.Equal(new[] { outer }, table.GetSegments(4.5e9));

            // Only the start lies in a stored range, and the segment runs on over a further one.
            SweepSegmentInfo low = new SweepSegmentInfo { StartFreq = 1e9, StopFreq = 2e9 };
            SweepSegmentInfo high = new SweepSegmentInfo { StartFreq = 4e9, StopFreq = 6e9 };
            SweepSegmentInfo wide = new SweepSegmentInfo { StartFreq = 1.5e9, StopFreq = 8e9 };
            table.SetSegments(new List<SweepSegmentInfo> { low, high, wide });
            Assert.Equal(new[] { low }, table.GetSegments(1.2e9));
            Assert.Equal(new[] { wide, high }, table.GetSegments(5e9));
            Assert.Equal(new[] { wide }, table.GetSegments(7e9));
        }

        [Fact]
        public void TheStartGivesTheDanlOfEachBucketFromTheNoiseModelRows()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                NoiseCorrectionCompensator noise = (NoiseCorrectionCompensator)hardwareManager.GetHardware("NoiseCorrectionCompensator", null);
                List<DataBucket> buckets = new List<DataBucket> { Bucket(1e9, MixFreqBandRouteSelectEnum.RFBand0, 0.55), Bucket(6e9, MixFreqBandRouteSelectEnum.UWBand1, 2.51) };
                noise.CalculateDANL(Params(DetectorMode.RMSAVG), buckets, null, 0, false);
                Assert.Equal(BandZeroDanl(), buckets[0].NoiseCorrectionForDetector1, 9);
                Assert.Equal(-85.15867, buckets[0].NoiseCorrectionForDetector1, 4);
                // Band 1 takes its own path (row 5) and the high band system gain -4.6 dB.
                Assert.Equal(-78.97111, buckets[1].NoiseCorrectionForDetector1, 4);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheDetectorAndTheIfStepGainChangeOnlyTheirOwnTerms()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                NoiseCorrectionCompensator noise = (NoiseCorrectionCompensator)hardwareManager.GetHardware("NoiseCorrectionCompensator", null);
                NoiseCorrectionCompensatorParams parms = Params(DetectorMode.RMSAVG);
                parms.NumDetectors = 2;
                parms.Detector2 = DetectorMode.QPeak;
                List<DataBucket> buckets = new List<DataBucket> { Bucket(1e9, MixFreqBandRouteSelectEnum.RFBand0, 0.55) };
                noise.CalculateDANL(parms, buckets, null, 0, false);
                // Quasi peak is 1.049 dB below the RMS power average's -2.506.
                Assert.Equal(2.506 - 1.049, buckets[0].NoiseCorrectionForDetector2 - buckets[0].NoiseCorrectionForDetector1, 9);
                // No third detector: its correction is the "never set" value.
                Assert.Equal(-200, buckets[0].NoiseCorrectionForDetector3);

                // With the IF step gain on the excess ADC noise drops out.
                parms.IFStepGainState = true;
                noise.CalculateDANL(parms, buckets, null, 0, false);
                double gain = Math.Pow(10, 0.24);
                double ratio = (2.5 * gain + 0.4 + 0.3 / 3.6) / (2.6 * gain + 0.4 + 0.3 / 3.6);
                Assert.Equal(BandZeroDanl() + 10 * Math.Log10(ratio), buckets[0].NoiseCorrectionForDetector1, 9);

                // A positive peak detector at a 100 kHz VBW: the span term 1.35 * 1e10 / (1e6 * 1000)
                // = 13.5 is divided by the trunc(1.3 + 0.38 * RBW / VBW) = 5 smoothed samples, 2.7,
                // so the peak stands 10 log(-ln(1 - 1 / (2 * (1.16365 + 2.7)))) above the power
                // average's -2.506.
                parms.Detector2 = DetectorMode.PosPeak;
                parms.VBW = 1e5;
                noise.CalculateDANL(parms, buckets, null, 0, false);
                double peak = 10 * Math.Log10(-Math.Log(1 - 1 / (2 * (1.16365 + 2.7))));
                Assert.Equal(peak + 2.506, buckets[0].NoiseCorrectionForDetector2 - buckets[0].NoiseCorrectionForDetector1, 9);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
