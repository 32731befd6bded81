/////////////////////////////////////////////////////////////////////////////
//    FILE:   ToronadoBucketCompensator.cs
//
//    DESCRIPTION:
//        Scaling compensator for buckets.
/////////////////////////////////////////////////////////////////////////////

using System;
using Agilent.Common.MemoryManager;
using Agilent.Physics.BasicMath;
using Agilent.SAPhysics.DSPSignal;
using Agilent.Physics;

namespace HADS.SigAcq
{
  /// <summary>
  /// Converts detector bucket words into dBm using slopes and offsets from the digital IF settings.
  /// </summary>
  public class ToronadoBucketCompensator : ToronadoCompensator
  {
    /// <summary>
    /// 2^27 = 134217728. This is the common scale applied to both average results.
    /// </summary>
    private const double sm_TwoToTheTwentySeventh = 134217728.0;
    /// <summary>
    /// 32768 = 2^15. Divides the sum mantissa in the log-average path.
    /// </summary>
    private const double sm_MantissaShiftLog = 32768.0;
    /// <summary>
    /// Subtracted in log2 units in the linear-average path.
    /// </summary>
    private const double sm_MantissaShiftLinear = 19.0;

    #region Public Methods

    /***************************************************************************/
    /// <summary>
    /// Apply scaling and copy integer data from one buffer to another.
    /// </summary>
    /// <param name="source">
    /// Array segment containing source data
    /// </param>
    /// <param name="sourceStartOffset">
    /// Index of first source sample.
    /// </param>
    /// <param name="sourceCount">
    /// Number of samples to be copied, in Bucket samples.  The source buffer is assumed to contain
    /// at least sourceCount * sourceInterval + sourceStartOffset buckets.
    /// </param>
    /// <param name="sourceInterval">
    /// Index increment from one bucket to the next.  For a single-valued trace, such as HOLD or 
    /// AVERAGE on a display trace, this will be 1.  For a 2-valued trace, such as SAMPLE & PEAK,
    /// this will be 2.
    /// <param name="destination">
    /// Buffer to receive copied data.  The class is responsible for allocating the buffer.
    /// </param>
    /// <param name="destinationOffset">
    /// Index within the destination buffer at which to start.
    /// </param>
    /// <param name="externalScaling">
    /// Linear external gain/loss, where a value of 1.0 represents a gain of 1.  It does not
    /// include the effect of any HARDWARE_GAIN device that was in the splitter list.
    /// </param>
    /// <param name="detectorMode">
    /// Detector mode of the data.  In these modes, the source data is assumed to all the same
    /// kind of bucket results.
    /// </param>
    /// <param name="averageMode">
    /// Averaging mode for detector modes Average+(Log) and Average+(Lin).
    /// </param>
    /// <param name="avgCntOffset">
    /// Sample index of Average+Count bucket, relative to beginning of source array.  For Sample
    /// detector this should be 1.  For Peak detector, this should be 3.  For Average+(any), this
    /// should be 2, Maxhold+Minhold, 2.
    /// </param>
    /// <returns>true=success, false=failure</returns>
    /***************************************************************************/
    public bool ScaleAndCopy(ArraySegmentEx<int> source, int sourceStartOffset, int sourceCount, int sourceInterval,
      BucketSignal destination, int destinationOffset, double externalScaling,
      DetectorMode detectorMode, VBWAverageType averageMode, int avgCntOffset)
    {
      // Only the destination length is checked against sourceCount. Neither offset nor the source
      // size is checked.
      if (destination == null || destination.Data == null || (destination.Data.Length < sourceCount))
      {
        return false;
      }

      double slope = 1;
      double offset = 0;
      double[] dstData = (double[])destination.Data.Buffer;
      int dstOffset = destination.Data.Offset + destinationOffset;
      int i;

      switch (detectorMode)
      {
      case DetectorMode.AverageLog:
      case DetectorMode.AverageVoltageLog:
      case DetectorMode.AverageVoltageSqaured:
      case DetectorMode.AverageVoltageLinear:
        // ...because for the average detectors, log mag conversion happens after
        // the sums and counts are averaged, and converting to DBM also requires
        // an RBW correction.
        DeriveAverageSlopeAndOffset(ref slope, ref offset, externalScaling);
        // Each output reads the sum at i*sourceInterval and the count avgCntOffset samples after
        // it. For example, interval 2 and avgCntOffset 2 read the sum at 2i and the count at 2i+2.
        for (i = 0; i < sourceCount; i++)
        {
          // Any other average type leaves those destination slots unwritten.
          switch (averageMode)
          {
          case VBWAverageType.Log:
            //find the average then apply the compensation
            dstData[dstOffset + i] = FindAverageLog((uint)source[i * sourceInterval + sourceStartOffset],
                (uint)source[i * sourceInterval + avgCntOffset + sourceStartOffset]) * slope + offset;
            break;
          case VBWAverageType.Linear:
            //find the average then apply the compensation
            dstData[dstOffset + i] = FindAverageLinear((uint)source[i * sourceInterval + sourceStartOffset],
                (uint)source[i * sourceInterval + avgCntOffset + sourceStartOffset], 0.5) * slope + offset;
            break;
          case VBWAverageType.Power:
            //find the average then apply the compensation
            dstData[dstOffset + i] = FindAverageLinear((uint)source[i * sourceInterval + sourceStartOffset],
                (uint)source[i * sourceInterval + avgCntOffset + sourceStartOffset], 1.0) * slope + offset;
            break;
          }
        }
        break;
      default:
        // The return value is ignored. On failure the default slope of 1 and offset of 0 are used.
        DeriveSlopeAndOffset(ref slope, ref offset, externalScaling);
        for (i = 0; i < sourceCount; i++)
        {
          // The (uint) cast reads bucket words as unsigned, so a set top bit counts as a large
          // positive value.
          dstData[dstOffset + i] = ((uint)source[i * sourceInterval + sourceStartOffset]) * slope + offset;
        }
        break;
      }
      return true;
    }


