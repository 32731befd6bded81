using System;
using System.Diagnostics;
using System.Net;

using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.SupportServices;
using Agilent.Physics.Utilities;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
  /// <summary>
  /// Reads the eight diagnostic ADC channels and syncs cal file 410 (fault data) and cal file 442
  /// (BCT gain curve) between the EEPROM and the database.
  /// </summary>
  public class SAAifDiagnosticsEconUW : LogicalMeasHW
  {
    private const int BCTGAINBYTELEN = 20;
    private const int BCTGAINCURVEINDEX1 = 10;
    private const int BCTGAINCURVEINDEX2 = 12;
    private const int BCTGAINCURVEINDEX3 = 14;
    private const int BCTGAINOFFSETINDEX = 16;
    private const int BCTGAINOFFSETERRINDEX = 18;

    private const int BCT_GAIN_CURVE_KG1_INDEX = 1;
    private const int BCT_GAIN_CURVE_KG2_INDEX = 2;
    private const int BCT_GAIN_CURVE_KG3_INDEX = 3;
    private const int BCT_GAIN_OFFSET_DAC_INDEX = 4;
    private const int BCT_GAIN_OFFSET_ERROR_INDEX = 5;

    public Latch DiagAdcPort0Latch;
    public Latch DiagAdcPort1Latch;
    public Latch DiagAdcPort2Latch;
    public Latch DiagAdcPort3Latch;
    public Latch DiagAdcPort4Latch;
    public Latch DiagAdcPort5Latch;
    public Latch DiagAdcPort6Latch;
    public Latch DiagAdcPort7Latch;

    public EepromLatch AIFFaultDetLatch;
    public EepromLatch AIFBCTGainCurveDataLatch;

    private const int FAULT_DETECTIVE_FILE_NUM = 410;
    private const int BCT_GAIN_ADJUST_FILE_NUM = 442;
    
    private readonly double m_diagADCCountToVoltScaling;
    public SABurstCarrierTriggerEconUW m_SABurstCarrierTrigger;

    public SAAifDiagnosticsEconUW()
    {
        m_diagADCCountToVoltScaling = 10.0 / 16384.0;
    }

    // BCT VRFT Diode Voltage in Volts (unitless)
    [AnalogDebugTestpoint("AifBCTVRFTVoltage")]
    public virtual double AifBCTVRFTVoltage
    {
      get
      {
        return ReadDiagADC(0u, 1.0);
      }
    }
    // P10V RFT Mixer Bias Feedback = P10V_RFT_BCT_VOLTS in Volts (unitless)
    [AnalogDebugTestpoint("AifP10VRFTBCTVoltage")]
    public virtual double AifP10VRFTBCTVoltage
    {
      get
      {
        return ReadDiagADC(1u, 1.0);
      }
    }
    // P10V RFT LO Driver Feedback = P10V_RFT_LO_VOLTS in Volts (unitless)
    [AnalogDebugTestpoint("AifP10VRFTLOVoltage")]
    public virtual double AifP10VRFTLOVoltage
    {
      get
      {
        return ReadDiagADC(2u, 1.0);
      }
    }
    // 200 MHz Freq Multiplier DC Voltage = 200HzDC_VOLTS in Volts (unitless)
    [AnalogDebugTestpoint("Aif200MHzmultiplierDCvoltage")]
    public virtual double Aif200MHzmultiplierDCvoltage
    {
      get
      {
        return ReadDiagADC(3u, 1.0);
      }
    }
    // 800 MHz Freq Multiplier DC Voltage = 800HzDC_VOLTS in Volts (unitless)
    [AnalogDebugTestpoint("Aif800MHzmultiplierDCvoltage")]
    public virtual double Aif800MHzmultiplierDCvoltage
    {
      get
      {
        return ReadDiagADC(4u, 1.0);
      }
    }
    // Temperature Sensor A = TEMP_SENSOR_A_VOLTS in Volts (unitless)
    [AnalogDebugTestpoint("AifTemperatureSensorA")]
    public virtual double AifTemperatureSensorA
    {
      get
      {
        return ReadDiagADC(5u, 1.0);
      }
    }
    // Temperature Sensor B = TEMP_SENSOR_B_VOLTS in Volts (unitless)
    [AnalogDebugTestpoint("AifTemperatureSensorB")]
    public virtual double AifTemperatureSensorB
    {
      get
      {
        return ReadDiagADC(6u, 1.0);
      }
    }
    // Temperature Sensor C = TEMP_SENSOR_C_VOLTS in Volts (unitless)
    [AnalogDebugTestpoint("AifTemperatureSensorC")]
    public virtual double AifTemperatureSensorC
    {
      get
      {
        return ReadDiagADC(7u, 1.0);
      }
    }


    public override void Bind(HardwareManager hardwareManager)
    {
      //Diagnostic ADC Ports (R/O)
      DiagAdcPort0Latch.Bind(hardwareManager);
      DiagAdcPort1Latch.Bind(hardwareManager);
      DiagAdcPort2Latch.Bind(hardwareManager);
      DiagAdcPort3Latch.Bind(hardwareManager);
      DiagAdcPort4Latch.Bind(hardwareManager);
      DiagAdcPort5Latch.Bind(hardwareManager);
      DiagAdcPort6Latch.Bind(hardwareManager);
      DiagAdcPort7Latch.Bind(hardwareManager);

      // Faultive, Gain curve
      AIFFaultDetLatch.Bind(hardwareManager);
      AIFBCTGainCurveDataLatch.Bind(hardwareManager);

      // Bind to the BurstCarrierTrigger HW in order to get Gain curve data
      m_SABurstCarrierTrigger = hardwareManager.GetHardware("BurstCarrierTrigger") as SABurstCarrierTriggerEconUW;

      // Bind to cal file data related to BCT Gain Curve
      BasicCalFile tmpCalFile = AlignDataFactory.Instance.GetCalFile( "BurstCarrierTriggerManualGainOffsetEconUW" ) as BasicCalFile;
      if (null != tmpCalFile)
      {
        // If the cal file is not found, edits are never forwarded to the trigger hardware.
        tmpCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(cf442RowChanged);
      }
    }

    public override void Init() // When power on, recall settings to hardware
    {
      // The order matters: all values are pushed to the hardware first, then read back.
      this.Sync = true; // Write all property values to the hardware ()
      this.Sync = false; // Read all property values from the hardware ()
    }

    private double ReadDiagADC(uint diagMuxSelection, double scalingValue)
    {
      uint diagVal = 0;
      switch (diagMuxSelection)
      {
        case 0: DiagAdcPort0Latch.Get(ref diagVal); break;
        case 1: DiagAdcPort1Latch.Get(ref diagVal); break;
        case 2: DiagAdcPort2Latch.Get(ref diagVal); break;
        case 3: DiagAdcPort3Latch.Get(ref diagVal); break;
        case 4: DiagAdcPort4Latch.Get(ref diagVal); break;
        case 5: DiagAdcPort5Latch.Get(ref diagVal); break;
        case 6: DiagAdcPort6Latch.Get(ref diagVal); break;
        case 7: DiagAdcPort7Latch.Get(ref diagVal); break;
        // An unknown channel leaves diagVal at 0, so the reading is 0 V rather than an error.
        default: break;
      };
      // The count is scaled at 10 V over 16384 counts, so 8192 counts is 5.0 V before the
      // per-channel factor is applied.
      return diagVal * m_diagADCCountToVoltScaling * scalingValue;
    }


    private void cf442RowChanged(object sender, CalFileChangedEventArgs e)
    {
      int index = e.Index;
      // The unboxing cast throws if the event value is not a boxed double.
      double value = (double)e.Value;

      // Index starts from 1
      switch( index )
      {
        case BCT_GAIN_CURVE_KG1_INDEX:
          // Index 4, the offset DAC, is not passed on to the trigger when it changes here; only
          // Kg1 to Kg3 and the error are forwarded.
          m_SABurstCarrierTrigger.m_gainCurveKg1 = value;
          break;
        case BCT_GAIN_CURVE_KG2_INDEX:
          m_SABurstCarrierTrigger.m_gainCurveKg2 = value;
          break;
        case BCT_GAIN_CURVE_KG3_INDEX:
          m_SABurstCarrierTrigger.m_gainCurveKg3 = value;
          break;
        case BCT_GAIN_OFFSET_ERROR_INDEX:
          m_SABurstCarrierTrigger.m_GainOffsetErr = value;
          break;
      }
    }


    public override void WriteCalFile( int calFileNumber, BasicCalFile calFile )
    {
      switch( calFileNumber )
      {
        case FAULT_DETECTIVE_FILE_NUM:
          this.WriteFaultDetectiveData( calFile, this.AIFFaultDetLatch );
          break;
        case BCT_GAIN_ADJUST_FILE_NUM:
          this.WriteBCTGainCurveData( calFile );
          break;
        default:
          // An unsupported file number is only traced, not thrown, so the caller sees the call
          // succeed.
          string outputMessage = String.Format( "SAAifDiagnosticsEconUW.WriteCalFile() " + "- CalFile number {0} not supported", calFileNumber );
          PhysicsTrace.Trace( TraceEventType.Critical, outputMessage );
          break;
      }
    }

    // <summary>
    // Read EEPROM data to the passed calFile object.
    // </summary>
    // <param name="calFileNumber">
    // Database file number of this cal file.
    // </param>
    // <param name="calFile">
    // This cal file object to be synchronized with this EEPROM data.
    // </param>
    public override void ReadCalFile( int calFileNumber, BasicCalFile calFile )
    {
      
      switch (calFileNumber)
      {
        case FAULT_DETECTIVE_FILE_NUM:

          this.ReadFaultDetectiveData(calFile, this.AIFFaultDetLatch);
          // Update() runs only after every value has been set with SetValue(..., false).
          calFile.Update();
          break; 

        case BCT_GAIN_ADJUST_FILE_NUM:
          this.ReadBCTGainCurveData( calFile );
          calFile.Update(); 
          break;

        default:
          string outputMessage = String.Format( "SAAifDiagnosticsEconUW.ReadCalFile() " + "- CalFile number {0} not supported", calFileNumber );
          PhysicsTrace.Trace( TraceEventType.Critical, outputMessage );
          break;
      }
    }


    private void WriteBCTGainCurveData( BasicCalFile file )
    {
      // Date Time + Kg1 + Kg2 + Kg3 + Offset DAC + Error
      if( file.Indices == null || file.Indices.Count != 6 )
      {
        throw new Exception(String.Format("SAAifDiagnosticsEconUW.WriteBCTGainCurveData() - {0}; Database table count error", file.FileName));
      }

      // The image is 20 bytes long: the last field, the error word, sits at bytes 18-19.
      BctGainData eepromData = new BctGainData(this.AIFBCTGainCurveDataLatch, BCTGAINBYTELEN);

      foreach( int index in file.Indices ) 
      {
        double value = file.GetValue(index);
        switch( index )
        {
          case 0:
            // time is special, interpret as 64-bit integer
            DoubleToInt64 doubleToInt64 = new DoubleToInt64();
            Int64ToUInt64 int64ToUint64 = new Int64ToUInt64();
            doubleToInt64.DoubleField = value;
            // The double date is stored bit for bit: its raw 64 bits are reinterpreted as an
            // integer, then swapped to network order, and no numeric conversion takes place.
            int64ToUint64.Int64Field = IPAddress.HostToNetworkOrder(doubleToInt64.Int64Field);
            eepromData.DateTime = int64ToUint64.UInt64Field;
            break;
          case BCT_GAIN_CURVE_KG1_INDEX:
            Int16ToUInt16 int16ToUint16 = new Int16ToUInt16();
            // Kg1 is stored in hundredths and rounded only by adding 0.5, so 1.234 becomes 123; a
            // negative Kg1 truncates toward zero instead of rounding.
            int16ToUint16.Int16Field = IPAddress.HostToNetworkOrder((Int16)(value * 100 + 0.5));
            eepromData.CurveKg1 = int16ToUint16.UInt16Field;
            break;
          case BCT_GAIN_CURVE_KG2_INDEX:
            // This one is special to get around the annomaly where subtle differences in results between
            // machines is seen in the EEPROM.  In this particular case because it uses a negative value, 
            // then needs rounded (from datasheet)
            if( 0 > value )
            {
              // The cast truncates toward zero, so subtracting 0.5 rounds negatives away from
              // zero: -0.0123 * 1000 = -12.3, minus 0.5 gives -12.8, which truncates to -12, while
              // -0.0127 becomes -13.
              eepromData.CurveKg2 = IPAddress.HostToNetworkOrder((Int16)(value * 1000 - 0.5));
            }
            else
            {
              eepromData.CurveKg2 = IPAddress.HostToNetworkOrder((Int16)(value * 1000 + 0.5));
            }
            break;
          case BCT_GAIN_CURVE_KG3_INDEX:
            // This one is special to get around the annomaly where subtle differences in results between
            // machines is seen in the EEPROM.  In this particular case because it uses a negative value, 
            // then needs rounded (from datasheet)
            if (0 > value)
            {
              // The scale is 10000, so Int16 only holds values from -3.2768 to 3.2767; anything
              // outside that range gives a wrapped result rather than an exception.
              eepromData.CurveKg3 = IPAddress.HostToNetworkOrder((Int16)(value * 10000 - 0.5));
            }
            else
            {
              eepromData.CurveKg3 = IPAddress.HostToNetworkOrder((Int16)(value * 10000 + 0.5));
            }
            break;
          case BCT_GAIN_OFFSET_DAC_INDEX:
            Int16ToUInt16 int16ToUInt16 = new Int16ToUInt16();
            int16ToUInt16.Int16Field = IPAddress.HostToNetworkOrder((Int16)value);
            eepromData.DacVal = int16ToUInt16.UInt16Field;
            break;
          case BCT_GAIN_OFFSET_ERROR_INDEX:
            // This one is special to get around the annomaly where subtle differences in results between
            // machines is seen in the EEPROM.  In this particular case because it uses a negative value, 
            // then needs rounded (from datasheet)
            if (0 > value)
            {
              eepromData.GainOffsetErr = IPAddress.HostToNetworkOrder((Int16)(value * 10000 - 0.5));
            }
            else
            {
              eepromData.GainOffsetErr = IPAddress.HostToNetworkOrder((Int16)(value * 10000 + 0.5));
            }
            break;
          default:
            throw new Exception(String.Format("SAAifDiagnosticsEconUW.WriteBCTGainCurveData() - {0}; Database table overflow", file.FileName));
        }
      }
      // The checksum is computed before Write() and before it is swapped, so the read path
      // compares it with the stored value after converting that value back to host order.
      eepromData.CheckSum = IPAddress.HostToNetworkOrder(eepromData.ComputeCheckSum());
      eepromData.Write();

      // Transaction committed when calling function is called...
    }

    private void ReadBCTGainCurveData( BasicCalFile file )
    {
      if( file.Indices == null || file.Indices.Count != 6 )
      {
        throw new Exception(String.Format("SAAifDiagnosticsEconUW.ReadBCTGainCurveData() - {0}; Database table count error", file.FileName));
      }

      BctGainData eepromData = new BctGainData(this.AIFBCTGainCurveDataLatch, BCTGAINBYTELEN);

      // Read all the data as an array of bytes
      eepromData.Read();

      // And check that the checksums match
      short eepromCheckSum = IPAddress.NetworkToHostOrder(eepromData.CheckSum);
      short computedCheckSum = eepromData.ComputeCheckSum();
      if (eepromCheckSum != computedCheckSum)
      {
        throw new Exception(String.Format("SAAifDiagnosticsEconUW.ReadBCTGainCurveData() - {0}; Checksum failure", AIFBCTGainCurveDataLatch.Name));
      }

      foreach( int index in file.Indices ) 
      {
        switch( index )
        {
          case 0:
            // time is special, interpret as 64-bit integer
            DoubleToInt64 doubleToInt64 = new DoubleToInt64();
            Int64ToUInt64 int64ToUint64 = new Int64ToUInt64();
            int64ToUint64.UInt64Field = eepromData.DateTime;
            // This undoes the write path: swap the order back, then reinterpret the bits as a
            // double.
            doubleToInt64.Int64Field = IPAddress.NetworkToHostOrder(int64ToUint64.Int64Field);
            file.SetValue(index, doubleToInt64.DoubleField, false);
            break;
          case BCT_GAIN_CURVE_KG1_INDEX:
            Int16ToUInt16 int16ToUint16 = new Int16ToUInt16();
            int16ToUint16.UInt16Field = eepromData.CurveKg1;
            // Dividing by the same scale used on write brings back the database value within
            // rounding, for example 123 / 100.0 = 1.23.
            double kg1 = IPAddress.NetworkToHostOrder(int16ToUint16.Int16Field) / 100.0;
            file.SetValue(index, kg1, false);
            break;
          case BCT_GAIN_CURVE_KG2_INDEX:
            double kg2 = IPAddress.NetworkToHostOrder(eepromData.CurveKg2) / 1000.0;
            file.SetValue(index, kg2, false);
            break;
          case BCT_GAIN_CURVE_KG3_INDEX:
            double kg3 = IPAddress.NetworkToHostOrder(eepromData.CurveKg3) / 10000.0;
            file.SetValue(index, kg3, false);
            break;
          case BCT_GAIN_OFFSET_DAC_INDEX:
            Int16ToUInt16 int16ToUint161 = new Int16ToUInt16();
            int16ToUint161.UInt16Field = eepromData.DacVal;
            // The DAC value is stored as a whole number with no scale, so any fractional part is
            // lost when written (the cast truncates).
            double dacVal = IPAddress.NetworkToHostOrder(int16ToUint161.Int16Field);
            file.SetValue(index, dacVal, false);
            break;
          case BCT_GAIN_OFFSET_ERROR_INDEX:
            double error = IPAddress.NetworkToHostOrder(eepromData.GainOffsetErr) / 10000.0;
            file.SetValue(index, error, false);
            break;
          default:
            throw new Exception(String.Format("SAAifDiagnosticsEconUW.ReadBCTGainCurveData() - {0}; Database table overflow", file.FileName));
        }
      }
    }



    // BctGainData
    //
    // This is a helper struct to represent the data with the correct
    // format that is required by the Synchronize() function.
    //
    // COMMON DATABASE
    // DATETIME, double, time
    // Kg1, double
    // Kg2, double
    // Kg3, double
    // DacVal, double
    // GainOffsetErr, double
    
    private class BctGainData : EepromCalData
    {

      private UInt64 m_DateTime;
      private UInt16 m_CurveKg1;
      private Int16 m_CurveKg2;
      private Int16 m_CurveKg3;
      private UInt16 m_DacVal;
      private Int16 m_GainOffsetErr;

      public BctGainData(EepromLatch eepromLatch, int byteCount) : base(eepromLatch, byteCount)
      { }

      public UInt64 DateTime
      {
        get { return m_DateTime; }
        set { m_DateTime = value; }
      }

      public UInt16 CurveKg1
      {
        get { return m_CurveKg1; }
        set { m_CurveKg1 = value; }
      }

      public Int16 CurveKg2
      {
        get { return m_CurveKg2; }
        set { m_CurveKg2 = value; }
      }

      public Int16 CurveKg3
      {
        get { return m_CurveKg3; }
        set { m_CurveKg3 = value; }
      }

      public UInt16 DacVal
      {
        get { return m_DacVal; }
        set { m_DacVal = value; }
      }

      public Int16 GainOffsetErr
      {
        get { return m_GainOffsetErr; }
        set { m_GainOffsetErr = value; }
      }

      public override void Synchronize(EepromCalData.EepromCalDataSyncOptions direction)
      {
        if (direction == EepromCalData.EepromCalDataSyncOptions.FromByteArrayToFields)
        {
          // Bytes 0-1 are never read or written by name here; the date occupies bytes 2-9,
          // directly before the curve words that start at 10, so shifting either offset makes the
          // fields overlap.
          this.m_DateTime = BitConverter.ToUInt64(m_EepromData, 2);
          this.m_CurveKg1 = BitConverter.ToUInt16(m_EepromData, BCTGAINCURVEINDEX1);
          this.m_CurveKg2 = BitConverter.ToInt16(m_EepromData, BCTGAINCURVEINDEX2);
          this.m_CurveKg3 = BitConverter.ToInt16(m_EepromData, BCTGAINCURVEINDEX3);
          this.m_DacVal = BitConverter.ToUInt16(m_EepromData, BCTGAINOFFSETINDEX);
          this.m_GainOffsetErr = BitConverter.ToInt16(m_EepromData, BCTGAINOFFSETERRINDEX);
        }
        else
        {
          // BitConverter uses host order, so the setters must already hold network-order values;
          // the caller swaps each field with HostToNetworkOrder before assigning it.
          Buffer.BlockCopy(BitConverter.GetBytes(this.m_DateTime), 0, m_EepromData, 2, 8);
          Buffer.BlockCopy(BitConverter.GetBytes(this.m_CurveKg1), 0, m_EepromData, BCTGAINCURVEINDEX1, 2);
          Buffer.BlockCopy(BitConverter.GetBytes(this.m_CurveKg2), 0, m_EepromData, BCTGAINCURVEINDEX2, 2);
          Buffer.BlockCopy(BitConverter.GetBytes(this.m_CurveKg3), 0, m_EepromData, BCTGAINCURVEINDEX3, 2);
          Buffer.BlockCopy(BitConverter.GetBytes(this.m_DacVal), 0, m_EepromData, BCTGAINOFFSETINDEX, 2);
          Buffer.BlockCopy(BitConverter.GetBytes(this.m_GainOffsetErr), 0, m_EepromData, BCTGAINOFFSETERRINDEX, 2);
        }
      }
    };
  }
}
