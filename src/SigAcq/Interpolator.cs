/*
 * Converts a stream of raw integer samples into one value per display bucket, choosing the method
 * from the detector mode. Interpolate packs the call's values into an InterpolatorParams struct,
 * derives a sample density and dispatches to the peak, pit, sample, average or Rosenfell routine,
 * each of which writes the shared output segment. The peak and pit routines branch on density.
 * Above the high threshold they search each bucket's sample range through FindPeakOverBucket or
 * FindPitOverBucket. At or below the low threshold they only do cubic resampling, and in between
 * they resample and then raise or lower buckets with parabola-refined local extremes. Samples are
 * compared and summed as unsigned 32-bit values.
 */
using Agilent.Physics;
using Agilent.Common.MemoryManager;

namespace HADS.SigAcq
{
   /// <summary>
   /// class provides different type of interpolation, e.g. 
   /// PosPeakInterpolate SampleInterpolate RosenfellInterpolate etc.
   /// </summary>
   public class Interpolator
   {
      /// <summary>
      /// Density above this selects a direct search of each bucket's samples instead of resampling;
      /// the Rosenfell path also takes its search branch when density equals it.
      /// </summary>
      private readonly double cm_highDensityThreshold;
      /// <summary>
      /// Density at or below this makes the peak and pit paths use cubic resampling alone.
      /// </summary>
      private readonly double cm_lowDensityThreshold;
      /// <summary>
      /// Exponent p of the Rosenfell hysteresis; cm_hysteresis holds 2^p.
      /// </summary>
      private readonly double cm_rosenfellHyst2power;
      /// <summary>
      /// Exponent p for power averaging: a sample v is treated as the linear value 2^(v / 2^p)
      /// before averaging.
      /// </summary>
      private readonly double cm_powerAverage2power;
      /// <summary>
      /// Exponent p for voltage averaging, used the same way as the power exponent.
      /// </summary>
      private readonly double cm_voltageAverage2power;
      /// <summary>
      /// 2^-p and 2^p for the power exponent; the 26 in the names matches only the default p.
      /// </summary>
      private readonly double cm_twoNeg26;
      private readonly double cm_twoPos26;
      /// <summary>
      /// 2^-p and 2^p for the voltage exponent; the 27 in the names matches only the default p.
      /// </summary>
      private readonly double cm_twoNeg27;
      private readonly double cm_twoPos27;
      /// <summary>
      /// Rosenfell hysteresis in raw sample units: within a bucket, a rise above the running
      /// minimum or a fall below the running maximum must exceed it to set a flag. The default is
      /// 2^23 = 8388608.
      /// </summary>
      private readonly double cm_hysteresis;

      /// <summary>
      /// Interpolator constructor
      /// </summary>
      public Interpolator()
      {
         // Defaults are thresholds of 3 and 1/3 samples per bucket, a hysteresis exponent of 23
         // and averaging exponents of 26 and 27.
         cm_highDensityThreshold = 3.0;
         cm_lowDensityThreshold = 1.0 / 3.0;
         cm_rosenfellHyst2power = 23;
         cm_powerAverage2power = 26;
         cm_voltageAverage2power = 27;

         // The powers are computed once so the averaging loops only multiply; the other
         // constructor repeats these five lines, and the two copies must stay in step.
         cm_twoNeg26 = System.Math.Pow(2, -cm_powerAverage2power);
         cm_twoPos26 = System.Math.Pow(2, cm_powerAverage2power);
         cm_twoNeg27 = System.Math.Pow(2, -cm_voltageAverage2power);
         cm_twoPos27 = System.Math.Pow(2, cm_voltageAverage2power);
         cm_hysteresis = System.Math.Pow(2, cm_rosenfellHyst2power);
      }

      /// <summary>
      /// Interpolator constructor
      /// </summary>
      /// <param name="highDensityThreshold"></param>
      /// <param name="lowDensityThreshold"></param>
      /// <param name="rosenfellHyst2power"></param>
      /// <param name="powerAverage2power"></param>
      /// <param name="voltageAverage2power"></param>
      public Interpolator(double highDensityThreshold, double lowDensityThreshold, double rosenfellHyst2power, double powerAverage2power, double voltageAverage2power)
      {
         // No range checks are made, and the derived powers below follow from whatever exponents
         // are passed.
         cm_highDensityThreshold = highDensityThreshold;
         cm_lowDensityThreshold = lowDensityThreshold;
         cm_rosenfellHyst2power = rosenfellHyst2power;
         cm_powerAverage2power = powerAverage2power;
         cm_voltageAverage2power = voltageAverage2power;

         cm_twoNeg26 = System.Math.Pow(2, -cm_powerAverage2power);
         cm_twoPos26 = System.Math.Pow(2, cm_powerAverage2power);
         cm_twoNeg27 = System.Math.Pow(2, -cm_voltageAverage2power);
         cm_twoPos27 = System.Math.Pow(2, cm_voltageAverage2power);
         cm_hysteresis = System.Math.Pow(2, cm_rosenfellHyst2power);
      }

