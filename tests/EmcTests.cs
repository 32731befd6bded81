using System;
using System.IO;
using System.Linq;
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;
using static HadsTests.TestHost;

namespace HadsTests
{
    /// <summary>
    /// EMC time-domain scans and monitor spectra on the T2 digitizer (the platform of
    /// hardware.T2.xml with its EMC generator block).
    /// </summary>
    public class EmcTests
    {
        private const string Td = "SacqT2EMCTimeDomainGenerator";
        private const string Ms = "SacqT2EMCMonitorSpectrumGenerator";

        [Fact]
        public void WithoutTheB40OptionTheEmcScansFromTheStartHaveNoDif40Path()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.T2.xml");
            try
            {
                AbortHandler abort = new AbortHandler();
                // The example hands in no option codes: without the B40 (or DP2) option the
                // generators offer no DIF40 path, so there are no sample rate limits to set the
                // receiver up with, and the scans end at LateConfigure.
                Assert.Equal(new[] { "done", "True" }, Run(hardwareManager, "@emcTdResult.SetDataBufferSize(@emcTdConfig)", Td + ".EarlyConfigure(@emcTdConfig,@emcTdResult)"));
                Assert.Throws<Exception>(() => ((SacqT2EMCTimeDomainGenerator)hardwareManager.GetHardware(Td, null)).LateConfigure(abort));
                // An IQ config that is no EMC config leaves the detector traces at their size.
                Assert.Equal(new[] { "done", "32" }, Run(hardwareManager, "@emcTdResult.SetDataBufferSize(@alignIqConfig)", "@emcTdResult.Signals[0].NumberOfPoints"));
                Assert.Equal(new[] { "done", "True" }, Run(hardwareManager, "@emcMsResult.SetDataBufferSize(@emcMsConfig)", Ms + ".EarlyConfigure(@emcMsConfig,@emcMsResult)"));
                Assert.Throws<Exception>(() => ((SacqT2EMCMonitorSpectrumGenerator)hardwareManager.GetHardware(Ms, null)).LateConfigure(abort));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
