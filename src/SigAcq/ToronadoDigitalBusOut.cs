/////////////////////////////////////////////////////////////////////////////
//    FILE:   ToronadoDigitalBusOut.cs
/////////////////////////////////////////////////////////////////////////////


namespace HADS.SigAcq
{
  ///////////////////////////////////
  /// TORONADO Digital Bus Out A but maybe B
  ///////////////////////////////////
  public class ToronadoDigitalBusOut : DigitalBusOut
  {
    // latches 
    // we need to latches so that they may be bound and atually used
    public Latch DigitalBusOutEnable;
    /// <summary>
    /// Both latches must be assigned before Bind, since the constructor leaves them null.
    /// </summary>
    public Latch DigitalBusOutSource;

    // local variables
    protected enum MessengerSource // adapted from Toronado FPGA source
    {
      BucketData = 0x0000,   // Forward bucket data from DSP to FPGA.
      IQData =     0x0001,   // Forward I/Q data from DSP to FPGA.
      PreDspData = 0x0002,   // Forward pre-DSP data from FPGA to FPGA.
      Adc1Data = 0x0003,   // Forward ADC 1 data from FPGA to FPGA.
      Sinewave = 0x0004,   // Send pre-DSP sine.
      Off = 0x0005    // anything else kills both outputs
    };

    /// <summary>
    /// constructor
    /// </summary>
    public ToronadoDigitalBusOut()
    {
      DigitalBusOutEnable = null;
      DigitalBusOutSource = null;
    }

    /// <summary>
    /// This member is controlled by whether the board was built with this optional output or not
    /// </summary>
    public override bool Enabled
    {
      get
      {
        return base.Enabled;
      }
      set
      {
        // this class is capable of supporting two different buses.
        // they are both driving the same wire all of the time so we help here just in case
        // someone forgets.
        base.Enabled = false; // asume a bad connection

        // Output is marked enabled only after the latches are written. An unbound enable latch
        // leaves it false.
        if (DigitalBusOutEnable != null && true == DigitalBusOutEnable.Bound)
        {
          if (value == true) // I want to enable
          {// need to "un-mute" this/these latches
            // The source is selected before enabling, so the bus never drives a stale source.
            DigitalBusOutSource.Set((byte)MessengerSource.Adc1Data);
            DigitalBusOutEnable.Set(1);
            base.Enabled = true;
          }
          else
          {// need to "mute"(0) this/these latches
            // The bus is disabled before the source is switched to Off.
            DigitalBusOutEnable.Set(0);
            DigitalBusOutSource.Set((byte)MessengerSource.Off);
          }
        }
      }
    }
    /// <summary>
    /// Make connection with VXA architecture
    /// </summary>
    /// <param name="hwMgr"></param>
    public override void Bind(HardwareManager hwMgr)
    {
      DigitalBusOutEnable.Bind(hwMgr);
      DigitalBusOutSource.Bind(hwMgr);
    }
    /// <summary>
    /// call after Binding
    /// </summary>
    public override void Init()
    {// intialize to Off
      // Goes through the setter so the hardware is actually muted when the latches are bound.
      Enabled = false;
    }
  }
}
