using System;
using System.IO;
using System.Text;

using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    public class EXTCFrontEndSelfTestUtils : LogicalMeasHW
    {
        /// <summary>
        /// Checked only when the log is opened. An existing log over this size is deleted before
        /// appending, so the log can exceed it during one session.
        /// </summary>
        private const int EXTCFrontEndSelfTestLogLimitInByte = 64000000; // File size limit 64 MB

        private StreamWriter m_StreamWriter;
        private StreamWriter m_CurrentResultWriter;

        /// <summary>
        /// Report text is collected here and written to both files only by
        /// WriteCurrentTestResultString. Init must run first, or appending throws.
        /// </summary>
        private StringBuilder m_ResultFECtest;         // To accumulate all the log result

        public EXTCFrontEndSelfTestUtils()
        {
            m_StreamWriter = null;
            m_CurrentResultWriter = null;
        }

        public override void Bind(HardwareManager hwMgr) { }
        public override void Init()
        {
            m_ResultFECtest = new StringBuilder();
        }

        /// <summary>
        /// To open the log file.  Return false if it was opened now, and true if it was already open
        /// </summary>
        public bool OpenLogFile()
        {
            if (!Object.Equals(m_StreamWriter, null))
            {
                return true;    // No need to open it once again
            }

            string strPath = RegistryAccess.Instance.GetStringSAPhysicsRegistryValue("EXTCFrontEndSelfTestFile");
            if (string.IsNullOrEmpty(strPath))
            {
                strPath = @"E:\Agilent\Instrument\FECSelfTestLog.rtf";
            }

            FileInfo fileInfo = new FileInfo(strPath);
            if (fileInfo.Exists && fileInfo.Length > EXTCFrontEndSelfTestLogLimitInByte)
            {
                fileInfo.Delete();                             // Delete it before it overwhelm the HD
            }
            m_StreamWriter = new StreamWriter(strPath, true);  // Open the file in Append mode

            // To save the latest test result
            string strCurrentResultPath = @"E:\Agilent\Instrument\_FECSelfTestCurrentResult.txt";
            // Overwritten on every open, so this file holds only the latest session, while the
            // main log keeps history.
            m_CurrentResultWriter = new StreamWriter(strCurrentResultPath, false);

            StringBuilder sb = new StringBuilder();

            // Add test begin time and date
            sb.AppendLine("\n================================================================");
            sb.AppendFormat("Test Begins at: {0}\n", System.DateTime.Now.ToString());

            // Adds the start banner to the buffer. It reaches disk only on the next
            // WriteCurrentTestResultString.
            m_ResultFECtest.Append(sb);     // Add test begin time and date
            return false;
        }

        /// <summary>
        /// Close the log file
        /// </summary>
        public void CloseLogFile()
        {
            // Check to see if the streamwriter is not null
            if (!Object.Equals(m_StreamWriter, null))
            {
                // Flush and close the stream writer
                m_StreamWriter.Flush();
                m_StreamWriter.Close();
                // Clear the stringbuilder variable
                m_ResultFECtest.Clear();
                // Set the stream writer to null
                m_StreamWriter = null;

                // Current_Result.txt to save the latest test result
                m_CurrentResultWriter.Flush();
                m_CurrentResultWriter.Close();
                m_CurrentResultWriter = null;
            }
        }

        /// <summary>
        /// Write test result into the log file
        /// </summary>
        public void WriteCurrentTestResultString()
        {
            m_StreamWriter.Write(m_ResultFECtest.ToString());
            m_StreamWriter.Flush();
    
            m_CurrentResultWriter.Write(m_ResultFECtest.ToString());
            m_CurrentResultWriter.Flush();
            m_ResultFECtest.Clear();                    // Done, go ahead to clear the container
        }

        /// <summary>
        /// Check the limit by using three input values.
        /// To report the test result to customer
        /// </summary>
        /// <param name="name">To report the test name</param>
        /// <param name="measValue">Measurment result, and actual value</param>
        /// <param name="lowerLimit">Lower bound of the limit</param>
        /// <returns>True if it failed, and inside limit range otherwise</returns>
        public bool CheckLowerLimit(string name, double measValue, double lowerLimit)
        {
            bool retVal = false;

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0,-20}, {1,10:0.000},          >= {2,-8:0.000}", 
                	name, measValue, lowerLimit);
           
            if (measValue >= lowerLimit)
            {
                sb.Append("Pass");
            }
            else
            {
                sb.Append("Fail");
                retVal = true;
            }
            m_ResultFECtest.AppendLine(sb.ToString());
            return retVal;
        }

        /// <summary>
        /// Check the limit by using three input values.
        /// To report the test result to customer
        /// Refer to CheckLowerLimit(string name, double measValue, double lowerLimit);
        /// </summary>
        public bool CheckLimit(string name, double measValue, double lowerLimit, double upperLimit)
        {
            bool retVal = false;

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0,-20}, {1,10:0.000}, {2,10:0.000} - ",
               name, measValue, lowerLimit);
            sb.AppendFormat("{0,-8:0.000},   ", upperLimit);
            if ((measValue >= lowerLimit) && (measValue <= upperLimit))
            {
                sb.Append("Pass");
            }
            else
            {
                sb.Append("Fail");
                retVal = true;
            }
            m_ResultFECtest.AppendLine(sb.ToString());
            return retVal;
        }


        /// <summary>
        /// To form the test format for the test report case, before executing each test.
        /// </summary>
        public void WriteHeader(string header)
        {
            OpenLogFile();

            StringBuilder sb = new StringBuilder();

            sb.AppendLine("-------------------------------------------------");
            sb.AppendFormat("Test for {0}:\n", header);
            sb.AppendLine("Name,                     MeasValue,      ValidRange,    Result");

            m_ResultFECtest.Append(sb);           // Test case name
        }

    }
}
