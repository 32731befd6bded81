/*
 * Reads diagnostic ADC channels through latches and converts the raw counts to volts or, for
 * ADC_TempC, degrees. Each property calls its latch's Get on every access, so each value is a
 * fresh read, and Bind must have run first. Most channels go through ConvertADCtoVoltage with a
 * series and shunt resistance describing an input divider, while ADC_Vcc, ADC_Gain and ADC_VRef
 * scale the raw count directly without sign extension.
 */
using System;

using Agilent.Physics.Utility;
using Agilent.Physics;

namespace HADS
{
    public class DDSSynthDBDiagnosticsADC : LogicalMeasHW
    {
        public Latch ml_15V_P;              //CH00_V15_P;
        public Latch ml_15V_N;              //CH01_V15_N;
        public Latch ml_VrefA;              //CH02_VREFA;
        public Latch ml_VrefB;              //CH03_VREFB_GND;
        public Latch ml_Veeaf;              //CH04_VEEAF;
        public Latch ml_Veesc2;             //CH05_VEESC2;
        public Latch ml_Veesd;              //CH06_VEESD;
        public Latch ml_Vddcf;              //CH07_VDDCF;
        public Latch ml_Vcca;               //CH08_VCCA;
        public Latch ml_Vddf;               //CH09_VDDF;
        public Latch ml_Vdd18f;             //CH10_VDD18F;
        public Latch ml_Vfd33;              //CH11_VFD_3_3;
        public Latch ml_Vf31;               //CH12_VF_3_1;
        public Latch ml_Veed;               // CH13_VEED;
        public Latch ml_DTemp_P;      //#CH14_DTEMP_P_GND1;
        public Latch ml_DTemp_N;            //#CH15_DTEMP_N_GND;
        public Latch ml_AdcOffset;     //#ADC_VOFFSET_GND;
        public Latch ml_AdcVcc;       //#ADC_VCC;
        public Latch ml_AdcTemp;   //#ADC_TEMP;
        public Latch ml_AdcGain;       //#ADC_VGAIN;
        public Latch ml_AdcVRef;       //#ADC_VREF;

