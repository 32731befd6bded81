using System;
using System.Linq;
using Agilent.Physics;
using Agilent.SAPhysics.ExternalSourceDriver;
using Agilent.SAPhysics.SourceControl;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Find and drive an external (or internal) signal source.</summary>
    public class SourceTests
    {
        [Fact]
        public void AScannedSourceIsOpenedDrivenAndReleased()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SourceCheck sourceCheck = (SourceCheck)hardwareManager.GetHardware("SourceCheck", null);
                ExtSourceControl control = (ExtSourceControl)hardwareManager.GetHardware("ExtSourceControl", null);

                // The tracking generator's board header makes it an internal source; of the attached
                // sources only those of models the driver library knows are compatible.
                CompatibleSource[] sources = sourceCheck.ScanCompatibleSources();
                Assert.Equal(new[] { "ILB::TG00017", "GPIB0::19::INSTR", "TCPIP0::sg3000-lab::inst0::INSTR" }, sources.Select(s => s.VisaAddress));
                Assert.Null(sourceCheck.CheckCompatibleSource("USB0::0x1234::0x0001::OM100003::INSTR"));

                CompatibleSource generator = sourceCheck.CheckCompatibleSource("GPIB0::19::INSTR");
                control.SelectedSource = generator;
                control.SaveState();
                control.SetupTriggering(SourceTriggerSource.External1, TriggerSlope.Negative, TriggerOutPolarity.Positive);
                SetupStepSweepData steps = new SetupStepSweepData { NumberPoints = 3 };
                Assert.Same(steps, control.SetupStepSweep(steps, true, false));
                control.RFOutputOn(true);
                // The first point needs no trigger: three points take two.
                control.PointTriggerSource();
                control.PointTriggerSource();
                control.PointTriggerSource();
                Assert.Equal(2, control.CurrentPoint);
                Assert.Equal(0.002, control.GetSettleTimePerPointSecs(SourceTriggerSource.External1));

                // Opening the selected source again gives the same driver, which kept all it was told.
                BaseSourceDriver driver = sourceCheck.OpenSource(generator);
                Assert.IsType<EsgPsgMxgSourceDriver>(driver);
                Assert.True(driver.RFOn);
                Assert.Equal(TriggerSlope.Negative, driver.TriggerSlope);
                Assert.Same(steps, driver.StepSweepSetup);

                // Closing with recall releases the source and restores the state saved on opening.
                sourceCheck.CloseSources(true);
                Assert.True(driver.Released);
                Assert.False(driver.RFOn);
                Assert.Null(driver.StepSweepSetup);
                Assert.NotSame(driver, sourceCheck.OpenSource(generator));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheInternalTrackingGeneratorHasNoDriverAndNoSettlePreview()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SourceCheck sourceCheck = (SourceCheck)hardwareManager.GetHardware("SourceCheck", null);
                ExtSourceControl control = (ExtSourceControl)hardwareManager.GetHardware("ExtSourceControl", null);

                CompatibleSource tg = sourceCheck.CheckCompatibleSource("ILB::TG00017");
                Assert.Equal("N900066402", tg.Model);
                Assert.Null(sourceCheck.OpenSource(tg));
                Assert.NotNull(sourceCheck.SourceCapability);
                // Selected by its address as the start does: with no driver the control calls do
                // nothing and report nothing.
                Assert.Equal(new[] { "done", "done", "0", "0", "0" }, TestHost.Run(hardwareManager, "ExtSourceControl.SelectedSource=ILB::TG00017",
                    "ExtSourceControl.RFOutputOn(true)", "ExtSourceControl.CurrentPoint", "ExtSourceControl.GetSettleTimePerPointSecs(External1)",
                    "ExtSourceControl.PreviewSettleTimePerPointSecs(ILB::TG00017,External1)"));

                // The mechanical attenuator warning comes when the range crosses the source's step.
                CompatibleSource generator = sourceCheck.CheckCompatibleSource("GPIB0::19::INSTR");
                Assert.True(control.PreviewMechAttenWarning(generator, -30, -10));
                Assert.False(control.PreviewMechAttenWarning(generator, -19, -10));
                Assert.Equal("'selectedSource' parameter cannot be null",
                    Assert.Throws<Exception>(() => TestHost.Run(hardwareManager, "ExtSourceControl.PreviewMechAttenWarning(null,-30,-10)")).Message);
                Assert.Throws<Exception>(() => sourceCheck.OpenSource(null));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
