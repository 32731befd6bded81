using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using HwMgr.Devices;
using Keysight.Physics.IVIDriverAdapter;
using Agilent.Physics;
using Agilent.Physics.Device;
using Agilent.SAPhysics.Interfaces17;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SA.BackusDsp;
using Agilent.Physics.Logging;
using System.Numerics;

namespace HADS.SigAcq
{
    /// <summary>
    /// Handle interface with the Spike Receiver,
    /// Receiver specific configuration and measurement
    /// </summary>
    public class ExternalWBDIFReceiver : DIFReceiver
    {
        /// <summary>
        /// The resolution of the ADC.
        /// </summary>
        public const int NumberOfBitsAdc = 12;

        /// <summary>
        /// Driver Identity
        /// </summary>
        public string DeviceName;

        public double CenterFrequency;

        public int Revision;
        private IDriverAdapter m_ScopeDriverAdapter;

        public IDriverAdapter DriverAdapter
        {
            get
            {
                return m_ScopeDriverAdapter;
            }
        }

        /// <summary>
        /// Config from the sacq deep capture request.
        /// </summary>
        private SacqIQConfig m_Config;

        /// <summary>
        /// config of framework, will be used my ScopeBase
        /// </summary>
        private DeepCaptureInfo m_CurrentCaptureInfo;
        private VisaInstrument m_Scope;
        private double m_MaxRamAccumulatorRate;
        private double m_OverSampleRatio;
        private long m_DefaultAcquisitionSegmentSize;
        private double m_actualSampleRate;
        private double m_ifFreq;

        /// <summary>
        /// Raw Output from the driver of 16 bit data 
        /// </summary>
        private int[] m_RawData;
        private Guid m_ExtUsbScopeGUID;
        private string m_Model;
        private string m_SerialNumber;
        private double m_videoShift;
        private int m_nPoints;

        ~ExternalWBDIFReceiver()
        {
            if (m_Scope != null)
            {
                m_Scope.Dispose();
            }
        }

        private void AddUSBInfo()
        {
            Hashtable h = new Hashtable();

            // A new ID is made on each connect. RemoveUSBInfo removes it by that ID, so these two
            // calls must stay paired.
            m_ExtUsbScopeGUID = Guid.NewGuid();
            h.Add("ID", m_ExtUsbScopeGUID);
            h.Add("Type", USBDeviceType.SaTriggerComputer);
            h.Add("Model", m_Model);
            h.Add("Serial", m_SerialNumber);
            UsbDevicesContainer.Instance.AddUsbDevicesInfo(m_ExtUsbScopeGUID.ToString(), h);
        }

        private void RemoveUSBInfo()
        {
            UsbDevicesContainer.Instance.RemoveUsbDevicesInfo(m_ExtUsbScopeGUID.ToString());
        }

        private void StatusChanged(bool arg)
        {
            if (arg)
            {
                AddUSBInfo();
                m_StatusReporter.SetUSBDeviceConnected();
            }
            else
            {
                RemoveUSBInfo();
                m_StatusReporter.ClearUSBDeviceConnected();
            }
        }

        public ExternalWBDIFReceiver()
        {
            m_StatusReporter = StatusReporter.Instance;

            m_OverSampleRatio = 1.25;
            m_MaxRamAccumulatorRate = 50e6;
            m_DefaultAcquisitionSegmentSize = 65536;

            // Set default memory sizes for real time capture
            m_RawData = new int[m_DefaultAcquisitionSegmentSize];
        }

        public DeepCaptureInfo CurrentCaptureInfo
        {
            get
            {
                return this.m_CurrentCaptureInfo;
            }
            set
            {
                this.m_CurrentCaptureInfo = value;
            }
        }

        public SacqIQConfig CurrentConfig
        {
            get
            {
                return this.m_Config;
            }
            set
            {
                this.m_Config = value;
            }
        }

        public double MaxRamAccumulatorRate
        {
            get
            {
                return this.m_MaxRamAccumulatorRate;
            }
        }

