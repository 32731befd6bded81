using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Agilent.Physics;
using Agilent.SA.Common;
using Keysight.Physics;
using Keysight.Physics.IVIDSAdapter;
using Agilent.Physics.PhysicsDSPServices;
using Agilent.Physics.SAEnums;
using Agilent.Physics.RF;
using System.Numerics;
using Agilent.PhysicsServices.PhysicsDiagnostics;

namespace HADS
{
    public class DataBucket
    {
        /// <summary>
        /// This class is used to define a DataBucket
        /// </summary>
		#region  inner classes
		/// <summary>
		/// enum used to describe which part of the measurement bucket is searched for light
		/// </summary>
		public enum LowFreqMeasurePosition { LeftSide = 0, Center = 1, RightSide = 2 };
		#endregion

        #region members
        private double m_Frequency;                                                     //This is teh central frequency of the Databucket
        private double m_LeftSide;                                                      //Left side frequency of the DataBucket
        private double m_RightSide;                                                     //The right side of the DataBucket
        private double m_BucketSpan;                                                    //The Span the bucket represents   
        private Dictionary<UserSweepTypeEnum, double> m_FlatnessCorrection;
        private double m_TemperatureSlopeCorrection;                                    //The Bucket Temperature Slope Correction
        private double m_TemperatureOffsetCorrection;                                   //The Bucket Temperature Offset Correction
        private double m_PAACorrection;                                                 //The First Frequency PAA value made to equal 0
        private double m_ExtPreampGain;                                                 //The External PreAmp gain for the DataBucket
        private double m_ExtPreampTempCorrection;                                       //The External PreAmp Temperature Correction to include
        private Dictionary<Tuple<UserSweepTypeEnum, int>, double> m_NoiseCorrection;    //Store the noise figure for this bucket. One for each detector and one for particular sweep type
        private double m_NoiseFactor;                                                   //Lin Values of the noise factor
        private double m_DoublyFlatnessPeak;                                            //Doubly Flatness Peak
        private double m_DoublyFlatnessCenter;                                          //Doubly Center Flatness
        private bool m_LowFreq;                                                         //This bucket has a frequency point in a region we wish and mechanically switching and LO freq off
        private MixFreqBandRouteSelectEnum m_MixFreqBand;
        private Agilent.Physics.RFPresel_BandLockEnum m_rfpFilterBand;
        /// <summary>
        /// Starts at the enum's default value until it is set. It selects which entry every
        /// flatness and noise accessor reads or writes.
        /// </summary>
        private UserSweepTypeEnum m_CurrentMixingMode;        
        #endregion

        #region ctor
        /// <summary>
        /// Constructor to create an empty DataBucket
        /// </summary>
        public DataBucket()
        {
            
            // Both dictionaries are created up front because the flatness and noise accessors read
            // them without a null check. A bucket built with this constructor has frequency, span
            // and edges of 0 until Init is called.
            m_FlatnessCorrection = new Dictionary<UserSweepTypeEnum,double>();
            m_NoiseCorrection = new Dictionary<Tuple<UserSweepTypeEnum, int>, double>();
            
        }

		/// <summary>
        /// A constructor to create a databucket, which is a span over multiple frequency points (3
        /// or more). The DataBucket will contain all possible information to correct an amplitude measurement
        /// </summary>
        /// <param name="frequencyPoint">Frequency component (Hz) to query RF flatness instrument with</param>
        /// <param name="bucketWidth">Span (Hz) of DataBucket that this frequency component represents</param>
        /// <param name="band">What band does this databucket belong to</param>
        /// <param name="lowFreqForDataBucket">The low frequency cutoff</param>
        /// <param name="position">which part of the bucket is compared against the low frequency cutoff</param>
        public DataBucket(double frequencyPoint, double bucketWidth,
            MixFreqBandRouteSelectEnum band,double lowFreqForDataBucket, LowFreqMeasurePosition position)
        {
            // The dictionaries must exist before Init, because Init writes FlatnessCorrection
            // through the dictionary-backed property.
            m_FlatnessCorrection = new Dictionary<UserSweepTypeEnum, double>();
            m_NoiseCorrection = new Dictionary<Tuple<UserSweepTypeEnum, int>, double>();
            
            //Create the Databucket now
            Init(frequencyPoint, bucketWidth,band,lowFreqForDataBucket,position);

        }
        #endregion

