/*
 * Acquires EMC time-domain spectra from the receiver's SA input channel over the DIF40 path and
 * turns them into per-detector level traces in dB. Plain IQ requests fall through to the base
 * generator. An EMC request depends on a set order of calls. Init fills the FFT-size bin tables,
 * SetConfig and SetResult store the typed config and result, and EarlyConfigure sizes the cached
 * raw buffer. SetupReceiver then sets the sample rate and block size and computes the IF flatness
 * correction. Finally AutoRetrieval de-interleaves, shifts, converts to dB, compensates,
 * interpolates and clamps the captured data in the result's signal buffers, and DoneWithHw marks
 * the sweep completed.
 */
using System;
using System.Linq;

using Agilent.Physics;
using Agilent.Physics.BasicMath;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;

using Agilent.SAPhysics.DSPSignal;
using Agilent.Physics.SRH;
using Agilent.Physics.DataTypes;

namespace HADS.SigAcq
{
	/// <summary>
	/// The EMC path is used when the stored config is a SacqEMCTimeDomainConfig. Otherwise each
	/// override hands plain IQ work to the base class.
	/// </summary>
	public class SacqT2EMCTimeDomainGenerator : SacqT2IQGenerator
	{
        /// <summary>
        /// The member order is the index into the bin tables filled in Init: FFTSize1024 is 0 and
        /// reads 103/921, and FFTSize32 is 5 and reads 4/28. Reordering the members changes which
        /// table entry each size gets.
        /// </summary>
        private enum EmcTimeDomainSupportedFFTSize
        {
            FFTSize1024,
            FFTSize512,
            FFTSize256,
            FFTSize128,
            FFTSize64,
            FFTSize32
        }

        private const int sm_DefaultBufferSize = 4096;
        /// <summary>The receiver channel of the SA input, whose sample rate the EMC block takes.</summary>
        private const int SA_IN_COUPLING_CH = 0;

		#region Private Member Variables

        /// <summary>
        /// Set by SetConfig. While it is non-null, IQConfig, EarlyConfigure, SetupReceiver and the
        /// compensator properties take the EMC path.
        /// </summary>
        private SacqEMCTimeDomainConfig m_EMCTimeDomainConfig = null;
        /// <summary>
        /// Set by SetResult. Its Signals hold one trace buffer per detector, which AutoRetrieval
        /// rewrites in place, and IfFlatnessCorrectionSignal receives the flatness table.
        /// </summary>
        private SacqEMCTimeDomainResult m_EMCTimeDomainResult = null;
        private SegmentedMemoryPool<double> m_DataSegmentedMemoryPool = null;
        /// <summary>
        /// Recreated in each EMC EarlyConfigure. GetData fills it with all detectors' samples
        /// interleaved.
        /// </summary>
        private IQSignal m_CachedRawData = null;
        /// <summary>
        /// Looked up by name in Bind with 'as', so it is null when no hardware of that type is
        /// registered.
        /// </summary>
        private RFPreselector m_rfPreselector;
        private RFPreselFreqRespCompensator m_RFPreselFreqRespCompensator;

		#endregion

		#region Public methods

		/// <summary>
		/// The pool must exist before EarlyConfigure builds m_CachedRawData on it.
		/// </summary>
		public SacqT2EMCTimeDomainGenerator()
		{
            m_DataSegmentedMemoryPool = new SegmentedMemoryPool<double>(MemoryManager.ArrayManagerDouble);
		}

        /// <summary>
        /// The base binding runs first, then the preselector and its compensator are fetched by
        /// name.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            m_rfPreselector = hwMgr.GetHardware("RFPreselector") as RFPreselector;
            m_RFPreselFreqRespCompensator = hwMgr.GetHardware("RFPreselFreqRespCompensator") as RFPreselFreqRespCompensator;
        }

		/// <summary>
		/// The request is registered under DIF40 only when the B40 or DP2 option is present (see
		/// AddSupportedRequest). The null checks let Init run without a receiver or compensators.
		/// </summary>
		public override void Init()
		{
			AddSupportedRequest("EMCTimeDomain");

			if (m_T2Receiver != null && m_T2Receiver.ReceiverApi != null)   // NULL checks added for Genesys build proofing.
			{
				m_T2Receiver.ReceiverApi.FlatBandwidth = sm_MaxIFBW_DIF40;
			}
			if (m_DIF25RFtoIFCompensator != null)
			{
				m_DIF25RFtoIFCompensator.FlatBandwidth = sm_MaxIFBW_DIF25;
			}

			if (m_DIF40RFtoIFCompensator != null)
			{
				m_DIF40RFtoIFCompensator.FlatBandwidth = sm_MaxIFBW_DIF40;
			}

            // Both tables are indexed by (int)EmcTimeDomainSupportedFFTSize. For example, FFT size
            // 256 maps to index 2, which gives start 26 and stop 230 for
            // ComputeUsableFftPositions.
            m_startFrequencyBinPerFFTSizeTable = new int[] { 103, 51, 26, 13, 7, 4 };
            m_stopFrequencyBinPerFFTSizeTable = new int[] { 921, 461, 230, 115, 57, 28 };
		}

		/// <summary>
		/// Only EMC time-domain requests qualify, and only when the IF type is neither DIF25 nor
		/// DIF400. A plain IQAcq request returns false here.
		/// </summary>
		public override bool SupportedAcquisition(SacqBaseConfig config)
		{
			if (config.SacqReqType == SacqReqTypes.EMCTimeDomainAcq &&
                config.IFType != Agilent.Physics.IFTypes.DIF25 && config.IFType != Agilent.Physics.IFTypes.DIF400)
				return true;

			return false;
		}

		/// <summary>
		/// m_EMCTimeDomainConfig comes from an earlier SetConfig. When it is null or the request is
		/// not EMC, the cached buffer is left as it was.
		/// </summary>
		public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
		{
			bool success = base.EarlyConfigure(config, result);

            if (m_EMCTimeDomainConfig != null && 
                config.SacqReqType == SacqReqTypes.EMCTimeDomainAcq)
            {
                m_CachedRawData = new IQSignal(m_DataSegmentedMemoryPool);
                // This is half of the FFTSize*NumberOfIteration*MaxNumDetectors doubles that
                // AutoRetrieval reads. It matches the block size SetupReceiver requests for the
                // same channel.
                int size = SacqEMCTimeDomainConfig.MaxNumDetectors
                  * m_EMCTimeDomainConfig.FFTSize
                  * m_EMCTimeDomainConfig.NumberOfIteration / 2;

                m_CachedRawData.Resize(size);
            }

			return success;
		}

