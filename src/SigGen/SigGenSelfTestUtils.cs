/*
 * Provides self-test helpers for a signal-generator RF board. These include setters that
 * read-modify-write bit fields of five hardware control registers, DAC and ALC latch writers,
 * synthesizer tuning, and ABUS readings converted to dBm, plus a text buffer that collects
 * pass/fail lines for two log files. SigGenSelfTestUtils needs Bind before any hardware call and
 * Init before any logging call. WriteHeader or OpenLogFile opens the files, the Check methods and
 * Writeline append to the shared buffer, and WriteCurrentTestResultString moves the buffer to
 * disk. SetDefault writes whole-register defaults first and then lets the field setters adjust
 * them for a frequency. ABusUtility maps ABUS line names to a static table of ABusStruct
 * descriptors.
 */
namespace HADS.SigGen
{
    using System;
    using System.IO;
    using System.Text;
    using PhysicsDSPServices;
    using PhysicsServices;
    using Agilent.Physics;
    using Agilent.SA.BackusDsp;
    using Agilent.SAPhysics.CRFSPlay;

    /// <summary>
    /// The register setters share bit fields. REG3 holds the band bits 2–4, top-loop AT2 bits 5–6,
    /// top-loop AT1 bits 7–8 and AT3 from bit 9. REG5 holds AT2 bits 2–4, AT1 bits 5–7 and the
    /// filter-bank-1 code from bit 10. REG4 holds the ALC bit 4 and the divider bits 7–8. REG2
    /// holds the band bits 2–3 under the filter-bank-2 codes. Changing one field's mask or shift
    /// can overwrite a neighbour's.
    /// </summary>
    public class SigGenSelfTestUtils : LogicalMeasHW
    {
        #region Private Members

        /// <summary>
        /// Size in bytes, decimal 64,000,000. If the appended log is larger than this when
        /// OpenLogFile runs, it is deleted so the log starts over.
        /// </summary>
        private const long CRFSSelfTestLogLimitInByte = 64000000;
        /// <summary>
        /// Calibration result from the last SetFrequency call, passed to SetupStep together with
        /// the same step settings.
        /// </summary>
        private CRFSCalibrationResult m_CalResult;
        private CRFSHardware m_CRFSHardware;
        private CRFSCalibrator m_CRFSCalibrator;
        private SigGenDiagnostics m_SigGenDiagnostics;
        /// <summary>
        /// Reused by every SetFrequency call. This class changes only its requested frequency and
        /// amplitude.
        /// </summary>
        private CWSourceSegmentInfo m_CurrentStepSettings;

        /// <summary>
        /// Append-mode writer for the long-running log. Null means the files are closed, and
        /// OpenLogFile and CloseLogFile use that as their open flag.
        /// </summary>
        private StreamWriter m_StreamWriter;
        /// <summary>
        /// Opened and closed together with m_StreamWriter, so the code assumes both are null or
        /// both are open.
        /// </summary>
        private StreamWriter m_CurrentResultWriter;
        /// <summary>
        /// Pending log text. Results, headers and messages collect here until
        /// WriteCurrentTestResultString writes them, ClearTestResultString drops them, or
        /// CloseLogFile discards them.
        /// </summary>
        private StringBuilder m_ResultSb;

        #endregion

        #region Public Methods

        /// <summary>
        /// constructor of this class
        /// </summary>
        public SigGenSelfTestUtils()
        {
            // The nested step is created here because SetFrequency writes its frequency and
            // amplitude without a null check.
            m_CurrentStepSettings = new CWSourceSegmentInfo();
            m_CurrentStepSettings.RequestedSourceStep = new TimeStepData();

            m_CalResult = null;
            m_StreamWriter = null;
        }

        /// <summary>
        /// Each cast throws InvalidCastException if the manager returns a different type under that
        /// name. A null result leaves the field null until a later method dereferences it.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_CRFSCalibrator = (CRFSCalibrator)hwMgr.GetHardware("CRFSCalibrator");
            m_CRFSHardware = (CRFSHardware)hwMgr.GetHardware("CRFSHardware");
            m_SigGenDiagnostics = (SigGenDiagnostics)hwMgr.GetHardware("SigGenDiagnostics");
        }

        public override void Init()
        {
            // Until this runs, m_ResultSb is null, so every logging method, including
            // OpenLogFile's header append, throws NullReferenceException. Calling Init again
            // discards any unwritten text.
            m_ResultSb = new StringBuilder();
        }

        /// <summary>
        /// If the file is already open, will return true,
        /// If the file has just been opened, will return false
        /// </summary>
        /// <returns></returns>
        public bool OpenLogFile()
        {
            // An open writer means a session is active. Returning early keeps a second call from
            // truncating the current-result file or buffering a second header.
            if (!Equals(m_StreamWriter, null)) return true;

            string strFilePath = RegistryAccess.Instance.GetStringSAPhysicsRegistryValue("CRFSSelfTestFile");
            // If the registry key is not found, use the default path.
            if (string.IsNullOrEmpty(strFilePath))
            {
                strFilePath = @"E:\Agilent\Instrument\CRFSSelfTestLog.rtf";
            }

            System.IO.FileInfo sgFileInfo = new System.IO.FileInfo(strFilePath);

            // The size check runs before the writer is created. A log over the limit is deleted,
            // so the append-mode writer below starts a new file; a missing file is skipped by the
            // Exists test.
            if (sgFileInfo.Exists && sgFileInfo.Length > CRFSSelfTestLogLimitInByte)
            {
                sgFileInfo.Delete();
            }
            // Fixed path, unlike the log path above, which can come from the registry.
            string strCurrentResultFilePath = @"E:\Agilent\Instrument\_CRFSSelfTestCurrentResult.txt";

            // With append set to false this file is truncated on every open, so it holds only the
            // current session, while the main log below appends across sessions.
            m_CurrentResultWriter = new StreamWriter(strCurrentResultFilePath, false);
            m_StreamWriter = new StreamWriter(strFilePath, true);

            var header = new StringBuilder();
            // The header goes into the buffer, not to disk; it reaches the files with the first
            // WriteCurrentTestResultString. DateTime.Now.ToString uses the current culture's
            // format.
            header.AppendLine("\n================================================================");
            header.AppendFormat("Test Begins at: {0}\n", DateTime.Now.ToString());
            m_ResultSb.Append(header);
            return false;
        }

