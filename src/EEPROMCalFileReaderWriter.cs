/*
 * Passes calibration file reads and writes for an assembly through to that assembly's own
 * ReadCalFile and WriteCalFile. There is one overload for each file type: DataTable, BasicCalFile,
 * IntegerCalFile and FlatnessCalFile. The C# compiler picks the overload from the static type of
 * the file argument. Every method ignores a null assembly and turns any exception into an
 * initialization-failure report on the shared HadsErrorBuilder. So callers never see a throw and
 * cannot tell from the return whether a transfer failed.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;
using System.Data;

namespace HADS
{
    public class EEPROMCalFileReaderWriter
    {
        #region general member declarations
        /// <summary>
        /// Created once by the static constructor and returned by Instance; the public constructor
        /// can still build further objects.
        /// </summary>
        private static EEPROMCalFileReaderWriter m_instance;
        private AlignDataFactory m_AlignDataFactory;
        #endregion

        #region Constructors

        public EEPROMCalFileReaderWriter()
        {
            // Captures the shared AlignDataFactory at construction.
            m_AlignDataFactory = AlignDataFactory.Instance;
        }

        static EEPROMCalFileReaderWriter()
        {
            m_instance = new EEPROMCalFileReaderWriter();
        }

        #endregion

        #region public method declarations

        public static EEPROMCalFileReaderWriter Instance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// Writes the table as cal file calFileNum of assy; only the exception message is reported,
        /// not its type or stack.
        /// </summary>
        public void WriteFileForAssy(LogicalMeasHW assy, int calFileNum, System.Data.DataTable daT)
        {
            if (assy != null)
            {
                try
                {
                    assy.WriteCalFile(calFileNum, daT);
                }
                catch (System.Exception ex)
                {
                    // The report goes to HadsErrorBuilder directly, because this class derives
                    // from nothing and so has no insertError of its own.
                    HadsErrorBuilder.Instance.insertReport(ReportEnumType.HW_ERR_T_INITIALIZATION_FAILED, ex.Message);

                }
            }
        }

        /// <summary>
        /// What runs depends on the overrides assy provides. For example, EconomyUWPreampGain
        /// overrides the DataTable and BasicCalFile forms as empty methods, so writing to it
        /// through them does nothing.
        /// </summary>
        public void WriteFileForAssy(LogicalMeasHW assy, int calFileNum, BasicCalFile file)
        {
            if (assy != null)
            {
                try
                {
                    assy.WriteCalFile(calFileNum, file);
                }
                catch (System.Exception ex)
                {
                    HadsErrorBuilder.Instance.insertReport(ReportEnumType.HW_ERR_T_INITIALIZATION_FAILED, ex.Message);

                }
            }
        }


        public void WriteFileForAssy(LogicalMeasHW assy, int calFileNum, IntegerCalFile file)
        {
            if (assy != null)
            {
                try
                {
                    assy.WriteCalFile(calFileNum, file);
                }
                catch (System.Exception ex)
                {
                    HadsErrorBuilder.Instance.insertReport(ReportEnumType.HW_ERR_T_INITIALIZATION_FAILED, ex.Message);

                }
            }
        }

        public void WriteFileForAssy(LogicalMeasHW assy, int calFileNum, FlatnessCalFile file)
        {
            if (assy != null)
            {
                try
                {
                    assy.WriteCalFile(calFileNum, file);
                }
                catch (System.Exception ex)
                {
                    HadsErrorBuilder.Instance.insertReport(ReportEnumType.HW_ERR_T_INITIALIZATION_FAILED, ex.Message);

                }
            }
        }

        /// <summary>
        /// Reads pass the caller's object to assy.ReadCalFile and return nothing, so any data read
        /// comes back through that object. On failure the object holds whatever the assembly left
        /// in it.
        /// </summary>
        public void ReadFileForAssy(LogicalMeasHW assy, int calFileNum, System.Data.DataTable daT)
        {
            if (assy != null)
            {
                try
                {
                    assy.ReadCalFile(calFileNum, daT);
                }
                catch (System.Exception ex)
                {
                    HadsErrorBuilder.Instance.insertReport(ReportEnumType.HW_ERR_T_INITIALIZATION_FAILED, ex.Message);

                }
            }
        }


        public void ReadFileForAssy(LogicalMeasHW assy, int calFileNum, BasicCalFile file)
        {
            if (assy != null)
            {
                try
                {
                    assy.ReadCalFile(calFileNum, file);
                }
                catch (System.Exception ex)
                {
                    HadsErrorBuilder.Instance.insertReport(ReportEnumType.HW_ERR_T_INITIALIZATION_FAILED, ex.Message);

                }
            }
        }



        /// <summary>
        /// A null assy returns without any report, unlike a failing read, which reports.
        /// </summary>
        public void ReadFileForAssy(LogicalMeasHW assy, int calFileNum, IntegerCalFile file)
        {
            if (assy != null)
            {
                try
                {
                    assy.ReadCalFile(calFileNum, file);
                }
                catch (System.Exception ex)
                {
                    HadsErrorBuilder.Instance.insertReport(ReportEnumType.HW_ERR_T_INITIALIZATION_FAILED, ex.Message);

                }
            }
        }

        public void ReadFileForAssy(LogicalMeasHW assy, int calFileNum, FlatnessCalFile file)
        {
            if (assy != null)
            {
                try
                {
                    assy.ReadCalFile(calFileNum, file);
                }
                catch (System.Exception ex)
                {
                    HadsErrorBuilder.Instance.insertReport(ReportEnumType.HW_ERR_T_INITIALIZATION_FAILED, ex.Message);

                }
            }
        }

        #endregion


    }
}
