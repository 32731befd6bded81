/*
 * Reads five dedicated diagnostic ADC port latches directly, with no mux write or settle wait, and
 * converts each 12-bit count against a 2.5 V reference. Each property passes a port number to
 * ReadDiagADC, which switches to the matching latch. Bind must have bound those five latches
 * before any reading.
 */
namespace HADS
{
    public class SAFecDiagnosticsEconUW : SAFecDiagnostics
    {
        /// <summary>
        /// These five latches serve this class's own readings in place of the inherited mux and
        /// channel latches, and Bind binds only these.
        /// </summary>
        public Latch DiagAdcPort0ReadVRETLatch;
        public Latch DiagAdcPort1Read200VoltLatch;
        public Latch DiagAdcPort2Read800VoltLatch;
        public Latch DiagAdcPort3ReadIF225AmplitudeLatch;
        public Latch DiagAdcPort7ReadTemperatureLatch;

        protected enum ADCValues
        {
            /// <summary>
            /// Divisor in the count-to-volt conversion, count × 2.5 / 4096.
            /// </summary>
            ADCCountRange = 4096,
        }
        protected const double ADCRefVoltage = 2.5;

        public SAFecDiagnosticsEconUW()
        {

        }

        public virtual double VRETVoltageDet
        {
            get { return ReadDiagADC(0, 1.0); }
        }
        public double Freq200MHzMultiVolt
        {
            get { return ReadDiagADC(1, 1.0); }
        }
        public double Freq800MHzMultiVolt
        {
            get { return ReadDiagADC(2, 1.0); }
        }
        public virtual double Freq225MHzIFAmpDet
        {
            get { return ReadDiagADC(3, 1.0); }
        }
        public virtual double RFTemperature
        {
            get { return ReadDiagADC(7, 1.0); }
        }

        /// <summary>
        /// Does not call the base Bind, so the inherited latches are not bound here, and inherited
        /// readings return zero while they stay unbound.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            DiagAdcPort0ReadVRETLatch.Bind(hwMgr);
            DiagAdcPort1Read200VoltLatch.Bind(hwMgr);
            DiagAdcPort2Read800VoltLatch.Bind(hwMgr);
            DiagAdcPort3ReadIF225AmplitudeLatch.Bind(hwMgr);
            DiagAdcPort7ReadTemperatureLatch.Bind(hwMgr);
        }

        public override void Init()
        {
        }

        /// <summary>
        /// Both cal file overrides ignore requests of any file number, including the
        /// fault-detective file, without tracing anything.
        /// </summary>
        public override void WriteCalFile(int fileN, Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile file)
        {
        }

        public override void ReadCalFile(int fileN, Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile file)
        {
        }

        #region protected members
        /// <summary>
        /// Reads the diagnostic ADC port latch selected by diagMuxSelection and converts the count to volts.
        /// </summary>
        /// <param name="diagMuxSelection"></param>
        /// <param name="scalingValue"></param>
        /// <returns></returns>
        protected double ReadDiagADC(uint diagMuxSelection, double scalingValue)
        {
            double voltage = 0.0;
            uint digitalCode = 0;

            // Ports 4 to 6 and any value above 7 match no case and return 0.0. Each case calls Get
            // with no null or Bound check, so its latch must be assigned and bound.
            switch (diagMuxSelection)
            {
                case 0:
                    {
                        DiagAdcPort0ReadVRETLatch.Get(ref digitalCode);
                        voltage = (double)digitalCode;
                        // For example, a count of 2048 gives 2048 × 2.5 / 4096 = 1.25 V.
                        voltage = (voltage * ADCRefVoltage) / (int)ADCValues.ADCCountRange;
                        break;
                    }
                case 1:
                    {
                        DiagAdcPort1Read200VoltLatch.Get(ref digitalCode);
                        voltage = (double)digitalCode;
                        voltage = (voltage * ADCRefVoltage) / (int)ADCValues.ADCCountRange;
                        break;
                    }
                case 2:
                    {
                        DiagAdcPort2Read800VoltLatch.Get(ref digitalCode);
                        voltage = (double)digitalCode;
                        voltage = (voltage * ADCRefVoltage) / (int)ADCValues.ADCCountRange;
                        break;
                    }
                case 3:
                    {
                        DiagAdcPort3ReadIF225AmplitudeLatch.Get(ref digitalCode);
                        voltage = (double)digitalCode;
                        voltage = (voltage * ADCRefVoltage) / (int)ADCValues.ADCCountRange;
                        break;
                    }
                case 7:
                    {
                        DiagAdcPort7ReadTemperatureLatch.Get(ref digitalCode);
                        voltage = (double)digitalCode;
                        // The temperature port is scaled by a further 100: a count of 1000 gives
                        // 1000 × 250 / 4096 = 61.03515625.
                        voltage = (voltage * ADCRefVoltage * 100) / (int)ADCValues.ADCCountRange;
                        break;
                    }
            }

            return voltage;
        }
        #endregion
    }
}
