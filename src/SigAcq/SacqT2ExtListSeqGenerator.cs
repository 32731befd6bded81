/*
 * Runs a list-sequence acquisition on a T2 receiver and turns its power-accumulation sums into dB
 * results, either one acquisition at a time or all at once at the end. ArmTrigger starts the
 * control stream, signals that the sequence is prepared, arms the trigger and clears the progress
 * index and overrange flags. FillAcqResult then fills one acquisition's result and advances
 * m_nextResultAcqIndex, and AutoRetrieval fills and reads whatever acquisitions remain from that
 * index. Both hand the raw 64-bit sums to GetPowerAccResult for conversion. SetupReceiver coerces
 * rates and bandwidths in the caller's config before passing it to the extended receiver, and
 * DoneWithHw stops and resets the hardware afterwards.
 */
using System;
using HADS_CS_Support;

namespace HADS.SigAcq
{
    public class SacqT2ExtListSeqGenerator : SacqT2ListSeqGenerator
    {
        /// <summary>
        /// Obtained in Bind with an as cast, so it stays null if the "T2Receiver" hardware is not a
        /// T2ReceiverExt.
        /// </summary>
        protected T2ReceiverExt m_T2ReceiverExt;
        /// <summary>
        /// Index of the first acquisition whose result has not yet been filled. ArmTrigger resets
        /// it to 0 and FillAcqResult advances it. AutoRetrieval uses it as the start of the range
        /// it still has to fill and read.
        /// </summary>
        protected int m_nextResultAcqIndex;