      /// <summary>
      /// Holds one Interpolate call's inputs so each routine takes a single argument; passing it by
      /// ref avoids copying the struct on each call.
      /// </summary>
      private struct InterpolatorParams
      {
         /// <summary>
         /// Sample i is read at y[i * Ninterleaves + yOffset]; the routines only read y and only
         /// write Z.
         /// </summary>
         public ArraySegmentEx<int> y;
         public int yOffset;
         public ArraySegmentEx<double> Z;
         public double ST;
         public int Nbuck;
         public int Nsamples;
         public int Ninterleaves;
         public double SampleClock;
         /// <summary>
         /// The bucket-search, sample and average loops write Nbuck + discards outputs, so Z must
         /// hold that many, while sample positions are still scaled by Nbuck alone.
         /// </summary>
         public int discards;

         public InterpolatorParams(ArraySegmentEx<int> input, int offset,
                      int sampleCount, int interleaves,
                      ArraySegmentEx<double> output, int bucketCount,
                      double sweepTime, double sampleClock, int discardedBuckets)
         {
            y = input;
            yOffset = offset;
            Z = output;
            ST = sweepTime;
            Nbuck = bucketCount;
            Nsamples = sampleCount;
            Ninterleaves = interleaves;
            SampleClock = sampleClock;
            discards = discardedBuckets;
         }
      };

      /// <summary>
      /// get the number of interpolation points
      /// </summary>
      public static uint InterpolationPoints { get { return 42; } }