        public double OverSampleRatio
        {
            get
            {
                return this.m_OverSampleRatio;
            }
        }

        virtual public bool ValidHardware
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Optimized routine to determine if acquistion is complete.
        /// </summary>
        public bool IsAcqDone
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Optimized routine to determine if read data is ready to be pulled off.
        /// </summary>
        public bool IsReadDone
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Shuts down the receiver.
        /// </summary>
        public override void Dismiss()
        {
            StatusChanged(false);
            if (m_Scope != null)
            {
                m_Scope.Dispose();
            }
        }

        /// <summary>
        /// Bind HadsHardware interface
        /// This will be called once at instrument initialization, after
        /// HardwareManager has instantiated all devices
        /// </summary>
        /// <param name="hwMgr">pointer to hardware manager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            ReBind(hwMgr);
        }

        /// <summary>
        /// ReBind Hardware interface
        /// This will be called when the mode is entered
        /// </summary>
        /// <param name="hwMgr">pointer to hardware manager</param>
        /// <Returns>true if hardware has changed</Returns>
        public override bool ReBind(HardwareManager hwMgr)
        {
            return false;
        }

        /// <summary>
        /// Initialize the hardware
        /// This is where we establish the communication the with driver (FE or Receiver)
        /// </summary>
        public override void Init()
        {
            // The IF used for mixing down in GetData depends on the 5CX option. It must match the
            // scope rate chosen in SetupReceiver.
            if (PathModelOptions.Instance.IsOption("5CX"))
                m_ifFreq = 5e9;
            else
                m_ifFreq = 3e8+ExternalWBDIFIQGenerator.FrequencyShift;

            InitHardware();
        }

        public void ReInitHardware()
        {
            if (m_Scope != null)
            {
                StatusChanged(false);
                m_Scope.Dispose();
                m_Scope = null;
            }
            InitHardware();
        }

        public void CleanUpAcquisition()
        {
        }


        /// <summary>
        /// Get range from the high frequency switch. For drivers, this is the last value, not the readback which
        /// may be different.
        /// </summary>
        public double Range
        {
            get
            {
                return -99.0;
            }
        }

        /// <summary>
        /// Get ADC data
        /// </summary>
        /// <param name="output">Pointer to where the data needs to be written: in SA16ADCResult type</param>
        /// <param name="abortHandler">abort handler</param>
        /// <returns>true if successful</returns>
        public bool GetADCData(SacqADCResult output, AbortHandler abortHandler)
        {
            bool result = false;
            if (this.ValidHardware)
            {
                // Read Back Data from HW
                bool ok = VerifyAcquisitionComplete(abortHandler);
                if (ok == false)
                {
                    return ok;
                }

                int acquiredPointsOut = 1;

                // Points are reported as twice the count because each IQ point is two values.
                output.AcquiredPoints = acquiredPointsOut * 2; // need to return points
                output.ADCOverRange = false; // measurement result is not trustable	
            }
            return result;
        }

