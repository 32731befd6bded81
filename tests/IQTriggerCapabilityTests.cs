using System.Collections;
using System.Linq;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>The IQ trigger capability tables of the wideband and medium band IQ paths (hardware.ExternalWBDIF.xml).</summary>
    public class IQTriggerCapabilityTests
    {
        [Fact]
        public void TheWidebandAndMediumBandIQTablesListTheirSourcesAndTheSweepTriggersPeriod()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.ExternalWBDIF.xml");
            try
            {
                HWCapabilitiesContainer capabilities = (HWCapabilitiesContainer)hardwareManager.GetHardware("HWCapabilitiesContainer", null);
                TriggerCapabilitiesContainer wb = capabilities.GetTriggerCapabilitiesByName("WBIQ");
                TriggerCapabilitiesContainer mb = capabilities.GetTriggerCapabilitiesByName("MBIQ");
                Assert.Same(hardwareManager.GetHardware("WBIQ_1", null), wb);

                // Wideband: the six Feldspar IQ sources and hardware cal (no table option), which has no table.
                Assert.Equal(new[] { TriggerSource.FREERUN, TriggerSource.EXTERNAL, TriggerSource.EXTERNAL2, TriggerSource.PERIOD,
                    TriggerSource.RF, TriggerSource.LINE, TriggerSource.HardwareCal }, wb.GetSupportedTriggerSources());
                Hashtable wbTable = wb.GetTriggerCapabilitiesHashTable();
                Assert.False(wbTable.ContainsKey(TriggerSource.HardwareCal));
                Assert.Equal(new[] { "WBDIF" }, (string[])wbTable["SupportedDIFs"]);

                // Medium band: no burst or source trigger bound, so only RF_WB is added; it shares RF's table.
                Assert.Equal(TriggerSource.RF_WB, mb.GetSupportedTriggerSources().Last());
                Assert.Equal(7, mb.GetSupportedTriggerSources().Length);
                Hashtable mbTable = mb.GetTriggerCapabilitiesHashTable();
                Assert.Same(mbTable[TriggerSource.RF], mbTable[TriggerSource.RF_WB]);

                // The period limits are the sweep trigger's.
                double periodMax = ((HADS.SigAcq.ToronadoTrigger)hardwareManager.GetHardware("ToronadoTrigger", null)).PeriodMax;
                Assert.Equal(periodMax, (double)((Hashtable)mbTable[TriggerSource.PERIOD])["PeriodMax"]);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
