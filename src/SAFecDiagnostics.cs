/*
 * Reads a front-end diagnostic ADC through a multiplexer and turns the counts into scaled volts or
 * amps, one read-only property per probed point. It also moves fault-detective calibration data
 * through a latch. Every reading property passes a mux selection and a scale factor to
 * BaseReadDiagADC. That method writes the selection to DiagMuxLatch, waits 10 ms for the mux to
 * settle, then reads one of seven channel latches chosen by which block of eight the selection
 * falls in. Bind must run before readings reflect hardware, because missing or unbound latches
 * yield zero rather than an error.
 */
using System;
using System.Linq;

using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;

namespace HADS
{
    public class SAFecDiagnostics : LogicalMeasHW
    {
        /// <summary>
        /// Each channel latch serves eight consecutive mux selections. BaseReadDiagADC picks the
        /// latch from the selection with matching range checks, so changing a block here means
        /// changing its branch in both overloads.
        /// </summary>
        public Latch DiagADCChan0Latch;  //0-7
        public Latch DiagADCChan1Latch;  //8-15
        public Latch DiagADCChan2Latch;  //16-23
        public Latch DiagADCChan3Latch;  //24-31
        public Latch DiagADCChan4Latch;  //32-39
        public Latch DiagADCChan5Latch;  //40-47
        public Latch DiagADCChan6Latch;  //48-55
        /// <summary>
        /// Written before every channel read. If it is null or unbound, no read happens at all and
        /// both BaseReadDiagADC overloads return zero.
        /// </summary>
        public Latch DiagMuxLatch;
        /// <summary>
        /// Read only by ControlCodeVersion.
        /// </summary>
        public Latch FeFpgaCodeRev;
        /// <summary>
        /// Passed to the inherited fault-detective read and write helpers when the cal file number
        /// is FaultDetectiveFileNum.
        /// </summary>
        public EepromLatch FeFaultDetLatch;

        /// <summary>
        /// Turns a raw ADC count into volts before the per-channel factor is applied; for example,
        /// a count of 2048 becomes 1.25 V.
        /// </summary>
        protected readonly double m_diagADCCountToVoltScaling = 0.0006103515625;  // 2.5V / 2^12 counts 

        /// <summary>
        /// Class Constructor
        /// </summary>
        public SAFecDiagnostics()
        {
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "Constructing SAFecDiagnostics object");
        }

        ///<summary>
        /// Cal file numbers handled by this class.
        ///</summary>
        protected enum CalFileNumbers
        {
            /// <summary>
            /// The only number that ReadCalFile and WriteCalFile act on; any other value is logged
            /// as an error.
            /// </summary>
            FaultDetectiveFileNum = 229,
            /// <summary>
            /// Neither cal file method in this class handles this number, so passing it takes the
            /// unsupported branch and only writes an error trace.
            /// </summary>
            IFMuxAuxIFOutStatsFileNum = 283,
        }

        /// <summary>
        /// Each reading property selects one mux input and a multiplier, giving count × 2.5/4096 ×
        /// multiplier. Every getter blocks for at least 10 ms because of the settle delay, so
        /// reading many of them in a row adds up.
        /// </summary>
        [AnalogDebugTestpoint("Fec1_2VVoltageRegulatorVolts")]
        public virtual double Fec1_2VVoltageRegulatorVolts
        {
            get
            {
                return BaseReadDiagADC(0, 1.0);
            }
        }
        [AnalogDebugTestpoint("SafeICC1Amps")]
        public virtual double SafeICC1Amps
        {
            get
            {
                return BaseReadDiagADC(1, 1.0);
            }
        }
        [AnalogDebugTestpoint("SafeICC2Amps")]
        public virtual double SafeICC2Amps
        {
            get
            {
                return BaseReadDiagADC(2, 1.0);
            }
        }