        public void CloseLogFile()
        {
            // Does nothing if already closed. The buffer is cleared without being written, so
            // results not yet passed to WriteCurrentTestResultString are lost.
            if (!Equals(m_StreamWriter, null))
            {
                m_StreamWriter.Flush();
                m_StreamWriter.Close();
                m_ResultSb.Clear();
                m_StreamWriter = null;
                m_CurrentResultWriter.Flush();
                m_CurrentResultWriter.Close();
                m_CurrentResultWriter = null;
            }
        }

        /// <summary>
        /// Returns true when the check fails. A NaN value fails because the comparison is false.
        /// For ("Gain", 12.3456, 10) the line reads "Gain" padded to 20 characters, then "
        /// 12.346", then "&gt;= 10.000  ," and "  Pass".
        /// </summary>
        public bool CheckLowerLimit(string name, double measValue, double lowerLimit)
        {
            bool isFailed = false;
            var oneLog = new StringBuilder();
            oneLog.AppendFormat("{0,-20}, {1,10:0.000},          >= {2,-8:0.000},", name, measValue, lowerLimit);
            if (measValue >= lowerLimit)
            {
                oneLog.Append("  Pass");
            }
            else
            {
                oneLog.Append("  Fail");
                isFailed = true;
            }
            m_ResultSb.AppendLine(oneLog.ToString());
            return isFailed;
        }

        /// <summary>
        /// Like CheckLowerLimit, this returns true on failure. Both limits are inclusive, NaN
        /// fails, and if lowerLimit exceeds upperLimit every value fails. The range column reads,
        /// for example, "     1.000 - 2.000   ,  Pass".
        /// </summary>
        public bool CheckLimit(string name, double measValue, double lowerLimit, double upperLimit)
        {
            bool isFailed = false;
            var oneLog = new StringBuilder();
            oneLog.AppendFormat("{0,-20}, {1,10:0.000}, {2,10:0.000} - ", name, measValue, lowerLimit);
            oneLog.AppendFormat("{0,-8:0.000},  ", upperLimit);
            if (measValue >= lowerLimit && measValue <= upperLimit)
            {
                oneLog.Append("Pass");
            }
            else
            {
                oneLog.Append("Fail");
                isFailed = true;
            }
            m_ResultSb.AppendLine(oneLog.ToString());
            return isFailed;
        }

        /// <summary>
        /// Because it opens the files when needed, calling it first is enough to start a session.
        /// The title row matches the column layout of the Check lines.
        /// </summary>
        public void WriteHeader(string header)
        {
            OpenLogFile();
            var logHeader = new StringBuilder();
            logHeader.AppendLine("-------------------------------------------------");
            logHeader.AppendFormat("Test for {0}:\n", header);
            logHeader.AppendLine("Name,                     MeasValue,      ValidRange,    Result");
            m_ResultSb.Append(logHeader);
        }

        /// <summary>
        /// This method is provided to retrieve the test result
        /// </summary>
        /// <returns>the current test result</returns>
        public string GetTestResultString()
        {
            // Holds only the text buffered since the last write, clear or close, not the whole
            // log.
            return m_ResultSb.ToString();
        }

        public void ClearTestResultString()
        {
            // Discards buffered text without writing it; the files stay open.
            m_ResultSb.Clear();
        }

        public void WriteCurrentTestResultString()
        {
            // Throws NullReferenceException unless the files are open. The same text goes to both
            // files, each is flushed, and the buffer is cleared so the next write does not repeat
            // it. Since the current-result file is truncated only on open, it accumulates every
            // write of the session.
            m_StreamWriter.Write(m_ResultSb.ToString());
            m_StreamWriter.Flush();
            m_CurrentResultWriter.Write(m_ResultSb.ToString());
            m_CurrentResultWriter.Flush();
            m_ResultSb.Clear();
        }

