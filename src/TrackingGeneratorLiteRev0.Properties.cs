/*
 * Holds a tracking generator's calibration tables, temperature coefficients and routing state, and
 * turns property writes into writes to its hardware latches. Most setters store the new value and
 * touch hardware only when InternalTGState and InternalTGRFOn are both true; they then program the
 * attenuator, PLL, frequency band, output switch or bridge and wait the matching settle time with
 * SystemTimer.Tarry. While the unit is off, values such as AttenuatorValue, VCOFrequency and
 * Bridge are only stored, and the InternalTGRFOn setter applies them when RF is turned on. Every
 * output switch change goes through OutputChannel, which also keeps Channel in step with the
 * switch. The protected interrupt properties mask bit 0 and drive the SRQ enable, PLL lock and
 * unlock enable, status and clear latches.
 */
using System;
using System.Collections;
using System.Threading;
using System.Xml.Serialization;
using Agilent.Physics;
using Agilent.PhysicsServices;
using Agilent.SAPhysics;
using HADS;

namespace HADS
{
	/// <summary>
	/// Serializable class for TrackingGeneratorLiteRev0.
	/// </summary>
	public partial class TrackingGeneratorLiteRev0 : TrackingGeneratorLite
    {
        #region Constructor and Initialization
		/// <summary>
		/// Constructor.
		/// </summary>
		public TrackingGeneratorLiteRev0()
		{
			// Both routing fields start at InvalidChannel, so until Bridge is given a real
			// channel, turning RF on takes the non-bridge path and routes by attenuator value.
			m_Bridge = TrackingGeneratorEnums.BridgeChannelEnum.InvalidChannel;
			m_Channel = TrackingGeneratorEnums.OutputChannelEnum.InvalidChannel;

            // A zero mask leaves every SRQ source off until InterruptEnableMask is written.
            m_SRQnMask = 0;
            // This is the default that InternalTGRFOn passes to InitPLL if RF is turned on before
            // VCOFrequency has been set. The VCOFrequency setter reprograms the PLL only when it
            // is given a different value.
            m_VCOFrequency = 322500000;
			// Each null check creates an empty container only while the field is still null, so a
			// value that is already present is left as it is.
			if (m_AttenuatorBreaksHt == null)
			{
				m_AttenuatorBreaksHt = new Hashtable();
			}

			// RF band 0 has twenty calibration entries, an upper and a lower limit for each of
			// attenuator bands 0 through 9. The same pattern follows for bands 1 to 4, which gives
			// 100 CalibrationDataInfo objects in all.
			if (m_TGCalDataOfRFBand0AttBand0UpperLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand0UpperLimit = new CalibrationDataInfo();
			}

			if (m_TGCalDataOfRFBand0AttBand0LowerLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand0LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand1UpperLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand1UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand1LowerLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand1LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand2UpperLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand2UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand2LowerLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand2LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand3UpperLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand3UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand3LowerLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand3LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand4UpperLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand4UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand4LowerLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand4LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand5UpperLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand5UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand5LowerLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand5LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand6UpperLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand6UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand6LowerLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand6LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand7UpperLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand7UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand7LowerLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand7LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand8UpperLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand8UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand8LowerLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand8LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand9UpperLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand9UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfRFBand0AttBand9LowerLimit == null)
			{
				m_TGCalDataOfRFBand0AttBand9LowerLimit = new CalibrationDataInfo();
			}
			
			// The twenty entries for band 1 (attenuator bands 0–9, upper and lower) follow the
			// same layout as RF band 0.
			if (m_TGCalDataOfUWBand1AttBand0UpperLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand0UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand0LowerLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand0LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand1UpperLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand1UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand1LowerLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand1LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand2UpperLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand2UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand2LowerLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand2LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand3UpperLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand3UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand3LowerLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand3LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand4UpperLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand4UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand4LowerLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand4LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand5UpperLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand5UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand5LowerLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand5LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand6UpperLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand6UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand6LowerLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand6LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand7UpperLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand7UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand7LowerLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand7LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand8UpperLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand8UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand8LowerLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand8LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand9UpperLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand9UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand1AttBand9LowerLimit == null)
			{
				m_TGCalDataOfUWBand1AttBand9LowerLimit = new CalibrationDataInfo();
			}
			
			// The twenty entries for band 2 use the same upper and lower pair per attenuator band.
			if (m_TGCalDataOfUWBand2AttBand0UpperLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand0UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand0LowerLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand0LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand1UpperLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand1UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand1LowerLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand1LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand2UpperLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand2UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand2LowerLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand2LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand3UpperLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand3UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand3LowerLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand3LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand4UpperLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand4UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand4LowerLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand4LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand5UpperLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand5UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand5LowerLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand5LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand6UpperLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand6UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand6LowerLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand6LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand7UpperLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand7UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand7LowerLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand7LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand8UpperLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand8UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand8LowerLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand8LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand9UpperLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand9UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand2AttBand9LowerLimit == null)
			{
				m_TGCalDataOfUWBand2AttBand9LowerLimit = new CalibrationDataInfo();
			}
			
			// The twenty entries for band 3 use the same upper and lower pair per attenuator band.
			if (m_TGCalDataOfUWBand3AttBand0UpperLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand0UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand0LowerLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand0LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand1UpperLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand1UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand1LowerLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand1LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand2UpperLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand2UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand2LowerLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand2LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand3UpperLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand3UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand3LowerLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand3LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand4UpperLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand4UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand4LowerLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand4LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand5UpperLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand5UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand5LowerLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand5LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand6UpperLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand6UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand6LowerLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand6LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand7UpperLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand7UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand7LowerLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand7LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand8UpperLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand8UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand8LowerLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand8LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand9UpperLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand9UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand3AttBand9LowerLimit == null)
			{
				m_TGCalDataOfUWBand3AttBand9LowerLimit = new CalibrationDataInfo();
			}
			
			// The twenty entries for band 4 complete the set of 100 calibration objects.
			if (m_TGCalDataOfUWBand4AttBand0UpperLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand0UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand0LowerLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand0LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand1UpperLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand1UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand1LowerLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand1LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand2UpperLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand2UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand2LowerLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand2LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand3UpperLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand3UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand3LowerLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand3LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand4UpperLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand4UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand4LowerLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand4LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand5UpperLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand5UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand5LowerLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand5LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand6UpperLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand6UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand6LowerLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand6LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand7UpperLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand7UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand7LowerLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand7LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand8UpperLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand8UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand8LowerLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand8LowerLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand9UpperLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand9UpperLimit = new CalibrationDataInfo();
			}
			
			if (m_TGCalDataOfUWBand4AttBand9LowerLimit == null)
			{
				m_TGCalDataOfUWBand4AttBand9LowerLimit = new CalibrationDataInfo();
			}

			// The three temperature coefficient objects are exposed only through getters, so
			// callers fill them in place instead of replacing them.
			if (m_TGTemperatureCoefficientsOfLowTemperature == null)
			{
				m_TGTemperatureCoefficientsOfLowTemperature = new TemperatureCoefficient();
			}

			if (m_TGTemperatureCoefficientsOfNormalTemperature == null)
			{
				m_TGTemperatureCoefficientsOfNormalTemperature = new TemperatureCoefficient();
			}

			if (m_TGTemperatureCoefficientsOfHighTemperature == null)
			{
				m_TGTemperatureCoefficientsOfHighTemperature = new TemperatureCoefficient();
			}

			if (m_TGTemperatureCoefficientOfCurrent == null)
			{
				// The current-coefficient list is also exposed only by its getter, so its contents
				// are changed through the returned ArrayList instance.
				m_TGTemperatureCoefficientOfCurrent = new ArrayList();
			}


		}
        #endregion

