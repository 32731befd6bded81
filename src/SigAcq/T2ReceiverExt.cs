/*
 * Programs a two-channel receiver to run a list sequence of acquisitions. Channel 1 captures each
 * acquisition's samples, and channel 0 either accumulates power or passes zoom data. SetupReceiver
 * configures the hardware once, then handles each acquisition in turn: it applies flatness and
 * filters, derives a trigger configuration for each channel, applies the settings and steps the
 * hardware through numbered user-register stages while waiting on receiver events. SetPowerTimes
 * must run before SetPowerMeasRegisters, because it fills in the sample, gap and combined counts
 * that the registers are built from. SetupPowerAcc then handles the later power accumulations.
 * Values kept from one acquisition to the next (its config, transit delays, sample rate and tap
 * count) feed the trigger holdoff and the recovery-time retry check.
 */
using System;
using System.Text;
using System.Collections;

using Agilent.Physics;
using Agilent.PhysicsServices;
using Agilent.SAPhysics;
using Agilent.SAPhysics.BBIQ;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    /// <summary>
    /// Overrides the list-sequence setup, the power filter comparison and the power channel setup
    /// of T2Receiver, and adds helpers that build the power accumulation schedule and the
    /// measurement-block registers.
    /// </summary>
    public class T2ReceiverExt : T2Receiver
    {
        /// <summary>
        /// Index of receiver.Channels[0], the channel that is set to accumulation or zoom input and
        /// gets the power trigger configuration.
        /// </summary>
        private const int CHANNEL0 = 0;
        /// <summary>
        /// Index of receiver.Channels[1], the channel that gets each acquisition's sample rate,
        /// block size, capture segment and zoom trigger configuration.
        /// </summary>
        private const int CHANNEL1 = 1;
        /// <summary>
        /// Buffer of packed sample-select words that SetPowerMeasRegisters fills and reuses.
        /// SetupReceiver allocates it with 1024 entries only when it is null. A group needing more
        /// than 1024 segment and gap entries would throw IndexOutOfRangeException.
        /// </summary>
        protected int[] m_sampleSelect;

        // =================================================================================================
        // Setup for a list sequence
        override public bool SetupReceiver(
            SacqReceiverConfig                        config,
            SacqListSeqConfig                         listConfig,
            SacqListSeqResult                         listResult,
            double[]                                  rxGainCompensation,
            double                                    ampErrorsIfbwGain,
            ArrayList                                 flatnessSet,
            Agilent.Physics.AbortHandler              abortHandler)
        {
            // Stays false and touches no hardware when the wrapper or its receiver is null.
            // Otherwise it becomes true only after every acquisition has been programmed, and
            // exceptions from validation or hardware calls propagate to the caller.
            bool status = false;
            if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
            {
                Receiver receiver = m_ReceiverApi.ReceiverApi;
                // This static tap count is also compared with m_PrevFeldsparTapCount inside the
                // loop to decide whether frequency calibration must be reapplied.
                Receiver.FeldsparTapCount = 1024;
                // Allocated once and then reused by later calls, so the table keeps its fixed size
                // of 1024 entries.
                if (m_sampleSelect == null)
                {
                    m_sampleSelect = new int[1024];
                }

                // The local names are the reverse of the roles used below: "channel" is
                // Channels[0] (power accumulation or zoom input), and "powerChannel" is
                // Channels[1] (acquisition capture).
                ReceiverChannel channel = receiver.Channels[0];
                ReceiverChannel powerChannel = receiver.Channels[1];

                // Save configuration
                SetCurrentConfig(config);

                // Ensure receiver is stopped.
                receiver.Stop(); // RESET RECEIVER STATE

                // Input Filter Setup
                m_MyInputFilter.SetShape(CHANNEL0, Filter.FilterShapes.Bypass);
                // Both input filters are bypassed. Per-acquisition filtering comes from flatness,
                // SetupInputFilter and the channel filters inside the loop.
                m_MyInputFilter.SetShape(CHANNEL1, Filter.FilterShapes.Bypass);

                // Trigger Out Setup
                m_TriggerOutManager.SetupTrigger1Out(m_TriggerOutManager.CurrentTrigger1OutConfig);
                m_TriggerOutManager.SetupTrigger2Out(m_TriggerOutManager.CurrentTrigger2OutConfig);
                // The internal trigger output comes from the list configuration, while the two
                // trigger outputs reuse the manager's current settings.
                m_ListSeqTrig.SetupT2InternalTrigOutput(listConfig.InternalTriggerOutput);

                // Use minimum latency zero-IF reception.
                Dif40Calibration cal = receiver.Calibration as Dif40Calibration;
                // The calibration object is reached through a cast, and frequency reversal is set
                // here and again, with a null check, further down.
                cal.ReverseFrequency = true;

                // Configure the Receiver 
                receiver.RTSA.ActiveMeasurements = RTSA.MeasurementType.None;

                // The IF type sets both channels to the same centre frequency and picks the
                // matching calibration path. Any type other than WideBandwidth takes the
                // narrowband branch.
                if (listConfig.IFType == IFTypes.WideBandwidth)
                {
                    channel.CenterFrequency = WideBandwidthIfFrequency;
                    powerChannel.CenterFrequency = WideBandwidthIfFrequency;
                    cal.Path = Dif40Calibration.Paths.Wideband;
                }
                else
                {
                    channel.CenterFrequency = LowBandwidthIfFrequency;
                    powerChannel.CenterFrequency = LowBandwidthIfFrequency;
                    cal.Path = Dif40Calibration.Paths.Narrowband;
                }

                // Baseline for Channels[0]: triggered, no holdoff, automatic output of one
                // 2048-sample block of 32-bit unsigned data, no accumulation, FIFO mode.
                channel.TriggerMode = ReceiverChannel.TriggerModes.TriggerEnabled;
                channel.TriggerHoldoff = 0;
                channel.AutoDataOutput = true;
                channel.BlockSize = 2048;
                channel.BlocksPerCapture = 1;
                channel.OutputDataType = ReceiverChannel.DataTypes.Unsigned;
                channel.DataSampleSize = ReceiverChannel.DataSizes.Size32;
                channel.Accumulation.Mode = AccumulationModes.None;
                channel.FifoMode = true;
                // A 2048-sample segment is allocated from continuous-left memory on every call,
                // for Channels[0]'s capture.
                channel.CaptureSegment = receiver.MemoryManager.Allocate(2048, CaptureMemoryType.ContinuousLeft);
                
                // Synchronisation spans all channels, Channels[1] free-runs its sync, and
                // multi-capture mode is enabled for the acquisition loop.
                receiver.SyncScope = SyncScopes.AllChannels;
                powerChannel.SyncFreeRun = true;
                receiver.MultiCaptureMode = true;

                // Stopped again so the following event clear and configuration changes start from
                // a stopped receiver.
                receiver.Stop(); // RESET RECEIVER STATE
                // The mask is used exactly as given. Clearing these event flags here means the
                // WaitForEvent calls in the loop react to events raised during this setup.
                ReceiverEvents eventsToClear = unchecked((ReceiverEvents)0x9C703000);
                receiver.ClearEvents(eventsToClear);
                receiver.Configuration = Receiver.Configurations.Default;
                receiver.DigitalInput = Receiver.DigitalInputs.Lvds;

                // Both inputs are single-ended, and both channels get the same input sample rate
                // below.
                SetupReceiverInput(InputModeEnum.SingleEnded, CHANNEL0);
                SetupReceiverInput(InputModeEnum.SingleEnded, CHANNEL1);

                // Sample Rate
                channel.InputSampleRate = GetInputSampleRate();
                powerChannel.InputSampleRate = GetInputSampleRate();

                // Disable all streaming 
                receiver.AuxiliaryMuxConnections = MuxConnections.None;

                // Disable FIFO warning events for zoom mode; leave them for power accumulation mode.
                receiver.Options = ReceiverOptions.None;

                // Same calibration object as cal, but null-checked this time before setting
                // reverse frequency.
                Dif40Calibration dif40Cal = receiver.Calibration as Dif40Calibration;
                if (dif40Cal != null)
                {
                    dif40Cal.ReverseFrequency = true;
                }

                // Set user registers
                for (int i = 0; i < 4; i++)
                {
                    // Clears user registers 0 to 3. Later, register 1 carries the step codes 1 to
                    // 7 and the final 30, and register 0 the number of completed acquisitions.
                    receiver.WriteUserRegister(i, 0);
                }

                // Taking the smaller of the declared count and the array length keeps indexing
                // inside Acquisitions. With zero, the loop is skipped and only the final step code
                // and mark are written.
                int numZoomSettings = Math.Min(listConfig.NumAcquisitions, listConfig.Acquisitions.Length);


                // Starts empty and is only read when i > 0, after the end of the previous
                // iteration has copied that acquisition into it.
                SacqListSeqAcqConfig prevAcqConfig = new SacqListSeqAcqConfig();
                double estimatedTransitDelayChan0 = 0;
                double estimatedTransitDelayChan1 = 0;
                double prevEstimatedTransitDelay = 0;
                double prevEstimatedTransitDelayChan1 = 0;
                double prevSampleRate = 0;
                // Time offset, in seconds, carried into the next acquisition's trigger holdoff. It
                // starts as minus the trigger time, gains the transit delay of whichever channel
                // uses the swept TTL2 trigger, and may be moved by SetPowerTimes. resultForLoopTop
                // keeps its value from the top of the first pass.
                double recoveryError = 0;
                double resultForLoopTop = 0;
                // Control stream length recorded before an acquisition is programmed, so a retry
                // can cut the stream back to that point.
                int LastControlStreamReload = 0;

                // Prepare zoom settings
                for (int i = 0; i < numZoomSettings; ++i)
                {
                    // The acquisition config is changed in place: its trigger level compensation
                    // here, and its power accumulation counts in SetPowerTimes.
                    SacqListSeqAcqConfig acqConfig = listConfig.Acquisitions[i];

                    Receiver.FeldsparTapCount = 1024;

                    bool needCalSetup;

                    // Recorded at the start of each acquisition, before the retry loop, so every
                    // retry truncates back to the same point.
                    LastControlStreamReload = receiver.ControlStream.Count;
                    needCalSetup = false;

                    //IF-Correction filters
                    do
                    {
                        // On a retry, entries added by the failed pass are dropped and
                        // recoveryError is restored to its loop-top value. On the first pass, that
                        // value is captured instead.
                        if (needCalSetup)
                        {
                            receiver.ControlStream.Count = LastControlStreamReload;
                            recoveryError = resultForLoopTop;
                        }
                        else
                        {
                            resultForLoopTop = recoveryError;
                        }

                        // The cast gives null when the entry is not a ReceiverFlatnessSet.
                        // flatnessSet must hold an entry for each acquisition index.
                        m_ReceiverApi.CurrentReceiverFlatnessSet = flatnessSet[i] as ReceiverFlatnessSet;
                        m_ReceiverApi.ApplyFlatness(CHANNEL0, false);
                        m_ReceiverApi.ApplyFlatness(CHANNEL1, false);

                        // Frequency calibration is forced for the first acquisition, or when the
                        // tap count differs from the previous one. m_PrevFeldsparTapCount is a
                        // field, so it keeps its value across calls.
                        if (Receiver.FeldsparTapCount != m_PrevFeldsparTapCount || i == 0)
                        {
                            dif40Cal.NeedApply = CalApplyMask.Frequency | cal.NeedApply;
                        }


                        // Input Filters
                        m_ReceiverApi.SetupInputFilter(CHANNEL0);
                        m_ReceiverApi.SetupInputFilter(CHANNEL1);

                        powerChannel.SampleRate = acqConfig.SampleRate;

                        // When packing is chosen, Channels[1] uses 16-bit samples instead of
                        // 32-bit ones, and the choice is recorded in the acquisition result.
                        bool use32BitPacking = BitPacking32Bits(CaptureBitPackingEnum.Full, listConfig.IFType, acqConfig.SampleRate, false);
                        powerChannel.DataSampleSize = use32BitPacking ? ReceiverChannel.DataSizes.Size16 : ReceiverChannel.DataSizes.Size32;
                        listResult.Acquisitions[i].BitPacking32Bits = use32BitPacking;

                        powerChannel.BlockSize = acqConfig.AcquisitionPoints;
                        // With packing, an odd point count is rounded up to even: 1001 points
                        // gives a block size of 1002, while 1000 stays 1000.
                        if (use32BitPacking)
                        {
                            powerChannel.BlockSize += (acqConfig.AcquisitionPoints & 1);
                        }
                        powerChannel.CaptureSegment = acqConfig.CaptureSegment;

                        // Fault-injection filters take an explicit delay. Any other shape uses
                        // half the tap count with integer division, so 63 taps gives a delay of
                        // 31.
                        double capChannelFilterDelayVal;
                        if (acqConfig.ChannelFilterShape == ChannelFilterShapeEnum.FaultInjection)
                            capChannelFilterDelayVal = acqConfig.ChannelFilterDelay;
                        else
                            capChannelFilterDelayVal = acqConfig.ChannelFilterTapCount / 2;
                        m_ReceiverApi.ChannelFilters(CHANNEL1).SetChannelSettings(acqConfig.ChannelFilterAlpha,
                                                                                  acqConfig.ChannelFilterBandwidth,
                                                                                  acqConfig.ChannelFilterShape,
                                                                                  acqConfig.ChannelFilterTapCount,
                                                                                  Filter.FilterModes.Default,
                                                                                  capChannelFilterDelayVal,
                                                                                  acqConfig.ChannelFilterTaps);
                        // Both channels are reset to zero delay and holdoff on external trigger A
                        // before the per-channel trigger configurations are applied.
                        powerChannel.TriggerDelay = 0;
                        channel.TriggerDelay = 0;
                        powerChannel.TriggerHoldoff = 0;
                        channel.TriggerHoldoff = 0;
                        powerChannel.TriggerSource = ReceiverChannel.TriggerSources.ExternalTriggerA;
                        channel.TriggerSource = ReceiverChannel.TriggerSources.ExternalTriggerA;

                        m_ReceiverApi.ApplyChannelFilter(CHANNEL1);

                        // Gain compensation uses the front-end gain point minus the flatness video
                        // shift plus the IF bandwidth gain error. The caller's array must have an
                        // entry for each acquisition, and both trigger level compensations receive
                        // the same value.
                        rxGainCompensation[i] = ComputeGainCompensation(acqConfig.FeGainPoint - m_ReceiverApi.FlatnessVideoShift + ampErrorsIfbwGain);
                        acqConfig.TriggerConfig.ReceiverALevelCompensation = rxGainCompensation[i];
                        acqConfig.TriggerConfig.ReceiverBLevelCompensation = rxGainCompensation[i];

                        SetTriggerOut(receiver, acqConfig);

                        // Holds defaults when there are no accumulations. Otherwise it holds the
                        // first accumulation, whose rate, delay and sample count are used below.
                        SacqListSeqPowerAccConfig pwrConfigSave = new SacqListSeqPowerAccConfig();

                        // Set up power channel filter
                        int numPowerAccumulations = acqConfig.PowerAccumulations.Length;
                        // With accumulations, Channels[0] reads accumulation data with the first
                        // accumulation's rate and filter. Without them, it takes zoom data with
                        // its channel filter switched off.
                        if (numPowerAccumulations > 0)
                        {
                            pwrConfigSave = acqConfig.PowerAccumulations[0];
                            channel.InputDataSelect = ReceiverChannel.DataSelection.Accumulation;
                            channel.TriggerHoldoff = 0;
                            SetupPowerChannel(channel, pwrConfigSave);
                        }
                        else
                        {
                            channel.InputDataSelect = ReceiverChannel.DataSelection.Zoom;
                            m_ReceiverApi.ChannelFilters(CHANNEL0).SetChannelSettings(0, 0, ChannelFilterShapeEnum.Off, 0, Filter.FilterModes.Default, 0, null);
                            m_ReceiverApi.ApplyChannelFilter(CHANNEL0);
                        }

                        // Set up acquisition trigger
                        SacqTriggerConfig zoomChannelConfig = new SacqTriggerConfig();
                        zoomChannelConfig.copyFrom(acqConfig.TriggerConfig);
                        // The first acquisition has no holdoff. For a later one, the holdoff is
                        // the previous acquisition time plus recovery minus recoveryError: 1 ms +
                        // 50 µs − 20 µs gives 1.03 ms.
                        zoomChannelConfig.TriggerHoldoff = (i == 0) ? 0 : prevAcqConfig.AcquisitionTime - recoveryError + prevAcqConfig.AcquisitionRecovery;

                        // Swap trigger connection if necessary
                        SacqTriggerConfig powerChannelConfig = new SacqTriggerConfig();
                        // The power channel starts from the zoom configuration, holdoff included,
                        // and its trigger delay is pushed later by the first accumulation's delay.
                        powerChannelConfig.copyFrom(zoomChannelConfig);

                        if (acqConfig.PowerAccumulations.Length > 0)
                        {
                            powerChannelConfig.TriggerDelaySec += pwrConfigSave.PwrAccDelay;
                        }

                        // Trigger routing: swept TTL2 sets Channels[0] to immediate; external
                        // trigger 1 moves swept TTL2 to Channels[0] and sets Channels[1] to
                        // immediate; external trigger 2 sets Channels[1] to immediate; fixed PRF
                        // sets Channels[0] to immediate. Other types leave both channels
                        // unchanged.
                        if (acqConfig.TriggerConfig.TriggerType == TriggerSource.SweptCwTtl2WithTriggerDelay)
                        {
                            powerChannelConfig.TriggerType = TriggerSource.Immediate;
                        }
                        else if (acqConfig.TriggerConfig.TriggerType == TriggerSource.ExternalTrigger1WithTriggerDelay)
                        {
                            powerChannelConfig.TriggerType = TriggerSource.SweptCwTtl2WithTriggerDelay;
                            zoomChannelConfig.TriggerType = TriggerSource.Immediate;
                        }

                        if (acqConfig.TriggerConfig.TriggerType == TriggerSource.ExternalTrigger2WithTriggerDelay)
                        {
                            zoomChannelConfig.TriggerType = TriggerSource.Immediate;
                        }

                        if (acqConfig.TriggerConfig.TriggerType == TriggerSource.FixedPrfTtl2WithTriggerDelay)
                        {
                            powerChannelConfig.TriggerType = TriggerSource.Immediate;
                        }

                        // Configure the Receiver channels.
                        SetupReceiverTriggerForList(powerChannelConfig, CHANNEL0, abortHandler);
                        // Channels[0] gets the power configuration and Channels[1] the zoom
                        // configuration, matching the index roles above.
                        SetupReceiverTriggerForList(zoomChannelConfig, CHANNEL1, abortHandler);

                        // Precondition for time resolution fix
                        // In case of 32 bit packing mode, even values are entered as trigger delay
                        // possibly losing time resolution.
                        int powerTriggerDelay = powerChannel.TriggerDelay;
                        if (use32BitPacking)
                        {
                            // Rounds toward zero to an even sample count: 7 becomes 6 and −7
                            // becomes −6, while even values stay the same.
                            powerTriggerDelay = Math.Abs(powerTriggerDelay) / 2 * 2 * Math.Sign(powerTriggerDelay);
                        }
                        // Turns the delay in samples into seconds: 200 samples at 100 MHz is 2 µs.
                        double powerTriggerTime = powerTriggerDelay / powerChannel.SampleRate;

                        // Record the remainder of the trigger delay not present in the capture info structure.
                        listResult.Acquisitions[i].TriggerDelayRemainderInSecs = zoomChannelConfig.TriggerDelaySec - powerTriggerTime;

                        // Calculate the zoom transit delay
                        receiver.SyncScope = SyncScopes.AllChannels;
                        channel.TriggerArmRequired = false;
                        // A retry pass passes true here, so the calibration setup is applied again
                        // along with the channel settings.
                        receiver.Apply(needCalSetup);

                        listResult.Acquisitions[i].CaptureSettings = receiver.GetCaptureSettings();
                        estimatedTransitDelayChan1 = receiver.EstimateTransitDelay(1);
                        // Transit delay of Channels[1], converted from samples to seconds at its
                        // sample rate.
                        double realEstimatedTransitDelayChan1 = estimatedTransitDelayChan1 / powerChannel.SampleRate;

                        double realEstimatedTransitDelayChan0 = 0;
                        // The trigger time is subtracted. When neither channel uses the swept TTL2
                        // trigger, no transit delay is added.
                        recoveryError = -powerTriggerTime;
                        if (zoomChannelConfig.TriggerType == TriggerSource.SweptCwTtl2WithTriggerDelay)
                        {
                            recoveryError = recoveryError + realEstimatedTransitDelayChan1;
                        }
                        else if (powerChannelConfig.TriggerType == TriggerSource.SweptCwTtl2WithTriggerDelay)
                        {
                            double estimatedTransitDelay = receiver.EstimateTransitDelay(0);
                            realEstimatedTransitDelayChan0 = estimatedTransitDelay / channel.SampleRate;
                            recoveryError = recoveryError + realEstimatedTransitDelayChan0;
                        }

                        // Set up power accumulation
                        if (acqConfig.PowerAccumulations.Length != 0)
                        {

                            // Calculate power accumulation start and end times, taking external trigger times if
                            // gap and holdoff counts are 0.
                            double requiredHoldoff = 0;
                            // Minimum power accumulation delay: the transit delay of the channel
                            // on the swept TTL2 trigger, minus 1021 samples at the accumulation
                            // rate, minus the trigger delay. For example, 20 µs − 10.21 µs − 5 µs
                            // = 4.79 µs. It stays 0 when neither channel uses that trigger.
                            if (zoomChannelConfig.TriggerType == TriggerSource.SweptCwTtl2WithTriggerDelay)
                            {
                                requiredHoldoff = realEstimatedTransitDelayChan1
                                                - (1021.0 / pwrConfigSave.SampleRate)
                                                - zoomChannelConfig.TriggerDelaySec;
                            }
                            else if (powerChannelConfig.TriggerType == TriggerSource.SweptCwTtl2WithTriggerDelay)
                            {
                                requiredHoldoff = realEstimatedTransitDelayChan0
                                                - (1021.0 / pwrConfigSave.SampleRate)
                                                - zoomChannelConfig.TriggerDelaySec;
                            }

                            // A delay shorter than the minimum stops setup with an exception that
                            // gives the 1-based acquisition number.
                            if (acqConfig.PowerAccumulations[0].PwrAccDelay < requiredHoldoff)
                            {
                                StringBuilder errorMsg = new StringBuilder();
                                errorMsg.Append(string.Format("At Acquisition {0}, ", (i + 1).ToString()));
                                errorMsg.Append(string.Format("the Power accumulation delay time ({0:e}s) at #1 is less than the minimum delay time {1:e}s",
                                            acqConfig.PowerAccumulations[0].PwrAccDelay,
                                            requiredHoldoff));
                                throw new Exception(errorMsg.ToString());
                            }

                            // Must run before SetPowerMeasRegisters, which reads the sample, gap
                            // and combined counts written here. recoveryError is passed by ref and
                            // ends as the start time of the last hardware-triggered accumulation.
                            SetPowerTimes(acqConfig, listResult.Acquisitions[i], channel.InputSampleRate, ref recoveryError);

                            // Program the measurement unit for the first power accumulation
                            SetPowerMeasRegisters(receiver, acqConfig, 0);
                        }

                        // Start the receiver with the analog input routed to zoom mode.
                        if (i == 0)
                        {
                            // Only for the first acquisition: the control stream is enabled,
                            // emptied, connected, and waited on until PortDone0. Later
                            // acquisitions keep adding to the same stream.
                            receiver.ControlStream.Enabled = true;
                            receiver.ControlStream.Count = 0;
                            receiver.ControlStream.Connect();
                            receiver.WaitForEvent(ReceiverEvents.PortDone0);  // Wait for Idle send
                        }
                        receiver.WriteUserRegister(1, 1); // PRG STEP 1

                        // Channel synchronisation is armed before Start, so the start is
                        // synchronised across channels.
                        receiver.ArmFeldsparChannelSynchronization();
                        receiver.Start();

                        const int controlStreamTriggerChannel = 1;
                        // The bit mask 1 << 1 = 2 arms Channels[1], the channel used as the
                        // control-stream trigger.
                        receiver.TriggerArm(1 << controlStreamTriggerChannel);  //CHANNEL1 For Arming // PRG STEP 2
                        receiver.WriteUserRegister(1, 2); // PRG STEP 2 Acknowledge

                        if (acqConfig.PowerAccumulations.Length != 0)
                        {

                            // Capture transition retuning corrections for power accumulation mode.
                            if (i > 0 && m_TurnOnTailCompensation)
                            {
                                double newRecoveryError = prevAcqConfig.AcquisitionRecovery;
                                double transientGainTC;
                                if (TailCompensationData(acqConfig, prevAcqConfig, newRecoveryError, out transientGainTC))
                                {
                                    powerChannel.ScalingFactorOn = true;
                                    channel.ScalingFactorOn = true;
                                    double transientScalingTC = Math.Pow(10.0, transientGainTC / (20.0));
                                    powerChannel.ScalingFactor = transientScalingTC;
                                    channel.ScalingFactor = transientScalingTC;
                                    receiver.Apply(); // scaling factor write
                                }
                                else
                                {
                                    powerChannel.ScalingFactorOn = false;
                                    channel.ScalingFactorOn = false;
                                    receiver.Apply(); // scaling factor write
                                }
                            }

                            // Waits for PortDone1 before stepping the gain correction through the
                            // accumulation.
                            receiver.WaitForEvent(ReceiverEvents.PortDone1);

                            if (i > 0 && m_TurnOnTailCompensation)
                            {
                                const double dMEASUREMENT_RESET_DELAY_uSec = 10.0;
                                // Number of 10 µs steps that fit in the first accumulation,
                                // rounded down: 100000 samples at 100 MHz is 1 ms, which gives 100
                                // steps.
                                int maxIterations = (int)Math.Floor((pwrConfigSave.PwrAccSamples / pwrConfigSave.SampleRate) / (dMEASUREMENT_RESET_DELAY_uSec * 1.0E-6));
                                for (int iteration = 0; iteration < maxIterations; iteration++)
                                {
                                    // Each step looks up the compensation 10 µs further into the
                                    // transient, measured from the accumulation delay plus the
                                    // previous recovery.
                                    double newRecoveryError = pwrConfigSave.PwrAccDelay + prevAcqConfig.AcquisitionRecovery + iteration * dMEASUREMENT_RESET_DELAY_uSec * 1E-6;
                                    double transientGain;
                                    if (TailCompensationData(acqConfig, prevAcqConfig, newRecoveryError, out transientGain))
                                    {
                                        double transientScalingTC = Math.Pow(10.0, transientGain / (20.0));
                                        powerChannel.ScalingFactorOn = true;
                                        channel.ScalingFactorOn = true;
                                        powerChannel.ScalingFactor = transientScalingTC;
                                        channel.ScalingFactor = transientScalingTC;

                                        receiver.Apply(); // scaling factor write
                                        // 10000000 × 10 / 1e6 gives 100 timer counts. The cast to
                                        // uint truncates any fraction.
                                        double TimerValTC = (uint)(10000000 * dMEASUREMENT_RESET_DELAY_uSec / 1.0E6);
                                        // Waiting is cleared before the timer is set, so the wait
                                        // ends only when this timer expires and each gain is held
                                        // for one timer period.
                                        receiver.ClearEvents(ReceiverEvents.Waiting);
                                        receiver.SetTimer((uint)TimerValTC);
                                        receiver.WaitForEvent(ReceiverEvents.Waiting);
                                        receiver.Apply(); //Modify Gain Setting
                                    }
                                    else
                                    {
                                        powerChannel.ScalingFactorOn = false;
                                        channel.ScalingFactorOn = false;
                                        receiver.Apply(); // scaling factor write
                                        // The first missing compensation point turns scaling off
                                        // on both channels and ends the stepping.
                                        break;
                                    }
                                }
                            }
                            powerChannel.TriggerSource = ReceiverChannel.TriggerSources.None;
                            // After the first accumulation, Channels[1] has no trigger source and
                            // Channels[0] waits for a single armed trigger.
                            channel.TriggerSource = ReceiverChannel.TriggerSources.SingleArmed;
                        }

                        // Start the sequencer.
                        receiver.WriteUserRegister(1, 3); // PRG STEP 3
                        // Programs accumulations from index 1 onward. Each group that cannot be
                        // combined waits for the one before it to finish.
                        SetupPowerAcc(receiver, acqConfig, listResult.Acquisitions[i], i);

                        // Transit delay of Channels[0], kept with Channels[1]'s for the recovery
                        // check and for the next acquisition.
                        estimatedTransitDelayChan0 = Receiver.EstimateTransitDelay(receiver, CHANNEL0, CHANNEL0);
                        if (i > 0)
                        {
                            // Only later acquisitions are checked. A true result repeats this
                            // acquisition's setup, with the control stream cut back and
                            // recoveryError restored.
                            needCalSetup = CheckRecoveryTime(receiver, acqConfig, prevAcqConfig, estimatedTransitDelayChan0, estimatedTransitDelayChan1, prevEstimatedTransitDelay, prevEstimatedTransitDelayChan1, channel.SampleRate, powerChannel.SampleRate, prevSampleRate, m_PrevFeldsparTapCount, i, zoomChannelConfig.TriggerHoldoff);
                        }
                    } while (needCalSetup == true);

                    receiver.WriteUserRegister(1, 4); // PRG STEP 4

                    // With accumulations, waits for PortOverflow1 before the control stream is
                    // awaited.
                    if (acqConfig.PowerAccumulations.Length != 0)
                    {
                        receiver.WaitForEvent(ReceiverEvents.PortOverflow1);
                    }

                    receiver.WriteUserRegister(1, 5); // PRG STEP 5
                    receiver.WaitForEvent(ReceiverEvents.ControlStreamDone);

                    receiver.WriteUserRegister(1, 6); // PRG STEP 6

                    // Saves Channels[1]'s trigger state once the control stream for this
                    // acquisition is done.
                    receiver.SaveTriggerState(CHANNEL1);

                    receiver.WaitForEvent(ReceiverEvents.PartialProgress);

                    receiver.WriteUserRegister(1, 7); // PRG STEP 7

                    // Register 0 holds the 1-based count of completed acquisitions, and a mark
                    // event follows it.
                    receiver.WriteUserRegister(0, i + 1);

                    receiver.SetMarkEvent();

                    // Save copy parameters
                    prevAcqConfig.copyFrom(acqConfig);
                    m_PrevFeldsparTapCount = Receiver.FeldsparTapCount;
                    prevEstimatedTransitDelay = estimatedTransitDelayChan0;
                    prevEstimatedTransitDelayChan1 = estimatedTransitDelayChan1;
                    prevSampleRate = channel.SampleRate;
                }

                // Step code 30 and a final mark show that the whole list has been programmed.
                receiver.WriteUserRegister(1, 30);
                receiver.SetMarkEvent();
                status = true;
            }
            return status;
        }

        // Checks whether power configs are the same
        override protected bool PowerChannelFilterEquals(
            SacqListSeqPowerAccConfig pwrConfig1,
            SacqListSeqPowerAccConfig pwrConfig2)
        {
            // Filters must share a shape. Two Off filters match whatever their other fields hold,
            // and tap counts must match for all other shapes.
            if (pwrConfig1.ChannelFilterShape != pwrConfig2.ChannelFilterShape)
            {
                return false;
            }
            if (pwrConfig1.ChannelFilterShape == ChannelFilterShapeEnum.Off)
            {
                return true;
            }
            if (pwrConfig1.ChannelFilterTapCount != pwrConfig2.ChannelFilterTapCount)
            {
                return false;
            }
            // Fault-injection filters must match in delay and in every tap up to the tap count, so
            // both tap arrays must be at least that long.
            if (pwrConfig1.ChannelFilterShape == ChannelFilterShapeEnum.FaultInjection)
            {
                if (pwrConfig1.ChannelFilterDelay != pwrConfig2.ChannelFilterDelay)
                {
                    return false;
                }
                for (int i = 0; i < pwrConfig1.ChannelFilterTapCount; i++)
                {
                    if (pwrConfig1.ChannelFilterTaps[i] != pwrConfig2.ChannelFilterTaps[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                // Other shapes are compared on alpha and bandwidth, using exact double equality.
                return ((pwrConfig1.ChannelFilterAlpha == pwrConfig2.ChannelFilterAlpha) &&
                        (pwrConfig1.ChannelFilterBandwidth == pwrConfig2.ChannelFilterBandwidth));
            }
        }

        // ----------------------------------------------------------------
        // Set the power measurement block registers for accumulation mode.
        protected void SetPowerMeasRegisters(
            Receiver              receiver,
            SacqListSeqAcqConfig  acqConfig,
            int                   powerIndex)
        {
            // Get a power acc configuration for this calculation.
            SacqListSeqPowerAccConfig pwrAccConfig = acqConfig.PowerAccumulations[powerIndex];
            // Limits the walk through combined accumulations that starts at powerIndex.
            int numPowerAccumulations = acqConfig.NumPowerAccumulations;

            receiver.RxFpga.Meas0.IShift = 0;
            receiver.RxFpga.Meas0.QShift = 0;
            receiver.RxFpga.Meas0.BlockFill = pwrAccConfig.CombinedInSampleCount - 3;
            receiver.RxFpga.Meas0.Sum = 1;
            receiver.RxFpga.FastCap.Mode = 1;

            // If multi-segment power accumulations
            if (pwrAccConfig.CombinedOutSampleCount > 1)
            {
                // Only a group with more than one output sample needs a sample-select table. A
                // single output sample disables sample selection.
                receiver.RxFpga.Meas0.SampleSelectEnable = 1;
                int useSegmentCount = 0;
                while (true)
                {
                    int chndMeasSamples = pwrAccConfig.PwrAccSamples;
                    // Samples per output use rounded-up division, and the last segment gets what
                    // is left: 300001 samples over 3 outputs gives 100001, 100001 and 99999.
                    int powerRunningAverageCount = (chndMeasSamples + pwrAccConfig.OutSampleCount - 1) / pwrAccConfig.OutSampleCount;
                    for (int i = 0; i < pwrAccConfig.OutSampleCount - 1; i++)
                    {
                        // Each measured segment is stored as SampleSelect(1, 1, length − 5).
                        m_sampleSelect[useSegmentCount++] = new Agilent.CommonBaseband.HWControl.SampleSelect(1, 1, powerRunningAverageCount - 5).ToInt32();
                        chndMeasSamples -= powerRunningAverageCount;
                    }
                    m_sampleSelect[useSegmentCount++] = new Agilent.CommonBaseband.HWControl.SampleSelect(1, 1, chndMeasSamples - 5).ToInt32();

                    // The walk continues through the following accumulations while they are marked
                    // Combine, and stops at the end of the list.
                    powerIndex += 1;
                    if (powerIndex == numPowerAccumulations)
                    {
                        break;
                    }

                    pwrAccConfig = acqConfig.PowerAccumulations[powerIndex];
                    if (!pwrAccConfig.Combine)
                    {
                        break;
                    }
                    // A gap is only entered when it is at least 5 samples, since SetPowerTimes
                    // leaves gaps of either 0 or 5 or more. It is stored as SampleSelect(0, 0, gap
                    // − 5).
                    if (pwrAccConfig.GapCount >= 5)
                    {
                        m_sampleSelect[useSegmentCount++] = new Agilent.CommonBaseband.HWControl.SampleSelect(0, 0, pwrAccConfig.GapCount - 5).ToInt32();
                    }
                }

                // Only the entries filled for this group are sent, and the segment count register
                // holds that number minus one.
                receiver.RxFpga.SetSampleSelect(receiver.ActivePort, 0, new ArraySegment<int>(m_sampleSelect, 0, useSegmentCount), 0);
                receiver.RxFpga.Meas0.SegmentCount = useSegmentCount - 1;
            }
            else
            {
                receiver.RxFpga.Meas0.SampleSelectEnable = 0;
            }

            // The measurement block settings are applied to the active port.
            receiver.RxFpga.Apply(receiver.ActivePort, false);
        }

        // ----------------------------------------------------------------        
        // Fix up power accumulation sample counts and delays.
        protected void SetPowerTimes(
            SacqListSeqAcqConfig acqConfig,
            SacqListSeqAcqResult acqResult,
            double inputSampleRate,
            ref double lastTriggerTime)
        {
            // First, make sample counts > 0 and ensure enough samples to give
            // at least one output sample.
            int numPowerAccumulations = acqConfig.NumPowerAccumulations;
            // Each accumulation gets at least 5 samples, with one output sample per started block
            // of 131072: 131072 samples gives 1 output and 131073 gives 2.
            for (int i = 0; i < numPowerAccumulations; ++i)
            {
                SacqListSeqPowerAccConfig powerConfig = acqConfig.PowerAccumulations[i];
                SacqListSeqPwrAccResult powerResult = acqResult.PwrAccResults[i];

                int pwrSamples = Math.Max(5, (int)Math.Round(powerConfig.PwrAccTime * powerConfig.SampleRate));
                powerConfig.PwrAccSamples = pwrSamples;
                powerConfig.OutSampleCount = ((pwrSamples - 1) >> 17) + 1;
            }

            // Scan for sequences of power accumulations grouped together

            // Prime the loop.
            SacqListSeqPowerAccConfig prevPowerConfig = acqConfig.PowerAccumulations[0];
            SacqListSeqPwrAccResult prevPowerResult = acqResult.PwrAccResults[0];
            int prevPowerIndex = 0;
            prevPowerConfig.GapCount = 0;
            prevPowerConfig.HoldoffCount = 0;
            prevPowerResult.ActualDelay = prevPowerConfig.PwrAccDelay;
            int combinedInLength = prevPowerConfig.PwrAccSamples;
            int combinedOutLength = prevPowerConfig.OutSampleCount;

            // Walks each adjacent pair, deciding whether the later accumulation joins the current
            // group or starts a new one.
            for (int pwrIndex = 0; pwrIndex < numPowerAccumulations - 1; ++pwrIndex)
            {
                prevPowerConfig = acqConfig.PowerAccumulations[pwrIndex];
                SacqListSeqPowerAccConfig curPowerConfig = acqConfig.PowerAccumulations[pwrIndex + 1];
                prevPowerResult = acqResult.PwrAccResults[pwrIndex];
                SacqListSeqPwrAccResult curPowerResult = acqResult.PwrAccResults[pwrIndex + 1];

                double sampleRate = prevPowerConfig.SampleRate;
                double prevPowerTime = prevPowerConfig.PwrAccSamples / sampleRate;

                // See if we can combine with the next one.
                bool canCombine = (sampleRate == curPowerConfig.SampleRate)
                               && PowerChannelFilterEquals(prevPowerConfig, curPowerConfig);

                curPowerConfig.Combine = canCombine;
                int samples = curPowerConfig.PwrAccSamples;

                if (canCombine)
                {
                    // Compute the number of gap samples.
                    int wantedGapCount = (int)Math.Round((curPowerConfig.PwrAccDelay - prevPowerResult.ActualDelay - prevPowerTime) * sampleRate);
                    if (wantedGapCount < 5)
                    {
                        // Gaps under 5 samples snap to 0 or 5: 2 becomes 0 and 3 becomes 5, and
                        // negative values become 0.
                        wantedGapCount = ((double)wantedGapCount >= 2.5) ? 5 : 0;
                    }

                    curPowerConfig.GapCount = wantedGapCount;
                    curPowerConfig.HoldoffCount = 0;

                    // If these channel filter parameters are the same, combine into
                    // the previous accumulation.
                    curPowerConfig.CombinedInSampleCount = 0;
                    curPowerConfig.CombinedOutSampleCount = 0;

                    // Adjust sample counts to try to reduce power measurement recovery times.
                    double gapTime = wantedGapCount / sampleRate;
                    // The actual start follows from the previous actual start, its duration and
                    // the rounded gap. The sample count is only ever shortened, never below 5, so
                    // the accumulation does not run past its requested end.
                    curPowerResult.ActualDelay = prevPowerResult.ActualDelay + prevPowerTime + gapTime;
                    double curTimeEnd = curPowerResult.ActualDelay + (samples / sampleRate);
                    int adjustment = (int)Math.Round((curPowerConfig.PwrAccDelay + curPowerConfig.PwrAccTime - curTimeEnd) * sampleRate);
                    adjustment = Math.Min(0, adjustment);
                    samples = Math.Max(5, samples + adjustment);

                    curPowerConfig.PwrAccSamples = samples;

                    // The group's input length grows by this gap and these samples, and its output
                    // count grows by this accumulation's outputs.
                    combinedInLength += wantedGapCount + samples;
                    combinedOutLength += curPowerConfig.OutSampleCount;
                }
                else
                {
                    // Cannot combine.  Use hardware triggers to time accumulations,
                    // and wait until the current accumulation ends to set up the next.
                    int wantedHoldoffCount = (int)Math.Round((curPowerConfig.PwrAccDelay - lastTriggerTime) * inputSampleRate);
                    curPowerConfig.HoldoffCount = wantedHoldoffCount;
                    curPowerConfig.GapCount = 0;

                    double holdoffTime = ((double)(wantedHoldoffCount)) / inputSampleRate;
                    curPowerResult.ActualDelay = lastTriggerTime + holdoffTime;
                    lastTriggerTime = curPowerResult.ActualDelay;

                    // Enter combined sample counts for previous group.
                    acqConfig.PowerAccumulations[prevPowerIndex].CombinedInSampleCount = combinedInLength;
                    combinedInLength = samples;
                    acqConfig.PowerAccumulations[prevPowerIndex].CombinedOutSampleCount = combinedOutLength;
                    combinedOutLength = curPowerConfig.OutSampleCount;
                    prevPowerIndex = pwrIndex + 1;
                }
            }
            // Writes the totals of the last open group, which the loop never closes.
            acqConfig.PowerAccumulations[prevPowerIndex].CombinedInSampleCount = combinedInLength;
            acqConfig.PowerAccumulations[prevPowerIndex].CombinedOutSampleCount = combinedOutLength;
        }

        // =================================================================================================
        //
        //  P O W E R   C H A N N E L   C O N T R O L
        //
        //  Used during setup and real-time setting of power channel parameters.
        protected override void SetupPowerChannel(
            ReceiverChannel         powerChannel,
            SacqListSeqPowerAccConfig  power)
        {
            // Sets the given channel's sample rate, but the filter is always programmed on
            // CHANNEL0. The delay is half the tap count unless the shape is fault injection.
            powerChannel.SampleRate = power.SampleRate;
            double pwrChannelFilterDelayVal;
            if (power.ChannelFilterShape == ChannelFilterShapeEnum.FaultInjection)
                pwrChannelFilterDelayVal = power.ChannelFilterDelay;
            else
                pwrChannelFilterDelayVal = power.ChannelFilterTapCount / 2;
            m_ReceiverApi.ChannelFilters(CHANNEL0).SetChannelSettings(power.ChannelFilterAlpha,
                                                                      power.ChannelFilterBandwidth,
                                                                      power.ChannelFilterShape,
                                                                      power.ChannelFilterTapCount,
                                                                      Filter.FilterModes.Default,
                                                                      pwrChannelFilterDelayVal,
                                                                      power.ChannelFilterTaps);
            m_ReceiverApi.ApplyChannelFilter(CHANNEL0);
        }


        // =================================================================================================
        // Setting up of power accumulations for listseq.
        protected void SetupPowerAcc(
            Receiver              receiver,
            SacqListSeqAcqConfig  acquisition,
            SacqListSeqAcqResult  acqResult,
            int                   acqIndex)
        {
            // Channels[0] carries the power accumulations. Index 0 was set up in SetupReceiver, so
            // this loop starts at 1.
            ReceiverChannel powerChannel = receiver.Channels[0];

            for (int i = 1; i < acquisition.NumPowerAccumulations; i++)
            {
                // Set estimated recovery time of 0 for corrected data.
                SacqListSeqPowerAccConfig powerConfig = acquisition.PowerAccumulations[i];
                SacqListSeqPowerAccConfig prevPwrConfig = acquisition.PowerAccumulations[i - 1];

                // A combined accumulation runs inside the current group's registers, so only its
                // zero recovery and its start time are checked.
                if (powerConfig.Combine)
                {
                    acqResult.PwrAccResults[i - 1].MinRecovery = 0;
                    double powerLastEndTime = prevPwrConfig.PwrAccDelay + prevPwrConfig.PwrAccTime;
                    CheckPowerAccDelay(powerConfig.PwrAccDelay, powerLastEndTime, acqIndex, i);
                }
                else
                {
                    // wait for the current power accumulation to finish
                    receiver.WaitForEvent(ReceiverEvents.PortOverflow1);

                    // Change channel filter and holdoff for next power acc.
                    powerChannel.TriggerDelay = 0;
                    // Once the previous group has finished, the holdoff for this accumulation is
                    // applied before its filter and rate are changed.
                    powerChannel.TriggerHoldoff = (uint)powerConfig.HoldoffCount;
                    receiver.Apply();
                    SetupPowerChannel(powerChannel, powerConfig);

                    // Turn off gain correction modifications for recovery calculation if on
                    receiver.Channels[1].ScalingFactorOn = false;
                    // Scaling is turned off on both channels so the transit delay estimate below
                    // is not affected by gain correction.
                    powerChannel.ScalingFactorOn = false;
                    receiver.Apply();

                    // Estimate recovery time for this accumulation.
                    // Add small guard band to recovery estimate based on observed variation.
                    int estDelaySamp = (int)(6 + Receiver.EstimateTransitDelay(receiver, CHANNEL0, CHANNEL0));
                    // Recovery is twice the transit delay plus a guard of 6 samples, truncated to
                    // whole samples: 94.7 + 6 gives 100, which is 200 µs at 1 MHz.
                    double estDelay = 2.0 * estDelaySamp / powerConfig.SampleRate;
                    acqResult.PwrAccResults[i - 1].MinRecovery = estDelay;

                    // Check that delay specified is long enough.
                    double powerLastEndTime = prevPwrConfig.PwrAccDelay + prevPwrConfig.PwrAccTime + estDelay;
                    // The requested delay must come after the previous accumulation's end plus the
                    // estimated recovery.
                    CheckPowerAccDelay(powerConfig.PwrAccDelay, powerLastEndTime, acqIndex, i);

                    // Program the measurement block and begin with the next accumulation.
                    SetPowerMeasRegisters(receiver, acquisition, i);
                    // The measurement block is set for the group starting here, then the receiver
                    // is restarted and PortDone1 is awaited before moving on.
                    receiver.Start();
                    receiver.WaitForEvent(ReceiverEvents.PortDone1);
                }
            }
        }
    }
}
