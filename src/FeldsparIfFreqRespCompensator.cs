using System;
using System.Xml.Serialization;
using System.IO;
using Agilent.Physics;
using System.Collections.Generic;
using System.Text;
using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.DspLib;

namespace HADS
{
	/// <summary>
	/// For Feldspar tier one compensation routines.  Handles step cals and compensation
	///	Subclasses can customize how this is done.
	/// </summary>
	/// <remarks>
	/// For compensators that store accuracy against frequency, the hardware lever value represents the frequency
	///	value instead of an index into a fixed table.
	/// </remarks>

	[CompensatorTypeAttribute(CompensatorAttributeType.CompensatorType.IFCompensator,
		CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
	public abstract class FeldsparIfFreqRespCompensator : Compensator
	{
		public String FallBackInterpolatorName;
		public String InterpolatorName;
		public bool ChangeAttenuator;

		protected ReceiverApiWrapper m_ReceiverApi;
		protected HADS.SigAcq.FeldsparReceiverTrigger m_ReceiverTrigger;
		protected HADS.SigAcq.SacqTriggerConfig m_TriggerConfig;
		protected UInt32 m_adjustmentAverages = 0;
		protected UInt32 m_stepCalAverages = 0;
		protected double m_stepCalSampleRate = 0.0;
		protected double m_startFreq = 0.0;
		protected double m_stopFreq = 0.0;
		protected int m_compensatorStates = 0;
		protected bool m_StepCalFilterDataStale = false;
		protected bool m_normalizeAverages = false;
		protected UInt32 m_baseAverages = 10000;

		protected double[] m_AdjustmentModel = null;
		protected double[] m_CalculatedAdjustmentModel = null;
		protected double[] m_ValidationModel = null;
		protected double[] m_StoredAdjustmentModel = null;

		private bool m_AdjustmentModelValid = false;
		private StepCalComplexResult[] m_stepCalFilterTable = null;
		private Complex[] m_CalAdjustment = null;
		private bool m_StepCalFilterDataValid = false;
		private bool m_alignAllStates = true;
		private double m_mechAttenValue = 10;
		private bool m_autoRange = false;
		private double m_mechAttenAutorangeStart = 22;
		private double m_AdjustmentModelStepRatio = 0; //reflects the gain variability of the end-to-end path
		private bool m_saveAdjustmentResult = false;

		//adjustment model parameters
		private DateTime m_TimeOfLastAdjustment = new DateTime();
		private double m_AdjustmentExpirationInterval;
		private double m_AdjustmentValidationThreshold;
		private bool m_StoredStepCalAdjustmentIsValid = false;
		private bool m_AdjustmentModelStale = true;
		private bool m_ForceAdjustmentModel = false;
		private double m_AdjustmentModelValidationError;
		private int m_ValidationRetryCount = 3;
		private bool m_forceFallBack = false;
		private FilterInterpolatorManager m_fallBackInterpolator = null;
		private FilterInterpolatorManager m_interpolator = null;

		private StepCalComplexResult respUp = new StepCalComplexResult();
		private StepCalComplexResult respDown = new StepCalComplexResult();
		private StepCalComplexResult respValidation = new StepCalComplexResult();
		private StepCalComplexResult currentStepCalFilter = new StepCalComplexResult();
		private FESignalRoute m_FESignalRoute = null;
		private int m_baseAverageAdjust = 1;
		private StringBuilder m_stepCalMessage = null;

		private int m_currentState = -1; //used to check if currentStepCalFilter filter is appropriate when looking
		//backwards in the step response
		private bool m_currentFilterFlip = false;

		private bool m_StoreRawStepCalResults = false;
		private Dictionary<int, RawStepResult> m_RawStepCalResults;
		/// <summary>
		/// Constructor
		/// </summary>
		public FeldsparIfFreqRespCompensator()
		{
			m_compensatorStates = 1;
			m_stepCalSampleRate = 100e6;
			m_mechAttenValue = 10;
			m_autoRange = false;
			m_mechAttenAutorangeStart = 22;
			m_alignAllStates = true;
			m_normalizeAverages = false;
			m_baseAverages = 10000;
			m_saveAdjustmentResult = false;
			m_AdjustmentModelStale = true;
			m_ValidationRetryCount = 3;
			m_forceFallBack = false;
			m_currentState = -1;
			m_StoreRawStepCalResults = false;
		}
		public bool AdjustmentModelValid
		{
			get { return m_AdjustmentModelValid; }
			set
			{
				// The flag can only become true when a non-empty model is loaded.
				m_AdjustmentModelValid = value &&
					(m_AdjustmentModel != null && m_AdjustmentModel.Length > 0);
			}
		}
		public double[] AdjustmentModel
		{
			// Callers get null rather than an unvalidated model.
			get { return m_AdjustmentModelValid ? m_AdjustmentModel : null; }
		}
        public Complex[] LoadedAdjustment
        {
            get 
            {
                if (this.m_AdjustmentModel != null)
                    return (m_ReceiverApi.ReceiverApi.Calibration as IFCalibration).LoadAdjustment(m_AdjustmentModel);
                else
                    return null;
            }
        }
        public Complex[] ValidationAdjustment
        {
            get
            {
                if (m_ValidationModel != null)
                    return (m_ReceiverApi.ReceiverApi.Calibration as IFCalibration).LoadAdjustment(m_ValidationModel);
                else
                    return null;
            }
        }
        public Complex[] StoredAdjustment
        {
            get
            {
                if (m_StoredAdjustmentModel != null)
                    return (m_ReceiverApi.ReceiverApi.Calibration as IFCalibration).LoadAdjustment(m_StoredAdjustmentModel);
                else
                    return null;
            }
        }
        public Complex[] CalculatedAdjustment
        {
            get
            {
                if (m_CalculatedAdjustmentModel != null)
                    return (m_ReceiverApi.ReceiverApi.Calibration as IFCalibration).LoadAdjustment(m_CalculatedAdjustmentModel);
                else
                    return null;
            }
        }
        public int CompensatorStates
		{
			get { return m_compensatorStates; }
		}
		public bool AlignAllStates
		{
			get { return m_alignAllStates; }
			set { m_alignAllStates = value; }
		}
		/// <summary>
		/// returns the averages used for the null values.
		/// </summary>
		public UInt32 StepCalAverages
		{
			get { return m_stepCalAverages; }
			// Setting the averages also sets the base used when averages are normalized.
			set { m_baseAverages = m_stepCalAverages = value; }
		}
		public double SampleRate
		{
			get { return m_stepCalSampleRate; }
		}
		public double MechAttenValue
		{
			get { return m_mechAttenValue; }
			set { m_mechAttenValue = value; }
		}
		/// <summary>
		/// In Autorange mode, compensator calibrates at all attenuation values in range
		/// (starting at AutorangeStart and decrementing by 2dB);
		/// if false will use only the value in MechAtten. Default is false.
		/// </summary>
		public bool Autorange
		{
			get { return m_autoRange; }
			set { m_autoRange = value; }
		}
		/// <summary>
		/// Starting point for autorange. Starts at this value and then decrements by 2 dB; will not
		/// exceed starting value. Defaults 22dB.
		/// </summary>
		public double MechAttenAutorangeStart
		{
			get { return m_mechAttenAutorangeStart; }
			set { m_mechAttenAutorangeStart = value; }
		}
		/// <summary>
		/// Normalizes the averages used for calstep so that the highest attenuation
		///	uses BaseAverages and high attenuations use BaseAverages * 10^(atten/10).
		///	This is used experimentally and doesn't seem to help much.
		/// </summary>
		public bool NormalizeAverages
		{
			get { return m_normalizeAverages; }
			set { m_normalizeAverages = value; }
		}
        public virtual bool ForceFallBack
        {
            get { return m_forceFallBack; }
            set { m_forceFallBack = value; }
        }
        public UInt32 AdjustmentAverages
        {
			get { return m_adjustmentAverages; }
            set { m_adjustmentAverages = value; }
        }
        public override bool CompensationState
		{
			get { return m_CompensationState; }
			set
			{
				m_CompensationState = value;
				if (!m_CompensationState && m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
				{
					(m_ReceiverApi.ReceiverApi.Calibration as IFCalibration).CorrectionEnabled = false;
				}
			}
		}
		public double AdjustmentModelStepRatio
		{
			get { return m_AdjustmentModelStepRatio; }
		}
		public bool SaveAdjustmentResult
		{
			get { return m_saveAdjustmentResult; }
			set { m_saveAdjustmentResult = value; }
		}
       #region adjustment model parameters

		/// <summary>
		/// time that the adjustment model was last updated
		/// </summary>
		public DateTime TimeOfLastAdjustment
        {
            get
            {
                return m_TimeOfLastAdjustment;
            }
            set
            {
                m_TimeOfLastAdjustment = value;
            }
        }
        public double AdjustmentExpirationInterval
        {
            get
            {
                return m_AdjustmentExpirationInterval;
            }
            set
            {
                m_AdjustmentExpirationInterval = value;
            }
        }
        public double AdjustmentValidationThreshold
        {
            get
            {
                return m_AdjustmentValidationThreshold;
            }
            set
            {
                m_AdjustmentValidationThreshold = value;
            }
        }
        public bool StoredStepCalAdjustmentIsValid   //comes from a validated store
        {
            get
            {
                return m_StoredStepCalAdjustmentIsValid;
            }
            set
            {
                m_StoredStepCalAdjustmentIsValid = value;
            }
        }
        public bool StoredStepCalAdjustmentIsUseable   //comes from a validated store
        {
            get
            {
				int requiredAdjustmentTerms = 0;
				int passbandValidationPoints = 0;
				GetAdjustmentParams(out passbandValidationPoints, out requiredAdjustmentTerms);

				// The stored model is usable only when flagged valid and its length equals the
				// hardware's required term count N.
				if (StoredStepCalAdjustmentIsValid && StoredAdjustmentModel != null
					&& StoredAdjustmentModel.Length == requiredAdjustmentTerms)
					return true;
				else
					return false;
            }
        }
        public double[] StoredAdjustmentModel
        {
            get
            {
                return m_StoredAdjustmentModel;
            }
            set
            {
                m_StoredAdjustmentModel = value;
            }
        }
        public bool AdjustmentModelHasExpired
        {
            get
            {
                // Expired when the last adjustment plus the interval in hours is now or earlier; a
                // zero interval makes it expire at once.
                if( DateTime.Compare(TimeOfLastAdjustment.AddHours(AdjustmentExpirationInterval),
                    DateTime.Now) <= 0)
                    return true;
                else
                    return false;
            }
        }
        public bool AdjustmentModelStale
        {
            get
            {
                return m_AdjustmentModelStale;
            }
        }
		public int ValidationRetryCount
		{
			get
			{
				return m_ValidationRetryCount;
			}
			set
			{
				m_ValidationRetryCount = value;
			}
		}
		public bool ForceAdjustmentModel
		{
			get
			{
				return m_ForceAdjustmentModel;
			}
			set
			{
				m_ForceAdjustmentModel = value;
			}
		}
		public double AdjustmentModelValidationError
        {
			get { return m_AdjustmentModelValidationError; }
        }
        public double[] CalculatedAdjustmentModel
        {
            get
            {
                return m_CalculatedAdjustmentModel;
            }
        }
		#endregion

		public StepCalComplexResult RespUp { get { return respUp; } }
		public StepCalComplexResult RespDown { get { return respDown; } }
		public StepCalComplexResult[] StepCalFilterTable { get { return m_stepCalFilterTable; } }

        /// <summary>
        /// Used to optionally override the computed compensator state.
        /// </summary>
        public int CurrentState
        {
            get { return m_currentState; }
            set { m_currentState = value; }
        }

        public abstract double GetFilterStartFrequency(int state);
        public abstract double GetFilterStopFrequency(int state);

		public bool StoreRawStepCalResults
		{
			get { return m_StoreRawStepCalResults; }
			set { this.m_StoreRawStepCalResults = value; }
		}

		[XmlIgnore]
		public Dictionary<int, RawStepResult> RawStepCalResults
		{
			get { return this.m_RawStepCalResults; }
		}
		/// <summary>
		/// Establishes a binding relation between this compensator and its hardware.
		/// Fetches references to all the hardware that it depends upon.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			// Binding clears all filter and model validity, so a model must be loaded again after
			// each bind.
			m_AdjustmentModelValid = false;
			m_StepCalFilterDataValid = false;
			m_StepCalFilterDataStale = true;
			if (FallBackInterpolatorName != null)
				m_fallBackInterpolator = hwMgr.GetHardware(FallBackInterpolatorName) as FilterInterpolatorManager;
			if (InterpolatorName != null)
				m_interpolator = hwMgr.GetHardware(InterpolatorName) as FilterInterpolatorManager;

			m_FESignalRoute = hwMgr.GetHardware("FESignalRoute") as FESignalRoute;
		}

		/// <summary>
		/// Sacq has been created, now create the step cal table.
		/// </summary>
		public override void Init()
		{
			// The table has one entry per compensator state, all null until measured or
			// interpolated; m_compensatorStates must be set before Init.
			m_stepCalFilterTable = new StepCalComplexResult[m_compensatorStates];

			m_TriggerConfig = new HADS.SigAcq.SacqTriggerConfig();
			// The trigger watches ADC overload while the step settles.
			m_TriggerConfig.TriggerType = TriggerSource.TriggerSourceAdcOverload;
			m_TriggerConfig.TriggerControlRoute = HADS.SigAcq.SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
		}

		/// <summary>
		/// Returns a step cal filter for the indicated state; null if no filter at that state
		/// </summary>
		public StepCalComplexResult StepCalFilter(int state)
		{
			// Out-of-range states return null instead of throwing.
			if (state >= 0 && state < m_compensatorStates)
			{
				return m_stepCalFilterTable[state];
			}
			return null;
		}

		/// <summary>
		/// Saves a step cal filter for the indicated state and invalidates display versions
		/// </summary>
		public void StepCalFilter(int state, StepCalComplexResult dataIn)
		{
			// The setter does not check the range, so an out-of-range state throws.
			m_stepCalFilterTable[state] = dataIn;
			m_currentState = -1;
		}
        public double GetFrequency(StepCalFrequency which)
        {
			IFCalibration fr = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;

            // Returned unchanged when the receiver calibration is not an IFCalibration.
            double frequency = 1.0e9;
            double nco = 0.0;

            if (fr != null)
            {
                switch (which)
                {
                    case StepCalFrequency.setupFrequency:
                        frequency = fr.IfFreqShift - nco;
                        break;

                    case StepCalFrequency.firstModelFrequency:
                        frequency = fr.AdjFreqShift + fr.IfFreqShift - nco;
                        break;

                    case StepCalFrequency.secondModelFrequency:
                        frequency = -fr.AdjFreqShift + fr.IfFreqShift - nco;
                        break;

                    case StepCalFrequency.validationFrequency:
                        frequency = - nco;
                        break;
                }
            }
            return frequency;
        }
        /// <summary>
        /// Setups up a first model step cal measurement. Gets called by the calibration swp
        /// </summary>
        public void DoFirstModelStep(int which, AbortHandler abortHandler)
        {
			IFCalibration fr = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
			CalOptions opt = CalOptions.Feldspar | CalOptions.AdjusterOff;
            StepCalComplexResult response = new StepCalComplexResult();

            fr.SetUpStepCal(m_ReceiverApi.ReceiverApi, (int)m_adjustmentAverages, opt);
            try
            {
                bool abortFlag = false;
                if (m_ReceiverTrigger != null)
                {
                    // A failed or aborted settle returns without changing the stored responses.
                    if (m_ReceiverTrigger.WaitForSettle(m_TriggerConfig, abortHandler, 0) != SacqReturnCODE.sacqReturnOK)
                    return;
                }
                using(new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                { 
                    RawStepResult raw = fr.MeasureStep(m_ReceiverApi.ReceiverApi, (int)m_adjustmentAverages, opt,
                        abortHandler.getAbortEvent(ref abortFlag));
                    if (!abortFlag)
                    {
                        response = fr.CalculateCorrectionFilter(raw, opt);
                    }

                    if(m_saveAdjustmentResult)
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(Complex[]));
                        StreamWriter sw = new StreamWriter(CorrectionName + "_FistStepData.xml");
                        serializer.Serialize(sw, raw.StepData);
                        sw.Close();
                        serializer = new XmlSerializer(typeof(StepCalComplexResult));
                        sw = new StreamWriter(CorrectionName + "_FistStepResp.xml");
                        serializer.Serialize(sw, response);
                        sw.Close();
                    }
       
                    switch (which)
                    {
                        case 0:
                            respUp = response;
                            // Measurement 0 clears the validation response, so measurement 1 must
                            // follow it before DoStepCalAdjustment.
                            respValidation = null;
                            break;
                        case 1:
                            respValidation = response;
                            break;
                    }
                }
            }
            finally
            {
                abortHandler.releaseAbortEvent();
            }
        }

        /// <summary>
        /// setups up a second model step cal measurement. Gets called by the calibration sweep
        /// </summary>
        public void DoSecondModelStep(AbortHandler abortHandler)
        {
			IFCalibration fr = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
            // Note that we need to use the new AdjusterOn calibration options to have the second filter loaded onto adjuster B.
			CalOptions opt = CalOptions.Feldspar | CalOptions.AdjusterOn;


            fr.SetUpStepCal(m_ReceiverApi.ReceiverApi, (int)m_adjustmentAverages, opt);
            try
            {
                bool abortFlag = false;
                if (m_ReceiverTrigger != null)
                {
                    if (m_ReceiverTrigger.WaitForSettle(m_TriggerConfig, abortHandler, 0) != SacqReturnCODE.sacqReturnOK)
                        return;
                }
                using(new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                { 
                    RawStepResult raw = fr.MeasureStep(m_ReceiverApi.ReceiverApi, (int)m_adjustmentAverages, opt,
                        abortHandler.getAbortEvent(ref abortFlag));
                    if (!abortFlag)
                    {
                        respDown = fr.CalculateCorrectionFilter(raw, opt);;
                        if(m_saveAdjustmentResult)
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(Complex[]));
                            StreamWriter sw = new StreamWriter(CorrectionName + "_SecondStepData.xml");
                            serializer.Serialize(sw, raw.StepData);
                            sw.Close();
                            serializer = new XmlSerializer(typeof(StepCalComplexResult));
                            sw = new StreamWriter(CorrectionName + "_SecondStepResp.xml");
                            serializer.Serialize(sw, respDown);
                            sw.Close();
                        }
                    }
                }
            }
            finally
            {
                abortHandler.releaseAbortEvent();
            }
        }

        /// <summary>
        /// Calculates the steping cal filters for pseudo-inverse and direct filter
        /// must setup hardware back from sweep; must produce step cal response
        ///	respUp before calling; only calculates
        ///	response for the up filter, assumes the down filter has already been
        ///	calculated with DoSecondModelStep
        /// </summary>
        /// <returns>false if an adjustment model contains NaN values</returns>
        public bool DoStepCalAdjustment(AbortHandler abortHandler)
        {
			IFCalibration fr = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;

            // respDown must already hold the second model step from DoSecondModelStep; a zero down
            // StepMagnitude makes the ratio infinite or NaN without an exception.
            m_AdjustmentModelStepRatio = respUp.StepMagnitude / respDown.StepMagnitude;

            // The calculated model pairs the up response with the down response; the validation
            // model below pairs the validation response with the same down response, so both share
            // one reference.
            fr.CreateAdjustment(respUp.Coefficients, respDown.Coefficients, out m_CalculatedAdjustmentModel);

            // A NaN anywhere rejects the model before validation runs, and
            // m_CalculatedAdjustmentModel keeps the rejected values.
            for (int i = 0; i < m_CalculatedAdjustmentModel.Length; i++)
            {
                if (Double.IsNaN(m_CalculatedAdjustmentModel[i]))
                {
                    return false;
                }
            }

            // respValidation is set to null by DoFirstModelStep(0) and only filled by
            // DoFirstModelStep(1), so that measurement must come after the first one or this line
            // throws.
            fr.CreateAdjustment(respValidation.Coefficients, respDown.Coefficients, out m_ValidationModel);
            for (int i = 0; i < m_ValidationModel.Length; i++)
            {
                if (Double.IsNaN(m_ValidationModel[i]))
                {
                    return false;
                }
            }

            // The return value is not checked; the mismatch is only recorded in
            // AdjustmentModelValidationError for the caller to compare with
            // AdjustmentValidationThreshold.
            this.ValidateAdjustmentModel(m_CalculatedAdjustmentModel,m_ValidationModel);
            return true;
        }

		/// <summary>
		/// Runs the step cal over the compensator states, falling back to the fallback
		/// interpolator when the step cal overloads.
		/// </summary>
		/// <returns>Messages describing how the step cal was executed.</returns>
		public string DoStepCal(AbortHandler abortHandler)
		{
			m_stepCalMessage = new StringBuilder();
			try
			{
				// Forcing fallback takes the same path as a real overload exception.
				if (m_forceFallBack)
					throw new ApplicationException("StepCal Overload");
				DoStandardStepCal(abortHandler);
			}
			catch (ApplicationException overload)
			{
				// Without a valid fallback interpolator the overload is rethrown to the caller and
				// no message is returned.
				if (m_fallBackInterpolator != null && m_fallBackInterpolator.Valid)
				{
					m_stepCalMessage.Append("Executing fallback interpolator.\n");
					DoInterpolateStepCal(abortHandler, m_fallBackInterpolator);
				}
				else
					throw overload;
			}
			// The builder is cleared so later calls outside DoStepCal do not append to a finished
			// message.
			StringBuilder messageBuilder = m_stepCalMessage;
			m_stepCalMessage = null;
			return messageBuilder.ToString();
		}
		/// <summary>
		/// Programs receiver for best SNR and restores NCO
		/// </summary>
		public void DoCleanup()
		{
			// It is not safe to call Apply and just blindly ignore the ApplicationException.
			// Instead, we should treat it as a signal that the hardware did not initialize.
			try 
			{ 
				m_ReceiverApi.ReceiverApi.Apply(true); 
				m_ReceiverApi.ReceiverApi.Stop();

			}
			catch( ApplicationException)
			{
				// Something went awry. We should treat it as a signal that the hardware did not initialize.
				((ReceiverSettings)m_ReceiverApi.ReceiverApi).Reset();
			}
		}
		public virtual void DoFreqRespCompensation(bool doReverseFilter)
		{
			if (m_CompensationState)
			{
				if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
				{
					IFCalibration fr = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
					int state = GetStateFromHardware();
					SetCurrentCorrectionFilter(state, doReverseFilter, StepCalFilter(state));

					if (m_StepCalFilterDataValid)
					{
						//always reload if stale even if dig corrections display is off
						if (m_StepCalFilterDataStale || !fr.CorrectionEnabled)
						{
							fr.SetCorrectionFilter(currentStepCalFilter);
							m_StepCalFilterDataStale = false;
						}
						fr.CorrectionEnabled = true;
					}
					else
						fr.CorrectionEnabled = false;
				}
			}
			else
			{
				// Set the correction filter stale so that we know we need to initialize
				// the hardware when we finally enable compensation again.
				if (m_StepCalFilterDataStale)
					(m_ReceiverApi.ReceiverApi.Calibration as IFCalibration).CorrectionEnabled = false;
			}
		}
		/// <summary>
		/// Setup the hardware from an input state and perform *any* manipulations legacy
		/// code may require. The primary purpose for this function is to perform state
		/// related setup and normalized averages. This will be reviewed later.
		/// </summary>
		/// <param name="state">Hardware state to set.</param>
		/// <returns></returns>
		public virtual double SetupHardwareFromState(int state)
		{
			return 0.0;
		}
		/// <summary>
		/// Sets the hardware to the highest SNR configuration. This is useful for determining
		/// automatic ranging values. This function should probably be moved to the AdcRange
		/// component.
		/// </summary>
		public void SetupHighestSNRState()
		{
			//Stated simply, setup the hardware to the highest SNR setting. If interpolators are
			//enabled then use them, otherwise let the function choose the state.
			int highestState;
			if (m_interpolator != null && m_interpolator.Valid)
				highestState = m_interpolator.GetHighestSNRState(m_compensatorStates);
			else if (m_fallBackInterpolator != null && m_fallBackInterpolator.Valid)
				highestState = m_fallBackInterpolator.GetHighestSNRState(m_compensatorStates);
			else
				highestState = 0;
			SetupHardwareFromState(highestState);
		}
		/// <summary>
		/// String version of a state. This is primarily used for saving and loading
		/// fine calibration files. If the implementor does not override this function
		/// it will always return "All", as that is the endpoint of the base class.
		/// </summary>
		public virtual string GenerateStringFromState(int state)
		{
			return "All";
		}
		/// <summary>
		/// Integer value for a state given a string. This is primarily used for saving
		/// and loading fine calibration files. If the implementor does not override this
		/// function it will always return state 0 as that is the "All" endpoint.
		/// </summary>
		public virtual int GetStateFromString(string state)
		{
			if (String.Equals(state, "All"))
				return 0;
			return -1;
		}
		/// <summary>
		/// Current state from the dependent hardware. This function should be
		/// overriden by implementors of compensators with states.
		/// </summary>
		public virtual int GetStateFromHardware()
		{
			return 0;
		}
		/// <summary>
		/// Validation of the step cal signal: checks the step magnitude and its jitter
		/// against the given limits.
		/// </summary>
		/// <param name="frequencyEnum"></param>
		/// <param name="limits"></param>
		/// <param name="abortHandler"></param>
		public StepCalValidationHelper ValidateStepCalSignal(StepCalFrequency frequencyEnum, StepCalValidationLimits limits, AbortHandler abortHandler)
		{
			StepCalValidationHelper returnValue = MeasureStepCalSignal(frequencyEnum, 1, abortHandler);
			if (!returnValue.IsStepCalError)
			{
				//we have a step, but also need to check for sufficient jitter
				StepCalValidationHelper singleStep = returnValue;
				// Jitter is only checked when a single record shows a large enough step.
				if (singleStep.StepMagnitude < limits.StepMagnitudeLimit)
				{
					returnValue.Result = StepCalValidationResult.stepCalTooLow;
				}
				else
				{
					//got a step, now process a few more records to check for jitter
					StepCalValidationHelper averagedSteps = MeasureStepCalSignal(frequencyEnum, 100, abortHandler);
					if (averagedSteps.IsStepCalError)
					{
						returnValue.Result = averagedSteps.Result;
					}
					else
					{
						returnValue.SetStepCalJitterData(averagedSteps.StepCalMagnitudeData);
						// A ratio below the limit is reported as jitter.
						if (returnValue.JitterRatio < limits.JitterRatioLimit)
						{
							returnValue.Result = StepCalValidationResult.stepCalJitter;
						}
					}
				}
			}
			return returnValue;
		}
        /// <summary>
        /// Measures the step signal with a the requested number of averages.
        /// </summary>
        /// <param name="frequencyEnum"></param>
        /// <param name="averages"></param>
        /// <returns></returns>
        public StepCalValidationHelper MeasureStepCalSignal(StepCalFrequency frequencyEnum, 
                                                            int averages, AbortHandler abortHandler)
        {
            bool abortFlag = false;
            StepCalValidationHelper returnValue = new StepCalValidationHelper(StepCalValidationResult.stepCalOkay);
			IFCalibration fr = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
			CalOptions option = CalOptions.Feldspar | CalOptions.Validate;

            switch (frequencyEnum)
            {
                case StepCalFrequency.firstModelFrequency:
                    option |= CalOptions.AdjusterOff;
                    break;
                case StepCalFrequency.secondModelFrequency:
                    option |= CalOptions.AdjusterOn;
                    break;
                case StepCalFrequency.setupFrequency:
                    break;
            }

            // Without valid hardware nothing is set up, so no abort event is taken or released
            // here.
            if (!m_ReceiverApi.ValidHardware)
            {
                returnValue.Result = StepCalValidationResult.stepCalBadHardware;
                return returnValue;
            }
            try
            {
                //We need to ensure everything is reset to a known state.
                fr.SetUpStepCal(m_ReceiverApi.ReceiverApi, averages, option);

                using(new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                {
                    RawStepResult raw;
                    if (m_ReceiverTrigger != null)
                    {
                        SacqReturnCODE rc = SacqReturnCODE.sacqReturnOK;
                        if ((rc = m_ReceiverTrigger.WaitForSettle(m_TriggerConfig, abortHandler, 0)) != SacqReturnCODE.sacqReturnOK)
                        {
                            if (rc == SacqReturnCODE.sacqReturnABORTED)
                                returnValue.Result = StepCalValidationResult.stepCalAbort;
                            else
                                returnValue.Result = StepCalValidationResult.stepCalMeasurementError;
                            return returnValue;
                        }
                    }

                    raw = fr.MeasureStep(m_ReceiverApi.ReceiverApi, averages, option,
                        abortHandler.getAbortEvent(ref abortFlag));

                    returnValue.SetStepCalMagnitudeData(raw.StepData);
                }
            }
            catch (System.ApplicationException)
            {
                returnValue.Result = StepCalValidationResult.stepCalOverload;
             }
            catch (Exception)
            {
                returnValue.Result = StepCalValidationResult.stepCalMeasurementError;
            }
            finally
            {
                abortHandler.releaseAbortEvent();
            }
            return returnValue;
        }
        public void LoadAdjustment(double[] newAdjustment)
        {
            // Loading marks the model valid without checking its contents, and stale until the
            // next standard step cal.
            m_AdjustmentModel = newAdjustment;
            m_AdjustmentModelStale = true;
            m_AdjustmentModelValid = true;
        }

		#region private/protected functions
		protected void SetCurrentCorrectionFilter(int state, bool doReverseFilter,
			StepCalComplexResult correction)
		{
			//Check if the requested filter is already in place and return if so

			if (null != correction)
			{
				// The filter is rebuilt only when the state or the reverse flag changes, which
				// avoids reloading the hardware on every call.
				if (state != m_currentState || m_currentFilterFlip != doReverseFilter)
				{
					m_currentState = state;
					m_currentFilterFlip = doReverseFilter;
					currentStepCalFilter = FrequencyTranslateFilter(correction, doReverseFilter);
					m_StepCalFilterDataValid = true;
					m_StepCalFilterDataStale = true;
				}
			}
			// A null correction clears the current filter so DoFreqRespCompensation turns
			// correction off for this state.
			if (null == correction)
			{
				currentStepCalFilter = null;
				m_StepCalFilterDataValid = false;
				m_currentState = -1;
			}
		}
		protected double ChangeMechAtten(double signalLoss)
		{
			double attenChange = 0;
			if (ChangeAttenuator)
			{
				// The change is rounded down to an even number of dB, for example a loss of 7.3
				// gives 6.
				attenChange = Math.Floor(signalLoss / 2) * 2;
				// The attenuator is never driven below 6 dB; with 10 dB set and a loss of 8 the
				// change is limited to 4.
				if (MechAttenValue - attenChange < 6)
					attenChange = MechAttenValue - 6;
				m_FESignalRoute.MechAttenValueInDB = MechAttenValue - attenChange;
			}
			// Returns the part of the loss not taken up by the attenuator, for example 7.3 less 6
			// leaves 1.3.
			return signalLoss - attenChange;
		}

		/// <summary>
		/// Performs a step cal for all state in the table or performs an interpolation between a subset
		///	of states.
		/// </summary>
		private void DoStandardStepCal(AbortHandler abortHandler)
		{
			List<int> states;
			// Every state is measured unless a valid interpolator exists and AlignAllStates is
			// false.
			if (m_interpolator == null || !m_interpolator.Valid || m_alignAllStates)
			{
				m_stepCalMessage.Append("Executing standard Step Cal.\n");
				states = new List<int>();
				//This full step cal mode.
				m_baseAverageAdjust = 1;    //No normalization correction for full step cal.
                for (int state = 0; state < m_compensatorStates; state++)
                {
                    states.Add(state);
                    DoStepCal(state, abortHandler);
                }
			}
			else
			{
				m_stepCalMessage.Append("Executing Interpolator.\n");
				states = DoInterpolateStepCal(abortHandler, m_interpolator);
			}
			// Coefficients are built from the states measured in this run, including those
			// measured when interpolation was unhealthy.
			if (m_interpolator != null && m_interpolator.Valid)
			{
				m_interpolator.CreateCoeffs(m_stepCalFilterTable, states, SampleRate);
			}
			//Create a set of coefficients for the backup stepcal interpolator
			if (m_fallBackInterpolator != null && m_fallBackInterpolator.Valid)
			{
				m_fallBackInterpolator.CreateCoeffs(m_stepCalFilterTable, states, SampleRate);
			}
			// Marks the adjustment model as used by a completed step cal; an exception above
			// leaves it stale.
			m_AdjustmentModelStale = false;
		}

		/// <summary>
		/// Execute the interpolator can see if interpolation coefficients are healthy.
		/// Compensator states should be reset if coefficients are no longer healthy.
		/// </summary>
		/// <param name="abortHandler"></param>
		private List<int> DoInterpolateStepCal(AbortHandler abortHandler,
			FilterInterpolatorManager interpolator)
		{
			List<int> states = new List<int>();
			// The interpolator's average adjust scales the normalized averages for every state
			// measured here.
			m_baseAverageAdjust = interpolator.AverageAdjust;
			int[] requiredStates = interpolator.GetRequiredStates(m_compensatorStates);
			for (int i = 0; i < requiredStates.Length; i++)
			{
				states.Add(requiredStates[i]);
				DoStepCal(requiredStates[i], abortHandler);
			}
			// Only a healthy interpolator that passes its test states fills the other states by
			// interpolation; otherwise the output states are measured directly and added to the
			// list.
			if (interpolator.Healthy && interpolator.CheckTestStates(m_stepCalFilterTable, SampleRate))
			{
				m_stepCalMessage.AppendFormat("Normal interpolator execution -- {0:F4} dB.\n", interpolator.Error);
				interpolator.Interpolate(m_stepCalFilterTable);
			}
			else
			{
				m_stepCalMessage.AppendFormat("Creating interpolator coefficients -- {0:F4} dB.\n", interpolator.Error);
				int[] outputStates = interpolator.GetOutputStates(m_compensatorStates);
				for (int i = 0; i < outputStates.Length; i++)
				{
					DoStepCal(outputStates[i], abortHandler);
					states.Add(outputStates[i]);
				}
			}
			return states;
		}
		/// <summary>
		/// Does the actual calstep stimulus and capture to calculate filters.  Will *not* go onto
		/// the hardware and setup the correction filters.
		/// </summary>
		/// <param name="state"></param>
		private void DoStepCal(int state, AbortHandler abortHandler)
		{
			IFCalibration fr = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
			CalOptions opt = CalOptions.None;

			// SetupHardwareFromState returns the attenuation used to scale the averages, so it
			// must run before SetUpStepCal reads m_stepCalAverages.
			NormalizedAverages(SetupHardwareFromState(state));

            // Without a valid adjustment model the state is left unmeasured and its table entry
            // keeps any earlier filter or null; the hardware has still been set up for the state.
            if (!m_AdjustmentModelValid)
                return;

			m_CalAdjustment =  fr.LoadAdjustment(m_AdjustmentModel);

			fr.SetUpStepCal(m_ReceiverApi.ReceiverApi, (int)m_stepCalAverages, opt);
			try
			{
				bool abortFlag = false;
				if (m_ReceiverTrigger != null)
				{
					if (m_ReceiverTrigger.WaitForSettle(m_TriggerConfig, abortHandler, 0) != 
						SacqReturnCODE.sacqReturnOK)
						return;
				}
				using(new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
				{
					RawStepResult raw = fr.MeasureStep(m_ReceiverApi.ReceiverApi, (int)m_stepCalAverages, opt,
						abortHandler.getAbortEvent(ref abortFlag));
					if (m_StoreRawStepCalResults)
					{
						if (m_RawStepCalResults == null)
							m_RawStepCalResults = new Dictionary<int, RawStepResult>();
						// A repeated state replaces its earlier raw result, so only the latest
						// measurement per state is kept.
						if (m_RawStepCalResults.ContainsKey(state))
							m_RawStepCalResults.Remove(state);
						m_RawStepCalResults.Add(state, raw);
					}
					// On abort the raw result may already be stored but the filter table entry is
					// left unchanged.
					if (!abortHandler.abortRequested())
					{
						StepCalComplexResult response = fr.CalculateCorrectionFilter(raw, opt);
						m_stepCalFilterTable[state] = response;
						// Resetting the current state forces the next SetCurrentCorrectionFilter
						// to rebuild and reload the filter even if the state is the same.
						m_currentState = -1;
					}
				}
			}
			finally
			{
				abortHandler.releaseAbortEvent();
			}
		}

		/// <summary>
		/// Normalize this in conjunction with the EMI measurement. Probably best
		/// placed in a sacq or filter calibration unit instead of the base
		/// compensator.
		/// </summary>
		/// <param name="attenuation"></param>
		private void NormalizedAverages(double attenuation)
		{
			// normalize the averages if normalizeAverages is set true
			if (m_normalizeAverages)
			{
				// Attenuation is capped at 40 dB, so the factor is at most 10^4; with 10000 base
				// averages and adjust 1 that gives 100000000 averages, and 20 dB gives 1000000.
				double atten = Math.Min(attenuation, 40);
				// The product is cast without a range check, so a large base or adjust value can
				// overflow the unsigned result.
				m_stepCalAverages = (UInt32)(Math.Pow(10.0, atten / 10.0) * m_baseAverages * m_baseAverageAdjust);
			}
		}

        /// <summary>
        /// Loads the calculated and the validation adjustment models and records the largest
        /// mismatch of their real parts over the passband validation points as the
        /// adjustment model validation error.
        /// </summary>
        /// <param name="newModel"></param>
        /// <param name="validationModel"></param>
        /// <returns></returns>
        private bool ValidateAdjustmentModel(double[] newModel, double[] validationModel)
        {
			IFCalibration fr = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
			int requiredAdjustmentTerms = 0;
			int passbandValidationPoints = 0;
			Complex[] adjustmentComplex, validationComplex;

			GetAdjustmentParams(out passbandValidationPoints, out requiredAdjustmentTerms);
			adjustmentComplex = fr.LoadAdjustment(newModel);
			validationComplex = fr.LoadAdjustment(validationModel);

			// compute passband errors
			double fresult;
			double largestMismatch = 0;
			// Indexes the first ncor points of both loaded adjustments, so LoadAdjustment must
			// return at least that many values for each model.
			for(int i = 0; i < passbandValidationPoints; i++)
			{
				// Points where both real parts sum to zero are skipped, so they never add to the
				// mismatch.
				if(adjustmentComplex[i].re + validationComplex[i].re != 0)
				{
					fresult = Math.Abs(adjustmentComplex[i].re - validationComplex[i].re);
					if(fresult > largestMismatch)
						largestMismatch = fresult;
				}
			}
			// The error is the largest absolute difference of real parts, for example 1.02 against
			// 0.99 gives 0.03.
			m_AdjustmentModelValidationError = largestMismatch;
			return true;
        }

		/// <summary>
		/// Performs any required adjustment translation given the hardware path and the
		/// existing correction properties.
		/// </summary>
		protected StepCalComplexResult FrequencyTranslateFilter(StepCalComplexResult correction,
			bool doReverseFilter)
		{
			// Without reversal the same object is returned, not a copy.
			StepCalComplexResult transformedCorrection = correction;
			if (doReverseFilter)
			{
				transformedCorrection = correction.CloneReversed();
			}
			return transformedCorrection;
		}
		/// <summary>
		/// Retrieves underlying adjustment parameters for the hardware in use.
		/// </summary>
		private void GetAdjustmentParams(out int passbandValidationPoints, out int requiredAdjustmentTerms)
		{ 
			// This portion of the algorithm is highly hardware dependent. Should we ever get around to doing
			// a suitcase less attached to a receiver assembly we might perform this routine straight with the IF.
			// At this time it makes sense to leave it in the Feldspar compensator as getting the hardware is tricky.
			IFCalibration fr = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
			// ncor is the count of passband validation points and N the required number of
			// adjustment terms.
			passbandValidationPoints = fr.ncor;
			requiredAdjustmentTerms = fr.N; 

		}
		#endregion
	}
}