        /// <summary>
        /// Selections 3 to 6 use a 0.1 factor, so a count of 1000 gives 0.6103515625 V × 0.1 =
        /// 0.06103515625.
        /// </summary>
        [AnalogDebugTestpoint("SafeICC3Amps")]
        public virtual double SafeICC3Amps
        {
            get
            {
                return BaseReadDiagADC(3, 0.1);
            }
        }
        [AnalogDebugTestpoint("SafeICC4Amps")]
        public virtual double SafeICC4Amps
        {
            get
            {
                return BaseReadDiagADC(4, 0.1);
            }
        }
        [AnalogDebugTestpoint("SafeICC5Amps")]
        public virtual double SafeICC5Amps
        {
            get
            {
                return BaseReadDiagADC(5, 0.1);
            }
        }
        [AnalogDebugTestpoint("SafeICC6Amps")]
        public virtual double SafeICC6Amps
        {
            get
            {
                return BaseReadDiagADC(6, 0.1);
            }
        }
        /// <summary>
        /// Selection 7 is the last one served by DiagADCChan0Latch and uses a 0.01 factor.
        /// </summary>
        [AnalogDebugTestpoint("SafeIEE6Amps")]
        public virtual double SafeIEE6Amps
        {
            get
            {
                return BaseReadDiagADC(7, 0.01);
            }
        }

        /// <summary>
        /// Selections 8 to 15 all read DiagADCChan1Latch with a unity factor, so the value is the
        /// converted ADC voltage itself.
        /// </summary>
        [AnalogDebugTestpoint("SafeTP1Volts")]
        public virtual double SafeTP1Volts
        {
            get {   return BaseReadDiagADC(8, 1.0);}
        }
        [AnalogDebugTestpoint("SafeTP2Volts")]
        public virtual double SafeTP2Volts
        {
            get { return BaseReadDiagADC(9, 1.0); }
        }
        [AnalogDebugTestpoint("SafeTP3Volts")]
        public virtual double SafeTP3Volts
        {
            get { return BaseReadDiagADC(10, 1.0); }
        }
        [AnalogDebugTestpoint("SafeTP4Volts")]
        public virtual double SafeTP4Volts
        {
            get { return BaseReadDiagADC(11, 1.0); }
        }
        [AnalogDebugTestpoint("SafeTP5Volts")]
        public virtual double SafeTP5Volts
        {
            get { return BaseReadDiagADC(12, 1.0); }
        }
        [AnalogDebugTestpoint("SafeTP6Volts")]
        public virtual double SafeTP6Volts
        {
            get { return BaseReadDiagADC(13, 1.0); }
        }
        [AnalogDebugTestpoint("SafeTP7Volts")]
        public virtual double SafeTP7Volts
        {
            get { return BaseReadDiagADC(14, 1.0); }
        }
        [AnalogDebugTestpoint("SafeTP8Volts")]
        public virtual double SafeTP8Volts
        {
            get { return BaseReadDiagADC(15, 1.0); }
        }


        /// <summary>
        /// Selections 16 to 23 read DiagADCChan2Latch with factor 5.0; for example, a count of 2048
        /// gives 1.25 V × 5 = 6.25.
        /// </summary>
        [AnalogDebugTestpoint("SafeTWAD1Volts")]
        public virtual double SafeTWAD1Volts
        {
            get { return BaseReadDiagADC(16, 5.0); }
        }
        [AnalogDebugTestpoint("SafeTWAD2Volts")]
        public virtual double SafeTWAD2Volts
        {
            get { return BaseReadDiagADC(17, 5.0); }
        }
        [AnalogDebugTestpoint("SafeTWAD3Volts")]
        public virtual double SafeTWAD3Volts
        {
            get { return BaseReadDiagADC(18, 5.0); }
        }
        [AnalogDebugTestpoint("SafeTWAD4Volts")]
        public virtual double SafeTWAD4Volts
        {
            get { return BaseReadDiagADC(19, 5.0); }
        }
        [AnalogDebugTestpoint("SafeTWAD5Volts")]
        public virtual double SafeTWAD5Volts
        {
            get { return BaseReadDiagADC(20, 5.0); }
        }
        [AnalogDebugTestpoint("InputSwitchTWAD1Volts")]
        public virtual double InputSwitchTWAD1Volts
        {
            get { return BaseReadDiagADC(21, 5.0); }
        }
        [AnalogDebugTestpoint("InputSwitchTWAD2Volts")]
        public virtual double InputSwitchTWAD2Volts
        {
            get { return BaseReadDiagADC(22, 5.0); }
        }
        [AnalogDebugTestpoint("SafeIFAD1Volts")]
        public virtual double SafeIFAD1Volts
        {
            get { return BaseReadDiagADC(23, 5.0); }
        }