    /***************************************************************************/
    /// <summary>
    /// Apply scaling and copy integer data from one buffer to another.
    /// </summary>
    /// <param name="source">
    /// Array segment containing source data
    /// </param>
    /// <param name="firstSampleOffset">
    /// Index of first sample in the source data.
    /// </param>
    /// <param name="destination">
    /// Buffer to receive copied data.  The class is responsible for allocating the buffer.
    /// </param>
    /// <param name="destinationOffset">
    /// Index within the destination buffer at which to start.
    /// </param>
    /// <param name="sourceCount">
    /// Number of samples to be copied, in source samples.  This is intended to be the 
    /// number of target buckets of the data to be copied.  The source buffer is assumed to
    /// contain at least firstSampleOffset + sourceCount.
    /// </param>
    /// <param name="externalScaling">
    /// Linear external gain/loss, where a value of 1.0 represents a gain of 1.  It does not
    /// include the effect of any HARDWARE_GAIN device that was in the splitter list.
    /// </param>
    /// <returns>true=success, false=failure</returns>
    /***************************************************************************/
    public bool ScaleAndCopy(ArraySegmentEx<double> source, int firstSampleOffset, int sourceCount, 
      BucketSignal destination, int destinationOffset, double externalScaling)
    {
      // Slope and offset stay 0 if derivation fails, and every output then becomes 0.
      double slope = 0;
      double offset = 0;
      double[] dstData = (double[])destination.Data.Buffer;
      int dstOffset = destination.Data.Offset + destinationOffset;
      int i;

      DeriveSlopeAndOffset(ref slope, ref offset, externalScaling);

      for (i = 0; i < sourceCount; i++)
      {
        dstData[dstOffset + i] = source[i + firstSampleOffset] * slope + offset;
      }

      return true;
    }