        #region Public Properties

        #region Standard Public Properties From ITrackingGenerator
        /// <summary>
		/// Provides access to AttenuatorBreaks data
		/// </summary>
		[XmlIgnore]
		public Hashtable AttenuatorBreaks
		{
			// The getter returns the stored Hashtable itself, so any change a caller makes is seen
			// by this object. XmlIgnore keeps the table out of XML serialization.
			get
			{
				return m_AttenuatorBreaksHt;
			}
		}


		/// <summary>
		/// Checks the temperature of the TG.
		/// </summary>
		[AnalogDebugTestpoint("CheckTrackingGeneratorTemperature")]
		public virtual double CheckTemperature
		{
			// With a scaling of 1.0, the result is the raw count read from the temperature sensor
			// latch, converted to double.
			get
			{
				return ReadDiagADC((uint)TrackingGeneratorEnums.DiagMuxEnum.Temperature, 1.0);
			}
		}
		
		/// <summary>
		/// Reads 2LO Power for AFP verification.
		/// </summary>
		[AnalogDebugTestpoint("CheckTrackingGeneratorSecondLoLevel")]
		public virtual double CheckNPINeed2LOLevel
		{
			get
			{
				// This reads the second LO level check through m_TrackingGeneratorCheck, with no
				// scaling applied.
				return ReadDiagADC((uint)TrackingGeneratorEnums.DiagMuxEnum.NPINeed2LOLevel, 1.0);
			}
		}

