/*
 * Controls the LISN user-port interface. Direction, transceiver-mode, diagnostic and RF2 switches
 * are driven directly from their property setters. LISN type, user port line, protective earth and
 * high-pass settings are only cached; they take effect when ProcessOutput computes a byte and
 * writes it to the user-port write latch. Bind looks the switches up by name, and if the port 1
 * direction switch is missing, the hardware is marked invalid and Init does nothing. m_sync forces
 * switch and latch writes even when values are unchanged.
 */
using System.Diagnostics;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.Physics.Logging;

namespace HADS
{
    /// <summary>
    /// Summary description for RFPreselLISNControl.
    /// </summary>
    public class RFPreselLISNControl : LogicalMeasHW
    {
        /// <summary>
        /// These initial values match the defaults that Init writes.
        /// </summary>
        private LISNUserPortDirection m_UserPort1Direction = LISNUserPortDirection.FromLISN;
        private LISNUserPortDirection m_UserPort2Direction = LISNUserPortDirection.FromLISN;
        private LISNPEarth m_ProtectiveEarthMode = LISNPEarth.Connect;

        public Latch UserPortWriteLatch;
        public Latch UserPortReadLatch;

        /// <summary>
        /// Switches are found by name in Bind and may be null. Only the two RF2 switches are
        /// null-checked before use.
        /// </summary>
        private BasicSwitch m_UserPort1DirectionSwitch;
        private BasicSwitch m_UserPort1ModeSwitch;
        private BasicSwitch m_UserPort2DirectionSwitch;
        private BasicSwitch m_UserPort2ModeSwitch;
        private BasicSwitch m_DiagModeSwitch;
        private BasicSwitch m_RF210DBThruSwitch;
        private BasicSwitch m_RF2InputLEDSwitch;
        private bool m_DiagMode = false;
        private LISNType m_LISNType = LISNType.None;
        private bool m_CustomUserPortEnabled = false;
        private LISNTransceiverMode m_Transceiver1Mode = LISNTransceiverMode.Disabled;
        private LISNTransceiverMode m_Transceiver2Mode = LISNTransceiverMode.Disabled;
        private UserPortLine m_UserPortLine = UserPortLine.None;
        private bool m_HighPassFilterMode = false;
        private int m_CustomOutput;
        /// <summary>
        /// The value returned by the latest read of Input.
        /// </summary>
        private int m_LastInput;
        private bool m_Rf210dbBypassed;
        private bool m_Rf2InputLED;
        /// <summary>
        /// Set in Bind solely from whether the port 1 direction switch was found.
        /// </summary>
        private bool m_ValidHardware;

        public RFPreselLISNControl()
            : base()
        {
            PhysicsTrace.Trace(TraceEventType.Information,
                "Constructing RFPreselIOB object");
        }

        /// <summary>
        /// Returns whether the LISN interface hardware is present.
        /// </summary>
        public bool ValidHardware
        {
            get
            {
                return m_ValidHardware;
            }
        }

        /// <summary>
        /// Enables/disables the diagnostic mode.
        /// </summary>
        public bool DiagnosticMode
        {
            get
            {
                return m_DiagMode;
            }
            set
            {
                // m_sync forces the switch write; m_DiagModeSwitch must be non-null here.
                if (m_DiagMode != value || m_sync)
                {
                    m_DiagMode = value;
                    m_DiagModeSwitch.SwitchPosition = value ?
                        BasicSwitch.PositionEnum.Closed : BasicSwitch.PositionEnum.Opened;
                }
            }
        }

        /// <summary>
        /// Returns/sets the LISN type.
        /// </summary>
        public LISNType LISNType
        {
            get
            {
                return m_LISNType;
            }
            set
            {
                m_LISNType = value;
            }
        }

        /// <summary>
        /// Enables/disables the custom user port.
        /// </summary>
        public bool CustomUserPortEnabled
        {
            get
            {
                return m_CustomUserPortEnabled;
            }
            set
            {
                m_CustomUserPortEnabled = value;
            }
        }

        /// <summary>
        /// Returns/sets the highpass filter mode.
        /// </summary>
        public bool HighPassFilterMode
        {
            get
            {
                return m_HighPassFilterMode;
            }
            set
            {
                m_HighPassFilterMode = value;
            }
        }

        /// <summary>
        /// Returns/sets the protective earth mode.
        /// </summary>
        public LISNPEarth ProtectiveEarthMode
        {
            get
            {
                return m_ProtectiveEarthMode;
            }
            set
            {
                m_ProtectiveEarthMode = value;
            }
        }

        /// <summary>
        /// Returns/sets the direction of user port 1.
        /// </summary>
        public LISNUserPortDirection UserPort1Direction
        {
            get
            {
                return m_UserPort1Direction;
            }
            set
            {
                if (m_UserPort1Direction != value || m_sync)
                {
                    m_UserPort1Direction = value;
                    // FromLISN closes the switch; any other direction opens it. The same mapping
                    // is used for port 2.
                    m_UserPort1DirectionSwitch.SwitchPosition =
                        value == LISNUserPortDirection.FromLISN ?
                        BasicSwitch.PositionEnum.Closed : BasicSwitch.PositionEnum.Opened;
                }
            }
        }