      /// <summary>
      /// Start the interpolation process
      /// </summary>
      /// <param name="input">input array to be interpolated</param>
      /// <param name="inputOffset">the starting point in the input array</param>
      /// <param name="sampleCount">number of samples</param>
      /// <param name="interleaves">interleaves</param>
      /// <param name="output">output array of the interpolated data</param>
      /// <param name="bucketCount">bucket count number</param>
      /// <param name="sweepTime">sweep time</param>
      /// <param name="sampleClock">sample clock</param>
      /// <param name="discardedBuckets">discarded buckets number</param>
      /// <param name="detectorMode">postive, negtive or sample... etc</param>
      /// <param name="averageMode">curernt power, voltage etc.</param>
      /// <param name="maxPeakDelta">maximum peak point</param>
      /// <returns>0 = success</returns>
      public int Interpolate(ArraySegmentEx<int> input, int inputOffset,
                             int sampleCount, int interleaves,
                             ArraySegmentEx<double> output, int bucketCount,
                             double sweepTime, double sampleClock, int discardedBuckets,
                             DetectorMode detectorMode, VBWAverageType averageMode,
                             double maxPeakDelta)
      {
         // create the interpolator parameter with the setup values
         InterpolatorParams interpolatorParams = new InterpolatorParams(input, inputOffset, sampleCount,
                                            interleaves, output, bucketCount, sweepTime,
                                            sampleClock, discardedBuckets);
         // Samples per bucket step, with one sample every 2 / sampleClock. For example, sweepTime
         // 1e-3, sampleClock 2e6 and bucketCount 101 give 1e-3 / 100 / 1e-6 = 10, which is above
         // 3.
         double desiredDensity = sweepTime / (bucketCount - 1) / (2.0 / sampleClock);
         // Both Normal modes use the positive-peak path, and both Rosenfell modes call the same
         // routine.
         switch (detectorMode)
         {
            case DetectorMode.Normal:
            case DetectorMode.NormalAutoPeak:
               PosPeakInterpolate(ref interpolatorParams, desiredDensity, maxPeakDelta);
               break;
            case DetectorMode.Neg:
            case DetectorMode.NegAutoPeak:
               NegPeakInterpolate(ref interpolatorParams, desiredDensity, maxPeakDelta);
               break;
            case DetectorMode.Sample:
               SampleInterpolate(ref interpolatorParams);
               break;
            case DetectorMode.Average:
               AverageInterpolate(ref interpolatorParams, averageMode);
               break;
            case DetectorMode.RosenfellNeg:
               RosenfellInterpolate(ref interpolatorParams, desiredDensity, maxPeakDelta);
               break;
            case DetectorMode.RosenfellPos:
               RosenfellInterpolate(ref interpolatorParams, desiredDensity, maxPeakDelta);
               break;
         }
         // Returns 0 on every path; a detector mode not listed leaves the output unchanged.
         return 0;
      }
      /// <summary>
      /// Fills Z with positive-peak values by a strategy chosen from density; maxPeakDelta caps how
      /// far a fitted peak may rise above its sample.
      /// </summary>
      private void PosPeakInterpolate(ref InterpolatorParams interpParams, double density, double maxPeakDelta)
      {
         if (density > cm_highDensityThreshold)
         {
            int nLoopCount = interpParams.Nbuck + interpParams.discards;
            for (int i = 0; i < nLoopCount; i++)
            {
               // Bucket i spans samples floor(pos(i)) + 1 through floor(pos(i + 1)), where pos(i)
               // = SampleClock * ST * i / (2 * Nbuck), both clamped to the last sample. With 2
               // samples per bucket, bucket 0 spans samples 1..2 and bucket 1 spans samples 3..4.
               int imin = System.Math.Min((int)(interpParams.SampleClock * interpParams.ST * i / (interpParams.Nbuck * 2)) + 1, interpParams.Nsamples - 1);
               int imax = System.Math.Min((int)(interpParams.SampleClock * interpParams.ST * (i + 1) / (interpParams.Nbuck * 2)), interpParams.Nsamples - 1);
               interpParams.Z[i] = FindPeakOverBucket(interpParams.y, interpParams.yOffset, interpParams.Nsamples,
                                                      imin, imax, interpParams.Ninterleaves, maxPeakDelta);
            }
            return;
         }
         if (density <= cm_lowDensityThreshold)
         {
            SampleInterpolate(ref interpParams);
            return;
         }
         // Resampling first gives every bucket a value, then the loop below lifts buckets that
         // contain a sharper local maximum.
         SampleInterpolate(ref interpParams);
         int interleaveCount = interpParams.Ninterleaves;
         for (int i = 0; i < interpParams.Nsamples; i++)
         {
            // The left neighbour clamps to 0, so sample 0 compares with itself and never
            // qualifies; the right neighbour of the last sample wraps to sample 0.
            int k = i - 1;
            if (k < 0) k = 0;
            int m = i + 1;
            if (m >= interpParams.Nsamples) m -= interpParams.Nsamples;
            if ((uint)interpParams.y[i * interleaveCount + interpParams.yOffset] > (uint)interpParams.y[k * interleaveCount + interpParams.yOffset]
                  && (uint)interpParams.y[i * interleaveCount + interpParams.yOffset] > (uint)interpParams.y[m * interleaveCount + interpParams.yOffset])
            {
               double zValue;
               double x = 0.0;
               double Delta = 0.0;
               // This fits a parabola through the three samples. For neighbours 10, 20, 14: denom
               // = 20 + 28 - 80 = -32, x = -4 / -32 = 0.125 (the vertex offset) and Delta = -0.25
               // * 0.125 * -4 = 0.125, so the peak is 20.125. A flat denom keeps the sample as it
               // is.
               double denom = 2.0 * (uint)interpParams.y[k * interleaveCount + interpParams.yOffset] + 2.0 * (uint)interpParams.y[m * interleaveCount + interpParams.yOffset] - 4.0 * (uint)interpParams.y[i * interleaveCount + interpParams.yOffset];
               if (denom == 0.0)
               {
                  zValue = (uint)interpParams.y[i * interleaveCount + interpParams.yOffset];
               }
               else
               {
                  x = (interpParams.y[k * interleaveCount + interpParams.yOffset] - interpParams.y[m * interleaveCount + interpParams.yOffset]) / (denom);
                  Delta = -0.25 * x * (interpParams.y[k * interleaveCount + interpParams.yOffset] - interpParams.y[m * interleaveCount + interpParams.yOffset]);
                  // Only the upward rise is capped; Delta is never lowered here.
                  if (Delta > maxPeakDelta)
                     Delta = maxPeakDelta;
                  zValue = (uint)interpParams.y[i * interleaveCount + interpParams.yOffset] + Delta;
               }
               // Maps the vertex position x + i back to a bucket index with one added. Buckets at
               // or past Nbuck, including discard buckets, are not updated.
               int k2 = (int)((x + i) * interpParams.Nbuck * 2.0 / (interpParams.SampleClock * interpParams.ST)) + 1;
               // The value is only ever raised, so the resampled value stays when it is already
               // higher.
               if (k2 < interpParams.Nbuck && interpParams.Z[k2] < zValue)
               {
                  interpParams.Z[k2] = zValue;
               }
            }
         }
      }//private void PosPeakInterpolate(ref InterpolatorParams interpParams, double density, double maxPeakDelta)

