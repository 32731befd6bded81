using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using HADS;
using Keysight.Physics;
using Xunit;

namespace HadsTests
{
    /// <summary>J23: the RF flatness correction vector and the user amplitude corrections.</summary>
    public class J23FlatnessTests
    {
        /// <summary>A DC coupled, preselected path at 10 dB mechanical attenuation on the wide IF (the start's @flat10dB).</summary>
        private static FlatnessSignalRouteConfig Path()
        {
            return new FlatnessSignalRouteConfig { Presel = true, MAttenSetting = 10, DCCoupling = true, IfType = IFTypes.WidebandIF1, Port = SignalInput.RFInput };
        }

        [Fact]
        public void TheStartBuildsTheBandZeroVectorFromItsReferenceRelativeAndCouplingPieces()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FreqRespCompensator flatness = (FreqRespCompensator)hardwareManager.GetHardware("FrequencyResponseCompensator", null);
                flatness.GetRFFlatnessCorrection(Path(), MixFreqBandRouteSelectEnum.RFBand0, false);

                Assert.True(flatness.ValidCorrection());
                Assert.Equal(new[] { 10e6, 1e9, 2e9, 3.6e9 }, flatness.Flatness.FrequencyList);
                // RFFlatness at 10 MHz: reference 0.40 + relative 0.05 + DC coupling -0.10.
                Assert.Equal(0.35, flatness.Flatness.AmplitudeList[0], 9);
                // At 3.6 GHz: 1.30 + 0.15 - 0.20.
                Assert.Equal(1.25, flatness.Flatness.AmplitudeList[3], 9);
                // Between the points the vector is interpolated: 1.5 GHz is half way from 0.55 to 0.95.
                Assert.Equal(0.75, flatness.GetFlatnessPoint(1.5e9, MixFreqBandRouteSelectEnum.RFBand0, true, ImageShiftFrequency.ImageShiftFreq_None), 9);
                // Below 50 MHz no correction applies.
                Assert.Equal(0.0, flatness.GetFlatnessPoint(20e6, MixFreqBandRouteSelectEnum.RFBand0, true, ImageShiftFrequency.ImageShiftFreq_None));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void EachBandAndPathTakesOnlyItsOwnPiecesAndARepeatedPathComesFromTheCache()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FreqRespCompensator flatness = (FreqRespCompensator)hardwareManager.GetHardware("FrequencyResponseCompensator", null);
                flatness.GetRFFlatnessCorrection(Path(), MixFreqBandRouteSelectEnum.UWBand1, false);
                // Band 1 has only a reference piece (RFFlatness entity 110).
                Assert.Equal(new[] { 3.5e9, 8.4e9 }, flatness.Flatness.FrequencyList);
                Assert.Equal(new[] { 2.1, 2.9 }, flatness.Flatness.AmplitudeList);
                CorrectionVector band1 = flatness.Flatness;
                flatness.GetRFFlatnessCorrection(Path(), MixFreqBandRouteSelectEnum.UWBand1, false);
                Assert.Same(band1, flatness.Flatness);

                // The preamp path of band 0 has no pieces in GenovaFlatnessPieces.xml.
                flatness.GetRFFlatnessCorrection(Path(), MixFreqBandRouteSelectEnum.RFBand0, true);
                Assert.Empty(flatness.Flatness.FrequencyList);
                // Nor has the 20 dB reference of the band 0 path.
                FlatnessSignalRouteConfig path20 = Path();
                path20.MAttenSetting = 20;
                flatness.GetRFFlatnessCorrection(path20, MixFreqBandRouteSelectEnum.RFBand0, false);
                Assert.Empty(flatness.Flatness.ReferenceCorrectionAmp);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void UserAmplitudeCorrectionsAreSummedIntoTheFlatnessPointsAndKeptPerOwner()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                ExternalAmplitudeCorrectionCompensator user = (ExternalAmplitudeCorrectionCompensator)hardwareManager.GetHardware("ExternalAmplitudeCorrectionCompensator", null);
                Guid owner = Guid.NewGuid();
                ExternalAmpCorManager.Instance.AddAmpCorData(owner, "Cable", "cable loss", new[] { 1e9, 3e9 }, new[] { 1.0, 3.0 });
                ExternalAmpCorManager.Instance.AddAmpCorData(owner, "Antenna", "antenna factor", new[] { 1e9, 3e9 }, new[] { 10.0, 10.0 });

                double[] frequencies = { 0, 1e9, 2e9, 3e9 };
                double[] magnitudes = { 0, 0.5, 0.5, 0.5 };
                double trigger;
                user.GetExtAmpCorPoints(new[] { "Cable", "Antenna" }, new ArraySegment<double>(frequencies, 1, 3), new ArraySegment<double>(magnitudes, 1, 3), out trigger);
                Assert.Equal(new[] { 0, 11.5, 12.5, 13.5 }, magnitudes);
                Assert.Equal(12.0, trigger);

                Assert.Throws<Exception>(() => user.GetExtAmpCorPoints(new[] { "Nothing" }, new ArraySegment<double>(frequencies), new ArraySegment<double>(magnitudes), out trigger));
                Assert.ThrowsAny<Exception>(() => ExternalAmpCorManager.Instance.AddAmpCorData(Guid.NewGuid(), "Cable", "other owner", new[] { 1e9 }, new[] { 5.0 }));
                ExternalAmpCorManager.Instance.RemoveAmpCorData(owner, "Cable");
                ExternalAmpCorManager.Instance.RemoveAmpCorData(owner, "Antenna");
                Assert.Null(ExternalAmpCorManager.Instance.GetAmpCorDataByID("Cable"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
