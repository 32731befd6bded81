using System;
using System.Text;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
  /// <summary>
  /// Implements the MeasHW interface for ADC Logical device
  /// </summary>
  public class DDSSynthMainADC : LogicalMeasHW
  {
    //1/1024*5/2.5*2.4(Kohm)+2.4(Kohm)
    //our hw is 2.6 Kohm or 2.7 Kohm or 2.8 Kohm or 3.0 Kohm so far
    private const double ADCCountToVoltageScaling = 0.0006103515625;
    /// <summary>
    /// Equivalent resistance, in ohms, seen at the ADC input; the value is 10000/11.
    /// </summary>
    private const double ADCInputEquivalentResistance = 909.090909090909;

    // Settling delay, in seconds, before each ADC read.
    private static double m_ReadDelay = 0.5E-3;
    private double m_ADCOutputVoltageOffset;

    /// <summary>
    /// 
    /// </summary>
    public double ReadDelay
    {
      set { m_ReadDelay = value; }
      get { return m_ReadDelay; }
    }

    /// <summary>
    /// The main image Latch which gets the data from hardware.
    /// </summary>
    public Latch ml_TemperatureSensor;
    public Latch ml_LoopIntgOutVolt;
    public Latch ml_LoopIntgInVolt;
    public Latch ml_FirstDoublerPwrDet;
    public Latch ml_PretuneVolt;
    public Latch ml_MainCoilSenseVolt;
    public Latch ml_OffsetIFPwrDet;
    public Latch ml_DDSOutPwrDet;
    public Latch ml_MBCtrlPdPfdOpen;
    public Latch ml_MBCtrlPLLShort;

    /// <summary>
    /// Overrides the baseclass implementation to differed binding until needed
    /// by HPDCAlign for DDS search.
    /// </summary>
    /// <param name="hwMgr"></param>
    public override void Bind(HardwareManager hwMgr)
    {
      // Each Bind starts from the default offset; ADCVoffsetAlignment may then replace it.
      m_ADCOutputVoltageOffset = 14.75;
      // Bind our data Latches here.
      ml_TemperatureSensor.Bind(hwMgr);
      ml_LoopIntgOutVolt.Bind(hwMgr);
      ml_LoopIntgInVolt.Bind(hwMgr);
      ml_FirstDoublerPwrDet.Bind(hwMgr);
      ml_PretuneVolt.Bind(hwMgr);
      ml_MainCoilSenseVolt.Bind(hwMgr);
      ml_OffsetIFPwrDet.Bind(hwMgr);
      ml_DDSOutPwrDet.Bind(hwMgr);
      ml_MBCtrlPdPfdOpen.Bind(hwMgr);
      ml_MBCtrlPLLShort.Bind(hwMgr);
    }

    /// <summary>
    /// 
    /// </summary>
    public void ADCVoffsetAlignment()
    {
      // calculate the ADC output voltage offset by allowing
      // the ADC input to float. no bias current flows into pin 13 of the ADC
      // as indicated in its datasheet. Therefore by measuring the 
      // ADC input volage in this situation, we can compute the ADC output 
      // voltage offset by taking into account the ADC input loading
      ml_MBCtrlPdPfdOpen.Set(1);
      ml_MBCtrlPLLShort.Set(1);

      try
      {
        // Reads channel 1, which is the loop integrator output, with a settling tolerance of 10
        // counts.
        double firstInputVoltageReading = ReadADCInputVoltage(1, 10);
        double output_current = firstInputVoltageReading * 0.0010090909090909091;

        // the J20 IN-/OUT- on the MB is open when this calibration
        // is being done
        double MB_divider_ratio = 11000.0;

        // Vo1 = Idc * Ri/rt + Vo2
        double computed_vo2 = MB_divider_ratio * output_current + firstInputVoltageReading;

        // sanity check
        if ((computed_vo2 < 14.5) || (computed_vo2 > 15.1))
        {
          m_ADCOutputVoltageOffset = 14.75;
        }
        else
        {
          m_ADCOutputVoltageOffset = computed_vo2;
        }
      }
      catch
      {
        m_ADCOutputVoltageOffset = 14.75;
      }
      finally
      {
        ml_MBCtrlPdPfdOpen.Set(0);
        ml_MBCtrlPLLShort.Set(0);
      }

      
    }

    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public double ReadLoopIntegratorOutputVoltage()
    {
      double vJ20_INP = ReadADCInputVoltage(1, 20);
      // Passes the offset divided by 11000 as the current term, so 14.75 V gives about 1.34e-3.
      return ComputeSignalVoltage(vJ20_INP, ADCInputEquivalentResistance, 10000.0, m_ADCOutputVoltageOffset/11000);
    }

    #region "helper functions"

    /// <summary>
    /// 
    /// </summary>
    /// <param name="chan"></param>
    /// <param name="maxDev">the allowable deviation you want it to account
    /// for since the value might not be the same every time.  This is the
    /// allowable difference between last and new data value.  I tried taking
    /// the average for this maxDev argument but it fails ADC out of range
    /// verification in factory alignment,
    /// /// </param>
    /// <returns></returns>
    private double ReadADCInputVoltage(int chan, int maxDev)
    {
      // Create switch statment to assign the Latch to a variable
      Latch ml_ADCRead = null;
      // Only channels 0 to 7 are mapped to a latch; any other channel leaves the latch null.
      switch (chan)
      {
        case 0:
          ml_ADCRead = ml_TemperatureSensor;
          break;
        case 1:
          ml_ADCRead = ml_LoopIntgOutVolt;
          break;
        case 2:
          ml_ADCRead = ml_LoopIntgInVolt;
          break;
        case 3:
          ml_ADCRead = ml_FirstDoublerPwrDet;
          break;
        case 4:
          ml_ADCRead = ml_PretuneVolt;
          break;
        case 5:
          ml_ADCRead = ml_MainCoilSenseVolt;
          break;
        case 6:
          ml_ADCRead = ml_OffsetIFPwrDet;
          break;
        case 7:
          ml_ADCRead = ml_DDSOutPwrDet;
          break;
      }

      ushort adcVal = 0;
      ushort lastVal = 0;
      int numRetries = 0;

      ml_ADCRead.Get(ref lastVal); // Get Latch value for channel.

      // Waiting..this is for the settling time in ADC output
      //also for ADC channel reading
      //after channel swithcing.
      while (true)
      {
        SystemTimer.Tarry(m_ReadDelay);
        ml_ADCRead.Get(ref adcVal);
        // Waits for two reads in a row that differ by at most maxDev. After 8 unstable retries it
        // throws, and the result is the average of the last two reads.
        if (Math.Abs(lastVal - adcVal) <= maxDev)
          break;
        else if (++numRetries >= 8)
        {
          // Exceptional statements
          System.Text.StringBuilder SbAll = new System.Text.StringBuilder();
          SbAll.Append("   DDSSynthMainADC::ReadADC(chan) - Unstable ADC reading. ");
          SbAll.Append("adcVal= "); SbAll.Append(adcVal);
          SbAll.Append(", lastVal= "); SbAll.Append(lastVal);
          throw new Exception(SbAll.ToString());
        }

        // assign the last ADC value to the current one to compare it the next iteration
        lastVal = adcVal;
      }
      // Save data and further caculate the Vadc voltage
      ushort chanAverAdc = (ushort)((lastVal + adcVal) / 2);
      // Each count is 0.6103515625 mV, so a count of 1024 gives 0.625 V.
      double Vadc = chanAverAdc * ADCCountToVoltageScaling;

      return Vadc;
    }

    //ADC Converter - Reading back Voltage ADC_Volt from step operational amplifier
    //www.analog.com/UploadedFiles/Data_Sheets/AD677.pdf
    //p. 17
    //I = C x (Vadc / Req - Io)
    //Numeric data: C = 10

    //Vo1 = LIO1~Pin # 4 (Step A/D output to step amplifier)
    //G = Gain of Adder Op Amp = Ri/Rf
    //Vo2 = Voltage at output of Adder Op Amp
    //AD677 pin-14 voltage
    //Idc28~internal current bias ~ 25uA and changeable by divider ratio occording to AD677 datasheet
    //Io = offset current
    //Io*RF = Vo2
    //Io = Vo2 / RF
    //Vo2 = (MB adder opamp ratio) * Vadc + (voltage accross de probe terminals at ADC chip input)

    private double ComputeSignalVoltage(double adcVolt, double Req, double Ri, double Io)
    {
      // Takes the input current (V/Req) minus the offset current and scales it by Ri to give the
      // signal voltage.
      return ((adcVolt / Req - Io) * Ri); 
    }
   
    #endregion
 
  }
}
