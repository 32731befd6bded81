using System.Diagnostics;
using Agilent.Physics.Logging;

namespace HADS.SigAcq
{
   /// <summary>
   /// class defines the acquisition configuration when requesting Repeated IQ Acquisition
   /// </summary>
   public class SacqRepeatedIQConfig : SacqIQConfig
   {
      /// <summary>
      /// default constructor
      /// </summary>
      public SacqRepeatedIQConfig()
         : base()
      {
         // when configuring acquisition using MeasInterface::ConfigRepeatedIQ,
         // The SacqIQConfig::SacqReqType and SacqIQConfig::SacqAcqType shall always set to these values
         m_SacqReqType = SacqReqTypes.RepeatedIQAcq;
         // Zero asks for no retrigger period, and the generator may raise the value to its
         // minimum.
         FeldsparRetriggerPeriod = 0;
         UpdateReceiver = true;
      }

      /// <summary>
      /// request setting up the repeated acquisition using triggered retrigger,
      /// this value may be adjust by generator (above minimized values)
      /// </summary>
      public double FeldsparRetriggerPeriod { get; set; }

      /// <summary>
      /// Request to enable update receiver for each acquisition.
      /// This is only used during repeated IQ acquisition type.
      /// User has option to disable this update for new frequency if
      /// there is no changes to the user's concern.
      /// </summary>
      public bool UpdateReceiver { get; set; }

      /// <summary>
      /// this methodology is to copy values between same acquisition type
      /// </summary>
      /// <param name="source">source of acquisition configuration</param>
      override public void copyFrom(SacqBaseConfig source)
      {
         // For a source of another config type only the base fields are copied, and the mismatch
         // is traced at information level.
         SacqRepeatedIQConfig iqTDConfig = source as SacqRepeatedIQConfig;
         if (iqTDConfig != null)
         {
            FeldsparRetriggerPeriod = iqTDConfig.FeldsparRetriggerPeriod;
            UpdateReceiver = iqTDConfig.UpdateReceiver;
         }
         else
         {
            PhysicsTrace.Trace(TraceEventType.Information, "SacqRepetativeIQConfig::copyFrom()source not same type.");
         }
         // Runs for every source type, so shared settings are always copied.
         base.copyFrom(source);
      }
   }
}
