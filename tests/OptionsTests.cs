/*
 * Checks how the started host resolves options and licences: with none installed, the capability
 * limits stay as the HWCapabilities cal file gives them, PathModelOptions.Init writes the row back
 * without lifting limits, and the RealTimeSA licence reporter warns on each init until its object
 * is added. The tests share singletons (PathModelOptions, the cal file from AlignDataFactory and
 * HadsErrorBuilder), so each starts the host and shuts it down in finally, and the second also
 * restores the cal file row it changed.
 */
using System.Linq;
using System.Text;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Resolve installed options and licences and gate the hardware limits.</summary>
    public class OptionsTests
    {
        /// <summary>
        /// The one construction report expected while no object for the RealTimeSA licence is
        /// present; the first and third tests compare against it.
        /// </summary>
        private const string LicenseWarning = "REPORT_MEAS_CFGR_WARNING_LICENSE_REPORTER: RealTimeSA";

        [Fact]
        public void WithNoOptionsTheStartLeavesTheCapabilityLimitsOfTheCalFile()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                PathModelOptions options = PathModelOptions.Instance;
                Assert.Empty(options.Options);
                Assert.Equal("Example", options.ProductFamily);
                Assert.False(options.IsOption("526"));
                Assert.False(options.IsOption("B40"));
                Assert.False(options.HasmmWaveOption());
                Assert.False(options.LongChassis());

                // The option map holds higher limits, but no option is installed to apply them.
                OptionMap optionMap = (OptionMap)hardwareManager.GetHardware("OptionMap", null);
                // The option map offers 26.5 GHz for option 526, but IsOption("526") is false, so
                // the row and container below keep the cal file's 3.6 GHz.
                Assert.Equal(26.5e9, optionMap.Max526);
                HwCapabilitiesCalFile calFile = (HwCapabilitiesCalFile)AlignDataFactory.Instance.GetCalFile("HWCapabilities");
                HwCapabilitiesCalFile.HwCapabilitiesRow row = calFile.GetRow();
                Assert.Equal(3.6e9, row.MaxFreq);
                Assert.Equal(10e6, row.MaxIFBW);
                Assert.Equal(2.0, row.MechAttenStep);
                Assert.False(row.RFPreamp);
                Assert.False(row.BBIQHwEnabled);
                Assert.False(row.LowBandSwitchBypass);

                HWCapabilitiesContainer capabilities = (HWCapabilitiesContainer)hardwareManager.GetHardware("HWCapabilitiesContainer", null);
                Assert.Equal(3.6e9, capabilities.MaxFreq);
                Assert.Equal(10e6, capabilities.MaxIFBWFlat);
                Assert.False(capabilities.FastPowerEnabled);
                Assert.False(capabilities.HwAcceleratedFastPowerEnabled);

                // ToArray makes this an exact sequence match: the licence warning must be the only
                // report from the start.
                Assert.Equal(new[] { LicenseWarning }, HadsErrorBuilder.Instance.ConstructionReports.ToArray());
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void InitRewritesTheRowWithoutRaisingALimitThatNeedsAnOption()
        {
            HardwareManager hardwareManager = TestHost.Start();
            HwCapabilitiesCalFile calFile = (HwCapabilitiesCalFile)AlignDataFactory.Instance.GetCalFile("HWCapabilities");
            // Taken before the test edits the row, so the finally block can hand it back to SetRow
            // for the tests that follow.
            HwCapabilitiesCalFile.HwCapabilitiesRow shipped = calFile.GetRow();
            HwCapabilitiesCalFile.HwCapabilitiesRow written = null;
            // Records the row carried by ItemChanged; if written stays null, Init never wrote the
            // row.
            HwCapabilitiesCalFile.ItemChangedEventHandler listener = (sender, e) => written = e.Row;
            try
            {
                // Limits below what options 503 and B25 would give.
                HwCapabilitiesCalFile.HwCapabilitiesRow row = calFile.GetRow();
                row.MaxFreq = 2.0e9;
                row.MaxIFBW = 5e6;
                calFile.SetRow(row);
                // Subscribed only after the test's own SetRow, so written can be set only by the
                // write inside Init.
                calFile.ItemChanged += listener;

                PathModelOptions.Instance.Init();

                Assert.NotNull(written);
                // Init wrote 2 GHz and 5 MHz back unchanged, because no option is installed to
                // raise them; MechAttenStep keeps its 2.0.
                Assert.Equal(2.0e9, written.MaxFreq);
                Assert.Equal(5e6, written.MaxIFBW);
                Assert.Equal(2.0, written.MechAttenStep);
                HWCapabilitiesContainer capabilities = (HWCapabilitiesContainer)hardwareManager.GetHardware("HWCapabilitiesContainer", null);
                Assert.Equal(2.0e9, capabilities.MaxFreq);
                Assert.Equal(5e6, capabilities.MaxIFBWFlat);
            }
            finally
            {
                // Unsubscribed first, so restoring the shipped row does not run the listener.
                calFile.ItemChanged -= listener;
                calFile.SetRow(shipped);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheLicenseReporterWarnsUntilItsObjectIsThereAndRebindFindsItLater()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // A rebind asks for a re-init, which warns again while the object is missing.
                HadsErrorBuilder.Instance.Clear();
                // Init is called explicitly after the rebind, and the licence warning appears
                // again because the object is still missing.
                hardwareManager.ReBindHardware();
                hardwareManager.InitHardware();
                Assert.Equal(new[] { LicenseWarning }, HadsErrorBuilder.Instance.ConstructionReports.ToArray());

                // Once the licensed object is there, the rebind finds it and the re-init is quiet.
                StringBuilder errors = new StringBuilder();
                // The XML names a SacqT2RealTimeSAGenerator_1 object; an empty error text means it
                // was added, so the next rebind can find it.
                hardwareManager.AddHardware(TestHost.Construct("<Hardware><FecSpecs><Name>SacqT2RealTimeSAGenerator_1</Name></FecSpecs></Hardware>"), errors);
                Assert.Equal("", errors.ToString());
                // Cleared again so the empty check covers only the second rebind and init.
                HadsErrorBuilder.Instance.Clear();
                hardwareManager.ReBindHardware();
                hardwareManager.InitHardware();
                Assert.Empty(HadsErrorBuilder.Instance.ConstructionReports);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
