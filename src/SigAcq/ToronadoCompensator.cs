/*
ToronadoCompensator.cs
	
This file contains the class definition for a CCompensator object.
*/

using Agilent.Physics.BasicMath;
using Agilent.Physics;
using HADS;
using Agilent.SAPhysics.AlignData;
using HADS.SigAcq;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS.SigAcq
{
  /// <summary>
  /// Base for the ADC and bucket compensators. Supplies the dBm slope and offset from the digital
  /// IF and decimator latch.
  /// </summary>
  [CompensatorTypeAttribute(HADS.CompensatorAttributeType.CompensatorType.TransformCompensator,
    HADS.CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)]
  public class ToronadoCompensator : Compensator
  {
    // hardware-supplied parameter for compensation
    public string DifName;

    // the gain at the first stage of the DDC, part of the scaling (band 0!)
    // ...I have no idea where the magical constant came from
    public double DigIfFpgaTos;

    // Latches
    public Latch ml_DecimatorSelect;

    protected ToronadoDigitalIf m_ToronadoDigitalIf;

    public ToronadoCompensator()
    {
      m_ToronadoDigitalIf = null;
      DigIfFpgaTos = 0;
    }

    /// <summary>
    /// Associates given VXA with the current object.
    /// </summary>
    /// <param name="hwMgr">The VXA supplied.</param>
    public override void Bind(HardwareManager hwMgr)
    {
      ml_DecimatorSelect.Bind(hwMgr);

      // DifName must name a registered ToronadoDigitalIf. A different type makes this cast throw.
      m_ToronadoDigitalIf = (ToronadoDigitalIf) hwMgr.GetHardware(DifName); 
      // Zero is treated as "not configured", so an explicit 0 is replaced by the default.
      if (DigIfFpgaTos == 0)
      {
        // magic # for Digital IF
        DigIfFpgaTos = -9.9513;
      }
    }


    /***************************************************************************/
    /// <summary>
    /// Derive the slope and offset values used to convert non-normalized log mag
    /// into dBm in a 50 ohm system, the slope and offset factors needed to invert
    /// that conversion.
    /// </summary>
    /// <param name="slope">
    /// The multiplier term of the factor needed to convert from zero-based log-mag 
    /// units to DBm.  The value returned corresponds to the linear part of the
    /// conversion -- no decimation, noise loss, reference level or log interpolation,
    /// but scaled for the hardware-determined decimation.
    /// </param>
    /// <param name="offset">
    /// The additive term of the factor needed to convert from zero-based log-mag 
    /// units to DBm, in a 50 ohm system.  The value returned corresponds to the linear part 
    /// of the conversion -- no decimation, noise loss, reference level or 
    /// log interpolation, but scaled for the hardware-determined decimation
    /// </param>
    /// <param name="extGain">
    /// Linear external gain/loss, where a value of 1.0 represents a gain of 1.  It does not
    /// include the effect of any HARDWARE_GAIN device that was in the splitter list.
    /// </param>
    /// <returns>True for success, false for failure</returns>
    /***************************************************************************/
    public bool LogMag_dBm_Factors(ref double slope, ref double offset, 
      double extGain)
    {
      // Without the digital IF or a bound decimator latch, slope and offset are left untouched and
      // false is returned.
      if ((m_ToronadoDigitalIf == null) || (ml_DecimatorSelect.Bound == false))
      {
        return false;
      }

      double dtvCompGain = DigIfFpgaTos;

      // probe the latch, see if we're on RealTap or software decimator mode
      int decSelect = 0;
      ml_DecimatorSelect.Get(ref decSelect);

      // Only value 1 adds the software-decimator gain. Any other latch value uses the base gain.
      if (decSelect == 1) // software decimator mode
      {
        // adjust conversion factor by an fixed amount, to account for 
        // attenuation in the software decimator path
        dtvCompGain += 2.49;
      }

      // get the scaling factor (includes the decimation and the
      // shift scaling).
      slope = 4.485696479678154e-08;
      
      // Assumes center frequency of rsfFactor cal table.
      double gainInDecibels = m_ToronadoDigitalIf.IQNetGainInDecibels;
      // For example, 10 dB net IQ gain and extGain 0 in hardware-decimator mode give -10 - 192.659
      // + (-9.9513) = -212.6103. extGain is subtracted as given, not converted from linear.
      offset = (-gainInDecibels - 192.659 - extGain + dtvCompGain);

      return true;
    }
  }
}
