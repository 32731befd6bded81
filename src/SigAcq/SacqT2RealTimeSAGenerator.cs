using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;
using System;
using System.Linq;
using Agilent.Physics.Timing;
using Agilent.Physics.Logging;


namespace HADS.SigAcq
{
	/// <summary>
	/// T2 specific class to abstract the getting of data and retrieving it from T2 hardware
	/// </summary>
	public class SacqT2RealTimeSAGenerator : SacqT2IQGenerator
	{
		// Configuration for hardware use on this acquistion
		private SacqRealTimeSAConfig m_RealTimeSAConfig;
		// Within the result, the signals are kept and the data retrieved from the hardware is cached
		private SacqRealTimeSAResult m_RealTimeSAResult;

		// keep track of which FFT (and therefore Histogram) buffer in use
		private int m_WhichFFTBuffer;

		/// <summary>
		/// Provide generic access to the RealTimeSAConfig
		/// </summary>
		protected override SacqIQConfig IQConfig { get { return m_RealTimeSAConfig; } }
		/// <summary>
		/// Provide generic access to the SacqRealTimeSAResult
		/// </summary>
		protected override SacqIQResult IQResult { get { return m_RealTimeSAResult; } }

		/// <summary>
		/// Any local initialization overrides
		/// </summary>
		public override void Init()
		{

		}

		/// <summary>
		/// Determine if this generator supports the requested acquisition type
		/// </summary>
        /// <param name="config">Requested acquisition configuration</param>
        /// <returns>True if supported</returns>
		public override bool SupportedAcquisition(SacqBaseConfig config)
		{
            // Only real-time SA requests are taken, and only with a narrow or arbitrary IF path;
            // any other IF type falls through to false.
            if (config.SacqReqType == SacqReqTypes.RealTimeSAAcq)
            {
                if ((config.IFType == IFTypes.Narrow) || (config.IFType == IFTypes.Arbitrary))
                {
                    return (true);
                }
            }

            return (false);
		}


		/// <summary>
		/// Final configuration tasks before trigger armed
		/// </summary>
		/// <param name="abortHandler">To allow the overall process to be aborted</param>
		/// <returns>True if successful in completing, false if not</returns>
		public override bool LateConfigure(AbortHandler abortHandler)
		{
			
			return base.LateConfigure(abortHandler);
		}

		/// <summary>
		/// Set everything up for next trigger and verify trigger in this case
		/// </summary>
		/// <param name="abortHandler">To allow the overall process to be aborted</param>
		/// <param name="loopCount">Number of the acquisition within the series</param>
		/// <returns>Return code of the trigger verification</returns>
		public override SacqReturnCODE VerifyNextTrigger(AbortHandler abortHandler, int loopCount)
		{
            SacqReturnCODE rc = SacqReturnCODE.sacqReturnOK;

			bool devIsDead = false;
			// The first acquisition of a series only verifies the trigger armed during setup, and
			// its result is the one returned.
			if (loopCount == 0)
			{
				// This first-loop verification result reaches the caller; on later loops the
				// re-arm verification result is returned instead.
				rc = VerifyTrigger(abortHandler);
			}
			else
			{
				// Stop the A/D itself, the Dif40
				m_T2Receiver.ReceiverApi.ReceiverApi.Stop();
				// Wait for the event that says the FPGA has reset the A/D, the Dif40 to its IDLE state
                m_T2Receiver.ReceiverApi.ReceiverApi.WaitForEvent(ReceiverEvents.ADState_IDLE, -1, abortHandler.getAbortEvent(ref devIsDead));
				// Ask the TTL output to be pulsed
				m_T2Receiver.ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x000A); //This is supposed to cause TTL IO to send a pulse.


				// Then the trigger could be re-armed. This seems redundant, but should work
				SetupTrigger(abortHandler);
				// The re-arm sequence runs only after the A/D has reached IDLE, so setup, arm and
				// verify act on a stopped converter.
				ArmTrigger(abortHandler);
				rc = VerifyTrigger(abortHandler);

			}
			// On later loops this is the re-arm verification result, so a failed re-arm is reported here.
			return rc;
		}