        public void Writeline(string msg)
        {
            // Buffers only; nothing reaches disk until WriteCurrentTestResultString.
            m_ResultSb.AppendLine(msg);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads an ABUS value indicated by the 'abusNode', then converts that value to a dBm value
        /// </summary>
        /// <param name="abusNode">The ABUS node.</param>
        /// <param name="frequency">The frequency in MHz</param>
        /// <returns> ABUS value in dBm</returns>
        public double ReadAbusIndBm(string abusNode, double frequency)
        {
            //Read the ABUS line in Volt
            const int LadonUnit = 5;
            double abus = m_SigGenDiagnostics.ReadAbusScaled(abusNode, LadonUnit);

            // Coefficients below calculate the PIN at the point of the Detector
            double couplingFactor = 0;
            // Any other node name, including ABUS_DET_SYNTH_DBM, ABUS_DET_LO_DBM and
            // ABUS_DET_MOD_DBM, leaves the factor at 0. The division below then gives an infinite
            // or NaN power instead of an exception.
            if (abusNode.Equals("ABUS_DET_SYNTH"))
                couplingFactor = 0.172; // coupling factor
            else if (abusNode.Equals("ABUS_DET_LO"))
                couplingFactor = 0.06; // coupling factor
            else if (abusNode.Equals("ABUS_DET_MOD"))
                couplingFactor = 0.11; // coupling factor
            else if (abusNode.Equals("ABUS_DET_MOD_FLT") || abusNode.Equals("ABUS_DET_MOD_FLT_DBM"))
                couplingFactor = 0.148; // coupling factor

            double power;

            // Each band divides by couplingFactor times a linear function of frequency in MHz. For
            // 947 MHz (the 900–1900 band) that is 6.4 - 0.0014 × 47 = 6.3342, and with 0.148 the
            // divisor is about 0.9375. At or below 450 MHz, and for NaN, the flat 6.4 is used;
            // above 6000 MHz, 2.2 is used.
            if (frequency > 450 && frequency <= 900)
                power = abus / (couplingFactor * (6.9 - (1.0 / 900.0) * (frequency - 450)));
            else if (frequency > 900 && frequency <= 1900)
                power = abus / (couplingFactor * (6.4 - (1.4 / 1000.0) * (frequency - 900)));
            else if (frequency > 1900 && frequency <= 2350)
                power = abus / (couplingFactor * (5.0 - (0.5 / 450.0) * (frequency - 1900)));
            else if (frequency > 2350 && frequency <= 2700)
                power = abus / (couplingFactor * (4.5 - (0.3 / 450.0) * (frequency - 2350)));
            else if (frequency > 2700 && frequency <= 3900)
                power = abus / (couplingFactor * (4.2 - (0 / 1200.0) * (frequency - 2700)));
            else if (frequency > 3900 && frequency <= 6000)
                power = abus / (couplingFactor * (3.2 - (0 / 2100.0) * (frequency - 3900)));
            else if (frequency > 6000)
                power = abus / (couplingFactor * 2.2);
            else
                power = abus / (couplingFactor * 6.4);

            // Calculate the ABUS power in antilog
            double absoluteIncidentPower = 30 + 10 * Math.Log10(power * power / 50.0);

            // The dBm value treats the scaled reading as a voltage across 50 ohms: 30 +
            // 10·log10(V²/50). For a 0.5 V reading at 947 MHz, 0.5 / 0.9375 ≈ 0.533 gives about
            // 7.55 dBm, and 0 V gives negative infinity. For a fixed node and frequency the
            // divisor cancels in a difference, so two readings differ by 20·log10 of their ratio.
            return absoluteIncidentPower;
        }

        /// <summary>
        /// In order to cover Sec19 and Sec20, filter bank 2 must trim filter R and flat
        /// set register 5 to:-
        /// 27 flat gain
        /// 2 sec. det slope
        /// 1 sec. det flat
        /// 0 sec. det mid
        /// 0 sec. det rough
        /// </summary>
        public void EnableFilterExtLo()
        {
            uint regValue = 0;
            m_CRFSHardware.HW_CONTROL_REG5.Get(ref regValue);
            // Keeps REG5 bits 0–9, including the AT1 and AT2 fields, and puts 27 in the field that
            // SetFilterBank1 also writes, so whichever runs last wins. For example, 0x5644 becomes
            // 0x0244 | 0x6C00 = 0x6E44.
            uint newRegValue = (regValue & 0x3FF) | (27 << 10);
            m_CRFSHardware.HW_CONTROL_REG5.Set(newRegValue, true);
        }

        public void SetFilterBank1(double frequency)
        {
            // Filter 1A table selection
            uint regValue = 0;
            m_CRFSHardware.HW_CONTROL_REG5.Get(ref regValue);
            regValue &= 0x3FF;

            // Upper bounds are inclusive; 2000 MHz gives 28 << 10 = 0x7000. Codes 28 and 7 each
            // serve two bands. A NaN frequency matches no branch and leaves the field at 0.
            if (frequency > 4500)
                regValue = (35 << 10) | regValue;
            else if (frequency <= 4500 && frequency > 3000)
                regValue = (49 << 10) | regValue;
            else if (frequency <= 3000 && frequency > 2400)
                regValue = (14 << 10) | regValue;
            else if (frequency <= 2400 && frequency > 1600)
                regValue = (28 << 10) | regValue;
            else if (frequency <= 1600 && frequency > 1050)
                regValue = (7 << 10) | regValue;
            else if (frequency <= 1050 && frequency > 780)
                regValue = (21 << 10) | regValue;
            else if (frequency <= 780 && frequency > 550)
                regValue = (42 << 10) | regValue;
            else if (frequency <= 550 && frequency > 375)
                regValue = (56 << 10) | regValue;
            else if (frequency <= 375 && frequency > 100)
                regValue = (28 << 10) | regValue;
            else if (frequency <= 100)
                regValue = (7 << 10) | regValue;

            m_CRFSHardware.HW_CONTROL_REG5.Set(regValue, true);
        }

        public void SetFilterBank2(double frequency)
        {
            // Filter 2B table selection
            uint regValue = 0;

            m_CRFSHardware.HW_CONTROL_REG2.Get(ref regValue);
            // Keeps only bits 0–3, which include the band bits SwitchBand sets, and rebuilds the
            // rest from three 4-bit codes at bits 12, 8 and 4.
            regValue &= 0x0F;

            // For 1000 MHz the codes are 11, 8 and 6, giving 0xB860 plus the kept low nibble. With
            // a low nibble of 4 that is 0xB864, the REG2 word SetDefault writes just before
            // calling this.
            if (frequency > 4500)
                regValue = (3 << 12) | (0 << 8) | (15 << 4) | regValue;
            else if (frequency <= 4500 && frequency > 3000)
                regValue = (7 << 12) | (0 << 8) | (7 << 4) | regValue;
            else if (frequency <= 3000 && frequency > 2400)
                regValue = (9 << 12) | (0 << 8) | (0 << 4) | regValue;
            else if (frequency <= 2400 && frequency > 1600)
                regValue = (11 << 12) | (2 << 8) | (6 << 4) | regValue;
            else if (frequency <= 1600 && frequency > 1050)
                regValue = (8 << 12) | (0 << 8) | (2 << 4) | regValue;
            else if (frequency <= 1050 && frequency > 780)
                regValue = (11 << 12) | (8 << 8) | (6 << 4) | regValue;
            else if (frequency <= 780 && frequency > 550)
                regValue = (10 << 12) | (1 << 8) | (4 << 4) | regValue;
            else if (frequency <= 550 && frequency > 375)
                regValue = (10 << 12) | (4 << 8) | (4 << 4) | regValue;
            else if (frequency <= 375 && frequency > 100)
                regValue = (11 << 12) | (2 << 8) | (6 << 4) | regValue;
            else if (frequency <= 100)
                regValue = (8 << 12) | (0 << 8) | (2 << 4) | regValue;

            m_CRFSHardware.HW_CONTROL_REG2.Set(regValue, true);
        }

        /// <summary>
        /// Set AT1 or AT2
        /// </summary>
        /// <param name="atten">The attenuation in dB: use 0, 2, 4, ... , 14 as input.</param>
        /// <param name="at1OrAt2">Specify which atteunuator was controlled</param>
        public void SetAT1orAT2(int atten, string at1OrAt2)
        {
            int attenValue;

            // Even dB values map to code (14 - atten) / 2, so 0 dB gives 7 and 14 dB gives 0. Odd
            // or out-of-range inputs get 0, the same code as 14 dB.
            switch (atten)
            {
                case 0:
                    attenValue = 7;
                    break;
                case 2:
                    attenValue = 6;
                    break;
                case 4:
                    attenValue = 5;
                    break;
                case 6:
                    attenValue = 4;
                    break;
                case 8:
                    attenValue = 3;
                    break;
                case 10:
                    attenValue = 2;
                    break;
                case 12:
                    attenValue = 1;
                    break;
                case 14:
                    attenValue = 0;
                    break;
                default:
                    attenValue = 0;
                    break;
            }

            uint regValue = 0;
            m_CRFSHardware.HW_CONTROL_REG5.Get(ref regValue);

            // AT1 is REG5 bits 5–7 and AT2 is bits 2–4. SetDefault's 0x5644 already holds AT1 code
            // 2 (10 dB) and AT2 code 1 (12 dB). Any other selector writes the register back
            // unchanged, and a null selector throws NullReferenceException.
            if (at1OrAt2.Equals("AT1"))
            {
                regValue = (regValue & 0xFF1F) | (uint)(attenValue << 5);
            }
            else if (at1OrAt2.Equals("AT2"))
            {
                regValue = (regValue & 0xFFE3) | (uint)(attenValue << 2);
            }
            m_CRFSHardware.HW_CONTROL_REG5.Set(regValue, true);
        }

        /// <summary>
        /// To change AT3 to desired value
        /// </summary>
        /// <param name="atten">The attenuation in dB: steps of 0.25dB from 0 to 31.75dB.</param>
        public void SetAT3(double atten)
        {
            // Codes count quarter-dB steps down from 31.75, so 6.25 dB gives 102 and 0 dB gives
            // 127. The cast truncates toward more attenuation: 6.3 dB gives 101.8, stored as 101,
            // which is 6.5 dB.
            uint attenValue = (uint)((31.75 - atten) * 4);
            uint regValue = 0;
            m_CRFSHardware.HW_CONTROL_REG3.Get(ref regValue);
            // Keeps the band and top-loop fields in bits 0–8. For 6.25 dB, 102 << 9 = 0xCC00,
            // matching the high bits of SetDefault's 0xCCAC.
            attenValue = (regValue & 0x1FF) | (attenValue << 9);
            m_CRFSHardware.HW_CONTROL_REG3.Set(attenValue, true);
        }

        /// <summary>
        /// Toggle ALC loop On/Off
        /// </summary>
        /// <param name="isAlcOn">The true/false boolean indicates ALC On/Off</param>
        public void ToggleALC(bool IsAlcOn)
        {
            uint regValue = 0;
            m_CRFSHardware.HW_CONTROL_REG4.Get(ref regValue);

            uint alcLoopValue;
            // REG4 bit 4 is cleared for ALC on and set for off. SetDefault's 0x571D has it set.
            if (IsAlcOn)
            {
                alcLoopValue = regValue & 0xFFEF;
            }
            else
            {
                alcLoopValue = (regValue & 0xFFEF) | 0x10;
            }
            m_CRFSHardware.HW_CONTROL_REG4.Set(alcLoopValue, true);
        }

        public void SetAlcDefault()
        {
            // These are the values SetDefault writes, except ModBias, which is 4095 here and 3200
            // there.
            m_CRFSHardware.ALCBulkRLatch.Set(2300, true);
            m_CRFSHardware.ALCDetOffsetLatch.Set(1870, true);
            m_CRFSHardware.ALCLogOffsetLatch.Set(2048, true);
            m_CRFSHardware.ALCTCAdjustLatch.Set(20, true);
            m_CRFSHardware.ALCRefDacLatch.Set(1700, true);
            m_CRFSHardware.ALCModBiasLatch.Set(4095, true);
            m_CRFSHardware.ALCModOffsetLatch.Set(0, true);
        }

        /// <summary>
        /// With AT1 and AT2 at 2 dB, lowers AT3 by 1 dB from 24 dB until the ALC detector reads
        /// -0.03 or below. It stops at 2 dB regardless, so at most 22 steps run. AT3 is left at the
        /// final setting, which is not returned.
        /// </summary>
        public void SetALCDetPoint()
        {
            SetAT1orAT2(2, "AT1");
            SetAT1orAT2(2, "AT2");
            SetAT3(24);
            double abus = m_SigGenDiagnostics.ReadAbusScaled("ABUS_ALC_DETECTOR", 2);
            int at3 = 24;
            while (abus > -0.03)
            {
                if (at3 == 2)
                    break;
                at3 = at3 - 1;
                SetAT3(at3);
                abus = m_SigGenDiagnostics.ReadAbusScaled("ABUS_ALC_DETECTOR", 2);
            }
        }

        /// <summary>
        /// Returns the reading with the latch at 0 minus the reading at 0xFFF (4095), so a reading
        /// that rises with the latch gives a negative result. The latch is left at 4095.
        /// </summary>
        public double ChangeAndMeasureAlc(StreamableLatch latchName, string abusNode)
        {
            ushort regValue = 0;
            latchName.Set(regValue, true);
            double power1 = m_SigGenDiagnostics.ReadAbusScaled(abusNode, 10);
            regValue = 0xFFF;
            latchName.Set(regValue, true);
            double power2 = m_SigGenDiagnostics.ReadAbusScaled(abusNode, 10);

            return power1 - power2;
        }

        public void ToggleALCHold(bool IsHold)
        {
            uint regValue = 0;
            m_CRFSHardware.HW_CONTROL_REG1.Get(ref regValue);
            uint newRegValue;
            if (IsHold)
            {
                // REG1 bit 1 is cleared for hold and set for release. SetDefault's 0x7002 has it
                // set.
                newRegValue = regValue & 0xFFFD;
            }
            else
            {
                newRegValue = regValue | 0x02;
            }
            m_CRFSHardware.HW_CONTROL_REG1.Set(newRegValue, true);
        }

        public void SwitchBand(bool isHETBand)
        {
            // REG2 bits 2–3 get 8 for HET and 4 otherwise, and REG3 bits 2–4 get 0 for HET and 12
            // otherwise. SetDefault's 0xB864 and 0xCCAC already hold the non-HET values.
            uint frequencyRoofingFilterRegValue;
            uint diplexerHighBandRegValue;
            if (isHETBand)
            {
                diplexerHighBandRegValue = 8;
                frequencyRoofingFilterRegValue = 0;
            }
            else
            {
                diplexerHighBandRegValue = 4;
                frequencyRoofingFilterRegValue = 12;
            }
            uint diplexerHighBand = 0;
            uint frequencyRoofingFilter = 0;
            m_CRFSHardware.HW_CONTROL_REG2.Get(ref diplexerHighBand);
            m_CRFSHardware.HW_CONTROL_REG3.Get(ref frequencyRoofingFilter);
            diplexerHighBand = (diplexerHighBand & 0xFFF3) | diplexerHighBandRegValue;
            frequencyRoofingFilter = (frequencyRoofingFilter & 0xFFE3) | frequencyRoofingFilterRegValue;
            m_CRFSHardware.HW_CONTROL_REG2.Set(diplexerHighBand, true);
            m_CRFSHardware.HW_CONTROL_REG3.Set(frequencyRoofingFilter, true);
        }

        /// <summary>
        /// Set frequency in MHz
        /// </summary>
        /// <param name="frequency">The frequency of the source  in MHz</param>
        public void SetFrequency(double freqInMhz)
        {
            //Calibrate
            m_CRFSHardware.SetNumberOfSetpoints(1);
            // Puts the hardware in a single, non-sequenced setpoint at state 0 before the step is
            // calibrated and applied.
            m_CRFSHardware.ApplySequencerMode(false);
            m_CRFSHardware.SetHardwareState(0);
            // Frequency is stored in Hz and amplitude fixed at -10. The calibrator's result for
            // these settings is then applied through SetupStep, so Bind must have run.
            m_CurrentStepSettings.RequestedSourceStep.Frequency = freqInMhz * 1e6;
            m_CurrentStepSettings.RequestedSourceStep.Amplitude = -10;
            m_CalResult = m_CRFSCalibrator.GetCalibrationResult(m_CurrentStepSettings);
            m_CRFSHardware.SetupStep(m_CurrentStepSettings, m_CalResult);
        }

        /// <summary>
        /// Picks a multiplier so the value passed to WriteVCOFreqMHz is at least 3000 MHz for
        /// non-negative input. Above 3000 MHz: f with divider 1; 1500–3000: 2f and 2; 750–1500: 4f
        /// and 4; 375–750: 8f and 8. For 1000 MHz that gives 4000 and divider 4. At or below 375,
        /// 2(f + 1500) with divider 2 yields f + 1500, and filter bank 1 is set for f + 1500. The
        /// ranges are disjoint, so one block runs, and NaN runs none.
        /// </summary>
        public void SetSynthFreqMHz(double frequency)
        {
            // PresoFreq=F/2 > 3000; M1=1
            if (frequency > 3000)
            {
                WriteVCOFreqMHz(frequency);
                SetFilterBank1(frequency);
                SetFreqDivider(1);
            }

            // PresoFreq=F/2 <= 3000,  > 1500; M1=2
            // Filter_1=2(F/2) K-->frequency
            if (frequency > 1500 && frequency <= 3000)
            {
                WriteVCOFreqMHz(2 * frequency);
                SetFilterBank1(frequency);
                SetFreqDivider(2);
            }

            // PresoFreq=F/2 <= 1500,  > 750; M1=4
            // Filter_1=2(F/4) K-->frequency
            if (frequency > 750 && frequency <= 1500)
            {
                WriteVCOFreqMHz(4 * frequency);
                SetFilterBank1(frequency);
                SetFreqDivider(4);
            }

            // PresoFreq=F/2 <= 750,  > 375; M1=8
            // Filter_1=2(F/8) K-->frequency
            if (frequency > 375 && frequency <= 750)
            {
                WriteVCOFreqMHz(8 * frequency);
                SetFilterBank1(frequency);
                SetFreqDivider(8);
            }

            if (frequency <= 375)
            {
                WriteVCOFreqMHz(2 * (frequency + 1500));
                SetFilterBank1(frequency + 1500);
                SetFreqDivider(2);
            }
        }

        // In MHz
        private void WriteVCOFreqMHz(double frequencyInMhz)
        {
            // Computes floor(f_Hz / 2 / 50e6 × 2^48) in decimal so the large product is not
            // rounded to double precision. For 4000 MHz, 4e9 / 2 / 5e7 = 40, times 2^48 =
            // 11258999068426240. Start and stop get the same word.
            ulong register = (ulong)(Math.Floor(Convert.ToDecimal(frequencyInMhz * 1000000) / 2 / 50000000 * 281474976710656));
            m_CRFSHardware.PrestoStartFreq.Set(register, true);
            m_CRFSHardware.PrestoStopFreq.Set(register, true);

            //Load start and stop frequencies
            m_CRFSHardware.PrestoLoadFreq.Set(0, true);
            // Drives the load latch 0, 1, 0 after both words are written, giving one rising edge
            // and ending low.
            m_CRFSHardware.PrestoLoadFreq.Set(1, true);
            m_CRFSHardware.PrestoLoadFreq.Set(0, true);
        }

        public void SetIQDefault()
        {
            // The LO level and QUAD values differ from SetDefault's 21543 and 34000; VBLO matches
            // at 18350.
            m_CRFSHardware.LOLevelDac.Set(21044, true);
            m_CRFSHardware.QUADDac.Set(35000, true);
            m_CRFSHardware.VBLODac.Set(18350, true);
        }

        public void ChangeIQDac(int I_P, int I_N, int Q_P, int Q_N)
        {
            // Each argument is multiplied by 65535, so 0 writes 0 and 1 writes 65535; SetDefault's
            // pattern corresponds to (0, 1, 0, 1).
            m_CRFSHardware.IPosOffsetDac.Set((uint)(I_P * 65535), true);
            m_CRFSHardware.INegOffsetDac.Set((uint)(I_N * 65535), true);
            m_CRFSHardware.QPosOffsetDac.Set((uint)(Q_P * 65535), true);
            m_CRFSHardware.QNegOffsetDac.Set((uint)(Q_N * 65535), true);

            uint IPOffsetValue = 0;
            uint INOffsetValue = 0;
            uint QPOffsetValue = 0;
            uint QNOffsetValue = 0;
            m_CRFSHardware.IPosOffsetDac.Get(ref IPOffsetValue);
            m_CRFSHardware.INegOffsetDac.Get(ref INOffsetValue);
            m_CRFSHardware.QPosOffsetDac.Get(ref QPOffsetValue);
            m_CRFSHardware.QNegOffsetDac.Get(ref QNOffsetValue);
        }

        public double[] ChangeAndMeasureVbloDac(int min, int max, int step)
        {
            // Integer division includes max only when max - min is a multiple of step. For
            // example, 18000 to 19000 by 100 gives 11 points, and 0 to 10 by 3 gives 4 points (0,
            // 3, 6, 9). A step of 0 throws DivideByZeroException, and a negative count throws
            // OverflowException at the array creation.
            int totalCount = (max - min) / step + 1;
            double[] output = new double[totalCount];

            for (int i = 0; i < totalCount; i++)
            {
                // Each point is one ABUS_DET_MOD read after its write, and VBLODac is left at the
                // last value.
                m_CRFSHardware.VBLODac.Set(min + i * step, true);
                output[i] = m_SigGenDiagnostics.ReadAbusScaled("ABUS_DET_MOD", 2);
            }
            return output;
        }

        /// <summary>
        /// Returns the later index of the adjacent pair with the largest absolute change; [0, 1, 5,
        /// 6] has changes 1, 4, 1 and returns 2. The strict comparison keeps the first of equal
        /// changes. Arrays shorter than two, or with no change, return 0.
        /// </summary>
        public int FindInflectionIndex(double[] data)
        {
            int length = data.Length;
            double deltaMax = 0;
            int index = 0;
            for (int i = 1; i < length; i++)
            {
                double delta = Math.Abs(data[i] - data[i - 1]);
                if (delta > deltaMax)
                {
                    deltaMax = delta;
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Returns the peak-to-peak span; [3, 1, 4, 1, 5] gives 5 - 1 = 4. The else-if is enough
        /// because a value above the running max cannot also be below the running min. An empty
        /// array throws IndexOutOfRangeException, and one value gives 0.
        /// </summary>
        public double FindMaxMinDelta(double[] data)
        {
            double max = data[0];
            double min = data[0];
            int dataLength = data.Length;

            for (int i = 1; i < dataLength; i++)
            {
                if (data[i] > max)
                    max = data[i];
                else if (data[i] < min)
                    min = data[i];
            }
            return max - min;
        }

        public void SetDefault(double frequency)
        {
            // setting CRFC FPGA registers
            // please refer to the document
            // "Ao04VBN4-ASIC_Register_Programming_01.xlsx" for the default values
            SetFrequency(frequency);
            // These whole-register words are written after SetFrequency, so they, and not anything
            // the step setup left, are what the field helpers below start from. Those helpers
            // read-modify-write, so they must follow this block.
            m_CRFSHardware.HW_CONTROL_REG1.Set(0x7002, true);
            m_CRFSHardware.HW_CONTROL_REG2.Set(0xB864, true);
            m_CRFSHardware.HW_CONTROL_REG3.Set(0xCCAC, true);
            m_CRFSHardware.HW_CONTROL_REG4.Set(0x571D, true);
            m_CRFSHardware.HW_CONTROL_REG5.Set(0x5644, true);
            m_CRFSHardware.LOLevelDac.Set(21543, true);
            m_CRFSHardware.VBLODac.Set(18350, true);
            m_CRFSHardware.QUADDac.Set(34000, true);
            m_CRFSHardware.IPosOffsetDac.Set(0, true);
            m_CRFSHardware.INegOffsetDac.Set(65535, true);
            m_CRFSHardware.QPosOffsetDac.Set(0, true);
            m_CRFSHardware.QNegOffsetDac.Set(65535, true);

            // Binding frequency depending attenuator and filter to CRFS registers
            SetAT1orAT2(10, "AT1");
            SetAT1orAT2(12, "AT2");
            // Rebuilds REG2 above bit 3 for the real frequency while keeping the band bits that
            // SwitchBand sets next. The AT1, AT2 and AT3 calls around it write the same codes the
            // raw words already hold.
            SetFilterBank2(frequency);
            SetAT3(6.25);

            bool isHETBand = false;
            // 375 MHz and below use the HET band, the same boundary as the lowest range in
            // SetSynthFreqMHz.
            if (frequency <= 375)
                isHETBand = true;
            SwitchBand(isHETBand);

            // ALC should be off when doing the following measurements
            bool alcOn = false;
            ToggleALC(alcOn);
            // 10 dB is code 1 in both top-loop fields, which 0xCCAC already holds.
            SetTopsAttenuation(10, "AT1");
            SetTopsAttenuation(10, "AT2");

            //Set the CRFS ALC latches to default values
            m_CRFSHardware.ALCBulkRLatch.Set(2300, true);
            m_CRFSHardware.ALCDetOffsetLatch.Set(1870, true);
            m_CRFSHardware.ALCLogOffsetLatch.Set(2048, true);
            m_CRFSHardware.ALCTCAdjustLatch.Set(20, true);
            m_CRFSHardware.ALCRefDacLatch.Set(1700, true);
            // Same values as SetAlcDefault except ModBias, which is 3200 here.
            m_CRFSHardware.ALCModBiasLatch.Set(3200, true);
            m_CRFSHardware.ALCModOffsetLatch.Set(0, true);
        }

        public double GetMaxFrequencyInMhz()
        {
            double maxFrequency = 3000;
            var pathModel = PathModelOptions.Instance;
            if (pathModel.IsOption("506"))
            {
                maxFrequency = 6000;
            }
            // Runs after the 506 test, so option 503 or 504 caps the result at 3000 even when 506
            // is present.
            if (pathModel.IsOption("503") || pathModel.IsOption("504"))
            {
                maxFrequency = 3000;
            }
            return maxFrequency;
        }

        public void GetDetectorRange(ref double dRef, ref double dMeas)
        {
            // Both outputs start at 0 and stay 0 if their sweep finds no match. The first sweep
            // raises AT3 from 1 to 29 dB and stores in dRef the first setting where the filtered
            // detector drops by 0.75–1.25 dB for that 1 dB step. The second sweep starts from a
            // reading at 30 dB, lowers AT3 from 29 to 1, and stores in dMeas the first setting
            // where the reading rises by that amount.
            dRef = 0;
            dMeas = 0;
            SetDefault(1000);
            SetAT1orAT2(0, "AT1");
            SetAT1orAT2(0, "AT2");
            SetAT3(0);
            SetTopsAttenuation(15, "AT1");
            SetTopsAttenuation(15, "AT2");
            double pin0 = ReadAbusIndBm("ABUS_DET_MOD_FLT", 947);
            for (int i = 1; i < 30; i++)
            {
                SetAT3(i);
                double pin1 = ReadAbusIndBm("ABUS_DET_MOD_FLT", 947);
                double delta = pin0 - pin1;
                pin0 = pin1;
                // Each reading becomes the baseline for the next step, so this compares
                // neighbouring settings, not the starting level.
                if (delta > 0.75 && delta < 1.25)
                {
                    dRef = i;
                    break;
                }
            }
            SetAT3(30);
            pin0 = ReadAbusIndBm("ABUS_DET_MOD_FLT", 1000);
            for (int i = 29; i > 0; i--)
            {
                SetAT3(i);
                double pin1 = ReadAbusIndBm("ABUS_DET_MOD_FLT", 947);
                // Reversed order because attenuation now falls, so a detector that tracks reads
                // higher at each step.
                double delta = pin1 - pin0;
                pin0 = pin1;
                if (delta > 0.75 && delta < 1.25)
                {
                    dMeas = i;
                    // Returns at once; dRef keeps its value from the first sweep.
                    return;
                }
            }
        }

        private void SetFreqDivider(int denominator)
        {
            uint regValue = 0;
            m_CRFSHardware.HW_CONTROL_REG4.Get(ref regValue);
            regValue &= 0xFE7F;
            // REG4 bits 7–8 take 3, 1, 2 or 0 for dividers 1, 2, 4 and 8. Any other denominator
            // gets 3, the same as 1.
            switch (denominator)
            {
                case 1:
                    regValue |= 3 << 7;
                    break;
                case 2:
                    regValue |= 1 << 7;
                    break;
                case 4:
                    regValue |= 2 << 7;
                    break;
                case 8:
                    regValue |= 0 << 7;
                    break;
                default:
                    regValue |= 3 << 7;
                    break;
            }
            m_CRFSHardware.HW_CONTROL_REG4.Set(regValue, true);
        }

        /// <summary>
        /// Set Top loop AT1 or AT2.
        /// </summary>
        /// <param name="atten">The attenuation in dB: only 0, 5, 10, and 15 are valid values as input.</param>
        /// <param name="at1OrAt2">Specify which atteunuator was controlled</param>
        private void SetTopsAttenuation(int atten, string at1OrAt2)
        {
            int attenValue;

            // Codes 3, 2, 1 and 0 stand for 0, 5, 10 and 15 dB. Any other input gets 0, the same
            // as 15 dB.
            switch (atten)
            {
                case 0:
                    attenValue = 3;
                    break;
                case 5:
                    attenValue = 2;
                    break;
                case 10:
                    attenValue = 1;
                    break;
                case 15:
                    attenValue = 0;
                    break;
                default:
                    attenValue = 0;
                    break;
            }

            uint regValue = 0;
            m_CRFSHardware.HW_CONTROL_REG3.Get(ref regValue);

            // AT1 is REG3 bits 7–8 and AT2 is bits 5–6, between the band bits and the AT3 field.
            // An unknown selector writes the register back unchanged.
            if (at1OrAt2.Equals("AT1"))
            {
                regValue = (regValue & 0xFE7F) | (uint)(attenValue << 7);
            }
            else if (at1OrAt2.Equals("AT2"))
            {
                regValue = (regValue & 0xFF9F) | (uint)(attenValue << 5);
            }
            m_CRFSHardware.HW_CONTROL_REG3.Set(regValue, true);
        }
        #endregion
    }

    /// <summary>
    /// Describes one analog-bus line: the lookup name, a configuration word, linear scaling, an
    /// accepted min–max range and a unit label. Fields are public and mutable, and GetABusInfo
    /// returns the table's own instances, so a change made by one caller is seen by all.
    /// </summary>
    public class ABusStruct
    {
        public string name;
        public ushort configValue;
        public double scalingSlope;
        public double scalingOffset;
        public double minValue;
        public double maxValue;
        public string unit;

        /// <summary>
        /// Used for the voltage, current and temperature lines; for example, +5VA has slope 1,
        /// offset 0 and range 4.9–5.1 V.
        /// </summary>
        public ABusStruct(string _name, ushort _configValue, double _scalingSlope, double _scalingOffset, double _minValue, double _maxValue, string _unit)
        {
            name = _name;
            configValue = _configValue;
            scalingSlope = _scalingSlope;
            scalingOffset = _scalingOffset;
            minValue = _minValue;
            maxValue = _maxValue;
            unit = _unit;
        }

        /// <summary>
        /// Used for the _DBM rows, all with range -200 to 100 dBm; slope and offset are fixed at 1
        /// and 0.
        /// </summary>
        public ABusStruct(string _name, ushort _configValue, double _minValue, double _maxValue, string _unit, double _couplingFactor)
        {
            name = _name;
            configValue = _configValue;
            minValue = _minValue;
            maxValue = _maxValue;
            unit = _unit;
            scalingSlope = 1;
            scalingOffset = 0;
        }
    }

    /// <summary>
    /// GetABusLineID turns a name into a row index, and GetABusInfo turns an index back into the
    /// row. Each _DBM row shares its configuration word with a voltage row but has its own index.
    /// </summary>
    public class ABusUtility
    {
        // Setting each ABus Lines related information to static member "ABusLines"
        // Except name, configValue, minVal, maxVal and unit, all the other setting are default
        // Some of ABUS lines needs to be converted to dBm, in this case, the Unit needs to be "dBm"
        // and the couplingFactor parameter needs to be set.
        // Check ABUS_DET_SYNTH, ABUS_DET_LO, ABUS_DET_MOD, ABUS_DET_MOD_FLT for details
        private static ABusStruct[] ABusLines = 
        {
  new ABusStruct("ABUS_+32CHK",           0x000F, 6.097560975609756 , 0,   30.900,    32.900,        "V") ,
  new ABusStruct("ABUS_+12CHK",           0x000b, 2.000000000000000 , 0,   10.800,    13.200,        "V") ,
  new ABusStruct("+10VA",                 0x0008, 1.110232558139535 , 0,   9.600,     10.000,        "V") ,
  new ABusStruct("+5VA",                  0x0100, 1.000000000000000 , 0,   4.900,     5.100,         "V") ,
  new ABusStruct("+3.3VA",                0x0200, 1.000000000000000 , 0,   3.200,     3.400,         "V") ,
  new ABusStruct("ACOM",                  0x0014, 1.000000000000000 , 0,   -0.020,    0.020,         "V") ,
  new ABusStruct("-3.3VA",                0x000e, 1.000000000000000 , 0,   -3.400,    -3.200,        "V") ,
  new ABusStruct("-5VA",                  0x000c, 1.000000000000000 , 0,   -5.100,    -4.900,        "V") ,
  new ABusStruct("-6.1VA",                0x000a, 1.000000000000000 , 0,   -6.200,    -5.700,        "V") ,
  new ABusStruct("-10VA",                 0x0009, 1.110232558139535 , 0,   -10.000,   -9.800,        "V") ,
  new ABusStruct("ABUS_AMP_BIAS1",        0x0045, -61.72839506172840,        679.01234567901240,        140.0 ,     180.0 , "mA") ,
  new ABusStruct("ABUS_AMP_BIAS2",        0x0046, -61.72839506172840,        679.01234567901240,        140.0 ,     180.0 , "mA") ,
  new ABusStruct("ABUS_-2.5V_REF",        0x0010, 1.000000000000000 , 0,   -2.520,    -2.470,        "V") ,
  new ABusStruct("ABUS_+2.5V_REF",        0x0013, 1.000000000000000 , 0,    2.480,    2.520,         "V") ,
  new ABusStruct("ABUS_VCO_VTUNE",        0x000d, 3.4482758620689657, 0,   0.280,     17.000,        "V") ,
  new ABusStruct("ABUS_DET_SYNTH",        0x0016, 1.000000000000000 , 0,   0.000,     6.000,         "V") ,
  new ABusStruct("ABUS_DET_SYNTH_DBM",    0x0016, -200, 100, "dBm", 0.172),
  new ABusStruct("ABUS_LO_MOD_DRIVE",     0x0024, 1.000000000000000 , 0,   -10.000,   10.000,        "V") ,
  new ABusStruct("ABUS_PRE_LEVEL_REF",    0x0025, 1.000000000000000 , 0,   -10.000,   10.000,        "V") ,
  new ABusStruct("ABUS_PRE_LEVEL_DET",    0x0027, 1.000000000000000 , 0,   -10.000,   10.000,        "V") ,
  new ABusStruct("ABUS_LO_LEVEL_REF_DAC", 0x0017, 1.000000000000000 , 0,   0.000,     2.500,         "V") ,
  new ABusStruct("ABUS_DET_LO",           0x0026, 1.000000000000000 , 0,   0.000,     5.000,         "V") ,
  new ABusStruct("ABUS_DET_LO_DBM",       0x0026, -200, 100, "dBm", 0.060),
  new ABusStruct("ABUS_I_P",              0x0043, 1.000000000000000 , 0,   -10.000,   10.000,        "V") ,
  new ABusStruct("ABUS_I_N",              0x0042, 1.000000000000000 , 0,   -10.000,   10.000,        "V") ,
  new ABusStruct("ABUS_Q_P",              0x0041, 1.000000000000000 , 0,   -10.000,   10.000,        "V") ,
  new ABusStruct("ABUS_Q_N",              0x0040, 1.000000000000000 , 0,   -10.000,   10.000,        "V") ,
  new ABusStruct("ABUS_VBLO_DAC",         0x0011, 1.000000000000000 , 0,   -10.000,   10.000,        "V") ,
  new ABusStruct("ABUS_QUAD_DAC",         0x0012, 1.000000000000000 , 0,   -10.000,   10.000,        "V") ,
  new ABusStruct("ABUS_QUAD_LOOP",        0x0300, 2.000000000000000 , 0,   -4.000,    -0.700,        "V") ,
  new ABusStruct("ABUS_DET_MOD",          0x0015, 1.000000000000000 , 0,   0.000,     0.200,         "V") ,
  new ABusStruct("ABUS_DET_MOD_DBM",      0x0015, -200, 100, "dBm", 0.110),
  new ABusStruct("ABUS_TEMP_CTRL_CURR",   0x0082, 1.000000000000000 , 0,   -10.000,   10.000,        "V") ,
  new ABusStruct("ABUS_ALC_TEMP",         0x0084, 100.000000000000000, 0,  0.000,     100.000,       "°C") ,
  new ABusStruct("ABUS_ALC_DETECTOR",     0x0083, 0.19936204146730463, 0,  -0.100,    2.000,         "V") ,
  new ABusStruct("ABUS_ALC_LOG_DET",      0x0085, 1.000000000000000 , 0,   -10.000,   10.000,        "V") ,
  new ABusStruct("ABUS_ALC_REF",          0x0086, 1.000000000000000 , 0,   -3.000,    5.000,         "V") ,
  new ABusStruct("ABUS_-10VPALC",         0x0087, 2.000000000000000 , 0,   -10.200,   -9.800,        "V") ,
  new ABusStruct("ABUS_ALC_LOOP_INT",     0x0044, 2.000000000000000 , 0,   -15.000,   15.000,        "V") ,
  new ABusStruct("ABUS_ALC_MOD",          0x0047, 1.000000000000000 , 0,   -10.000,   10.000,        "V") ,
  new ABusStruct("ABUS_ALC_BULK_R_DAC",   0x0020, 1.000000000000000 , 0,   -2.000,    2.000,         "V") ,
  new ABusStruct("ABUS_ALC_MOD_BIAS_DAC", 0x0021, 1.000000000000000 , 0,   -10.000,   10.000,        "V") ,
  new ABusStruct("ABUS_ALC_MOD_OFFSET_DAC", 0x0022, 1.000000000000000 , 0, -2.000,    2.000,         "V") ,
  new ABusStruct("ABUS_ALC_LOG_OFFSET_DAC", 0x0023, 1.000000000000000 , 0, -10.000,   10.000,        "V") ,
  new ABusStruct("ABUS_DET_MOD_FLT",       0x0081, 1.000000000000000, 0,      0.000,     5.000,      "V") ,
  new ABusStruct("ABUS_DET_MOD_FLT_DBM",   0x0081, -200, 100, "dBm", 0.081),
        };

        public static int GetABusLineID(string name)
        {
            foreach (ABusStruct aBusLine in ABusLines)
            {
                // String.Compare(string, string) is case-sensitive and culture-aware, and the
                // first matching row wins. Array.IndexOf finds that same row by reference, giving
                // the loop position. A null or unknown name returns -1.
                if (String.Compare(name, aBusLine.name) == 0)
                {
                    return Array.IndexOf(ABusLines, aBusLine);
                }
            }
            return -1;
        }

        public static ABusStruct GetABusInfo(int id)
        {
            ABusStruct aBusStruct = null;
            // The bound 46 equals the table's row count, so adding rows means raising it. An index
            // outside 0–45, including -1 from a failed lookup, returns null.
            if (id >= 0 && id < 46)
            {
                aBusStruct = ABusLines[id];
            }
            return aBusStruct;
        }
    }
}
