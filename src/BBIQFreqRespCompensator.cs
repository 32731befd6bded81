using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.RFModel.AttenProvision;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.BBIQ;

namespace HADS
{
    /// <summary>
    /// This abstract class describes an interface to the Zoom BBIQ implementation-specific hardware-higher level obstractions,
    /// that can be used by the Digitized-IF Compensator object.
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.IFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class BBIQFreqRespCompensator : Compensator
    {
        /// <summary>
        /// Default length, in taps, of a correction filter. Only exposed through
        /// DefaultFilterTapsLength; the calibration calls here do not read it.
        /// </summary>
        private const int sm_DefaultFilterTapsLength = 512;

        /// <summary>
        /// Expected length of a crosstalk data array. Only exposed through CrosstalkDataLength;
        /// stored arrays are not checked against it.
        /// </summary>
        private const int sm_CrosstalkDataLength = 1802;

        private ReceiverApiWrapper m_ReceiverApi;
        private GainRatio m_BBIQGainI;
        private GainRatio m_BBIQGainQ;
        private IBBIQSignalRoute m_BBIQSignalRoute;
        private ProbeManager m_BBIQProbeManager;
        /// <summary>
        /// The three tables below are keyed by the int from GenerateHashKey, which combines input,
        /// impedance and gain. Each entry therefore belongs to one path at one impedance and gain
        /// setting.
        /// </summary>
        private System.Collections.Hashtable m_filterCoefficientsPerPathHT;
        private System.Collections.Hashtable m_filterDelayPerPathHT;
        private System.Collections.Hashtable m_crosstalkDataPerPathHT;
        /// <summary>
        /// Holds every BBIQInputEnum value in declaration order. CompensateCurrentPaths uses the
        /// position in this array as the probe port index, so the enum order must stay I, IBar, Q,
        /// QBar (ports 0 to 3).
        /// </summary>
        private BBIQSignalRouteEnums.BBIQInputEnum[] m_inputEnumSelections;
        private int m_defaultAlignmentNumberOfAverages;
        /// <summary>
        /// The four per-gain counts start at 0. They are set only when rows 2 to 5 of the step
        /// calibration constant file raise ItemChanged.
        /// </summary>
        private int m_numberOfAveragesGain1;
        private int m_numberOfAveragesGain2;
        private int m_numberOfAveragesGain4;
        private int m_numberOfAveragesGain8;
        private int m_numberOfAveragesProbes;
        private bool m_AlignmentErrorVerification;

        #region public constructor, properties and methods

        /// <summary>
        /// Constructor that initializes the member variables
        /// </summary>
        public BBIQFreqRespCompensator()
        {
            Agilent.Physics.Logging.PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "Constructing BBIQFreqRespCompensator object");
            m_filterCoefficientsPerPathHT = new System.Collections.Hashtable();
            m_filterDelayPerPathHT = new System.Collections.Hashtable();
            m_crosstalkDataPerPathHT = new System.Collections.Hashtable();
            m_inputEnumSelections = ((BBIQSignalRouteEnums.BBIQInputEnum[])(System.Enum.GetValues(typeof(BBIQSignalRouteEnums.BBIQInputEnum))));
            // 20000 is the starting value for both the default and the probe average counts. Cal
            // file rows 1 and 6 can overwrite them later.
            m_defaultAlignmentNumberOfAverages = 20000;
            m_numberOfAveragesProbes = 20000;
            m_AlignmentErrorVerification = true;
        }

        public static int DefaultFilterTapsLength
        {
            get
            {
                return sm_DefaultFilterTapsLength;
            }
        }

        public static int CrosstalkDataLength
        {
            get
            {
                return sm_CrosstalkDataLength;
            }
        }