		/// <summary>
		/// Checks the ALC loop.
		/// </summary>
		[AnalogDebugTestpoint("CheckTrackingGeneratorALCLevel")]
		public virtual double CheckNPINeedALCLevel
		{
			get
			{
				// This reads the ALC level check through m_TrackingGeneratorCheck, with no scaling
				// applied.
				return ReadDiagADC((uint)TrackingGeneratorEnums.DiagMuxEnum.NPINeedALCLevel, 1.0);
			}
		}

        #endregion

		#region Hardware Specific Public Properties

        #region Public Properties for ALCLevelDacValue

        /// <summary>
        /// Sets or reads the ALC level DAC. The setter always opens the loop, writes the DAC, waits
        /// TGALCSettleTime and closes the loop again, whether or not RF is on.
        /// </summary>
        public int ALCLevelDacValue
        {
            // This may be called at any time.
            get
            {
                // The latch fills val by reference, so the value returned is the latch's current
                // contents and not a cached copy.
                int val = 0;
                ALCLevelLatch.Get(ref val);
                return val;
            }

	    // This will adjust the value of the output.  If the unit is fully
	    // initialized and active, it will temporarily disable SWEEP ENABLE
	    // which will force the ALC loop open, set the new DAC value, and
	    // allow it to begin settling.
            set
            {
                // The value is clamped into the DAC's 16-bit range before it reaches the latch.
                // For example, -5 becomes 0 and 70000 becomes 65535.
                if (value < 0)
                {
                    value = 0;
                }

                if (value > 65535)
                {
                    value = 65535;
                }

                // Open the ALC loop.
                TGSweepEnableLatch.Set(0);

                // Update the value of the DAC
                ALCLevelLatch.Set(value);

                // Delay to allow the ALC loop to settle
                Agilent.Physics.Timing.SystemTimer.Tarry (TGALCSettleTime);

                // Close the ALC loop.
                TGSweepEnableLatch.Set(1);
            }
        }
        #endregion

        #region Public Properties for AttenuatorValue

