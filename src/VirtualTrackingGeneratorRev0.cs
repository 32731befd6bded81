/*
 * Drives the internal tracking generator through a CAL source hardware object. Bind fetches that
 * hardware and subscribes to the temperature-coefficient cal files, and Init, which goes through
 * that hardware, loads delay clocks and calibration points. For a full sweep, InitializeFullSweep
 * turns each tracking-generator sub-segment into evenly spaced configuration points carrying VCO,
 * divider, doubler, delay, temperature and DAC/attenuator settings interpolated from calibration
 * data. SetupSweep later evens out attenuator changes at each sub-segment's ends and writes the
 * points to the hardware. The temperature-offset table is rebuilt row by row as its cal file
 * reports changes, and the three temperature-range coefficient sets are static, so all instances
 * share them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using Agilent.PhysicsServices.CommonUtils.Configuration;
using Agilent.PhysicsServices.CommonUtils.LogMessage;
using Agilent.SAPhysics.GenericHW;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS.SigAcq;

namespace HADS
{
	/// <summary>
	/// VirtualTrackingGeneratorRev0 class object is used to 
	/// configure tracking generator 
    /// for exa
	/// </summary>
	public class VirtualTrackingGeneratorRev0 : TrackingGeneratorLite
	{
		#region Constant Definitions
		/// <summary>
		/// Number of break-table entries CalculateFrequencyCapability scans for each option; when
		/// no option matches, the T26 count is used.
		/// </summary>
		private const int VTGBandNumber_OptionT03 = 16;
		private const int VTGBandNumber_OptionT07 = 17;
		private const int VTGBandNumber_OptionT13 = 18;
		private const int VTGBandNumber_OptionT26 = 20;
		#endregion Constant Definitions

		#region Member Variables

        /// <summary>
        /// Added to the user start and stop frequencies before they are matched against the break
        /// table, and subtracted again from each break returned.
        /// </summary>
        double m_FreqOffset;
        /// <summary>
        /// when true resulted in a frequency span of zero
        /// </summary>
        bool m_ZeroSpanFlag;

        /// <summary>
        /// Filled by Init from the calibration cal file; while null, GetCalData leaves
        /// configuration points without interpolated DAC and attenuator values.
        /// </summary>
        public CalibrationPoint[] m_VTGCalPoints;

		/// <summary>
		/// tg module ref for CALSource class
		/// </summary>
		public CALSourceRev2 m_CALSource;
        /// <summary>
        /// Loaded by Init and read by GetDelayClock, so InitializeFullSweep relies on Init having
        /// run first.
        /// </summary>
        private DelayClock m_DelayClock;

		#endregion Member Variables

		#region Temperature Coefficient
		/// <summary>
		/// Shared by every instance: the first constructor call creates each object, later
		/// instances reuse it, and the RowChanged handlers update it from its cal file.
		/// </summary>
		static TemperatureCoefficient m_VTGTemperatureCoefficientsOfLowTemperature;
		/// <summary>
		/// Holds the delegate subscribed in Bind; each Bind call replaces the stored delegate with
		/// a new one.
		/// </summary>
		static BasicCalFile.ItemChangedEventHandler sm_VTGTemperatureCoefficientsOfLowTemperature;

		static TemperatureCoefficient m_VTGTemperatureCoefficientsOfNormalTemperature;
		static BasicCalFile.ItemChangedEventHandler sm_VTGTemperatureCoefficientsOfNormalTemperature;

		static TemperatureCoefficient m_VTGTemperatureCoefficientsOfHighTemperature;
		static BasicCalFile.ItemChangedEventHandler sm_VTGTemperatureCoefficientsOfHighTemperature;

		/// <summary>
		/// Per-instance list of FrequencyPoint entries (frequency and delta DAC value) built by
		/// VTGTemperatureCoefficientRowChanged and read through TGTemperatureCoefficientOfCurrent
		/// when InitializeFullSweep computes temperature offsets.
		/// </summary>
		System.Collections.ArrayList m_VTGTemperatureCoefficientOfCurrent;
		/// <summary>
		/// Delegate to this instance's row-change method, kept in a static field like the other
		/// handler fields.
		/// </summary>
		static BasicCalFile.ItemChangedEventHandler sm_VTGTemperatureCoefficient;
        #endregion

		#region Public Properties
        /// <summary>
        /// SetupSweep clears it for each sub-segment and then sets it from whether that
        /// sub-segment's start and stop frequencies are equal, so after setup it describes the last
        /// sub-segment programmed.
        /// </summary>
        public bool ZeroSpanFlag
        {
            get { return m_ZeroSpanFlag; }
            set
            {
                m_ZeroSpanFlag = value;
            }
        }

        /// <summary>
        /// Read from the CAL source on every access, so m_CALSource must be bound first;
        /// CalculateFrequencyCapability reads it for each band it scans.
        /// </summary>
        public double[] VTGFrequencyBreaks
		{ 
			get
			{
				return m_CALSource.CALSourceFrequencyBreaks;
			}
		}

		public double[] VTGAmplitudeBreaks
		{ 
			get
			{
				return m_CALSource.CALSourceAmplitudeBreaks;
			}
		}


        public override double FreqOffset
        {
            get
            {
                return m_FreqOffset;
            }
            set
            {
                m_FreqOffset = value; 
            }
        }

        /// <summary>
        /// Only a change of value has any effect, and it reaches the hardware only while the
        /// internal tracking generator state is on; otherwise the value is just stored.
        /// </summary>
        public override bool InternalTGRFOn
        {
            get
            {
                return m_InternalTGRFOn;
            }
            set
            {
                if( m_InternalTGRFOn != value )
                {
                    m_InternalTGRFOn = value;
                   
                        if (m_InternalTGState)
                        {
                            m_CALSource.TrackingGeneratorRFOn = m_InternalTGRFOn;
                        }
                }
            }
        }


        /// <summary>
        /// provide interface for Attenuator Value
        /// </summary>
        public override int AttenuatorValue
        {
            get
            {
                return m_AttenuatorValue;
            }
            set
            {
              
                // The change test compares the raw input with the stored, already clamped value,
                // so setting 40 twice runs the clamp and the hardware write both times.
                if (m_AttenuatorValue != value)
                {
                    m_AttenuatorValue = value;

                    if (m_AttenuatorValue > 35)
                    {
                        m_AttenuatorValue = 35;
                    }

                    if (m_InternalTGState && m_InternalTGRFOn)
                    {
                        // Turns the dB value into an attenuator enum index as 7 minus value/5 with
                        // integer division: 35 gives 0, 20 gives 3, 22 also gives 3, 0 gives 7.
                        m_CALSource.AttenuatorValue = (CALSourceEnums.AttenuatorEnum)(35 / 5 - m_AttenuatorValue / 5);
                    }
                }
                 
            }
        }

		/// <summary>
		/// Get TGTemperatureOffseCoefficientOfCurrentSet
		/// </summary>
		public System.Collections.ArrayList TGTemperatureCoefficientOfCurrent
		{
			get
			{
				return m_VTGTemperatureCoefficientOfCurrent;
			}
		}

        public override TemperatureCoefficient TGTemperatureCoefficientsOfLowTemperature
		{
			get
			{
				return m_VTGTemperatureCoefficientsOfLowTemperature;
			}
		}

		public override TemperatureCoefficient TGTemperatureCoefficientsOfNormalTemperature
		{
			get
			{
				return m_VTGTemperatureCoefficientsOfNormalTemperature;
			}
		}

		public override TemperatureCoefficient TGTemperatureCoefficientsOfHighTemperature
		{
			get
			{
				return m_VTGTemperatureCoefficientsOfHighTemperature;
			}
		}
		#endregion

		/// <summary>
		/// Constructor for VirtualTrackingGeneratorRev0.
		/// </summary>
		public VirtualTrackingGeneratorRev0()
            : base()
		{
			// Starts at the 35 dB attenuator maximum, with no frequency offset and at most 1001
			// sweep points per segment.
			m_ZeroSpanFlag = false;
            m_AttenuatorValue = 35;
            m_MaxSweepPointsPerSegment = 1001;
            m_FreqOffset = 0;

			//Constructs the temperature coefficient
			if ( m_VTGTemperatureCoefficientsOfLowTemperature == null )
			{
				// Only the first instance creates the shared static objects; later constructors
				// find them set and keep whatever data has already been loaded into them.
				m_VTGTemperatureCoefficientsOfLowTemperature = new TemperatureCoefficient();
			}
			if ( m_VTGTemperatureCoefficientsOfNormalTemperature == null )
			{
				m_VTGTemperatureCoefficientsOfNormalTemperature = new TemperatureCoefficient();
			}
			if ( m_VTGTemperatureCoefficientsOfHighTemperature == null )
			{
				m_VTGTemperatureCoefficientsOfHighTemperature = new TemperatureCoefficient();
			}


			if ( m_VTGTemperatureCoefficientOfCurrent == null )
			{
				// Each instance gets its own empty list here, which fills once the cal file
				// reports its rows.
				m_VTGTemperatureCoefficientOfCurrent = new ArrayList();
			}
		}

        /// <summary>
        /// Updates list of frequency breaks (in Hz) that are allowed for
        /// a given instrument mode and hardware configuration.
        /// There should be one value for each band.  Each value should represent
        /// point at which previous band is switched into use (i.e. the
        /// first frequency where the current band is the lowest enabled band).
        /// Note that translator ensures that current W1 state
        /// does not have any frequency bands less than a preset
        /// minimum frequency of operation.  In addition, translator
        /// ensures that the capability includes frequency start
        /// combined with frequency offset to remove
        /// known hardware restrictions near the minimum frequency.
        /// This capability is passed on to the bandbreak generator
        /// </summary>
        /// <returns></returns>
        public override double[] CalculateFrequencyCapability()
		{
            // Returns the hardware band breaks that lie between the user start and stop
            // frequencies, shifted back by the frequency offset.
            bool FoundStartPoint = false;
            bool FoundStopPoint = false;
            ArrayList arrayList = new ArrayList();

			int BandNumber;

            PathModelOptions psOptions = PathModelOptions.Instance;

			// Options are checked from T26 down to T03 and the first one present decides how many
			// breaks are scanned.
			if(psOptions.IsOption("T26"))
			{
				BandNumber = VTGBandNumber_OptionT26;
			}
			else if(psOptions.IsOption("T13"))
			{
				BandNumber = VTGBandNumber_OptionT13;
			}
			else if(psOptions.IsOption("T07"))
			{
				BandNumber = VTGBandNumber_OptionT07;
			}
			else if(psOptions.IsOption("T03"))
			{
				BandNumber = VTGBandNumber_OptionT03;
			}
			else
			{
				BandNumber = VTGBandNumber_OptionT26;
			}

			for(int i = 0; i < BandNumber ; i++)
			{
                // Breaks are collected from the first one at or above the offset start up to, but
                // not including, the first one strictly above the offset stop. Example with offset
                // 0, breaks 0, 1e9, 2e9, 3e9, start 1.5e9, stop 2.5e9: 2e9 sets the start flag and
                // is added, 3e9 sets the stop flag and is left out, giving {2e9}.
                if (!FoundStartPoint && (VTGFrequencyBreaks[i] >= (UserStartCenterFreq + FreqOffset)))
                {
                    FoundStartPoint = true;
                }
                if (!FoundStopPoint && (VTGFrequencyBreaks[i] > (UserStopCenterFreq + FreqOffset)))
                {
                    FoundStopPoint = true;
                }

                if (FoundStartPoint && !FoundStopPoint)
                {
                    arrayList.Add(VTGFrequencyBreaks[i] - FreqOffset);
                }
			}

            // If no break falls inside the range, an empty array is returned.
            return (double[])arrayList.ToArray(typeof(double));
		}

        /// <summary>
        /// Returns the CAL source's amplitude breaks unfiltered; the current settings play no part.
        /// </summary>
        public override  double[] CalculateAttenuatorCapability()
        {
            return VTGAmplitudeBreaks;
        }

        /// <summary>
        /// Must run before Init and the sweep methods, which all go through m_CALSource; a missing
        /// temperature cal file is skipped and its coefficient data keeps its current contents.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
   
			m_CALSource = (hwMgr.GetHardware("CALSource")) as CALSourceRev2;

			//Register temperature coefficient into this object
			BasicCalFile bcf;

			bcf = AlignDataFactory.Instance.GetCalFile("VTGTemperatureCoefficientsOfLowTemperature") as BasicCalFile;
			if ( bcf != null)
			{
				//Attach to the event handler
				bcf.ItemChanged += sm_VTGTemperatureCoefficientsOfLowTemperature = new BasicCalFile.ItemChangedEventHandler(VTGTemperatureCoefficientsOfLowTemperatureRowChanged);
			}

			bcf = AlignDataFactory.Instance.GetCalFile("VTGTemperatureCoefficientsOfNormalTemperature") as BasicCalFile;
			if ( bcf != null)
			{
				//Attach to the event handler
				bcf.ItemChanged += sm_VTGTemperatureCoefficientsOfNormalTemperature = new BasicCalFile.ItemChangedEventHandler(VTGTemperatureCoefficientsOfNormalTemperatureRowChanged);
			}

			bcf = AlignDataFactory.Instance.GetCalFile("VTGTemperatureCoefficientsOfHighTemperature") as BasicCalFile;
			if ( bcf != null)
			{
				//Attach to the event handler
				bcf.ItemChanged += sm_VTGTemperatureCoefficientsOfHighTemperature = new BasicCalFile.ItemChangedEventHandler(VTGTemperatureCoefficientsOfHighTemperatureRowChanged);
			}
            //get the calfile of VTGTemperatureCoefficient
            bcf = AlignDataFactory.Instance.GetCalFile("VTGTemperatureCoefficient") as BasicCalFile;
            if (bcf != null)
            {
                //Attach to the event handler
                bcf.ItemChanged += sm_VTGTemperatureCoefficient = new BasicCalFile.ItemChangedEventHandler(VTGTemperatureCoefficientRowChanged);
            }
		}

        public override void Init()
        {
            m_DelayClock = GetDelayClcokFromFile("VTGDelayClock");

            ArrayList arr = GetCalDataFromFile("VTGCalibrationData");
            // The calibration points are replaced only when the CAL source returns a list;
            // otherwise earlier points stay in use.
            if (arr != null)
            {
                m_VTGCalPoints = (CalibrationPoint[])arr.ToArray(typeof(CalibrationPoint));
            }
        }

        #region Sweep Methods

        public override void SetupSweep(SweepSegmentInfo segment)
        {
            try
            {
                // Nothing is written to the hardware unless the segment has both the internal
                // tracking generator state and its RF on.
                if (segment.InternalTGState && segment.InternalTGRFOn)
                {
                        //this function now support more than zero span mode and full span sweep mode
                        //It support partial span sweep modes. 
                        //segment.InternalTGSegments contains all the splitted span for zero span mode and full span sweep mode 
                        for (int i = 0; i < segment.InternalTGSegments.Count; i++)
                        {
                            ZeroSpanFlag = false;
                            // Each sub-segment is programmed separately from the configuration
                            // points InitializeFullSweep stored on it.
                            InternalTGSegment partialSegment = (InternalTGSegment)segment.InternalTGSegments[i];

                                ConfigurationPoint[] partialSpanSweepPoints = (ConfigurationPoint[])partialSegment.ConfigPoints.ToArray(typeof(ConfigurationPoint));
                                // Works inward from both ends: each outer point takes the DAC
                                // value, attenuator and temperature offset of its inner neighbour
                                // when their attenuators differ. Example with attenuators A, B, B,
                                // B: at j=0 the first point takes B's settings and the last pair
                                // already match, at j=1 all match, so every point ends on B. With
                                // one point the loop does not run; with none, the end check below
                                // throws.
                                for (int j = 0; j < partialSpanSweepPoints.Length / 2; j++)
                                {
                                    ConfigurationPoint firstPoint = partialSpanSweepPoints[j];
                                    ConfigurationPoint secondPoint = partialSpanSweepPoints[j + 1];
                                    if (firstPoint.AttenuatorValue != secondPoint.AttenuatorValue)
                                    {
                                        firstPoint.DACValue = secondPoint.DACValue;
                                        firstPoint.AttenuatorValue = secondPoint.AttenuatorValue;
                                        firstPoint.TemperatureCoefficient = secondPoint.TemperatureCoefficient;
                                    }

                                    int lastIndex = partialSpanSweepPoints.Length - 1;
                                    ConfigurationPoint lastPoint = partialSpanSweepPoints[lastIndex - j];
                                    ConfigurationPoint secondLastPoint = partialSpanSweepPoints[lastIndex - 1 - j];
                                    if (secondLastPoint.AttenuatorValue != lastPoint.AttenuatorValue)
                                    {
                                        lastPoint.DACValue = secondLastPoint.DACValue;
                                        lastPoint.AttenuatorValue = secondLastPoint.AttenuatorValue;
                                        lastPoint.TemperatureCoefficient = secondLastPoint.TemperatureCoefficient;
                                    }
                                }
                                // After the smoothing pass, the two end points must still share
                                // one attenuator setting. If they differ, the exception is
                                // passed on to the caller and this segment and any remaining
                                // ones are not programmed.
                                if (partialSpanSweepPoints[0].AttenuatorValue != partialSpanSweepPoints[partialSpanSweepPoints.Length - 1].AttenuatorValue)
                                {
                                    throw (new Exception("Different attentuator value in all config points"));
                                }

                                // Only the first point's settings are written directly to the CAL
                                // source; the whole list goes to the controller afterwards.
                                ConfigurationPoint configPoint = (ConfigurationPoint)partialSpanSweepPoints[0];
                                if (partialSegment.InternalTGState && partialSegment.InternalTGRFOn)
                                {
                                    InternalTGRFOn = partialSegment.InternalTGRFOn;
							
                                    if (!ZeroSpanFlag)
                                    {
                                        //set sticky values in VCO (only need to do once)
                                        m_CALSource.DoublerMode = configPoint.DoublerMode;
                                        // Doubler, PLL latch and divider come from the first point
                                        // only, which works because InitializeFullSweep gives
                                        // every point of a sub-segment the same doubler and
                                        // divider.
                                        m_CALSource.SetPLLRegisterLatch(configPoint.VCORegister);
                                        m_CALSource.DividerMode = configPoint.DividerMode;
                                    } // if not zero span, else leave latch settings
									
                                    //initialize attenuator between segment
                                    m_CALSource.DACValue = 3000;
                                    // The CAL source is set to DAC 3000 and 35 dB before the
                                    // point's own values are written, so every sub-segment's
                                    // programming starts from that same setting.
                                    m_CALSource.AttenuatorValue = CALSourceEnums.AttenuatorEnum.Attenuator35dB;

                                    // The temperature offset from GetTemperatureCoefficient is
                                    // added to the calibrated DAC value at this step only.
                                    m_CALSource.DACValue = configPoint.DACValue + configPoint.TemperatureCoefficient;
                                    m_CALSource.AttenuatorValue = configPoint.AttenuatorValue;

                                    // Set zero span flag for IVI driver to use later
                                    ZeroSpanFlag = (partialSegment.InternalTGFrequencyStart == partialSegment.InternalTGFrequencyStop);

                                    // The zero span result decides whether the controller is told
                                    // to initialize; see ProgramTGController.
                                    ProgramTGController(partialSpanSweepPoints, ZeroSpanFlag);
                                }//end of if InternalTGState...
                        }
                    }//end of if (segment.InternalTGState && segment.InternalTGRFOn)
            }
            catch (System.Exception)
            {
                // Rethrows the exception unchanged, keeping its stack trace.
                throw;
            }
        }

        public override void InitializeFullSweep(IList<SweepSegmentInfo> segments)
        {
            try
            {
                // Only the first segment's state decides whether any segment gets configuration
                // points. An empty list throws, and that exception is passed on to the caller.
                if (segments[0].InternalTGState && segments[0].InternalTGRFOn)
                {
                    // The base class runs first, before any configuration points are built.
                    base.InitializeFullSweep(segments);

                    // full sweep mode;
                    foreach (SweepSegmentInfo si in segments)
                    {
                        for (int i = 0; i < si.InternalTGSegments.Count; i++)
                        {
                            InternalTGSegment partialSpanSweepPoints = (InternalTGSegment)si.InternalTGSegments[i];
                            
                                // One sweep point per bucket, with frequencies shifted by the
                                // sub-segment's offset.
                                SweepPoint[] sweepPoints = CalculateSweepPoints(partialSpanSweepPoints.InternalTGFrequencyStart + partialSpanSweepPoints.InternalTGFrequencyOffset, partialSpanSweepPoints.InternalTGFrequencyStop + partialSpanSweepPoints.InternalTGFrequencyOffset, partialSpanSweepPoints.InternalTGAmplitudeStart, partialSpanSweepPoints.InternalTGAmplitudeStop, partialSpanSweepPoints.InternalTGBuckets);
								
                                // Doubler and divider modes are chosen once per sub-segment from
                                // its offset center frequency; e.g. start 1e9, stop 2e9, offset 0
                                // gives 1.5e9.
                                double centerFrequency = partialSpanSweepPoints.InternalTGFrequencyOffset + (partialSpanSweepPoints.InternalTGFrequencyStart + partialSpanSweepPoints.InternalTGFrequencyStop) / 2;
                                bool doublerMode = m_CALSource.GetDoublerMode(centerFrequency);
                                CALSourceEnums.DividerModeEnum dividerMode = m_CALSource.GetDividerMode(centerFrequency);

                                for (int j = 0; j < partialSpanSweepPoints.InternalTGBuckets; j++)
                                {
                                    SweepPoint swptPoint = sweepPoints[j];
                                    ConfigurationPoint configurationPoint = new ConfigurationPoint();

                                    configurationPoint.Frequency = swptPoint.Frequency;
                                    configurationPoint.Amplitude = swptPoint.Amplitude;
                                    configurationPoint.DividerMode = dividerMode;
                                    configurationPoint.DoublerMode = doublerMode;
                                    configurationPoint.VCOFrequency = configurationPoint.GetVCOFrequency(configurationPoint.Frequency, configurationPoint.DividerMode, configurationPoint.DoublerMode);
                                    // The PLL register data is derived from the CAL source's
                                    // current setting at the VCO frequency of this point.
                                    configurationPoint.VCORegister = configurationPoint.GetPllRegisterData((uint)m_CALSource.GetCurrentSetting(configurationPoint.VCOFrequency), configurationPoint.VCORegister.R2, configurationPoint.VCOFrequency);

                                    // Equal offset start and stop frequencies mark the sub-segment
                                    // as zero span, which selects the zero span delay clock for
                                    // all its points.
                                    bool zeroSpan = ((partialSpanSweepPoints.InternalTGFrequencyOffset + partialSpanSweepPoints.InternalTGFrequencyStart) == (partialSpanSweepPoints.InternalTGFrequencyOffset + partialSpanSweepPoints.InternalTGFrequencyStop));
                                    configurationPoint.DelayClock = GetDelayClock(zeroSpan, configurationPoint.Frequency);
                                    //Calculate temperature offset to align temperature deviation
                                    configurationPoint.TemperatureCoefficient = GetTemperatureCoefficient(InternalTGTemperatureGainSwitch
                                        , this.TGTemperatureCoefficientOfCurrent
                                        , configurationPoint.Frequency);
                                    // Points outside the calibration table keep whatever DAC and
                                    // attenuator values they had.
                                    GetCalData(this.m_VTGCalPoints, configurationPoint,partialSpanSweepPoints);

                                    // Points are appended in bucket order, so the list's first and
                                    // last entries are the sub-segment's frequency ends that
                                    // SetupSweep evens out.
                                    partialSpanSweepPoints.ConfigPoints.Add(configurationPoint);
                                }//end of for j loop
                            
                        }//end of for i loop
                    }//end of foreach si loop
                }//end of if (segments[0].InternalTGState && segments[0].InternalTGRFOn)
                else
                {
                    // When the first segment is off, no points are built and only its RF flag is
                    // passed on.
                    InternalTGRFOn = segments[0].InternalTGRFOn;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public override void SetupInterruptRegister()
        {
            m_CALSource.SetupInterruptRegister();
        }

        public override void StatusInterrupt(System.Object obj, System.EventArgs ev)
        {
           m_CALSource.StatusInterrupt(obj, ev);
        }
#endregion Sweep Methods

		#region Private Methods

		/// <summary>
		/// Interpolates the DAC value and attenuator setting of a configuration point from the calibration points.
		/// </summary>
		/// <param name="calPoints"></param>
		/// <param name="configPoint"></param>
		/// <param name="tgSegment"></param>
		public void GetCalData(CalibrationPoint[] calPoints, ConfigurationPoint configPoint, InternalTGSegment tgSegment)
		{
			// With no calibration points nothing is changed.
			if(calPoints != null)
			{
				for(int i=0; i<calPoints.Length-1; i++)
				{
					double freqLow = calPoints[i].Frequency;
					double freqHigh = calPoints[i+1].Frequency;

					//In range check
					if(configPoint.Frequency >= freqLow && configPoint.Frequency < freqHigh)
					{
						CalibrationPoint calPointLow = calPoints[i];
						CalibrationPoint calPointHigh = calPoints[i+1];

						AmplitudePoint ampLow = GetAmplitudePoint(calPointLow, tgSegment);
						AmplitudePoint ampHigh = GetAmplitudePoint(calPointHigh, tgSegment);

						int dacValueAtLow = GetDACValue(configPoint.Amplitude, ampLow);
						int dacValueAtHigh = GetDACValue(configPoint.Amplitude, ampHigh);
						// Linear interpolation between the two calibration frequencies: low 1e9 at
						// DAC 1000, high 2e9 at DAC 2000, frequency 1.5e9 gives 2000 - 0.5e9 *
						// (1000 / 1e9) = 1500. The half-open range test means a frequency equal to
						// the last calibration frequency matches no pair.
						configPoint.DACValue = dacValueAtHigh - (int)((freqHigh - configPoint.Frequency) * ((dacValueAtHigh - dacValueAtLow) / (freqHigh - freqLow)));

						CALSourceEnums.AttenuatorEnum atttnLow = GetAttenuatorValue(configPoint.Amplitude, ampLow);
						CALSourceEnums.AttenuatorEnum atttnHigh = GetAttenuatorValue(configPoint.Amplitude, ampHigh);
						// The attenuator is kept only when both calibration points agree;
						// otherwise the enum's default value is stored.
						configPoint.AttenuatorValue = (atttnLow == atttnHigh) ? atttnLow : default(CALSourceEnums.AttenuatorEnum);
					}
				}
			}
		}

		/// <summary>
		/// This method must be called only after m_CALSource is binded and m_TemperatureCoefficient is initialized.
		/// </summary>
		/// <param name="TGTemperatureGainSwitch"></param>
		/// <param name="temperatureCoefficients"></param>
		/// <param name="frequency"></param>
        /// <returns></returns>
        public int GetTemperatureCoefficient(bool TGTemperatureGainSwitch, ArrayList temperatureCoefficients, double frequency)
		{
			// Returns 0 when the gain switch is off, when the table has fewer than two points, or
			// when the frequency lies outside it.
			int temperatureCoefficient=0;
			if(TGTemperatureGainSwitch)
			{
				FrequencyPoint[] frqptlist = (FrequencyPoint[])temperatureCoefficients.ToArray(typeof(FrequencyPoint));
				for(int i=0;i<(frqptlist.Length-1);i++)
				{
					if(i==0)
					{
						// The first interval is closed at both ends and later ones are open at the
						// low end, so a frequency on a shared break matches only one interval.
						// Example with points (1e9, 10) and (2e9, 30) at 1.5e9: 10 + 20 * 0.5 =
						// 20, truncated to int.
						if( frequency >= frqptlist[i].Frequency && frequency <= frqptlist[i+1].Frequency )
						{
							
							temperatureCoefficient=(int)(frqptlist[i].DeltaDACValue + (frqptlist[i+1].DeltaDACValue - frqptlist[i].DeltaDACValue)
								* ((frequency - frqptlist[i].Frequency) / (frqptlist[i+1].Frequency - frqptlist[i].Frequency)));
						}
					}
					else
					{
						if( frequency > frqptlist[i].Frequency && frequency <= frqptlist[i+1].Frequency )
						{

							temperatureCoefficient=(int)(frqptlist[i].DeltaDACValue + (frqptlist[i+1].DeltaDACValue - frqptlist[i].DeltaDACValue)
								* ((frequency - frqptlist[i].Frequency) / (frqptlist[i+1].Frequency - frqptlist[i].Frequency)));
						}
					}
				}

			}
			
			return temperatureCoefficient;
		}


		/// <summary>
		/// program the VCO with the data contained in the configurationPts parameter
		/// </summary>
		/// <param name="configPoints"></param>
		private void ProgramTGController(ConfigurationPoint[] configPoints, bool zeroSpanFlag)
		{
			// Zero span sends 0 and a swept sub-segment sends 1 as the controller's initialize
			// flag.
			byte neededInitialize = zeroSpanFlag?(byte)0:(byte)1;
			m_CALSource.Config(configPoints, neededInitialize);
		}

		private int GetDACValue(double amplitude, AmplitudePoint currentAmplitudePoint)
		{
			int returnValue = 0;
			if(amplitude <= currentAmplitudePoint.UpperAmplitude && amplitude >= currentAmplitudePoint.LowerAmplitude)
			{
				// Interpolates from the lower amplitude end: lower -10 dBm at DAC 1000, upper 0
				// dBm at DAC 2000, amplitude -5 gives 1000 - (-5) * (-1000 / -10) = 1500. An
				// amplitude outside the point's range throws.
				returnValue = (int)(currentAmplitudePoint.LowerDACValue 
					- (currentAmplitudePoint.LowerAmplitude - amplitude) 
					* ((currentAmplitudePoint.LowerDACValue - currentAmplitudePoint.UpperDACValue) / (currentAmplitudePoint.LowerAmplitude - currentAmplitudePoint.UpperAmplitude)));
			}
			else 
			{
				throw(new Exception("Different amplitude point in method GetDACValue()"));
			}
			return returnValue;
		}

        private int GetDelayClock(bool zeroSpan, double currentFrequency)
        {
            // The initial 100 is always replaced by one of the three branches below.
            int result = 100;

            if (zeroSpan)
            {
                result = m_DelayClock.DelayClockForZeroSpan;
            }
            else
            {
                // Exactly 50e6 takes the below-50 MHz delay.
                if (currentFrequency > 50e6)
                {
                    result = m_DelayClock.DelayClockForUpon50MHz;
                }
                else
                {
                    result = m_DelayClock.DelayClockForBelow50MHz;
                }
            }

            return result;
        }

		private HADS.CALSourceEnums.AttenuatorEnum GetAttenuatorValue(double amplitude, AmplitudePoint currentAmplitudePoint)
		{
			HADS.CALSourceEnums.AttenuatorEnum returnValue = HADS.CALSourceEnums.AttenuatorEnum.InvalidValue;
			if(amplitude <= currentAmplitudePoint.UpperAmplitude && amplitude >= currentAmplitudePoint.LowerAmplitude)
			{
				// Same dB-to-enum mapping as AttenuatorValue: an attenuator of 10 dB gives 7 - 2 =
				// 5.
				returnValue = (HADS.CALSourceEnums.AttenuatorEnum)(35/5 - currentAmplitudePoint.AttenuatorValue / 5); 
			}
			else 
			{
				throw(new Exception("Different amplitude point in method GetAttenuatorValue()"));
			}
			return returnValue;
		}

		private AmplitudePoint GetAmplitudePoint(CalibrationPoint calibrationPoint, InternalTGSegment internalTgSegment)
		{
			AmplitudePoint returnValue = new AmplitudePoint();
			AmplitudePoint[] amplitudePoints = (AmplitudePoint[])calibrationPoint.AmplitudePoints.ToArray(typeof(AmplitudePoint));
			// The first amplitude point whose range holds both the sub-segment's start and stop
			// amplitudes is used.
			foreach(AmplitudePoint ampPoint in amplitudePoints)
			{
				if( (internalTgSegment.InternalTGAmplitudeStart <= ampPoint.UpperAmplitude)
					&& (internalTgSegment.InternalTGAmplitudeStart >= ampPoint.LowerAmplitude)
					&& (internalTgSegment.InternalTGAmplitudeStop <= ampPoint.UpperAmplitude)
					&& (internalTgSegment.InternalTGAmplitudeStop >= ampPoint.LowerAmplitude))
				{
					returnValue = ampPoint;
					break;
				}
			}
			// If none fits, a new default AmplitudePoint is returned, and the range checks in
			// GetDACValue and GetAttenuatorValue then decide whether it is accepted.
			return returnValue;
		}

		/// <summary>
		/// This method is used to calculate the point by bucket number instead of StepSize
		/// </summary>
		/// <param name="StartFrequency">sweep segment start frequency in the unit of Hz</param>
		/// <param name="StopFrequency">sweep segment stop frequency in the unit of Hz</param>
		/// <param name="StartAmplitude">sweep segment start amplitude in the unit of dBm</param>
		/// <param name="StopAmplitude">sweep segment stop amplitude in the unit of dBm</param>
		/// <param name="Points">Point number of buckets in the sweep segment</param>
		/// <returns></returns>
		private SweepPoint[] CalculateSweepPoints(double StartFrequency, double StopFrequency, double StartAmplitude, double StopAmplitude, int Points)
		{
			SweepPoint sweepPoint = null;
			ArrayList swpPointList = new ArrayList();
			double FrequencyStepSize = 0;
			double AmplitudeStepSize = 0;
			// With one point the steps stay 0 and the only point is at the start; with zero or
			// fewer points the result is empty. Example: 1e9 to 2e9 with 3 points gives 1e9,
			// 1.5e9, 2e9.
			if(Points > 1)
			{
				FrequencyStepSize = (double)(StopFrequency - StartFrequency)/(double)(Points - 1);
				AmplitudeStepSize = (double)(StopAmplitude - StartAmplitude)/(double)(Points - 1);
			}
			for(int i=0; i<Points; i++)
			{
				sweepPoint = new SweepPoint((double)(StartFrequency + i * FrequencyStepSize), StartAmplitude + i * AmplitudeStepSize);
				swpPointList.Add(sweepPoint);
			}

			return (SweepPoint[])swpPointList.ToArray(typeof(SweepPoint));
		}

		/// <summary>
		/// Get current calibration nessary data for sweeping
		/// </summary>
		/// <param name="calFileName">cal file name</param>
		/// <returns>nessary data for sweeping</returns>
		ArrayList GetCalDataFromFile(string calFileName)
		{				
			BasicCalFile bcf = AlignDataFactory.Instance.GetCalFile(calFileName) as BasicCalFile;
			// The CAL source does the parsing; the fixed number is passed through as it stands.
			return m_CALSource.GetCalDataFromFile(2019, bcf);	
		}

        DelayClock GetDelayClcokFromFile(string calFileName)
        {
            BasicCalFile bcf = AlignDataFactory.Instance.GetCalFile(calFileName) as BasicCalFile;
            // Cal file items 0, 1 and 2 hold the zero span, above-50 MHz and at-or-below-50 MHz
            // delay clocks, in that order.
            return new DelayClock()
            {
                DelayClockForZeroSpan = (int)bcf[0],
                DelayClockForUpon50MHz = (int)bcf[1],
                DelayClockForBelow50MHz = (int)bcf[2]
            };
        }

		#region Temperature Coefficient Event Handlers
		void VTGTemperatureCoefficientsOfLowTemperatureRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Each range handler passes its own shared static coefficient object to the base
			// class's row-change method.
			GetTemperatureCoefficientRowChanged(m_VTGTemperatureCoefficientsOfLowTemperature, e);
		}

		void VTGTemperatureCoefficientsOfNormalTemperatureRowChanged(object sender, CalFileChangedEventArgs e)
		{
			GetTemperatureCoefficientRowChanged(m_VTGTemperatureCoefficientsOfNormalTemperature, e);
		}

		void VTGTemperatureCoefficientsOfHighTemperatureRowChanged(object sender, CalFileChangedEventArgs e)
		{
			GetTemperatureCoefficientRowChanged(m_VTGTemperatureCoefficientsOfHighTemperature, e);
		}

		/// <summary>
		/// Collects the frequency / delta DAC value pairs of the temperature coefficient cal file
		/// into m_VTGTemperatureCoefficientOfCurrent, which is used to calculate the TemperatureCoefficient
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void VTGTemperatureCoefficientRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index=e.Index;
			double settingValue=e.Value;
			uint frequencyPointIndex = 0;
			uint remainder = 0;
			FrequencyPoint fp = null;

			// Row 1 marks the start of a new load, so the previous table is dropped.
			if(index==1)
			{ 
				m_VTGTemperatureCoefficientOfCurrent.Clear();
			}

			if(index>0)//index==0 for label 
			{ 
				// Rows after the label alternate frequency and delta DAC value: row 1 is point 0's
				// frequency, row 2 its delta, row 3 point 1's frequency, and so on.
				frequencyPointIndex = (uint)((index-1)/2);
				remainder = (uint)((index-1)%2);

				if(remainder == 0)
				{
					// A frequency row adds a new point unless its index is the last one already in
					// the list; right after the clear, index 0 is compared with -1 and a point is
					// added. Delta rows assume their point's frequency row came first.
					if(frequencyPointIndex != m_VTGTemperatureCoefficientOfCurrent.Count-1)
					{

						fp = new FrequencyPoint();
						m_VTGTemperatureCoefficientOfCurrent.Add(fp);
					}
					else
					{
						fp =(FrequencyPoint)m_VTGTemperatureCoefficientOfCurrent[(int)frequencyPointIndex];
					}
				}
				else        
				{
					fp = (FrequencyPoint)m_VTGTemperatureCoefficientOfCurrent[(int)frequencyPointIndex];
				}

				switch (remainder)
				{
					case 0:
						fp.Frequency = settingValue;
						break;
					case 1:
						fp.DeltaDACValue = settingValue;break;
				}

			}

		}
		#endregion
		#endregion Private Methods
	}
}