      /// <summary>
      /// Mirror of PosPeakInterpolate for minima, with maxPitDelta bounding the fitted dip on both
      /// sides.
      /// </summary>
      private void NegPeakInterpolate(ref InterpolatorParams inParams, double density, double maxPitDelta)
      {
         if (density > cm_highDensityThreshold)
         {
            int nLoopCounts = inParams.Nbuck + inParams.discards;
            for (int i = 0; i < nLoopCounts; i++)
            {
               int imin = System.Math.Min((int)(inParams.SampleClock * inParams.ST * i / (inParams.Nbuck * 2)) + 1, inParams.Nsamples - 1);
               int imax = System.Math.Min((int)(inParams.SampleClock * inParams.ST * (i + 1) / (inParams.Nbuck * 2)), inParams.Nsamples - 1);
               // FindPitOverBucket takes no delta limit, so values from this branch are not
               // clamped.
               inParams.Z[i] = FindPitOverBucket(inParams.y, inParams.yOffset, inParams.Nsamples,
                                                imin, imax, inParams.Ninterleaves);
            }
            return;
         }
         if (density <= cm_lowDensityThreshold)
         {
            SampleInterpolate(ref inParams);
            return;
         }
         // Resamples first, then lowers buckets that contain a sharper local minimum.
         SampleInterpolate(ref inParams);
         int interleaveCount = inParams.Ninterleaves;
         for (int i = 0; i < inParams.Nsamples; i++)
         {
            int k = i - 1;
            if (k < 0) k = 0;
            int m = i + 1;
            if (m >= inParams.Nsamples) m -= inParams.Nsamples;
            if ((uint)inParams.y[i * interleaveCount + inParams.yOffset] < (uint)inParams.y[k * interleaveCount + inParams.yOffset]
                  && (uint)inParams.y[i * interleaveCount + inParams.yOffset] < (uint)inParams.y[m * interleaveCount + inParams.yOffset])
            {
               double x = 0.0;
               double zValue;
               double Delta = 0.0;
               // For neighbours 20, 10, 16: denom = 40 + 32 - 40 = 32, x = 4 / 32 = 0.125 and
               // Delta = -0.25 * 0.125 * 4 = -0.125, so the pit is 9.875.
               double denom = 2.0 * (uint)inParams.y[k * interleaveCount + inParams.yOffset] + 2.0 * (uint)inParams.y[m * interleaveCount + inParams.yOffset] - 4.0 * (uint)inParams.y[i * interleaveCount + inParams.yOffset];
               if (denom == 0.0)
               {
                  zValue = (uint)inParams.y[i * interleaveCount + inParams.yOffset];
               }
               else
               {
                  x = (inParams.y[k * interleaveCount + inParams.yOffset] - inParams.y[m * interleaveCount + inParams.yOffset]) / (denom);
                  Delta = -0.25 * x * (inParams.y[k * interleaveCount + inParams.yOffset] - inParams.y[m * interleaveCount + inParams.yOffset]);
                  if (Delta < -maxPitDelta) Delta = -maxPitDelta;
                  else if (Delta > maxPitDelta) Delta = maxPitDelta;
                  zValue = (uint)inParams.y[i * interleaveCount + inParams.yOffset] + Delta;
               }
               int k2 = (int)((x + i) * inParams.Nbuck * 2.0 / (inParams.SampleClock * inParams.ST)) + 1;
               // The value is only ever lowered, which keeps the deepest value found for the
               // bucket.
               if (k2 < inParams.Nbuck && inParams.Z[k2] > zValue)
               {
                  inParams.Z[k2] = zValue;
               }
            }
         }
      }//private void NegPeakInterpolate(ref InterpolatorParams inParams, double density, double maxPitDelta)

