using System;

using Agilent.SAPhysics.AlignCommon;
using Agilent.SAPhysics.AlignCommon.Interfaces;
using Agilent.SAPhysics;
using HwMgr;

namespace HADS
{
    /// <summary>
    ///  Encapsulates the Tracking Generator Physics time based Logical Hardware element
    /// </summary>
    /// <version date ="3-Aug-2009" name="gVcFileB.17.20">
    /// <govdoc>None</govdoc>
    /// <momel>
    /// <legacy>PSA_4.0.0017</legacy>
    /// <created on="03-Aug-2009">03-Aug-2009</created>
    /// <real>
    /// <function> init </function>
    /// <function> bind </function>
    /// <function> set FrequencyBand </function>
    /// <real>
    /// </momel>
    /// <cpp file="none"></cpp>
    /// </version>
    public class TrackingGeneratorFrequency : LogicalMeasHW
    {

        #region Private members

        /// <summary>
        /// Reads the Frequency band according to computed start and stop frequency
        /// </summary>
        private TrackingGeneratorEnums.FrequencyBandEnum m_FrequencyBand;

        #endregion

        #region Public members

        /// <summary>
        /// Controls the second LO frequency
        /// </summary>
        public Latch PLLDividerZeroLatch;

        /// <summary>
        /// Controls the second LO frequency
        /// </summary>
        public Latch PLLDividerOneLatch;

        /// <summary>
        /// Controls the second LO frequency
        /// </summary>
        public Latch PLLDividerTwoLatch;

        /// <summary>
        /// Controls the second LO frequency
        /// </summary>
        public Latch PLLDividerThreeLatch;

        /// <summary>
        /// Instance of BasicMux class
        /// </summary>
        public BasicMux m_FirstLOBandSwitchLatch;

        /// <summary>
        /// Instance of BasicMux class
        /// </summary>
        public BasicMux m_PreselectSwitchLatch;

        /// <summary>
        /// Instance of BasicSwitch class
        /// </summary>
        public BasicSwitch m_BandSwitchLatch;

        /// <summary>
        /// Instance of BasicSwitch class
        /// </summary>
        public BasicSwitch m_SecondLOBandSwitchLatch;

        #endregion
        #region Public Properties

        /// <summary>
        /// Constructor to Initialize  Variables
        /// </summary>
        public TrackingGeneratorFrequency()
        {
            m_FrequencyBand = TrackingGeneratorEnums.FrequencyBandEnum.InvalidBand;
        }

