/////////////////////////////////////////////////////////////////////////////
//    FILE:   ToronadoAdcDither.cs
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

  public class ToronadoAdcDither : AdcDither
  {
    /// <summary>
    /// Column numbers in the dither cal file. Only column 1 is read here.
    /// </summary>
    private enum CalFileIndex
    {
      // The order of these enumerations must match the order of the columns in the "DITHER" cal
      // file.
      DitherLevelFullScaleFractionIndex = 1,
    };

    internal enum DitherStates
    {
      Off    = 0x0000,   // Dither is Off.
      On     = 0x0001,   // Dither is On.
    };


    /// <summary>
    /// Latch used to control dither
    /// </summary>
    public Latch ml_DitherMode;

    private ADCDitherMode m_CurrentDitherMode;
    private double m_DitherLevelFullScaleFractionInDB;
    private ToronadoDigitalIf m_ToronadoDigitalIf;

    /// <summary>
    /// Constructs the object.
    /// </summary>
    public ToronadoAdcDither()
    {
      m_CurrentDitherMode = ADCDitherMode.Off;
      m_DitherLevelFullScaleFractionInDB = 0;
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
        // Hardware is touched only when the latch is bound and the digital IF was found. Otherwise
        // the setter falls through and records Off.
        if (ml_DitherMode != null && ml_DitherMode.Bound && m_ToronadoDigitalIf != null)
        {
          switch (value)
          {
          // PreAdc and Auto both switch the same board dither on.
          case ADCDitherMode.PreAdc:
          case ADCDitherMode.Auto:
            m_ToronadoDigitalIf.Dither = true;
            ml_DitherMode.Set((int)DitherStates.On);
            break;
          case ADCDitherMode.Off:
          default:
            m_ToronadoDigitalIf.Dither = false;
            ml_DitherMode.Set((int)DitherStates.Off);
            // Any unrecognised mode is forced to Off, so the getter never reports a mode the
            // hardware did not get.
            value = ADCDitherMode.Off; // safe condition
            break;
          }

          // Runs only after the hardware was written, so the stored mode matches the board.
          m_CurrentDitherMode = value;
        }
        else
        {
          // No hardware access? Just set it to Off then.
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
    /// Normal Toronado ADC dithering doesn't use the post 134 MHz 6 dB high isolation gain.  It
    /// is possible they do in the future, but it'll require tweaking of files in the .dsp.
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
      // The digital IF lookup may yield null, and the Dither setter then refuses to drive
      // hardware. ml_DitherMode must be assigned before Bind or this call throws.
      m_ToronadoDigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;

      ml_DitherMode.Bind(hwMgr);

      BasicCalFile file = AlignDataFactory.Instance.GetCalFile("DitherLevel") as BasicCalFile;
      if (file != null)
      {
        // Dither level stays 0 dB until the cal file raises ItemChanged. If the file is absent, it
        // stays 0 dB.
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
      // Every other mode previews 0 dB.
      case ADCDitherMode.Auto: // The board level dither is the same for both Auto and PreAdc modes.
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
      // Only PreAdc is reported as supported. Auto and every other value preview as Off, even
      // though the Dither setter accepts Auto.
      switch (mode)
      {
      case ADCDitherMode.PreAdc:
        break;
      // Bit-mapped values, so PreAdc will know to check for a correct value, if the value is 
      // unsupported, it returns ADCDitherMode.Off.
      default:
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
        // Converts the stored fraction to dB. For example, 0.5 gives 20*log10(0.5) ≈ -6.02 dB. A
        // value of 1 gives -infinity and a value above 1 gives NaN.
        m_DitherLevelFullScaleFractionInDB = 20 * Math.Log10(1 - itemValue);
        break;
      }
    }
  }
}