        #region accessors
        public double Frequency
        {
            get { return m_Frequency; }
            set { m_Frequency = value; }
        }
        public double LeftSide
        {
            get { return m_LeftSide; }
            set { m_LeftSide = value; }
        }
        public double RightSide
        {
            get { return m_RightSide; }
            set { m_RightSide = value; }
        }
        public double FlatnessCorrection
        {
            get { 
                // Flatness is stored per mixing mode, so set CurrentMixingMode before reading or
                // writing. A mode that was never written reads as 0 rather than throwing.
                if (m_FlatnessCorrection.ContainsKey(m_CurrentMixingMode))
                return m_FlatnessCorrection[m_CurrentMixingMode];
                return 0;
            }
            set { 
                // Writing adds an entry for a new mode or overwrites the existing one, so each
                // mode holds one value at most.
                if(m_FlatnessCorrection.ContainsKey(m_CurrentMixingMode))
                    m_FlatnessCorrection[m_CurrentMixingMode] = value;
                else
                    m_FlatnessCorrection.Add(m_CurrentMixingMode,value);
            }
        }
        public UserSweepTypeEnum CurrentMixingMode
        {
            get { return m_CurrentMixingMode; }
            set { m_CurrentMixingMode = value; }
        }
       
        public double TemperatureCorrection
        {
            // The combined temperature correction is the plain sum of the slope and offset terms,
            // e.g. 0.3 + (-0.1) = 0.2. Neither term is scaled here.
            get { return m_TemperatureSlopeCorrection + m_TemperatureOffsetCorrection; }
        }
        public double PAACorrection
        {
            get { return m_PAACorrection; }
            set { m_PAACorrection = value; }
        }
        public double TemperatureSlopeCorrection
        {
            get { return m_TemperatureSlopeCorrection; }
            set { m_TemperatureSlopeCorrection = value; }
        }
        public double TemperatureOffsetCorrection
        {
            get { return m_TemperatureOffsetCorrection; }
            set { m_TemperatureOffsetCorrection = value; }
        }
        public double ExternalPreampTempCorrection
        {
            get { return m_ExtPreampTempCorrection; }
            set { m_ExtPreampTempCorrection = value; }
        }
        public double ExternalPreampGain
        {
            get { return m_ExtPreampGain; }
            set { m_ExtPreampGain = value; }
        }
        public double DoublyFlatnessPeak
        {
            get { return m_DoublyFlatnessPeak; }
            set { m_DoublyFlatnessPeak = value; }
        }
        public double DoublyFlatnessCenter
        {
            get { return m_DoublyFlatnessCenter; }
            set { m_DoublyFlatnessCenter = value; }
        }
        public double BucketSpan
        {
            get { return m_BucketSpan; }
            set { m_BucketSpan = value; }
        }
        /// <summary>
        /// Different input sources may have unique noise contributions. This will provide
        /// a routine for recording different noise contributions
        /// </summary>
        /// <value>The noise correction for the current mixing mode</value>
        public double NoiseCorrectionForDetector1
        {
            get
            {
                // A missing entry for the current mixing mode reads as -200, not 0. Callers can
                // tell "never measured" from a real zero correction this way.
                double tmpNoiseCorrection = -200;

                // Detector 1 is stored under index 0, detector 2 under 1 and detector 3 under 2,
                // each paired with the current mixing mode. Tuple compares by value, so a freshly
                // built key finds the stored entry.
                if (!m_NoiseCorrection.TryGetValue(new Tuple<UserSweepTypeEnum, int>(m_CurrentMixingMode, 0), out tmpNoiseCorrection))
                    tmpNoiseCorrection = -200;


                return tmpNoiseCorrection;

            }
            set
            {
                // The indexer adds or replaces, so writing twice for the same mode and detector
                // keeps only the last value.
                m_NoiseCorrection[new Tuple<UserSweepTypeEnum, int>(m_CurrentMixingMode, 0)] = value;
            }
        }
        /// <summary>
        /// Different input sources may have unique noise contributions. This will provide
        /// a routine for recording different noise contributions
        /// </summary>
        /// <value>The noise correction for the current mixing mode</value>
        public double NoiseCorrectionForDetector2
        {
            get
            {
                double tmpNoiseCorrection = -200;

                if (!m_NoiseCorrection.TryGetValue(new Tuple<UserSweepTypeEnum, int>(m_CurrentMixingMode, 1), out tmpNoiseCorrection))
                    tmpNoiseCorrection = -200;


                return tmpNoiseCorrection;

            }
            set
            {
                m_NoiseCorrection[new Tuple<UserSweepTypeEnum, int>(m_CurrentMixingMode, 1)] = value;
            }
        }
        /// <summary>
        /// Different input sources may have unique noise contributions. This will provide
        /// a routine for recording different noise contributions
        /// </summary>
        /// <value>The noise correction for the current mixing mode</value>
        public double NoiseCorrectionForDetector3
        {
            get
            {
                double tmpNoiseCorrection = -200;

                if (!m_NoiseCorrection.TryGetValue(new Tuple<UserSweepTypeEnum, int>(m_CurrentMixingMode, 2), out tmpNoiseCorrection))
                    tmpNoiseCorrection = -200;


                return tmpNoiseCorrection;

            }
            set
            {
                m_NoiseCorrection[new Tuple<UserSweepTypeEnum, int>(m_CurrentMixingMode, 2)] = value;
            }
        }
        public double NoiseFactor
        {
            get { return m_NoiseFactor; }
            set { m_NoiseFactor = value; }
        }