        /// <summary>
        /// Channel 0's flatness and phase tables are emptied and re-applied before the base
        /// configure runs. The EMC path applies its own RF and IF corrections in AutoRetrieval and
        /// SetupReceiver.
        /// </summary>
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            m_T2Receiver.ReceiverApi.CurrentReceiverFlatnessSet.FlatnessData[0].Clear();
            m_T2Receiver.ReceiverApi.CurrentReceiverFlatnessSet.PhaseData[0].Clear();
            m_T2Receiver.ReceiverApi.CorrectionFilterStale = true;
            m_T2Receiver.ReceiverApi.ApplyFlatness(0, false);         

            return base.LateConfigure(abortHandler);
        }

		/// <summary>
		/// The IF bandwidth gain error is measured only when corrections are on and an alignment
		/// object exists, and never for DIF40. Any exception is reported as false instead of being
		/// thrown.
		/// </summary>
		public override bool PreAlign(AbortHandler abortHandler)
		{
			bool retVal = true;
			if (IQConfig.UseCorrections && m_IfBwAlignment != null)
			{
				try
				{
					if (IQConfig.IFType != Agilent.Physics.IFTypes.DIF40)
					{
						m_AmpErrorsIfbwGain = m_IfBwAlignment.getGainError(this, abortHandler, true);
					}
				}
				catch (System.Exception)
				{
					retVal = false;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns true without doing anything when the config, result or receiver is missing. An
		/// IQAcq request uses the base retrieval. Any other request runs the EMC pipeline in this
		/// order: fetch, de-interleave, half-swap, dB conversion with RF compensation, optional
		/// peak compensation, parabolic interpolation, then noise-floor clamp.
		/// </summary>
		public override bool AutoRetrieval(AbortHandler abortHandler)
		{
			bool success = true;
			if (IQConfig != null && IQResult != null && m_T2Receiver != null)
			{
				if (IQConfig.SacqReqType == SacqReqTypes.IQAcq)
				{
					success = base.AutoRetrieval(abortHandler);
				}
				else
				{
                    int maxDetectors = SacqEMCTimeDomainConfig.MaxNumDetectors;
                    int numDetectors = m_EMCTimeDomainConfig.NumDetectors;
                    int fftSize = m_EMCTimeDomainConfig.FFTSize;
                    int numberOfBinsPerRBW = m_EMCTimeDomainConfig.NumberOfBinsPerRBW;
                    double rbw = m_EMCTimeDomainConfig.RBW;
                    int numberOfIteration = m_EMCTimeDomainConfig.NumberOfIteration;      

					// The channel result wraps the cached raw signal, so GetData writes straight
					// into m_CachedRawData.
					SacqReceiverChannelResult receiverChanRes = new SacqReceiverChannelResult();
					receiverChanRes.ReceiverSignal = m_CachedRawData;
                    if (m_T2Receiver.CurrentConfig != null) // NULL check added for Genesys build proofing.
                    {
                        m_T2Receiver.CurrentConfig.ReceiverChannelConfigArray[SA_IN_COUPLING_CH].GainCompensation = 1.000;//set to 1.0 to avoid gain compensation since EMC has its own compensation
                    }

                     double[] rfCompensators =  new double[fftSize];
                    // The getter's array replaces the one just allocated. It is indexed by
                    // position within an FFT frame below, so it needs at least fftSize entries.
                    rfCompensators = m_EMCTimeDomainConfig.RFCompensationGetter(RFtoIFCompensator, IfFreqRespCompensator);
					// The steps below run whatever GetData returns; success is only passed back to
					// the caller.
					success = m_T2Receiver.GetData(SA_IN_COUPLING_CH, receiverChanRes, abortHandler);

                    // extract the packed data into seperate buffers
                    double[] rawData = (double[])m_CachedRawData.Data.Buffer;
                    int rawDataOffset = m_CachedRawData.Data.Offset;
                    // Raw samples are interleaved with a stride of MaxNumDetectors and detector
                    // det sits at offset det. With a stride of 4, sample 3 of detector 2 is read
                    // from rawDataOffset + 14. Each value is scaled by that detector's gain
                    // factor.
                    for (int det=0;det<m_EMCTimeDomainResult.Signals.Length ;det++)
                    {
                        double[] emcTimeDomainData = (double[])m_EMCTimeDomainResult.Signals[det].Data.Buffer;
                        int emcTimeDomainDataOffset = m_EMCTimeDomainResult.Signals[det].Data.Offset;
                        double detectorGainCal = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.DetectorScaleFactors[det];
                        int currentDetector = rawDataOffset + det;
                        // Each detector trace receives fftSize*numberOfIteration values, one frame
                        // of fftSize per iteration.
                        for (int i=0; i < fftSize * numberOfIteration; i++)
                        {
                            emcTimeDomainData[i + emcTimeDomainDataOffset] = detectorGainCal * rawData[i * maxDetectors + currentDetector]; //interlacing the data
                        }
                    }          

                    // normalize the numbers based on what we know about the data.
                    double num = 0;
                    int halfSize = fftSize / 2;

                    // Each FFT frame has its two halves swapped, the same reordering as an FFT
                    // shift. A frame [a b c d e f g h] becomes [e f g h a b c d]. The supported
                    // sizes are all even, so no element is left over.
                    for (int iteration=0; iteration< m_EMCTimeDomainResult.Signals.Length; iteration++)
                    {
                        double[] data = (double[])m_EMCTimeDomainResult.Signals[iteration].Data.Buffer;
                        int dataOffset = m_EMCTimeDomainResult.Signals[iteration].Data.Offset;

                        for (int j = 0; j < numberOfIteration; j++)
                        {
                            for (int i = 0; i < halfSize; i++)
                            {
                                num = data[dataOffset + i + j * fftSize];
                                data[dataOffset + i + j * fftSize] = data[dataOffset + halfSize + i + j * fftSize];
                                data[dataOffset + halfSize + i + j * fftSize] = num;
                            }
                        }
                    }
                    double sum = 0;
                    double sum2 = 0;
                    // The floor is raised by 10*log10(rbw) only for rbw between 1 and 1e7. For
                    // example, rbw 10e3 gives -174 + 40 = -134. Any other rbw leaves -174.
                    double noiseFloor = -174;
                    double MaxFrequency = 1E7;
                    int mod;
                    if (rbw >= 1 && rbw <=MaxFrequency)
                    {
                        noiseFloor = noiseFloor + 10 * System.Math.Log10(rbw);
                    }
                    // Each value v becomes 10*log10(v*v) + 10, which equals 20*log10(|v|) + 10.
                    // For example, v = 0.1 gives -10. A zero value cannot take a logarithm, so it
                    // becomes the noise floor. Both cases then get the RF compensation for their
                    // bin within the frame.
                    for (int iteration = 0; iteration < m_EMCTimeDomainResult.Signals.Length; iteration++)
                    {
                        double[] data = (double[])m_EMCTimeDomainResult.Signals[iteration].Data.Buffer;
                        int dataOffset = m_EMCTimeDomainResult.Signals[iteration].Data.Offset;

                        for (int i = 0; i < fftSize * numberOfIteration; i++)
                        {
                            sum = data[dataOffset + i];
                            if (sum != 0)
                            {
                                sum2 = 10 * System.Math.Log10(sum*sum) + 10;
                            }
                            else
                            {
                                sum2 = noiseFloor;
                            }
                             // mod is the bin within the frame. For example, i = 1030 with fftSize
                             // 1024 gives mod 6.
                             System.Math.DivRem(i, fftSize, out mod);
                            data[dataOffset + i] = sum2 + rfCompensators[mod];
                        }
                    }

                    // CISPR DETECTOR IS we're very different from other detectors as there is no visual HW.
                    // so we need to do special processing for CISPR DETECTOR.
                    int EMIAvgIndex = -1, RMSAvgIndex = -1, QPDIndex = -1;
                    if (m_T2Receiver.ReceiverApi.ReceiverApi.EMC.IsCISPRComopensationNeeded == true)
                    {
                        QPDIndex = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.CISPRCompensationQPDIndex;
                        RMSAvgIndex = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.CISPRCompensationRMSAvgIndex;
                        EMIAvgIndex = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.CISPRCompensationEMIAvgIndex;

                        double[] dataQPD = null;
                        int dataQPDOffset = 0;
                        // The QPD, RMS-average and EMI-average indices are only used when they lie
                        // in 0..3. dataQPD stays null otherwise, and the compensation below is
                        // then skipped.
                        if (QPDIndex >= 0 && QPDIndex <= 3)
                        {
                            dataQPD = (double[])m_EMCTimeDomainResult.Signals[QPDIndex].Data.Buffer;
                            dataQPDOffset = m_EMCTimeDomainResult.Signals[QPDIndex].Data.Offset;
                        }

                        // Only signals before the last one are considered, and only those whose
                        // GetDetectorPeakCompensation flag is set. The RMS-average trace is used
                        // when its index is valid. The EMI-average trace is used only when it is
                        // not.
                        for (int iteration = 0; iteration < m_EMCTimeDomainResult.Signals.Length - 1; iteration++)
                        {
                            if (dataQPD != null && m_T2Receiver.ReceiverApi.ReceiverApi.EMC.GetDetectorPeakCompensation(iteration))
                            {
                                double[] data = (double[])m_EMCTimeDomainResult.Signals[iteration].Data.Buffer;
                                int dataOffset = m_EMCTimeDomainResult.Signals[iteration].Data.Offset;

                                if (RMSAvgIndex >= 0 && RMSAvgIndex <= 3)
                                {
                                    double[] dataRMSAvg = (double[])m_EMCTimeDomainResult.Signals[RMSAvgIndex].Data.Buffer;
                                    int dataRMSAvgOffset = m_EMCTimeDomainResult.Signals[RMSAvgIndex].Data.Offset;
                                    // compensation
                                    for (int i = 0; i < fftSize * numberOfIteration; i++)
                                    {
                                        // Each sample is replaced using the same-position samples
                                        // of the QPD trace and the RMS-average trace.
                                        data[dataOffset + i] = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.PeakCompensationQPDandRMSAvg(data[dataOffset + i], dataQPD[dataQPDOffset + i], dataRMSAvg[dataRMSAvgOffset + i], m_EMCTimeDomainConfig.GaussianOnly);

                                    }
                                }
                                else if (EMIAvgIndex >= 0 && EMIAvgIndex <= 3)
                                {
                                    double[] dataEMIAvg = (double[])m_EMCTimeDomainResult.Signals[EMIAvgIndex].Data.Buffer;
                                    int dataEMIAvgOffset = m_EMCTimeDomainResult.Signals[EMIAvgIndex].Data.Offset;
                                    // compensation
                                    for (int i = 0; i < fftSize * numberOfIteration; i++)
                                    {
                                        // Same as the RMS case, but the EMI-average trace supplies
                                        // the second reference sample.
                                        data[dataOffset + i] = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.PeakCompensationQPDandEMIAvg(data[dataOffset + i], dataQPD[dataQPDOffset + i], dataEMIAvg[dataEMIAvgOffset + i], m_EMCTimeDomainConfig.GaussianOnly);

                                    }
                                }

                            }
                        }
                    }

                    // use post processing to interpolate here
                    ApplyParabolicInterpolation();
                    // now apply the minimum bound that we know about....
                    for (int iteration = 0; iteration < m_EMCTimeDomainResult.Signals.Length; iteration++)
                    {
                        double[] data = (double[])m_EMCTimeDomainResult.Signals[iteration].Data.Buffer;
                        int dataOffset = m_EMCTimeDomainResult.Signals[iteration].Data.Offset;
                        for (int i = 0; i < fftSize * numberOfIteration; i++)
                        {
                            sum2 = data[dataOffset + i];
                            if (sum2 < noiseFloor)
                            {
                                data[dataOffset + i] = noiseFloor;
                            }
                        }
                    }

                    // AcquiredPoints counts the samples of one detector trace, fftSize times the
                    // iteration count. The trigger timing fields are zeroed.
                    double sampleRate = ComputeSampleRate(m_EMCTimeDomainConfig);
                    IQResult.AcquiredPoints = fftSize*numberOfIteration;
                    IQResult.ActualIFType = IQConfig.IFType;
                    IQResult.ActualSamplePeriod = (1.0 / sampleRate);
                    IQResult.ADCOverRange = receiverChanRes.OverLoadDetected;
                    IQResult.ActualIFBW = PreviewIfBandwidth(IQConfig.IfBw, IQResult.ActualSamplePeriod, IQConfig.IfBwType, IQConfig.IfWideMax, IQConfig.IFType, IQConfig.ArbitrarySampleRate);
                    IQResult.TriggerDelayRemainderInSecs = 0.0;
                    IQResult.TriggerInterpTimeInSecs = 0.0;
				}
			}
			return success;
		}

        /// <summary>
        /// Fills the EMC result with the IF type, sample period, IF bandwidth and bit packing that
        /// the config would produce. Non-EMC pairs go to the base preview, whose return value is
        /// not used. success turns false only when an exception is thrown.
        /// </summary>
        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            bool success = true;
            try
            {
                SacqEMCTimeDomainConfig emcConfig = config as SacqEMCTimeDomainConfig;
                SacqEMCTimeDomainResult emcResult = result as SacqEMCTimeDomainResult;

                if (emcConfig != null && emcResult != null)
                {
                    emcResult.ActualIFType = emcConfig.IFType;
                    emcResult.ActualIFType = config.IFType;
                    double sampleRate = ComputeSampleRate(emcConfig);
                    emcResult.ActualSamplePeriod = (1.0 / sampleRate);
                    emcResult.ActualIFBW = PreviewIfBandwidth(emcConfig.IfBw, emcResult.ActualSamplePeriod, emcConfig.IfBwType, emcConfig.IfWideMax, emcConfig.IFType, emcConfig.ArbitrarySampleRate);

                    if (m_T2Receiver != null)   // NULL check added for Genesys build proofing.
                    {
                        // A temporary DIF40 receiver config with the computed rate and the
                        // requested packing is built only to ask the receiver whether 32-bit
                        // packing results.
                        SacqReceiverConfig receiverCfg = new SacqReceiverConfig();
                        receiverCfg.IFType = Agilent.Physics.IFTypes.DIF40;
                        receiverCfg.ReceiverChannelConfigArray[SA_IN_COUPLING_CH].SampleRate = sampleRate;
                        receiverCfg.ReceiverChannelConfigArray[SA_IN_COUPLING_CH].BitPacking = emcConfig.BitPacking;

                        emcResult.BitPacking32Bits = m_T2Receiver.BitPacking32Bits(receiverCfg, SA_IN_COUPLING_CH);
                    }
                }
                else
                {
                    base.PreviewSetupData(config, result);
                }
            }
            catch (System.Exception)
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// The base trigger setup runs first. The detector gain is then set from
        /// m_RxGainCompensation, and the base return code is passed through.
        /// </summary>
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE retVal = base.SetupTrigger(abortHandler);

            m_T2Receiver.SetDetectorGain(m_RxGainCompensation);

            return retVal;
        }

        /// <summary>
        /// Does not call the base. It returns false only when the receiver or its API is missing;
        /// otherwise it marks the EMC block's sweep as completed.
        /// </summary>
        public override bool DoneWithHw()
        {
            bool success = false;
            if (m_T2Receiver != null && m_T2Receiver.ReceiverApi != null)   // NULL checks added for Genesys build proofing.
            {
                success = true;
                m_T2Receiver.ReceiverApi.ReceiverApi.EMC.EMCCurrentState = Agilent.CommonBaseband.HWControl.EMC.EMCState.SweepCompleted;
            }
            return success;
        }

		#endregion

		#region Protected methods

		/// <summary>
		/// Store the SA IQ Analyzer specific configuration.
		/// </summary>
		/// <param name="configIn">configuration from the acquisition process</param>
		protected override void SetConfig(SacqBaseConfig configIn)
		{
			// An EMC config leaves m_IQConfig as it was. A non-EMC config clears the EMC field
			// (the 'as' cast yields null) and stores the IQ cast instead.
			m_EMCTimeDomainConfig = configIn as SacqEMCTimeDomainConfig;
            if (m_EMCTimeDomainConfig == null)
                m_IQConfig = configIn as SacqIQConfig;
		}

		/// <summary>
		/// Store the SA IQ Analyzer specific result.
		/// </summary>
		/// <param name="resultIn">result used in the acquisition process</param>
		protected override void SetResult(SacqBaseResult resultIn)
		{
			// Mirrors SetConfig: a null EMC cast means IQResult falls back to m_IQResult.
			m_EMCTimeDomainResult = resultIn as SacqEMCTimeDomainResult;
            if (m_EMCTimeDomainResult == null)
                m_IQResult = resultIn as SacqIQResult;
		}

		/// <summary>
		/// Setup the receiver with state parameters from config. Calculate device specific parameters such as 
		/// sample rate based on resulting state of receiver.
		/// </summary>
		/// <param name="iqConfig">state to configure receiver</param>
		/// <param name="iqResult">results from configuation - i.e. sample rate</param>
		/// <returns>true if successful</returns>
		protected override bool SetupReceiver(SacqIQConfig iqConfig, SacqIQResult iqResult)
		{
			bool success = true;
			var receiverConfig = PrepareReceiver(iqConfig);

            // Once the preselector is bound and on the preselected route,
            // m_RFPreselFreqRespCompensator is dereferenced, so it must also be bound.
            if (m_rfPreselector != null 
                && m_rfPreselector.RFPreselectorRoute == RFPreselector.RFPreselectorRouteSelectEnum.Preselected //Only does corrections if working in the dynamic route
                && m_RFPreselFreqRespCompensator.RBandCorrectionState //setting to false will default to baseline corrections
                && m_rfPreselector.FilterRoute != RFPreselector.FilterPathEnum.Through)//filter bypass does not have any alignment data available, passthrough would be fine to default to baseline
            {
                m_RFPreselFreqRespCompensator.ApplyRFPreselCenteringforTDS();
            }

			if (receiverConfig != null && m_EMCTimeDomainConfig != null && m_T2Receiver != null)
			{
				// The request type is passed down so the receiver can tell EMC captures from IQ
				// captures.
				receiverConfig.SynchUpReceiver = false;
				receiverConfig.RequestType = m_EMCTimeDomainConfig.SacqReqType;
				receiverConfig.ReceiverChannelConfigArray[SA_IN_COUPLING_CH].SampleRate = ComputeSampleRate(m_EMCTimeDomainConfig);
                // With FFT size 1024 and 2 iterations, this is 1024*MaxNumDetectors, the same
                // count EarlyConfigure gives the cached buffer.
                receiverConfig.ReceiverChannelConfigArray[SA_IN_COUPLING_CH].BlockSize = m_EMCTimeDomainConfig.FFTSize * SacqEMCTimeDomainConfig.MaxNumDetectors * m_EMCTimeDomainConfig.NumberOfIteration / 2; // see the EMI IF40 generator. 

                // actually compute the RMSEMI correction. This is done on set sweep and only if
                // the center frequency has been changed in IF40
                ComputeTDSIfFlatnessCorrection(m_EMCTimeDomainConfig);

				// The flatness table has already been written to the result before the receiver is
				// configured.
				success = m_T2Receiver.SetupReceiver(receiverConfig, m_EMCTimeDomainConfig);

				iqResult.BitPacking32Bits = m_T2Receiver.BitPacking32Bits(receiverConfig, SA_IN_COUPLING_CH);
			}
			else if (iqConfig.SacqReqType == SacqReqTypes.IQAcq)
			{
				success = base.SetupReceiver(iqConfig, iqResult);
			}
			else
				success = false;

			return success;
		}

		/// <summary>
		/// Nothing is registered without a capability manager, or without the B40 or DP2 option.
		/// The DIF40 entry also sets BandwidthOption to B40.
		/// </summary>
		protected override void AddSupportedRequest(string request)
		{
			PathModelOptions pathModelOptions = PathModelOptions.Instance;
			if (m_DifCapabilitiesManager != null)
			{
				bool hasOption40 = false;
				if (pathModelOptions != null)
				{
					hasOption40 = (pathModelOptions.IsOption("B40") ||
						pathModelOptions.IsOption("DP2"));
				}
				if (hasOption40)
				{
					BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B40;
					m_DifCapabilitiesManager.AddSupportedRequest("DIF40",
						Agilent.Physics.IFTypes.DIF40, BandwidthOption, request);
				}
			}

		}

        #endregion

		#region Private methods

        /// <summary>
        /// Builds an IF flatness table in dB for the usable FFT bins. It measures the step-cal
        /// filter's response on each side of its centre, then linearly interpolates that response
        /// at each usable bin's distance from the centre bin. The result goes into
        /// IfFlatnessCorrectionSignal. When no filter is available, the result signal is left as it
        /// was.
        /// </summary>
        private void ComputeTDSIfFlatnessCorrection(SacqEMCTimeDomainConfig emcTimeDomainConfig)
        {
            int activeState = IfFreqRespCompensator.GetStateFromHardware();
            StepCalComplexResult filter = this.IfFreqRespCompensator.StepCalFilter(activeState);

            if (filter == null)
            {
                // for now I am just returning if I have an issue collecting the flatness data.  The data is pre-set to
                // all 0's but I don't so what kind of error would cause this to happen.  Maybe some kind of alert,
                // but not an error. 
                return;
            }

            Complex[] response = Dsp.fft(filter.Coefficients, 1);
            double[] responsedB = new double [response.Length];
            // Each bin is the power 10*log10(|H|²) read from bin (i + N/2) % N, which rotates the
            // two halves. With N = 8, output bin 0 reads response bin 4.
            for (int i=0;i< response.Length; i++)
                responsedB[i] = 10 * System.Math.Log10(response[(i + response.Length / 2) % response.Length].MagSqr());

            int leftPeakIndex = 0;
            int rightPeakIndex = 0;
            // The left and right indices stay 0 when no edge is found.
            ComputeLeftandRightPeaks(response, responsedB, ref leftPeakIndex, ref rightPeakIndex);            

            double currentFreq = 100e6; // Sample Rate = 100MHz
            // The bin spacing is 100e6 divided by N - 1. For example, N = 1025 gives 97656.25 Hz.
            double df = (currentFreq) / (response.Length - 1);

            // The sum is halved in integer arithmetic before Ceiling. For example, 3 + 8 gives 5.
            int middleFrequencyBin = (int)System.Math.Ceiling((double)((rightPeakIndex + leftPeakIndex) / 2));
            int realPeakPassbandWidth = rightPeakIndex - middleFrequencyBin;
            int imaginePeakPassbandWidth = middleFrequencyBin - leftPeakIndex;
            // Each table includes the centre bin. Its X values rise from 0 in steps of df, which
            // Array.BinarySearch requires.
            double[] realX = new double[realPeakPassbandWidth + 1];
            double[] realY = new double[realPeakPassbandWidth + 1];
            double[] imaginaryX = new double[imaginePeakPassbandWidth + 1];
            double[] imaginaryY = new double[imaginePeakPassbandWidth + 1];

            int count = 0;
            // The left side is walked from the centre outward, so imaginaryX[k] = k*df is the
            // distance of bin centre-k from the centre.
            for (int i = middleFrequencyBin; i >= leftPeakIndex; i--)
            {
                if (i == middleFrequencyBin)
                {
                    imaginaryX[count] = 0;
                    imaginaryY[count] = responsedB[i];
                    count++;
                }
                else
                {
                    imaginaryX[count] = (double)count * df;
                    imaginaryY[count] = responsedB[i];
                    count++;
                }
            }

            count = 0;
            // The right side is walked the same way, giving realX[k] = k*df for bin centre+k.
            for (int i = middleFrequencyBin; i <= rightPeakIndex; i++)
            {
                if (i == middleFrequencyBin)
                {
                    realX[count] = 0;
                    realY[count] = responsedB[i];
                    count++;
                }
                else
                {
                    realX[count] = (double)count * df;
                    realY[count] = responsedB[i];
                    count++;
                }
            }
            int startFFTUsablePosition = 0;
            int stopFFTUsablePosition = 0;
            ComputeUsableFftPositions(emcTimeDomainConfig, ref startFFTUsablePosition, ref stopFFTUsablePosition);

            // For example, FFT size 1024 gives start 102 and stop 920, so freqIndex is (102 + 920)
            // / 2 = 511.
            int startFrequencypoint = startFFTUsablePosition - 1;
            int stopFrequencypoint = stopFFTUsablePosition - 1;
            int freqIndex = (int)System.Math.Ceiling((double)((startFrequencypoint + stopFrequencypoint) / 2));
            // Bins outside start..stop keep 0 in both arrays, so they get no correction.
            double[] freqPoints = new double[emcTimeDomainConfig.FFTSize];
            double[] flatnessPoints = new double[emcTimeDomainConfig.FFTSize];

            Array.Clear(freqPoints, 0, freqPoints.Length);
            Array.Clear(flatnessPoints, 0, flatnessPoints.Length);

            // The bin spacing is RBW / NumberOfBinsPerRBW, the same res_bw ComputeSampleRate uses.
            // For example, 120e3 / 4 = 30e3 Hz.
            double frequenceSpacing = (emcTimeDomainConfig.RBW) / emcTimeDomainConfig.NumberOfBinsPerRBW;
            count = 0;

            // Each usable bin gets its distance from freqIndex. Bins on either side get positive
            // values, k*spacing for the bin k places away.
            for (int i = freqIndex; i >= startFrequencypoint; i--)
            {
                if (i == freqIndex)
                {
                    freqPoints[i] = 0.0;
                    count++;
                }
                else
                {
                    freqPoints[i] = (double)(count) * frequenceSpacing;
                    count++;
                }
            }

            count = 0;
            for (int i = freqIndex; i <= stopFrequencypoint; i++)
            {
                if (i == freqIndex)
                {
                    freqPoints[i] = 0;
                    count++;
                }
                else
                {
                    freqPoints[i] = (double)count * frequenceSpacing;
                    count++;
                }
            }

            // An exact match takes the table value. Otherwise the complement of the result is the
            // insertion point. Past the end of the table gives 0 dB, the first entry gives its
            // value, and anything else is interpolated linearly between the neighbouring entries.
            // For example, X = 0, 97656, … and a distance of 30e3 interpolates between entries 0
            // and 1.
            for (int i = freqIndex; i >= startFrequencypoint; i--)
            {
                int index = Array.BinarySearch(imaginaryX, 0, imaginaryX.Length, freqPoints[i]);
                if (index < 0)
                {
                    index = ~index;
                    if (index == imaginaryX.Length)//out of bound do not interpolate
                        flatnessPoints[i] = 0;
                    else if (index == 0)
                        flatnessPoints[i] = imaginaryY[index];
                    else
                    {
                        double x0 = imaginaryX[index - 1];
                        double x1 = imaginaryX[index];
                        double y0 = imaginaryY[index - 1];
                        double y1 = imaginaryY[index];
                        double x = freqPoints[i];
                        double y = MathFunctions.LinearInterpolate(x0, y0, x1, y1, x);
                        flatnessPoints[i] = y;
                    }
                }
                else
                    flatnessPoints[i] = imaginaryY[index];
            }
            // Same lookup as the left side, using the right-side table.
            for (int i = freqIndex; i <= stopFrequencypoint; i++)
            {
                int index = Array.BinarySearch(realX, 0, realX.Length, freqPoints[i]);
                if (index < 0)
                {
                    index = ~index;
                    if(index == realX.Length)
                        flatnessPoints[i] = 0;
                    else if (index == 0)
                        flatnessPoints[i] = realY[index];
                    else
                    {
                        double x0 = realX[index - 1];
                        double x1 = realX[index];
                        double y0 = realY[index - 1];
                        double y1 = realY[index];
                        double x = freqPoints[i];
                        double y = MathFunctions.LinearInterpolate(x0, y0, x1, y1, x);
                        flatnessPoints[i] = y;
                    }
                }
                else
                    flatnessPoints[i] = realY[index];
            }


            // store computed point to result strcture
            System.Array.Copy(flatnessPoints, 0, m_EMCTimeDomainResult.IfFlatnessCorrectionSignal, 0, flatnessPoints.Length);

        }

        /// <summary>
        /// The level test reduces to the level being above -2 dB, because responseMag[0] cancels
        /// out. The left edge is the first point, scanning up, after which the level falls while it
        /// is above -2. The right edge is the first point, scanning down, that is higher than its
        /// lower neighbour and above -2. response is used only for its length.
        /// </summary>
        private void ComputeLeftandRightPeaks(Complex[] response, double[] responseMag, ref int leftPeakIndex, ref int rightPeakIndex)
        {
            int previous = 0;
            bool foundLeftPeakIndex = false;
            bool foundRightPeakIndex = false;

            for (int index = 1; index < response.Length; index++)
            {
                previous = index - 1;
                if (responseMag[index] - responseMag[previous] < 0)
                {
                    double magDiff = -2.0 - responseMag[0];
                    if ((responseMag[previous] - responseMag[0]) > magDiff)
                    {
                        foundLeftPeakIndex = true;
                        leftPeakIndex = previous;
                    }
                }
                if (foundLeftPeakIndex == true)
                    break;
            }

            int next = 0;
            for (int index = (response.Length - 1); index >= 1; index--)
            {
                next = index - 1;
                if (responseMag[index] - responseMag[next] > 0)
                {
                    double magDiff = -2.0 - responseMag[0];
                    if ((responseMag[index] - responseMag[0]) > magDiff)
                    {
                        foundRightPeakIndex = true;
                        rightPeakIndex = index;
                    }
                }
                if (foundRightPeakIndex == true)
                    break;
            }
        }

        /// <summary>
        /// Sizes other than 1024, 512, 256, 128 and 64 fall through to the FFTSize32 entries. For
        /// example, 2048 gives 4 and 28. The tables must have been filled by Init.
        /// </summary>
        private void ComputeUsableFftPositions(SacqEMCTimeDomainConfig emcTimeDomainConfig,
            ref int leftFftUsablePosition, ref int rightFftUsablePosition)
        {
            EmcTimeDomainSupportedFFTSize fftSizeIndex = EmcTimeDomainSupportedFFTSize.FFTSize32;
            if (emcTimeDomainConfig.FFTSize == 1024)
                fftSizeIndex = EmcTimeDomainSupportedFFTSize.FFTSize1024;
            else if (emcTimeDomainConfig.FFTSize == 512)
                fftSizeIndex = EmcTimeDomainSupportedFFTSize.FFTSize512;
            else if (emcTimeDomainConfig.FFTSize == 256)
                fftSizeIndex = EmcTimeDomainSupportedFFTSize.FFTSize256;
            else if (emcTimeDomainConfig.FFTSize == 128)
                fftSizeIndex = EmcTimeDomainSupportedFFTSize.FFTSize128;
            else if (emcTimeDomainConfig.FFTSize == 64)
                fftSizeIndex = EmcTimeDomainSupportedFFTSize.FFTSize64;
            else if (emcTimeDomainConfig.FFTSize == 32)
                fftSizeIndex = EmcTimeDomainSupportedFFTSize.FFTSize32;

            leftFftUsablePosition = m_startFrequencyBinPerFFTSizeTable[(int)fftSizeIndex];
            rightFftUsablePosition = m_stopFrequencyBinPerFFTSizeTable[(int)fftSizeIndex];
        }

        /// <summary>
        /// The sample rate is FFTSize * RBW / NumberOfBinsPerRBW, clamped to the limits of the DIF40 path it registers.
        /// Example: 1024 * 30e3 = 30.72e6. A zero result becomes the minimum.
        /// </summary>
        private double ComputeSampleRate(SacqEMCTimeDomainConfig config)
        {
            double sampleRate = config.FFTSize;
            // For example, RBW 120e3 with 4 bins per RBW gives 30e3 Hz. If NumberOfBinsPerRBW is
            // 0, the double division gives infinity or NaN instead of throwing.
            double res_bw = config.RBW / config.NumberOfBinsPerRBW;
            // When res_bw is 0, the rate stays the raw FFT size (for example 1024) before
            // clamping.
            if (res_bw != 0)
            {
                sampleRate = sampleRate * res_bw;
            }

            // The limits always come from DIF40, whatever IF type the config holds.
            double min = GetMinimumSampleRate(Agilent.Physics.IFTypes.DIF40);
            double max = GetMaximumSampleRate(Agilent.Physics.IFTypes.DIF40);

            if (sampleRate == 0)
                sampleRate = min;

            if (sampleRate > max)
            {
                sampleRate = max;
            }
            else if (sampleRate < min)
            {
                sampleRate = min;
            }

            return sampleRate;

        }

        private void ApplyQuadraticInterpolation()
        {
            double[] buffer = (double[])m_EMCTimeDomainResult.Signals[0].Data.Buffer;
            int index = m_EMCTimeDomainResult.Signals[0].Data.Offset;

            int numberOfDetectors = m_EMCTimeDomainConfig.NumDetectors;
            int fftSize = m_EMCTimeDomainConfig.FFTSize; // DSP measured FFT size
            double[] interpolationPoints = new double[fftSize];
            double d0, d1, d2, d3, c0, c1, c2;
            double maxValue = -999;
            double leftPeakX0, leftPeakX1, leftPeakX2, leftPeakX3, leftMiddle;
            double rightPeakX0, rightPeakX1, rightPeakX2, rightPeakX3, rightMiddle;
            double valueAtW0, valueAtW1, interpolatedResult;
            double w0, w1;
            bool bCubic = true;

            for (int iteration = 0; iteration < numberOfDetectors; iteration++)
            {
                buffer = (double[])m_EMCTimeDomainResult.Signals[iteration].Data.Buffer;
                index = m_EMCTimeDomainResult.Signals[iteration].Data.Offset;

                maxValue = -999;
                if (bCubic == true && fftSize > 4)
                {
                    for (int i = 0; i < fftSize; i++) interpolationPoints[i] = -999;
                    for (int i = 1; i < fftSize - 2; i++)
                    {
                        leftPeakX1 = buffer[index + i]; //index will chase the peak point
                        leftPeakX0 = buffer[index + i - 1];
                        leftPeakX2 = buffer[index + i + 1];
                        leftPeakX3 = buffer[index + i + 2];

                        d0 = leftPeakX1;
                        d1 = (leftPeakX2 - leftPeakX0) / 2.0;
                        d3 = d1 + 2.0 * d0 + ((leftPeakX3 - d0) / 2.0) - 2.0 * leftPeakX2;
                        d2 = -d3 - d1 - d0 + leftPeakX2;
                        w0 = ((-2.0 * d2) + Math.Sqrt(4.0 * d2 * d2 - 12.0 * d3 * d1)) / (6.0 * d3);
                        w1 = ((-2.0 * d2) - Math.Sqrt(4.0 * d2 * d2 - 12.0 * d3 * d1)) / (6.0 * d3);
                        valueAtW0 = d3 * w0 * w0 * w0 + d2 * w0 * w0 + d1 * w0 + d0;
                        valueAtW1 = d3 * w1 * w1 * w1 + d2 * w1 * w1 + d1 * w1 + d0;

                        if (i > fftSize / 2 - 3)                      // interpolation failed 
                            interpolatedResult = leftPeakX1;         // simply keep the original 
                        interpolatedResult = leftPeakX1;
                        if (w0 > 0 && w0 < 0.5 && (valueAtW0) > (leftPeakX1))   //left peak
                            interpolatedResult = valueAtW0;
                        if (w1 > 0 && w1 < 0.5 && (valueAtW1) > (valueAtW0) && (valueAtW1) > (leftPeakX1))
                            interpolatedResult = valueAtW1;
                        if (maxValue > interpolatedResult)
                            interpolatedResult = maxValue;
                        maxValue = -999;
                        if (w0 >= 0.5 && w0 < 1.0 && (valueAtW0) > (leftPeakX2))   //left peak
                            maxValue = valueAtW0;
                        if (w1 >= 0.5 && w1 < 1.0 && (valueAtW1) > (valueAtW0) && (valueAtW1) > (leftPeakX2))
                            maxValue = valueAtW1;
                        if ((interpolatedResult - leftPeakX1) > 2.0)//upper bound
                            interpolatedResult = leftPeakX1 + 2.0;
                        interpolationPoints[i] = interpolatedResult;
                    }
                    for (int i = 1; i < fftSize - 2; i++)
                        if (interpolationPoints[i] != -999)
                            buffer[index + i] = interpolationPoints[i];
                } //end if else
            }
        }

        /// <summary>
        /// Refines each bin's dB level with a three-point parabola. It covers frames 0 to
        /// NumberOfIteration-1 of detectors 0 to NumDetectors-1, and only frames longer than 4
        /// bins. Bins 1 to fftSize-3 are refined; bin 0 and the last two bins are left unchanged.
        /// All estimates are written back only after the whole frame is computed, so each one uses
        /// unmodified neighbours.
        /// </summary>
        private void ApplyParabolicInterpolation()
        {
            double[] buffer = (double[])m_EMCTimeDomainResult.Signals[0].Data.Buffer;
            int n = m_EMCTimeDomainResult.Signals[0].Data.Offset;

            int numberOfDetectors = m_EMCTimeDomainConfig.NumDetectors;
            int fftSize = m_EMCTimeDomainConfig.FFTSize;
            double[] interpolationPoints = new double[fftSize];
            double y1, y2, y3, h, x;
            double ycorr = 0;
            double h1 = .85;            // pull back on the interpolation : 1.0 = Full correction
            bool bParabolic = true;
            for (int k = 0; k < numberOfDetectors; k++)
            {
                for (int l = 0; l < m_EMCTimeDomainConfig.NumberOfIteration; l++)
                {
                    buffer = (double[])m_EMCTimeDomainResult.Signals[k].Data.Buffer;
                    n = m_EMCTimeDomainResult.Signals[k].Data.Offset + l * fftSize;
                    // parabolic interpolation
                    if (bParabolic == true && fftSize > 4)
                    {
                        for (int i = 0; i < fftSize; i++) interpolationPoints[i] = -999;
                        for (int i = 1; i < fftSize - 2; i++)
                        {
                            y2 = buffer[n + i];
                            y1 = buffer[n + i - 1];
                            y3 = buffer[n + i + 1];

                            if (i > fftSize / 2 - 3)                      // interpolation failed 
                                ycorr = y2;                              // simply keep the original 
                            ycorr = y2;
                            h = ((y1 - 2 * y2 + y3) / 2);


                            // This is the vertex offset. Example: y1 = -10, y2 = -4, y3 = -6 gives
                            // x = -4 / -16 = 0.25. When the curvature y1 - 2*y2 + y3 is 0, x is
                            // infinite or NaN and fails the range test below.
                            x = (y1 - y3) / (2 * (y1 - 2 * y2 + y3));

                            // Continuing the example, ycorr = -4 - (-4 * 0.25) / 4 = -3.75. After
                            // the 0.85 pullback it is -4 + 0.25 * 0.85 = -3.7875 dB.
                            if (x > -.5 && x <= .5)   // parabolic interpolation is valid only when x is between -.5 and .5
                                ycorr = y2 - ((y1 - y3) * x) / 4;

                            if (ycorr != y2 && !(ycorr == y2))   // ycorr = y2 + .85(ycorr - y2)  pullback of interpolation to 85%
                                ycorr = y2 + (ycorr - y2) * h1;

                            // The correction is capped so no bin rises more than 2 dB above its
                            // measured level.
                            if ((ycorr - y2) > 2)        // clip to an upper bound
                                ycorr = y2 + 2;

                            interpolationPoints[i] = ycorr;
                        }
                        for (int i = 1; i < fftSize - 2; i++)
                            if (interpolationPoints[i] != -999)
                                buffer[n + i] = interpolationPoints[i];
                    } // end parabolic (apply scheme)
                }
            }
        }

        #endregion

        #region Member Variables
        /// <summary>
        /// Filled in Init and indexed by the EmcTimeDomainSupportedFFTSize order. They give the
        /// usable start and stop bins before the minus-one used in ComputeTDSIfFlatnessCorrection.
        /// </summary>
        private int[] m_startFrequencyBinPerFFTSizeTable;
        private int[] m_stopFrequencyBinPerFFTSizeTable;
        #endregion

        #region Protected properties

        /// <summary>
        /// Dereferences m_EMCTimeDomainConfig, so it can be read only while an EMC config is
        /// stored. Any IF type other than DIF40 selects the DIF25 compensator.
        /// </summary>
        protected FeldsparIfFreqRespCompensator IfFreqRespCompensator
        {
            get { return m_EMCTimeDomainConfig.IFType == IFTypes.DIF40 ? m_DIF40FreqRespCompensator : m_DIF25FreqRespCompensator; }
        }

        /// <summary>
        /// Uses the same DIF40-or-DIF25 choice and the same need for a stored EMC config as
        /// IfFreqRespCompensator.
        /// </summary>
        protected WidebandRFtoIFCompensator RFtoIFCompensator
        {
            get { return m_EMCTimeDomainConfig.IFType == IFTypes.DIF40 ? m_DIF40RFtoIFCompensator : m_DIF25RFtoIFCompensator; }
        }

		/// <summary>
		/// Get configuration specific to the SA IQ Analyzer.
		/// </summary>
		protected override SacqIQConfig IQConfig
		{
            // The EMC config is returned as a SacqIQConfig when present, so base-class code
            // reading IQConfig sees the EMC settings.
            get
            {
                SacqIQConfig config = null;
                if (m_EMCTimeDomainConfig != null)
                    config = m_EMCTimeDomainConfig;
                else
                    config = m_IQConfig;
                return config;
            }
		}

		/// <summary>
		/// Get the result that corresponds to the SA IQ Analyzer specific configuration.
		/// </summary>
		protected override SacqIQResult IQResult
		{
			// The EMC result takes precedence, so AutoRetrieval's IQResult fields land in the same
			// object as the detector traces.
			get
			{
				SacqIQResult result = null;
                if (m_EMCTimeDomainResult != null)
                    result = m_EMCTimeDomainResult;
                else
                    result = m_IQResult;
                return result;
            }
		}
		#endregion
	}
}