        /// <summary>
        /// Always true for this generator, whose FillAcqResult reads each acquisition's power
        /// results as it goes.
        /// </summary>
        public override bool IsIncrementalPowerUpdatesSupported
        {
            get { return true; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_T2ReceiverExt = hwMgr.GetHardware("T2Receiver") as T2ReceiverExt;

        }
        /// <summary>
        /// Each abort check returns ABORTED before the next hardware step starts.
        /// </summary>
        public override SacqReturnCODE ArmTrigger(Agilent.Physics.AbortHandler abortHandler)
        {
            // Not waiting for completion lets the control stream keep running while the
            // sequence-prepared notice is sent and the trigger is armed.
            m_ControlStreamDma.WaitForCompletion = false;
            m_T2Receiver.StartControlStream(abortHandler, m_ControlStreamDma);
            if (abortHandler.abortRequested())
            {
                return (SacqReturnCODE.sacqReturnABORTED);
            }
            // Called with two null arguments once the control stream has started and before the
            // trigger is armed.
            m_SequencePreparedDelegate(null, null);
            
            if (abortHandler.abortRequested())
            {
                return (SacqReturnCODE.sacqReturnABORTED);
            }
            // Arms for a single trigger. A false return becomes FAILURE and leaves the progress
            // index and overrange flags unchanged from the previous sequence.
            if (!m_ListSeqTrigger.ArmTrigger(m_Config.TriggerConfig, 1, abortHandler))
            {
                return (SacqReturnCODE.sacqReturnFAILURE);
            }
            // Resets the incremental progress and the overall overrange flag for each new arm.
            // Per-acquisition flags are only ORed later, so they are cleared here as well.
            m_nextResultAcqIndex = 0;
            m_Result.ADCOverRange = false;
            for (int acqIndex = 0; acqIndex < m_Result.Acquisitions.Length; ++acqIndex)
            {
                m_Result.Acquisitions[acqIndex].ADCOverRange = false;
            }
            return (SacqReturnCODE.sacqReturnOK);
        }

        /// <summary>
        /// Completes the sequence by filling the metadata of every acquisition FillAcqResult has
        /// not handled, reading their power accumulations in one block, and then waiting on the
        /// hardware. It returns false only if that read is aborted.
        /// </summary>
        public override bool AutoRetrieval(Agilent.Physics.AbortHandler abortHandler)
        {
            m_Result.ActualIFType = ComputeIFType(m_Config);
            double actualSampleRate;
            int color;
            // Starting at m_nextResultAcqIndex skips acquisitions that were already filled. For
            // example, with 4 acquisitions and the index at 2, only acquisitions 2 and 3 are
            // filled here.
            for (int acqIndex = m_nextResultAcqIndex; acqIndex < m_Config.NumAcquisitions; ++acqIndex)
            {
                m_Result.Acquisitions[acqIndex].PreviewOnly = false;
                m_Result.Acquisitions[acqIndex].AcquiredPoints =
                    m_Config.Acquisitions[acqIndex].AcquisitionPoints;
                m_Result.Acquisitions[acqIndex].ActualIFBW = PreviewIfBandwidth(
                    m_Config.Acquisitions[acqIndex].IFBW,
                    1 / m_Config.Acquisitions[acqIndex].SampleRate,
                    m_Config.IfBwType,
                    false,
                    m_Result.ActualIFType,
                    m_Config.ArbitrarySampleRate);
                actualSampleRate = ComputeSampleRate(m_Config.Acquisitions[acqIndex].IFBW,
                    m_Config.Acquisitions[acqIndex].SampleRate, m_Result.ActualIFType);
                // The period is the reciprocal of the coerced rate, so a rate of 2e6 gives 5e-7 s.
                m_Result.Acquisitions[acqIndex].ActualSamplePeriod = 1.0 / actualSampleRate;
                m_Result.Acquisitions[acqIndex].ActualGainCompensation = m_RxGainCompensation[acqIndex];
                for (color = 0; color < m_Config.Acquisitions[acqIndex].NumPowerAccumulations; ++color)
                {
                    m_Result.Acquisitions[acqIndex].PwrAccResults[color].ActualIFBW = PreviewIfBandwidth(
                        m_Config.Acquisitions[acqIndex].PowerAccumulations[color].IFBW,
                        1 / m_Config.Acquisitions[acqIndex].PowerAccumulations[color].SampleRate,
                        m_Config.IfBwType,
                        false,
                        m_Result.ActualIFType,
                        m_Config.ArbitrarySampleRate);
                    actualSampleRate = ComputeSampleRate(
                        m_Config.Acquisitions[acqIndex].PowerAccumulations[color].IFBW,
                        m_Config.Acquisitions[acqIndex].PowerAccumulations[color].SampleRate,
                        m_Result.ActualIFType);
                    m_Result.Acquisitions[acqIndex].PwrAccResults[color].ActualSamplePeriod = 1.0 / actualSampleRate;
                }
            }
            // If every acquisition was already filled, the start index exceeds the end index. The
            // sample total is then 0, and the call returns true without reading any data.
            if (!GetPowerAccResult(m_nextResultAcqIndex, m_Config.NumAcquisitions - 1, abortHandler))
            {
                return false;
            }

            // Loops until user register 1 reads 30 or an abort is requested. Each pass waits for a
            // GetData event with no timeout, which the abort event can interrupt.
            while (!abortHandler.abortRequested() &&
                   m_T2Receiver.ReceiverApi.ReceiverApi.ReadUserRegister(1) != 30)
            {
                bool abortEventCreated = false;
                try
                {
                    // Any exception from the wait is swallowed so the loop simply re-checks. The
                    // finally releases the abort event after every wait.
                    m_T2Receiver.ReceiverApi.ReceiverApi.WaitForEvent(
                        Agilent.CommonBaseband.HWControl.ReceiverEvents.GetData, -1, abortHandler.getAbortEvent(ref abortEventCreated));
                }
                catch (Exception)
                {
                }
                finally
                {
                    abortHandler.releaseAbortEvent();
                }
            }

            return (true);
        }

        /// <summary>
        /// Stops and resets the receiver, shuts down the trigger and flushes flatness compensation.
        /// result is never set false, so this always returns true.
        /// </summary>
        public override bool DoneWithHw()
        {
            bool result = true;
            if (m_T2Receiver != null)
            {
                // Every register write below happens inside one write-overlapped driver port
                // context bound to the control stream DMA.
                using (new DriverPortContext(m_T2Receiver.ReceiverApi.DevicePort, null, m_ControlStreamDma, DriverPortContext.OverlapType.writeOverlap))
                {
                    m_T2Receiver.ReceiverApi.DevicePort.PostAcqCleanup();

                    m_T2Receiver.Stop();
                    // FeldsparTapCount is set on the Receiver type rather than on this instance,
                    // so the value 1024 is not limited to this receiver.
                    Agilent.CommonBaseband.HWControl.Receiver.FeldsparTapCount = 1024;
                    m_T2Receiver.ReceiverApi.ReceiverApi.Channels[0].FifoMode = false;

                    Agilent.CommonBaseband.HWControl.Receiver rcvr = m_T2Receiver.ReceiverApi.ReceiverApi;
                    // These RxFpga controls are cleared in memory here. The Apply below sends them
                    // to hardware only when user register 1 does not read 30.
                    rcvr.RxFpga.Meas0.Sum = 0U;
                    rcvr.RxFpga.Meas0.SampleSelectEnable = 0U;
                    rcvr.RxFpga.FastCap.Mode = 0U;

                    // If the control stream is no longer loaded, we need to propagate the settings
                    if (m_T2Receiver.ReceiverApi.ReceiverApi.ReadUserRegister(1) != 30)
                    {
                        try
                        {
                            m_T2Receiver.ReceiverApi.ReceiverApi.Apply(true);
                        }
                        // ReSharper disable EmptyGeneralCatchClause
                        catch (Exception)
                        // ReSharper restore EmptyGeneralCatchClause
                        {
                            // Nothing to do here--error is ignored, status register will tell code if hardware not properly set for next sweep 
                        }
                    }
                }
            }
            // The null checks let cleanup run even when binding or setup did not complete.
            if (m_ListSeqTrigger != null)
            {
                m_ListSeqTrigger.ShutdownTrigger(m_Config.TriggerConfig);
            }
            if (m_FlatnessSetCompensator != null)
            {
                m_FlatnessSetCompensator.Flush();
            }
            return (result);
        }

        /// <summary>
        /// Fills one acquisition's result as soon as it completes, then reads its power
        /// accumulations, if it has any. If the read is aborted, the index is not advanced, so
        /// AutoRetrieval fills this acquisition again.
        /// </summary>
        protected override SacqReturnCODE FillAcqResult(int acqIndex, Agilent.Physics.AbortHandler abortHandler)
        {
            SacqListSeqAcqResult acqResult = m_Result.Acquisitions[acqIndex];
            SacqListSeqAcqConfig acqConfig = m_Config.Acquisitions[acqIndex];

            m_Result.ActualIFType = ComputeIFType(m_Config);

            acqResult.PreviewOnly = false;
            acqResult.AcquiredPoints = acqConfig.AcquisitionPoints;
            acqResult.ActualIFBW = PreviewIfBandwidth(acqConfig.IFBW, 1 / acqConfig.SampleRate,
                                                      m_Config.IfBwType, false, m_Result.ActualIFType, m_Config.ArbitrarySampleRate);
            acqResult.ActualSamplePeriod = 1.0 /
                                           ComputeSampleRate(acqConfig.IFBW, acqConfig.SampleRate, m_Result.ActualIFType);
            acqResult.ActualGainCompensation = m_RxGainCompensation[acqIndex];

            if (acqConfig.NumPowerAccumulations > 0)
            {
                if (!GetPowerAccResult(acqIndex, acqIndex, abortHandler))
                {
                    return (SacqReturnCODE.sacqReturnABORTED);
                }
            }
            // The index advances even for acquisitions with no power accumulations, so
            // AutoRetrieval does not revisit them.
            m_nextResultAcqIndex = acqIndex + 1;

            return (SacqReturnCODE.sacqReturnOK);
        }

        /// <summary>
        /// Reads the sums for acquisitions startAcqIndex through endAcqIndex inclusive in one
        /// raw-data transfer. It writes one dB value per power accumulation into Signal.DefaultData
        /// and sets the overrange flags. It returns false only when the read is aborted.
        /// </summary>
        protected bool GetPowerAccResult(int startAcqIndex, int endAcqIndex, Agilent.Physics.AbortHandler abortHandler)
        {
            // calculate power accumulations
            int powerAccCount = 0;
            // Totals the output samples so the buffer holds exactly this range. For example,
            // accumulations of 3 and 5 samples give a total of 8.
            for (int acqIndex = startAcqIndex; acqIndex <= endAcqIndex; ++acqIndex)
            {
                SacqListSeqAcqConfig acqConfig = m_Config.Acquisitions[acqIndex];
                for (int paIndex = 0; paIndex < acqConfig.NumPowerAccumulations; ++paIndex)
                {
                    powerAccCount += acqConfig.PowerAccumulations[paIndex].OutSampleCount;
                }
            }
            if (powerAccCount == 0)
            {
                return true;
            }

            // get raw data
            m_rawPowerData = new int[2 * powerAccCount]; // count of int32's for 64bit fixed point integers
            try
            {
                bool abortEventCreated = false;
                using (new DriverPortContext(m_T2Receiver.ReceiverApi.DevicePort, abortHandler))
                {
                    // Reads from offset 0 with no timeout. Only AbortException is caught and
                    // turned into false, and the finally releases the abort event either way.
                    m_T2Receiver.ReceiverApi.ReceiverApi.GetRawData(0, new ArraySegment<int>(m_rawPowerData), -1, abortHandler.getAbortEvent(ref abortEventCreated));
                }
            }
            catch (Agilent.CommonBaseband.HWControl.AbortException)
            {
                return (false);
            }
            finally
            {
                abortHandler.releaseAbortEvent();
            }

            // put raw data into the result
            int rawDataOffset = 0;
            int resultChannelOffset = 0;
            // DefaultData holds one entry per power accumulation, in order, across all
            // acquisitions. Writing therefore starts after the accumulations of earlier
            // acquisitions: if those have 2 and 3, writing starts at index 5.
            for (int acqIndex = 0; acqIndex < startAcqIndex; ++acqIndex)
            {
                resultChannelOffset += m_Config.Acquisitions[acqIndex].NumPowerAccumulations;
            }
            // Each int64 bin is represented as two int32s and represents a fixed point
            // integer with sixteen bits after the binary point
            // Further, this sum is over many samples, so it has to be scaled by
            // the number of samples to get the mean
            double powerAccDataScaleFactor = (1 << 16) * Agilent.CommonBaseband.HWControl.ReceiverChannel.GetDataScaleFactor(Agilent.CommonBaseband.HWControl.ReceiverChannel.DataTypes.PowerAccumulation);

            for (int acqIndex = startAcqIndex; acqIndex <= endAcqIndex; ++acqIndex)
            {
                SacqListSeqAcqConfig acqConfig = m_Config.Acquisitions[acqIndex];
                for (int paIndex = 0; paIndex < acqConfig.NumPowerAccumulations; ++paIndex)
                {
                    SacqListSeqPowerAccConfig paConfig = acqConfig.PowerAccumulations[paIndex];
                    double dataAccum = 0;
                    bool pa_ADCOverRange = false;
                    for (int sampleIndex = 0; sampleIndex < paConfig.OutSampleCount; ++sampleIndex)
                    {
                        // The low word is cast to UInt32 first so that a negative int does not
                        // sign-extend over the high word. For example, a low word of -1 and a high
                        // word of 1 give 0x1FFFFFFFF.
                        UInt64 rawSample = (UInt32)m_rawPowerData[rawDataOffset] |
                                           (((UInt64)m_rawPowerData[rawDataOffset + 1]) << 32);
                        rawDataOffset += 2;

                        dataAccum += (rawSample * powerAccDataScaleFactor);
                        // Bit 0 of each raw sum is read as the overrange flag. A set bit in any
                        // one sample marks the whole accumulation as overranged.
                        pa_ADCOverRange |= ((rawSample & 0x1) != 0);
                    }
                    // Dividing by PwrAccSamples turns the scaled sum into a mean. A mean of 0
                    // makes Log10 return negative infinity.
                    dataAccum /= paConfig.PwrAccSamples;
                    // Converts the mean to dB, adding a fixed 10 and the acquisition's receiver
                    // gain compensation. For example, a mean of 0.001 with 2 dB compensation gives
                    // -30 + 10 + 2 = -18.
                    double data = 10 * Math.Log10(dataAccum) + 10 + m_RxGainCompensationInDB[acqIndex];
                    m_Result.Signal.DefaultData[resultChannelOffset] = data;
                    ++resultChannelOffset;
                    m_Result.Acquisitions[acqIndex].PwrAccResults[paIndex].ADCOverRange = pa_ADCOverRange;
                    // Overrange is ORed upward into the acquisition and overall flags, which is
                    // why ArmTrigger clears them before each sequence.
                    m_Result.Acquisitions[acqIndex].ADCOverRange |= pa_ADCOverRange;
                    m_Result.ADCOverRange |= pa_ADCOverRange;
                }
            }
            return (true);
        }

        /// <summary>
        /// Returns false when DMA or the capture, DIF source or ADC select lines are missing or
        /// unbound. Lines checked earlier may already have been written by then. Otherwise it picks
        /// the IF path, coerces rates and bandwidths in place, routes the external trigger and
        /// returns the extended receiver's setup result.
        /// </summary>
        protected override bool SetupReceiver(SacqListSeqConfig listSeqConfig,
                                              SacqListSeqResult listSeqResult,
                                              Agilent.Physics.AbortHandler abortHandler)
        {
            // setup the configurations/controls that are the same as regular CW acq
            // note that the CW receiveconfig is used so that it can be re-evaluated at any time
            // by code that has SacqReceiverConfig and not SacqListSeqConfig,
            // in particular the TOI process

            listSeqConfig.SetBaseFromAcquisition(0);
            // Copied after SetBaseFromAcquisition(0), so the receiver config reflects acquisition
            // 0.
            m_ReceiverConfig.copyFrom(listSeqConfig);
            if (null == m_DmaDriver)
            {
                return false;
            }
            m_DmaDriver.CaptureEnable = false;
            if (null == ml_CaptureMemorySelect || !ml_CaptureMemorySelect.Bound)
            {
                return false;
            }
            // Tell rxFPGA to use DMA to get samples
            ml_CaptureMemorySelect.Set(1);
            if (null == ml_DifSourceSelect || !ml_DifSourceSelect.Bound)
            {
                return false;
            }
            ml_DifSourceSelect.Set(0);
            if (null == ml_AdcSelect || !ml_AdcSelect.Bound)
            {
                return false;
            }

            listSeqConfig.IFType = ComputeIFType(listSeqConfig);
            // Wide IF uses ADC 1 and the wide IF frequency on both receiver channels. Narrow IF
            // uses ADC 0 and the low-bandwidth frequency. Each path has its own frequency-response
            // compensator, applied only when present.
            if (listSeqConfig.IFType == Agilent.Physics.IFTypes.Wide)
            {
                m_ReceiverConfig.IFType = Agilent.Physics.IFTypes.Wide;
                m_ReceiverConfig.ReceiverChannelConfigArray[1].CenterFrequency =
                        m_T2Receiver.WideBandwidthIfFrequency;
                m_ReceiverConfig.ReceiverChannelConfigArray[0].CenterFrequency =
                        m_T2Receiver.WideBandwidthIfFrequency;
                ml_AdcSelect.Set(1);
                if (m_DIF40FreqRespCompensator != null)
                {
                    m_DIF40FreqRespCompensator.DoFreqRespCompensation(false);
                }
            }
            else
            {
                m_ReceiverConfig.IFType = Agilent.Physics.IFTypes.Narrow;
                m_ReceiverConfig.ReceiverChannelConfigArray[1].CenterFrequency =
                        m_T2Receiver.LowBandwidthIfFrequency;
                m_ReceiverConfig.ReceiverChannelConfigArray[0].CenterFrequency =
                        m_T2Receiver.LowBandwidthIfFrequency;
                ml_AdcSelect.Set(0);
                if (m_DIF25FreqRespCompensator != null)
                {
                    m_DIF25FreqRespCompensator.DoFreqRespCompensation(false);
                }
            }

            // Also bounded by the array length, so a NumAcquisitions larger than the array does
            // not index past its end.
            int numAcqs = Math.Min(listSeqConfig.NumAcquisitions, listSeqConfig.Acquisitions.Length);
            for (int acqIndex = 0; acqIndex < numAcqs; ++acqIndex)
            {
                SacqListSeqAcqConfig acqConfig = listSeqConfig.Acquisitions[acqIndex];
                // The sample rate is coerced first, and the IF bandwidth is then previewed against
                // the coerced period. Both values are written back into the caller's config.
                acqConfig.SampleRate = ComputeSampleRate(acqConfig.IFBW, acqConfig.SampleRate,
                                                         listSeqConfig.IFType);
                acqConfig.IFBW = PreviewIfBandwidth(acqConfig.IFBW, 1 / acqConfig.SampleRate,
                                                    listSeqConfig.IfBwType, false, listSeqConfig.IFType, listSeqConfig.ArbitrarySampleRate);
                int numPwrAccs = Math.Min(acqConfig.NumPowerAccumulations, acqConfig.PowerAccumulations.Length);
                for (int paIndex = 0; paIndex < numPwrAccs; ++paIndex)
                {
                    SacqListSeqPowerAccConfig paConfig = acqConfig.PowerAccumulations[paIndex];
                    paConfig.SampleRate = ComputeSampleRate(paConfig.IFBW, paConfig.SampleRate,
                                                            listSeqConfig.IFType);
                    paConfig.IFBW = PreviewIfBandwidth(paConfig.IFBW, 1 / paConfig.SampleRate,
                                                       listSeqConfig.IfBwType, false, listSeqConfig.IFType, listSeqConfig.ArbitrarySampleRate);
                }
            }

            m_ListSeqTrigger.SetupRxExtTrigRoute(listSeqConfig);
            bool setupOK = m_T2ReceiverExt.SetupReceiver(m_ReceiverConfig, listSeqConfig, listSeqResult,
                                                         m_RxGainCompensation, m_AmpErrorsIfbwGain, 
                                                         m_FlatnessSetCompensator.FlatnessSet,
                                                         abortHandler);
            // The trigger config is taken from acquisition 0 only. It is copied after receiver
            // setup, and it is the config ArmTrigger and DoneWithHw pass to the trigger.
            m_Config.TriggerConfig.copyFrom(listSeqConfig.Acquisitions[0].TriggerConfig);

            return (setupOK);
        }

    }
}