      /// <summary>
      /// Evaluates a cubic at each bucket's end position, so bucket b reads position pos(b + 1).
      /// With 2 samples per bucket, bucket 0 reads sample 2.0 and bucket 1 reads sample 4.0.
      /// </summary>
      private void SampleInterpolate(ref InterpolatorParams inParams)
      {
         int interleavesCount = inParams.Ninterleaves;

         int NumBuckets = inParams.Nbuck + inParams.discards;
         // Matches no real index, so the first bucket always computes coefficients.
         int oldk = -32768;
         double a0 = 0.0;
         double a1 = 0.0;
         double a2 = 0.0;
         double a3 = 0.0;
         for (int bucket = 0; bucket < NumBuckets; bucket++)
         {
            double dnSample = inParams.SampleClock * inParams.ST * (bucket + 1)
                               / (inParams.Nbuck * 2);
            int k = System.Math.Abs((int)dnSample);
            double Delta = dnSample - k;
            // The coefficients depend only on k, so buckets that fall between the same two samples
            // reuse them.
            if (k != oldk)
            {
               int k0 = k - 1;
               // Bucket 0 uses sample k itself as its left neighbour; a negative index wraps to
               // the end.
               if (bucket == 0)
               {
                  k0 = k;
               }
               else if (k0 < 0)
               {
                  k0 += inParams.Nsamples;
               }
               int k1 = k;
               // Indices past the end wrap once to the start.
               if (k1 >= inParams.Nsamples) k1 -= inParams.Nsamples;
               int k2 = k + 1;
               if (k2 >= inParams.Nsamples) k2 -= inParams.Nsamples;
               int k3 = k + 2;
               if (k3 >= inParams.Nsamples) k3 -= inParams.Nsamples;
               double s0 = (uint)inParams.y[k0 * interleavesCount + inParams.yOffset];
               double s1 = (uint)inParams.y[k1 * interleavesCount + inParams.yOffset];
               double s2 = (uint)inParams.y[k2 * interleavesCount + inParams.yOffset];
               double s3 = (uint)inParams.y[k3 * interleavesCount + inParams.yOffset];
               a3 = s1;
               a1 = (s2 - s0) / 2;
               a0 = a1 + 2 * a3 + (s3 - s1) / 2 - 2 * s2;
               a2 = s2 - a0 - a1 - a3;
            }
            oldk = k;
            inParams.Z[bucket] = a0 * (Delta * Delta * Delta) + a2 * (Delta * Delta) + a1 * Delta + a3;
         }
      }//private void SampleInterpolate(ref InterpolatorParams inParams)

      /// <summary>
      /// Fills each bucket with an overlap-weighted mean of its samples, taken in the domain the
      /// average mode selects.
      /// </summary>
      private void AverageInterpolate(ref InterpolatorParams intParams, VBWAverageType avgMode)
      {
         // With no more samples than buckets there is nothing to average, so resampling is used
         // instead.
         if (intParams.Nsamples <= intParams.Nbuck)
         {
            SampleInterpolate(ref intParams);
            return;
         }
         int nBuckets = intParams.Nbuck + intParams.discards;
         int ninter = intParams.Ninterleaves;
         // Average modes other than Log, Power and Voltage leave Z untouched.
         switch (avgMode)
         {
            case VBWAverageType.Log:
               for (int bucket = 0; bucket < nBuckets; bucket++)
               {
                  // The bucket spans [dmin, dmax) in sample units, and sample i covers [i - 0.5, i
                  // + 0.5].
                  double dmin = intParams.SampleClock * intParams.ST * bucket / (intParams.Nbuck * 2);
                  double dmax = intParams.SampleClock * intParams.ST * (bucket + 1) / (intParams.Nbuck * 2);
                  double sum = 0;
                  // Each sample is weighted by its overlap with the bucket divided by the bucket
                  // width, so the weights sum to 1. For dmin 1.2 and dmax 3.2, samples 1, 2 and 3
                  // get 0.15, 0.5 and 0.35.
                  for (int i = (int)(dmin + 0.5); i <= (int)(dmax + 0.5); i++)
                  {
                     double r1 = i - 0.5;
                     if (dmin > r1)
                        r1 = dmin;
                     double r2 = i + 0.5;
                     if (dmax < r2)
                        r2 = dmax;
                     double share = (r2 - r1) / (dmax - dmin);
                     // The index is clamped so a bucket reaching past the data reuses the last
                     // sample.
                     sum += (uint)intParams.y[System.Math.Min(i, intParams.Nsamples - 1) * ninter + intParams.yOffset] * share;
                  }
                  intParams.Z[bucket] = sum;
               }
               break;
            case VBWAverageType.Power:
               for (int bucket = 0; bucket < nBuckets; bucket++)
               {
                  double dmin = intParams.SampleClock * intParams.ST * bucket / (intParams.Nbuck * 2);
                  double dmax = intParams.SampleClock * intParams.ST * (bucket + 1) / (intParams.Nbuck * 2);
                  double sum = 0;
                  for (int i = (int)(dmin + 0.5); i <= (int)(dmax + 0.5); i++)
                  {
                     double r1 = i - 0.5;
                     if (dmin > r1)
                        r1 = dmin;
                     double r2 = i + 0.5;
                     if (dmax < r2)
                        r2 = dmax;
                     double share = (r2 - r1) / (dmax - dmin);
                     // Converts each sample to linear as 2^(v * 2^-p) before weighting. With p 26,
                     // samples 0 and 2^26 at weight 0.5 each sum to 0.5 * 1 + 0.5 * 2 = 1.5.
                     sum += System.Math.Pow(2.0, cm_twoNeg26 * (uint)intParams.y[System.Math.Min(i, intParams.Nsamples - 1) * ninter + intParams.yOffset]) * share;
                  }
                  // Converts back to the sample scale; 1.5 becomes 2^26 * log2(1.5), about 0.585 *
                  // 2^26.
                  intParams.Z[bucket] = cm_twoPos26 * System.Math.Log(sum, 2.0);
               }
               break;

            case VBWAverageType.Voltage:
               for (int bucket = 0; bucket < nBuckets; bucket++)
               {
                  double dmin = intParams.SampleClock * intParams.ST * bucket / (intParams.Nbuck * 2);
                  double dmax = intParams.SampleClock * intParams.ST * (bucket + 1) / (intParams.Nbuck * 2);
                  double sum = 0;
                  for (int i = (int)(dmin + 0.5); i <= (int)(dmax + 0.5); i++)
                  {
                     double r1 = i - 0.5;
                     if (dmin > r1)
                        r1 = dmin;
                     double r2 = i + 0.5;
                     if (dmax < r2)
                        r2 = dmax;
                     double share = (r2 - r1) / (dmax - dmin);
                     // Same as the power case, but uses the voltage exponent.
                     sum += System.Math.Pow(2.0, cm_twoNeg27 * (uint)intParams.y[System.Math.Min(i, intParams.Nsamples - 1) * ninter + intParams.yOffset]) * share;
                  }
                  intParams.Z[bucket] = cm_twoPos27 * System.Math.Log(sum, 2.0);
               }
               break;
         }
      }//private void AverageInterpolate(ref InterpolatorParams intParams, VBWAverageType avgMode)

