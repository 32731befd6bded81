/*
 * Runs self-tests on the external mixer front end board and logs each result through the shared
 * self-test utilities. The power-supply test builds a table of diagnostic nodes, each with a name,
 * mux position, scale factor and limits. For each node it selects the mux position, reads one of
 * eight ADC channel latches, converts and scales the raw count, and hands the value to CheckLimit,
 * which appends a Pass or Fail line to the utilities' result buffer. Bind must run before any
 * test, because it fetches both helper objects and binds all nine latches. WriteHeader opens the
 * log files on first use, and CleanUp closes them. A return value of true means a failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>
    /// This class is used for external mixer front end board self test.
    /// It is only related to the external mixer front end board.
    /// </summary>
    public class EXTCFrontEndSelfTest : LogicalMeasHW
    {
        /// <summary>
        /// Channel latch N returns the ADC count for whichever mux position in its block is
        /// currently selected by DiagMuxLatch.
        /// </summary>
        public Latch DiagADCChan0Latch;
        public Latch DiagADCChan1Latch;
        public Latch DiagADCChan2Latch;
        public Latch DiagADCChan3Latch;
        public Latch DiagADCChan4Latch;
        public Latch DiagADCChan5Latch;
        public Latch DiagADCChan6Latch;
        public Latch DiagADCChan7Latch;
        /// <summary>
        /// Selects which diagnostic node feeds the ADC channels, and must be set before any channel
        /// latch is read.
        /// </summary>
        public Latch DiagMuxLatch;

        private EXTCFrontEndSelfTestUtils  m_EXTCFrontEndSelfTestUtils;
        private FPGAUpdate m_ExtcFpgaUpdate;

        /// <summary>
        /// Must run before any test, since every test dereferences m_EXTCFrontEndSelfTestUtils and
        /// reads through these latches.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_EXTCFrontEndSelfTestUtils = (EXTCFrontEndSelfTestUtils)hwMgr.GetHardware("EXTCFrontEndSelfTestUtils");

            // This can come back null, and FpgaVersionTest checks for that before using it.
            m_ExtcFpgaUpdate   = (FPGAUpdate)hwMgr.GetHardware("FrontEndFPGAUpdate");

            DiagADCChan0Latch.Bind(hwMgr);
            DiagADCChan1Latch.Bind(hwMgr);
            DiagADCChan2Latch.Bind(hwMgr);
            DiagADCChan3Latch.Bind(hwMgr);
            DiagADCChan4Latch.Bind(hwMgr);
            DiagADCChan5Latch.Bind(hwMgr);
            DiagADCChan6Latch.Bind(hwMgr);
            DiagADCChan7Latch.Bind(hwMgr);

            DiagMuxLatch.Bind(hwMgr);
        }

        public override void Init()
        {
        }

        /// <summary>
        /// To some cleanup work after finishing this execution.
        /// </summary>
        public void CleanUp()
        {
            // Flushes and closes both log writers and clears the buffered results, so a later
            // WriteHeader reopens the files.
            m_EXTCFrontEndSelfTestUtils.CloseLogFile();
        }

        #region
        public bool FpgaVersionTest()
        {
            bool retVal =  false;
            // WriteHeader also opens the log files if they are not open yet, so it has to come
            // before any CheckLimit call.
            m_EXTCFrontEndSelfTestUtils.WriteHeader("FpgaVersionTest");
            if (m_ExtcFpgaUpdate == null)
            {
                retVal = true;
                return retVal;
            }
            uint version = m_ExtcFpgaUpdate.ControlCodeVersion;

            return retVal;
        }

        #endregion

        /// <summary>
        ///  Check measured ADC readings against limits
        /// </summary>
        /// <returns>Pass or Fail</returns>
        public bool PowerSupplyTest()
        {
            bool result = false;

            ArrayList thisList = new ArrayList();

            m_EXTCFrontEndSelfTestUtils.WriteHeader("PowerSupplyTest");
            thisList = InitializeAbusTable();
            // CheckLimit returns true on a failure, so true here means at least one node was out
            // of range.
            result = TestAbusNodes(thisList);

            return result;
        }

        /// <summary>
        /// Each row is name, mux position, scale factor, inclusive minimum and maximum, and unit.
        /// The mux position picks the ADC channel in blocks of eight: 0–7 is channel 0, 8–15 is
        /// channel 1, and so on, while channel 7 covers 56–71. Positions above 71 make ReadDiagADC
        /// throw. Rows are tested in list order.
        /// </summary>
        private ArrayList InitializeAbusTable()
        {
            ArrayList retList = new ArrayList();

            AddRow(retList, "+1.25 V", 0, 1, 1.1875, 1.3125, "V");
            AddRow(retList, "SAFE ICC3", 3, 100, 75, 115, "mA");
            AddRow(retList, "SAFE ICC5", 5, 100, 120, 200, "mA");
            AddRow(retList, "TWA1_DET", 8, 1, 0.3, 1.5, "V");
            AddRow(retList, "TWA2_DET", 9, 1, 0.3, 1.5, "V");
            // Example: mux 11 is read on channel 1. The count is converted to volts, multiplied by
            // 3, and must land within 4.75 to 5.25 inclusive to pass.
            AddRow(retList, "+5 V", 11, 3, 4.75, 5.25, "V");
            AddRow(retList, "SAFE TWA5_DET", 12, 1, 0.3, 1.5, "V");
            AddRow(retList, "SAFE TWA4_DET", 15, 1, 0.3, 1.5, "V");
            AddRow(retList, "SAFE TWAD1", 16, 5, 5.7, 6.3, "V");
            AddRow(retList, "SAFE TWAD2", 17, 5, 5.7, 6.3, "V");
            AddRow(retList, "SAFE TWAD4", 19, 5, 5.7, 6.3, "V");
            AddRow(retList, "SAFE TWAD5", 20, 5, 5.7, 6.3, "V");
            AddRow(retList, "SAFE IFAD1", 23, 5, -100, 100, "V");
            AddRow(retList, "SAFE TWAG1", 24, -2, -4.99, -1, "V");
            AddRow(retList, "SAFE TWAG2", 25, -2, -4.99, -1, "V");
            AddRow(retList, "SAFE TWAG4", 27, -2, -4.99, -1, "V");
            AddRow(retList, "SAFE TWAG5", 28, -2, -4.99, -1, "V");
            AddRow(retList, "-10 V", 31, -4.87, -10.6, -9.5, "V");
            AddRow(retList, "SAFE IFAG1", 32, 1, -100, 100, "V");
            AddRow(retList, "SAFE IFAD1I", 33, 34.24657534246575, -100, 100, "mA");
            AddRow(retList, "-15 V", 37, -10, -15.75, -14.25, "V");
            AddRow(retList, "+8 V (A)", 41, 5, 7.6, 8.4, "V");
            AddRow(retList, "+8 V (B)", 42, 5, 7.6, 8.4, "V");
            AddRow(retList, "+10 V", 43, 5, 9.5, 10.5, "V");
            AddRow(retList, "+15 V", 47, 13, 14.25, 15.75, "V");
            AddRow(retList, "+9 V", 49, 5, 8.55, 9.45, "V");
            AddRow(retList, "5.2 V", 50, 5, 4.94, 5.46, "V");
            AddRow(retList, "3.3 V", 51, 2, 3.135, 3.465, "V");
            AddRow(retList, "2.5 V", 52, 2, 2.375, 2.625, "V");
            AddRow(retList, "VLO1", 53, 3, 2.8, 5.6, "V");
            AddRow(retList, "VLO2", 54, 3, 2.8, 5.6, "V");
            AddRow(retList, "PEAK_DETECT_BCT", 56, 1, -100, 100, "V");
            AddRow(retList, "LOG_VIDEO_SENSE", 57, 1, -100, 100, "V");
            AddRow(retList, "+3.3 V RF", 61, 2.617, 3.135, 3.465, "V");
            AddRow(retList, "+5 V RF_AMP", 62, 2.617, 4.75, 5.25, "V");
            AddRow(retList, "-3.3 V RF", 65, -2.511, -3.47, -3.14, "V");
            AddRow(retList, "-2.8 V RF", 66, -2.511, -2.9, -2.7, "V");
            AddRow(retList, "-5.2 V", 69, -3, -5.46, -4.94, "V");
            AddRow(retList, "-7 V", 70, -5, -7.35, -6.65, "V");

            return retList;
        }

        /// <summary>
        /// Copies the arguments into a new FEDiagnosticAbus and appends it, so table order is test
        /// and log order.
        /// </summary>
        private void AddRow(ArrayList thisList, string name, UInt32 muxPos, double scaleFactor,
            double minValue, double maxValue, string unit)
        {
            FEDiagnosticAbus row = new FEDiagnosticAbus();

            row.Name = name;
            row.MuxPosition = muxPos;
            row.ScaleFactor = scaleFactor;
            row.MinValue = minValue;
            row.MaxValue = maxValue;
            row.Unit = unit;

            thisList.Add(row);
        }

        private bool TestAbusNodes(IEnumerable nodesList)
        {
            bool failure = false;

            IEnumerator itr = nodesList.GetEnumerator();
            while (itr.MoveNext())
            {
                // An element that is not an FEDiagnosticAbus becomes null here, and TestNode then
                // throws when it reads node.Name.
                FEDiagnosticAbus node = itr.Current as FEDiagnosticAbus;

                failure = failure || TestNode(node);
            }
            return failure;
        }

        private bool TestNode(FEDiagnosticAbus node)
        {
            double readADC = 0;
            string testName = node.Name;

            readADC = ReadDiagADC(node.MuxPosition, node.ScaleFactor);
            
            // The bounds are inclusive on both ends. This appends a formatted Pass or Fail line to
            // the shared result buffer and returns true on Fail.
            return m_EXTCFrontEndSelfTestUtils.CheckLimit(
                testName, readADC, node.MinValue, node.MaxValue);
        }

        /// <summary>
        /// This method takes a MUX index and scaling factor, and returns a scaled double determined from the APD file
        /// </summary>
        /// <param name="diagMuxSelection">the MUX index from FEDiagnosticAbus.cs</param>
        /// <param name="scalingValue">the scaling factor from FEDiagnosticAbus.cs</param>
        private double ReadDiagADC(uint diagMuxSelection, double scalingValue)
        {
            double read_value = 0.0;
            UInt32 uivalue = 0;
            // If the mux latch is missing or unbound, no hardware is touched and the method
            // returns 0.0 without an error.
            if ((DiagMuxLatch != null) && DiagMuxLatch.Bound)
            {
                DiagMuxLatch.Set(diagMuxSelection);
                // The pause has to stay between Set and Get. Reading first would return the count
                // for the previously selected node.
                SystemTimer.Tarry(0.01);            // Let the FPGA load the mux settings
                if (diagMuxSelection >= 0 && diagMuxSelection <= 7)
                {
                    // If a channel latch is missing or unbound, uivalue stays 0, so the result is
                    // 0. That passes only for rows whose range includes zero.
                    if ((DiagADCChan0Latch != null) && DiagADCChan0Latch.Bound)
                    {
                        DiagADCChan0Latch.Get(ref uivalue);                                   // Chan0,   0 to 7
                    }
                }
                else if (diagMuxSelection >= 8 && diagMuxSelection <= 15)
                {
                    if ((DiagADCChan1Latch != null) && DiagADCChan1Latch.Bound)
                    {
                        DiagADCChan1Latch.Get(ref uivalue);                                   // Chan1,   8 to 15
                    }
                }
                else if (diagMuxSelection >= 16 && diagMuxSelection <= 23)
                {
                    if ((DiagADCChan2Latch != null) && DiagADCChan2Latch.Bound)
                    {
                        DiagADCChan2Latch.Get(ref uivalue);                                   // Chan2,   16 to 23
                    }
                }
                else if (diagMuxSelection >= 24 && diagMuxSelection <= 31)
                {
                    if ((DiagADCChan3Latch != null) && DiagADCChan3Latch.Bound)
                    {
                        DiagADCChan3Latch.Get(ref uivalue);                                   // Chan3,   24 to 31
                    }
                }
                else if (diagMuxSelection >= 32 && diagMuxSelection <= 39)
                {
                    if ((DiagADCChan4Latch != null) && DiagADCChan4Latch.Bound)
                    {
                        DiagADCChan4Latch.Get(ref uivalue);                                   // Chan4,   32 to 39
                    }
                }
                else if (diagMuxSelection >= 40 && diagMuxSelection <= 47)
                {
                    if ((DiagADCChan5Latch != null) && DiagADCChan5Latch.Bound)
                    {
                        DiagADCChan5Latch.Get(ref uivalue);                                   // Chan5,   40 to 47
                    }
                }
                else if (diagMuxSelection >= 48 && diagMuxSelection <= 55)
                {
                    if ((DiagADCChan6Latch != null) && DiagADCChan6Latch.Bound)
                    {
                        DiagADCChan6Latch.Get(ref uivalue);                                   // Chan6,   48 to 55
                    }
                }
                else if (diagMuxSelection >= 56 && diagMuxSelection <= 71)                    // Chan7,   56 to 71
                {
                    if ((DiagADCChan7Latch != null) && DiagADCChan7Latch.Bound)
                    {
                        DiagADCChan7Latch.Get(ref uivalue);
                    }
                }
                else
                {
                    // This throws after the mux latch has already been set to the out-of-range
                    // position, and no reading is converted.
                    throw new System.Exception("Requested MuxSelection Does Not Exist");
                }

                // Example: a count of 1000 gives 0.6103515625, and a scale factor of 5 then gives
                // about 3.052.
                read_value = uivalue * 6.103515625e-4;    // convert value to volt by multiple 6.103515625e-4
                read_value = read_value * scalingValue;
            }
            return read_value;
        }

    }
}