        /// <summary>
        /// Get IQ data
        /// </summary>
        /// <param name="channel">The one-based index of the measuring channel being used to capture data.</param>
        /// <param name="output">the returning IQ data</param>
        /// <param name="gainCompensation">gain correction, typically from FE cal or preselector cal</param>
        /// <param name="abortHandler">abort handler</param>
        /// <returns>whether its successful or not</returns>
        public bool GetData(int channel, SacqIQResult output, double gainCompensation, AbortHandler abortHandler)
        {
            if (this.SimulatedHardware)
                return true;

            if (this.ValidHardware)
            {
                // clear the deep capture info
                this.CurrentCaptureInfo = null;

                // Read Back Data from HW
                bool ok = VerifyAcquisitionComplete(abortHandler);
                if (ok == false)
                {
                    // Fail to capture data; this data is not ready to be read;
                    // or abort was aborted.
                    return ok;
                }

                // Select source
                m_Scope.DoCommand(":WAVeform:SOURce CHANnel1");
                // Select Format
                m_Scope.DoCommand(":WAVeform:FORMat WORD");


                Dictionary<string, string> mWaveformFormatEnum = new Dictionary<string, string>();
                mWaveformFormatEnum.Add("0", "ASCii");
                mWaveformFormatEnum.Add("1", "BYTE");
                mWaveformFormatEnum.Add("2", "WORD");
                mWaveformFormatEnum.Add("3", "LONG");
                mWaveformFormatEnum.Add("4", "LONGLONG");

                Dictionary<string, string> mAcquireTypeEnum = new Dictionary<string, string>();
                mAcquireTypeEnum.Add("1", "RAW");
                mAcquireTypeEnum.Add("2", "AVERage");
                mAcquireTypeEnum.Add("3", "VHIStogram");
                mAcquireTypeEnum.Add("4", "HHIStogram");
                mAcquireTypeEnum.Add("6", "INTerpolate");
                mAcquireTypeEnum.Add("10", "PDETect");

                Dictionary<string, string> mAcquireModeEnum = new Dictionary<string, string>();
                mAcquireModeEnum.Add("0", "RTIMe");
                mAcquireModeEnum.Add("1", "ETIMe");
                mAcquireModeEnum.Add("3", "PDETect");

                Dictionary<string, string> mAcquireCouplingEnum = new Dictionary<string, string>();
                mAcquireCouplingEnum.Add("0", "AC");
                mAcquireCouplingEnum.Add("1", "DC");
                mAcquireCouplingEnum.Add("2", "DCFIFTY");
                mAcquireCouplingEnum.Add("3", "LFREJECT");

                Dictionary<string, string> mAcquireUnits = new Dictionary<string, string>();
                mAcquireUnits.Add("0", "UNKNOWN");
                mAcquireUnits.Add("1", "VOLT");
                mAcquireUnits.Add("2", "SECOND");
                mAcquireUnits.Add("3", "CONSTANT");
                mAcquireUnits.Add("4", "AMP");
                mAcquireUnits.Add("5", "DECIBEL");


                // Query 1. Preamble
                StringBuilder commandReply = m_Scope.DoQueryString(":WAVeform:PREamble?");

                string[] preambleIndexes = commandReply.ToString().Split(',');

                double wfRelativeIncrement = m_Scope.DoQueryNumber(":WAVeform:XINCrement?");
                double wfRelativeOrigin = m_Scope.DoQueryNumber(":WAVeform:XORigin?");
                short[]wfData;
                double adcValueToVoltsScale = m_Scope.DoQueryNumber(":WAVeform:YINCrement?");
                double adcValueToVoltsOffset = m_Scope.DoQueryNumber(":WAVeform:YORigin?");
                double samplerate = m_Scope.DoQueryNumber("acquire:srate?");
                // Query 6. STreaming
                m_Scope.DoCommand(":WAVeform:STReaming OFF");

                // Query 4. DATA
                m_Scope.DoQueryIEEEBlock_Words(":WAVeform:DATA?", out wfData);

                MatlabFileMaker mf = new MatlabFileMaker();

		        int nPoints= m_nPoints;

                double[] volts = new double[nPoints];

                for (int i = 0; i < nPoints - 1; i++)
                {
                   volts[i] = Convert.ToDouble(wfData[i] * adcValueToVoltsScale + adcValueToVoltsOffset);
                }

                double[] mag = null;
                float[] magF = null;
                // The result buffer can be double or float. The same type check chooses which
                // array is written in the copy loop below.
                if(((Signal)output.Signal).Data.DataType == DataType.DoubleData)
                    mag = (double[])((Signal)output.Signal).Data.Buffer;
                else
                    magF = (float[])((Signal)output.Signal).Data.Buffer;

                int offset = ((Signal)output.Signal).Data.Offset;

                //mix signal to DC and split into real and imag
                double Fn = -1.0*m_ifFreq/samplerate;
                double[] iqvolts = new double[2*nPoints]; 
                m_videoShift = 35.0;

                for (int i = 0; i < nPoints; i++)
                {
                    double adc = volts[i];
                    double q = 0.0;
                    Complex adcv = new Complex(adc, q);
                    Complex ram1 = new Complex( Math.Cos(2 * Math.PI * Fn * i), Math.Sin(2*Math.PI*Fn*i) );
                    adcv *= ram1;
                    iqvolts[2*i] = adcv.Real*m_videoShift;
                    // Q is negated after mixing. Changing that sign swaps the positive and
                    // negative frequencies in the IQ result.
                    iqvolts[2 * i + 1] = -1.0*adcv.Imaginary * m_videoShift;
                }

                // This is the decimation factor from the scope rate down to the requested IQ rate.
                // For example, 2e9 / 50e6 gives 40.
                double ratio = samplerate / this.m_actualSampleRate;

                DspResampleCoef decimationCoef = new DspResampleCoef(typeof(double));

                DspResampleState decimationState = new DspResampleState(decimationCoef, false);

                DspVector iqv = new DspVector();

                decimationCoef.Setup(ratio, true, ResamplingType.ComplexResampling);

                DspResampleState decimationState2 = new DspResampleState(decimationCoef, false);

                DspVector VectorToDecimate = new DspVector(iqvolts, true);

                decimationState.Reset(decimationCoef);

                // Points in the output equal the input points divided by the factor and rounded
                // down. The caller's buffer must hold offset plus this count.
                int nReturnedPoints = (int)Math.Floor(VectorToDecimate.Points / ratio);

                DspVector ReturnedVector = new DspVector(typeof(double), true, nReturnedPoints);

                ReturnedVector.HighLevel_Resample(VectorToDecimate, iqv, decimationCoef, decimationState);

                // Only element i of the resampled buffer is read, so this loop writes one value
                // per returned point into the caller's buffer at its offset.
                for (int i = 0; i < ReturnedVector.Points; i++)
                {
                    double vReal = ((double[])ReturnedVector.Data)[i];
                    if (((Signal)output.Signal).Data.DataType == DataType.DoubleData)
                    {
                        mag[offset + i] = vReal;
                    }
                    else
                    {
                        magF[offset + i] = (float)vReal;
                    }
                }
            }
            return true;
        }

