/*
 * Drives a DDS board's control latches. It resets the device, switches its real-time control mux
 * between modes, programs two DAC reference words, loads a fixed register sequence into the ADC,
 * and writes temperature-sensor limits with readback checks. Settings arrive through
 * DDSInitInfosRowChanged and are cached in private fields. They reach hardware at once only while
 * m_GriffinInit is set; Bind clears it, Init sets it and Shutdown clears it again. Every mode
 * change writes SafeState to the mux before the target mode, and each init routine returns the mux
 * to RealTimeControl when done.
 */
using System;
using System.Linq;
using System.Text;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;

namespace HADS
{
    public class GriffinDDSControl : LogicalMeasHW
    {
        /// <summary>
        /// ResetGriffin is the only StrobeValues member this class writes to this latch.
        /// </summary>
        public Latch ml_Strobe;
        public Latch ml_CtrlPwrUpReset;
        public Latch ml_CtrlSkewTrainingEn;
        public Latch ml_CtrlGriffinFIFOClr;
        public Latch ml_CtrlBondingTrainingEn;
        public Latch ml_CtrlSwpRst;
        public Latch ml_CtrlSwpRun;
        public Latch ml_CtrlSSMEn;
        public Latch ml_CtrlRTCMSelect;
        public Latch ml_CtrlIntSwpDc;
        public Latch ml_CtrlIntSwpOverride;
        public Latch ml_CtrlDebugSelect;
        public Latch ml_ADCRegisterWrite;
        public Latch ml_DACVRefCtrl;
        public Latch ml_TSConfig;
        public Latch ml_TSLocalHighLimit;
        public Latch ml_TSLocalThermLimit;
        public Latch ml_TSExtHighLimit;
        public Latch ml_TSExtThermLimit;
        public Latch ml_TSThermHyst;

        private bool m_GriffinInit;
        /// <summary>
        /// Cached limits and reference words. DDSInitInfosRowChanged updates them and the init
        /// routines copy them to hardware; they stay zero until a row change sets them.
        /// </summary>
        private byte m_LocalHighTemp;
        private byte m_LocalHighTHERM;
        private byte m_ExtHighTemp;
        private byte m_ExtHighTHERM;
        private byte m_THERMHysteresis;
        private ushort m_VrefA;
        private ushort m_VrefB;

        /// <summary>
        /// Mux codes for ml_CtrlRTCMSelect. The values are not contiguous: codes 2, 5 and 6 have no
        /// name here.
        /// </summary>
        private enum RTCMuxValues : int
        {
            EepromReadWrite = 0,
            RealTimeControl = 1,
            SafeState = 3,
            AdcRead = 4,
            DacWrite = 7
        };

        /// <summary>
        /// Each value is a distinct power of two, one bit per strobe action.
        /// </summary>
        public enum StrobeValues : int
        {
            LoadFreqs = 1,
            LoadSegCnter = 2,
            DSCLtoSRAM = 4,
            SRAMtoDSCL = 8,
            FreqStepUp = 16,
            FreqStepDown = 32,
            ResetGriffin = 64
        };

        /// <summary>
        /// Reads the register through the latch on each call, so it reports what the sensor holds
        /// rather than the cached m_LocalHighTemp; the two differ if a write failed. The other four
        /// properties follow the same pattern.
        /// </summary>
        [Agilent.SAPhysics.AnalogDebugTestpoint("DDSTempSenseLocalHigh")]
        public int TempSenseLocalHigh
        {
            get
            {
                byte value = 0;
                ml_TSLocalHighLimit.Get(ref value);
                return value;
            }
        }

        [Agilent.SAPhysics.AnalogDebugTestpoint("DDSTempSenseLocalTHERM")]
        public int TempSenseLocalTHERM
        {
            get
            {
                byte value = 0;
                ml_TSLocalThermLimit.Get(ref value);
                return value;
            }
        }

        [Agilent.SAPhysics.AnalogDebugTestpoint("DDSTempSenseExtHigh")]
        public int TempSenseExtHigh
        {
            get
            {
                byte value = 0;
                ml_TSExtHighLimit.Get(ref value);
                return value;
            }
        }

        [Agilent.SAPhysics.AnalogDebugTestpoint("DDSTempSenseExtTHERM")]
        public int TempSenseExtTHERM
        {
            get
            {
                byte value = 0;
                ml_TSExtThermLimit.Get(ref value);
                return value;
            }
        }