        public double CH00_V15_P
        {
            get
            {
                UInt32 vADC = 0;
                ml_15V_P.Get(ref vADC);
                // The values 50 and 10 give a divider gain of (50 + 10) / 10 = 6 and also select
                // the extra correction in ConvertADCtoVoltage. For example, count 0x100000 gives
                // 0.6667 V, times 6 is 4.0 V, which is corrected to 4.542 V.
                return ConvertADCtoVoltage(vADC, 50, 10);
            }
        }
        public double CH01_V15_N
        {
            get
            {
                UInt32 vADC = 0;
                ml_15V_N.Get(ref vADC);
                return ConvertADCtoVoltage(vADC, 50, 10);
            }
        }
        public double CH02_VREFA
        {
            get
            {
                UInt32 vADC = 0;
                ml_VrefA.Get(ref vADC);
                return ConvertADCtoVoltage(vADC, 50, 10);
            }
        }
        public double CH03_VREFB
        {
            get
            {
                UInt32 vADC = 0;
                ml_VrefB.Get(ref vADC);
                return ConvertADCtoVoltage(vADC, 50, 10);
            }
        }
        public double CH04_VEEAF
        {
            get
            {
                UInt32 vADC = 0;
                ml_Veeaf.Get(ref vADC);
                return ConvertADCtoVoltage(vADC, 50, 10);
            }
        }
        public double CH05_VEESC2
        {
            get
            {
                UInt32 vADC = 0;
                ml_Veesc2.Get(ref vADC);
                return ConvertADCtoVoltage(vADC, 50, 10);
            }
        }
        public double CH06_VEESD
        {
            get
            {
                UInt32 vADC = 0;
                ml_Veesd.Get(ref vADC);
                return ConvertADCtoVoltage(vADC, 50, 10);
            }
        }
        public double CH07_VDDCF
        {
            get
            {
                UInt32 vADC = 0;
                ml_Vddcf.Get(ref vADC);
                return ConvertADCtoVoltage(vADC, 50, 10);
            }
        }
        public double CH08_VCCA
        {
            get
            {
                UInt32 vADC = 0;
                ml_Vcca.Get(ref vADC);
                // With 1 and 1000 the divider gain is only 1.001, and no correction is applied.
                return ConvertADCtoVoltage(vADC, 1, 1000);
            }
        }
        public double CH09_VDDF
        {
            get
            {
                UInt32 vADC = 0;
                ml_Vddf.Get(ref vADC);
                return ConvertADCtoVoltage(vADC, 1, 1000);
            }
        }
        public double CH10_VDD18F
        {
            get
            {
                UInt32 vADC = 0;
                ml_Vdd18f.Get(ref vADC);
                return ConvertADCtoVoltage(vADC, 1, 1000);
            }
        }
        public double CH11_VFD_3_3
        {
            get
            {
                UInt32 vADC = 0;
                ml_Vfd33.Get(ref vADC);
                // The values 5.64 and 10 give a gain of 1.564, with no correction.
                return ConvertADCtoVoltage(vADC, 5.64, 10);
            }
        }
        public double CH12_VF_3_1
        {
            get
            {
                UInt32 vADC = 0;
                ml_Vf31.Get(ref vADC);
                return ConvertADCtoVoltage(vADC, 5.64, 10);
            }
        }
        public double CH13_VEED
        {
            get
            {
                UInt32 vADC = 0;
                ml_Veed.Get(ref vADC);
                return ConvertADCtoVoltage(vADC, 50, 10);
            }
        }
        public double CH14_DTemp_P
        {
            get
            {
                UInt32 vADC = 0;
                ml_DTemp_P.Get(ref vADC);
                // A series value of 0 makes the gain exactly 1, so this returns the sign-extended
                // ADC voltage unscaled.
                return ConvertADCtoVoltage(vADC, 0, 1000);
            }
        }
        public double CH15_DTemp_N
        {
            get
            {
                UInt32 vADC = 0;
                ml_DTemp_N.Get(ref vADC);
                return ConvertADCtoVoltage(vADC, 0, 1000);
            }
        }
        public double ADC_VOffset
        {
            get
            {
                UInt32 vADC = 0;
                ml_AdcOffset.Get(ref vADC);
                return ConvertADCtoVoltage(vADC, 0, 1000);
            }
        }
        public double ADC_Vcc
        {
            get
            {
                UInt32 vADC = 0;
                ml_AdcVcc.Get(ref vADC);
                // Unlike the divider channels, this count is neither sign-extended nor multiplied
                // by 5. A count of 786432 (1024 * 256 * 3) reads as 1.0.
                return vADC / (1024.0 * 256.0 * 3);
            }
        }
        public double ADC_TempC
        {
            get
            {
                UInt32 vADC = 0;
                ml_AdcTemp.Get(ref vADC);
                // The ADC voltage is taken in microvolts, offset by 168000 and divided by 563, and
                // then 25 is added. For example, 0.168 V gives 0 + 25 = 25.
                double vTemp = (ConvertADCtoVoltage(vADC, 0, 1000) * 1000000 - 168000) / 563;
                return (vTemp + 25);
            }
        }
        public double ADC_Gain
        {
            get
            {
                UInt32 vADC = 0;
                ml_AdcGain.Get(ref vADC);
                // Multiplying by 1 changes nothing; the count is divided by the same 7864320 as
                // the voltage path, but without the factor 5.
                return (vADC * 1) / (1024.0 * 1024.0 * 7.5);
            }
        }
        public double ADC_VRef
        {
            get
            {
                UInt32 vADC = 0;
                ml_AdcVRef.Get(ref vADC);
                // Uses the same scaling as ADC_Vcc.
                return vADC / (1024.0 * 256.0 * 3);
            }
        }
        /// <summary>
        /// Binds all 21 latches in order. A null field throws NullReferenceException and leaves the
        /// later latches unbound, and their properties cannot be read until the binding succeeds.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            ml_15V_P.Bind(hwMgr);
            ml_15V_N.Bind(hwMgr);
            ml_VrefA.Bind(hwMgr);
            ml_VrefB.Bind(hwMgr);
            ml_Veeaf.Bind(hwMgr);
            ml_Veesc2.Bind(hwMgr);
            ml_Veesd.Bind(hwMgr);
            ml_Vddcf.Bind(hwMgr);
            ml_Vcca.Bind(hwMgr);
            ml_Vddf.Bind(hwMgr);
            ml_Vdd18f.Bind(hwMgr);
            ml_Vfd33.Bind(hwMgr);
            ml_Vf31.Bind(hwMgr);
            ml_Veed.Bind(hwMgr);
            ml_DTemp_P.Bind(hwMgr);
            ml_DTemp_N.Bind(hwMgr);
            ml_AdcOffset.Bind(hwMgr);
            ml_AdcVcc.Bind(hwMgr);
            ml_AdcTemp.Bind(hwMgr);
            ml_AdcGain.Bind(hwMgr);
            ml_AdcVRef.Bind(hwMgr);
        }
        /// <summary>
        /// Converts a 24-bit two's-complement count to volts and scales it by the divider ratio
        /// (Rseries + Rshunt) / Rshunt. Only for the 50/10 pair does it then apply a fixed gain and
        /// offset.
        /// </summary>
        private double ConvertADCtoVoltage(UInt32 adcCount, double Rseries, double Rshunt)
        {
            double vADC;
            // Bit 23 set marks a negative 24-bit value. OR-ing in 0xFF000000 fills the upper byte
            // so that the int cast yields the negative number; for example, 0xFFFFFF becomes -1
            // and 0x800000 becomes -8388608.
            if ((adcCount & 0x800000) != 0)
                vADC = (int)(adcCount | 0xFF000000);
            else
                vADC = adcCount;
            // For example, a count of 786432 gives 5 * 786432 / 7864320 = 0.5 V before the divider
            // is applied.
            vADC = 5 * vADC / (1024.0 * 1024.0 * 7.5);
            // apply divider
            double vCorrected = vADC * (Rseries + Rshunt) / Rshunt;
            // The resistances are compared within 0.001 rather than with ==. Only CH00 to CH07 and
            // CH13 pass 50 and 10, so only those channels get this correction.
            if (Math.Abs(Rseries - 50) < 0.001 && Math.Abs(Rshunt - 10) < 0.001)
                vCorrected = vCorrected * 1.093055192 + 0.170;
            return vCorrected;
        }
    }
}
