/*
 * Checks that switches, muxes, routes and the port LED write their codes into named latches
 * through the hardware manager, and that switch writes add time to the settling instance that all
 * these tests use. Each test starts its own hardware manager from the test host and shuts it down
 * in finally. AddAndBind builds extra hardware from an XML fragment, registers it and then binds
 * it. Settling is waited out before each timed write, so a range check sees only the time that
 * write queued. The expected latch codes show each class's rules: clamping, negative logic, parked
 * selects and reflected setters.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Set a switch, mux, routed path or port LED.</summary>
    public class SwitchTests
    {
        /// <summary>
        /// Reached through a static Instance rather than through the hardware manager, so settling
        /// queued by one test carries into the next unless it is waited out.
        /// </summary>
        private static HadsHardwareSettling Settling { get { return HadsHardwareSettling.Instance; } }

        /// <summary>
        /// The fragment is wrapped in a Hardware root because Construct parses a whole hardware
        /// document. The objects are added before any is bound, so during Bind each can find the
        /// others and the started hardware by name. Bind failures (a missing hardware name, a
        /// missing set function) come out of here as exceptions, and the routing-handler test
        /// relies on that.
        /// </summary>
        private static LogicalMeasHW[] AddAndBind(HardwareManager hardwareManager, string xml)
        {
            LogicalMeasHW[] objects = TestHost.Construct("<Hardware>" + xml + "</Hardware>");
            // The messages collected in the StringBuilder are not checked.
            hardwareManager.AddHardware(objects, new StringBuilder());
            foreach (LogicalMeasHW lhwo in objects) lhwo.Bind(hardwareManager);
            return objects;
        }

        [Fact]
        public void SwitchMuxRouteAndLedWriteTheirLatchesAndQueueTheirSettling()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                BasicSwitch aux = (BasicSwitch)hardwareManager.GetHardware("AuxSwitch", null);
                BasicMux mux = (BasicMux)hardwareManager.GetHardware("IFMux", null);

                // Clears pending settling so the next range check measures only the closing of
                // AuxSwitch (2 to 5 ms).
                Settling.WaitForSettling(false, false);
                aux.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                Assert.Equal(1ul, hardwareManager.GetLatch("AuxSwitchValue").Value);
                Assert.InRange(Settling.CurrentSettlingTimeSec(false, false), 0.002, 0.005);
                aux.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                Assert.Equal(0ul, hardwareManager.GetLatch("AuxSwitchValue").Value);
                // A position that is not Opened closes the switch.
                aux.SwitchPosition = (BasicSwitch.PositionEnum)2;
                Assert.Equal(BasicSwitch.PositionEnum.Closed, aux.SwitchPosition);

                Settling.WaitForSettling(false, false);
                // Same pattern for the mux: after a wait, the select write alone queues 0.5 to 2
                // ms.
                mux.CurrentMuxValue = 2;
                Assert.Equal(2ul, hardwareManager.GetLatch("IFMuxSelect").Value);
                Assert.InRange(Settling.CurrentSettlingTimeSec(false, false), 0.0005, 0.002);
                mux.CurrentMuxValue = 1;
                Assert.Equal(1, mux.CurrentMuxValue);
                // Out-of-range selects are clamped to this mux's range, 0 to 3: 7 reads back 3 and
                // -1 reads back 0.
                mux.CurrentMuxValue = 7;
                Assert.Equal(3, mux.CurrentMuxValue);
                mux.CurrentMuxValue = -1;
                Assert.Equal(0, mux.CurrentMuxValue);

                SignalRouting route = (SignalRouting)hardwareManager.GetHardware("CalRoute", null);
                // The route's disabled code, 2, is already in its latch before any EnableRoute
                // call.
                Assert.Equal(2ul, hardwareManager.GetLatch("CalRouteSwitchValue").Value);
                // One route drives several pieces of hardware. Enabling writes 5 to its switch
                // latch and moves IFMux to 2, and disabling restores 2 and moves IFMux to 0.
                route.EnableRoute(true);
                Assert.Equal(5ul, hardwareManager.GetLatch("CalRouteSwitchValue").Value);
                Assert.Equal(2, mux.CurrentMuxValue);
                route.EnableRoute(false);
                Assert.Equal(2ul, hardwareManager.GetLatch("CalRouteSwitchValue").Value);
                Assert.Equal(0, mux.CurrentMuxValue);

                FrontPanelPortSelectionLed led = (FrontPanelPortSelectionLed)hardwareManager.GetHardware("PortLed", null);
                // Sec2In is written as LED code 2 and Milter as code 1.
                led.CurrentSignalInput = Agilent.Physics.SignalInput.Sec2In;
                Assert.Equal(2ul, hardwareManager.GetLatch("PortLedValue").Value);
                led.CurrentSignalInput = Agilent.Physics.SignalInput.Milter;
                Assert.Equal(1ul, hardwareManager.GetLatch("PortLedValue").Value);
            }
            finally
            {
                // Waited out even when an assertion has failed, so the writes above leave no
                // queued settling for the next test.
                Settling.WaitForSettling(false, false);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void NegativeLogicInvertsTheLatchCodesExceptTheSpecifiedOnesAndCalDataSetsTheSettling()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // One economy DC switch with defaults, and one negative-logic switch whose closed
                // code is given as 6.
                LogicalMeasHW[] objects = AddAndBind(hardwareManager,
                    "<EconomyDCSwitch><Name>Coupling</Name><SwitchLatch><Name>CouplingSwitchValue</Name></SwitchLatch></EconomyDCSwitch>" +
                    "<SpecifiedValueSwitch><Name>Spec</Name><SwitchLatch><Name>SpecSwitchValue</Name></SwitchLatch>" +
                    "<SwitchLogic>Negative</SwitchLogic><LatchClosedValue>6</LatchClosedValue></SpecifiedValueSwitch>");
                // The DC switch takes its settling time from row 1 of the mechanical attenuator's cal file.
                Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("MechanicalAttenuatorSettlingTime").DoNotify();
                // Init runs after the cal notification, so the DC switch picks up its 20 ms
                // settling. Init also writes the opened position, which reads 1 in both latches.
                foreach (LogicalMeasHW lhwo in objects) lhwo.Init();
                BasicSwitch coupling = (BasicSwitch)objects[0];
                BasicSwitch spec = (BasicSwitch)objects[1];

                // Negative logic on the DC switch: opened is 1 and closed is 0, the inverse of
                // AuxSwitch.
                Assert.Equal(1ul, hardwareManager.GetLatch("CouplingSwitchValue").Value);
                Assert.Equal(20.0, coupling.SettlingInMilliSecs);
                coupling.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                Assert.Equal(0ul, hardwareManager.GetLatch("CouplingSwitchValue").Value);

                Assert.Equal(1ul, hardwareManager.GetLatch("SpecSwitchValue").Value);
                spec.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                // The specified closed code, 6, is written as given and not inverted, while opened
                // still writes 1.
                Assert.Equal(6ul, hardwareManager.GetLatch("SpecSwitchValue").Value);

                // A locked latch keeps its position.
                hardwareManager.GetLatch("SpecSwitchValue").Lock = true;
                spec.SetSwitchPosition(BasicSwitch.PositionEnum.Opened);
                Assert.Equal(BasicSwitch.PositionEnum.Closed, spec.SwitchPosition);
            }
            finally
            {
                hardwareManager.GetLatch("SpecSwitchValue").Lock = false;
                Settling.WaitForSettling(false, false);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AMuxWithAnOutputEnableParksItsSelectWhenNotRouted()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // Unlike BasicMux, this mux starts unrouted and reports -1 as its value.
                MuxInSingleOut mux = (MuxInSingleOut)hardwareManager.GetHardware("AuxMux", null);
                Assert.False(mux.MuxRouted);
                Assert.Equal(-1, mux.CurrentMuxValue);
                // Selecting 3 writes 3 to the select latch and 1 to the in/out latch. Selecting -1
                // parks the select at 0 and writes 2 to the in/out latch, and it reads back -1
                // instead of being clamped to 0.
                mux.CurrentMuxValue = 3;
                Assert.Equal(3ul, hardwareManager.GetLatch("AuxMuxSelect").Value);
                Assert.Equal(1ul, hardwareManager.GetLatch("AuxMuxInOut").Value);
                Assert.Equal(3, mux.CurrentMuxValue);
                mux.CurrentMuxValue = -1;
                Assert.Equal(0ul, hardwareManager.GetLatch("AuxMuxSelect").Value);
                Assert.Equal(2ul, hardwareManager.GetLatch("AuxMuxInOut").Value);
                Assert.Equal(-1, mux.CurrentMuxValue);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ARoutingHandlerTakesEnumValuesAndRefusesMissingHardwareUnlessOptional()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The handler finds PortLed by name and type and calls the member named in
                // SetFunction: set_CurrentLedValue is the setter of the CurrentLedValue property.
                // Enum values are written as Namespace.Type+NestedType.Member. SecondaryRF writes
                // code 2 and MainRF writes 0.
                RoutingHandler led = (RoutingHandler)AddAndBind(hardwareManager,
                    "<RoutingHandler><Name>LedRoute</Name><RouteType>HADS.FrontPanelPortSelectionLed</RouteType><HardwareName>PortLed</HardwareName>" +
                    "<SetFunction>set_CurrentLedValue</SetFunction><EnabledValue>HADS.FrontPanelPortSelectionLed+LedValue.SecondaryRF</EnabledValue>" +
                    "<DisabledValue>HADS.FrontPanelPortSelectionLed+LedValue.MainRF</DisabledValue></RoutingHandler>")[0];
                led.EnableRoute(true);
                Assert.Equal(2ul, hardwareManager.GetLatch("PortLedValue").Value);
                led.EnableRoute(false);
                Assert.Equal(0ul, hardwareManager.GetLatch("PortLedValue").Value);

                // The {0} slot takes an optional Optional element. The handler's name is replaced
                // at each use, so every added handler has its own name.
                string handler = "<RoutingHandler><Name>Missing</Name><RouteType>HADS.BasicMux</RouteType><HardwareName>NoSuchMux</HardwareName>" +
                    "<SetFunction>set_CurrentMuxValue</SetFunction><EnabledValue>1</EnabledValue><DisabledValue>0</DisabledValue>{0}</RoutingHandler>";
                // With no Optional element, a hardware name that can't be found fails at bind.
                Exception ex = Assert.Throws<Exception>(() => AddAndBind(hardwareManager, string.Format(handler, "")));
                Assert.Contains("Failed to get NoSuchMux hardware", ex.Message);
                // With Optional set to true, the same missing mux binds, and enabling the route
                // does not throw.
                RoutingHandler optional = (RoutingHandler)AddAndBind(hardwareManager, string.Format(handler, "<Optional>true</Optional>").Replace("Missing", "Optional"))[0];
                optional.EnableRoute(true);

                ex = Assert.Throws<Exception>(() => AddAndBind(hardwareManager, string.Format(handler, "").Replace("set_CurrentMuxValue", "SetNothing").Replace("Missing", "NoMethod")));
                // A set function that doesn't exist is also refused at bind, and the message names
                // it.
                Assert.Contains("Failed to get SetFunction: SetNothing", ex.Message);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