		/// <summary>
		/// Forward grabbing of data from the device to the IQcommand processing
		/// </summary>
		/// <param name="abortHandler">A handler to allow an abort of this asynchronous call</param>
		/// <returns>Success (true) or failure (false)</returns>
		public override bool AutoRetrieval(AbortHandler abortHandler)
		{
			bool rc = true;

			bool devIsDead = false;

			if (IQConfig != null && IQResult != null && m_T2Receiver != null)
			{

				try
				{
					// Determine which FFT buffer to read
					m_WhichFFTBuffer = (m_WhichFFTBuffer + 1) % 2;
					
					// The swap blocks on the abort event, which is why the release in the finally
					// block must follow even when the swap throws.
					int fftCounts = m_T2Receiver.ReceiverApi.ReceiverApi.SwapRTSABuffers2(m_WhichFFTBuffer, abortHandler.getAbortEvent(ref devIsDead));

					int chanCount;
					ReceiverChannel.DataTypes dataType;
					int samplesPerBuffer, numBuffers;
					((ReceiverSettings)m_T2Receiver.ReceiverApi.ReceiverApi).Channels[0].GetDataInfo(out chanCount, out dataType, out samplesPerBuffer, out numBuffers);
					// The count comes from the swap itself, so it refers to the buffer that was
					// just swapped out.
					m_RealTimeSAResult.HistogramFFTCounts = fftCounts;

				}
				finally
				{
					// Always release the event associated with AutoRetrieval abortability once its of no more use otherwise
					abortHandler.releaseAbortEvent();
				}

				// Now cache the data right away because the hardware resources are needed for what is likely
				// next - ie acquiring the next buffer of data
				rc = m_T2Receiver.GetData(1, m_RealTimeSAResult.HistogramSignal.NumberOfPoints, m_RealTimeSAResult, false, m_RxGainCompensation, abortHandler);
				// And the overflow histogram
				rc &= m_T2Receiver.GetData(0, m_RealTimeSAResult.OverflowHistogramSignal.NumberOfPoints, m_RealTimeSAResult, true, m_RxGainCompensation, abortHandler);

				// Set after both reads so that the result carries the compensation that was
				// actually applied to its data.
				IQResult.ReceiverGainCompensation = m_RxGainCompensation;

				// Determine FPGA Status
				// Read hardware status register
				m_T2Receiver.ReceiverApi.ReceiverApi.RxFpga.Status.Read();

				// Interpret status information
				// Indicates that the data is not entirely accurate since FFT data could have been lost, so should not peak away too surely
				m_RealTimeSAResult.FFTFifoOverflow = (m_T2Receiver.ReceiverApi.ReceiverApi.RxFpga.Status.FFTFifoOverflow != 0);

				// This value is overwritten at once by the previewed bandwidth on the next line;
				// only the previewed value is kept.
				IQResult.ActualIFBW = IQConfig.IfBw;
				IQResult.ActualIFBW = PreviewIfBandwidth(IQConfig.IfBw, IQConfig.SampleTime, IQConfig.IfBwType, IQConfig.IfWideMax, IQConfig.IFType, IQConfig.ArbitrarySampleRate);
				IQResult.ActualIFType = IQConfig.IFType;

				// Real-time SA data is a histogram rather than a time record, so trigger delay and
				// interpolation corrections are zeroed.
				IQResult.TriggerDelayRemainderInSecs = 0.0;
				IQResult.TriggerInterpTimeInSecs = 0.0;

			}

			return (rc);
		}


		/// <summary>
		/// What to do at the end of this series of acquisitions
		/// </summary>
		/// <returns>boolean describing the overall success of this function</returns>
		public override bool DoneWithHw()
		{
			// Allows the stop request up to 2.0 seconds before the wait handle gives up.
			DelayWaitHandle overallWHandle = new DelayWaitHandle(false, 2.0);
			// Tell the hardware to stop generating ffts
			m_T2Receiver.ReceiverApi.ReceiverApi.StopRTSA(overallWHandle);

			// And reset no matter what hardware wants us to do
			if (m_RealTimeSAResult != null)
			{
				// Wraps the existing histogram storage so that the drain read writes into the
				// result's own buffer without allocating a new one.
				ArraySegment<int> histData = new ArraySegment<int>((int[])m_RealTimeSAResult.HistogramSignal.Data.Buffer, m_RealTimeSAResult.HistogramSignal.Data.Offset, m_RealTimeSAResult.HistogramSignal.Data.Length);
				// Drains channel 1, with a 2000 timeout, so that no stale histogram data is left
				// in the hardware before the base class releases it.
				m_T2Receiver.ReceiverApi.ReceiverApi.GetRawData(1, histData, 2000, null);
			}

			// Let the base class also take care of releasing 
			base.DoneWithHw(); 
			return (true);
		}


		/// <summary>
		/// Specific type for config is required for virtualized functions
		/// </summary>
		/// <param name="configIn">Config object to set into the child class</param>
		protected override void SetConfig(SacqBaseConfig configIn)
		{
			m_RealTimeSAConfig = (SacqRealTimeSAConfig)configIn;
		}

		/// <summary>
		/// Specific type for result is required for virtualized functions
		/// </summary>
		/// <param name="resultIn">Generic param for Result</param>
		protected override void SetResult(SacqBaseResult resultIn)
		{
			m_RealTimeSAResult = (SacqRealTimeSAResult)resultIn;
		}

		/// <summary>
		/// Method for setting up the T2 specific implementation required hardware control.
		/// </summary>
		/// <param name="iqConfig">Configuration requested for this aquistion</param>
		/// <param name="iqResult">Generic result used to describe the characteristics observed / achieved</param>
		/// <returns>Success - boolean</returns>
		protected override bool SetupReceiver(SacqIQConfig iqConfig, SacqIQResult iqResult)
		{
			// Reset here so that every new series starts with the same buffer alternation,
			// beginning with buffer 1.
			m_WhichFFTBuffer = 0;

			bool rc = true;
			SacqReceiverConfig recvConfig = PrepareReceiver(iqConfig);
			if (recvConfig != null && m_T2Receiver != null)
			{
				// For RTSA case, only have to call receiver setup setup once, so no repeated setups for the synchronized case
				recvConfig.SynchUpReceiver = false;

				// Call T2 Receiver to manage setup
				rc = m_T2Receiver.SetupReceiver(recvConfig, m_RealTimeSAConfig);

				// Set the actual bit packed needed
				iqResult.BitPacking32Bits = m_T2Receiver.BitPacking32Bits(recvConfig, 0);
			}
			else
			{
				// A failed receiver preparation or a missing receiver leaves BitPacking32Bits
				// unset.
				rc = false;
			}

			return (rc);
		}

	}
}