        /// <summary>
        /// Returns/sets the direction of user port 2.
        /// </summary>
        public LISNUserPortDirection UserPort2Direction
        {
            get
            {
                return m_UserPort2Direction;
            }
            set
            {
                if (m_UserPort2Direction != value || m_sync)
                {
                    m_UserPort2Direction = value;
                    m_UserPort2DirectionSwitch.SwitchPosition =
                        value == LISNUserPortDirection.FromLISN ?
                        BasicSwitch.PositionEnum.Closed : BasicSwitch.PositionEnum.Opened;
                }
            }
        }

        /// <summary>
        /// Returns/sets the mode of IO Transceiver 1.
        /// </summary>
        public LISNTransceiverMode Transceiver1Mode
        {
            get
            {
                return m_Transceiver1Mode;
            }
            set
            {
                if (m_Transceiver1Mode != value || m_sync)
                {
                    m_Transceiver1Mode = value;
                    // Enabled closes the mode switch; Disabled opens it.
                    m_UserPort1ModeSwitch.SwitchPosition =
                        value == LISNTransceiverMode.Enabled ?
                        BasicSwitch.PositionEnum.Closed : BasicSwitch.PositionEnum.Opened;
                }
            }
        }

        /// <summary>
        /// Returns/sets the mode of IO Transceiver 2.
        /// </summary>
        public LISNTransceiverMode Transceiver2Mode
        {
            get
            {
                return m_Transceiver2Mode;
            }
            set
            {
                if (m_Transceiver2Mode != value || m_sync)
                {
                    m_Transceiver2Mode = value;
                    m_UserPort2ModeSwitch.SwitchPosition =
                        value == LISNTransceiverMode.Enabled ?
                        BasicSwitch.PositionEnum.Closed : BasicSwitch.PositionEnum.Opened;
                }
            }
        }

        /// <summary>
        /// Returns/sets the user port line.
        /// </summary>
        public UserPortLine UserPortLine
        {
            get
            {
                return m_UserPortLine;
            }
            set
            {
                m_UserPortLine = value;
            }
        }

        /// <summary>
        /// Returns/sets the custom output value written to the user port
        /// when the custom user port is enabled.
        /// </summary>
        public int CustomOutput
        {
            get
            {
                return m_CustomOutput;
            }
            set
            {
                m_CustomOutput = value;
            }
        }

        public int Input
        {
            get
            {
                int inValue = 0;
                // The read latch is read on every access; there is no caching on the read path.
                UserPortReadLatch.Get(ref inValue);
                m_LastInput = inValue;
                return m_LastInput;
            }
        }

        public bool Rf210dbBypassed
        {
            get
            {
                return m_Rf210dbBypassed;
            }
            set
            {
                if (m_Rf210dbBypassed != value || m_sync)
                {
                    // If the switch is absent, the field is left unchanged, so the getter keeps
                    // reporting the old value.
                    if (m_RF210DBThruSwitch != null)
                    {
                        m_Rf210dbBypassed = value;
                        m_RF210DBThruSwitch.SwitchPosition = value ?
                            BasicSwitch.PositionEnum.Closed : BasicSwitch.PositionEnum.Opened;
                    }
                }
            }
        }

