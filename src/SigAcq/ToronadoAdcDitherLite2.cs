/////////////////////////////////////////////////////////////////////////////
//    FILE:   ToronadoAdcDitherLite2.cs
//
//    PURPOSE:
//    Class definition to support built-in Dither setting on Toronado.
/////////////////////////////////////////////////////////////////////////////

using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS.SigAcq
{
  ///////////////////////////////////
  /// TORONADO Dither Configuration 
  ///////////////////////////////////

  public class ToronadoAdcDitherLite2 : AdcDither
  {
    private enum CalFileIndex
    {
      // The order of these enumerations must match the order of the columns in the "DITHER" cal
      // file.
      DitherLevelFullScaleFractionIndex = 1,
      /// <summary>
      /// Column 5 holds the gain DAC value used for medium dither.
      /// </summary>
      MediumLevelIndex                  = 5
    };

    protected enum DitherStates
    {
      Off    = 0x0000,   // Dither is Off.
      On     = 0x0001,   // Dither is On.
    };

    private ADCDitherMode m_CurrentDitherMode;
    private int m_MediumDACValue;
    private double m_DitherLevelFullScaleFractionInDB;


    /// <summary>
    /// Latch used to control dither
    /// </summary>
    public Latch ml_DitherMode;

    /// <summary>
    /// The DAC value required to convert the dither gain from low to medium
    /// </summary>
    public Latch ml_DitherGainDAC;

    private ToronadoDigitalIf m_ToronadoDigitalIf;

    /// <summary>
    /// Constructs the object.
    /// </summary>
    public ToronadoAdcDitherLite2()
    {
      m_CurrentDitherMode = ADCDitherMode.Off;
      ml_DitherMode = null;
      ml_DitherGainDAC = null;
    }


    /// <summary>
    /// Contains the value of the currently set dither state.
    /// </summary>
    public override ADCDitherMode Dither
    {
      get
      {
        return m_CurrentDitherMode;
      }
      set
      {
        // Both latches must be bound before any hardware write. Otherwise the mode is recorded as
        // Off.
        if (ml_DitherMode != null && ml_DitherMode.Bound &&
            ml_DitherGainDAC != null && ml_DitherGainDAC.Bound)
        {
          switch (value)
          {
          // Only PreAdc turns dither on here. Auto falls to the default branch and ends as Off.
          case ADCDitherMode.PreAdc:
            if (m_ToronadoDigitalIf != null) m_ToronadoDigitalIf.Dither = true;
            // Loads the medium gain DAC value before the mode latch switches dither on.
            // m_MediumDACValue is 0 until the cal file supplies column 5.
            ml_DitherGainDAC.Set(m_MediumDACValue);
            ml_DitherMode.Set((int)DitherStates.On);
            break;
          case ADCDitherMode.Off:
          default:
            if (m_ToronadoDigitalIf != null) m_ToronadoDigitalIf.Dither = false;
            // Zeroes the gain DAC along with turning dither off, so the next PreAdc reloads it.
            ml_DitherGainDAC.Set(0);
            ml_DitherMode.Set((int)DitherStates.Off);
            value = ADCDitherMode.Off; // safe condition
            break;
          }

          m_CurrentDitherMode = value;
        }
        else
        {
          m_CurrentDitherMode = ADCDitherMode.Off;
        }
      }
    }

    /// <summary>
    /// Returns the dither level of the last ADCDitherMode value passed into set_mode in dB.
    /// </summary>
    public override double CurrentDitherLevelFractionInDB
    {
      get
      {
        return PreviewDitherLevelFractionInDB(m_CurrentDitherMode);
      }
    }

    /// <summary>
    /// This indicates whether the system is running with all gain set, or a 6 dB backed 
    /// off assuming the HIGH cal range.  
    /// </summary>
    public override bool HighAvailable
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Make a connection with the VXA architecture
    /// </summary>
    /// <param name="hwMgr"></param>
    public override void Bind(HardwareManager hwMgr)
    {
      ml_DitherMode.Bind(hwMgr);
      ml_DitherGainDAC.Bind(hwMgr);
      // The digital IF lookup can yield null. Both latches must be assigned before Bind, since the
      // constructor leaves them null.
      m_ToronadoDigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;

      BasicCalFile file = AlignDataFactory.Instance.GetCalFile("DitherLevel") as BasicCalFile;
      if (file != null)
      {
        file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DitherLevelRowChanged);
      }
    }

    /// <summary>
    /// Return the dither level (50 ohm ADC load) that would be established by the specified 
    /// dither mode.
    /// </summary>
    public override double PreviewDitherLevelFractionInDB(Agilent.Physics.ADCDitherMode mode)
    {
      double ditherLevelFractionInDB = 0;
      switch (mode)
      {
      case ADCDitherMode.Auto:
      case ADCDitherMode.PreAdc:
        ditherLevelFractionInDB = m_DitherLevelFullScaleFractionInDB;
        break;
      }

      return ditherLevelFractionInDB;
    }

    /// <summary>
    /// Returns the highest priority dither mode supported by the system that is at, or below, the
    /// requested priority level.  The mode parameter may be bit-mapped to allow different dither
    /// modes to be requested.
    /// </summary>
    /// <param name="mode">Requested dither mode.</param>
    /// <returns>The actual, or highest priority dither mode. </returns>
    public override ADCDitherMode PreviewDitherMode(ADCDitherMode mode)
    {
      switch (mode)
      {
      // Only High is refused. Every other requested mode, including Auto, previews as itself.
      case ADCDitherMode.High:
        return ADCDitherMode.Off;
      }

      return mode;
    }

    private void DitherLevelRowChanged(object sender, CalFileChangedEventArgs e)
    {
      int itemIndex     = e.Index;
      double itemValue  = e.Value;

      switch (itemIndex)
      {
      case (int)CalFileIndex.DitherLevelFullScaleFractionIndex:
        m_DitherLevelFullScaleFractionInDB = 20 * Math.Log10(1 - itemValue);
        break;
      case (int)CalFileIndex.MediumLevelIndex:
        // The cal value is truncated toward zero, so 12.9 becomes DAC value 12.
        m_MediumDACValue = (int)itemValue;
        break;
      }
    }
  }
}