    /***************************************************************************/
    /// <summary>
    /// Translate a dBm value into the raw linear data value that would produce
    /// that dBm value.
    /// </summary>
    /// <param name="dbValue">
    /// Value to be converted, in dBm.
    /// </param>
    /// <returns>
    /// If the source were producing values from the full range of the detector,
    /// that would be a sample of this value in dBm, the rounded equivalent linear 
    /// value which is in the range of the receiver's range (denoted as non-normalized
    /// log magnitude).   For Toronado, this would be approximately 0 - 500,000 decimal.  
    /// </returns>
    /***************************************************************************/
    public uint RawFromDecibel(double dbValue)
    {
      double slope = 0;
      double offset = 0;

      // Uses zero external scaling and applies only the slope, so the offset has no effect on the
      // raw value.
      DeriveSlopeAndOffset(ref slope, ref offset, 0);

      // Adding 0.5 before the cast rounds non-negative results to the nearest integer.
      return (uint) ((dbValue / slope) + 0.5);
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
    /// conversion -- no decimation, noise loss, reference level or log interpolation.
    /// </param>
    /// <param name="offset">
    /// The additive term of the factor needed to convert from zero-based log-mag 
    /// units to DBm, in a 50 ohm system.  The value returned corresponds to the linear part 
    /// of the conversion -- no decimation, noise loss, reference level or 
    /// log interpolation.
    /// </param>
    /// <param name="externalScaling">
    /// Linear external gain/loss, where a value of 1.0 represents a gain of 1.  It does not
    /// include the effect of any HARDWARE_GAIN device that was in the splitter list.
    /// </param>
    /// <returns>True on success, false on failure.</returns>
    /***************************************************************************/
    public bool DeriveSlopeAndOffset(ref double slope, ref double offset, 
      double externalScaling)
    {
      if (LogMag_dBm_Factors(ref slope, ref offset, externalScaling) == false)
      {
        return false;
      }

      // For example, InterpScale 3 and DecFine 1 give shift 8 and divisor (1+1)^2 = 4, so the
      // slope doubles.
      int shift = (1 << (int)m_ToronadoDigitalIf.InterpScale);
      double divisor = m_ToronadoDigitalIf.DecFine + 1.0;
      divisor *= divisor;

      slope = slope * ((double)shift / divisor);
      return true;
    }

    #endregion // Public Methods

    #region Private Methods

    /// <summary>
    /// Derive the factors to convert data that represents the average
    /// of the linear data.  This maps from the representation derived from
    /// the PLNCHIP's linear average hack.
    /// </summary>
    /// <param name="slope">
    /// The multiplier term of the factor needed to convert from zero-based log-mag 
    /// units to DBm.  The value returned corresponds to the linear part of the
    /// conversion -- no decimation, noise loss, reference level or log interpolation.
    /// </param>
    /// <param name="offset">
    /// The additive term of the factor needed to convert from zero-based log-mag 
    /// units to DBm, in a 50 ohm system.  The value returned corresponds to the linear part 
    /// of the conversion -- no decimation, noise loss, reference level or 
    /// log interpolation.
    /// </param>
    /// <param name="externalScaling">
    /// Linear external gain/loss, where a value of 1.0 represents a gain of 1.  It does not
    /// include the effect of any HARDWARE_GAIN device that was in the splitter list.
    /// </param>
    /// <returns>True on success, false on failure</returns>
    /***************************************************************************/
    private bool DeriveAverageSlopeAndOffset(ref double slope, ref double offset, double externalScaling)
    {
      // Unlike DeriveSlopeAndOffset, this applies no interpolation or fine-decimation correction,
      // because averages are normalised separately.
      return LogMag_dBm_Factors(ref slope, ref offset, externalScaling);
    }

    /// <summary>
    /// Derive the average log value from the sum and count passed as parameters
    /// from the aggregated average bucket.  The log mag representations
    /// of the sum and count are in denormalized log notation.  This code will
    /// carry out the normalization, and thus the log sum and count are convereted 
    /// to the lin sum and count notation.
    /// </summary>
    /// <param name="rawAvgSum">
    /// Raw sum from the Average bucket.
    /// </param>
    /// <param name="rawAvgCount">
    /// Unnormalized count from the Average bucket.
    /// </param>
    /// <returns>
    /// Scaled log mag average value.
    /// </returns>
    private double FindAverageLog(uint rawAvgSum, uint rawAvgCount)
    {
      uint sumAdjusted, countAdjusted;
      double sumMantissa;
      double countMantissa;
      double imageMantissa;
      uint sumExponent;
      uint countExponent;
      double imageExponent;
      double average;

      // Unscale the Demotron bucket counter, effectively multiplying by 2^11 
      sumAdjusted = rawAvgSum >> 5;

      // Unscale the Demotron bucket counter, effectively multiplying by 2^17
      countAdjusted = rawAvgCount >> 5;

      // The values of sum and count are essentially in floating-point
      // format, although reordered.  Bottom 20 bits is the mantissa
      // of the sum.  Remaining bits are integer exponent of the sum,
      // with sum mantissa interpreted as and added to an radix 1.0 number.
      sumMantissa = sumAdjusted & 0xfffff;
      // Count mantissa is 23 bits and the sum mantissa is 20 bits, so each field uses its own mask
      // and shift.
      countMantissa = countAdjusted & 0x007fffff;

      sumExponent = (sumAdjusted >> 20) & 0x7f;
      // Only 4 exponent bits are kept for the count, and 7 for the sum.
      countExponent = (countAdjusted >> 23) & 0xf;

      // For example, sum exponent 2 and mantissa 65536 give 4 * (65536/32768) = 8.
      imageMantissa = (1 << (int)sumExponent) * (sumMantissa / sm_MantissaShiftLog);
      imageExponent = ((1 << (int)countExponent) * countMantissa);
      // The division normalizes both sum and count at the same time by subtracting their
      // exponents.  The multiplication by the linear sum is the interpretation
      // of the log magnitude.
      average = imageExponent != 0 ? imageMantissa / imageExponent : imageMantissa;
      // A zero count image leaves the sum unnormalised instead of dividing by zero.
      average = average * sm_TwoToTheTwentySeventh;

      return average;
    }


    /// <summary>
    /// Derive the average log value from the sum and count passed as parameters
    /// from the aggregated average bucket.  The log mag representations
    /// of the sum and count are in denormalized log notation.  We will carry out 
    /// the normalization within the log domain, then convert to linear.  We're
    /// effectively averaging the log values, instead of converting them to
    /// linear and then averaging -- the results won't be the same.  We'll
    /// probably need to correct display units  if VBW average in log mode is 
    /// ever implemented for Toronado.
    /// </summary>
    /// <param name="rawAvgSum">
    /// Raw sum from the Average bucket, in log magnitude.
    /// </param>
    /// <param name="rawAvgCount">
    /// Raw count from the Average bucket.
    /// </param>
    /// <returns>
    /// Scaled log mag average value.
    /// </returns>
    private double FindAverageLinear(uint rawAvgSum, uint rawAvgCount, double scale)
    {
      uint sumTemp, countTemp;
      double sumMantissa;
      double countMantissa;
      uint sumExponent;
      uint countExponent;
      double average;

      // Unscale the Demotron bucket counter, effectively multiplying by 2^11 
      sumTemp = rawAvgSum >> 5;

      // Unscale the Demotron bucket counter, effectively multiplying by 2^17
      countTemp = rawAvgCount >> 5;

      // The values of sum and count are essentially in floating-point
      // format, although reordered.  Bottom 20 bits is the mantissa
      // of the sum.  Remaining bits are integer exponent of the sum,
      // with sum mantissa interpreted as and added to an radix 1.0 number.
      sumMantissa = sumTemp & 0xffffflu;
      countMantissa = countTemp & 0x7ffffflu;

      sumExponent = (sumTemp >> 20) & 0x7f;
      countExponent = (countTemp >> 23) & 0xf;

      // A zero mantissa is clamped to 1 so logTwo stays finite.
      if (sumMantissa <= 0)
      {
        sumMantissa = 1;
      }
      if (countMantissa <= 0)
      {
        countMantissa = 1;
      }

      // The result is in log2 units: exponent difference plus mantissa ratio, minus the fixed 19
      // shift, times scale and 2^27.
      average = ((double)sumExponent - countExponent + MathFunctions.logTwo(sumMantissa/countMantissa) - sm_MantissaShiftLinear)
          * scale * sm_TwoToTheTwentySeventh;

      return average;
    }

    #endregion // Private Methods
  }
}