        /// <summary>
        /// The negative factor flips the sign: a count of 1000 gives 0.6103515625 × −2 =
        /// −1.220703125.
        /// </summary>
        [AnalogDebugTestpoint("SafeTWAG1Volts")]
        public virtual double SafeTWAG1Volts
        {
            get { return BaseReadDiagADC(24, -2.0); }
        }
        [AnalogDebugTestpoint("SafeTWAG2Volts")]
        public virtual double SafeTWAG2Volts
        {
            get { return BaseReadDiagADC(25, -2.0); }
        }
        [AnalogDebugTestpoint("SafeTWAG3Volts")]
        public virtual double SafeTWAG3Volts
        {
            get { return BaseReadDiagADC(26, -2.0); }
        }
        [AnalogDebugTestpoint("SafeTWAG4Volts")]
        public virtual double SafeTWAG4Volts
        {
            get { return BaseReadDiagADC(27, -2.0); }
        }
        [AnalogDebugTestpoint("SafeTWAG5Volts")]
        public virtual double SafeTWAG5Volts
        {
            get { return BaseReadDiagADC(28, -2.0); }
        }

        [AnalogDebugTestpoint("InputSwitchTWAG1Volts")]
        public virtual double InputSwitchTWAG1Volts
        {
            get { return BaseReadDiagADC(29, -2.0); }
        }
        [AnalogDebugTestpoint("InputSwitchTWAG2Volts")]
        public virtual double InputSwitchTWAG2Volts
        {
            get { return BaseReadDiagADC(30, -2.0); }
        }
        /// <summary>
        /// Selection 32 is the first of the DiagADCChan4Latch block. No property here reads
        /// selection 31, though BaseReadDiagADC would accept it through DiagADCChan3Latch.
        /// </summary>
        [AnalogDebugTestpoint("SafeIFAG1Volts")]
        public virtual double SafeIFAG1Volts
        {
            get { return BaseReadDiagADC(32, 1.0); }
        }

        /// <summary>
        /// The fractional factor is applied exactly as given, multiplying the converted voltage
        /// like any other factor.
        /// </summary>
        [AnalogDebugTestpoint("SafeIFAD1IAmps")]
        public virtual double SafeIFAD1IAmps
        {
            get { return BaseReadDiagADC(33, 0.03424657534246575); }
        }

        [AnalogDebugTestpoint("SafeIBIASPlusAmps")]
        public virtual double SafeIBIASPlusAmps
        {
            get { return BaseReadDiagADC(34, 0.01); }
        }
        [AnalogDebugTestpoint("SafeIBIASMinusAmps")]
        public virtual double SafeIBIASMinusAmps
        {
            get { return BaseReadDiagADC(35, 0.01); }
        }



        [AnalogDebugTestpoint("InputSwitchTP1Volts")]
        public virtual double InputSwitchTP1Volts
        {
            get { return BaseReadDiagADC(36, 1.0); }
        }
        [AnalogDebugTestpoint("InputSwitchTP2Volts")]
        public virtual double InputSwitchTP2Volts
        {
            get { return BaseReadDiagADC(37, 1.0); }
        }
        [AnalogDebugTestpoint("InputSwitchTP3Volts")]
        public virtual double InputSwitchTP3Volts
        {
            get { return BaseReadDiagADC(38, 1.0); }
        }
        [AnalogDebugTestpoint("InputSwitchTP4Volts")]
        public virtual double InputSwitchTP4Volts
        {
            get { return BaseReadDiagADC(39, 1.0); }
        }

        /// <summary>
        /// Selections 40 to 47 read DiagADCChan5Latch. Selections 44 to 47 use a factor of 13.0, so
        /// a count of 2048 reads 16.25.
        /// </summary>
        [AnalogDebugTestpoint("FecPreselectorTuneVoltageVolts")]
        public virtual double FecPreselectorTuneVoltageVolts
        {
            get { return BaseReadDiagADC(40, 5.0); }
        }
        [AnalogDebugTestpoint("Fec8VVoltageRegulatorAVolts")]
        public virtual double Fec8VVoltageRegulatorAVolts
        {
            get { return BaseReadDiagADC(41, 5.0); }
        }
        [AnalogDebugTestpoint("Fec8VVoltageRegulatorBVolts")]
        public virtual double Fec8VVoltageRegulatorBVolts
        {
            get { return BaseReadDiagADC(42, 5.0); }
        }
        [AnalogDebugTestpoint("Fec10VVoltageRegulatorVolts")]
        public virtual double Fec10VVoltageRegulatorVolts
        {
            get { return BaseReadDiagADC(43, 5.0); }
        }

