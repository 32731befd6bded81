using System;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData.Table;
using Agilent.SAPhysics.Interfaces;

namespace HADS.SigAcq {
	/// <summary>
	/// Toronado wide band IQ acq creator 
	/// </summary>
	public class ToronadoWideBandIQCreator : SacqIQGenerator {
		/// <summary>
		/// Constructor
		/// </summary>
        public ToronadoWideBandIQCreator() {
            // The ADC config and both ADC results are created once here and reused for every
            // acquisition; only the IQ config and result are replaced per request in
            // EarlyConfigure.
            m_AdcConfig = null;
            m_IQConfig = null;
			m_FreshResult = null;
			m_AdcResult = null;
			m_IQResult = null;
            // Default shift that AutoRetrieval removes from the ADC stream; setting
            // ShiftFrequencyInHz to zero skips the mixing loop and copies the samples through
            // unchanged.
            m_ShiftFrequencyInHz = 22.5e6;
            // Placeholder until LateConfigure recomputes it from the decimation ratio;
            // AutoRetrieval only unpacks data when this equals the ADC result's actual sample
            // period.
            m_adcAcqSamplePeriod = 1.0 / ToronadoDigitalIf.UndecimatedSampleClockRate;
            m_CachedAdcSignal = null;
            m_CachedIqSignal = null;

            // Instantiate config/result sections hooked up local to class
            m_AdcConfig = new SacqADCConfig();
            m_FreshResult = new SacqADCResult();
            m_AdcResult = new SacqADCResult();
        }

		/// <summary>
		/// gets or sets the shift frequency in Hz
		/// </summary>
		public virtual double ShiftFrequencyInHz {
            get { return m_ShiftFrequencyInHz; }
            set { m_ShiftFrequencyInHz = value; }
        }

		/// <summary>
		/// gets or sets the AmpErrorsIfbwGain
		/// </summary>
		public virtual double AmpErrorsIfbwGain
		{
			get { return m_AmpErrorsIfbwGain; }
			set { m_AmpErrorsIfbwGain = value; }
		}

		/// <summary>
		/// Gets actaul trigger delay in seconds
		/// </summary>
		public virtual double ActualTriggerDelayInSecs
		{
			get
			{
				double value = 0.0;
				if (m_AdcConfig != null) {
					// Reports the delay after LateConfigure has adjusted it, so before that call
					// it holds whatever the base config copy supplied.
					value = m_AdcConfig.TriggerDelaySec;	
				}
				return value;
			}
		}

		/// <summary>
		/// Gets ToronadoIFBWThresholdInHz in Hz
		/// </summary>
		public static double ToronadoIFBWThresholdInHz
		{
			get { return sm_WideBandIFBWThresholdInHz; }
		}

		/// <summary>
		/// Gets MediumBandIFBWThresholdInHz in Hz
		/// </summary>
		public static double MediumBandIFBWThresholdInHz
		{
			get { return sm_MediumBandIFBWThresholdInHz; }
		} 

