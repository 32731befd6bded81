using Agilent.SAPhysics.AlignCommon;
using Agilent.SAPhysics.AlignCommon.Interfaces;
using Agilent.SAPhysics;
using HwMgr;

namespace HADS
{
    /// <summary>
    ///  Encapsulates the Tracking Generator Physics time based Logical Hardware element
    /// </summary>
    /// <version date ="04-Sep-2009" name="gVcFileB.17.22">
    /// <govdoc>None</govdoc>
    /// <momel>
    /// <legacy>PSA_4.0.0017</legacy>
    /// <created on="04-Sep-2009">04-Sep-2009</created>
    /// <real>
    /// <function> init </function>
    /// <function> bind </function>
    /// <function> set BridgeChannel </function>
    /// <real>
    /// </momel>
    /// <cpp file="none"></cpp>
    /// </version>
    public class TrackingGeneratorBridge : LogicalMeasHW
    {
        #region Private members

        /// <summary>
        /// Reads the Bridge channel 
        /// </summary>
        private TrackingGeneratorEnums.BridgeChannelEnum m_BridgeChannel;

        #endregion

        #region Public members

        /// <summary>
        /// Instance of BasicSwitch class
        /// </summary>
        public BasicSwitch m_BridgeSwitchLatch;
        /// <summary>
        /// Null after Bind if the hardware manager has no switch under this name, and setting
        /// BridgeChannel would then throw.
        /// </summary>
        public BasicSwitch m_BridgeASwitchLatch;
        public BasicSwitch m_BridgeRSwitchLatch;
        
        #endregion
        #region Public Properties

        /// <summary>
        /// Constructor to Initialize  Variables
        /// </summary>
        public TrackingGeneratorBridge()
        {
            m_BridgeChannel = TrackingGeneratorEnums.BridgeChannelEnum.InvalidChannel;
        }

        /// <summary>
        /// Set or Read the Bridge Channel
        /// </summary>
        public TrackingGeneratorEnums.BridgeChannelEnum BridgeChannel
        {
            get
            {
                return m_BridgeChannel;
            }
            // Only the two routing values move the switches, and they move all three together,
            // either all opened or all closed. Any other value, including InvalidChannel, is
            // stored without touching hardware. The value is stored before the switches are set,
            // so if a switch throws, the getter already reports the new channel.
            set
            {
                if (m_BridgeChannel != value)
                {
                    m_BridgeChannel = value;
                    switch (m_BridgeChannel)
                    {
                        case TrackingGeneratorEnums.BridgeChannelEnum.OutputToRFBoard:
                        {
                            m_BridgeSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            m_BridgeASwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            m_BridgeRSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            break;
                        }
                        case TrackingGeneratorEnums.BridgeChannelEnum.ReflectedToRFBoard:
                        {
                            m_BridgeSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            m_BridgeASwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            m_BridgeRSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            break;
                        }
                    }
                }
            }

        }

        #endregion

        #region Public methods

        /// <summary>
        /// Perform the binding of all LogicalHardware objects that are used in this class.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_BridgeSwitchLatch = hwMgr.GetHardware("BridgeSwitchLatch") as BasicSwitch;
            m_BridgeASwitchLatch = hwMgr.GetHardware("BridgeASwitchLatch") as BasicSwitch;
            m_BridgeRSwitchLatch = hwMgr.GetHardware("BridgeRSwitchLatch") as BasicSwitch;
        }

        /// <summary>
        /// Initialize Hardware that provides control to BridgeChannel's physics time based value with software.
        /// </summary>
        public override void Init()
        {

        }

        #endregion

    }
}
