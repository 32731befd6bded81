/*
 * Base for calibration signal generators, declaring the step-generator and CW-generator operations
 * that subclasses implement. Its file overload reads a text file of hexadecimal words and converts
 * them to 16-bit samples. It caps their number at the subclass's memory size and hands them to the
 * abstract count-and-array overload. Errors are reported through insertError rather than thrown.
 */
using System;
using System.IO;
using System.Globalization;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    public abstract class CalSignalGenerator : LogicalMeasHW
    {
        protected bool m_ValidHardware;
        protected abstract int StepGeneratorMemorySize { get; }

        #region Step Generator Interface Members
        public abstract void EnableStepGeneratorOutput(bool enabled);
        public abstract void ProgramStepGenerator(int count, ushort[] data);

        public virtual void ProgramStepGenerator(string filePath)
        {
            if (File.Exists(filePath))
            {
                StreamReader file = null;
                try
                {
                    file = new StreamReader(filePath);

                    if (file != null)
                    {
                        string stepFile = file.ReadToEnd();
                        // Example: "0x0010, 0x0020;" then a line break and "0x0030" becomes tokens
                        // 0010, 0020 and 0030, parsed as 16, 32 and 48 with count 3.
                        stepFile = stepFile.Replace("0x", "");
                        stepFile = stepFile.Replace(";", "");
                        stepFile = stepFile.Replace(Environment.NewLine, "");

                        char[] delimiters = new char[] {' ', ','};
                        string[] tokens = stepFile.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                        ushort[] newStep = new ushort[tokens.Length];

                        int i;
                        for(i=0; (i< tokens.Length) && (i < StepGeneratorMemorySize); ++i)
                        {
                            uint val = uint.Parse(tokens[i], System.Globalization.NumberStyles.AllowHexSpecifier);
                            // Only the low 16 bits are kept, so "1FFFF" becomes 0xFFFF.
                            newStep[i] = (ushort)val;
                        }

                        // i counts the parsed entries, and tokens past StepGeneratorMemorySize are
                        // ignored. A bad token throws inside the loop, so nothing is programmed.
                        ProgramStepGenerator(i, newStep);
                    }
                }
                catch (Exception ex)
                {
                    insertError(ReportEnumType.HW_ERR_T_INITIALIZATION_FAILED, string.Format("{0}.ProgramStepGenerator() - Exception occurred: {1}", GetType().Name, ex.Message.ToString()));
                }
                finally
                {
                    if (file != null)
                    {
                        file.Close();
                    }
                }
            }
            else
            {
                insertError(ReportEnumType.HW_ERR_T_INITIALIZATION_FAILED, string.Format("{0}.ProgramStepGenerator() - File does not exist at specified path", GetType().Name));
            }
        }
        #endregion
        #region CW Generator Interface Members
        /// <summary>
        /// Empty defaults, so a generator without a CW source inherits these no-ops.
        /// </summary>
        public virtual void EnableCwGeneratorOutput(bool enabled)
        {
        }

        public virtual void ProgramCwGenerator(double frequency, double powerLevel)
        {
        }
        #endregion
    }
}
