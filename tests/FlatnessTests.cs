using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using HADS;
using Keysight.Physics;
using Xunit;

namespace HadsTests
{
    /// <summary>The RF flatness correction vector and the user amplitude corrections.</summary>
    public class FlatnessTests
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
                // The same path again, twice from the start, comes from the cache (with the PAA deltas of
                // the switching-gain alignment) and gives the same vector.
                TestHost.Run(hardwareManager, "FrequencyResponseCompensator.GetRFFlatnessCorrection(@flat10dB,RFBand0,false)",
                    "FrequencyResponseCompensator.GetRFFlatnessCorrection(@flat10dB,RFBand0,false)");
                Assert.Equal(0.35, flatness.Flatness.AmplitudeList[0], 9);
                Assert.Equal(1.25, flatness.Flatness.AmplitudeList[3], 9);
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
        public void UserAmplitudeCorrectionsFromTheStartAreSummedIntoTheFlatnessPointsAndKeptPerOwner()
        {
            HardwareManager hardwareManager = TestHost.Start();
            const string Owner = "6f1c2b3a-0000-4000-8000-000000000023";
            try
            {
                // Two tables of one owner; applied at 1, 2 and 3 GHz into zero flatness points.
                Assert.Equal(new[] { "done", "done", "done [11, 12, 13]" }, TestHost.Run(hardwareManager,
                    "ExternalAmpCorManager.AddAmpCorData(" + Owner + ",Cable,cable loss,1e9;3e9,1;3)",
                    "ExternalAmpCorManager.AddAmpCorData(" + Owner + ",Antenna,antenna factor,1e9;3e9,10;10)",
                    "ExternalAmplitudeCorrectionCompensator.GetExtAmpCorPoints(Cable;Antenna,1e9;2e9;3e9,[3],0)"));
                // The corrections add to the points of a segment; the trigger takes the middle point's.
                double[] magnitudes = { 0, 0.5, 0.5, 0.5 };
                double trigger;
                ((ExternalAmplitudeCorrectionCompensator)hardwareManager.GetHardware("ExternalAmplitudeCorrectionCompensator", null))
                    .GetExtAmpCorPoints(new[] { "Cable", "Antenna" }, new ArraySegment<double>(new double[] { 0, 1e9, 2e9, 3e9 }, 1, 3), new ArraySegment<double>(magnitudes, 1, 3), out trigger);
                Assert.Equal(new[] { 0, 11.5, 12.5, 13.5 }, magnitudes);
                Assert.Equal(12.0, trigger);

                // An unknown table fails; another owner cannot take a table's name; its owner removes it.
                Assert.Throws<Exception>(() => TestHost.Run(hardwareManager, "ExternalAmplitudeCorrectionCompensator.GetExtAmpCorPoints(Nothing,1e9,[1],0)"));
                Assert.ThrowsAny<Exception>(() => TestHost.Run(hardwareManager, "ExternalAmpCorManager.AddAmpCorData(" + Guid.NewGuid() + ",Cable,other owner,1e9,5)"));
                Assert.Equal(new[] { "done", "done", "null" }, TestHost.Run(hardwareManager, "ExternalAmpCorManager.RemoveAmpCorData(" + Owner + ",Cable)",
                    "ExternalAmpCorManager.RemoveAmpCorData(" + Owner + ",Antenna)", "ExternalAmpCorManager.GetAmpCorDataByID(Cable)"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