        /// <summary>
        /// Total output attenuation is split across two parts. A value under 25 goes to the direct
        /// path with the step attenuator set to the full value. A value of 25 or more goes to the
        /// fixed 25 dB path with the attenuator set to the remainder. For example, 40 selects
        /// Att25dBChannel with AttValue 15, and the cap of 50 gives AttValue 25.
        /// </summary>
        public override int AttenuatorValue
        {
            get
            {
                return m_AttenuatorValue;
            }

            set
            {
                // The setter runs only when the value differs from the stored one. Values above 50
                // are stored as 50. There is no lower clamp here.
                if (m_AttenuatorValue != value)
                {
                    m_AttenuatorValue = value;

                    if (m_AttenuatorValue > 50)
                    {
                        m_AttenuatorValue = 50;
                    }

                    // While the TG is inactive or RF is off, only the stored value changes. The
                    // InternalTGRFOn setter later applies it with the same split at 25.
                    if (InternalTGState && InternalTGRFOn)
                    {
                        if (m_AttenuatorValue < 25)
                        {
                            // On the direct path, the attenuator is written and allowed to settle
                            // before the switch moves to DirectChannel.
                            m_TrackingGeneratorAmplitude.AttValue = (uint)m_AttenuatorValue;

                            Agilent.Physics.Timing.SystemTimer.Tarry (TGAttenuatorSettleTime);

                            OutputChannel(TrackingGeneratorEnums.OutputChannelEnum.DirectChannel);
                        }
                        else
                        {								
                            // On the 25 dB path, the order is reversed: the switch moves first,
                            // then the attenuator takes the remainder and settles.
                            OutputChannel(TrackingGeneratorEnums.OutputChannelEnum.Att25dBChannel);
                            m_TrackingGeneratorAmplitude.AttValue = (uint)(m_AttenuatorValue - 25);

                            Agilent.Physics.Timing.SystemTimer.Tarry (TGAttenuatorSettleTime);
                        }
                    }
                }
            }
        }

        #endregion

        #region Public Properties VCOFrequency
        /// <summary>
        /// This is the frequency that is currently programmed into the the VCO; its edge of range, not the LO
        /// frequency.  It is stored in the object so that it may be updated to the PLL when coming out of
        /// ALC Cal or just the live frequency when the frequency is changed.
        /// </summary>
        public double VCOFrequency
        {
            // This returns the last value stored, which is not necessarily what the PLL holds if
            // the value was set while RF was off.
            get
            {
                return m_VCOFrequency;
            }

            set
            {
                // The PLL is reprogrammed and given TGPLLSettleTime only when the value changes
                // while the TG is active with RF on. Otherwise the value waits for the next RF
                // turn-on.
                if (m_VCOFrequency != value)
                {
                    m_VCOFrequency = value;

                    if (InternalTGState && InternalTGRFOn)
                    {
                        // Update the PLL to the new frequency.
                        m_TrackingGeneratorFrequency.InitPLL(m_VCOFrequency);

                        // Gotta give the PLL a chance to get there.
                        Agilent.Physics.Timing.SystemTimer.Tarry (TGPLLSettleTime);
                    }
                }
            }
        }
        #endregion

