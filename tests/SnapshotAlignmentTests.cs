using System;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;
using static HadsTests.TestHost;

namespace HadsTests
{
    /// <summary>
    /// Snapshot alignments from the start: the RBW and IF bandwidth switching-gain alignments that
    /// the bucket and IQ generators run (PreAlign), on the Lite platform (hardware.Lite.xml) and on the
    /// T2 analog IF route (hardware.T2.xml), and the PAA alignment of the economy microwave platform
    /// (hardware.EconUW.xml). While the alignment sequence is on (AsgSeqEn) the digital IF captures the
    /// steady cal signal of data/toronado-cal-buckets.txt.
    /// </summary>
    public class SnapshotAlignmentTests
    {
        private static readonly string[] BucketPreAlign =
        {
            "@bucketResult.SetDataBufferSize(@alignBucketConfig)", "SacqBucketGenerator.EarlyConfigure(@alignBucketConfig,@bucketResult)",
            "SacqBucketGenerator.LateConfigure(@abort)", "SacqBucketGenerator.PreAlign(@abort)"
        };
        private static readonly string[] IQPreAlign =
        {
            "@iqResult.SetDataBufferSize(@alignIqConfig)", "SacqIQGenerator.EarlyConfigure(@alignIqConfig,@iqResult)",
            "SacqIQGenerator.LateConfigure(@abort)", "SacqIQGenerator.PreAlign(@abort)"
        };

        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        [Fact]
        public void TheLiteRbwAlignmentMeasuresTheCalSignalAt10And30KHzAndRestoresTheHardware()
        {
            HardwareManager hardwareManager = Start("hardware.Lite.xml");
            try
            {
                Assert.Equal(new[] { "done", "True", "True", "True" }, Run(hardwareManager, BucketPreAlign));
                // The cal signal through the 10 kHz filter against the 30 kHz reference; the second
                // call within ten minutes gives the cached delta.
                Assert.Equal(0.4527, Math.Round(double.Parse(Run(hardwareManager, "ResBwSwitchingGain.getGainError(@abort)")[0]), 4));
                // The cal path is switched back out and the internal sweep back on; the synthesizer
                // keeps the 22.5 MHz segment of the cal signal it was tuned to.
                Assert.Equal(new ulong[] { 0, 0, 1 }, new[] { Latch(hardwareManager, "AsgSeqEn"), Latch(hardwareManager, "RFCalInputSwitch"), Latch(hardwareManager, "DifTrgIntSwpEnable") });
                Assert.Equal("22500000", Run(hardwareManager, "Synthesizer.m_SegmentsInfo[0].StartFreq")[0]);

                // Not at the start of a sweep segment no alignment runs: a cleared cache gives 0.
                Assert.Equal(new[] { "done", "False", "True", "0" }, Run(hardwareManager, "ResBwSwitchingGain.Clear()",
                    "@alignBucketConfig.StartSegment=false", "SacqBucketGenerator.PreAlign(@abort)", "ResBwSwitchingGain.getGainError(@abort)"));

                // A 500 Hz RBW is in the droop range (1 kHz or less); without a slope and offset
                // from the cal file the delta is the measured one alone, not 500 more.
                Run(hardwareManager, "ResBwSwitchingGain.Clear()", "@alignBucketConfig.StartSegment=true", "@alignBucketConfig.IfBw=500");
                Assert.Equal(new[] { "done", "True", "True", "True" }, Run(hardwareManager, BucketPreAlign));
                Assert.Equal(-3.2177, Math.Round(double.Parse(Run(hardwareManager, "ResBwSwitchingGain.getGainError(@abort)")[0]), 4));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnRbwAlignmentWhoseCalSignalDoesNotSettleFailsAndMeasuresAgainNextTime()
        {
            HardwareManager hardwareManager = Start("hardware.Lite.xml");
            try
            {
                // The capture of the alignment holds the tone over the floor (more than 0.1 dB of
                // deviation): after its retries the alignment fails, PreAlign reports it.
                HwMgr.Devices.DriverDevice toronado = HwMgr.HardwareManager.Instance.GetDriverDevice(@"\\.\Toronado");
                toronado.SetSamples(0, "AsgSeqEn", new[] { 1459484512, 1459484512, unchecked((int)3020000261u), 1459484512 });
                Assert.Equal(new[] { "done", "True", "True", "False" }, Run(hardwareManager, BucketPreAlign));
                Assert.Equal(1ul, Latch(hardwareManager, "DifTrgIntSwpEnable"));

                // Nothing was kept: with a steady cal signal the next call measures.
                toronado.SetSamples(0, "AsgSeqEn", new[] { unchecked((int)2908531556u) });
                Assert.Equal(0.4527, Math.Round(double.Parse(Run(hardwareManager, "ResBwSwitchingGain.getGainError(@abort)")[0]), 4));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheLiteIfBandwidthAlignmentMeasuresTheCalSignalInIQAndRestoresTheHardware()
        {
            HardwareManager hardwareManager = Start("hardware.Lite.xml");
            try
            {
                Assert.Equal(new[] { "done", "True", "True", "True" }, Run(hardwareManager, IQPreAlign));
                // The IQ magnitude through the 10 kHz Gaussian filter against the 30 kHz flattop.
                Assert.Equal(-2.0474, Math.Round(double.Parse(Run(hardwareManager, "IfBwSwitchingGain.getGainError(@abort)")[0]), 4));
                Assert.Equal(new ulong[] { 0, 0, 1 }, new[] { Latch(hardwareManager, "AsgSeqEn"), Latch(hardwareManager, "RFCalInputSwitch"), Latch(hardwareManager, "DifTrgIntSwpEnable") });
                Assert.Equal("22500000", Run(hardwareManager, "Synthesizer.m_SegmentsInfo[0].StartFreq")[0]);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheT2RbwAndIfBandwidthAlignmentsMeasureThroughTheAnalogIFRoute()
        {
            HardwareManager hardwareManager = Start("hardware.T2.xml");
            try
            {
                Assert.Equal(new[] { "done", "True", "True", "True" }, Run(hardwareManager, BucketPreAlign));
                Assert.Equal(0.4527, Math.Round(double.Parse(Run(hardwareManager, "ResBwSwitchingGain.getGainError(@abort)")[0]), 4));
                Assert.Equal(new[] { "done", "True", "True", "True" }, Run(hardwareManager, IQPreAlign));
                Assert.Equal(-2.0474, Math.Round(double.Parse(Run(hardwareManager, "IfBwSwitchingGain.getGainError(@abort)")[0]), 4));
                Assert.Equal(new ulong[] { 0, 1 }, new[] { Latch(hardwareManager, "AsgSeqEn"), Latch(hardwareManager, "DifTrgIntSwpEnable") });
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void WithoutAFrequencyOptionThePAAAlignmentMeasuresNoPointAndGivesTheNominalDelta()
        {
            HardwareManager hardwareManager = Start("hardware.EconUW.xml");
            try
            {
                // The sweep has tuned the synthesizer. Without the PAA option the bucket generator's
                // PreAlign leaves the PAA alignment alone.
                Assert.Equal(new[] { "done", "True", "done", "True", "True", "True", "False" }, Run(hardwareManager, "Synthesizer.Tune(50e6)",
                    "@alignBucketConfig.UsePAACorrections=true", BucketPreAlign[0], BucketPreAlign[1], BucketPreAlign[2], BucketPreAlign[3],
                    "PAASwitchingGain.PAAAlignmentFinished"));

                // Run on its own, it finds no point of its cal data inside an installed frequency range
                // (no 503/507/513/526): it measures nothing, writes no point and gives the nominal delta
                // of the route, 10 dB bypassed and 30 dB through the preamp.
                Assert.Equal(new[] { "10", "True", "Preamp", "30" }, Run(hardwareManager, "PAASwitchingGain.getGainError(@abort)",
                    "PAASwitchingGain.PAAAlignmentFinished", "FrontEnd.PreampRoute=Preamp", "PAASwitchingGain.getGainError(@abort)"));
                Assert.Empty(((BasicCalFile)AlignDataFactory.Instance.GetCalFile("PAAAlignmentData")).Indices);
                // The CAL source and its path are switched back out, the IF attenuator unlocked at its
                // reference and the synthesizer back on the sweep's segment.
                Assert.Equal(new ulong[] { 0, 0, 1 }, new[] { Latch(hardwareManager, "Cal50Output"), Latch(hardwareManager, "RFCalInputSwitch"), Latch(hardwareManager, "DifTrgIntSwpEnable") });
                Assert.Equal(new[] { "False", "50000000" }, Run(hardwareManager, "AifVarAttenuator.Locked", "Synthesizer.m_SegmentsInfo[0].StartFreq"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnRbwAlignmentThatMeasuresOnlyAtSegmentStartsAddsTheReferencePathDeltaOnTheOtherSegments()
        {
            HardwareManager hardwareManager = Start("hardware.T2.xml");
            try
            {
                LogicalMeasHW alignment = TestHost.Construct("<Hardware><ResBwSwitchingGainEconUW><Name>ResBwSwitchingGainEconUW</Name>"
                    + "<ml_IntSwpEnable><Name>DifTrgIntSwpEnable</Name></ml_IntSwpEnable></ResBwSwitchingGainEconUW></Hardware>")[0];
                hardwareManager.AddHardware(new[] { alignment }, new System.Text.StringBuilder());
                alignment.Bind(hardwareManager);
                // A 10 kHz narrowband sweep not at a segment start: its (not yet measured) delta plus
                // the current reference path gain delta (0.12 dB, from row 3 of AifPathGains).
                Run(hardwareManager, BucketPreAlign[0], BucketPreAlign[1], "GainCompensator.IFType=NarrowBand", "@alignBucketConfig.StartSegment=false");
                Assert.Equal(0.12, Math.Round(double.Parse(Run(hardwareManager, "ResBwSwitchingGainEconUW.getGainError(@abort)")[0]), 4));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