      /// <summary>
      /// At high density, odd buckets test their samples against the hysteresis. A bucket that both
      /// rises and falls by more than it reports its minimum, and the following even bucket then
      /// reports the peak across both buckets; every other bucket reports its own peak. Below the
      /// threshold, the positive-peak path is used.
      /// </summary>
      private void RosenfellInterpolate(ref InterpolatorParams intParams, double density, double maxPeakDelta)
      {
         int ninter = intParams.Ninterleaves;
         // The flags persist across iterations, so an even bucket acts on the previous odd
         // bucket's result; bucket 0 sees both flags at 0.
         int peakFlag = 0;
         int pitFlag = 0;
         if (density >= cm_highDensityThreshold)
         {
            int imax = 0;
            int imin = 0;
            int iimax = imax;
            double zMax;
            double zMin = 0.0;
            int nBuckets = intParams.Nbuck + intParams.discards;
            for (int bucket = 0; bucket < nBuckets; bucket++)
            {
               int ibx = bucket % 2;
               iimax = imax;
               // Here imax holds the bucket's first sample and imin its last; iimax keeps the
               // previous bucket's first sample.
               imax = System.Math.Min((int)(intParams.SampleClock * intParams.ST * bucket / (intParams.Nbuck * 2)) + 1, intParams.Nsamples - 1);
               imin = System.Math.Min((int)(intParams.SampleClock * intParams.ST * (bucket + 1) / (intParams.Nbuck * 2)), intParams.Nsamples - 1);
               if (ibx != 0)
               {
                  int jj = imax;
                  zMin = zMax = (uint)intParams.y[imax * ninter + intParams.yOffset];
                  peakFlag = pitFlag = 0;
                  // jj is advanced before each read, so samples imax + 1 through imin are scanned,
                  // and at least one sample past imax is always read.
                  do
                  {
                     jj++;
                     double dbYj = (uint)intParams.y[jj * ninter + intParams.yOffset];
                     // For example, starting at 10,000,000, a reading of 20,000,000 exceeds
                     // 10,000,000 + 8,388,608 and sets peakFlag. A later 9,000,000 is below
                     // 20,000,000 - 8,388,608 and sets pitFlag, so the bucket reports 9,000,000.
                     if (dbYj > zMin + cm_hysteresis)
                        peakFlag = 1;
                     if (dbYj < zMax - cm_hysteresis)
                        pitFlag = 1;
                     if (dbYj > zMax)
                        zMax = dbYj;
                     if (dbYj < zMin)
                        zMin = dbYj;
                  }
                  while (jj < imin);
               }//if (ibx != 0)
               if (ibx != 0 && peakFlag != 0 && pitFlag != 0)
               {
                  intParams.Z[bucket] = zMin;
                  continue;
               }
               if (ibx != 0
                    && (peakFlag == 0 || pitFlag == 0))
               {
                  intParams.Z[bucket] = FindPeakOverBucket(intParams.y, intParams.yOffset, intParams.Nsamples,
                                                            imax, imin, intParams.Ninterleaves, maxPeakDelta);
                  continue;
               }
               // Widens the peak search back to the previous bucket's first sample, so this bucket
               // and the odd bucket show that pair's maximum and minimum.
               if (ibx == 0 && peakFlag != 0 && pitFlag != 0)
               {
                  imax = iimax;
                  intParams.Z[bucket] = FindPeakOverBucket(intParams.y, intParams.yOffset, intParams.Nsamples,
                                                            imax, imin, intParams.Ninterleaves, maxPeakDelta);
                  continue;
               }//if (ibx == 0 && peakFlag != 0 && pitFlag != 0)
               if (ibx == 0
                    && (peakFlag == 0 || pitFlag == 0))
               {
                  intParams.Z[bucket] = FindPeakOverBucket(intParams.y, intParams.yOffset, intParams.Nsamples,
                                                            imax, imin, intParams.Ninterleaves, maxPeakDelta);
                  continue;
               }

            }//for (int bucket = 0; bucket < nBuckets; bucket++)
            return;
         }//if (density >= cm_highDensityThreshold)
         // Density here is below the high threshold, so the peak path either resamples or refines
         // local maxima.
         PosPeakInterpolate(ref intParams, density, maxPeakDelta);
      }//private void RosenfellInterpolate(ref InterpolatorParams intParams, double density, double maxPeakDelta)