        public bool LowFreq
        {
            get { return m_LowFreq; }
            set { m_LowFreq = value; }
        }
        public MixFreqBandRouteSelectEnum MixFreqBand
        {
            get { return m_MixFreqBand; }
            set { m_MixFreqBand = value; }
        }
        public Agilent.Physics.RFPresel_BandLockEnum RfPreselFilterBand
        {
            get { return m_rfpFilterBand; }
            set { m_rfpFilterBand = value; }
        }
        #endregion

        #region services

        /// <summary>
        /// This routine creates a Key for this bucket.
        /// </summary>
        /// <returns>Key of Bucket: frequency and flatness correction</returns>
        public override string ToString()
        {
            // The key is the centre frequency and the flatness for the current mixing mode only.
            // Two buckets that differ in other corrections or modes can give the same string.
            // Doubles are formatted with the current culture, so the decimal separator may itself
            // be a comma.
            StringBuilder sBuider = new StringBuilder();

            sBuider.Append(Frequency);
            sBuider.Append(",");
            sBuider.Append(FlatnessCorrection);
           

            return sBuider.ToString();

        }


        /// <summary>
        /// This routine is used to initialize a Data Bucket
        /// </summary>
        /// <param name="frequencyPoint">frequency of the databucket in Hz</param>
        /// <param name="bucketWidth">Frequency Span in Hz</param>
        /// <param name="band">What band does this databucket belong to </param>
        /// <param name="lowFreqForDataBucket">Then low frequency cutoff</param>
        /// <param name="position"> which part of the bucket will be positioned appropriately - left, center, right?</param>
        public void Init(double frequencyPoint, double bucketWidth,MixFreqBandRouteSelectEnum band, 
            double lowFreqForDataBucket,  LowFreqMeasurePosition position)
        {
            //Set the frequency center
            m_Frequency = frequencyPoint;

            //Set the bucket width
            m_BucketSpan = bucketWidth;
            // The edges are derived symmetrically from the centre: centre 1e6 Hz, span 400e3 Hz
            // gives edges 800e3 Hz and 1.2e6 Hz. Setting Frequency or BucketSpan later does not
            // move the edges, and setting an edge does not change the span.
            m_LeftSide = frequencyPoint - (m_BucketSpan / 2.0);
            m_RightSide = frequencyPoint + (m_BucketSpan / 2.0);

			// Which bucket point is tested against the cutoff: left edge, centre or right edge.
			// Any value outside the enum falls to the right-edge test. The test is inclusive, so a
			// point exactly at the cutoff counts as low frequency.
			switch (position)
			{
				case LowFreqMeasurePosition.LeftSide:
					// Example: a 1e6 Hz centre with a 400e3 Hz span gives a left edge of 800e3 Hz.
					// With a 900e3 Hz cutoff this bucket is low frequency by its left edge, but
					// not by its centre or right edge (1.2e6 Hz).
					m_LowFreq = m_LeftSide <= lowFreqForDataBucket;
					break;
				case LowFreqMeasurePosition.Center:
					m_LowFreq = m_Frequency <= lowFreqForDataBucket;
					break;
				case LowFreqMeasurePosition.RightSide:
				default:
					m_LowFreq = m_RightSide <= lowFreqForDataBucket;
					break;
			}


            //Set the band this bucket belongs to
            m_MixFreqBand = band;


            //Set default values
            FlatnessCorrection = 0.0;
            // Init resets only the flatness for the current mode, the temperature terms, PAA and
            // the doubly-flatness values. Flatness stored for other modes, noise corrections, the
            // noise factor, preamp values and the preselector band keep whatever they held. This
            // matters when a bucket is reused by calling Init again.
            m_TemperatureSlopeCorrection = 0.0;
            m_TemperatureOffsetCorrection = 0.0;        
            m_PAACorrection = 0.0;
            m_DoublyFlatnessPeak = 0.0;
            m_DoublyFlatnessCenter = 0.0;

        }


     
        #endregion
    }
    
    /// <summary>
    /// This is a plain record with public fields and no checks. Callers must keep the fields
    /// consistent with each other themselves.
    /// </summary>
    public class PeakAndPreselAdjust
    {
        public bool UsePeak;
		public double CenterAdjust;
		public double PeakAdjust;
        public double MaxTempDelta;
        public DateTime LatestPeakTime;
        public double CenterFreq;
        public double Span; 
    }
  
   

}
