using System;
using System.Linq;
using System.Xml;
using HADS;

// The hardware model, the reports and the status are singletons of the host framework, so the
// tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace HadsTests
{
    /// <summary>Starts the example host the way the program does, on the files beside the tests.</summary>
    internal static class TestHost
    {
        public static string Dir { get { return AppContext.BaseDirectory; } }

        public static HardwareManager Start(params string[] extraHardwareFiles)
        {
            return HadsExample.Program.Start(Dir, extraHardwareFiles);
        }

        /// <summary>Runs command-line steps of the example host on the started hardware and gives their results as text.</summary>
        public static string[] Run(HardwareManager hardwareManager, params string[] steps)
        {
            return steps.Select(step => HadsExample.Program.RunStep(hardwareManager, step)).ToArray();
        }

        /// <summary>Builds objects from hardware XML text with the HADS hardware types (and any extra types).</summary>
        public static LogicalMeasHW[] Construct(string xml, params Type[] extraTypes)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            Type[] types = LogicalMeasHW.GetAssembly().GetTypes().Where(t => t.IsSubclassOf(typeof(LogicalMeasHW))).Concat(extraTypes).ToArray();
            return new LhwoBuilder().ConstructHardwareObjects(doc.DocumentElement, types);
        }
    }
}
