/*
 * Reads eight diagnostic ADC ports and turns their raw counts into volts for the debug test-point
 * properties. Each port has its own latch. Bind must run before any property is read, so that each
 * latch is attached to the hardware manager. Each property then calls ReadDiagADC with a fixed
 * selection from 0 to 7. The conversion uses a 2.5 V reference over a 4096-count range, and
 * reading or writing cal files does nothing here.
 */
using Agilent.Physics.Logging;
using System.Diagnostics;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class SAFecDiagnosticsLite : SAFecDiagnostics
    {
        /// <summary>
        /// Holds the full-scale count of the converter; cast to double, it gives the divisor 4096
        /// used in every conversion in ReadDiagADC.
        /// </summary>
        protected enum ADCValues
        {
            ADCCountRange = 4096
        }
        
        /// <summary>
        /// Reference voltage in volts: a raw count is mapped to count × 2.5 / 4096, so a count of
        /// 4095 gives about 2.4994 V.
        /// </summary>
        protected const double ADCRefVoltage = 2.5;

        /// <summary>
        /// Each latch maps one diagnostic ADC port and is attached in Bind. The port number in its
        /// name is one more than the selection that reads it in ReadDiagADC.
        /// </summary>
        public Latch DiagAdcPort1ReadIF3225AmplitudeLatch;
        public Latch DiagAdcPort2ReadIF225AmplitudeLatch;
        public Latch DiagAdcPort3ReadLOPowerLatch;
        public Latch DiagAdcPort4ReadVRETLatch;
        public Latch DiagAdcPort5Read10VREFLatch; 
        public Latch DiagAdcPort6Read10VRETLatch;
        public Latch DiagAdcPort7Read2LOPowerLatch;
        public Latch DiagAdcPort8ReadTemperatureLatch;

        public SAFecDiagnosticsLite()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing SAFecDiagnosticsLite object");
        }

        [AnalogDebugTestpointAttribute("3225MHzIFAmpDet")]
        public virtual double Read3225MHzIFAmpDet
        {
            get
            {
                // Selection 0 reads port 1; the properties below follow the same pattern with
                // selections 1 through 7.
                return ReadDiagADC(0, 1.0);
            }
        }

        [AnalogDebugTestpointAttribute("225MHzIFAmpDet")]
        public virtual double Read225MHzIFAmpDet
        {
            get
            {
                return ReadDiagADC(1, 1.0);
            }
        }

        [AnalogDebugTestpointAttribute("300MHzLOPowerDet")]
        public virtual double Read300MHzLOPowerDet
        {
            get
            {
                return ReadDiagADC(2, 1.0);
            }
        }

        [AnalogDebugTestpointAttribute("VRETVoltageDet")]
        public virtual double VRETVoltageDet
        {
            get
            {
                return ReadDiagADC(3, 1.0);
            }
        }

        [AnalogDebugTestpointAttribute("10VREFVoltageDet")]
        public virtual double Read10VREFVoltageDet
        {
            get
            {
                return ReadDiagADC(4, 1.0);
            }
        }

        [AnalogDebugTestpointAttribute("10VRETVoltageDet")]
        public virtual double Read10VRETVoltageDet
        {
            get
            {
                return ReadDiagADC(5, 1.0);
            }
        }

        [AnalogDebugTestpointAttribute("2LOPowerDetDet")]
        public virtual double Read2OPowerDetDet
        {
            get
            {
                return ReadDiagADC(6, 1.0);
            }
        }

        [AnalogDebugTestpointAttribute("RFTemperature")]
        public virtual double RFTemperature
        {
            get
            {
                return ReadDiagADC(7, 1.0);
            }
        }

        #region Public Methods

        /// <summary>
        /// Attaches all eight port latches to the hardware manager. ReadDiagADC does not check
        /// binding, so this must run before any property is read.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            DiagAdcPort1ReadIF3225AmplitudeLatch.Bind(hwMgr);
            DiagAdcPort2ReadIF225AmplitudeLatch.Bind(hwMgr);
            DiagAdcPort3ReadLOPowerLatch.Bind(hwMgr);
            DiagAdcPort4ReadVRETLatch.Bind(hwMgr);
            DiagAdcPort5Read10VREFLatch.Bind(hwMgr);
            DiagAdcPort6Read10VRETLatch.Bind(hwMgr);
            DiagAdcPort7Read2LOPowerLatch.Bind(hwMgr);
            DiagAdcPort8ReadTemperatureLatch.Bind(hwMgr);
        }

        public override void Init()
        { }

        public override void WriteCalFile(int fileN, Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile file)
        {
            //No cal files for now
        }

        public override void ReadCalFile(int fileN, Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile file)
        {
            //No cal files for now
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Reads the latch for the chosen port into value and converts it with the shared reference
        /// and range. A selection outside 0 to 7 matches no case and returns 0.0 without touching
        /// hardware. Example: selection 2 with a count of 1024 gives 1024 × 2.5 / 4096 = 0.625.
        /// </summary>
        protected double ReadDiagADC(uint diagMuxSelection, double scalingValue)
        {
            double data = 0.0;
            uint value = 0;

            switch (diagMuxSelection)
            {
                case 0:
                    DiagAdcPort1ReadIF3225AmplitudeLatch.Get(ref value);
                    data = ((double)value) * 1;
                    data = data * ADCRefVoltage / ((double)ADCValues.ADCCountRange);
                    break;
                case 1:
                    DiagAdcPort2ReadIF225AmplitudeLatch.Get(ref value);
                    data = ((double)value) * 1;
                    data = data * ADCRefVoltage / ((double)ADCValues.ADCCountRange);
                    break;
                case 2:
                    DiagAdcPort3ReadLOPowerLatch.Get(ref value);
                    data = ((double)value) * 1;
                    data = data * ADCRefVoltage / ((double)ADCValues.ADCCountRange);
                    break;
                case 3:
                    DiagAdcPort4ReadVRETLatch.Get(ref value);
                    data = ((double)value) * 1;
                    data = data * ADCRefVoltage / ((double)ADCValues.ADCCountRange);
                    break;
                case 4:
                    DiagAdcPort5Read10VREFLatch.Get(ref value);
                    data = ((double)value) * 1;
                    data = data * ADCRefVoltage / ((double)ADCValues.ADCCountRange);
                    break;
                case 5:
                    DiagAdcPort6Read10VRETLatch.Get(ref value);
                    data = ((double)value) * 1;
                    data = data * ADCRefVoltage / ((double)ADCValues.ADCCountRange);
                    break;
                case 6:
                    DiagAdcPort7Read2LOPowerLatch.Get(ref value);
                    data = ((double)value) * 1;
                    data = data * ADCRefVoltage / ((double)ADCValues.ADCCountRange);
                    break;
                case 7:
                    DiagAdcPort8ReadTemperatureLatch.Get(ref value);
                    data = ((double)value) * 1;
                    // The temperature port uses the same voltage multiplied by 100. For example,
                    // 819 counts gives 819 × 2.5 × 100 / 4096 ≈ 49.99.
                    data = data * ADCRefVoltage * 100 / ((double)ADCValues.ADCCountRange);
                    break;
            }

            return data;
        }

        #endregion Protected Methods
    }
}