      /// <summary>
      /// Returns the largest sample in Imin..Imax, refined by a parabola unless the maximum sits on
      /// a bucket edge while the curve still rises beyond it.
      /// </summary>
      private double FindPeakOverBucket(ArraySegmentEx<int> input, int inputOffset, int count, int Imin, int Imax, int skipCnt, double maxPeakDelta)
      {
         int imax = 0;
         double maxVal = 0;
         double zValue;

         // Views the segment's backing array as unsigned and indexes it directly, adding the
         // segment's lower bound to the offset.
         uint[] inputBuf = (uint[])(object)input.InnerArray();
         int ofst = input.InnerLowerBound + inputOffset;

         // Ties keep the first maximum. Because maxVal starts at 0, a range of all-zero samples
         // leaves imax at 0 rather than Imin.
         for (int i = Imin; i <= Imax; i++)
         {
            if (inputBuf[i * skipCnt + ofst] > maxVal)
            {
               imax = i;
               maxVal = inputBuf[i * skipCnt + ofst];
            }
         }
         int imin = Imin - 1;
         if (imin < 0) imin = 0;
         int imax1 = Imax + 1;
         if (imax1 >= count) imax1 -= count;
         // When the maximum is on the first or last sample and the neighbour outside is higher,
         // the edge sample is returned unfitted. Imin - 1 clamps to 0, and Imax + 1 wraps to 0.
         if (imax == Imin && inputBuf[imin * skipCnt + ofst] > inputBuf[Imin * skipCnt + ofst])
         {
            zValue = inputBuf[Imin * skipCnt + ofst];
         }
         else if (imax == Imax && inputBuf[imax1 * skipCnt + ofst] > inputBuf[Imax * skipCnt + ofst])
         {
            zValue = inputBuf[Imax * skipCnt + ofst];
         }
         else
         {
            int imin1 = imax - 1;
            if (imin1 < 0) imin1 = 0;
            int imax2 = imax + 1;
            if (imax2 >= count) imax2 -= count;
            double denom = 2.0 * inputBuf[imin1 * skipCnt + ofst] + 2.0 * inputBuf[imax2 * skipCnt + ofst] - 4.0 * inputBuf[imax * skipCnt + ofst];
            if (denom == 0)
            {
               zValue = inputBuf[imax * skipCnt + ofst];
            }
            else
            {
               // In an unchecked context, casting the unsigned difference to int gives the signed
               // difference; for example, 10 - 14 wraps and casts back to -4.
               double x = (int)(inputBuf[imin1 * skipCnt + ofst] - inputBuf[imax2 * skipCnt + ofst]) / (denom);
               double delta = -0.25 * x * (int)(inputBuf[imin1 * skipCnt + ofst] - inputBuf[imax2 * skipCnt + ofst]);
               // Only the rise is capped, as in PosPeakInterpolate.
               if (delta > maxPeakDelta)
                  delta = maxPeakDelta;
               zValue = inputBuf[imax * skipCnt + ofst] + delta;
            }
         }
         return zValue;
      }//private double FindPeakOverBucket(ArraySegmentEx<int> input, int inputOffset, int count, int Imin, int Imax, int skipCnt, double maxPeakDelta)