        public double SampleRate
        {
            get
            {
                return m_actualSampleRate;
            }
            set
            {
                m_actualSampleRate = value;

            }
        }

        /// <summary>
        /// Get downconverter temperature
        /// </summary>
        /// <returns></returns>
        public double GetTemperatureReading()
        {
            return -275.0;
        }
        public void SetupFIRFilter()
        {

        }

        /// <summary>
        /// This routine is called to do just the measurement preview associated with Sacq's
        /// preview routine.  This is done for input validation, and to allow the measurement
        /// to return the ActualPointsRequiredPerAquisition, and ActualIFBW.
        /// </summary>
        /// <param name="config">Configuration of the capture that has been requested by Sacq/the Framework</param>
        /// <param name="result">Output from the measurement, that must be returned to the framework</param>
        public void PreviewSetup(SacqBaseConfig config, SacqBaseResult result)
        {
            double actualSampleRate;
            double actualIFBW;

            CalculateActualIFBWAndSampleRate(config.IfBw, config.SampleTime, out actualSampleRate, out actualIFBW);

            result.ActualIFBW = actualIFBW;

            result.ActualSamplePeriod = 1.0 / actualSampleRate;
        }


        public void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
        {
        }


        /// <summary>
        /// Set NCO Freq. note the argument 'Frequency' is just for
        /// matching the prototype of a subsequent function.
        /// </summary>
        /// <param name="frequency"></param>
        public void SetNCOFrequency(double frequency)
        {
       }

        
        /// <summary>
		/// Core Responsibilites of this Routine:
		///     1) Interpret Measurement API level acquisition configuration parametrs into forms acceptable by Receiver Driver API.
		///     2) Setup the ADC with adequate preconfigured clock rates & based on the Capture Parameters.
        ///     3) [SPIKE SPECIFIC] Setup filter state to be used during capture.  This will eliminate settling time that would normally have to take place
        ///        yeilding much greater measurement through-put.
		/// 
		/// <seealso cref="ExternalWBDIFIQGenerator"/>
		/// </summary>
		/// <param name="config">This will be used only as "SampleCount"</param>
		public bool SetupReceiver( SacqADCConfig config )
		{
			return true;
		}