        #region Public Properties InternalTGRFOn
        /// <summary>
        /// Turn the TG on or off.
        /// </summary>
        public override bool InternalTGRFOn
        {
            get
            {
                return m_InternalTGRFOn;
            }
            set
            {
                // Writing the current value again does nothing, so a repeated on or off request
                // does not repeat the hardware sequence.
                if (m_InternalTGRFOn != value)
                {
                    m_InternalTGRFOn = value;

                    // If InternalTGState is false, only the flag is stored. No latch, PLL or
                    // switch is touched in either direction.
                    if (InternalTGState == true)    // if the TG section is not dead
                    {
                        if (m_InternalTGRFOn)
                        {//on
                            // clear TGUnit's Power Latch for closing ALC loop
                            // set TG Power Latch Zero
                            TGPowerLatch.Set(0);

                            // Turn on the PLL for TG Lock
                            m_TrackingGeneratorFrequency.InitPLL(VCOFrequency);

                            // PLL may need a little time to return to LCF.
                            Agilent.Physics.Timing.SystemTimer.Tarry (TGPLLSettleTime);

                            // Select the signal routhing.
                            if (Bridge == TrackingGeneratorEnums.BridgeChannelEnum.InvalidChannel)
                            {
                                // The same split as in the AttenuatorValue setter applies, but
                                // here the switch is always set before the attenuator. For
                                // example, 30 selects Att25dBChannel with AttValue 5, and 10
                                // selects DirectChannel with AttValue 10.
                                if (AttenuatorValue < 25)
                                {
                                    // Turn off the bridge signal and send the RF to the aux out on J5
                                    OutputChannel(TrackingGeneratorEnums.OutputChannelEnum.DirectChannel);

                                    m_TrackingGeneratorAmplitude.AttValue = (uint) AttenuatorValue;
                                }
                                else
                                {
                                    // Means our current channel is the Bridge or direct channel.
                                    // Turn off the bridge signal and send the RF to the aux out
                                    OutputChannel(TrackingGeneratorEnums.OutputChannelEnum.Att25dBChannel);

                                    // The frequency band is pushed to the PLL only on this
                                    // non-bridge path. On the bridge path the band and attenuator
                                    // are left as they were.
                                    m_TrackingGeneratorAmplitude.AttValue = (uint) (AttenuatorValue - 25);
                                }

                                // Select the harmonic to use.
                                m_TrackingGeneratorFrequency.FrequencyBand = FrequencyBand;
                            }
                            else
                            {
                                // Means our current channel is the Bridge or direct channel.
                                // Turn on the bridge signal and don't change the RF selection
                                OutputChannel(TrackingGeneratorEnums.OutputChannelEnum.BridgeChannel);

                                // The bridge path first routes the output switch to BridgeChannel
                                // and then selects the stored bridge channel on the bridge
                                // hardware.
                                m_TrackingGeneratorBridge.BridgeChannel = Bridge;
                            }
                        }
                        else
                        {
                            // The RF Unit must be turned off before the TG.
                            // set TGUnit's Power Latch for open ALC loop
                            TGPowerLatch.Set(1);

                            // Turn off the TG card's RF. Disable power from tracking generator, not to tarnish TG in any way.
                            OutputChannel(TrackingGeneratorEnums.OutputChannelEnum.InvalidChannel);

                            // After the switch is parked on InvalidChannel, the attenuator is set
                            // to 31 and the PLL band is set to InvalidBand. The order is the power
                            // latch first, then the switch, the attenuator and the band.
                            m_TrackingGeneratorAmplitude.AttValue = 31;

                            // Set PLL to invalid band
                            m_TrackingGeneratorFrequency.FrequencyBand = TrackingGeneratorEnums.FrequencyBandEnum.InvalidBand;

                            // always clear memory of old DAC value whenever the TG is off,
                            // for protection of hardware damage when read DAC config data in future

                            // always set corr. DAC flag equal to 0 to indicate DAC data un-loaded
                            DACConfigFlagLatch.Set(0);

                            // always set corr. DAC flag equal to 1 to indicate DAC data is loaded
                            DACConfigFlagLatch.Set(1);
                        }
                    }
                }
            }
        }
        #endregion

        #region Public Properties for TGXXXSettleTime
        /// <summary>
        /// Each settle time is a stored delay passed to SystemTimer.Tarry. ALC is used by
        /// ALCLevelDacValue, attenuator by AttenuatorValue, channel by OutputChannel, frequency
        /// band by FrequencyBand, and PLL by VCOFrequency and RF turn-on.
        /// </summary>
        public double TGALCSettleTime
        {
            get
            {
                return m_TGALCSettleTime;
            }

            set
            {
                m_TGALCSettleTime = value;
            }
        }

        /// <summary>
        /// Waited after each attenuator change made by the AttenuatorValue setter while the TG is
        /// active.
        /// </summary>
        public double TGAttenuatorSettleTime
        {
            get
            {
                return m_TGAttenuatorSettleTime;
            }

            set
            {
                m_TGAttenuatorSettleTime = value;
            }
        }

        /// <summary>
        /// Waited by OutputChannel after every output switch change, including the one made while
        /// turning RF off.
        /// </summary>
        public double TGChannelSettleTime
        {
            get
            {
                return m_TGChannelSettleTime;
            }

            set
            {
                m_TGChannelSettleTime = value;
            }
        }