        /// <summary>
        /// Gets and sets the BBIQ compensation state.
        /// </summary>
        public override bool CompensationState
        {
            // Returns false when no receiver is bound, so a caller cannot tell "disabled" apart
            // from "no hardware".
            get
            {
                bool compensationState = false;

                if ((null != m_ReceiverApi) && (null != m_ReceiverApi.ReceiverApi))
                {
                    compensationState = (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).CorrectionEnabled;
                }
                return compensationState;
            }

            set
            {
                if ((null != m_ReceiverApi) && (null != m_ReceiverApi.ReceiverApi))
                {
                    (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).CorrectionEnabled = value;
                }
            }
        }

        public bool AlignmentErrorVerification
        {
            get
            {
                return m_AlignmentErrorVerification;
            }

            set
            {
                m_AlignmentErrorVerification = value;
            }
        }

        #region Setup methods

        /// <summary>
        /// Binds the compensator to the hardware if it is available(NA compensators are bound to the corresponding NA
        /// hardware components while the Zoom BBIQ compensator is bound to the Zoom BBIQ driver)
        /// </summary>
        /// <param name="hwMgr">Reference to the Hardware Manager that exposes the hardware component list</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Subscribing here is what allows cal file rows to change the average counts. Without
            // the handler, the per-gain counts stay 0.
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("BBIQ_StepCalibrationConstant") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(StepCalibrationConstantRowChanged);
            }

            // Each lookup uses "as", so a missing or differently typed component leaves the field
            // null. Every method below checks for null before use.
            m_ReceiverApi = hwMgr.GetHardware("BBIQReceiverApiWrapper") as ReceiverApiWrapper;

            m_BBIQGainI = hwMgr.GetHardware("BBIQGainI") as GainRatio;
            m_BBIQGainQ = hwMgr.GetHardware("BBIQGainQ") as GainRatio;
            m_BBIQSignalRoute = hwMgr.GetHardware("BBIQSignalRoute") as IBBIQSignalRoute;
            m_BBIQProbeManager = hwMgr.GetHardware("ProbeManager") as ProbeManager;
        }

        /// <summary>
        /// Initializes the BBIQ compensator synchronously.
        /// </summary>
        public override void Init()
        {
            // m_sync is raised only while correction is being enabled, and is lowered again before
            // returning.
            m_sync = true;

            if ((null != m_ReceiverApi) && (null != m_ReceiverApi.ReceiverApi))
            {
                ((BbiqCalibration)(m_ReceiverApi.ReceiverApi.Calibration)).CorrectionEnabled = true;
            }
            m_sync = false;
        }

        #endregion

        /// <summary>
        /// Contains the implementation-specific code that is needed in order to setup the receiver for alignment, if alignment is required.
        /// Called by the Initiate iteration state.
        /// </summary>
        public virtual void SetupReceiverForAlignment()
        {
        }

        /// <summary>
        /// Contains the implementation-specific code that is needed in order to acquire the crosstalk measurements from the hardware, during step calibration, if crosstalk measurements are required.
        /// </summary>
        /// <param name="inputConfig">Is the input configuration enumeration that indicates whether an alignment for the I or the IBar path must be performed.</param>
        /// <returns>The rawData from the input configuration (I/IBar)</returns>
        public virtual StepCalResult GetRawDataForCrosstalkCorrection(InputConfigEnum inputConfig, Agilent.Physics.AbortHandler abortHandler)
        {
            // The per-gain count applies only at 50 ohm with a gain of exactly 1, 2, 4 or 8. A 1
            // MOhm input, or a gain of 0 because no gain hardware is bound, keeps the default
            // count.
            int numberOfAverages = m_defaultAlignmentNumberOfAverages;

            if (FindImpedanceFromInput(BBIQSignalRouteEnums.BBIQInputEnum.I_Input) == 50)
            {
                switch ((int)FindGainFromInput(BBIQSignalRouteEnums.BBIQInputEnum.I_Input))
                {
                    case 1:
                        numberOfAverages = m_numberOfAveragesGain1;
                        break;
                    case 2:
                        numberOfAverages = m_numberOfAveragesGain2;
                        break;
                    case 4:
                        numberOfAverages = m_numberOfAveragesGain4;
                        break;
                    case 8:
                        numberOfAverages = m_numberOfAveragesGain8;
                        break;
                }
            }

            BbiqInput inputToCalibrate = BbiqInput.I;
            // Error detection is always off for the crosstalk measurement, regardless of
            // AlignmentErrorVerification. No compensation object is passed, so the raw response is
            // captured.
            CalOptions calibrationOptions = CalOptions.EnableNfs | CalOptions.DisableErrorDetection;

            AutoResetEvent resetEvent = null;
            StepCalResult stepCalResult = null;
            bool aborting = false;
            if ((null != m_ReceiverApi) && (null != m_ReceiverApi.ReceiverApi))
            {
                try
                {
                    using (DriverPortContext context = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                    {
                        if (abortHandler != null)
                        {
                            // Passing aborting by ref lets the abort handler report an abort that
                            // is already pending. In that case the results below are discarded.
                            resetEvent = abortHandler.getAbortEvent(ref aborting);
                        }
                        //Uses "EnableNfs | DisableErrorDetection" Calibration Options by default
                        stepCalResult = BbiqCalibration.CalibrateFrequencyResponse(m_ReceiverApi.ReceiverApi, inputToCalibrate, numberOfAverages, calibrationOptions, null, resetEvent);
                    }
                }
                finally
                {
                    // Runs even if calibration throws, so the abort event is always released after
                    // it was taken.
                    if (abortHandler != null)
                    {
                        abortHandler.releaseAbortEvent();
                    }
                }
            }

            // When a result is present, Coefficients holds the I-side crosstalk and AuxData the
            // Q-side crosstalk. Both are filed separately, so either can be missing on its own.
            if (!aborting && (null != stepCalResult))
            {
                double[] crosstalkData = stepCalResult.Coefficients;
                double[] auxData = stepCalResult.AuxData;

                if (null != crosstalkData)
                {
                    //The presence of a data array indicates that the I or IBar data acquisition has been completed
                    BBIQSignalRouteEnums.BBIQInputEnum selectedInput = BBIQSignalRouteEnums.BBIQInputEnum.I_Input;
                    if (inputConfig == InputConfigEnum.BalCmplxDisabled)
                    {
                        selectedInput = BBIQSignalRouteEnums.BBIQInputEnum.IBar_Input;
                    }

                    // The key uses the gain and impedance in effect now. Changing either setting
                    // before calling AlignCurrentPath would look up a different entry.
                    int hashKey = FindHashKeyParametersAndGenerate(selectedInput);
                    // Overwrites any earlier measurement for the same key, so the latest crosstalk
                    // run always wins.
                    if (m_crosstalkDataPerPathHT.Contains(hashKey))
                    {
                        m_crosstalkDataPerPathHT[hashKey] = crosstalkData;
                    }
                    else
                    {
                        m_crosstalkDataPerPathHT.Add(hashKey, crosstalkData);
                    }
                }

                if (null != auxData)
                {
                    BBIQSignalRouteEnums.BBIQInputEnum selectedInput = BBIQSignalRouteEnums.BBIQInputEnum.Q_Input;
                    if (inputConfig == InputConfigEnum.BalCmplxDisabled)
                    {
                        selectedInput = BBIQSignalRouteEnums.BBIQInputEnum.QBar_Input;
                    }
                    int hashKey = FindHashKeyParametersAndGenerate(selectedInput);
                    if (m_crosstalkDataPerPathHT.Contains(hashKey))
                    {
                        m_crosstalkDataPerPathHT[hashKey] = auxData;
                    }
                    else
                    {
                        m_crosstalkDataPerPathHT.Add(hashKey, auxData);
                    }
                }
            }
            return stepCalResult;
        }

        /// <summary>
        /// Contains the implementation-specific code that is needed in order to acquire the filter coefficients, correctly aligned, from a path.
        /// In the Zoom BBIQ implementation, this method aligns a specific path, depending on the input parameter.
        /// </summary>
        /// <param name="input">The path for which we will compute the filter coefficients</param>
        /// <param name="unidentifiedProbe">True if (bbiqProduct is Zoom_7_13) && (skipProbeAlignment == FALSE)</param>
        /// <returns>The filter coefficients and the step calibration constant associated to the input</returns>
        public virtual StepCalResult AlignCurrentPath(BBIQSignalRouteEnums.BBIQInputEnum input, bool unidentifiedProbe, Agilent.Physics.AbortHandler abortHandler)
        {
            // Port indices 0 to 3 must match the slots of
            // ProbeManager.ConnectedProbesPerInputPort.
            BbiqInput inputToCalibrate = 0;
            int inputPort = 0;

            //Here we depend on the specific input enums that are used
            switch (input)
            {
                case BBIQSignalRouteEnums.BBIQInputEnum.I_Input:
                    inputToCalibrate = BbiqInput.I;
                    inputPort = 0;
                    break;
                case BBIQSignalRouteEnums.BBIQInputEnum.IBar_Input:
                    inputToCalibrate = BbiqInput.IBar;
                    inputPort = 1;
                    break;
                case BBIQSignalRouteEnums.BBIQInputEnum.Q_Input:
                    inputToCalibrate = BbiqInput.Q;
                    inputPort = 2;
                    break;
                case BBIQSignalRouteEnums.BBIQInputEnum.QBar_Input:
                    inputToCalibrate = BbiqInput.QBar;
                    inputPort = 3;
                    break;
            }

            int numberOfAverages = m_defaultAlignmentNumberOfAverages;

            // Same average selection rule as the crosstalk measurement; a connected probe
            // overrides it below.
            if (FindImpedanceFromInput(input) == 50)
            {
                switch ((int)FindGainFromInput(input))
                {
                    case 1:
                        numberOfAverages = m_numberOfAveragesGain1;
                        break;
                    case 2:
                        numberOfAverages = m_numberOfAveragesGain2;
                        break;
                    case 4:
                        numberOfAverages = m_numberOfAveragesGain4;
                        break;
                    case 8:
                        numberOfAverages = m_numberOfAveragesGain8;
                        break;
                }
            }

            if ((m_BBIQProbeManager != null) && (m_BBIQProbeManager.ConnectedProbesPerInputPort[inputPort] != null))
            {
                // A probe whose impedance differs from the selected input impedance aborts
                // alignment. Callers receive null and no table is touched.
                if (m_BBIQProbeManager.ConnectedProbesPerInputPort[inputPort].Impedance != FindImpedanceFromInput(input))
                {
                    //don't do any calibration
                    return null;
                }
                numberOfAverages = m_numberOfAveragesProbes;
            }

            int hashKey = FindHashKeyParametersAndGenerate(input);
            // If no crosstalk was measured for this key, the cast yields null and
            // StepCalCompensation is built from a null array.
            StepCalCompensation compensation = new StepCalCompensation(m_crosstalkDataPerPathHT[hashKey] as double[]);
            CalOptions calibrationOptions = CalOptions.None;

            // With verification off, the receiver does not flag a bad alignment, and the result is
            // stored as usual.
            if (!m_AlignmentErrorVerification)
            {
                //Here the default error detection mechanism is disabled
                calibrationOptions = calibrationOptions | CalOptions.DisableErrorDetection;
            }

            // Stale I/O data is cleared and the hardware allowed to settle before measuring.
            // Otherwise the step response could include samples from before the route or gain
            // change.
            FlushIoBuffers();
            // let adc/1671rf settle
            HadsHardwareSettling.Instance.WaitForSettling(false, false);

            AutoResetEvent resetEvent = null;
            StepCalResult stepCalResult = null;
            bool aborting = false;
            if ((null != m_ReceiverApi) && (null != m_ReceiverApi.ReceiverApi))
            {
                try
                {
                    using (DriverPortContext context = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                    {
                        if (abortHandler != null)
                        {
                            resetEvent = abortHandler.getAbortEvent(ref aborting);
                        }
                        stepCalResult = BbiqCalibration.CalibrateFrequencyResponse(m_ReceiverApi.ReceiverApi, inputToCalibrate, numberOfAverages, calibrationOptions, compensation, resetEvent);
                    }
                }
                finally
                {
                    if (abortHandler != null)
                    {
                        abortHandler.releaseAbortEvent();
                    }
                }
            }

            // Results are stored only when no probe manager exists or no probe is on this port.
            // Probe paths take their filters from the probe manager in CompensateCurrentPaths
            // instead. An unidentified probe also prevents storing.
            if (!aborting && (null != stepCalResult)
                && !unidentifiedProbe
                && ((m_BBIQProbeManager == null) || (m_BBIQProbeManager.ConnectedProbesPerInputPort[inputPort] == null)))
            {
                double[] filterCoefficients = stepCalResult.Coefficients;
                double stepMagnitude = stepCalResult.StepMagnitude;
                double delay = stepCalResult.Delay;

                if (null != filterCoefficients)
                {
                    int hashKeyIn = FindHashKeyParametersAndGenerate(input);
                    if (!m_filterCoefficientsPerPathHT.Contains(hashKeyIn))
                    {
                        m_filterCoefficientsPerPathHT.Add(hashKeyIn, filterCoefficients);
                    }
                    else
                    {
                        m_filterCoefficientsPerPathHT[hashKeyIn] = filterCoefficients;
                    }

                    if (!m_filterDelayPerPathHT.Contains(hashKeyIn))
                    {
                        m_filterDelayPerPathHT.Add(hashKeyIn, delay);
                    }
                    else
                    {
                        m_filterDelayPerPathHT[hashKeyIn] = delay;
                    }

                    if (m_BBIQProbeManager != null)
                    {
                        // The step magnitude is kept by the probe manager under the same key, not
                        // in this class's tables.
                        m_BBIQProbeManager.StoreCableCalStepMagnitude(hashKeyIn, stepMagnitude);
                    }
                }
            }

            return stepCalResult;
        }

        /// <summary>
        /// Contains the implementation-specific code that allows the compensator to compensate the known filter coefficients, for the
        /// appropriate paths.
        /// In the Zoom BBIQ implementation, the hardware does not support the building-up of a filter coefficient combination.
        /// This method only applies the known filter coefficients to the correct paths (as long as both values are available).
        /// </summary>
        public virtual void CompensateCurrentPaths()
        {
            // Nothing is loaded while correction is disabled, so tables filled during that time
            // only reach the hardware on a later call with correction enabled.
            if ((null != m_ReceiverApi) && (null != m_ReceiverApi.ReceiverApi) && (true == ((BbiqCalibration)m_ReceiverApi.ReceiverApi.Calibration).CorrectionEnabled))
            {
                //Extra code for the Configuration of the Input-Impedance pairs for I and Q
                if (m_BBIQSignalRoute != null)
                {
                    InputConfigEnum selectedInputConfig = m_BBIQSignalRoute.InputConfiguration[0];
                    switch (selectedInputConfig)
                    {
                        case InputConfigEnum.Balanced:
                            (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).InputConfigI = InputConfig.Balanced;
                            break;
                        case InputConfigEnum.BalCmplxDisabled:
                            (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).InputConfigI = InputConfig.BalCmplxDisabled;
                            break;
                        default:
                            (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).InputConfigI = InputConfig.Balanced;
                            break;
                    }
                    selectedInputConfig = m_BBIQSignalRoute.InputConfiguration[1];
                    switch (selectedInputConfig)
                    {
                        case InputConfigEnum.Balanced:
                            (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).InputConfigQ = InputConfig.Balanced;
                            break;
                        case InputConfigEnum.BalCmplxDisabled:
                            (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).InputConfigQ = InputConfig.BalCmplxDisabled;
                            break;
                        default:
                            (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).InputConfigQ = InputConfig.Balanced;
                            break;
                    }
                }

                for (int i = 0; i < m_inputEnumSelections.Length; i++)
                {
                    double[] filterCoefficients = null;
                    // 128 is the delay used when neither the probe manager nor the table has one.
                    // A path with no stored filter also gets a null coefficient array.
                    double delay = 128;

                    // A calibrated probe on the port takes precedence over the table. The probe
                    // data is looked up by port, impedance and gain.
                    if ((m_BBIQProbeManager != null) && (m_BBIQProbeManager.ConnectedProbesPerInputPort[i] != null) && (m_BBIQProbeManager.ConnectedProbesPerInputPort[i].Calibrated != 0))
                    {
                        filterCoefficients = m_BBIQProbeManager.GetCalibrationData(i, FindImpedanceFromInput(m_inputEnumSelections[i]), FindGainFromInput(m_inputEnumSelections[i]));
                        delay = m_BBIQProbeManager.GetProbeCorrectionFilterDelay(i, FindImpedanceFromInput(m_inputEnumSelections[i]), FindGainFromInput(m_inputEnumSelections[i]));
                    }
                    else
                    {
                        int hashKey = FindHashKeyParametersAndGenerate(m_inputEnumSelections[i]);

                        if (m_filterCoefficientsPerPathHT.Contains(hashKey))
                        {
                            filterCoefficients = m_filterCoefficientsPerPathHT[hashKey] as double[];
                        }

                        if (m_filterDelayPerPathHT.Contains(hashKey))
                        {
                            delay = (double)m_filterDelayPerPathHT[hashKey];
                        }
                    }

                    switch (m_inputEnumSelections[i])
                    {
                        case BBIQSignalRouteEnums.BBIQInputEnum.I_Input:
                            (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).SetCorrectionFilter(BbiqInput.I, filterCoefficients, (int)delay);
                            break;
                        case BBIQSignalRouteEnums.BBIQInputEnum.IBar_Input:
                            (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).SetCorrectionFilter(BbiqInput.IBar, filterCoefficients, (int)delay);
                            break;
                        case BBIQSignalRouteEnums.BBIQInputEnum.Q_Input:
                            (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).SetCorrectionFilter(BbiqInput.Q, filterCoefficients, (int)delay);
                            break;
                        case BBIQSignalRouteEnums.BBIQInputEnum.QBar_Input:
                            (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).SetCorrectionFilter(BbiqInput.QBar, filterCoefficients, (int)delay);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Contains the implementation-specific code that computes the frequency response of given filter.
        /// </summary>
        /// <param name="filterCoeffs">The filter coefficients for the BBIQ channel</param>
        /// <returns>The frequency response of a populated BBIQ filter</returns>
        public virtual double[] GetFilterFreqResponse(double[] filterCoeffs)
        {
            double[] freqResp = null;
            if ((null != m_ReceiverApi) && (null != m_ReceiverApi.ReceiverApi))
            {
                // The conversion is static, but null is still returned when no receiver is bound.
                freqResp = BbiqCalibration.CorrectionToFrequencyResponse(filterCoeffs);
            }
            return freqResp;
        }

        /// <summary>
        /// Initializes an entry in the filter coefficients table
        /// </summary>
        /// <param name="input">The path for which the alignment was performed</param>
        /// <param name="impedance">The Impedance value from this path</param>
        /// <param name="gain">The Gain value from this path</param>
        /// <param name="filterCoefficients">The filter coefficients associated to this path</param>
        /// <param name="stepMagnitude">The step magnitude constant associated to this path</param>
        /// <param name="delay">The delay constant associated to this path</param>
        public virtual void InitializeFilterCoefficientsTableEntry(BBIQSignalRouteEnums.BBIQInputEnum input, InputImpedanceEnum impedance, double gain, double[] filterCoefficients, double stepMagnitude, double delay)
        {
            // Hashtable.Add throws ArgumentException if the key exists. Each path, impedance and
            // gain combination may be initialized only once, before any alignment stores it.
            int hashKey = GenerateHashKey(input, impedance, gain);

            m_filterCoefficientsPerPathHT.Add(hashKey, filterCoefficients);
            m_filterDelayPerPathHT.Add(hashKey, delay);

            if (m_BBIQProbeManager != null)
            {
                m_BBIQProbeManager.StoreCableCalStepMagnitude(hashKey, stepMagnitude);
            }
        }

        /// <summary>
        /// Contains the implementation-specific code that allows the compensator to compensate an existing skew on the BBIQ.
        /// In the Zoom BBIQ implementation, the skew appears as an offset on the digital data, of an integer number of samples.
        /// When the data is built from the delay and the sample frequency, it yield a double value.
        /// This number is in turn, truncated to an integer value.
        /// During the iteration, the skew is compensated by specific hardware mechanisms. When the iteration is complete the full delay defined
        /// in the CalFile, is compensated by software (copying of the data from the original location to a remote one using an offset at the copy routine).
        /// </summary>
        /// <param name="arg">An array of values. Element 0 is the skew_I and Element 1 is the skew_Q
        /// The values are converted from nanoseconds to samples using the ADC clock rate.
        /// </param>
        public virtual void SetBBIQSkew(double[] arg)
        {
            if ((null != m_ReceiverApi) && (null != m_ReceiverApi.ReceiverApi))
            {
                // Modified to Convert the Sample Period to a Decimal Sample.
                (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).SkewI = (arg[0] * 1e-9 * m_ReceiverApi.AdcClockRate);
                (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).SkewQ = (arg[1] * 1e-9 * m_ReceiverApi.AdcClockRate);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Implementation-specific method that executes the code to generate the corresponding hash-key and find the pointer to where
        /// it is stored within the hash-table
        /// </summary>
        /// <param name="input">The selected input that is to be calibrated</param>
        /// <returns>The corresponding hash-key value</returns>
        protected int FindHashKeyParametersAndGenerate(BBIQSignalRouteEnums.BBIQInputEnum input)
        {
            // -1 is returned when no signal route is bound. All such calls then share one table
            // key.
            int hashKey = -1;

            if (m_BBIQSignalRoute != null)
            {
                double gain = FindGainFromInput(input);

                int inputImpedance = 0;

                switch (input)
                {
                    case BBIQSignalRouteEnums.BBIQInputEnum.I_Input:
                    case BBIQSignalRouteEnums.BBIQInputEnum.IBar_Input:
                        inputImpedance = 0;
                        break;
                    case BBIQSignalRouteEnums.BBIQInputEnum.Q_Input:
                    case BBIQSignalRouteEnums.BBIQInputEnum.QBar_Input:
                        inputImpedance = 1;
                        break;
                }
                hashKey = GenerateHashKey(input, m_BBIQSignalRoute.InputImpedance[inputImpedance], gain);
            }
            return hashKey;
        }

        /// <summary>
        /// Find the current input impedance in terms of double
        /// </summary>
        /// <param name="input">The selected input that is to be calibrated</param>
        /// <returns>The value of the input impedance as a double</returns>
        protected double FindImpedanceFromInput(BBIQSignalRouteEnums.BBIQInputEnum input)
        {
            // Without a signal route, 50 ohm is assumed, which enables the per-gain average
            // selection.
            InputImpedanceEnum inputImpedance = InputImpedanceEnum.Ohm50;
            double currentInputImpedanceValue = 50;

            if (m_BBIQSignalRoute != null)
            {
                switch (input)
                {
                    case BBIQSignalRouteEnums.BBIQInputEnum.I_Input:
                    case BBIQSignalRouteEnums.BBIQInputEnum.IBar_Input:
                        inputImpedance = m_BBIQSignalRoute.InputImpedance[0];
                        break;
                    case BBIQSignalRouteEnums.BBIQInputEnum.Q_Input:
                    case BBIQSignalRouteEnums.BBIQInputEnum.QBar_Input:
                        inputImpedance = m_BBIQSignalRoute.InputImpedance[1];
                        break;
                }
            }

            if (inputImpedance == InputImpedanceEnum.High)
            {
                // High impedance is reported as 1e6 ohm. Every other enum value reads as 50.
                currentInputImpedanceValue = 1000000;
            }

            return currentInputImpedanceValue;
        }

        /// <summary>
        /// Find the current gain for a specific input
        /// </summary>
        /// <param name="input">The selected input that is to be calibrated</param>
        /// <returns>The gain for a specific input</returns>
        protected double FindGainFromInput(BBIQSignalRouteEnums.BBIQInputEnum input)
        {
            // Stays 0 unless both gain components are bound, even for an input that needs only one
            // of them.
            double gain = 0;

            if ((null != m_BBIQGainQ) && (null != m_BBIQGainI))
            {
                switch (input)
                {
                    case BBIQSignalRouteEnums.BBIQInputEnum.I_Input:
                    case BBIQSignalRouteEnums.BBIQInputEnum.IBar_Input:
                        gain = m_BBIQGainI.CurrentValue;
                        break;
                    case BBIQSignalRouteEnums.BBIQInputEnum.Q_Input:
                    case BBIQSignalRouteEnums.BBIQInputEnum.QBar_Input:
                        gain = m_BBIQGainQ.CurrentValue;
                        break;
                }
            }

            return gain;
        }

        /// <summary>
        /// Generate the hash key for the Gain, Input and Impedance of a specific path.
        /// </summary>
        /// <param name="input">The selected input that is to be calibrated</param>
        /// <param name="impedance">Either 50 or 1 MegOhm</param>
        /// <param name="gain">Can be 1 (0 dB), 2 (6 dB), 4 (12 dB) or 8 (18 dB)</param>
        /// <returns>Through the GenerateHardwareKey() method it returns a hash key built from the integer representations of the values passed as parameters</returns>
        protected int GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum input, InputImpedanceEnum impedance, double gain)
        {
            int hashKey = 0;
            if (m_BBIQSignalRoute != null)
            {
                // The key is built entirely by the signal route. Keys stored earlier stay valid
                // only while that scheme stays the same.
                hashKey = m_BBIQSignalRoute.GenerateHashKey(input, impedance, gain);
            }

            return hashKey;
        }
        #endregion

        #region event handlers

        /// <summary>
        /// Event that is detected when a value in the calibration file containing the step calibration magnitude is changed.
        /// </summary>
        /// <param name="sender">Object that triggers the event</param>
        /// <param name="e">CalFileChangedEventArgs notification that characterizes which row in the calibration file has been changed</param>
        private void StepCalibrationConstantRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int rowNumber = e.Index;
            double rowValue = e.Value;
            // Row 0 is ignored, and rows above 6 fall through the switch unchanged. Values are
            // truncated to int: for example, 1500.7 becomes 1500 averages.
            if (rowNumber > 0)
            {
                switch (rowNumber)
                {
                    case 1:
                        // Rows 1 to 6 map to the default, gain 1, 2, 4, 8 and probe average
                        // counts. A new count only affects alignments started after the change.
                        m_defaultAlignmentNumberOfAverages = (int)rowValue;
                        break;
                    case 2:
                        m_numberOfAveragesGain1 = (int)rowValue;
                        break;
                    case 3:
                        m_numberOfAveragesGain2 = (int)rowValue;
                        break;
                    case 4:
                        m_numberOfAveragesGain4 = (int)rowValue;
                        break;
                    case 5:
                        m_numberOfAveragesGain8 = (int)rowValue;
                        break;
                    case 6:
                        m_numberOfAveragesProbes = (int)rowValue;
                        break;
                }
            }
        }

        #endregion
    }
}
