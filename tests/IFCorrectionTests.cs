/*
 * Tests the wideband IF corrections: the RF-to-IF amplitude and phase compensators, the receiver's
 * flatness filter, the filter interpolator and the IF step cal. Most tests start the host, look up
 * each component by name, call Apply or ApplyFlatness, and check values against numbers traced
 * from the cal tables. Tests that write to cal files (WBDIFRfToIfFlatness_Band7 and
 * IFFilterInterpolator) restore them in finally blocks, because those files come from the shared
 * AlignDataFactory.Instance and later tests read them. The step-cal tests feed the receiver's
 * channel 0 with step records from data/wbdif-stepcal.txt before running DoStepCal through
 * TestHost.Run.
 */
using System;
using System.Linq;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>IF and wideband amplitude and phase corrections.</summary>
    public class IFCorrectionTests
    {
        /// <summary>Frequency points at IF offsets -80, -40, 0, 40 and 80 MHz about 5.1 GHz.</summary>
        private static readonly double[] Points = { 5.02e9, 5.06e9, 5.1e9, 5.14e9, 5.18e9 };

        [Fact]
        public void TheStartTurnsTheRfToIfTableIntoAReceiverFlatnessFilter()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                WidebandRFtoIFCompensator rfToIf = (WidebandRFtoIFCompensator)hardwareManager.GetHardware("FeldsparWDIFRFtoIFCompensator", null);
                ReceiverApiWrapper receiver = (ReceiverApiWrapper)hardwareManager.GetHardware("FeldsparWBDIFReceiverApiWrapper", null);
                // Apply returns true when the band has a correction table. UWBand3, which has
                // none, returns false further down.
                Assert.True(rfToIf.Apply(5.1e9, MixFreqBandRouteSelectEnum.UWBand1, new ArraySegment<double>(Points)));

                // WBDIFRfToIfFlatness_Band1: 5.1 GHz lies 0.55 of the way from the 4 GHz point to the
                // 6 GHz point. At 0 MHz: 0.55 * 0.4 + 0.45 * 0.2 = 0.31 dB; at +80 MHz:
                // 0.55 * (0.4 + 0.16) + 0.45 * (0.2 + 0.32 - 0.128) = 0.4844 dB.
                Assert.Equal(0.31, rfToIf.RfIfCorrection[2], 9);
                // Index 4 is the +80 MHz point of Points.
                Assert.Equal(0.4844, rfToIf.RfIfCorrection[4], 9);
                // The correction array is longer than Points, and the entry past the five points
                // stays at 0.
                Assert.Equal(0.0, rfToIf.RfIfCorrection[5]);

                // Channel 0: the receiver gathers the RF-to-IF correction into its final flatness.
                Assert.True(receiver.ApplyFlatness(0, false));
                // At 0 MHz the final flatness equals the RF-to-IF correction of 0.31 dB, so that
                // correction reaches the receiver unchanged.
                Assert.Equal(0.31, receiver.FinalFlatness[2], 9);
                // The correction filter is normalized to unity gain at DC; the receiver of the start (on the
                // AIF255 route) rotates the spectrum, which puts DC at bin 0.
                Assert.True(receiver.RotateSpectrum);
                Assert.Equal(1.0, receiver.ResultantFinalFlatness[0], 9);

                // Compensation off takes the correction out of the receiver.
                rfToIf.CompensationState = false;
                // Compensation is now off, so reapplying channel 0 takes the 0.31 dB out and
                // leaves 0 at the 0 MHz point.
                receiver.ApplyFlatness(0, false);
                Assert.Equal(0.0, receiver.FinalFlatness[2]);

                // A point added while compensation is off is ignored.
                rfToIf.AddNewCorrectionPoint(MixFreqBandRouteSelectEnum.UWBand1, 5.1e9, new double[] { 1.0 });
                rfToIf.CompensationState = true;
                Assert.True(rfToIf.Apply(5.1e9, MixFreqBandRouteSelectEnum.UWBand1, new ArraySegment<double>(Points)));
                // Still 0.31: the 1.0 point added while compensation was off left no trace.
                Assert.Equal(0.31, rfToIf.RfIfCorrection[2], 9);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnExternalMixerBandTakesItsCorrectionFromTheBand7Table()
        {
            HardwareManager hardwareManager = TestHost.Start();
            // The band 7 table is shared cal data and is emptied again in the finally block.
            Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile band7 = (Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile)
                Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("WBDIFRfToIfFlatness_Band7");
            try
            {
                // One point: 4 GHz, one term of 0.5 dB, flat over the IF.
                band7.SetValue(0, 4e9, true);
                band7.SetValue(1, 1, true);
                band7.SetValue(2, 0.5, true);
                WidebandRFtoIFCompensator rfToIf = (WidebandRFtoIFCompensator)hardwareManager.GetHardware("FeldsparWDIFRFtoIFCompensator", null);
                // The external mixer band reads the band 7 table. With a single 4 GHz point there
                // is nothing to interpolate between, so 5.1 GHz gets the flat 0.5 dB.
                Assert.True(rfToIf.Apply(5.1e9, MixFreqBandRouteSelectEnum.ExMxBandX1, new ArraySegment<double>(Points)));
                Assert.Equal(0.5, rfToIf.RfIfCorrection[2], 9);
            }
            finally
            {
                // Copying in an empty dictionary clears the band 7 values, so later tests do not
                // see this point.
                band7.CopyFrom(new System.Collections.Generic.Dictionary<int, double>());
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ThePhaseCorrectionIsTheInterpolatedFilterResponseAndAReversedOneIsMirroredAndNegated()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                WidebandRFtoIFPhaseCompensator phase = (WidebandRFtoIFPhaseCompensator)hardwareManager.GetHardware("FeldsparWDIFRFtoIFPhaseCompensator", null);
                // The phase correction is filled into an array centred on the IF.
                Assert.True(phase.Apply(5.1e9, MixFreqBandRouteSelectEnum.UWBand1, new ArraySegment<double>(Points)));
                // Interpolated terms at 5.1 GHz: centre 0.021, tap 1 0.031 + 0.0055j. At the centre
                // of the IF (x = 0) the response is 0.021 + 2 * 0.031.
                int centre = phase.RfIfCorrection.Length / 2;
                Assert.Equal(0.083, phase.RfIfCorrection[centre], 9);
                double quarter = phase.RfIfCorrection[centre + phase.RfIfCorrection.Length / 4];
                // A quarter of the array past the centre, the real part of tap 1 drops out and its
                // imaginary part counts twice: 0.021 + 2 × 0.0055 = 0.032.
                Assert.Equal(0.021 + 2 * 0.0055, quarter, 9);

                phase.ReverseCorrection = true;
                phase.Apply(5.1e9, MixFreqBandRouteSelectEnum.UWBand1, new ArraySegment<double>(Points));
                // Reversed, the value at index i moves to Length - 1 - i and changes sign.
                Assert.Equal(-quarter, phase.RfIfCorrection[phase.RfIfCorrection.Length - 1 - centre - phase.RfIfCorrection.Length / 4], 9);

                // A band without a table gives no correction.
                Assert.False(phase.Apply(5.1e9, MixFreqBandRouteSelectEnum.UWBand3, new ArraySegment<double>(Points)));
                Assert.False(phase.IsCorrectionAvailable(MixFreqBandRouteSelectEnum.UWBand3));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        /// <summary>
        /// Turns (re, im) pairs into the leading taps of a 16-tap filter, leaving the remaining
        /// taps zero. Integer division drops an odd trailing value.
        /// </summary>
        private static StepCalComplexResult Filter(params double[] reIm)
        {
            Complex[] taps = new Complex[16];
            for (int i = 0; i < reIm.Length / 2; i++)
            {
                taps[i] = new Complex(reIm[2 * i], reIm[2 * i + 1]);
            }
            return new StepCalComplexResult(taps, 1, 0);
        }

        [Fact]
        public void TheZoneSizeHelperHandsBackTheIndicesItRebuilds()
        {
            // Zone size 4: inputs (zone, offset) (0, 0) and (1, 1) are states 0 and 5, outputs (0, 2) and (1, 3) are 2 and 7.
            int[] inputIndices = null;
            int[] outputIndices = null;
            // Both index arrays start as null and are passed by ref, so the helper allocates them.
            FilterInterpolatorHelper.SetZoneSize(4, 0, new[] { 0, 1 }, new[] { 0, 1 }, ref inputIndices, new[] { 0, 1 }, new[] { 2, 3 }, ref outputIndices);
            Assert.Equal(new[] { 0, 5 }, inputIndices);
            Assert.Equal(new[] { 2, 7 }, outputIndices);
        }

        [Fact]
        public void TheInterpolatorFillsTheUnmeasuredStatesAndFitsItsWeightsFromMeasuredOnes()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FilterInterpolatorManager interpolator = (FilterInterpolatorManager)hardwareManager.GetHardware("FeldsparIFInterpolator", null);
                Assert.True(interpolator.Valid);
                // With a zone of 4, states 0 and 3 are measured and states 1 and 2 are
                // interpolated.
                Assert.Equal(new[] { 0, 3 }, interpolator.GetRequiredStates(4));
                Assert.Equal(new[] { 1, 2 }, interpolator.GetOutputStates(4));

                // The null entries are the output states that Interpolate fills in place.
                StepCalComplexResult[] table = { Filter(1, 0, 0.5, 0.1, 0.25, 0.05), null, null, Filter(1, 0, 0.2, -0.1, 0.1, 0.02) };
                interpolator.Interpolate(table);
                // IFFilterInterpolator: state 1 = 2/3 state 0 + 1/3 state 3.
                Assert.Equal(0.4, table[1].Coefficients[1].re, 9);
                Assert.Equal(0.1 / 3, table[1].Coefficients[1].im, 9);
                // State 2 reverses the weights: 1/3 × 0.5 + 2/3 × 0.2 = 0.3.
                Assert.Equal(0.3, table[2].Coefficients[1].re, 9);
                Assert.True(interpolator.CheckTestStates(table, 4e8));

                // Measured states that are exact mixes (1/2 and 1/2, 1/4 and 3/4) fit with no error,
                // and the fitted weights fill the states again.
                StepCalComplexResult[] measured = { table[0], Filter(1, 0, 0.35, 0, 0.175, 0.035), Filter(1, 0, 0.275, -0.05, 0.1375, 0.0275), table[3] };
                System.Collections.Generic.List<int> all = new System.Collections.Generic.List<int> { 0, 1, 2, 3 };
                // CreateCoeffs returns the fit error, and it also replaces the interpolator's
                // weights, which the Interpolate call below shows.
                Assert.True(interpolator.CreateCoeffs(measured, all, 4e8) < 1e-9);
                StepCalComplexResult[] refilled = { table[0], null, null, table[3] };
                // The refilled states reproduce the measured mixes, so the fitted weights took the
                // place of the earlier ones.
                interpolator.Interpolate(refilled);
                Assert.Equal(0.35, refilled[1].Coefficients[1].re, 9);
                Assert.Equal(0.275, refilled[2].Coefficients[1].re, 9);
                // Fitting the first table again gives the cal file's weights back.
                interpolator.CreateCoeffs(table, all, 4e8);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheStepCalFromTheStartMeasuresEveryStateAndFitsTheInterpolatorFromTheFilters()
        {
            HardwareManager hardwareManager = TestHost.Start();
            Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile calFile = (Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile)Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("IFFilterInterpolator");
            // Takes a snapshot of the 60 cal-file rows that the fit overwrites, so the finally
            // block can put them back.
            double[] rows = Enumerable.Range(0, 60).Select(i => calFile[i]).ToArray();
            try
            {
                // An adjustment model of one unit term, then the board's step record of each of the 16
                // attenuator states (data/wbdif-stepcal.txt: correction (1 - b) + b z^-1, b = 0.06 (3 - state)).
                const string Comp = "FeldsparWBDIFIfFreqRespCompensator";
                // TestHost.Run returns one result per command, in order. The third command's
                // result is the step-cal message.
                Assert.Equal(new[] { "done", "done", "Executing standard Step Cal.\n" }, TestHost.Run(hardwareManager, Comp + ".LoadAdjustment(1;0)",
                    "FeldsparWBDIFReceiverApiWrapper.ReceiverApi.Channels[0].Put(<data/wbdif-stepcal.txt)", Comp + ".DoStepCal(@abort)"));
                FeldsparIfFreqRespCompensator stepCal = (FeldsparIfFreqRespCompensator)hardwareManager.GetHardware(Comp, null);
                // State 0 has b = 0.06 × 3 = 0.18, so tap 0 is 1 − b = 0.82 and tap 1 is b.
                Assert.Equal(0.82, stepCal.StepCalFilterTable[0].Coefficients[0].re, 3);
                Assert.Equal(0.18, stepCal.StepCalFilterTable[0].Coefficients[1].re, 3);
                Assert.Equal(16, stepCal.StepCalFilterTable[0].Delay);
                Assert.Equal(10000, stepCal.StepCalFilterTable[0].StepMagnitude, 6);
                // State 15 has b = 0.06 × (3 − 15) = −0.72.
                Assert.Equal(-0.72, stepCal.StepCalFilterTable[15].Coefficients[1].re, 2);

                // The filters of states 1 and 2 are 2/3 and 1/3 mixes of states 0 and 3, and the fit writes
                // those weights and its error (dB) to the interpolator's cal file.
                Assert.Equal(new[] { 0.67, 0.33, 0.33, 0.67 }, new[] { 49, 51, 56, 58 }.Select(i => Math.Round(calFile[i], 2)));
                Assert.InRange(((FilterInterpolatorManager)hardwareManager.GetHardware("FeldsparIFInterpolator", null)).Error, 0, 0.01);
            }
            finally
            {
                // Writes back the rows saved before the run, then Update stores them, so later
                // tests read the original weights.
                for (int i = 0; i < rows.Length; i++)
                    calFile[i] = rows[i];
                calFile.Update();
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void WithoutAlignAllStatesTheStepCalMeasuresTheInputStatesAndInterpolatesTheOutputStates()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The board's step records of the states measured: all but the output states 1 and 2
                // (data/wbdif-stepcal.txt, one line per state after its 4 comment lines).
                int[] words = System.IO.File.ReadAllLines(System.IO.Path.Combine(TestHost.Dir, "data", "wbdif-stepcal.txt")).Skip(4)
                    .Where((line, state) => state != 1 && state != 2).SelectMany(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Select(int.Parse).ToArray();
                ((ReceiverApiWrapper)hardwareManager.GetHardware("FeldsparWBDIFReceiverApiWrapper", null)).ReceiverApi.Channels[0].Put(words);
                const string Comp = "FeldsparWBDIFIfFreqRespCompensator";
                // IFFilterInterpolator's worst-error offset lies outside the zone of 16 states, so there
                // is no test state and the cal file's weights fill states 1 and 2.
                string[] results = TestHost.Run(hardwareManager, Comp + ".AlignAllStates=false", Comp + ".LoadAdjustment(1;0)", Comp + ".DoStepCal(@abort)");
                Assert.StartsWith("Executing Interpolator.\nNormal interpolator execution", results[2]);
                FeldsparIfFreqRespCompensator stepCal = (FeldsparIfFreqRespCompensator)hardwareManager.GetHardware(Comp, null);
                // The cal-file weights give state 1 2/3 of state 0's b = 0.18 plus 1/3 of state
                // 3's b = 0, which is 0.12. State 2 likewise gets 1/3 × 0.18 = 0.06.
                Assert.Equal(0.12, stepCal.StepCalFilterTable[1].Coefficients[1].re, 3);
                Assert.Equal(0.06, stepCal.StepCalFilterTable[2].Coefficients[1].re, 3);
                Assert.Equal(-0.72, stepCal.StepCalFilterTable[15].Coefficients[1].re, 2);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ApplyingChannel0FlatnessLeavesChannel1ToBeComputedOnItsOwnCall()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                ReceiverApiWrapper receiver = (ReceiverApiWrapper)hardwareManager.GetHardware("FeldsparWBDIFReceiverApiWrapper", null);
                // Each channel's correction holds CorrectionFilterSize × 2 values.
                Assert.True(receiver.AddFlatnessCorrection(0, Enumerable.Repeat(0.1, receiver.CorrectionFilterSize * 2).ToArray()));
                Assert.True(receiver.AddFlatnessCorrection(1, Enumerable.Repeat(0.5, receiver.CorrectionFilterSize * 2).ToArray()));
                receiver.ApplyFlatness(0, false);
                receiver.ApplyFlatness(1, false);
                // The video shift is channel 1's 0.5, not channel 0's 0.1, so it comes from the
                // second ApplyFlatness call.
                Assert.Equal(0.5, receiver.FlatnessVideoShift, 9);
                Assert.Equal(Agilent.CommonBaseband.HWControl.Filter.FilterShapes.Custom, receiver.FlatnessInputFilter.GetShape(1));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheRfFlatnessReachesTheReceiverOnlyWhileCompensationIsOn()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FeldsparRfFreqRespCompensator rf = (FeldsparRfFreqRespCompensator)hardwareManager.GetHardware("FeldsparWBDIFRfFreqRespCompensator", null);
                ReceiverApiWrapper receiver = (ReceiverApiWrapper)hardwareManager.GetHardware("FeldsparWBDIFReceiverApiWrapper", null);
                double[] flatness = new double[receiver.CorrectionFilterSize * 2];
                flatness[0] = -0.5;
                // Compensation is turned off before the flatness is set, so the first
                // ApplyFlatness must leave it out.
                rf.CompensationState = false;
                rf.RfFlatness = new ArraySegment<double>(flatness);
                receiver.ApplyFlatness(0, false);
                Assert.Equal(0.0, receiver.FinalFlatness[0]);
                rf.CompensationState = true;
                receiver.ApplyFlatness(0, false);
                // With compensation back on, the −0.5 at bin 0 reaches the receiver unchanged.
                Assert.Equal(-0.5, receiver.FinalFlatness[0]);
                // The IF step-cal compensator has one state per IF attenuator step (0-30 dB in 2 dB).
                FeldsparIfFreqRespCompensator stepCal = (FeldsparIfFreqRespCompensator)hardwareManager.GetHardware("FeldsparWBDIFIfFreqRespCompensator", null);
                Assert.Equal(16, stepCal.CompensatorStates);
                // State 3 is the third 2 dB step, so it reads as 6 dB.
                Assert.Equal("ATTEN-6.0", stepCal.GenerateStringFromState(3));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