		/// <summary>
		/// Core Responsibilites of this Routine:
		///     1) Interpret Measurement API level acquisition configuration parametrs into forms acceptable by Receiver Driver API.
		///     2) Setup the ADC with adequate preconfigured clock rates & based on the Capture Parameters.
        ///     3) [SPIKE SPECIFIC] Setup filter state to be used during capture.  This will eliminate settling time that would normally have to take place
        ///        yeilding much greater measurement through-put.
		/// 
		/// <seealso cref="ExternalWBDIFIQGenerator"/>
		/// </summary>
		/// <param name="config"></param>
		public bool SetupReceiver( SacqIQConfig config )
		{

		    if ( this.SimulatedHardware )
				return true;

            int numPointsPerRecord = config.AcquisitionPoints;

            double requestedSampleTime = config.SampleTime;
            double requestedIFBW = config.IfBw;
            double actualIFBW;

            CalculateActualIFBWAndSampleRate( requestedIFBW, requestedSampleTime, out m_actualSampleRate, out actualIFBW );

            m_Scope.DoCommand(":CHANnel1:PROBe 1.0");

            m_Scope.DoCommand(":TRIGger:MODE EDGE");
             m_Scope.DoCommand(":TRIGger:EDGE:SOURCe CHANnel1");
m_Scope.DoCommand(":TRIGger:LEVel CHANnel1,-2E-3");
m_Scope.DoCommand(":TRIGger:EDGE:SLOPe POSitive");
m_Scope.DoCommand(":CHANnel1:SCALe 0.02");
m_Scope.DoCommand(":CHANnel1:OFFSet 0.0");
m_Scope.DoCommand(":TIMebase:POSition 0.0");
            m_Scope.DoCommand(":ACQuire:MODE RTIMe");

            // The scope records only the real channel, so two scope samples are requested for each
            // IQ pair. This count is scaled again below to the scope's actual rate.
            m_nPoints = config.AcquisitionPoints*2;

            // Automatic sample rate is turned off so that the fixed rates below are used. GetData
            // reads the rate back and relies on it.
            m_Scope.DoCommand("acquire:srate:auto 0");
            if (PathModelOptions.Instance.IsOption("5CX"))
                m_Scope.DoCommand("acquire:srate 20GHz");
            else
                m_Scope.DoCommand("acquire:srate 2e9");
            // The rate is read back rather than assumed, because the scope may set a slightly
            // different value. The ratio must use the rate actually in effect.
            double actualSampleRate = m_Scope.DoQueryNumber("acquire:srate?");
            double ratio = actualSampleRate / m_actualSampleRate;
            // This converts the point count from the IQ rate to the scope rate. For example, 1000
            // IQ points give 2000 scope points, and at a ratio of 40 that becomes 80000.
            m_nPoints = (int)((double)m_nPoints * ratio);

            DspResampleCoef decimationCoef = new DspResampleCoef(typeof(double));
            DspResampleState decimationState = new DspResampleState(decimationCoef,false);

            DspResampleCoef decimationCoef2 = new DspResampleCoef();
            decimationCoef2.Setup(ratio, true, ResamplingType.ComplexResampling);

            DspVector VectorToDecimate = new DspVector();
            DspResampleState decimationState2 = new DspResampleState(decimationCoef2,false);

            decimationCoef.Setup(ratio, true, ResamplingType.ComplexResampling);

            double delay = decimationCoef2.GetDelayPoints(false);
            // Settling points beyond the filter delay are added twice, once for each side of the
            // record, so the resampler can settle before the kept data starts.
            double settle = decimationCoef2.GetSettlePoints(false) - delay;

            m_nPoints +=  2 * (int)settle;

            int oldrecord = (int)m_Scope.DoQueryNumber  ("acquire:points?");
            m_Scope.DoCommand(":ACQuire:POINts:AUTO 0");
            // Ten extra points are requested beyond what GetData uses, as a margin on the record
            // length.
            m_Scope.DoCommand(":ACQuire:POINts " + (m_nPoints+10).ToString());
            // Interpolation is turned off so that the record holds raw ADC samples at the set
            // rate.
            m_Scope.DoCommand(":ACQuire:INTerpolate 0");

            double num = m_Scope.DoQueryNumber("acquire:srate?");
            // In RTIM mode only: starts acquisition, turns all channels that are currently off to on, blocks execution of subsequent commands until after acquisition is complete
            m_Scope.DoCommand(":DIGitize");

            return true;
		}

