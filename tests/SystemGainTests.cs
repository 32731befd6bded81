/*
 * Checks the gain compensator's system gain lookups, the IF attenuation it computes for each sweep
 * segment, the compensator list's on/off switching, and the front-end gain taken from the measured
 * attenuator rows. Each test starts its own hardware manager and gets the hardware by name. Some
 * steps run as text commands through TestHost.Run, which gives "done" for calls that set something
 * and the value as text for reads. The expected numbers come from the cal rows named in the
 * comments.
 */
using System.Collections;
using System.Collections.Generic;
using Agilent.Physics;
using HADS;
using Keysight.Physics;
using Xunit;

namespace HadsTests
{
    /// <summary>System gain and amplitude corrections, and the compensators' on/off state.</summary>
    public class SystemGainTests
    {
        /// <summary>
        /// Fixes the arguments these tests never vary (the fifth is false, single IF, no software
        /// preselection, no image shift), so only band, preselector, preamp, electronic attenuator
        /// and IF type change.
        /// </summary>
        private static double SystemGain(SAGainCompensator gain, MixFreqBandRouteSelectEnum band, bool preselector, bool preamp, bool eAtten, IFTypes ifType)
        {
            return gain.GetSystemGainInDBPerPath(band, preselector, preamp, eAtten, false, ifType, AIFSignalRouteConfig.DualIFConfiguration.Single, SoftwarePreselectionType.none, ImageShiftFrequency.None);
        }

        [Fact]
        public void TheStartGivesThePathGainsAndTheAifAttenuationOfEachSegmentFromTheCalRows()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SAGainCompensator gain = (SAGainCompensator)hardwareManager.GetHardware("GainCompensator", null);
                // LowBandNominalPathSystemGain row 1, LowBandAltPathsSystemGain rows 1 and 2,
                // HighBandAltPathsSystemGain row 2, LowBandNominalPathSystemGain row 3 (wide IF).
                Assert.Equal(-1.85, SystemGain(gain, MixFreqBandRouteSelectEnum.RFBand0, true, false, false, IFTypes.Normal));
                Assert.Equal(18.2, SystemGain(gain, MixFreqBandRouteSelectEnum.RFBand0, true, true, false, IFTypes.Normal));
                Assert.Equal(-3.05, SystemGain(gain, MixFreqBandRouteSelectEnum.RFBand0, true, false, true, IFTypes.Normal));
                Assert.Equal(-3.9, SystemGain(gain, MixFreqBandRouteSelectEnum.UWBand1, false, false, false, IFTypes.Normal));
                Assert.Equal(-2.4, SystemGain(gain, MixFreqBandRouteSelectEnum.RFBand0, true, false, false, IFTypes.WideBand));

                // Band 0 segment on the wide IF: system gain -2.4 + clipping headroom 6.5 (row 1)
                // - flatness loss 0.35 = 3.75 dB, rounded up to 4 dB on the IF attenuator.
                List<SweepSegmentInfo> sweep = HadsExample.Program.ReadSweeps(System.IO.Path.Combine(TestHost.Dir, "sweeps.Example.xml"))["gain"];
                // Set before computing, because the wide IF takes its gain from a different cal
                // row (row 3, -2.4 dB) than the normal IF.
                gain.IFType = IFTypes.WideBand;
                // The results are stored in each segment's AifAttenValue and not returned.
                gain.ComputeAifAttenForAllSegments(sweep, true, false, 0, false, AIFSignalRouteConfig.DualIFConfiguration.Single, false);
                // The segment keeps the unrounded 3.75 dB. The round up to 4 dB happens only when
                // SetupSweep writes the attenuator.
                Assert.Equal(3.75, sweep[0].AifAttenValue, 9);
                Assert.Equal(7.2 - 2.1, sweep[1].AifAttenValue, 9);
                gain.SetupSweep(sweep[0]);
                Assert.Equal(4.0, ((AifSignalRoute)hardwareManager.GetHardware("WideBandAifSignalRoute", null)).AifVarAttenInDB);
                // SetupSweep also records the segment's flatness loss, 0.35 dB, for later use.
                Assert.Equal(0.35, gain.CurrentFlatnessLossInDB);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void WithCompensationOffEverySegmentTakesTheReferenceAttenuationAndThePreampSegmentTakesThePreampGain()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SAGainCompensator gain = (SAGainCompensator)hardwareManager.GetHardware("GainCompensator", null);
                gain.IFType = IFTypes.WideBand;
                // A flatness loss of zero means nothing is subtracted: 17.6 + 6.5 = 24.1 dB, which
                // is under the 30 dB clamp.
                SweepSegmentInfo preamp = new SweepSegmentInfo { MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0, MinFlatnessLoss = 0, PreAmpModeSetting = PreAmpMode.preAmpOn };
                List<SweepSegmentInfo> segments = new List<SweepSegmentInfo> { preamp };
                gain.ComputeAifAttenForAllSegments(segments, true, false, 0, false, AIFSignalRouteConfig.DualIFConfiguration.Single, false);
                // Preamp wide IF gain 17.6 (LowBandAltPathsSystemGain row 5) + headroom 6.5,
                // clamped to the attenuator's 30 dB.
                Assert.Equal(24.1, preamp.AifAttenValue, 9);

