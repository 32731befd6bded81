/*
 * Collects self-test results as formatted text in a StringBuilder and writes them to two files: a
 * log opened for appending and a current-result file overwritten on each open. Init must run first
 * to create the builder. WriteHeader or WriteSpacialHeader opens the files when needed, the Check
 * methods add Pass/Fail lines, WriteCurrentTestResultString copies the text to both files and
 * clears it, and CloseLogFile ends the session.
 */
using System;
using System.IO;
using System.Text;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.HardwareManagement;
using Agilent.Physics.Utilities;
using Agilent.Physics.HardwareDatabase;

namespace HADS
{
    public class RFIOSelfTestUtils : LogicalMeasHW
    {
        /// <summary>
        /// Size limit in bytes. A log larger than this is deleted before the next open, so the new
        /// log starts empty.
        /// </summary>
        private const long RFIOSelfTestLogLimitInByte = 64000000;

        private StreamWriter m_StreamWriter;
        private StreamWriter m_CurrentResultWriter;
        private StringBuilder m_ResultSb;

        public RFIOSelfTestUtils()
        {
            this.m_StreamWriter = null;
            this.m_CurrentResultWriter = null;
        }

        public override void Bind(HardwareManager hwMgr)
        {
        }

        public override void Init()
        {
            this.m_ResultSb = new StringBuilder();
        }

        public bool OpenLogFile()
        {
            // Returns true when the files are already open and false after opening them here, so
            // the result tells whether this call did the opening.
            if (!Equals(this.m_StreamWriter, null))
            {
                return true;
            }

            // The log path comes from a registry value, with a fixed default when that value is
            // missing or empty.
            String _RFIOSelfTestFileName = RegistryAccess.Instance.GetStringSAPhysicsRegistryValue("RFIOSelfTestFile");
            if (String.IsNullOrEmpty(_RFIOSelfTestFileName))
            {
                _RFIOSelfTestFileName = @"E:\Agilent\Instrument\RFIOSelfTestLog.rtf";
            }

            FileInfo fLog = new FileInfo(_RFIOSelfTestFileName);
            if (fLog.Exists && fLog.Length > RFIOSelfTestLogLimitInByte)
            {
                fLog.Delete();
            }

            String RFIOSelfTestCurrentFileName = @"E:\Agilent\Instrument\_RFIOSelfTestCurrentResult.txt";
            this.m_CurrentResultWriter = new StreamWriter(RFIOSelfTestCurrentFileName, false);
            // The current-result file is overwritten on each open, while the log is appended to.
            this.m_StreamWriter = new StreamWriter(_RFIOSelfTestFileName, true);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("\n================================================================");
            sb.AppendFormat("Test Begins at: {0}\n", DateTime.Now.ToString());
            // The start banner with the local time goes into the buffer and reaches the files only
            // through WriteCurrentTestResultString.
            this.m_ResultSb.Append(sb);
            return false;
        }

        public void CloseLogFile()
        {
            // Does nothing when no log is open. Otherwise the buffer is cleared without being
            // written, so results not yet written are lost.
            if (!Equals(this.m_StreamWriter, null))
            {
                this.m_StreamWriter.Flush();
                this.m_StreamWriter.Close();
                this.m_ResultSb.Clear();
                this.m_StreamWriter = null;
                this.m_CurrentResultWriter.Flush();
                this.m_CurrentResultWriter.Close();
                this.m_CurrentResultWriter = null;
            }
        }    

        // Return true if failed
        public bool CheckLowerLimit(String name, double measValue, double lowerLimit)
        {
            bool retVal = false;
            StringBuilder sb = new StringBuilder();
            // Uses fixed-width columns: the name left-aligned in 20 characters and the value
            // right-aligned in 10 with one decimal. A NaN value fails because the comparison is
            // false.
            sb.AppendFormat("{0,-20}, {1,10:0.0},         >= {2,-8:0.0},", name, measValue, lowerLimit);
            if (measValue >= lowerLimit)
            {
                sb.Append("  Pass");
            }
            else
            {
                sb.Append("  Fail");
                retVal = true;
            }
            this.m_ResultSb.AppendLine(sb.ToString());
            return retVal;
        }

        // Return true if failed
        public bool CheckLimit(String name, double measValue, double lowerLimit, double upperLimit)
        {
            bool retVal = false;
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0,-20}, {1,10:0.0}, {2,10:0.0} - ", name, measValue, lowerLimit);
            sb.AppendFormat("{0,-8:0.0},  ", upperLimit);
            // Both limits are inclusive, so with limits 1.0 and 5.0 a value of 5.0 passes and 5.05
            // fails.
            if (measValue >= lowerLimit && measValue <= upperLimit)
            {
                sb.Append("Pass");
            }
            else
            {
                sb.Append("Fail");
                retVal = true;
            }
            this.m_ResultSb.AppendLine(sb.ToString());
            return retVal;
        }

        public void WriteHeader(String header)
        {
            this.OpenLogFile();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("________________________________________________________________");
            sb.AppendFormat("Test for {0}:\n", header);
            sb.AppendLine("Name,                     MeasValue,      ValidRange,    Result");
            this.m_ResultSb.Append(sb);
        }

        public void WriteLine(String msg)
        {
            // Appends without opening the files, unlike the header methods.
            this.m_ResultSb.AppendLine(msg);
        }

        public void WriteSpacialHeader(String header, String title)
        {
            this.OpenLogFile();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("________________________________________________________________");
            sb.AppendFormat("Test for {0}:\n", header);
            // The title takes the first column, left-aligned in 24 characters, in place of the
            // fixed Name heading.
            sb.AppendFormat("{0, -24}, MeasValue,      ValidRange,    Result\n", title);
            this.m_ResultSb.Append(sb);
        }      

        public String GetTestResultString()
        {
            return this.m_ResultSb.ToString();
        }

        public void ClearTestResultString()
        {
            this.m_ResultSb.Clear();
        }

        public void WriteCurrentTestResultString()
        {
            // Needs the files opened by a header call. The same text goes to both files, each
            // flushed, before the buffer is cleared.
            this.m_StreamWriter.Write(this.m_ResultSb.ToString());
            this.m_StreamWriter.Flush();
            this.m_CurrentResultWriter.Write(this.m_ResultSb.ToString());
            this.m_CurrentResultWriter.Flush();
            this.m_ResultSb.Clear();
        }
    }
}
