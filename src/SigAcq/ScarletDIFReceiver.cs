/*
 * Wraps one Scarlet DIF board: thirty public latches expose its FPGA, test, channel and
 * system-monitor registers, and a native IO session opened by name gives direct access to the
 * device. Bind must run first. It binds every latch, appends the hardware suffix to DriverName
 * and, unless hardware is simulated, tries to open the session, leaving it null if that fails. The
 * register properties read through their latch when it is assigned and bound, and otherwise return
 * the last value read, which is zero before any read. SetupReceiver stores the configuration,
 * GetData needs an open session, and the finalizer disposes that session.
 */
using System;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{


    public class ScarletDIFReceiver : LogicalMeasHW
    {

        /// <summary>
        /// Each latch must be assigned before Bind, which calls Bind on all thirty directly, while
        /// the properties below test for null first.
        /// </summary>
        public Latch ml_FPGA_Revision;
        public Latch ml_FPGA_Date_Code;
        public Latch ml_Test_Reg0;
        public Latch ml_Test_Reg1;
        public Latch ml_Test_Reg2;
        public Latch ml_Test_Reg3;
        public Latch ml_Test_Status0;
        public Latch ml_Test_Status1;
        public Latch ml_Test_Status2;
        public Latch ml_Test_Status3;
        public Latch ml_Test_LED_Select0;
        public Latch ml_Test_LED_Select1;
        public Latch ml_Test_LED_Select2;
        public Latch ml_Test_LED_Select3;
        public Latch ml_Test_Port_Select0;
        public Latch ml_Test_Port_Select1;
        public Latch ml_Test_Port_Select2;
        public Latch ml_Test_Port_Select3;
        public Latch ml_H2C_Channel_Identifier;
        public Latch ml_H2C_Channel_Control;
        public Latch ml_H2C_Channel_Status;
        public Latch ml_C2H_Channel_Identifier;
        public Latch ml_C2H_Channel_Control;
        public Latch ml_C2H_Channel_Status;
        public Latch ml_Sys_Mon_Reset;
        public Latch ml_Sys_Mon_DRP_Address;
        public Latch ml_Sys_Mon_DRP_Write_Data;
        public Latch ml_Sys_Mon_RW_Strobe;
        public Latch ml_Sys_Mon_DRP_Read_Data;
        public Latch ml_Sys_Mon_Alarms;

        /// <summary>
        /// Bind appends HardwareSuffix to this name and opens the IO session with the result.
        /// </summary>
        public string DriverName;

        /// <summary>
        /// Null until Bind opens it; it stays null for simulated hardware or when opening throws,
        /// and ValidHardware and GetData test it.
        /// </summary>
        private NativeWrapper.IOSession m_ScarletDIFIOSession;
        private SacqBaseConfig m_Config;

        /// <summary>
        /// Caches behind the register properties: each holds the last value read and stays zero
        /// until a bound latch is read.
        /// </summary>
        private UInt32 m_FPGARevision;
        private UInt32 m_FPGADateCode;
        private UInt32 m_H2CChannelID;
        private UInt32 m_H2CChannelControl;
        private UInt32 m_H2CChannelStatus;
        private UInt32 m_C2HChannelID;
        private UInt32 m_C2HChannelControl;
        private UInt32 m_C2HChannelStatus;

        /// <summary>
        /// Raw system-monitor reading used by ScarletDIFTemperature; kept between calls, so an
        /// unusable monitor gives the previous value again.
        /// </summary>
        private UInt32 m_temperatureReg;
        /// <summary>
        /// Temperature = reg × 501.37 / 65536 − 273.67; for example, a reading of 0x9000 (36864)
        /// gives 501.37 × 0.5625 − 273.67 ≈ 8.35.
        /// </summary>
        private const double c_TEMP_VOLTAGE_SENSITIVITY = 501.37;
        private const double c_TEMP_VOLTAGE_OFFSET = 0x10000;
        private const double c_KELVIN_TO_CELSIUS = 273.67;

        public ScarletDIFReceiver()
        {
        }

        /// <summary>
        /// The finalizer releases the native session if Bind opened one; no other member here
        /// disposes it.
        /// </summary>
        ~ScarletDIFReceiver()
        {
            if (m_ScarletDIFIOSession != null)
            {
                m_ScarletDIFIOSession.Dispose();
            }
        }

        public bool ValidHardware
        {
            // True only when Bind managed to open the session.
            get { return m_ScarletDIFIOSession != null; }
        }

        public UInt32 FPGARevision
        {
            get {
                // Reads the register only if the latch is assigned and bound, otherwise returns
                // the cached value; the other register properties follow the same pattern.
                if (ml_FPGA_Revision != null && ml_FPGA_Revision.Bound)
                {
                    ml_FPGA_Revision.Get(ref m_FPGARevision);
                }
                return m_FPGARevision; }
        }

        public UInt32 DateCode
        {
            get {
                if (ml_FPGA_Date_Code != null && ml_FPGA_Date_Code.Bound)
                {
                    ml_FPGA_Date_Code.Get(ref m_FPGADateCode);
                }
                return m_FPGADateCode;
            }
        }

        public UInt32 H2CChannelID
        {
            get
            {
                if (ml_H2C_Channel_Identifier != null && ml_H2C_Channel_Identifier.Bound)
                {
                    ml_H2C_Channel_Identifier.Get(ref m_H2CChannelID);
                }
                return m_H2CChannelID;
            }
        }

        public UInt32 H2CChannelControl
        {
            get
            {
                if (ml_H2C_Channel_Control != null && ml_H2C_Channel_Control.Bound)
                {
                    ml_H2C_Channel_Control.Get(ref m_H2CChannelControl);
                }
                return m_H2CChannelControl;
            }
        }

        public UInt32 H2CChannelStatus
        {
            get
            {
                if (ml_H2C_Channel_Status != null && ml_H2C_Channel_Status.Bound)
                {
                    ml_H2C_Channel_Status.Get(ref m_H2CChannelStatus);
                }
                return m_H2CChannelStatus;
            }
        }

        public UInt32 C2HChannelID
        {
            get
            {
                if (ml_C2H_Channel_Identifier != null && ml_C2H_Channel_Identifier.Bound)
                {
                    ml_C2H_Channel_Identifier.Get(ref m_C2HChannelID);
                }
                return m_C2HChannelID;
            }
        }

        public UInt32 C2HChannelControl
        {
            get
            {
                if (ml_C2H_Channel_Control != null && ml_C2H_Channel_Control.Bound)
                {
                    ml_C2H_Channel_Control.Get(ref m_C2HChannelControl);
                }
                return m_C2HChannelControl;
            }
        }

        public UInt32 C2HChannelStatus
        {
            get
            {
                if (ml_C2H_Channel_Status != null && ml_C2H_Channel_Status.Bound)
                {
                    ml_C2H_Channel_Status.Get(ref m_C2HChannelStatus);
                }
                return m_C2HChannelStatus;
            }
        }

        public double ScarletDIFTemperature
        {
            get
            {
                if (ml_Sys_Mon_DRP_Address != null && ml_Sys_Mon_DRP_Address.Bound &&
                    ml_Sys_Mon_DRP_Read_Data != null && ml_Sys_Mon_DRP_Read_Data.Bound &&
                    ml_Sys_Mon_RW_Strobe != null && ml_Sys_Mon_RW_Strobe.Bound)
                {
                    // Address, strobe and read happen in this order; all three latches must be
                    // assigned and bound, otherwise the cached raw value is converted again.
                    ml_Sys_Mon_DRP_Address.Set(0x00);
                    ml_Sys_Mon_RW_Strobe.Set(0);
                    ml_Sys_Mon_DRP_Read_Data.Get(ref m_temperatureReg);

                }
                // With a raw value of zero, as before any read, this gives −273.67.
                return c_TEMP_VOLTAGE_SENSITIVITY * m_temperatureReg / c_TEMP_VOLTAGE_OFFSET - c_KELVIN_TO_CELSIUS;
            }        
        }

        public override void Bind(HardwareManager hardwareManager)
        {

            ml_FPGA_Revision.Bind(hardwareManager);
            ml_FPGA_Date_Code.Bind(hardwareManager);
            ml_Test_Reg0.Bind(hardwareManager);
            ml_Test_Reg1.Bind(hardwareManager);
            ml_Test_Reg2.Bind(hardwareManager);
            ml_Test_Reg3.Bind(hardwareManager);
            ml_Test_Status0.Bind(hardwareManager);
            ml_Test_Status1.Bind(hardwareManager);
            ml_Test_Status2.Bind(hardwareManager);
            ml_Test_Status3.Bind(hardwareManager);
            ml_Test_LED_Select0.Bind(hardwareManager);
            ml_Test_LED_Select1.Bind(hardwareManager);
            ml_Test_LED_Select2.Bind(hardwareManager);
            ml_Test_LED_Select3.Bind(hardwareManager);
            ml_Test_Port_Select0.Bind(hardwareManager);
            ml_Test_Port_Select1.Bind(hardwareManager);
            ml_Test_Port_Select2.Bind(hardwareManager);
            ml_Test_Port_Select3.Bind(hardwareManager);
            ml_H2C_Channel_Identifier.Bind(hardwareManager);
            ml_H2C_Channel_Control.Bind(hardwareManager);
            ml_H2C_Channel_Status.Bind(hardwareManager);
            ml_C2H_Channel_Identifier.Bind(hardwareManager);
            ml_C2H_Channel_Control.Bind(hardwareManager);
            ml_C2H_Channel_Status.Bind(hardwareManager);
            ml_Sys_Mon_Reset.Bind(hardwareManager);
            ml_Sys_Mon_DRP_Address.Bind(hardwareManager);
            ml_Sys_Mon_DRP_Write_Data.Bind(hardwareManager);
            ml_Sys_Mon_RW_Strobe.Bind(hardwareManager);
            ml_Sys_Mon_DRP_Read_Data.Bind(hardwareManager);
            ml_Sys_Mon_Alarms.Bind(hardwareManager);

            // Cleared first so that a simulated or failed open leaves ValidHardware false.
            m_ScarletDIFIOSession = null;
            DriverName += HardwareSuffix;

            if (!SimulatedHardware)
            {
                try
                {
                    // Opens the device for reading and writing with shared read/write access; any
                    // exception is swallowed and the session left null.
                    m_ScarletDIFIOSession = new NativeWrapper.IOSession(DriverName, System.IO.FileAccess.ReadWrite,
                                                                      System.IO.FileShare.ReadWrite, true);
                }
                catch
                {
                    m_ScarletDIFIOSession = null;
                }
            }
        }

        public bool SetupReceiver(SacqBaseConfig config)
        {
            // Only stores the configuration and reports success; m_Config is not read by any
            // member shown here.
            m_Config = config;

            return true;
        }

        public void Stop()
        {
        }

        public bool GetData(SacqReceiverAdcChannelResult output, Int32 count, bool waitForCompletion, Agilent.Physics.AbortHandler abortHandler)
        {
            // Without an open session this returns false at once, before the abort event is
            // touched.
            if (m_ScarletDIFIOSession == null)
            {
                return false;
            }

            bool ret = false;

            try
            {
            }
            finally
            {
                // However the try block exits, a supplied abort handler has its abort event
                // released.
                if (abortHandler != null)
                {
                    abortHandler.releaseAbortEvent();
                }
            }

            return ret;
        }
    }
}