      /// <summary>
      /// Mirror of FindPeakOverBucket for the smallest sample, with no limit on the fitted dip.
      /// </summary>
      private double FindPitOverBucket(ArraySegmentEx<int> input, int inputOffset, int count, int Imin, int Imax, int skipCnt)
      {
         int imin = 0;
         // The first sample in a non-empty range always replaces this start value.
         double minVal = double.MaxValue;
         double zValue;

         uint[] inputBuf = (uint[])(object)input.InnerArray();
         int ofst = input.InnerLowerBound + inputOffset;

         for (int i = Imin; i <= Imax; i++)
         {
            if (inputBuf[i * skipCnt + ofst] < minVal)
            {
               imin = i;
               minVal = inputBuf[i * skipCnt + ofst];
            }
         }
         int imin1 = Imin - 1;
         if (imin1 < 0) imin1 = 0;
         int imax1 = Imax + 1;
         if (imax1 >= count) imax1 -= count;
         // A minimum on a bucket edge, with a lower neighbour outside, is returned unfitted.
         if (imin == Imin && inputBuf[imin1 * skipCnt + ofst] < inputBuf[Imin * skipCnt + ofst])
         {
            zValue = inputBuf[Imin * skipCnt + ofst];
         }
         else if (imin == Imax && inputBuf[imax1 * skipCnt + ofst] < inputBuf[Imax * skipCnt + ofst])
         {
            zValue = inputBuf[Imax * skipCnt + ofst];
         }
         else
         {
            int imin2 = imin - 1;
            if (imin2 < 0) imin2 = 0;
            int imax2 = imin + 1;
            if (imax2 >= count) imax2 -= count;
            double denom = 2.0 * inputBuf[imin2 * skipCnt + ofst] + 2.0 * inputBuf[imax2 * skipCnt + ofst] - 4.0 * inputBuf[imin * skipCnt + ofst];
            if (denom == 0)
            {
               zValue = inputBuf[imin * skipCnt + ofst];
            }
            else
            {
               double x = (int)(inputBuf[imin2 * skipCnt + ofst] - inputBuf[imax2 * skipCnt + ofst]) / (denom);
               zValue = inputBuf[imin * skipCnt + ofst] - 0.25 * x * (int)(inputBuf[imin2 * skipCnt + ofst] - inputBuf[imax2 * skipCnt + ofst]);
            }
         }
         return zValue;
      }//private double FindPitOverBucket(ArraySegmentEx<int> input, int inputOffset, int count, int Imin, int Imax, int skipCnt)
      /// <summary>
      /// Clamps x to the range -32..32, so 40 becomes 32 and -50 becomes -32.
      /// </summary>
      private double limit32(double x)
      {
         if (x > 32) return 32;
         if (x < -32) return -32;
         return x;
      }//private double limit32(double x)

      /// <summary>
      /// Linear table lookup with a cursor k that the caller keeps between calls; x must be
      /// ascending and parallel to yAxisData.
      /// </summary>
      private double Interpolate(double desiredWl, ref int k, double[] x, double[] yAxisData)
      {
         double zValue = 0.0;
         // The cursor only moves forward, so successive calls with rising desiredWl resume where
         // the last one stopped.
         if (desiredWl > x[k])
         {
            while (k < yAxisData.Length - 1 && x[k + 1] < desiredWl)
            {
               k = k + 1;
            }
         }
         // At index 0 the first value is returned without interpolation. With x = {0, 10, 20}, a
         // desiredWl of 5 returns yAxisData[0].
         if (k == 0)
         {
            zValue = yAxisData[0];
         }
         else if (k < yAxisData.Length - 1)
         {
            // With x = {0, 10, 20}, y = {0, 100, 200} and desiredWl 15, k reaches 1 and the result
            // is 100 + 5 * 100 / 10 = 150.
            zValue = yAxisData[k] + ((desiredWl - x[k]) * (yAxisData[k + 1] - yAxisData[k]) / (x[k + 1] - x[k]));
         }
         else
         {
            // At or past the last point, the last value is returned without extrapolation.
            zValue = yAxisData[yAxisData.Length - 1];
         }
         return zValue;
      }//private double Interpolate(double desiredWl, ref int k, double[] x, double[] yAxisData)
   }//class Interpolator
}//namespace
