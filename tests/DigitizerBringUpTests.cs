/*
 * Exercises digitizer bring-up and ADC protection against a hardware manager started by TestHost,
 * driving hardware objects directly or through TestHost.Run scripts and checking the latch values
 * they leave. The static helpers read latches, fetch named hardware by type, build extra hardware
 * from an XML fragment bound to the running manager, and raise a bus SRQ and wait for its
 * handlers. Each test starts its own manager and shuts it down in finally. Tests that touch the
 * shared StatusReporter singleton also reset its flags and unsubscribe their handlers there, so
 * that state does not carry into later tests.
 */
using System;
using System.Linq;
using System.Threading;
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HadsTests
{
    /// <summary>Bring up the IF digitizer board and protect the ADC.</summary>
    public class DigitizerBringUpTests
    {
        /// <summary>
        /// Reads the named latch's current value as ulong, which is why the assertions compare
        /// against ul literals.
        /// </summary>
        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        /// <summary>
        /// Looks up hardware by name with a null second argument and casts it; a name bound to
        /// another type throws InvalidCastException from the cast.
        /// </summary>
        private static T Get<T>(HardwareManager hardwareManager, string name) where T : LogicalMeasHW
        {
            return (T)hardwareManager.GetHardware(name, null);
        }

        private static T Build<T>(HardwareManager hardwareManager, string xml) where T : LogicalMeasHW
        {
            // Wraps the fragment in a Hardware root so TestHost.Construct can parse it as one
            // document, and returns only the first constructed item.
            T built = (T)TestHost.Construct("<Hardware>" + xml + "</Hardware>")[0];
            // Bind ties the new object to the running manager, whose latches the test then sets
            // and reads by the names given in the XML.
            built.Bind(hardwareManager);
            return built;
        }

        /// <summary>Raises SRQ on bus 1; returns once the boards on the bus have handled it.</summary>
        private static void RaiseSrq(HardwareManager hardwareManager)
        {
            ILBControl ilb = Get<ILBControl>(hardwareManager, "ILBControl_1");
            ManualResetEventSlim handled = new ManualResetEventSlim();
            // The handler only signals; the Wait below blocks the test thread until the interrupt
            // event fires on whatever thread raises it.
            EventHandler handler = (s, e) => handled.Set();
            // Subscribing before the latch is written means an interrupt raised at once by that
            // write cannot be missed.
            ilb.SRQnInterrupt += handler;
            try
            {
                hardwareManager.GetLatch("IlbSrqn1").Set((byte)1);
                // After 3000 ms Wait returns false, so a missing interrupt fails the test instead
                // of hanging it.
                Assert.True(handled.Wait(3000));
            }
            finally
            {
                // Unsubscribing in finally keeps handlers from piling up across several calls in
                // one test, even when the assertion throws.
                ilb.SRQnInterrupt -= handler;
            }
        }

        [Fact]
        public void AHighPowerStartPowersTheAdcThroughThePSoCAndAlignsTheDataReceiver()
        {
            // This configuration's start brings the board only to medium power; the first
            // assertions record that state before the high-power initialization moves it on.
            HardwareManager hardwareManager = TestHost.Start("hardware.Aif255PowerUp.xml");
            Aif255PSoCControl psoc = Get<Aif255PSoCControl>(hardwareManager, "Aif255PSoCControl");
            Aif255DataReceiver receiver = Get<Aif255DataReceiver>(hardwareManager, "Aif255DataReceiver");
            try
            {
                // The start left the board at medium power: FPGA networked, clock outputs off.
                Assert.Equal(PSoCRunStates.FPGA_Networked, psoc.CurrentPSoCRunState);
                Assert.Equal(0xAul, Latch(hardwareManager, "Aif255ClkAD9510ClockOutput0Level"));
                Assert.False(receiver.Initialized);

                // TestHost.Run returns one string per script statement: "done" for the Initialize
                // call, then the value of Initialized read after it.
                Assert.Equal(new[] { "done", "True" }, TestHost.Run(hardwareManager,
                    "Aif255Initialization_2.Initialize(HighPower,FrequencyReference)", "Aif255Initialization_2.Initialized"));
                Assert.Equal(PSoCRunStates.ADC_Power_On, psoc.CurrentPSoCRunState);
                Assert.True(Get<Aif255ClockDistribution>(hardwareManager, "Aif255ClockDistribution").Initialized);
                Assert.Equal(0x8ul, Latch(hardwareManager, "Aif255ClkAD9510ClockOutput0Level"));
                // The DDC and DUC clock outputs (LVDS) are on.
                Assert.Equal(new[] { 0x2ul, 0x2ul }, new[] { Latch(hardwareManager, "Aif255ClkAD9510ClockOutput6Level"), Latch(hardwareManager, "Aif255ClkAD9510ClockOutput7Level") });
                Assert.True(Get<ManzanitaAdc>(hardwareManager, "ManzanitaAdc").Initialized);
                // The clock alignment reached the timing register; the background calibration is off.
                Assert.NotEqual(0ul, Latch(hardwareManager, "ManzanitaAnalogTiming"));
                Assert.Equal(0ul, Latch(hardwareManager, "Aif255PsocDbgCalControl"));
                // The ports captured the training pattern in bit alignment and one word on every lane in
                // word alignment: the receiver aligned and feeds the data bus.
                Assert.True(receiver.Initialized);
                Assert.Equal(1ul, Latch(hardwareManager, "Aif255RxDataBusControl"));
                // Reports live in the shared HadsErrorBuilder singleton and are not cleared in
                // this test, so an earlier report with this text would also fail this check.
                Assert.DoesNotContain(HadsErrorBuilder.Instance.Reports, r => r.Contains("Data receiver failed to initialize"));

                // Channels of a pair that differ fail the channel alignment.
                hardwareManager.GetLatch("Aif255RxDataRxDebug2").Set(0x152A2A15u);
                // RunAlignChecks reads the debug latch written just above; a false result together
                // with the report below is how a channel-pair mismatch shows up.
                Assert.False(receiver.RunAlignChecks());
                Assert.Contains(HadsErrorBuilder.Instance.Reports, r => r.Contains("Channel Align Error Detected: 4"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheOnboardBackupClockLocksTheS6ThroughItsOwnStatusBit()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.Aif255PowerUp.xml");
            try
            {
                // Three results: the Initialize call, then the two Initialized properties, so the
                // data receiver also aligned on the onboard backup clock.
                Assert.Equal(new[] { "done", "True", "True" }, TestHost.Run(hardwareManager,
                    "Aif255Initialization_2.Initialize(HighPower,OnboardBackup)", "Aif255Initialization_2.Initialized", "Aif255DataReceiver.Initialized"));
                // The onboard path is selected (source bit 0x2 clear, path bit 0x4 set) and the S6 reports its lock bit.
                Assert.Equal(0x5ul, Latch(hardwareManager, "Aif255ClkClockCalibratorSignalControl"));
                Assert.Equal(0x80ul, Latch(hardwareManager, "Address0x10.Frame0.0.Read.2"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void APSoCRunStateErrorStopsTheTransitionAndAReachedStateIsNotCommanded()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The PSoC is built from XML rather than fetched, so its target, error and
                // revision latches are the named ones this test writes and reads.
                Aif255PSoCControl psoc = Build<Aif255PSoCControl>(hardwareManager,
                    "<Aif255PSoCControl><Name>Psoc</Name>" +
                    "<ml_PSoCATargetRunState><Name>Aif255PsocARunState</Name></ml_PSoCATargetRunState>" +
                    "<ml_PSoCACurrentRunState><Name>TestPsocCurrentRunState</Name></ml_PSoCACurrentRunState>" +
                    "<ml_PSoCARunStateErrorStatus><Name>Aif255PsocARunStateError</Name></ml_PSoCARunStateErrorStatus>" +
                    "<ml_PSoCACodeRevision><Name>Aif255PsocACodeRevision</Name></ml_PSoCACodeRevision>" +
                    "<ml_PSoCDCodeRevision><Name>Aif255PsocDCodeRevision</Name></ml_PSoCDCodeRevision>" +
                    "<ml_PSoCMACodeRevision><Name>Aif255PsocMACodeRevision</Name></ml_PSoCMACodeRevision>" +
                    "<ml_PSoCMDCodeRevision><Name>Aif255PsocMDCodeRevision</Name></ml_PSoCMDCodeRevision>" +
                    "</Aif255PSoCControl>");
                // Clearing the target latch first lets the next assertion tell whether the request
                // wrote to it.
                hardwareManager.GetLatch("Aif255PsocARunState").Set((byte)0);
                // Returns true while the target latch stays 0: the requested state counts as
                // already reached, so nothing is commanded.
                Assert.True(psoc.SetPSoCARunState(PSoCRunStates.FPGA_Networked));
                Assert.Equal(0ul, Latch(hardwareManager, "Aif255PsocARunState"));

                // An error code in the error status latch makes the next transition fail.
                hardwareManager.GetLatch("Aif255PsocARunStateError").Set((byte)PSoCRunStateErrorCodes.Bias_Supply_Error);
                Assert.False(psoc.SetPSoCARunState(PSoCRunStates.ADC_Power_On));
                // The target latch does hold the new state: the command was still written, and
                // only the result reports the failure.
                Assert.Equal((ulong)PSoCRunStates.ADC_Power_On, Latch(hardwareManager, "Aif255PsocARunState"));
                // The report names the error code and the state the PSoC was in, FPGA_Networked,
                // rather than the state requested.
                Assert.Contains(HadsErrorBuilder.Instance.Reports, r => r.Contains("Bias_Supply_Error error occurred in PSoC run state (FPGA_Networked)"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AToronadoAdcSystemOnABusWithoutAControllerBinds()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // Binding succeeds with no ILB controller configured on this bus, and the
                // programmable control code is left at 0.
                ToronadoAdcSystem adc = Build<ToronadoAdcSystem>(hardwareManager,
                    "<ToronadoAdcSystem><Name>ToronadoAdcSystem_9A31</Name>" +
                    "<InterruptsStatusLatch><Name>ToronadoAdcInterruptsStatus</Name></InterruptsStatusLatch>" +
                    "<InterruptsEnableLatch><Name>ToronadoAdcInterruptsEnable</Name></InterruptsEnableLatch>" +
                    "<InterruptsClearLatch><Name>ToronadoAdcInterruptsClear</Name></InterruptsClearLatch>" +
                    "<ml_ILBctrlVersion><Name>ToronadoControlCodeVersion</Name></ml_ILBctrlVersion>" +
                    "<ml_FaultDetLatch><Name>ToronadoAdcFaultDetEeprom</Name></ml_FaultDetLatch>" +
                    "<ml_JTAGioPort><Name>ToronadoAdcJtagPort</Name></ml_JTAGioPort></ToronadoAdcSystem>");
                Assert.Equal(0, adc.ProgramableControlCode);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void DitherSetsTheGainDacOfItsModeAndAnUnsupportedModeTurnsItOff()
        {
            HardwareManager hardwareManager = TestHost.Start();
            AdcDither dither = Get<AdcDither>(hardwareManager, "AdcDither");
            AdcSystem adc = Get<AdcSystem>(hardwareManager, "T2AdcSystem_1030");
            try
            {
                // Each supported mode selects its own gain DAC value (120 here, 200 for
                // HighDither) and turns the ADC's dither on.
                dither.Dither = ADCDitherMode.MinimumDither;
                Assert.True(adc.DitherOn);
                Assert.Equal(120, adc.DitherGainDAC);
                // 0.25 of full scale (DitherLevel row 2) leaves 20 log10(0.75) dB.
                Assert.Equal(-2.499, dither.CurrentDitherLevelFractionInDB, 3);

                dither.Dither = ADCDitherMode.HighDither;
                Assert.Equal(200, adc.DitherGainDAC);
                // -6.021 is 20 log10(0.5): by the same rule as above, the HighDither row takes
                // half of full scale.
                Assert.Equal(-6.021, dither.CurrentDitherLevelFractionInDB, 3);

                // PreviewDitherMode reports the mode a request would end in without applying it;
                // this dither does not support SigmaDelta and maps it to OffMode.
                Assert.Equal(ADCDitherMode.OffMode, dither.PreviewDitherMode(ADCDitherMode.SigmaDelta));
                dither.Dither = ADCDitherMode.SigmaDelta;
                Assert.Equal(ADCDitherMode.OffMode, dither.Dither);
                Assert.False(adc.DitherOn);
                // Off still writes a gain DAC value (20), and the dB level reads 0 rather than a
                // negative fraction.
                Assert.Equal(20, adc.DitherGainDAC);
                Assert.Equal(0, dither.CurrentDitherLevelFractionInDB);

                // The Toronado dither drives the board through its digital IF.
                AdcDither toronado = Build<AdcDither>(hardwareManager,
                    "<ToronadoAdcDither><Name>Dither</Name><ml_DitherMode><Name>TestToronadoDitherMode</Name></ml_DitherMode></ToronadoAdcDither>");
                // The Toronado variant passes the mode to the ToronadoDigitalIf hardware, whose
                // Dither flag is checked next.
                toronado.Dither = ADCDitherMode.PreAdc;
                Assert.Equal(ADCDitherMode.PreAdc, toronado.Dither);
                Assert.True(((HADS.SigAcq.ToronadoDigitalIf)hardwareManager.GetHardware("ToronadoDigitalIf", null)).Dither);
                toronado.Dither = ADCDitherMode.SigmaDelta;
                // Its unsupported modes fall back to Off, a different enum member from the OffMode
                // used above.
                Assert.Equal(ADCDitherMode.Off, toronado.Dither);
                Assert.Equal(ADCDitherMode.Off, toronado.PreviewDitherMode(ADCDitherMode.Auto));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void OverloadsAreReportedOnceWhenTheyComeAndClearedWhenTheyGo()
        {
            HardwareManager hardwareManager = TestHost.Start();
            // Counts StatusReporter update events, so the test can tell a repeated report from a
            // new one.
            int updates = 0;
            EventHandler counter = (s, e) => updates++;
            // StatusReporter is a shared singleton; clearing first gives a known starting flag
            // whatever earlier tests left.
            StatusReporter.Instance.ClearAdcOverload();
            StatusReporter.Instance.OnStatusUpdate += counter;
            try
            {
                OverloadDetector detector = Get<OverloadDetector>(hardwareManager, "OverloadDetector");
                // Arming writes 1 to the overload clear latch before the request is raised.
                detector.Arm();
                Assert.Equal(1ul, Latch(hardwareManager, "ToronadoOverloadClear"));
                hardwareManager.GetLatch("ToronadoOverloadRequest").Set((byte)1);
                // Two reports of the same overload raise one update: only a change of state is
                // announced.
                detector.ReportStatus();
                detector.ReportStatus();
                Assert.True(detector.Overloaded);
                Assert.True(StatusReporter.Instance.GetAdcOverload());
                Assert.Equal(1, updates);
                // Only a request of exactly 1 is an overload.
                hardwareManager.GetLatch("ToronadoOverloadRequest").Set((byte)3);
                detector.ReportStatus();
                Assert.False(StatusReporter.Instance.GetAdcOverload());
                // Request 3 clears the shared overload flag, and that change counts as the second
                // update.
                Assert.Equal(2, updates);

                // The MMRX digitizer reports an FIR over-range as an overload too.
                MMRXInputDigitizerOverloadDetector mmrx = Get<MMRXInputDigitizerOverloadDetector>(hardwareManager, "MMRXInputDigitizerOverloadDetector");
                mmrx.Arm();
                Assert.Equal(1ul, Latch(hardwareManager, "MMRXAdcOverloadEnable"));
                Assert.Equal(1ul, Latch(hardwareManager, "MMRXFirOverRangeClear"));
                hardwareManager.GetLatch("MMRXFirOverRangeRequest").Set((byte)1);
                // The FIR over-range is folded into the shared overload flag, while the detector's
                // own AdcOverload stays false.
                mmrx.CheckOverloadStatus();
                mmrx.ReportAdcOverloadStatus(mmrx.AdcOverload);
                Assert.False(mmrx.AdcOverload);
                Assert.True(StatusReporter.Instance.GetAdcOverload());

                FeldsparWBDIFOverloadDetector wbdif = Get<FeldsparWBDIFOverloadDetector>(hardwareManager, "FeldsparWBDIFOverloadDetector");
                StatusReporter.Instance.ClearAdcOverload();
                // Resetting the count lets the next reports be measured on their own.
                updates = 0;
                wbdif.ReportAdcOverloadStatus(true);
                wbdif.ReportAdcOverloadStatus(true);
                // The B2 detector's false report adds no update, so the count stays at 1 after the
                // two identical Feldspar reports.
                Get<B2OverloadDetector>(hardwareManager, "B2OverloadDetector").ReportAdcOverloadStatus(false);
                Assert.Equal(1, updates);
                wbdif.ReportAdcOverloadStatus(false);
                Assert.False(StatusReporter.Instance.GetAdcOverload());
            }
            finally
            {
                // Unsubscribing and clearing in finally keeps the counter and the overload flag
                // from carrying into other tests.
                StatusReporter.Instance.OnStatusUpdate -= counter;
                StatusReporter.Instance.ClearAdcOverload();
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheBusSrqClearsAnAdcOverTemperatureAndTracksTheNoiseSourceConnection()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // Both the SRQ status and the Manzanita over-temperature latch are set so that the
                // Aif255 handler sees an ADC over-temperature on the next SRQ.
                hardwareManager.GetLatch("Aif255SrqStatus").Set((byte)1);
                hardwareManager.GetLatch("Aif255ManzanitaOverTemp").Set((byte)1);
                // The T2 board's noise source connects: real time status bit 0, interrupt bit 0.
                hardwareManager.GetLatch("T2AdcRealTimeStatus").Set((ushort)1);
                hardwareManager.GetLatch("T2AdcInterruptsStatus").Set((ushort)3);
                RaiseSrq(hardwareManager);

                // Only the ADC (Manzanita) source is cleared; the FPGA clear stays 0, and so does
                // the FPGA over-temperature flag below.
                Assert.Equal(1ul, Latch(hardwareManager, "Aif255SrqClear"));
                Assert.Equal(1ul, Latch(hardwareManager, "Aif255SrqClearManzanita"));
                Assert.Equal(0ul, Latch(hardwareManager, "Aif255SrqClearFpga"));
                Assert.True(StatusReporter.Instance.GetAif255AdcOverTemp());
                Assert.False(StatusReporter.Instance.GetAif255FPGAOverTemp());
                // After the debounce the T2 board clears what it handled and watches for a disconnect.
                Assert.True(StatusReporter.Instance.GetSNSConnected());
                // The clear latch receives exactly the handled status value, 3.
                Assert.Equal(3ul, Latch(hardwareManager, "T2AdcInterruptsClear"));
                Assert.Equal(5ul, Latch(hardwareManager, "T2AdcInterruptsEnable"));
                // A disconnect interrupt on its own (bit value 4) is handled too.
                hardwareManager.GetLatch("T2AdcRealTimeStatus").Set((ushort)0);
                hardwareManager.GetLatch("T2AdcInterruptsStatus").Set((ushort)4);
                RaiseSrq(hardwareManager);
                Assert.False(StatusReporter.Instance.GetSNSConnected());
                // After the disconnect the enable latch holds 3 instead of 5, so connect and
                // disconnect leave different interrupt enables.
                Assert.Equal(3ul, Latch(hardwareManager, "T2AdcInterruptsEnable"));
            }
            finally
            {
                // Restores the singleton's over-temperature and noise-source flags that this
                // test's interrupts set.
                StatusReporter.Instance.SetAif255AdcOverTemp(false);
                StatusReporter.Instance.ClearSNSConnected();
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheDetectorsScaleTheirResultsAndTheClampNeedsBothBits()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Aif255AdcPowerDetector power = Get<Aif255AdcPowerDetector>(hardwareManager, "Aif255AdcPowerDetector");
                // With this configuration's latches the RMS read gives 164.0 and leaves the mode
                // and slice latches on Rms and all slices.
                Assert.Equal(164.0, power.ReadRmsVoltage());
                Assert.Equal((ulong)Aif255AdcPowerDetectorMode.Rms, Latch(hardwareManager, "Aif255RmsMeanMode"));
                Assert.Equal((ulong)Aif255AdcPowerDetectorSliceSelect.AllSlices, Latch(hardwareManager, "Aif255RmsMeanSlice"));
                // An 18-bit two's complement result with 4 fractional bits.
                hardwareManager.GetLatch("Aif255RmsMeanResult").Set(0x3FFF0u);
                // 0x3FFF0 is 262128; subtracting 2^18 gives -16, and dividing by 2^4 for the
                // fractional bits gives -1.0.
                Assert.Equal(-1.0, power.ReadMeanVoltage(Aif255AdcPowerDetectorSliceSelect.Slice0));
                power.SampleSizeExponent = 12;
                Assert.Equal(9ul, Latch(hardwareManager, "Aif255RmsMeanSize"));
                // An exponent of 25 is outside the accepted range and throws the detector's own
                // exception type.
                Assert.Throws<Aif255AdcPowerDetectorException>(() => power.SampleSizeExponent = 25);

                // Peaks of 4096 and -4096 (14-bit) are 6 dB below full scale; the nearer side wins.
                DBFSDetector peak = Get<DBFSDetector>(hardwareManager, "Aif255DBFSDetector");
                // 4096 against a 14-bit full scale of 8192 is 20 log10(0.5) = -6.02 dB.
                Assert.Equal(-6.02, peak.DBFS, 2);
                hardwareManager.GetLatch("Aif255PeakNegativeAdcCode").Set((ushort)8192);
                // A negative peak of 8192 reaches full scale, 0 dB, and wins over the positive
                // side's -6.02.
                Assert.Equal(0.0, peak.DBFS, 2);
                // No negative excursion (code 0): that side gives no level and the positive peak is reported.
                hardwareManager.GetLatch("Aif255PeakNegativeAdcCode").Set((ushort)0);
                Assert.Equal(-6.02, peak.DBFS, 2);

                Aif255ClampDetector clamp = Get<Aif255ClampDetector>(hardwareManager, "Aif255ClampDetector");
                hardwareManager.GetLatch("Aif255ClampDetect").Set((byte)1);
                // A single bit set is not enough; the value 0x7 below reports a clamp.
                Assert.False(clamp.IsClamped);
                hardwareManager.GetLatch("Aif255ClampDetect").Set((byte)0x7);
                Assert.True(clamp.IsClamped);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