                // Compensation off from the start: the IF attenuators go to their reference (10 dB: the
                // wide IF's RefValueInDB, the analog IF's ThirdConvAlignTools row 3), and so does every segment.
                Assert.Equal(new[] { "done", "10", "10" }, TestHost.Run(hardwareManager, "CompensatorList.SetState(GainCompensation,false)",
                    "WideBandAifSignalRoute.AifVarAttenInDB", "AifVarAttenuator.CurrentValueInDB"));
                // Recomputing after compensation is off ignores the path gain and gives the 10 dB
                // reference.
                gain.ComputeAifAttenForAllSegments(segments, true, false, 0, false, AIFSignalRouteConfig.DualIFConfiguration.Single, false);
                Assert.Equal(10.0, preamp.AifAttenValue);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheCompensatorListSwitchesOnlyTheCompensatorsOfAType()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                CompensatorList list = (CompensatorList)hardwareManager.GetHardware("CompensatorList", null);
                Compensator gain = (Compensator)hardwareManager.GetHardware("GainCompensator", null);
                Compensator flatness = (Compensator)hardwareManager.GetHardware("FrequencyResponseCompensator", null);
                Assert.Contains(gain, list.Compensators);

                // The snapshot holds both the compensators' states and the list's per-type flags,
                // since RecallState later restores both.
                Hashtable saved = list.SaveState();
                // Only compensators of this type change, so the frequency response (RF)
                // compensator stays on.
                list.SetState(CompensatorListTypes.GainCompensation, false);
                Assert.False(gain.CompensationState);
                Assert.True(flatness.CompensationState);
                Assert.False(list.GetState(CompensatorListTypes.GainCompensation));
                Assert.True(list.GetState(CompensatorListTypes.RFCompensation));

                // The implementation form switches the compensators but not the list's flags.
                list.SetState(CompensatorListTypes.RFCompensation, CompensatorListImplementationTypes.SoftwareCompensation, false);
                Assert.False(flatness.CompensationState);
                Assert.True(list.GetState(CompensatorListTypes.RFCompensation));
                // AllCompensation switches every compensator and always reads false.
                list.SetState(CompensatorListTypes.AllCompensation, true);
                Assert.True(gain.CompensationState);
                Assert.False(list.GetState(CompensatorListTypes.AllCompensation));

                list.SetState(CompensatorListTypes.AllCompensation, false);
                list.RecallState(saved);
                Assert.True(gain.CompensationState);
                Assert.True(flatness.CompensationState);
                Assert.True(list.GetState(CompensatorListTypes.GainCompensation));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheFrontEndGainSubtractsTheMeasuredAttenuationAndTheACPathLoss()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SAGainCompensator gain = (SAGainCompensator)hardwareManager.GetHardware("GainCompensator", null);
                FESignalRoute route = (FESignalRoute)hardwareManager.GetHardware("FESignalRoute", null);
                // MechAttenMeasuredAttenuation rows 1 (0 dB step) and 37 (AC path).
                route.CouplingRoute = FESignalRoute.CouplingRouteSelectEnum.DC;
                // DC coupling: only the 0 dB step's measured loss, -0.02 dB.
                Assert.Equal(-0.02, gain.GetFEGainInDB(), 9);
                route.CouplingRoute = FESignalRoute.CouplingRouteSelectEnum.AC;
                // AC coupling changes the gain by +10 dB and -0.35 dB on top of the -0.02 dB.
                Assert.Equal(-0.02 + 10 - 0.35, gain.GetFEGainInDB(), 9);
                // Called with 2, it gives that step's measured value, 2.07 dB.
                Assert.Equal(2.07, gain.GetMeasuredMechAttenValueInDB(2));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheFrontEndGainOfTheStartsElecAttenSettingSubtractsItsMeasuredRow()
        {
            // A fresh start, so the electronic attenuator setting comes only from @feConfig: -6.12
            // - 0.02 = -6.14 dB.
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // @feConfig: electronic attenuator at 6 dB, ElecAttenMeasuredAttenuation row 7 (6.12)
                // and MechAttenMeasuredAttenuation row 1 (0.02).
                Assert.Equal(new[] { "done", "-6.14" }, TestHost.Run(hardwareManager,
                    "FESignalRoute.SetupFESignalRoute(@feConfig)", "GainCompensator.GetFEGainInDB()"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