        /// <summary>
        /// Waited only when FrequencyBand changes while the TG is active with RF on. The band write
        /// during RF turn-on does not wait on it.
        /// </summary>
        public double TGFrequencyBandSettleTime
        {
            get
            {
                return m_TGFrequencyBandSettleTime;
            }

            set
            {
                m_TGFrequencyBandSettleTime = value;
            }
        }

        /// <summary>
        /// Waited after each InitPLL call, both on RF turn-on and on a VCOFrequency change while
        /// the TG is active.
        /// </summary>
        public double TGPLLSettleTime
        {
            get
            {
                return m_TGPLLSettleTime;
            }

            set
            {
                m_TGPLLSettleTime = value;
            }
        }
        #endregion

        #region Public Properties for TGMinSweepTime
        /// <summary>
        /// This is a stored value only; nothing in this class reads it.
        /// </summary>
        public double TGMinSweepTime
        {
            get
            {
                return m_TGMinSweepTime;
            }

            set
            {
                m_TGMinSweepTime = value;
            }
        }
        #endregion

        #region Public Properties for FrequencyBand
        /// <summary>
        /// A band change reaches the PLL, followed by TGFrequencyBandSettleTime, only while the TG
        /// is active with RF on. Otherwise the PLL band is set on the next non-bridge RF turn-on.
        /// </summary>
        public override TrackingGeneratorEnums.FrequencyBandEnum FrequencyBand
        {
            get
            {
                return m_FrequencyBand;
            }

            set
            {
                // Only a different band triggers the store and the possible hardware write.
                // Setting the same band again is ignored.
                if (m_FrequencyBand != value)
                {
                    m_FrequencyBand = value;

                    if (InternalTGState && InternalTGRFOn)
                    {
                        m_TrackingGeneratorFrequency.FrequencyBand = m_FrequencyBand;

                        Agilent.Physics.Timing.SystemTimer.Tarry (TGFrequencyBandSettleTime);
                    }
                }
            }
        }
        #endregion

        #region Public Properties for Bridge
        /// <summary>
        /// InvalidChannel means no bridge is in use. In that case the output is routed by
        /// AttenuatorValue; otherwise the bridge path is used.
        /// </summary>
        public TrackingGeneratorEnums.BridgeChannelEnum Bridge
        {
            get
            {
                return m_Bridge;
            }

            set
            {
                if (m_Bridge != value)
                {
                    m_Bridge = value;

                    // While the TG is inactive or RF is off, only the field changes. The
                    // InternalTGRFOn setter routes to the bridge on the next turn-on.
                    if (InternalTGState && InternalTGRFOn)
                    {
                        // Leaving the bridge only reroutes the switch by the current
                        // AttenuatorValue. The attenuator setting is not rewritten in this setter.
                        if (m_Bridge == TrackingGeneratorEnums.BridgeChannelEnum.InvalidChannel)
                        {
                            if (AttenuatorValue < 25)
                            {						
                                // Turn off the bridge signal and send the RF to the aux out on J5
                                OutputChannel(TrackingGeneratorEnums.OutputChannelEnum.DirectChannel);
                            }
                            else
                            {								
                                // Means our current channel is the Bridge or direct channel.
                                // Turn off the bridge signal and send the RF to the aux out
                                OutputChannel(TrackingGeneratorEnums.OutputChannelEnum.Att25dBChannel);
                            }
                        }
                        else
                        {
                            // Turn on the bridge signal and select the bridge channel
                            OutputChannel(TrackingGeneratorEnums.OutputChannelEnum.BridgeChannel);

                            // The switch moves to BridgeChannel before the bridge hardware is told
                            // which channel to select.
                            m_TrackingGeneratorBridge.BridgeChannel = m_Bridge;
                        }
                    }
                }
            }
        }
        #endregion