        public bool Rf2InputLED
        {
            get
            {
                return m_Rf2InputLED;
            }
            set
            {
                if (m_Rf2InputLED != value || m_sync)
                {
                    if (m_RF2InputLEDSwitch != null)
                    {
                        m_Rf2InputLED = value;
                        // The mapping is inverted relative to the other switches: true opens the
                        // switch and false closes it.
                        m_RF2InputLEDSwitch.SwitchPosition = value ?
                            BasicSwitch.PositionEnum.Opened : BasicSwitch.PositionEnum.Closed;
                    }
                }
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // Bind all of the device infrastructure items
            UserPortWriteLatch.Bind(hwMgr);
            UserPortReadLatch.Bind(hwMgr);
            m_UserPort1DirectionSwitch = hwMgr.GetHardware("IOBUserPort1DirectionSwitch") as BasicSwitch;
            m_UserPort1ModeSwitch = hwMgr.GetHardware("IOBUserPort1ModeSwitch") as BasicSwitch;
            m_UserPort2DirectionSwitch = hwMgr.GetHardware("IOBUserPort2DirectionSwitch") as BasicSwitch;
            m_UserPort2ModeSwitch = hwMgr.GetHardware("IOBUserPort2ModeSwitch") as BasicSwitch;
            m_DiagModeSwitch = hwMgr.GetHardware("IOBDiagnosticModeSwitch") as BasicSwitch;
            m_RF210DBThruSwitch = hwMgr.GetHardware("ELBRF210DBThruSwitch") as BasicSwitch;
            m_RF2InputLEDSwitch = hwMgr.GetHardware("ELBRF2InputLEDSwitch") as BasicSwitch;
            // Validity is judged only by the port 1 direction switch; the other switches may still
            // be null.
            m_ValidHardware = m_UserPort1DirectionSwitch != null;
        }

        public override void Init()
        {
            if (!m_ValidHardware)
            {
                return;
            }

            // m_sync is saved and restored rather than cleared, so a caller that was already in
            // sync mode stays in it.
            bool savedSync = m_sync;
            m_sync = true;
            DiagnosticMode = false;
            LISNType = LISNType.None;

            // Parameters for CustomUsePortEnable = False
            // Reset IO Transceiver 1 and 2 Direction to LISN to Device
            CustomUserPortEnabled = false;
            UserPort1Direction = LISNUserPortDirection.FromLISN;
            UserPort2Direction = LISNUserPortDirection.FromLISN;
            Transceiver1Mode = LISNTransceiverMode.Disabled;
            Transceiver2Mode = LISNTransceiverMode.Disabled;
            UserPortLine = UserPortLine.None;
            ProtectiveEarthMode = LISNPEarth.Connect;
            HighPassFilterMode = false;
            // 0xFF is used only when the custom port is enabled. Here it is disabled, so
            // ProcessOutput writes the computed value, which is 0x1F for LISN type None.
            CustomOutput = 0xFF;
            Rf210dbBypassed = false;
            Rf2InputLED = false;
            // m_sync is restored before ProcessOutput, so the latch is rewritten only if its value
            // differs, unless the caller had sync on.
            m_sync = savedSync;
            ProcessOutput();
        }

        public void ProcessOutput()
        {
            // When the custom port is disabled, DetermineOutputValue also forces diagnostic mode
            // off and both port directions to FromLISN as a side effect.
            WriteOutput(((m_CustomUserPortEnabled == true) ? m_CustomOutput : DetermineOutputValue()));
        }

        private void WriteOutput(int arg)
        {
            // The current latch value is read back, and the new value is written only if it
            // differs or m_sync is set.
            int intValue = -1;
            UserPortWriteLatch.Get(ref intValue);

            if ((intValue != arg) || (m_sync))
            {
                UserPortWriteLatch.Set(arg);
                // Every write waits 5 ms. An extra 100 ms is added when a LISN type is selected
                // and the custom port is off, for example about 105 ms in total for a VPP LISN
                // write.
                SystemTimer.Tarry(0.005);  // ~5ms required by hardware
                if ((m_LISNType != LISNType.None) && (m_CustomUserPortEnabled == false))
                    SystemTimer.Tarry(0.1);    // ~100ms required by HW when LISN type is valid
            }
        }

        /// <summary>
        /// The result is a five-bit pattern. Bit 0x10 is cleared by high-pass mode (VPP LISN) or a
        /// connected protective earth (other types). In the low nibble, one bit is cleared per
        /// line: UP1 clears bit 0, UP2 bit 1, Cell bit 2 and Bluetooth bit 3. Example: a non-VPP
        /// type with Cell and earth connected gives 0x0B.
        /// </summary>
        private int DetermineOutputValue()
        {
            DiagnosticMode = false;
            UserPort1Direction = LISNUserPortDirection.FromLISN;
            UserPort2Direction = LISNUserPortDirection.FromLISN;

            if (m_LISNType == LISNType.None)
                return (byte)0x1F;

            // For this type, the protective earth mode is ignored and high-pass mode selects bit
            // 0x10. Cell and Bluetooth fall through to the no-line value.
            if (m_LISNType == LISNType.VPPLISN_50_UH)
            {
                // Output depends on the selected user port line and the highpass filter mode.
                switch (m_UserPortLine)
                {
                    case UserPortLine.UP1:
                        return (byte)((m_HighPassFilterMode == true) ? 0x0e : 0x1e);
                    case UserPortLine.UP2:
                        return (byte)((m_HighPassFilterMode == true) ? 0x0d : 0x1d);
                    case UserPortLine.None:
                    default:
                        return (byte)((m_HighPassFilterMode == true) ? 0x0f : 0x1f);
                }
            }

            // Output depends on the selected user port line and the protective earth mode.
            bool usePEarth = (m_ProtectiveEarthMode == LISNPEarth.Connect) ? true : false;
            // This branch applies to any LISN type other than None and VPPLISN_50_UH.
            switch (m_UserPortLine)
            {
                case UserPortLine.UP1:
                    return (byte)((usePEarth == true) ? 0x0e : 0x1e);
                case UserPortLine.UP2:
                    return (byte)((usePEarth == true) ? 0x0d : 0x1d);
                case UserPortLine.Cell:
                    return (byte)((usePEarth == true) ? 0x0b : 0x1b);
                case UserPortLine.Bluetooth:
                    return (byte)((usePEarth == true) ? 0x07 : 0x17);
                case UserPortLine.None:
                default:
                    return (byte)((usePEarth == true) ? 0x0f : 0x1f);
            }
        }

    }
}
