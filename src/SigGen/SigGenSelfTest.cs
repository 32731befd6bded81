/*
 * Runs source self-tests. Each public test writes a header and takes its cases and limits from a
 * named SourceSelfTestCalFile, or from fixed numbers. It drives the hardware through the self-test
 * utilities, DAC latches and service calls, and reads ABUS nodes through the diagnostics object.
 * Each test ORs together the booleans returned by the check calls. Bind must run before any test,
 * and CleanUp closes the utilities' log file. Most tests leave the hardware in the state their
 * last case set, apart from the few explicit restores noted below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;

namespace HADS.SigGen
{
    public class SigGenSelfTest : LogicalMeasHW
    {
        /// <summary>
        /// Interrupt bit cleared before each frequency step of the synthesizer test.
        /// </summary>
        private static Byte INT_BIT_SYNTH_OOL = 3;
        /// <summary>
        /// Bind calls Bind on this latch, so it must already hold an object by then.
        /// </summary>
        public StreamableLatch CRFSFpgsVersionLatch;
        private CRFSHardware m_CRFSHardware;
        private SigGenSelfTestUtils m_SigGenSelfTestUtils;
        private SigGenService m_SigGenService;
        private SRCCPllLockStatus m_pllLockStatus;
        private SRCCAnalog m_SRCCAnalog;
        private SRCCDigital m_SRCCDigital;
        private SigGenDiagnostics m_SigGenDiagnostics;

        /// <summary>
        /// Each part is looked up by name; a stored object of another type makes its cast throw.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_SigGenSelfTestUtils = (SigGenSelfTestUtils)hwMgr.GetHardware("SigGenSelfTestUtils");
            m_SigGenDiagnostics = (SigGenDiagnostics)hwMgr.GetHardware("SigGenDiagnostics");
            m_SigGenService = (SigGenService)hwMgr.GetHardware("SigGenService");
            m_CRFSHardware = (CRFSHardware)hwMgr.GetHardware("CRFSHardware");
            m_SRCCAnalog = (SRCCAnalog)hwMgr.GetHardware("SRCCAnalog");
            m_SRCCDigital = (SRCCDigital)hwMgr.GetHardware("SRCCDigital");
            m_pllLockStatus = (SRCCPllLockStatus)hwMgr.GetHardware("SRCCPllLockStatus");
            this.CRFSFpgsVersionLatch.Bind(hwMgr);
        }

        public void CleanUp()
        {
            m_SigGenSelfTestUtils.CloseLogFile();
        }

        public bool FpgaVersionTest()
        {
            // Starting at false and using |=, the result is true if any check call returned true;
            // |= does not short-circuit, so every check still runs.
            bool retVal = false;
            ushort measVal;

            m_SigGenSelfTestUtils.WriteHeader("FpgaVersionTest");

            ushort lowLimit_CRFSFpga = 38;
            ushort lowLimit_DigFpga = 46;
            ushort lowLimit_AnaFpga = 16;

            // Analog Source FPGA version - AL_FPGA
            measVal = m_SRCCAnalog.ControlCodeVersion;
            retVal |= m_SigGenSelfTestUtils.CheckLowerLimit("Analog_FPGA", measVal, lowLimit_AnaFpga);

            // Digital source FPGA version - DIG_FPGA_BRD
            measVal = m_SRCCDigital.ControlCodeVersion;
            retVal |= m_SigGenSelfTestUtils.CheckLowerLimit("Digital_FPGA", measVal, lowLimit_DigFpga);

            // CRFS FPGA version
            CRFSFpgsVersionLatch.Get(ref measVal);
            // Get overwrites measVal through the ref parameter with the latch's reading.
            retVal |= m_SigGenSelfTestUtils.CheckLowerLimit("CRFS_FPGA", measVal, lowLimit_CRFSFpga);

            return retVal;
        }

        public bool PowerSupplyTest()
        {
            bool retVal = false;

            m_SigGenSelfTestUtils.WriteHeader("PowerSupplyTest");

            // The "as" cast gives null for a file of another type, and the next line would then
            // throw NullReferenceException.
            SourceSelfTestCalFile calFile = AlignDataFactory.Instance.GetCalFile("SourceSelfTest_PowerSupply") as SourceSelfTestCalFile;
            List<int> indices = calFile.Indices;

            for(int i = 0; i < indices.Count; i ++)
            {
                SourceSelfTestCalFile.CalRow myRow = calFile[indices[i]];
                string ABUSNode = myRow.DetectionNode;
                double bLow = myRow.getLowerLimit();
                double bHi = myRow.getUpperLimit();

                // The node named in each row is read and checked against that row's lower and
                // upper limits.
                double measVal = m_SigGenDiagnostics.ReadAbusScaled(ABUSNode, 2);

                retVal |= m_SigGenSelfTestUtils.CheckLimit(ABUSNode, measVal, bLow, bHi);
            }

            return retVal;
        }

        public bool CarrierClockTest()
        {
            bool retVal = false;
            int intVal;

            m_SigGenSelfTestUtils.WriteHeader("CarrierClockTest");

            intVal = m_pllLockStatus.Fpga100MHzPllLock;
            // Lower and upper limits are both 1, so the allowed range holds only the value 1 for
            // each lock flag.
            retVal |= m_SigGenSelfTestUtils.CheckLimit("Dig FPGA 100 MHz", intVal, 1d, 1d);

            intVal = m_pllLockStatus.FeldsparCclkPllLock; 
            retVal |= m_SigGenSelfTestUtils.CheckLimit("Feldspar CCLK", intVal, 1d, 1d);

            intVal = m_pllLockStatus.FeldsparLvdsPllLock;
            retVal |= m_SigGenSelfTestUtils.CheckLimit("Feldspar LVDS", intVal, 1d, 1d);

            intVal = m_pllLockStatus.FpgaLvdsPllLock;
            retVal |= m_SigGenSelfTestUtils.CheckLimit("Dig FPGA LVDS", intVal, 1d, 1d);

            intVal = m_pllLockStatus.Fpga200MHzPllLock;
            retVal |= m_SigGenSelfTestUtils.CheckLimit("Dig FPGA 200 MHz", intVal, 1d, 1d);

            return retVal;
        }

        public bool PLLSynthesizerTest()
        {
            bool retVal = false;

            m_SigGenSelfTestUtils.WriteHeader("PLLSynthesizerTest");

            SourceSelfTestCalFile calFile = AlignDataFactory.Instance.GetCalFile("SourceSelfTest_PllSynth") as SourceSelfTestCalFile;
            List<int> indices = calFile.Indices;

            for (int i = 0; i < indices.Count; i++)
            {
                SourceSelfTestCalFile.CalRow myRow = calFile[indices[i]];
                double testFrequency = myRow.getFrequency();
                double bLow = myRow.getLowerLimit();
                double bHi = myRow.getUpperLimit();

                // The interrupt is cleared before each retune, so the synthesizer state is fresh
                // for every frequency step.
                m_SigGenDiagnostics.ClearCRFSInterrupt(INT_BIT_SYNTH_OOL);

                m_SigGenSelfTestUtils.SetFrequency(testFrequency);

                double measVal = m_SigGenDiagnostics.ReadAbusScaled("ABUS_VCO_VTUNE", 2);

                // The format {0,4} pads to at least 4 characters: 500 gives "VCO_ 500", while
                // 12000 gives "VCO_12000".
                string testStr = string.Format("VCO_{0,4}", testFrequency);

                retVal |= m_SigGenSelfTestUtils.CheckLimit(testStr, measVal, bLow, bHi);
            }

            return retVal;
        }

        public bool DetectorTest()
        {
            bool retVal = false;

            m_SigGenSelfTestUtils.WriteHeader("DetectorTest");

            // Sets up 947 with the modulator offset latch at 0 and bias at 4095 before any row is
            // measured.
            m_SigGenSelfTestUtils.SetDefault(947);

            m_CRFSHardware.ALCModOffsetLatch.Set(0);
            m_CRFSHardware.ALCModBiasLatch.Set(4095);

            double offLevel = 0;
            double onLevel = 0;
            double testVal;

            SourceSelfTestCalFile calFile = AlignDataFactory.Instance.GetCalFile("SourceSelfTest_DetectorTests") as SourceSelfTestCalFile;
            List<int> indices = calFile.Indices;

            for (int i = 0; i < indices.Count; i++)
            {
                SourceSelfTestCalFile.CalRow myRow = calFile[indices[i]];
                string ABUSNode = myRow.DetectionNode;
                double bLow = myRow.getLowerLimit();
                double bHi = myRow.getUpperLimit();
                if (ABUSNode.Equals("ABUS_DET_MOD_FLT"))
                {
                    // This node takes both levels from GetDetectorRange instead of the two-reading
                    // sequence.
                    m_SigGenSelfTestUtils.GetDetectorRange(ref offLevel, ref onLevel);
                }
                else
                {
                    // The off reading is taken with the external-LO filter path; the on reading is
                    // taken after switching to filter bank 1 at 947. For ABUS_DET_MOD, AT1 is also
                    // moved from 12 to 0 between the two readings.
                    m_SigGenSelfTestUtils.EnableFilterExtLo();
                    if (ABUSNode.Equals("ABUS_DET_MOD"))
                    {
                        m_SigGenSelfTestUtils.SetAT1orAT2(12, "AT1");
                    }
                    offLevel = m_SigGenSelfTestUtils.ReadAbusIndBm(ABUSNode, 947);
                    
                    m_SigGenSelfTestUtils.SetFilterBank1(947);
                    if (ABUSNode.Equals("ABUS_DET_MOD"))
                    {
                        m_SigGenSelfTestUtils.SetAT1orAT2(0, "AT1");
                    }
                    onLevel = m_SigGenSelfTestUtils.ReadAbusIndBm(ABUSNode, 947);
                }

                // The checked value is on minus off; for example, -30 and -10 give 20.
                testVal = onLevel - offLevel;
                retVal |= m_SigGenSelfTestUtils.CheckLimit(ABUSNode, testVal, bLow, bHi);
            }
            return retVal;
        }

        public bool FilterBankTest1()
        {
            bool retVal = false;

            m_SigGenSelfTestUtils.WriteHeader("FilterBankTest1");

            m_SigGenSelfTestUtils.SetDefault(1000);

            SourceSelfTestCalFile calFile = AlignDataFactory.Instance.GetCalFile("SourceSelfTest_FilterBank1") as SourceSelfTestCalFile;
            List<int> indices = calFile.Indices;

            for (int i = 0; i < indices.Count; i++)
            {
                SourceSelfTestCalFile.CalRow myRow = calFile[indices[i]];

                string testFreqList = myRow.TestFrequencyList;
                double bLow = myRow.getLowerLimit();
                double lpfFreq = myRow.getLpfFrequency();

                // Rows are read in index order, and the first row at or above 6000 ends the loop,
                // so no later row is tested.
                if (lpfFreq >= 6000)
                    break;

                string[] testFreqArray = testFreqList.Split(";".ToCharArray());
                double[] diffList = new double[testFreqArray.Length];

                for (int k = 0; k < testFreqArray.Length; k++)
                {
                    double testFreq = Convert.ToDouble(testFreqArray[k]);
                    m_SigGenSelfTestUtils.SetFrequency(testFreq);

                    m_SigGenSelfTestUtils.EnableFilterExtLo();
                    double noFilterLevel = m_SigGenSelfTestUtils.ReadAbusIndBm("ABUS_DET_SYNTH", testFreq);

                    m_SigGenSelfTestUtils.SetFilterBank1(lpfFreq);
                    double filterLevel = m_SigGenSelfTestUtils.ReadAbusIndBm("ABUS_DET_SYNTH", testFreq);

                    // Each entry is the filtered level minus the unfiltered level at that
                    // frequency.
                    diffList[k] = filterLevel - noFilterLevel;
                }

                // Averages the first half of the differences and subtracts the average of the
                // second half. For example, [-1,-2,-20,-25] gives nDiffs 2, level1 -3, level2 -45,
                // and testVal 21. With an odd count the last entry is left out, and a single entry
                // gives 0/0, which is NaN.
                int nDiffs = diffList.Length/2;
                double level1 = 0;
                double level2 = 0;
                for (int s = 0; s < nDiffs; s++)
                {
                    level1 += diffList[s];
                    level2 += diffList[s + nDiffs];
                }

                double testVal = (level1 - level2)/nDiffs;

                string testStr = string.Format("Bank1_LPF_{0,4}MHz", lpfFreq);

                retVal |= m_SigGenSelfTestUtils.CheckLowerLimit(testStr, testVal, bLow);
            }

            return retVal;
        }

        public bool ModulatorTest()
        {
            bool retVal = false;

            m_SigGenSelfTestUtils.WriteHeader("ModulatorTest");

            m_SigGenSelfTestUtils.SetDefault(1000);

            bool IQDefaultSet = false;
            bool LODefaultSet = false;

            double offLevel = 0;
            double onLevel = 0;

            double testVal;

            SourceSelfTestCalFile calFile = AlignDataFactory.Instance.GetCalFile("SourceSelfTest_ModulatorLeveling") as SourceSelfTestCalFile;
            List<int> indices = calFile.Indices;

            for (int i = 0; i < indices.Count; i++)
            {
                SourceSelfTestCalFile.CalRow myRow = calFile[indices[i]];
                string variableStr = myRow.Variables;
                string ABUSNode = myRow.DetectionNode;
                double bLow = myRow.getLowerLimit();
                double bHi = myRow.getUpperLimit();

                // SetIQDefault runs only on the first row of each kind, LOLevel or QUAD; later
                // rows of that kind reuse the state.
                if (variableStr.Equals("LOLevel"))
                {
                    if (!LODefaultSet)
                    {
                        LODefaultSet = true;
                        m_SigGenSelfTestUtils.SetIQDefault();
                    }

                    // Each kind sets its DAC to 0 for the off reading and to 65500 for the on
                    // reading.
                    m_CRFSHardware.LOLevelDac.Set(0);
                    offLevel = m_SigGenDiagnostics.ReadAbusScaled(ABUSNode, 2);

                    m_CRFSHardware.LOLevelDac.Set(65500);
                    onLevel = m_SigGenDiagnostics.ReadAbusScaled(ABUSNode, 2);
                }

                else if (variableStr.Equals("QUAD"))
                {
                    if (!IQDefaultSet)
                    {
                        IQDefaultSet = true;
                        m_SigGenSelfTestUtils.SetIQDefault();
                    }

                    m_CRFSHardware.QUADDac.Set(0);
                    offLevel = m_SigGenDiagnostics.ReadAbusScaled(ABUSNode, 2);

                    m_CRFSHardware.QUADDac.Set(65500);
                    onLevel = m_SigGenDiagnostics.ReadAbusScaled(ABUSNode, 2);
                }

                testVal = onLevel - offLevel;

                // Substring(5) drops the node's first five characters; variable "QUAD" with node
                // "ABUS_DET_MOD" gives "QUAD_vs_DET_MOD". A node shorter than five characters
                // throws.
                string testStr = string.Format("{0}_vs_{1}", variableStr, ABUSNode.Substring(5));

                //Remove PRE_ from the test string
                testStr = testStr.Replace("PRE_", "");

                retVal |= m_SigGenSelfTestUtils.CheckLimit(testStr, testVal, bLow, bHi);
            }

            return retVal;
        }

        public bool IQModulatorTest()
        {
            bool retVal = false;

            m_SigGenSelfTestUtils.WriteHeader("IQModulatorTest");

            m_SigGenSelfTestUtils.SetFrequency(1000);

            // With the mux at 0 and all IQ DACs at 0, these four readings become the baselines
            // that the OFFSET rows subtract from.
            m_SRCCAnalog.IQDACDigitalMUX.Set(0);
            m_SigGenSelfTestUtils.ChangeIQDac(0, 0, 0, 0);

            double iP = m_SigGenDiagnostics.ReadAbusScaled("ABUS_I_P", 2);
            double iN = m_SigGenDiagnostics.ReadAbusScaled("ABUS_I_N", 2);
            double qP = m_SigGenDiagnostics.ReadAbusScaled("ABUS_Q_P", 2);
            double qN = m_SigGenDiagnostics.ReadAbusScaled("ABUS_Q_N", 2);

            m_SigGenSelfTestUtils.SetAT1orAT2(0, "AT1");
            double testVal = 0;

            SourceSelfTestCalFile calFile = AlignDataFactory.Instance.GetCalFile("SourceSelfTest_IQMod") as SourceSelfTestCalFile;
            List<int> indices = calFile.Indices;

            for (int i = 0; i < indices.Count; i++)
            {
                SourceSelfTestCalFile.CalRow myRow = calFile[indices[i]];
                string testStr = myRow.Variables;

                double bLow = myRow.getLowerLimit();
                double bHi = myRow.getUpperLimit();

                if (testStr.Equals("VBLO_DAC"))
                {
                    m_SigGenSelfTestUtils.ChangeIQDac(1, 0, 1, 0);

                    int rangeStart = 0;
                    int rangeEnd = 65535;
                    int stepLevel = 1285;
                    double[] measList = m_SigGenSelfTestUtils.ChangeAndMeasureVbloDac(rangeStart, rangeEnd, stepLevel);  //empirical!

                    // Turns the sample index from the coarse sweep into a DAC code. For example,
                    // index 20 times 1285 gives 25700, a window of 19700 to 31700, and a step of
                    // 240.
                    int inflectionIndex = m_SigGenSelfTestUtils.FindInflectionIndex(measList) * stepLevel;

                    int aroundInflection = 6000; //empirical!
                    rangeStart = inflectionIndex - aroundInflection;
                    rangeEnd = inflectionIndex + aroundInflection;
                    stepLevel = (rangeEnd - rangeStart) / 50;

                    double[] measList2 = m_SigGenSelfTestUtils.ChangeAndMeasureVbloDac(rangeStart, rangeEnd, stepLevel);
                    testVal = m_SigGenSelfTestUtils.FindMaxMinDelta(measList2);
                }
                else if (testStr.Equals("AMP_BIAS1"))
                {
                    m_SigGenSelfTestUtils.ChangeIQDac(0, 0, 0, 0);
                    testVal = m_SigGenDiagnostics.ReadAbusScaled("ABUS_AMP_BIAS1", 2);
                }
                else if (testStr.Equals("AMP_BIAS2"))
                {
                    m_SigGenSelfTestUtils.ChangeIQDac(0, 0, 0, 0);
                    testVal = m_SigGenDiagnostics.ReadAbusScaled("ABUS_AMP_BIAS2", 2);
                }
                else if (testStr.Equals("OFFSET_QN"))
                {
                    m_SigGenSelfTestUtils.ChangeIQDac(0, 0, 0, 1);
                    double qnMax = m_SigGenDiagnostics.ReadAbusScaled("ABUS_Q_N", 5);
                    // Each OFFSET row enables one DAC input and subtracts its reading from that
                    // input's baseline taken above.
                    testVal = qN - qnMax;
                }
                else if (testStr.Equals("OFFSET_QP"))
                {
                    m_SigGenSelfTestUtils.ChangeIQDac(0, 0, 1, 0);
                    double qpMax = m_SigGenDiagnostics.ReadAbusScaled("ABUS_Q_P", 5);
                    testVal = qP - qpMax;
                }
                else if (testStr.Equals("OFFSET_IN"))
                {
                    m_SigGenSelfTestUtils.ChangeIQDac(0, 1, 0, 0);
                    double inMax = m_SigGenDiagnostics.ReadAbusScaled("ABUS_I_N", 5);
                    testVal = iN - inMax;
                }
                else if (testStr.Equals("OFFSET_IP"))
                {
                    m_SigGenSelfTestUtils.ChangeIQDac(1, 0, 0, 0);
                    double ipMax = m_SigGenDiagnostics.ReadAbusScaled("ABUS_I_P", 5);
                    testVal = iP - ipMax;
                }
                else if (testStr.Equals("Gain_Imbalance"))
                {
                    m_SigGenSelfTestUtils.ChangeIQDac(1, 0, 1, 0);

                    m_SigGenService.SetIQ(CRFSourceServiceCommand.IQ_SERVICE_GAIN_AMP_BIAS1, 0.7);

                    double gainSetting = 0.9897999999999999;

                    m_SigGenService.SetIQ(CRFSourceServiceCommand.IQ_SERVICE_GAIN_IP, gainSetting);
                    m_SigGenService.SetIQ(CRFSourceServiceCommand.IQ_SERVICE_GAIN_QP, gainSetting);

                    double iPos = m_SigGenDiagnostics.ReadAbusScaled("ABUS_I_P", 10);
                    double iNeg = m_SigGenDiagnostics.ReadAbusScaled("ABUS_I_N", 10);
                    double qPos = m_SigGenDiagnostics.ReadAbusScaled("ABUS_Q_P", 10);
                    double qNeg = m_SigGenDiagnostics.ReadAbusScaled("ABUS_Q_N", 10);

                    double meanI = iPos - iNeg;
                    double meanQ = qPos - qNeg;
                    testVal = Math.Abs(1 - meanI / meanQ) * 100;

                    //reset to default nominal values
                    m_SigGenService.SetIQ(CRFSourceServiceCommand.IQ_SERVICE_GAIN_IP, 0);
                    m_SigGenService.SetIQ(CRFSourceServiceCommand.IQ_SERVICE_GAIN_QP, 0);
                }

                retVal |= m_SigGenSelfTestUtils.CheckLimit(testStr, testVal, bLow, bHi);
            }

            // The mux is set back to 1 only after all rows have been handled.
            m_SRCCAnalog.IQDACDigitalMUX.Set(1);

            return retVal;
        }

        public bool ALCTest()
        {
            bool retVal = false;

            m_SigGenSelfTestUtils.WriteHeader("ALCTest");

            m_SigGenSelfTestUtils.SetDefault(750);
            double measVal = 0;
            double offLevel;
            double onLevel = 0;

            SourceSelfTestCalFile calFile = AlignDataFactory.Instance.GetCalFile("SourceSelfTest_ALC") as SourceSelfTestCalFile;
            List<int> indices = calFile.Indices;

            for (int i = 0; i < indices.Count; i++)
            {
                SourceSelfTestCalFile.CalRow myRow = calFile[indices[i]];

                string testLabel = myRow.Variables;
                double bLow = myRow.getLowerLimit();
                double bHi = myRow.getUpperLimit();

                // Each label picks the latch that ChangeAndMeasureAlc steps and the ABUS node it
                // reads. A label that matches no branch leaves measVal at its previous value for
                // the check.
                if (testLabel.Equals("Log Offset DAC"))
                {
                    m_SigGenSelfTestUtils.SetAlcDefault();
                    m_SigGenSelfTestUtils.ToggleALC(false);
                    measVal = m_SigGenSelfTestUtils.ChangeAndMeasureAlc(m_CRFSHardware.ALCLogOffsetLatch, "ABUS_ALC_LOG_OFFSET_DAC");
                }
                else if (testLabel.Equals("Mod Bias DAC"))
                {
                    m_SigGenSelfTestUtils.SetAlcDefault();
                    measVal = m_SigGenSelfTestUtils.ChangeAndMeasureAlc(m_CRFSHardware.ALCModBiasLatch, "ABUS_ALC_MOD_BIAS_DAC");
                }
                else if (testLabel.Equals("Mod Offset DAC"))
                {
                    m_SigGenSelfTestUtils.SetAlcDefault();
                    measVal = m_SigGenSelfTestUtils.ChangeAndMeasureAlc(m_CRFSHardware.ALCModOffsetLatch, "ABUS_ALC_MOD_OFFSET_DAC");
                }
                else if (testLabel.Equals("Bulk Resistance DAC"))
                {
                    m_SigGenSelfTestUtils.SetAlcDefault();
                    m_SigGenSelfTestUtils.ToggleALC(false);
                    m_SigGenSelfTestUtils.SetALCDetPoint();
                    measVal = m_SigGenSelfTestUtils.ChangeAndMeasureAlc(m_CRFSHardware.ALCBulkRLatch, "ABUS_ALC_BULK_R_DAC");
                    // The magnitude is scaled by 1000 before the check, and SetDefault(750) then
                    // restores the setup for later rows.
                    measVal = Math.Abs(measVal) * 1000;
                    m_SigGenSelfTestUtils.SetDefault(750);
                }
                else if (testLabel.Equals("Ref DAC"))
                {
                    m_SigGenSelfTestUtils.SetAlcDefault();
                    m_SigGenSelfTestUtils.ToggleALC(true);
                    measVal = m_SigGenSelfTestUtils.ChangeAndMeasureAlc(m_CRFSHardware.ALCRefDacLatch, "ABUS_ALC_REF");
                }
                else if (testLabel.Equals("Ref Control"))
                {
                    m_SigGenSelfTestUtils.SetDefault(1000);
                    m_SigGenSelfTestUtils.ToggleALC(true);
                    measVal = m_SigGenSelfTestUtils.ChangeAndMeasureAlc(m_CRFSHardware.ALCRefDacLatch, "ABUS_ALC_LOG_DET");
                    // The sign is flipped so that the result is compared with this row's limits as
                    // a positive-going value.
                    measVal *= -1;
                }
                else if (testLabel.Equals("Integrator Hold Mode"))
                {
                    m_SigGenSelfTestUtils.SetAlcDefault();
                    m_SigGenSelfTestUtils.ToggleALC(true);

                    m_CRFSHardware.ALCDetOffsetLatch.Set(0);
                    m_CRFSHardware.ALCGateHoldLatch.Set(0);
                    offLevel = m_SigGenDiagnostics.ReadAbusScaled("ABUS_ALC_LOG_DET", 10);

                    // Waits 15 s between the two readings; the checked value is the first reading
                    // minus the second.
                    System.Threading.Thread.Sleep(15000);
                    onLevel = m_SigGenDiagnostics.ReadAbusScaled("ABUS_ALC_LOG_DET", 10);
                    measVal = offLevel - onLevel;
                }

                retVal |= m_SigGenSelfTestUtils.CheckLimit(testLabel, measVal, bLow, bHi);
            }
            return retVal;
        }

    }
}