        #region Public Properties for Channel
        /// <summary>
        /// OutputChannel writes this property after each switch change, so it reflects the last
        /// routing. Setting it directly changes only the stored value, not the switch.
        /// </summary>
        public TrackingGeneratorEnums.OutputChannelEnum Channel
        {
            get
            {
                return m_Channel;
            }

            set
            {
                m_Channel = value;
            }
        }
        #endregion

        #region Public Properties for TG Temperature Coefficient of Current
        /// <summary>
        /// Returns the list instance created in the constructor, so callers fill or read it in
        /// place.
        /// </summary>
        public ArrayList TGTemperatureCoefficientOfCurrent
        {
            get
            {
                return m_TGTemperatureCoefficientOfCurrent;
            }
        }
        #endregion

        #region Public Properties for ManualTrackDelayTime
        /// <summary>
        /// This is a plain stored value; nothing in this class reads it beyond the getter.
        /// </summary>
        public override double ManualTrackDelayTime
        {
            get
            {
                return m_ManualTrackDelayTime;
            }

            set
            {
                m_ManualTrackDelayTime = value;
            }
        }
        #endregion
		
        #region Public Properties for TGTemperatureCoefficientsOfLowTemperature
        /// <summary>
        /// Returns the low-temperature coefficient object created in the constructor. There is no
        /// setter, so it is changed only through the returned reference.
        /// </summary>
        public override TemperatureCoefficient TGTemperatureCoefficientsOfLowTemperature
        {
            get
            {
                return m_TGTemperatureCoefficientsOfLowTemperature;
            }
        }
        #endregion

        #region Public Properties for TGTemperatureCoefficientsOfNormalTemperature
        /// <summary>
        /// Returns the normal-temperature coefficient object created in the constructor, which can
        /// be changed only in place.
        /// </summary>
        public override TemperatureCoefficient TGTemperatureCoefficientsOfNormalTemperature
        {
            get
            {
                return m_TGTemperatureCoefficientsOfNormalTemperature;
            }
        }
        #endregion

        #region Public Properties for TGTemperatureCoefficientsOfHighTemperature
        /// <summary>
        /// Returns the high-temperature coefficient object created in the constructor, which can be
        /// changed only in place.
        /// </summary>
        public override TemperatureCoefficient TGTemperatureCoefficientsOfHighTemperature
        {
            get
            {
                return m_TGTemperatureCoefficientsOfHighTemperature;
            }
        }
        #endregion


       #endregion
    #region Protected Properties
        #region Protected Properties for AMSW 2109202 for MCU control related Properties
        /// <summary>
        /// Bit 0 of the mask is always dropped, bit 2 enables the PLL lock SRQ and bit 1 enables
        /// the PLL unlock SRQ. SRQ is disabled for the whole update and re-enabled at the end in
        /// every case.
        /// </summary>
        protected ushort InterruptEnableMask
        {
            get
            {
                return m_SRQnMask;
            }

            set
            {
                // Disable the SRQ while the mask is updated.
                SRQ_EnableLatch.Set((ushort)0);

                // The value is stored with bit 0 cleared. For example, 7 is stored as 6, and 1 is
                // stored as 0.
                m_SRQnMask = (ushort) (value & ~1);

                // Clear the pending PLL lock and unlock interrupts.
                InterruptClear = 6;

                // With a zero mask, neither enable latch is written, so the earlier lock and
                // unlock enables stay as they were.
                if (m_SRQnMask != 0)
                {
                    // PLL LOCK SRQ
                    if ((m_SRQnMask & 4) != 0)
                    {
                        // When both bits 1 and 2 are set, this lock setting is overwritten by the
                        // bit 1 block that follows. A mask of 6 ends with lock 0 and unlock 1.
                        PLLLock_EnableLatch.Set(1u);
                        PLLUnlock_EnableLatch.Set(0u);
                    }
                    
                    // PLL UNLOCK SRQ
                    if ((m_SRQnMask & 2) != 0)
                    {
                        PLLLock_EnableLatch.Set(0u);
                        PLLUnlock_EnableLatch.Set(1u);
                    }
                }

                // SRQ is re-enabled only after pending lock and unlock interrupts have been
                // cleared and the enables written.
                SRQ_EnableLatch.Set((ushort)1);
            }
        }

