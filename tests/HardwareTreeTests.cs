/*
 * Tests the hardware manager: building objects from XML, adding, removing and binding them,
 * running Init and ReBind, ordering boards and finding their controllers, and queuing settling
 * time. Tests that call TestHost.Start shut the manager down in a finally block, so the hardware
 * is released even when an assertion fails. HadsErrorBuilder.Instance and
 * HadsHardwareSettling.Instance are singletons shared by every test. Tests that read construction
 * reports clear the error builder first, and the settling test drains the queue first, so nothing
 * left by an earlier test can change the result.
 */
using System;
using System.Linq;
using System.Text;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Build, bind and life-cycle the logical hardware tree.</summary>
    public class HardwareTreeTests
    {
        [Fact]
        public void StartBuildsBindsAndInitialisesTheExampleTree()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The cast throws InvalidCastException if the object under this name is not a
                // MechAttenuator2Lite.
                MechAttenuator2Lite atten = (MechAttenuator2Lite)hardwareManager.GetHardware("MechAtten2", null);
                Assert.Equal(3.0, atten.SettlingInMilliSecs);
                Assert.Equal(0.0, atten.CurrentValueInDB);
                // Only a lower bound is checked, so extra latches in the tree do not fail the
                // test.
                Assert.True(hardwareManager.Latches.Count >= 6);
                // CheckLatchName returns the name it was given when that latch exists in the tree.
                Assert.Equal("MechAtten2Value", hardwareManager.CheckLatchName("MechAtten2Value"));
                Assert.Contains("HADS.ILBControl", hardwareManager.GetHardwareTypesAsStrings());
            }
            finally
            {
                // Shutdown runs even if an assertion throws, so the next test that starts the host
                // begins from released hardware.
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void InitRunsOnceAndReInitOnlyAfterAReBindThatAsksForIt()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The licence reporter warns at its Init; its ReBind asks for a re-init, which warns again.
                HadsErrorBuilder.Instance.Clear();
                // Start has already run Init, so this InitHardware adds no new report: Init is not
                // repeated.
                Assert.Equal(new[] { "done" }, TestHost.Run(hardwareManager, "HardwareManager.InitHardware()"));
                Assert.Empty(HadsErrorBuilder.Instance.ConstructionReports);
                // One ReBind followed by two InitHardware calls gives exactly one report. The
                // re-init request that ReBind makes is used up by the first call.
                TestHost.Run(hardwareManager, "HardwareManager.ReBindHardware()", "HardwareManager.InitHardware()", "HardwareManager.InitHardware()");
                Assert.Single(HadsErrorBuilder.Instance.ConstructionReports);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ConstructionReportsUnknownAbstractAndNonHardwareTypesAndSkipsThem()
        {
            HadsErrorBuilder.Instance.Clear();
            LogicalMeasHW[] objects = TestHost.Construct(
                "<Hardware><NoSuchBoard/><Gain/><Latch/><OptionMap><Name>Options</Name></OptionMap></Hardware>", typeof(Latch));

            // Only the OptionMap survives. The three bad elements are each reported and dropped
            // instead of stopping the build.
            Assert.Equal(new[] { "Options" }, objects.Select(o => o.Name).ToArray());
            string reports = string.Join("\n", HadsErrorBuilder.Instance.ConstructionReports);
            Assert.Contains("NoSuchBoard - Can't find type", reports);
            Assert.Contains("Gain - Can't instantiate abstract types", reports);
            Assert.Contains("Latch - Not subclass of LogicalMeasHW", reports);
        }

        [Fact]
        public void AnUnknownMemberStopsPopulatingTheObject()
        {
            HadsErrorBuilder.Instance.Clear();
            LogicalMeasHW[] objects = TestHost.Construct(
                "<Hardware><OptionMap><Name>Options</Name><Bogus>1</Bogus><Requires>ILBControl</Requires></OptionMap></Hardware>");

            // Name comes before Bogus in the XML, so it is kept.
            Assert.Equal("Options", objects[0].Name);
            // Requires comes after Bogus, so it stays null. Populating stops at the first member
            // that cannot be set.
            Assert.Null(objects[0].Requires);
            Assert.Contains(HadsErrorBuilder.Instance.ConstructionReports, r => r.Contains("Can't access member: Bogus"));
        }

        [Fact]
        public void MembersAreBuiltFromDictionariesArraysNestedClassesAndConverters()
        {
            LogicalMeasHW[] objects = TestHost.Construct(
                "<Hardware>" +
                "<MechAttenuator2Lite><Name>Atten</Name><ValueMap>" +
                "<valuepair><key><double>0</double></key><value><int>0</int></value></valuepair>" +
                "<valuepair><key><double>6</double></key><value><int>3</int></value></valuepair>" +
                "</ValueMap><SettlingInMilliSecs>2.5</SettlingInMilliSecs></MechAttenuator2Lite>" +
                "<SignalRouting><Name>Route</Name><SettleIndividually>true</SettleIndividually><RouteSwitches>" +
                "<SpecifiedValueSwitch><Name>A</Name></SpecifiedValueSwitch><SpecifiedValueSwitch><Name>B</Name></SpecifiedValueSwitch>" +
                "</RouteSwitches></SignalRouting>" +
                "</Hardware>");

            MechAttenuator2Lite atten = (MechAttenuator2Lite)objects[0];
            // Each valuepair gives one dictionary entry, with a typed key (<double>) and a typed
            // value (<int>), so key 6.0 maps to 3.
            Assert.Equal(3, atten.ValueMap[6.0]);
            Assert.Equal(2, atten.ValueMap.Count);
            Assert.Equal(2.5, atten.SettlingInMilliSecs);
            SignalRouting route = (SignalRouting)objects[1];
            Assert.True(route.SettleIndividually);
            // RouteSwitches is built as an array of nested SpecifiedValueSwitch objects, kept in
            // XML order.
            Assert.Equal(new[] { "A", "B" }, route.RouteSwitches.Select(s => s.Name).ToArray());
        }

        [Fact]
        public void BindGathersTheErrorsOfEveryObject()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                LogicalMeasHW[] objects = TestHost.Construct(
                    "<Hardware><SignalConnection><Name>BadA</Name><m_Switch1><Name>NoLatchA</Name></m_Switch1></SignalConnection>" +
                    "<SignalConnection><Name>BadB</Name><m_Switch1><Name>NoLatchB</Name></m_Switch1></SignalConnection></Hardware>");
                StringBuilder errors = new StringBuilder();
                // Adding does not bind, so a bad latch reference produces no error yet.
                hardwareManager.AddHardware(objects, errors);
                Assert.Equal("", errors.ToString());

                // Binding collects the failure of every object into one exception message, so both
                // BadA and BadB appear and the first failure does not hide the second.
                Exception ex = Assert.Throws<Exception>(() => hardwareManager.BindHardware());
                Assert.Contains("BadA: Latch.Bind() - Failed to bind to latch: NoLatchA,", ex.Message);
                Assert.Contains("BadB: Latch.Bind() - Failed to bind to latch: NoLatchB,", ex.Message);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AddAndRemoveReportDuplicatesAndUnknownNames()
        {
            HardwareManager hardwareManager = new HardwareManager();
            StringBuilder errors = new StringBuilder();
            hardwareManager.AddHardware(TestHost.Construct("<Hardware><OptionMap><Name>Options</Name></OptionMap><OptionMap><Name>Options</Name></OptionMap></Hardware>"), errors);
            // The second object with the same name is reported and not added.
            Assert.Contains("Duplicate logical hardware object found: Options", errors.ToString());
            // Count is unsigned, hence the 1u literal.
            Assert.Equal(1u, hardwareManager.LogicalHardwareObjects.Count);

            errors.Clear();
            // Removal goes on past a name it cannot find: Options is still removed and Missing is
            // reported.
            hardwareManager.RemoveHardware(new[] { "Options", "Missing" }, errors);
            Assert.Contains("Could not find and remove logical hardware object: Missing", errors.ToString());
            Assert.Equal(0u, hardwareManager.LogicalHardwareObjects.Count);
        }

        [Fact]
        public void BoardsAreOrderedByBusAddressAndFoundByTheirController()
        {
            HardwareManager hardwareManager = new HardwareManager();
            hardwareManager.AddHardware(TestHost.Construct(
                "<Hardware><OptionMap><Name>Board_2013</Name></OptionMap><OptionMap><Name>Board_10A3</Name></OptionMap>" +
                "<OptionMap><Name>Board_1023</Name></OptionMap><OptionMap><Name>Board_1013</Name></OptionMap><ILBControl><Name>ILBControl_1</Name></ILBControl>" +
                "<ILBControl><Name>ILBControl_2</Name></ILBControl></Hardware>"), new StringBuilder());

            // The boards are added out of order and come back sorted by their suffix: 10A3 falls
            // between 1023 and 2013.
            Assert.Equal(new[] { "Board_1013", "Board_1023", "Board_10A3", "Board_2013" }, hardwareManager.GetHardwareArray("Board").Select(b => b.Name).ToArray());
            // The test expects a board suffix starting with 2 to map to ILBControl_2. 3013 finds
            // nothing because there is no ILBControl_3, and 201, a character short, finds nothing
            // either.
            Assert.Equal("ILBControl_2", hardwareManager.GetIlbController("2013").Name);
            Assert.Null(hardwareManager.GetIlbController("3013"));
            Assert.Null(hardwareManager.GetIlbController("201"));
        }

        [Fact]
        public void ABoardSuffixWithNoBusDigitFindsNoController()
        {
            HardwareManager hardwareManager = new HardwareManager();
            hardwareManager.AddHardware(TestHost.Construct(
                "<Hardware><ILBControl><Name>ILBControl</Name></ILBControl><ILBControl><Name>ILBControl_1</Name></ILBControl></Hardware>"), new StringBuilder());

            // The leading A is not a bus digit, so no controller is returned even though an
            // unsuffixed ILBControl exists.
            Assert.Null(hardwareManager.GetIlbController("A013"));
        }

        [Fact]
        public void QueuedSettlingIsTheLatestExpirationNotTheSum()
        {
            HadsHardwareSettling settling = HadsHardwareSettling.Instance;
            // This first wait drains whatever settling earlier users of the singleton queued, so
            // the queue starts empty.
            settling.WaitForSettling(false, false);
            settling.QueueSettlingTimemSec(50);
            // 10000 µs is 10 ms. The remaining time is the later expiration (50 ms minus the time
            // elapsed), not the 60 ms sum, so the range allows from 30 ms up to 50 ms.
            settling.QueueSettlingTimeuSec(10000);
            double remaining = settling.CurrentSettlingTimeSec(false, false);
            Assert.InRange(remaining, 0.030, 0.050);
            settling.WaitForSettling(false, false);
            // Once the wait has returned, nothing is left queued.
            Assert.Equal(0.0, settling.CurrentSettlingTimeSec(false, false));
        }
    }
}
