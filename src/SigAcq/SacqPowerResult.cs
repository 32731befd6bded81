using System;
using System.Linq;

namespace HADS.SigAcq
{
   /// <summary>
   /// class that provides results from acquisition with power
   /// </summary>
   public class SacqPowerResult : SacqIQResult
   {
      /// <summary>
      /// default constructor
      /// </summary>
      public SacqPowerResult()
      {

      }

      /// <summary>
      /// sacq channel results
      /// </summary>
      public SacqChannelResult[] SacqChannelResults { get; set; }

      /// <summary>
      /// actual measurement time
      /// </summary>
      public double ActualMeasurementTime_s { get; set; }
      /// <summary>
      /// actual resolution bandwidth
      /// </summary>
      public double ActualResolutionBandwidth_Hz { get; set; }
      /// <summary>
      /// spectrum power data in DBM
      /// </summary>
      public double[] SpectrumPowerData_dBm { get; set; }
      /// <summary>
      /// spectrum power data in MW
      /// </summary>
      public double[] SpectrumPowerData_mW { get; set; }
      /// <summary>
      /// spectrum start frequency
      /// </summary>
      public double SpectrumStartFreq_Hz { get; set; }
      /// <summary>
      /// spectrum step frequency
      /// </summary>
      public double SpectrumStepFreq_Hz { get; set; }

      /// <summary>
      /// the class defines the conditions results at each channel
      /// </summary>
      public class SacqChannelResult
      {
         /// <summary>
         /// Get/Set the acquired power in dBm
         /// </summary>
         public double Power { get; set; }
         /// <summary>
         /// Get/Set the acquired linear power in volts
         /// </summary>
         public float[] PowerArray { get; set; }
         /// <summary>
         /// Get/Set the offset into the acquired power
         /// </summary>
         public int PowerArrayOffset { get; set; }
         /// <summary>
         /// Get/Set the count in the acquired power
         /// </summary>
         public int PowerArrayLength { get; set; }
         /// <summary>
         /// Get/Set the actual acquisition time
         /// </summary>
         public double ActualAcquisitionTime { get; set; }
         /// <summary>
         /// Get/Set the sample rate. Needed to recreate time domain data
         /// </summary>
         public double SampleRate { get; set; }
         /// <summary>
         /// Get/Set the power request function
         /// </summary>
         public Agilent.Physics.PowerRequestFunction Function { get; set; }
         /// <summary>
         /// Get/Set the function result
         /// </summary>
         public double FunctionValue { get; set; }

         /// <summary>
         /// copy result values from source to this object
         /// </summary>
         /// <param name="channelResult">source from where to copy</param>
         public void copyFrom(SacqChannelResult channelResult)
         {
            // Member-wise copy: PowerArray is assigned by reference, so this object and the source
            // share one power buffer, and writing to its elements shows up in both.
            this.Power = channelResult.Power;
            this.PowerArray = channelResult.PowerArray;
            this.PowerArrayOffset = channelResult.PowerArrayOffset;
            this.PowerArrayLength = channelResult.PowerArrayLength;
            this.ActualAcquisitionTime = channelResult.ActualAcquisitionTime;
            this.SampleRate = channelResult.SampleRate;
            this.Function = channelResult.Function;
            this.FunctionValue = channelResult.FunctionValue;
         }
      }

      /// <summary>
      /// copy result values from source to this object
      /// </summary>
      /// <param name="source">source from where to copy</param>
      /// <param name="copyType">copy type</param>
      override public void copyFrom(SacqBaseResult source, SacqCopyType copyType)
      {
         // A source of any other result type is ignored as a whole, and the base part is not
         // copied either, because the early return also skips base.copyFrom.
         SacqPowerResult res = source as SacqPowerResult;
         if (res == null) return;
         ActualMeasurementTime_s = res.ActualMeasurementTime_s;
         ActualResolutionBandwidth_Hz = res.ActualResolutionBandwidth_Hz;
         ActualResolutionBandwidth_Hz = res.ActualResolutionBandwidth_Hz;
         // A null channel array in the source is mirrored as null, and is not kept from an earlier
         // copy.
         if (res.SacqChannelResults == null)
         {
            SacqChannelResults = null;
         }
         else
         {
            // Each channel gets a fresh SacqChannelResult, so the two results hold separate
            // channel objects, though their PowerArray buffers are still shared.
            SacqChannelResults = new SacqChannelResult[res.SacqChannelResults.Length];
            for (int i = 0; i < res.SacqChannelResults.Length; i++)
            {
               SacqChannelResults[i] = new SacqChannelResult();
               SacqChannelResults[i].copyFrom(res.SacqChannelResults[i]);
            }
         }
         // The dBm spectrum is copied element by element. When the source array is null, the old
         // dBm array of this object is kept.
         if (res.SpectrumPowerData_dBm != null)
         {
            SpectrumPowerData_dBm = new double[res.SpectrumPowerData_dBm.Length];
            System.Array.Copy(res.SpectrumPowerData_dBm, SpectrumPowerData_dBm, SpectrumPowerData_dBm.Length);
         }
         SpectrumStartFreq_Hz = res.SpectrumStartFreq_Hz;
         SpectrumStepFreq_Hz = res.SpectrumStepFreq_Hz;
         // The mW spectrum is assigned by reference, unlike the dBm spectrum, so both results
         // share one array.
         SpectrumPowerData_mW = res.SpectrumPowerData_mW;

         // The base copy runs last, after this type's own fields are set.
         base.copyFrom(source, copyType);
      }
      /// <summary>
      /// prepare results within one read
      /// create arrays for power measurements 
      /// </summary>
      /// <param name="numChannels">it determines power values that can be read within one read</param>
      public void SetNumChannels(int numChannels)
      {
         // Existing channel objects are reused when the count already matches, so results from an
         // earlier read stay in them until they are overwritten. With numChannels of zero an empty
         // array is made, and a negative count throws.
         if (SacqChannelResults == null || SacqChannelResults.Length != numChannels)
         {
            SacqChannelResults = new SacqChannelResult[numChannels];
            for (int i = 0; i < numChannels; i++)
            {
               SacqChannelResults[i] = new SacqChannelResult();
            }
         }
      }
   }
}