        protected ushort SRQStatus
        {
            get
            {
                // The SRQ status latch fills this by reference, and the raw value is returned
                // unchanged.
                ushort status = 0;
                SRQ_StatusLatch.Get(ref status);

                return status;
            }
        }

        protected ushort InterruptRegister
        {
            get
            {
                // The raw interrupt status, which InterruptClear reads when it is given zero.
                ushort status = 0;

                InterruptsStatusLatch.Get(ref status);

                return status;
            }
        }

        protected ushort InterruptClear
        {
            set
            {
                // Bit 0 is never written. A value of 1 therefore becomes 0 and takes the
                // read-and-clear path.
                value &= 0xFFFE;

                // If zero, read the interrupt status form the MCU and clear
                // only those bits.
                // Otherwise, the task handles clearing the interrupt explicitly.
                if (value == 0)
                {
                    // get the interrupt status from MCU and clear the interrupt
                    value = (ushort) (InterruptRegister & ~1);

                    // This clears only the bits reported as pending, apart from bit 0. For
                    // example, pending 0x0005 clears 0x0004, and if nothing else is pending, no
                    // write is made.
                    if (value != 0)
                    {
                        // Interrupt Clear Latch.
                        InterruptsClearLatch.Set(value);
                    }
                }
                else
                {
                    // Interrupt Clear Latch
                    InterruptsClearLatch.Set(value);
                }
            }
        }
        #endregion
        #endregion
        #endregion
        #region Private Methods
        /// <summary>
        /// Routes the TG output: the output switch mux takes the channel's value (bridge 0, 25 dB
        /// path 1, direct path 2; InvalidChannel is clamped by the mux), the channel is stored and
        /// the switch is given TGChannelSettleTime to settle.
        /// </summary>
        private void OutputChannel(TrackingGeneratorEnums.OutputChannelEnum channel)
        {
            m_OutputSwitchLatch.CurrentMuxValue = (int)channel;
            // OutputChannel is the only place the output switch latch is written, so recording the
            // channel here keeps Channel in step with the hardware.
            Channel = channel;
            Agilent.Physics.Timing.SystemTimer.Tarry(TGChannelSettleTime);
        }

        /// <summary>
        /// Reads a diagnostic channel (TrackingGeneratorEnums.DiagMuxEnum) scaled by scalingValue:
        /// the temperature sensor latch, or the second LO and ALC level latches through
        /// TrackingGeneratorCheck. Any other channel reads 0.
        /// </summary>
        private double ReadDiagADC(uint diagMuxSelection, double scalingValue)
        {
            uint adcValue = 0;
            // Callers pass a DiagMuxEnum member cast to uint, and the value is cast back here.
            // Only Temperature reads a latch directly; the other two read properties of
            // m_TrackingGeneratorCheck.
            switch ((TrackingGeneratorEnums.DiagMuxEnum)diagMuxSelection)
            {
                case TrackingGeneratorEnums.DiagMuxEnum.Temperature:
                    TemperatureSensorLatch.Get(ref adcValue);
                    // The raw latch count is multiplied by the scaling. Every caller in this class
                    // passes 1.0, so the value comes back unscaled.
                    return adcValue * scalingValue;
                case TrackingGeneratorEnums.DiagMuxEnum.NPINeed2LOLevel:
                    return m_TrackingGeneratorCheck.NPINeed2LOLevelCheck * scalingValue;
                case TrackingGeneratorEnums.DiagMuxEnum.NPINeedALCLevel:
                    return m_TrackingGeneratorCheck.NPINeedALCLevelCheck * scalingValue;
            }
            // Any selection not listed above returns 0 without reading hardware.
            return 0;
        }
        #endregion
	}
}
