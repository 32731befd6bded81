/*
 * Drives the receive side of a high-speed sample link through a set of hardware latches, where
 * each property wraps one latch with up to ten read or write attempts and logs a fatal report with
 * a Tarry(0.25) pause after each failure. Bind attaches every latch and looks up the ADC and
 * trigger-alignment objects by name. Init marks the hardware valid only when every latch is bound
 * and the ADC was found, and only then can Initialize select the data bus source, set the DSP
 * output mode and run alignment. ExecuteDataReceiverAlignment resets the receiver, starts hardware
 * alignment, polls status, reads debug registers and runs software checks, retrying up to ten
 * times. The bit, word and channel checks share one private Status object, which CheckStatusPort0
 * and CheckStatusPort1 fill with decoded status text and captured port bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Physics;
using HADS.SigAcq; 

namespace HADS
{
    /// <summary> This class is the HPE low-leve hardware interface for containing,
    ///           processing, and supplying high speed data samples from the
    ///           Analog Down Conversion (ADC) module.
    /// </summary>
    public class Aif255DataReceiver : LogicalMeasHW
    {
        //Data Receiver address map
        private const uint DATA_RX_CLR             = 0x00000000;
        /// <summary>
        /// Main control register values. Writing DATA_RX_CLR (zero) clears every control bit at
        /// once. ResetDataReceiver holds DATA_RX_RESET for Tarry(0.1) between two clear writes.
        /// </summary>
        private const uint DATA_RX_RESET           = 0x00000300;
        //Valid Bit Masks
        //Control Register
        private const uint DATA_RX_MAN_PORT_CTRL       = 0x00800000;
        /// <summary>
        /// The three manual align values share bit 0x40. Bit-align adds 0x10000 and word-align adds
        /// 0x20000, while channel-align is 0x40 alone. Each check writes 0 first and then one of
        /// these values into the main control register before reading back data.
        /// </summary>
        private const uint DATA_RX_MAN_BIT_ALIGN_CTRL  = 0x00010040;
        private const uint DATA_RX_BIT_ALIGN           = 0x00000002;
        private const uint DATA_RX_MAN_WORD_ALIGN_CTRL = 0x00020040;
        private const uint DATA_RX_WORD_ALIGN          = 0x00000004;
        private const uint DATA_RX_MAN_CHANNEL_ALIGN_CTRL  = 0x00000040;
        private const uint DATA_RX_CHANNEL_ALIGN           = 0x00000008;
        /// <summary>
        /// ExecuteDataReceiverAlignment writes this alone to start hardware alignment, then polls
        /// the done and busy bits of the main status register until done is set and busy is clear.
        /// </summary>
        private const uint DATA_RX_START_ALIGN         = 0x00000001;
        /// <summary>
        /// The monitor and descramble bits are changed by read-modify-write in DataEyeMonitoring
        /// and XorDescrambling, so the other bits in the control register keep their values.
        /// </summary>
        private const uint DATA_RX_ENABLE_MONITOR      = 0x00000010;
        private const uint DATA_RX_ENABLE_DESCRAMBLE   = 0x00000020;
        /// <summary>
        /// Step 4 of alignment writes this to the main control register and waits for completion
        /// before the main debug registers are read. The register is cleared again before any port
        /// is commanded.
        /// </summary>
        private const uint DATA_RX_READ_FIFO_DATA      = 0x00000080;
        /// <summary>
        /// Used as a poll count, not as a time. WaitForTaskCompletion polls up to this many times
        /// with Tarry(0.001) between polls.
        /// </summary>
        private const uint DATA_RX_WAIT_LIMIT          = 500; //Wait 500ms for a task to complete

        //Port 0 Control Register
        private const uint DATA_RX_PORT0_CLR                      = 0x00000000;
        /// <summary>
        /// ResetDataReceiver writes this to each port control register, pauses for Tarry(0.1), and
        /// then writes the port clear value.
        /// </summary>
        private const uint DATA_RX_PORT0_RESET                    = 0x00000800;
        private const uint DATA_RX_PORT0_READ_FIFO_DATA           = 0x00000080;
        private const uint DATA_RX_PORT0_WAIT_LIMIT               = 500; //Wait 500ms for a task to complete
        /// <summary>
        /// CAPTURE_ENABLE is SERDESDATA with bit 0x80 added (0x5000 | 0x80 = 0x5080), and 0x80 is
        /// the same bit as READ_FIFO_DATA. The checks write these two values in that order and then
        /// read the port status and debug registers.
        /// </summary>
        private const uint DATA_RX_PORT0_SERDESDATA               = 0x00005000;
        private const uint DATA_RX_PORT0_SERDESDATA_CAPTURE_ENABLE    = 0x00005080;

        //Port 1 Control Register
        private const uint DATA_RX_PORT1_CLR                      = 0x00000000;
        /// <summary>
        /// The port 1 values are the same numbers as port 0. They differ only in that they go to
        /// the separate port 1 control latch.
        /// </summary>
        private const uint DATA_RX_PORT1_RESET                    = 0x00000800;
        private const uint DATA_RX_PORT1_READ_FIFO_DATA           = 0x00000080;
        private const uint DATA_RX_PORT1_WAIT_LIMIT               = 500; //Wait 500ms for a task to complete
        private const uint DATA_RX_PORT1_SERDESDATA               = 0x00005000;
        private const uint DATA_RX_PORT1_SERDESDATA_CAPTURE_ENABLE    = 0x00005080;
        
        /// <summary>
        /// Scratch state shared by the align checks. It holds the last status word read from each
        /// port, per-port fail flags, per-port error text, and the 15 bytes unpacked from each
        /// port's four debug registers.
        /// </summary>
        private class Status
        {
            /// <summary>
            /// Status flag for Port 0
            /// </summary>
            public bool port0Fail;

            /// <summary>
            /// Status flag for Port 1
            /// </summary>
            public bool port1Fail;

            /// <summary>
            /// Error string for Port 0
            /// </summary>
            public string errorStringPort0;

            /// <summary>
            /// Error string for Port 1
            /// </summary>
            public string errorStringPort1; 
            
            /// <summary>
            /// Status code for Port 0
            /// </summary>
            public uint port0Status;

            /// <summary>
            /// Status code for Port 1
            /// </summary>
            public uint port1Status; 
            
            /// <summary>
            /// Expected target value of data port 0x2A15002A15
            /// </summary>
            public int[][] iTargetData = new int[2][];
            
            /// <summary>
            /// Data read from Port 0
            /// </summary>
            public int[] port0Data = new int[15];
            
            /// <summary>
            /// Data read from Port 1
            /// </summary>
            public int[] port1Data = new int[15];

            /// <summary>
            /// Fills the two 15-entry rows of expected bytes. CheckBitAlign compares port 0's
            /// captured bytes against whichever row TargetSelect0 picks.
            /// </summary>
            public Status()
            {
                iTargetData[0] = new int[] { 0x2A, 0x15, 0x2A, 0x15, 0x2A, 0x15, 0x2A, 0x15, 0x2A, 0x15, 0x2A, 0x15, 0x2A, 0x15, 0x15 };
                iTargetData[1] = new int[] { 0x15, 0x2A, 0x15, 0x2A, 0x15, 0x2A, 0x15, 0x2A, 0x15, 0x2A, 0x15, 0x2A, 0x15, 0x2A, 0x2A };
            }

            /// <summary>
            /// Only the port 0 buffer and row 0 of iTargetData are read here. i must lie in 0–14,
            /// the length of both arrays, or the index throws IndexOutOfRangeException.
            /// </summary>
            public bool CheckData(int port, int i)
            {
                bool retVal = true;
                if (port == 0)
                {
                    if (port0Data[i] != iTargetData[0][i])
                    {
                        retVal = false;
                    }
                }
                return retVal;
            }

            /// <summary>
            /// Picks the row from the first captured byte only. The result is 1 when port0Data[0]
            /// equals row 1's first entry and 0 otherwise. It is therefore always a valid row
            /// index, even when the capture matches neither row.
            /// </summary>
            public int TargetSelect0()
            {
                if (port0Data[0] == iTargetData[1][0])
                {
                    return 1;
                }
                return 0;
            }

            /// <summary>
            /// Same selection as TargetSelect0, applied to byte 0 of the port 1 capture.
            /// </summary>
            public int TargetSelect1()
            {
                if (port1Data[0] == iTargetData[1][0])
                {
                    return 1;
                }
                return 0;
            }


        }
        
        /// <summary>
        /// A single instance lives as long as the receiver. Its fail flags are only ever set true
        /// and its error strings only appended to, so GetErrorString reports text from every status
        /// decode and check since construction, success lines included.
        /// </summary>
        private Status m_CurrentStatus = new Status(); 

        //Data Receiver DSP Output Settings
        private const ushort DSP_OUT_DOWNSAMPLE_FILTER = 0;
        /// <summary>
        /// Raw codes written to the DspControl latch by ConfigureDspOutput, one for each
        /// DspOutputSettings case handled there.
        /// </summary>
        private const ushort DSP_OUT_DOWNSAMPLE        = 1;
        private const ushort DSP_OUT_RAMP              = 2;
        private const ushort DSP_OUT_BURST_FULLRATE    = 3;
        private const ushort DSP_OUT_TWO_CHANNELS      = 4;
        private const ushort DSP_OUT_REPLICATE_CHANNEL = 5;
        private const ushort DSP_OUT_SWAP_CHANNELS     = 6;
        private const ushort DSP_OUT_CHAN1_ONLY        = 7;
        private const ushort DSP_OUT_DATALINK_RAMP     = 8;
        private const ushort DSP_OUT_PRBS              = 9;
        private const ushort DSP_OUT_SWAP_PRBS         = 10;
        private const ushort DSP_OUT_STAGE1_FILTER     = 11;
        private const ushort DSP_OUT_STAGE2_FILTER     = 12;

        //Data Bus Sources
        private const byte DATA_BUS_SRC_DATA_RCVR      = 1;
        /// <summary>
        /// Codes written to DataBusControl by SetDataBusSource. The numeric order does not follow
        /// the constant order: data receiver is 1, simple arb is 0, and the two via-memory sources
        /// are 2 and 3.
        /// </summary>
        private const byte DATA_BUS_SRC_SIMPLE_ARB     = 0;
        private const byte DATA_BUS_SRC_SIMPLE_ARB_VIA_MEMORY     = 2;
        private const byte DATA_BUS_SRC_DATA_RCVR_VIA_MEMORY      = 3; //Not implemented in hardware

        //Task Cofirming bit masks
        private const ushort DATA_RX_BUSY              = 0x0002;
        private const ushort DATA_RX_DONE              = 0x0001;
        /// <summary>
        /// Main status polling masks both bits and requires the result to equal DONE alone. A
        /// status with DONE and BUSY both set therefore still counts as unfinished.
        /// </summary>
        private const ushort DATA_RX_BUSY_AND_DONE     = 0x0003;

        /// <summary>
        /// Port polling tests only the DONE bit, so a port counts as finished whenever bit 0 of its
        /// status is set, whatever bit 1 holds.
        /// </summary>
        private const ushort DATA_RX_PORT0_BUSY        = 0x0002;
        private const ushort DATA_RX_PORT0_DONE        = 0x0001;

        private const ushort DATA_RX_PORT1_BUSY        = 0x0002;
        private const ushort DATA_RX_PORT1_DONE        = 0x0001;
        
        /// <summary> DataBusControl is used to select the data
        ///           source sent to the Data Conversion Module.
        /// </summary>
        public Latch ml_DataBusControl;

        /// <summary>
        /// The constructor does not assign any latch field. Bind and the setters dereference them
        /// directly, so every latch field must hold an object before Bind runs.
        /// </summary>
        public Latch ml_DspControl;

        public Latch ml_DspMarkerEn;

        /// <summary>
        /// The main receiver block has one control latch, one status latch and six debug latches.
        /// GetDebugData reads the debug latches in order 0 to 5, and ReadDataRxDebug splits each
        /// one into 16-bit halves.
        /// </summary>
        public Latch ml_DataRxControl;
        public Latch ml_DataRxStatus;
        public Latch ml_DataRxDebug0;
        public Latch ml_DataRxDebug1;
        public Latch ml_DataRxDebug2;
        public Latch ml_DataRxDebug3;
        public Latch ml_DataRxDebug4;
        public Latch ml_DataRxDebug5;

        /// <summary>
        /// Per-port latches. CheckStatusPort0 and CheckStatusPort1 unpack the four debug registers
        /// into 15 capture bytes. ExecuteDataReceiverAlignment treats a zero word in any of them as
        /// an invalid tap value.
        /// </summary>
        public Latch ml_DataRxPort0Control;
        public Latch ml_DataRxPort0Status;
        public Latch ml_DataRxPort0Debug0;
        public Latch ml_DataRxPort0Debug1;
        public Latch ml_DataRxPort0Debug2;
        public Latch ml_DataRxPort0Debug3;

        public Latch ml_DataRxPort1Control;
        public Latch ml_DataRxPort1Status;
        public Latch ml_DataRxPort1Debug0;
        public Latch ml_DataRxPort1Debug1;
        public Latch ml_DataRxPort1Debug2;
        public Latch ml_DataRxPort1Debug3;

        /// <summary>
        /// The memory size latch is written by SetDspSampleSize at five units per 48-sample word.
        /// Capture and playback are single on/off values.
        /// </summary>
        public Latch ml_DspMemorySize;
        public Latch ml_DspMemoryCapture;
        public Latch ml_DspMemoryPlayBack;

        public Latch ml_DspFullRatePathReset;

        public Latch ml_MarkDelay;
        public Latch ml_MarkSelect;
        public Latch ml_MarkDelayDelta;
        public Latch ml_MarkDataNowAction;
        public Latch ml_MarkAlignAction;
        
        /// <summary>
        /// Bind sets this with an as-cast, so an unknown name or an object of another type leaves
        /// it null. Init requires it, and XorDescrambling dereferences it without a check.
        /// </summary>
        private ManzanitaAdc                            m_ManzanitaAdc;
        /// <summary>
        /// Optional. Init does not test it, and ConfigureDspOutput checks it for null before
        /// touching InSync.
        /// </summary>
        private FeldsparWBDIFDualTriggerTimeAlign       m_TriggerTimeAlign;

        /// <summary>
        /// Set true only by Init, when every latch is non-null and bound and the ADC was found.
        /// Initialize refuses to touch the hardware while this is false.
        /// </summary>
        private bool m_ValidHardware;
        /// <summary>
        /// True only while the most recent Initialize call completed alignment. Initialize clears
        /// it at the start of every call.
        /// </summary>
        private bool m_Initialized;

        /// <summary>
        /// Both flags start false. Bind, Init and Initialize must run in that order before the
        /// receiver reports itself initialized.
        /// </summary>
        public Aif255DataReceiver()
            : base()
        {  
            m_ValidHardware = false;
            m_Initialized = false;
        }

        /// <summary>
        /// Reflects the last Initialize call. Init alone does not change it.
        /// </summary>
        public bool Initialized
        {
            get
            {
                return m_Initialized;
            }
        }

        /// <summary> Sets the source of the HPE DSP data receiver module.
        /// </summary>
        public byte DataBusControl
        {
            // Writes the raw source code with up to ten attempts. Each failed write logs a fatal
            // report and pauses Tarry(0.25) before the next try. The loop ends after the tenth
            // attempt whatever the outcome. Every setter below follows this same pattern.
            set
            {
                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataBusControl.Set(value))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::set_DataBusControl() - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary> Sets the DSP output
        /// </summary>
        public ushort DspControl
        {
            // Takes one of the DSP_OUT codes. ConfigureDspOutput is the path that also keeps the
            // trigger aligner's InSync flag consistent with the chosen mode.
            set
            {
                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DspControl.Set(value))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::set_DspControl() - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary> Sets or Gets the DSP marker enable
        /// </summary>
        public bool DspMarkerEn
        {
            // The latch holds the inverse value: a stored 0 reads back as true and any nonzero
            // value as false. Unlike the other getters, the query is tried only once. On failure
            // the error is logged and the value in data, which starts at 0, is returned.
            get
            {
                byte data = 0;

                if (!ml_DspMarkerEn.Get(ref data))
                {
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DspMarkerEn() - Latch query failed");
                }

                return (data == 0) ? true : false;
            }
            set
            {
                // true is written as 0x00 and false as 0x01, matching the inversion in the getter.
                byte data = (byte)((value == true) ? 0x00 : 0x01);

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DspMarkerEn.Set(data))
                    {
                        break;
                    }

                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::set_DspMarkerEn() - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary> Enable / disable the XOR descrambling.  Setting this bit to true will
        ///           configure the ADC for unique services modes.
        /// </summary>
        public bool XorDescrambling
        {
            // Read-modify-write of the main control register, so only the descramble bit changes.
            // The ADC's scramble enable is set to the same state and synchronized before the
            // receiver register is written back. If every read attempt fails, the change is
            // applied to whatever data then holds.
            set
            {
                uint data = 0;

                //Read current state of control register.
                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxControl.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::set_DataRxControl() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                //Set scrambling flag
                if (value)
                {
                    data |= DATA_RX_ENABLE_DESCRAMBLE;                    
                    // Both ends get the same setting: the ADC scramble register is asserted On
                    // here and Off in the else branch.
                    m_ManzanitaAdc.DataScrambleRegister.ScrambleEn.Assert = Manzanita.Enable.On;
                }
                else
                {
                    data &= ~DATA_RX_ENABLE_DESCRAMBLE;
                    m_ManzanitaAdc.DataScrambleRegister.ScrambleEn.Assert = Manzanita.Enable.Off;
                }
                // Synchronize is called after either branch, so the ADC register update always
                // happens before the write-back loop below.
                m_ManzanitaAdc.DataScrambleRegister.Synchronize(false);

                //Write the updated control register.
                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxControl.Set(data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::set_DataRxControl() - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary> Enable / disable data eye monitoring
        /// </summary>
        public bool DataEyeMonitoring
        {
            // Same read-modify-write as XorDescrambling, but it touches only bit 0x10 and no ADC
            // register. If every read fails, the bit change is applied to whatever data then
            // holds.
            set
            {
                uint data = 0;

                //Read current state of control register.
                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxControl.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::set_DataRxControl() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                //Set eye monitoring flag
                if (value)
                {
                    data |= DATA_RX_ENABLE_MONITOR;
                }
                else
                {
                    data &= ~DATA_RX_ENABLE_MONITOR;
                }

                //Write the updated control register.
                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxControl.Set(data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::set_DataRxControl() - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

            }
        }

        /// <summary> Writes the data receiver control register.  This register is used to
        ///           enable/disable descrambling and activate certain control tasks
        /// </summary>
        public uint DataRxControl
        {
            // Overwrites the whole main control register. Many sequences below write 0 first and
            // then a single value, so only that value's bits are active. XorDescrambling and
            // DataEyeMonitoring are the paths that change one bit while keeping the rest.
            set
            {
                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxControl.Set(value))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::set_DataRxControl() - Latch write failed");

                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary> Read the  data receiver status register.  This register is used to
        ///           determine if various control tasks within the data receiver block
        ///           are completed.
        /// </summary>
        public ushort DataRxStatus
        {
            // Bits 0 and 1 are the done and busy flags polled by WaitForTaskCompletion.
            // GetReceiverAlignStatus decodes bit 15 as a timeout and bits 2–14 as an error code.
            get
            {
                ushort data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxStatus.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxStatus() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }
        
        /// <summary> Read Data Receiver Debug Register 0
        ///           This register is used during intialization and calibration
        ///           functions to find errors.
        /// </summary>
        public uint DataRxDebug0
        {
            // Same ten-attempt read as DataRxStatus. ReadDataRxDebug splits this value into
            // indexes 0 and 1, and GetDebugData lists it first for the main block.
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxDebug0.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxDebug0() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }
        
        /// <summary> Reads data receiver debug register 1
        ///           This register is used during intialization and calibration
        ///           functions to find errors.
        /// </summary>
        public uint DataRxDebug1
        {
            // ReadDataRxDebug places this register's low half at index 2 and its high half at
            // index 3.
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxDebug1.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxDebug1() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }
        
        /// <summary> Reads data receiver debug register 2
        ///           This register is used during intialization and calibration
        ///           functions to find errors.
        /// </summary>
        public uint DataRxDebug2
        {
            // ReadDataRxDebug places this register's halves at indexes 4 and 5.
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxDebug2.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxDebug2() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }
        
        /// <summary> Reads data receiver debug register 3
        ///           This register is used during intialization and calibration
        ///           functions to find errors.
        /// </summary>
        public uint DataRxDebug3
        {
            // ReadDataRxDebug places this register's halves at indexes 6 and 7.
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxDebug3.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxDebug3() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }
        
        /// <summary> Reads data receiver debug register 4
        ///           This register is used during intialization and calibration
        ///           functions to find errors.
        /// </summary>
        public uint DataRxDebug4
        {
            // ReadDataRxDebug places this register's halves at indexes 8 and 9.
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxDebug4.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxDebug4() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }

        /// <summary> Reads data receiver debug register 5
        ///           This register is used during intialization and calibration
        ///           functions to find errors.
        /// </summary>
        public uint DataRxDebug5
        {
            // Supplies indexes 10 and 11 in ReadDataRxDebug, the last pair the channel check
            // compares.
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxDebug5.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxDebug5() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }

        /// <summary> Writes the data receiver Port 0 control register.  This register is used to
        ///           kick off various port functions.
        /// </summary>
        public uint DataRxPort0Control
        {
            // Takes raw port command values such as SERDESDATA, CAPTURE_ENABLE, READ_FIFO_DATA,
            // RESET or 0. Nothing here checks the main control register's state.
            set
            {
                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxPort0Control.Set(value))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::set_DataRxPort0Control() - Latch write failed");

                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary> Read the data receiver Port 0 status register.  This register is
        ///           used to determine if port tasks have completed
        /// </summary>
        public ushort DataRxPort0Status
        {
            // Bits 8–11 are error flags and bits 2–7 an error code, decoded by CheckStatusPort0
            // and CheckPortStatus. Bit 0 is the done flag that WaitForTaskCompletion polls.
            get
            {
                ushort data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxPort0Status.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxPort0Status() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }

        /// <summary> Reads Port 0 Debug Register 0
        ///           This register is used during intialization and calibration
        ///           functions to find errors.
        /// </summary>
        public uint DataRxPort0Debug0
        {
            // CheckStatusPort0 unpacks this register into capture bytes 0–3, lowest byte first.
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxPort0Debug0.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxPort0Debug0() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }
        
        /// <summary> Reads Port 0 Debug Register 1
        ///           This register is used during intialization and calibration
        ///           functions to find errors.
        /// </summary>
        public uint DataRxPort0Debug1
        {
            // CheckStatusPort0 unpacks this register into capture bytes 4–7, lowest byte first.
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxPort0Debug1.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxPort0Debug1() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }
        
        /// <summary> Reads Port 0 Debug Register 2
        ///           This register is used during intialization and calibration
        ///           functions to find errors.
        /// </summary>
        public uint DataRxPort0Debug2
        {
            // CheckStatusPort0 unpacks this register into capture bytes 8–11, lowest byte first.
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxPort0Debug2.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxPort0Debug2() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }
        
        /// <summary> Reads Port 0 Debug Register 3
        ///           This register is used during intialization and calibration
        ///           functions to find errors.
        /// </summary>
        public uint DataRxPort0Debug3
        {
            // Only the low three bytes are used, as capture bytes 12–14. The top byte is not
            // stored.
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxPort0Debug3.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxPort0Debug3() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }

        /// <summary> Writes the data receiver Port 1 control register.  This register is used to
        ///           kick off various port functions.
        /// </summary>
        public uint DataRxPort1Control
        {
            // Same command values as port 0, sent to the port 1 latch. RunAlignChecks writes 0
            // here when it restores normal operation.
            set
            {
                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxPort1Control.Set(value))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::set_DataRxPort1Control() - Latch write failed");

                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary> Read the data receiver Port 1 status register.  This register is
        ///           used to determine if port tasks have completed
        /// </summary>
        public ushort DataRxPort1Status
        {
            // Same bit layout as the port 0 status register. It is decoded by CheckStatusPort1 and
            // CheckPortStatus and polled for its done bit.
            get
            {
                ushort data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxPort1Status.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxPort1Status() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }

        /// <summary> Reads Port 1 Debug Register 0
        ///           This register is used during intialization and calibration
        ///           functions to find errors.
        /// </summary>
        public uint DataRxPort1Debug0
        {
            // Port 1's four debug registers map to capture bytes the same way as port 0's: 0–3,
            // 4–7, 8–11 and 12–14.
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxPort1Debug0.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxPort1Debug0() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }
        
        /// <summary> Reads Port 1 Debug Register 1
        ///           This register is used during intialization and calibration
        ///           functions to find errors.
        /// </summary>
        public uint DataRxPort1Debug1
        {
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxPort1Debug1.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxPort1Debug1() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }

        /// <summary> Reads Port 1 Debug Register 2
        ///           This register is used during intialization and calibration
        ///           functions to find errors.
        /// </summary>
        public uint DataRxPort1Debug2
        {
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxPort1Debug2.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxPort1Debug2() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }
        
        /// <summary> Reads Port 1 Debug Register 3
        ///           This register is used during intialization and calibration
        ///           functions to find errors.
        /// </summary>
        public uint DataRxPort1Debug3
        {
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DataRxPort1Debug3.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::get_DataRxPort1Debug3() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
        }

        /// <summary> Sets the size of the DSP buffer.  The buffer size must be 
        ///           set according to frequency span to ensure no data 
        ///           is lost to the 100 MHz down conversion filter.
        /// </summary>
        public uint DspMemorySize
        {
            // Returns the raw latch value in memory units, not samples. After SetDspSampleSize it
            // holds five times the number of 48-sample words.
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DspMemorySize.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver:get_DspMemorySize - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
            // Writes the value unchanged. Example: SetDspSampleSize writes 15 here for a
            // 100-sample request, which is 3 words times 5.
            set
            {
                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DspMemorySize.Set(value))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::set_DspMemorySize - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary> Enables or disables capturing data to memory.  Only data
        ///           from the DspDownsample or the DspOutRamp module may be 
        ///           captured.
        /// </summary>
        public bool DspMemoryCapture
        {
            // Only a raw value of exactly 1 reads as true. 0 or any other value reads as false.
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DspMemoryCapture.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver:get_DspMemoryCapture - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return (data == 1 ? true : false);
            }
            set
            {
                uint data = (value == true) ? (uint)1 : (uint)0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DspMemoryCapture.Set(data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver:set_DspMemoryCapture - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary> Enables or disables reading data from memory.
        /// </summary>
        public bool DspMemoryPlayback
        {
            // Same exact-1 rule as DspMemoryCapture: a raw 1 reads true and everything else false.
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DspMemoryPlayBack.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver:get_DspMemoryPlayBack - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return (data == 1 ? true : false);
            }
            set
            {
                uint data = (value == true) ? (uint)1 : (uint)0;
                
                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DspMemoryPlayBack.Set(data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver:set_DspMemoryPlayBack - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary> Gets / Sets the maximum DSP sample size.
        /// </summary>
        public uint MaxDspSampleSize
        {
            // A plain stored value with no hardware behind it. It defaults to 0 and
            // SetDspSampleSize clamps every request to it, so it must be set before any sizing
            // call or every size becomes 0.
            get;
            set;
        }

        /// <summary>
        /// Stored only. RunAlignChecks copies it into XorDescrambling when it restores normal
        /// operation, so setting it alone changes no hardware.
        /// </summary>
        public bool ManzanitaXorScramblingMode
        {
            get;
            set;
        }

        /// <summary> Used to set / get the status of the Manzanita data eye monitoring 
        ///           for the data receiver blocks within aif255.   When true the
        ///           data eye monitoring will track the manzanita ADC data eye monitor.
        ///           Otherwise, it will try to find the data eye optimal tap setting.
        /// </summary>
        public bool ReceiverTrackManzanitaPort
        {
            // Stored only. RunAlignChecks writes it to DataEyeMonitoring after the checks, so
            // setting it alone changes no hardware.
            get;
            set;
        }

        /// <summary> Full Rate Signal path reset when reading from memory.
        /// </summary>
        public bool DspFullRatePathReset
        {
            // Reads true only when the raw latch value is exactly 1.
            get
            {
                uint data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DspFullRatePathReset.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver:get_DspFullRatePathReset - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return (data == 1 ? true : false);
            }
            set
            {
                // true is written as 1 and false as 0, and the latch keeps that value until the
                // next write.
                uint data = (value == true) ? (uint)1 : (uint)0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_DspFullRatePathReset.Set(data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver:set_DspFullRatePathReset - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary> Marker delay
        /// </summary>
        public byte MarkerDelay
        {
            // Passes the byte through unchanged in both directions, with the same ten-attempt
            // retry on read and write.
            get
            {
                byte data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_MarkDelay.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver:get_MarkerDelay - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
            set
            {
                for (int i = 0; i < 10; ++i)
                {
                    if (ml_MarkDelay.Set(value))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver:set_MarkerDelay - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary> Marker numbers that MarkerSelect takes (the value is the marker's number).
        /// </summary>
        public enum MarkerNumber : byte
        {
            Marker4 = 4,
            Marker5 = 5
        }

        /// <summary> Marker select
        /// </summary>
        public byte MarkerSelect
        {
            // Takes a raw byte, so a MarkerNumber value must be cast. No range check is made, and
            // any byte is written as given.
            get
            {
                byte data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_MarkSelect.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver:get_MarkerSelect - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
            set
            {
                for (int i = 0; i < 10; ++i)
                {
                    if (ml_MarkSelect.Set(value))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver:set_MarkerSelect - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary> Marker Delay Delta
        /// </summary>
        public byte MarkerDelayDelta
        {
            // Raw byte passed through unchanged, with no range check on write.
            get
            {
                byte data = 0;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_MarkDelayDelta.Get(ref data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver:get_MarkerDelayDelta - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return data;
            }
            set
            {
                for (int i = 0; i < 10; ++i)
                {
                    if (ml_MarkDelayDelta.Set(value))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver:set_MarkerDelayDelta - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary> Initiate marker action now
        /// </summary>
        public bool MarkerDataNowAction
        {
            set
            {
                // Write-only: true writes 1 and false writes 0. Nothing here writes 0 back after a
                // 1, so the caller decides when the action bit is cleared.
                byte data = (value == true) ? (byte)0x01 : (byte)0x00;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_MarkDataNowAction.Set(data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver:set_MarkerDataNowAction - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary> Initiate marker align action
        /// </summary>
        public bool MarkerAlignAction
        {
            set
            {
                // Write-only, with the same 1/0 encoding as MarkerDataNowAction. The bit stays set
                // until a caller writes false.
                byte data = (value == true) ? (byte)0x01 : (byte)0x00;

                for (int i = 0; i < 10; ++i)
                {
                    if (ml_MarkAlignAction.Set(data))
                    {
                        break;
                    }
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver:set_MarkerAlignAction - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }


        /// <summary> Binds all aif255 modules.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Each latch is bound to the hardware manager before the two lookups by name. No latch
            // field is checked for null here.
            ml_DataBusControl.Bind(hwMgr);

            ml_DspControl.Bind(hwMgr);
            ml_DspMarkerEn.Bind(hwMgr);

            ml_DataRxControl.Bind(hwMgr);
            ml_DataRxStatus.Bind(hwMgr);
            ml_DataRxDebug0.Bind(hwMgr);
            ml_DataRxDebug1.Bind(hwMgr);
            ml_DataRxDebug2.Bind(hwMgr);
            ml_DataRxDebug3.Bind(hwMgr);
            ml_DataRxDebug4.Bind(hwMgr);
            ml_DataRxDebug5.Bind(hwMgr);

            ml_DataRxPort0Control.Bind(hwMgr);
            ml_DataRxPort0Status.Bind(hwMgr);
            ml_DataRxPort0Debug0.Bind(hwMgr);
            ml_DataRxPort0Debug1.Bind(hwMgr);
            ml_DataRxPort0Debug2.Bind(hwMgr);
            ml_DataRxPort0Debug3.Bind(hwMgr);

            ml_DataRxPort1Control.Bind(hwMgr);
            ml_DataRxPort1Status.Bind(hwMgr);
            ml_DataRxPort1Debug0.Bind(hwMgr);
            ml_DataRxPort1Debug1.Bind(hwMgr);
            ml_DataRxPort1Debug2.Bind(hwMgr);
            ml_DataRxPort1Debug3.Bind(hwMgr);

            ml_DspMemorySize.Bind(hwMgr);
            ml_DspMemoryCapture.Bind(hwMgr);
            ml_DspMemoryPlayBack.Bind(hwMgr);

            ml_DspFullRatePathReset.Bind(hwMgr);

            ml_MarkDelay.Bind(hwMgr);
            ml_MarkSelect.Bind(hwMgr);
            ml_MarkDelayDelta.Bind(hwMgr);
            ml_MarkDataNowAction.Bind(hwMgr);
            ml_MarkAlignAction.Bind(hwMgr);

            // The as-casts leave a field null when the name is unknown or the object has another
            // type. Of the two, only m_ManzanitaAdc is demanded by Init.
            m_ManzanitaAdc      = hwMgr.GetHardware("ManzanitaAdc") as ManzanitaAdc;
            m_TriggerTimeAlign  = hwMgr.GetHardware("DualWbdifTriggerTimeAlign") as FeldsparWBDIFDualTriggerTimeAlign;
            
        }

        /// <summary> Initializes all aif255 modules.  Hardware must be bound
        ///           before init can be called.
        /// </summary>
        public override void Init()
        {
            // Validity needs every latch non-null and bound, plus the ADC. m_TriggerTimeAlign is
            // not part of the test. The && chain stops at the first failing term, and a failing
            // test leaves m_ValidHardware at its previous value rather than setting it false.
            if ((ml_DataBusControl != null) && ml_DataBusControl.Bound &&
                (ml_DspControl != null) && ml_DspControl.Bound &&
                (ml_DspMarkerEn != null) && ml_DspMarkerEn.Bound &&

                (ml_DataRxControl != null) && ml_DataRxControl.Bound &&
                (ml_DataRxStatus != null) && ml_DataRxStatus.Bound &&
                (ml_DataRxDebug0 != null) && ml_DataRxDebug0.Bound &&
                (ml_DataRxDebug1 != null) && ml_DataRxDebug1.Bound &&
                (ml_DataRxDebug2 != null) && ml_DataRxDebug2.Bound &&
                (ml_DataRxDebug3 != null) && ml_DataRxDebug3.Bound &&
                (ml_DataRxDebug4 != null) && ml_DataRxDebug4.Bound &&
                (ml_DataRxDebug5 != null) && ml_DataRxDebug5.Bound &&

                (ml_DataRxPort0Control != null) && ml_DataRxPort0Control.Bound &&
                (ml_DataRxPort0Status != null) && ml_DataRxPort0Status.Bound &&
                (ml_DataRxPort0Debug0 != null) && ml_DataRxPort0Debug0.Bound &&
                (ml_DataRxPort0Debug1 != null) && ml_DataRxPort0Debug1.Bound &&
                (ml_DataRxPort0Debug2 != null) && ml_DataRxPort0Debug2.Bound &&
                (ml_DataRxPort0Debug3 != null) && ml_DataRxPort0Debug3.Bound &&

                (ml_DataRxPort1Control != null) && ml_DataRxPort1Control.Bound &&
                (ml_DataRxPort1Status != null) && ml_DataRxPort1Status.Bound &&
                (ml_DataRxPort1Debug0 != null) && ml_DataRxPort1Debug0.Bound &&
                (ml_DataRxPort1Debug1 != null) && ml_DataRxPort1Debug1.Bound &&
                (ml_DataRxPort1Debug2 != null) && ml_DataRxPort1Debug2.Bound &&
                (ml_DataRxPort1Debug3 != null) && ml_DataRxPort1Debug3.Bound &&

                (ml_DspMemorySize != null) && ml_DspMemorySize.Bound &&
                (ml_DspMemoryCapture != null) && ml_DspMemoryCapture.Bound &&
                (ml_DspMemoryPlayBack != null) && ml_DspMemoryPlayBack.Bound &&

                (ml_DspFullRatePathReset != null) && ml_DspFullRatePathReset.Bound &&

                (ml_MarkDelay != null) && ml_MarkDelay.Bound &&
                (ml_MarkSelect != null) && ml_MarkSelect.Bound &&
                (ml_MarkDelayDelta != null) && ml_MarkDelayDelta.Bound &&
                (ml_MarkDataNowAction != null) && ml_MarkDataNowAction.Bound &&
                (ml_MarkAlignAction != null) && ml_MarkAlignAction.Bound && 
                
                (m_ManzanitaAdc != null))
            {
                m_ValidHardware = true;
            }
        }

        public void Initialize()
        {
            // Cleared first, so a repeated call that fails reports not initialized even after an
            // earlier success.
            m_Initialized = false;
           
            if (!m_ValidHardware)
            {
                insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::Initialize() - Initialization failed. Required hardware does not exist");
            }
            else
            {
                // Bus source and DSP output are set before alignment. DownsampleAndFilter also
                // sets InSync false on the trigger aligner when one was found.
                SetDataBusSource(DataBusSources.DataReceiver);  //!!Manzanita driver expects DataReceiver for this
                ConfigureDspOutput(DspOutputSettings.DownsampleAndFilter);

                // Becomes true only if one of up to ten alignment attempts passes every step. When
                // the hardware is invalid, both fatal messages are logged.
                if (ExecuteDataReceiverAlignment())
                {                    
                    m_Initialized = true;
                }
            }

            if (!m_Initialized)
            {
                insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::Initialize() - Initialization failed. One or more components failed to initialize");
            }
        }


        /// <summary>
        /// Runs the bit, word and channel checks in that order. Each returns true on failure, so
        /// the &amp;&amp; chain stops at the first failing check and the later ones do not run. The
        /// combined error text is reported only when a check fails. The finally block restores
        /// normal register state even if a check throws.
        /// </summary>
        public bool RunAlignChecks()
        {
            bool retVal = false;

            try
            {
                if ((!CheckBitAlign()) && (!CheckWordAlign()) && (!CheckChannelAlign()))
                {
                    retVal = true;
                }

                if (!retVal)
                {
                    insertError(ReportEnumType.GUI_FATAL, GetErrorString());
                }
            }
            finally
            {
                //Clear active registers to put back in normal mode
                DataRxPort1Control = 0;
                // Main control is cleared before descrambling and eye monitoring are reapplied.
                // Both setters read the control register and change a single bit, so writing 0
                // after them would undo what they set.
                DataRxControl = 0;
                XorDescrambling = ManzanitaXorScramblingMode;
                DataEyeMonitoring = ReceiverTrackManzanitaPort;
            }

            return retVal;
        }

        /// <summary>
        /// reg 0–5 selects DataRxDebug0 to DataRxDebug5. Any other value yields four zero bytes
        /// without reading hardware.
        /// </summary>
        private byte[] ReadDebugRegister(int reg)
        {
            uint regVal;
            switch (reg)
            {
                case 0: regVal = DataRxDebug0; break;
                case 1: regVal = DataRxDebug1; break;
                case 2: regVal = DataRxDebug2; break;
                case 3: regVal = DataRxDebug3; break;
                case 4: regVal = DataRxDebug4; break;
                case 5: regVal = DataRxDebug5; break;
                default: regVal = 0; break;
            }

            return ToByteArray(regVal);
        }

        /// <summary>
        /// Splits a 32-bit value little-endian: 0x11223344 becomes {0x44, 0x33, 0x22, 0x11}.
        /// </summary>
        private byte[] ToByteArray(uint arg)
        {
            byte[] buffer = new byte[4];
            byte mask = 0xFF;

            for (int i = 0; i < 4; i++)
            {
                buffer[i] = (byte)(arg & mask);
                arg >>= 8;
            }

            return buffer;
        }



        /// <summary>
        /// Rebuilds each main debug register as two 16-bit halves: register n's low half goes to
        /// index 2n and its high half to index 2n+1. Example: Debug0 = 0x00050003 gives index 0 = 3
        /// and index 1 = 5. The registers are read from 5 down to 0.
        /// </summary>
        private int[] ReadDataRxDebug()
        {
            int[] retVal = new int[12];

            //Port 0:
            byte[] temp = ReadDebugRegister(5);
            // temp[3] * 256 + temp[2] rebuilds the high 16 bits and temp[1] * 256 + temp[0] the
            // low 16 bits, so each entry lies in 0–65535.
            retVal[11] = temp[3] * 256 + temp[2];
            retVal[10] = temp[1] * 256 + temp[0];
            temp = ReadDebugRegister(4);
            retVal[9] = temp[3] * 256 + temp[2];
            retVal[8] = temp[1] * 256 + temp[0];
            temp = ReadDebugRegister(3);
            retVal[7] = temp[3] * 256 + temp[2];
            retVal[6] = temp[1] * 256 + temp[0];
            temp = ReadDebugRegister(2);
            retVal[5] = temp[3] * 256 + temp[2];
            retVal[4] = temp[1] * 256 + temp[0];
            temp = ReadDebugRegister(1);
            retVal[3] = temp[3] * 256 + temp[2];
            retVal[2] = temp[1] * 256 + temp[0];
            temp = ReadDebugRegister(0);
            retVal[1] = temp[3] * 256 + temp[2];
            retVal[0] = temp[1] * 256 + temp[0];

            return retVal;
        }

        /// <summary>
        /// Writes 0, word-align, 0 and then channel-align into main control, leaving the
        /// channel-align value set while the six main debug registers are read. A register whose
        /// two halves differ fails the check. The scan stops at the first such register and reports
        /// its even index (0, 2, ..., 10). Returns true on failure, and Reset runs before returning
        /// on both paths.
        /// </summary>
        private bool CheckChannelAlign()
        {
            bool bail = false;

            int[] dataDebugValues = new int[12];

            DataRxControl = 0;
            DataRxControl = DATA_RX_MAN_WORD_ALIGN_CTRL;
            DataRxControl = 0;
            DataRxControl = DATA_RX_MAN_CHANNEL_ALIGN_CTRL;
            dataDebugValues = ReadDataRxDebug();
            for (int di = 0; di < dataDebugValues.Length; di += 2)
            {
                // Example: Debug1 = 0x00070007 passes. Debug1 = 0x00070006 puts 6 at index 2 and 7
                // at index 3, so the check fails and index 2 is appended to the port 0 error text.
                if (dataDebugValues[di] != dataDebugValues[di + 1])
                {
                    m_CurrentStatus.errorStringPort0 += "ERROR: Channel Align Error Detected: " + di;
                    bail = true;
                    break;
                }
            }
            Reset();

            return bail;
        }


        /// <summary>
        /// Captures both ports five times and requires every one of each capture's 15 bytes to
        /// equal that port's byte 0. Unlike the bit and channel checks, it does not stop at the
        /// first difference. Every mismatching position in every round is appended, so a lasting
        /// fault can add up to 14 messages per port per round. Returns true on any mismatch.
        /// </summary>
        private bool CheckWordAlign()
        {
            bool bail = false;
            
            // Main control is cleared, set to manual word-align, and then replaced by the manual
            // port value before each capture below.
            DataRxControl = 0;
            DataRxControl = DATA_RX_MAN_WORD_ALIGN_CTRL;
            for (int i = 0; i < 5; ++i)
            {
                // Before each port capture, the port receives SERDESDATA and then the same value
                // with the 0x80 bit added. The status and debug registers are then read into
                // m_CurrentStatus by CheckStatusPort0 or CheckStatusPort1.
                DataRxControl = DATA_RX_MAN_PORT_CTRL;
                DataRxPort0Control = DATA_RX_PORT0_SERDESDATA; //= 0x05000;
                DataRxPort0Control = DATA_RX_PORT0_SERDESDATA_CAPTURE_ENABLE; //= 0x5080;
                //Check error status
                CheckStatusPort0();

                DataRxControl = DATA_RX_MAN_PORT_CTRL;
                DataRxPort1Control = DATA_RX_PORT1_SERDESDATA; //= 0x5000;
                DataRxPort1Control = DATA_RX_PORT1_SERDESDATA_CAPTURE_ENABLE; //= 0x5080;
                //Check error status
                CheckStatusPort1();

                //Look for differences in the Word Data for Port 0 and Port 1
                for (int di = 0; di < m_CurrentStatus.port0Data.Length; di++)
                {
                    // The comparison is against byte 0 of the same capture, not a fixed pattern,
                    // so fifteen equal bytes pass whatever their value.
                    if (m_CurrentStatus.port0Data[di] != m_CurrentStatus.port0Data[0]) //Assume words start aligned
                    {
                        m_CurrentStatus.errorStringPort0 += "ERROR: Port 0 Word Align Error Detected: " + di;
                        bail = true; 
                    }

                    if (m_CurrentStatus.port1Data[di] != m_CurrentStatus.port1Data[0]) //Assume words start aligned
                    {
                        m_CurrentStatus.errorStringPort1 += "ERROR: Port 0 Word Align Error Detected: " + di;
                        bail = true;
                    }
                }
            }
            Reset();

            return bail;
        }


        /// <summary>
        /// Captures one frame from each port and compares port 0 byte by byte with the target
        /// pattern selected from its first byte. The first mismatch ends the scan.
        /// </summary>
        private bool CheckBitAlign()
        {
            bool bail = false;

            // Main control goes 0, manual bit-align, then manual port control, so both port
            // captures below are taken with the manual port value in place.
            DataRxControl = 0;
            DataRxControl = DATA_RX_MAN_BIT_ALIGN_CTRL;
            DataRxControl = DATA_RX_MAN_PORT_CTRL;
            DataRxPort0Control = DATA_RX_PORT0_SERDESDATA;
            DataRxPort0Control = DATA_RX_PORT0_SERDESDATA_CAPTURE_ENABLE;
            //Check error status
            CheckStatusPort0();
            DataRxPort1Control = DATA_RX_PORT1_SERDESDATA;
            DataRxPort1Control = DATA_RX_PORT1_SERDESDATA_CAPTURE_ENABLE;
            //Check error status
            CheckStatusPort1();
            // The port 0 selection picks the target pattern used in the comparison below.
            int target0 = m_CurrentStatus.TargetSelect0();
            m_CurrentStatus.TargetSelect1();

            //Port 0 Data Bit Align Check
            for (int di = 0; di < m_CurrentStatus.port0Data.Length; di++)
            {
                // Example: if port0Data[0] equals row 1's first entry, target0 is 1 and all 15
                // bytes must match row 1. A first byte that matches neither row falls back to row
                // 0 and then fails at index 0.
                if (m_CurrentStatus.port0Data[di] != m_CurrentStatus.iTargetData[target0][di])
                {
                    m_CurrentStatus.errorStringPort0 += "ERROR: Port 0 Bit Align Error Detected in bit: " + di;
                    bail = true; //Exit the Function.  We already encountered a port 0 error.
                    break;
                }
                if (m_CurrentStatus.CheckData(1, di) == false)
                {
                    m_CurrentStatus.errorStringPort0 += "ERROR: Port 0 Bit Align Error Detected in bit: " + di;
                    bail = true;
                    break;
                }
            }
            // Reset runs on both the pass and the fail path, because break only leaves the loop.
            Reset();
            return bail;
        }

        /// <summary>
        /// Concatenates the port 0 text and then the port 1 text. Both include status decodes from
        /// every capture so far, because nothing clears them.
        /// </summary>
        public string GetErrorString()
        {
            return m_CurrentStatus.errorStringPort0 + m_CurrentStatus.errorStringPort1;
        }

        /// <summary>
        /// Briefly sets the channel-align value and then leaves main control at 0. Every check
        /// calls this last, so the next check and the RunAlignChecks cleanup begin from a cleared
        /// register.
        /// </summary>
        private void Reset()
        {
            //Word Align Setup
            DataRxControl = 0;
            DataRxControl = DATA_RX_MAN_CHANNEL_ALIGN_CTRL;
            DataRxControl = 0;
        }

        /// <summary>
        /// Decodes the port 1 status word and then unpacks its four debug registers into port1Data.
        /// Example: status 0x0A04 sets the tap-limit flag (0x800) and the bitslip flag (0x200) and
        /// gives error code 0x04 &gt;&gt; 2 = 1. Both flag lines and the pattern line are appended,
        /// and port1Fail becomes true.
        /// </summary>
        private void CheckStatusPort1()
        {
            m_CurrentStatus.port1Status = DataRxPort1Status;
            if ((m_CurrentStatus.port1Status & 0x00000800) == 0x00000800)
            {
                m_CurrentStatus.port1Fail = true;
                m_CurrentStatus.errorStringPort1 += " Port Error Tap Limit Reached: 1\r\n";
            }
            if ((m_CurrentStatus.port1Status & 0x00000400) == 0x00000400)
            {
                m_CurrentStatus.port1Fail = true;
                m_CurrentStatus.errorStringPort1 += " Port Error Tap set to Zero: 1 \r\n"  ;
            }
            if ((m_CurrentStatus.port1Status & 0x00000200) == 0x00000200)
            {
                m_CurrentStatus.port1Fail = true;
                m_CurrentStatus.errorStringPort1 += " Port Error Bitslip Limit Reached: 1 \r\n"  ;
            }
            if ((m_CurrentStatus.port1Status & 0x00000100) == 0x00000100)
            {
                m_CurrentStatus.port1Fail = true;
                m_CurrentStatus.errorStringPort1 += " Port Watchdog Timeout Occurred: 1 \r\n" ;
            }
            // Bits 2–7 form the code, so it ranges from 0 to 63. A code of 0 appends the success
            // line, 1–3 append named messages, and 4–63 append the undefined message. Unlike the
            // flag bits, the code never sets port1Fail.
            uint portErrCode = (m_CurrentStatus.port1Status & 0x000000FC) >> 2;
            int portErr = System.Convert.ToInt32(portErrCode);
            if (portErr == 1)
            {
                m_CurrentStatus.errorStringPort1 += "Stable bit align patter not found\r\n"  ;
            }
            else if (portErr == 2)
            {
                m_CurrentStatus.errorStringPort1 += "Eye Centering Error\r\n"  ;
            }
            else if (portErr == 3)
            {
                m_CurrentStatus.errorStringPort1 += "Monitor Tap Delay position Limit Reached\r\n"  ;
            }
            else if (portErr == 0)
            {
                m_CurrentStatus.errorStringPort1 += "No Error.  All is well.\r\n"  ;
            }
            else
            {
                m_CurrentStatus.errorStringPort1 += "Undefined Error Occurred.\r\n" ;
            }

            // Debug3 supplies bytes 12–14 from its low three bytes. Its top byte is dropped
            // because the capture array holds 15 entries.
            uint tPort1Data = DataRxPort1Debug3;
            m_CurrentStatus.port1Data[12] = System.Convert.ToInt32((byte)(tPort1Data & 0x000000FF));
            tPort1Data = tPort1Data >> 8;
            m_CurrentStatus.port1Data[13] = System.Convert.ToInt32((byte)(tPort1Data & 0x000000FF));
            tPort1Data = tPort1Data >> 8;
            m_CurrentStatus.port1Data[14] = System.Convert.ToInt32((byte)(tPort1Data & 0x000000FF));
            
            tPort1Data = DataRxPort1Debug2;
            m_CurrentStatus.port1Data[8] = System.Convert.ToInt32((byte)(tPort1Data & 0x000000FF));
            tPort1Data = tPort1Data >> 8;
            m_CurrentStatus.port1Data[9] = System.Convert.ToInt32((byte)(tPort1Data & 0x000000FF));
            tPort1Data = tPort1Data >> 8;
            m_CurrentStatus.port1Data[10] = System.Convert.ToInt32((byte)(tPort1Data & 0x000000FF));
            tPort1Data = tPort1Data >> 8;
            m_CurrentStatus.port1Data[11] = System.Convert.ToInt32((byte)(tPort1Data & 0x000000FF));

            tPort1Data = DataRxPort1Debug1;
            m_CurrentStatus.port1Data[4] = System.Convert.ToInt32((byte)(tPort1Data & 0x000000FF));
            tPort1Data = tPort1Data >> 8;
            m_CurrentStatus.port1Data[5] = System.Convert.ToInt32((byte)(tPort1Data & 0x000000FF));
            tPort1Data = tPort1Data >> 8;
            m_CurrentStatus.port1Data[6] = System.Convert.ToInt32((byte)(tPort1Data & 0x000000FF));
            tPort1Data = tPort1Data >> 8;
            m_CurrentStatus.port1Data[7] = System.Convert.ToInt32((byte)(tPort1Data & 0x000000FF));

            // Debug0 fills bytes 0–3 low byte first: 0x44332211 gives port1Data[0..3] = 0x11,
            // 0x22, 0x33, 0x44. Byte 0 is the value TargetSelect1 and the word check compare
            // against.
            tPort1Data = DataRxPort1Debug0;
            m_CurrentStatus.port1Data[0] = System.Convert.ToInt32((byte)(tPort1Data & 0x000000FF));
            tPort1Data = tPort1Data >> 8;
            m_CurrentStatus.port1Data[1] = System.Convert.ToInt32((byte)(tPort1Data & 0x000000FF));
            tPort1Data = tPort1Data >> 8;
            m_CurrentStatus.port1Data[2] = System.Convert.ToInt32((byte)(tPort1Data & 0x000000FF));
            tPort1Data = tPort1Data >> 8;
            m_CurrentStatus.port1Data[3] = System.Convert.ToInt32((byte)(tPort1Data & 0x000000FF));
        }


        /// <summary>
        /// Same decode and unpacking as CheckStatusPort1, applied to port 0 and appended to the
        /// port 0 text and flags.
        /// </summary>
        private void CheckStatusPort0()
        {
            //Check Port0 Status
            m_CurrentStatus.port0Status = DataRxPort0Status;
            if ((m_CurrentStatus.port0Status & 0x00000800) == 0x00000800)
            {
                m_CurrentStatus.port0Fail = true;
                m_CurrentStatus.errorStringPort0 += " Port Error Tap Limit Reached: 1\r\n";
            }
            if ((m_CurrentStatus.port0Status & 0x00000400) == 0x00000400)
            {
                m_CurrentStatus.port0Fail = true;
                m_CurrentStatus.errorStringPort0 += " Port Error Tap set to Zero: 1 \r\n" ;
            }
            if ((m_CurrentStatus.port0Status & 0x00000200) == 0x00000200)
            {
                m_CurrentStatus.port0Fail = true;
                m_CurrentStatus.errorStringPort0 += " Port Error Bitslip Limit Reached: 1 \r\n" ;
            }
            if ((m_CurrentStatus.port0Status & 0x00000100) == 0x00000100)
            {
                m_CurrentStatus.port0Fail = true;
                m_CurrentStatus.errorStringPort0 += " Port Watchdog Timeout Occurred: 1 \r\n"  ;
            }
            // The code range and branches are the same as for port 1. The one difference is that
            // code 0 appends only a line break instead of a success line.
            uint portErrCode = (m_CurrentStatus.port0Status & 0x000000FC) >> 2;
            int portErr = System.Convert.ToInt32(portErrCode);
            if (portErr == 1)
            {
                m_CurrentStatus.errorStringPort0 += "Stable bit align patter not found\r\n";
            }
            else if (portErr == 2)
            {
                m_CurrentStatus.errorStringPort0 += "Eye Centering Error\r\n";
            }
            else if (portErr == 3)
            {
                m_CurrentStatus.errorStringPort0 += "Monitor Tap Delay position Limit Reached\r\n";
            }
            else if (portErr == 0)
            {
                m_CurrentStatus.errorStringPort0 += "\r\n";
            }
            else
            {
                m_CurrentStatus.errorStringPort0 += "Undefined Error Occurred.\r\n"  ;
            }

            //Read Debug Registers
            uint tPort0Data = DataRxPort0Debug3;
            m_CurrentStatus.port0Data[12] = System.Convert.ToInt32((byte)(tPort0Data & 0x000000FF));
            tPort0Data = tPort0Data >> 8;
            m_CurrentStatus.port0Data[13] = System.Convert.ToInt32((byte)(tPort0Data & 0x000000FF));
            tPort0Data = tPort0Data >> 8;
            m_CurrentStatus.port0Data[14] = System.Convert.ToInt32((byte)(tPort0Data & 0x000000FF));

            tPort0Data = DataRxPort0Debug2;
            m_CurrentStatus.port0Data[8] = System.Convert.ToInt32((byte)(tPort0Data & 0x000000FF));
            tPort0Data = tPort0Data >> 8;
            m_CurrentStatus.port0Data[9] = System.Convert.ToInt32((byte)(tPort0Data & 0x000000FF));
            tPort0Data = tPort0Data >> 8;
            m_CurrentStatus.port0Data[10] = System.Convert.ToInt32((byte)(tPort0Data & 0x000000FF));
            tPort0Data = tPort0Data >> 8;
            m_CurrentStatus.port0Data[11] = System.Convert.ToInt32((byte)(tPort0Data & 0x000000FF));

            tPort0Data = DataRxPort0Debug1;
            m_CurrentStatus.port0Data[4] = System.Convert.ToInt32((byte)(tPort0Data & 0x000000FF));
            tPort0Data = tPort0Data >> 8;
            m_CurrentStatus.port0Data[5] = System.Convert.ToInt32((byte)(tPort0Data & 0x000000FF));
            tPort0Data = tPort0Data >> 8;
            m_CurrentStatus.port0Data[6] = System.Convert.ToInt32((byte)(tPort0Data & 0x000000FF));
            tPort0Data = tPort0Data >> 8;
            m_CurrentStatus.port0Data[7] = System.Convert.ToInt32((byte)(tPort0Data & 0x000000FF));

            // port0Data[0], taken from Debug0's low byte, decides which row TargetSelect0 picks in
            // CheckBitAlign.
            tPort0Data = DataRxPort0Debug0;
            m_CurrentStatus.port0Data[0] = System.Convert.ToInt32((byte)(tPort0Data & 0x000000FF));
            tPort0Data = tPort0Data >> 8;
            m_CurrentStatus.port0Data[1] = System.Convert.ToInt32((byte)(tPort0Data & 0x000000FF));
            tPort0Data = tPort0Data >> 8;
            m_CurrentStatus.port0Data[2] = System.Convert.ToInt32((byte)(tPort0Data & 0x000000FF));
            tPort0Data = tPort0Data >> 8;
            m_CurrentStatus.port0Data[3] = System.Convert.ToInt32((byte)(tPort0Data & 0x000000FF));
        }

        /// <summary>
        /// Turns descrambling off on both the receiver and the ADC and clears main control. It then
        /// resets port 0, port 1 and finally the main block. Each reset value is held for
        /// Tarry(0.1) before its clear value is written. The port resets run while main control
        /// holds DATA_RX_MAN_PORT_CTRL, and the last write leaves main control at 0.
        /// </summary>
        public void ResetDataReceiver()
        {
            // This setter also writes the ADC scramble register, so m_ManzanitaAdc must be
            // non-null before any reset.
            XorDescrambling = false;

            DataRxControl = DATA_RX_CLR;
            Agilent.Physics.Timing.SystemTimer.Tarry(0.1);

            //Port 0 Reset
            DataRxControl = DATA_RX_MAN_PORT_CTRL;   
            // The port reset is written only after the manual port value is in main control. The
            // main block's own reset comes after both ports are cleared.
            DataRxPort0Control = DATA_RX_PORT0_RESET;
            Agilent.Physics.Timing.SystemTimer.Tarry(0.1);
            DataRxPort0Control = DATA_RX_PORT0_CLR;

            //Port 1 Reset
            DataRxPort1Control = DATA_RX_PORT1_RESET;   
            Agilent.Physics.Timing.SystemTimer.Tarry(0.1);
            DataRxPort1Control = DATA_RX_PORT1_CLR;

            //Receive Block Reset
            DataRxControl = DATA_RX_CLR;
            Agilent.Physics.Timing.SystemTimer.Tarry(0.1);
            // The main reset value is held for Tarry(0.1) and then cleared, so the receiver leaves
            // this method with every control register at 0.
            DataRxControl = DATA_RX_RESET;
            Agilent.Physics.Timing.SystemTimer.Tarry(0.1);
            DataRxControl = DATA_RX_CLR;
        }

        /// <summary> This function checks a ports status register for an error
        ///           reporting any errors.  If the ports pass it returns true.
        /// </summary>
        /// <param name="portStatus"></param>
        /// <returns></returns>
        private bool CheckPortStatus(int portStatus)
        {
            // Uses the same bit layout as CheckStatusPort0/1 but reports through insertError.
            // Returns false when any of bits 8–11 is set or the code in bits 2–7 is nonzero. Every
            // condition is tested, so one status word can log several errors. Example: 0x0104 logs
            // both the watchdog timeout and the stable-pattern message.
            bool retVal = true;

            bool tapLimitReached = (portStatus & 0x0800) == 0x0800 ? true : false;
            bool tapZero = (portStatus & 0x0400) == 0x0400 ? true : false;
            bool bitSlipMaxReached = (portStatus & 0x200) == 0x200 ? true : false;
            bool timeout = (portStatus & 0x100) == 0x100 ? true : false;
            // For a ushort status widened to int, the code is 0–63. The > 3 branch covers 4–63 and
            // puts the number in the message.
            int errCode = (portStatus & 0x00FC) >> 2;

            //Port Error Tap Limit Reached
            if (tapLimitReached)
            {
                retVal = false;
                insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::CheckPortStatus() Port Error, Tap limit reached.");
            }

            //Port Error Tap Set To Zero
            if (tapZero)
            {
                retVal = false;
                insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::CheckPortStatus() Port Error, Tap set to zero.");
            }

            //Port Error Bitslip Limit Reached
            if (bitSlipMaxReached)
            {
                retVal = false;
                insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::CheckPortStatus() Port Error, Bitslip limit reached.");
            }

            //Port Watchdog Timeout Occurred
            if (timeout)
            {
                retVal = false;
                insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::CheckPortStatus() Port Error, Watchdog timeout error.");
            }

            //Port error code
            if (errCode == 1)
            {
                retVal = false;
                insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::CheckPortStatus() Port Error, Stable bit pattern not found.");
            }
            else if (errCode == 2)
            {
                retVal = false;
                insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::CheckPortStatus() Port Error, Eye centering error.");
            }
            else if (errCode == 3)
            {
                retVal = false;
                insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::CheckPortStatus() Port Error, Monitor tap limit error.");
            }
            else if (errCode > 3)
            {
                retVal = false;
                insertError(ReportEnumType.GUI_FATAL, String.Format("Aif255DataReceiver::CheckPortStatus() Port Error, Unknown error code - {0}", errCode));
            }

            return retVal;
        }

        /// <summary> This function queries the data receiver status register and eacc port
        ///           status register.  If any error is detected it reports the error and
        ///           pass false.
        /// </summary>
        /// <returns>True if there are no errors reported.</returns>
        private bool GetReceiverAlignStatus()
        {
            // Main status bit 15 is a timeout and bits 2–14 an error code (0–8191). The done and
            // busy bits 0–1 are masked out. Ports are checked only when the main block shows
            // neither. Example: 0x0003 goes on to the port checks, while 0x0008 reports code 2 and
            // skips them.
            bool retVal = true; //True until an error is detected.

            ushort dataRxStatus = DataRxStatus;

            bool timeout = (dataRxStatus & 0x8000) == 0x8000 ? true : false;
            int errCode = (dataRxStatus & 0x7FFC) >> 2;

            if (timeout)
            {
                insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::GetReceiverAlignStatus() DataRx timeout occured.");
                retVal = false;
            }
            else if (errCode != 0x00)
            {
                insertError(ReportEnumType.GUI_FATAL, String.Format("Aif255DataReceiver::GetReceiverAlignStatus() Data Rx Error Code: {0}", errCode));
                retVal = false;
            }
            else
            {
                //Check port 0 status
                if (!CheckPortStatus(DataRxPort0Status))
                {
                    // A port 0 failure does not skip the port 1 check below, so errors from both
                    // ports reach the log.
                    retVal = false;
                }

                //Check port 1 status
                if (!CheckPortStatus(DataRxPort1Status))
                {
                    retVal = false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Each attempt resets the receiver, runs hardware alignment, checks status, reads the main
        /// and both port debug registers, and runs RunAlignChecks. The do-while makes at most ten
        /// attempts, with retryCounter counting 10 down to 1, and stops at the first attempt with
        /// no failure. The result of the last attempt is returned, so false means all ten attempts
        /// failed.
        /// </summary>
        public bool ExecuteDataReceiverAlignment()
        {
            bool retVal;

            int retryCounter = 10;

            do
            {
                // retVal starts true on every attempt, so a failure in an earlier attempt does not
                // carry over into a later one.
                retVal = true;
                //Step 1 - Reset the data receiver
                ResetDataReceiver();

                //Step 2 - Start the alignment then wait for task completion
                DataRxControl = DATA_RX_START_ALIGN;
                // Main completion requires done set with busy clear within 500 polls of the main
                // status register.
                if (!WaitForTaskCompletion(DataReceiverModules.Main))
                {
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::ExecuteDataReceiverAlignment() - DataRx module failed to complete bit/channel/word alignment within 500ms time limit");
                    retVal = false; //Just log the issue..it can happen with A21 and higher filters enabled.
                }

                //Check to ensure the current DataRx port alignment status is not in error bail if it is.
                retVal = GetReceiverAlignStatus();
                if (!retVal)
                {
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::ExecuteDataReceiverAlignment() - DataRx module failed alignment.");

                }

                //Step 3 - Turn off the port alignment bit
                DataRxControl = DATA_RX_CLR;
                Agilent.Physics.Timing.SystemTimer.Tarry(0.1);

                //Step 4 - Turn on the port debug read enable bit then wait for task completion.
                DataRxControl = DATA_RX_READ_FIFO_DATA;
                // The read-FIFO command uses the same main completion poll. The six main debug
                // values are read after the wait, whether or not it succeeded.
                if (!WaitForTaskCompletion(DataReceiverModules.Main))
                {
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::ExecuteDataReceiverAlignment() - DataRx module failed to read FIFO data and dump to debug registers within 500ms time limit");
                    retVal = false;
                }
                GetDebugData(DataReceiverModules.Main);

                //Step 5 - Turn off the port debug read enable bit.
                DataRxControl = DATA_RX_CLR;
                Agilent.Physics.Timing.SystemTimer.Tarry(0.1);

                //Step 6 - Turn on the port alignment bit for all ports then wait for task completion.
                DataRxControl = DATA_RX_MAN_PORT_CTRL;

                //Port 0
                DataRxPort0Control = DATA_RX_PORT0_READ_FIFO_DATA;
                // Port polling looks only at bit 0 of the port status register.
                if (!WaitForTaskCompletion(DataReceiverModules.Port0))
                {
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::ExecuteDataReceiverAlignment() - DataRxPort0 module failed to read FIFO and dump to debug registers within 500ms time limit");
                    retVal = false;
                }

                // Four words per port. Each zero word marks the attempt failed and logs its own
                // warning, so one attempt can log up to four warnings per port.
                List<uint> port0Debug = GetDebugData(DataReceiverModules.Port0);

                //Ensure a valid tap value was selected, if not, log error and re-execute alignment sequence.
                for (int i = 0; i < port0Debug.Count; i++)
                {
                    if (port0Debug[i] == 0x00)
                    {
                        retVal = false;
                        insertWarning(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::ExecuteDataReceiverAlignment() - Invalid DataRxPort0 tap value generated from data receiver alignment. Re-running alignment");
                    }
                }
                // Port 0's control is cleared after its debug read and before port 1 is commanded.
                DataRxPort0Control = DATA_RX_CLR;

                //Port 1
                DataRxPort1Control = DATA_RX_PORT1_READ_FIFO_DATA;
                if (!WaitForTaskCompletion(DataReceiverModules.Port1))
                {
                    insertError(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::ExecuteDataReceiverAlignment() - DataRxPort1 module failed to read FIFO and dump to debug registers within 500ms time limit");
                    retVal = false;
                }
                List<uint> port1Debug = GetDebugData(DataReceiverModules.Port1);

                for (int i = 0; i < port1Debug.Count; i++)
                {
                    if (port1Debug[i] == 0x00)
                    {
                        retVal = false;
                        insertWarning(ReportEnumType.GUI_FATAL, "Aif255DataReceiver::ExecuteDataReceiverAlignment() - Invalid DataRxPort1 tap value generated from data receiver alignment. Re-running alignment");
                    }
                }

                DataRxPort1Control = DATA_RX_CLR;
                // Port 1 control and main control are both cleared before the software checks,
                // which start their own register sequences from zero.
                DataRxControl = DATA_RX_CLR;

                // RunAlignChecks runs on every attempt, even when an earlier step already failed.
                // Its finally block reapplies descrambling and eye monitoring from the stored
                // modes each time.
                if (!RunAlignChecks())
                {
                    retVal = false;
                }

                if (retVal)
                {
                    break;
                }
            } while(--retryCounter > 0);


            return retVal;
        }



        /// <summary> This function waits either the data receiver or one of its ports
        ///           (depending on input) to finish their tasks.  If the task does
        ///           not complete within 500msec, it will return false.   If the 
        ///           task completes within 500msec, it will return true.
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public bool WaitForTaskCompletion(DataReceiverModules module)
        {
            // Checks the status once before polling, so an already finished task returns true
            // without waiting. Otherwise it polls up to DATA_RX_WAIT_LIMIT (500) times with
            // Tarry(0.001) between polls. Each status read can itself retry with 0.25 pauses, so
            // the real wait can run longer. A module value outside the three cases returns false.
            int iteration = 0;
            bool taskDone = false;

            switch (module)
            {
                case DataReceiverModules.Main:
                    // For the main block, done must be set and busy clear. For example, a raw
                    // status of 0x0003 keeps the loop polling.
                    taskDone = ((DataRxStatus & DATA_RX_BUSY_AND_DONE) == DATA_RX_DONE);
                    while ((taskDone == false) && (iteration < DATA_RX_WAIT_LIMIT))
                    {
                        Agilent.Physics.Timing.SystemTimer.Tarry(0.001);
                        taskDone = ((DataRxStatus & DATA_RX_BUSY_AND_DONE) == DATA_RX_DONE);
                        ++iteration;
                    } 
                    break;
                case DataReceiverModules.Port0:
                    // For a port, only the done bit matters, so 0x0003 already counts as finished
                    // here.
                    taskDone = ((DataRxPort0Status & DATA_RX_PORT0_DONE) == DATA_RX_PORT0_DONE);
                    while ((taskDone == false) && (iteration < DATA_RX_WAIT_LIMIT))
                    {
                        Agilent.Physics.Timing.SystemTimer.Tarry(0.001);
                        taskDone = ((DataRxPort0Status & DATA_RX_PORT0_DONE) == DATA_RX_PORT0_DONE);
                        ++iteration;
                    }
                    break;
                case DataReceiverModules.Port1:
                    taskDone = ((DataRxPort1Status & DATA_RX_PORT1_DONE) == DATA_RX_PORT1_DONE);
                    while ((taskDone == false) && (iteration < DATA_RX_WAIT_LIMIT))
                    {
                        Agilent.Physics.Timing.SystemTimer.Tarry(0.001);
                        taskDone = ((DataRxPort1Status & DATA_RX_PORT1_DONE) == DATA_RX_PORT1_DONE);
                        ++iteration;
                    }
                    break;
            }

            return taskDone;
        }

        /// <summary> This function updates the debug registers between the main
        ///           receiver and the port debug registers.
        /// </summary>
        /// <param name="module"></param>
        public List<uint> GetDebugData(DataReceiverModules module)
        {
            // The main block yields six values and each port four, in register order from 0
            // upward. Any other module value gives an empty list. Every read goes through the
            // ten-attempt getter, so a read that never succeeds still adds the value that getter
            // returned.
            List<uint> debugList = new List<uint>();

            switch (module)
            {
                case DataReceiverModules.Main:
                    debugList.Add(DataRxDebug0);
                    debugList.Add(DataRxDebug1);
                    debugList.Add(DataRxDebug2);
                    debugList.Add(DataRxDebug3);
                    debugList.Add(DataRxDebug4);
                    debugList.Add(DataRxDebug5);
                    break;
                case DataReceiverModules.Port0:
                    debugList.Add(DataRxPort0Debug0);
                    debugList.Add(DataRxPort0Debug1);
                    debugList.Add(DataRxPort0Debug2);
                    debugList.Add(DataRxPort0Debug3);
                    break;
                case DataReceiverModules.Port1:
                    debugList.Add(DataRxPort1Debug0);
                    debugList.Add(DataRxPort1Debug1);
                    debugList.Add(DataRxPort1Debug2);
                    debugList.Add(DataRxPort1Debug3);
                    break;
            }

            return debugList;
        }
        
        /// <summary> This function selects data bus source for the ADC wideband data
        ///           or Halls.  
        ///           
        ///           Setting the DataBusControl register to "2" will do a bypass selecting,
        ///           as of the June 2008, the bypass of the Halls. 
        /// </summary>
        /// <param name="source"></param>
        public void SetDataBusSource(DataBusSources source)
        {
            // Maps each source to its raw bus code. An unlisted value writes nothing. Initialize
            // uses DataReceiver, which writes code 1.
            switch (source)
            {
                case DataBusSources.DataReceiver:
                    DataBusControl = DATA_BUS_SRC_DATA_RCVR;
                    break;
                case DataBusSources.SimpleArb:
                    DataBusControl = DATA_BUS_SRC_SIMPLE_ARB;
                    break;
                case DataBusSources.DataReceiverViaMemory:
                    DataBusControl = DATA_BUS_SRC_DATA_RCVR_VIA_MEMORY;
                    break;
                case DataBusSources.SimpleArbViaMemory:
                    DataBusControl = DATA_BUS_SRC_SIMPLE_ARB_VIA_MEMORY;
                    break;
            }
        }

        /// <summary> Configure the DSP output enabling either the downcoversion
        ///           filter, block average, or full bandwidth data interface.
        /// </summary>
        /// <param name="setting"></param>
        public void ConfigureDspOutput(DspOutputSettings setting)
        {
            // Each case writes one DSP_OUT code and then sets InSync on the trigger aligner when
            // one was found. TwoChannels, ReplicateChannel0 and SwapChannels set it true, and
            // every other listed setting sets it false. An unlisted setting writes nothing and
            // leaves InSync unchanged.
            switch (setting)
            {
                case DspOutputSettings.DownsampleAndFilter:
                    // Initialize selects this case, so the trigger aligner is marked out of sync
                    // after every initialization.
                    DspControl = DSP_OUT_DOWNSAMPLE_FILTER;

                    // Force resync of the time alignment
                    if (null != m_TriggerTimeAlign)
                    {
                        m_TriggerTimeAlign.InSync = false;
                    }
                    break;

                case DspOutputSettings.Downsample:
                    DspControl = DSP_OUT_DOWNSAMPLE;

                    // Force resync of the time alignment
                    if (null != m_TriggerTimeAlign)
                    {
                        m_TriggerTimeAlign.InSync = false;
                    }
                    break;

                case DspOutputSettings.BurstFullRate:
                    DspControl = DSP_OUT_BURST_FULLRATE;

                    // Force resync of the time alignment
                    if (null != m_TriggerTimeAlign)
                    {
                        m_TriggerTimeAlign.InSync = false;
                    }
                    break;
                case DspOutputSettings.Ramp:
                    DspControl = DSP_OUT_RAMP;

                    // Force resync of the time alignment
                    if (null != m_TriggerTimeAlign)
                    {
                        m_TriggerTimeAlign.InSync = false;
                    }
                    break;

                case DspOutputSettings.TwoChannels:
                    DspControl = DSP_OUT_TWO_CHANNELS;

                    // Set the InSync property
                    if (null != m_TriggerTimeAlign)
                    {
                        // The two-channel, replicate and swap cases are the only ones that mark
                        // the aligner in sync.
                        m_TriggerTimeAlign.InSync = true;
                    }
                    break;

                case DspOutputSettings.ReplicateChannel0:
                    DspControl = DSP_OUT_REPLICATE_CHANNEL;

                    // Set the InSync property
                    if (null != m_TriggerTimeAlign)
                    {
                        m_TriggerTimeAlign.InSync = true;
                    }
                    break;

                case DspOutputSettings.SwapChannels:
                    DspControl = DSP_OUT_SWAP_CHANNELS;

                    // Set the InSync property
                    if (null != m_TriggerTimeAlign)
                    {
                        m_TriggerTimeAlign.InSync = true;
                    }
                    break;

                case DspOutputSettings.Channel1Only:
                    DspControl = DSP_OUT_CHAN1_ONLY;

                    // Force resync of the time alignment
                    if (null != m_TriggerTimeAlign)
                    {
                        m_TriggerTimeAlign.InSync = false;
                    }
                    break;

                case DspOutputSettings.DataLinkRamp:
                    DspControl = DSP_OUT_DATALINK_RAMP;

                    // Force resync of the time alignment
                    if (null != m_TriggerTimeAlign)
                    {
                        m_TriggerTimeAlign.InSync = false;
                    }
                    break;

                case DspOutputSettings.PRBS:
                    DspControl = DSP_OUT_PRBS;

                    // Force resync of the time alignment
                    if (null != m_TriggerTimeAlign)
                    {
                        m_TriggerTimeAlign.InSync = false;
                    }
                    break;

                case DspOutputSettings.SwapPRBS:
                    DspControl = DSP_OUT_SWAP_PRBS;

                    // Force resync of the time alignment
                    if (null != m_TriggerTimeAlign)
                    {
                        m_TriggerTimeAlign.InSync = false;
                    }
                    break;

                case DspOutputSettings.Stage1Filter:
                    DspControl = DSP_OUT_STAGE1_FILTER;

                    // Force resync of the time alignment
                    if (null != m_TriggerTimeAlign)
                    {
                        m_TriggerTimeAlign.InSync = false;
                    }
                    break;

                case DspOutputSettings.Stage2Filter:
                    DspControl = DSP_OUT_STAGE2_FILTER;

                    // Force resync of the time alignment
                    if (null != m_TriggerTimeAlign)
                    {
                        m_TriggerTimeAlign.InSync = false;
                    }
                    break;
            }
        }

        /// <summary> This routine sets the size of the DSP memory buffer and returns the actual spp buffer
        ///           size larger than wanted, and needs process to align capture size to wave buffer size 
        ///           for displaying option,for 120MHZ-IBW, how the size should be. 
        /// </summary>
        /// <param name="szSamples"> Size request by caller</param>
        /// <returns> Actual size that will accommodate the requested size</returns>
        public uint SetDspSampleSize(uint szSamples)
        {
            // Rounds the clamped request up to whole 48-sample words and writes five memory units
            // per word. Example: 100 samples with MaxDspSampleSize at least 100 gives 100 / 48 = 2
            // with remainder 4, so 3 words, 144 samples returned and 15 written to DspMemorySize.
            // An exact multiple such as 96 gives 2 words, 96 samples and 10 units.
            uint returnedSize;

            // Parameter validation
            szSamples = Math.Min(szSamples, MaxDspSampleSize);

            const int spp_64bit_word = 48; //ADC out put: 48 64-bit words differ with Maraschino 32.   
            uint outputWords = 0x00;            // aif255 output words for 64 bits 
            uint outputSamps = 0x00;            // samples in "Big Word" aif interface 

            // Because of the clamp above, a request of 0, or any request while MaxDspSampleSize is
            // still 0, writes 0 and returns 0.
            uint temp = szSamples / spp_64bit_word;  // samples
            outputWords = temp;
            // The remainder test adds one word for a partial word, so the returned count is at
            // least the clamped request and at most 47 samples more.
            if ((szSamples % spp_64bit_word) != 0) // plus one "Big Word"
                outputWords += 1;

            temp = outputWords;         // Total 64 bit words o/p
            outputSamps = temp * spp_64bit_word;
            temp = outputWords;  // Total 64 bit words o/p
            // The memory size is five units per 48-sample word, not per sample, while the returned
            // count is 48 samples per word.
            temp *= 5;
            DspMemorySize = temp;

            returnedSize = outputSamps;

            return returnedSize;
        }


    }
}