		/// <summary>
		/// Binds to the hardware components required by the acquisition type
		/// supported by this SignalCreator.
		/// </summary>
		/// <param name="hwMgr">the hardware manager</param>
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);
			// Lookups use "as", so a missing component leaves the field null and the failure only
			// shows up later where it is dereferenced.
			m_adcGenerator = hwMgr.GetHardware("SacqAdcGenerator") as SacqAdcGenerator;
			m_flatnessCompensator = hwMgr.GetHardware("IFFreqRespCompensator") as IFFreqRespCompensator;
			m_SystemDelayCompensator = hwMgr.GetHardware("SystemDelayCompensator") as SystemDelayCompensator;
			m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as ToronadoTrigger;
			m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
			m_ToronadoDmaDriver = hwMgr.GetHardware("ToronadoDmaDriver") as ToronadoDmaDriver;
			m_ToronadoMemoryController = hwMgr.GetHardware("ToronadoMemoryController") as ToronadoMemoryController;
			BasicCalFile digitalIfPathDelays = AlignDataFactory.Instance.GetCalFile("DigitalIfPathDelays") as BasicCalFile;
			if (digitalIfPathDelays != null) {
				// The delay fields start at zero and only change when a calibration row is
				// changed, so these handlers must be attached before any row update arrives.
				digitalIfPathDelays.ItemChanged += DigitalIfPathDelaysRowChanged;
			}
			digitalIfPathDelays = AlignDataFactory.Instance.GetCalFile("DigitalIfPathVideoTriggerDelaysAnalog") as BasicCalFile;
			if (digitalIfPathDelays != null) {
				digitalIfPathDelays.ItemChanged += DigitalIfPathVideoTriggerDelaysAnalogRowChanged;
			}
			digitalIfPathDelays = AlignDataFactory.Instance.GetCalFile("DigitalIfPathVideoTriggerDelaysDigital") as BasicCalFile;
			if (digitalIfPathDelays != null) {
				digitalIfPathDelays.ItemChanged += DigitalIfPathVideoTriggerDelaysDigitalRowChanged;
			}
		}
		
		/// <summary>
		/// Initialize any miscellaneous hardware values before an IQ acquistion.  
		/// </summary>
		public override void Init()
        {
            PathModelOptions options = PathModelOptions.Instance;
            if (options != null)
            {
                // These IQ Bws are only available with these options
                if (options.IsOption("B25") ||
                    options.IsOption("S40")) {
                    // Two containers are registered with identical limits and differ only in
                    // IFType, so both the narrowband and 25 MHz IF type lookups find a wideband
                    // entry.
                    DifCapabilitiesContainer widebandCont = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();
                    string[] requestSet = new string[1]{"IQPairs"};
                    string[] filterSet = new string[1]{"Flattop"};
                    widebandCont.Name = "ToronadoWidebandIQ";
                    widebandCont.MaxIFBw = 25.0e6;		// maximum IF BW supported
                    widebandCont.MaxIQPoints = ToronadoDigitalIf.MaxSamples;
                    widebandCont.MaxCaptureSamples = m_ToronadoMemoryController.MaxCaptureSamples;
                    // When the memory controller reports zero capture samples on this product
                    // family, a fixed fallback capacity is used instead.
                    if (options.ProductFamily.Equals("CXA_m") && (m_ToronadoMemoryController.MaxCaptureSamples == 0)) {
                        widebandCont.MaxCaptureSamples = 0x2000000;
                    }
                    widebandCont.MaxSampleRate = ToronadoDigitalIf.MaxWidebandSampleRate;
                    // Min and max are equal, so this path offers a single fixed sample rate.
                    widebandCont.MinSampleRate = widebandCont.MaxSampleRate;
                    widebandCont.IFType = "NarrowBandIF"; // DIF5MHz
                    widebandCont.IFWideMax = true;
                    widebandCont.DigitalIQOutputBus = "LVDS";
                    widebandCont.SupportedAcquisitionRequests = requestSet;
                    widebandCont.SupportedFilterShapes = filterSet;
                    widebandCont.FastCaptureSize = 0;
                    widebandCont.ADCScaleBits = 14;

                    widebandCont = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();
                    widebandCont.Name = "ToronadoWidebandIQ";
                    widebandCont.MaxIFBw = 25.0e6;		// maximum IF BW supported
                    widebandCont.MaxIQPoints = ToronadoDigitalIf.MaxSamples;
                    widebandCont.MaxCaptureSamples = m_ToronadoMemoryController.MaxCaptureSamples;
                    if (options.ProductFamily.Equals("CXA_m") && (m_ToronadoMemoryController.MaxCaptureSamples == 0)) {
                        widebandCont.MaxCaptureSamples = 0x2000000;
                    }
                    widebandCont.MaxSampleRate = ToronadoDigitalIf.MaxWidebandSampleRate;
                    widebandCont.MinSampleRate = widebandCont.MaxSampleRate;
                    widebandCont.IFType = "DIF25MHz"; 
                    widebandCont.IFWideMax = true;
                    widebandCont.DigitalIQOutputBus = "LVDS";
                    widebandCont.SupportedAcquisitionRequests = requestSet;
                    widebandCont.SupportedFilterShapes = filterSet;
                    widebandCont.FastCaptureSize = 0;
                    widebandCont.ADCScaleBits = 14;
                }
            }

        }

		/// <summary>
		/// Determines whether the specific acquisition type is supported
		/// </summary>
		/// <param name="config">config</param>
		/// <returns>true if supported</returns>
		public override bool SupportedAcquisition(SacqBaseConfig config)
		{
            // Always false, so this creator is never chosen by a support query and is only reached
            // when it is selected directly.
            return false;
		}

		/// <summary>
		/// This method will do anything that is necessary to configure the acquisition 
		/// before tuning.  This will include validating and transforming the information 
		/// provided in the IQ acquisition request to meet the requirements for the underlying
		/// hardware ADC acquisitions. The ADC format along with  WBIQ configuration requests
		/// will be propagated to the ADC creator.
		/// </summary>
		/// <param name="iqConfig">Configuration hints provided by the applicaiton need to 
		/// transformed to factor in the IQ acquisition</param>
		/// <param name="iqResult">results thsat IQ acquisition is responsible for</param>
		/// <returns>true, if configuration was successfully done</returns>
		public override bool EarlyConfigure(SacqBaseConfig iqConfig, SacqBaseResult iqResult)
        {
            // The base EarlyConfigure sets up everything in the m_AdcConfig which was
            // initialized for local operations in the constructor.

			bool retValue = true;
			
			try
			{
				// Downcast the iqConfig and the iqResult
				m_IQConfig = iqConfig as SacqIQConfig;
				m_IQResult = iqResult as SacqIQResult;
			}
			catch (System.InvalidCastException)
			{
				retValue = false;
			}

			// Copy over the base config arfter initializing the config
			m_AdcConfig.copyFrom(iqConfig);
			m_AdcConfig.UseRamp = false;			// we should not be using the ramp for I/Q acqs
			m_AdcConfig.ADCFormat = SacqADCConfig.ADCFormatType.ADCVolts;
            // Decimation is 1 for wide-max or IF BW above 10 MHz, otherwise 3.
            m_AdcConfig.DecimationRatio = PreviewDecRate(iqConfig.IfBw, iqConfig.IfWideMax);

            // Make sure to acquire the proper amount of ADC pairs for the I/Q creator
            m_AdcConfig.AcquisitionPoints *= m_IQConfig.VideoDecimation * PreviewVideoDecRate(m_IQConfig.IfBw, m_IQConfig.IfWideMax);            // Make sure to acquire the proper amount of ADC pairs for the I/Q 
            if (m_flatnessCompensator.CompensationState || m_flatnessCompensator.FilterSignal) {
                // The flatness filter consumes extra points, so the capture is extended to keep
                // the requested count after filtering.
                m_AdcConfig.AcquisitionPoints += IFFreqRespCompensator.CalculateExtraPairsRequired(this.PreviewIfBandwidth(m_IQConfig.IfBw, m_IQConfig.IFType));
            }

			// ADC result should never be null
            m_AdcResult.copyFrom(m_FreshResult, SacqCopyType.ShallowNoSignal);

            if (m_CachedAdcSignal == null) {
                m_CachedAdcSignal = new Agilent.SAPhysics.DSPSignal.ADCSignal(sm_DefaultBufferSize);
            }
            // Cached buffers only grow, never shrink, to avoid reallocating for every acquisition.
            if (m_CachedAdcSignal.Data.Length < m_AdcConfig.AcquisitionPoints) {
                m_CachedAdcSignal.Resize(m_AdcConfig.AcquisitionPoints);
            }
            if (m_CachedIqSignal == null) {
                m_CachedIqSignal = new Agilent.SAPhysics.DSPSignal.IQSignal(sm_DefaultBufferSize);
            }
            // The IQ buffer is interleaved and needs two doubles per point, hence the factor of 2
            // in the size check.
            if (m_CachedIqSignal.Data.Length < m_AdcConfig.AcquisitionPoints * 2) {
                m_CachedIqSignal.Resize(m_AdcConfig.AcquisitionPoints);
            }
            m_AdcResult.Signal = m_CachedAdcSignal;
            m_AdcResult.Signal.NumberOfPoints = m_AdcConfig.AcquisitionPoints;
            m_CachedIqSignal.NumberOfPoints = m_AdcConfig.AcquisitionPoints;

            // Ensure the IQ result decimation ratio is supported
            m_IQResult.DecimationRatio = PreviewIQDecRate(m_IQConfig.IfBw, m_IQConfig.IfWideMax, PreviewVideoDecRate(m_IQConfig.IfBw, m_IQConfig.IfWideMax));

            // Ensure the ADC result decimation ratio is supported
            m_AdcResult.DecimationRatio = m_AdcConfig.DecimationRatio;

			// Dispatch the request to the ADC generator
            if (retValue) {
                // The ADC generator's result decides success when the casts succeeded; otherwise
                // false is returned without touching the hardware.
                return m_adcGenerator.EarlyConfigure(m_AdcConfig, m_AdcResult);
            }
			return retValue;
        }

		/// <summary>
		///  Finalizes the acquisition setup after tuning, and after we have swapped hardware.
		/// </summary>
		/// <param name="abortHandler">The signal that indicates that this operation has been cancelled.</param>
		/// <returns>true if the late stage configuration was successful.</returns>
		public override bool LateConfigure(AbortHandler abortHandler)
        {
            // A decimation of 0 is meaningless for downstream callers that try to calculate the
            // sampling period and so we beef it up to 1 here if necessary
            if (m_AdcConfig.DecimationRatio == 0) {
                m_AdcConfig.DecimationRatio = 1; 
            }

            // Decimated ADC rate, used both for the sample period check in AutoRetrieval and to
            // turn delay counts into seconds.
            double vadc = ToronadoDigitalIf.UndecimatedSampleClockRate / m_AdcConfig.DecimationRatio;
            double extraTriggerDelay = CalculateExtraTriggerDelay(m_IQConfig, vadc);
            
            // Do our best to line everyone up w.r.t. A/B alignment and retaining video vs. sec/adc delays
            if (m_IQConfig.TriggerConfig.EnableAuxTriggerDelay) {
                // Only the extra delay is added; the base ADC generator applies any slave delay
                // compensation itself.
                m_AdcConfig.TriggerDelaySec += extraTriggerDelay;       // Base ADC add will also apply slave delay comp, if need be, so do not do it here
            }
            else {
                 // If we have non-zero ADC delay, it means we are a slave, so we need to add our full delay here
                if (m_AdcConfig.TriggerDelaySec > 0.0) {
                    // A positive delay here marks a slave, so the full master/slave post-trigger
                    // delay replaces the value rather than adding to it.
                    m_AdcConfig.TriggerDelaySec = m_ToronadoTrigger.GetMasterSlavePostTriggerDelay(m_IQConfig.TriggerConfig.TriggerType);
                }
            }

            // IQ result simply always gets extra delay only (no A/B alignment delay adds)
            m_IQResult.AuxTriggerDelayInSecs = extraTriggerDelay - m_ToronadoTrigger.GetMasterSlaveTriggerDelayWide(m_IQConfig.TriggerConfig.TriggerType);
            
            m_adcAcqSamplePeriod = 1 / vadc;
			m_AmpErrorsIfbwGain = 0.0;
			m_IQResult.ActualIFBW = PreviewIfBandwidth(m_IQConfig.IfBw, m_IQConfig.IFType);
			m_IQResult.ActualIFType = IFTypes.NarrowBandIF;
            m_IQResult.ActualVideoDecimation = m_IQConfig.VideoDecimation * PreviewVideoDecRate(m_IQConfig.IfBw, m_IQConfig.IfWideMax);

            bool retValue = m_adcGenerator.LateConfigure(abortHandler);
            // Copied after the ADC LateConfigure because that call fills in the sweep length.
            m_IQResult.SweepLength = m_AdcResult.SweepLength;
			return retValue;
        }

		/// <summary>
		/// Retrieve acquired ADC data and package it into the IQ format
		/// </summary>
		/// <param name="abortHandler">The signal that indicates that this operation has been cancelled.</param>
		/// <returns>true if successfully retrieved</returns>
		public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool retValue = m_adcGenerator.AutoRetrieval(abortHandler);

            m_IQResult.ADCOverRange = m_AdcResult.ADCOverRange;
			m_IQResult.TriggerInterpTimeInSecs = m_AdcResult.TriggerInterpTimeInSecs;
			m_IQResult.TriggerDelayRemainderInSecs = m_AdcResult.TriggerDelayRemainderInSecs;

			// rip the interlaced time domain samples (barf cast-o-rama) for the 6GHz box (I and Q interlaced)
			if (retValue && (m_AdcResult != null) && (m_AdcResult.Signal.Data != null) && (m_adcAcqSamplePeriod == m_AdcResult.ActualSamplePeriod))
            {
				// Two doubles per acquired point because the output is interleaved I/Q.
				int size = m_AdcResult.AcquiredPoints * 2;
				// Converts the dB gain error to a linear factor, e.g. a gain of 6 dB gives about
				// 0.5.
				double ifbwErrGainln = Math.Pow(10.0, -m_AmpErrorsIfbwGain / 20.0);

                // if its CXA Wideband, shift the baseband by 22.5MHz
                if (m_ShiftFrequencyInHz != 0.0) {
                    int[] src = (int[])m_AdcResult.Signal.Data.Buffer;
                    int srcIndex = m_AdcResult.Signal.Data.Offset;

                    double[] dest = (double[])m_CachedIqSignal.Data.Buffer;
                    int destIndex = m_CachedIqSignal.Data.Offset;

                    double scale =   m_AdcResult.Signal.ScaleValue;
                    double pi = Math.PI;

                    int i=0, sIndex=0;
                    while (i < size) {
                        // Each real ADC sample becomes one I/Q pair, so the source index advances
                        // by one while the destination advances by two.
                        double adc = (double)src[srcIndex+sIndex] * scale * ifbwErrGainln;
                        
                        // remove the 22.5MHz added by the hardware
                        double cos = Math.Cos(2.0 * pi * m_ShiftFrequencyInHz * m_adcAcqSamplePeriod * (i/2));
                        double sin = Math.Sin(2.0 * pi * m_ShiftFrequencyInHz * m_adcAcqSamplePeriod  * (i/2));

                        dest[destIndex+i] = adc * cos;
                        dest[destIndex+i+1] = adc * sin;
                        i = i + 2;
                        sIndex++;
                     }
                }
                else {
                    m_CachedIqSignal.CopyFrom(m_AdcResult.Signal);                    
                }

                // Only filter if we were not able to compensate for the correction (or else we end up double smoothing) 
                if (!m_flatnessCompensator.Compensate(m_CachedIqSignal, size)) {
                    m_flatnessCompensator.LowpassFilterOnly(m_CachedIqSignal, size);
                }

				// As we are dealing with point pairs here, size should be an even multiple of 2
				if (m_AdcResult.AcquiredPoints >= m_IQConfig.AcquisitionPoints * m_IQResult.ActualVideoDecimation) {
					// clone the pair buffer to I/Q buffer, this is interlaced
                    double[] destBuff = (double[]) m_IQResult.Signal.Data.Buffer;
                    int destIndex = m_IQResult.Signal.Data.Offset;
                    double[] srcBuff = (double[]) m_CachedIqSignal.Data.Buffer;
                    int srcIndex = m_CachedIqSignal.Data.Offset;

                    int vDec = m_IQResult.ActualVideoDecimation;
                    if (m_IQConfig.SpectralInversion) {
                        for (int idx = 0; idx < m_IQConfig.AcquisitionPoints * 2; idx+=2) {
                            // Takes every vDec-th pair; srcIdx is already doubled because idx
                            // steps by 2.
                            int srcIdx = idx * vDec;
                            destBuff[destIndex+idx] = srcBuff[srcIndex+srcIdx];
						    destBuff[destIndex+idx+1] = srcBuff[srcIndex+srcIdx+1];
					    }
                    }
                    else {
                        for (int idx = 0; idx < m_IQConfig.AcquisitionPoints * 2; idx+=2) {
                            int srcIdx = idx * vDec;
                            destBuff[destIndex+idx] = srcBuff[srcIndex+srcIdx];
						    // Without spectral inversion requested, Q is negated here.
						    destBuff[destIndex+idx+1] = -srcBuff[srcIndex+srcIdx+1];
					    }
                    }

					m_IQResult.AcquiredPoints = m_IQConfig.AcquisitionPoints;
				} 	

				m_IQResult.ActualSamplePeriod = m_AdcResult.ActualSamplePeriod * m_IQResult.ActualVideoDecimation;
				m_IQResult.Signal.SamplePeriod = m_IQResult.ActualSamplePeriod;
                // The calibration datum includes the IF BW gain error, while the compensation
                // below also removes RF flatness at center.
                double compGain = m_adcGenerator.DeriveScaling(m_AdcConfig.FeGain + m_AmpErrorsIfbwGain);
                SetCalFileDatum(compGain);

                // Update to contain the compensation gain only
                double gain = m_AdcConfig.FeGain + m_AmpErrorsIfbwGain - m_IQConfig.RfFlatnessAtCenter;
				m_IQResult.ReceiverGainCompensation = m_adcGenerator.DeriveADCScaling(gain);
			}
			else {
				// Also reached when the ADC retrieval itself failed.
				retValue = false;  // yikes!
			}
			
			return retValue;
		}

		/// <summary>
		/// Generates an IQ hardware configuration data structure that is used for
		/// preview purposes
		/// </summary>
		/// <param name="iqConfig">IQ acquisition configuration</param>
		/// <param name="iqResult">IQ acquisition result</param>
		/// <returns>true if configuration setup was successful</returns>
		public override bool PreviewSetupData(SacqBaseConfig iqConfig, SacqBaseResult iqResult)
        {
            bool retValue = true;

            SacqADCConfig adcConfig = new SacqADCConfig();
            adcConfig.copyFrom(iqConfig);
            adcConfig.ADCFormat = SacqADCConfig.ADCFormatType.ADCVolts;
            SacqIQResult adcResult = new SacqIQResult(); 

            // Preview mirrors EarlyConfigure's decimation choice so previewed rates match the real
            // capture.
            adcConfig.DecimationRatio = PreviewDecRate(adcConfig.IfBw, adcConfig.IfWideMax); 
            retValue = m_adcGenerator.PreviewSetupData(adcConfig, adcResult);

            adcResult.ActualIFBW = PreviewIfBandwidth(adcConfig.IfBw, iqConfig.IFType); 
            adcResult.ActualIFType = iqConfig.IFType;
            adcResult.ActualVideoDecimation = PreviewVideoDecRate(adcConfig.IfBw, adcConfig.IfWideMax);
            adcResult.ActualVideoDecimation *= iqConfig.VideoDecimation;
            adcResult.ActualSamplePeriod *= adcResult.ActualVideoDecimation;
            // Folds video decimation into both period and ratio, e.g. ADC ratio 1 with video rate
            // 2 and video decimation 1 gives an IQ ratio of 2.
            adcResult.DecimationRatio *= adcResult.ActualVideoDecimation;

            // Cast results for the caller (most likely IQ hardware generator)
           	iqResult.copyFrom(adcResult, SacqCopyType.ShallowNoSignal);
            return retValue;
		}

	    /// <summary>
	    /// Determines the IF Bandwidth based on a number of factors.
	    /// Note that even though we allocated buffers to Iqconfig->acquisitionPoints, this is
	    /// not applicable here.  We dictated the traceLen.
	    /// While dowloading ADC signal details: are not in sync.
	    /// </summary>
	    /// <param name="requestBw">BW requested by application</param>
	    /// <param name="ifType">IFType requested by application</param>
	    /// <returns>The IF Bandwidth</returns>
	    public double PreviewIfBandwidth(double requestBw, IFTypes ifType)
        {
            double actualBw = sm_MediumBandIFBWThresholdInHz;
            
            // Get the correct DifCapabilitiesContainer for the requested otpions
            DifCapabilitiesSpecifier specifier = new DifCapabilitiesSpecifier(ifType);
            DifCapabilitiesContainer cont = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(specifier);

		    // Requests above 8 MHz up to 10 MHz snap to 10 MHz; above 10 MHz use the container
		    // maximum; 8 MHz and below also return 10 MHz.
		    if (requestBw > sm_WideBandIFBWThresholdInHz && requestBw <= sm_MediumBandIFBWThresholdInHz) {
                actualBw = sm_MediumBandIFBWThresholdInHz;
            }
            else if (requestBw > sm_MediumBandIFBWThresholdInHz) {
    		    // Only here is the container looked up; a null container for this IF type throws.
    		    actualBw = cont.MaxIFBw;
            }
			return actualBw;
		}

		/// <summary>
		/// Retrieves if we should go into wideband mode
		/// </summary>
		/// <param name="IFBW">requested IF BW</param>
		/// <param name="ifWideMax">if wide max requested bandwidth</param>
		/// <returns>if we need to go into wide band mode or not</returns>
		public virtual bool GoIntoWideBandMode(double IFBW, bool ifWideMax)
		{
		    // if IFWideMax config value is on, or blackmaxIfBw > wideIFBW, we must use wide band hardware
            return (ifWideMax || (IFBW > sm_WideBandIFBWThresholdInHz));
		}

        /// <summary>
        /// Preview the ADC Decimation value
        /// </summary>
        /// <param name="ifbw">hardware IF bandwidth</param>
        /// <param name="ifWideMax">if wide IF max was requested</param>
        /// <returns>the ADC decimation value</returns>
        private int PreviewDecRate(double ifbw, bool ifWideMax)
        {
            if (ifWideMax || (ifbw > sm_MediumBandIFBWThresholdInHz)) {
                return 1;
            }
            return 3;
        }

        /// <summary>
        /// Preview the IQ Decimation value
        /// </summary>
        /// <param name="ifbw">hardware IF bandwidth</param>
        /// <param name="ifWideMax">if wide IF max was requested</param>
        /// <param name="vDec">video decimation</param>
        /// <returns>the IQ decimation value</returns>
		private int PreviewIQDecRate(double ifbw, bool ifWideMax, int vDec)
		{
            return PreviewDecRate(ifbw, ifWideMax) * vDec;
		}

        /// <summary>
        /// Preview the IQ Video Decimation value
        /// </summary>
        /// <param name="ifbw">hardware IF bandwidth</param>
        /// <param name="ifWideMax">if wide IF max was requested</param>
        /// <returns>the IQ video decimation value</returns>
        private int PreviewVideoDecRate(double ifbw, bool ifWideMax)
        {
			// This is the same mapping as the narrowband case, we need the video decimation
			// so we use it on the wide band hardware also        
			if (ifWideMax || ifbw > sm_WideBandIFBWThresholdInHz) {
				return 2;
			}

			return 1;
        }

		/// <summary>
		/// Calculate extra trigger delay for IQ Wideband acquisitions.
		/// </summary>
		/// <param name="iqConfig">IQ acquisition configuration</param>
		/// <param name="adcSampleRate">sample rate</param>
		/// <returns>extra trigger delays for IQ Wideband acquisitions.</returns>
		private double CalculateExtraTriggerDelay(SacqBaseConfig iqConfig, double adcSampleRate)
        {
            double extraTriggerDelay = 0.0;
            TriggerSource archTriggerType = iqConfig.TriggerConfig.TriggerType;
            // Gated triggers are mapped to their frame sync source so the matching system delay
            // and video delay apply.
            if (archTriggerType == TriggerSource.GatedLO || archTriggerType == TriggerSource.GatedExt) {
                switch (iqConfig.TriggerConfig.FrameSyncMode) {
                case PeriodTrigSyncSource.PeriodicExternal:
                    {
                        archTriggerType = TriggerSource.FrameSyncExternalPeriodic;
                        break;
                    }
                case PeriodTrigSyncSource.PeriodicInternal:
                    {
                        archTriggerType = TriggerSource.FrameSyncInternalPeriodic;
                        break;
                    }
                case PeriodTrigSyncSource.Digital0:
                    {
                        archTriggerType = TriggerSource.FrameSyncDigital0;
                        break;
                    }
                case PeriodTrigSyncSource.Aux0:
                    {
                        archTriggerType = TriggerSource.Video;
                        break;
                    }
                default:
                    {
                        break;
                    }
                }
            }

            // Flatness filter delay is in ADC samples, so it is converted to seconds with the
            // decimated rate.
            extraTriggerDelay -= m_flatnessCompensator.IfFlatnessDelayCount / adcSampleRate;

            if (ToronadoTrigger.SystemPathDelayCompRequired(archTriggerType)) {
                extraTriggerDelay += m_SystemDelayCompensator.GetSystemDelay(archTriggerType);
            }

            // Medium band delays apply at 10 MHz and below, matching the PreviewIfBandwidth
            // threshold.
            if (iqConfig.IfBw <= sm_MediumBandIFBWThresholdInHz) {
                if (archTriggerType == TriggerSource.Video) {
                    extraTriggerDelay += m_DifMediumBandwidthVideoTriggerDelayAnalog;
                    // The digital video delay is a sample count and is scaled by the rate; the
                    // analog one is already in seconds.
                    extraTriggerDelay += m_DifMediumBandwidthVideoTriggerDelayDigital / adcSampleRate;
                }
                else {
                    extraTriggerDelay += m_DifMediumBandwidthDelay;
                }
            }
            else if (archTriggerType == TriggerSource.Video) {
                extraTriggerDelay += m_DifWideBandwidthVideoTriggerDelayAnalog;
                extraTriggerDelay += m_DifWideBandwidthVideoTriggerDelayDigital / adcSampleRate;

            }
            else {
                extraTriggerDelay += m_DifWideBandwidthDelay;
            }

            return extraTriggerDelay;
        }

	    private void DigitalIfPathDelaysRowChanged(object sender, CalFileChangedEventArgs e)
	    {
	        int index = e.Index;
            // Only rows 2 and 4 carry medium and wide band values; other rows are ignored.
            if (index <= 0) {
                return;
            }
            double val = e.Value;
	        switch(index) {
	        case 2:
		        m_DifMediumBandwidthDelay = val;
		        break;
	        case 4:
		        m_DifWideBandwidthDelay = val;
		        break;
	        default:
		        break;
	        }
	    }

	    private void DigitalIfPathVideoTriggerDelaysAnalogRowChanged(object sender, CalFileChangedEventArgs e)
	    {
	        int index = e.Index;
	        if (index <= 0) {
                return;
            }
	        double val = e.Value;
	        switch(index) {
	        case 2:
		        m_DifMediumBandwidthVideoTriggerDelayAnalog = val;
		        break;
	        case 4:
		        m_DifWideBandwidthVideoTriggerDelayAnalog = val;
		        break;
	        default:
		        break;
	        }
	    }
	
	    private void DigitalIfPathVideoTriggerDelaysDigitalRowChanged(object sender, CalFileChangedEventArgs e)
	    {
	        int index =  e.Index;
	        if (index <= 0) {
	            return;
            }
	        double val = e.Value;
	        switch(index) {
	        case 2:
		        m_DifMediumBandwidthVideoTriggerDelayDigital = val;
		        break;
	        case 4:
		        m_DifWideBandwidthVideoTriggerDelayDigital = val;
		        break;
	        default:
		        break;
	        }
	    }

        #region Private Members

        private const int sm_DefaultBufferSize = 8004096;
        private const double sm_WideBandIFBWThresholdInHz = 8e6;
        private const double sm_MediumBandIFBWThresholdInHz = 10e6;
        private const double sm_WideBandIFBWInHz = 25e6;
        private const double sm_WidebandTriggerDelay = 1.4e-6;
        
		/// <summary>
		/// iq result
		/// </summary>
        protected SacqIQResult m_IQResult;
        protected SacqIQConfig m_IQConfig;
        private SacqADCConfig m_AdcConfig;

        private SacqADCResult m_FreshResult;    // reset to initial value to avoid allocations/deallocations
        private SacqADCResult m_AdcResult;

        private SacqAdcGenerator m_adcGenerator;
        private IFFreqRespCompensator m_flatnessCompensator;
        private SystemDelayCompensator m_SystemDelayCompensator;
        private ToronadoTrigger m_ToronadoTrigger;
        private HWCapabilitiesContainer m_HWCapabilitiesContainer;
        private ToronadoDmaDriver m_ToronadoDmaDriver;
        private ToronadoMemoryController m_ToronadoMemoryController;

		//! path delay cal for medium bandwidth adq
		private double m_DifMediumBandwidthDelay;

		//! video trigger delays for medium bandwidth adq, analog
		private double m_DifMediumBandwidthVideoTriggerDelayAnalog;

		//! video trigger delays for medium bandwidth adq, digital
		private double m_DifMediumBandwidthVideoTriggerDelayDigital;

		//! path delay cal for wide bandwidth adq
		private double m_DifWideBandwidthDelay;

		//! video trigger delays for wide bandwidth adq, analog
		private double m_DifWideBandwidthVideoTriggerDelayAnalog;

		//! video trigger delays for wide bandwidth adq, digital
		private double m_DifWideBandwidthVideoTriggerDelayDigital;

		//! shift frequency in Hz
        private double m_ShiftFrequencyInHz;
		
		// adc acquisition sample period
		private double m_adcAcqSamplePeriod;

		// amplitude errors along the if bw gain
		private double m_AmpErrorsIfbwGain;

		private Agilent.SAPhysics.DSPSignal.ADCSignal m_CachedAdcSignal;
        private Agilent.SAPhysics.DSPSignal.IQSignal m_CachedIqSignal;
        #endregion
    }
}