        public void ApplyFlatness()
        {
        }
        /// <summary>
        /// This is the central method to setup the receiver driver based on the request captures.
        /// </summary>
        /// <param name="numPointsPerRecord"></param>
        /// <param name="sampleRate"></param>
        /// <param name="mode"></param>
        /// <param name="spectralInversion"></param>
        /// <returns></returns>
        private bool SetupReceiver( long numPointsPerRecord, double sampleRate, MD2DriverAdapter.ReceiverMode mode, bool spectralInversion )
		{
            return true;
        }

        /// <summary>
        /// Initialize and start the receiver
        /// </summary>
        /// <param name="apply"></param>
        public void Start( bool apply )
		{
        }

        /// <summary>
        /// Stop the receiver
        /// </summary>
        public void Stop()
        {
        }
 

        /// <summary>
        /// This routine takes a user request SampleTime and IFBW, and translates them into a conforming driver-approved
        /// actual SampleRate and IFBW.
        /// </summary>
        /// <param name="requestedIFBW">User requested IFBW</param>
        /// <param name="requestedSampleTime">User requested SampleTime</param>
        /// <param name="actualSampleRate">The driver-approved sample rate that most closely conforms to SampleTime and IFBW</param>
        /// <param name="actualIFBW">The driver-approved IFBW that most closely conforms to SampleTime and IFBW</param>
        public void CalculateActualIFBWAndSampleRate( double requestedIFBW, double requestedSampleTime, out double actualSampleRate, out double actualIFBW )
        {
            double sampleRate;
            // When IFBW is zero, the rate comes from the sample time. Otherwise the IFBW is
            // oversampled by 1.25. For example, 40 MHz IFBW gives 50 MS/s, and the reported IFBW
            // is 50e6 / 1.25 = 40 MHz.
            if (requestedIFBW == 0.0)
                sampleRate = 1.0 / requestedSampleTime;
            else
                sampleRate = requestedIFBW * this.OverSampleRatio;
            // At return, Sample Period and IFBW need to conform to the following two parameters
            //     IFBW <= (1/T) / SampleRatio.

            m_actualSampleRate = sampleRate;
            actualSampleRate = m_actualSampleRate;
            actualIFBW = m_actualSampleRate / this.OverSampleRatio;
        }


        #region SacqBB Required Methods

        /// <summary>
        /// This routine performs SelfTest on the receiver.
        /// </summary>
        /// <param name="testResult">Test results string</param>
        /// <param name="testMessage">Test message string</param>
        public void SelfTest(ref int testResult, ref string testMessage)
        {
        }

        /// <summary>
        /// Self Calibration Routine for the receiver
        /// </summary>
        /// <param name="testResult">test results string</param>
        /// <param name="testMessage">test message string</param>
        public void SelfCalibrate(ref int testResult, ref string testMessage)
        {
        }

