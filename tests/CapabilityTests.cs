using System;
using System.Collections;
using System.Linq;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Publish the hardware capability tables.</summary>
    public class CapabilityTests
    {
        [Fact]
        public void StartPublishesTheCapabilitiesOfCalFileFrontEndReferenceAndTriggers()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                HWCapabilitiesContainer capabilities = (HWCapabilitiesContainer)hardwareManager.GetHardware("HWCapabilitiesContainer", null);
                Assert.Equal(9000.0, capabilities.MinFreq);
                Assert.Equal(3.6e9, capabilities.MaxFreq);
                Assert.Equal(30.0, capabilities.MaxRFInputLevel);
                Assert.Equal(2.0, capabilities.MechAttenMaxInDB);
                Assert.True(capabilities.MechAttenPresent);
                Assert.Equal(1e6, capabilities.MinExtRefFreq);
                Assert.Equal(50e6, capabilities.MaxExtRefFreq);
                // The frequency reference board publishes its sources; it has no wide lock path.
                Assert.Equal(new[] { FrequencyReferenceType.Internal10MHz, FrequencyReferenceType.ExternalRF, FrequencyReferenceType.ExternalPPS }, capabilities.FreqRefTypes);
                Assert.False(capabilities.IsExtRefLockBWPathWideAvailable);

                // The TOI table in rows of five; the table ends at the first repeated frequency,
                // so the first unfilled (zero) row is kept.
                Assert.Equal(new double[] { 1e9, 15, 14, -5, -6, 2e9, 16, 15, -4, -5, 3.6e9, 17, 16, -3, -4, 0, 0, 0, 0, 0 }, capabilities.GetTOIData());

                // The front end container takes its limits from the bound mechanical attenuator.
                FECapabilitiesContainer frontEnd = (FECapabilitiesContainer)hardwareManager.GetHardware("FECapabilitiesContainer", null);
                Assert.Equal(0.0, frontEnd.MechAttenMinInDB);
                Assert.Equal(2.0, frontEnd.MechAttenMaxInDB);
                Assert.Equal(2.0, frontEnd.MechAttenStepInDB);

                // The trigger container registered itself under its name without the suffix.
                TriggerCapabilitiesContainer toronado = capabilities.GetTriggerCapabilitiesByName("Toronado");
                Assert.Same(hardwareManager.GetHardware("Toronado_1", null), toronado);
                Assert.Equal(8, toronado.GetSupportedTriggerSources().Length);
                Hashtable[] tables = capabilities.GetAllTriggerCapabilities();
                Assert.Single(tables);
                Assert.Equal(new[] { "ToronadoNominalIQ", "SweptToronado" }, (string[])tables[0]["SupportedDIFs"]);
                // With the sweep trigger bound the per-source tables hold its limits.
                Assert.Equal(5.0, ((Hashtable)tables[0][TriggerSource.External1])["LevelMax"]);
                Assert.Equal(-5.0, ((Hashtable)tables[0][TriggerSource.External2])["LevelMin"]);

                // The baseband IQ capture limits come from the B2 board's capture memory (512 MB, 16 bytes a
                // sample), the B2 trigger's longest holdoff spans it at 100 MS/s, and the sample rate limit is
                // 2.5 times the cal file's one-channel BBIQ bandwidth (10 MHz without the option); the BBIQ
                // generator publishes the capture limits as the BBIQ DIF capability.
                Assert.Equal(new[] { "33554432", "64", "0.33554432", "25000000" }, TestHost.Run(hardwareManager, "SacqBBIQCapabilitiesContainer.MaxCaptureSamples",
                    "SacqBBIQCapabilitiesContainer.MinCaptureSamples", "B2Trigger.HoldoffMaxSecs", "SacqBBIQCapabilitiesContainer.MaxSampleRate"));
                Assert.Equal(33554432UL, capabilities.GetDifCapabilitiesContainers().Single(d => d.Name == "BBIQ").MaxCaptureSamples);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheBBIQCapabilityKeepsItsIFGainStepBesideItsMultiplier()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The BBIQ generator publishes the B2 board's I gain maximum (8) as the step, then its multiplier (2).
                HWCapabilitiesContainer capabilities = (HWCapabilitiesContainer)hardwareManager.GetHardware("HWCapabilitiesContainer", null);
                DifCapabilitiesContainer bbiq = capabilities.GetDifCapabilitiesContainers().Single(d => d.Name == "BBIQ");
                Assert.Equal(8.0, bbiq.IFGainStep);
                Assert.Equal(2.0, bbiq.IFGainMultiplier);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ACalFileRowChangeReachesTheCapabilityAndReferenceContainers()
        {
            HardwareManager hardwareManager = TestHost.Start();
            HwCapabilitiesCalFile calFile = (HwCapabilitiesCalFile)AlignDataFactory.Instance.GetCalFile("HWCapabilities");
            HwCapabilitiesCalFile.HwCapabilitiesRow shipped = calFile.GetRow();
            try
            {
                HwCapabilitiesCalFile.HwCapabilitiesRow row = calFile.GetRow();
                row.MaxFreq = 7.5e9;
                row.MaxExtRefFreq = 20e6;
                row.IsTuneAndListenSupported = false;
                calFile.SetRow(row);

                HWCapabilitiesContainer capabilities = (HWCapabilitiesContainer)hardwareManager.GetHardware("HWCapabilitiesContainer", null);
                Assert.Equal(7.5e9, capabilities.MaxFreq);
                Assert.Equal(20e6, capabilities.MaxExtRefFreq);
                Assert.False(capabilities.IsTuneAndListenSupported);
            }
            finally
            {
                calFile.SetRow(shipped);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void InSimulationTheOptionDecidesThePreselectorBypassOtherwiseTheFrontEndDoes()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                HWCapabilitiesContainer capabilities = (HWCapabilitiesContainer)hardwareManager.GetHardware("HWCapabilitiesContainer", null);
                FECapabilitiesContainer frontEnd = (FECapabilitiesContainer)hardwareManager.GetHardware("FECapabilitiesContainer", null);
                Assert.False(capabilities.PreselectorBypassPresent);
                frontEnd.AddFrontEndCapability(FrontEndCapabilityEnum.PreselectorBypass, true);
                frontEnd.AddFrontEndCapability(FrontEndCapabilityEnum.LowBandSwitchBypass, true);
                Assert.True(capabilities.PreselectorBypassPresent);
                Assert.True(capabilities.LowBandSwitchBypassPresent);

                // Simulated, the MPB and LNP options decide, and neither is installed.
                capabilities.SimulatedHardware = true;
                Assert.False(capabilities.PreselectorBypassPresent);
                Assert.False(capabilities.LowBandSwitchBypassPresent);

                // Init takes the mechanical limits from the attenuator again, over those added.
                frontEnd.AddFrontEndCapability(FrontEndCapabilityEnum.MechAttenMaxInDB, 70.0);
                Assert.Equal(70.0, frontEnd.MechAttenMaxInDB);
                frontEnd.Init();
                Assert.Equal(2.0, frontEnd.MechAttenMaxInDB);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void DifContainersAreFoundByExactlyOneMatchAndSweptOnesStayApart()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                HWCapabilitiesContainer capabilities = (HWCapabilitiesContainer)hardwareManager.GetHardware("HWCapabilitiesContainer", null);
                Assert.Equal("Match failure for DIF capability",
                    Assert.Throws<Exception>(() => capabilities.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.NarrowBand))).Message);

                // The containers the start registered (the acquisition generators').
                int registered = capabilities.GetDifCapabilitiesContainers().Length;
                DifCapabilitiesContainer narrow = capabilities.GetNewDifCapabilityContainer();
                narrow.IFType = IFTypes.NarrowBand.ToString();
                DifCapabilitiesContainer even = capabilities.GetNewDifCapabilityContainer();
                even.IFType = IFTypes.EvenOptions.ToString();
                SweptDifCapabilitiesContainer swept = capabilities.GetNewSweptDifCapabilityContainer();
                swept.IFType = IFTypes.NarrowBand.ToString();

                // A new container starts from the published frequency limits.
                Assert.Equal(9000.0, narrow.MinCenterFrequency);
                Assert.Equal(3.6e9, narrow.MaxCenterFrequency);
                Assert.Same(narrow, capabilities.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.NarrowBand)));
                Assert.Same(even, capabilities.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.Default)));
                Assert.Equal(new[] { narrow }, capabilities.GetAllDifsByType(IFTypes.NarrowBand));
                // The swept container found is the first registered, the bucket generator's.
                Assert.NotSame(swept, capabilities.GetSweptDifCapabilityContainer());
                Assert.Equal("NarrowBandIF", capabilities.GetSweptDifCapabilityContainer().IFType);

                capabilities.GetNewDifCapabilityContainer().IFType = IFTypes.NarrowBand.ToString();
                Assert.Equal("Ambiguous match for DIF capability",
                    Assert.Throws<Exception>(() => capabilities.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.NarrowBand))).Message);

                // Removing an IF type keeps the swept container of that type.
                capabilities.RemoveDifCapabilityContainer(IFTypes.NarrowBand);
                Assert.Equal(registered + 2, capabilities.GetDifCapabilitiesContainers().Length);
                Assert.NotSame(swept, capabilities.GetSweptDifCapabilityContainer());

                Assert.Equal("1.0.0.0", even.RequiredVersion.ToString());
                even.SetRequiredVersion("17.17.0.0");
                Assert.Equal("17.17.0.0", even.RequiredVersion.ToString());

                // A capture depth beyond 32 bits is kept in full, and clamped for 32-bit readers.
                even.MaxCaptureSamples = 3000000000UL;
                Assert.Equal(3000000000UL, even.MaxCaptureSamples);
                Assert.Equal(int.MaxValue, even.hashTable["MaxCaptureSamples"]);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ExternalRFAndPeriodicGatesTakeTheSweptLatenciesOfTheRFBurstAndPeriodicTriggers()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.T2.xml");
            BasicCalFile latencies = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("SweptTriggerLatency");
            var shipped = latencies.GetTable();
            try
            {
                // Row 3 of the T2 trigger's swept latencies is the RF burst trigger's, row 4 the
                // periodic trigger's synced to an external source.
                latencies.SetValue(3, 2e-6, true);
                latencies.SetValue(4, 3e-6, true);
                HWCapabilitiesContainer capabilities = (HWCapabilitiesContainer)hardwareManager.GetHardware("HWCapabilitiesContainer", null);
                Assert.Equal(2e-6, capabilities.GetSweptDifCapabilityContainer().getSweptTrigLatency(GateSource.ExtRF, PeriodTrigSyncSource.RFBurst));
                Assert.Equal(3e-6, capabilities.GetSweptDifCapabilityContainer().getSweptTrigLatency(GateSource.Periodic, PeriodTrigSyncSource.ExtSrc));
            }
            finally
            {
                latencies.CopyFrom(shipped);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void UsbDevicesKeepTheFirstRegistrationAndSkipEmptyEntries()
        {
            HardwareManager hardwareManager = TestHost.Start();
            UsbDevicesContainer usb = UsbDevicesContainer.Instance;
            try
            {
                HWCapabilitiesContainer capabilities = (HWCapabilitiesContainer)hardwareManager.GetHardware("HWCapabilitiesContainer", null);
                // The USB devices of the example register themselves at Init.
                int present = capabilities.GetUSBDevicesInfo().Length;
                usb.AddUsbDevicesInfo("preamp", new Hashtable { { "Model", "first" } });
                usb.AddUsbDevicesInfo("preamp", new Hashtable { { "Model", "second" } });
                usb.AddUsbDevicesInfo("noise source", new Hashtable());

                Hashtable[] devices = capabilities.GetUSBDevicesInfo();
                Assert.Equal(present + 2, devices.Length);
                Assert.Single(devices, d => d != null && (string)d["Model"] == "first");
                Assert.DoesNotContain(devices, d => d != null && (string)d["Model"] == "second");
                Assert.Null(devices[present + 1]);

                usb.RemoveUsbDevicesInfo("preamp");
                usb.RemoveUsbDevicesInfo("noise source");
                Assert.Equal(present, capabilities.GetUSBDevicesInfo().Length);
            }
            finally
            {
                usb.RemoveUsbDevicesInfo("preamp");
                usb.RemoveUsbDevicesInfo("noise source");
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