        [AnalogDebugTestpoint("FecYtfCoilVoltageVolts")]
        public virtual double FecYtfCoilVoltageVolts
        {
            get { return BaseReadDiagADC(44, 13.0); }
        }
        [AnalogDebugTestpoint("FecYtfSupplyVoltageVolts")]
        public virtual double FecYtfSupplyVoltageVolts
        {
            get
            {
                return BaseReadDiagADC(45, 13.0);
            }
        }
        [AnalogDebugTestpoint("Fec25VVoltageRegulatorVolts")]
        public virtual double Fec25VVoltageRegulatorVolts
        {
            get { return BaseReadDiagADC(46, 13.0); }
        }
        [AnalogDebugTestpoint("Fec15VSupplyVoltageVolts")]
        public virtual double Fec15VSupplyVoltageVolts
        {
            get { return BaseReadDiagADC(47, 13.0); }
        }

        /// <summary>
        /// Selections 48 to 52 read DiagADCChan6Latch, the last block. Selections 53 to 55 are
        /// still addressable, and 56 or above throws.
        /// </summary>
        [AnalogDebugTestpoint("SafeBIASPlusVolts")]
        public virtual double SafeBIASPlusVolts
        {
            get { return BaseReadDiagADC(48, 5.0); }
        }

        [AnalogDebugTestpoint("Fec9VVoltageRegulatorVolts")]
        public virtual double Fec9VVoltageRegulatorVolts
        {
            get { return BaseReadDiagADC(49, 5.0); }
        }
        [AnalogDebugTestpoint("Fec5_2VSupplyVoltageVolts")]
        public virtual double Fec5_2VSupplyVoltageVolts
        {
            get
            {
                return BaseReadDiagADC(50, 5.0);
            }
        }
        /// <summary>
        /// Factor 2.0: a count of 2048 reads 2.5.
        /// </summary>
        [AnalogDebugTestpoint("Fec3_3VVoltageRegulatorVolts")]
        public virtual double Fec3_3VVoltageRegulatorVolts
        {
            get { return BaseReadDiagADC(51, 2.0); }
        }
        [AnalogDebugTestpoint("Fec2_5VVoltageRegulatorVolts")]
        public virtual double Fec2_5VVoltageRegulatorVolts
        {
            get { return BaseReadDiagADC(52, 2.0); }
        }
        /// <summary>
        /// Returns a constant 0.0 without writing the mux or waiting, unlike every other reading
        /// here.
        /// </summary>
        [AnalogDebugTestpoint("FecLogVideoVolts")]
        public virtual double FecLogVideoVolts
        {
            get { return 0.0; }
        }