        /// <summary>
        /// Verifies if the data acquisition was completed.  This method has an abort flag as an option for the user
        /// to cancel the wait operation.
        /// </summary>
        /// <param name="abortHandler">AbortHandler interface to get the abort requested state from.</param>
        /// <returns>bool indicating the result of the verification operation</returns>
        private bool VerifyAcquisitionComplete( AbortHandler abortHandler )
        {
            return true;
        }

        /// <summary>
        /// This variant of the above method is used for the AbortReadData(), akin to the SpikeAcqControl case.
        /// </summary>
        /// <param name="abortHandler">requesting the abort</param>
        /// <returns></returns>
        private bool CheckReadBackAbort( AbortHandler abortHandler )
        {
            bool canRead = true;
            bool validHardware = this.ValidHardware;
            return canRead;
        }

			


        #endregion

        #region Polymorphic_Extensions
        /// <summary>
        /// used to intialize the Receiver driver
        /// </summary>
        private void InitHardware()
        {
            StringBuilder buffer;

            try
            {
                if (!SimulatedHardware)
                {
                    // Only the first matching USB device is opened. If none is attached, indexing
                    // fails and the error is rethrown as a driver initialization failure.
                    System.Collections.Generic.List<UsbDevice> usbDevices = HwMgr.UsbScanner.Instance.Devices["VID_2A8D&PID_9044"];
                    m_SerialNumber = ((HwMgr.Devices.InstrumentUSBDevice)usbDevices[0]).ID;
                    m_Scope = new VisaInstrument("USB0::0x2A8D::0x9044::" + m_SerialNumber + "::0::INSTR");
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception("driver initialization failed - " + e.Message);
            }

            if (m_Scope != null)
            {

                // The scope is reset before each use, so every setting must be applied again in
                // SetupReceiver.
                m_Scope.DoCommand("*RST");
                buffer = m_Scope.DoQueryString("*IDN?");
                // The model is the second comma-separated field of the *IDN? reply. It is needed
                // before StatusChanged registers the device.
                m_Model = buffer.ToString().Split(',')[1];
                StatusChanged(true);
            }
            else
            {
                if(!SimulatedHardware)
                    throw new System.Exception("driver initialization failed - Oscope failed to initialize");
            }
            }

        private int LimitAcquiredPoints( SacqIQConfig config )
		{
			int requestedAcquireCount = config.AcquisitionPoints;
			// A request of zero points is raised to 2, which is one IQ pair.
			if( requestedAcquireCount == 0 )
				requestedAcquireCount = 2;

			return requestedAcquireCount;
		}

		private void SetCurrentConfig( SacqIQConfig arg )
		{
			this.m_Config = arg;
		}


		/// <summary>
		/// Reads and scales the data we just captured.
		/// </summary>
		/// <param name="inputRequestedSampleCount">The maximum number of samples requested to be copied to finalArrayBuffer from the sourceData starting
		/// @ offsetIntoSourceData and ending @ offsetIntoSourceData + requestedSampleCount</param>
		/// <param name="offsetIntoSourceData">The number of samples of offset from the beginning of the sourceData to begin copying data to finalArrayBuffer</param>
		/// <param name="scale">The scale value</param>
		/// <param name="dataType">Float or Double</param>
		/// <param name="finalArrayBuffer">This must have at least an extent of size requestedSampleCount</param>
		/// <param name="finalArrayBufferOffset">A size_t defining the offset from which to commense writing data to the finalArrayBuffer</param>
        /// <param name="abortHandler"></param>
		/// <returns>whether we actually wrote the number of samples requested</returns>
		private long ReadAndScaleData(long inputRequestedSampleCount, long offsetIntoSourceData, double scale,
			Agilent.SAPhysics.DSPSignal.DataType dataType, System.Array finalArrayBuffer, int finalArrayBufferOffset, AbortHandler abortHandler )
		{
            return 0L;
		}

	#endregion
    }
}