        /// <summary>
        /// Set or Read the FrequencyBand
        /// </summary>
        public TrackingGeneratorEnums.FrequencyBandEnum FrequencyBand
        {
            get
            {
                return m_FrequencyBand;
            }
            // A repeat of the current band writes nothing. CW opens the second-LO switch, sets the
            // first-LO mux to 2 and closes the band switch. UW1 to UW4 close the second-LO switch,
            // set the first-LO mux to 1 and the preselector to 0, 1, 3 and 2, and open the band
            // switch. Note that UW3 and UW4 are not in numeric order. Any other band value changes
            // nothing but is still stored.
            set
            {
                if (m_FrequencyBand != value)
                {
                    switch (value)
                    {
                        case TrackingGeneratorEnums.FrequencyBandEnum.RFBand0:
                            {
                                m_SecondLOBandSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_FirstLOBandSwitchLatch.CurrentMuxValue = 0x02;
                                m_BandSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                break;
                            }
                        // UWBand3 maps to preselector value 3 and UWBand4 maps to 2.
                        case TrackingGeneratorEnums.FrequencyBandEnum.UWBand1:
                        case TrackingGeneratorEnums.FrequencyBandEnum.UWBand2:
                        case TrackingGeneratorEnums.FrequencyBandEnum.UWBand3:
                        case TrackingGeneratorEnums.FrequencyBandEnum.UWBand4:
                            {
                                m_SecondLOBandSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_FirstLOBandSwitchLatch.CurrentMuxValue = 0x01;
                                switch (value)
                                {
                                    case TrackingGeneratorEnums.FrequencyBandEnum.UWBand1:
                                        {
                                            m_PreselectSwitchLatch.CurrentMuxValue = 0x00;
                                            break;
                                        }

                                    case TrackingGeneratorEnums.FrequencyBandEnum.UWBand2:
                                        {
                                            m_PreselectSwitchLatch.CurrentMuxValue = 0x01;
                                            break;
                                        }

                                    case TrackingGeneratorEnums.FrequencyBandEnum.UWBand3:
                                        {
                                            m_PreselectSwitchLatch.CurrentMuxValue = 0x03;
                                            break;
                                        }

                                    case TrackingGeneratorEnums.FrequencyBandEnum.UWBand4:
                                        {
                                            m_PreselectSwitchLatch.CurrentMuxValue = 0x02;
                                            break;
                                        }
                                }
                                m_BandSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                break;
                            }
                        case TrackingGeneratorEnums.FrequencyBandEnum.InvalidBand:
                            {
                                // Both switches keep their present position; setting it again
                                // rewrites the same state.
                                if (m_SecondLOBandSwitchLatch.SwitchPosition == BasicSwitch.PositionEnum.Closed)
                                {
                                    m_SecondLOBandSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                }
                                else
                                {
                                    m_SecondLOBandSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;

                                }
                                // Clears the low two bits, so the mux always becomes 0. For
                                // example, from 0x01 the result is 0xFC & 0x01 = 0x00.
                                m_FirstLOBandSwitchLatch.CurrentMuxValue = (0xFC) & (m_FirstLOBandSwitchLatch.CurrentMuxValue);
                                m_PreselectSwitchLatch.CurrentMuxValue = (0xFC) & (m_PreselectSwitchLatch.CurrentMuxValue);
                                if (m_BandSwitchLatch.SwitchPosition == BasicSwitch.PositionEnum.Closed)
                                {
                                    m_BandSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                }
                                else
                                {
                                    m_BandSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;

                                }
                                break;
                            }

                    }
                    m_FrequencyBand = value;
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
            this.PLLDividerZeroLatch.Bind(hwMgr);
            this.PLLDividerOneLatch.Bind(hwMgr);
            this.PLLDividerTwoLatch.Bind(hwMgr);
            this.PLLDividerThreeLatch.Bind(hwMgr);

            // The "as" casts leave these fields null if the hardware is missing or has another
            // type, and a later FrequencyBand set would then throw.
            m_BandSwitchLatch = hwMgr.GetHardware("BandSwitchLatch") as BasicSwitch;
            m_PreselectSwitchLatch = hwMgr.GetHardware("PreselectSwitchLatch") as BasicMux;
            m_FirstLOBandSwitchLatch = hwMgr.GetHardware("FirstLOBandSwitchLatch") as BasicMux;
            m_SecondLOBandSwitchLatch = hwMgr.GetHardware("SecondLOBandSwitchLatch") as BasicSwitch;
        }

        /// <summary>
        /// Method to initialize Hardware that provides control to FrequencyBand's physics time based value with software.
        /// </summary>
        public override void Init()
        {

        }


        /// <summary>
        /// Initialize PLL
        /// </summary>
        public virtual void InitPLL(double frequency)
        {
            // The frequency argument is ignored; the same fixed words are always written. The last
            // four writes repeat an earlier tail, so the divider latches receive the final values
            // twice and in a fixed order.
            UInt32[] PLLSettings = { 0x00000000, 0X0000F1, 0X00000011, 0X20019, 0X41064, 0X000010 };

            this.PLLDividerZeroLatch.Set((Int32)PLLSettings[0]);
            this.PLLDividerThreeLatch.Set((Int32)PLLSettings[1]);
            this.PLLDividerTwoLatch.Set((Int32)PLLSettings[2]);
            this.PLLDividerZeroLatch.Set((Int32)PLLSettings[3]);
            this.PLLDividerOneLatch.Set((Int32)PLLSettings[4]);
            this.PLLDividerTwoLatch.Set((Int32)PLLSettings[5]);

            this.PLLDividerTwoLatch.Set((Int32)PLLSettings[2]);
            this.PLLDividerZeroLatch.Set((Int32)PLLSettings[3]);
            this.PLLDividerOneLatch.Set((Int32)PLLSettings[4]);
            this.PLLDividerTwoLatch.Set((Int32)PLLSettings[5]);
        }

        #endregion

    }
}