        /// <summary>
        /// Binds every latch field to the hardware manager. Each field must be assigned first,
        /// since a null field makes its Bind call throw NullReferenceException; the read paths, by
        /// contrast, tolerate null.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            DiagADCChan0Latch.Bind(hwMgr);
            DiagADCChan1Latch.Bind(hwMgr);
            DiagADCChan2Latch.Bind(hwMgr);
            DiagADCChan3Latch.Bind(hwMgr);
            DiagADCChan4Latch.Bind(hwMgr);
            DiagADCChan5Latch.Bind(hwMgr);
            DiagADCChan6Latch.Bind(hwMgr);
            DiagMuxLatch.Bind(hwMgr);
            FeFpgaCodeRev.Bind(hwMgr);
            FeFaultDetLatch.Bind(hwMgr);
        }

        /// <summary>
        /// Nothing to initialise; the latches are usable once Bind has run.
        /// </summary>
        public override void Init()
        {

        }

        /// <summary>
        /// Only the fault-detective file number writes data, taken from FeFaultDetLatch by the
        /// inherited helper. Any other number, including IFMuxAuxIFOutStatsFileNum, writes an error
        /// trace and returns without touching the file or throwing.
        /// </summary>
        public override void WriteCalFile(int fileN, Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile file)
        {
            if (fileN == (int)CalFileNumbers.FaultDetectiveFileNum)
            {
                WriteFaultDetectiveData(file, FeFaultDetLatch);
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, string.Format("SAFecDiagnostics::WriteCalFile: File number {0} not supported", fileN));
            }
        }

        /// <summary>
        /// Mirrors WriteCalFile: the fault-detective file is read into FeFaultDetLatch, and every
        /// other number is traced as an error.
        /// </summary>
        public override void ReadCalFile(int fileN, Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile file)
        {
            if (fileN == (int)CalFileNumbers.FaultDetectiveFileNum)
            {
                ReadFaultDetectiveData(file, FeFaultDetLatch);
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, string.Format("SAFecDiagnostics::ReadCalFile: File number {0} not supported", fileN));
            }
        }

        /// <summary>
        /// The base versions of these three hooks do nothing and return 0; a derived class may
        /// override them.
        /// </summary>
        public virtual int WriteBdStats()
        {
            return 0;
        }

        public virtual int IncrementAuxIFOutRelayIF()
        {
            return 0;
        }

        public virtual int IncrementAuxIFOutRelayLogVideo()
        {
            return 0;
        }

        /// <summary>
        /// Returns the raw code revision held by FeFpgaCodeRev, or 0 when that latch is null or
        /// unbound, so a 0 cannot be told apart from a skipped read.
        /// </summary>
        public override ushort ControlCodeVersion
        {
            get
            {
                ushort read = 0;
                if ((null != FeFpgaCodeRev) && FeFpgaCodeRev.Bound)
                {
                    FeFpgaCodeRev.Get(ref read);
                }
                return read;
            }
        }
        #region protected members
       
        /// <summary>
        /// This method is used to read data from the DiagMuxLatch and DiagADCChannelXLatch, where X is 0 to 6.  
        /// The method uses the diagMuxSection value to determine which ADCChannelX latch to read.
        /// </summary>
        /// <param name="diagMuxSelection"></param>
        /// <param name="scalingValue"></param>
        /// <returns></returns>
        protected double BaseReadDiagADC(uint diagMuxSelection, double scalingValue)
        {
            // Stays 0.0 when DiagMuxLatch is null or unbound. In that case the selection is never
            // checked, so even an out-of-range selection returns zero instead of throwing.
            double voltage = 0.0;
            // Remains 0 if the chosen channel latch is null or unbound, giving a reading of
            // exactly zero.
            uint dataValue = 0;
            if ((null != DiagMuxLatch) && (true == DiagMuxLatch.Bound))
            {
                //First write value to diagnostic mux latch.
                DiagMuxLatch.Set(diagMuxSelection);

                //A mux update needs 10ms to settle
                SystemTimer.Tarry(0.010);

                //Next check the diagMuxSelection value and read in latch data depending on lower and upper range of value.
                if ((diagMuxSelection >= 0) && (diagMuxSelection <= 7))
                {
                    // The >= 0 test is always true for an unsigned selection, so each block is
                    // chosen by its upper bound alone.
                    if ((null != DiagADCChan0Latch) && (true == DiagADCChan0Latch.Bound))
                    {
                        DiagADCChan0Latch.Get(ref dataValue);
                    }
                }
                else if ((diagMuxSelection >= 8) && (diagMuxSelection <= 15))
                {
                    if ((null != DiagADCChan1Latch) && (true == DiagADCChan1Latch.Bound))
                    {
                        DiagADCChan1Latch.Get(ref dataValue);
                    }
                }
                else if ((diagMuxSelection >= 16) && (diagMuxSelection <= 23))
                {
                    if ((null != DiagADCChan2Latch) && (true == DiagADCChan2Latch.Bound))
                    {
                        DiagADCChan2Latch.Get(ref dataValue);
                    }
                }
                else if ((diagMuxSelection >= 24) && (diagMuxSelection <= 31))
                {
                    if ((null != DiagADCChan3Latch) && (true == DiagADCChan3Latch.Bound))
                    {
                        DiagADCChan3Latch.Get(ref dataValue);
                    }
                }
                else if ((diagMuxSelection >= 32) && (diagMuxSelection <= 39))
                {
                    if ((null != DiagADCChan4Latch) && (true == DiagADCChan4Latch.Bound))
                    {
                        DiagADCChan4Latch.Get(ref dataValue);
                    }
                }
                else if ((diagMuxSelection >= 40) && (diagMuxSelection <= 47))
                {
                    if ((null != DiagADCChan5Latch) && (true == DiagADCChan5Latch.Bound))
                    {
                        DiagADCChan5Latch.Get(ref dataValue);
                    }
                }
                else if ((diagMuxSelection >= 48) && (diagMuxSelection <= 55))
                {
                    if ((null != DiagADCChan6Latch) && (true == DiagADCChan6Latch.Bound))
                    {
                        DiagADCChan6Latch.Get(ref dataValue);
                    }
                }
                else
                {
                    // Reached only for selections 56 and above, and only after the mux latch has
                    // already been written with that selection and the 10 ms wait has passed.
                    throw new Exception("Requested MuxSelection Does Not Exist");
                }

                // Converts the count to volts, then applies the per-channel factor. For example,
                // selection 20 with a count of 3000 gives 3000 × 0.0006103515625 = 1.8310546875 V,
                // then × 5.0 = 9.1552734375.
                voltage = (double)dataValue * m_diagADCCountToVoltScaling;
                voltage *= scalingValue;
            }

            return voltage;
        }

        /// <summary>
        /// This method is used to read data from the DiagMuxLatch and DiagADCChannelXLatch, where X is 0 to 6.  
        /// The method uses the diagMuxSection value to determine which ADCChannelX latch to read.
        /// </summary>
        /// <param name="diagMuxSelection"></param>
        /// <returns></returns>
        protected uint BaseReadDiagADC(uint diagMuxSelection)
        {
            // Uses the same mux write, settle wait and latch choice as the scaled overload but
            // returns the raw count unconverted. It returns 0 when the mux latch or the chosen
            // channel latch is null or unbound.
            uint dataValue = 0;
            if ((null != DiagMuxLatch) && (true == DiagMuxLatch.Bound))
            {
                //First write value to diagnostic mux latch.
                DiagMuxLatch.Set(diagMuxSelection);

                //A mux update needs 10ms to settle
                SystemTimer.Tarry(0.010);

                //Next check the diagMuxSelection value and read in latch data depending on lower and upper range of value.
                if ((diagMuxSelection >= 0) && (diagMuxSelection <= 7))
                {
                    if ((null != DiagADCChan0Latch) && (true == DiagADCChan0Latch.Bound))
                    {
                        DiagADCChan0Latch.Get(ref dataValue);
                    }
                }
                else if ((diagMuxSelection >= 8) && (diagMuxSelection <= 15))
                {
                    if ((null != DiagADCChan1Latch) && (true == DiagADCChan1Latch.Bound))
                    {
                        DiagADCChan1Latch.Get(ref dataValue);
                    }
                }
                else if ((diagMuxSelection >= 16) && (diagMuxSelection <= 23))
                {
                    if ((null != DiagADCChan2Latch) && (true == DiagADCChan2Latch.Bound))
                    {
                        DiagADCChan2Latch.Get(ref dataValue);
                    }
                }
                else if ((diagMuxSelection >= 24) && (diagMuxSelection <= 31))
                {
                    if ((null != DiagADCChan3Latch) && (true == DiagADCChan3Latch.Bound))
                    {
                        DiagADCChan3Latch.Get(ref dataValue);
                    }
                }
                else if ((diagMuxSelection >= 32) && (diagMuxSelection <= 39))
                {
                    if ((null != DiagADCChan4Latch) && (true == DiagADCChan4Latch.Bound))
                    {
                        DiagADCChan4Latch.Get(ref dataValue);
                    }
                }
                else if ((diagMuxSelection >= 40) && (diagMuxSelection <= 47))
                {
                    if ((null != DiagADCChan5Latch) && (true == DiagADCChan5Latch.Bound))
                    {
                        DiagADCChan5Latch.Get(ref dataValue);
                    }
                }
                else if ((diagMuxSelection >= 48) && (diagMuxSelection <= 55))
                {
                    if ((null != DiagADCChan6Latch) && (true == DiagADCChan6Latch.Bound))
                    {
                        DiagADCChan6Latch.Get(ref dataValue);
                    }
                }
                else
                {
                    // As in the scaled overload, thrown for selections above 55 after the mux has
                    // already been written and the wait spent.
                    throw new Exception("Requested MuxSelection Does Not Exist");
                }
            }

            return dataValue;
        }
        #endregion
    }
}