        [Agilent.SAPhysics.AnalogDebugTestpoint("DDSTempSenseTHERMHysteresis")]
        public int TempSenseTHERMHysteresis
        {
            get
            {
                byte value = 0;
                ml_TSThermHyst.Get(ref value);
                return value;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            ml_Strobe.Bind(hwMgr);
            ml_CtrlPwrUpReset.Bind(hwMgr);
            ml_CtrlSkewTrainingEn.Bind(hwMgr);
            ml_CtrlBondingTrainingEn.Bind(hwMgr);
            ml_CtrlGriffinFIFOClr.Bind(hwMgr);
            ml_CtrlSwpRst.Bind(hwMgr);
            ml_CtrlSwpRun.Bind(hwMgr);
            ml_CtrlSSMEn.Bind(hwMgr);
            ml_CtrlRTCMSelect.Bind(hwMgr);
            ml_CtrlIntSwpDc.Bind(hwMgr);
            ml_CtrlIntSwpOverride.Bind(hwMgr);
            ml_CtrlDebugSelect.Bind(hwMgr);
            ml_ADCRegisterWrite.Bind(hwMgr);
            ml_DACVRefCtrl.Bind(hwMgr);
            ml_TSConfig.Bind(hwMgr);
            ml_TSLocalHighLimit.Bind(hwMgr);
            ml_TSLocalThermLimit.Bind(hwMgr);
            ml_TSExtHighLimit.Bind(hwMgr);
            ml_TSExtThermLimit.Bind(hwMgr);
            ml_TSThermHyst.Bind(hwMgr);
            // Starts uninitialized, so row changes are only cached until Init runs.
            m_GriffinInit = false;
        }

        public override void Init()
        {
            // Passes through SafeState before entering RealTimeControl, the same order every mode
            // switch in this class uses.
            ml_CtrlRTCMSelect.Set((UInt16)RTCMuxValues.SafeState);
            ml_CtrlRTCMSelect.Set((UInt16)RTCMuxValues.RealTimeControl);
            m_GriffinInit = true;
        }

        public override void Shutdown()
        {
            // Cleared first, so a row change arriving during or after shutdown only updates the
            // cache.
            m_GriffinInit = false;
            ml_CtrlRTCMSelect.Set((UInt16)RTCMuxValues.SafeState);
            ml_CtrlRTCMSelect.Set((UInt16)RTCMuxValues.EepromReadWrite);
        }

        public void PowerUp()
        {
            // Pulses power-up reset: asserted for Tarry(0.5), then released, then a Tarry(2.0)
            // wait before returning, so callers proceed only after that settle time.
            ml_CtrlPwrUpReset.Set(1);
            SystemTimer.Tarry(0.5);
            ml_CtrlPwrUpReset.Set(0);
            SystemTimer.Tarry(2.0);
        }

        public void ResetGriffin()
        {
            // Writes only the ResetGriffin bit, so no other strobe action is requested in the same
            // write.
            ml_Strobe.Set((UInt16)StrobeValues.ResetGriffin);
        }

        public void InitVRefAnB()
        {
            ml_CtrlRTCMSelect.Set((UInt16)RTCMuxValues.SafeState);
            ml_CtrlRTCMSelect.Set((UInt16)RTCMuxValues.DacWrite);
            // Adding 0x10000 or 0x20000 above the 16-bit value marks which reference the word is
            // for; for example m_VrefA = 0x1234 gives 0x11234, and m_VrefB = 0x1234 gives 0x21234.
            // Because the values are ushort, the addition never carries into those upper bits.
            int dacWord = 0x10000 + m_VrefA;
            ml_DACVRefCtrl.Set(dacWord);
            dacWord = 0x20000 + m_VrefB;
            ml_DACVRefCtrl.Set(dacWord);
            // Leaves the mux in RealTimeControl, as after Init, whatever mode it was in on entry.
            ml_CtrlRTCMSelect.Set((UInt16)RTCMuxValues.SafeState);
            ml_CtrlRTCMSelect.Set((UInt16)RTCMuxValues.RealTimeControl);
        }

        public void InitADCADS1258()
        {
            ml_CtrlRTCMSelect.Set((UInt16)RTCMuxValues.SafeState);
            ml_CtrlRTCMSelect.Set((UInt16)RTCMuxValues.AdcRead);
            // Five fixed register words written in this order while the mux is in AdcRead mode;
            // none depend on cached settings.
            ml_ADCRegisterWrite.Set(0x6042);
            ml_ADCRegisterWrite.Set(0x6100);
            ml_ADCRegisterWrite.Set(0x6400);
            ml_ADCRegisterWrite.Set(0x6500);
            ml_ADCRegisterWrite.Set(0x6601);
            ml_CtrlRTCMSelect.Set((UInt16)RTCMuxValues.SafeState);
            ml_CtrlRTCMSelect.Set((UInt16)RTCMuxValues.RealTimeControl);
        }

        public void InitTempSensorADT7461()
        {
            // Each limit is read, written only if different, and verified. TempDiagReadWrite
            // catches its own exceptions, so a failure is logged and the next limit is still
            // attempted.
            TempDiagReadWrite(ml_TSLocalHighLimit, m_LocalHighTemp);
            TempDiagReadWrite(ml_TSLocalThermLimit, m_LocalHighTHERM);
            TempDiagReadWrite(ml_TSExtHighLimit, m_ExtHighTemp);
            TempDiagReadWrite(ml_TSExtThermLimit, m_ExtHighTHERM);
            TempDiagReadWrite(ml_TSThermHyst, m_THERMHysteresis);
            // The configuration register is written every time, without the compare and readback
            // used for the limits.
            ml_TSConfig.Set(32);
        }

        /// <summary>
        /// Routes one setting by index: 0 to 3 are temperature limits stored as bytes, and 4 and 5
        /// are the DAC reference words stored as ushort. Any other index is ignored. The cast drops
        /// the fraction, so 85.9 becomes 85. A changed value is pushed to hardware only when
        /// m_GriffinInit is set.
        /// </summary>
        public void DDSInitInfosRowChanged(int index, double val)
        {
            switch (index)
            {
                case 0:
                    // Index 0 sets both the local high and local THERM limits to one value. The
                    // first test forces an update when the two differ, even if val already equals
                    // m_LocalHighTemp.
                    if (m_LocalHighTemp != m_LocalHighTHERM || (byte)val != m_LocalHighTemp)
                    {
                        m_LocalHighTemp = (byte)val;
                        m_LocalHighTHERM = (byte)val;
                        if (m_GriffinInit)
                        {
                            // Rewrites all five limits, not only the changed one;
                            // TempDiagReadWrite skips registers whose value is already correct.
                            InitTempSensorADT7461();
                        }
                    }
                    break;
                case 1:
                    if ((byte)val != m_ExtHighTemp)
                    {
                        m_ExtHighTemp = (byte)val;
                        if (m_GriffinInit)
                        {
                            InitTempSensorADT7461();
                        }
                    }
                    break;
                case 2:
                    if ((byte)val != m_ExtHighTHERM)
                    {
                        m_ExtHighTHERM = (byte)val;
                        if (m_GriffinInit)
                        {
                            InitTempSensorADT7461();
                        }
                    }
                    break;
                case 3:
                    if ((byte)val != m_THERMHysteresis)
                    {
                        m_THERMHysteresis = (byte)val;
                        if (m_GriffinInit)
                        {
                            InitTempSensorADT7461();
                        }
                    }
                    break;
                case 4:
                    if ((ushort)val != m_VrefA)
                    {
                        m_VrefA = (ushort)val;
                        if (m_GriffinInit)
                        {
                            // Rewrites both reference words, passing the mux through SafeState and
                            // DacWrite and back to RealTimeControl.
                            InitVRefAnB();
                        }
                    }
                    break;
                case 5:
                    if ((ushort)val != m_VrefB)
                    {
                        m_VrefB = (ushort)val;
                        if (m_GriffinInit)
                        {
                            InitVRefAnB();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the cached values in the order local high, local THERM, external high, external
        /// THERM, hysteresis. These are not read back from the sensor.
        /// </summary>
        public int[] GetTemperatureSettings()
        {
            return new int[] { m_LocalHighTemp, m_LocalHighTHERM, m_ExtHighTemp, m_ExtHighTHERM, m_THERMHysteresis };
        }

        /// <summary>
        /// Writes one sensor register and checks it. Example: current 80, requested 85. The latch
        /// is set to 85 and read back, and a readback of 80 produces a critical trace and an error
        /// log entry naming the latch with all three values. If the current value already equals
        /// the request, nothing is written.
        /// </summary>
        private void TempDiagReadWrite(Latch tempLatch, int tempValue)
        {
            byte initialValue = 0;
            byte programmedValue;
            byte readbackValue = 0;
            try
            {
                // tempValue keeps only its low byte after the cast.
                programmedValue = (byte)tempValue;
                tempLatch.Get(ref initialValue);
                if (initialValue != programmedValue)
                {
                    tempLatch.Set(programmedValue);
                    tempLatch.Get(ref readbackValue);
                    if (readbackValue != programmedValue)
                    {
                        StringBuilder message = new StringBuilder();
                        message.Append(tempLatch.Name);
                        message.Append("; Initial Value: ");
                        message.Append((int)initialValue);
                        message.Append(", Programmed Cal file value: ");
                        message.Append((int)programmedValue);
                        message.Append(" write failed.  Readback value: ");
                        message.Append((int)readbackValue);
                        PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, message.ToString());
                        PhysicsTrace.PostToLog(System.Diagnostics.EventLogEntryType.Error, message.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the latch is traced and swallowed, so the caller never sees
                // it.
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, ex.Message);
            }
        }
    }
}
