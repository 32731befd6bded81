namespace HADS.SigAcq
{
   using Agilent.CommonBaseband.HWControl;
   using Agilent.CommonBaseband.Calibrations;
   using Agilent.Physics;
   using Agilent.Physics.BasicMath;
   using Agilent.Physics.Configuration;
   using Agilent.Physics.HardwareManagement;
   using Agilent.Physics.RFModel;
   using Agilent.Physics.SAPhysics.Interfaces17;
   using Agilent.Physics.SAPhysics.Interfaces13;
   using Agilent.Physics.Timing;
   using System;
   using System.Data;
   using System.Numerics;

   /// <summary>
   /// SacqT2ApdGenerator (APD acquisition)
   /// </summary>
   public class SacqT2ApdGenerator : SacqT2IQGenerator
   {
      /// <summary>
      /// Whether to SynchWithHW in initial call to set up receiver
      /// </summary>
      bool SynchWithHW;

      /// <summary>
      /// The APD configuration
      /// </summary>
      SacqApdConfig m_ApdConfig;

      /// <summary>
      /// The APD result
      /// </summary>
      SacqApdResult m_ApdResult;

      RFPreselInputControl m_rfpreselInputControl;

      RFPreselector m_rfPreselector;

      OverloadDetector m_OverloadDetector;



      /// <summary>
      /// Configuration.
      /// </summary>
      public override SacqBaseConfig CurrentConfig
      {
         get { return IQConfig; }
      }

      /// <summary>
      /// Result.
      /// </summary>
      public override SacqBaseResult CurrentResult
      {
         get { return IQResult; }
      }

      /// <summary>
      /// Get IQ config
      /// </summary>
      /// <returns>config</returns>
      protected override SacqIQConfig IQConfig
      {
         get
         {
            SacqIQConfig config = null;
            if (null != m_ApdConfig)
            {
               config = m_ApdConfig;
            }
            else
            {
               config = m_IQConfig;
            }
            return config;
         }
      }

      /// <summary>
      /// Get IQ result
      /// </summary>
      /// <returns>result</returns>
      protected override SacqIQResult IQResult
      {
         get
         {
            SacqIQResult iqRes = null;
            if (null != m_ApdResult)
            {
               iqRes = m_ApdResult;
            }
            else
            {
               iqRes = m_IQResult;
            }
            return iqRes;
         }
      }

      /// <summary>
      /// Binds the hardware objects
      /// </summary>
      /// <param name="hwMgr">hardware manager</param>
      public override void Bind(HardwareManager hwMgr)
      {
         base.Bind(hwMgr);

         //Note: we don't know if PVIs are enabled at this point, so request objects regardless of if they're present now
         //Meaning that we can't assume the objects are null just because we don't see PVIs right now
         m_OverloadDetector = hwMgr.GetHardware("T2IQOverloadDetector") as OverloadDetector;
         m_rfpreselInputControl = hwMgr.GetHardware("InputControl") as RFPreselInputControl;
         m_rfPreselector = hwMgr.GetHardware("RFPreselector") as RFPreselector;
      }

      /// <summary>
      /// Instance data initialization.
      /// </summary>
      public override void Init()
      {
         AddSupportedRequest("Apd");

         SynchWithHW = true;
      }

      /// <summary>
      /// Determines if the specified configuration is supported.
      /// </summary>
      /// <param name="config">The configuration.</param>
      /// <returns>Yes if supported, otherwise No.</returns>
      public override bool SupportedAcquisition(SacqBaseConfig config)
      {
         // Only APD requests on the default low or the wideband digital IF are accepted. All other
         // request types, including plain IQ, are rejected here.
         if (config.SacqReqType == SacqReqTypes.ApdAcq)
         {
            if (config.IFType == IFTypes.DigitalLowDefault)
            {
               return true;
            }
            else if (config.IFType == IFTypes.DigitalWideBand)
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Performs final operations after all Set() operations are done.
      /// </summary>
      /// <param name="abortHandler">The abort handler.</param>
      /// <returns>Yes if no errors occurred, otherwise false</returns>
      public override bool LateConfigure(AbortHandler abortHandler)
      {
         return base.LateConfigure(abortHandler);
      }

      /// <summary>
      /// Preview setup data.
      /// </summary>
      /// <param name="config">The configuration.</param>
      /// <param name="result">The result.</param>
      /// <returns>Yes if no errors occurred, otherwise false</returns>
      public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
      {
         bool ok = true;

         try
         {
            // Initialization
            SacqApdConfig configApd = config as SacqApdConfig;
            SacqApdResult resultApd = result as SacqApdResult;

            if (null != configApd && null != resultApd)
            {
               // Set result before overrides
               resultApd.ActualIFType = configApd.IFType;

               resultApd.ActualIFType = config.IFType;

               // Compute preview values
               resultApd.ActualIFBW = PreviewIfBandwidth(configApd.IfBw, resultApd.ActualSamplePeriod, configApd.IfBwType, configApd.IfWideMax, configApd.IFType, configApd.ArbitrarySampleRate);

               // Compute preview values
               double sampleRate = ComputeSampleRate(configApd);
               resultApd.ActualSamplePeriod = 1.0 / sampleRate;

               // Bit packing can only be previewed once a receiver is bound. Otherwise the
               // result's BitPacking32Bits is left unchanged.
               if (null != m_T2Receiver)
               {
                  SacqReceiverConfig rxConfig = new SacqReceiverConfig();
                  if (configApd.IFType == IFTypes.DigitalWideBand)
                  {
                     rxConfig.IFType = IFTypes.DigitalWideBand;
                  }
                  else
                  {
                     rxConfig.IFType = IFTypes.DigitalLowDefault;
                  }
                  rxConfig.ReceiverChannelConfigArray[0].SampleRate = sampleRate;
                  rxConfig.ReceiverChannelConfigArray[0].BitPacking = configApd.BitPacking;
                  resultApd.BitPacking32Bits = m_T2Receiver.BitPacking32Bits(rxConfig, 0);
               }
            }
         }
         catch (Exception)
         {
            ok = false;
         }

         return ok;
      }

      /// <summary>
      /// Performs initial acquisition alignment operations.
      /// </summary>
      /// <param name="abortHandler">The abort handler.</param>
      /// <returns>Yes if no errors occurred, otherwise false</returns>
      public override bool PreAlign(AbortHandler abortHandler)
      {
         bool res = true;
         // The IF bandwidth gain error is measured only when corrections are on, and never for the
         // wideband digital IF.
         // It is added to the front-end gain when the offset is computed in SetupTrigger.
         if (IQConfig.UseCorrections && m_IfBwAlignment != null)
         {
            try
            {
               if (IQConfig.IFType != IFTypes.DigitalWideBand)
               {

                  m_AmpErrorsIfbwGain = m_IfBwAlignment.getGainError(this, abortHandler, true);
               }
            }
            catch (System.Exception)
            {
               res = false;
            }
         }

         return res;
      }

      /// <summary>
      /// Setup trigger.
      /// </summary>
      /// <param name="abortHandler">The abort handler.</param>
      /// <returns>Result.</returns>
      public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
      {
         // The full receiver setup runs only once after SetupReceiver has set SynchWithHW. Later
         // calls, including the re-arm path in VerifyNextTrigger, skip to the base trigger setup
         // until SetupReceiver runs again.
         if (SynchWithHW && null != m_ApdConfig)
         {
            // The gain compensation is recomputed here and kept in a field, because AutoRetrieval
            // passes this same value to GetData and copies it into the result.
            m_RxGainCompensation = m_T2Receiver.ComputeGainCompensation(IQConfig.FeGain - m_T2Receiver.ReceiverApi.FlatnessVideoShift + m_AmpErrorsIfbwGain);

            double TargetScaleFactor = m_ApdConfig.CenterAmptd;

            // The gain compensation is expressed in dB against the fixed reference divisor, so
            // that it can be compared directly with the configured center amplitude, which is also
            // in dB.
            double TargetScaleInDb = (20.0 * Math.Log10(m_RxGainCompensation / 0.316228));
            double DiffInDb = TargetScaleFactor - TargetScaleInDb;
            // Converts the dB difference into offset counts at 2^18 counts per factor of two in
            // amplitude, where 20*log10(2) is about 6.0206 dB. A 1 dB difference gives 262144 /
            // 6.0206, about 43541 counts, and 6.0206 dB gives 262144.
            double OffsetNum = (DiffInDb) * (Math.Pow(2.0, 18.0)) / (20.0 * Math.Log10(2));
            // The sign is inverted, so when the center amplitude is above the receiver's current
            // scale the offset becomes negative.
            double ScaleFactorOffset = (OffsetNum * -1);

            // APD mode has to be set on the configuration before PrepareReceiver builds the
            // receiver configuration from it.
            IQConfig.ApdMode = true;

            SacqReceiverConfig rxConfig = PrepareReceiver(IQConfig);
            // This replaces the sample rate from PrepareReceiver with the APD rate, which is 10
            // MHz whenever the IF bandwidth is 1 MHz or more.
            rxConfig.ReceiverChannelConfigArray[0].SampleRate = ComputeSampleRate(m_ApdConfig);
            // Receiver sync-up is turned off for APD setup, both here and in SetupReceiver.
            rxConfig.SynchUpReceiver = false;

            // The cast to int truncates toward zero, so a value of -43541.7 is stored as -43541.
            m_ApdConfig.Offset = (int)ScaleFactorOffset;

            m_T2Receiver.SetupReceiver(rxConfig, m_ApdConfig);
            // Clearing the flag keeps later triggers from reprogramming the receiver and its
            // offset.
            SynchWithHW = false;
         }

         base.SetupTrigger(abortHandler);

         return (SacqReturnCODE.sacqReturnOK);
      }

      /// <summary>
      /// Arm trigger.
      /// </summary>
      /// <param name="abortHandler">The abort handler.</param>
      /// <returns>Result.</returns>
      public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
      {
         //clear the events
         m_T2Receiver.ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.X42 | ReceiverEvents.Rx42); // 0x60 - not cleared automatically when started

         return base.ArmTrigger(abortHandler);
      }

      /// <summary>
      /// Verify the next acquisition.
      /// </summary>
      /// <param name="abortHandler">The abort handler.</param>
      /// <param name="loopCount">The loop count.</param>
      /// <returns>Result.</returns>
      public override SacqReturnCODE VerifyNextTrigger(AbortHandler abortHandler, int loopCount)
      {
         SacqReturnCODE sacqRes = SacqReturnCODE.sacqReturnOK;

         bool completed = false;

         // The first loop verifies only the trigger that was already armed. Every later loop stops
         // the receiver and waits for the current capture to finish, then re-runs setup, arm and
         // verify.
         if (0 == loopCount)
         {
            sacqRes = VerifyTrigger(abortHandler);
         }
         else
         {
            // second and subsequent loops go here
            m_T2Receiver.ReceiverApi.ReceiverApi.Stop();  // <- need to be sure everything is really stopped
            // The timeout of -1 passed here means the wait lasts until CaptureDone is raised or
            // the abort event is signalled.
            m_T2Receiver.ReceiverApi.ReceiverApi.WaitForEvent(ReceiverEvents.CaptureDone, -1, abortHandler.getAbortEvent(ref completed));
            m_T2Receiver.ReceiverApi.ReceiverApi.RxFpga.Command.Write(0xA);

            // SynchWithHW is normally false by now, so this call reaches only the base trigger
            // setup and the offset from the first setup is kept.
            SetupTrigger(abortHandler);
            ArmTrigger(abortHandler);
            sacqRes = VerifyTrigger(abortHandler);
         }

         return sacqRes;
      }

      /// <summary>
      /// Perform Auto Retrieval
      /// </summary>
      /// <param name="abortHandler">The abort handler.</param>
      /// <returns>Yes if no errors occurred, otherwise false</returns>
      public override bool AutoRetrieval(AbortHandler abortHandler)
      {
         bool ok = true;

         if (null != IQConfig && null != IQResult && null != m_T2Receiver)
         {
            // Plain IQ requests are handed to the base class unchanged. Every other request type
            // is read as APD data.
            if (IQConfig.SacqReqType == SacqReqTypes.IQAcq)
            {
               ok = base.AutoRetrieval(abortHandler);
            }
            else
            {
               // The abort event is released before the blocking read of the distribution data.
               abortHandler.releaseAbortEvent();

               // The read takes 2048 values from channel 0 into the APD result, scaled by the same
               // gain compensation that was used to compute the offset.
               ok = m_T2Receiver.GetData(0, 2048, m_ApdResult, true, m_RxGainCompensation,abortHandler);

               IQResult.ReceiverGainCompensation = m_RxGainCompensation; 
               if (m_T2Receiver.ReceiverApi.ReceiverApi.RxFpga.Status.Read() != 0)
                  System.Diagnostics.Debug.WriteLine("Usually FIFO-now waiting for RxFpType2 revB");
               IQResult.ActualIFBW = IQConfig.IfBw;

               IQResult.ActualIFBW = PreviewIfBandwidth(IQConfig.IfBw, IQConfig.SampleTime, IQConfig.IfBwType, IQConfig.IfWideMax, IQConfig.IFType, IQConfig.ArbitrarySampleRate);
               IQResult.ActualIFType = IQConfig.IFType;

               // Compute preview values
               IQResult.ActualSamplePeriod = 1.0 / ComputeSampleRate(IQConfig);

               IQResult.ADCOverRange = m_ApdResult.ADCOverRange;

               // APD results have no trigger interpolation, so both timing corrections are
               // reported as zero.
               IQResult.TriggerDelayRemainderInSecs = 0.0;
               IQResult.TriggerInterpTimeInSecs = 0.0;

            }
         }

         return ok;
      }

      /// <summary>
      /// Performs hardware final operations.
      /// </summary>
      /// <returns>Yes if done, otherwise No</returns>
      public override bool DoneWithHw()
      {
         DelayWaitHandle wait = new DelayWaitHandle(false, 2.0);

         ReceiverSettings rxSettings = m_T2Receiver.ReceiverApi.ReceiverApi;
         rxSettings.Reset();
         rxSettings.APD.ApdRunning = false;
         rxSettings.APD.FeldsparOffsetOutA = 0;
         rxSettings.APD.IShift = 0;
         m_T2Receiver.ReceiverApi.ReceiverApi.RxFpga.Meas0.IShift = 16;
         m_T2Receiver.ReceiverApi.ReceiverApi.RxFpga.Apply(false);
         m_T2Receiver.ReceiverApi.ReceiverApi.Feldspar.OffsetOutA.I = 0;

         m_T2Receiver.ReceiverApi.ReceiverApi.Feldspar.Apply();
         base.DoneWithHw();
         return true;
      }

      /// <summary>
      /// Save configuration.
      /// </summary>
      /// <param name="configIn">The configuration.</param>
      protected override void SetConfig(SacqBaseConfig configIn)
      {
         // Only one of the two configuration fields is set per call. Because IQConfig prefers
         // m_ApdConfig, a non-APD configuration leaves m_ApdConfig null, and IQConfig then falls
         // back to m_IQConfig.
         m_ApdConfig = configIn as SacqApdConfig;
         if (null == m_ApdConfig)
         {
            m_IQConfig = configIn as SacqIQConfig;
         }
      }

      /// <summary>
      /// Save results.
      /// </summary>
      /// <param name="resultIn">The result.</param>
      protected override void SetResult(SacqBaseResult resultIn)
      {
         // The same rule applies to results. A non-APD result clears m_ApdResult, so IQResult
         // returns m_IQResult.
         m_ApdResult = resultIn as SacqApdResult;
         if (null == m_ApdResult)
         {
            m_IQResult = resultIn as SacqIQResult;
         }
      }

      /// <summary>
      /// Computes the desired sample rate based on configuration.
      /// </summary>
      /// <param name="config">The configuration.</param>
      /// <returns>Result.</returns>
      protected override double ComputeSampleRate(SacqIQConfig config)
      {
         
         double sample = 1;     
         // Any IF bandwidth of 1 MHz or more uses a fixed 10 MHz rate. Narrower bandwidths use the
         // base class rule.
         if (config.IfBw >= 1000000)       
         {
            sample = 1e+07;
         }
         else
         {
            sample = base.ComputeSampleRate(config);
         
               }
         return sample;
        
         }

      /// <summary>
      /// Setup data acquisition.
      /// </summary>
      /// <param name="iqConfig">The iq configuration.</param>
      /// <param name="iqResult">The iq result.</param>
      /// <returns>Yes if no errors occurred, otherwise false</returns>
      protected override bool SetupReceiver(SacqIQConfig iqConfig, SacqIQResult iqResult)
      {
         bool ok = true;

         // This marks the configuration as APD for every request, including plain IQ requests that
         // fall through to the base setup.
         iqConfig.ApdMode = true;
         SacqReceiverConfig rxConfig = PrepareReceiver(iqConfig);

         // Setting this flag forces the next SetupTrigger to recompute the gain offset and
         // reprogram the receiver for this configuration.
         SynchWithHW = true;

         // APD setup needs an APD configuration and a bound receiver. Without them only IQ
         // requests can proceed, and any other request reports failure.
         if (null != rxConfig && null != m_ApdConfig && null != m_T2Receiver)
         {
            rxConfig.ReceiverChannelConfigArray[0].SampleRate = ComputeSampleRate(m_ApdConfig);
            rxConfig.SynchUpReceiver = false;

            ok = m_T2Receiver.SetupReceiver(rxConfig, m_ApdConfig);
            // The 32-bit bit-packing flag is reported from the same receiver configuration that
            // was just sent to the hardware.
            iqResult.BitPacking32Bits = m_T2Receiver.BitPacking32Bits(rxConfig, 0);
         }
         else if (iqConfig.SacqReqType == SacqReqTypes.IQAcq)
         {
            ok = base.SetupReceiver(iqConfig, iqResult);

         }
         else
         {
            ok = false;
         } 
          
         return ok;
      }
   }
}
